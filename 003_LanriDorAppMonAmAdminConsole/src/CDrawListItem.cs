/*
 * Fetches service data for a tree node like the flat list view, but builds a three-column list.
 * Each top-level item carries its 1-based position in the third column, and a blank spacer row
 * separates consecutive items. After the list is filled, a raw LVM_SETCOLUMNORDERARRAY message
 * moves that third column to the front, and its width is set to zero. InitViewStyle turns sorting
 * off so the rows keep the order in which they were added.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using LanriDor.AppMon.AmAdminConsole;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// CDrawListItem の概要の説明です。
	/// </summary>
	class CDrawListItem : CClientMonDraw, IMonIconNodeUID
	{
		#region SendMessage
		private const int LVM_FIRST = 0x1000;
		/// <summary>
		/// List-view messages are numbered from LVM_FIRST; offset 58 is the Win32 message that sets
		/// the display order of columns.
		/// </summary>
		private const int LVM_SETCOLUMNORDERARRAY	= LVM_FIRST + 58;

		/// <summary>
		/// wParam carries the column count, and lParam, passed by ref, points at the first element
		/// of the order array.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessageA", SetLastError = true)]
		private static extern int SendMessage(
			int hwnd,
			int msg,
			int wParam,
			ref int lParam
			);
		#endregion

		private string					strIconUID;

		public string IconUID
		{
			get{
				return strIconUID;
			}
		}

		public CDrawListItem(CClientMonView view, TreeNode node, string postalCode, string function, string xmlpath):base(view, node, postalCode, function, xmlpath){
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
			View.lvDetails.HeaderStyle = ColumnHeaderStyle.Nonclickable; // リストアイテムの場合
			View.lvDetails.Sorting = System.Windows.Forms.SortOrder.None;
			// Clearing the sorter as well keeps each spacer row between the two items it
			// separates.
			View.lvDetails.ListViewItemSorter=null;
		}


		protected override void	DrawListView(string xmlData)
		{
			TreeView		Tree=this.View.tvClients;
			ListView		List=this.View.lvDetails;

			View.IconBlinker.Unsubscribe(this.Node);

			// A reply for a node that is no longer selected is dropped; the blinking was already
			// stopped above.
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

			// 列を作成
			List.Columns.Add("Field", 10, HorizontalAlignment.Left);
			List.Columns.Add("Value", 10, HorizontalAlignment.Left);
			List.Columns.Add("", 10, HorizontalAlignment.Center);	// 一般には見えない列

			XmlNodeList NodeList=doc.SelectNodes(XmlPath+"/item");
			string IconKey=XmlPath.Replace("/",".");
			IconKey=IconKey.Substring(1, XmlPath.Length-1);
			int Row=1;
			foreach(XmlNode TopNode in NodeList){
				int iconidx=CMonIcon.Idx(IconKey+"."+TopNode.Attributes["caption"].InnerText);
				ListViewItem Item=new ListViewItem(TopNode.Attributes["caption"].InnerText, iconidx);
				Item.SubItems.Add(TopNode.Attributes["value"].InnerText);
				// Only top-level rows get a number; subitem and spacer rows leave the third column
				// empty.
				Item.SubItems.Add(Row.ToString());
				List.Items.Add(Item);
				foreach(XmlNode SubNode in TopNode.ChildNodes){
					if("subitem"==SubNode.Name){
						iconidx=CMonIcon.Idx(IconKey+"."+TopNode.Attributes["caption"].InnerText);
						Item=new ListViewItem(SubNode.Attributes["caption"].InnerText, iconidx);
						Item.SubItems.Add(SubNode.Attributes["value"].InnerText);
						List.Items.Add(Item);
					}
				}
				// The test uses Row before the increment, so with three items, spacers follow
				// items 1 and 2 but not the last one.
				if(Row++<NodeList.Count){
					iconidx=CMonIcon.Idx("_null");
					Item=new ListViewItem("", iconidx);
					List.Items.Add(Item);
				}
			}
			// 列の順番を変更。デザイナ上で変更できないので、こうしておく。
			int [] colOrder = new int[3]{2,0, 1}; 
			// The order {2,0,1} shows column 2 first, then Field and Value.
			SendMessage((int)List.Handle, LVM_SETCOLUMNORDERARRAY, 3, ref colOrder[0]); 
			List.Columns[0].Width = -2;
			List.Columns[1].Width = -2;
			// Width 0 keeps the row-number column hidden.
			List.Columns[2].Width = 0;
			// Invalidate forces a repaint so the new column order and widths are drawn.
			List.Invalidate();
            

			UpdateNodeIconState(doc);

			// 描画を再開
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
			return new CDrawListItem(View, node, postalCode, Function, XmlPath);
		}
	}
}
