/*
 * UI tests of the Client Monitor's custom data and Clients Taking dialogs, checked afterwards
 * against what the server returns. Dialogs are answered by handlers queued with UiTest.Answer
 * before the click that opens them, in the order the dialogs appear. Steps that open further
 * dialogs are posted with BeginInvoke so that they run inside the shown dialog. Call sends one
 * service function through the view's query engine and waits until the CReply listener gets a
 * result or an error. Custom and Schedule read the stored values back from that reply. Each test
 * opens its own view and closes it at the end.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LanriDor.AppMon;
using LanriDor.AppMon.AmAdminConsole;
using LanriDor.AppMon.AmAdminEvent;
using LanriDor.AppMon.Entities;
using Xunit;

// Client Monitor's "Client Custom Data..." and "Clients Taking..." dialogs against the server stand-in.
public class CustomDataJobTests
{
	/// <summary>
	/// Data stays null until the query ends. A result sets the reply text; an error sets
	/// "&lt;error/&gt;", whose root is not details, so the XPath lookups on it find nothing.
	/// </summary>
	class CReply : IAmQueryListener
	{
		public string Data;
		public void QueryError( object sender, CAmEventArgs ea ) { Data = "<error/>"; }
		public void QueryStart( object sender, CAmEventArgs ea ) { }
		public void QueryProgress( object sender, CAmEventArgs ea ) { }
		public void QueryResult( object sender, CAmEventArgs ea ) { Data = (string)ea.Data["data"]; }
	}

	static CAmConsoleView OpenMonitor()
	{
		CAmConsoleView view = UiTest.Open( "Client Monitor" );
		TreeView tree = UiTest.Get<TreeView>( view, "tvClients" );
		UiTest.Until( () => tree.Nodes.Count > 0 && tree.Nodes[0].Nodes.Count > 0, "the client tree" );
		return view;
	}

	static XmlDocument Call( CAmConsoleView view, string service, string fn, string prm )
	{
		CReply reply = new CReply();
		// The call only starts the query; the reply arrives through the listener, and the test
		// waits until Data is set.
		view.QueryEngine.CallServiceFunction( reply, "localhost", 0, service, fn, prm, null, true );
		UiTest.Until( () => null != reply.Data, fn );
		XmlDocument doc = new XmlDocument();
		doc.LoadXml( reply.Data );
		return doc;
	}

	// "value|choice|..." of a client's field in get_client_list, choices sorted
	static string Custom( CAmConsoleView view, string machine, string caption )
	{
		// If the client or the field is missing, custom is null and the next line throws
		// NullReferenceException.
		XmlNode custom = Call( view, "ClientMonSvr", "get_client_list", "" ).SelectSingleNode(
			"/details/clients/client[@machine-name='" + machine + "']/custom-data/custom[@caption='" + caption + "']" );
		// The value comes first, then each choice with a "|" before it, sorted ordinally. For
		// example, value Sales with choices Support, Sales and R&D gives
		// "Sales|R&D|Sales|Support", since "R" sorts before "S". "(none)" sorts before letters
		// because "(" has a lower code. A field without choices gives the bare value, such as
		// "B-12".
		return custom.Attributes["value"].Value + string.Concat( custom.SelectNodes( "custom-group/@value" ).Cast<XmlNode>()
			.Select( g => "|" + g.Value ).OrderBy( g => g, StringComparer.Ordinal ) );
	}

	// Answers the custom data dialog once its client list has loaded: steps run posted to it, then it closes.
	static void OnCustomDataDlg( Action<Form> steps )
	{
		UiTest.Answer( f =>
		{
			// Other forms are declined, and so is this dialog until its client list has rows. The
			// steps are posted so that they run on the dialog's own message loop once the dialog
			// is showing. Close then ends it.
			if ( !(f is CAgentCustomDataDlgV2) || UiTest.Get<ListView>( f, "lstUserView" ).Items.Count == 0 ) return false;
			f.BeginInvoke( (MethodInvoker)delegate { steps( f ); f.Close(); } );
			return true;
		} );
	}

	// Apply, answer "Success.", wait for the list to reload.
	static void Apply( Form dlg )
	{
		// The OK answer is queued first for the success box. The wait reads the dialog's private
		// BeginUpdate flag until the reload has finished.
		UiTest.Answer( DialogResult.OK );
		UiTest.Click( dlg, "btnApply" );
		UiTest.Until( () => !UiTest.Get<bool>( dlg, "BeginUpdate" ), "reload after Apply" );
	}

	/// <summary>
	/// CustomDataList maps each field caption to its editor control. An unknown caption gives null.
	/// </summary>
	static Control Editor( Form dlg, string caption ) { return (Control)UiTest.Get<Hashtable>( dlg, "CustomDataList" )[caption]; }

	[Fact]
	public void AddChoiceAndTextFields_SetValues_Apply_ShowsInClientListAndGrouping()
	{
		CAmConsoleView view = OpenMonitor();
		// The answers are used in queue order. The first Add opens the add dialog answered for
		// Site. Its btnValues opens the value editor that adds Zeta, Alpha and Beta. The second
		// Add is answered for Room.
		OnCustomDataDlg( f =>
		{
			UiTest.Click( f, "btnAdd" );
			UiTest.Click( f, "btnAdd" );
			UiTest.Get<TextBox>( Editor( f, "Room" ), "txtValue" ).Text = "B-12";
			ComboBox cbo = UiTest.Get<ComboBox>( Editor( f, "Site" ), "cboValue" );
			cbo.SelectedIndex = cbo.Items.IndexOf( "Zeta" );
			Apply( f );
			// the reload shows PC-SALES01 again: its stored choices must stay (slip: sorted list, Hashtable index)
			ListView clients = UiTest.Get<ListView>( f, "lstUserView" );
			// The second Apply goes to rows 1 and 2 instead of the first row.
			clients.Items[0].Selected = false;
			clients.Items[1].Selected = true;
			clients.Items[2].Selected = true;
			cbo.SelectedIndex = cbo.Items.IndexOf( "Beta" );
			Apply( f );
		} );
		UiTest.Answer( a =>
		{
			UiTest.Get<TextBox>( a, "txtCaption" ).Text = "Site";
			// Type index 1 is the choice type that btnValues gives values to. Room's answer leaves
			// the type unchanged.
			UiTest.Get<ComboBox>( a, "cboType" ).SelectedIndex = 1;
			// Posted so that the add dialog is showing before btnValues opens the value editor and
			// OK closes the add dialog.
			a.BeginInvoke( (MethodInvoker)delegate { UiTest.Click( a, "btnValues" ); UiTest.Click( a, "btnOK" ); } );
			return true;
		} );
		UiTest.Answer( e =>
		{
			foreach ( string value in new string[] { "Zeta", "Alpha", "Beta" } )
			{
				UiTest.Click( e, "btnAdd" );
				UiTest.Get<TextBox>( e, "txtValue" ).Text = value;
				UiTest.Click( e, "txtValue_Leave" );
			}
			UiTest.Click( e, "btnClose" );
			return true;
		} );
		UiTest.Answer( a => { UiTest.Get<TextBox>( a, "txtCaption" ).Text = "Room"; UiTest.Click( a, "btnOK" ); return true; } );
		UiTest.Click( view, "menuCustomData" );

		Assert.Equal( "B-12", Custom( view, "PC-SALES01", "Room" ) );
		// PC-NEW03 got no Room value and no choices, so the result is the empty string.
		Assert.Equal( "", Custom( view, "PC-NEW03", "Room" ) );
		// PC-SALES01 keeps Zeta from the first Apply, followed by the three choices in ordinal
		// order.
		Assert.Equal( "Zeta|Alpha|Beta|Zeta", Custom( view, "PC-SALES01", "Site" ) );
		Assert.Equal( "Sales|R&D|Sales|Support", Custom( view, "PC-SALES01", "Department" ) );
		// PC-NEW03 was among the rows of the second Apply, so it holds Beta.
		Assert.Equal( "Beta|Alpha|Beta|Zeta", Custom( view, "PC-NEW03", "Site" ) );
		UiTest.Click( view, "menuGrouping" );
		// A new field becomes a grouping choice.
		Assert.Contains( "Site", UiTest.Get<ComboBox>( view, "cboGrouping" ).Items.Cast<object>().Select( o => o.ToString() ) );
		view.Close();
	}

	[Fact]
	public void DeleteLastChoiceValue_Apply_EmptiesTheList()
	{
		CAmConsoleView view = OpenMonitor();
		OnCustomDataDlg( f =>
		{
			// btnEdit opens the value editor answered below, which deletes every value before the
			// Apply.
			UiTest.Click( Editor( f, "Department" ), "btnEdit" );
			Apply( f );
		} );
		UiTest.Answer( e =>
		{
			ListView values = UiTest.Get<ListView>( e, "lstValue" );
			// Each row is selected and deleted in turn, until the list is empty.
			while ( values.Items.Count > 0 ) { values.Items[0].Selected = true; UiTest.Click( e, "btnDelete" ); }
			UiTest.Click( e, "btnClose" );
			return true;
		} );
		UiTest.Click( view, "menuCustomData" );

		// The stored value stays while the list of choices is empty, so only "Sales" is left.
		Assert.Equal( "Sales", Custom( view, "PC-SALES01", "Department" ) );
		view.Close();
	}

	[Fact]
	public void ValueSortedFirst_DeselectedClient_EditCommit_FailedApply()
	{
		CAmConsoleView view = OpenMonitor();
		bool commands = false, applyBack = false;
		string kept = null;
		OnCustomDataDlg( f =>
		{
			// "(none)" sorts before the placeholder, at index 0, and is still a value.
			UiTest.Click( Editor( f, "Department" ), "btnEdit" );
			ComboBox cbo = UiTest.Get<ComboBox>( Editor( f, "Department" ), "cboValue" );
			cbo.SelectedIndex = cbo.Items.IndexOf( "(none)" );
			Apply( f );
			// three selected, the third deselected again: the choice reaches the first two only
			ListView clients = UiTest.Get<ListView>( f, "lstUserView" );
			clients.Items[0].Selected = false;
			for ( int i = 1; i < 4; i++ ) clients.Items[i].Selected = true;
			// Row 3 is deselected after being selected, and its text is kept. The later assertion
			// shows it still holds its seeded Support.
			clients.Items[3].Selected = false;
			kept = clients.Items[3].Text;
			cbo.SelectedIndex = cbo.Items.IndexOf( "Sales" );
			Apply( f );
			// the server refuses Apply: the buttons come back
			((CAgentCustomDataDlgV2)f).Service = "Down";
			UiTest.Click( f, "btnApply" );
			UiTest.Until( () => UiTest.Boxes.Exists( b => b.Contains( "Unknown function" ) ), "the error" );
			applyBack = UiTest.Get<Button>( f, "btnApply" ).Enabled;
		} );
		UiTest.Answer( e =>
		{
			UiTest.Get<ListView>( e, "lstValue" ).Items[0].Selected = true;
			UiTest.Click( e, "btnEdit" );
			// commands records whether Add and Edit are enabled again after an edit is committed.
			UiTest.Click( e, "txtValue_Leave" );
			commands = UiTest.Get<Button>( e, "btnAdd" ).Enabled && UiTest.Get<Button>( e, "btnEdit" ).Enabled;
			UiTest.Click( e, "btnAdd" );
			UiTest.Get<TextBox>( e, "txtValue" ).Text = "(none)";
			UiTest.Click( e, "txtValue_Leave" );
			UiTest.Click( e, "btnClose" );
			return true;
		} );
		UiTest.Click( view, "menuCustomData" );

		Assert.True( commands );
		Assert.True( applyBack );
		// PC-SALES01 got "(none)" from the first Apply, and "(none)" is also listed among the
		// sorted choices.
		Assert.Equal( "(none)|(none)|R&D|Sales|Support", Custom( view, "PC-SALES01", "Department" ) );
		Assert.Equal( "Sales|(none)|R&D|Sales|Support", Custom( view, "PC-DEV02", "Department" ) );
		Assert.Equal( "PC-OLD04", kept );
		Assert.Equal( "Support|(none)|R&D|Sales|Support", Custom( view, kept, "Department" ) );
		view.Close();
	}

	[Fact]
	public void FieldAddedAgainWithOtherType_GetsItsEditor()
	{
		CAmConsoleView view = OpenMonitor();
		object editor = null;
		// The editor is read after the Add that the answer below completes. Type index 1 on an
		// existing caption, Owner, must produce a CustomCaptionType2.
		OnCustomDataDlg( f => { UiTest.Click( f, "btnAdd" ); editor = Editor( f, "Owner" ); } );
		UiTest.Answer( a => { UiTest.Get<TextBox>( a, "txtCaption" ).Text = "Owner"; UiTest.Get<ComboBox>( a, "cboType" ).SelectedIndex = 1; UiTest.Click( a, "btnOK" ); return true; } );
		UiTest.Click( view, "menuCustomData" );

		Assert.IsType<CustomCaptionType2>( editor );
		view.Close();
	}

	[Fact]
	public void DeleteField_Apply_RemovesItFromEveryClient()
	{
		CAmConsoleView view = OpenMonitor();
		OnCustomDataDlg( f =>
		{
			((ICustomCaptionType)Editor( f, "Owner" )).CustomChecked = true;
			UiTest.Answer( DialogResult.Yes );
			UiTest.Click( f, "btnDelete" );
			Apply( f );
		} );
		UiTest.Click( view, "menuCustomData" );

		XmlDocument clients = Call( view, "ClientMonSvr", "get_client_list", "" );
		// The assertion expects 5 clients that still carry Department, while no client keeps
		// Owner.
		Assert.Equal( 5, clients.SelectNodes( "//client[custom-data/custom/@caption='Department']" ).Count );
		Assert.Empty( clients.SelectNodes( "//custom[@caption='Owner']" ).Cast<XmlNode>() );
		view.Close();
	}

	[Fact]
	public void AddEmptyCaption_IsRefused()
	{
		CAmConsoleView view = OpenMonitor();
		int fields = 0;
		OnCustomDataDlg( f => { UiTest.Click( f, "btnAdd" ); fields = UiTest.Get<Hashtable>( f, "CustomDataList" ).Count; } );
		// A caption of only a space is refused with a message box. The field count stays at 2, the
		// same as before the Add.
		UiTest.Answer( a => { UiTest.Get<TextBox>( a, "txtCaption" ).Text = " "; UiTest.Click( a, "btnOK" ); return true; } );
		UiTest.Click( view, "menuCustomData" );

		Assert.Contains( "Please input caption.", string.Join( "|", UiTest.Boxes ) );
		Assert.Equal( 2, fields );
		view.Close();
	}

	[Fact]
	public void ClientsTaking_RunNow_RunsToIdleWithCounts()
	{
		CAmConsoleView view = OpenMonitor();
		string seen = "", labels = "", row = "";
		UiTest.Answer( d =>
		{
			// Posted so that the dialog is showing. Run becomes usable only after enum_job has
			// answered.
			d.BeginInvoke( (MethodInvoker)delegate
			{
				Button run = UiTest.Get<Button>( d, "btnRun" );
				UiTest.Until( () => run.Enabled, "enum_job" );
				UiTest.Click( d, "btnRun" );
				Label status = UiTest.Get<Label>( d, "labStatus" );
				// Each poll adds the status text to seen, so the "is running" state is recorded
				// even though the wait ends at idle.
				UiTest.Until( () => { seen += status.Text + ";"; return status.Text.EndsWith( "idle." ); }, "idle", 15000 );
				foreach ( string lab in new string[] { "labStatus", "labTry", "labTaken", "labFailed" } )
					labels += UiTest.Get<Label>( d, lab ).Text + ";";
				foreach ( ListViewItem item in UiTest.Get<ListView>( d, "lvClients" ).Items )
					row += item.Text + "=" + item.SubItems[1].Text + ( "" == item.SubItems[2].Text ? "" : "+" ) + ";";
				d.Close();
			} );
			return true;
		} );
		UiTest.Click( view, "menuClientsTaking" );

		Assert.Contains( "is running", seen );
		Assert.Equal( "Clients taking process is idle.;Try: 5 clients;Taken: 3 clients;Failed: 2 clients;", labels );
		Assert.Contains( "PC-SALES01=Taken+;", row );
		Assert.Contains( "PC-LAB05=Failed: no answer;", row );
		view.Close();
	}

	// Opens Clients Taking's Schedule, changes the seeded task (Monday and Thursday 09:30) once it
	// has loaded, OKs it, and returns the task the server then holds.
	static CSchedTask Schedule( Action<Form> change )
	{
		CAmConsoleView view = OpenMonitor();
		// Clients Taking opens Schedule on a click posted to it, and closes once the Schedule
		// dialog returns.
		UiTest.Answer( d => { d.BeginInvoke( (MethodInvoker)delegate { UiTest.Click( d, "btnSchedule" ); d.Close(); } ); return true; } );
		UiTest.Answer( s =>
		{
			// Declines until Thursday is checked, which means the seeded task has loaded into the
			// dialog.
			if ( !UiTest.Get<CheckBox>( s, "chkThursday" ).Checked ) return false;
			change( s );
			UiTest.Click( s, "btnOK" );
			return true;
		} );
		// This answer confirms the "Setting schedule succeeds." box that the assertion reads.
		UiTest.Answer( DialogResult.OK );
		UiTest.Click( view, "menuClientsTaking" );

		Assert.Contains( "Setting schedule succeeds.", string.Join( "|", UiTest.Boxes ) );
		CSchedTask task = new CSchedTask();
		// The task is read back from the server after OK, and FromXml must accept the returned
		// task element.
		Assert.True( task.FromXml( Call( view, "ServerAdmin", "get_schedule", "<parameters><param name='taskname' value='ClientTaking'/></parameters>" )
			.SelectSingleNode( "/details/function/task" ) ) );
		view.Close();
		return task;
	}

	[Fact]
	public void Schedule_SetThenGet_RoundTrips()
	{
		CSchedTask task = Schedule( s =>
		{
			// Unchecking Thursday leaves Monday as the single weekly entry.
			UiTest.Get<CheckBox>( s, "chkThursday" ).Checked = false;
			UiTest.Get<CheckBox>( s, "chkEveryMonth" ).Checked = true;
			// Index 14 is day 15. Today plus 2 hours is 2:00. Together they give "15 2:00".
			UiTest.Get<ComboBox>( s, "cboMonthDay" ).SelectedIndex = 14;
			UiTest.Get<DateTimePicker>( s, "dtMonthTime" ).Value = DateTime.Today.AddHours( 2 );
		} );
		Assert.Equal( "create_job", task.FunctionName );
		Assert.Single( task.Weekly );
		// Every month gives 12 monthly entries.
		Assert.Equal( 12, task.Monthly.Count );
		CSchedTask.SMonthly month = (CSchedTask.SMonthly)task.Monthly[0];
		Assert.Equal( "15 2:00", month.Day + " " + month.Hour + ":" + month.Minute.ToString( "00" ) );
	}

	[Fact]
	public void Schedule_MonthlyWithNoDayChosen_RunsOnTheFirst()
	{
		// Monthly is checked but no day is chosen. The stored day is 1.
		CSchedTask task = Schedule( s => UiTest.Get<CheckBox>( s, "chkEveryMonth" ).Checked = true );
		Assert.Equal( 1, ((CSchedTask.SMonthly)task.Monthly[0]).Day );
	}
}
