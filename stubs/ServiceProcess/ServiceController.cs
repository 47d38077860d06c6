// Stand-in for the Windows service manager as System.ServiceProcess.ServiceController (Mono throws
// NotImplementedException as soon as ServiceName is set): compiled into ServiceController.exe in
// place of the framework assembly, it reports each start or stop request, as "<action> <service>",
// on standard output.
using System;

namespace System.ServiceProcess
{
	public class ServiceController
	{
		public string ServiceName = "";

		public void Start()
		{
			Console.WriteLine( "start {0}", ServiceName );
		}

		public void Stop()
		{
			Console.WriteLine( "stop {0}", ServiceName );
		}
	}
}
