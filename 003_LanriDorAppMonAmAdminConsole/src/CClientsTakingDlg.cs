/*
 * Shows the state of a server-side job named client_taking and the clients it works through, and
 * lets the user start the job or open its schedule. On load the list view is rebuilt from
 * ClientTable, one enum_job request is sent, and a timer repeats that request every four seconds
 * until the form closes. Replies come back through the IAmQueryListener methods: enum_job data is
 * parsed into the status labels and client rows, and a create_job reply triggers an immediate
 * refresh. QueryEngine, Server, Port and Service must be set before the form loads, because Load
 * sends the first request.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// Summary description for CClientsTakingDlg.
	/// </summary>
	public class CClientsTakingDlg : System.Windows.Forms.Form, IAmQueryListener
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.Label labStatus;
		private System.Windows.Forms.Button btnClose;
		/// <summary>
		/// Fires every 4000 ms once started in Load, and each tick sends another enum_job request.
		/// </summary>
		private System.Windows.Forms.Timer RefreshTimer = new System.Windows.Forms.Timer();
		public IAmQueryEngine QueryEngine;
		public string Server;
        public string Service;
        public int Port;
        /// <summary>
        /// Maps a client's postal-code attribute to its ListViewItem, so a repeated reply updates
        /// the existing row instead of adding a duplicate. Items already in the table are shown
        /// again by PopulateList on load.
        /// </summary>
        public Hashtable ClientTable = new Hashtable();
        /// <summary>
        /// Together with Ascending, lets a second click on the same column reverse the sort.
        /// </summary>
        private int LastSortCol;
        private bool Ascending;
        private System.Windows.Forms.Label labStarted;
        private System.Windows.Forms.Label labTaken;
        private System.Windows.Forms.Label labFailed;
        private System.Windows.Forms.Label labTry;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.Button btnSchedule;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ListView lvClients;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.ComponentModel.Container components = null;

		public CClientsTakingDlg()
		{
			InitializeComponent();
            // Both image lists are set, so the icon index from CMonIcon.Idx resolves in any view.
            lvClients.SmallImageList = CMonIcon.Icon16;
            lvClients.LargeImageList = CMonIcon.Icon16;
            RefreshTimer.Interval = 4000;
            RefreshTimer.Tick +=new EventHandler(RefreshTimer_Tick);
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing == true)
			{
				if(components != null)
                    components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CClientsTakingDlg));
			this.panel1 = new System.Windows.Forms.Panel();
			this.labStarted = new System.Windows.Forms.Label();
			this.picIcon = new System.Windows.Forms.PictureBox();
			this.labStatus = new System.Windows.Forms.Label();
			this.labTaken = new System.Windows.Forms.Label();
			this.labFailed = new System.Windows.Forms.Label();
			this.labTry = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnRun = new System.Windows.Forms.Button();
			this.lvClients = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.btnSchedule = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.Add(this.labStarted);
			this.panel1.Controls.Add(this.picIcon);
			this.panel1.Controls.Add(this.labStatus);
			this.panel1.Controls.Add(this.labTaken);
			this.panel1.Controls.Add(this.labFailed);
			this.panel1.Controls.Add(this.labTry);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(426, 112);
			this.panel1.TabIndex = 8;
			// 
			// labStarted
			// 
			this.labStarted.ForeColor = System.Drawing.Color.DimGray;
			this.labStarted.Location = new System.Drawing.Point(112, 44);
			this.labStarted.Name = "labStarted";
			this.labStarted.Size = new System.Drawing.Size(360, 12);
			this.labStarted.TabIndex = 8;
			this.labStarted.Text = "Started";
			// 
			// picIcon
			// 
			this.picIcon.BackColor = System.Drawing.Color.Transparent;
			this.picIcon.Image = ((System.Drawing.Image)(resources.GetObject("picIcon.Image")));
			this.picIcon.Location = new System.Drawing.Point(20, 20);
			this.picIcon.Name = "picIcon";
			this.picIcon.Size = new System.Drawing.Size(56, 50);
			this.picIcon.TabIndex = 6;
			this.picIcon.TabStop = false;
			// 
			// labStatus
			// 
			this.labStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.labStatus.Location = new System.Drawing.Point(80, 20);
			this.labStatus.Name = "labStatus";
			this.labStatus.Size = new System.Drawing.Size(368, 24);
			this.labStatus.TabIndex = 4;
			this.labStatus.Text = "Progress";
			// 
			// labTaken
			// 
			this.labTaken.ForeColor = System.Drawing.Color.DimGray;
			this.labTaken.Location = new System.Drawing.Point(112, 76);
			this.labTaken.Name = "labTaken";
			this.labTaken.Size = new System.Drawing.Size(348, 12);
			this.labTaken.TabIndex = 8;
			this.labTaken.Text = "Success";
			// 
			// labFailed
			// 
			this.labFailed.ForeColor = System.Drawing.Color.DimGray;
			this.labFailed.Location = new System.Drawing.Point(112, 92);
			this.labFailed.Name = "labFailed";
			this.labFailed.Size = new System.Drawing.Size(332, 12);
			this.labFailed.TabIndex = 8;
			this.labFailed.Text = "Failed";
			// 
			// labTry
			// 
			this.labTry.ForeColor = System.Drawing.Color.DimGray;
			this.labTry.Location = new System.Drawing.Point(112, 60);
			this.labTry.Name = "labTry";
			this.labTry.Size = new System.Drawing.Size(348, 12);
			this.labTry.TabIndex = 8;
			this.labTry.Text = "Try";
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClose.Location = new System.Drawing.Point(332, 316);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Close";
			// 
			// btnRun
			// 
			this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnRun.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnRun.Location = new System.Drawing.Point(4, 316);
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(176, 23);
			this.btnRun.TabIndex = 1;
			this.btnRun.Text = "Run Clients Taking Process Now";
			this.btnRun.Click +=new EventHandler(btnRun_Click);
			// 
			// lvClients
			// 
			this.lvClients.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lvClients.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader3});
			this.lvClients.FullRowSelect = true;
			this.lvClients.GridLines = true;
			this.lvClients.Location = new System.Drawing.Point(0, 124);
			this.lvClients.Name = "lvClients";
			this.lvClients.Size = new System.Drawing.Size(424, 184);
			this.lvClients.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvClients.TabIndex = 0;
			this.lvClients.View = System.Windows.Forms.View.Details;
			this.lvClients.ColumnClick +=new ColumnClickEventHandler(lvClients_ColumnClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Client Name";
			this.columnHeader1.Width = 115;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Status";
			this.columnHeader2.Width = 159;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Last Taken Date";
			this.columnHeader3.Width = 126;
			// 
			// btnSchedule
			// 
			this.btnSchedule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnSchedule.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSchedule.Location = new System.Drawing.Point(180, 316);
			this.btnSchedule.Name = "btnSchedule";
			this.btnSchedule.TabIndex = 2;
			this.btnSchedule.Text = "Schedule";
			this.btnSchedule.Click +=new EventHandler(btnSchedule_Click);
			// 
			// CClientsTakingDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(426, 346);
			this.Controls.Add(this.btnSchedule);
			this.Controls.Add(this.lvClients);
			this.Controls.Add(this.btnRun);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(434, 380);
			this.Name = "CClientsTakingDlg";
			this.ShowInTaskbar = false;
			this.Text = "Clients Taking";
			this.Closing +=new System.ComponentModel.CancelEventHandler(CClientsTakingDlg_Closing);
			this.Load +=new EventHandler(CClientsTakingDlg_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Clears the placeholder label texts. Run stays disabled until the first enum_job reply
		/// shows the job is not busy.
		/// </summary>
		private void CClientsTakingDlg_Load(object sender, System.EventArgs e)
		{
			// Init ui...
			labStatus.Text = "";
			labStarted.Text = "";
            labTry.Text = "";
            labTaken.Text = "";
            labFailed.Text = "";
            LastSortCol = 0;
            Ascending = true;
            btnRun.Enabled = false;

            // Rows from ClientTable are listed before the first request is sent, so replies update
            // them instead of adding new rows.
            PopulateList();
            RefreshJobState();
            RefreshTimer.Start();
		}

        private void RefreshTimer_Tick(object sender, System.EventArgs e)
        {
            RefreshJobState();
        }

        /// <summary>
        /// Asks for the client_taking job with details; the reply is handled in QueryResult under
        /// the enum_job function name.
        /// </summary>
        private void RefreshJobState()
        {
            string args = "<parameters>";
            args += "<param name='jobname' value='client_taking'/>";
            args += "<param name='details' value='true'/>";
            args += "</parameters>";
            QueryEngine.CallServiceFunction(this, Server, Port, Service, "enum_job", args, null, true);
        }

        #region IAmQueryListener Members

        /// <summary>
        /// Shows the message text the query engine places in the event data.
        /// </summary>
        public void QueryError(object sender, CAmEventArgs ea )
        {
            string msg = (string)ea.Data["message"];
            CMsgBox.Error(this, msg );
        }

        public void QueryStart(object sender, CAmEventArgs ea )
        {
        }

        public void QueryProgress(object sender, CAmEventArgs ea )
        {
        }

        public void QueryResult(object sender, CAmEventArgs ea )
        {
            // Replies are told apart by the "@function" entry, which names the service function
            // that was called.
            string funcName = (string)ea.Data["@function"];

            if( "enum_job" == funcName )
            {
                string xmlData = (string)ea.Data["data"];
                SetProgressText( xmlData );
            }

            if( "create_job" == funcName )
            {
                // Refreshes right after a job is created instead of waiting for the next timer
                // tick.
                RefreshJobState();
            }
        }

        #endregion
        
        /// <summary>
        /// Reads the job element's attributes, defaulting to an empty string or 0 when one is
        /// missing. A malformed document or a non-integer count throws into the outer catch, which
        /// leaves the labels and the Run button as they were.
        /// </summary>
        private void SetProgressText(string xmlData)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml( xmlData );
                XmlNode job = document.SelectSingleNode("/details/function/job");
                string jobStatus = "";
                int jobProgress = 0;
                int taken = 0;
                int failed = 0;
                string startTime = "";
                if( null != job )
                {
                    jobStatus = ( null != job.Attributes["status"] ) ? job.Attributes["status"].InnerText.ToLower() : "";
                    jobProgress = ( null != job.Attributes["progress"] ) ? int.Parse(job.Attributes["progress"].InnerText) : 0;
                    startTime = ( null != job.Attributes["started-date"] ) ? job.Attributes["started-date"].InnerText.ToLower() : "";
                    taken = ( null != job.Attributes["taken-clients"] ) ? int.Parse(job.Attributes["taken-clients"].InnerText ) : 0;
                    failed = ( null != job.Attributes["failed-clients"] ) ? int.Parse(job.Attributes["failed-clients"].InnerText ) : 0;
                }

                // Status was lower-cased above, so matching is case-insensitive. Example:
                // taken-clients=10 and failed-clients=3 give Try 10, Taken 7, Failed 3, so
                // taken-clients counts attempts.
                if( "idle" == jobStatus )
                {
                    labStatus.Text = "Clients taking process is idle.";
                    labStarted.Text = "Last process started: " + startTime;
                    labTry.Text = string.Format("Try: {0} clients", taken );
                    labTaken.Text = string.Format("Taken: {0} clients", taken - failed );
                    labFailed.Text = string.Format("Failed: {0} clients", failed );
                }
                else if( "busy" == jobStatus )
                {
                    labStatus.Text = string.Format("Clients taking process is running ({0}%).", jobProgress );
                    labStarted.Text = "Process started: " + startTime;
                    labTry.Text = string.Format("Try: {0} clients", taken );
                    labTaken.Text = string.Format("Taken: {0} clients", taken - failed );
                    labFailed.Text = string.Format("Failed: {0} clients", failed );
                }
                else if( "suspended" == jobStatus )
                {
                    labStatus.Text = "Clients taking process is suspended.";
                    labStarted.Text = "Process start at: " + startTime;
                    labTry.Text = string.Format("Try: {0} clients", taken );
                    labTaken.Text = string.Format("Taken: {0} clients", taken - failed );
                    labFailed.Text = string.Format("Failed: {0} clients", failed );
                }
                else
                {
                    // Reached for any other status, including when no job element exists and
                    // jobStatus stays empty.
                    labStatus.Text = "Clients taking process is not running.";
                    labStarted.Text = "";
                    labTry.Text = "";
                    labTaken.Text = "";
                    labFailed.Text = "";
                }

                // Each client needs the postal-code, name, description and last-taken attributes.
                // A missing one throws, and the inner catch skips only that client.
                XmlNodeList clientList = document.SelectNodes("/details/function/job/client");
                string zipCode;
                string niceName;
                string email;
                string status;

                foreach( XmlNode client in clientList )
                {
                    try
                    {
                        zipCode = client.Attributes["postal-code"].InnerText;

                        // Nice name ...
                        niceName = client.Attributes["name"].InnerText;

                        email = client.Attributes["description"].InnerText;

                        // Status
                        status = client.Attributes["last-taken"].InnerText;

                        // Add the client into the table.
                        ListViewItem pItem = (ListViewItem)ClientTable[zipCode];
                        // Columns are Client Name, Status (from description) and Last Taken Date.
                        // Rows for clients that drop out of later replies are never removed.
                        if( null == pItem )
                        {
                            pItem = new ListViewItem( niceName, CMonIcon.Idx("pc on") );
                            pItem.SubItems.Add( email );
                            pItem.SubItems.Add( status );
                            lvClients.Items.Add( pItem );
                            ClientTable[zipCode] = pItem;
                        }
                        else
                        {
                            pItem.Text = niceName;
                            pItem.SubItems[1].Text = email;
                            pItem.SubItems[2].Text = status;
                        }

                    }
                    catch( Exception )
                    {
                        ;
                    }
                } // end of for(...)

                // Run is enabled for every status except busy, including when no job was found.
                btnRun.Enabled = ( "busy" != jobStatus );
            }
            catch( Exception )
            {
            }
        }

        /// <summary>
        /// Pads each stored item to one subitem per column, so every column has a cell and the
        /// updates to SubItems[1] and [2] find their cells.
        /// </summary>
        private void PopulateList()
        {
            lvClients.Items.Clear();

            foreach( ListViewItem item in ClientTable.Values )
            {
                for( int i = item.SubItems.Count; i < lvClients.Columns.Count; ++i )
                {
                    item.SubItems.Add( "" );
                }
                lvClients.Items.Add( item );
            }
        }

        private void btnRun_Click(object sender, System.EventArgs e)
        {
            string args = "<parameters><param name='jobname' value='client_taking'/></parameters>";
            // A false return from the call is reported as a permission error, and the button stays
            // enabled.
            if( ! QueryEngine.CallServiceFunction( this, Server, Port, Service, "create_job", args, null, true ) )
            {
                CMsgBox.Error( this, "Permission denied.");
                return;
            }

            // Stays disabled until a later enum_job reply shows the job is no longer busy.
            btnRun.Enabled = false;
        }

        private void CClientsTakingDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the timer so no further requests are sent once the dialog closes.
            RefreshTimer.Stop();
        }

        private void lvClients_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the same column again flips the order, and a new column starts ascending.
            // Example: clicking column 1 twice gives ascending, then descending.
            Ascending = (e.Column == LastSortCol) ? !Ascending : true;
            LastSortCol = e.Column;

            // A new comparer is built on each click with the chosen column and direction.
            this.lvClients.ListViewItemSorter = new CListViewNumericComparer(e.Column,Ascending);
            this.lvClients.Sort();
        }

        private void btnSchedule_Click(object sender, System.EventArgs e)
        {
            // Opens modally and is disposed after it closes. It receives the server, port and
            // query engine but not Service.
            CClientTakingSchedDlg dlg = new CClientTakingSchedDlg();
            dlg.Server = Server;
            dlg.Port = Port;
            dlg.QueryEngine = QueryEngine;
            dlg.ShowDialog( this );
            dlg.Dispose();
        }
	}
}
