// Stand-in for the monitoring server, service ServerAdmin, schedules: get_schedule / set_schedule
// read and replace a task (CSchedTask XML) in the store's <schedules> (seeded by
// AmServerSeed\schedules.xml). A timer, started with the stand-in, checks every
// task with CSchedTask.CheckAlarm and, once in a matching minute, runs the task's function
// (e.g. ClientMonSvr create_job) with the task's parameters.
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Xml;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.Stubs
{
	public partial class CAmServerStub
	{
		/// <summary>How often the timer looks at the schedules.</summary>
		internal static int ScheduleCheckMilliseconds = 5000;

		private Timer scheduleTimer;
		// task name -> the minute its alarm last ran
		private Hashtable lastAlarms = new Hashtable();

		[ServiceFunction("ServerAdmin", "get_schedule")]
		private string GetSchedule(XmlDocument parameters)
		{
			XmlNode task = Area("schedules").SelectSingleNode("task[@name=" + Literal(RequiredParam(parameters, "taskname")) + "]");
			return ReplyInside("get_schedule", null == task ? "" : task.OuterXml);
		}

		[ServiceFunction("ServerAdmin", "set_schedule")]
		private string SetSchedule(XmlDocument parameters)
		{
			XmlElement task = (XmlElement)parameters.SelectSingleNode("/parameters/param[@name='task']/task");
			if ( null == task || !new CSchedTask().FromXml(task) )
				throw new CAmServerException("The task is missing or not valid.");

			XmlNode old = Area("schedules").SelectSingleNode("task[@name=" + Literal(task.GetAttribute("name")) + "]");
			if ( null != old )
				Area("schedules").RemoveChild(old);
			Area("schedules").AppendChild(Store.ImportNode(task, true));
			return ReplyInside("set_schedule", "");
		}

		private void StartScheduler()
		{
			scheduleTimer = new Timer(new TimerCallback(CheckSchedules), null, 0, ScheduleCheckMilliseconds);
		}

		private void CheckSchedules(object state)
		{
			DateTime now = DateTime.Now;
			string minute = Now();
			lock ( StoreLock )
			{
				foreach ( XmlElement node in Area("schedules").SelectNodes("task") )
				{
					CSchedTask task = new CSchedTask();
					if ( !task.FromXml(node) || !task.CheckAlarm(now) || minute == (string)lastAlarms[task.TaskName] )
						continue;
					lastAlarms[task.TaskName] = minute;

					MethodInfo method = (MethodInfo)functions[task.ModuleName + "/" + task.FunctionName];
					XmlDocument doc = new XmlDocument();
					if ( "" != task.Parameters.Trim() )
						doc.LoadXml(task.Parameters.Trim());
					try
					{
						if ( null != method )
							method.Invoke(this, new object[]{ doc });
					}
					catch ( TargetInvocationException )
					{
						// e.g. the job is still running from the last alarm
					}
				}
			}
		}
	}
}
