/*
 * A dialog that runs a series of queries and saves the answers. On Start it creates an XML file in
 * an export folder beside the application. It then queries each listed client through QueryEngine
 * with every entry of Functions, one call at a time, and appends each answer to the file. Each
 * answer arriving through the IAmQueryListener methods is passed to the UI thread with Invoke, and
 * that answer starts the next call. Clients, Functions and the server settings must be assigned
 * before the form loads.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LanriDor.AppMon;
using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// <f>AmAdminConsole.CExportClientInfo</f> class is used to 
	/// query client information and save it to file(s).
	/// </summary>
	public class CExportClientInfo : System.Windows.Forms.Form, IAmQueryListener
	{
		/// <summary>
		/// These delegates wrap the On* handlers so that the listener methods can hand them to
		/// Invoke and run them on the form's thread.
		/// </summary>
		protected AmAdminEventHandler ThreadGate_QueryError;
		protected AmAdminEventHandler ThreadGate_QueryStart;
		protected AmAdminEventHandler ThreadGate_QueryProgress;
		protected AmAdminEventHandler ThreadGate_QueryResult;

		////////////////////////////////////////////////////////
		// fields
		////////////////////////////////////////////////////////

		/// <summary>Query engine.</summary>
		public IAmQueryEngine QueryEngine;
		/// <summary>Array contains client names.</summary>
		public string[] Clients;
		/// <summary>AMA server host.</summary>
		public string Server;
		/// <summary>AMA server port.</summary>
		public int Port;
		/// <summary>AMA service name.</summary>
		public string Service;
		/// <summary>Available function for query.</summary>
		public string[] Functions;

		////////////////////////////////////////////////////////
		// private data
		////////////////////////////////////////////////////////

		private System.Windows.Forms.ListView lvClients;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Button btnClose;
		/// <summary>
		/// Serializes writes to the output file; each write reopens the file, so no handle stays
		/// open between calls.
		/// </summary>
		private System.Threading.Mutex mtxOutFile = new System.Threading.Mutex(false);
		private string OutFilePath;
		/// <summary>
		/// Set by Stop and read only when the next result arrives, so the query already in flight
		/// still completes and is written.
		/// </summary>
		private bool Stopped;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Create new instance of CExportClientInfo.
		/// </summary>
		public CExportClientInfo()
		{
			ThreadGate_QueryError    = new AmAdminEventHandler(OnQueryError);
			ThreadGate_QueryStart    = new AmAdminEventHandler(OnQueryStart);
			ThreadGate_QueryProgress = new AmAdminEventHandler(OnQueryProgress);
			ThreadGate_QueryResult   = new AmAdminEventHandler(OnQueryResult);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.lvClients = new System.Windows.Forms.ListView();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnStart = new System.Windows.Forms.Button();
			this.btnStop = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lvClients
			// 
			this.lvClients.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvClients.Location = new System.Drawing.Point(0, 0);
			this.lvClients.Name = "lvClients";
			this.lvClients.Size = new System.Drawing.Size(248, 232);
			this.lvClients.TabIndex = 0;
			this.lvClients.View = System.Windows.Forms.View.Details;
			// 
			// panel1
			//
			this.panel1.Controls.Add(this.btnStart);
			this.panel1.Controls.Add(this.btnStop);
			this.panel1.Controls.Add(this.btnClose);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 232);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(248, 27);
			this.panel1.TabIndex = 1;
			// 
			// btnStart
			//
			this.btnStart.Location = new System.Drawing.Point(3, 3);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(53, 20);
			this.btnStart.TabIndex = 0;
			this.btnStart.Text = "Start";
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnStop
			//
			this.btnStop.Location = new System.Drawing.Point(61, 3);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(53, 20);
			this.btnStop.TabIndex = 0;
			this.btnStop.Text = "Stop";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// btnClose
			//
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose.Location = new System.Drawing.Point(194, 3);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(53, 20);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Close";
			// 
			// CExportClientInfo
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(248, 259);
			this.ControlBox = false;
			this.Controls.Add(this.lvClients);
			this.Controls.Add(this.panel1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CExportClientInfo";
			this.ShowInTaskbar = false;
			this.Text = "Generate Report";
			this.Load += new System.EventHandler(this.ExportClientInfo_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void ExportClientInfo_Load(object sender, System.EventArgs e)
		{
			lvClients.Items.Clear();
			lvClients.Columns.Clear();
			lvClients.Columns.Add("Client",175,HorizontalAlignment.Left);
			lvClients.Columns.Add("Status",75,HorizontalAlignment.Left);
			// A null Clients throws here. Each row gets an empty status sub-item so that
			// SubItems[1] exists for the progress text set later.
			foreach(string client in Clients)
			{
				ListViewItem item = lvClients.Items.Add(client);
				item.SubItems.Add("");
			}
		}

		////////////////////////////////////////////////////////
		// IAmQueryListener reflection
		////////////////////////////////////////////////////////

		/// <summary>
		/// Query's event.
		/// </summary>
		public void QueryError(object sender, CAmEventArgs ea)
		{
			// Any exception from Invoke is discarded here and never reaches the engine that raised
			// the event.
			try {Invoke(ThreadGate_QueryError, new object[]{sender,ea});} catch {}
		}

		/// <summary>
		/// Query's event.
		/// </summary>
		public void QueryStart(object sender, CAmEventArgs ea)
		{
			try {Invoke(ThreadGate_QueryStart, new object[]{sender,ea});} catch {}
		}

		/// <summary>
		/// Query's event.
		/// </summary>
		public void QueryProgress(object sender, CAmEventArgs ea)
		{
			try {Invoke(ThreadGate_QueryProgress, new object[]{sender,ea});} catch {}
		}

		/// <summary>
		/// Query's event.
		/// </summary>
		public void QueryResult(object sender, CAmEventArgs ea)
		{
			try {Invoke(ThreadGate_QueryResult, new object[]{sender,ea});} catch {}
		}

		/// <summary>
		/// Query's event.
		/// </summary>
		public void OnQueryError(object sender, CAmEventArgs ea)
		{
			// An error is handled like a result, so the chain moves on to the next function or
			// client instead of stalling.
			OnQueryResult(sender, ea);
		}

		/// <summary>
		/// Query's event.
		/// </summary>
		public void OnQueryStart(object sender, CAmEventArgs ea)
		{
		}

		/// <summary>
		/// Query's event.
		/// </summary>
		public void OnQueryProgress(object sender, CAmEventArgs ea)
		{
		}

		/// <summary>
		/// Query's event.
		/// </summary>
		public void OnQueryResult(object sender, CAmEventArgs ea)
		{
			try 
			{
				string result = (string)ea.Data["data"];
				// A missing answer is written as an empty line, keeping one line per call in the
				// file.
				if (result == null) result = "";
				AppendOutputFile(result+"\n");
				if (Stopped)
				{
					btnStart.Enabled = true;
					btnStop.Enabled = false;
					btnClose.Enabled = true;
					return; // stoped
				}
				else
				{
					// next
					string function = (string)ea.Data["@function"];
					// The list row passed as user data in QueryClientInfo comes back here and
					// identifies the client that was queried.
					ListViewItem item = (ListViewItem)ea.Data["@userdata"];
					// After the loop, i_func is the 1-based position of the function that just
					// finished. A name not in Functions leaves it equal to Length, which counts as
					// finished.
					int i_func = 0;
					foreach (string func in Functions)
					{
						i_func++;
						if (function == func) break;
					}
					if (i_func<Functions.Length)
					{
						// Rounds to the nearest percent. With 3 functions, finishing the first
						// gives (100+1)/3 = 33, and finishing the second gives (200+1)/3 = 67.
						item.SubItems[1].Text = string.Format("Query {0}%",((i_func*100)+Functions.Length/2)/Functions.Length);
						QueryClientInfo(item, Functions[i_func]);
					}
					else if(i_func==Functions.Length)
					{
						// When the last function for a client is done, the current client element
						// is closed and the next row is started with Functions[0].
						int i = item.ListView.Items.IndexOf(item);
						item.SubItems[1].Text = "OK";
						if (i < item.ListView.Items.Count-1)
						{
							lvClients.Items[i+1].SubItems[1].Text = "Query...";
							AppendOutputFile(string.Format("</client>\n<client name='{0}'>\n",lvClients.Items[i+1].Text));
							QueryClientInfo(item.ListView.Items[i+1], Functions[0]);
						}
						else
						{
							// After the last client, the root element is closed and the buttons
							// are re-enabled.
							AppendOutputFile("</client>\n</clients>\n");
							btnStart.Enabled = true;
							btnStop.Enabled = false;
							btnClose.Enabled = true;
						}
					}
				}
			} 
			catch(Exception e)
			{
				// The run ends here, so the form is handed back to the user.
				CMsgBox.Error(this, e.Message);
				btnStart.Enabled = true;
				btnStop.Enabled = false;
				btnClose.Enabled = true;
			}
		}

		private void btnStart_Click(object sender, System.EventArgs e)
		{
			if (lvClients.Items.Count == 0 || Functions == null) return;
			foreach(ListViewItem item in lvClients.Items)
			{
				item.SubItems[1].Text = "";
			}
			// Building the name this way puts the export folder next to the executable, whatever
			// the working directory is.
			string path = System.AppDomain.CurrentDomain.BaseDirectory + "export\\";
			if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
			System.DateTime now = System.DateTime.Now;
			string f = "{00}-{01}-{02}-{03}-{04}-{05}.xml";
			// The "{00}" placeholders only select arguments by index, so the parts are not
			// zero-padded. For example, a month of 3 appears as "3".
			string filename = string.Format(f, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
			OutFilePath = path + filename;
			// Creates the file, or truncates it if it exists, before the first append.
			OpenOutputFile();
			AppendOutputFile(string.Format("<clients>\n<client name='{0}'>\n",lvClients.Items[0].Text));
			lvClients.Items[0].SubItems[1].Text = "Query...";
			QueryClientInfo(lvClients.Items[0], Functions[0]);
			Stopped = false;
			btnStart.Enabled = false;
			btnStop.Enabled = true;
			btnClose.Enabled = false;
		}

		private void QueryClientInfo(ListViewItem item, string function)
		{
			// The machine name is escaped so that it can sit inside the XML attribute. The row is
			// passed as user data and comes back as "@userdata" in the result.
			QueryEngine.CallServiceFunction(this, Server, Port, Service, function, string.Format("<parameters><param name='machine-name' value='{0}'/></parameters>", System.Security.SecurityElement.Escape(item.Text)), item, true);
		}

		private void OpenOutputFile()
		{
			mtxOutFile.WaitOne();
			System.IO.StreamWriter sw = new System.IO.StreamWriter(OutFilePath,false);
			sw.Close();
			mtxOutFile.ReleaseMutex();
		}

		private void AppendOutputFile(string data)
		{
			mtxOutFile.WaitOne();
			System.IO.StreamWriter sw = new System.IO.StreamWriter(OutFilePath,true);
			sw.Write(data);
			sw.Close();
			mtxOutFile.ReleaseMutex();
		}

		private void btnStop_Click(object sender, System.EventArgs e)
		{
			Stopped = true;
		}
	}
}
