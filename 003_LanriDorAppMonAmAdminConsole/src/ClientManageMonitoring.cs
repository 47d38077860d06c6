using System;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The "Asset Changed Monitoring" dialog. For now only the members the other files use.
	/// </summary>
	public class ClientManageMonitoring : System.Windows.Forms.Form
	{
		public IAmQueryEngine QueryEngine;
		public string Server;
		public int Port;
		public string Service;

		public ClientManageMonitoring(ImageList images)
		{
		}
	}
}
