/*
 * Runs on a client as a pluggable module that answers a monitoring server. RPC_Call letters return
 * client resource data or a stored function list through the postman that delivered them.
 * Change_PostalCode letters replace the client's postal code in the registry and the post office
 * config, then register again. An any_body_there broadcast makes the agent register with the
 * sender after a random delay. Every registration carries a client element built from cached OS
 * and agent-version data plus a MAC address looked up through netinfo.exe, and the port in it
 * stays 0 until Start has run.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Collections;
using System.Security.Cryptography;
using LanriDor.AppMon;
using LanriDor.AppMon.Resource;
using LanriDor.AmOfficeRoaming;
using LanriDor.AppMon.AmModule;
using Microsoft.Win32;

namespace LanriDor.AppMon.AmModule
{
	// <summary>
	// client monitoring agent
	// </summary>
	public class CClientMonAgent : IAmClientModule
	{
		#region implementation of class attribute
		/// <summary>
		/// Outbox created in the constructor with the RSA-backed client security. Only
		/// RegistToServer uses it; RPC replies go through the postman passed to ProcessPacket.
		/// </summary>
		private IAmPostman PostToServer;
		private IAmOfficeRoaming Roaming;
		/// <summary>
		/// Read from the post office config in Start. Until then it is 0, so records built earlier,
		/// including the one the constructor builds, report port 0.
		/// </summary>
		private int LocalPort;
		/// <summary>
		/// OSName, OSVer and AgentVersion are filled lazily by CurrentClientRecord and reused once
		/// all three are set.
		/// </summary>
		private string OSName;
		private string OSVer;
		private string AgentVersion;
		/// <summary>
		/// Starts as the roaming object's code. Each Change_PostalCode letter replaces it with a
		/// new upper-case GUID in braces, and every later client record carries the current value.
		/// </summary>
		private string PostalCode;
		/// <summary>
		/// Seeded from clock ticks modulo Int32.MaxValue; it sets the delay before answering a
		/// broadcast.
		/// </summary>
		private Random Rand;
		#endregion

		#region constructor and destructor
        /// <summary>
        /// Builds the outbox and calls CurrentClientRecord once, discarding the result, so the
        /// version cache fills at construction; this also runs netinfo.exe.
        /// </summary>
        public CClientMonAgent(IAmOfficeRoaming roaming)
		{
			// keep roaming object
			Roaming = roaming;

            // copy postal code
            PostalCode = Roaming.PostalCode;

			// clear cached system information
			OSName = null;
			OSVer = null;
			AgentVersion = null;

			// load rsa public key
			RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider();
			// The "_pubkey" config holds the RSA key as XML; only its public parameters (false)
			// are exported into the client security object.
			XmlDocument xmlpubkey = CAmConfiguration.LoadConfig("_pubkey");
			Rsa.FromXmlString(xmlpubkey.DocumentElement.OuterXml);
			CAmSecurity security = new CAmSecurityCli();
			security.SetRsaKey( Rsa.ExportParameters(false) );

			// create outbox
			PostToServer = CAmPostOffice.CreatePostman(this.AmModuleName, security, null); 

			// create random object
			Rand = new Random( (int)(DateTime.Now.Ticks % System.Int32.MaxValue) );

			// pre-create current client record
			CurrentClientRecord();
		}
		#endregion

		#region implementation of properties of IAmModule
		public string AmModuleName
		{
			get { return "ClientMonAgent"; }
		}

		public string AmModuleDesc
		{
			get { return "Client Monitoring Agent"; }
		}

		public bool IsSingleInstance
		{
			get { return true; }
		}

		/// <summary>
		/// process principle message
		/// </summary>
		/// <param name="packet">message byte array</param>
		/// <param name="postman">post queue</param>
		/// <returns>process result</returns>
		public int ProcessPacket(byte[] packet, IAmPostman postman)
		{
			// Never changes, so the result is always 0; other headlines or function names get no
			// reply.
			int nResult = (int)0;

			// load xml letter
			XmlDocument xmlLetter = new XmlDocument();
            // The packet must be UTF-8 XML with a /letter/headline element, or LoadXml or
            // InnerText throws to the caller.
            xmlLetter.LoadXml(Encoding.UTF8.GetString(packet));

			// get message headline
			string strHeadline = xmlLetter.SelectSingleNode("/letter/headline").InnerText;
			
            // ********* RPC_Call *************************
            if ( "RPC_Call" == strHeadline)
            {
                XmlNode nodeFunction = xmlLetter.SelectSingleNode("letter/details/function");
                string strFunction = nodeFunction.Attributes["name"].InnerText;
                // Refresh is true only for the exact value "yes" and is passed on to
                // GetClientResource.
                bool boolRefresh = false;
                if ( null != nodeFunction.Attributes["refresh"] )
                {
                    boolRefresh = ("yes" == nodeFunction.Attributes["refresh"].InnerText);
                }
                if ( "get_resources" == strFunction)
                {
                    string strResource = null;

                    // get parameters
                    XmlNodeList nodeParamCollection = xmlLetter.SelectNodes("letter/details/function/parameters/param");
                    Hashtable htParams = new Hashtable();
                    if ( 0 < nodeParamCollection.Count )
                    {
                        foreach (XmlNode nodeParam in nodeParamCollection)
                        {
                            // The Hashtable indexer overwrites, so a repeated param name keeps its
                            // last value.
                            htParams[ nodeParam.Attributes["name"].InnerText ] = nodeParam.Attributes["value"].InnerText;
                        }
                    }

                    // get resources
                    strResource = CAmClientResource.GetClientResource(htParams, boolRefresh);

                    // return result
                    if ( null != strResource )
                    {
                        // No reply is sent when GetClientResource returns null.
                        postman.SendAmLetter("RPC_Return", strResource, "__CLIENTMON_AGENT__", "AGENT_SECRET_PLACEHOLDER");
                    }
                }
                else if ( "get_function_list" == strFunction)
                {
                    XmlDocument xmlFunctionList = CAmConfiguration.LoadConfig("_clientmon_function_list");
                    postman.SendAmLetter("RPC_Return", xmlFunctionList.DocumentElement.OuterXml, "__CLIENTMON_AGENT__", "AGENT_SECRET_PLACEHOLDER");
                }
            }

            // ******** Change_PostalCode *************************
            else if ( "Change_PostalCode" == strHeadline)
            {
				// retrieve information about monitoring server
				string strServerIp = postman.RemoteEndPoint.Address.ToString();
				// Default port when the server element has no port attribute; the IP defaults to
				// the address the letter came from.
				string strServerPort = "8088";
				XmlNode xmlnodeServer = xmlLetter.SelectSingleNode("letter/details/server");
				if ( xmlnodeServer != null)
				{
					if ( xmlnodeServer.Attributes["ip"] != null)
					{
						strServerIp = xmlnodeServer.Attributes["ip"].InnerText;
					}
					if ( xmlnodeServer.Attributes["port"] != null)
					{
						strServerPort = xmlnodeServer.Attributes["port"].InnerText;
					}
				}

                // get old postal code
                string strOldPostalCode = PostalCode;

                // generate new postal code
                PostalCode = "{" + Guid.NewGuid().ToString().ToUpper() + "}";

                // save postal code to registry
                string strPostPath = "Software\\LanriDor\\Asset Farm\\Postoffice";

                // Opens the key writable and creates it if it is missing. An exception here ends
                // handling before the config is changed or the client registers again.
                RegistryKey keyer = Registry.LocalMachine.OpenSubKey(strPostPath, true);
                if ( keyer == null) { 
                    keyer = Registry.LocalMachine.CreateSubKey(strPostPath); 
                }
                keyer.SetValue("PostalCode", PostalCode);
                keyer.Close();

				// change xml config
				XmlDocument xmlPostConfig = CAmConfiguration.LoadConfig("postoffice");
                // Selects the id attribute of the post office whose id equals the old code. If
                // none matches, the node is null and the next assignment throws after the registry
                // already holds the new code.
                XmlNode xmlnodePostalCode = xmlPostConfig.SelectSingleNode(
                    "postoffices/postoffice[@id='"+strOldPostalCode+"']/@id");
                xmlnodePostalCode.InnerText = PostalCode;
				CAmConfiguration.SaveConfig("postoffice", xmlPostConfig);

				// regist to server
				RegistToServer( new IPEndPoint( IPAddress.Parse(strServerIp), int.Parse(strServerPort)) );
            }
            
			return nResult;
		}
		#endregion

		#region other message process methods
		/// <summary>
		/// broadcast process method.
		/// </summary>
		/// <param name="packet">message byte array</param>
		/// <param name="source">source</param>
		public int ProcessBroadcast(byte[] packet, IPEndPoint source)
		{
			// load xml letter
			XmlDocument xmlLetter = new XmlDocument();
            xmlLetter.LoadXml(Encoding.UTF8.GetString(packet));

			// get message headline
			string headline = xmlLetter.SelectSingleNode("/letter/headline").InnerText;

			// Only this headline is handled and returns 1; any other returns 0. The sleep of 0 to
			// 15 seconds blocks the calling thread and staggers replies when many clients receive
			// the same broadcast.
			if ( "any_body_there" == headline)
			{
				// sleep random time up to 15 seconds
				Thread.Sleep( Rand.Next(15000) );

				// regist to server
				RegistToServer(source);

				return 1;
			}
			return 0;
		}
		#endregion

		#region other method
		/// <summary>
		/// Builds the client record twice, so netinfo.exe runs twice. The first result is discarded
		/// and the second becomes the Client_Register letter posted to ClientMonSvr at the given
		/// endpoint.
		/// </summary>
		private void RegistToServer(IPEndPoint server)
		{
            // update client record
            this.CurrentClientRecord();

			// post letter
			PostToServer.PostAmLetter("ClientMonSvr", server, "Client_Register", CurrentClientRecord(), "__CLIENTMON_AGENT__", "AGENT_SECRET_PLACEHOLDER");
		}
		#endregion

		#region implementation of methods of IAmModule interface
		/// <summary>
		/// A failure while loading or parsing the port is rethrown as a generic exception without
		/// the original as inner exception. A cache-initialisation failure is ignored.
		/// </summary>
		public void Start()
		{
			// init client resource procedure and load post office configuration
			try
			{
                CAmClientResource.InitResourceProc();
                XmlDocument xmlConfig = CAmConfiguration.LoadConfig("postoffice");
			    string strPort = CAmConfiguration.GetValue(xmlConfig, "postoffices/postoffice/@port");
			    LocalPort = int.Parse(strPort);
            }
			catch
			{
				throw new System.Exception("fail to load clientmonagent configuration.");
			}
			
			// create client resource cache
            try
            {
                CAmClientResource.InitCache();
            }
            catch
            {}
		}

		public void Stop()
		{
		}

		/// <summary>
		/// The clone is built from the same roaming object, so it starts with the roaming postal
		/// code rather than a changed one, and with port 0 until its own Start.
		/// </summary>
		public object Clone()
		{
			return new CClientMonAgent(Roaming);
		}
		#endregion

		#region client information
		/// <summary>
		/// A failure in the version or WMI lookup falls back to Environment.OSVersion, with
		/// AgentVersion as it stands; if it is null, String.Format writes it as empty.
		/// </summary>
		private string CurrentClientRecord()
		{
			string strResult = "";

			// retrieve information about this machine
			string ip = Roaming.BindingEndPoint.Address.ToString();
			// Called outside the try, so failing to run netinfo.exe or read its output propagates
			// to the caller.
			string macaddr = GetMacAddress(ip);

			// retrive user os information and agent version
            try
            {
                // The lookup repeats until all three values are set, so a partial failure retries
                // all three on the next call.
                if (OSName == null || OSVer == null || AgentVersion == null)
                {
                    AssemblyName assBu = AssemblyName.GetAssemblyName(AppDomain.CurrentDomain.BaseDirectory + "ammcmonc.dll");
                    AgentVersion = assBu.Version.ToString();

                    Hashtable[] rows = CAmClientResource.QueryWMI("select Caption, CSDVersion, Version\r\n\t\t\t\t\t\t  from Win32_OperatingSystem");
                    OSName = (string)rows[0]["Caption"];
                    // Adds the service pack in parentheses when CSDVersion is non-empty; Caption
                    // "X" with CSDVersion "SP1" gives "X (SP1)".
                    if ("" != (string)rows[0]["CSDVersion"])
                    {
                        OSName += " (" + rows[0]["CSDVersion"] + ")";
                    }
                    OSVer = (string)rows[0]["Version"];
                }

                // compute result
                strResult = String.Format("<client machine-name='{0}' ip='{1}' port='{2}' os='{3}' os-version='{4}' postal-code='{5}' agent-version='{6}' mac-address='{7}'/>",
                    Environment.MachineName, ip, LocalPort, OSName, OSVer, PostalCode, AgentVersion, macaddr);
			}
			catch
			{
				// compute result
                strResult = String.Format("<client machine-name='{0}' ip='{1}' port='{2}' os='{3}' os-version='{4}' postal-code='{5}' agent-version='{6}' mac-address='{7}'/>",
                    Environment.MachineName, ip, LocalPort, Environment.OSVersion.ToString(), Environment.OSVersion.Version.ToString(),
                    PostalCode, AgentVersion, macaddr);
			}
			return strResult;
		}

		/// <summary>
		/// Blocks until netinfo.exe exits, then reads cache\netinfo.dat as XML. The MAC address is
		/// the macaddress attribute of the adapter that holds an address element with the given ip.
		/// </summary>
		private string GetMacAddress(string ip)
		{
			// execute netinfo.exe
			Process pro = Process.Start(AppDomain.CurrentDomain.BaseDirectory + @"cache\netinfo.exe");
			pro.WaitForExit();

			// open netinfo.dat
			StreamReader strmNetInfo = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"cache\netinfo.dat");

			// load xml underlying file system
			XmlDocument xmlNetInfo = new XmlDocument();
			try
			{
				// The finally closes the reader even when the text is not valid XML.
				xmlNetInfo.LoadXml(strmNetInfo.ReadToEnd());
			}
			finally
			{
				strmNetInfo.Close();
			}

            // find mac address from ip. like "/adapters/adapter/address[@ip='203.0.113.1']"
            XmlNode nodeaddr = xmlNetInfo.SelectSingleNode(String.Format("/adapters/adapter/address[@ip='{0}']", ip));
            string strResult = "";
            // Returns an empty string when no address matches the IP or its adapter has no
            // macaddress attribute.
            if ( null != nodeaddr)
            {
                XmlAttribute attrMacAddress = nodeaddr.ParentNode.Attributes["macaddress"];
                if ( null != attrMacAddress)
                {
                    strResult = attrMacAddress.InnerText;
                }
            }
			return strResult;
		}
		#endregion
	}

	/// <summary>
	/// Refer to interface document on IAmClientModuleFactory.
	/// </summary>
	public class CAmClientModuleFactory : IAmClientModuleFactory
	{
		public CAmClientModuleFactory()
		{}	

		public string GetModuleNameList()
		{
			return "<modules assembly='ClientMonAgent'><module name='ClientMonAgent'/></modules>";
		}	

		/// <summary>
		/// Returns null for any name other than "ClientMonAgent"; the comparison is an ordinal
		/// string match, so case matters.
		/// </summary>
		public IAmClientModule CreateInstance(string name, IAmOfficeRoaming roaming)
		{
			if ("ClientMonAgent" == name)
			{
				return new CClientMonAgent(roaming);
			}
			return null;
		}
	}
}
