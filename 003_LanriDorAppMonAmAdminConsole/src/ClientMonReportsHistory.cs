/*
 * Lists the current server's saved reports from ClientReportHistory and lets the user open or
 * delete one. Load creates the history object and calls DrawHistory, and Refresh and Delete call
 * it again to rebuild the whole list from GetListHistory(Server). Each row keeps its DetailFile in
 * Tag, so Show and Delete pass that entry's path and name back to the history object.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The History view (service ClientMonSvr): the reports saved for this server in the local report
	/// history, shown and deleted through ClientReportHistory.
	/// </summary>
	public class ClientMonReportsHistory : CAmConsoleView
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.Button btnShow;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.ListView lvHistory;

		private ClientReportHistory history;

		public ClientMonReportsHistory()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.btnShow = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.lvHistory = new System.Windows.Forms.ListView();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			//
			// btnRefresh
			//
			this.btnRefresh.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnRefresh.Location = new System.Drawing.Point(0, 3);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(77, 23);
			this.btnRefresh.Text = "Refresh";
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			//
			// btnShow
			//
			this.btnShow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnShow.Location = new System.Drawing.Point(78, 3);
			this.btnShow.Name = "btnShow";
			this.btnShow.Size = new System.Drawing.Size(77, 23);
			this.btnShow.Text = "Show";
			this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
			//
			// btnDelete
			//
			this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDelete.Location = new System.Drawing.Point(166, 3);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(77, 23);
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			//
			// panel1
			//
			this.panel1.Controls.Add(this.btnRefresh);
			this.panel1.Controls.Add(this.btnShow);
			this.panel1.Controls.Add(this.btnDelete);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(700, 28);
			//
			// lvHistory
			//
			foreach(string column in new string[]{ "Report", "Computer", "Date", "Type", "Description" })
				this.lvHistory.Columns.Add(column, 120, HorizontalAlignment.Left);
			this.lvHistory.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvHistory.FullRowSelect = true;
			this.lvHistory.HideSelection = false;
			this.lvHistory.MultiSelect = false;
			this.lvHistory.Name = "lvHistory";
			this.lvHistory.View = System.Windows.Forms.View.Details;
			this.lvHistory.DoubleClick += new System.EventHandler(this.btnShow_Click);
			//
			// ClientMonReportsHistory
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(700, 400);
			this.Controls.Add(this.lvHistory);
			this.Controls.Add(this.panel1);
			this.MinimumSize = new System.Drawing.Size(592, 404);
			this.Name = "ClientMonReportsHistory";
			this.Text = "";
			this.Load += new System.EventHandler(this.ClientMonReportsHistory_Load);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.Controls.SetChildIndex(this.lvHistory, 0);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void ClientMonReportsHistory_Load(object sender, System.EventArgs e)
		{
			// DesignMode is true inside the Forms designer; returning there avoids reading the
			// history store at design time.
			if ( DesignMode )
				return;

			this.Text = "Report History on "+Server;
			TextLabelBig = "Report History";
			ImageIcon = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("AmConsViews.Images.Ams_main48.png"));
			history = new ClientReportHistory();
			DrawHistory();
		}

		// One row per saved report, its detail.xml entry giving the other columns.
		private void DrawHistory()
		{
			lvHistory.Items.Clear();
			ArrayList reports = new ArrayList(history.GetListHistory(Server).Values);
			reports.Sort(new CHistoryComparer());
			foreach(DetailFile report in reports)
			{
				ListViewItem item = lvHistory.Items.Add(report.name);
				item.Tag = report;
				XmlDocument doc = new XmlDocument();
				try
				{
					// Detail text that is not valid XML is replaced by an empty detail, so the row
					// still shows, with blank columns, instead of throwing.
					doc.LoadXml(report.detail);
				}
				catch
				{
					doc.LoadXml("<detail/>");
				}
				foreach(string name in new string[]{ "computer", "date", "type" })
				{
					XmlNode node = doc.SelectSingleNode(string.Format("/detail/description[@name='{0}']", name));
					item.SubItems.Add(null == node ? "" : node.InnerText);
				}
				XmlNode text = doc.SelectSingleNode("/detail/description[@name='description']/desdata[@name='description']");
				item.SubItems.Add(null == text ? "" : text.InnerText);
			}
			foreach(ColumnHeader ch in lvHistory.Columns)
				ch.Width = -2;
			TextLabelSmall = string.Format("{0} saved report(s)", lvHistory.Items.Count);
		}

		// Newest folder first, then by report name.
		private class CHistoryComparer : IComparer
		{
			public int Compare(object a, object b)
			{
				// Arguments are swapped, so the larger path sorts first; equal paths fall back to
				// names, also in descending order.
				int order = string.Compare(((DetailFile)b).path, ((DetailFile)a).path);
				return 0 != order ? order : string.Compare(((DetailFile)b).name, ((DetailFile)a).name);
			}
		}

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			DrawHistory();
		}

		private void btnShow_Click(object sender, System.EventArgs e)
		{
			if ( 0 == lvHistory.SelectedItems.Count )
				return;
			DetailFile report = (DetailFile)lvHistory.SelectedItems[0].Tag;
			history.ShowHistory(report.path, report.name);
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if ( 0 == lvHistory.SelectedItems.Count )
				return;
			DetailFile report = (DetailFile)lvHistory.SelectedItems[0].Tag;
			// The question defaults to No, so pressing Enter keeps the report.
			if ( DialogResult.No == CMsgBox.Question(this, string.Format("Do you want to delete report '{0}'?", report.name), false) )
				return;
			string error = history.DeleteHistory(report.path, report.name);
			if ( "" != error )
				CMsgBox.Error(this, error);
			// Redrawn even after an error, so the list shows whatever the history still holds.
			DrawHistory();
		}
	}
}
