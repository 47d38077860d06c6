/*
 * Starts, stops or restarts the Windows services named on the command line, handling each name in
 * order. The first argument picks the mode: "/stop", "/restart" with an optional pause in seconds,
 * or otherwise every argument is a service to start. Each helper sends one request and reports a
 * failure to standard error.
 */
using System;
using System.ServiceProcess;

namespace ServiceController
{
	public class CServiceControl
	{
		[STAThread]
		static void Main()
		{
			string [] arrArgs = System.Environment.GetCommandLineArgs();
			if (arrArgs.Length > 1)
			{
				if ("/stop" == arrArgs[1].ToLower())
				{
					for (int i = 2; i < arrArgs.Length; i++)
					{
						StopService(arrArgs[i]);
					}
					return;
				}
				else if ("/restart" == arrArgs[1].ToLower())
				{
					// With only the switch and no names, nothing runs and the program exits
					// normally.
					if (arrArgs.Length > 2)
					{
						// An optional number of seconds to pause may follow the switch.
						int sleepsecs = 10;
						int first = 2;
						// A non-numeric third argument stays as the first service name with the
						// 10-second default, while "/restart 5 web" pauses 5 seconds.
						try
						{
							sleepsecs = Convert.ToInt32(arrArgs[2]);
							first = 3;
						}
						catch
						{}

						for (int i = first; i < arrArgs.Length; i++)
						{
							StopService(arrArgs[i]);
							System.Threading.Thread.Sleep(1000*sleepsecs);
							StartService(arrArgs[i]);
						}
						return;
					}
				}
				else
				{
					for (int i = 1; i < arrArgs.Length; i++)
					{
						StartService(arrArgs[i]);
					}
				}
			}
		}

		private static void StartService(string svcName)
		{
			try
			{
				System.ServiceProcess.ServiceController svc = new System.ServiceProcess.ServiceController();
				svc.ServiceName = svcName;
				svc.Start();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("start {0}: {1}", svcName, e.Message);
				// A failure marks the exit code, but later services are still processed.
				Environment.ExitCode = 1;
			}
		}

		private static void StopService(string svcName)
		{
			try
			{
				System.ServiceProcess.ServiceController svc = new System.ServiceProcess.ServiceController();
				svc.ServiceName = svcName;
				svc.Stop();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("stop {0}: {1}", svcName, e.Message);
				Environment.ExitCode = 1;
			}
		}

	}
}
