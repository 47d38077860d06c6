/*
 * UI tests of the Client Monitor view. xUnit constructs the class once per test, so each test gets
 * its own view and its own saved copy of the display filter. Field initializers run in declaration
 * order before the constructor body: the filter text is saved, the view opened, and then the
 * constructor waits until the client tree has a first root with clients. Node, Show and Confirm
 * find tree nodes by text, select a node until its list is drawn, and answer a confirmation.
 * Dispose stops the view's three timers, closes it, and writes the saved filter back so a test
 * that changes it leaves the next one unaffected.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanriDor.AppMon.AmAdminConsole;
using Xunit;

// The Client Monitor view against the server stand-in's seed (stubs/AmServer/AmServerSeed/clients.xml).
public class ClientMonViewTests : IDisposable
{
	/// <summary>
	/// The display filter file that the view reads. DisplayFilterHidesCategoryAndColumn and
	/// AcceptTerminateAndUnterminate rewrite it.
	/// </summary>
	static readonly string Filter = AppDomain.CurrentDomain.BaseDirectory + "config/_default_.filter";
	readonly string savedFilter = File.ReadAllText(Filter);
	CAmConsoleView view = UiTest.Open("Client Monitor");
	TreeView tv;
	ListView lv;

	public ClientMonViewTests()
	{
		tv = UiTest.Get<TreeView>(view, "tvClients");
		lv = UiTest.Get<ListView>(view, "lvDetails");
		// The tests rely on tv only after its first root holds at least one client node.
		UiTest.Until(() => tv.Nodes.Count > 0 && tv.Nodes[0].Nodes.Count > 0, "the client tree");
	}

	public void Dispose()
	{
		// The timers are found by field name and stopped before the view is closed.
		foreach (string timer in new string[] { "ClientTimer", "RefreshTimer", "TreeTimer" })
			UiTest.Get<Timer>(view, timer).Stop();
		view.Close();
		File.WriteAllText(Filter, savedFilter);
	}

	/// <summary>
	/// Walks from the first root's children, matching each step's exact text. A later duplicate
	/// overrides an earlier one, and a step that is not found gives null. For example,
	/// Node("PC-SALES01", "Storage", "Disk Drives") goes three levels down. An empty path gives
	/// null.
	/// </summary>
	TreeNode Node(params string[] path)
	{
		TreeNodeCollection nodes = tv.Nodes[0].Nodes;
		TreeNode found = null;
		foreach (string text in path)
		{
			found = null;
			foreach (TreeNode n in nodes)
				if (n.Text == text) found = n;
			if (null == found) return null;
			nodes = found.Nodes;
		}
		return found;
	}

	// Selects a node and waits until its draw object has filled the list.
	void Show(TreeNode node)
	{
		tv.SelectedNode = node;
		// The list's Tag must be this very node's Tag and the list must have rows. A node whose
		// list is empty therefore cannot be shown with this helper.
		UiTest.Until(() => lv.Tag == node.Tag && lv.Items.Count > 0, node.Text);
	}

	string[] Columns()
	{
		string[] captions = new string[lv.Columns.Count];
		for (int i = 0; i < captions.Length; i++) captions[i] = lv.Columns[i].Text;
		return captions;
	}

	void Confirm(string button)
	{
		// The Yes answer is queued before the click, because the confirmation box appears during
		// the click.
		UiTest.Answer(DialogResult.Yes);
		UiTest.Click(view, button);
	}

	[Fact]
	public void TreeHoldsClientsWithStateIcons()
	{
		Assert.Equal(4, tv.Nodes[0].Nodes.Count);   // the terminated PC-OLD04 is hidden by default
		Assert.Equal(CMonIcon.Idx("pc on changed"), Node("PC-DEV02").ImageIndex);
		Assert.Equal(CMonIcon.Idx("pc on new"), Node("PC-NEW03").ImageIndex);
		Assert.Equal(CMonIcon.Idx("pc off"), Node("PC-LAB05").ImageIndex);
		Assert.Equal(CMonIcon.Idx("pc on"), Node("PC-SALES01").ImageIndex);
		// The changed client's Software category carries an overlay icon built from the category
		// icon.
		Assert.Equal(CMonIcon.CreateOverlay("details.software", "_changed", 0.9f), Node("PC-DEV02", "Software").ImageIndex);
		Assert.NotNull(Node("PC-SALES01", "Storage", "Disk Drives"));
		Assert.Equal("Unregistered Clients", tv.Nodes[1].Text);
		Assert.Equal(1, ((CClientMonView)view).ChangedClientCount);
		Assert.Equal(1, ((CClientMonView)view).NewClientCount);

		// The first root lists one row per shown client, 4 here.
		Show(tv.Nodes[0]);
		Assert.Equal(4, lv.Items.Count);
		Assert.Contains("Department", Columns());
		Show(tv.Nodes[1]);
		Assert.Equal("PRINTSRV", lv.Items[0].Text);
	}

	[Fact]
	public void CategoryDrawsTableThenList()
	{
		Show(Node("PC-SALES01", "Software"));
		Assert.Equal(3, lv.Items.Count);
		Assert.Equal("Permitted", lv.Columns[lv.Columns.Count - 1].Text);
		foreach (ListViewItem item in lv.Items)
			Assert.Equal(item.Text == "WinAmp" ? "False" : "True", item.SubItems[lv.Columns.Count - 1].Text);

		// btnView switches to the field list, whose three columns start with "Field". Permitted
		// then appears as a row.
		UiTest.Click(view, "btnView");
		UiTest.Until(() => lv.Columns.Count == 3 && lv.Columns[0].Text == "Field", "the software list");
		Assert.Contains(lv.Items.Cast<ListViewItem>(), i => i.Text == "Permitted" && i.SubItems[1].Text == "False");

		Show(Node("PC-SALES01", "Storage", "Disk Drives"));
		Assert.Equal(new string[] { "Name", "Size", "Interface", "Partitions", "Serial No." }, Columns());
		UiTest.Click(view, "btnView");   // CDrawListItem calls user32 SendMessageA
		UiTest.Until(() => lv.Columns.Count == 3 && lv.Items.Count == 5, "the disk list");
		Assert.Equal("ST380011A", lv.Items[0].SubItems[1].Text);
	}

	[Fact]
	public void AcceptTerminateAndUnterminate()
	{
		tv.SelectedNode = Node("PC-DEV02");
		// Pumping messages lets the selection change reach the view before the button is clicked.
		UiTest.Pump(100);
		Confirm("btnAccept");
		UiTest.Until(() => Node("PC-DEV02").ImageIndex == CMonIcon.Idx("pc on"), "accepted PC-DEV02");
		Assert.Equal(0, ((CClientMonView)view).ChangedClientCount);

		tv.SelectedNode = Node("PC-SALES01");
		UiTest.Pump(100);
		Confirm("btnTerminate");
		UiTest.Until(() => null == Node("PC-SALES01"), "PC-SALES01 hidden when terminated");

		// Writing the filter directly and calling Refresh shows terminated clients without opening
		// the filter dialog.
		File.WriteAllText(Filter, "<root><nodes/><custom><columns/><clients terminated='true'/></custom></root>");
		view.Refresh();
		UiTest.Until(() => null != Node("PC-SALES01"), "terminated clients shown");
		Assert.Equal(CMonIcon.Idx("pc term"), Node("PC-SALES01").ImageIndex);
		tv.SelectedNode = Node("PC-SALES01");
		UiTest.Pump(100);
		// For a terminated client, the same button offers Unterminate.
		Assert.Equal("Unterminate", UiTest.Get<Button>(view, "btnTerminate").Text);
		Confirm("btnTerminate");
		UiTest.Until(() => Node("PC-SALES01").ImageIndex == CMonIcon.Idx("pc on"), "unterminated PC-SALES01");
	}

	[Fact]
	public void DisplayFilterHidesCategoryAndColumn()
	{
		// This answer unchecks the Security category and the Owner column, then presses OK, which
		// saves the filter.
		UiTest.Answer(f =>
		{
			TreeView cats = UiTest.Get<TreeView>(f, "tvCategories");
			foreach (TreeNode n in cats.Nodes[0].Nodes)
				if (n.Text == "Security") n.Checked = false;
			CheckedListBox cols = UiTest.Get<CheckedListBox>(f, "clbColumns");
			cols.SetItemChecked(cols.Items.IndexOf("Owner"), false);
			UiTest.Click(f, "btnOK");
			return true;
		});
		UiTest.Click(view, "btnFilter");
		UiTest.Until(() => null == Node("PC-DEV02", "Security"), "Security removed");
		Assert.Null(Node("PC-DEV02", "Security", "Current User"));
		Assert.NotNull(Node("PC-DEV02", "Software"));
		// The saved file, parsed again, reports Owner as hidden.
		Assert.Equal(false, CFilterClientInfoV2.LoadColumnFilter(File.ReadAllText(Filter))["Owner"]);

		Show(tv.Nodes[0]);
		Assert.DoesNotContain("Owner", Columns());
		Assert.Contains("Department", Columns());

		// The saved state reaches a dialog opened again.
		string shown = null;
		UiTest.Answer(f =>
		{
			foreach (TreeNode n in UiTest.Get<TreeView>(f, "tvCategories").Nodes[0].Nodes)
				if (n.Text == "Security") shown = n.Checked.ToString();
			CheckedListBox cols = UiTest.Get<CheckedListBox>(f, "clbColumns");
			shown += cols.GetItemChecked(cols.Items.IndexOf("Owner"));
			// Cancel leaves the saved filter as it was. shown becomes "False" from the category
			// plus "False" from the column.
			f.DialogResult = DialogResult.Cancel;
			return true;
		});
		UiTest.Click(view, "btnFilter");
		Assert.Equal("FalseFalse", shown);
	}

	[Fact]
	public void GroupsByChoiceAndFiltersByColumn()
	{
		UiTest.Click(view, "menuGrouping");
		UiTest.Get<CheckBox>(view, "chkGrouping").Checked = true;
		UiTest.Get<ComboBox>(view, "cboGrouping").SelectedItem = "Department";
		UiTest.Click(view, "btnGroupFilterStart");
		// Grouping by Department puts group nodes between the root and the clients, so paths start
		// with the group name.
		UiTest.Until(() => null != Node("R&D", "PC-DEV02"), "groups by Department");
		Assert.NotNull(Node("R&D", "PC-LAB05"));
		Assert.NotNull(Node("Sales", "PC-SALES01", "Software"));
		Assert.Equal(2, tv.Nodes[0].Nodes.Count);

		// Grouping is turned off and an OS filter is set. Only a client whose OS text matches
		// "2000" stays.
		UiTest.Get<CheckBox>(view, "chkGrouping").Checked = false;
		UiTest.Get<CheckBox>(view, "chkFiltering").Checked = true;
		UiTest.Get<ComboBox>(view, "cboFiltering").SelectedItem = "OS";
		UiTest.Get<TextBox>(view, "txtFiltering").Text = "2000";
		UiTest.Click(view, "btnGroupFilterStart");
		UiTest.Until(() => 1 == tv.Nodes[0].Nodes.Count && null != Node("PC-DEV02"), "only the Windows 2000 client");
	}

	[Fact]
	public void ProgressReleasesEachPicture_ClosingStopsTimers()
	{
		ClientMonProgressBar bar = new ClientMonProgressBar(view);
		bar.StartProcess("Test");
		Panel spin = UiTest.Get<Panel>(bar, "panelSpin");
		// Each tick replaces the panel's picture. The test waits for a first one and then for a
		// different one.
		UiTest.Until(() => null != spin.BackgroundImage, "a tick");
		System.Drawing.Image first = spin.BackgroundImage;
		UiTest.Until(() => first != spin.BackgroundImage, "the next tick");
		// A disposed System.Drawing image throws ArgumentException when Width is read, which shows
		// the previous picture was released.
		Assert.Throws<ArgumentException>(() => first.Width);   // released
		bar.StopProcess();
		bar.Dispose();

		// Close alone must disable all three timers; Dispose later stops them again.
		view.Close();
		foreach (string timer in new string[] { "ClientTimer", "RefreshTimer", "TreeTimer" })
			Assert.False(UiTest.Get<Timer>(view, timer).Enabled, timer);
	}

	[Fact]
	public void AssetChangedMonitoringKeepsFlags()
	{
		// Looks only at the top-level nodes of the given tree.
		Func<TreeView, TreeNode> software = t => { foreach (TreeNode n in t.Nodes) if (n.Text == "Software") return n; return null; };
		// Returns false unless Software is present and checked. Once the category is unchecked, a
		// second opening of the dialog fails this test, so this answer acts on the first opening
		// only.
		UiTest.Answer(f =>
		{
			TreeView cats = UiTest.Get<TreeView>(f, "tvCategories");
			if (null == software(cats) || !software(cats).Checked) return false;
			software(cats).Checked = false;
			UiTest.Click(f, "btnOK");
			return true;
		});
		UiTest.Click(view, "menuAssetChanged");
		bool? monitored = null;
		// The second opening reads the state and cancels. monitored being false shows that the
		// first opening's OK was kept.
		UiTest.Answer(f =>
		{
			TreeView cats = UiTest.Get<TreeView>(f, "tvCategories");
			if (null == software(cats)) return false;
			monitored = software(cats).Checked;
			f.DialogResult = DialogResult.Cancel;
			return true;
		});
		UiTest.Click(view, "menuAssetChanged");
		Assert.False(monitored);
	}
}
