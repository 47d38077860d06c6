// Stand-in for the monitoring server, service ClientMonSvr, jobs: create_job starts the
// client_taking job on a background thread that goes over the store's clients one by one (an
// online client is taken, an offline one fails), keeping its state in <jobs><job> (status busy,
// progress, started-date, taken-clients = clients tried, failed-clients, one <client> row per
// client with description and last-taken) and idle when done; enum_job returns that element.
// The store is touched under StoreLock.
using System;
using System.Globalization;
using System.Threading;
using System.Xml;

namespace LanriDor.AppMon.Stubs
{
	public partial class CAmServerStub
	{
		/// <summary>Time the job spends on each client.</summary>
		internal static int JobStepMilliseconds = 500;

		private const string ClientTakingJob = "client_taking";

		private static string Now()
		{
			return DateTime.Now.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
		}

		// The job's element, made when create is set; null for a job that never ran.
		private XmlElement Job(string name, bool create)
		{
			if ( ClientTakingJob != name )
				throw new CAmServerException(string.Format("Unknown job '{0}'.", name));
			XmlElement job = (XmlElement)Area("jobs").SelectSingleNode("job[@name=" + Literal(name) + "]");
			if ( null == job && create )
			{
				job = (XmlElement)Area("jobs").AppendChild(Store.CreateElement("job"));
				job.SetAttribute("name", name);
			}
			return job;
		}

		[ServiceFunction("ClientMonSvr", "enum_job")]
		private string EnumJob(XmlDocument parameters)
		{
			XmlElement job = Job(RequiredParam(parameters, "jobname"), false);
			if ( null == job )
				return ReplyInside("enum_job", "");
			job = (XmlElement)job.CloneNode(true);
			if ( "true" != Param(parameters, "details") )
				job.IsEmpty = true;
			return ReplyInside("enum_job", job.OuterXml);
		}

		[ServiceFunction("ClientMonSvr", "create_job")]
		private string CreateJob(XmlDocument parameters)
		{
			XmlElement job = Job(RequiredParam(parameters, "jobname"), true);
			if ( "busy" == job.GetAttribute("status") )
				throw new CAmServerException("The job is already running.");

			job.SetAttribute("status", "busy");
			job.SetAttribute("progress", "0");
			job.SetAttribute("started-date", Now());
			job.SetAttribute("taken-clients", "0");
			job.SetAttribute("failed-clients", "0");

			// One row per client, kept from the last run for its last-taken date.
			XmlElement[] rows = new XmlElement[Area("clients").SelectNodes("client").Count];
			int i = 0;
			foreach ( XmlElement client in Area("clients").SelectNodes("client") )
			{
				XmlElement row = (XmlElement)job.SelectSingleNode("client[@postal-code=" + Literal(client.GetAttribute("postal-code")) + "]");
				if ( null == row )
				{
					row = (XmlElement)job.AppendChild(Store.CreateElement("client"));
					row.SetAttribute("postal-code", client.GetAttribute("postal-code"));
					row.SetAttribute("last-taken", "");
				}
				row.SetAttribute("name", client.GetAttribute("machine-name"));
				row.SetAttribute("description", "Waiting");
				rows[i++] = row;
			}

			Thread thread = new Thread(new ParameterizedThreadStart(RunClientTaking));
			thread.IsBackground = true;
			thread.Start(new object[]{ job, rows });
			return Reply("create_job", "");
		}

		private void RunClientTaking(object state)
		{
			XmlElement job = (XmlElement)((object[])state)[0];
			XmlElement[] rows = (XmlElement[])((object[])state)[1];
			int failed = 0;

			for ( int i = 0; i < rows.Length; i++ )
			{
				Thread.Sleep(JobStepMilliseconds);
				lock ( StoreLock )
				{
					XmlElement client = (XmlElement)Area("clients").SelectSingleNode("client[@postal-code=" + Literal(rows[i].GetAttribute("postal-code")) + "]");
					if ( null == client || "offline" == client.GetAttribute("status") )
					{
						rows[i].SetAttribute("description", "Failed: no answer");
						failed++;
					}
					else
					{
						rows[i].SetAttribute("description", "Taken");
						rows[i].SetAttribute("last-taken", Now());
					}
					job.SetAttribute("progress", ((i + 1) * 100 / rows.Length).ToString());
					job.SetAttribute("taken-clients", (i + 1).ToString());
					job.SetAttribute("failed-clients", failed.ToString());
				}
			}

			lock ( StoreLock )
			{
				job.SetAttribute("progress", "100");
				job.SetAttribute("status", "idle");
			}
		}
	}
}
