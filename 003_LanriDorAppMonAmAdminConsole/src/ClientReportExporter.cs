/*
 * Loads exporter modules from DLLs in the program folder and hands export requests to them by
 * module name. Reconnoiter has to run first. For each DLL whose name ends in Exporter.dll, it
 * creates a factory object, reads that factory's XML list of module names and creates each module.
 * It stores each module in ModTable under the module's own ModuleName and records the factory type
 * in FactoryList. ExportReport and ExportType look a module up in that table and return false or
 * an empty string when none is registered under the name.
 */
using System;
using System.Collections;
using System.IO;

using System.Xml;
using System.Runtime.Remoting;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class ClientReportExporter
	{
		/// <summary>
		/// Maps module name to module instance; only Reconnoiter fills it, under this table's
		/// SyncRoot lock.
		/// </summary>
		private Hashtable ModTable;
		public Hashtable FactoryList;
		public ClientReportExporter()
		{
			ModTable = new Hashtable();
			FactoryList = new Hashtable();
		}
		public bool ExportReport(string Type,string FileData,string DestFile,Hashtable Detail)
		{
			// The key is the module's ModuleName, not the factory type; a null Type throws from
			// the Hashtable indexer.
			IExporterModule exportermodule = (IExporterModule)ModTable[Type];
			if(exportermodule!=null)
			{
				return exportermodule.ExportReport(FileData,DestFile,Detail);
			}
			else
			{
				return false;
			}
		}
		public string ExportType(string Type)
		{
			IExporterModule exportermodule = (IExporterModule)ModTable[Type];
			if(exportermodule!=null)
			{
				return exportermodule.ExportType();
			}
			else
			{
				return "";
			}
		}
		/// <summary>
		/// Scans the program folder for files ending in Exporter.dll and registers every module
		/// each factory offers. A factory type seen again (a second run, or two DLLs reporting
		/// the same type) is registered once.
		/// </summary>
		public void Reconnoiter()
		{
			lock(ModTable.SyncRoot)
			{
				//load factory
				DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				FileInfo[] list = dir.GetFiles("*Exporter.dll");
				foreach(FileInfo file in list)
				{
					// If a DLL fails to load or lacks the factory class, the handle stays null and
					// the DLL is skipped.
					ObjectHandle exporterfactory = null;
					try
					{
						exporterfactory = Activator.CreateInstanceFrom(file.FullName,"LanriDor.AppMon.Report.Exporter.CReportExporterFactory");
					}
					catch{}
					if(exporterfactory!=null)
					{
						IExporterFactory ExporterFactoryInstance = (IExporterFactory)exporterfactory.Unwrap();
						string factoryType = ExporterFactoryInstance.GetFactoryType;
						if(factoryType!="")
						{
							FactoryList[factoryType] = factoryType;
							// A bad module list or a failing module stops this factory's loop, but
							// modules already added stay registered.
							try
							{
								System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
								doc.LoadXml(ExporterFactoryInstance.GetModuleNameList());
								XmlNodeList nodes = doc.SelectNodes("/modules/module");
								foreach(XmlNode node in nodes)
								{
									IExporterModule module = ExporterFactoryInstance.CreateInstance(node.Attributes["name"].InnerText);
									if(module!=null)
									{
										string TypeDescription = module.ModuleName;
										// The first module registered under a name wins; later
										// modules with the same ModuleName are dropped.
										if(ModTable[TypeDescription]==null)
										{
											ModTable.Add(TypeDescription,module);
										}
									}
								}
							}
							catch{}
						}
					}
				}
			}
		}
	}
}
