using System;
using System.Collections;

namespace LanriDor.AppMon
{
	/// <summary>
	/// A report exporting module of an exporter plug-in.
	/// </summary>
	public interface IExporterModule
	{
		string ModuleName { get; }
		string ModuleDesc { get; }
		string ExportType();
		bool ExportReport(string FileData, string DestFile, Hashtable Detail);
	}

	/// <summary>
	/// The factory an exporter plug-in (*Exporter.dll) offers.
	/// </summary>
	public interface IExporterFactory
	{
		string GetFactoryType { get; }
		string GetModuleNameList();
		IExporterModule CreateInstance(string Name);
	}
}
