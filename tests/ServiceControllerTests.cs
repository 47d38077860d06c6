using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// ServiceController.exe reads Environment.GetCommandLineArgs, so it runs as a child process from the
// program folder; the service manager stand-in reports each request on standard output.
public class ServiceControllerTests
{
	static string Run( string args )
	{
		ProcessStartInfo psi = new ProcessStartInfo( "mono", ("ServiceController.exe " + args).Trim() );
		psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = true;
		using ( Process p = Process.Start( psi ) )
		{
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output.Replace( "\r", "" ).Replace( "\n", ";" );
		}
	}

	[Theory]
	[InlineData( "svcA svcB", "start svcA;start svcB;" )]
	[InlineData( "/stop svcA svcB", "stop svcA;stop svcB;" )]
	[InlineData( "", "" )]
	[InlineData( "/restart", "" )]
	public void StartsAndStopsNamedServices( string args, string expected )
	{
		Assert.Equal( expected, Run( args ) );
	}

	[Fact]
	public void RestartStopsWaitsAndStarts()
	{
		// With no delay after the switch, the pause is the default 10 seconds.
		Stopwatch watch = Stopwatch.StartNew();
		Assert.Equal( "stop svcA;start svcA;", Run( "/restart svcA" ) );
		Assert.True( watch.Elapsed.TotalSeconds >= 9 );
	}
}
