using System;
using System.Windows.Forms;
using System.Xml;

using LanriDor.AppMon.AmAdminConsole;
using LanriDor.AppMon.Stubs;

namespace LanriDor.AppMon.AdminConsole
{
	/// <summary>
	/// The console program's part, and no more: opens one view of the views plug-in.
	/// Usage: AdminConsole.exe ["view name" [server]]; the default view is the first of
	/// GetViewList, the default server localhost. The query engine is the in-process server
	/// stand-in (stubs/AmServer).
	/// </summary>
	public class CAdminConsole
	{
		[STAThread]
		static int Main(string[] args)
		{
			IAmConsoleViewFactory factory = new CAmConsoleViewFactory();

			XmlDocument views = new XmlDocument();
			views.LoadXml(factory.GetViewList());
			XmlNodeList list = views.SelectNodes("/views/view");

			string name = (args.Length > 0) ? args[0] : list[0].Attributes["name"].Value;
			string server = (args.Length > 1) ? args[1] : "localhost";

			XmlNode view = null;
			foreach(XmlNode node in list)
			{
				if(name == node.Attributes["name"].Value)
					view = node;
			}
			if(null == view)
			{
				Console.Error.WriteLine("Unknown view '{0}'. Views:", name);
				foreach(XmlNode node in list)
					Console.Error.WriteLine("  " + node.Attributes["name"].Value);
				return 1;
			}

			Application.Run(OpenView(factory, name, server, view.Attributes["service"].Value));
			return 0;
		}

		/// <summary>
		/// Creates the named view for a server and joins it to the query engine.
		/// </summary>
		public static CAmConsoleView OpenView(IAmConsoleViewFactory factory, string name, string server, string service)
		{
			CAmConsoleView form = factory.CreateView(name, server);
			form.QueryEngine = new CAmServerStub();
			form.Server = server;
			// The in-process stand-in takes no connection, so no port is chosen.
			form.Port = 0;
			form.Service = service;
			form.ViewName = name;
			return form;
		}
	}
}
