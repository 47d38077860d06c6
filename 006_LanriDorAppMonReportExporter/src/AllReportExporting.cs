/*
 * Exports a saved report as CSV files, one per table, in the all-computers layout. ExportReport
 * stores the source path, destination folder and detail table in base-class fields, then runs
 * CreateCSV, which calls Header and then Body for each table before writing it. Header sizes
 * RowPattern to the table and fills the information block from the detail entries and the
 * description XML. Body rereads the source file and pulls each record's cells by element name.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// Module for Exporting All Computers Report.
	/// </summary>
	public class AllReportExporting : CSVManagement ,IExporterModule
	{
		public string ModuleName
		{
			get
			{
				return "CSVAllReport";
			}
		}

		public string ModuleDesc
		{
			get
			{
				return "All Computers Report";
			}
		}

		public string ExportType()
		{
			return "";
		}

		/// <summary>
		/// The fields must be set before CreateCSV runs, because Header reads FileDetail and both
		/// body builders reload FileData for every table.
		/// </summary>
		public bool ExportReport(string FileData ,string DestFile ,Hashtable Detail)
		{
			this.FileData = FileData;
			this.FileDetail = Detail;
			this.DestFile = DestFile;

			return CreateCSV();

		}

		public AllReportExporting()
		{
			InfoColumn  = "";
			DataColumn  = "";
			ReportData  = new ArrayList();
			ReportInfo  = new ArrayList();

		}

		/// <summary>
		/// Returns the number of cells per line and sets a matching RowPattern. The Summary table
		/// always gets two cells. Other tables get one fewer cell than they have columns, to match
		/// the CountName column that the category body drops. Example: five columns give a count of
		/// 4 and the pattern "{0},{1},{2},{3}". A null table returns 0 and leaves RowPattern
		/// unchanged.
		/// </summary>
		private int CreateRowPattern(DataTable Table)
		{
			int count = 0;
			if(null == Table)
				return count;

			if (Table.TableName == "Summary")
			{
				RowPattern = "{0},{1}";
				count = 2;
			}
			else{
				count = Table.Columns.Count-1;
				RowPattern = "";
				for(int i=0;i<count;i++)
				{
					RowPattern += "{" + i + "}";
					if(i<count-1)
						RowPattern +=",";
				}
			}
			return count;
		}

		protected override void Header(DataTable Table)
		{
			if(null == Table)
				return;

			int columnCount = CreateRowPattern(Table);
			ReportInfo  = new ArrayList();
			string[] Header;
			
			// Name goes in the first cell and caption and value in the last two; cells in between
			// stay null and print empty. In the two-cell Summary pattern, index 0 and
			// columnCount-2 are the same cell, so the caption replaces the name.
			Header = new string[columnCount];
			Header[0] = "Name";
			Header[columnCount-2] ="Caption";
			Header[columnCount-1] ="Value";
			InfoColumn = FormatRow(Header);

			//File Header
			Header[0] = "Report Information";
			Header[columnCount-2] ="Computer";
			Header[columnCount-1] = FileDetail["computer"].ToString();
			ReportInfo.Add(FormatRow(Header));
			
			Header[columnCount-2] ="Date";
			Header[columnCount-1] = FileDetail["date"].ToString();
			ReportInfo.Add(FormatRow(Header));

			Header[columnCount-2] ="Status";
			if(FileDetail["detail:status"] != null)
			{
				Header[columnCount-1] = (FileDetail["detail:status"].ToString()).Replace(","," ");
			}
			else
			{
				Header[columnCount-1] = "-";
			}
			ReportInfo.Add(FormatRow(Header));

			Header[columnCount-2] ="Type";
			if(FileDetail["detail:type"] != null)
			{
				Header[columnCount-1] = FileDetail["detail:type"].ToString();
			}
			else
			{
				Header[columnCount-1] = "-";
			}
			ReportInfo.Add(FormatRow(Header));

			Header[columnCount-2] ="Order by";
			if(FileDetail["detail:order"] != null)
			{
				Header[columnCount-1] = FileDetail["detail:order"].ToString();
			}
			else
			{
				Header[columnCount-1] = "-";
			}
			ReportInfo.Add(FormatRow(Header));

			Header[columnCount-2] ="Summary by";
			if(FileDetail["detail:summary"] != null)
			{
				Header[columnCount-1] = FileDetail["detail:summary"].ToString();
			}
			else
			{
				Header[columnCount-1] = "-";
			}
			ReportInfo.Add(FormatRow(Header));

			string Description = "";
			if(FileDetail["detail:description"] != null)
			{
				Description = FileDetail["detail:description"].ToString();
			}
		
			string ValueDescription = "-";
			string Filterby  ="-";
			// The stored description is a fragment of desdata elements, so it is wrapped in one
			// root before parsing. The value stays "-" when the description is empty or has no
			// matching element.
			if(Description !="")
			{
				Description = string.Format("<description>{0}</description>",Description);
				XmlDocument ds = new XmlDocument();
				ds.LoadXml(Description);

				XmlNode dataNode = ds.SelectSingleNode("/description/desdata[@name=\"description\"]");
				if(dataNode != null)
				{
					ValueDescription = dataNode.InnerText;
				}
				
				
				// Each filterdata element becomes "name op value", with its operation code mapped
				// to a symbol; an unknown code shows as "=". Conditions are joined with " | ": CPU
				// with MEQ and 2, then OS with EQ and XP, gives "CPU >= 2 | OS = XP".
				XmlNodeList FList = ds.SelectNodes("/description/desdata[@name=\"filter\"]/filterdata");
				if(FList != null)
				{
					if(FList.Count>0)
					{
						Filterby = "";
					}

					Hashtable OpDef;
					string Operation;
					string FilterData;

					foreach(XmlNode FNode in FList)
					{
						OpDef = new Hashtable();
						OpDef.Add("EQ" , "=");
						OpDef.Add("NEQ" , "<>");
						OpDef.Add("M" , ">");
						OpDef.Add("MEQ" , ">=");
						OpDef.Add("L" , "<");
						OpDef.Add("LEQ" , "<=");

						Operation = FNode.Attributes["operation"].InnerText;
						if(OpDef[Operation] != null)
						{
							Operation = OpDef[Operation].ToString();
						}
						else
						{
							Operation = "=";
						}
						FilterData = string.Format("{0} {1} {2}",FNode.Attributes["name"].InnerText,Operation,FNode.Attributes["value"].InnerText);
						if(Filterby != "")
						{
							Filterby += " | ";
						}
						Filterby += FilterData;
					}
				}
			}
			Header[columnCount-2] = "Filter by";
			Header[columnCount-1] = Filterby;
			ReportInfo.Add(FormatRow(Header));

			Header[columnCount-2] = "Description";
			Header[columnCount-1] = ValueDescription;
			ReportInfo.Add(FormatRow(Header));
		}

		/// <summary>
		/// The table named Summary keeps all its columns; any other table is built as a category
		/// table that drops its CountName column.
		/// </summary>
		protected override void Body(DataTable Table)
		{
			if(null != Table)
			{
				if(Table.TableName == "Summary")
				{
					CreateSummaryBody(Table);
				}
				else
				{
					CreateCategoryBody(Table);
				}
			}
		}

		private void CreateSummaryBody(DataTable Table)
		{
			if(null == Table)
				return;

			// Every column becomes a header and value cell, but the two-cell Summary pattern
			// prints only the first two, because string.Format ignores extra arguments.
			int columnCount = Table.Columns.Count;

			ReportData  = new ArrayList();

			try
			{
				//ReportData
				string[] Header = new string[columnCount];
				for(int i=0;i<columnCount;i++)
				{
					string ColumnName = Table.Columns[i].ColumnName;
					Header[i] = ColumnName;
				}
				DataColumn = FormatRow(Header);

				XmlDocument ds = new XmlDocument();
				ds.XmlResolver = null;
				ds.Load(FileData);
				XmlNodeList Nodes = ds.SelectNodes(string.Format("/Reports/{0}",Table.TableName));
				foreach(XmlNode Node in Nodes)
				{
					XmlDocument inn = new XmlDocument();
					// Each record is loaded into its own document, so the absolute path
					// /Table/Column selects only that record's child.
					inn.LoadXml(Node.OuterXml);
					
					string[] Data;
					Data = new string[columnCount];
					for(int i=0 ; i<columnCount; i++)
					{
						string ColumnName = Table.Columns[i].ColumnName;
						// A column name with a colon after its first character is escaped in the
						// XmlConvert _xHHHH_ form, and its first character is then written as
						// _x003N_, the escape for a leading digit. Example: "1:CPU Speed" becomes
						// "1_x003A_CPU_x0020_Speed" and then "_x0031__x003A_CPU_x0020_Speed".
						if(ColumnName.IndexOf(":") > 0)
						{
							ColumnName = ColumnName.Replace(" ","_x0020_").Replace(":","_x003A_").Replace("[","_x005B_").Replace("]","_x005D_");
							ColumnName = "_x003" + ColumnName[0] +"_" +  ColumnName.Substring(1,ColumnName.Length-1);
						}
						string ColumnData="";
						try
						{
							// If the record lacks this element, SelectSingleNode returns null; the
							// resulting exception is swallowed and the cell stays empty.
							ColumnData = inn.SelectSingleNode(string.Format("/{0}/{1}",Table.TableName,ColumnName)).InnerText;
						}
						catch{}
						Data[i] = ColumnData;
					}
					ReportData.Add(FormatRow(Data));
				}
			}
			catch
			{
				throw;
			}
		}
		private void CreateCategoryBody(DataTable Table)
		{
			if(null == Table)
				return;

			int columnCount = Table.Columns.Count;

			ReportData  = new ArrayList();

			try
			{
				//ReportData
				string[] Header = new string[columnCount-1];

				/*********************************
				 Create Table Header
				*********************************/
				int target=0;
				// Every column except CountName becomes a header cell. A name with three or more
				// colon parts keeps only the third, so "A:Hardware:CPU" becomes "CPU". The
				// columnCount-1 array fits every kept column when exactly one column is CountName.
				for(int i=0;i<columnCount;i++)
				{
					string ColumnName = Table.Columns[i].ColumnName;
					if(ColumnName != "CountName")
					{
						string[] CategoryHeader = ColumnName.Split(':');
						if(CategoryHeader.Length >=3)
							ColumnName = CategoryHeader[2];
						Header[target++] = ColumnName;
					}
				}
				DataColumn = FormatRow(Header);


				/*********************************
				 Create Table Body
				 differ from Not Category Report
				*********************************/
				XmlDocument ds = new XmlDocument();
				ds.XmlResolver = null;
				ds.Load(FileData);
				XmlNodeList Nodes = ds.SelectNodes(string.Format("/Reports/{0}",Table.TableName));
				foreach(XmlNode Node in Nodes)
				{
					XmlDocument inn = new XmlDocument();
					inn.LoadXml(Node.OuterXml);
					
					int count=0;
					string[] Data;
					Data = new string[columnCount-1];
					// Cells are filled in column order with CountName skipped, so each value lines
					// up with the header above. Names are escaped and missing elements left empty,
					// as in the summary body.
					for(int i=0 ; i<columnCount; i++)
					{
						string ColumnName = Table.Columns[i].ColumnName;
						if(ColumnName != "CountName")
						{
							if(ColumnName.IndexOf(":") > 0)
							{
								ColumnName = ColumnName.Replace(" ","_x0020_").Replace(":","_x003A_").Replace("[","_x005B_").Replace("]","_x005D_");
								ColumnName = "_x003" + ColumnName[0] +"_" +  ColumnName.Substring(1,ColumnName.Length-1);
							}
							string ColumnData="";
							try
							{
								ColumnData = inn.SelectSingleNode(string.Format("/{0}/{1}",Table.TableName,ColumnName)).InnerText;
							}
							catch{}
							Data[count++] = ColumnData;
						}
					}
					ReportData.Add(FormatRow(Data));
				}
			}
			catch
			{
				throw;
			}
		}
	}
}
