/*
 * Fetches table data for a tree node like the other service-backed views and draws it as a
 * sortable table. Columns come from the reply: the first is captioned from the first item, and the
 * rest from the children of the item with the most children. Each row is the item's value followed
 * by its children's values, and every row uses one icon looked up from the XML path.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using LanriDor.AppMon.AmAdminConsole;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// CDrawTableSubItem の概要の説明です。
	/// </summary>
	class CDrawTableSubItem : CClientMonDraw, IMonIconNodeUID
	{
		private string					strIconUID;

		public string IconUID
		{
			get{
				return strIconUID;
			}
		}

		public CDrawTableSubItem(CClientMonView view, TreeNode node, string postalCode, string function, string xmlpath):base(view, node, postalCode, function, xmlpath){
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

			// A reply for a node that is no longer selected is dropped; the blinking is stopped
			// above in either case.
			if(Node!=Tree.SelectedNode){
				// 削除されたとして終了
				return;
			}

			XmlDocument	doc=new XmlDocument();
			doc.LoadXml(xmlData);

			// まだ描画が終っていないかもしれないので一時停止
			View.SuspendLayout();


			//「Load all items when control is created」がオンならば、次の Clear メソッドの呼び出しで問題が起こりますが、それ以外はここでクリアしなくて良い
			// ここでクリア
			List.Items.Clear();
			List.Columns.Clear();
			

			/***************************************
			 * 列の設定処理
			 ***************************************/
			XmlNodeList NodeList=doc.SelectNodes(XmlPath+"/item");

			// An empty reply leaves the list with no columns and no rows.
			if(NodeList.Count>0){
				List.Columns.Add(NodeList[0].Attributes["caption"].InnerText, 10, HorizontalAlignment.Left);
				XmlNode longnode=NodeList[0];
				foreach(XmlNode ColNode in NodeList){
					// Ties keep the earliest item, since only a strictly larger child count
					// replaces it.
					if(longnode.ChildNodes.Count<ColNode.ChildNodes.Count){
						longnode=ColNode;
					}
				}
				foreach(XmlNode ColNode in longnode.ChildNodes){
					List.Columns.Add(ColNode.Attributes["caption"].InnerText, 10, HorizontalAlignment.Left);
				}
			}
			/***************************************
			 * 行の設定
			 ***************************************/
			string IconKey=XmlPath.Replace("/",".");
			// For XmlPath "/a/b" the key becomes "a.b"; an empty XmlPath makes Substring throw.
			IconKey=IconKey.Substring(1, XmlPath.Length-1);
			int IconIndex=CMonIcon.Idx(IconKey);

			foreach(XmlNode RowNode in NodeList){
				ListViewItem Item=new ListViewItem(RowNode.Attributes["value"].InnerText, IconIndex);
				foreach(XmlNode SubNode in RowNode.ChildNodes){
					// No padding is added, so rows with fewer children than the widest item leave
					// their trailing cells empty.
					Item.SubItems.Add(SubNode.Attributes["value"].InnerText);
				}
				List.Items.Add(Item);
			}
			// 列のサイズを合わせる
			foreach(ColumnHeader Col in List.Columns){
				// -2 fits each column to its header and its widest entry.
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
			// The clone shares View, Function and XmlPath but gets its own node, postal code and
			// IconUID.
			return new CDrawTableSubItem(View, node, postalCode, Function, XmlPath);
		}
	}
}
