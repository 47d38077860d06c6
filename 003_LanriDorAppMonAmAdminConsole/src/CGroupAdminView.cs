/*
 * Shows the user groups held by a server service as list rows and lets the operator create, edit
 * and remove them. Each request goes out through QueryEngine.CallServiceFunction, and its reply
 * comes back later through FunctionCallResult, which dispatches on the "@function" value. A
 * get_groups reply rebuilds the list, and a create, update or delete reply triggers a reload. A
 * get_services reply refills ModulesAvailable, which New and Edit hand to CGroupEditDlg.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;

using LanriDor.AppMon;
using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class CGroupAdminView : CAmConsoleView
	{
		private System.Windows.Forms.Button btnNew;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.ListView lvDetails;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.MainMenu menuGroupAdmin;
		private System.Windows.Forms.MenuItem menuUsersGroup;
		private System.Windows.Forms.MenuItem menuNew;
		private System.Windows.Forms.MenuItem menuEdit;
		private System.Windows.Forms.MenuItem menuRemove;

		/// <summary>
		/// Service names from the latest get_services reply. The same list object is handed to the
		/// edit dialog by New and by Edit.
		/// </summary>
		protected ArrayList ModulesAvailable = new ArrayList();

		/// <summary>
		/// Used to track which column is being sorted, and to toggle sort direction.
		/// </summary>
		private int LastColumnSorted = -1;
		/// <summary>
		/// Flipped when the same column is clicked again, and reset to true when a different column
		/// is clicked.
		/// </summary>
		private bool Ascending = true;

		public CGroupAdminView()
		{
			InitializeComponent();

			// The icons are set up before they are attached, so the "users" index looked up in
			// DrawListView points into these lists.
			CMonIcon.InitializeIcons();
			lvDetails.LargeImageList = CMonIcon.Icon32;
			lvDetails.SmallImageList = CMonIcon.Icon16;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CGroupAdminView));
			this.btnNew = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lvDetails = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.button1 = new System.Windows.Forms.Button();
			this.menuGroupAdmin = new System.Windows.Forms.MainMenu();
			this.menuUsersGroup = new System.Windows.Forms.MenuItem();
			this.menuNew = new System.Windows.Forms.MenuItem();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuRemove = new System.Windows.Forms.MenuItem();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnNew
			// 
			this.btnNew.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnNew.Location = new System.Drawing.Point(0, 3);
			this.btnNew.Name = "btnNew";
			this.btnNew.Size = new System.Drawing.Size(77, 20);
			this.btnNew.TabIndex = 2;
			this.btnNew.Text = "New...";
			this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnEdit.Location = new System.Drawing.Point(78, 3);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(77, 20);
			this.btnEdit.TabIndex = 3;
			this.btnEdit.Text = "Edit...";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnRemove.Location = new System.Drawing.Point(166, 3);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(77, 20);
			this.btnRemove.TabIndex = 4;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnEdit);
			this.panel1.Controls.Add(this.btnRemove);
			this.panel1.Controls.Add(this.btnNew);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 75);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(584, 26);
			this.panel1.TabIndex = 1;
			// 
			// lvDetails
			// 
			this.lvDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2});
			this.lvDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvDetails.FullRowSelect = true;
			this.lvDetails.HideSelection = false;
			this.lvDetails.LabelWrap = false;
			this.lvDetails.Location = new System.Drawing.Point(0, 101);
			this.lvDetails.MultiSelect = false;
			this.lvDetails.Name = "lvDetails";
			this.lvDetails.Size = new System.Drawing.Size(584, 232);
			this.lvDetails.TabIndex = 0;
			this.lvDetails.View = System.Windows.Forms.View.Details;
			this.lvDetails.DoubleClick += new System.EventHandler(this.lvDetails_DoubleClick);
			this.lvDetails.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvDetails_ColumnClick);
			this.lvDetails.SelectedIndexChanged += new System.EventHandler(this.lvDetails_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Group Name";
			this.columnHeader1.Width = 580;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Permission";
			this.columnHeader2.Width = 46;
			// 
			// button1
			// 
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button1.Location = new System.Drawing.Point(453, 44);
			this.button1.Name = "button1";
			this.button1.TabIndex = 9;
			this.button1.Text = "button1";
			// 
			// menuGroupAdmin
			// 
			this.menuGroupAdmin.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.menuUsersGroup});
			// 
			// menuUsersGroup
			// 
			this.menuUsersGroup.Index = 0;
			this.menuUsersGroup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuNew,
																						   this.menuEdit,
																						   this.menuRemove});
			this.menuUsersGroup.MergeOrder = 1;
			this.menuUsersGroup.Text = "Users Group";
			// 
			// menuNew
			// 
			this.menuNew.Index = 0;
			this.menuNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.menuNew.Text = "New...";
			this.menuNew.Click += new System.EventHandler(this.btnNew_Click);
			// 
			// menuEdit
			// 
			this.menuEdit.Index = 1;
			this.menuEdit.Shortcut = System.Windows.Forms.Shortcut.F2;
			this.menuEdit.Text = "Edit...";
			this.menuEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// menuRemove
			// 
			this.menuRemove.Index = 2;
			this.menuRemove.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.menuRemove.Text = "Remove";
			this.menuRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// CGroupAdminView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(584, 349);
			this.Controls.Add(this.lvDetails);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.menuGroupAdmin;
			this.MinimumSize = new System.Drawing.Size(592, 404);
			this.Name = "CGroupAdminView";
			this.Text = "";
			this.Load += new System.EventHandler(this.CGroupAdminView_Load);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.Controls.SetChildIndex(this.lvDetails, 0);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void CGroupAdminView_Load(object sender, System.EventArgs e)
		{
			if(DesignMode)
				return;

			// Only the request is sent here; rows appear once FunctionCallResult receives the
			// get_groups reply. A false return is reported as permission denied.
			if(QueryEngine.CallServiceFunction( this, Server, Port, Service, "get_groups", "", null, true ))
				this.TextLabelSmall = "Querying...";
			else
			{
				CMsgBox.Error( this, "Permission denied.");
				this.TextLabelSmall = "";
			}

			this.Text = "User's Group on " + Server;
			this.TextLabelBig = "User's Groups";
			
			// load image resource
			ImageIcon = new Bitmap (System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("AmConsViews.Images.Group_Eskimo_s48.png"));
		}

		/// <summary>
		/// Every reply clears the status label first and is then routed by function name. Replies
		/// for any other function name are ignored.
		/// </summary>
		protected override void FunctionCallResult(object sender, CAmEventArgs ea)
		{
			this.TextLabelSmall = "";

			string function = (string)ea.Data["@function"];
			
			if("get_groups" == function)
				DrawListView( (string)ea.Data["data"] );
			else if("create_group" == function || "update_group" == function || "delete_group" == function)
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml( (string)ea.Data["data"] );
				// A create, update or delete reply must contain /details/function; its success
				// attribute gives the outcome and its text gives the message.
				XmlNode xmlFunc = xmlDoc.SelectSingleNode("/details/function");
				
				// Only the exact string "true" counts as success. Any other value shows the node
				// text as an error.
				if("true" == xmlFunc.Attributes["success"].InnerText)
				{
					// re-load
					QueryEngine.CallServiceFunction( this, Server, Port, Service, "get_groups", "", null, true );

					// On success, a message box appears only when the server sent non-empty text.
					if("" != xmlFunc.InnerText)
						CMsgBox.Inform( this, xmlFunc.InnerText );
				}
				else
					CMsgBox.Error( this, xmlFunc.InnerText );
			}
			else if("get_services" == function)
				CollectModulesAvailable( (string)ea.Data["data"] );
		}

		private void CollectModulesAvailable( string xmlData )
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml( xmlData );
			
			XmlNodeList xmlNodeL = xmlDoc.SelectNodes("/details/am_services/service");
			// The list is cleared first, so each reply replaces the previous names rather than
			// adding to them.
			ModulesAvailable.Clear();
			foreach(XmlNode xmlNode in xmlNodeL)
				ModulesAvailable.Add( xmlNode.Attributes["name"].InnerText );
		}

		private void DrawListView( string xmlData )
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml( xmlData );

			this.SuspendLayout();

			lvDetails.Items.Clear();
			XmlNodeList xmlNodeL = xmlDoc.SelectNodes("/details/groups/group");
			int iconIdx = CMonIcon.Idx("users");
			foreach(XmlNode xmlNode in xmlNodeL)
			{
				try
				{
					// Any missing name or editable attribute, or any child without a name, throws.
					// The empty catch then drops just that group while the rest still load.
					ListViewItem item = new ListViewItem(xmlNode.Attributes["name"].InnerText, iconIdx);

					string modules = "";
					// Child names are joined with commas and no trailing comma, so children A, B
					// and C give "A,B,C".
					for(int i=0; i<xmlNode.ChildNodes.Count; i++)
					{
						modules += xmlNode.ChildNodes[i].Attributes["name"].InnerText;
						if (i != xmlNode.ChildNodes.Count-1) modules += ",";
					}

					item.SubItems.Add( modules );

					// Lowercasing turns "True" into "true", which is the exact value
					// lvDetails_SelectedIndexChanged requires to enable editing.
					item.SubItems.Add( xmlNode.Attributes["editable"].InnerText.ToLower() );

					lvDetails.Items.Add( item );
				}
				catch
				{
				}
			}

			this.ResumeLayout();
			
			// A width of -2 sizes each column to fit both its header and its contents.
			foreach(ColumnHeader header in lvDetails.Columns)
				header.Width = -2;

			// Selecting the first row raises SelectedIndexChanged, which sets the Edit and Remove
			// state for that row.
			if(lvDetails.Items.Count > 0)
				lvDetails.Items[0].Selected = true;
		}

		private void btnNew_Click(object sender, System.EventArgs e)
		{
			// The service list is requested from ServerAdmin with the console credentials before
			// the dialog opens. The dialog then receives ModulesAvailable as it stands at that
			// moment.
			if(!QueryEngine.CallServiceFunction( this, 
				"__AM_CONSOLE__", "<AM_CONSOLE_PASSWORD>", 
				Server, Port, "ServerAdmin", "get_services", "", null, true ))
			{
				CMsgBox.Error( this, "Permission denied.");
				return;
			}

			CGroupEditDlg dlg = new CGroupEditDlg();

			dlg.CreateMode = true;
			dlg.ModulesAvailable = ModulesAvailable;
			if(DialogResult.OK != dlg.ShowDialog( this ))
				return;

			CAmSecurityCli cliSec = new CAmSecurityCli();

			string modulesStr = "";
			// Each module becomes its own escaped param element. For example, group "Ops" with
			// modules X and Y gives group_name Ops followed by two module params, X and Y.
			foreach(string module in dlg.Modules)
				modulesStr += string.Format("<param name='module' value='{0}'/>", SecurityElement.Escape( module ) );

			string data =
				string.Format(
					"<parameters><param name='group_name' value='{0}'/>" +
					"{1}</parameters>", 
					SecurityElement.Escape( dlg.GroupName ), modulesStr );

			if(!QueryEngine.CallServiceFunction( this, Server, Port, Service, "create_group", data, null, true ))
			{
				CMsgBox.Error( this, "Permission denied.");
				return;
			}
			// The "Processing..." label is cleared when the reply reaches FunctionCallResult.
			this.TextLabelSmall = "Processing...";
		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			if(0 == lvDetails.SelectedItems.Count)
				return;

			if(!QueryEngine.CallServiceFunction( this, 
				"__AM_CONSOLE__", "<AM_CONSOLE_PASSWORD>", 
				Server, Port, "ServerAdmin", "get_services", "", null, true ))
			{
				CMsgBox.Error( this, "Permission denied.");
				return;
			}

			ListViewItem item = lvDetails.SelectedItems[0];
			string groupName = item.Text;
			// The comma-joined cell from DrawListView is split back into names to preset the
			// dialog. An empty cell yields one empty-string element.
			string[] modules = item.SubItems[1].Text.Trim().Split(",".ToCharArray());

			CGroupEditDlg dlg = new CGroupEditDlg();

			dlg.CreateMode = false;
			dlg.ModulesAvailable = ModulesAvailable;
			dlg.Modules = modules;
			dlg.GroupName = groupName;
			if(DialogResult.OK != dlg.ShowDialog( this ))
				return;

			CAmSecurityCli cliSec = new CAmSecurityCli();

			string modulesStr = "";
			foreach(string module in dlg.Modules)
				modulesStr += string.Format("<param name='module' value='{0}'/>", SecurityElement.Escape( module ) );

			string data =
				string.Format(
					"<parameters><param name='group_name' value='{0}'/>" +
					"{1}</parameters>", 
					SecurityElement.Escape( dlg.GroupName ), modulesStr );

			if(!QueryEngine.CallServiceFunction( this, Server, Port, Service, "update_group", data, null, true ))
			{
				CMsgBox.Error( this, "Permission denied.");
				return;
			}
			this.TextLabelSmall = "Processing...";
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			if(0 == lvDetails.SelectedItems.Count)
				return;

			ListViewItem item = lvDetails.SelectedItems[0];
			string groupName = item.Text;

			if(DialogResult.No == CMsgBox.Question( this, String.Format("Do you want to remove group '{0}'?", groupName), false ))
				return;

			string data =
				string.Format(
					"<parameters><param name='group_name' value='{0}'/></parameters>", 
					SecurityElement.Escape( groupName ));

			// The label is set before sending and reset if the call fails, whereas New and Edit
			// set it only after a successful send.
			this.TextLabelSmall = "Processing...";
			if(!QueryEngine.CallServiceFunction( this, Server, Port, Service, "delete_group", data, null, true ))
			{
				CMsgBox.Error( this, "Permission denied.");
				this.TextLabelSmall = "";
			}
		}

		private void lvDetails_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Clicking column 0 sorts ascending, clicking it again sorts descending, and then
			// clicking column 1 starts ascending again.
			Ascending = (e.Column == LastColumnSorted) ? !Ascending : true;
			LastColumnSorted = e.Column;
			lvDetails.ListViewItemSorter = new CListViewTextComparer(e.Column, Ascending);
			lvDetails.Sort();
		}

		private void lvDetails_DoubleClick(object sender, System.EventArgs e)
		{
			// Button.PerformClick does nothing while the button is disabled, so double-clicking a
			// row that is not editable has no effect.
			btnEdit.PerformClick();
		}

		private void lvDetails_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(lvDetails.SelectedItems.Count > 0)
			{
				// The status label shows the selected group's name.
				this.TextLabelSmall = lvDetails.SelectedItems[0].Text;
				// Edit and Remove are enabled only when the row's third cell is exactly "true"; their
				// menu items (F2, Del) follow. When the selection becomes empty, they keep whatever
				// state they last had.
				btnEdit.Enabled = btnRemove.Enabled = menuEdit.Enabled = menuRemove.Enabled = (("true" == lvDetails.SelectedItems[0].SubItems[2].Text) ? true : false);
			}
		}
	}
}
