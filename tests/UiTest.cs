using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using LanriDor.AppMon.AdminConsole;
using LanriDor.AppMon.AmAdminConsole;
using Xunit;

// Window tests share one display and Application state: run them one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

// Window-test helper: opens a view as the console start joins it, pumps the message loop, and
// answers modal boxes and dialogs (queued answers, taken in order) that a click opens.
static class UiTest
{
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>"Caption: text" of every modal form seen since Open, in order.</summary>
	public static List<string> Boxes = new List<string>();
	static Queue<Func<Form, bool>> answers = new Queue<Func<Form, bool>>();
	static Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();

	/// <summary>Opens the view with the stand-in as its engine and shows it (wait for its replies with Until).</summary>
	public static CAmConsoleView Open( string name )
	{
		// The stand-in posts replies to the caller's context (Mono installs this one with the first control).
		if ( !(SynchronizationContext.Current is WindowsFormsSynchronizationContext) )
			SynchronizationContext.SetSynchronizationContext( new WindowsFormsSynchronizationContext() );
		Boxes.Clear(); answers.Clear(); seen.Clear();
		IAmConsoleViewFactory factory = new CAmConsoleViewFactory();
		XmlDocument views = new XmlDocument();
		views.LoadXml( factory.GetViewList() );
		string service = views.SelectSingleNode( "/views/view[@name='" + name + "']/@service" ).Value;
		CAmConsoleView view = CAdminConsole.OpenView( factory, name, "localhost", service );
		System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer();
		watch.Interval = 50;
		watch.Tick += delegate { Watch(); };
		view.Disposed += delegate { watch.Dispose(); };
		watch.Start();
		view.Show();
		Until( () => view.Visible, "the view" );
		return view;
	}

	/// <summary>The view's small header text (status such as "Querying...").</summary>
	public static string Status( CAmConsoleView view ) { return Get<Label>( view, "labSmallText" ).Text; }

	/// <summary>Pumps the message loop until cond holds; fails the test after timeout.</summary>
	public static void Until( Func<bool> cond, string what, int timeoutMs = 10000 )
	{
		DateTime end = DateTime.Now.AddMilliseconds( timeoutMs );
		while ( !cond() )
		{
			Assert.True( DateTime.Now < end, "Timed out waiting for " + what + "; boxes: " + string.Join( " | ", Boxes ) );
			Application.DoEvents();
			Thread.Sleep( 10 );
		}
	}

	/// <summary>Pumps the message loop for ms milliseconds.</summary>
	public static void Pump( int ms )
	{
		DateTime end = DateTime.Now.AddMilliseconds( ms );
		while ( DateTime.Now < end ) { Application.DoEvents(); Thread.Sleep( 10 ); }
	}

	/// <summary>Queues an answer for the next modal form; it returns false to be asked again on
	/// the next tick (e.g. until a list has filled). A modal with no answer queued is cancelled.
	/// An answer that clicks a button opening another modal must click later: f.BeginInvoke(...).</summary>
	public static void Answer( Func<Form, bool> answer ) { answers.Enqueue( answer ); }

	/// <summary>Queues closing the next modal form (a message box too) with result.</summary>
	public static void Answer( DialogResult result ) { Answer( f => { f.DialogResult = result; return true; } ); }

	static void Watch()
	{
		List<Form> forms = new List<Form>();
		foreach ( Form f in Application.OpenForms ) forms.Add( f );
		foreach ( Form f in forms )
		{
			if ( !f.Modal || !f.Visible || f.IsDisposed )
				continue;
			if ( seen.ContainsKey( f ) )
			{
				// Answered yet still open after 10 s (e.g. its OK was refused): cancel it, never hang.
				if ( DateTime.Now > seen[f] ) { seen[f] = DateTime.MaxValue; Boxes.Add( "Stuck: " + TextOf( f ) ); f.DialogResult = DialogResult.Cancel; }
				continue;
			}
			seen[f] = DateTime.Now.AddSeconds( 10 );
			if ( answers.Count == 0 ) { Boxes.Add( TextOf( f ) ); f.DialogResult = DialogResult.Cancel; }
			else if ( answers.Peek()( f ) ) { answers.Dequeue(); Boxes.Add( TextOf( f ) ); }
			else seen.Remove( f );
		}
	}

	/// <summary>"Caption: text" of a message box, or the form's caption.</summary>
	public static string TextOf( Form f )
	{
		FieldInfo text = f.GetType().GetField( "msgbox_text", Any );
		return null == text ? f.Text : f.Text + ": " + text.GetValue( f );
	}

	/// <summary>Clicks a button or menu item held in a (private) field, or calls a handler method.</summary>
	public static void Click( object owner, string member )
	{
		FieldInfo field = Find( owner.GetType(), member );
		object target = null == field ? null : field.GetValue( owner );
		if ( target is Button ) ((Button)target).PerformClick();
		else if ( target is MenuItem ) ((MenuItem)target).PerformClick();
		else owner.GetType().GetMethod( member, Any ).Invoke( owner, new object[] { owner, EventArgs.Empty } );
	}

	/// <summary>A (private) field or property of owner or its base classes.</summary>
	public static T Get<T>( object owner, string member )
	{
		FieldInfo field = Find( owner.GetType(), member );
		if ( null != field ) return (T)field.GetValue( owner );
		return (T)owner.GetType().GetProperty( member, Any ).GetValue( owner, null );
	}

	static FieldInfo Find( Type type, string name )
	{
		for ( ; null != type; type = type.BaseType )
		{
			FieldInfo field = type.GetField( name, Any | BindingFlags.DeclaredOnly );
			if ( null != field ) return field;
		}
		return null;
	}
}
