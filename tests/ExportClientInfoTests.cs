using System.Windows.Forms;
using System.Xml;
using LanriDor.AppMon.AdminConsole;
using LanriDor.AppMon.AmAdminConsole;
using Xunit;

// The Generate Report dialog as examples/ExportClientInfo joins it to the server stand-in.
public class ExportClientInfoTests
{
	[Fact]
	public void StartWritesEachClientsDataAndAnEmptyElementForAnUnknownName()
	{
		CExportClientInfo dlg = CExportClientInfoStart.CreateDialog(new string[] { "PC-SALES01", "PC-DEV02", "PC-NOSUCH" });
		dlg.Show();
		UiTest.Click(dlg, "btnStart");
		Button close = UiTest.Get<Button>(dlg, "btnClose");
		UiTest.Until(() => close.Enabled, "the end of the run");
		foreach (ListViewItem item in UiTest.Get<ListView>(dlg, "lvClients").Items)
			Assert.Equal("OK", item.SubItems[1].Text);
		XmlDocument file = new XmlDocument();
		file.Load(UiTest.Get<string>(dlg, "OutFilePath"));
		dlg.Close();

		// Each seeded client's element holds its record and its resources; the unknown one's is empty.
		foreach (string name in new string[] { "PC-SALES01", "PC-DEV02" })
		{
			XmlNode client = file.SelectSingleNode("/clients/client[@name='" + name + "']");
			Assert.Equal(name, client.SelectSingleNode("details/client/@machine-name").Value);
			Assert.Equal(name, client.SelectSingleNode("details/summary/computer/item[@caption='Computer Name']/@value").Value);
		}
		Assert.Equal(0, file.SelectNodes("/clients/client[@name='PC-NOSUCH']/*").Count);
	}
}
