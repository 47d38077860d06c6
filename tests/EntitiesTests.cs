/*
 * Checks the XML entity classes the console and server exchange. Each record is read with FromXml
 * from a string or an element and compared field by field, then written with ToXml and read into a
 * fresh object whose ToXml must match. The two constants hold a sample client record and a
 * scheduled task. The theories feed malformed entries and expect FromXml to return false rather
 * than throw.
 */
using System;
using System.Collections;
using System.Xml;
using LanriDor.AppMon.Entities;
using Xunit;

public class EntitiesTests
{
	// One client of get_client_list, as the server sends it (notes/protocol.md).
	const string Client = "<client aid='1' postal-code='{1111}' machine-name='PC-01' ip='192.0.2.11' port='8086' mac-address='00-11-22-33-44-55' prev-aid='-1' changed-state='1' os='Windows XP' os-version='5.1.2600' regist-time='2005/06/01 10:00:00' agent-version='2.0.1' status='online'>"
		+ "<custom-data><custom caption='Department' value='Sales' custom-id='1' custom-type='1' obsolete='0'><custom-group value='Sales'/><custom-group value='R&amp;D'/><custom-group value='Sales'/></custom>"
		+ "<custom caption='Owner' value=\"O'Neil\" custom-id='2' custom-type='0' obsolete='0'/><custom caption='NoId' value='x'/></custom-data>"
		+ "<changed-cat><category path='/details/software'/><category path=''/></changed-cat></client>";

	/// <summary>
	/// The schedule holds one entry of each kind; SchedTaskCheckAlarm relies on the weekly day 1
	/// and the monthly day 15 of month 1.
	/// </summary>
	const string Task = "<task name='ClientTaking'><function name='create_job' module='ClientMonSvr'><parameters><param name='jobname' value='client_taking'/></parameters></function>"
		+ "<schedule><onetime datetime='2005/06/10 09:30'/><weekly time='09:30' day='1'/><monthly time='02:00' day='15' month='1'/></schedule></task>";

	[Fact]
	public void AgentRecReadsClientAndWritesItBack()
	{
		CAgentRec rec = new CAgentRec();
		Assert.True( rec.FromXml( Client ) );
		Assert.Equal( "{1111}|PC-01|192.0.2.11|1|online|2.0.1", string.Join( "|", rec.PostalCode, rec.MachineName, rec.IP, rec.ChangedState, rec.Status, rec.AgentVersion ) );
		// The entry without custom-id is dropped, the duplicate group value kept once, the empty path skipped.
		Assert.Equal( 2, rec.CustomData.Count );
		CCustomData dept = (CCustomData)rec.CustomData[0], owner = (CCustomData)rec.CustomData[1];
		Assert.Equal( 2, dept.GroupValues.Count );
		// The &amp; in the attribute is read back as a plain ampersand.
		Assert.True( dept.GroupValues.ContainsKey( "R&D" ) );
		// An entry with no custom-group children leaves GroupValues null, not empty.
		Assert.Null( owner.GroupValues );
		Assert.Equal( "O'Neil", owner.Value );
		Assert.Equal( new object[] { "/details/software" }, rec.ChangedCat.ToArray() );

		// Changed categories are edited and the record written back; the other side reads the same record.
		rec.ChangedCat.Add( "/details/storage/disk_drives" );
		CAgentRec back = new CAgentRec();
		Assert.True( back.FromXml( rec.ToXml() ) );
		// Equal ToXml output and the same Value after a second read show the apostrophe and
		// ampersand are escaped when written.
		Assert.Equal( rec.ToXml(), back.ToXml() );
		Assert.Equal( 2, back.ChangedCat.Count );
		Assert.Equal( "O'Neil", ((CCustomData)back.CustomData[1]).Value );
	}

	[Fact]
	public void AgentRecChangedCatOnlyWhenChangedAndReuseKeepsMissingFields()
	{
		CAgentRec rec = new CAgentRec();
		rec.FromXml( Client );
		// The same record is reused for the next row: missing attributes keep their values, lists are refilled.
		XmlDocument doc = new XmlDocument();
		// Port "x" is not a number, and the old 8086 is expected to stay while FromXml still
		// returns true.
		doc.LoadXml( "<client aid='2' changed-state='2' port='x'><changed-cat><category path='/details/software'/></changed-cat></client>" );
		Assert.True( rec.FromXml( doc.DocumentElement ) );
		Assert.Equal( 2, rec.AID );
		Assert.Equal( 8086, rec.Port );
		Assert.Equal( "PC-01", rec.MachineName );
		Assert.Empty( rec.CustomData );
		// With changed-state 2 the listed category is not kept, and the custom data from the
		// previous read is cleared.
		Assert.Empty( rec.ChangedCat );
		rec.ChangedCat.Add( "/details/software" );
		// Even with a category added, ToXml writes no changed-cat element for this record.
		Assert.DoesNotContain( "changed-cat", rec.ToXml() );
		// A root element other than client is rejected.
		Assert.False( rec.FromXml( "<agent/>" ) );
	}

	[Fact]
	public void CategoryAndNonAgentReadAndWriteBack()
	{
		string cat = "<category cid='2' parent-cid='1' display-name='Disk &amp; Drives' fullpath='/details/storage/disk_drives' monitored='true' reported='false' viewed='true'/>";
		CItemCategory c = new CItemCategory();
		Assert.True( c.FromXml( cat ) );
		// The "true" and "false" attributes are parsed to bools, and the display name is
		// unescaped.
		Assert.Equal( "2|1|Disk & Drives|True|False|True", string.Join( "|", c.CID, c.ParentCID, c.DisplayName, c.Monitored, c.Reported, c.Viewed ) );
		// Exact string equality pins attribute order, single quotes and the &amp; escape in ToXml.
		Assert.Equal( cat, c.ToXml() );

		CNonAgentRec n = new CNonAgentRec(), back = new CNonAgentRec();
		Assert.True( n.FromXml( "<client machine-name='PRINTSRV' ip='192.0.2.99'/>" ) );
		Assert.True( back.FromXml( n.ToXml() ) );
		Assert.Equal( "PRINTSRV 192.0.2.99", back.MachineName + " " + back.IP );
	}

	/// <summary>
	/// Cases in order: viewed missing, cid not a number, wrong element name.
	/// </summary>
	[Theory]
	[InlineData( "<category cid='2' parent-cid='1' display-name='D' fullpath='/details/d' monitored='true' reported='true'/>" )]
	[InlineData( "<category cid='two' parent-cid='1' display-name='D' fullpath='/details/d' monitored='true' reported='true' viewed='true'/>" )]
	[InlineData( "<cat/>" )]
	public void CategoryMissingAttributeOrBadNumberFails( string xml )
	{
		Assert.False( new CItemCategory().FromXml( xml ) );
	}

	[Fact]
	public void SchedTaskReadsScheduleAndWritesItBack()
	{
		CSchedTask task = new CSchedTask();
		Assert.True( task.FromXml( Task ) );
		Assert.Equal( "ClientTaking create_job ClientMonSvr", task.TaskName + " " + task.FunctionName + " " + task.ModuleName );
		// Parameters keeps the raw parameter XML, written with double quotes.
		Assert.Contains( "value=\"client_taking\"", task.Parameters );
		Assert.Equal( new DateTime( 2005, 6, 10, 9, 30, 0 ), task.OneTime );
		CSchedTask.SWeekly w = (CSchedTask.SWeekly)task.Weekly[0];
		CSchedTask.SMonthly m = (CSchedTask.SMonthly)task.Monthly[0];
		// Times are parsed to numbers, so leading zeros drop: weekly 09:30 day 1 and monthly 02:00
		// day 15 month 1 give "9:30:1 2:0:15:1".
		Assert.Equal( "9:30:1 2:0:15:1", string.Format( "{0}:{1}:{2} {3}:{4}:{5}:{6}", w.Hour, w.Minute, w.Weekday, m.Hour, m.Minute, m.Day, m.Month ) );

		// set_schedule sends ToXml; reading it back gives the same task, and a new schedule replaces the old.
		task.AddWeekly( 18, 5, 5 );
		CSchedTask back = new CSchedTask();
		// The monthly entry added before FromXml must be replaced, leaving only the task's single
		// monthly entry.
		back.AddMonthly( 1, 1, 1, 1 );
		Assert.True( back.FromXml( task.ToXml() ) );
		Assert.Equal( task.ToXml(), back.ToXml() );
		Assert.Contains( "<weekly time='18:05' day='5'/>", back.ToXml() );
		Assert.Single( back.Monthly );
	}

	[Fact]
	public void SchedTaskCheckAlarm()
	{
		CSchedTask task = new CSchedTask();
		task.FromXml( Task );
		// One-time 2005/06/10 09:30 (seconds ignored); weekly Monday 09:30; monthly 15 January 02:00.
		Assert.True( task.CheckAlarm( new DateTime( 2005, 6, 10, 9, 30, 45 ) ) );
		// A weekday-1 date at 09:30 matches the weekly entry; the following day at the same time
		// does not.
		Assert.True( task.CheckAlarm( new DateTime( 2005, 6, 13, 9, 30, 0 ) ) );
		Assert.True( task.CheckAlarm( new DateTime( 2006, 1, 15, 2, 0, 0 ) ) );
		Assert.False( task.CheckAlarm( new DateTime( 2005, 6, 10, 9, 31, 0 ) ) );
		Assert.False( task.CheckAlarm( new DateTime( 2005, 6, 14, 9, 30, 0 ) ) );
		// Day 15 at 02:00 matches only in month 1, so the same day and time in month 2 fails.
		Assert.False( task.CheckAlarm( new DateTime( 2006, 2, 15, 2, 0, 0 ) ) );
		// ResetSchedule clears the entries, so the weekly match above no longer fires.
		task.ResetSchedule();
		Assert.False( task.CheckAlarm( new DateTime( 2005, 6, 13, 9, 30, 0 ) ) );
	}

	[Theory]
	[InlineData( "<weekly time='0930' day='1'/>" )]
	[InlineData( "<monthly time='02:xx' day='15' month='1'/>" )]
	[InlineData( "<onetime datetime='someday'/>" )]
	public void SchedTaskWithBadTimeFails( string entry )
	{
		// One bad entry makes the whole task fail to load.
		Assert.False( new CSchedTask().FromXml( "<task name='T'><schedule>" + entry + "</schedule></task>" ) );
	}
}
