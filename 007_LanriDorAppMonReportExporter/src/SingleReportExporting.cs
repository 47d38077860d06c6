/*
 * Exports a single-computer report to an .xls file using the same ReportExcel workflow as the
 * last-update exporter. Header writes a three-line caption with computer, date and description.
 * Body writes a three-column ID/Caption/Value table, grouping consecutive rows that share a DID
 * under one merged ID cell. NowRow is the running row cursor shared by Header, CreateColumn and
 * CreateData.
 */
using System;
using System.Data;
using System.Xml;
using Excel = Microsoft.Office.Interop.Excel;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// SingleReportExporting 的摘要描述。
	/// </summary>
	public class SingleReportExporting : ReportExcel,IExporterModule
	{
		#region IExporterModule 成員

		public string ModuleName
		{
			get	{		return "ExcelSingleReport";}
		}

		public string ModuleDesc
		{
			get	{		return "Single Computer Report";}
		}

		public string ExportType()
		{
			return "Excel Files | *.xls";
		}

		/// <summary>
		/// Same hand-over as the other exporters: fields are set for the argument-less CreateExcel,
		/// and a missing .xls ending is appended.
		/// </summary>
		public bool ExportReport(string FileData, string DestFile, System.Collections.Hashtable Detail)
		{
			this.FileData = FileData;
			this.FileDetail = Detail;
			this.SourceFile = string.Format("{0}/{1}",AppDomain.CurrentDomain.BaseDirectory, "/Reports/template/Template.xls");
			this.DestFile = DestFile;

			//判斷是否已選擇.XLS檔
			if(!this.DestFile.ToLower().EndsWith(".xls")) 
				this.DestFile += ".xls";
			return CreateExcel();
		}

		#endregion
		/// <summary>
		/// Same layout as the last-update exporter: tables start in column B, inserted rows span B
		/// to H, and the base row is 3.
		/// </summary>
		public SingleReportExporting()
		{
			this.BStartRow = 3;
			this.BIndexRow = BStartRow;

			this.BeginColumn = "B";
			this.EndColumn = "H";
			this.WorkReport = "Report";
			this.WorkReportCell1 = "A1";
			this.WorkReportCell2 = "K16";
			this.ReportIndex = "Report Index";
		}
		
		override protected void Header(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
			string[,] strCaption = new string[3,1];
			// Any failure here, such as a missing computer or date key or a description that is
			// not well-formed XML, is swallowed. Caption cells not yet filled stay null and are
			// written as empty cells.
			try 
			{
				strCaption[0,0] = "     Computer : " + this.FileDetail["computer"].ToString();
				strCaption[1,0] = "     Date : " + this.FileDetail["date"].ToString();
				string Summary = "";
				if(this.FileDetail["detail:description"] != null) 
					Summary = this.FileDetail["detail:description"].ToString();
				string Description = "-";
				if (Summary!="") 
				{	
					Summary = string.Format("<description>{0}</description>" , Summary);
					XmlDocument Doc = new XmlDocument();
					Doc.LoadXml(Summary);
					XmlNode NodeDescription = Doc.SelectSingleNode(@"/description/desdata[@name=""description""]");
					if(NodeDescription !=null) Description = NodeDescription.InnerText;
				} //if
				strCaption[2,0] = "     Description : " + Description;
			}
			catch {}

			// The 3×1 caption has Length 3, so with StartRow 3 it fills B3:B5. NowRow then becomes
			// 8, leaving two blank rows.
			string BeginCell = this.BeginColumn + this.StartRow.ToString();
			string EndCell = this.BeginColumn + (this.StartRow+ strCaption.Length-1).ToString();
			for(int Index=this.StartRow; Index<this.StartRow+ strCaption.Length-1; Index++) 
			{
				this.InsertCell(this.BeginColumn + Index.ToString(), this.EndColumn + Index.ToString(), ExcelSheet ,0);
			}
			Excel.Range mrgExcel = ExcelSheet.get_Range(BeginCell, EndCell);
			mrgExcel.Value2 = strCaption;
			mrgExcel.EntireRow.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
			this.NowRow = (this.StartRow+ strCaption.Length)+2;
			this.StartTableRow = this.NowRow;
		}
		
		override protected void Body(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
			CreateColumn(Table,ExcelSheet);
			CreateData(Table,ExcelSheet);
			string LastColumn = this.GetLastColumn(this.BeginColumn,3,this.BeginColumn.Length-1);
			this.SetTableStyle(this.BeginColumn ,LastColumn ,ExcelSheet);
		}


		//create title./////////////////////////////////////////
		private void CreateColumn(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
			if(Table !=null && ExcelSheet !=null) 
			{
				Excel.Range range ;
				int ColmnCount = 3;
				string BColumn=this.BeginColumn;

				string ENdColumn = GetLastColumn(BColumn ,ColmnCount ,BColumn.Length-1);


				string Beginkey = BColumn + NowRow.ToString();
				string Endkey = ENdColumn + NowRow.ToString();
				range = ExcelSheet.get_Range(Beginkey, Endkey);
				range.Merge(System.Reflection.Missing.Value );
				range.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
				// Colons in the table name become spaces, so "CPU:Usage" is shown as "CPU Usage".
				range.Value2 = Table.TableName.Replace(":"," ");

				//local table header 									
				NowRow++;
				Beginkey = BColumn + NowRow.ToString();
				Endkey = ENdColumn + NowRow.ToString();
				range = ExcelSheet.get_Range(Beginkey, Endkey);
				
				string[,] strTaskHeader = new string[1,ColmnCount];
				strTaskHeader[0,0] = "ID";
				strTaskHeader[0,1] = "Caption";
				strTaskHeader[0,2] = "Value";
				range.Value2 = strTaskHeader;
				NowRow++;
			}
		}


		//create data./////////////////////////////////////////
		private void CreateData(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
			// A row opens a new group only when its DID parses as an integer greater than the
			// current group's DID. That first row writes DID, ColumnHeader and Data from BColumn,
			// while every other row writes only ColumnHeader and Data, starting at CaptionBColumn.
			if(Table !=null && ExcelSheet !=null) 
			{
				string BColumn=this.BeginColumn;

				string ENdColumn = GetLastColumn(BColumn ,3 ,BColumn.Length-1);
				string CaptionBColumn=this.GetLastColumn(this.BeginColumn, 2 ,this.BeginColumn.Length-1);
				string CaptionEndColumn=this.GetLastColumn(CaptionBColumn, 2 ,CaptionBColumn.Length-1);

				// OldDID 0 means no group is open yet. A DID of 0 or below never opens one, and a
				// missing or non-numeric DID is swallowed and the row is treated as a
				// continuation.
				int OldDID = 0;
				int StartUnionRow = NowRow;
				for (int i=0 ; i < Table.Rows.Count ; i++)
				{
					DataRow row = Table.Rows[i];
					bool DIDCreate=true;
					string DID="0";
					try
					{
						DID=row["DID"].ToString();
						int NowDID=Convert.ToInt32(DID);
						if (NowDID > OldDID) 
						{
							// Opening a group closes the previous one by merging its column B
							// cells vertically. For example, with DIDs 1, 1, 2 starting at row 10,
							// B10:B11 is merged when the row with DID 2 arrives.
							if (OldDID !=0) 
							{
								Excel.Range range2 = ((Excel.Worksheet)ExcelSheet).get_Range("B" + StartUnionRow ,"B"+ (NowRow-1));
								range2.Merge(System.Reflection.Missing.Value );
								range2.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
							}
							OldDID=NowDID;
							StartUnionRow = NowRow;
							DIDCreate=false;
						}
					}
					catch 
					{
					}


					string[,] strTaskData = new string[1,2];
					string Excelkey = "" ;
					string ExcelEndkey = "" ;
					// DIDCreate is false only for a group's first row, which is the only row that
					// shows the DID.
					if (DIDCreate==false) 
					{
						strTaskData = new string[1,3];
						strTaskData[0,0] = DID;
						strTaskData[0,1] = row["ColumnHeader"].ToString();
						strTaskData[0,2] = row["Data"].ToString();
						Excelkey = BColumn + NowRow.ToString();
						ExcelEndkey = ENdColumn + NowRow.ToString();
					}
					else 
					{
						strTaskData[0,0] = row["ColumnHeader"].ToString();
						strTaskData[0,1] = row["Data"].ToString();
						Excelkey = CaptionBColumn + NowRow.ToString();
						ExcelEndkey = CaptionEndColumn + NowRow.ToString();
					}
					Excel.Range range = ((Excel.Worksheet)ExcelSheet).get_Range(Excelkey , ExcelEndkey); 
					range.Value2 = strTaskData;
					NowRow++;
				} //for

				// Closes the last open group after the loop. In the example above, adding one more
				// row with DID 2 merges B12:B13. Merges always target column B, which matches the
				// BeginColumn set in the constructor.
				if (OldDID !=0) 
				{
					Excel.Range range2 = ((Excel.Worksheet)ExcelSheet).get_Range("B" + StartUnionRow ,"B"+ (NowRow-1));
					range2.Merge(System.Reflection.Missing.Value );
					range2.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
				}

			} //if
		} //function


		/// <summary>
		/// No footer is written for this report.
		/// </summary>
		override protected void Buttom(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
		}
	} //SingleReportExporting
}
