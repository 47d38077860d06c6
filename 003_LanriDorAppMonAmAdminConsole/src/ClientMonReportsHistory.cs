using System;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The History view (service ClientMonSvr). For now only what the factory uses.
	/// </summary>
	public class ClientMonReportsHistory : CAmConsoleView
	{
		public ClientMonReportsHistory()
		{
		}
	}
}
