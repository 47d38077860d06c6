// Stand-in for the monitoring server (services ClientMonSvr, SecureAdmin, ServerAdmin): an in-process
// IAmQueryEngine that the console start hands to the views. CallServiceFunction posts the call to the
// caller's SynchronizationContext (the UI thread's message loop; the thread pool when there is none)
// and returns true; the posted work calls QueryStart, runs the function on an in-memory store seeded
// from every AmServerSeed\*.xml beside the assembly, and calls QueryResult with the reply (QueryError
// for an unknown service or function). Changes to the store last for the run.
// Each area adds its functions in its own partial-class file: a method
// `string Name(XmlDocument parameters)` marked [ServiceFunction("Service", "function")].
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Xml;
using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.Stubs
{
	/// <summary>
	/// Marks a method of CAmServerStub as the handler of one function of one service.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ServiceFunctionAttribute : Attribute
	{
		public readonly string Service;
		public readonly string Function;

		public ServiceFunctionAttribute(string service, string function)
		{
			Service = service;
			Function = function;
		}
	}

	/// <summary>
	/// Thrown by a handler for a request the store cannot honour; answered with success='false'.
	/// </summary>
	public class CAmServerException : Exception
	{
		public CAmServerException(string message) : base(message)
		{
		}
	}

	public partial class CAmServerStub : IAmQueryEngine
	{
		// "service/function" -> handler, found once for all instances
		private static Hashtable functions;

		/// <summary>The store: root &lt;store&gt; holding the root element of each seed file.</summary>
		internal readonly XmlDocument Store = new XmlDocument();

		/// <summary>Held while a handler runs; anything else touching Store takes it too.</summary>
		internal readonly object StoreLock = new object();

		public CAmServerStub()
		{
			lock ( typeof(CAmServerStub) )
			{
				if ( null == functions )
					functions = FindFunctions();
			}

			Store.AppendChild(Store.CreateElement("store"));

			string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AmServerSeed");
			string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : new string[0];
			Array.Sort(files);

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;
			settings.IgnoreProcessingInstructions = true;

			foreach ( string file in files )
			{
				XmlDocument seed = new XmlDocument();
				using ( XmlReader reader = XmlReader.Create(file, settings) )
					seed.Load(reader);
				Store.DocumentElement.AppendChild(Store.ImportNode(seed.DocumentElement, true));
			}
			// schedules run from the start, seeded ones included
			StartScheduler();
		}

		private static Hashtable FindFunctions()
		{
			Hashtable table = new Hashtable();
			foreach ( MethodInfo method in typeof(CAmServerStub).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) )
			{
				foreach ( ServiceFunctionAttribute attr in method.GetCustomAttributes(typeof(ServiceFunctionAttribute), false) )
					table[attr.Service + "/" + attr.Function] = method;
			}
			return table;
		}

		#region IAmQueryEngine Members
		public bool CallServiceFunction(IAmQueryListener listener, string server, int port, string service,
			string function, string parameters, object userData, bool forceRefresh)
		{
			CCall call = new CCall(this, listener, service, function, parameters, userData);

			SynchronizationContext context = SynchronizationContext.Current;
			if ( null != context )
				context.Post(new SendOrPostCallback(call.Run), null);
			else
				ThreadPool.QueueUserWorkItem(new WaitCallback(call.Run));

			return true;
		}

		public bool CallServiceFunction(IAmQueryListener listener, string user, string password, string server, int port,
			string service, string function, string parameters, object userData, bool forceRefresh)
		{
			return CallServiceFunction(listener, server, port, service, function, parameters, userData, forceRefresh);
		}
		#endregion

		/// <summary>
		/// One call, run later on the caller's message loop.
		/// </summary>
		private class CCall
		{
			private CAmServerStub server;
			private IAmQueryListener listener;
			private string service;
			private string function;
			private string parameters;
			private object userData;

			public CCall(CAmServerStub server, IAmQueryListener listener, string service, string function, string parameters, object userData)
			{
				this.server = server;
				this.listener = listener;
				this.service = service;
				this.function = function;
				this.parameters = parameters;
				this.userData = userData;
			}

			private CAmEventArgs NewArgs()
			{
				CAmEventArgs ea = new CAmEventArgs();
				ea.Data["@function"] = function;
				ea.Data["@userdata"] = userData;
				return ea;
			}

			public void Run(object state)
			{
				listener.QueryStart(server, NewArgs());

				CAmEventArgs ea = NewArgs();
				MethodInfo method = (MethodInfo)functions[service + "/" + function];
				if ( null == method )
				{
					ea.Data["message"] = string.Format("Unknown function '{0}' of service '{1}'.", function, service);
					listener.QueryError(server, ea);
					return;
				}

				string reply;
				try
				{
					XmlDocument doc = new XmlDocument();
					if ( null != parameters && "" != parameters )
						doc.LoadXml(parameters);

					lock ( server.StoreLock )
						reply = (string)method.Invoke(server, new object[]{ doc });
				}
				catch ( Exception e )
				{
					Exception error = (e is TargetInvocationException && null != e.InnerException) ? e.InnerException : e;
					if ( !(error is CAmServerException) && !(error is XmlException) )
					{
						ea.Data["message"] = error.Message;
						listener.QueryError(server, ea);
						return;
					}
					reply = Reply(function, false, error.Message);
				}

				ea.Data["data"] = reply;
				listener.QueryResult(server, ea);
			}
		}

		#region Helpers for the area files
		/// <summary>
		/// The store's element for one area (the root element of its seed file), made empty when
		/// no seed file brought it.
		/// </summary>
		internal XmlElement Area(string name)
		{
			XmlElement area = (XmlElement)Store.DocumentElement.SelectSingleNode(name);
			if ( null == area )
				area = (XmlElement)Store.DocumentElement.AppendChild(Store.CreateElement(name));
			return area;
		}

		/// <summary>
		/// &lt;details&gt;&lt;function name='fn' success='true|false'&gt;message&lt;/function&gt;&lt;/details&gt;
		/// </summary>
		internal static string Reply(string function, bool success, string message)
		{
			return string.Format("<details><function name='{0}' success='{1}'>{2}</function></details>",
				SecurityElement.Escape(function), success ? "true" : "false", SecurityElement.Escape(message));
		}

		/// <summary>
		/// A successful reply: the function element, then body (XML) under &lt;details&gt;.
		/// </summary>
		internal static string Reply(string function, string body)
		{
			return string.Format("<details><function name='{0}' success='true'/>{1}</details>",
				SecurityElement.Escape(function), body);
		}

		/// <summary>
		/// A successful reply with inner (XML) inside the function element.
		/// </summary>
		internal static string ReplyInside(string function, string inner)
		{
			return string.Format("<details><function name='{0}' success='true'>{1}</function></details>",
				SecurityElement.Escape(function), inner);
		}

		/// <summary>
		/// Value of the first &lt;param name='name' value='...'/&gt; under the request's root, or null.
		/// </summary>
		internal static string Param(XmlDocument parameters, string name)
		{
			XmlElement param = (XmlElement)parameters.SelectSingleNode("/*/param[@name='" + name + "']");
			return null == param ? null : param.GetAttribute("value");
		}

		/// <summary>
		/// Values of every &lt;param name='name'/&gt;, empty values left out.
		/// </summary>
		internal static string[] Params(XmlDocument parameters, string name)
		{
			ArrayList values = new ArrayList();
			foreach ( XmlElement param in parameters.SelectNodes("/*/param[@name='" + name + "']") )
			{
				if ( "" != param.GetAttribute("value") )
					values.Add(param.GetAttribute("value"));
			}
			return (string[])values.ToArray(typeof(string));
		}

		/// <summary>
		/// Like Param, but throws CAmServerException when the value is missing or empty.
		/// </summary>
		internal static string RequiredParam(XmlDocument parameters, string name)
		{
			string value = Param(parameters, name);
			if ( null == value || "" == value )
				throw new CAmServerException(string.Format("Parameter '{0}' is missing.", name));
			return value;
		}

		/// <summary>
		/// An XPath string literal for value, for [@name=...] tests on names that may hold quotes.
		/// </summary>
		internal static string Literal(string value)
		{
			if ( value.IndexOf('\'') < 0 )
				return "'" + value + "'";
			if ( value.IndexOf('"') < 0 )
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
		#endregion
	}
}
