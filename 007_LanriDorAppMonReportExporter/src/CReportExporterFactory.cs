/*
 * Picks the Excel exporter module for a report name and checks whether Excel can be started.
 * GetFactoryType opens and closes an AllReportExporting session and returns "Excel" only when
 * OpenExcel reports success. It returns an empty string otherwise, and also when anything in that
 * sequence throws. GetModuleNameList lists the four names that CreateInstance accepts.
 */
using Microsoft.Win32;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// Summary description for CReportExporterFactory.
	/// </summary>
	public class CReportExporterFactory : IExporterFactory
	{
		#region IExporterFactory 成員

		public string GetFactoryType
		{
			get
			{
				string GetOfficeType="";
				try 
				{
					AllReportExporting _Excel=new AllReportExporting();
					if (_Excel.OpenExcel(false)==true)
					{
						GetOfficeType="Excel";
					}
					_Excel.CloseExcel();
				}
				catch
				{

				}
				return GetOfficeType;
			}
		}

		public string GetModuleNameList()
		{
			return "<modules assembly='ExcelExporter'>" +
				"<module name='AllComReport'/>" +
				"<module name='SingleComReport'/>" +
				"<module name='CompareReport'/>" +
				"<module name='LastUpdateReport'/>" +
				"</modules>";
		}

		public IExporterModule CreateInstance(string Name)
		{
			if("AllComReport" == Name) 
			{
				return new AllReportExporting();
			}
			if("SingleComReport" == Name) 
			{
				return new SingleReportExporting();
			}
			if("LastUpdateReport" == Name) 
			{
				return new LastUpdateReportExporting();
			}
			if("CompareReport" == Name) 
			{
				return new CompareReportExporting();
			}

			// Names are matched exactly and case-sensitively, so any other name, including null,
			// yields null.
			return null;
		}

		#endregion
	}//CReportExporterFactory(class)

}//Namespace
