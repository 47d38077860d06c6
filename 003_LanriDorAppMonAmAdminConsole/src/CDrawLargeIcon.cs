/*
 * Shows the children of one tree node as large icons in the shared detail list, copying each
 * child's text, image index and tag straight from the tree instead of asking a service.
 * NodeExecute ignores its parameters and draws with empty data, and DrawListView ignores the data
 * it is given and rebuilds the list from Node.Nodes.
 */
using System;
using System.Windows.Forms;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// CDrawLargeIcon の概要の説明です。
	/// </summary>
	class CDrawLargeIcon : CClientMonDraw, IMonIconNodeUID
	{
		private string					strIconUID;

		public string IconUID
		{
			get
			{
				return strIconUID;
			}
		}

		public CDrawLargeIcon(CClientMonView view, TreeNode node, string postalCode, string fullpath):base(view, node, postalCode, "", fullpath){
			this.Node = node;
			// Each instance, clones included, gets its own GUID as IconUID.
			strIconUID = Guid.NewGuid().ToString();
		}
		#region CClientMonDraw EventHandling

		public override bool NodeExecute(string parameters)
		{
			DrawView("");
			return true;
		}

		#endregion
		#region CClientMonDraw から継承

		protected override void InitViewStyle()
		{
			View.lvDetails.View = System.Windows.Forms.View.LargeIcon;
			View.lvDetails.Sorting = System.Windows.Forms.SortOrder.Ascending;
		}

		protected override void DrawListView(string xmlData)
		{
			TreeView		Tree = View.tvClients;
			ListView		List = View.lvDetails;


			View.SuspendLayout();
            
			
			// ここでクリア
			List.Items.Clear();

			// アイコンと文字列をイメージ分にあわせて追加
			foreach( TreeNode SubNode in Node.Nodes){
				ListViewItem Item=new ListViewItem(SubNode.Text, SubNode.ImageIndex);
				// The list item holds the same Tag object as the tree child.
				Item.Tag=SubNode.Tag;
				List.Items.Add(Item);
			}
			View.ResumeLayout();
		}


		///////////////////////////////////////////////////////////////////////
		//
		// クローン
		//
		///////////////////////////////////////////////////////////////////////
		public override CClientMonDraw Clone(TreeNode node, string postalCode)
		{
			return new CDrawLargeIcon(View, node, postalCode, XmlPath);
		}

		#endregion
	}
}
