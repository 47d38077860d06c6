/*
 * Lists user accounts from a remote service and lets the operator create, edit and remove them. On
 * load it sends "get_users". Replies come back through FunctionCallResult, which redraws the list,
 * re-queries after a successful create, update or delete, or refills the group list from
 * "get_groups". The buttons, the menu items (Ins, F2 and Del shortcuts) and a double-click on a
 * row share the same handlers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using System.Text;
using System.Resources;

using LanriDor.AppMon;
using LanriDor.AppMon.AmAdmin;
using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class CUserAdminView : LanriDor.AppMon.AmAdminConsole.CAmConsoleView
	{
		private System.Windows.Forms.Button btnNew;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.ListView lvDetails;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.MainMenu menuUserAdmin;
		private System.Windows.Forms.MenuItem menuUsers;
		private System.Windows.Forms.MenuItem menuNew;
		private System.Windows.Forms.MenuItem menuEdit;
		private System.Windows.Forms.MenuItem menuRemove;

		/// <summary>
		/// The same ArrayList instance is handed to each edit dialog. CollectGroupsAvailable clears
		/// and refills it in place, so the dialog sees whatever the latest "get_groups" reply put
		/// there.
		/// </summary>
		protected ArrayList  GroupsAvailable = new ArrayList();

		/// <summary>
		/// A value of -1 means no column has been sorted yet, so the first click on any column
		/// sorts ascending.
		/// </summary>
		private int  LastColumnSorted = -1;
		private bool Ascending = true;

		public CUserAdminView()
		{
			InitializeComponent();

			// - Construct icons
			CMonIcon.InitializeIcons();

			// CMonIcon.InitializeIcons must run first so these image lists exist before
			// CMonIcon.Idx is used in DrawListView.
			lvDetails.LargeImageList = CMonIcon.Icon32;
			lvDetails.SmallImageList = CMonIcon.Icon16;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CUserAdminView));
			this.btnNew = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lvDetails = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.menuUserAdmin = new System.Windows.Forms.MainMenu();
			this.menuUsers = new System.Windows.Forms.MenuItem();
			this.menuNew = new System.Windows.Forms.MenuItem();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuRemove = new System.Windows.Forms.MenuItem();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnNew
			// 
			this.btnNew.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnNew.Location = new System.Drawing.Point(0, 3);
			this.btnNew.Name = "btnNew";
			this.btnNew.Size = new System.Drawing.Size(77, 20);
			this.btnNew.TabIndex = 2;
			this.btnNew.Text = "New...";
			this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnEdit.Location = new System.Drawing.Point(78, 3);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(77, 20);
			this.btnEdit.TabIndex = 3;
			this.btnEdit.Text = "Edit...";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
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
			this.columnHeader1.Text = "User Name";
			this.columnHeader1.Width = 580;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Groups";
			this.columnHeader2.Width = 46;
			// 
			// menuUserAdmin
			// 
			this.menuUserAdmin.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuUsers});
			// 
			// menuUsers
			// 
			this.menuUsers.Index = 0;
			this.menuUsers.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuNew,
																					  this.menuEdit,
																					  this.menuRemove});
			this.menuUsers.MergeOrder = 1;
			this.menuUsers.Text = "Users";
			// 
			// menuNew
			// 
			this.menuNew.Index = 0;
			this.menuNew.Shortcut = System.Windows.Forms.Shortcut.Ins;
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
			// CUserAdminView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(584, 349);
			this.Controls.Add(this.lvDetails);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.menuUserAdmin;
			this.MinimumSize = new System.Drawing.Size(592, 404);
			this.Name = "CUserAdminView";
			this.Text = "";
			this.Load += new System.EventHandler(this.CUserAdminView_Load);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.Controls.SetChildIndex(this.lvDetails, 0);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#region IAmConsoleView Members

		// - Execute a query when this view is loaded
		private void CUserAdminView_Load(object sender, System.EventArgs e)
		{
			// Skips the service call while the form is being edited in the designer.
			if ( DesignMode )
				return;

			// A false return from CallServiceFunction is reported as a permission failure
			// everywhere in this view.
			if ( false == QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_users", "", null, true) )
			{
				CMsgBox.Error(this, "Permission denied.");
				// No reply will come to clear the status, so it is cleared here.
				TextLabelSmall = "";
			}
			else
				TextLabelSmall = "Querying...";

			this.Text = "User Account on "+Server;
			TextLabelBig = "User Account";
			// Loads the header image from a resource embedded in the executing assembly.
			ImageIcon = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("AmConsViews.Images.Eskimo48.png"));
		}

		protected override void FunctionCallResult(object sender, CAmEventArgs ea)
		{
			// Clears the "Querying..." or "Processing..." status set when the request was sent.
			TextLabelSmall = "";

			string function = (string)ea.Data["@function"];

			if ( "get_users" == function )
			{
				DrawListView((string)ea.Data["data"]);
			}
			else if ( "create_user" == function || "update_user" == function || "delete_user" == function )
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml((string)ea.Data["data"]);
				XmlNode xnFunc = doc.SelectSingleNode("/details/function");

				// Only the exact text "true" counts as success. On success the element text is
				// optional information; on failure it is the error message.
				if ( "true" == (string)xnFunc.Attributes["success"].InnerText )
				{
					// Refresh view
					QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_users", "", null, true);

					// An empty message produces no popup.
					if ( "" != xnFunc.InnerText )
						CMsgBox.Inform(this, xnFunc.InnerText);
				}
				else
					CMsgBox.Error(this, xnFunc.InnerText);
			}
			else if ( "get_groups" == function )
			{
				CollectGroupsAvailable((string)ea.Data["data"]);
			}
		}

		private void CollectGroupsAvailable(string xmlData)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xmlData);

			XmlNodeList	xnlGroups = doc.SelectNodes("/details/groups/group");

			// Clearing first stops repeated "get_groups" replies from piling up duplicate names.
			GroupsAvailable.Clear();

			foreach ( XmlNode xnGroup in xnlGroups )
			{
				GroupsAvailable.Add(xnGroup.Attributes["name"].InnerText);
			}
		}

		private void DrawListView(string xmlData)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xmlData);

			// ============================
			SuspendLayout();
			// ============================

			// Recreate the list view
			lvDetails.Items.Clear();

			XmlNodeList xnlUsers = doc.SelectNodes("/details/users/user");

			// Every row uses the same "user" icon index.
			int image = CMonIcon.Idx("user");
			foreach ( XmlNode xnUser in xnlUsers )
			{
				ListViewItem lvi = lvDetails.Items.Add(xnUser.Attributes["name"].InnerText, image);

				// loop thru all 'group nodes'
				string groups = "";

				// Each child node of a user is read as a group and joined with commas. For
				// example, children A, B and C give "A,B,C", and a user with no children gets "".
				for ( int j = 0; j < xnUser.ChildNodes.Count; j++ )
				{
					groups += xnUser.ChildNodes[j].Attributes["name"].InnerText;

					// if this isn't the last node, concatenate the result with a comma
					if ( j != xnUser.ChildNodes.Count-1 )
						groups += ",";
				}

				lvi.SubItems.Add(groups);
			}

			// ============================
			ResumeLayout();
			// ============================

			// Perform column auto-fit
			foreach ( ColumnHeader ch in lvDetails.Columns )
				ch.Width = -2;  // -1 - fit to content, -2 - fit to header

			// Selecting the first row gives Edit and Remove a target and, through
			// SelectedIndexChanged, shows that user's name in the status.
			if ( lvDetails.Items.Count > 0 )
				lvDetails.Items[0].Selected = true;
		}
		#endregion

		private void btnNew_Click(object sender, System.EventArgs e)
		{
			if ( false == QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_groups", "", null, true) )
			{
				CMsgBox.Error(this, "Permission denied.");
				return;
			}

			CUserEditDlg uedlg = new CUserEditDlg();

			uedlg.CreateMode		= true;
			uedlg.GroupsAvailable	= GroupsAvailable;

			if ( DialogResult.OK != uedlg.ShowDialog(this) )
				return;

			CAmSecurity sec = new CAmSecurityCli();

			// The hash covers the user name joined directly to the password. For example, "bob"
			// and "pw" hash the UTF-8 bytes of "bobpw", so the same password gives a different
			// hash for each user.
			byte[] hash = sec.Hash(Encoding.UTF8.GetBytes(uedlg.UserName+uedlg.Password));
	
			string pwd = System.Convert.ToBase64String(hash);

			string groups = "";

			foreach ( string g in uedlg.Groups )
			{
				// SecurityElement.Escape turns XML-special characters in group names into entities
				// so they fit inside a single-quoted attribute.
				groups += string.Format("<param name='group' value='{0}'/>", System.Security.SecurityElement.Escape(g));
			}

			// The password goes in unescaped because Base64 output uses only letters, digits, '+',
			// '/' and '='.
			string args = string.Format("<parameters><param name='user_name' value='{0}'/><param name='password' value='{1}'/>{2}</parameters>", System.Security.SecurityElement.Escape(uedlg.UserName), pwd,groups);

			if ( false == QueryEngine.CallServiceFunction(this, Server, Port, Service, "create_user", args, null, true) )
			{
				CMsgBox.Error(this, "Permission denied.");
				return;
			}
									
			TextLabelSmall = "Processing...";
		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			if ( 0 == lvDetails.SelectedItems.Count )
				return;

			if ( false == QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_groups", "", null, true) )
			{
				CMsgBox.Error(this, "Permission denied.");
				return;
			}
			
			ListViewItem lvi = lvDetails.SelectedItems[0];

			string userName = lvi.Text;
			// Rebuilds the group array from the comma-joined text that DrawListView wrote into the
			// second column.
			string []groups = lvi.SubItems[1].Text.Trim().Split(",".ToCharArray());

			CUserEditDlg uedlg = new CUserEditDlg();

			uedlg.CreateMode		= false;
			uedlg.GroupsAvailable	= GroupsAvailable;
			uedlg.Groups			= groups;
			uedlg.UserName			= userName;
			// This placeholder tells the code below whether the operator typed a new password.
			uedlg.Password			= "__dummy__";

			if ( DialogResult.OK != uedlg.ShowDialog(this) )
				return;

			CAmSecurity sec = new CAmSecurityCli();
			
			string pwd = "";
			// If the placeholder is unchanged, no password parameter is sent, so only the name and
			// groups go in the update.
			if ( "__dummy__" != uedlg.Password )
			{
				byte[] hash = sec.Hash(Encoding.UTF8.GetBytes(uedlg.UserName+uedlg.Password));
	
				pwd = string.Format(
					"<param name='password' value='{0}'/>",
					System.Convert.ToBase64String(hash)
					);
			}

			string grps = "";
			foreach ( string g in uedlg.Groups )
			{
				grps += string.Format("<param name='group' value='{0}'/>", System.Security.SecurityElement.Escape(g));
			}

			// The arguments are the user name, then the optional password element, then one
			// element per group.
			string args = string.Format("<parameters><param name='user_name' value='{0}'/>{1}{2}</parameters>", System.Security.SecurityElement.Escape(uedlg.UserName), pwd, grps);

			if ( false == QueryEngine.CallServiceFunction(this, Server, Port, Service, "update_user", args, null, true) )
			{
				CMsgBox.Error(this, "Permission denied.");
				return;
			}

			TextLabelSmall = "Processing...";
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			if ( 0 == lvDetails.SelectedItems.Count )
				return;

			ListViewItem lvi = lvDetails.SelectedItems[0];

			string userName = lvi.Text;

			// Confirm the selected user
			if ( DialogResult.No == CMsgBox.Question(this, string.Format("Do you want to remove user '{0}'?", userName), false) )
				return;

			string args = string.Format("<parameters><param name='user_name' value='{0}'/></parameters>", System.Security.SecurityElement.Escape(userName));

			// Unlike New and Edit, the status is set before the call, so it has to be cleared
			// again if the call fails.
			TextLabelSmall = "Processing...";

			if ( false == QueryEngine.CallServiceFunction(this, Server, Port, Service, "delete_user", args, null, true) )
			{
				CMsgBox.Error(this, "Permission denied.");
				TextLabelSmall = "";
				return;
			}
		}

		private void lvDetails_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Clicking the same column again flips the direction, and a different column starts
			// ascending. For example, clicking column 0 gives ascending, clicking it again gives
			// descending, and then clicking column 1 gives ascending.
			Ascending = (e.Column == LastColumnSorted) ? !Ascending : true;

			LastColumnSorted = e.Column;

			IComparer itemComparer = new CListViewTextComparer(e.Column, Ascending);

			lvDetails.ListViewItemSorter = itemComparer;

			lvDetails.Sort();
		}

		/// <summary>
		/// Double-clicking a row goes through the same path as the Edit button, including its check
		/// for an empty selection.
		/// </summary>
		private void lvDetails_DoubleClick(object sender, System.EventArgs e)
		{
			// Edit user
			btnEdit.PerformClick();
		}

		/// <summary>
		/// When the selection becomes empty, the previous status text stays in place.
		/// </summary>
		private void lvDetails_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// change the status bar
			if ( lvDetails.SelectedItems.Count > 0 )
				TextLabelSmall = lvDetails.SelectedItems[0].Text;
		}
	}
}
