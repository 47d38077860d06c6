using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	sealed class ModuleInitializerAttribute : Attribute { }
}

static class ProgramFolder
{
	// The product joins file names straight onto the program folder, which a program's domain
	// ends with "/" and the test host's domain does not: give the test domain the same form.
	[ModuleInitializer]
	internal static void EndWithSlash()
	{
		string appBase = AppDomain.CurrentDomain.BaseDirectory;
		if( !appBase.EndsWith("/") )
		{
			AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain, null);
			setup.ApplicationBase = appBase + "/";
		}
	}
}
