// Stand-in for Excel's Workbook, Sheets and Worksheet: an in-memory workbook of sheets, cells (value,
// style id, hyperlink) and merged areas, read from and saved to a SpreadsheetML 2003 XML file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Microsoft.Office.Interop.Excel
{
	public class Workbook
	{
		internal const string SS = "urn:schemas-microsoft-com:office:spreadsheet";
		internal const string X = "urn:schemas-microsoft-com:office:excel";

		public Sheets Worksheets;
		internal Worksheet ActiveSheet;
		private string FileName;
		private XmlNode Styles;

		internal Workbook(string FileName)
		{
			this.FileName = FileName;
			Worksheets = new Sheets(this);
			if(FileName != null)
			{
				Load();
			}
		}

		private void Load()
		{
			XmlDocument Doc = new XmlDocument();
			Doc.Load(FileName);
			XmlNamespaceManager Ns = new XmlNamespaceManager(Doc.NameTable);
			Ns.AddNamespace("ss", SS);
			Ns.AddNamespace("x", X);
			Styles = Doc.SelectSingleNode("/ss:Workbook/ss:Styles", Ns);
			foreach(XmlElement XSheet in Doc.SelectNodes("/ss:Workbook/ss:Worksheet", Ns))
			{
				Worksheet Sheet = new Worksheet(this, XSheet.GetAttribute("Name", SS));
				Worksheets.List.Add(Sheet);
				int Row = 0;
				foreach(XmlElement XRow in XSheet.SelectNodes("ss:Table/ss:Row", Ns))
				{
					Row = Number(XRow, "Index", Row + 1);
					int Col = 0;
					foreach(XmlElement XCell in XRow.SelectNodes("ss:Cell", Ns))
					{
						Col = Number(XCell, "Index", Col + 1);
						Cell C = Sheet.At(Row, Col);
						XmlElement XData = (XmlElement)XCell.SelectSingleNode("ss:Data", Ns);
						if(XData != null)
						{
							C.Value = XData.GetAttribute("Type", SS) == "Number" ? (object)double.Parse(XData.InnerText, CultureInfo.InvariantCulture) : XData.InnerText;
						}
						if(XCell.HasAttribute("StyleID", SS)) C.Style = XCell.GetAttribute("StyleID", SS);
						if(XCell.HasAttribute("HRef", SS)) C.HRef = XCell.GetAttribute("HRef", SS);
						int Across = Number(XCell, "MergeAcross", 0), Down = Number(XCell, "MergeDown", 0);
						if(Across + Down > 0)
						{
							Sheet.Merges.Add(new Range(Sheet, Row, Col, Row + Down, Col + Across));
						}
						Col += Across;
					}
				}
			}
			XmlNode XActive = Doc.SelectSingleNode("/ss:Workbook/x:ExcelWorkbook/x:ActiveSheet", Ns);
			ActiveSheet = (Worksheet)Worksheets.List[XActive != null ? int.Parse(XActive.InnerText) : 0];
		}

		private static int Number(XmlElement Element, string Name, int Default)
		{
			return Element.HasAttribute(Name, SS) ? int.Parse(Element.GetAttribute(Name, SS)) : Default;
		}

		/// <summary>
		/// Writes every sheet, in order, to the file the workbook was opened from.
		/// </summary>
		public void Save()
		{
			XmlTextWriter W = new XmlTextWriter(FileName, Encoding.UTF8);
			W.Formatting = Formatting.Indented;
			W.WriteStartDocument();
			W.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
			W.WriteStartElement("Workbook", SS);
			W.WriteAttributeString("xmlns", "ss", null, SS);
			W.WriteStartElement("ExcelWorkbook", X);
			W.WriteElementString("ActiveSheet", X, Math.Max(0, Worksheets.List.IndexOf(ActiveSheet)).ToString());
			W.WriteEndElement();
			if(Styles != null)
			{
				Styles.WriteTo(W);
			}
			foreach(Worksheet Sheet in Worksheets.List)
			{
				Sheet.Write(W);
			}
			W.WriteEndElement();
			W.Close();
		}

		/// <summary>
		/// Filename and RouteWorkbook are ignored, and only a SaveChanges of true saves, to the
		/// file the workbook was opened from; Excel saves a workbook that has no file yet under
		/// Filename.
		/// </summary>
		public void Close(object SaveChanges, object Filename, object RouteWorkbook)
		{
			if(true.Equals(SaveChanges))
			{
				Save();
			}
		}
	}

	public class Sheets
	{
		internal List<Worksheet> List = new List<Worksheet>();
		private Workbook Book;

		internal Sheets(Workbook Book)
		{
			this.Book = Book;
		}

		/// <summary>
		/// The sheet of that name (any case); an unknown name throws.
		/// </summary>
		public object this[object Index]
		{
			// Only names are matched here, compared as text, so an integer index finds a sheet
			// only if one is named by that number, unlike Excel, where a number is a one-based
			// position; an unknown name gives ArgumentException instead of Excel's COMException.
			get
			{
				foreach(Worksheet Sheet in List)
				{
					if(string.Compare(Sheet.Name, Index.ToString(), true) == 0) return Sheet;
				}
				throw new ArgumentException("No sheet named " + Index);
			}
		}

		/// <summary>
		/// Adds one sheet named "SheetN" after After, else before Before, else before the active
		/// sheet, and makes it the active sheet.
		/// </summary>
		public object Add(object Before, object After, object Count, object Type)
		{
			// Count and Type are ignored, so one plain sheet is added on each call, where Excel
			// adds Count sheets.
			int N = 1;
			while(List.Exists(delegate(Worksheet S) { return string.Compare(S.Name, "Sheet" + N, true) == 0; })) N++;
			Worksheet Sheet = new Worksheet(Book, "Sheet" + N);
			int At = After is Worksheet ? List.IndexOf((Worksheet)After) + 1 : List.IndexOf(Before is Worksheet ? (Worksheet)Before : Book.ActiveSheet);
			List.Insert(Math.Max(0, At), Sheet);
			Book.ActiveSheet = Sheet;
			return Sheet;
		}
	}

	internal class Cell
	{
		public int Row, Col;
		public object Value;
		public string Style, HRef;
	}

	public class Worksheet
	{
		public string Name;
		internal Workbook Book;
		internal SortedDictionary<long, Cell> Cells = new SortedDictionary<long, Cell>();
		internal List<Range> Merges = new List<Range>();

		internal Worksheet(Workbook Book, string Name)
		{
			this.Book = Book;
			this.Name = Name;
		}

		public void Delete()
		{
			// The last sheet can be removed here, leaving ActiveSheet null, while Excel refuses to
			// delete a workbook's last visible sheet.
			Book.Worksheets.List.Remove(this);
			if(Book.ActiveSheet == this)
			{
				Book.ActiveSheet = Book.Worksheets.List.Count > 0 ? Book.Worksheets.List[0] : null;
			}
		}

		public void Activate()
		{
			Book.ActiveSheet = this;
		}

		/// <summary>
		/// The range between two cell addresses such as "B3"; a missing second address gives one cell.
		/// </summary>
		public Range get_Range(object Cell1, object Cell2)
		{
			int[] From = Range.Parse(Cell1.ToString());
			int[] To = Cell2 is string ? Range.Parse((string)Cell2) : From;
			return new Range(this, From[0], From[1], To[0], To[1]);
		}

		/// <summary>
		/// The cell at a position, created empty when there is none.
		/// </summary>
		internal Cell At(int Row, int Col)
		{
			Cell C;
			if(!Cells.TryGetValue(((long)Row << 16) + Col, out C))
			{
				C = new Cell();
				C.Row = Row;
				C.Col = Col;
				Cells[((long)Row << 16) + Col] = C;
			}
			return C;
		}

		/// <summary>
		/// Puts the cells under their positions again after they moved.
		/// </summary>
		internal void Rekey()
		{
			List<Cell> All = new List<Cell>(Cells.Values);
			Cells.Clear();
			foreach(Cell C in All)
			{
				Cells[((long)C.Row << 16) + C.Col] = C;
			}
		}

		/// <summary>
		/// Writes the rows in order; a merged area is written on its top-left cell, the cells it
		/// covers are left out.
		/// </summary>
		internal void Write(XmlWriter W)
		{
			W.WriteStartElement("", "Worksheet", Workbook.SS);
			W.WriteAttributeString("Name", Workbook.SS, Name);
			W.WriteStartElement("", "Table", Workbook.SS);
			int Row = 0;
			foreach(Cell C in Cells.Values)
			{
				Range Merge = Merges.Find(delegate(Range M) { return M.Holds(C.Row, C.Col); });
				if(Merge != null && (Merge.R1 != C.Row || Merge.C1 != C.Col)) continue;
				if(C.Row != Row)
				{
					if(Row != 0) W.WriteEndElement();
					W.WriteStartElement("", "Row", Workbook.SS);
					W.WriteAttributeString("Index", Workbook.SS, C.Row.ToString());
					Row = C.Row;
				}
				W.WriteStartElement("", "Cell", Workbook.SS);
				W.WriteAttributeString("Index", Workbook.SS, C.Col.ToString());
				if(Merge != null && Merge.C2 > Merge.C1) W.WriteAttributeString("MergeAcross", Workbook.SS, (Merge.C2 - Merge.C1).ToString());
				if(Merge != null && Merge.R2 > Merge.R1) W.WriteAttributeString("MergeDown", Workbook.SS, (Merge.R2 - Merge.R1).ToString());
				if(C.Style != null) W.WriteAttributeString("StyleID", Workbook.SS, C.Style);
				if(C.HRef != null) W.WriteAttributeString("HRef", Workbook.SS, C.HRef);
				if(C.Value != null)
				{
					W.WriteStartElement("", "Data", Workbook.SS);
					W.WriteAttributeString("Type", Workbook.SS, C.Value is string ? "String" : "Number");
					W.WriteString(Convert.ToString(C.Value, CultureInfo.InvariantCulture));
					W.WriteEndElement();
				}
				W.WriteEndElement();
			}
			if(Row != 0) W.WriteEndElement();
			W.WriteEndElement();
			W.WriteEndElement();
		}
	}
}
