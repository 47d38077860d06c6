using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using LanriDor.AppMon;
using LanriDor.AppMon.AmAdminConsole;
using Xunit;

// The User Accounts and User Groups views as the console start opens them, against the server
// stand-in seeded by AmServerSeed/secureadmin.xml (admin, bob, kim; Administrators, ops, reports).
public class UserGroupViewTests
{
	static ListView List( CAmConsoleView view, int count )
	{
		ListView list = UiTest.Get<ListView>( view, "lvDetails" );
		// Blocks until the list holds exactly count rows; it fails after the Until timeout.
		UiTest.Until( () => list.Items.Count == count, count + " rows" );
		return list;
	}

	static string Row( ListView list, string name )
	{
		foreach ( ListViewItem item in list.Items )
			if ( item.Text == name ) return item.SubItems[1].Text;
		return null;
	}

	static void Select( ListView list, string name )
	{
		foreach ( ListViewItem item in list.Items )
			item.Selected = item.Text == name;
	}

	static XmlElement Stored( CAmConsoleView view, string xpath )
	{
		return (XmlElement)UiTest.Get<XmlDocument>( view.QueryEngine, "Store" ).SelectSingleNode( "/store/secureadmin/" + xpath );
	}

	// Answers the user/group dialog once its check list has arrived: name (create only), password
	// and confirmation (null leaves them), the names to check (null leaves them), then OK; a
	// dialog that refuses OK is cancelled.
	static Func<Form, bool> Fill( string name, string password, string confirm, params string[] check )
	{
		return f =>
		{
			CheckedListBox list = UiTest.Get<CheckedListBox>( f, "clbList" );
			// The check list arrives after the dialog opens; false makes Watch ask again on the
			// next tick.
			if ( 0 == list.Items.Count ) return false;
			if ( null != name ) UiTest.Get<TextBox>( f, "txtName" ).Text = name;
			if ( null != password )
			{
				UiTest.Get<TextBox>( f, "txtPassword" ).Text = password;
				// The confirmation is set only with a password, so a null password leaves both
				// fields untouched.
				UiTest.Get<TextBox>( f, "txtConfirm" ).Text = confirm;
			}
			// A null check leaves the ticks as loaded; otherwise exactly the named items end up
			// ticked.
			for ( int i = 0; null != check && i < list.Items.Count; i++ )
				list.SetItemChecked( i, Array.IndexOf( check, list.Items[i] ) >= 0 );
			// Clicked later, because OK may open an information or error box, and opening it
			// inside the timer tick would block Watch from answering it.
			f.BeginInvoke( (MethodInvoker)delegate
			{
				UiTest.Click( f, "btnOK" );
				// OK refused leaves DialogResult None; cancelling then ends the dialog's modal
				// loop.
				if ( DialogResult.None == f.DialogResult ) f.DialogResult = DialogResult.Cancel;
			} );
			return true;
		};
	}

	static string Hash( string text )
	{
		// Matches the server's stored form: Base64 of the hash of UTF-8 bytes. Callers pass name
		// then password, e.g. "lee" + "secret" = "leesecret".
		return Convert.ToBase64String( new CAmSecurityCli().Hash( Encoding.UTF8.GetBytes( text ) ) );
	}

	[Fact]
	public void UserAccountsListsUsersWithTheirGroups()
	{
		using ( CAmConsoleView view = UiTest.Open( "User Accounts" ) )
		{
			ListView list = List( view, 3 );
			Assert.Equal( "ops,reports", Row( list, "kim" ) );
			Assert.Equal( "Administrators", Row( list, "admin" ) );
			Assert.Equal( "User Account on localhost", view.Text );
		}
	}

	[Fact]
	public void UserAccountsCreatesUserWithHashedPassword()
	{
		using ( CAmConsoleView view = UiTest.Open( "User Accounts" ) )
		{
			ListView list = List( view, 3 );
			UiTest.Answer( Fill( "lee", "secret", "secret", "ops" ) );
			UiTest.Click( view, "btnNew" );
			List( view, 4 );
			Assert.Equal( "ops", Row( list, "lee" ) );
			Assert.Equal( Hash( "leesecret" ), Stored( view, "users/user[@name='lee']" ).GetAttribute( "password" ) );
			// The dialog's caption is recorded first, then the confirmation box.
			Assert.Equal( new[] { "New User", "Information: User created." }, UiTest.Boxes );
		}
	}

	[Fact]
	public void UserAccountsEditKeepsPasswordLeftAsIs()
	{
		using ( CAmConsoleView view = UiTest.Open( "User Accounts" ) )
		{
			ListView list = List( view, 3 );
			// Taken before the edit, to show an untouched password field sends no new hash.
			string hash = Stored( view, "users/user[@name='kim']" ).GetAttribute( "password" );
			Select( list, "kim" );
			UiTest.Answer( Fill( null, null, null, "Administrators", "ops" ) );
			UiTest.Click( view, "menuEdit" );
			UiTest.Until( () => "Administrators,ops" == Row( list, "kim" ), "kim's new groups" );
			Assert.Equal( hash, Stored( view, "users/user[@name='kim']" ).GetAttribute( "password" ) );
			Assert.Equal( "Edit User", UiTest.Boxes[0] );
		}
	}

	[Fact]
	public void UserAccountsEditSendsNewPasswordHash()
	{
		using ( CAmConsoleView view = UiTest.Open( "User Accounts" ) )
		{
			Select( List( view, 3 ), "bob" );
			UiTest.Answer( Fill( null, "pw2", "pw2", null ) );
			UiTest.Click( view, "btnEdit" );
			UiTest.Until( () => UiTest.Boxes.Contains( "Information: User updated." ), "the update" );
			Assert.Equal( Hash( "bobpw2" ), Stored( view, "users/user[@name='bob']" ).GetAttribute( "password" ) );
		}
	}

	[Fact]
	public void UserDialogRefusesPasswordsThatDoNotMatch()
	{
		using ( CAmConsoleView view = UiTest.Open( "User Accounts" ) )
		{
			List( view, 3 );
			UiTest.Answer( Fill( "lee", "one", "two" ) );
			// The second answer closes the mismatch error box; the dialog then refuses OK and Fill
			// cancels it.
			UiTest.Answer( DialogResult.OK );
			UiTest.Click( view, "btnNew" );
			Assert.Equal( new[] { "New User", "Error: The passwords do not match." }, UiTest.Boxes );
			// The modal loop has ended by the time Click returns, so nothing can be stored after
			// this check.
			Assert.Null( Stored( view, "users/user[@name='lee']" ) );
		}
	}

	[Theory]
	[InlineData( "User Accounts", "bob", "btnRemove", "user" )]
	[InlineData( "User Groups", "reports", "menuRemove", "group" )]
	public void ViewRemovesOnYesOnly( string name, string row, string member, string kind )
	{
		using ( CAmConsoleView view = UiTest.Open( name ) )
		{
			ListView list = List( view, 3 );
			Select( list, row );
			UiTest.Answer( DialogResult.No );
			UiTest.Click( view, member );
			// Gives a wrongly sent removal time to arrive before the count is checked.
			UiTest.Pump( 200 );
			Assert.Equal( 3, list.Items.Count );
			UiTest.Answer( DialogResult.Yes );
			UiTest.Click( view, member );
			List( view, 2 );
			Assert.Null( Row( list, row ) );
			// Boxes[0] is the question answered No; this is the second one, answered Yes.
			Assert.Equal( "Question: Do you want to remove " + kind + " '" + row + "'?", UiTest.Boxes[1] );
		}
	}

	[Theory]
	[InlineData( "User Accounts", "bob", "x", "Error: User 'bob' already exists." )]
	[InlineData( "User Groups", "ops", null, "Error: Group 'ops' already exists." )]
	public void ViewShowsServerRefusal( string name, string existing, string password, string expected )
	{
		using ( CAmConsoleView view = UiTest.Open( name ) )
		{
			List( view, 3 );
			// Groups have no password fields, so null leaves them alone.
			UiTest.Answer( Fill( existing, password, password, null ) );
			UiTest.Click( view, "btnNew" );
			UiTest.Until( () => UiTest.Boxes.Count == 2, "the error box" );
			Assert.Equal( expected, UiTest.Boxes[1] );
		}
	}

	[Fact]
	public void UserGroupsListsGroupsWithModules()
	{
		using ( CAmConsoleView view = UiTest.Open( "User Groups" ) )
		{
			ListView list = List( view, 3 );
			Assert.Equal( "ClientMonSvr,SecureAdmin,ServerAdmin", Row( list, "Administrators" ) );
			Assert.Equal( "ClientMonSvr", Row( list, "ops" ) );
			// A group the server marks not editable can be neither edited nor removed.
			Select( list, "Administrators" );
			Assert.False( UiTest.Get<Button>( view, "btnEdit" ).Enabled || UiTest.Get<Button>( view, "btnRemove" ).Enabled );
			// nor through the menu's keys, Del and F2
			foreach ( Keys key in new Keys[] { Keys.Delete, Keys.F2 } )
			{
				// 0x100 is WM_KEYDOWN, sent through the form's shortcut handling as the menu would
				// receive it.
				Message msg = Message.Create( view.Handle, 0x100, (IntPtr)key, IntPtr.Zero );
				typeof(Form).GetMethod( "ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( view, new object[] { msg, key } );
			}
			// No box means neither key opened a dialog or a removal question.
			Assert.Empty( UiTest.Boxes );
			Select( list, "ops" );
			Assert.True( UiTest.Get<Button>( view, "btnEdit" ).Enabled && UiTest.Get<Button>( view, "btnRemove" ).Enabled );
		}
	}

	[Fact]
	public void UserGroupsCreatesGroupWithModulesFromServices()
	{
		using ( CAmConsoleView view = UiTest.Open( "User Groups" ) )
		{
			ListView list = List( view, 3 );
			UiTest.Answer( f =>
			{
				CheckedListBox modules = UiTest.Get<CheckedListBox>( f, "clbList" );
				// Waits until all three services are listed, with ServerAdmin third, before
				// filling the dialog.
				return modules.Items.Count == 3 && "ServerAdmin" == (string)modules.Items[2] && Fill( "audit", null, null, "SecureAdmin", "ServerAdmin" )( f );
			} );
			UiTest.Click( view, "btnNew" );
			List( view, 4 );
			Assert.Equal( "SecureAdmin,ServerAdmin", Row( list, "audit" ) );
			Assert.Equal( new[] { "New Group", "Information: Group created." }, UiTest.Boxes );
		}
	}

	[Fact]
	public void UserGroupsEditsModules()
	{
		using ( CAmConsoleView view = UiTest.Open( "User Groups" ) )
		{
			ListView list = List( view, 3 );
			Select( list, "reports" );
			UiTest.Answer( Fill( null, null, null, "ClientMonSvr", "SecureAdmin" ) );
			UiTest.Click( view, "btnEdit" );
			UiTest.Until( () => "ClientMonSvr,SecureAdmin" == Row( list, "reports" ), "the new modules" );
			Assert.Equal( "Edit Group", UiTest.Boxes[0] );
		}
	}
}
