/*
 * Requests software data for a tree node and draws the XML reply as blocks of rows in the details
 * list view, each item marked as permitted or not. NodeExecute builds a parameters XML string,
 * starts the icon blinker on the node and passes the call, with this object, to the query engine.
 * DrawListView stops the blinker and drops the data unless its node is still selected. It then
 * adds one block of rows per item and sets the column order through a native list-view message.
 * Clone binds a new instance to another node and postal code, keeping the same function and XML
 * path.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// 在清單中顯示軟體項目及其是否被允許。
	/// </summary>
	internal class CDrawSoftwareListItem : CClientMonDraw, IMonIconNodeUID
	{
		#region field

		private const int LVM_FIRST = 0x1000;
		/// <summary>
		/// 0x1000 + 58 gives the Win32 list-view message that sets the display order of columns;
		/// DrawListView sends it once.
		/// </summary>
		private const int LVM_SETCOLUMNORDERARRAY = LVM_FIRST + 58;
		private string strIconUID;

		#endregion field

		#region DllImport

		[DllImport("user32.dll", EntryPoint = "SendMessageA", SetLastError = true)]
		private static extern int SendMessage(int hwnd, int msg, int wParam, ref int lParam);

		#endregion DllImport

		#region property

		public string IconUID
		{
			get { return strIconUID; }
		}

		#endregion property

		#region ctor

		public CDrawSoftwareListItem(CClientMonView view, TreeNode node, string postalCode, string function, string xmlpath)
			: base(view, node, postalCode, function, xmlpath)
		{
			this.Node = node;
			this.Function = function;
			this.XmlPath = xmlpath;
			// Each instance gets its own GUID as IconUID, clones included, because Clone calls
			// this constructor.
			this.strIconUID = System.Guid.NewGuid().ToString();
		}

		#endregion ctor

		#region implement

		#region virtual

		public override bool NodeExecute(string parameters)
		{
			String fmt = "<parameters>" +
				"<param name='id' value='{0}'/>" +
				"<param name='path' value='{1}'/>" +
				"{2}</parameters>";
			String arg = String.Format(fmt, this.PostalCode, this.XmlPath, parameters);
			// Blinking starts before the call. If the call reports failure it stops at once;
			// otherwise DrawListView stops it.
			View.IconBlinker.Subscribe(this.Node, View.lvDetails);
			if (!View.QueryEngine.CallServiceFunction(View, View.Server, View.Port,
				View.Service, this.Function, arg, this, this.ForceRefresh))
			{
				View.IconBlinker.Unsubscribe(this.Node);
				return false;
			}
			return true;
		}

		protected override void InitViewStyle()
		{
			//listView显示方式
			View.lvDetails.View = System.Windows.Forms.View.Details;
			//是否显示网格Table线
			View.lvDetails.GridLines = true;
			View.lvDetails.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			View.lvDetails.Sorting = SortOrder.None;
			View.lvDetails.ListViewItemSorter = null;
		}

		protected override void DrawListView(String xmlData)
		{
			TreeView tv = View.tvClients;
			ListView listView = View.lvDetails;

			// Blinking stops before the selection check, so it also ends when the data is dropped
			// because the user selected another node.
			View.IconBlinker.Unsubscribe(this.Node);
			if (this.Node != tv.SelectedNode)
				return;

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xmlData);

			View.SuspendLayout();

			listView.Items.Clear();

			listView.Columns.Clear();
			listView.Columns.Add("Field", 10, HorizontalAlignment.Left);
			listView.Columns.Add("Value", 10, HorizontalAlignment.Left);
			listView.Columns.Add("", 10, HorizontalAlignment.Right);

			XmlNodeList items = doc.SelectNodes(this.XmlPath + "/item");
			int iconSoftOk, iconSoftError, iconNull;
			iconSoftOk = CMonIcon.Idx("software");
			iconSoftError = CMonIcon.Idx("software exclam");
			iconNull = CMonIcon.Idx("_null");
			int num = 1;
			foreach (XmlNode item in items)
			{
				// An item counts as permitted only if the attribute exists and is not exactly
				// "false". A missing attribute means not permitted, while "False" means permitted
				// because the comparison is case-sensitive.
				bool bPermitted =
					(item.Attributes["permitted"] != null) &&
					(String.Compare("false", item.Attributes["permitted"].InnerText) != 0);
				int icon = (!bPermitted) ? iconSoftError : iconSoftOk;

				ListViewItem it = new ListViewItem(item.Attributes["caption"].InnerText, icon);
				it.SubItems.Add(item.Attributes["value"].InnerText);
				// Only the first row of each block shows the 1-based item number. The item must
				// carry both caption and value attributes, or this code throws.
				it.SubItems.Add(num.ToString());
				listView.Items.Add(it);
				foreach (XmlNode array in item.ChildNodes)
				{
					if (String.Compare("subitem", array.Name) == 0)
					{
						it = new ListViewItem(array.Attributes["caption"].InnerText, iconNull);
						it.SubItems.Add(array.Attributes["value"].InnerText);
						listView.Items.Add(it);
					}
				}
				it = new ListViewItem("Permitted", iconNull);
				it.SubItems.Add(bPermitted.ToString());
				listView.Items.Add(it);

				// num is compared before it is incremented. With 3 items, blank separator rows
				// follow items 1 and 2 but not item 3.
				if (num++ < items.Count)
				{
					it = new ListViewItem("", CMonIcon.Idx("_null"));
					listView.Items.Add(it);
				}
			}
			// Show the number column first
			int[] lv_columnorder = new int[3] { 2, 0, 1 };
			SendMessage(listView.Handle.ToInt32(), LVM_SETCOLUMNORDERARRAY, 3, ref lv_columnorder[0]);


			// -2 autosizes a column using its header, and -1 autosizes it to its longest entry.
			listView.Columns[0].Width = -2;
			listView.Columns[1].Width = -2;
			listView.Columns[2].Width = -1;
			listView.Invalidate();
			this.UpdateNodeIconState(doc);
			View.ResumeLayout();
		}

		#endregion virtual

		public override CClientMonDraw Clone(TreeNode node, String postalCode)
		{
			return new CDrawSoftwareListItem(View, node, postalCode, Function, this.XmlPath);
		}

		#endregion implement
	}
}
