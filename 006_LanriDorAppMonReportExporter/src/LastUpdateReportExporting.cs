/*
 * Exports the last-update report as four-column CSV, with one line per row giving the computer,
 * AID, state and last update time. Header fills the information block from the detail table. The
 * computer and date entries are required; status, type, order and summary fall back to "-". The
 * description XML supplies the description text and a filter summary. The base CreateCSV calls
 * Header and then Body for each table.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// Module for Exporting Last Update Report.
	/// </summary>
	public class LastUpdateReportExporting : CSVManagement ,IExporterModule
	{
		public string ModuleName
		{
			get
			{
				return "CSVLastUpdateReport";
			}
		}

		public string ModuleDesc
		{
			get
			{
				return "Last Update Report";
			}
		}

		public string ExportType()
		{
			return "";
		}

		public bool ExportReport(string FileData ,string DestFile ,Hashtable Detail)
		{
			this.FileData = FileData;
			this.FileDetail = Detail;
			this.DestFile = DestFile;

			return CreateCSV();
		}

		public LastUpdateReportExporting()
		{
			InfoColumn  = "";
			DataColumn  = "";
			ReportData  = new ArrayList();
			ReportInfo  = new ArrayList();
		}

		protected override void Header(DataTable Table)
		{
			// The information block uses only the first, third and fourth cells, so the second
			// prints empty.
			RowPattern = "{0},{1},{2},{3}";
			ReportInfo  = new ArrayList();
			string[] Header;
			
			Header = new string[4];
			Header[0] = "Name";
			Header[2] ="Caption";
			Header[3] ="Value";
			InfoColumn = FormatRow(Header);

			//File Header
			Header[0] = "Report Information";
			Header[2] ="Computer";
			Header[3] = FileDetail["computer"].ToString();
			ReportInfo.Add(FormatRow(Header));
			
			Header[2] ="Date";
			Header[3] = FileDetail["date"].ToString();
			ReportInfo.Add(FormatRow(Header));

			Header[2] ="Status";
			if(FileDetail["detail:status"] != null)
			{
				Header[3] = FileDetail["detail:status"].ToString();
			}
			else
			{
				Header[3] = "-";
			}
			ReportInfo.Add(FormatRow(Header));

			Header[2] ="Type";
			if(FileDetail["detail:type"] != null)
			{
				Header[3] = FileDetail["detail:type"].ToString();
			}
			else
			{
				Header[3] = "-";
			}
			ReportInfo.Add(FormatRow(Header));

			Header[2] ="Order by";
			if(FileDetail["detail:order"] != null)
			{
				Header[3] = FileDetail["detail:order"].ToString();
			}
			else
			{
				Header[3] = "-";
			}
			ReportInfo.Add(FormatRow(Header));

			Header[2] ="Summary by";
			if(FileDetail["detail:summary"] != null)
			{
				Header[3] = FileDetail["detail:summary"].ToString();
			}
			else
			{
				Header[3] = "-";
			}
			ReportInfo.Add(FormatRow(Header));

			string Description = "";
			if(FileDetail["detail:description"] != null)
			{
				Description = FileDetail["detail:description"].ToString();
			}
		
			string ValueDescription = "-";
			string Filterby  ="-";
			// The description is wrapped in a root element so that a fragment with several desdata
			// siblings parses as one document.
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
				
				
				// Each filterdata element's operation code is mapped to a symbol, with unknown
				// codes shown as "=". Conditions are joined with " | ", so State with NEQ and
				// Running gives "State <> Running". The value stays "-" when there are no filter
				// elements.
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
			Header[2] = "Filter by";
			Header[3] = Filterby;
			ReportInfo.Add(FormatRow(Header));

			Header[2] = "Description";
			Header[3] = ValueDescription;
			ReportInfo.Add(FormatRow(Header));
		}

		protected override void Body(DataTable Table)
		{
			// The column line is set before the null check, so it is written even for a null
			// table.
			DataColumn = FormatRow("Computer","AID","State","LastUpdate");

            if (null == Table)
				return;

			//*************************
			// Create Table Body
			//*************************
			try
			{
				ReportData  = new ArrayList();
				// Each row must have MachineName, AID, State and LastUpdate columns. A missing
				// column throws, and the empty catch keeps the lines already built.
				foreach(DataRow row in Table.Rows)
				{
					string[] Data;
					Data = new string[4];

					Data[0] = row["MachineName"].ToString();
					Data[1] = row["AID"].ToString();
					Data[2] = row["State"].ToString();
					Data[3] = row["LastUpdate"].ToString();
					ReportData.Add(FormatRow(Data));
				}
			}
			catch{ }
		}
	}
}
