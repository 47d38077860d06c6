/*
 * Exports the compare report as four-column CSV. A short information block gives the computer and
 * the description, then one numbered line per row shows a caption with its before and now values.
 * CreateCSV in the base class calls Header and then Body for each table.
 */
using System.Xml;
using System.Data;
using System.Collections;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// Module for Exporting Compare Report.
	/// </summary>
	public class CompareReportExporting : CSVManagement , IExporterModule
	{
		#region IModule 
		public string ModuleName
		{
			get
			{
				return "CSVCompareReport";
			}
		}

		public string ModuleDesc
		{
			get
			{
				return "Compare Report";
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
		#endregion

		public CompareReportExporting()
		{
			InfoColumn  = "";
			DataColumn  = "";
			ReportData  = new ArrayList();
			ReportInfo  = new ArrayList();
		}

		protected override void Header(DataTable Table)
		{
			// The second cell is never set, so it prints empty between the name and caption cells.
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
			

			Header[2] ="Description";
			string Description = "";
			if(FileDetail["detail:description"] != null)
			{
				Description = FileDetail["detail:description"].ToString();
			}
		
			string ValueDescription = "-";
			if(Description !="")
			{
				// Only the desdata element named description is read; when present, its text
				// replaces "-".
				Description = string.Format("<description>{0}</description>",Description);
				XmlDocument ds = new XmlDocument();
				ds.LoadXml(Description);

				XmlNode dataNode = ds.SelectSingleNode("/description/desdata[@name=\"description\"]");
				if(dataNode != null)
				{
					ValueDescription = dataNode.InnerText;
				}
			}
			Header[3] = ValueDescription;
			ReportInfo.Add(FormatRow(Header));
		}

		protected override void Body(DataTable Table)
		{
			DataColumn = FormatRow("ID","Caption","Before","Now");

			if(null == Table)
				return;


			// Any error, such as a missing column, stops the loop and keeps the lines built so
			// far.
			try
			{
				int RowNo=0;
				ReportData  = new ArrayList();
				foreach(DataRow row in Table.Rows)
				{
					RowNo++;
					string[] Data;
					// Only the first four of the seven cells are filled and printed. RowNo numbers
					// the lines from 1 in table order.
					Data = new string[7];

					Data[0] = RowNo.ToString();
					Data[1] = row["ColumnHeader"].ToString();
					// A DBNull value becomes an empty string through ToString.
					if(row["BeforeData"] != null)
					{
						Data[2] = row["BeforeData"].ToString();
					}
					else
					{
						Data[2] = "";
					}
					if(row["NowData"] != null)
					{
						Data[3] = row["NowData"].ToString();
					}
					else
					{
						Data[3] = "";
					}

					ReportData.Add(FormatRow(Data));
				}
			}
			catch{}
		}
	}
}
