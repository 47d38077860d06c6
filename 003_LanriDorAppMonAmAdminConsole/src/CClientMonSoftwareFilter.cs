using System;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The software "Exception List" dialog; Yes = changed. For now only the members the other
	/// files use.
	/// </summary>
	public class CClientMonSoftwareFilter : System.Windows.Forms.Form
	{
		public IAmQueryEngine QueryEngine;
		public string Server;
		public int Port;
		public string Service;

		public CClientMonSoftwareFilter()
		{
		}
	}
}
