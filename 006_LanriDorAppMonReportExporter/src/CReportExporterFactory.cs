namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// Factory for the CSV report exporting modules.
	/// </summary>
	public class CReportExporterFactory :IExporterFactory
	{
        public string GetFactoryType
        {
            get
            {
                return "CSV";
            }
        }

		/// <returns>match to xmlschema "Excel.xsd"</returns>
		public string GetModuleNameList()
		{
			// These names must match those accepted by CreateInstance.
			return @"<modules assembly='ExcelExporter'><module name='AllComReport'/><module name='SingleComReport'/><module name='CompareReport'/><module name='LastUpdateReport'/></modules>";
		}

		/// <summary>
		/// Create module by module name
		/// </summary>
		public IExporterModule CreateInstance(string Name)
		{
			if("AllComReport" == Name)
			{
				return new AllReportExporting();
			}
			else if("SingleComReport" == Name)
			{
				return new SingleReportExporting();
			}
			else if("LastUpdateReport" == Name)
			{
				return new LastUpdateReportExporting();
			}
			else if("CompareReport" == Name)
			{
				return new CompareReportExporting();
			}
			// Unknown module names return null, so callers must check the result.
			return null;
		}
	}
}
