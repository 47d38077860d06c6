// Reports and History views: each report kind generated from the server stand-in and saved to the
// history, exported through the CSV (and Excel) plug-ins, listed and deleted in History.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanriDor.AppMon;
using LanriDor.AppMon.AmAdminConsole;
using Xunit;

public class ReportsTests
{
	/// <summary>
	/// The program folder is made to end with "/" before tests run, so this resolves to the history
	/// folder under the program folder; Generate searches it recursively for each saved report.
	/// </summary>
	static readonly string History = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports/history");

	/// <summary>
	/// Depth-first, pre-order search by node text that returns the first match or null, so an
	/// unknown category name makes Generate throw a NullReferenceException when it sets Checked.
	/// </summary>
	static TreeNode Node(TreeNodeCollection Nodes, string Text)
	{
		foreach(TreeNode N in Nodes)
		{
			TreeNode Found = N.Text == Text ? N : Node(N.Nodes, Text);
			if(Found != null) return Found;
		}
		return null;
	}

	/// <summary>Generates a report of one kind and returns its saved HTML; its folder holds detail.xml.</summary>
	static string Generate(CAmConsoleView View, int Kind, string Computer, params string[] Categories)
	{
		// Kind is the index into cboType; the tests use 0 to 3, and only kind 2 waits for the
		// computer list to shrink to its one changed computer.
		UiTest.Get<ComboBox>(View, "cboType").SelectedIndex = Kind;
		ListView Computers = UiTest.Get<ListView>(View, "lvComputer");
		if(Kind == 2) UiTest.Until(() => Computers.Items.Count == 1, "the changed computers");
		TreeView Tree = UiTest.Get<TreeView>(View, "tvCriteria");
		// The root is ticked then cleared before the named categories are ticked, so each call
		// starts from the same root state whatever the previous report left.
		Tree.Nodes[0].Checked = true;
		Tree.Nodes[0].Checked = false;
		foreach(string C in Categories) Node(Tree.Nodes, C).Checked = true;
		// Selects only the item whose text equals Computer; a null Computer deselects every item.
		foreach(ListViewItem Item in Computers.Items) Item.Selected = Item.Text == Computer;
		// The wait below compares references, so it ends only once the view stores a different
		// Hashtable object, not when the old one is edited in place.
		object Before = UiTest.Get<Hashtable>(View, "ReportDetail");
		UiTest.Click(View, "btnGenerate");
		UiTest.Until(() => UiTest.Get<Hashtable>(View, "ReportDetail") != Before, "the report");
		Hashtable Detail = UiTest.Get<Hashtable>(View, "ReportDetail");
		// Single fails if zero files or more than one file carry this report name anywhere under
		// the history folder.
		string Html = Directory.GetFiles(History, Detail["report"] + ".html", SearchOption.AllDirectories).Single();
		Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(Html), "detail.xml")));
		return File.ReadAllText(Html);
	}

	/// <summary>Exports the current report and returns the names of the files written.</summary>
	static string Export(CAmConsoleView View, string Type, string Dest)
	{
		UiTest.Get<ComboBox>(View, "cboExport").SelectedItem = Type;
		UiTest.Get<TextBox>(View, "txtExportPath").Text = Dest;
		UiTest.Click(View, "btnExport");
		// The export is seen as finished when any message box text contains the destination path.
		UiTest.Until(() => UiTest.Boxes.Any(B => B.Contains(Dest)), "the export");
		// A CSV export writes a folder of files; otherwise the Excel export's single file is
		// expected at Dest plus ".xls".
		string[] Files = Directory.Exists(Dest) ? Directory.GetFiles(Dest) : new string[] { Dest + ".xls" };
		// Missing files are dropped and names are sorted, so a failed Excel export yields "" and a
		// CSV export yields, for example, "Motherboard_CPU.CSV,Software.CSV,Summary.CSV".
		return string.Join(",", Files.Where(File.Exists).Select(Path.GetFileName).OrderBy(F => F).ToArray());
	}

	[Fact]
	public void EachKindIsGeneratedSavedExportedAndDeleted()
	{
		// Starting with no history lets the History part expect exactly the four reports generated
		// here.
		if(Directory.Exists(History)) Directory.Delete(History, true);
		// The "N" format gives 32 hex digits without hyphens, so each run gets its own temporary
		// folder.
		string Out = Path.Combine(Path.GetTempPath(), "reports" + Guid.NewGuid().ToString("N"));
		CAmConsoleView View = UiTest.Open("Reports");
		UiTest.Until(() => UiTest.Get<ListView>(View, "lvComputer").Items.Count == 4 && UiTest.Get<TreeView>(View, "tvCriteria").Nodes.Count == 1, "computers and categories");

		string All = Generate(View, 0, null, "CPU", "Software");
		Assert.Contains("Intel Pentium 4 2.80GHz", All);
		Assert.Contains("Adobe Reader 7.0", All);
		Assert.Equal("Motherboard_CPU.CSV,Software.CSV,Summary.CSV", Export(View, "CSV", Path.Combine(Out, "all")));
		Assert.Equal("excel.xls", Export(View, "Excel", Path.Combine(Out, "excel")));

		Assert.Contains("WDC WD1200JB", Generate(View, 1, "PC-DEV02", "Disk Drives"));
		Assert.Equal("Storage_Disk_Drives.CSV", Export(View, "CSV", Path.Combine(Out, "single")));

		string Compare = Generate(View, 2, "PC-DEV02");
		Assert.Contains("11.0.5510.0", Compare);
		Assert.Contains("ST340014A", Compare);
		Assert.Equal("Software_Software_.CSV,Storage_Disk_Drives_.CSV", Export(View, "CSV", Path.Combine(Out, "compare")));

		Assert.Contains("PC-LAB05", Generate(View, 3, null));
		Assert.Equal("LastUpdate.CSV", Export(View, "CSV", Path.Combine(Out, "lastupdate")));
		View.Close();
		Directory.Delete(Out, true);

		// History lists the four; deleting each leaves the history folder itself.
		View = UiTest.Open("History");
		ListView List = UiTest.Get<ListView>(View, "lvHistory");
		Assert.Equal(4, List.Items.Count);
		// i is the number of items still listed; item 0 is always deleted, and the queued Yes
		// answers the confirmation box that the click opens.
		for(int i = 4; i > 0; i--)
		{
			List.Items[0].Selected = true;
			UiTest.Answer(DialogResult.Yes);
			UiTest.Click(View, "btnDelete");
			UiTest.Until(() => List.Items.Count == i - 1, "the delete");
		}
		// GetFileSystemEntries throws if the folder is gone, so this checks that the folder stays
		// and is empty.
		Assert.Empty(Directory.GetFileSystemEntries(History));
		View.Close();
	}

	[Fact]
	public void RepeatedColumnNameKeepsEveryChoice()
	{
		CAmConsoleView View = UiTest.Open("Reports");
		UiTest.Until(() => UiTest.Get<TreeView>(View, "tvCriteria").Nodes.Count == 1, "categories");
		ComboBox Order = UiTest.Get<ComboBox>(View, "cboOrder");
		// CPU (under Motherboard) and Software both have a "Name" column; Computer comes after them.
		Assert.Contains("Intel Pentium 4 2.80GHz", Generate(View, 0, null, "Motherboard", "Software", "Computer"));
		// With "Name" in both CPU and Software, the order list still begins with "Machine Name".
		Assert.Equal("Machine Name", Order.Items[0]);
		// Computer's columns, the last category ticked, close each list.
		foreach(string List in new string[] { "cboSummary", "cboOrder", "cboFilter" })
			Assert.EndsWith("Memory", UiTest.Get<ComboBox>(View, List).Items.Cast<string>().Last());
		Assert.Contains("PC-LAB05", Generate(View, 3, null, "Motherboard", "Software", "Computer"));
		// The last-update report offers only these three order columns whatever categories are
		// ticked.
		Assert.Equal("Machine Name,State,Last Update", string.Join(",", Order.Items.Cast<string>()));
		View.Close();
	}

	[Fact]
	public void CsvCellsWithCommasOrQuotesKeepTheirColumns()
	{
		string Dir = Path.Combine(Path.GetTempPath(), "csv" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		// Loads the CSV plug-in assembly from the program folder and creates its factory by type
		// name; Unwrap returns the created object.
		IExporterFactory Factory = (IExporterFactory)Activator.CreateInstanceFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CSVExporter.dll"), "LanriDor.AppMon.Report.Exporter.CReportExporterFactory").Unwrap();
		Hashtable Detail = new Hashtable();
		Detail["computer"] = "PC01";
		Detail["date"] = "2024/01/02";
		Detail["detail:description"] = "<desdata name=\"description\">weekly, \"full\"</desdata>";
		// Flat groups of four: report kind, pipe-separated column names, pipe-separated row,
		// expected last CSV line. "Reader, 7.0" becomes "\"Reader, 7.0\"" for its comma, and each
		// quote in Reader "8" is doubled inside a quoted cell.
		string[] Kinds = { "CompareReport", "DID|ColumnHeader|BeforeData|NowData", "1|Name|Reader, 7.0|Reader \"8\"", "1,Name,\"Reader, 7.0\",\"Reader \"\"8\"\"\"",
			"SingleComReport", "tb_ItemCategory_1.DisplayName|tb_ItemCategory.DisplayName|Parent_CID|CID|DID|ColumnHeader|Data", "Software|Software|1|2|1|Name|Reader, 7.0", "Software,Software,1,2,1,Name,\"Reader, 7.0\"" };
		for(int i = 0; i < Kinds.Length; i += 4)
		{
			DataSet Set = new DataSet("Reports");
			DataTable T = Set.Tables.Add("Software");
			foreach(string C in Kinds[i + 1].Split('|')) T.Columns.Add(C);
			T.Rows.Add(Kinds[i + 2].Split('|'));
			// The schema is written with the data so the file carries the table's column
			// definitions along with the row.
			Set.WriteXml(Path.Combine(Dir, "data.xml"), XmlWriteMode.WriteSchema);
			Assert.True(Factory.CreateInstance(Kinds[i]).ExportReport(Path.Combine(Dir, "data.xml"), Path.Combine(Dir, Kinds[i]), Detail));
			string[] Lines = File.ReadAllLines(Path.Combine(Dir, Kinds[i], "Software.CSV"));
			// The description from Detail has a comma and quotes, so it must appear quoted with
			// doubled quotes.
			Assert.Contains(Lines, L => L.EndsWith(",Description,\"weekly, \"\"full\"\"\""));
			Assert.Equal(Kinds[i + 3], Lines.Last());
		}
		Directory.Delete(Dir, true);
	}

	[Fact]
	public void ChangedComputersAreShownHiddenAndRestored()
	{
		CAmConsoleView View = UiTest.Open("Reports");
		ListView Computers = UiTest.Get<ListView>(View, "lvComputer");
		UiTest.Until(() => Computers.Items.Count == 4, "the computers");
		ClientMonReportsDraw Draw = UiTest.Get<ClientMonReportsDraw>(View, "draw");
		// Shown maps each listed machine to its original position in Aid, adding "*" when its icon
		// is not "pc on", and sorts the result.
		string[] Aid = Computers.Items.Cast<ListViewItem>().Select(I => ((CMachineMember)I.Tag).AID).ToArray();
		Func<string> Shown = () => string.Join(",", Computers.Items.Cast<ListViewItem>()
			.Select(I => Array.IndexOf(Aid, ((CMachineMember)I.Tag).AID) + (CMonIcon.Idx("pc on") == I.ImageIndex ? "" : "*")).OrderBy(S => S));
		Func<int, string> Changed = I => "<machines><machine aid='" + Aid[I] + "'><category cid='5' hid='1'/></machine></machines>";

		Draw.DrawComputerListEnable(Changed(0));
		Draw.DrawComputerListEnable(Changed(1));
		// After two changed-machine calls only machine 1 remains listed, and its icon is not "pc
		// on".
		Assert.Equal("1*", Shown());
		// An empty string brings back all four machines, each with the "pc on" icon.
		Draw.DrawComputerListEnable("");
		Assert.Equal("0,1,2,3", Shown());

		// The list rebuilt while machines are hidden: an empty reply brings back no old items.
		Draw.DrawComputerListEnable(Changed(2));
		// Requests the client list directly so the list is rebuilt while only machine 2 is shown.
		View.QueryEngine.CallServiceFunction(View, "localhost", 0, "ClientMonSvr", "get_client_list", "", null, true);
		UiTest.Until(() => Computers.Items.Count == 4, "the rebuilt list");
		Draw.DrawComputerListEnable("");
		// Restoring after the rebuild must not add back the items hidden before it, so the count
		// stays four.
		Assert.Equal(4, Computers.Items.Count);
		View.Close();
	}

	[Fact]
	public void ExportersRescanned_HtmlTableHeaders_SummaryColonColumns()
	{
		ClientReportExporter Exporter = new ClientReportExporter();
		Exporter.Reconnoiter();
		// A second scan must leave exactly the two plug-ins listed, not one key per scan.
		Exporter.Reconnoiter();
		Assert.Equal("CSV,Excel", string.Join(",", Exporter.FactoryList.Keys.Cast<string>().OrderBy(K => K)));

		DataTable Table = new DataTable("CPU");
		Table.Columns.Add("MachineName");
		Table.Columns.Add("CountName");
		Table.Columns.Add("CPU:Name:Value");
		Table.Rows.Add("PC-DEV02", "1", "Pentium");
		// A column name holding colons must still appear whole as a header cell.
		Assert.Contains("<TD>CPU:Name:Value</TD>", XMLUtil.DataSetToHtml(Table));

		string Dir = Path.Combine(Path.GetTempPath(), "summary" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		DataSet Set = new DataSet("Reports");
		Set.Tables.Add(Table);
		Set.WriteXml(Path.Combine(Dir, "data.xml"), XmlWriteMode.WriteSchema);
		// Builds a summary stylesheet from the template for this data, and the next line applies
		// it to produce the HTML.
		XMLUtil.XSLSummary(null, Path.Combine(Dir, "data.xml"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports/template/Report.xsl"), Path.Combine(Dir, "out.xsl"));
		XMLUtil.XMLToHtmlFile(Path.Combine(Dir, "out.xsl"), Path.Combine(Dir, "data.xml"), Path.Combine(Dir, "out.html"));
		string Html = File.ReadAllText(Path.Combine(Dir, "out.html"));
		Directory.Delete(Dir, true);
		Assert.Contains("Pentium", Html);
	}

	[Fact]
	public void DetailGroupsTakeOnlyTheirOwnTables()
	{
		string Dir = Path.Combine(Path.GetTempPath(), "detail" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		DataSet Set = new DataSet("Reports");
		// "CPU" is a prefix of "CPU2", so a group matched by prefix alone would also take the
		// other table.
		foreach(string Name in new string[] { "CPU:Speed", "CPU2:Speed" })
		{
			DataTable T = Set.Tables.Add(Name);
			T.Columns.Add("DID", typeof(int));
			T.Columns.Add("ColumnHeader");
			T.Columns.Add("Data");
			T.Rows.Add(1, "Clock", Name);
		}
		Set.WriteXml(Path.Combine(Dir, "data.xml"), XmlWriteMode.WriteSchema);
		XMLUtil.XSLDetail(null, Path.Combine(Dir, "data.xml"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports/template/Report.xsl"), Path.Combine(Dir, "out.xsl"));
		string Xsl = File.ReadAllText(Path.Combine(Dir, "out.xsl"));
		Directory.Delete(Dir, true);
		// Splitting on "<h4>" gives one more piece than there are headings, so 2 means exactly one
		// heading per table.
		Assert.Equal(2, Xsl.Split(new string[] { "<h4>" }, StringSplitOptions.None).Length - 1);
	}
}
