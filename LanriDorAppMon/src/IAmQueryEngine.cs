using System;
using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon
{
	/// <summary>
	/// Sends a function call to a service of the monitoring server. Returns false when the call
	/// could not be sent; the reply reaches the listener later, on the caller's UI thread.
	/// </summary>
	public interface IAmQueryEngine
	{
		bool CallServiceFunction(IAmQueryListener listener, string server, int port, string service,
			string function, string parameters, object userData, bool forceRefresh);

		bool CallServiceFunction(IAmQueryListener listener, string user, string password, string server, int port,
			string service, string function, string parameters, object userData, bool forceRefresh);
	}
}
