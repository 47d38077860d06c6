namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// What the console program asks of a views plug-in: the list of its views
	/// (&lt;views assembly='..'&gt;&lt;view name='..' service='..'/&gt;...&lt;/views&gt;) and a view by name for a server.
	/// </summary>
	public interface IAmConsoleViewFactory
	{
		string GetViewList();

		CAmConsoleView CreateView(string name, string server);
	}
}
