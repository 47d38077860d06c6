/*
 * Exports the single-computer report as seven-column CSV. An information block gives the computer,
 * date and description. Then each row becomes one line with parent and child category names, their
 * IDs, the item ID, a caption and the value.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// Module for Exporting Single Computer Report.
	/// </summary>
	public class SingleReportExporting : CSVManagement ,IExporterModule
	{
		#region IModule
		public string ModuleName
		{
			get
			{
				return "CSVSingleReport";
			}
		}

		public string ModuleDesc
		{
			get
			{
				return "Single Computer Report";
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

		public SingleReportExporting()
		{
			InfoColumn  = "";
			DataColumn  = "";
			ReportData  = new ArrayList();
			ReportInfo  = new ArrayList();
		}

		protected override void Header(DataTable Table)
		{
			// The information block uses cells 0, 5 and 6. Cells 1 to 4 stay null and print empty,
			// so caption and value line up with the last two data columns.
			RowPattern = "{0},{1},{2},{3},{4},{5},{6}";
			ReportInfo  = new ArrayList();
			string[] Header;
			
			Header = new string[7];
			Header[0] = "Name";
			Header[5] ="Caption";
			Header[6] ="Value";
			InfoColumn = FormatRow(Header);

			//File Header
			Header[0] = "Report Information";
			Header[5] ="Computer";
			Header[6] = FileDetail["computer"].ToString();
			ReportInfo.Add(FormatRow(Header));
			
			Header[5] ="Date";
			Header[6] = FileDetail["date"].ToString();
			ReportInfo.Add(FormatRow(Header));

			Header[5] ="Description";
			string Description = "";
			if(FileDetail["detail:description"] != null)
			{
				Description = FileDetail["detail:description"].ToString();
			}
		
			string ValueDescription = "-";
			if(Description !="")
			{
				// The description is wrapped in a root element before parsing. Without a desdata
				// element named description, the value stays "-".
				Description = string.Format("<description>{0}</description>",Description);
				XmlDocument ds = new XmlDocument();
				ds.LoadXml(Description);

				XmlNode dataNode = ds.SelectSingleNode("/description/desdata[@name=\"description\"]");
				if(dataNode != null)
				{
					ValueDescription = dataNode.InnerText;
				}
			}
			Header[6] = ValueDescription;
			ReportInfo.Add(FormatRow(Header));
		}

		protected override void Body(DataTable Table)
		{
			// Set before the null check, so the column line is written even when there is no
			// table.
			DataColumn = FormatRow("ParentCategory","Category","PCID","CID","DID","ColumnHeader","Data");

			if(null == Table)
				return;


			try
			{
				ReportData  = new ArrayList();
				foreach(DataRow row in Table.Rows)
				{
					string[] Data;
					Data = new string[7];

					// Column names containing a dot are read exactly as they stand in the
					// DataTable. Any missing column throws, and the empty catch keeps the lines
					// built so far.
					Data[0] = row["tb_ItemCategory_1.DisplayName"].ToString();
					Data[1] = row["tb_ItemCategory.DisplayName"].ToString();
					Data[2] = row["Parent_CID"].ToString();
					Data[3] = row["CID"].ToString();
					Data[4] = row["DID"].ToString();
					Data[5] = row["ColumnHeader"].ToString();
					if(row["Data"] != null)
					{
						Data[6] = row["Data"].ToString();
					}
					else
					{
						Data[6] = "";
					}
					
					ReportData.Add(FormatRow(Data));
				}
			}
			catch{}
		}
	}
}
