/*
 * Runs one client module outside the agent program and feeds it a single letter file. It reads the
 * options, then builds the office: the postal code comes from the registry, else from
 * config/postoffice.xml, and the binding end point joins --bind with the configured port. It then
 * loads the factory from ammcmonc.dll, creates and starts "ClientMonAgent", waits briefly for
 * cache/cpusn.dat, and passes the file's bytes to ProcessBroadcast or ProcessPacket on a worker
 * thread. Replies go to CConsolePostman, which prints them instead of sending.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using LanriDor.AppMon;
using LanriDor.AppMon.Resource;
using LanriDor.AmOfficeRoaming;
using Microsoft.Win32;

namespace LanriDor.AppMon.AgentHost
{
	/// <summary>
	/// The agent start: loads ammcmonc.dll through its CAmClientModuleFactory, starts the module,
	/// hands it one letter file and prints what it sends back.
	/// usage: AgentHost.exe [--broadcast] [--from ip:port] [--bind ip] letter.xml
	/// </summary>
	class CAgentHost
	{
		static int Main(string[] args)
		{
			bool broadcast = false;
			string from = "127.0.0.1:8088";
			string bind = "127.0.0.1";
			string letter = null;
			// Options must match exactly. "--from" and "--bind" consume the next argument, and any
			// other argument is taken as the letter path, so the last such argument wins.
			for( int i = 0; i < args.Length; i++ )
			{
				if( args[i] == "--broadcast" ) broadcast = true;
				else if( args[i] == "--from" ) from = args[++i];
				else if( args[i] == "--bind" ) bind = args[++i];
				else letter = args[i];
			}
			if( letter == null )
			{
				Console.Error.WriteLine("usage: AgentHost.exe [--broadcast] [--from ip:port] [--bind ip] letter.xml");
				return 2;
			}
			string[] ipPort = from.Split(':');
			IPEndPoint sender = new IPEndPoint(IPAddress.Parse(ipPort[0]), int.Parse(ipPort[1]));

			// the office: postal code from the registry, else from config/postoffice.xml
			XmlDocument post = CAmConfiguration.LoadConfig("postoffice");
			string postalCode = null;
			RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\LanriDor\\Asset Farm\\Postoffice");
			if( key != null )
			{
				// The cast yields null when the value is missing, so the config file's id is used
				// both when the key is absent and when its value is absent.
				postalCode = (string)key.GetValue("PostalCode");
				key.Close();
			}
			if( postalCode == null )
			{
				postalCode = CAmConfiguration.GetValue(post, "postoffices/postoffice/@id");
			}
			COfficeRoaming roaming = new COfficeRoaming(postalCode,
				new IPEndPoint(IPAddress.Parse(bind), int.Parse(CAmConfiguration.GetValue(post, "postoffices/postoffice/@port"))));

			// load the module
			Assembly asm = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + "ammcmonc.dll");
			IAmClientModuleFactory factory = null;
			// Every exported type is checked, so if several implement the factory, the last one
			// found is used.
			foreach( Type t in asm.GetExportedTypes() )
			{
				if( typeof(IAmClientModuleFactory).IsAssignableFrom(t) )
				{
					factory = (IAmClientModuleFactory)Activator.CreateInstance(t);
				}
			}
			Console.WriteLine("modules: " + factory.GetModuleNameList());
			IAmClientModule module = factory.CreateInstance("ClientMonAgent", roaming);
			module.Start();

			// Start() runs cache\cpusn.exe without waiting: give it a moment before the letter
			string cpusn = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache"), "cpusn.dat");
			// This polls every 100 ms, at most 50 times (about five seconds), and carries on even
			// if the file never appears.
			for( int i = 0; i < 50 && !File.Exists(cpusn); i++ )
			{
				Thread.Sleep(100);
			}

			// each letter is served on its own thread, as the agent program does
			byte[] packet = File.ReadAllBytes(letter);
			int result = 0;
			// The worker writes result, and it is read only after Join, so the printed value is
			// the one the worker finally set.
			Thread worker = new Thread(delegate()
			{
				try
				{
					if( broadcast )
					{
						result = module.ProcessBroadcast(packet, sender);
					}
					else
					{
						result = module.ProcessPacket(packet, new CConsolePostman(sender));
					}
				}
				catch( Exception e )
				{
					Console.WriteLine("error: " + e.Message);
					result = -1;
				}
			});
			worker.Start();
			worker.Join();
			module.Stop();
			Console.WriteLine("result: " + result);
			// A negative result or a caught exception gives exit code 1. Zero or any positive
			// result gives 0.
			return result < 0 ? 1 : 0;
		}
	}

	class COfficeRoaming : IAmOfficeRoaming
	{
		private string postalCode;
		private IPEndPoint bindingEndPoint;

		public COfficeRoaming(string postalCode, IPEndPoint bindingEndPoint)
		{
			this.postalCode = postalCode;
			this.bindingEndPoint = bindingEndPoint;
		}

		public string PostalCode
		{
			get { return postalCode; }
		}

		public IPEndPoint BindingEndPoint
		{
			get { return bindingEndPoint; }
		}
	}

	/// <summary>
	/// The postman handed in with a letter: prints each letter the module sends.
	/// </summary>
	class CConsolePostman : IAmPostman
	{
		private IPEndPoint remote;

		public CConsolePostman(IPEndPoint remote)
		{
			this.remote = remote;
		}

		public IPEndPoint RemoteEndPoint
		{
			get { return remote; }
		}

		/// <summary>
		/// User and password are not used; the letter is only printed as addressed to the sender.
		/// </summary>
		public void SendAmLetter(string headline, string details, string user, string password)
		{
			Print("to " + remote, headline, details);
		}

		public void PostAmLetter(string module, IPEndPoint to, string headline, string details, string user, string password)
		{
			Print("to " + module + " at " + to, headline, details);
		}

		/// <summary>
		/// The details are wrapped in one root element, so sibling elements or bare text still
		/// parse. If the details are not well-formed XML, the catch prints them raw.
		/// </summary>
		private static void Print(string to, string headline, string details)
		{
			Console.WriteLine("letter " + to + ": " + headline);
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<details>" + details + "</details>");
				StringWriter sw = new StringWriter();
				XmlTextWriter w = new XmlTextWriter(sw);
				w.Formatting = Formatting.Indented;
				doc.DocumentElement.WriteTo(w);
				w.Flush();
				Console.WriteLine(sw.ToString());
			}
			catch
			{
				Console.WriteLine("<details>" + details + "</details>");
			}
		}
	}
}
