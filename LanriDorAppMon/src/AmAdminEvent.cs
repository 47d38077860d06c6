using System;
using System.Collections;

namespace LanriDor.AppMon.AmAdminEvent
{
	/// <summary>
	/// Arguments of a query callback. Data is keyed by "@function", "data", "message" and "@userdata".
	/// </summary>
	public class CAmEventArgs : EventArgs
	{
		private Hashtable data = new Hashtable();

		public Hashtable Data
		{
			get { return data; }
		}
	}

	public delegate void AmAdminEventHandler(object sender, CAmEventArgs ea);

	/// <summary>
	/// Receives the progress and the reply of a query sent through IAmQueryEngine.
	/// </summary>
	public interface IAmQueryListener
	{
		void QueryError(object sender, CAmEventArgs ea);
		void QueryStart(object sender, CAmEventArgs ea);
		void QueryProgress(object sender, CAmEventArgs ea);
		void QueryResult(object sender, CAmEventArgs ea);
	}
}
