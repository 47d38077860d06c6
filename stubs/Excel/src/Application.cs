// Stand-in for Excel (Microsoft.Office.Interop.Excel), a host program: the application object, its
// workbook list and the enums the Excel exporter passes. No Excel runs; workbooks are held in memory
// (Workbook.cs) and opened from and saved to SpreadsheetML 2003 XML files.
using System;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlPlatform { xlWindows }
	public enum XlInsertShiftDirection { xlShiftDown, xlShiftToRight }
	public enum XlHAlign { xlHAlignLeft, xlHAlignCenter }
	public enum XlVAlign { xlVAlignCenter }
	public enum XlLineStyle { xlContinuous }

	/// <summary>
	/// The application. There is no window, so Visible, UserControl and DisplayAlerts are only kept.
	/// </summary>
	public class Application
	{
		public bool Visible, UserControl, DisplayAlerts;
		public Workbooks Workbooks = new Workbooks();

		public void Quit()
		{
		}
	}

	public class ApplicationClass : Application
	{
	}

	public class Workbooks
	{
		/// <summary>
		/// A new workbook with one empty sheet and no file yet.
		/// </summary>
		public Workbook Add(object Template)
		{
			Workbook Book = new Workbook(null);
			Book.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
			return Book;
		}

		/// <summary>
		/// Reads the SpreadsheetML file; the other options change nothing here.
		/// </summary>
		public Workbook Open(string Filename, params object[] Options)
		{
			return new Workbook(Filename);
		}
	}
}
