/*
 * Shows the software license records held by a remote service and, for the selected software, the
 * clients that have it installed. Loading the form calls GetSoftwareLicense, which sends an
 * asynchronous get_software_license request through QueryEngine with this form as the listener.
 * The reply arrives in QueryResult on the delivering thread, is marshalled to the UI thread and
 * handled by OnQueryResult, which rebuilds both lists through DrawList and DrawClients. While a
 * request is outstanding IsSendCommand stays true and UpdateCommandUI disables the command
 * buttons. The Add, Edit, permissions and exception-list buttons open modal dialogs that share
 * this form's connection fields and reload on a Yes result, and Delete sends
 * delete_software_license and reloads on success. Each software row keeps its parsed
 * Software_Information in Tag, which the client list, Edit and Delete read back.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class CClientMonSoftwareLicense : System.Windows.Forms.Form, LanriDor.AppMon.AmAdminEvent.IAmQueryListener
	{
		/// <summary>
		/// Bound to OnQueryResult in the constructor; QueryResult hands it to Invoke so the reply
		/// is handled on the UI thread.
		/// </summary>
		protected LanriDor.AppMon.AmAdminEvent.AmAdminEventHandler ThreadGate_QueryResult; 
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ColumnHeader cmnSoftware;
		private System.Windows.Forms.ColumnHeader cmnClients;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ListView lstSoftwares;
		private System.Windows.Forms.ListView lstClients;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnSetting;
		/// <summary>
		/// True from sending a request until its reply or error is handled; while set,
		/// UpdateCommandUI disables every command button.
		/// </summary>
		private bool IsSendCommand = false;
		private System.Windows.Forms.ColumnHeader cmnVersion;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Label labStatus;
		private System.Windows.Forms.Button btnFilter;
		/// <summary>
		/// Index of the software row selected when a reload was sent, or -1 for none; OnQueryResult
		/// reselects it if it is still in range.
		/// </summary>
		private int TempIndex = -1;
		private System.Windows.Forms.PictureBox pbLicense;
		private System.Windows.Forms.ColumnHeader cmnMaxLicense;
		private System.Windows.Forms.ColumnHeader cmnInstalledLicense;
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// Clicking the same column again flips the direction; clicking a different column starts
		/// ascending. LastColumnSorted is -1 until the first click.
		/// </summary>
		private bool Ascending = true;
		private int LastColumnSorted = -1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel4;
		/// <summary>
		/// Must be set before the form loads, because the Load handler sends the first request
		/// through it.
		/// </summary>
		public LanriDor.AppMon.IAmQueryEngine QueryEngine;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CClientMonSoftwareLicense()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.pbLicense.Image=ImgRes("AmConsViews.Images.license_control.png");
			this.ThreadGate_QueryResult = new LanriDor.AppMon.AmAdminEvent.AmAdminEventHandler(this.OnQueryResult);
			//
			// Icons
			//
			this.lstSoftwares.SmallImageList = CMonIcon.Icon16;
			this.lstSoftwares.LargeImageList = CMonIcon.Icon32;
			this.lstClients.SmallImageList = CMonIcon.Icon16;
			this.lstClients.LargeImageList = CMonIcon.Icon32;
		}
		/// <summary>
		/// Reads the named manifest resource from this assembly into a Bitmap.
		/// </summary>
		private System.Drawing.Image ImgRes(string resname)
		{
			System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
			return new System.Drawing.Bitmap( a.GetManifestResourceStream(resname) );
		}
		/// <summary>
		/// Server, Port and Service address every call made here and are copied into each dialog
		/// opened from this form; set them before showing it.
		/// </summary>
		public string Server;
		public string Service;
		public int Port;
		void GetSoftwareLicense()
		{
			//get information
			string XmlRequest = "<parameters><param name=\"get_type\" value=\"all_software_serial\"/></parameters>";
			//
			QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_software_license", XmlRequest, null, true);
			
			// The call above returns before its reply, so the current row is remembered here; with
			// row 3 selected, TempIndex becomes 3 and the redraw reselects it.
			if(lstSoftwares.SelectedIndices.Count > 0)
			{
				this.TempIndex = lstSoftwares.SelectedIndices[0];
			}
			else
			{
				this.TempIndex = -1;
			}

			// Marks the request as outstanding; OnQueryResult or QueryError clears the flag and
			// re-enables the buttons.
			labStatus.Text="Processing ...";
			IsSendCommand = true;
			UpdateCommandUI();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CClientMonSoftwareLicense));
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.pbLicense = new System.Windows.Forms.PictureBox();
			this.lstSoftwares = new System.Windows.Forms.ListView();
			this.cmnSoftware = new System.Windows.Forms.ColumnHeader();
			this.cmnVersion = new System.Windows.Forms.ColumnHeader();
			this.cmnMaxLicense = new System.Windows.Forms.ColumnHeader();
			this.cmnInstalledLicense = new System.Windows.Forms.ColumnHeader();
			this.lstClients = new System.Windows.Forms.ListView();
			this.cmnClients = new System.Windows.Forms.ColumnHeader();
			this.btnClose = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.btnFilter = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnSetting = new System.Windows.Forms.Button();
			this.labStatus = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.label8.ForeColor = System.Drawing.Color.Gray;
			this.label8.Location = new System.Drawing.Point(69, 35);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(205, 20);
			this.label8.TabIndex = 24;
			this.label8.Text = "Software License Control";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label7
			// 
			this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.label7.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.label7.Location = new System.Drawing.Point(68, 7);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(308, 28);
			this.label7.TabIndex = 23;
			this.label7.Text = "Software License Control";
			this.label7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// pbLicense
			// 
			this.pbLicense.Location = new System.Drawing.Point(16, 6);
			this.pbLicense.Name = "pbLicense";
			this.pbLicense.Size = new System.Drawing.Size(53, 51);
			this.pbLicense.TabIndex = 25;
			this.pbLicense.TabStop = false;
			// 
			// lstSoftwares
			// 
			this.lstSoftwares.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.cmnSoftware,
																							this.cmnVersion,
																							this.cmnMaxLicense,
																							this.cmnInstalledLicense});
			this.lstSoftwares.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstSoftwares.ForeColor = System.Drawing.Color.Black;
			this.lstSoftwares.FullRowSelect = true;
			this.lstSoftwares.GridLines = true;
			this.lstSoftwares.HideSelection = false;
			this.lstSoftwares.Location = new System.Drawing.Point(0, 72);
			this.lstSoftwares.Name = "lstSoftwares";
			this.lstSoftwares.Size = new System.Drawing.Size(440, 315);
			this.lstSoftwares.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lstSoftwares.TabIndex = 0;
			this.lstSoftwares.View = System.Windows.Forms.View.Details;
			this.lstSoftwares.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstSoftwares_ColumnClick);
			this.lstSoftwares.SelectedIndexChanged += new System.EventHandler(this.lstSoftwares_SelectedIndexChanged);
			// 
			// cmnSoftware
			// 
			this.cmnSoftware.Text = "Software";
			this.cmnSoftware.Width = 175;
			// 
			// cmnVersion
			// 
			this.cmnVersion.Text = "Version";
			this.cmnVersion.Width = 68;
			// 
			// cmnMaxLicense
			// 
			this.cmnMaxLicense.Text = "License Max";
			this.cmnMaxLicense.Width = 76;
			// 
			// cmnInstalledLicense
			// 
			this.cmnInstalledLicense.Text = "License Installed";
			this.cmnInstalledLicense.Width = 96;
			// 
			// lstClients
			// 
			this.lstClients.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this.cmnClients});
			this.lstClients.Dock = System.Windows.Forms.DockStyle.Right;
			this.lstClients.ForeColor = System.Drawing.Color.Black;
			this.lstClients.FullRowSelect = true;
			this.lstClients.GridLines = true;
			this.lstClients.Location = new System.Drawing.Point(440, 72);
			this.lstClients.Name = "lstClients";
			this.lstClients.Size = new System.Drawing.Size(191, 315);
			this.lstClients.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lstClients.TabIndex = 1;
			this.lstClients.View = System.Windows.Forms.View.Details;
			// 
			// cmnClients
			// 
			this.cmnClients.Text = "Client Installed";
			this.cmnClients.Width = 168;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClose.Location = new System.Drawing.Point(548, 4);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 22);
			this.btnClose.TabIndex = 6;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.Gainsboro;
			this.panel2.Controls.Add(this.btnFilter);
			this.panel2.Controls.Add(this.btnDelete);
			this.panel2.Controls.Add(this.btnAdd);
			this.panel2.Controls.Add(this.btnEdit);
			this.panel2.Controls.Add(this.btnSetting);
			this.panel2.Controls.Add(this.btnClose);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 387);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(631, 30);
			this.panel2.TabIndex = 29;
			// 
			// btnFilter
			// 
			this.btnFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnFilter.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnFilter.Location = new System.Drawing.Point(427, 4);
			this.btnFilter.Name = "btnFilter";
			this.btnFilter.Size = new System.Drawing.Size(111, 22);
			this.btnFilter.TabIndex = 7;
			this.btnFilter.Text = "Exception List";
			this.btnFilter.Click += new System.EventHandler(this.btnFilter_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDelete.Location = new System.Drawing.Point(113, 4);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(50, 22);
			this.btnDelete.TabIndex = 4;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAdd.Location = new System.Drawing.Point(11, 4);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(50, 22);
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnEdit.Location = new System.Drawing.Point(62, 4);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(50, 22);
			this.btnEdit.TabIndex = 3;
			this.btnEdit.Text = "Edit";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnSetting
			// 
			this.btnSetting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSetting.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSetting.Location = new System.Drawing.Point(315, 4);
			this.btnSetting.Name = "btnSetting";
			this.btnSetting.Size = new System.Drawing.Size(111, 22);
			this.btnSetting.TabIndex = 5;
			this.btnSetting.Text = "License Permissions";
			this.btnSetting.Click += new System.EventHandler(this.btnSetting_Click);
			// 
			// labStatus
			// 
			this.labStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.labStatus.ForeColor = System.Drawing.Color.Gray;
			this.labStatus.Location = new System.Drawing.Point(453, 40);
			this.labStatus.Name = "labStatus";
			this.labStatus.Size = new System.Drawing.Size(169, 20);
			this.labStatus.TabIndex = 30;
			this.labStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.panel4);
			this.panel1.Controls.Add(this.pbLicense);
			this.panel1.Controls.Add(this.label7);
			this.panel1.Controls.Add(this.label8);
			this.panel1.Controls.Add(this.labStatus);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(631, 72);
			this.panel1.TabIndex = 31;
			// 
			// panel4
			// 
			this.panel4.BackColor = System.Drawing.Color.Gainsboro;
			this.panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel4.Location = new System.Drawing.Point(0, 62);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(631, 10);
			this.panel4.TabIndex = 31;
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.Control;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter1.Location = new System.Drawing.Point(437, 72);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 315);
			this.splitter1.TabIndex = 32;
			this.splitter1.TabStop = false;
			// 
			// CClientMonSoftwareLicense
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(631, 417);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.lstSoftwares);
			this.Controls.Add(this.lstClients);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel2);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(639, 451);
			this.Name = "CClientMonSoftwareLicense";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Software License Control";
			this.Load += new System.EventHandler(this.CClientMonSoftwareLicense_Load);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// On the UI thread, as QueryResult: the failed request is no longer outstanding, so the
		/// commands come back. An error arriving after Close is dropped.
		/// </summary>
		public void QueryError(object sender,LanriDor.AppMon.AmAdminEvent.CAmEventArgs ea)
		{
			string message = (string)ea.Data["message"];
			try
			{
				this.Invoke( (MethodInvoker)delegate
				{
					IsSendCommand = false;
					labStatus.Text="";
					UpdateCommandUI();
					CMsgBox.Error( this, message);
				});
			}
			catch
			{
			}
		}
		public void QueryStart(object sender,LanriDor.AppMon.AmAdminEvent.CAmEventArgs ea)
		{
		}
		public void QueryProgress(object sender,LanriDor.AppMon.AmAdminEvent.CAmEventArgs ea)
		{
		}
		/// <summary>
		/// Runs on whichever thread delivers the reply. Invoke moves the work to the UI thread and
		/// blocks until it finishes. Invoke throws once the form's handle is gone, for example
		/// after Close has disposed it, and the catch drops that late reply; a reply the handler
		/// fails on is reported as a query error.
		/// </summary>
		public void QueryResult(object sender,LanriDor.AppMon.AmAdminEvent.CAmEventArgs ea)
		{
			try
			{
				this.Invoke( this.ThreadGate_QueryResult, new object[2]{sender, ea});
			}
			catch(Exception ex)
			{
				// The innermost exception's message replaces any message in ea.Data, and
				// QueryError then shows it through its own Invoke.
				if(!this.IsDisposed)
				{
					ea.Data["message"] = ex.GetBaseException().Message;
					QueryError(sender, ea);
				}
			}
		}
		public void OnQueryResult(object sender,LanriDor.AppMon.AmAdminEvent.CAmEventArgs ea)
		{
			string Function = (string)ea.Data["@function"];
			string Data = (string)ea.Data["data"];
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(Data);
			if(Function == "get_software_license")
			{
				this.DrawList(Data);

				// If the list shrank below the remembered row, the first row is selected instead;
				// with TempIndex 5 and four rows, row 0 is chosen. Selecting a row raises
				// SelectedIndexChanged, which redraws the client list.
				if(this.TempIndex != -1 && this.TempIndex < lstSoftwares.Items.Count)
				{
					this.lstSoftwares.Items[TempIndex].Selected = true;
					this.TempIndex = -1;
				}
				else if(lstSoftwares.Items.Count > 0)
				{
					this.lstSoftwares.Items[0].Selected = true;
				}
				this.lstSoftwares.Select();

			}
			else if(Function == "delete_software_license")
			{
				// A missing function node or missing success attribute counts as success; only a
				// value of "false" in any letter case counts as failure, so success="False" shows
				// the error box.
				XmlNode xmlFull = xmlDoc.SelectSingleNode(string.Format("/details/function[@name='{0}']",Function));
				bool bSuccess=true;
				string xmlMessage="";
				if(xmlFull!=null)
				{
					bSuccess = (xmlFull.Attributes["success"]!=null)?("false"!=xmlFull.Attributes["success"].InnerText.ToLower()):true;
					xmlMessage = xmlFull.InnerText;
				}

				if (bSuccess)
				{
					CMsgBox.Inform(this, xmlMessage);
					// The reload's reply clears the outstanding flag.
					GetSoftwareLicense();
					return;
				}
				else
				{
					CMsgBox.Error(this, xmlMessage);
				}
			}

			// Reached after the listing reply and after a failed delete; both end the outstanding
			// request.
			IsSendCommand = false;
			UpdateCommandUI();
		}

		private void CClientMonSoftwareLicense_Load(object sender, System.EventArgs e)
		{
			GetSoftwareLicense();
		}

		/// <summary>
		/// A Yes result from the dialog reloads the list; any other result only returns focus to
		/// it.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			CClientMonSoftwareManageLicense frm = new CClientMonSoftwareManageLicense();
				frm.QueryEngine = QueryEngine;
				frm.Server = Server;
				frm.Port = Port;
				frm.Service = Service;
				if(DialogResult.Yes==frm.ShowDialog(this))
				{
					GetSoftwareLicense();
					return;
				}
				lstSoftwares.Select();
		}
		/// <summary>
		/// Rebuilds the software rows from /details/software_informations/software_info. A row
		/// missing a required attribute or with a non-numeric softid or license is skipped by the
		/// inner catch; only failures outside the row loop, such as parsing, show the error box.
		/// Null data leaves the list empty, and the closing steps run in every case.
		/// </summary>
		private void DrawList(string xmlData)
		{
			this.SuspendLayout();
			lstSoftwares.Items.Clear();
			
			if(xmlData != null)
			{
				try 
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.XmlResolver = null;
					xmlDoc.LoadXml(xmlData);
					
					//Software Image index
					int iSoftwareI = CMonIcon.Idx("software");
					int iSoftwareExI = CMonIcon.Idx("software exclam");
					
					XmlNodeList xmlNodeList;
					
					XmlNodeList xmlSoftInfos = xmlDoc.SelectNodes("/details/software_informations/software_info");
					foreach(XmlNode xmlSoft in xmlSoftInfos)
					{
						Software_Information Obj = new Software_Information();
				
						try
						{
							string id = xmlSoft.Attributes["softid"].InnerText;
							string name = xmlSoft.Attributes["name"].InnerText;
							string version = xmlSoft.Attributes["version"].InnerText;
							string license = xmlSoft.Attributes["license"].InnerText;
				
							// The clients and their total are found again by softid across the
							// whole document.
							xmlNodeList = xmlDoc.SelectNodes("/details/software_informations/software_info[@softid=\"" + id + "\"]/software_clients/client");
							try
							{
								// SelectSingleNode returns null when the total attribute is
								// absent, so the exception lands in the catch and AgentUsing falls
								// back to 0; a non-numeric total does the same.
								string strAgentTotal = xmlDoc.SelectSingleNode("/details/software_informations/software_info[@softid=\"" + id + "\"]/software_clients/@total").InnerText;
								Obj.AgentUsing = Convert.ToInt32(strAgentTotal);
							}
							catch
							{
								Obj.AgentUsing = 0;
							}
							
							foreach(XmlNode xmlClient in xmlNodeList)
							{

								string aid = xmlClient.Attributes["aid"].InnerText;
								string Client = xmlClient.Attributes["name"].InnerText;
								string Permitted = xmlClient.Attributes["permitted"].InnerText;
							
								// The Hashtable indexer returns null for an absent key, so a
								// repeated aid keeps its first name, and only clients whose
								// permitted value is exactly "true" enter PermittedAgents.
								if( Obj.UsedAgents[aid] == null)
								{
									Obj.UsedAgents.Add(aid, Client);
								}
                                
								if(Permitted == "true" && Obj.PermittedAgents[aid] == null)
								{
									Obj.PermittedAgents.Add(aid, aid);
								}
							}

							Obj.SoftwareID = Convert.ToInt32(id);
							Obj.Name = name;
							Obj.Version = version;
							Obj.License = Convert.ToInt32(license);

							// The license column shows the received text while Obj.License holds
							// its parsed value; the last column is the installed count.
							string[] itemarr = new string[]{name, version, license, Obj.AgentUsing.ToString()};
							ListViewItem item = new ListViewItem(itemarr, 0);

							item.Tag = Obj;

							// With license 10 and 12 installed, the difference is -2 and the row
							// gets the exclamation icon; with 10 and 10 it gets the normal icon.
							int AgentDiff = Obj.License - Obj.AgentUsing;
							if(AgentDiff<0)
							{
								item.ImageIndex = iSoftwareExI;
							}
							else
							{
								item.ImageIndex = iSoftwareI;								
							}
							this.lstSoftwares.Items.Add(item);
						}
						catch
						{							
						}
					} // end foreach

				} 
				catch 
				{
					CMsgBox.Error(this, "Unknown error occors.");
				}
			}

			DrawClients();
			this.UpdateCommandUI();
			this.labStatus.Text="";
			this.ResumeLayout();
		}

		/// <summary>
		/// Lists the clients of the selected software row, or of the first row when none is
		/// selected; clients without a permission entry get the exclamation icon.
		/// </summary>
		private void DrawClients()
		{
			// With no software rows, the client list is only emptied.
			if(this.lstSoftwares.Items.Count <= 0){lstClients.Items.Clear(); return;}
			this.SuspendLayout();
			lstClients.Items.Clear();
			ListViewItem item = null;
			int iPCON = CMonIcon.Idx("pc on");
			int iPCONEX = CMonIcon.Idx("pc on exclam");
		
			if(lstSoftwares.SelectedItems.Count > 0)
			{
				item = lstSoftwares.SelectedItems[0];
			}
			if(item == null)
			{
				item = lstSoftwares.Items[0];
			}
			Software_Information si = (Software_Information)item.Tag;
			if(si != null)
			{
				
				foreach(DictionaryEntry di in si.UsedAgents)
				{
					string aid = di.Key.ToString();
					string aName = di.Value.ToString();
					ListViewItem aListItem = new ListViewItem(new string[]{aName});
					if(si.PermittedAgents[aid] == null)
					{
						aListItem.ImageIndex = iPCONEX;
					}
					else
					{
						aListItem.ImageIndex = iPCON;
					}
					this.lstClients.Items.Add(aListItem);
				}
			}

			this.ResumeLayout();
		}

		private void btnSetting_Click(object sender, System.EventArgs e)
		{
			CClientMonSoftwareManageGroups frm = new CClientMonSoftwareManageGroups();
			frm.QueryEngine = QueryEngine;
			frm.Server = Server;
			frm.Port = Port;
			frm.Service = Service;
			if(DialogResult.Yes==frm.ShowDialog(this))
			{
				GetSoftwareLicense();
				return;
			}
				lstSoftwares.Select();
		}

		/// <summary>
		/// Edit receives the selected row's Software_Information, or the first row's when none is
		/// selected; UpdateCommandUI disables this button while the list is empty, so Items[0]
		/// exists whenever it can be clicked.
		/// </summary>
		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			CClientMonSoftwareManageLicense frm = new CClientMonSoftwareManageLicense();
			frm.QueryEngine = QueryEngine;
			frm.Server = Server;
			frm.Port = Port;
			frm.Service = Service;
			
			ListViewItem item = null;
			if(lstSoftwares.SelectedItems.Count > 0)
			{
				item = lstSoftwares.SelectedItems[0];
			}
			if(item == null)
			{
				item = lstSoftwares.Items[0];
			}
			frm.ESoftwareInfo = (Software_Information)item.Tag;
			
			if(DialogResult.Yes==frm.ShowDialog(this))
			{
				GetSoftwareLicense();
				return;
			}
				lstSoftwares.Select();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// Enables everything, then an empty list disables the commands that need a row, and an
		/// outstanding request disables all. With an empty list and no request, only Add and
		/// Exception List stay enabled.
		/// </summary>
		private void UpdateCommandUI()
		{
			btnAdd.Enabled = true;
			btnEdit.Enabled = true;
			btnDelete.Enabled = true;
			btnSetting.Enabled = true;
			btnFilter.Enabled = true;
			
			if(lstSoftwares.Items.Count <= 0)
			{
				btnEdit.Enabled = false;
				btnDelete.Enabled = false;
				btnSetting.Enabled = false;
			}

			if(IsSendCommand)
			{
				btnAdd.Enabled = false;
				btnEdit.Enabled = false;
				btnDelete.Enabled = false;
				btnSetting.Enabled = false;
				btnFilter.Enabled = false;
			}
			
		}

		/// <summary>
		/// Builds a one-entry delete request; for softid 7 it reads
		/// &lt;software_deletes&gt;&lt;s_del softid="7"/&gt;&lt;/software_deletes&gt;. Answering No
		/// to the question sends nothing.
		/// </summary>
		private void DeleteSoftwareLicense()
		{
			if(lstSoftwares.Items.Count <= 0) return;
		
			ListViewItem item = null;
			if(lstSoftwares.SelectedItems.Count > 0)
			{
				item = lstSoftwares.SelectedItems[0];
			}
			if(item == null)
			{
				item = lstSoftwares.Items[0];
			}

			string xmlMain = "<software_deletes>{0}</software_deletes>";
			string xmlSub = "<s_del softid=\"{0}\"/>";
			string strMiddle = "";

			Software_Information si = (Software_Information)item.Tag;
			if(si != null)
			{
				if(DialogResult.No==
					CMsgBox.Question(this, "Do you want to delete this software?", false))
				{
					lstSoftwares.Select();
					return;
				}
				strMiddle += String.Format(xmlSub, si.SoftwareID);
				strMiddle = String.Format(xmlMain,strMiddle);
				//SendCommand
			QueryEngine.CallServiceFunction(this, Server, Port, Service, "delete_software_license", strMiddle, null, true);
			labStatus.Text="Processing ...";
			IsSendCommand = true;
			UpdateCommandUI();
			}
		}
		
		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			DeleteSoftwareLicense();			
		}

		private void lstSoftwares_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			DrawClients();
		}

		private void btnFilter_Click(object sender, System.EventArgs e)
		{
			CClientMonSoftwareFilter frm = new CClientMonSoftwareFilter();
			frm.QueryEngine = QueryEngine;
			frm.Server = Server;
			frm.Port = Port;
			frm.Service = Service;
			// This dialog is shown without an owner, unlike the others opened from this form.
			if(DialogResult.Yes==frm.ShowDialog())
			{
				GetSoftwareLicense();
			}
			else{
				lstSoftwares.Select();
			}
		}

		/// <summary>
		/// The comparer is rebuilt on each click with the chosen column and direction, then the
		/// list is sorted again.
		/// </summary>
		private void lstSoftwares_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			if (e.Column==LastColumnSorted) {
				Ascending = !Ascending;
			} else {
				Ascending = true;
			}
			
			LastColumnSorted=e.Column;
			lstSoftwares.ListViewItemSorter = new CListViewTextComparer(e.Column,Ascending);
			lstSoftwares.Sort();
		}
	}

	/// <summary>
	/// Data behind one software row. The constructor creates every table, so none of them is null;
	/// UsedAgents maps a client aid to its name, and PermittedAgents holds each permitted aid as
	/// both key and value.
	/// </summary>
	public class Software_Information
	{
		public int SoftwareID;
		public string Name;
		public string Version;
		public int License;
		public Hashtable Serials;
		public Hashtable UsedAgents;
		public Hashtable UsedGroups;
		public Hashtable PermittedAgents;
		public int AgentUsing;
		public int TotalAgentPermitted;
		public Software_Information()
		{
			SoftwareID = 0;
			Name = "";
			Version = "";
			License = 0;
			Serials = new Hashtable();
			UsedAgents = new Hashtable();
			UsedGroups = new Hashtable();
			PermittedAgents = new Hashtable();
			AgentUsing = 0;
			TotalAgentPermitted = 0;
		}
	}
}
