/*
 * Drives the licence-control dialog from the monitor view and checks its list, the add, edit,
 * delete, permission and exception dialogs, and recovery after a failed call. License opens the
 * view and answers the licence dialog once its list has loaded and IsSendCommand is false. It then
 * posts the test's steps to that dialog and clicks Close afterwards, storing any exception the
 * steps throw and rethrowing it on the test thread. Nested dialogs are answered the same way,
 * through Post, and the view must be usable again once the dialog closes.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using LanriDor.AppMon.AmAdminConsole;
using LanriDor.AppMon.AmAdminEvent;
using Xunit;

// "License Control..." of the Client Monitor view and the dialogs it opens, against the server
// stand-in seeded by AmServerSeed/clients.xml and licenses.xml.
public class LicenceTests
{
	// Opens the licence dialog from the view's menu; once its list has loaded, steps run posted to
	// it (so they may open nested dialogs), then it closes.
	static void License( Action<Form> steps )
	{
		using ( CAmConsoleView view = UiTest.Open( "Client Monitor" ) )
		{
			Exception error = null;
			UiTest.Answer( f =>
			{
				if ( !Ready( f ) ) return false;
				// BeginInvoke lets the answer return at once while the dialog keeps running; Close
				// is clicked even when the steps throw, so the dialog cannot stay open.
				f.BeginInvoke( (MethodInvoker)delegate { try { steps( f ); } catch ( Exception e ) { error = e; } UiTest.Click( f, "btnClose" ); } );
				return true;
			} );
			UiTest.Click( view, "menuLicenseControl" );
			// ExceptionDispatchInfo rethrows the stored exception with its original stack trace,
			// so an assertion failing inside the dialog fails the test.
			if ( null != error ) ExceptionDispatchInfo.Capture( error ).Throw();
			// Close gives the view back: it is enabled and its tree shows a client's category again.
			TreeView tree = UiTest.Get<TreeView>( view, "tvClients" );
			Assert.True( view.Enabled && tree.Enabled );
			ListView details = UiTest.Get<ListView>( view, "lvDetails" );
			UiTest.Until( () => tree.Nodes.Count > 0 && tree.Nodes[0].Nodes.Count > 0, "the client tree" );
			// Selects a third-level node; the details list must then take that node's Tag and
			// fill.
			tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[0];
			// Comparing the Tags shows the list answers this selection and not an earlier one.
			UiTest.Until( () => details.Tag == tree.SelectedNode.Tag && details.Items.Count > 0, "the tree's answer" );
		}
	}

	static bool Ready( Form f ) { return Softwares( f ).Items.Count > 0 && !UiTest.Get<bool>( f, "IsSendCommand" ); }

	static ListView Softwares( Form f ) { return UiTest.Get<ListView>( f, "lstSoftwares" ); }

	static ListViewItem Row( Form f, string name )
	{
		foreach ( ListViewItem item in Softwares( f ).Items )
			if ( item.Text == name ) return item;
		return null;
	}

	/// <summary>
	/// Returns the row's subitem texts joined with '|', or null when no row has that name, so Until
	/// can wait for a row to appear or change.
	/// </summary>
	static string Cells( Form f, string name )
	{
		ListViewItem item = Row( f, name );
		if ( null == item ) return null;
		string[] cells = new string[item.SubItems.Count];
		for ( int i = 0; i < cells.Length; i++ ) cells[i] = item.SubItems[i].Text;
		return string.Join( "|", cells );
	}

	static void Select( Form f, string list, string text )
	{
		// Selects the matching item and deselects every other one, so the list never keeps two
		// selections.
		foreach ( ListViewItem item in UiTest.Get<ListView>( f, list ).Items )
			item.Selected = item.Text == text;
	}

	// The installed clients of the selected software, "!" marking the ones not permitted.
	static string Clients( Form f )
	{
		string text = "";
		foreach ( ListViewItem item in UiTest.Get<ListView>( f, "lstClients" ).Items )
			text += item.Text + (CMonIcon.Idx( "pc on exclam" ) == item.ImageIndex ? "! " : " ");
		return text.Trim();
	}

	/// <summary>
	/// Returns true, the value an answer gives once it has taken a form.
	/// </summary>
	static bool Post( Form d, Action steps ) { d.BeginInvoke( (MethodInvoker)delegate { steps(); } ); return true; }

	static void Set( Form d, string name, string version, string count )
	{
		UiTest.Get<TextBox>( d, "txtName" ).Text = name;
		UiTest.Get<TextBox>( d, "txtVersion" ).Text = version;
		UiTest.Get<TextBox>( d, "txtLicense" ).Text = count;
	}

	[Fact]
	public void ListShowsInstalledCountsAndFlagsUnpermittedClients()
	{
		License( f =>
		{
			// name | version | licences | installed: a version matches its dotted sub-versions.
			Assert.Equal( "Microsoft Office 2003|11.0|3|3", Cells( f, "Microsoft Office 2003" ) );
			Assert.Equal( CMonIcon.Idx( "software" ), Row( f, "Microsoft Office 2003" ).ImageIndex );
			// The exclamation icon marks a software installed on a client not permitted to have
			// it, as the client list below shows.
			Assert.Equal( CMonIcon.Idx( "software exclam" ), Row( f, "WinAmp" ).ImageIndex );
			Select( f, "lstSoftwares", "Microsoft Office 2003" );
			Assert.Equal( "PC-DEV02 PC-LAB05 PC-SALES01", Clients( f ) );
			Select( f, "lstSoftwares", "WinAmp" );
			Assert.Equal( "PC-SALES01!", Clients( f ) );
		} );
	}

	[Fact]
	public void AddsThenEditsLicence()
	{
		License( f =>
		{
			// One licence is given, and the new row already counts one install from the seeded
			// clients.
			UiTest.Answer( d => Post( d, () => { Set( d, "Kazaa Lite", "2.4", "1" ); UiTest.Click( d, "btnOK" ); } ) );
			UiTest.Click( f, "btnAdd" );
			UiTest.Until( () => "Kazaa Lite|2.4|1|1" == Cells( f, "Kazaa Lite" ), "the new licence" );

			Select( f, "lstSoftwares", "Kazaa Lite" );
			UiTest.Answer( d => Post( d, () =>
			{
				// Taking another licence's name and version is refused and the dialog stays open.
				UiTest.Answer( DialogResult.OK );
				Set( d, "WinAmp", "", "1" );
				UiTest.Click( d, "btnOK" );
				UiTest.Until( () => UiTest.Boxes.Contains( "Error: 'WinAmp' is already registered." ), "the refusal" );
				Set( d, "Kazaa Lite", "2.4", "3" );
				UiTest.Click( d, "btnOK" );
			} ) );
			UiTest.Click( f, "btnEdit" );
			UiTest.Until( () => "Kazaa Lite|2.4|3|1" == Cells( f, "Kazaa Lite" ), "the edited licence" );
			// Six rows: the five seeded plus the new one.
			Assert.Equal( 6, Softwares( f ).Items.Count );
		} );
	}

	[Fact]
	public void DeletesLicence()
	{
		License( f =>
		{
			Select( f, "lstSoftwares", "MATLAB 7.0" );
			// Yes confirms the delete, and OK closes the information box that follows.
			UiTest.Answer( DialogResult.Yes );
			UiTest.Answer( DialogResult.OK );
			UiTest.Click( f, "btnDelete" );
			UiTest.Until( () => 4 == Softwares( f ).Items.Count, "the list without MATLAB" );
			Assert.Null( Row( f, "MATLAB 7.0" ) );
			Assert.Contains( "Information: Deleted.", UiTest.Boxes );
		} );
	}

	// Takes every call and never answers it.
	class CNoReply : LanriDor.AppMon.IAmQueryEngine
	{
		public bool CallServiceFunction( IAmQueryListener l, string s, int p, string sv, string fn, string prm, object u, bool r ) { return true; }
		public bool CallServiceFunction( IAmQueryListener l, string us, string pw, string s, int p, string sv, string fn, string prm, object u, bool r ) { return true; }
	}

	[Fact]
	public void FailedDeleteGivesTheCommandsBack()
	{
		License( f =>
		{
			CClientMonSoftwareLicense dlg = (CClientMonSoftwareLicense)f;
			string service = dlg.Service;
			dlg.Service = "Down";   // the engine ends the call in QueryError
			UiTest.Answer( DialogResult.Yes );
			UiTest.Click( f, "btnDelete" );
			UiTest.Until( () => 3 == UiTest.Boxes.Count, "the error" );
			// After the error the list is ready again, Delete is enabled and the status label is
			// cleared.
			Assert.True( Ready( f ) && UiTest.Get<Button>( f, "btnDelete" ).Enabled );
			Assert.Equal( "", UiTest.Get<Label>( f, "labStatus" ).Text );

			// A reply without data cannot be read: shown as an error, the commands come back.
			dlg.Service = service;
			LanriDor.AppMon.IAmQueryEngine engine = dlg.QueryEngine;
			dlg.QueryEngine = new CNoReply();
			UiTest.Answer( DialogResult.Yes );
			UiTest.Click( f, "btnDelete" );
			// An event carrying only the function name acts as a reply without data; QueryResult
			// is called directly because these steps already run on the dialog's thread.
			CAmEventArgs ea = new CAmEventArgs();
			ea.Data["@function"] = "delete_software_license";
			dlg.QueryResult( null, ea );
			dlg.QueryEngine = engine;
			Assert.True( Ready( f ) );
			// Two more boxes than the three before, the last one an error.
			Assert.Equal( 5, UiTest.Boxes.Count );
			Assert.StartsWith( "Error", UiTest.Boxes[4] );
		} );
	}

	[Fact]
	public void PermitsGroupAndClient()
	{
		License( f =>
		{
			UiTest.Answer( g => Post( g, () =>
			{
				// Waits for the permissions to load before queuing the warning answers.
				UiTest.Until( () => !UiTest.Get<bool>( g, "IsSendCommand" ), "the permissions" );
				// Each add goes past the licence count: a warning each.
				UiTest.Answer( DialogResult.OK );
				UiTest.Answer( DialogResult.OK );
				UiTest.Answer( DialogResult.OK );
				Select( g, "lstSoftwares", "MATLAB 7.0" );
				Select( g, "lstAllGroups", "Department:R&D" );
				UiTest.Click( g, "btnGroupAdd" );
				Select( g, "lstSoftwares", "WinAmp" );
				Select( g, "lstAllClients", "PC-SALES01" );
				UiTest.Click( g, "btnClientAdd" );
				UiTest.Click( g, "btnSave" );
				UiTest.Until( () => UiTest.Boxes.Contains( "Information: Saved." ), "saved" );
				UiTest.Click( g, "btnClose" );
			} ) );
			UiTest.Click( f, "btnSetting" );
			UiTest.Until( () => Ready( f ), "the reloaded list" );
			Select( f, "lstSoftwares", "MATLAB 7.0" );
			// After the reload each software lists its clients with no "!" mark, so the saved
			// group and client permissions cover them.
			Assert.Equal( "PC-LAB05", Clients( f ) );
			Select( f, "lstSoftwares", "WinAmp" );
			Assert.Equal( "PC-SALES01", Clients( f ) );
		} );
	}

	[Fact]
	public void ExceptionLeavesSoftwareOut()
	{
		License( f =>
		{
			UiTest.Answer( x => Post( x, () =>
			{
				// Waits for the one seeded exception before adding another.
				UiTest.Until( () => 1 == UiTest.Get<ListBox>( x, "lstFilters" ).Items.Count, "the exception list" );
				UiTest.Get<TextBox>( x, "txtName" ).Text = "WinAmp";
				UiTest.Click( x, "btnAdd" );
				UiTest.Click( x, "btnSave" );
			} ) );
			UiTest.Click( f, "btnFilter" );
			// The excepted software drops out of the main list, leaving four of the five rows.
			UiTest.Until( () => 4 == Softwares( f ).Items.Count, "the list without WinAmp" );
			Assert.Null( Row( f, "WinAmp" ) );
		} );
	}
}
