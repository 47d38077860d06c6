/*
 * Supplies the console with a fixed XML catalog of view names, each tied to a service, and turns a
 * requested view name plus server into a view control. Views are cached per server and name pair,
 * so repeated requests return the same control until it is disposed, after which a new one is
 * created and cached in its place.
 */
namespace LanriDor.AppMon.AmAdminConsole
{
	using System.Collections;
	using System.Windows.Forms;

	public class CAmConsoleViewFactory : IAmConsoleViewFactory
	{
		#region IAmConsoleViewFactory

		public string GetViewList()
		{
			// Each view name listed here is matched literally in CreateView, so renaming a view
			// means changing both places.
			return "<views assembly='AmConsViews'>" +
				"<view name='Client Monitor' service='ClientMonSvr'/>" +
				"<view name='Reports' service='ClientMonSvr'/>" +
				"<view name='History' service='ClientMonSvr'/>" +
				"<view name='User Accounts' service='SecureAdmin'/>" +
				"<view name='User Groups' service='SecureAdmin'/>" +
				"</views>";
		}

		public CAmConsoleView CreateView(string name, string server)
		{
			if("Client Monitor" == name)
			{
				// Hashtable returns null for a missing key, so the first request falls into the
				// create branch; server "srv1" and this view share the key "srv1.Client Monitor".
				CAmConsoleView cat = (CAmConsoleView)tableViews[server + "." + name];
				if(null == cat)
					cat = new CClientMonView();
				else if(cat.IsDisposed)
					cat = new CClientMonView();
				// Stored back even when reused, so a replacement for a disposed view overwrites
				// the stale entry.
				tableViews[server + "." + name] = cat;
				return cat;
			}

			if("User Accounts" == name)
			{
				CAmConsoleView cat = (CAmConsoleView)tableViews[server + "." + name];
				if(null == cat)
					cat = new CUserAdminView();
				else if(cat.IsDisposed)
					cat = new CUserAdminView();
				tableViews[server + "." + name] = cat;
				return cat;
			}

			if("User Groups" == name)
			{
				CAmConsoleView cat = (CAmConsoleView)tableViews[server + "." + name];
				if(null == cat)
					cat = new CGroupAdminView();
				else if(cat.IsDisposed)
					cat = new CGroupAdminView();
				tableViews[server + "." + name] = cat;
				return cat;
			}

			if("Reports" == name)
			{
				CAmConsoleView cat = (CAmConsoleView)tableViews[server + "." + name];
				if(null == cat)
					cat = new ClientMonReportsView();
				else if(cat.IsDisposed)
					cat = new ClientMonReportsView();
				tableViews[server + "." + name] = cat;
				return cat;
			}

			if("History" == name)
			{
				CAmConsoleView cat = (CAmConsoleView)tableViews[server + "." + name];
				if(null == cat)
					cat = new ClientMonReportsHistory();
				else if(cat.IsDisposed)
					cat = new ClientMonReportsHistory();
				tableViews[server + "." + name] = cat;
				return cat;
			}
			// Name matching is case-sensitive; an unmatched name returns null and leaves the cache
			// unchanged.
			return null;
		}
		#endregion

		/// <summary>
		/// create only once for each server type
		/// </summary>
		Hashtable tableViews = new Hashtable();
	}
}
