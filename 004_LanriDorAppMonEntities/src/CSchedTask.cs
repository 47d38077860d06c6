/*
 * Holds a named task, the function and module it calls along with raw parameter XML, and a
 * schedule made of an optional one-time moment plus lists of weekly and monthly times. CheckAlarm
 * truncates a moment to the minute and tests it against every entry. AddWeekly and AddMonthly
 * first remove an identical entry, so entries added through them are not duplicated. ToXml and
 * FromXml map the whole object to a task element with function and schedule children, writing
 * times in invariant-culture form.
 */
using System;
using System.Collections;
using System.Xml;
using System.Globalization;

namespace LanriDor.AppMon.Entities
{
	public class CSchedTask:IAmXmlEntity
	{
		public string TaskName = "";
		public string FunctionName = "";
		public string ModuleName = "";
		public string Parameters = "";

		/// <summary>
		/// DateTime.MinValue means no one-time run, and ToXml then omits the onetime element.
		/// </summary>
		public DateTime OneTime = DateTime.MinValue;
		/// <summary>
		/// Holds boxed SMonthly values, and Weekly holds SWeekly values; the code casts each
		/// element to that struct.
		/// </summary>
		public ArrayList Monthly = new ArrayList();
		public ArrayList Weekly = new ArrayList();

		public struct SMonthly{ public int Hour; public int Minute; public int Day; public int Month; }
		public struct SWeekly{ public int Hour; public int Minute; public int Weekday; }

		/// <summary>
		/// CSchedTask のコンストラクタです。
		/// </summary>
		public CSchedTask()
		{
		}

		/// <summary>
		/// 設定されている時刻に一致しているかを確かめる
		/// </summary>
		public bool CheckAlarm( DateTime dt )
		{
			// Formatting to yyyy/MM/dd HH:mm and parsing back drops seconds and fractions, so
			// 10:30:45.123 becomes 10:30:00 and can equal a OneTime set to the minute.
			dt = Convert.ToDateTime( dt.ToString( "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture ),
										CultureInfo.InvariantCulture );
			if ( dt == OneTime ) return true;

			foreach ( SWeekly w in Weekly )
			{
				// DayOfWeek numbers Sunday as 0 through Saturday as 6, which is the Weekday range.
				int dow = (int)(dt.DayOfWeek);

				if ( w.Weekday == dow && w.Hour == dt.Hour && w.Minute == dt.Minute )
					return true;
			}
			// A monthly entry must match month, day, hour and minute.
			foreach ( SMonthly m in Monthly )
			{
				if ( m.Month == dt.Month && m.Day == dt.Day && m.Hour == dt.Hour && m.Minute == dt.Minute )
					return true;
			}

			return false;
		}

		/// <summary>
		/// 毎週の指定曜日、指定時間に処理するように追加する。
		/// </summary>
		/// <param name="hour">時（0～23）</param>
		/// <param name="minute">分（0～59）</param>
		/// <param name="weekday">曜日（0：日曜～6：土曜</param>
		public void AddWeekly( int hour, int minute, int weekday )
		{	
			// Removing an identical entry first keeps repeated calls from adding copies.
			RemoveWeekly( hour, minute, weekday );
			SWeekly weekly = new SWeekly();
			weekly.Hour = hour;		weekly.Minute = minute;		weekly.Weekday = weekday;
			Weekly.Add( weekly );
		}
		/// <summary>
		/// 毎週の指定曜日、指定時間の処理を削除する。
		/// </summary>
		/// <param name="hour">時（0～23）</param>
		/// <param name="minute">分（0～59）</param>
		/// <param name="weekday">曜日（0：日曜～6：土曜</param>
		public void RemoveWeekly( int hour, int minute, int weekday )
		{	
			// Only the first match is removed.
			for ( int i=0; i<Weekly.Count; i++ )
			{
				SWeekly weekly = (SWeekly)Weekly[ i ];
				if ( weekly.Hour == hour && weekly.Minute == minute && weekly.Weekday == weekday )
				{
					Weekly.RemoveAt( i );
					return;
				}
			}
		}

		/// <summary>
		/// 毎月の指定日、指定時間に処理するように追加する。
		/// </summary>
		/// <param name="hour">時（0～23）</param>
		/// <param name="minute">分（0～59）</param>
		/// <param name="day">日（1～31）</param>
		/// <param name="month">月（1～12）</param>
		public void AddMonthly( int hour, int minute, int day, int month )
		{	
			RemoveMonthly( hour, minute, day, month );
			SMonthly monthly = new SMonthly();
			monthly.Hour = hour;	monthly.Minute = minute;	monthly.Day = day;	monthly.Month = month;
			Monthly.Add( monthly );
		}
		/// <summary>
		/// 毎月の日時、指定時間の処理を削除する。
		/// </summary>
		/// <param name="hour">時（0～23）</param>
		/// <param name="minute">分（0～59）</param>
		/// <param name="day">日（1～31）</param>
		/// <param name="month">月（1～12）</param>
		public void RemoveMonthly( int hour, int minute, int day, int month )
		{					
			for ( int i=0; i<Monthly.Count; i++ )
			{
				SMonthly monthly = (SMonthly)Monthly[ i ];
				if ( monthly.Hour == hour && monthly.Minute == minute && monthly.Day == day && monthly.Month == month )
				{
					Monthly.RemoveAt( i );
					return;
				}
			}
		}

		/// <summary>
		/// Clears the three schedule parts only; task, function and parameters stay.
		/// </summary>
		public void ResetSchedule()
		{
			OneTime = System.DateTime.MinValue;
			Monthly.Clear();
			Weekly.Clear();
		}

		public string ToXml()
		{
			string prm;
			prm  = string.Format("<task name='{0}'>\n", CAmEntityHelper.CorrectXmlString(TaskName) );
			// Parameters is inserted unescaped as the function element's content and is read back
			// from InnerXml, so it has to be well-formed XML or plain text.
			prm += string.Format("<function name='{0}' module='{1}'>\n{2}\n</function>\n", CAmEntityHelper.CorrectXmlString(FunctionName), CAmEntityHelper.CorrectXmlString(ModuleName), Parameters );
			prm += "<schedule>";

			if( DateTime.MinValue != OneTime )
				prm += String.Format("<onetime datetime='{0}'/>\n", OneTime.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture ));

			if( null != Weekly )
				foreach( SWeekly week in Weekly )
					prm += String.Format("<weekly time='{0}:{1}' day='{2}'/>\n", week.Hour.ToString("0#"), week.Minute.ToString("0#"), week.Weekday);
			if( null != Monthly )
				foreach( SMonthly month in Monthly )
					prm += String.Format("<monthly time='{0}:{1}' day='{2}' month='{3}'/>\n", month.Hour.ToString("0#"), month.Minute.ToString("0#"), month.Day, month.Month);

			prm += "</schedule>\n</task>\n";
			return ( prm );
		}
		public string ToXml(object param)
		{
			return ToXml();
		}

		public bool FromXml(string xml)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml( xml );
			System.Xml.XmlNode node = doc.SelectSingleNode("/task");
			if ( null == node )		return false;
			return FromXml( node );
		}
		public bool FromXml(XmlNode node)
		{
			// A missing attribute, a bad number or a bad date throws inside the try, and false is
			// returned with whatever had been read before the failure kept.
			bool ret = false;
			try
			{
				this.TaskName = node.Attributes["name"].InnerText;
				foreach( XmlNode xn in node.ChildNodes )
				{
					// Names are compared lower-cased, so Function or SCHEDULE are also accepted.
					string name = xn.Name.ToLower();
					if( "function" == name )
					{
						this.FunctionName = xn.Attributes["name"].InnerText;
						this.ModuleName = xn.Attributes["module"].InnerText;
						this.Parameters = xn.InnerXml;
					}
					else if( "schedule" == name )
					{
						// A schedule element replaces the whole existing schedule; without one,
						// the current schedule stays.
						Weekly.Clear();
						Monthly.Clear();
						OneTime = DateTime.MinValue;

						foreach( XmlNode schedule in xn.ChildNodes )
						{
							name = schedule.Name.ToLower();
							if( "weekly" == name )
							{
								SWeekly week;
								// The time is split at ':', so '7:5' gives hour 7 and minute 5,
								// while text without a colon throws when t[1] is read.
								string[] t = schedule.Attributes["time"].InnerText.Split(":".ToCharArray());
								week.Hour = Int32.Parse(t[0]);
								week.Minute = Int32.Parse(t[1]);
								week.Weekday = Int32.Parse(schedule.Attributes["day"].InnerText);
								Weekly.Add( week );
							}
							else if( "monthly" == name )
							{
								SMonthly month;
								string[] t = schedule.Attributes["time"].InnerText.Split(":".ToCharArray());
								month.Hour = Int32.Parse(t[0]);
								month.Minute = Int32.Parse(t[1]);
								month.Day = Int32.Parse(schedule.Attributes["day"].InnerText);
								month.Month = Int32.Parse(schedule.Attributes["month"].InnerText);
								Monthly.Add( month );
							}
							else if( "onetime" == name )
							{
								this.OneTime = Convert.ToDateTime( schedule.Attributes["datetime"].InnerText, CultureInfo.InvariantCulture );
							}
						}
					}
				}
				ret = true;
			}
			catch{}
			
			return ret;
		}

		public override string ToString()
		{
			// Goes through the interface and returns the same text as ToXml().
			return ((IAmXmlEntity)this).ToXml();
		}
	}
}
