/*
 * Copies a template workbook to the destination path, opens it in a hidden Excel through the base
 * class, and loads a data set (schema included) from the XML data file. For each table,
 * CreateExcel adds a linked row to the index sheet, inserts a new sheet after the previous one,
 * copies the template area onto it, and then calls Header, Body and Buttom in that order. NowRow
 * is the shared row cursor: it is reset per sheet and advanced by each writer, and StartTableRow,
 * set by Header, marks where SetTableStyle starts its borders. AllReportExporting writes a detail
 * block and a summary or per-machine table. CompareReportExporting writes an ID/Caption/Before/Now
 * table grouped by DID.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.Data;
using System.Xml;
using System.IO;
using System.Collections; 
using System.Reflection;
using System.Xml.Xsl;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// Summary description for ImportExportExcel.
	/// </summary>
	public abstract class ReportExcel: ExcelManagement
	{
		//--------------------------------------- Data Member -------------------------------//
		
		public string SourceFile;// path and name of  SourceFile
		public string DestFile;  // path and name of DestFile
		public string FileData;	 // path and name of data
		/// <summary>
		/// Keys read are "computer", "date" and "detail:status", "detail:type", "detail:order",
		/// "detail:summary", "detail:description"; in sheet names the "computer" value is removed
		/// from each table name.
		/// </summary>
		public Hashtable FileDetail; // file detail

		/// <summary>
		/// Base rows set by subclass constructors; CreateExcel copies them into StartRow and
		/// IndexRow on each run, so repeated exports restart at the same rows.
		/// </summary>
		protected int BStartRow;
		protected int BIndexRow;

		protected int StartRow ;
		/// <summary>
		/// Row cursor on the current sheet: set to StartRow per table, moved by Header and by every
		/// body writer to the next empty row.
		/// </summary>
		protected int NowRow;
		/// <summary>
		/// Next free row on the index sheet; not reset per table, so links stack one per table.
		/// </summary>
		protected int IndexRow;
		/// <summary>
		/// First row of the table grid, set by Header; SetTableStyle borders from here down to
		/// NowRow-1.
		/// </summary>
		protected int StartTableRow;

		/// <summary>
		/// Column letters; column arithmetic is done with GetLastColumn, e.g.
		/// GetLastColumn("B",2,0) gives "C".
		/// </summary>
		protected string BeginColumn;
		protected string EndColumn;

		/// <summary>
		/// Name of the template sheet whose WorkReportCell1:WorkReportCell2 area is copied to every
		/// new sheet and which is deleted at the end.
		/// </summary>
		protected string WorkReport;
		protected string WorkReportCell1;
		protected string WorkReportCell2;
		protected string ReportIndex;

		//------------------------------------------------------------------------------------//
		#region abstract
		/// <summary>
		/// create Header
		/// </summary>
		/// <param name="Table">Data</param>
		/// <param name="ExcelSheet">Worksheet</param>
		protected abstract void Header(DataTable Table,Excel.Worksheet ExcelSheet);
		/// <summary>
		/// create Body
		/// </summary>
		/// <param name="Table">Data</param>
		/// <param name="ExcelSheet">Worksheet</param>
		protected abstract void Body(DataTable Table,Excel.Worksheet ExcelSheet);
		/// <summary>
		/// create Footer
		/// </summary>
		/// <param name="Table">Data</param>
		/// <param name="ExcelSheet">Worksheet</param>
		protected abstract void Buttom(DataTable Table,Excel.Worksheet ExcelSheet);
		#endregion
		#region Normal

		/// <summary>
		/// CreateIndexRow
		/// </summary>
		/// <param name="CaptionName">Name of Excel</param>
		/// <param name="ExcelSheet"></param>
		/// <param name="LinkName">Name of excel file</param>
		protected void CreateIndexRow(string CaptionName,string LinkName,Excel.Worksheet ExcelSheet)
		{
			// Quoting the name lets sheet names with spaces work as an in-workbook target;
			// LinkName must equal the sheet created afterwards.
			string Address = String.Format("'{0}'!A1",LinkName);
			
			string Cell1 = BeginColumn+IndexRow ;
			string Cell2 = EndColumn+IndexRow ;

			Excel.Range ExcelRange = ExcelSheet.get_Range(Cell1,Cell2) ;
			// The empty Address plus a sub-address makes the link jump inside this workbook; the
			// caption is the untruncated name.
			ExcelRange.Hyperlinks.Add(ExcelRange, "", Address, Type.Missing, CaptionName);
			ExcelRange.Merge(Type.Missing);

			IndexRow ++ ;
		}

		/// <summary>
		/// SetTableStyle
		/// </summary>
		/// <param name="BeginCell"></param>
		/// <param name="LastCell"></param>
		/// <param name="ExcelSheet"></param>
		protected void SetTableStyle(string BeginCell,string LastCell,Excel.Worksheet ExcelSheet)
		{
			if(ExcelSheet!=null)
			{
				Excel.Range ExcelRange;

				string Cell1;
				string Cell2;
				// NowRow already points past the last written row, hence NowRow-1; e.g.
				// StartTableRow 13 and NowRow 17 gives B13 to the last column on row 16.
				Cell1 = BeginCell+StartTableRow ;
				Cell2 = LastCell+(NowRow-1) ;
				ExcelRange = ExcelSheet.get_Range(Cell1,Cell2);
				// AutoFit works on whole columns, so cells above the table in these columns count
				// too.
				ExcelRange.EntireColumn.AutoFit() ;
				ExcelRange.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
			}
		}

		/// <summary>
		/// create the Excel
		/// </summary>
		/// <returns></returns>
		public bool CreateExcel()
		{
			bool Success = false ;

			// Reset from the base values so a second CreateExcel on the same object starts at the
			// same rows.
			StartRow = BStartRow ;
			IndexRow = BIndexRow ;

			//cal path
			try
			{
				// File.Copy without overwrite throws if the target exists, so an old file is
				// removed first.
				if(File.Exists(DestFile))
				{
					File.Delete(DestFile) ;
				}

				File.Copy(SourceFile,DestFile) ;
			}
			catch(Exception ex)
			{
				// Only the message is kept; the original exception type is replaced by Exception.
				throw new Exception(String.Format("Error: {0}",ex.Message));
			}

			Excel.Workbook ExcelBook   = null ;
			Excel.Worksheet ExcelSheet = null ;
			Excel.Range ExcelRange  =  null ;

			Excel.Worksheet ExcelSheetIndex = null ;
			
			try
			{			
				// The result is not checked; if Excel did not start, OpenWorkbook returns null,
				// OpenWorksheet returns null and the get_Range call below throws into the catch.
				OpenExcel(false) ;

				ExcelBook = OpenWorkbook(DestFile) ;
				ExcelSheet = OpenWorksheet(ExcelBook,WorkReport) ;

				ExcelRange=ExcelSheet.get_Range(WorkReportCell1,WorkReportCell2);
				ExcelSheetIndex = OpenWorksheet(ExcelBook,ReportIndex) ;
				
				//xml
				XmlDataDocument Doc = new XmlDataDocument();
				// ReadSchema takes the schema from the file itself; each resulting table becomes
				// one sheet.
				Doc.DataSet.ReadXml(FileData,XmlReadMode.ReadSchema);

				// Starting from the template sheet makes each new sheet go after the previous one,
				// keeping table order.
				string LastSheetName = WorkReport ;
				for(int i=0;i<Doc.DataSet.Tables.Count;i++)
				{
					DataTable Table = Doc.DataSet.Tables[i];

					string NameExcelSheet = Table.TableName ;
					// Example: "PC1_Process:[x]" becomes "PC1 Process x", and with computer "PC1"
					// it becomes " Process x".
					NameExcelSheet = NameExcelSheet.Replace(":"," ").Replace("_"," ").Replace("[","").Replace("]","");

					if(FileDetail != null && FileDetail["computer"] != null) 
					{
						string machine = FileDetail["computer"].ToString() ;
						NameExcelSheet = NameExcelSheet.Replace(machine,"");
					}
					
					string CaptionName = NameExcelSheet ;

					// Excel limits sheet names to 31 characters; two tables sharing the first 30
					// would clash, and renaming to an existing name throws, ending the export.
					if(NameExcelSheet.Length > 30)
					{
						NameExcelSheet = NameExcelSheet.Substring(0,30) ;
					}

					// The link uses the truncated name so it matches the sheet name set by
					// NewWorksheet.
					CreateIndexRow(CaptionName,NameExcelSheet,ExcelSheetIndex);

					Excel.Worksheet NewSheet = NewWorksheet(ExcelBook,NameExcelSheet,LastSheetName);

					LastSheetName = NameExcelSheet ;

					Excel.Range DestRange=NewSheet.get_Range("A1",Missing.Value);

					// The template area is pasted at A1 of every new sheet before anything is
					// written.
					this.CopyWorksheet(ExcelRange,DestRange);

					NowRow = StartRow;
					
					// Order matters: Header sets NowRow and StartTableRow, which Body and
					// SetTableStyle rely on.
					this.Header(Table,NewSheet);
					this.Body(Table,NewSheet) ;
					this.Buttom(Table,NewSheet) ;
				}

				// Deleted only after the loop, since every new sheet copies from it; DisplayAlerts
				// is off, so no prompt appears.
				this.DeleteWorkSheet(ExcelSheet);

				// Activating the index before saving makes the file open on it.
				ExcelSheetIndex.Activate() ;
				SaveWorkbook(ExcelBook) ;
				Success = true ;
			}
			catch(Exception ex)
			{
				throw new Exception(String.Format("Error: {0}",ex.Message));
			}
			finally
			{
				// Runs on success and failure: closes the workbook without saving again, quits
				// Excel and restores the thread culture.
				CloseWorkbook(ExcelBook);
				CloseExcel();
			}

			return Success ;
		}
		#endregion
	}


	/// <summary>
	/// AllReportExporting
	/// </summary>
	public class AllReportExporting: ReportExcel,IExporterModule
	{
		//--------------------------------------- Property -------------------------------//
		public string ModuleName {  
			get {  
				return "ExcelAllReport";  
			}  
		}  

		public string ModuleDesc {  
			get {  
				return "All Computers Report"; 
			}  
		}

		public string ExportType()
		{
			return "Excel Files | *.xls" ;
		}

		public bool ExportReport(string FileData,string DestFile,Hashtable Detail)
		{   
			this.FileData = FileData;
			this.FileDetail = Detail ;
			// The template is looked up under the application base directory, not the current
			// directory.
			this.SourceFile = String.Format("{0}/{1}",System.AppDomain.CurrentDomain.BaseDirectory,"/Reports/template/Template.xls") ;

			this.DestFile = DestFile;

			// Case-insensitive: "out.XLS" is kept, "out" becomes "out.xls".
			if(!this.DestFile.ToLower().EndsWith(".xls"))
			{
				this.DestFile += ".xls" ;
			}

			return CreateExcel();
		}
		//--------------------------------------- Constructor -------------------------------//

		public AllReportExporting()
		{
			// Detail lines start at row 3 of each sheet and index links at row 3 of "Report
			// Index", merged over B to H.
			BStartRow = 3 ;
			BIndexRow = 3 ;

			BeginColumn 	= "B" ;
			EndColumn 		= "H" ;

			WorkReport		= "Report" ;
			WorkReportCell1	= "A1";
			// Template area A1:K16 of the "Report" sheet is what every table sheet starts from.
			WorkReportCell2	= "K16"; 

			ReportIndex 	= "Report Index" ;
		}
		//--------------------------------------- Abstract -------------------------------//
		protected override void Header(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			if(ExcelSheet!=null)
			{
				if(FileDetail != null)
				{
						//1.Machine
						string[,] DetailFormat = new string[8,1]; 
						// "computer", "date" and "detail:type" are used without a null check; the
						// other keys fall back to "-".
						DetailFormat[0,0] = "     Computer : "+FileDetail["computer"].ToString();	
						DetailFormat[1,0] = "     Date : "+FileDetail["date"].ToString();
						
						if(FileDetail["detail:status"] != null)
						{
							DetailFormat[2,0] = "     Status : " + FileDetail["detail:status"].ToString() ;
						}
						else
						{
							DetailFormat[2,0] = "     Status : -" ;
						}

						DetailFormat[3,0] = "     Type : "+FileDetail["detail:type"].ToString();
					
						if(FileDetail["detail:order"] != null)
						{
							DetailFormat[4,0] = "     Order by : " + FileDetail["detail:order"].ToString() ;
						}
						else
						{
							DetailFormat[4,0] = "     Order by : -" ;
						}

						if(FileDetail["detail:summary"] != null)
						{
							DetailFormat[5,0] = "     Summary by : "+FileDetail["detail:summary"].ToString() ;
						}
						else
						{
							DetailFormat[5,0] = "     Summary by : -";
						}

						string FormatDesc = "" ;
						if(FileDetail["detail:description"] != null)
						{
							FormatDesc = FileDetail["detail:description"].ToString() ;
						}

						string description = "-" ;
						string filter = "-";
						if(FormatDesc != "")//<desdata name="description">notepad</desdata><desdata name="filter"><filterdata name="StartUpName" operation="LIKE" value="Client"/></desdata>
						{
							// The stored description is a fragment with sibling root elements;
							// wrapping it gives LoadXml a single root.
							FormatDesc = string.Format("<description>{0}</description>",FormatDesc);

							System.Xml.XmlDocument FormatXml = new System.Xml.XmlDocument();
							FormatXml.LoadXml(FormatDesc);

							//--- description

							XmlNode XDescription = FormatXml.SelectSingleNode("/description/desdata[@name=\"description\"]");
							
							if(XDescription != null)
							{
								description = XDescription.InnerText ;
							}

							//--- Filter

							XmlNodeList XFilter = FormatXml.SelectNodes("/description/desdata[@name=\"filter\"]/filterdata");

							if(XFilter != null)
							{
								if(XFilter.Count>0)
								{
									// Any filter node replaces the "-" default with an empty
									// string so the entries can be joined with " | ".
									filter = "" ;
								}

								foreach(XmlNode XFilterItem in XFilter)
								{
									// Codes map to symbols; unknown codes such as LIKE print as
									// "=", so name StartUpName, operation LIKE, value Client gives
									// "StartUpName = Client".
									Hashtable tbOperate = new Hashtable();
									tbOperate.Add("EQ","=");
									tbOperate.Add("NEQ","<>");
									tbOperate.Add("M",">");
									tbOperate.Add("MEQ",">=");
									tbOperate.Add("L","<");
									tbOperate.Add("LEQ","<=");

									string operate = ((XmlNode)XFilterItem.Attributes["operation"]).InnerText;
									if(tbOperate[operate] != null)
									{
										operate = tbOperate[operate].ToString() ;
									}
									else
									{
										operate = "=" ;
									}

									// The name, operation and value attributes must all exist; a
									// missing one throws and ends the export.
									string FilterItem = String.Format("{0} {1} {2}",((XmlNode)XFilterItem.Attributes["name"]).InnerText,operate,((XmlNode)XFilterItem.Attributes["value"]).InnerText);

									if(filter != "")
									{
										filter += " | " ;
									}

									filter += FilterItem ;
								}
							}
						}

						DetailFormat[6,0] = "     Filter by : "+ filter ;
						DetailFormat[7,0] = "     Description : "+description;

						Excel.Range ExcelRange;

						string Cell1;
						string Cell2;

						Cell1 = BeginColumn+StartRow;
						Cell2 = BeginColumn+(StartRow+DetailFormat.Length-1);

						// Length is 8, so with StartRow 3 this inserts and merges B3:H3 through
						// B9:H9, seven rows, pushing template content down; the old row 3 ends at
						// row 10 and receives the eighth line.
						for(int i=StartRow;i<StartRow+DetailFormat.Length-1;i++)
						{
							InsertCell(BeginColumn+i,EndColumn+i,ExcelSheet,0);
						}

						ExcelRange=ExcelSheet.get_Range(Cell1,Cell2);
						// B3:B10 gets the eight lines; the merged B..H rows let each line run
						// across the width.
						ExcelRange.Value2 = DetailFormat ;
						ExcelRange.EntireRow.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;  

						// With StartRow 3: 3+8+2 = 13, leaving rows 11 and 12 empty before the
						// table.
						NowRow = StartRow + DetailFormat.Length + 2;
				}
				
				// Set even when FileDetail is null, in which case the table starts at StartRow.
				StartTableRow = NowRow ;
			}
		}

		protected override void Body(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			if(Table!=null && ExcelSheet != null)
			{
				string BeginCell = BeginColumn;
				string LastCell = "";

				// A table named "Summary" writes all columns from B; other tables use the
				// machine/category layout.
				if(Table.TableName == "Summary")
				{
					CreateSummaryHeader(Table,ExcelSheet);
					CreateSummaryBody(Table,ExcelSheet) ;
					// E.g. 4 columns from B gives "E", covering B to E.
					LastCell = GetLastColumn(BeginCell,Table.Columns.Count,BeginCell.Length-1);
				}
				else
				{
					CreateColumnHeader(Table,ExcelSheet);
					CreateCategoryBody(Table,ExcelSheet) ;
					// MachineName plus data columns, without CountName: with 5 columns the grid
					// runs B to E.
					LastCell = GetLastColumn(BeginCell,Table.Columns.Count-1,BeginCell.Length-1);
				}	
				
				SetTableStyle(BeginCell,LastCell,ExcelSheet);
			}

			return ;
		}

		protected override void Buttom(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			return ;
		}
		//--------------------------------------- Report Format -------------------------------//
		private void CreateSummaryHeader(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			if(Table!=null && ExcelSheet != null)
			{
					Excel.Range ExcelRange;
					
					int NumColumn = Table.Columns.Count ;
					
					string BeginCell = BeginColumn;
					// Header width equals the column count, e.g. 3 columns give B to D.
					string LastCell = GetLastColumn(BeginCell,NumColumn,BeginCell.Length-1);

					string Cell1 = BeginCell+NowRow;
					string Cell2 = LastCell+NowRow;

					ExcelRange=ExcelSheet.get_Range(Cell1,Cell2);

					string [,] ColumnFormat = new string [1,NumColumn];

					for(int i=0;i<NumColumn;i++)
					{
						string ColumnName = Table.Columns[i].ColumnName ;
						ColumnFormat[0,i] = ColumnName ;
					}

					ExcelRange.Value2 = ColumnFormat ;

					NowRow++ ;
			}
		}

		private void CreateColumnHeader(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			if(Table!=null && ExcelSheet != null)
			{
				Excel.Range ExcelRange;

				int NumColumn = Table.Columns.Count ;

				// "Machine Name" spans two rows in the first column so the two header rows of the
				// category block sit beside it.
				ExcelRange=ExcelSheet.get_Range(BeginColumn+NowRow,BeginColumn+(NowRow+1));

				ExcelRange.Merge(Type.Missing);
				ExcelRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter ;
				ExcelRange.Value2 = "Machine Name";

				// Data columns start one column right of BeginColumn (C) and span NumColumn-2
				// columns, e.g. 5 columns give C to E.
				string BeginCellCategory = GetLastColumn(BeginColumn,2,BeginColumn.Length-1);
				string LastCellCategory = GetLastColumn(BeginCellCategory,NumColumn-2,BeginCellCategory.Length-1);

				string Cell1;
				string Cell2;

				Cell1 = BeginCellCategory+NowRow;
				Cell2 = LastCellCategory+NowRow;
				
				ExcelRange=ExcelSheet.get_Range(Cell1,Cell2);
				ExcelRange.Merge(Type.Missing);
				
				string[] Category = Table.TableName.Split('_') ;

				// The title is the part after the last underscore, e.g. "PC1_Services" gives
				// "Services".
				ExcelRange.Value2 = Category[Category.Length-1] ;
				ExcelRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft ;
				
				//Create Column Header

				NowRow++ ;
				
				Cell1 = BeginCellCategory+NowRow;
				Cell2 = LastCellCategory+NowRow;

				ExcelRange=ExcelSheet.get_Range(Cell1,Cell2);

				// The table must have both MachineName and CountName columns; otherwise j runs
				// past NumColumn-2 and the write throws.
				string [,] ColumnFormat = new string [1,NumColumn-2];

				int j = 0 ;

				for(int i=0;i<NumColumn;i++)
				{
					string ColumnName = Table.Columns[i].ColumnName ;

					if(ColumnName != "MachineName" && ColumnName != "CountName")
					{	
						string [] split = ColumnName.Split(':');

						// Three-part names such as "a:b:Name" show only "Name".
						if(split.Length == 3)
						{	
							ColumnName = split[2] ;
						}

						ColumnFormat[0,j++] = ColumnName ;	
					}
				}

				ExcelRange.Value2 = ColumnFormat ;

				NowRow++ ;
			}
		}

		private void CreateSummaryBody(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			if(Table!=null && ExcelSheet != null)
			{
				Excel.Range ExcelRange;
					
				int NumColumn = Table.Columns.Count ;

				string Cell1="" ;
				string Cell2="" ;

				string BeginCell = BeginColumn;
				string LastCell = GetLastColumn(BeginCell,NumColumn,BeginCell.Length-1);

				//read xml file
				XmlDocument Doc = new XmlDocument();
				// The raw XML is read again because values are fetched per element by encoded
				// name, not from the DataTable rows.
				Doc.XmlResolver = null;
				Doc.Load(FileData);

				//Node

				XmlNodeList TableNode = Doc.SelectNodes(String.Format("/Reports/{0}",Table.TableName));

				foreach(XmlNode Node in TableNode)
				{
					XmlDocument NodeRow = new XmlDocument();
					NodeRow.LoadXml(Node.OuterXml);
					
					string[,] AllTableRow = new string[1,NumColumn];

					int Nodei = 0;
					for(int i=0;i<NumColumn;i++)
					{
						string ColumnName = Table.Columns[i].ColumnName ;

						if(ColumnName.IndexOf(":")>0)
						{
							// Rebuilds the XML element name the data set used: invalid characters
							// become _xHHHH_ escapes, and the first character becomes "_x003" plus
							// itself plus "_", which matches only a leading digit; e.g. "1:Proc"
							// gives "_x0031__x003A_Proc".
							ColumnName = ColumnName.Replace(" ","_x0020_").Replace(":","_x003A_").Replace("[","_x005B_").Replace("]","_x005D_");
							ColumnName = "_x003"+ColumnName[0]+"_"+ColumnName.Substring(1,ColumnName.Length-1);
						}
						
						string ColumnData ="";
						try
						{
							// A missing element makes SelectSingleNode return null; the exception
							// is swallowed and the cell stays empty.
							ColumnData = NodeRow.SelectSingleNode(string.Format("/{0}/{1}",Table.TableName,ColumnName)).InnerText;
						}
						catch{
						}

						AllTableRow[0,Nodei++] = ColumnData ;
					}

					Cell1 = BeginCell+NowRow;
					Cell2 = LastCell+NowRow;

					ExcelRange=ExcelSheet.get_Range(Cell1,Cell2);
					ExcelRange.Value2 = AllTableRow ;
					
					NowRow++ ;
				}
			}
		}

		private void CreateCategoryBody(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			if(Table!=null && ExcelSheet != null)
			{
				Excel.Range ExcelRange;
					
				int NumColumn = Table.Columns.Count ;

				string Cell1="" ;
				string Cell2="" ;

				string BeginCellCategory = BeginColumn ;
				// Rows that start a machine group are written from B and include the machine name,
				// NumColumn-1 columns.
				string LastCellCategory = GetLastColumn(BeginCellCategory,NumColumn-1,BeginCellCategory.Length-1);
				
				// Rows without a group start go from C, NumColumn-2 columns, under the merged
				// machine cell.
				string BeginCellMachine = GetLastColumn(BeginColumn,2,BeginColumn.Length-1);
				string LastCellMachine = GetLastColumn(BeginCellMachine,NumColumn-2,BeginCellMachine.Length-1);
				
				//read xml
				XmlDocument Doc = new XmlDocument();
				Doc.XmlResolver = null;
				Doc.Load(FileData);

				// Node

				XmlNodeList TableNode = Doc.SelectNodes(String.Format("/Reports/{0}",Table.TableName));

				foreach(XmlNode Node in TableNode)
				{
					XmlDocument NodeRow = new XmlDocument();
					NodeRow.LoadXml(Node.OuterXml);
					
					string[,] RowCategory = new string[1,NumColumn-2];

					int Nodei = 0;
					int Count =0 ;

					try
					{
						// CountName is how many rows this machine spans; missing or non-numeric
						// gives 0.
						string StrCount = NodeRow.SelectSingleNode(string.Format("/{0}/{1}",Table.TableName,"CountName")).InnerText;
						Count = Convert.ToInt32(StrCount) ;
					}
					catch
					{
						Count = 0 ;
					}

					if(Count >= 1)
					{
						// Widened to hold the machine name as well.
						RowCategory = new string[1,NumColumn-1];

						if(Count > 1)
						{
							// E.g. NowRow 20 and CountName 3 merge B20:B22 so the name covers the
							// group.
							Count = Count - 1 ;

							Cell1 = BeginColumn+NowRow;
							Cell2 = BeginColumn+(NowRow+Count);
						
							ExcelRange =ExcelSheet.get_Range(Cell1,Cell2);
							ExcelRange.Merge(Type.Missing);
							
							ExcelRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter ;
						}
					}	

					for(int i=0;i<NumColumn;i++)
					{
						string ColumnName = Table.Columns[i].ColumnName ;

						if(ColumnName != "CountName")
						{
							// The machine name is included only on group-start rows; Count stays
							// non-zero there even after the decrement above.
							if(Count != 0 || ColumnName != "MachineName")
							{
								if(ColumnName.IndexOf(":")>0)
								{
									ColumnName = ColumnName.Replace(" ","_x0020_").Replace(":","_x003A_").Replace("[","_x005B_").Replace("]","_x005D_");
									ColumnName = "_x003"+ColumnName[0]+"_"+ColumnName.Substring(1,ColumnName.Length-1);
								}

								string ColumnData ="";
								
								try
								{
									ColumnData = NodeRow.SelectSingleNode(string.Format("/{0}/{1}",Table.TableName,ColumnName)).InnerText;
								}
								catch{
								}
						
								RowCategory[0,Nodei++] = ColumnData ;
							}
						}
					}

					// Continuation rows start at C, group-start rows at B, matching the array
					// widths built above.
					if(Count < 1)
					{
						Cell1 = BeginCellMachine+NowRow;
						Cell2 = LastCellMachine+NowRow;
					}
					else
					{
						Cell1 = BeginCellCategory+NowRow;
						Cell2 = LastCellCategory+NowRow;
					}

					ExcelRange=ExcelSheet.get_Range(Cell1,Cell2);
					ExcelRange.Value2 = RowCategory ;
					
					NowRow++ ;
				}
			}
		}
	}


	/// <summary>
	/// CompareReportExporting
	/// </summary>
	public class CompareReportExporting: ReportExcel,IExporterModule
	{
		//--------------------------------------- Property -------------------------------//
		public string ModuleName {  
			get {  
				return "ExcelCompareReport";  
			}  
		}  

		public string ModuleDesc {  
			get {  
				return "Compare Report"; 
			}  
		}

		public string ExportType()
		{
			return "Excel Files | *.xls" ;
		}

		public bool ExportReport(string FileData,string DestFile,Hashtable Detail)
		{   
			this.FileData = FileData;
			this.FileDetail = Detail ;
			this.SourceFile = String.Format("{0}/{1}",System.AppDomain.CurrentDomain.BaseDirectory,"/Reports/template/Template.xls") ;

			this.DestFile = DestFile;

			if(!this.DestFile.ToLower().EndsWith(".xls"))
			{
				this.DestFile += ".xls" ;
			}

			return CreateExcel();
		}
		//--------------------------------------- Constructor -------------------------------//

		public CompareReportExporting()
		{
			BStartRow = 3 ;
			BIndexRow = 3 ;

			BeginColumn 	= "B" ;
			EndColumn 		= "H" ;

			WorkReport		= "Report" ;
			WorkReportCell1	= "A1";
			WorkReportCell2	= "K16"; 

			ReportIndex 	= "Report Index" ;
		}
		//--------------------------------------- Abstract -------------------------------//
		protected override void Header(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			// Two lines: computer and description; FileDetail and its "computer" key are required
			// here.
			string[,] DetailFormat = new string[2,1]; 
			
			DetailFormat[0,0] = "     Computer : "+FileDetail["computer"].ToString();	

			string FormatDesc = "" ;
			if(FileDetail["detail:description"] != null)
			{
				FormatDesc = FileDetail["detail:description"].ToString() ;
			}

			string description = "-" ;
			
			if(FormatDesc != "")//<desdata name="description">notepad</desdata><desdata name="filter"><filterdata name="StartUpName" operation="LIKE" value="Client"/></desdata>
			{
				FormatDesc = string.Format("<description>{0}</description>",FormatDesc);

				System.Xml.XmlDocument FormatXml = new System.Xml.XmlDocument();
				FormatXml.LoadXml(FormatDesc);

				//--- description
		
				XmlNode XDescription = FormatXml.SelectSingleNode("/description/desdata[@name=\"description\"]");
						
				if(XDescription != null)
				{
					description = XDescription.InnerText ;
				}
			}

			DetailFormat[1,0] = "     Description : "+description;
			 
			Excel.Range ExcelRange;

			string Cell1;
			string Cell2;

			Cell1 = BeginColumn+StartRow;
			Cell2 = BeginColumn+(StartRow+DetailFormat.Length-1);

			// Length 2 inserts one merged row at StartRow; the lines go to B3:B4, and NowRow
			// becomes 3+2+2 = 7.
			for(int i=StartRow;i<StartRow+DetailFormat.Length-1;i++)
			{
				InsertCell(BeginColumn+i,EndColumn+i,ExcelSheet,0);
			}

			ExcelRange=ExcelSheet.get_Range(Cell1,Cell2);
			ExcelRange.Value2 = DetailFormat ;
			ExcelRange.EntireRow.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;  

			NowRow = StartRow + DetailFormat.Length + 2;

			StartTableRow = NowRow ;
		}

		protected override void Body(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			this.CreateColumn(Table,ExcelSheet);
			this.CreateData(Table,ExcelSheet);

			// GetLastColumn("B",4,0) gives "E": ID, Caption, Before and Now in B to E.
			string LastColumn = GetLastColumn(BeginColumn,4,BeginColumn.Length-1);
			SetTableStyle(BeginColumn,LastColumn,ExcelSheet);			
		}

		//--------------------------------------- Private -------------------------------//
		private void CreateColumn(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			if(Table != null && ExcelSheet != null)
			{
				Excel.Range ExcelRange;
			
				string Column = BeginColumn ;
			
				string FirstColumn  = Column ;
				string FirstCell1   = FirstColumn+NowRow;
				string FirstCell2   = FirstColumn+(NowRow+1)  ;

				ExcelRange = ExcelSheet.get_Range(FirstCell1,FirstCell2) ;
				ExcelRange.Merge(Type.Missing);
				ExcelRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter ;
				// ID and Caption each span both header rows; the Value title is merged over D:E on
				// the first row with Before and Now below it.
				ExcelRange.Value2 = "ID" ;

				string SecondColumn = GetLastColumn(Column,2,Column.Length-1) ;
				string SecondCell1   = SecondColumn+NowRow;
				string SecondCell2   = SecondColumn+(NowRow+1)   ;
				
				ExcelRange = ExcelSheet.get_Range(SecondCell1,SecondCell2) ;
				ExcelRange.Merge(Type.Missing);
				ExcelRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter ;
				ExcelRange.Value2 = "Caption" ;

				string ThirdColumn = GetLastColumn(SecondColumn,2,SecondColumn.Length-1);
				string LastColumn  = GetLastColumn(ThirdColumn,2,ThirdColumn.Length-1);
				string LastCell1 = ThirdColumn+NowRow;
				string LastCell2 = LastColumn+NowRow;
					
				ExcelRange=ExcelSheet.get_Range(LastCell1,LastCell2);
				ExcelRange.Merge(Type.Missing);
				
				ExcelRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft ;
				ExcelRange.Value2 = "Value" ;

				LastCell1 = ThirdColumn+(NowRow+1);
				LastCell2 = LastColumn+(NowRow+1);	
				ExcelRange=ExcelSheet.get_Range(LastCell1,LastCell2);
				ExcelRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft ;
				ExcelRange.Value2 = new string[1,2]{{"Before","Now"}} ; 


				// Two header rows written, so the data starts two rows down.
				NowRow+=2 ;
			}
		}

		private void CreateData(DataTable Table,Excel.Worksheet ExcelSheet)
		{
			if(Table != null && ExcelSheet != null)
			{
				const int num_column = 4 ;
				// Values go to C..E (caption, before, now); column B is kept for the merged DID
				// cells.
				string BeginOut = GetLastColumn(BeginColumn,2,BeginColumn.Length-1);
				string LastOut  = GetLastColumn(BeginOut,num_column-1,BeginOut.Length-1); ;

				int  BeforeOut = 0 ;
				int  OutNowRow = 0 ;

				for(int i=0;i<Table.Rows.Count;i++)
				{
					// Out
					DataRow Row = Table.Rows[i];
					// DID must be an integer string, or Convert throws and the export ends through
					// CreateExcel's catch.
					int NowOut  = Convert.ToInt32(Row["DID"].ToString()) ;

					// A group starts only when DID increases, so rows must come sorted by DID; a
					// smaller or equal DID joins the open group, and 0 never opens one.
					if(BeforeOut < NowOut)
					{
						if(BeforeOut !=0 )
						{
							// Closes the previous group, e.g. DIDs 1,1,2 from row 9: reaching row
							// 11 merges B9:B10 and writes 1.
							string OutStart  = BeginColumn + OutNowRow ;
							string OutEnd    = BeginColumn + (NowRow-1) ;

							Excel.Range ExcelRange=ExcelSheet.get_Range(OutStart,OutEnd);
							ExcelRange.Merge(Type.Missing);
							ExcelRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter ;
							ExcelRange.Value2 = BeforeOut ;
						}

						BeforeOut  = NowOut ;
						OutNowRow = NowRow ;
					}

					// Column
					string [,] ExcelColumn = new string[1,num_column-1];

					ExcelColumn[0,0] = Row["ColumnHeader"].ToString();

					// A database null is DBNull, not null, so this branch is taken; its ToString
					// is empty, matching the else.
					if(Row["BeforeData"] != null)
					{
						ExcelColumn[0,1] = Row["BeforeData"].ToString();
					}
					else
					{
						ExcelColumn[0,1] ="" ;
					}

					if(Row["NowData"] != null)
					{
						ExcelColumn[0,2] = Row["NowData"].ToString();
					}
					else
					{
						ExcelColumn[0,2] = "" ;
					}

					string SubStart  = BeginOut + NowRow;
					string SubEnd    = LastOut  + NowRow ;

					Excel.Range SubExcelRange = ExcelSheet.get_Range(SubStart,SubEnd);
					SubExcelRange.Value2 = ExcelColumn ;
					
					NowRow++ ;

				}
	
				// Closes the last open group, which the loop never reaches, e.g. B11:B11 with 2.
				if(BeforeOut !=0 )
				{
					string OutStart  = BeginColumn + OutNowRow ;
					string OutEnd    = BeginColumn + (NowRow-1) ;

					Excel.Range ExcelRange = ExcelSheet.get_Range(OutStart,OutEnd);
					ExcelRange.Merge(Type.Missing);
					ExcelRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter ;
					ExcelRange.Value2 = BeforeOut ;
				}
			}
		}

		/// <summary>
		/// No footer for this report.
		/// </summary>
		protected override void Buttom(DataTable Table,Excel.Worksheet ExcelSheet)
		{
		}
		
	}

}
