// Excel exporter (007): each report kind exported through ExcelExporter.dll's factory the way the console's
// ClientReportExporter loads it, and the workbook it writes read back as SpreadsheetML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using LanriDor.AppMon;
using Xunit;

public class ExcelExporterTests
{
	/// <summary>
	/// Name, Index, MergeAcross, MergeDown and HRef are read as attributes in this namespace.
	/// </summary>
	const string SS = "urn:schemas-microsoft-com:office:spreadsheet";

	static IExporterModule Module(string Name)
	{
		// CreateInstanceFrom returns an object handle, so Unwrap gives the factory to cast.
		IExporterFactory Factory = (IExporterFactory)Activator.CreateInstanceFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExcelExporter.dll"), "LanriDor.AppMon.Report.Exporter.CReportExporterFactory").Unwrap();
		Assert.Equal("Excel", Factory.GetFactoryType);
		XmlDocument List = new XmlDocument();
		// Each listed module name is instantiated until one reports the wanted ModuleName; if none
		// does, null comes back and the caller's ExportReport throws NullReferenceException.
		List.LoadXml(Factory.GetModuleNameList());
		foreach(XmlNode Node in List.SelectNodes("/modules/module"))
		{
			IExporterModule M = Factory.CreateInstance(Node.Attributes["name"].InnerText);
			if(M.ModuleName == Name) return M;
		}
		return null;
	}

	/// <summary>
	/// Columns and rows are split on commas, so no value may contain one; every column gets the
	/// default string type.
	/// </summary>
	static void Add(DataSet Set, string Table, string Columns, params string[] Rows)
	{
		DataTable T = Set.Tables.Add(Table);
		foreach(string C in Columns.Split(',')) T.Columns.Add(C);
		foreach(string R in Rows) T.Rows.Add(R.Split(','));
	}

	/// <summary>
	/// Exports the DataSet with the named module and returns the workbook's cells ("Sheet!B3" → text,
	/// "Sheet!B3+" → "across,down" of its merged area); checks that "Report" is gone and that the active "Report
	/// Index", last, links each table sheet in order.
	/// </summary>
	static Dictionary<string, string> Export(string Name, string Computer, DataSet Set, params string[] Sheets)
	{
		string Dir = Path.Combine(Path.GetTempPath(), "excel" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		Set.DataSetName = "Reports";
		// The schema is written along with the data, so the file carries the table and column
		// definitions.
		Set.WriteXml(Path.Combine(Dir, "data.xml"), XmlWriteMode.WriteSchema);
		Hashtable Detail = new Hashtable();
		// Each detail key gets a recognisable placeholder ("server" becomes "server-value");
		// computer and description get real values because the sheets show them.
		foreach(string K in "server,date,categories,status,report,folder,detail:type,detail:status,detail:order,detail:summary".Split(',')) Detail[K] = K + "-value";
		Detail["computer"] = Computer;
		// The filter's MEQ operation appears in the sheet header as ">=".
		Detail["detail:description"] = "<desdata name=\"description\">weekly</desdata><desdata name=\"filter\"><filterdata name=\"5:CPU:Name\" operation=\"MEQ\" value=\"Intel\"/></desdata>";
		// The output path has no extension; the workbook is read back from out.xls.
		Assert.True(Module(Name).ExportReport(Path.Combine(Dir, "data.xml"), Path.Combine(Dir, "out"), Detail));

		XmlDocument Book = new XmlDocument();
		Book.Load(Path.Combine(Dir, "out.xls"));
		// The folder is removed right after loading, since the workbook is already in memory.
		Directory.Delete(Dir, true);
		XmlNamespaceManager Ns = new XmlNamespaceManager(Book.NameTable);
		Ns.AddNamespace("ss", SS);
		Dictionary<string, string> Cells = new Dictionary<string, string>();
		List<string> Names = new List<string>(), Links = new List<string>();
		foreach(XmlElement Sheet in Book.SelectNodes("//ss:Worksheet", Ns))
		{
			string S = Sheet.GetAttribute("Name", SS);
			Names.Add(S);
			int Row = 0;
			foreach(XmlElement R in Sheet.SelectNodes("ss:Table/ss:Row", Ns))
			{
				// Rows and cells may jump with ss:Index; otherwise the position is one past the
				// previous one, so an indexed row 13 followed by a plain row gives rows 13 and 14.
				Row = R.HasAttribute("Index", SS) ? int.Parse(R.GetAttribute("Index", SS)) : Row + 1;
				int Col = 0;
				foreach(XmlElement C in R.SelectNodes("ss:Cell", Ns))
				{
					Col = C.HasAttribute("Index", SS) ? int.Parse(C.GetAttribute("Index", SS)) : Col + 1;
					// Letters come from 'A' + Col - 1, so keys are only meaningful for columns A
					// to Z, which is enough for these sheets.
					string Key = S + "!" + (char)('A' + Col - 1) + Row;
					Cells[Key] = C.InnerText;
					string Across = C.GetAttribute("MergeAcross", SS), Down = C.GetAttribute("MergeDown", SS);
					// The merge key exists only when one of the attributes does, and a missing
					// side counts as 0: MergeDown 1 alone gives "0,1".
					if(Across + Down != "") Cells[Key + "+"] = (Across == "" ? "0" : Across) + "," + (Down == "" ? "0" : Down);
					if(S == "Report Index" && C.HasAttribute("HRef", SS)) Links.Add(C.InnerText + "|" + C.GetAttribute("HRef", SS));
				}
			}
		}
		// In these cases a sheet is named after its table, with ':' or '_' turned into spaces, and
		// the index sheet comes last.
		Assert.Equal(string.Join(",", Sheets) + ",Report Index", string.Join(",", Names.ToArray()));
		// The text of the document's first child must equal the index sheet's zero-based position.
		Assert.Equal(Names.IndexOf("Report Index").ToString(), Book.DocumentElement.FirstChild.InnerText);
		// Each link points to cell A1 of its sheet, with the sheet name quoted.
		for(int i = 0; i < Sheets.Length; i++) Assert.Equal(Sheets[i] + "|#'" + Sheets[i] + "'!A1", Links[i]);
		return Cells;
	}

	/// <summary>
	/// The texts of the named cells of a sheet, joined by spaces ("-" where there is none).
	/// </summary>
	static string Read(Dictionary<string, string> Cells, string Sheet, string Keys)
	{
		string V;
		// Missing cells read as "-", so blank positions still show in the joined string.
		return string.Join(" ", Keys.Split(' ').Select(K => Cells.TryGetValue(Sheet + "!" + K, out V) ? V : "-").ToArray());
	}

	[Fact]
	public void AllComputersReport()
	{
		DataSet Set = new DataSet();
		Add(Set, "Hardware_CPU", "MachineName,CountName,5:CPU:Name,5:CPU:Speed", "PC01,2,Intel,2400", "PC01,0,AMD,3000", "PC02,1,ARM,1800");
		Add(Set, "Summary", "5:CPU:Name,Count", "Intel,1", "ARM,1");
		Dictionary<string, string> Cells = Export("ExcelAllReport", "ALL_Computer", Set, "Hardware CPU", "Summary");
		Assert.Equal("Report      Computer : ALL_Computer      Filter by : 5:CPU:Name >= Intel", Read(Cells, "Hardware CPU", "B1 B3 B9"));
		// CountName is not shown; "5:CPU:Name" becomes a "CPU" header over "Name", with Machine
		// Name merged down one row beside it.
		Assert.Equal("Machine Name 0,1 CPU 1,0 Name Speed", Read(Cells, "Hardware CPU", "B13 B13+ C13 C13+ C14 D14"));
		// PC01's two rows share one machine cell merged down one row, so B16 is empty.
		Assert.Equal("PC01 0,1 Intel 2400 - AMD 3000 PC02 ARM 1800", Read(Cells, "Hardware CPU", "B15 B15+ C15 D15 B16 C16 D16 B17 C17 D17"));
		// In Summary the colon name stays whole as a one-row header, so Intel sits on row 14 and
		// ARM on row 15.
		Assert.Equal("5:CPU:Name Count ARM 1", Read(Cells, "Summary", "B13 C13 B15 C15"));
	}

	[Fact]
	public void SingleComputerReport()
	{
		DataSet Set = new DataSet();
		Add(Set, "Hardware:CPU", "tb_ItemCategory_1.DisplayName,tb_ItemCategory.DisplayName,Parent_CID,CID,DID,ColumnHeader,Data", "Hardware,CPU,2,5,1,Name,Intel", "Hardware,CPU,2,5,1,Speed,2400", "Hardware,CPU,2,5,2,Name,AMD");
		Dictionary<string, string> Cells = Export("ExcelSingleReport", "PC01", Set, "Hardware CPU");
		// The category header spans three columns (across 2) above ID, Caption and Value.
		Assert.Equal("     Description : weekly Hardware CPU 2,0 ID Caption Value", Read(Cells, "Hardware CPU", "B5 B8 B8+ B9 C9 D9"));
		// DID 1 has two rows, so its ID cell is merged down one row and B11 is empty.
		Assert.Equal("1 0,1 Name Intel - Speed 2400 2 Name AMD", Read(Cells, "Hardware CPU", "B10 B10+ C10 D10 B11 C11 D11 B12 C12 D12"));
	}

	[Fact]
	public void CompareReport()
	{
		DataSet Set = new DataSet();
		Add(Set, "Hardware:CPU:Name", "DID,ColumnHeader,BeforeData,NowData", "1,Speed,2400,3000", "1,Cores,2,4", "2,Speed,1800,1800");
		Dictionary<string, string> Cells = Export("ExcelCompareReport", "PC01", Set, "Hardware CPU Name");
		// "Value" spans Before and Now, and ID is merged down over the header's second row.
		Assert.Equal("ID 0,1 Caption Value 1,0 Before Now", Read(Cells, "Hardware CPU Name", "B7 B7+ C7 D7 D7+ D8 E8"));
		Assert.Equal("1 0,1 Speed 2400 3000 Cores 2 4 2 Speed 1800 1800", Read(Cells, "Hardware CPU Name", "B9 B9+ C9 D9 E9 C10 D10 E10 B11 C11 D11 E11"));
	}

	[Fact]
	public void LastUpdateReport()
	{
		DataSet Set = new DataSet();
		Add(Set, "LastUpdate", "MachineName,AID,State,LastUpdate", "PC01,12,On,2024/01/02", "PC02,14,Off,2024/01/03");
		Dictionary<string, string> Cells = Export("ExcelLastUpdateReport", "ALL_Computer", Set, "LastUpdate");
		Assert.Equal("LastUpdate 3,0 ID Computer State Last Update", Read(Cells, "LastUpdate", "B13 B13+ B14 C14 D14 E14"));
		// The ID column numbers the rows: PC02 shows 2, not its AID 14.
		Assert.Equal("2 PC02 Off 2024/01/03", Read(Cells, "LastUpdate", "B16 C16 D16 E16"));
	}

	[Fact]
	public void ExportGivesBackTheThreadCulture()
	{
		CultureInfo Before = Thread.CurrentThread.CurrentCulture;
		// fr-FR formats numbers and dates differently from the invariant culture; the export must
		// leave it in place, and finally restores the runner's culture either way.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
		try
		{
			DataSet Set = new DataSet();
			Add(Set, "Summary", "5:CPU:Name,Count", "Intel,1");
			Export("ExcelAllReport", "ALL_Computer", Set, "Summary");
			Assert.Equal("fr-FR", Thread.CurrentThread.CurrentCulture.Name);
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = Before;
		}
	}

	[Fact]
	public void LastColumnPastZ()
	{
		IExporterModule M = Module("ExcelAllReport");
		// GetLastColumn is reached by reflection on the module's runtime type; it takes the first
		// column's letters, a count and the index of the last letter.
		Func<string, int, string> Last = delegate(string Cell, int Count) { return (string)M.GetType().GetMethod("GetLastColumn").Invoke(M, new object[] { Cell, Count, Cell.Length - 1 }); };
		// The result is the last of Count columns starting at Cell: B with 3 gives D (B, C, D), B
		// with 26 gives AA, and ZZ with 2 carries to AAA.
		Assert.Equal("AA AA BA AAA BA D", string.Join(" ", new string[] { Last("B", 26), Last("Z", 2), Last("AZ", 2), Last("ZZ", 2), Last("B", 52), Last("B", 3) }));
	}
}
