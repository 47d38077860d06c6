using System;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// Adds a software licence, or edits ESoftwareInfo when it is set; Yes = saved. For now only
	/// the members the other files use.
	/// </summary>
	public class CClientMonSoftwareManageLicense : System.Windows.Forms.Form
	{
		public IAmQueryEngine QueryEngine;
		public string Server;
		public int Port;
		public string Service;
		public Software_Information ESoftwareInfo;

		public CClientMonSoftwareManageLicense()
		{
		}
	}
}
