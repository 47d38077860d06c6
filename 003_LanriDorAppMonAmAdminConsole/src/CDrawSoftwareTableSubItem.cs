/*
 * Fetches a software list for a tree node like the other service-backed views and draws it as a
 * table ending in a Permitted column. The column layout comes from the reply. The first column is
 * captioned from the first item, and the next ones from the children of the item with the most
 * children, with Permitted last. Each row holds the item's value, its children's values, blank
 * padding and the permitted flag, and rows that are not permitted get the warning icon.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using LanriDor.AppMon.AmAdminConsole;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// CDrawSoftwareTableSubItem の概要の説明です。
	/// </summary>
	class CDrawSoftwareTableSubItem : CClientMonDraw, IMonIconNodeUID
	{
		private string					strIconUID;

		public string IconUID
		{
			get{
				return strIconUID;
			}
		}

		public CDrawSoftwareTableSubItem(CClientMonView view, TreeNode node, string postalCode, string function, string xmlpath):base(view, node, postalCode, function, xmlpath){
			this.Node = node;
			this.Function=function;
			this.XmlPath=xmlpath;
			strIconUID = Guid.NewGuid().ToString();
		}


		#region CClickMonDraw からの継承

		public override bool NodeExecute(string parameters)
		{
			string Params = String.Format("<parameters><param name='id' value='{0}'/><param name='path' value='{1}'/>{2}</parameters>", PostalCode, XmlPath, parameters);
			View.IconBlinker.Subscribe(this.Node, View.lvDetails);
			bool ret=View.QueryEngine.CallServiceFunction(View, View.Server, View.Port, View.Service, Function, Params, this, ForceRefresh);
			if( !ret ){
				View.IconBlinker.Unsubscribe(this.Node);
				return false;
			}
			return true;
		}


		protected override void	InitViewStyle()
		{
			View.lvDetails.View = System.Windows.Forms.View.Details;
			View.lvDetails.GridLines = true;
			View.lvDetails.HeaderStyle = ColumnHeaderStyle.Clickable; // サブアイテムの場合
			View.lvDetails.Sorting = System.Windows.Forms.SortOrder.Ascending;
		}

		
		protected override void	DrawListView(string xmlData)
		{
			TreeView		Tree=this.View.tvClients;
			ListView		List=this.View.lvDetails;

			View.IconBlinker.Unsubscribe(this.Node);

			if(Node!=Tree.SelectedNode){
				// 削除されたとして終了
				return;
			}

			XmlDocument	doc=new XmlDocument();
			doc.LoadXml(xmlData);

			// まだ描画が終っていないかもしれないので一時停止
			View.SuspendLayout();


			//「Load all items when control is created」がオンならば、次の Clear メソッドの呼び出しで問題が起こりますが、それ以外はここでクリア
			// ここでクリア
			List.Items.Clear();
			List.Columns.Clear();
			

			/***************************************
			 * 列の設定処理
			 ***************************************/
			XmlNodeList NodeList=doc.SelectNodes(XmlPath+"/item");

			// With no items, no columns are added and the row loop below adds nothing.
			if(NodeList.Count>0){
				List.Columns.Add(NodeList[0].Attributes["caption"].InnerText, 10, HorizontalAlignment.Left);
				XmlNode longnode=NodeList[0];
				foreach(XmlNode ColNode in NodeList){
					// Strict less-than keeps the earliest item when two items have the same child
					// count.
					if(longnode.ChildNodes.Count<ColNode.ChildNodes.Count){
						longnode=ColNode;
					}
				}
				foreach(XmlNode ColNode in longnode.ChildNodes){
					List.Columns.Add(ColNode.Attributes["caption"].InnerText, 10, HorizontalAlignment.Left);
				}
				// 不正かどうかのカラム
				List.Columns.Add("Permitted", 10, HorizontalAlignment.Left);
			}
			/***************************************
			 * 行の設定
			 ***************************************/
			int IconIndex=CMonIcon.Idx("software");
			int IconIndexError=CMonIcon.Idx("software exclam");

			bool Permitted;
			foreach(XmlNode RowNode in NodeList){
				// A missing permitted attribute counts as not permitted; any text other than
				// exactly "false" counts as permitted, so "False" gives true.
				Permitted=(null==RowNode.Attributes["permitted"])?false:"false"!=RowNode.Attributes["permitted"].InnerText;
				ListViewItem Item=new ListViewItem(RowNode.Attributes["value"].InnerText, IconIndex);
				foreach(XmlNode SubNode in RowNode.ChildNodes){
					Item.SubItems.Add(SubNode.Attributes["value"].InnerText);
				}
				while(Item.SubItems.Count<List.Columns.Count-1) Item.SubItems.Add("");
				// bool.ToString writes "True" or "False".
				Item.SubItems.Add(Permitted.ToString());
				if(!Permitted){ // 不正なソフトウェアの場合はアイコンを置き換え
					// Replaces the plain software icon given in the constructor.
					Item.ImageIndex=IconIndexError;
				}
				List.Items.Add(Item);
			}
			// 列のサイズを合わせる
			foreach(ColumnHeader Col in List.Columns){
				// Width -2 sizes each column to fit both its header and its widest entry.
				Col.Width=-2;
			}

			UpdateNodeIconState(doc);

			// 描画再開
			View.ResumeLayout();
		}

		#endregion

		///////////////////////////////////////////////////////////////////////
		//
		// クローン
		//
		///////////////////////////////////////////////////////////////////////


		public override CClientMonDraw	Clone(TreeNode node, string postalCode)
		{
			return new CDrawSoftwareTableSubItem(View, node, postalCode, Function, XmlPath);
		}
	}
}
