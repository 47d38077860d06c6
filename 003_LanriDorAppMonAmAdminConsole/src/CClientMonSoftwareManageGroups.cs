/*
 * Lets an administrator pick, for each licensed software title, which client machines and which
 * client groups may use it, and save that choice to a remote service. On load it asks the service
 * for the client list, and the reply triggers a second request for the license and group data;
 * both replies come back through the query listener, are marshalled onto the UI thread and are
 * parsed into the software list and two lookup tables. Each software row carries its permissions
 * in its Tag, so adding or dropping clients and groups edits that object and then redraws the four
 * side lists and the permitted count. Save sends the permissions of every software row in one
 * request, and IsSendCommand keeps Save disabled while any request is outstanding.
 */
using System;
using System.Drawing;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Win32;

using LanriDor.AppMon.Entities;

// Base Lib
using LanriDor.AppMon.AmAdminEvent;
using LanriDor.AppMon.AmAdminConsole;

namespace LanriDor.AppMon.AmAdminConsole {
#region Class CClientMon_SoftwareManageGroups

	public class CClientMonSoftwareManageGroups : System.Windows.Forms.Form, IAmQueryListener {
		/// <summary>
		/// Delegate bound to OnQueryResult in the constructor and passed to Invoke so a listener
		/// callback runs its handler on the UI thread.
		/// </summary>
		protected AmAdminEventHandler 		ThreadGate_QueryResult;
		
		// global objects
		public IAmQueryEngine	QueryEngine;
		public string		Server;
		public string		Service;
		public int			Port;
		/// <summary>
		/// Maps a client AID, as a string, to its CAgentRec; built by SaveComputerList and read by
		/// DrawClients.
		/// </summary>
		private Hashtable		AllClientsList = null;
		/// <summary>
		/// Maps a composite "gid:gvalue" key to its group member information; rebuilt on each
		/// DrawList and read by DrawGroups.
		/// </summary>
		private Hashtable		AllGroupsList = null;
		/// <summary>
		/// Sort state shared by the five column-click handlers, so a second click on the same
		/// column of the same list reverses the order.
		/// </summary>
		private bool			Ascending = true;
		private int			LastColumnSorted = -1;
		private object			LastListSorted = null;
		/// <summary>
		/// True from the moment a request is sent until its reply or error is handled;
		/// UpdateCommandUI keeps Save disabled while it is set.
		/// </summary>
		private bool			IsSendCommand = false;

		private System.Windows.Forms.Label lblSHeader;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ListView lstSoftwares;
		private System.Windows.Forms.ColumnHeader cmnSoftware;
		private System.Windows.Forms.ColumnHeader cmnVersion;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ColumnHeader cmnSelectedClients;
		private System.Windows.Forms.ListView lstSelectedGroups;
		private System.Windows.Forms.ColumnHeader cmnSelectGroups;
		private System.Windows.Forms.ColumnHeader cmnAllGroups;
		private System.Windows.Forms.ListView lstAllClients;
		private System.Windows.Forms.ColumnHeader cmnAllClients;
		private System.Windows.Forms.ListView lstAllGroups;
		private System.Windows.Forms.Button btnClientDrop;
		private System.Windows.Forms.Button btnGroupDrop;
		private System.Windows.Forms.Button btnClientAdd;
		private System.Windows.Forms.Button btnGroupAdd;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Label labStatus;
		private System.Windows.Forms.PictureBox pbLicense;
		private System.Windows.Forms.ColumnHeader cmnMaxLicense;
		private System.Windows.Forms.ColumnHeader cmnPermitted;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.ColumnHeader cmnPGroupMembers;
		private System.Windows.Forms.ColumnHeader cmnGroupMembers;
		private System.Windows.Forms.ListView lstSelectedClients;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CClientMonSoftwareManageGroups() {
			InitializeComponent();

			// The name must match a resource embedded in this assembly, or building the bitmap
			// fails and the form cannot be constructed.
			pbLicense.Image = ImgRes("AmConsViews.Images.license_control.png");
			ThreadGate_QueryResult = new AmAdminEventHandler(OnQueryResult);

			//set image list
			lstAllClients.SmallImageList   = CMonIcon.Icon16;
			// Every list shares the same icon lists, so the icon indexes from CMonIcon.Idx are
			// valid in each of them.
			lstAllGroups.SmallImageList    = CMonIcon.Icon16;
			lstSelectedClients.SmallImageList = CMonIcon.Icon16;
			lstSelectedGroups.SmallImageList  = CMonIcon.Icon16;
			lstSoftwares.SmallImageList   = CMonIcon.Icon16;

			lstAllClients.LargeImageList   = CMonIcon.Icon32;
			lstAllGroups.LargeImageList    = CMonIcon.Icon32;	
			lstSelectedClients.LargeImageList = CMonIcon.Icon32;
			lstSelectedGroups.LargeImageList  = CMonIcon.Icon32;
			lstSoftwares.LargeImageList   = CMonIcon.Icon32;
		}

		private Image ImgRes(string resname) {
			// Loads an image embedded in the running assembly under the given manifest resource
			// name.
			return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(resname));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CClientMonSoftwareManageGroups));
			this.pbLicense = new System.Windows.Forms.PictureBox();
			this.lblSHeader = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.lstSoftwares = new System.Windows.Forms.ListView();
			this.cmnSoftware = new System.Windows.Forms.ColumnHeader();
			this.cmnVersion = new System.Windows.Forms.ColumnHeader();
			this.cmnMaxLicense = new System.Windows.Forms.ColumnHeader();
			this.cmnPermitted = new System.Windows.Forms.ColumnHeader();
			this.lstSelectedClients = new System.Windows.Forms.ListView();
			this.cmnSelectedClients = new System.Windows.Forms.ColumnHeader();
			this.lstSelectedGroups = new System.Windows.Forms.ListView();
			this.cmnSelectGroups = new System.Windows.Forms.ColumnHeader();
			this.cmnPGroupMembers = new System.Windows.Forms.ColumnHeader();
			this.lstAllGroups = new System.Windows.Forms.ListView();
			this.cmnAllGroups = new System.Windows.Forms.ColumnHeader();
			this.cmnGroupMembers = new System.Windows.Forms.ColumnHeader();
			this.lstAllClients = new System.Windows.Forms.ListView();
			this.cmnAllClients = new System.Windows.Forms.ColumnHeader();
			this.btnClientDrop = new System.Windows.Forms.Button();
			this.btnGroupDrop = new System.Windows.Forms.Button();
			this.btnClientAdd = new System.Windows.Forms.Button();
			this.btnGroupAdd = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.labStatus = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// pbLicense
			// 
			this.pbLicense.Location = new System.Drawing.Point(16, 6);
			this.pbLicense.Name = "pbLicense";
			this.pbLicense.Size = new System.Drawing.Size(53, 51);
			this.pbLicense.TabIndex = 28;
			this.pbLicense.TabStop = false;
			// 
			// lblSHeader
			// 
			this.lblSHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.lblSHeader.ForeColor = System.Drawing.Color.Gray;
			this.lblSHeader.Location = new System.Drawing.Point(68, 35);
			this.lblSHeader.Name = "lblSHeader";
			this.lblSHeader.Size = new System.Drawing.Size(301, 20);
			this.lblSHeader.TabIndex = 27;
			this.lblSHeader.Text = "Manage license permissions for groups or individuals";
			this.lblSHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label7
			// 
			this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.label7.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.label7.Location = new System.Drawing.Point(67, 7);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(308, 28);
			this.label7.TabIndex = 26;
			this.label7.Text = "License Permissions";
			this.label7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// lstSoftwares
			// 
			this.lstSoftwares.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstSoftwares.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.cmnSoftware,
																						   this.cmnVersion,
																						   this.cmnMaxLicense,
																						   this.cmnPermitted});
			this.lstSoftwares.ForeColor = System.Drawing.Color.Black;
			this.lstSoftwares.FullRowSelect = true;
			this.lstSoftwares.GridLines = true;
			this.lstSoftwares.HideSelection = false;
			this.lstSoftwares.Location = new System.Drawing.Point(10, 70);
			this.lstSoftwares.Name = "lstSoftwares";
			this.lstSoftwares.Size = new System.Drawing.Size(342, 353);
			this.lstSoftwares.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lstSoftwares.TabIndex = 29;
			this.lstSoftwares.View = System.Windows.Forms.View.Details;
			this.lstSoftwares.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstSoftwares_ColumnClick);
			this.lstSoftwares.SelectedIndexChanged += new System.EventHandler(this.lstSoftwares_SelectedIndexChanged);
			// 
			// cmnSoftware
			// 
			this.cmnSoftware.Text = "Software";
			this.cmnSoftware.Width = 121;
			// 
			// cmnVersion
			// 
			this.cmnVersion.Text = "Version";
			this.cmnVersion.Width = 62;
			// 
			// cmnMaxLicense
			// 
			this.cmnMaxLicense.Text = "License Max";
			this.cmnMaxLicense.Width = 77;
			// 
			// cmnPermitted
			// 
			this.cmnPermitted.Text = "Permitted";
			// 
			// lstSelectedClients
			// 
			this.lstSelectedClients.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								this.cmnSelectedClients});
			this.lstSelectedClients.ForeColor = System.Drawing.Color.Black;
			this.lstSelectedClients.FullRowSelect = true;
			this.lstSelectedClients.GridLines = true;
			this.lstSelectedClients.Location = new System.Drawing.Point(2, 24);
			this.lstSelectedClients.Name = "lstSelectedClients";
			this.lstSelectedClients.Size = new System.Drawing.Size(196, 146);
			this.lstSelectedClients.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lstSelectedClients.TabIndex = 30;
			this.lstSelectedClients.View = System.Windows.Forms.View.Details;
			this.lstSelectedClients.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstSelectedClients_ColumnClick);
			this.lstSelectedClients.DoubleClick += new System.EventHandler(this.lstSelectedClients_DoubleClick);
			// 
			// cmnSelectedClients
			// 
			this.cmnSelectedClients.Text = "Permitted Clients";
			this.cmnSelectedClients.Width = 171;
			// 
			// lstSelectedGroups
			// 
			this.lstSelectedGroups.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								this.cmnSelectGroups,
																								this.cmnPGroupMembers});
			this.lstSelectedGroups.ForeColor = System.Drawing.Color.Black;
			this.lstSelectedGroups.FullRowSelect = true;
			this.lstSelectedGroups.GridLines = true;
			this.lstSelectedGroups.Location = new System.Drawing.Point(2, 23);
			this.lstSelectedGroups.Name = "lstSelectedGroups";
			this.lstSelectedGroups.Size = new System.Drawing.Size(196, 146);
			this.lstSelectedGroups.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lstSelectedGroups.TabIndex = 31;
			this.lstSelectedGroups.View = System.Windows.Forms.View.Details;
			this.lstSelectedGroups.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstSelectedGroups_ColumnClick);
			this.lstSelectedGroups.DoubleClick += new System.EventHandler(this.lstSelectedGroups_DoubleClick);
			// 
			// cmnSelectGroups
			// 
			this.cmnSelectGroups.Text = "Permitted Groups";
			this.cmnSelectGroups.Width = 112;
			// 
			// cmnPGroupMembers
			// 
			this.cmnPGroupMembers.Text = "Members";
			// 
			// lstAllGroups
			// 
			this.lstAllGroups.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.cmnAllGroups,
																						   this.cmnGroupMembers});
			this.lstAllGroups.ForeColor = System.Drawing.Color.Black;
			this.lstAllGroups.FullRowSelect = true;
			this.lstAllGroups.GridLines = true;
			this.lstAllGroups.Location = new System.Drawing.Point(221, 23);
			this.lstAllGroups.Name = "lstAllGroups";
			this.lstAllGroups.Size = new System.Drawing.Size(174, 146);
			this.lstAllGroups.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lstAllGroups.TabIndex = 33;
			this.lstAllGroups.View = System.Windows.Forms.View.Details;
			this.lstAllGroups.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstAllGroups_ColumnClick);
			this.lstAllGroups.DoubleClick += new System.EventHandler(this.lstAllGroups_DoubleClick);
			// 
			// cmnAllGroups
			// 
			this.cmnAllGroups.Text = "Groups";
			this.cmnAllGroups.Width = 89;
			// 
			// cmnGroupMembers
			// 
			this.cmnGroupMembers.Text = "Members";
			this.cmnGroupMembers.Width = 64;
			// 
			// lstAllClients
			// 
			this.lstAllClients.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.cmnAllClients});
			this.lstAllClients.ForeColor = System.Drawing.Color.Black;
			this.lstAllClients.FullRowSelect = true;
			this.lstAllClients.GridLines = true;
			this.lstAllClients.Location = new System.Drawing.Point(221, 24);
			this.lstAllClients.Name = "lstAllClients";
			this.lstAllClients.Size = new System.Drawing.Size(174, 146);
			this.lstAllClients.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lstAllClients.TabIndex = 32;
			this.lstAllClients.View = System.Windows.Forms.View.Details;
			this.lstAllClients.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstAllClients_ColumnClick);
			this.lstAllClients.DoubleClick += new System.EventHandler(this.lstAllClients_DoubleClick);
			// 
			// cmnAllClients
			// 
			this.cmnAllClients.Text = "Clients";
			this.cmnAllClients.Width = 152;
			// 
			// btnClientDrop
			// 
			this.btnClientDrop.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClientDrop.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.btnClientDrop.Location = new System.Drawing.Point(200, 98);
			this.btnClientDrop.Name = "btnClientDrop";
			this.btnClientDrop.Size = new System.Drawing.Size(19, 18);
			this.btnClientDrop.TabIndex = 34;
			this.btnClientDrop.Text = ">>";
			this.btnClientDrop.Click += new System.EventHandler(this.btnClientDrop_Click);
			// 
			// btnGroupDrop
			// 
			this.btnGroupDrop.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnGroupDrop.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.btnGroupDrop.Location = new System.Drawing.Point(200, 96);
			this.btnGroupDrop.Name = "btnGroupDrop";
			this.btnGroupDrop.Size = new System.Drawing.Size(19, 18);
			this.btnGroupDrop.TabIndex = 35;
			this.btnGroupDrop.Text = ">>";
			this.btnGroupDrop.Click += new System.EventHandler(this.btnGroupDrop_Click);
			// 
			// btnClientAdd
			// 
			this.btnClientAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClientAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.btnClientAdd.Location = new System.Drawing.Point(200, 78);
			this.btnClientAdd.Name = "btnClientAdd";
			this.btnClientAdd.Size = new System.Drawing.Size(19, 18);
			this.btnClientAdd.TabIndex = 36;
			this.btnClientAdd.Text = "<<";
			this.btnClientAdd.Click += new System.EventHandler(this.btnClientAdd_Click);
			// 
			// btnGroupAdd
			// 
			this.btnGroupAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnGroupAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.btnGroupAdd.Location = new System.Drawing.Point(200, 76);
			this.btnGroupAdd.Name = "btnGroupAdd";
			this.btnGroupAdd.Size = new System.Drawing.Size(19, 18);
			this.btnGroupAdd.TabIndex = 37;
			this.btnGroupAdd.Text = "<<";
			this.btnGroupAdd.Click += new System.EventHandler(this.btnGroupAdd_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Gainsboro;
			this.panel1.Controls.Add(this.btnSave);
			this.panel1.Controls.Add(this.btnClose);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 434);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(762, 34);
			this.panel1.TabIndex = 38;
			// 
			// btnSave
			// 
			this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSave.Location = new System.Drawing.Point(597, 6);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 1;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.No;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClose.Location = new System.Drawing.Point(677, 6);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// labStatus
			// 
			this.labStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.labStatus.ForeColor = System.Drawing.Color.Gray;
			this.labStatus.Location = new System.Drawing.Point(584, 45);
			this.labStatus.Name = "labStatus";
			this.labStatus.Size = new System.Drawing.Size(169, 20);
			this.labStatus.TabIndex = 39;
			this.labStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.BackColor = System.Drawing.Color.Gainsboro;
			this.panel2.Controls.Add(this.lstSelectedClients);
			this.panel2.Controls.Add(this.lstAllClients);
			this.panel2.Controls.Add(this.btnClientAdd);
			this.panel2.Controls.Add(this.btnClientDrop);
			this.panel2.Controls.Add(this.label2);
			this.panel2.Location = new System.Drawing.Point(354, 248);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(398, 175);
			this.panel2.TabIndex = 40;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(5, 7);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(138, 14);
			this.label2.TabIndex = 38;
			this.label2.Text = "Individual Permissions";
			// 
			// panel3
			// 
			this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.panel3.BackColor = System.Drawing.Color.Gainsboro;
			this.panel3.Controls.Add(this.label1);
			this.panel3.Controls.Add(this.lstSelectedGroups);
			this.panel3.Controls.Add(this.lstAllGroups);
			this.panel3.Controls.Add(this.btnGroupAdd);
			this.panel3.Controls.Add(this.btnGroupDrop);
			this.panel3.Location = new System.Drawing.Point(354, 70);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(398, 175);
			this.panel3.TabIndex = 41;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 7);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(135, 14);
			this.label1.TabIndex = 38;
			this.label1.Text = "Group Permissions";
			// 
			// CClientMonSoftwareManageGroups
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(762, 468);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.labStatus);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.lstSoftwares);
			this.Controls.Add(this.pbLicense);
			this.Controls.Add(this.lblSHeader);
			this.Controls.Add(this.label7);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(770, 502);
			this.Name = "CClientMonSoftwareManageGroups";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "License Permissions";
			this.Load += new System.EventHandler(this.CClientMonSoftwareManageGroups_Load);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		//////////////////////////////////////// AmQueryListener ////////////////////////////////////////
		
		public void QueryError(Object sender, CAmEventArgs ea) {
			// Receives failure reports from the query engine; the text to show is taken from the
			// "message" entry, which QueryResult also fills when its handler throws.
			string		msg;

			msg = (string)ea.Data["message"];

			// Like the result, the error may come off the UI thread; it ends the request. Save,
			// which sends the full set of permissions, comes back only over a loaded list.
			Invoke((MethodInvoker)delegate {
				IsSendCommand = lstSoftwares.Items.Count <= 0; labStatus.Text = "";
				UpdateCommandUI();
				CMsgBox.Error(this, msg);
			});
		}		
		
		/// <summary>
		/// Start and progress notifications are accepted without any action.
		/// </summary>
		public void QueryStart(Object sender, CAmEventArgs ea) {

		}
		
		public void QueryProgress(Object sender, CAmEventArgs ea) {

		}

		public void QueryResult(Object sender, CAmEventArgs ea) {
			try {
				// The listener may be called off the UI thread, so the handler runs through
				// Invoke. A reply the handler cannot take ends the request like an error; a
				// failure because the form is already disposed is dropped.
				Invoke(ThreadGate_QueryResult, new object[]{sender,ea});
			} catch(Exception e) {
				// Without a window handle, Invoke cannot run, so the error is reported only while
				// the form is still alive.
				if(IsHandleCreated) {
					// GetBaseException digs out the innermost exception, so a parse failure inside
					// OnQueryResult surfaces its own message instead of the wrapper's.
					ea.Data["message"] = e.GetBaseException().Message;
					QueryError(sender, ea);
				}
			}
		}

		public void OnQueryResult(Object sender, CAmEventArgs ea) {
			string			function;
			string			data;
			XmlDocument		doc;
			
			function = (string)ea.Data["@function"];
			data = (string)ea.Data["data"];

			// A reply without data is ignored; IsSendCommand and the status text are left as they
			// were.
			if(data == null) {
				return;
			}

			doc = new XmlDocument();
			// Malformed XML throws here, and QueryResult turns that into an error message through
			// QueryError.
			doc.LoadXml(data);

			if(function == "get_client_list") {

				// If the reply has no /details/clients node, SelectSingleNode returns null and the
				// dereference throws, which ends the request through QueryError.
				SaveComputerList(doc.SelectSingleNode("/details/clients").OuterXml);

				// The client list must be stored before the license data is drawn, because
				// DrawClients builds its rows from AllClientsList.
				data = "<parameters><param name=\"get_type\" value=\"all_software_group\"/></parameters>";
				QueryEngine.CallServiceFunction(
					this, 
					Server, Port, Service, 
					"get_software_license", 
					data, 
					null, 
					true);
			} else if("get_software_license" == function) {
				// The load sequence is finished, so Save is allowed again; DrawList calls
				// DrawPermitted, which in turn calls UpdateCommandUI with the cleared flag.
				IsSendCommand = false; labStatus.Text = "";

				DrawList(doc.SelectSingleNode("/details").OuterXml);
				// Keeps the row the user had selected, or else selects the first row, so the side
				// lists always show one software's permissions.
				if(lstSoftwares.Items.Count > 0) {
					ListViewItem	item = null;
					if(lstSoftwares.SelectedItems.Count >0 ) item = lstSoftwares.SelectedItems[0];
					if(item == null) item = lstSoftwares.Items[0];
					item.Selected = true;
					lstSoftwares.Select();
				}
			} else if("update_permitted_software_license" == function) {
				XmlNode			node;
				bool			isSucceed;
				string			text;
				
				// Finds the result element for this function by name, for example
				// /details/function[@name='update_permitted_software_license'].
				node = doc.SelectSingleNode(string.Format("/details/function[@name='{0}']", function));
				isSucceed = true;
				text = "";
				if(node != null) {
					// A missing "success" attribute counts as success, and so does any value other
					// than "false" compared without case; a missing function node also counts as
					// success, with an empty message.
					isSucceed = node.Attributes["success"] != null ? "false" != node.Attributes["success"].InnerText.ToLower() : true;
					text = node.InnerText;
				}

				if(isSucceed) {
					CMsgBox.Inform(this, text);
					// Marks the Close button so the dialog result reports that a save went
					// through.
					btnClose.DialogResult = System.Windows.Forms.DialogResult.Yes;
				} else {
					CMsgBox.Error(this, text);
				}

				IsSendCommand = false; labStatus.Text = "";
				UpdateCommandUI();
				lstSoftwares.Select();				
			}
		}

		/// <summary>
		/// Sends the first request of the load chain; the reply lands in OnQueryResult under
		/// get_client_list.
		/// </summary>
		private void CClientMonSoftwareManageGroups_Load(object sender, System.EventArgs e) {
			// get computer lists
			QueryEngine.CallServiceFunction(
				this, 
				Server, Port, Service, 
				"get_client_list", 
				"", 
				null, 
				true);
			// Set after the call is made, so Save stays disabled until OnQueryResult or QueryError
			// clears the flag.
			IsSendCommand = true;
			labStatus.Text = "Processing ...";
			UpdateCommandUI();
		}

		/// <summary>
		/// Adds each client of the /clients/client list to AllClientsList keyed by its AID; the
		/// table is created on first use and is never emptied here.
		/// </summary>
		private void SaveComputerList(string xmlData) {
			if(AllClientsList == null) AllClientsList = new Hashtable();

			if(xmlData != null) {
				try {
					XmlDocument				doc;
					XmlNodeList				list;
					CAgentRec				client;
					
					doc = new XmlDocument();
					doc.LoadXml(xmlData);
					list = doc.SelectNodes("/clients/client");
				
					foreach(XmlNode node in list) {					
						client = new CAgentRec();
						// Nodes that FromXml rejects are skipped.
						if(client.FromXml(node)) {
							// hide when client is unregistered.
							if(client.ChangedState == 3) continue;

							// check duplicate and regist
							if(AllClientsList[client.AID.ToString()] == null) {
								// Only the first record for an AID is kept; later duplicates in
								// the same or a later reply are ignored.
								AllClientsList.Add(client.AID.ToString(), client);								
							}
						}
					}
				} catch {

				}
			}			
		}

		/// <summary>
		/// Rebuilds the software list from /details/software_informations and AllGroupsList from
		/// /details/group_customdatas, then fills in the permitted count and icon of every row.
		/// </summary>
		private void DrawList(string xmlData) {			
			SuspendLayout();
			lstSoftwares.Items.Clear();

			if(xmlData != null) {
				try {
					XmlDocument		doc;
					int				idx_icon;
					XmlNodeList		nodes;

					doc = new XmlDocument();
					doc.LoadXml(xmlData);

					idx_icon = CMonIcon.Idx("software");
					nodes = doc.SelectNodes("/details/software_informations/software_info");
					foreach(XmlNode node in nodes) {
						Software_Information		softwareInfo;
						XmlNodeList					nodesSub;
						string						softid;
						string						name;
						string						version;
						string						license;
						
						softwareInfo = new Software_Information();
						try {
							// A missing attribute or a non-numeric softid or license throws; the
							// inner catch drops only that software and the loop goes on with the
							// next.
							softid = node.Attributes["softid"].InnerText;
							name = node.Attributes["name"].InnerText;
							version = node.Attributes["version"].InnerText;
							license = node.Attributes["license"].InnerText;

							softwareInfo.SoftwareID		= Convert.ToInt32(softid);
							softwareInfo.Name			= name;
							softwareInfo.Version		= version;							
							softwareInfo.License		= Convert.ToInt32(license);

							// Software Permissions (Agents)
							nodesSub = doc.SelectNodes(string.Format("/details/software_informations/software_info[@softid=\"{0}\"]/software_permissions/permitted_clients/client", softid));
							foreach(XmlNode nodeSub in nodesSub) {
								string		aid;
								
								aid = nodeSub.Attributes["aid"].InnerText;

								// Hashtable indexing returns null for an absent key, which is how
								// each AID is added at most once.
								if(softwareInfo.UsedAgents[aid] == null) {
									softwareInfo.UsedAgents.Add(aid, aid);
								}
							}

							// Software Permissions (Groups)
							nodesSub = doc.SelectNodes(string.Format("/details/software_informations/software_info[@softid=\"{0}\"]/software_permissions/permitted_groups/group", softid));
							foreach(XmlNode nodeSub in nodesSub) {
								string		gid;

								gid = nodeSub.Attributes["gid"].InnerText;
								
								if(softwareInfo.UsedGroups[gid] == null) {
									softwareInfo.UsedGroups.Add(gid, gid);
								}
							}

							{
								ListViewItem			item;

								item = new ListViewItem(new string[]{
									name, version, license, "0"}, idx_icon);
								item.Tag = softwareInfo;
								lstSoftwares.Items.Add(item);
							}
						} catch {
							
						}

					}					

					// Group parsing runs after the software loop; a group node missing any of the
					// four attributes throws to the outer catch, which shows an error and leaves
					// the remaining groups unread.
					XmlNodeList		nodesGroups;
					
					AllGroupsList = new Hashtable();
					nodesGroups = doc.SelectNodes("/details/group_customdatas/group_info");
					foreach(XmlNode nodeGroup in nodesGroups) {
						string			gid;
						string			gcaption;
						string			gvalue;
						string			xmlAgents;
						string			keyGroup;
						string			groupCaption;
						Software_GroupMemberInformation		info;

						gid = nodeGroup.Attributes["gid"].InnerText;
						gcaption = nodeGroup.Attributes["gcaption"].InnerText;
						gvalue = nodeGroup.Attributes["gvalue"].InnerText;
						xmlAgents = nodeGroup.Attributes["gmembers"].InnerText;

						// Groups are keyed by gid and gvalue together, for example gid 4 with
						// gvalue "Sales" gives "4:Sales" and is shown with the caption
						// "Caption:Sales".
						keyGroup = string.Format("{0}:{1}", gid, gvalue);
						groupCaption = string.Format("{0}:{1}", gcaption, gvalue);
						
						if(AllGroupsList[keyGroup] == null) {
							info = new Software_GroupMemberInformation();
							info.GroupID = keyGroup;
							info.Caption = groupCaption;							
							// Only the first group_info for a key is stored; later ones with the
							// same gid and gvalue are ignored.
							info.SaveAgents(xmlAgents);

							AllGroupsList.Add(keyGroup, info);
						}

					}
					
					// DrawPermitted works on the selected row, so each row is selected in turn to
					// compute its count and icon, then deselected so only one row is ever selected
					// at a time.
					foreach(ListViewItem item in lstSoftwares.Items) {
						item.Selected = true;
						DrawPermitted(false);
						item.Selected = false;
					}
				} catch {
					// Error.

					CMsgBox.Error(this, "Unknown error occurs.");
				}
			}

			ResumeLayout();
			// After every row is drawn, shows the permissions of the selected row, or of the first
			// row when none is selected.
			DrawPermitted(false);
		}

		/// <summary>
		/// Recomputes the permissions of the selected row, or of the first row, and refreshes its
		/// icon and its Permitted column; a warning is shown only when ShowError is set by a user
		/// action.
		/// </summary>
		private void DrawPermitted(bool ShowError) {
			if(lstSoftwares.Items.Count <= 0) return;

			ListViewItem		item = null;
			if(lstSoftwares.SelectedItems.Count >0 ) item = lstSoftwares.SelectedItems[0];
			if(item == null) item = lstSoftwares.Items[0];
			Software_Information		info = (Software_Information)item.Tag;

			if(info != null) {
				// The total is rebuilt from zero on every draw: DrawClients adds the directly
				// permitted clients and DrawGroups adds the group members not already counted.
				info.TotalAgentPermitted = 0;

				DrawClients(info);
				DrawGroups(info);

				// For example, with a License of 5, direct clients A and B, group 1 with members
				// B, C, D and group 2 with D and E, the total is 2 + 3 = 5, so the row is not
				// flagged; adding one more client makes it 6 and sets the exclamation icon.
				if(info.TotalAgentPermitted > info.License) {	
					item.ImageIndex = CMonIcon.Idx("software exclam");

					if(ShowError) CMsgBox.Warning(this, "Permitted client number exceeds the license max.");
				} else {		
					item.ImageIndex = CMonIcon.Idx("software");
				}

				// Guards the Permitted column, which exists only on rows built by DrawList.
				if(item.SubItems.Count >= 4) {
					item.SubItems[3].Text = info.TotalAgentPermitted.ToString();
				}

				UpdateCommandUI();
				lstSoftwares.Select();
			}
		}

		/// <summary>
		/// Splits all known clients between the permitted and available lists and counts the
		/// permitted ones.
		/// </summary>
		private void DrawClients(Software_Information SoftwareInfo) {
			SuspendLayout();

			if(SoftwareInfo != null && AllClientsList != null) {
				int		clientIcon;

				lstSelectedClients.Items.Clear();
				lstAllClients.Items.Clear();
				if(SoftwareInfo != null && SoftwareInfo.UsedGroups != null) {
					clientIcon = CMonIcon.Idx("pc on");
					// Iterating the known clients means a permitted AID that is not in
					// AllClientsList is neither shown nor counted here.
					foreach(DictionaryEntry de in AllClientsList) {
						string		key;
						CAgentRec	info;

						key = (string)de.Key;
						info = (CAgentRec)de.Value;
						ListViewItem	item;
						
						item = new ListViewItem(new string[]{
							info.MachineName,}, clientIcon);
						// The row Tag holds the AID string; ManagePermittedSoftware reads it back
						// as the permission key.
						item.Tag = key;
						if(SoftwareInfo.UsedAgents[key] != null) {
							SoftwareInfo.TotalAgentPermitted++;
							lstSelectedClients.Items.Add(item);
						} else {
							lstAllClients.Items.Add(item);
						}
					}
				}
			}
			
			ResumeLayout();
		}

		/// <summary>
		/// Splits all groups between the permitted and available lists and adds to the total each
		/// member of a permitted group that is not already counted.
		/// </summary>
		private void DrawGroups(Software_Information SoftwareInfo) {
			SuspendLayout();

			if(SoftwareInfo != null && AllGroupsList != null) {
				int		groupIcon;

				lstSelectedGroups.Items.Clear();
				lstAllGroups.Items.Clear();
				if(SoftwareInfo != null && SoftwareInfo.UsedGroups != null) {	
					groupIcon = CMonIcon.Idx("users");

					// Collects member AIDs across all permitted groups, so a client in two
					// permitted groups is counted once.
					Hashtable			usedAgentsOnGroup = new Hashtable();

					foreach(DictionaryEntry de in AllGroupsList) {
						string		key;
						Software_GroupMemberInformation info;

						key = (string)de.Key;
						info = (Software_GroupMemberInformation)de.Value;
						
						if(info != null) {
							ListViewItem	item;

							item = new ListViewItem(new string[]{
								info.Caption, Convert.ToString(info.AgentList.Count)}, groupIcon);
							item.Tag = info;

							// A group counts as permitted only when UsedGroups holds its composite
							// "gid:gvalue" key.
							if(SoftwareInfo.UsedGroups[key] != null) {
								lstSelectedGroups.Items.Add(item);
									
								foreach(string aid in info.AgentList.Values) {
									// Members that are also directly permitted are skipped,
									// because DrawClients has already counted them.
									if(SoftwareInfo.UsedAgents[aid] == null &&  usedAgentsOnGroup[aid] == null) usedAgentsOnGroup.Add(aid, aid);
								}
							} else {
								lstAllGroups.Items.Add(item);
							}
						}
					}

					SoftwareInfo.TotalAgentPermitted += usedAgentsOnGroup.Count;
				}
			}

			ResumeLayout();
		}

		/// <summary>
		/// Enables Save only while no request is pending, and each add or drop button only while
		/// its source list has rows.
		/// </summary>
		private void UpdateCommandUI() {
			btnSave.Enabled = false;
			btnClientAdd.Enabled = true;
			btnClientDrop.Enabled = true;
			btnGroupAdd.Enabled = true;
			btnGroupDrop.Enabled = true;

			if(!IsSendCommand) btnSave.Enabled = true;
			if(lstSelectedClients.Items.Count <= 0) btnClientDrop.Enabled = false;
			if(lstAllClients.Items.Count <= 0) btnClientAdd.Enabled = false;
			if(lstSelectedGroups.Items.Count <= 0) btnGroupDrop.Enabled = false;
			if(lstAllGroups.Items.Count <= 0) btnGroupAdd.Enabled = false;
		}

		/// <summary>
		/// Adds or removes the rows selected in FromView to or from the permissions of the selected
		/// software row, or of the first row; Type chooses between the group table and the client
		/// table.
		/// </summary>
		private void ManagePermittedSoftware(bool IsAdd, string Type, System.Windows.Forms.ListView FromView) {
			if(lstSoftwares.Items.Count <= 0 || FromView == null || Type == null) return;
			
			ListViewItem		item = null;
			if(lstSoftwares.SelectedItems.Count >0 ) item = lstSoftwares.SelectedItems[0];
			if(item == null) item = lstSoftwares.Items[0];
			Software_Information		info = (Software_Information)item.Tag;
			
			if(info != null) {
				if(FromView.SelectedItems.Count > 0) {
					foreach(ListViewItem itemSelected in FromView.SelectedItems) {
						if(Type == "group") {
							Software_GroupMemberInformation		myInfo;
						
							myInfo = (Software_GroupMemberInformation)itemSelected.Tag;
							if(myInfo != null) {
								// Groups are stored under their composite key with the caption as
								// value, matching the keys DrawGroups looks up.
								if(IsAdd && info.UsedGroups[myInfo.GroupID] == null) {
									info.UsedGroups.Add(myInfo.GroupID, myInfo.Caption);
								} else if(info.UsedGroups[myInfo.GroupID] != null) {
									info.UsedGroups.Remove(myInfo.GroupID);									
								}
							}
						} else if(Type == "client") {
							string		aid;
							string		clientName;
							
							// The Tag is the AID string set by DrawClients, and the client name is
							// kept as the value.
							aid = itemSelected.Tag.ToString();
							clientName = itemSelected.SubItems[0].Text;
														
							if(IsAdd && info.UsedAgents[aid] == null) {
								info.UsedAgents.Add(aid, clientName);
							} else if(info.UsedAgents[aid] != null) {
								info.UsedAgents.Remove(aid);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each button and double-click handler edits the permissions first and then redraws them
		/// with ShowError set, so exceeding the license max warns right away.
		/// </summary>
		private void btnClientAdd_Click(object sender, System.EventArgs e) {
			ManagePermittedSoftware(true, "client", lstAllClients);
			DrawPermitted(true);
		}

		private void btnClientDrop_Click(object sender, System.EventArgs e) {
			ManagePermittedSoftware(false, "client", lstSelectedClients);
			DrawPermitted(true);
		}

		private void btnGroupAdd_Click(object sender, System.EventArgs e) {
			ManagePermittedSoftware(true, "group", lstAllGroups);
			DrawPermitted(true);
		}

		private void btnGroupDrop_Click(object sender, System.EventArgs e) {
			ManagePermittedSoftware(false, "group", lstSelectedGroups);
			DrawPermitted(true);
		}

		private void lstSelectedClients_DoubleClick(object sender, System.EventArgs e) {
			ManagePermittedSoftware(false, "client", lstSelectedClients);
			DrawPermitted(true);

		}
		private void lstAllClients_DoubleClick(object sender, System.EventArgs e) {
			ManagePermittedSoftware(true, "client", lstAllClients);
			DrawPermitted(true);
		}

		private void lstSelectedGroups_DoubleClick(object sender, System.EventArgs e) {
			ManagePermittedSoftware(false, "group", lstSelectedGroups);
			DrawPermitted(true);
		}

		private void lstAllGroups_DoubleClick(object sender, System.EventArgs e) {
			ManagePermittedSoftware(true, "group", lstAllGroups);
			DrawPermitted(true);
		}

		private void btnSave_Click(object sender, System.EventArgs e) {
			UpdatePermittedAgent();
		}

		/// <summary>
		/// Builds one update_softwares document from the in-memory permissions of every software
		/// row and sends it in a single request; rows with no clients and no groups are left out.
		/// </summary>
		private void UpdatePermittedAgent() {
			string			permitteds = "<update_softwares>{0}</update_softwares>";
			string			permitted = "<update_software softid=\"{0}\">{1}</update_software>";
			string			permitted_sub = "<software_permissions>{0}{1}</software_permissions>";
			string			permitted_subClients = "<permitted_clients>{0}</permitted_clients>";
			string			permitted_subClient = "<client aid=\"{0}\"/>";
			string			permitted_subGroups = "<permitted_groups>{0}</permitted_groups>";
			string			permitted_subGroup = "<group gid=\"{0}\"/>";
			string			xmlCmds = "";
			
			foreach(ListViewItem item in lstSoftwares.Items) {
				Software_Information		info = (Software_Information)item.Tag;

				if(info != null) {
					string		xmlAgents = "";
					if(info.UsedAgents != null && info.UsedAgents.Count > 0) {
						foreach (DictionaryEntry de in info.UsedAgents) {
							string aid;
						
							aid = de.Key.ToString();
							// Escape turns XML special characters in the key into entities before
							// it goes into the attribute.
							xmlAgents += string.Format(permitted_subClient, System.Security.SecurityElement.Escape(aid));
						}
						xmlAgents = string.Format(permitted_subClients, xmlAgents);
					}
					
					string		xmlGroups = "";
					if(info.UsedGroups != null && info.UsedGroups.Count > 0) {
						foreach (DictionaryEntry de in info.UsedGroups) {
							string gid;
						
							gid = de.Key.ToString();						
							xmlGroups += string.Format(permitted_subGroup, System.Security.SecurityElement.Escape(gid));
						}
						xmlGroups = string.Format(permitted_subGroups, xmlGroups);
					}
					
					if(xmlAgents != "" || xmlGroups != "") {
						string		xmlSub;
						
						xmlSub = string.Format(permitted_sub, xmlAgents, xmlGroups);
						// For softid 7 with client "12" and group "3:x", this appends
						// <update_software
						// softid="7"><software_permissions><permitted_clients><client
						// aid="12"/></permitted_clients><permitted_groups><group
						// gid="3:x"/></permitted_groups></software_permissions></update_software>.
						xmlCmds += string.Format(permitted, info.SoftwareID, xmlSub);
					}
				}
			}
			xmlCmds = string.Format(permitteds, xmlCmds);

			QueryEngine.CallServiceFunction(
				this, 
				Server, Port, Service, 
				"update_permitted_software_license", 
				xmlCmds, 
				null, 
				true);
			// Disables Save until OnQueryResult handles update_permitted_software_license or
			// QueryError reports a failure.
			IsSendCommand = true;
			labStatus.Text = "Processing ...";
			UpdateCommandUI();			
		}

		/// <summary>
		/// Selecting another software row redraws the side lists for it without warnings.
		/// </summary>
		private void lstSoftwares_SelectedIndexChanged(object sender, System.EventArgs e) {
			DrawPermitted(false);
		}

		private void btnClose_Click(object sender, System.EventArgs e) {
			Dispose();		
		}

		private void lstSoftwares_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			// Ascending is shared by all five lists, so it toggles only for the same column of
			// the list sorted last; another list starts ascending.
			Ascending = (sender == LastListSorted && e.Column == LastColumnSorted) ? !Ascending : true;
			LastColumnSorted = e.Column;
			LastListSorted = sender;
			// The comparer sorts by the text of the clicked column in the chosen direction.
			lstSoftwares.ListViewItemSorter = new CListViewTextComparer(e.Column, Ascending);
			lstSoftwares.Sort();
		}

		private void lstSelectedGroups_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			Ascending = (sender == LastListSorted && e.Column == LastColumnSorted) ? !Ascending : true;
			LastColumnSorted = e.Column;
			LastListSorted = sender;
			lstSelectedGroups.ListViewItemSorter = new CListViewTextComparer(e.Column, Ascending);
			lstSelectedGroups.Sort();
		}

		private void lstAllGroups_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			Ascending = (sender == LastListSorted && e.Column == LastColumnSorted) ? !Ascending : true;
			LastColumnSorted = e.Column;
			LastListSorted = sender;
			lstAllGroups.ListViewItemSorter = new CListViewTextComparer(e.Column, Ascending);
			lstAllGroups.Sort();
		}

		private void lstSelectedClients_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			Ascending = (sender == LastListSorted && e.Column == LastColumnSorted) ? !Ascending : true;
			LastColumnSorted = e.Column;
			LastListSorted = sender;
			lstSelectedClients.ListViewItemSorter = new CListViewTextComparer(e.Column, Ascending);
			lstSelectedClients.Sort();
		}

		private void lstAllClients_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			Ascending = (sender == LastListSorted && e.Column == LastColumnSorted) ? !Ascending : true;
			LastColumnSorted = e.Column;
			LastListSorted = sender;
			lstAllClients.ListViewItemSorter = new CListViewTextComparer(e.Column, Ascending);
			lstAllClients.Sort();
		}
	}

#endregion
}
