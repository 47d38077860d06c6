/*
 * Generates reports on the server through the query engine and turns the replies into files in the
 * local report history. Load fills the exporter list from ClientReportExporter and sends three
 * queries. FunctionCallResult hands their replies (computer list, criteria tree, custom captions)
 * to ClientMonReportsDraw, which is built with this view. Generate checks the choices and builds
 * escaped param elements plus a detail table. It passes that table as user data so the
 * get_report_data reply carries it into SaveReport. SaveReport keeps the last successful detail
 * and kind, which Browse and Export use to pick the exporter module and its file type.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using System.Xml;

using LanriDor.AppMon;
using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The Reports view (service ClientMonSvr): pick the report kind, the computers, the categories
	/// and the summary, order, filter and description; Generate asks the server for the report data,
	/// saves it to the report history and shows it; Export writes the current report through an
	/// exporter plug-in.
	/// </summary>
	public class ClientMonReportsView : CAmConsoleView
	{
		internal ListView lvComputer;
		internal TreeView tvCriteria;
		internal ComboBox cboSummary;
		internal ComboBox cboOrder;
		internal ComboBox cboFilter;
		/// <summary>
		/// Maps a column's display text to its CColumnMember; ColumnKey sends the raw text when a
		/// text has no entry.
		/// </summary>
		internal Hashtable columnList = new Hashtable();

		private System.Windows.Forms.Panel panelOptions;
		private System.Windows.Forms.Panel panelCondition;
		private System.Windows.Forms.ComboBox cboType;
		private System.Windows.Forms.ComboBox cboOperator;
		private System.Windows.Forms.ComboBox cboExport;
		private System.Windows.Forms.TextBox txtFilterValue;
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.TextBox txtExportPath;
		private System.Windows.Forms.Button btnGenerate;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.ColumnHeader columnHeader1;

		// Per report kind, in cboType's order: the server's type, the detail type, the exporter module suffix.
		private static readonly string[] Kinds = new string[]{ "all", "single", "compare", "last_update" };
		/// <summary>
		/// Index-aligned with Kinds, ModuleSuffixes and cboType; e.g. index 2 gives "compare",
		/// "Compare Report" and "CompareReport".
		/// </summary>
		private static readonly string[] TypeNames = new string[]{ "All Computers Report", "Single Computer Report", "Compare Report", "Last Update Report" };
		private static readonly string[] ModuleSuffixes = new string[]{ "AllReport", "SingleReport", "CompareReport", "LastUpdateReport" };
		/// <summary>
		/// Kept in cboOperator's order, so btnGenerate_Click maps the selected index straight back
		/// to a code.
		/// </summary>
		private static readonly string[] Operators = new string[]{ "EQ", "NEQ", "M", "MEQ", "L", "LEQ", "LIKE" };

		private ClientMonReportsDraw draw;
		private ClientReportHistory history;
		private ClientReportExporter exporter;
		private ClientMonProgressBar progress;
		/// <summary>
		/// Set while CheckTree runs, so the AfterCheck events it causes do nothing.
		/// </summary>
		private bool checking = false;

		// The report last generated, which Export writes.
		private Hashtable ReportDetail;
		/// <summary>
		/// Index into TypeNames and ModuleSuffixes for the report in ReportDetail.
		/// </summary>
		private int ReportKind;

		public ClientMonReportsView()
		{
			InitializeComponent();

			CMonIcon.InitializeIcons();
			lvComputer.SmallImageList = CMonIcon.Icon16;
			tvCriteria.ImageList = CMonIcon.Icon16;

			draw = new ClientMonReportsDraw(this);
			progress = new ClientMonProgressBar(this);
		}

		private void InitializeComponent()
		{
			this.panelOptions = new System.Windows.Forms.Panel();
			this.panelCondition = new System.Windows.Forms.Panel();
			this.lvComputer = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.tvCriteria = new System.Windows.Forms.TreeView();
			this.cboType = new System.Windows.Forms.ComboBox();
			this.cboSummary = new System.Windows.Forms.ComboBox();
			this.cboOrder = new System.Windows.Forms.ComboBox();
			this.cboFilter = new System.Windows.Forms.ComboBox();
			this.cboOperator = new System.Windows.Forms.ComboBox();
			this.cboExport = new System.Windows.Forms.ComboBox();
			this.txtFilterValue = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtExportPath = new System.Windows.Forms.TextBox();
			this.btnGenerate = new System.Windows.Forms.Button();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.btnExport = new System.Windows.Forms.Button();
			this.panelOptions.SuspendLayout();
			this.panelCondition.SuspendLayout();
			this.SuspendLayout();
			//
			// panelOptions: report kind and Generate, then the exporter, destination and Export
			//
			AddLabel(this.panelOptions, "Report:", 4, 6);
			this.cboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboType.Items.AddRange(TypeNames);
			this.cboType.Location = new System.Drawing.Point(80, 3);
			this.cboType.Name = "cboType";
			this.cboType.Size = new System.Drawing.Size(180, 21);
			this.cboType.SelectedIndexChanged += new System.EventHandler(this.cboType_SelectedIndexChanged);
			this.btnGenerate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnGenerate.Location = new System.Drawing.Point(266, 3);
			this.btnGenerate.Name = "btnGenerate";
			this.btnGenerate.Size = new System.Drawing.Size(77, 23);
			this.btnGenerate.Text = "Generate";
			this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
			AddLabel(this.panelOptions, "Export as:", 4, 32);
			this.cboExport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboExport.Location = new System.Drawing.Point(80, 29);
			this.cboExport.Name = "cboExport";
			this.cboExport.Size = new System.Drawing.Size(80, 21);
			this.txtExportPath.Location = new System.Drawing.Point(166, 29);
			this.txtExportPath.Name = "txtExportPath";
			this.txtExportPath.Size = new System.Drawing.Size(360, 20);
			this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnBrowse.Location = new System.Drawing.Point(530, 29);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(28, 23);
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			this.btnExport.Enabled = false;
			this.btnExport.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnExport.Location = new System.Drawing.Point(562, 29);
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new System.Drawing.Size(77, 23);
			this.btnExport.Text = "Export";
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			this.panelOptions.Controls.AddRange(new System.Windows.Forms.Control[]{ this.cboType, this.btnGenerate, this.cboExport, this.txtExportPath, this.btnBrowse, this.btnExport });
			this.panelOptions.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelOptions.Name = "panelOptions";
			this.panelOptions.Size = new System.Drawing.Size(760, 58);
			//
			// panelCondition: summary, order, filter and description
			//
			AddLabel(this.panelCondition, "Summary by:", 6, 6);
			this.cboSummary.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboSummary.Location = new System.Drawing.Point(6, 22);
			this.cboSummary.Name = "cboSummary";
			this.cboSummary.Size = new System.Drawing.Size(228, 21);
			AddLabel(this.panelCondition, "Order by:", 6, 50);
			this.cboOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboOrder.Location = new System.Drawing.Point(6, 66);
			this.cboOrder.Name = "cboOrder";
			this.cboOrder.Size = new System.Drawing.Size(228, 21);
			AddLabel(this.panelCondition, "Filter by (empty value: no filter):", 6, 94);
			this.cboFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboFilter.Location = new System.Drawing.Point(6, 110);
			this.cboFilter.Name = "cboFilter";
			this.cboFilter.Size = new System.Drawing.Size(228, 21);
			this.cboOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			foreach(string op in Operators)
				this.cboOperator.Items.Add(GetXmlToOperator(op));
			this.cboOperator.Location = new System.Drawing.Point(6, 136);
			this.cboOperator.Name = "cboOperator";
			this.cboOperator.Size = new System.Drawing.Size(60, 21);
			this.cboOperator.SelectedIndex = 0;
			this.txtFilterValue.Location = new System.Drawing.Point(72, 136);
			this.txtFilterValue.Name = "txtFilterValue";
			this.txtFilterValue.Size = new System.Drawing.Size(162, 20);
			AddLabel(this.panelCondition, "Description:", 6, 166);
			this.txtDescription.Location = new System.Drawing.Point(6, 182);
			this.txtDescription.Multiline = true;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(228, 80);
			this.panelCondition.Controls.AddRange(new System.Windows.Forms.Control[]{ this.cboSummary, this.cboOrder, this.cboFilter, this.cboOperator, this.txtFilterValue, this.txtDescription });
			this.panelCondition.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelCondition.Name = "panelCondition";
			this.panelCondition.Size = new System.Drawing.Size(240, 300);
			//
			// lvComputer
			//
			this.columnHeader1.Text = "Computers";
			this.columnHeader1.Width = 176;
			this.lvComputer.Columns.Add(this.columnHeader1);
			this.lvComputer.Dock = System.Windows.Forms.DockStyle.Left;
			this.lvComputer.FullRowSelect = true;
			this.lvComputer.HideSelection = false;
			this.lvComputer.Name = "lvComputer";
			this.lvComputer.Size = new System.Drawing.Size(200, 300);
			this.lvComputer.View = System.Windows.Forms.View.Details;
			//
			// tvCriteria
			//
			this.tvCriteria.CheckBoxes = true;
			this.tvCriteria.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvCriteria.Name = "tvCriteria";
			this.tvCriteria.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvCriteria_AfterCheck);
			//
			// ClientMonReportsView
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(760, 520);
			this.Controls.Add(this.tvCriteria);
			this.Controls.Add(this.lvComputer);
			this.Controls.Add(this.panelCondition);
			this.Controls.Add(this.panelOptions);
			this.MinimumSize = new System.Drawing.Size(700, 480);
			this.Name = "ClientMonReportsView";
			this.Text = "";
			this.Load += new System.EventHandler(this.ClientMonReportsView_Load);
			this.Controls.SetChildIndex(this.panelOptions, 0);
			this.Controls.SetChildIndex(this.panelCondition, 0);
			this.Controls.SetChildIndex(this.lvComputer, 0);
			this.Controls.SetChildIndex(this.tvCriteria, 0);
			this.panelOptions.ResumeLayout(false);
			this.panelCondition.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private static void AddLabel(Control parent, string text, int x, int y)
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new System.Drawing.Point(x, y);
			label.Text = text;
			parent.Controls.Add(label);
		}

		/// <summary>
		/// Display text of a filter operation code.
		/// </summary>
		public static string GetXmlToOperator(string op)
		{
			switch(op)
			{
				case "EQ":	return "=";
				case "NEQ":	return "<>";
				case "M":	return ">";
				case "MEQ":	return ">=";
				case "L":	return "<";
				case "LEQ":	return "<=";
			}
			// Codes without a symbol come back unchanged, so "LIKE" shows as "LIKE".
			return op;
		}

		private void ClientMonReportsView_Load(object sender, System.EventArgs e)
		{
			if ( DesignMode )
				return;

			this.Text = "Reports on "+Server;
			TextLabelBig = "Reports";
			ImageIcon = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("AmConsViews.Images.Ams_main48.png"));

			history = new ClientReportHistory();
			exporter = new ClientReportExporter();
			// The exporter types are the sorted FactoryList keys; with none, cboExport stays empty
			// and Export returns at once.
			exporter.Reconnoiter();
			ArrayList types = new ArrayList(exporter.FactoryList.Keys);
			types.Sort();
			foreach(string type in types)
				cboExport.Items.Add(type);
			if ( cboExport.Items.Count > 0 )
				cboExport.SelectedIndex = 0;

			TextLabelSmall = "Querying...";
			// Each reply is handled on its own in FunctionCallResult; UpdateCondition does nothing
			// until the criteria tree exists.
			QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_client_list", "", null, true);
			QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_report_criteria", "", null, true);
			QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_custom_captions", "", null, true);
			// Moving from no selection to index 0 raises SelectedIndexChanged, which lists every
			// computer and updates the choices if the tree is there.
			cboType.SelectedIndex = 0;
		}

		protected override void OnQueryError(object sender, CAmEventArgs ea)
		{
			progress.StopProcess();
			TextLabelSmall = "";
			CMsgBox.Error(this, (string)ea.Data["message"]);
		}

		protected override void FunctionCallResult(object sender, CAmEventArgs ea)
		{
			TextLabelSmall = "";
			string function = (string)ea.Data["@function"];

			XmlDocument doc = new XmlDocument();
			// With no resolver, the reply's parsing fetches no external DTD or entity.
			doc.XmlResolver = null;
			doc.LoadXml((string)ea.Data["data"]);
			XmlNode xnFunc = doc.SelectSingleNode("/details/function");
			// A failed function stops the progress bar and shows the server's text; here "false"
			// must match exactly.
			if ( null != xnFunc && "false" == xnFunc.Attributes["success"].InnerText )
			{
				progress.StopProcess();
				CMsgBox.Error(this, xnFunc.InnerText);
				return;
			}

			if ( "get_client_list" == function )
			{
				draw.DrawComputerList(doc.SelectSingleNode("/details/clients").OuterXml);
				// A client list that arrives while Compare is selected is narrowed again to the
				// changed machines.
				if ( 2 == cboType.SelectedIndex )
					QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_changed_machines", "", null, true);
			}
			else if ( "get_report_criteria" == function )
			{
				draw.DrawCriteriaTree(doc.SelectSingleNode("/details/machine_detail").OuterXml);
				UpdateCondition();
			}
			else if ( "get_custom_captions" == function )
			{
				draw.CreateCustomData(doc.SelectSingleNode("/details/customdata").OuterXml);
			}
			else if ( "get_changed_machines" == function )
			{
				// No changed machine at all restores the whole list.
				XmlNode machines = doc.SelectSingleNode("/details/machines");
				draw.DrawComputerListEnable(machines.HasChildNodes ? machines.OuterXml : "");
			}
			else if ( "get_report_data" == function )
			{
				progress.StopProcess();
				// The detail table built in btnGenerate_Click returns as @userdata, and the
				// report's first child element is what gets saved.
				SaveReport(doc.SelectSingleNode("/details/report/*").OuterXml, (Hashtable)ea.Data["@userdata"]);
			}
		}

		/// <summary>
		/// Compare lists only the changed computers; the other kinds list them all.
		/// </summary>
		private void cboType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if ( 2 == cboType.SelectedIndex )
				QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_changed_machines", "", null, true);
			else
				draw.DrawComputerListEnable("");
			UpdateCondition();
		}

		private void UpdateCondition()
		{
			if ( 0 == tvCriteria.Nodes.Count )
				return;
			// Index 3, Last Update, has its own condition builder; the other kinds share
			// CreateCondition, and only the first root node is passed.
			if ( 3 == cboType.SelectedIndex )
				draw.CreateConditionLastUpdate(tvCriteria.Nodes[0]);
			else
				draw.CreateCondition(tvCriteria.Nodes[0]);
		}

		/// <summary>
		/// Checking a category by hand checks its subtree too; the choices follow the checked columns.
		/// </summary>
		private void tvCriteria_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// CheckTree's changes raise AfterCheck for every descendant; the flag makes those
			// return at once, so UpdateCondition runs once per click.
			if ( checking )
				return;
			checking = true;
			CheckTree(e.Node.Nodes, e.Node.Checked);
			checking = false;
			UpdateCondition();
		}

		private static void CheckTree(TreeNodeCollection nodes, bool check)
		{
			foreach(TreeNode node in nodes)
			{
				node.Checked = check;
				CheckTree(node.Nodes, check);
			}
		}

		private static void CheckedCategories(TreeNodeCollection nodes, ArrayList cids)
		{
			foreach(TreeNode node in nodes)
			{
				// Nodes whose CID is "0" are never sent, though their checked children still are.
				if ( node.Checked && "0" != ((CCategoryMember)node.Tag).CID )
					cids.Add(((CCategoryMember)node.Tag).CID);
				CheckedCategories(node.Nodes, cids);
			}
		}

		private static string Param(string name, string value)
		{
			// Escaped so quotes and ampersands keep the single-quoted attribute valid, e.g. a'b
			// becomes a&apos;b.
			return string.Format("<param name='{0}' value='{1}'/>", name, SecurityElement.Escape(value));
		}

		/// <summary>
		/// The server's name of a column chosen by its display name: "CID:Column" for a category's
		/// column, the text itself otherwise.
		/// </summary>
		private string ColumnKey(string text)
		{
			CColumnMember column = columnList[text] as CColumnMember;
			// E.g. CID "12" and ColumnName "Size" give "12:Size"; an empty combo passes ""
			// through.
			return null == column ? text : column.CID + ":" + column.ColumnName;
		}

		private void btnGenerate_Click(object sender, System.EventArgs e)
		{
			int kind = cboType.SelectedIndex;
			ArrayList cids = new ArrayList();
			CheckedCategories(tvCriteria.Nodes, cids);
			CMachineMember machine = lvComputer.SelectedItems.Count > 0 ? (CMachineMember)lvComputer.SelectedItems[0].Tag : null;
			// All and Single need categories; Single and Compare need a selected computer; Compare
			// also needs that computer's changed entries.
			if ( kind < 2 && 0 == cids.Count )
			{
				CMsgBox.Error(this, "Check the categories to report.");
				return;
			}
			if ( (1 == kind || 2 == kind) && null == machine )
			{
				CMsgBox.Error(this, "Select a computer.");
				return;
			}
			// machine is non-null here, since Compare without a computer has already returned.
			if ( 2 == kind && null == machine.CategoryMember )
			{
				CMsgBox.Error(this, "The computer has no changes to compare.");
				return;
			}

			string args = Param("type", Kinds[kind]);
			if ( 1 == kind || 2 == kind )
				args += Param("aid", machine.AID);
			else
			{
				// All and Last Update send one aid per selected computer, and none when nothing is
				// selected.
				foreach(ListViewItem item in lvComputer.SelectedItems)
					args += Param("aid", ((CMachineMember)item.Tag).AID);
			}
			if ( kind < 2 )
			{
				foreach(string cid in cids)
					args += Param("cid", cid);
			}
			else if ( 2 == kind )
			{
				// Compare sends each changed entry as CID:HID instead of categories.
				foreach(CMachineChangedMember changed in machine.CategoryMember.Values)
					args += Param("changed", changed.CID + ":" + changed.HID);
			}

			DateTime now = DateTime.Now;
			Hashtable detail = new Hashtable();
			detail["server"] = Server;
			detail["date"] = now.ToString("yyyy-MM-dd");
			detail["computer"] = (1 == kind || 2 == kind) ? machine.MachineName : "ALL_Computer";
			detail["categories"] = CategoriesFolder();
			detail["status"] = "All";
			// E.g. "Single Computer Report" becomes "Single Computer", then "SingleComputer", and
			// at 14:30:05 "SingleComputer_143005".
			detail["report"] = TypeNames[kind].Replace(" Report", "").Replace(" ", "") + "_" + now.ToString("HHmmss");
			// Compare goes to "Compare"; every other kind goes to "LastUpdate".
			detail["folder"] = 2 == kind ? "Compare" : "LastUpdate";
			detail["detail:type"] = TypeNames[kind];
			detail["detail:status"] = "All";

			string filter = "";
			// Order and filter apply only to All and Last Update, and summary only to All; "-"
			// records no choice.
			if ( 0 == kind || 3 == kind )
			{
				args += Param("order", ColumnKey(cboOrder.Text));
				detail["detail:order"] = "" == cboOrder.Text ? "-" : cboOrder.Text;
				if ( 0 == kind )
				{
					args += Param("summary", ColumnKey(cboSummary.Text));
					detail["detail:summary"] = "" == cboSummary.Text ? "-" : cboSummary.Text;
				}
				// A filter needs both a column and a value; otherwise the status stays "All".
				if ( "" != txtFilterValue.Text && "" != cboFilter.Text )
				{
					string op = Operators[cboOperator.SelectedIndex];
					// A custom field goes by its id, which a renamed caption keeps.
					string column = null != draw.FilterList && null != draw.FilterList[cboFilter.Text] ? "custom:" + draw.FilterList[cboFilter.Text] : cboFilter.Text;
					args += Param("filter", column) + Param("operation", op) + Param("filter_value", txtFilterValue.Text);
					filter = string.Format("<desdata name=\"filter\"><filterdata name=\"{0}\" operation=\"{1}\" value=\"{2}\"/></desdata>",
						SecurityElement.Escape(cboFilter.Text), op, SecurityElement.Escape(txtFilterValue.Text));
					detail["status"] = detail["detail:status"] = "Filtered";
				}
			}
			// The description is always present; the filter part is appended only when a filter
			// was sent.
			detail["detail:description"] = string.Format("<desdata name=\"description\">{0}</desdata>", SecurityElement.Escape(txtDescription.Text)) + filter;

			if ( false == QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_report_data", "<parameters>" + args + "</parameters>", detail, true) )
			{
				CMsgBox.Error(this, "Permission denied.");
				return;
			}
			// Started only after the engine accepts the call; the reply or an error stops it.
			progress.StartProcess(TypeNames[kind]);
		}

		// The history folder of the checked categories: their names, joined.
		private string CategoriesFolder()
		{
			string folder = "";
			// Only checked leaf nodes count. Names are joined with "_", characters outside A-Z,
			// a-z, 0-9 and _ are dropped, and the result is cut to 60; e.g. "CPU" and "Hard Disk"
			// give "CPU_HardDisk", and nothing left gives "Computers".
			foreach(TreeNode node in CheckedNodes(tvCriteria.Nodes, new ArrayList()))
				folder += ("" == folder ? "" : "_") + node.Text;
			folder = System.Text.RegularExpressions.Regex.Replace(folder, "[^A-Za-z0-9_]", "");
			return "" == folder ? "Computers" : (folder.Length > 60 ? folder.Substring(0, 60) : folder);
		}

		private static ArrayList CheckedNodes(TreeNodeCollection nodes, ArrayList list)
		{
			foreach(TreeNode node in nodes)
			{
				if ( node.Checked && 0 == node.Nodes.Count )
					list.Add(node);
				CheckedNodes(node.Nodes, list);
			}
			return list;
		}

		/// <summary>
		/// Saves the report data to the history (HTML, XSL, detail.xml) and shows it.
		/// </summary>
		private void SaveReport(string data, Hashtable detail)
		{
			// The kind is taken from the returned detail, not the combo, so a selection changed
			// while waiting does not change how the report is saved.
			int kind = Array.IndexOf(TypeNames, detail["detail:type"]);
			string error = "";
			try
			{
				// SaveHistory returns no error text, so for All and Single only an exception
				// counts as failure.
				if ( kind < 2 )
					history.SaveHistory(data, detail);
				else if ( 2 == kind )
					error = history.SaveCompare(data, detail);
				else
					error = history.SaveLastUpdate(data, detail);
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			if ( "" != error )
			{
				CMsgBox.Error(this, error);
				return;
			}

			// Stored only after a successful save, so Export never works on a report that failed
			// to save.
			ReportDetail = detail;
			ReportKind = kind;
			btnExport.Enabled = true;
			// The default destination is export/<report name> under the application's base
			// directory.
			txtExportPath.Text = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "export/" + detail["report"]);
			TextLabelSmall = TypeNames[kind] + " saved as " + detail["report"];

			// Opening goes through the desktop's handler for HTML; without one the files stay written.
			if ( kind < 2 )
				history.ShowHistory(detail);
			else
				history.ShowCompare(detail);
		}

		private string ExportModule()
		{
			// E.g. exporter type X with a Compare report gives the module XCompareReport.
			return cboExport.Text + ModuleSuffixes[ReportKind];
		}

		/// <summary>
		/// Picks the destination: a folder where the exporter takes one, else a file of its type.
		/// </summary>
		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			string filter = exporter.ExportType(ExportModule());
			// An empty filter from ExportType means the exporter takes a folder.
			if ( "" == filter )
			{
				FolderBrowserDialog dlg = new FolderBrowserDialog();
				if ( DialogResult.OK == dlg.ShowDialog(this) )
					txtExportPath.Text = dlg.SelectedPath;
			}
			else
			{
				SaveFileDialog dlg = new SaveFileDialog();
				// Spaced separators are collapsed for SaveFileDialog, e.g. "Text files | *.txt"
				// becomes "Text files|*.txt".
				dlg.Filter = filter.Replace(" | ", "|");
				if ( DialogResult.OK == dlg.ShowDialog(this) )
					txtExportPath.Text = dlg.FileName;
			}
		}

		private void btnExport_Click(object sender, System.EventArgs e)
		{
			if ( null == ReportDetail || "" == cboExport.Text )
				return;
			// An empty path opens Browse once; still empty after it, e.g. on Cancel, the export
			// stops.
			if ( "" == txtExportPath.Text )
				btnBrowse_Click(sender, e);
			if ( "" == txtExportPath.Text )
				return;

			bool done;
			try
			{
				// The exporter reads history.temp_File and receives the saved detail table.
				done = exporter.ExportReport(ExportModule(), history.temp_File, txtExportPath.Text, ReportDetail);
			}
			catch(Exception ex)
			{
				CMsgBox.Error(this, ex.Message);
				return;
			}
			if ( done )
				CMsgBox.Inform(this, "The report was exported to " + txtExportPath.Text + ".");
			else
				CMsgBox.Error(this, "Cannot export the report.");
		}
	}
}
