using System;
using System.Windows.Forms;

using LanriDor.AppMon.AmAdminConsole;
using LanriDor.AppMon.Stubs;

namespace LanriDor.AppMon.AdminConsole
{
	/// <summary>
	/// The console program's part, and no more: opens the Generate Report dialog of the views
	/// plug-in for the client names on the command line. Usage: ExportClientInfo.exe name...
	/// The query engine is the in-process server stand-in (stubs/AmServer).
	/// </summary>
	public class CExportClientInfoStart
	{
		/// <summary>The server functions queried for each client.</summary>
		public static readonly string[] Functions = { "get_client_record", "get_client_resources" };

		[STAThread]
		static void Main(string[] args)
		{
			CreateDialog(args).ShowDialog();
		}

		/// <summary>
		/// Creates the dialog for the clients and joins it to the query engine.
		/// </summary>
		public static CExportClientInfo CreateDialog(string[] clients)
		{
			CExportClientInfo dlg = new CExportClientInfo();
			dlg.QueryEngine = new CAmServerStub();
			dlg.Clients = clients;
			dlg.Server = "localhost";
			// The in-process stand-in takes no connection, so no port is chosen.
			dlg.Port = 0;
			dlg.Service = "ClientMonSvr";
			dlg.Functions = Functions;
			return dlg;
		}
	}
}
