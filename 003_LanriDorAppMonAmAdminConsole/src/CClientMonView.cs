/*
 * Runs a client monitor window with a client tree on the left and a details list on the right,
 * filled from asynchronous service calls through QueryEngine. FunctionCallResult handles each
 * reply by its function name. The first get_client_list reply is held in DelayHit until
 * get_category_detail has built InfoTreeMaster, and only then is it drawn. Three timers drive
 * polling: TreeTimer debounces tree selection, ClientTimer polls the client list, and RefreshTimer
 * periodically asks the server to refresh and restarts ClientTimer. Grouping and filtering
 * settings live in static AClientTree members, which this view writes and which the tree-drawing
 * code reads.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Threading;

using LanriDor.AppMon.AmAdminEvent;
using LanriDor.AppMon.AmAdminConsole;

namespace LanriDor.AppMon.AmAdminConsole {
	public class CClientMonView : CAmConsoleView {
		public bool FilterClicked = false;
		private ClientMonProgressBar ProgressBar;

		public int ChangedClientCount = 0;
		public int NewClientCount = 0;
		/// <summary>
		/// Restarted on every tree selection change, so only the last selection within 275 ms
		/// triggers a data query.
		/// </summary>
		System.Windows.Forms.Timer TreeTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Polls get_client_list; its interval grows after each tick, which limits how many polls
		/// follow each restart.
		/// </summary>
		System.Windows.Forms.Timer ClientTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Fires every 90 seconds to request refresh_client_list and reset ClientTimer back to its
		/// 2 second start.
		/// </summary>
		System.Windows.Forms.Timer RefreshTimer = new System.Windows.Forms.Timer();

		/// <summary>
		/// Category tree built from the get_category_detail reply and used as the template for
		/// client subtrees and the filter dialog. While it is null, UpdateCommandUI keeps the menu,
		/// Filter and Custom Data disabled.
		/// </summary>
		public TreeNode InfoTreeMaster = null;
		/// <summary>
		/// Holds get_client_list data that arrived before InfoTreeMaster existed, so it can be
		/// drawn once the category tree is ready.
		/// </summary>
		private string DelayHit = null;
		/// <summary>
		/// Guards InfoTreeMaster while it is rebuilt and while a reply draws against it.
		/// </summary>
		private Mutex InfoTreeMasterMutex = new Mutex(false);

		bool NumericSort = true;
		/// <summary>
		/// A value of -1 means no column is sorted yet, so the first header click always sorts
		/// ascending.
		/// </summary>
		int LastColumnSorted = -1;
		bool Ascending = true;

		public TreeView tvClients;
		private Splitter splitter1;
		public ListView lvDetails;
		public Panel pnlCmd;
		private Button btnFilter;
		private Button btnCustomData;

		private MainMenu menuClientMon;
		private MenuItem menuClients;
		private MenuItem menuCustomData;
		private MenuItem menuFilter;
		private MenuItem menuItem5;
		private Button btnTerminate;
		private Button btnAccept;
		private MenuItem menuAcceptData;
		private MenuItem menuTerminate;

		private CheckBox chkRealtime;
		private MenuItem menuItem3;
		private MenuItem menuRealtime;
		private MenuItem menuAcceptAll;
		private MenuItem menuClientsTaking;
		private MenuItem menuAssetChanged;
		private Button btnView;
		private MenuItem menuLicenseControl;
		private Panel panel2;
		private MenuItem menuGrouping;
		private Panel panelGroupFilter;
		private ComboBox cboGrouping;
		private ComboBox cboFiltering;
		private TextBox txtFiltering;
		private Button btnGroupFilterStart;
		private CheckBox chkGrouping;
		private CheckBox chkFiltering;

		public CIconBlink IconBlinker;

		/// <summary>
		/// Icons must be initialized before their image lists are assigned to the tree and list.
		/// The timers are only configured here; CClientMonView_Load starts them.
		/// </summary>
		public CClientMonView() {
			IconBlinker = new CIconBlink();

			InitializeComponent();
			CMonIcon.InitializeIcons();
			this.tvClients.ImageList          = CMonIcon.Icon16;
			this.lvDetails.LargeImageList = CMonIcon.Icon32;
			this.lvDetails.SmallImageList = CMonIcon.Icon16;

			TreeTimer.Interval = 275;
			TreeTimer.Tick += new EventHandler(this.TreeTimer_Tick);

			ClientTimer.Interval = 2000;
			ClientTimer.Tick += new EventHandler(this.ClientTimer_Tick);

			RefreshTimer.Interval = 90000;
			RefreshTimer.Tick += new EventHandler(this.RefreshTimer_Tick);

			this.FilterClicked = false;
		}

		override protected void Dispose( bool disposing ) {
			// The timers are not components of the view: stop them with it.
			if( disposing ) { TreeTimer.Dispose(); ClientTimer.Dispose(); RefreshTimer.Dispose(); }
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CClientMonView));
			this.tvClients = new System.Windows.Forms.TreeView();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.lvDetails = new System.Windows.Forms.ListView();
			this.pnlCmd = new System.Windows.Forms.Panel();
			this.chkRealtime = new System.Windows.Forms.CheckBox();
			this.btnFilter = new System.Windows.Forms.Button();
			this.btnView = new System.Windows.Forms.Button();
			this.btnCustomData = new System.Windows.Forms.Button();
			this.btnTerminate = new System.Windows.Forms.Button();
			this.btnAccept = new System.Windows.Forms.Button();
			this.menuClientMon = new System.Windows.Forms.MainMenu();
			this.menuClients = new System.Windows.Forms.MenuItem();
			this.menuRealtime = new System.Windows.Forms.MenuItem();
			this.menuFilter = new System.Windows.Forms.MenuItem();
			this.menuAssetChanged = new System.Windows.Forms.MenuItem();
			this.menuGrouping = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuCustomData = new System.Windows.Forms.MenuItem();
			this.menuAcceptData = new System.Windows.Forms.MenuItem();
			this.menuAcceptAll = new System.Windows.Forms.MenuItem();
			this.menuTerminate = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuLicenseControl = new System.Windows.Forms.MenuItem();
			this.menuClientsTaking = new System.Windows.Forms.MenuItem();
			this.panelGroupFilter = new System.Windows.Forms.Panel();
			this.chkFiltering = new System.Windows.Forms.CheckBox();
			this.chkGrouping = new System.Windows.Forms.CheckBox();
			this.btnGroupFilterStart = new System.Windows.Forms.Button();
			this.txtFiltering = new System.Windows.Forms.TextBox();
			this.cboFiltering = new System.Windows.Forms.ComboBox();
			this.cboGrouping = new System.Windows.Forms.ComboBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.pnlCmd.SuspendLayout();
			this.panelGroupFilter.SuspendLayout();
			this.SuspendLayout();
			// 
			// tvClients
			// 
			this.tvClients.Dock = System.Windows.Forms.DockStyle.Left;
			this.tvClients.HideSelection = false;
			this.tvClients.ImageIndex = -1;
			this.tvClients.Location = new System.Drawing.Point(0, 110);
			this.tvClients.Name = "tvClients";
			this.tvClients.PathSeparator = " - ";
			this.tvClients.SelectedImageIndex = -1;
			this.tvClients.Size = new System.Drawing.Size(204, 284);
			this.tvClients.Sorted = true;
			this.tvClients.TabIndex = 1;
			this.tvClients.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvClients_AfterSelect);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(204, 110);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 284);
			this.splitter1.TabIndex = 5;
			this.splitter1.TabStop = false;
			// 
			// lvDetails
			// 
			this.lvDetails.AllowColumnReorder = true;
			this.lvDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvDetails.FullRowSelect = true;
			this.lvDetails.HideSelection = false;
			this.lvDetails.Location = new System.Drawing.Point(207, 139);
			this.lvDetails.MultiSelect = false;
			this.lvDetails.Name = "lvDetails";
			this.lvDetails.Size = new System.Drawing.Size(508, 255);
			this.lvDetails.TabIndex = 3;
			this.lvDetails.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lvDetails_KeyPress);
			this.lvDetails.DoubleClick += new System.EventHandler(this.lvDetails_DoubleClick);
			this.lvDetails.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvDetails_ColumnClick);
			this.lvDetails.SelectedIndexChanged += new System.EventHandler(this.lvDetails_SelectedIndexChanged);
			// 
			// pnlCmd
			// 
			this.pnlCmd.Controls.Add(this.chkRealtime);
			this.pnlCmd.Controls.Add(this.btnFilter);
			this.pnlCmd.Controls.Add(this.btnView);
			this.pnlCmd.Controls.Add(this.btnCustomData);
			this.pnlCmd.Controls.Add(this.btnTerminate);
			this.pnlCmd.Controls.Add(this.btnAccept);
			this.pnlCmd.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlCmd.Location = new System.Drawing.Point(207, 110);
			this.pnlCmd.Name = "pnlCmd";
			this.pnlCmd.Size = new System.Drawing.Size(508, 29);
			this.pnlCmd.TabIndex = 2;
			// 
			// chkRealtime
			// 
			this.chkRealtime.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkRealtime.Location = new System.Drawing.Point(10, 4);
			this.chkRealtime.Name = "chkRealtime";
			this.chkRealtime.Size = new System.Drawing.Size(90, 24);
			this.chkRealtime.TabIndex = 0;
			this.chkRealtime.Text = "Realtime Data";
			this.chkRealtime.Click += new System.EventHandler(this.chkRealtime_Click);
			// 
			// btnFilter
			// 
			this.btnFilter.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnFilter.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnFilter.Location = new System.Drawing.Point(108, 5);
			this.btnFilter.Name = "btnFilter";
			this.btnFilter.Size = new System.Drawing.Size(74, 21);
			this.btnFilter.TabIndex = 1;
			this.btnFilter.Text = "Filter";
			this.btnFilter.Click += new System.EventHandler(this.OnFilter_Click);
			// 
			// btnView
			// 
			this.btnView.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnView.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnView.Location = new System.Drawing.Point(424, 5);
			this.btnView.Name = "btnView";
			this.btnView.Size = new System.Drawing.Size(80, 21);
			this.btnView.TabIndex = 5;
			this.btnView.Text = "Table View";
			this.btnView.Click += new System.EventHandler(this.btnView_Click);
			// 
			// btnCustomData
			// 
			this.btnCustomData.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCustomData.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnCustomData.Location = new System.Drawing.Point(192, 5);
			this.btnCustomData.Name = "btnCustomData";
			this.btnCustomData.Size = new System.Drawing.Size(74, 21);
			this.btnCustomData.TabIndex = 2;
			this.btnCustomData.Text = "Custom Data";
			this.btnCustomData.Click += new System.EventHandler(this.OnCustomData_Click);
			// 
			// btnTerminate
			// 
			this.btnTerminate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnTerminate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnTerminate.Location = new System.Drawing.Point(340, 5);
			this.btnTerminate.Name = "btnTerminate";
			this.btnTerminate.Size = new System.Drawing.Size(74, 21);
			this.btnTerminate.TabIndex = 4;
			this.btnTerminate.Text = "Terminate";
			this.btnTerminate.Click += new System.EventHandler(this.OnTerminate_Click);
			// 
			// btnAccept
			// 
			this.btnAccept.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAccept.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnAccept.Location = new System.Drawing.Point(266, 5);
			this.btnAccept.Name = "btnAccept";
			this.btnAccept.Size = new System.Drawing.Size(74, 21);
			this.btnAccept.TabIndex = 3;
			this.btnAccept.Text = "Accept Data";
			this.btnAccept.Click += new System.EventHandler(this.OnAccept_Click);
			// 
			// menuClientMon
			// 
			this.menuClientMon.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuClients});
			// 
			// menuClients
			// 
			this.menuClients.Index = 0;
			this.menuClients.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuRealtime,
																						this.menuFilter,
																						this.menuAssetChanged,
																						this.menuGrouping,
																						this.menuItem3,
																						this.menuCustomData,
																						this.menuAcceptData,
																						this.menuAcceptAll,
																						this.menuTerminate,
																						this.menuItem5,
																						this.menuLicenseControl,
																						this.menuClientsTaking});
			this.menuClients.MergeOrder = 1;
			this.menuClients.Text = "Clients Monitor";
			// 
			// menuRealtime
			// 
			this.menuRealtime.Index = 0;
			this.menuRealtime.Text = "Reailtime Data";
			this.menuRealtime.Click += new System.EventHandler(this.menuRealtime_Click);
			// 
			// menuFilter
			// 
			this.menuFilter.Index = 1;
			this.menuFilter.Text = "Display Filter...";
			this.menuFilter.Click += new System.EventHandler(this.OnFilter_Click);
			// 
			// menuAssetChanged
			// 
			this.menuAssetChanged.Index = 2;
			this.menuAssetChanged.Text = "Asset Changed Monitoring...";
			this.menuAssetChanged.Click += new System.EventHandler(this.menuAssetChanged_Click);
			// 
			// menuGrouping
			// 
			this.menuGrouping.Index = 3;
			this.menuGrouping.Text = "Grouping and Filtering";
			this.menuGrouping.Click += new System.EventHandler(this.menuGrouping_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 4;
			this.menuItem3.Text = "-";
			// 
			// menuCustomData
			// 
			this.menuCustomData.Index = 5;
			this.menuCustomData.Text = "Client Custom Data...";
			this.menuCustomData.Click += new System.EventHandler(this.OnCustomData_Click);
			// 
			// menuAcceptData
			// 
			this.menuAcceptData.Index = 6;
			this.menuAcceptData.Text = "Accept Client Data";
			this.menuAcceptData.Click += new System.EventHandler(this.OnAccept_Click);
			// 
			// menuAcceptAll
			// 
			this.menuAcceptAll.Index = 7;
			this.menuAcceptAll.Text = "Accept All Clients Data";
			this.menuAcceptAll.Click += new System.EventHandler(this.menuAcceptAll_Click);
			// 
			// menuTerminate
			// 
			this.menuTerminate.Index = 8;
			this.menuTerminate.Text = "Terminate Client";
			this.menuTerminate.Click += new System.EventHandler(this.OnTerminate_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 9;
			this.menuItem5.Text = "-";
			// 
			// menuLicenseControl
			// 
			this.menuLicenseControl.Index = 10;
			this.menuLicenseControl.Text = "License Control...";
			this.menuLicenseControl.Click += new System.EventHandler(this.menuLicenseControl_Click);
			// 
			// menuClientsTaking
			// 
			this.menuClientsTaking.Index = 11;
			this.menuClientsTaking.Text = "Clients Taking...";
			this.menuClientsTaking.Click += new System.EventHandler(this.menuClientsTaking_Click);
			// 
			// panelGroupFilter
			// 
			this.panelGroupFilter.BackColor = System.Drawing.Color.White;
			this.panelGroupFilter.Controls.Add(this.chkFiltering);
			this.panelGroupFilter.Controls.Add(this.chkGrouping);
			this.panelGroupFilter.Controls.Add(this.btnGroupFilterStart);
			this.panelGroupFilter.Controls.Add(this.txtFiltering);
			this.panelGroupFilter.Controls.Add(this.cboFiltering);
			this.panelGroupFilter.Controls.Add(this.cboGrouping);
			this.panelGroupFilter.Controls.Add(this.panel2);
			this.panelGroupFilter.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelGroupFilter.Location = new System.Drawing.Point(0, 75);
			this.panelGroupFilter.Name = "panelGroupFilter";
			this.panelGroupFilter.Size = new System.Drawing.Size(715, 35);
			this.panelGroupFilter.TabIndex = 0;
			this.panelGroupFilter.Visible = false;
			// 
			// chkFiltering
			// 
			this.chkFiltering.Location = new System.Drawing.Point(252, 4);
			this.chkFiltering.Name = "chkFiltering";
			this.chkFiltering.Size = new System.Drawing.Size(77, 24);
			this.chkFiltering.TabIndex = 2;
			this.chkFiltering.Text = "Filtered By";
			this.chkFiltering.CheckedChanged += new System.EventHandler(this.chkFiltering_CheckedChanged);
			// 
			// chkGrouping
			// 
			this.chkGrouping.Location = new System.Drawing.Point(5, 4);
			this.chkGrouping.Name = "chkGrouping";
			this.chkGrouping.Size = new System.Drawing.Size(85, 24);
			this.chkGrouping.TabIndex = 0;
			this.chkGrouping.Text = "Grouped By";
			this.chkGrouping.CheckedChanged += new System.EventHandler(this.chkGrouping_CheckedChanged);
			// 
			// btnGroupFilterStart
			// 
			this.btnGroupFilterStart.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnGroupFilterStart.Location = new System.Drawing.Point(605, 5);
			this.btnGroupFilterStart.Name = "btnGroupFilterStart";
			this.btnGroupFilterStart.Size = new System.Drawing.Size(70, 21);
			this.btnGroupFilterStart.TabIndex = 5;
			this.btnGroupFilterStart.Text = "OK";
			this.btnGroupFilterStart.Click += new System.EventHandler(this.btnGroupFilterStart_Click);
			// 
			// txtFiltering
			// 
			this.txtFiltering.BackColor = System.Drawing.Color.White;
			this.txtFiltering.Enabled = false;
			this.txtFiltering.Location = new System.Drawing.Point(459, 6);
			this.txtFiltering.Name = "txtFiltering";
			this.txtFiltering.Size = new System.Drawing.Size(130, 20);
			this.txtFiltering.TabIndex = 4;
			this.txtFiltering.Text = "";
			// 
			// cboFiltering
			// 
			this.cboFiltering.BackColor = System.Drawing.Color.White;
			this.cboFiltering.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboFiltering.Enabled = false;
			this.cboFiltering.Location = new System.Drawing.Point(330, 6);
			this.cboFiltering.Name = "cboFiltering";
			this.cboFiltering.Size = new System.Drawing.Size(130, 21);
			this.cboFiltering.Sorted = true;
			this.cboFiltering.TabIndex = 3;
			// 
			// cboGrouping
			// 
			this.cboGrouping.BackColor = System.Drawing.Color.White;
			this.cboGrouping.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboGrouping.Enabled = false;
			this.cboGrouping.Location = new System.Drawing.Point(90, 6);
			this.cboGrouping.Name = "cboGrouping";
			this.cboGrouping.Size = new System.Drawing.Size(130, 21);
			this.cboGrouping.Sorted = true;
			this.cboGrouping.TabIndex = 1;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 30);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(715, 5);
			this.panel2.TabIndex = 0;
			// 
			// CClientMonView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(715, 410);
			this.Controls.Add(this.lvDetails);
			this.Controls.Add(this.pnlCmd);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.tvClients);
			this.Controls.Add(this.panelGroupFilter);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.menuClientMon;
			this.MinimumSize = new System.Drawing.Size(723, 465);
			this.Name = "CClientMonView";
			this.Text = "Client Monitor";
			this.Load += new System.EventHandler(this.CClientMonView_Load);
			this.Controls.SetChildIndex(this.panelGroupFilter, 0);
			this.Controls.SetChildIndex(this.tvClients, 0);
			this.Controls.SetChildIndex(this.splitter1, 0);
			this.Controls.SetChildIndex(this.pnlCmd, 0);
			this.Controls.SetChildIndex(this.lvDetails, 0);
			this.pnlCmd.ResumeLayout(false);
			this.panelGroupFilter.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		public void SetStatusBar(string text) { this.TextStatusBar = text; }

		#region Form Event Handlers
		/// <summary>
		/// In the designer this returns at once, so no service calls or file reads happen. At
		/// runtime it asks the server to refresh, then requests the client list with a
		/// CDrawClientTree as the reply target. It starts the refresh and poll timers, shows the
		/// progress bar until the category tree arrives, and loads the column filter from
		/// config\_default_.filter, which must exist.
		/// </summary>
		private void CClientMonView_Load(object sender, EventArgs e) {
			if(DesignMode) { return; }

			this.InfoTreeMaster = null;
			this.DelayHit       = null;

			UpdateCommandUI();

			QueryEngine.CallServiceFunction(this, Server, Port, Service, "refresh_client_list", "", null, true);
			RefreshTimer.Start();

			QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_client_list", "", new CDrawClientTree(this), true);
			ClientTimer.Start();

			this.Text         = "Client Monitor on " + Server;
			TextLabelBig      = "Client Monitor";
			this.ImageIcon    = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("AmConsViews.Images.Ams_main48.png"));

			chkRealtime.Checked = true;
			menuRealtime.Checked = true;

			this.ProgressBar = new ClientMonProgressBar(this);
			this.ProgressBar.StartProcess("Connecting...", "Please wait");

			string filename = AppDomain.CurrentDomain.BaseDirectory + @"config\_default_.filter";
			StreamReader sr = new StreamReader(filename);

			// Resets the shared grouping and filter state to a plain ungrouped list (state 0)
			// before any tree is drawn.
			AClientTree.GroupFilterCondition = new Hashtable();
			AClientTree.ClientTreeState      = 0;

			AClientTree.GroupingList      = new Hashtable();
			AClientTree.FilterColumnList  = new Hashtable();
			lock(AClientTree.FilterColumnList.SyncRoot) {
				AClientTree.FilterColumnList = CFilterClientInfoV2.LoadColumnFilter(sr.ReadToEnd());
			}
			sr.Close();
		}

		protected override void OnQueryError(object sender, CAmEventArgs ea) {
			this.ProgressBar.StopProcess();

			string message       = (string)ea.Data["message"];
			CClientMonDraw node  = (CClientMonDraw)ea.Data["@userdata"];
			if(node != null) {
				node.ForceRefresh = true;
				IconBlinker.Unsubscribe(node.Node);
			}

			CMsgBox.Error(this, message);
		}

		protected override void FunctionCallResult(object sender, CAmEventArgs ea) {
			string function      = (string)ea.Data["@function"];
			string data          = (string)ea.Data["data"];
			bool   UpdateView    = true;
			CClientMonDraw node  = (CClientMonDraw)ea.Data["@userdata"];

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(data);

			// The reply may carry /details/function[@name=...] with a success attribute. Only a
			// value equal to "false", ignoring case, fails. For example, success="FALSE" fails,
			// while a missing attribute or a missing element counts as success.
			XmlNode fn = doc.SelectSingleNode(string.Format("/details/function[@name='{0}']", function));
			bool result = true;

			if(fn != null) {
				result = fn.Attributes["success"] != null ? "false" != fn.Attributes["success"].InnerText.ToLower() : true;
			}

			// Terminate and accept change client state on the server, so the client list is
			// requested again to redraw icons. The reply itself is not view data.
			if("terminate_client" == function || "accept_client_data" == function) {
				if(node != null) {
					IconBlinker.Unsubscribe(node.Node);

					//-------------------------------
					// requery client list
					//-------------------------------
					QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_client_list", "", new CDrawClientTree(this), true);
				}

				UpdateView = false;
			}
			else if("get_category_detail" == function) {
				// The category tree replaces InfoTreeMaster under the mutex. A client list saved
				// in DelayHit is then drawn, but only if its node is still selected; otherwise it
				// stays pending.
				InfoTreeMasterMutex.WaitOne();
				InfoTreeMaster = CClientInfoTree.BuildClientInfoTree("", this, "", data);
				InfoTreeMasterMutex.ReleaseMutex();

				if(node != null) {
					if(DelayHit      != null &&
					   node.Node     == node.View.tvClients.SelectedNode) {
						node.DrawView(DelayHit);
						DelayHit = null;
						this.ProgressBar.StopProcess();
					}
				}
				UpdateView = false;
			}
			else if("get_client_list" == function) {
				// On the first client list, before any category tree exists, the data is stashed
				// and category details are requested with viewed=true and monitored/reported=any.
				// Later client lists skip this and are drawn directly.
				if(DelayHit == null && InfoTreeMaster == null) {
					DelayHit             = data;

					string parameters     = "<parameters>";
					parameters           += "<param name='viewed' value='true'/>";
					parameters           += "<param name='monitored' value='any'/>";
					parameters           += "<param name='reported' value='any'/>";
					parameters           += "</parameters>";
					QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_category_detail", parameters, new CDrawClientTree(this), true);
				}
				UpdateView = true;
			}

			// Data is drawn only once InfoTreeMaster exists, and only for the selected tree node
			// or for a draw object with no tree node.
			if(UpdateView && node != null) {
				IconBlinker.Unsubscribe(node.Node);

				InfoTreeMasterMutex.WaitOne();
				if(InfoTreeMaster != null) {
					if(node.Node == node.View.tvClients.SelectedNode ||
					   node.Node == null) {
						node.DrawView(data);
					}
				}
				InfoTreeMasterMutex.ReleaseMutex();
			}

			// The progress bar stays up from Load or an OK click until a category tree exists.
			if(InfoTreeMaster != null) {
				this.ProgressBar.StopProcess();
			}

			// fn cannot be null here, because result becomes false only when the function element
			// was found.
			if(!result) {
				this.ProgressBar.StopProcess();
				if(node != null) {
					node.ForceRefresh = true;
					IconBlinker.Unsubscribe(node.Node);
				}

				CMsgBox.Error(this, fn.InnerText);
			}

			UpdateCommandUI();
		}

		/// <summary>
		/// Drills down by selecting the tree node paired with the chosen list item and expanding
		/// it. The Enter key reuses this.
		/// </summary>
		private void lvDetails_DoubleClick(object sender, EventArgs e) {
			if(lvDetails.SelectedItems.Count == 0) { 
				return; 
			}

			CClientMonDraw node = (CClientMonDraw)lvDetails.SelectedItems[0].Tag;

			if(node != null && node.BuddyNode != null) {
				this.tvClients.SelectedNode = node.BuddyNode;
				this.tvClients.SelectedNode.Expand();
			}
		}

		/// <summary>
		/// Stop then Start restarts the 275 ms countdown, so quick key or mouse moves through the
		/// tree produce one query for the final node.
		/// </summary>
		private void tvClients_AfterSelect(object sender, TreeViewEventArgs e) {
			TreeTimer.Stop();
			TreeTimer.Start();

			UpdateCommandUI();
		}
		#endregion

		#region Timer implementation
		/// <summary>
		/// Single-shot: the timer is stopped first and restarted only by the next selection. It
		/// runs the selected draw object's query with the current realtime flag and shows the node
		/// path as the small label. Any exception ends the tick with the label left empty.
		/// </summary>
		private void TreeTimer_Tick(object sender, EventArgs e) {
			TreeTimer.Stop();

			try {
				TextLabelSmall = "";
				TreeNode node   = tvClients.SelectedNode;
				if(node == null) { return; }
				if(node.IsExpanded) {
					node.Expand();
				}

				CClientMonDraw client = (CClientMonDraw)node.Tag;
				if(client != null) {
					string parameters = String.Format("<param name='realtime' value='{0}'/>", chkRealtime.Checked ? "true" : "false");
					bool   presuccess = client.NodeExecute(parameters);
					if(presuccess) {
						// With PathSeparator " - ", a path such as "Clients - PC1 - CPU" loses
						// "Clients - " (7 plus 3 characters), so the label shows "PC1 - CPU".
						if(node.FullPath.StartsWith("Clients") && node.FullPath.Length > 10) {
							TextLabelSmall = node.FullPath.Substring(10);
						}
						else {
							TextLabelSmall = node.FullPath;
						}
						// A successful query clears the flag that Refresh and error paths set.
						client.ForceRefresh = false;
					}
					else { CMsgBox.Error(this, "Cannot retrieve data. Connection maybe lost or Asset Farm service was down."); }
				}
			}
			catch {}
		}

		/// <summary>
		/// Interval trace: starting at 2000, the first tick sets 3000 and restarts; the next tick
		/// sets 4000 and does not restart. The list is therefore polled twice after each reset
		/// until RefreshTimer sets the interval back to 2000.
		/// </summary>
		private void ClientTimer_Tick(object sender, EventArgs e) {
			//----------------------
			// get client list
			//----------------------
			QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_client_list", "", new CDrawClientTree(this), true);

			//----------------------
			// enlarge timer interval
			//----------------------
			if(ClientTimer.Interval < 60000) {
				ClientTimer.Stop();
				ClientTimer.Interval += 1000;

				if(ClientTimer.Interval < 4000) {
					ClientTimer.Start();
				}
			}
		}

		/// <summary>
		/// Called by Refresh with null arguments as well as by the timer. Resetting ClientTimer
		/// here starts a new pair of quick polls after each server refresh.
		/// </summary>
		private void RefreshTimer_Tick(object sender, EventArgs e) {
			QueryEngine.CallServiceFunction(this, Server, Port, Service, "refresh_client_list", "", null, true);

			ClientTimer.Stop();
			ClientTimer.Interval = 2000;
			ClientTimer.Start();
		}
		#endregion

		#region Event Handler
		/// <summary>
		/// Clicking the sorted column again flips the direction; a different column starts
		/// ascending. For example, column 2, column 2, column 3 gives ascending, descending,
		/// ascending.
		/// </summary>
		private void lvDetails_ColumnClick(object sender, ColumnClickEventArgs e) {
			// Determine if clicked column is already the column that is 
			// being sorted.
			Ascending = (e.Column == LastColumnSorted)? !Ascending : true;
			LastColumnSorted = e.Column;

			// Perform the sort with these new sort options.
			if(!NumericSort) {
				lvDetails.ListViewItemSorter = new CListViewTextComparer(e.Column, Ascending);
			}
			else {
				lvDetails.ListViewItemSorter = new CListViewNumericComparer(e.Column, Ascending);
			}

			lvDetails.Sort();
		}

		/// <summary>
		/// Asks the server to refresh and restarts polling, then re-queries the selected node with
		/// ForceRefresh set. For the root node, a new CDrawClientTree bound to that root requests
		/// the client list. Any other node goes through TreeTimer_Tick.
		/// </summary>
		public override void Refresh() {
			this.RefreshTimer_Tick(null, null);

			TreeNode node = this.tvClients.SelectedNode;
			if(node != null) {
				if(node.IsExpanded) {
					node.Expand();
				}

				CClientMonDraw drawnode = (CClientMonDraw)node.Tag;
				if(drawnode != null) {
					drawnode.ForceRefresh = true;

					if(drawnode.Node == this.tvClients.Nodes[0]) {
						CClientMonDraw newNode = new CDrawClientTree(this);
						newNode.Node = drawnode.Node;
						QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_client_list", "", newNode, true);
					}
					else {
						TreeTimer_Tick(null, null);
					}
				}
			}
		}

		/// <summary>
		/// Walks the subtree recursively and collects every non-empty Function name. Keys equal
		/// values, so repeated names appear once. Every child node must carry a draw object in Tag.
		/// </summary>
		private void GenerateFunctionList(TreeNode node, Hashtable functions) {
			foreach(TreeNode nd in node.Nodes) {
				CClientMonDraw drawnode = (CClientMonDraw)nd.Tag;
				if("" != drawnode.Function) {
					functions[drawnode.Function] = drawnode.Function;
				}

				GenerateFunctionList(nd, functions);
			}
		}
		#endregion

		#region Method
		private void EditCustomData(string custdata) {
		}

		/// <summary>
		/// After the filter dialog returns OK, each client node is collected once per PostalCode.
		/// In state 0 clients sit directly under the root; in state 1 they sit one level down under
		/// group nodes. Each client's children are then rebuilt from a clone of InfoTreeMaster, and
		/// the saved tree state is applied from the filter file.
		/// </summary>
		private void OnFilter_Click(object sender, EventArgs e) {
			CFilterClientInfoV2 dlg  = new CFilterClientInfoV2(tvClients.ImageList, this.InfoTreeMaster);
			if(DialogResult.OK != dlg.ShowDialog(this)) {
				return;
			}

			string filename = AppDomain.CurrentDomain.BaseDirectory + @"config\_default_.filter";

			Hashtable itg_table = new Hashtable();
			foreach(TreeNode node in tvClients.Nodes[0].Nodes) {
				if(AClientTree.ClientTreeState == 0) {
					CClientMonDraw drawnode = (CClientMonDraw)node.Tag;
					if(itg_table[drawnode.PostalCode] == null) {
						itg_table.Add(drawnode.PostalCode, node);
					}
				}
				else if(AClientTree.ClientTreeState == 1) {
					foreach(TreeNode itg_node in node.Nodes) {
						CClientMonDraw drawnode = (CClientMonDraw)itg_node.Tag;
						if(itg_table[drawnode.PostalCode] == null) {
							itg_table.Add(drawnode.PostalCode, itg_node);
						}
					}
				}
			}

			tvClients.BeginUpdate();
			foreach(TreeNode node in itg_table.Values) {
				CClientMonDraw drawnode = (CClientMonDraw)node.Tag;
				if(drawnode == null) { continue; }

				TreeNode newnode = CClientInfoTree.CloneClientInfoTree(node.Text, this.InfoTreeMaster, drawnode.PostalCode);
				
				//-----------------------------------
				// remove child nodes
				//-----------------------------------
				node.Nodes.Clear();

				foreach(TreeNode n in newnode.Nodes) {
					node.Nodes.Add(n);
				}

				CClientInfoTree.LoadTreeStateFromFile(node, filename, true);
				// Lets the window process messages while many client subtrees are rebuilt.
				Application.DoEvents();
			}
			tvClients.EndUpdate();

			// Clearing a root selection means the Refresh below only runs the refresh tick and
			// does not re-query the whole client list.
			if(this.tvClients.SelectedNode == this.tvClients.Nodes[0]) {
				this.tvClients.SelectedNode = null;
			}

			// Reloads the enabled filter columns, which DrawFilterCombo lists in the filtering
			// combo.
			StreamReader sr = new StreamReader(filename);

			lock(AClientTree.FilterColumnList.SyncRoot) {
				AClientTree.FilterColumnList = CFilterClientInfoV2.LoadColumnFilter(sr.ReadToEnd());
			}

			sr.Close();

			if(this.menuGrouping.Checked) {
				DrawFilterCombo();
			}

			this.Refresh();
		}

		/// <summary>
		/// The get_client_list call sent to the dialog doubles as a permission check; a false
		/// return shows "Permission denied." When the dialog applies changes, the grouping choices
		/// are rebuilt as Status and OS plus each custom column once. Grouping and filtering are
		/// then applied again.
		/// </summary>
		private void OnCustomData_Click(object sender, EventArgs e) {
			CAgentCustomDataDlgV2 dlg = new CAgentCustomDataDlgV2();
			dlg.QueryEngine = this.QueryEngine;
			dlg.Server      = this.Server;
			dlg.Port        = this.Port;
			dlg.Service     = this.Service;

			if(QueryEngine.CallServiceFunction(dlg, Server, Port, Service, "get_client_list", "", null, false)) {
				dlg.ShowDialog();

				if(dlg.IsApplied) {
					lock(AClientTree.GroupingList.SyncRoot) {
						AClientTree.GroupingList.Clear();
						AClientTree.GroupingList.Add("Status", "Status");
						AClientTree.GroupingList.Add("OS", "OS");

						if(dlg.CustomShow != null) {
							//fill custom data columns
							foreach(string value in dlg.CustomShow.Values) {
								if(AClientTree.GroupingList[value] == null) {
									AClientTree.GroupingList.Add(value, value);
								}
							}
						}
					}

					if(this.menuGrouping.Checked) {
						DrawFilterCombo();
					}

					btnGroupFilterStart_Click(null, null);
				}
			}
			else {
				CMsgBox.Error(this, "Permission denied.");
			}
		}

		/// <summary>
		/// With the root selected and nothing picked in the list, this becomes accept-all.
		/// Otherwise it accepts data for the current client, identified by PostalCode. The node
		/// blinks until FunctionCallResult or OnQueryError stops it. A false call return stops the
		/// blinking at once.
		/// </summary>
		private void OnAccept_Click(object sender, EventArgs e) {
			if(this.tvClients.Nodes[0] == this.tvClients.SelectedNode &&
			   0               == this.lvDetails.SelectedItems.Count) {
				this.menuAcceptAll_Click(null, null);
				return;
			}

			TreeNode node = GetCurrentAgentNode();
			if(node == null) return;
			CClientMonDraw agent = (CClientMonDraw)node.Tag;
			if(agent == null) { 
				return; 
			}

			string message = string.Format("Do you want to accept data for {0} ?", node.Text);
			if(DialogResult.Yes != CMsgBox.Question(this, message, true)){
				return;
			}

			string parameters  = "<parameters>";
			parameters        += string.Format("<param name='id' value='{0}'/>", agent.PostalCode);
			parameters        += "</parameters>";

			agent.View.IconBlinker.Subscribe(node, agent.View.lvDetails);

			if(!QueryEngine.CallServiceFunction(this, Server, Port, Service, "accept_client_data", parameters, agent, true)) {
				agent.View.IconBlinker.Unsubscribe(node);
				CMsgBox.Error(this, "Permission denied.");
			}
		}

		/// <summary>
		/// The button text, set in UpdateCommandUI from the "pc term" icon, decides whether the
		/// request terminates (true) or unterminates (false) the client.
		/// </summary>
		private void OnTerminate_Click(object sender, EventArgs e) {
			TreeNode node = GetCurrentAgentNode();
			if(node == null) return;
			CClientMonDraw agent = (CClientMonDraw)node.Tag;
			if(agent == null) { 
				return; 
			}

			string message;

			if("Terminate" == btnTerminate.Text) {
				message = string.Format("Do you want to terminate {0} from asset system ?", node.Text);
			}
			else {
				message = string.Format("Do you want to unterminate {0} from asset system ?", node.Text);
			}

			if(DialogResult.Yes != CMsgBox.Question(this, message, false)){
				return;
			}

			string parameters  = "<parameters>";
			parameters        += string.Format("<param name='id' value='{0}'/>", agent.PostalCode);
			parameters        += string.Format("<param name='terminate' value='{0}'/>", "Terminate" == btnTerminate.Text ? "true" : "false");
			parameters        += "</parameters>";

			agent.View.IconBlinker.Subscribe(node, agent.View.lvDetails);
			if(!QueryEngine.CallServiceFunction(this, Server, Port, Service, "terminate_client", parameters, agent, true)) {
				agent.View.IconBlinker.Unsubscribe(node);
				CMsgBox.Error(this, "Permission denied.");
			}
		}

		#endregion

		#region Command UI Implementation
		/// <summary>
		/// Derives command state from the current client's icon. Accept is enabled only for the
		/// four "changed" or "new" icons. The View button offers the opposite of the node's list or
		/// table draw type. With no current client, Accept is enabled only for the root selection
		/// when some clients are new or changed.
		/// </summary>
		private void UpdateCommandUI() {
			TreeNode n = GetCurrentAgentNode();
			bool nodeExists = this.tvClients.Nodes.Count > 0;

			if(n != null) {
				int off_n  = CMonIcon.Idx("pc off");
				int off_ac = CMonIcon.Idx("pc off changed");
				int off_an = CMonIcon.Idx("pc off new");
				int on_n   = CMonIcon.Idx("pc on");
				int on_ac  = CMonIcon.Idx("pc on changed");
				int on_an  = CMonIcon.Idx("pc on new");
				int term   = CMonIcon.Idx("pc term");

				if(term == n.ImageIndex) {
					this.menuTerminate.Text = "Unterminate Client";
					this.btnTerminate.Text = "Unterminate";
				}
				else {
					this.menuTerminate.Text = "Terminate Client";
					this.btnTerminate.Text = "Terminate";
				}

				this.btnTerminate.Enabled = this.menuTerminate.Enabled = nodeExists;

				this.btnAccept.Enabled    = (off_an != n.ImageIndex && off_ac != n.ImageIndex && on_an != n.ImageIndex && on_ac != n.ImageIndex)? 
					false : nodeExists;

				this.menuAcceptData.Enabled = this.btnAccept.Enabled;

				// n is non-null only when a tree node is selected, so SelectedNode is set here.
				CClientMonDraw drawnode = (CClientMonDraw)tvClients.SelectedNode.Tag;
				string asm_name         = drawnode.GetType().Name;
				if("CDrawListItem" == asm_name || "CDrawSoftwareListItem" == asm_name) {
					this.btnView.Text    = "Table View";
					this.btnView.Enabled = true;
				}
				else if("CDrawTableSubItem" == asm_name || "CDrawSoftwareTableSubItem" == asm_name) {
					this.btnView.Text    = "List View";
					this.btnView.Enabled = true;
				}
				else {
					this.btnView.Enabled = false;
				}
			}
			else {
				this.btnTerminate.Enabled = this.menuTerminate.Enabled = false;
				this.btnAccept.Enabled    = this.menuAcceptData.Enabled = 
					(nodeExists ? (tvClients.Nodes[0] == tvClients.SelectedNode) : false) &&
					(ChangedClientCount + NewClientCount > 0);

				this.btnView.Enabled      = false;
			}

			menuClients.Enabled    = (null != this.InfoTreeMaster);
			btnFilter.Enabled      = (null != this.InfoTreeMaster);
			btnCustomData.Enabled  = (null != this.InfoTreeMaster);

			this.menuAcceptAll.Enabled = ChangedClientCount + NewClientCount > 0;
		}

		private void lvDetails_SelectedIndexChanged(object sender, EventArgs e) {
			UpdateCommandUI();
		}

		private void lvDetails_KeyPress(object sender, KeyPressEventArgs e) {
			if('\x0d' == e.KeyChar) { //enter key
				lvDetails_DoubleClick(sender, e);
			}
			else if('\x08' == e.KeyChar) { //backspace key
				TreeNode node = this.tvClients.SelectedNode;
				if(null != node && null != node.Parent) { this.tvClients.SelectedNode = node.Parent; }
			}
		}

		/// <summary>
		/// Finds the tree node of the client that owns the selection. Clients sit at depth 1 below
		/// the root, or depth 2 when grouping is active. Nodes under a root other than the first
		/// are never treated as grouped. If the selection is a root or group node, the selected
		/// list item's buddy node is used instead. Any exception yields null.
		/// </summary>
		private TreeNode GetCurrentAgentNode() {
			TreeNode node = null;

			try {
				TreeNode selectedNode = this.tvClients.SelectedNode;

				if(null != selectedNode) {
					bool isGrouping = false;
					TreeNode rootNode = selectedNode;
					while(null != rootNode.Parent) { rootNode = rootNode.Parent; }

					if(this.tvClients.Nodes.IndexOf(rootNode) > 0) { //saved scenario node
						isGrouping = false;
					}
					else if(this.menuGrouping.Checked && AClientTree.UseGroupingFunction) { //grouping or not
						isGrouping = true;
					}

					// Ungrouped trace: for Clients - PC1 - Hardware - CPU, CPU moves up to
					// Hardware, which moves up to PC1. PC1's grandparent is null, so PC1 is
					// returned.
					if(null != selectedNode.Parent && !(isGrouping && null == selectedNode.Parent.Parent)) { //list item node if leaf
						TreeNode itgNode = selectedNode;

						while(null != itgNode) {
							if(isGrouping) {
								if(null != itgNode.Parent.Parent.Parent) {
									itgNode = itgNode.Parent;
								}
								else {
									node = itgNode;
									break;
								}
							}
							else {
								if(null != itgNode.Parent.Parent) {
									itgNode = itgNode.Parent;
								}
								else {
									node = itgNode;
									break;
								}
							}
						}
					}
					else { //table item node if directed leaf node
						if(0 < this.lvDetails.SelectedItems.Count) {
							ListViewItem lvItem = this.lvDetails.SelectedItems[0];
							CClientMonDraw drawnode = (CClientMonDraw)lvItem.Tag;
							node = drawnode.BuddyNode;
						}
					}
				}
			}
			catch {}

			return node;
		}

		/// <summary>
		/// Deletes every file in the cache folder and skips any file that cannot be deleted.
		/// </summary>
		private void ClearCache() {
			string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + @"\cache\", "*.*");

			foreach(string file in files) {
				try {
					File.Delete(file);
				}
				catch {}
			}
		}

		/// <summary>
		/// The box has already toggled itself by the time Click fires, so the menu only copies it.
		/// Cached results are dropped whenever the realtime mode changes.
		/// </summary>
		private void chkRealtime_Click(object sender, EventArgs e) {
			menuRealtime.Checked = chkRealtime.Checked;
			ClearCache();
		}

		private void menuRealtime_Click(object sender, EventArgs e) {
			chkRealtime.Checked = menuRealtime.Checked = !menuRealtime.Checked;
			ClearCache();
		}

		/// <summary>
		/// Builds one id parameter for each client showing a "new" or "changed" icon, looking one
		/// level deeper when grouping is on, and sends them in a single accept_client_data call.
		/// The root's draw object is the reply target, so the reply re-requests the client list. If
		/// no client matches, an empty parameters element is sent.
		/// </summary>
		private void menuAcceptAll_Click(object sender, EventArgs e) {
			string message = "Do you want to accept data for all clients ?";
			if(DialogResult.Yes != CMsgBox.Question(this, message, false)){
				return;
			}

			int on_n = CMonIcon.Idx("pc on new");
			int on_c = CMonIcon.Idx("pc on changed");
			int off_n = CMonIcon.Idx("pc off new");
			int off_c = CMonIcon.Idx("pc off changed");

			string parameters	= "<parameters>";

			TreeNode node = this.tvClients.Nodes[0];
			CClientMonDraw drawnode;

			foreach(TreeNode val in node.Nodes) {
				if(AClientTree.UseGroupingFunction) {
					foreach(TreeNode itg in val.Nodes) {
						if(on_n == itg.ImageIndex || on_c == itg.ImageIndex || off_n == itg.ImageIndex || off_c == itg.ImageIndex) {
							drawnode    = (CClientMonDraw)itg.Tag;
							parameters += string.Format("<param name='id' value='{0}'/>", drawnode.PostalCode);
						}
					}
				}
				else {
					if(on_n == val.ImageIndex || on_c == val.ImageIndex || off_n == val.ImageIndex || off_c == val.ImageIndex) {
						drawnode   = (CClientMonDraw)val.Tag;
						parameters += string.Format("<param name='id' value='{0}'/>", drawnode.PostalCode);
					}
				}
			}

			parameters += "</parameters>";

			this.IconBlinker.Subscribe(node, this.lvDetails);
			if(!QueryEngine.CallServiceFunction(this, Server, Port, Service, "accept_client_data", parameters, node.Tag, true)) {
				this.IconBlinker.Unsubscribe(node);
				CMsgBox.Error(this, "Permission denied.");
			}
		}

		private void menuAssetChanged_Click(object sender, EventArgs e) {
			ClientManageMonitoring dlg = new ClientManageMonitoring(this.tvClients.ImageList);
			dlg.QueryEngine = this.QueryEngine;
			dlg.Server = this.Server;
			dlg.Port = this.Port;
			dlg.Service = this.Service;
			dlg.ShowDialog(this);
		}

		/// <summary>
		/// Fills the dialog's table with every client, keyed by PostalCode and shown with the "pc
		/// on" icon. It uses the same state 0 and state 1 depth rule as OnFilter_Click.
		/// </summary>
		private void menuClientsTaking_Click(object sender, EventArgs e) {
			CClientsTakingDlg dlg = new CClientsTakingDlg();
			dlg.QueryEngine = this.QueryEngine;
			dlg.Server = this.Server;
			dlg.Port = this.Port;
			dlg.Service = this.Service;

			int on_n = CMonIcon.Idx("pc on");

			foreach(TreeNode node in this.tvClients.Nodes[0].Nodes) {
				if(AClientTree.ClientTreeState == 0) {
					CClientMonDraw drawnode = (CClientMonDraw)node.Tag;
					ListViewItem item = new ListViewItem(node.Text, on_n);
					dlg.ClientTable.Add(drawnode.PostalCode, item);
				}
				else if(AClientTree.ClientTreeState == 1) {
					foreach(TreeNode itgnode in node.Nodes) {
						CClientMonDraw drawnode = (CClientMonDraw)itgnode.Tag;
						ListViewItem item = new ListViewItem(itgnode.Text, on_n);
						dlg.ClientTable.Add(drawnode.PostalCode, item);
					}
				}
			}

			dlg.ShowDialog(this);
		}

		/// <summary>
		/// Replaces the node's draw object with its sister type, switching between list and table
		/// rendering. It then redraws at once without waiting for TreeTimer.
		/// </summary>
		private void btnView_Click(object sender, EventArgs e) {
			TreeNode node = this.tvClients.SelectedNode;
			if(null == node) { return; }
			CClientMonDraw drawnode = (CClientMonDraw)node.Tag;
			string asm_name = drawnode.GetType().Name;

			if("CDrawListItem" == asm_name) { //list item ==> table item
				node.Tag = CClientInfoTree.CreateDrawSister("CDrawTableSubItem", drawnode);
			}
			else if("CDrawTableSubItem" == asm_name) { //table item ==> list item
				node.Tag = CClientInfoTree.CreateDrawSister("CDrawListItem", drawnode);
			}
			else if("CDrawSoftwareTableSubItem" == asm_name) { //software table item ==> software list item
				node.Tag = CClientInfoTree.CreateDrawSister("CDrawSoftwareListItem", drawnode);
			}
			else if("CDrawSoftwareListItem" == asm_name) { //software list item ==> software table item
				node.Tag = CClientInfoTree.CreateDrawSister("CDrawSoftwareTableSubItem", drawnode);
			}

			TreeTimer_Tick(null, null);
		}

		private void menuLicenseControl_Click(object sender, EventArgs e) {
			CClientMonSoftwareLicense dlg = new CClientMonSoftwareLicense();
			dlg.QueryEngine = this.QueryEngine;
			dlg.Server = this.Server;
			dlg.Port = this.Port;
			dlg.Service = this.Service;
			dlg.ShowDialog(this);
		}

		#endregion

		/// <summary>
		/// Toggles the grouping panel, and the menu check follows the panel's visibility. The
		/// combos are refilled each time the panel is shown.
		/// </summary>
		private void menuGrouping_Click(object sender, EventArgs e) {
			bool status = !this.panelGroupFilter.Visible;
			this.menuGrouping.Checked = status;
			this.panelGroupFilter.Visible = status;

			if(status) {
				DrawFilterCombo();
			}
		}

		/// <summary>
		/// Refills both combos from the shared lists and restores the previous selection when that
		/// text is still present; otherwise the first item is selected. With no previous selection,
		/// the matching checkbox is cleared. Only filter columns whose value is true are offered.
		/// </summary>
		private void DrawFilterCombo() {
			string sel_grp = null;

			if(this.cboGrouping.SelectedIndex >= 0) {
				sel_grp = this.cboGrouping.Text;
			}

			string sel_fil = null;

			if(this.cboFiltering.SelectedIndex >= 0) {
				sel_fil = this.cboFiltering.Text;
			}

			this.cboGrouping.Items.Clear();
			this.cboGrouping.Text = "";

			this.cboFiltering.Items.Clear();
			this.cboFiltering.Text = "";

			if(null != AClientTree.GroupingList) {

				//grouping
				lock(AClientTree.GroupingList.SyncRoot) {
					foreach(string val in AClientTree.GroupingList.Values) {
						this.cboGrouping.Items.Add(val);
					}
				}

				if(cboGrouping.Items.Count > 0) {
					this.cboGrouping.SelectedIndex = 0;

					if(sel_grp != null) {
						for(int i = 0 ; i < this.cboGrouping.Items.Count ; i++) {
							if(this.cboGrouping.Items[i].ToString() == sel_grp) {
								this.cboGrouping.SelectedIndex = i;
								break;
							}
						}
					}
					else {
						this.chkGrouping.Checked = false;
					}
				}
			}

			if(null != AClientTree.FilterColumnList) {
				
				//filtering
				lock(AClientTree.FilterColumnList.SyncRoot) {
					IDictionaryEnumerator enumerator = AClientTree.FilterColumnList.GetEnumerator();

					while(enumerator.MoveNext()) {
						string key   = enumerator.Key.ToString();
						bool   value = (bool)enumerator.Value;

						if(value) { this.cboFiltering.Items.Add(key); }
					}
				}

				if(cboFiltering.Items.Count > 0) {
					this.cboFiltering.SelectedIndex = 0;

					if(sel_fil != null) {
						for(int i = 0 ; i < this.cboFiltering.Items.Count ; i++) {
							if(this.cboFiltering.Items[i].ToString() == sel_fil) {
								this.cboFiltering.SelectedIndex = i;
								break;
							}
						}
					}
					else {
						this.chkFiltering.Checked = false;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the shared condition table and sets the tree state. State 0 covers nothing
		/// checked, or only filtering checked with empty text. Every other case is state 1; for
		/// example, grouping checked with an empty filter gives state 1 with only a "group" entry.
		/// The progress bar stays up until FunctionCallResult sees a category tree.
		/// </summary>
		private void btnGroupFilterStart_Click(object sender, EventArgs e) {
			AClientTree.GroupFilterCondition  = new Hashtable();
			AClientTree.UseGroupingFunction   = false;

			lock(AClientTree.GroupFilterCondition.SyncRoot) {
				if(this.chkGrouping.Checked) {
					AClientTree.GroupFilterCondition["group"] = this.cboGrouping.Text;
					AClientTree.UseGroupingFunction           = true;
				}

				if(this.chkFiltering.Checked && this.txtFiltering.Text != "") {
					AClientTree.GroupFilterCondition["filter:column"] = this.cboFiltering.Text;
					AClientTree.GroupFilterCondition["filter:value"]  = this.txtFiltering.Text;
				}
			}

			if(!this.chkGrouping.Checked && !this.chkFiltering.Checked) {
				AClientTree.ClientTreeState = 0; // only normal list
			}
			else if(!this.chkGrouping.Checked && this.chkFiltering.Checked && this.txtFiltering.Text == "") {
				AClientTree.ClientTreeState = 0; // only normal list
			}
			else {
				AClientTree.ClientTreeState = 1; // grouping or filtering list
			}

			this.FilterClicked = true;

			this.Refresh();
			this.ProgressBar.StartProcess("Connecting...", "Please wait");
		}

		private void chkGrouping_CheckedChanged(object sender, EventArgs e) {
			this.cboGrouping.Enabled = this.chkGrouping.Checked;
		}

		/// <summary>
		/// Unchecking clears the filter text so an old value is not applied again by the OK button.
		/// </summary>
		private void chkFiltering_CheckedChanged(object sender, EventArgs e) {
			this.cboFiltering.Enabled = this.chkFiltering.Checked;
			this.txtFiltering.Enabled = this.chkFiltering.Checked;

			if(!this.txtFiltering.Enabled) { this.txtFiltering.Text = ""; }
		}
	}
}
