/*
 * Implements a dialog for viewing and editing the custom data fields of monitored clients. A
 * client-list reply fills the list view and keeps a second, untouched parse of every client as a
 * baseline. Selecting clients rebuilds a panel of cached per-caption editor controls that edit the
 * selected record's fields in place. Add and Delete change the field set on every client, and
 * Apply compares each record with its baseline and sends only the differences in one
 * set_custom_data call. A busy flag, set while a query is outstanding, keeps the command buttons
 * disabled.
 */
using System; 
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using LanriDor.AppMon.AmAdminEvent;
using LanriDor.AppMon.AmAdminConsole;


namespace LanriDor.AppMon.AmAdminConsole
{
	public class CAgentCustomDataDlgV2 : System.Windows.Forms.Form, IAmQueryListener
	{
        #region UnmanagedField 
        /// <summary>
        /// Busy flag: while true, UpdateCommandUI disables Add, Apply and Delete. It starts true,
        /// so the buttons stay off until a get_client_list reply or a query error clears it.
        /// </summary>
        private bool BeginUpdate;
        /// <summary>
        /// Baseline copy of each client's record keyed by PostalCode, parsed separately from the
        /// editable records in the item tags, so edits never reach it; UpdateData diffs against it.
        /// </summary>
        private Hashtable BaseAgentList;
        /// <summary>
        /// List items of the current multi-selection keyed by PostalCode; when two items share a
        /// PostalCode only the first is kept. UpdateSelectedClients writes through it.
        /// </summary>
        private Hashtable SelectClientTemp;
        /// <summary>
        /// Item whose fields are shown on the panel; during a multi-selection it stays the item
        /// that was shown before the selection grew.
        /// </summary>
        private ListViewItem SelectItemBase = null;
        /// <summary>
        /// Set to true once an Apply request has been accepted by the query engine.
        /// </summary>
        public bool IsApplied = false;
        /// <summary>
        /// Engine and target (Server, Port, Service) used for both the get_client_list and
        /// set_custom_data calls.
        /// </summary>
        public IAmQueryEngine QueryEngine;
        public String PostalCode;
        public String Server;
        public String Service;
        public int Port;
        /// <summary>
        /// Filled when the dialog closes with the captions of the type 1 fields, each caption used
        /// as both key and value.
        /// </summary>
        public Hashtable CustomShow;

        #endregion

        #region Control_Field

        // user page
        private System.Windows.Forms.ListView lstUserView;
        /// <summary>
        /// Cache of editor controls keyed by field caption, shared across clients: switching
        /// clients rebinds the same control to the new record's field. Editors can stay here after
        /// leaving the panel.
        /// </summary>
        private System.Collections.Hashtable CustomDataList;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labStatus;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panelCommand1;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnIP;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panelCustomData;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.ComponentModel.Container components = null;
 
        #endregion


        #region Construct

		public CAgentCustomDataDlgV2()
		{
			InitializeComponent();
            // All commands stay disabled until the client list arrives.
            BeginUpdate = true; 
            IsApplied = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.labStatus = new System.Windows.Forms.Label();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panelCommand1 = new System.Windows.Forms.Panel();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnApply = new System.Windows.Forms.Button();
			this.panelCustomData = new System.Windows.Forms.Panel();
			this.lstUserView = new System.Windows.Forms.ListView();
			this.columnName = new System.Windows.Forms.ColumnHeader();
			this.columnIP = new System.Windows.Forms.ColumnHeader();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.panelCommand1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.labStatus);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(622, 64);
			this.panel1.TabIndex = 8;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(48, 48);
			this.pictureBox1.TabIndex = 10;
			this.pictureBox1.TabStop = false;
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.Color.Gray;
			this.label2.Location = new System.Drawing.Point(72, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 16);
			this.label2.TabIndex = 9;
			this.label2.Text = "select from listview";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.label1.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.label1.Location = new System.Drawing.Point(64, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(216, 23);
			this.label1.TabIndex = 8;
			this.label1.Text = "Client Custom Data";
			// 
			// labStatus
			// 
			this.labStatus.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.labStatus.ForeColor = System.Drawing.Color.Black;
			this.labStatus.Location = new System.Drawing.Point(433, 36);
			this.labStatus.Name = "labStatus";
			this.labStatus.Size = new System.Drawing.Size(176, 20);
			this.labStatus.TabIndex = 3;
			this.labStatus.Text = "...";
			this.labStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(300, 64);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 288);
			this.splitter1.TabIndex = 10;
			this.splitter1.TabStop = false;
			// 
			// panelCommand1
			// 
			this.panelCommand1.BackColor = System.Drawing.Color.Gainsboro;
			this.panelCommand1.Controls.Add(this.btnDelete);
			this.panelCommand1.Controls.Add(this.btnAdd);
			this.panelCommand1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelCommand1.Location = new System.Drawing.Point(303, 64);
			this.panelCommand1.Name = "panelCommand1";
			this.panelCommand1.Size = new System.Drawing.Size(319, 30);
			this.panelCommand1.TabIndex = 1;
			// 
			// btnDelete
			// 
			this.btnDelete.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.btnDelete.Enabled = false;
			this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDelete.Location = new System.Drawing.Point(238, 5);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(70, 20);
			this.btnDelete.TabIndex = 1;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAdd.Location = new System.Drawing.Point(164, 5);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(70, 20);
			this.btnAdd.TabIndex = 0;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClose.Location = new System.Drawing.Point(539, 3);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 25);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Close";
			// 
			// btnApply
			// 
			this.btnApply.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnApply.Location = new System.Drawing.Point(460, 3);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(75, 25);
			this.btnApply.TabIndex = 0;
			this.btnApply.Text = "Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// panelCustomData
			// 
			this.panelCustomData.AutoScroll = true;
			this.panelCustomData.BackColor = System.Drawing.Color.White;
			this.panelCustomData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelCustomData.Location = new System.Drawing.Point(303, 94);
			this.panelCustomData.Name = "panelCustomData";
			this.panelCustomData.Size = new System.Drawing.Size(319, 258);
			this.panelCustomData.TabIndex = 2;
			// 
			// lstUserView
			// 
			this.lstUserView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.columnName,
																						   this.columnIP});
			this.lstUserView.Dock = System.Windows.Forms.DockStyle.Left;
			this.lstUserView.FullRowSelect = true;
			this.lstUserView.GridLines = true;
			this.lstUserView.HideSelection = false;
			this.lstUserView.Location = new System.Drawing.Point(0, 64);
			this.lstUserView.Name = "lstUserView";
			this.lstUserView.Size = new System.Drawing.Size(300, 288);
			this.lstUserView.TabIndex = 0;
			this.lstUserView.View = System.Windows.Forms.View.Details;
			this.lstUserView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstUserView_ColumnClick);
			this.lstUserView.SelectedIndexChanged += new System.EventHandler(this.lstUserView_SelectedIndexChanged);
			// 
			// columnName
			// 
			this.columnName.Text = "Name";
			this.columnName.Width = 131;
			// 
			// columnIP
			// 
			this.columnIP.Text = "IP";
			this.columnIP.Width = 136;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.Gainsboro;
			this.panel2.Controls.Add(this.btnApply);
			this.panel2.Controls.Add(this.btnClose);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 352);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(622, 30);
			this.panel2.TabIndex = 3;
			// 
			// CAgentCustomDataDlgV2
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(622, 382);
			this.Controls.Add(this.panelCustomData);
			this.Controls.Add(this.panelCommand1);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.lstUserView);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(628, 414);
			this.Name = "CAgentCustomDataDlgV2";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Custom Data";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CAgentCustomDataDlgV2_Closing);
			this.Load += new System.EventHandler(this.AgentCustomDataDlgV2_Load);
			this.panel1.ResumeLayout(false);
			this.panelCommand1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}


		#endregion
  
		#region Query Override
        /// <summary>
        /// Hides the status label and shows the engine's message for any failed query.
        /// </summary>
        public void QueryError(object sender, CAmEventArgs ea)
        {
            this.labStatus.Visible = false;
            String Msg = (String)ea.Data["message"];
            CMsgBox.Error(this, Msg);
            // A failed Apply or reload ends the busy state as its reply would.
            BeginUpdate = false;
            this.UpdateCommandUI();
        }
        public void QueryStart(object sender, CAmEventArgs ea)
        {
        }
        public void QueryProgress(object sender, CAmEventArgs ea)
        {
        }
        public void QueryResult(object sender, CAmEventArgs ea){
            String strFunc = (String)ea.Data["@function"];
            String strData = (String)ea.Data["data"];
 
            if ("get_client_list" == strFunc){
                BeginUpdate = false;
                this.labStatus.Visible = false;
                DrawClientList(strData);
            }else if ("set_custom_data" == strFunc){
			    System.Xml.XmlDocument XMLDocument = new System.Xml.XmlDocument();
			    XMLDocument.LoadXml(strData);

                System.Xml.XmlNode xn;
                // The reply is searched for the function node of the same name. A missing node
                // counts as success.
                xn = XMLDocument.SelectSingleNode(String.Format("/details/function[@name='{0}']", strFunc));
                bool bQuerySuccess = true;
                if (xn != null){
                    // Only a success attribute reading "false" in any letter case marks failure; a
                    // missing attribute counts as success, so "False" fails and "yes" succeeds.
                    bQuerySuccess = xn.Attributes["success"] != null 
                        ? "false" == xn.Attributes["success"].InnerText.ToLower() ? false : true : true;
                }
                // On success the busy flag stays set, because the reload just requested clears it
                // when its get_client_list reply arrives.
                if (bQuerySuccess)
                {
                    CMsgBox.Inform(this, "Success.");
                    this.QueryEngine.CallServiceFunction(this, this.Server, this.Port, this.Service,
                         "get_client_list", "", null, true);
                }
                else
                {
                    CMsgBox.Error(this, "Can not update custom data");
                    BeginUpdate = false;
                }
            }
                // Runs for every reply, including function names neither branch handles.
                this.labStatus.Text = "";
                this.UpdateCommandUI();
        }

        #endregion

        #region Draw_UI

        /// <summary>
        /// Rebuilds the list from client XML: every /details/clients/client node is parsed twice,
        /// once into the editable record stored in the item's Tag and once into the baseline table.
        /// Only the first node per PostalCode becomes the baseline.
        /// </summary>
        private void DrawClientList(string xmlData)
        {
            this.SuspendLayout();
            // A null reply leaves the list empty and keeps the previous baseline table.
            lstUserView.Items.Clear();
            if (xmlData != null){
                try{
                    BaseAgentList = new Hashtable();

                    System.Xml.XmlDocument XMLDocument = new System.Xml.XmlDocument();
                    XMLDocument.LoadXml(xmlData);
                    System.Xml.XmlNodeList Clients = XMLDocument.SelectNodes("/details/clients/client");

                    LanriDor.AppMon.Entities.CAgentRec AgentRec;
                    LanriDor.AppMon.Entities.CAgentRec BaseAgent;
                    ListViewItem item;

                    foreach (System.Xml.XmlNode aClient in Clients){
                        AgentRec = new LanriDor.AppMon.Entities.CAgentRec();
                        AgentRec.FromXml(aClient);
                        // The first client with a given PostalCode wins; later duplicates still
                        // get list items but share its baseline.
                        if (BaseAgentList[AgentRec.PostalCode] == null){
                            BaseAgent = new LanriDor.AppMon.Entities.CAgentRec();
                            BaseAgent.FromXml(aClient);
                            BaseAgentList.Add(BaseAgent.PostalCode, BaseAgent);
                        }
                        item = new ListViewItem(new string[] {
                                                                 AgentRec.MachineName, 
                                                                 AgentRec.IP
                                                             }, CMonIcon.Idx("pc on"));
                        item.Tag = AgentRec;
                        lstUserView.Items.Add(item);
                    }
                }catch{
                    CMsgBox.Error(this, "Can not create client list");
                }
            }
            this.ResumeLayout();
            if (lstUserView.Items.Count>0){
                // Selecting the first item raises SelectedIndexChanged, which draws that client's
                // fields on the panel.
                lstUserView.Items[0].Selected = true;
            }
            lstUserView.Select();
        }

        /// <summary>
        /// Callback for type 2 editors during a multi-selection: copies the new value into the
        /// field with exactly the same caption on every selected client, changing only the first
        /// match per client.
        /// </summary>
        private void UpdateSelectedClients(string Caption, string Value)
        {
            if (SelectClientTemp != null){
                foreach (ListViewItem item in SelectClientTemp.Values){
                    LanriDor.AppMon.Entities.CAgentRec AgentRec = (LanriDor.AppMon.Entities.CAgentRec)item.Tag;
                    if (AgentRec != null){
                        foreach(LanriDor.AppMon.Entities.CCustomData CustomData in AgentRec.CustomData){
                            if(CustomData.Caption == Caption){
                                CustomData.Value = Value;
                                break;
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// UpdateAllSelectedClient return true if not change info.
		/// </summary>
        /// <returns>true if not change customdata info.</returns>
        private bool UpdateAllSelectedClient()
        {
            bool bUpdate = true;
            if (lstUserView.SelectedItems != null)
            {
                if (lstUserView.SelectedItems.Count == 1){
                    SelectClientTemp = null;
                    SelectItemBase = null;
                }

                if (lstUserView.SelectedItems.Count>1){
                    // Rebuilt from the current selection, so a deselected client leaves it.
                    SelectClientTemp = new Hashtable();
                    foreach (ListViewItem item in lstUserView.SelectedItems){
                        LanriDor.AppMon.Entities.CAgentRec AgentRec = (LanriDor.AppMon.Entities.CAgentRec)item.Tag;
                        if (SelectClientTemp[AgentRec.PostalCode] == null){
                            SelectClientTemp.Add(AgentRec.PostalCode, item);
                        }
                    }
                    bUpdate = false;
                }
            }
            return bUpdate;
        }

        /// <summary>
        /// Redraws the field editors. With DrawNew true it shows the first selected item, or the
        /// first item when none is selected, and records it in SelectItemBase. With false it
        /// redraws SelectItemBase for a multi-selection, where type 1 values are read-only and type
        /// 2 edits reach all selected clients.
        /// </summary>
        private void DrawCustomData(bool DrawNew)
        {
            this.panelCustomData.SuspendLayout();

            // Snapshot of the panel's controls by index. Reused editors are struck from it, and
            // what remains is removed at the end. Removal waits until then because removing
            // earlier would shift the indices that IndexOf returns for later editors.
            Hashtable RemoveControl = new Hashtable();
            for (int ii = 0; ii < panelCustomData.Controls.Count; ii++){
                RemoveControl.Add(ii, panelCustomData.Controls[ii]);
            }

            if (lstUserView.Items.Count > 0){
                ListViewItem item = null;
                if (DrawNew){
                    if(lstUserView.SelectedItems != null && lstUserView.SelectedItems.Count > 0){
                        item = lstUserView.SelectedItems[0];
                    }
                    if (item == null){
                        item = lstUserView.Items[0];
                    }
                    SelectItemBase = item;
                }else{
                    item = SelectItemBase;
                }

                LanriDor.AppMon.Entities.CAgentRec AgentRec = (LanriDor.AppMon.Entities.CAgentRec)item.Tag;
                if (AgentRec != null){
                    if (CustomDataList == null){
                        CustomDataList = new Hashtable();
                    }

                    // Rows are 25 pixels apart from Y=10, so the third visible field sits at Y=60.
                    // Obsolete fields take no row, but a field of any type other than 0 or 1 still
                    // advances Y and the tab index, which leaves a blank row.
                    int Y = 10;
                    int Tabindex = 0;
                    foreach(LanriDor.AppMon.Entities.CCustomData CustomData in AgentRec.CustomData){
                        if (CustomData.Obsolete != 1){
                            switch(CustomData.CustomType){
                                case 0:
                                    CustomCaptionType1 type1 = null;
                                    // A cached editor of the other type (the field was added
                                    // again with a new type) is replaced.
                                    if (!(CustomDataList[CustomData.Caption] is CustomCaptionType1)){
                                        type1 = new CustomCaptionType1();
                                        type1.DelEvent = new DeleteButtonEventHandler(this.UpdateCommandUI);
                                        CustomDataList[CustomData.Caption] = type1;
                                    }else{
                                        type1 = (CustomCaptionType1)CustomDataList[CustomData.Caption];
                                    }
                                    type1.SetOwner(this);
                                    type1.CustomData = CustomData;
                                    // Disables value editing for type 1 fields while several
                                    // clients are selected.
                                    type1.SetValueEnable(DrawNew);
                                    type1.TabIndex = Tabindex;
                                    type1.Location = new Point(10, Y);
                                    int idx1 = panelCustomData.Controls.IndexOf(type1);
                                    if (idx1 == -1){
                                        panelCustomData.Controls.Add(type1);
                                    }else{
                                        if (RemoveControl[idx1] != null){
                                            RemoveControl.Remove(idx1);
                                        }
                                    }
                                    break;
                                case 1:
                                    CustomCaptionType2 type2 = null;
                                    if (!(CustomDataList[CustomData.Caption] is CustomCaptionType2)){
                                        type2 = new CustomCaptionType2();
                                        // Group value changes from this editor are copied to the
                                        // same caption on every client.
                                        type2.CustomEvent = new CustomDataEventHandler(this.UpdateAllGroupValue);
                                        type2.DelEvent = new DeleteButtonEventHandler(this.UpdateCommandUI);
                                        CustomDataList[CustomData.Caption] = type2;
                                    }else{
                                        type2 = (CustomCaptionType2)CustomDataList[CustomData.Caption];
                                    }
                                    if (!DrawNew)
                                    {
                                        // Only in multi-selection mode are value edits routed to
                                        // UpdateSelectedClients.
                                        type2.SelectedEvent = new SelectedDataEditEventHandler(this.UpdateSelectedClients);
                                    }
                                    type2.SetOwner(this);
                                    type2.CustomData = CustomData;
                                    type2.TabIndex = Tabindex;
                                    type2.Location = new Point(10, Y);
                                    int idx2 = panelCustomData.Controls.IndexOf(type2);
                                    if (idx2 == -1){
                                        panelCustomData.Controls.Add(type2);
                                    }else{
                                        if (RemoveControl[idx2] != null){
                                            RemoveControl.Remove(idx2);
                                        }
                                    }
                                    break;
                            }
                            Y += 25;
                            Tabindex++;
                        }
                    }
                }
            }
            // Editors cached for fields the shown record lacks or marks obsolete leave the panel
            // here but stay in CustomDataList.
            foreach (Control control in RemoveControl.Values){
                panelCustomData.Controls.Remove(control);
            }

            panelCustomData.ResumeLayout();
            // Refreshes the Delete button, since the editors now on the panel may differ in their
            // checked state.
            UpdateCommandUI();
        }
        /// <summary>
        /// Callers pass null as an empty string before calling, because Replace is called directly
        /// on the argument.
        /// </summary>
        private static string CorrectXmlString(string strXml){
            // The ampersand must be replaced first; otherwise the entities produced below would be
            // escaped again, so "<" would end up as "&amp;lt;". The apostrophe is escaped because
            // values are placed in single-quoted attributes.
            strXml = strXml.Replace("&", "&amp;");
            strXml = strXml.Replace("'", "&apos;");
            strXml = strXml.Replace("\"", "&quot;");
            strXml = strXml.Replace("<", "&lt;");
            strXml = strXml.Replace(">", "&gt;");
            return strXml;
        }

        /// <summary>
        /// Sets up icons and the header image and shows "Query..."; with BeginUpdate still true,
        /// UpdateCommandUI leaves every command disabled.
        /// </summary>
        private void AgentCustomDataDlgV2_Load(object sender, System.EventArgs e)
        {
            CMonIcon.InitializeIcons();
            this.lstUserView.SmallImageList = CMonIcon.Icon16;

            this.labStatus.Text = "Query...";
            this.pictureBox1.Image = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("AmConsViews.Images.User_block_big.png"));

            UpdateCommandUI();
        }

        #endregion

        #region Custom_Data_Event

        private void lstUserView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            bool bUpdate = UpdateAllSelectedClient();
            // A multi-selection keeps the base item's editors and switches them to shared-edit
            // mode instead of drawing a new record.
            DrawCustomData(bUpdate);
        }

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            CAgentAddCustomDataDlg Dlg = new CAgentAddCustomDataDlg();
            // The dialog's results are plain fields, which stay readable after Dispose.
            DialogResult Result = Dlg.ShowDialog(this);
            Dlg.Dispose();
            if (DialogResult.OK == Result){
                // The lowered caption is used only for validation; the stored caption keeps the
                // case the user typed. Reserved words are therefore matched in any case.
                string capt = Dlg.CustomCaption.ToLower();
                if (capt.Trim()==""){
                    CMsgBox.Error(this, "Please input caption.");
                    return;
                }
                if (capt == "os" || capt == "status"){
                    CMsgBox.Error(this, capt + " is a reserved word.");
                    return;
                }

                // The field goes to every client, not only the selected ones. CustomID -1 marks it
                // as not yet known to the server.
                foreach (ListViewItem item in lstUserView.Items){
                    LanriDor.AppMon.Entities.CAgentRec AgentRec = (LanriDor.AppMon.Entities.CAgentRec)item.Tag;
                    LanriDor.AppMon.Entities.CCustomData CustomData = new LanriDor.AppMon.Entities.CCustomData();
                    CustomData.CustomID = -1;
                    CustomData.Caption = (string)Dlg.CustomCaption;
                    CustomData.Value = "";
                    CustomData.CustomType = Dlg.CustomType;
                    CustomData.GroupValues = Dlg.GroupValues;
                    bool bNew = true;
                    bool bDuplicate = false;
                    foreach (LanriDor.AppMon.Entities.CCustomData _CustomData in AgentRec.CustomData){
                        // A case-insensitive caption match overwrites the existing field instead:
                        // its type and groups are replaced, its value is cleared, and Obsolete 0
                        // revives a deleted field.
                        if (_CustomData.Caption.ToLower() == CustomData.Caption.ToLower()){
                            bNew = false;
                            _CustomData.Caption = CustomData.Caption;
                            _CustomData.CustomType = CustomData.CustomType;
                            _CustomData.GroupValues = CustomData.GroupValues;
                            _CustomData.Value = CustomData.Value;
                            _CustomData.Obsolete = 0;
                            bDuplicate = true;
                            break;
                        }
                    }
                    if (bNew){
                        AgentRec.CustomData.Add(CustomData);
                    }else if (bDuplicate == false){
                        CMsgBox.Error(this, "Duplicated custom data");
                        break;
                    }
                }
            }
            // Runs even when the add dialog was cancelled.
            DrawCustomData(true);
        }
        
        /// <summary>
        /// Callback for type 2 editors: gives every client's field with exactly this caption the
        /// new group value table, stopping at the first match per client. A null caption or table
        /// is ignored.
        /// </summary>
        private void UpdateAllGroupValue(String Caption, Hashtable GroupValue)
        {
            if (Caption == null || GroupValue == null){
                return;
            }

            foreach (ListViewItem item in lstUserView.Items){
                LanriDor.AppMon.Entities.CAgentRec AgentRec = (LanriDor.AppMon.Entities.CAgentRec)item.Tag;
                foreach(LanriDor.AppMon.Entities.CCustomData CustomData in AgentRec.CustomData){
                    if(Caption == CustomData.Caption){
                        CustomData.GroupValues = GroupValue;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the fields whose editors are checked. Confirmation is asked only when at least
        /// one is checked, but the pruning pass below runs either way.
        /// </summary>
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            if (CustomDataList == null){
                return;
            }

            Hashtable deleteHash = new Hashtable();
            foreach (ICustomCaptionType type in CustomDataList.Values){
                if (type.CustomChecked == true){
                    deleteHash.Add(type.CustomData.Caption, type);
                }
            }
            if (deleteHash.Count>0){
                if (DialogResult.Yes != CMsgBox.Question(this, "Do you want to delete the selected fields.", true)){
                    return;
                }
            }
            foreach (ICustomCaptionType type in deleteHash.Values){
                // Dropping the editors from the cache means the redraw creates new ones if those
                // captions come back.
                CustomDataList.Remove(type.CustomData.Caption);
            }

            foreach (ListViewItem item in lstUserView.Items){
                LanriDor.AppMon.Entities.CAgentRec AgentRec = (LanriDor.AppMon.Entities.CAgentRec)item.Tag;
                ArrayList newCustomData = new ArrayList();
                for (int ii = 0; ii < AgentRec.CustomData.Count; ii++){
                    LanriDor.AppMon.Entities.CCustomData tempData = (LanriDor.AppMon.Entities.CCustomData)AgentRec.CustomData[ii];
                    // update hash master data
                    if (deleteHash[tempData.Caption] != null){
                        tempData.Value = "";
                        tempData.Obsolete = 1;
                    }
                    // A field that is obsolete and has never been saved (CustomID -1) is dropped
                    // outright. Saved fields stay, marked obsolete, so Apply can send the change.
                    if(tempData.Obsolete == 1 && tempData.CustomID == -1){
                        continue;
                    }
                    newCustomData.Add(tempData);
                }
                AgentRec.CustomData = newCustomData;
            }

            DrawCustomData(true);
        }
        /// <summary>
        /// Delete scans the whole editor cache, including editors not on the panel, and is enabled
        /// when any of them is checked.
        /// </summary>
        private void UpdateCommandUI()
        {
            if (BeginUpdate == true){
                this.btnAdd.Enabled = false;
                this.btnApply.Enabled = false;
                this.btnDelete.Enabled = false;
            }else{
                this.btnAdd.Enabled = true;
                this.btnApply.Enabled = true;
                this.btnDelete.Enabled = false;

                if (CustomDataList != null){
                    foreach (ICustomCaptionType type in CustomDataList.Values){
                        if (type.CustomChecked){
                            this.btnDelete.Enabled = true;
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Apply_Event
       
        private void btnApply_Click(object sender, System.EventArgs e)
        {
            UpdateData();
        }

        /// <summary>
        /// Builds the set_custom_data parameters. The first record with custom data also supplies
        /// field definition changes (custom-management) and group lists (custom-group), because Add
        /// and Delete apply field definitions to every client. Every record supplies a custom-data
        /// block of its changed values.
        /// </summary>
        private void UpdateData(){
            string managementdata ="";
            string customdata = "";
            string categorydata = "";
            bool BaseAgent = true;

            foreach (ListViewItem item in lstUserView.Items){
                LanriDor.AppMon.Entities.CAgentRec AgentRec = (LanriDor.AppMon.Entities.CAgentRec)item.Tag;
                if (AgentRec != null){
                    // Baseline fields are indexed by CustomID; the first field with a given ID
                    // wins.
                    LanriDor.AppMon.Entities.CAgentRec TempAgent = (LanriDor.AppMon.Entities.CAgentRec)BaseAgentList[AgentRec.PostalCode];
                    Hashtable baseList = new Hashtable();
                    if (TempAgent != null){
                        // update base master data
                        foreach (LanriDor.AppMon.Entities.CCustomData CustomData in TempAgent.CustomData){
                            if (baseList[CustomData.CustomID] == null){
                                baseList.Add(CustomData.CustomID, CustomData);
                            }
                        }
                    }
                    if (AgentRec.CustomData != null){
                        string newdata = "";
                        string newmanagementdata = "";
                        foreach (LanriDor.AppMon.Entities.CCustomData CustomData in AgentRec.CustomData){
                            bool bNewData = true;
                            bool bManagementData = false;
                            if (CustomData.Obsolete == 1){
                                bManagementData=true;
                            }
                            // A field matched in the baseline is a definition change when its
                            // obsolete flag, type or caption differs. It carries no value entry
                            // when its value is unchanged. For example, ID 7 going from "a" to "b"
                            // with nothing else changed yields only a custom entry.
                            if (baseList[CustomData.CustomID] != null){
                                LanriDor.AppMon.Entities.CCustomData baseData = (LanriDor.AppMon.Entities.CCustomData)baseList[CustomData.CustomID];
                                if (CustomData.Obsolete != baseData.Obsolete ||
                                    CustomData.CustomType != baseData.CustomType ||
                                    CustomData.Caption != baseData.Caption){
                                    bManagementData=true;
                                }
                                if ((baseData.CustomID == CustomData.CustomID && baseData.Value == CustomData.Value)){
                                    bNewData = false;
                                }
                            }
                            if (bManagementData || CustomData.CustomID == -1){
                                if (BaseAgent == true){
                                    newmanagementdata = newmanagementdata + string.Format("<custom-management caption='{0}' custom-id='{1}' custom-type='{2}' obsolete='{3}'/>", CorrectXmlString(CustomData.Caption ?? ""), CustomData.CustomID, CustomData.CustomType, CustomData.Obsolete);
                                }
                                // A new field (CustomID -1) with an empty value yields only its
                                // definition entry, written by the first record, and no value
                                // entry.
                                if (CustomData.CustomID == -1 && CustomData.Value == ""){
                                    bNewData = false;
                                }
                            }
                            // Group lists are sent for every field of the first record that has
                            // them, whether or not they changed.
                            if (BaseAgent == true && CustomData.GroupValues!=null){
                                string gData = "";
                                foreach (string gValue in CustomData.GroupValues.Values){
                                    gData = gData + string.Format("<custom-group value='{0}'/>", CorrectXmlString(gValue ?? ""));
                                }
                                {
                                    categorydata += string.Format("<param name='custom-group' value='{0}' id='{1}'>{2}</param>", CorrectXmlString(CustomData.Caption ?? ""), CustomData.CustomID, gData);
                                }
                            }

                            if (bNewData){ 
                                newdata = newdata + string.Format("<custom caption='{0}' value='{1}' custom-id='{2}' custom-type='{3}' obsolete='{4}'/>", CorrectXmlString(CustomData.Caption ?? ""), CorrectXmlString(CustomData.Value ?? ""), CustomData.CustomID, CustomData.CustomType, CustomData.Obsolete);
                            }
                        }
                        if (BaseAgent==true && newmanagementdata!=""){
                            // Assigned rather than appended, because only the first record builds
                            // management data.
                            managementdata = string.Format("<param name='custom-management' value='' id=''>{0}</param>", newmanagementdata);
                        }
                        if (newdata!=""){
                            // Each client's values are sent in a block whose id is that client's
                            // PostalCode.
                            customdata += string.Format("<param name='custom-data' value='' id='{0}'>{1}</param>", AgentRec.PostalCode, newdata);
                        }
                        BaseAgent = false;
                    }
                }
            }
            // Order inside the parameters is management, groups, then values. With no changes the
            // call is still made, with an empty parameter string.
            if (managementdata!="" || customdata !="" || categorydata !=""){
                customdata = string.Format("<parameters>{0}{1}{2}</parameters>", managementdata, categorydata, customdata);
            }
            bool bQuerying = this.QueryEngine.CallServiceFunction(this, this.Server, this.Port, this.Service, "set_custom_data", customdata, null, true);

            // A false return means the engine did not start the query; the busy state is left
            // unchanged.
            if (!bQuerying)
            {
                CMsgBox.Error(this, "Permission denied.");
            }else{
                this.BeginUpdate = true;
                this.IsApplied = true;
                this.labStatus.Text = "Query...";
            }

            UpdateCommandUI();
        }

        #endregion

        #region Column_Sort

        private int LastColumnSorted = -1;
        private bool Ascending = true;

        /// <summary>
        /// Clicking a new column sorts it ascending, and clicking the same column again flips the
        /// order. From the start, column 0 gives ascending, column 0 again descending, then column
        /// 1 ascending.
        /// </summary>
        private void lstUserView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            Ascending = (e.Column != LastColumnSorted) || (!Ascending);
            LastColumnSorted = e.Column;

            this.lstUserView.ListViewItemSorter = new CListViewTextComparer(e.Column, Ascending);
            this.lstUserView.Sort();
        }

        #endregion

        /// <summary>
        /// Collects the type 1 captions from the editor cache into CustomShow. An exception stops
        /// collection silently and leaves the table partly filled.
        /// </summary>
        private void CAgentCustomDataDlgV2_Closing(object sender, CancelEventArgs e)
        {
            CustomShow = new Hashtable();
            if (CustomDataList != null){
                try{
                    foreach(ICustomCaptionType type in CustomDataList.Values){
                        LanriDor.AppMon.Entities.CCustomData CustomData = type.CustomData;
                        if (CustomData.CustomType == 1 && CustomShow[CustomData.Caption]==null){
                            CustomShow.Add(CustomData.Caption, CustomData.Caption);
                        }
                    }
                }catch{}
            }
        }
    }
}
