using System;
using System.IO;
using System.Windows.Forms;
using LanriDor.AppMon.AmAdminConsole;
using Xunit;
using Xunit.Abstractions;

public class ClientMonViewTests
{
	ITestOutputHelper o;
	public ClientMonViewTests(ITestOutputHelper o) { this.o = o; }

	static void Dump(TreeNodeCollection nodes, string ind, ITestOutputHelper o)
	{
		foreach (TreeNode n in nodes) { o.WriteLine(ind + n.Text + " [" + n.ImageIndex + "] " + (n.Tag == null ? "" : n.Tag.GetType().Name)); if (ind.Length < 4) Dump(n.Nodes, ind + "  ", o); }
	}

	[Fact]
	public void Debug()
	{
		CAmConsoleView view = UiTest.Open("Client Monitor");
		TreeView tv = UiTest.Get<TreeView>(view, "tvClients");
		UiTest.Until(() => tv.Nodes.Count > 0 && tv.Nodes[0].Nodes.Count == 4, "clients");
		tv.SelectedNode = tv.Nodes[0].Nodes[0].Nodes[7];
		UiTest.Pump(600);
		UiTest.Answer(f => {
			TreeView cats = UiTest.Get<TreeView>(f, "tvCategories");
			foreach (TreeNode n in cats.Nodes[0].Nodes) if (n.Text == "Security") n.Checked = false;
			CheckedListBox cols = UiTest.Get<CheckedListBox>(f, "clbColumns");
			cols.SetItemChecked(cols.Items.IndexOf("Owner"), false);
			UiTest.Get<CheckBox>(f, "chkTerminated").Checked = true;
			UiTest.Click(f, "btnOK");
			return true; });
		UiTest.Click(view, "btnFilter");
		UiTest.Pump(3000);
		Dump(tv.Nodes, "", o);
		view.Close();
	}
}
