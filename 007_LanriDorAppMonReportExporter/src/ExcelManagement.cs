using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.Threading;
using System.Globalization;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// Summary description for ExcelManagement.
	/// </summary>
	public abstract class ExcelManagement
	{
		private Excel.Application ExcelApp;
		private Thread ExcelThread ;
		private CultureInfo OriginalCulture ;

		public ExcelManagement()
		{
			ExcelThread = Thread.CurrentThread ;
			// The thread culture is forced to en-US before Excel is started. OriginalCulture is
			// read before that assignment, so CloseExcel puts back the culture the thread had.
			OriginalCulture = ExcelThread.CurrentCulture ;
			ExcelThread.CurrentCulture = new CultureInfo("en-US") ;
		}

		/// <summary>
		/// Open Excel
		/// </summary>
		/// <returns></returns>
		public bool OpenExcel(bool Visible)
		{
			try
			{
				if(ExcelApp==null)
				{
					// A single Excel instance is reused for each call on this object. Visible,
					// UserControl and DisplayAlerts are set again every time.
					ExcelApp = new Excel.ApplicationClass();
				}
	
				ExcelApp.Visible = Visible;
				ExcelApp.UserControl = true;
				// With alerts off, Excel shows no prompts, such as the one when a sheet is
				// deleted.
				ExcelApp.DisplayAlerts = false ;

				return true ;
			}
			catch
			{
			}

			// Any COM failure while starting Excel is swallowed, and false is returned.
			return false;
		}

		/// <summary>
		/// Close Excel
		/// </summary>
		public void CloseExcel()
		{
			if(ExcelApp!=null)
			{
				ExcelApp.Quit();
			}

			if(ExcelThread !=null)
			{
				ExcelThread.CurrentCulture = OriginalCulture ;
			}
		}
		
		/// <summary>
		/// New workbook
		/// </summary>
		/// <returns>Excel.Workbook</returns>
		public Excel.Workbook NewWorkbook()
		{
			return ExcelApp.Workbooks.Add(Type.Missing);
		}

		/// <summary>
		/// Open workbook
		/// </summary>
		/// <returns>Excel.Workbook</returns>
		public Excel.Workbook OpenWorkbook(string ExcelFile)
		{
			if(ExcelFile != null)
			{
				if(ExcelApp!=null)
				{
					// The file opens read-write, with links updated and the file added to the
					// recent list. All other options are left at their defaults or Missing.
					return ExcelApp.Workbooks.Open(ExcelFile,2,false,5,Missing.Value,Missing.Value,false,Excel.XlPlatform.xlWindows,Missing.Value,true,false,0,true,false,false);
				}
			}
			
			return null;
		}
        
		/// <summary>
		/// Save Excel 
		/// </summary>
		/// <param name="ExcelBook">Worlbook name</param>
		/// <returns>Status of save</returns>
		public bool SaveWorkbook(Excel.Workbook ExcelBook)
		{
			if(ExcelBook!=null)
			{
				ExcelBook.Save();

				return true ;
			}

			return false ;
		}

		/// <summary>
		/// Close Excel 
		/// </summary>
		/// <param name="ExcelBook">Worlbook name</param>
		public void CloseWorkbook(Excel.Workbook ExcelBook)
		{
			if(ExcelBook!=null)
			{
				// Closes without saving. Changes must be saved with SaveWorkbook first.
				ExcelBook.Close(false,null,null);
			}
		}

		/// <summary>
		/// NewWorksheet Excel 
		/// </summary>
		/// <param name="SheetName">Sheet name</param>
		/// <returns>Excel.Worksheet</returns>
		public Excel.Worksheet NewWorksheet(Excel.Workbook ExcelBook,string SheetName,string LastSheet)
		{
			if(ExcelBook!=null)
			{
				Excel.Worksheet ExcelWorksheet;
			
				if(LastSheet != null)
				{
					Excel.Worksheet LastWorksheet = (Excel.Worksheet)ExcelBook.Worksheets[LastSheet];
					// The new sheet goes after LastSheet, so calling this repeatedly keeps the
					// sheets in the order they were added.
					ExcelWorksheet = (Excel.Worksheet)ExcelBook.Worksheets.Add(Missing.Value,LastWorksheet,Missing.Value,Missing.Value);
				}
				else
				{
					ExcelWorksheet = (Excel.Worksheet)ExcelBook.Worksheets.Add(Missing.Value,Missing.Value,Missing.Value,Missing.Value);
				}

				// Excel rejects duplicate sheet names and names longer than 31 characters, so
				// callers must keep names unique and short.
				ExcelWorksheet.Name = SheetName ;
			
				return ExcelWorksheet ;
			}

			return null;
		}

		/// <summary>
		/// open WorkSheet
		/// </summary>
		/// <param name="SheetName">Sheet name</param>
		/// <returns>Excel.Worksheet</returns>
		public Excel.Worksheet OpenWorksheet(Excel.Workbook ExcelBook,string SheetName)
		{
			if(ExcelBook!=null)
			{
				return (Excel.Worksheet)ExcelBook.Worksheets[SheetName] ;
			}
			return null;
		}

		/// <summary>
		/// Copy WorkSheet
		/// </summary>
		/// <param name="SourceSheet">Range \Sheet</param>
		/// <param name="DestSheet">Range \Sheet</param>
		/// <returns>status</returns>
		public bool CopyWorksheet(Excel.Range SourceRange,Excel.Range DestRange)
		{
			try
			{
				SourceRange.Copy(DestRange);
				return true;
			}
			catch
			{
			}
			
			return false;
		}

		/// <summary>
		/// Delete Worksheet
		/// </summary>
		/// <param name="ExcelSheet">Worksheet</param>
		/// <returns></returns>
		public bool DeleteWorkSheet(Excel.Worksheet ExcelSheet)
		{
			if(ExcelSheet != null)
			{
				ExcelSheet.Delete();
				return true ;
			}

			return false ;
		}

		/// <summary>
		/// Insert cells and merge the inserted range
		/// </summary>
		/// <param name="Cell1">name cell </param>
		/// <param name="Cell2">name cell </param>
		/// <param name="ExcelSheet">Worksheet </param>
		/// <param name="Direction">Direction ShiftRow = 0 or ShiftCell = 1 </param>
		/// <returns>Excel.Range</returns>
		public Excel.Range InsertCell(Object Cell1,Object Cell2,Excel.Worksheet ExcelSheet,int Direction)
		{
			if(ExcelSheet!=null)
			{
				try
				{
					Excel.Range r1 = ExcelSheet.get_Range(Cell1,Cell2);
                
					if(Direction==0)
					{
						// Direction 0 shifts cells down. Any other value shifts them right.
						r1.Insert(Excel.XlInsertShiftDirection.xlShiftDown,Type.Missing);
					}
					else
					{
						r1.Insert(Excel.XlInsertShiftDirection.xlShiftToRight,Type.Missing);
					}

					// The same addresses are read again after the insert, so the merge lands on
					// the new blank cells where the shifted content used to be.
					Excel.Range r2 = ExcelSheet.get_Range(Cell1,Cell2) ;
					r2.Font.FontStyle = r1.Font.FontStyle;
					r2.Merge(Type.Missing);
                
					return r2 ;
				}
				catch
				{
				}
			}

			return null;
		}

		/// <summary>
		/// Get name of the last column of a range of columns
		/// </summary>
		/// <param name="Cell">Column name</param>
		/// <param name="RangeCell">Number of columns</param>
		/// <param name="LastPosition">Position of the last letter</param>
		/// <returns>Name of the last column</returns>
		public string GetLastColumn(string Cell,int RangeCell,int LastPosition)
		{
			// A count of zero or less returns the start column unchanged.
			if(RangeCell<=0)
			{
				return Cell;
			}
			
			// Columns are stepped by character code: 65 is 'A' and 90 is 'Z'. For example, "B"
			// with RangeCell 3 gives 66+2=68, which is "D", so RangeCell counts the start column
			// itself.
			int Tempint = Convert.ToInt32(Cell[LastPosition]);
			
			Tempint += RangeCell - 1 ;
			
			// Past 'Z' the letter wraps round and the carry is added to the letter on its left.
			// If no letter is left, one is put in front ('@' plus the carry), so "Z" with 2
			// becomes "AA" and "AZ" with 2 becomes "BA".
			if(Tempint > 90 )
			{
				Cell = Cell.Substring(0,LastPosition) + Convert.ToChar(65 + (Tempint-65)%26) + Cell.Substring(LastPosition+1);

				if(LastPosition == 0 )
				{
					Cell = "@"+Cell ;
					LastPosition = 1 ;
				}

				return GetLastColumn(Cell,(Tempint-65)/26+1,LastPosition-1);
			}
			else
			{
				if(Cell.Length >= 1 )
				{
					Cell = Cell.Substring(0,LastPosition) + Convert.ToChar(Tempint) + Cell.Substring(LastPosition+1);
				}
			}

			return Cell;
		}
	}
}
