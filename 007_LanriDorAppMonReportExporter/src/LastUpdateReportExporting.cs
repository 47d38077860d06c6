/*
 * Exports a last-update report to an .xls file using the workflow inherited from ReportExcel.
 * ExportReport stores its inputs on the base object and then calls CreateExcel, while Header, Body
 * and Buttom override base-class steps to supply the sheet content. Header writes an eight-line
 * caption built from the detail hashtable. Body writes a four-column ID/Computer/State/Last Update
 * table and styles it. NowRow is the shared row cursor: Header sets it below the caption, and
 * CreateColumn and CreateData advance it by one for each row they write.
 */
using System;
using System.Data;
using System.Xml;
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// LastUpdateReportExporting 的摘要描述。
	/// </summary>
	public class LastUpdateReportExporting : ReportExcel ,IExporterModule
	{
			
		#region IExporterModule 成員

		public string ModuleName
		{
			get	{		return "ExcelLastUpdateReport";}
		}

		public string ModuleDesc
		{
			get	{		return "Last Update Report";}
		}

		public string ExportType()
		{
			return "Excel Files | *.xls";
		}

		public bool ExportReport(string FileData, string DestFile, Hashtable Detail)
		{
			// CreateExcel takes no arguments, so the input text, detail table, template path and
			// destination are handed over through these inherited fields before it is called.
			this.FileData = FileData;
			this.FileDetail = Detail;
			// The template is looked up under the application's base directory, not the current
			// working directory.
			this.SourceFile = string.Format("{0}/{1}",AppDomain.CurrentDomain.BaseDirectory, "/Reports/template/Template.xls");
			// Example for the check below: "report" becomes "report.xls", while "REPORT.XLS" is
			// kept as is, because the name is lowercased before the test.
			this.DestFile = DestFile;

			//判斷是否已選擇.XLS檔
			if(!this.DestFile.ToLower().EndsWith(".xls")) 
				this.DestFile += ".xls";
			return CreateExcel();
		}

		#endregion
		/// <summary>
		/// Fixes the layout used by the base class: tables start in column B, inserted caption rows
		/// span B to H, and the base row index starts at row 3.
		/// </summary>
		public LastUpdateReportExporting()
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
		
		/// <summary>
		/// The keys computer, date and detail:type must be present in FileDetail, because a missing
		/// key gives null and ToString then throws. Status, order and summary fall back to "-".
		/// </summary>
		override protected void Header(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
			string[,] strCaption = new string[8,1];
			strCaption[0,0] = "     Computer : " + this.FileDetail["computer"].ToString();
			strCaption[1,0] = "     Date : " + this.FileDetail["date"].ToString();
			if(this.FileDetail["detail:status"] != null) 
				strCaption[2,0] = "     Status : " + this.FileDetail["detail:status"].ToString();
			else 
				strCaption[2,0] = "     Status : -";
			strCaption[3,0] = "     Type : " + this.FileDetail["detail:type"].ToString();
			if(this.FileDetail["detail:order"] != null) 
				strCaption[4,0] = "     Order by : " + this.FileDetail["detail:order"].ToString();
			else 
				strCaption[4,0] = "     Order by : -";
			if(this.FileDetail["detail:summary"] != null) 
				strCaption[5,0] = "     Summary by : " + this.FileDetail["detail:summary"].ToString();
			else 
				strCaption[5,0] = "     Summary by : -";


			string Summary = "";
			if(this.FileDetail["detail:description"] != null) 
				Summary = this.FileDetail["detail:description"].ToString();
			string Description = "-";
			string Filter = "-";
			if (Summary!="") 
			{	
				// Wrapping the value in one <description> root lets several sibling desdata
				// elements load as a single XML document. Markup that is still not well formed
				// makes LoadXml throw out of Header.
				Summary = string.Format("<description>{0}</description>" , Summary);
				XmlDocument Doc = new XmlDocument();
				Doc.LoadXml(Summary);
				XmlNode NodeDescription = Doc.SelectSingleNode(@"/description/desdata[@name=""description""]");
				if(NodeDescription !=null) Description = NodeDescription.InnerText;
				XmlNodeList Nodefilter = Doc.SelectNodes(@"/description/desdata[@name=""filter""]/filterdata");
				// SelectNodes returns an empty list rather than null when nothing matches, so
				// Filter stays "-" unless at least one filterdata node exists.
				if(Nodefilter !=null) 
				{
					if (Nodefilter.Count>0) Filter ="";
					foreach(XmlNode FitNode in Nodefilter) 
					{
						Hashtable FilterOperationList = new Hashtable();
						FilterOperationList.Add("EQ","=");
						FilterOperationList.Add("NEQ","<>");
						FilterOperationList.Add("M",">");
						FilterOperationList.Add("MEQ",">=");
						FilterOperationList.Add("L","<");
						FilterOperationList.Add("LEQ","<=");
						// Operation codes map to comparison signs, and any unknown code shows as
						// "=". For example, name CPU, operation M and value 80 give "CPU > 80",
						// and a second filter is appended as " | Mem <= 50".
						string FilterOperation = FitNode.Attributes["operation"].InnerText;
						if (FilterOperationList[FilterOperation]!=null)
							FilterOperation=FilterOperationList[FilterOperation].ToString();
						else
							FilterOperation="=";
						string FilterText = string.Format("{0} {1} {2}", FitNode.Attributes["name"].InnerText, FilterOperation, FitNode.Attributes["value"].InnerText);
						if (Filter!="") Filter+=" | ";
						Filter+=FilterText;
					} //foreach
				}
			} //if
			strCaption[6,0] = "     Filter by : " + Filter;
			strCaption[7,0] = "     Description : " + Description;

			// strCaption.Length counts all 8 elements of the 8×1 array, so with StartRow 3 the
			// caption fills B3:B10 in a single Value2 assignment.
			string BeginCell = this.BeginColumn + this.StartRow.ToString();
			string EndCell = this.BeginColumn + (this.StartRow+ strCaption.Length-1).ToString();
			for(int Index=this.StartRow; Index<this.StartRow+ strCaption.Length-1; Index++) 
			{
				this.InsertCell(this.BeginColumn + Index.ToString(), this.EndColumn + Index.ToString(), ExcelSheet ,0);
			}
			Excel.Range mrgExcel = ExcelSheet.get_Range(BeginCell, EndCell);
			mrgExcel.Value2 = strCaption;
			mrgExcel.EntireRow.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
			// Leaves two blank rows below the caption: with StartRow 3 the table title goes to row
			// 13. StartTableRow keeps that row while NowRow moves on.
			this.NowRow = (this.StartRow+ strCaption.Length)+2;
			this.StartTableRow = this.NowRow;
		}
		
		override protected void Body(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
			// CreateColumn must run before CreateData because both write at NowRow and advance it.
			// The last column for styling is computed with the same count of 4 that is used to
			// build the table.
			CreateColumn(Table,ExcelSheet);
			CreateData(Table,ExcelSheet);
			string LastColumn = this.GetLastColumn(this.BeginColumn,4,this.BeginColumn.Length-1);
			this.SetTableStyle(this.BeginColumn ,LastColumn ,ExcelSheet);
		}


		//create title./////////////////////////////////////////
		private void CreateColumn(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
			// With a null table or sheet nothing is written and NowRow does not move.
			if(Table !=null && ExcelSheet !=null) 
			{
				Excel.Range range ;
				int ColmnCount = 4;
				string BColumn=this.BeginColumn;

				string ENdColumn = GetLastColumn(BColumn ,ColmnCount ,BColumn.Length-1);


				string Beginkey = BColumn + NowRow.ToString();
				string Endkey = ENdColumn + NowRow.ToString();
				range = ExcelSheet.get_Range(Beginkey, Endkey);
				// The title row is merged across the four table columns and centred, and the
				// header row goes on the next row. NowRow ends one row past the header, where the
				// data starts.
				range.Merge(System.Reflection.Missing.Value );
				range.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
				range.Value2 = Table.TableName;

				//local table header 									
				NowRow++;
				Beginkey = BColumn + NowRow.ToString();
				Endkey = ENdColumn + NowRow.ToString();
				range = ExcelSheet.get_Range(Beginkey, Endkey);
				
				string[,] strTaskHeader = new string[1,ColmnCount];
				strTaskHeader[0,0] = "ID";
				strTaskHeader[0,1] = "Computer";
				strTaskHeader[0,2] = "State";
				strTaskHeader[0,3] = "Last Update";
				range.Value2 = strTaskHeader;
				NowRow++;
			}
		}


		//create data./////////////////////////////////////////
		private void CreateData(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
			if(Table !=null && ExcelSheet !=null)
			{
				int ColmnCount = 4;
				string BColumn=this.BeginColumn;

				string ENdColumn = GetLastColumn(BColumn ,ColmnCount ,BColumn.Length-1);
				// Each DataRow fills one sheet row, and an empty table writes nothing. ID is the
				// row's 1-based position, not a data column. Each row must have MachineName, State
				// and LastUpdate columns, or the DataRow indexer throws.
				for (int i=0 ; i < Table.Rows.Count ; i++)
				{
					DataRow row = Table.Rows[i];
					string[,] strTaskData = new string[1,ColmnCount];
					strTaskData[0,0] = Convert.ToString(i + 1);
					strTaskData[0,1] = row["MachineName"].ToString();
					strTaskData[0,2] = row["State"].ToString();
					strTaskData[0,3] = row["LastUpdate"].ToString();
					string Excelkey = BColumn + NowRow.ToString();
					string ExcelEndkey = ENdColumn + NowRow.ToString();
					Excel.Range range = ExcelSheet.get_Range(Excelkey , ExcelEndkey); 
					range.Value2 = strTaskData;
					NowRow++;
				}
			}
		}

		/// <summary>
		/// No footer is written for this report.
		/// </summary>
		override protected void Buttom(DataTable Table ,Excel.Worksheet ExcelSheet) 
		{
		}
	}//LastUpdateReportExporting
}
