/*
 * Tests that drive the agent module through one module instance shared by the whole class, created
 * and started by the Agent fixture with the fixture itself as the host. Each test builds a UTF-8
 * letter and hands it to ProcessPacket or ProcessBroadcast on a fresh thread that is joined at
 * once. It then reads what the Postman collected, or what the module sent to a loopback
 * TcpListener. Call and Resources turn an RPC_Call into the first RPC_Return the module sent.
 * Because the module is shared, a test that rewrites the postoffice configuration restores its
 * bytes afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using LanriDor.AmOfficeRoaming;
using LanriDor.AppMon;
using LanriDor.AppMon.AmModule;
using LanriDor.AppMon.Resource;
using Microsoft.Win32;
using Xunit;

// The agent module (ammcmonc.dll) as the agent program drives it: through its factory, one letter per thread.
public class AgentTests : IClassFixture<AgentTests.Agent>
{
	/// <summary>
	/// xUnit builds this fixture once for the class and passes it to every test's constructor. Its
	/// constructor's order matters: the registry folder is set first, then the postal code is read,
	/// then the module is created and started.
	/// </summary>
	public class Agent : IAmOfficeRoaming
	{
		public IAmClientModule Module;
		string postalCode;

		public Agent()
		{
			// the module writes HKLM: keep Mono's file registry in a folder of this run
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "agent-registry-" + Guid.NewGuid()));
			// The postal code is read before the module runs, so
			// ChangePostalCodeStoresTheNewCodeAndRegisters can compare it with the code the module
			// stores later.
			postalCode = CAmConfiguration.GetValue(CAmConfiguration.LoadConfig("postoffice"), "postoffices/postoffice/@id");
			Module = new CAmClientModuleFactory().CreateInstance("ClientMonAgent", this);
			Module.Start();
		}

		public string PostalCode { get { return postalCode; } }
		/// <summary>
		/// A fixed loopback port, 8086, handed to the module as the agent's binding endpoint.
		/// </summary>
		public IPEndPoint BindingEndPoint { get { return new IPEndPoint(IPAddress.Loopback, 8086); } }
	}

	/// <summary>
	/// Records each reply as &lt;headline&gt;details&lt;/headline&gt; and appends it to Letters
	/// without a root element. User and password are dropped. PostAmLetter throws, so a test fails
	/// if the module posts through it.
	/// </summary>
	class Postman : IAmPostman
	{
		public string Letters = "";
		public IPEndPoint RemoteEndPoint { get { return new IPEndPoint(IPAddress.Loopback, 1); } }
		public void SendAmLetter(string headline, string details, string user, string password) { Letters += "<" + headline + ">" + details + "</" + headline + ">"; }
		public void PostAmLetter(string module, IPEndPoint to, string headline, string details, string user, string password) { throw new NotSupportedException(); }
	}

	readonly Agent agent;

	public AgentTests(Agent agent)
	{
		this.agent = agent;
	}

	/// <summary>
	/// Join makes the module's replies complete when this returns. An exception left uncaught on
	/// the new thread ends the process rather than failing one test, which is why
	/// OneThreadServesTwoRequests catches inside its delegate.
	/// </summary>
	int OnThread(ThreadStart job)
	{
		// the agent program serves each letter on a thread of its own
		Thread t = new Thread(job);
		t.Start();
		t.Join();
		return 0;
	}

	/// <summary>
	/// details goes into the letter unescaped, so callers pass well-formed XML. The &lt;sent&gt;
	/// wrapper gives the concatenated replies one root. The result is null if no RPC_Return was
	/// sent.
	/// </summary>
	XmlElement Call(string details)
	{
		Postman postman = new Postman();
		byte[] letter = Encoding.UTF8.GetBytes("<letter><headline>RPC_Call</headline><details>" + details + "</details></letter>");
		OnThread(delegate { agent.Module.ProcessPacket(letter, postman); });
		XmlDocument doc = new XmlDocument();
		doc.LoadXml("<sent>" + postman.Letters + "</sent>");
		return (XmlElement)doc.SelectSingleNode("/sent/RPC_Return");
	}

	XmlElement Resources(string path)
	{
		// path is put inside a single-quoted attribute without escaping.
		return Call("<function name='get_resources'><parameters><param name='path' value='" + path + "'/></parameters></function>");
	}

	/// <summary>
	/// Appends each node's Value followed by ";". For example, attributes "C:" and "E:" give
	/// "C:;E:;". An empty attribute adds only ";".
	/// </summary>
	static string Values(XmlNode section, string xpath)
	{
		string s = "";
		foreach( XmlNode n in section.SelectNodes(xpath) )
		{
			s += n.Value + ";";
		}
		return s;
	}

	/// <summary>
	/// Accepts one connection and reads until the sender closes it, so the call blocks until the
	/// module has finished sending.
	/// </summary>
	static string Received(TcpListener listener)
	{
		using( TcpClient c = listener.AcceptTcpClient() )
		{
			return new StreamReader(c.GetStream(), Encoding.UTF8).ReadToEnd();
		}
	}

	[Fact]
	public void GetResourcesGivesTheMachinesSectionOrOnePart()
	{
		XmlElement r = Resources("/details/storage");
		// disks in Index order, each joined to its CIM_PhysicalMedia serial; the card reader has no media
		Assert.Equal("EXAMPLE HD80;EXAMPLE HD160 USB Device;EXAMPLE Card Reader USB Device;", Values(r, "storage/disk_drives/item/@value"));
		// The trailing ";;" is the third drive's empty serial.
		Assert.Equal("5QM2XYZ1;WD-0042;;", Values(r, "storage/disk_drives/item/subitem[@caption='Serial No.']/@value"));
		Assert.Equal("76316 MB;152625 MB;;", Values(r, "storage/disk_drives/item/subitem[@caption='Size']/@value"));
		Assert.Equal("C:;E:;D:;", Values(r, "storage/partitions/item/@value"));
		Assert.Null(r.SelectSingleNode("exception"));

		// Asking for one part gives a storage element with that single child.
		r = Resources("/details/storage/partitions");
		Assert.Equal("partitions", r.SelectSingleNode("storage/*").Name);
		Assert.Single(r.SelectNodes("storage/*"));
		Assert.Equal("38154 MB;38154 MB;;", Values(r, "storage/partitions/item/subitem[@caption='Size']/@value"));
	}

	[Fact]
	public void NetworkAdaptersJoinTheNetInfoAddresses()
	{
		XmlElement r = Resources("/details/network/adapters");
		Assert.Equal("Example Gigabit Ethernet;", Values(r, "network/adapters/item/@value"));
		Assert.Equal("127.0.0.1;192.0.2.20;", Values(r, "network/adapters/item/subitem[@caption='IP Address']/@value"));
	}

	[Fact]
	public void AClassTheMachineLacksGivesTheSectionsException()
	{
		// The machine description has no infrared class. The test expects an empty section plus an
		// exception element carrying the stub searcher's "Invalid class" message.
		XmlElement r = Resources("/details/ports/infrared");
		Assert.Empty(r.SelectNodes("ports/infrared/item"));
		Assert.Contains("Invalid class", r.SelectSingleNode("exception").InnerText);
	}

	[Fact]
	public void ProcessesAreWellFormedWithTotalCpuTime()
	{
		Process me = Process.GetCurrentProcess();
		// Measured before the request: the CPU time reported for this process, in milliseconds,
		// can only be equal or larger.
		long before = (long)me.TotalProcessorTime.TotalMilliseconds;
		XmlElement r = Resources("/details/processes");
		XmlNode item = r.SelectSingleNode("processes/item[subitem[@caption='ID']/@value='" + me.Id + "']");
		Assert.True(long.Parse(item.SelectSingleNode("subitem[@caption='CPU Time']/@value").Value) >= before);
	}

	[Fact]
	public void ThreadsAndModulesWithoutAProcessAreWellFormed()
	{
		// No process is named, and the test still expects both section elements.
		Assert.NotNull(Resources("/details/threads").SelectSingleNode("threads"));
		Assert.NotNull(Resources("/details/modules").SelectSingleNode("modules"));
	}

	[Fact]
	public void OneThreadServesTwoRequests()
	{
		Postman postman = new Postman();
		byte[] letter = Encoding.UTF8.GetBytes("<letter><headline>RPC_Call</headline><details><function name='get_resources'><parameters><param name='path' value='/details/storage/disk_drives'/></parameters></function></details></letter>");
		Exception error = null;
		// Both requests run on the same thread, one after the other.
		OnThread(delegate { try { agent.Module.ProcessPacket(letter, postman); agent.Module.ProcessPacket(letter, postman); } catch( Exception e ) { error = e; } });
		Assert.Null(error);
		// Splitting on the tag gives one piece more than there are tags. For example,
		// "a<RPC_Return>b<RPC_Return>c" gives 3 pieces, that is 2 replies.
		Assert.Equal(2, postman.Letters.Split(new string[] { "<RPC_Return>" }, StringSplitOptions.None).Length - 1);
	}

	[Fact]
	public void GetFunctionListSendsTheConfiguredList()
	{
		XmlElement r = Call("<function name='get_function_list'/>");
		// The reply's inner XML must equal the configured list's root element exactly.
		Assert.Equal(CAmConfiguration.LoadConfig("_clientmon_function_list").DocumentElement.OuterXml, r.InnerXml);
	}

	[Fact]
	public void ChangePostalCodeStoresTheNewCodeAndRegisters()
	{
		string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config/postoffice.xml");
		// The module rewrites this file. The saved bytes are written back in finally, even when an
		// assertion fails.
		byte[] saved = File.ReadAllBytes(config);
		// Port 0 lets the system choose a free port, which is read back from LocalEndpoint for the
		// letter.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		try
		{
			int port = ((IPEndPoint)server.LocalEndpoint).Port;
			byte[] letter = Encoding.UTF8.GetBytes("<letter><headline>Change_PostalCode</headline><details><server ip='127.0.0.1' port='" + port + "'/></details></letter>");
			OnThread(delegate { agent.Module.ProcessPacket(letter, new Postman()); });

			// This key lives under the per-run registry folder chosen by the fixture.
			string code = (string)Registry.LocalMachine.OpenSubKey("Software\\LanriDor\\Asset Farm\\Postoffice").GetValue("PostalCode");
			// The new code differs from the one read at fixture start, and the same code is found
			// in the rewritten configuration.
			Assert.NotEqual(agent.PostalCode, code);
			Assert.Equal(code, CAmConfiguration.GetValue(CAmConfiguration.LoadConfig("postoffice"), "postoffices/postoffice/@id"));

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Received(server));
			Assert.Equal("Client_Register", doc.SelectSingleNode("/letter/headline").InnerText);
			XmlElement client = (XmlElement)doc.SelectSingleNode("/letter/details/client");
			Assert.Equal(code, client.GetAttribute("postal-code"));
			Assert.Equal("00:11:22:33:44:55", client.GetAttribute("mac-address"));
			Assert.Equal("2.0.1.0", client.GetAttribute("agent-version"));
			Assert.Equal("Microsoft Windows XP Professional (Service Pack 3)", client.GetAttribute("os"));
		}
		finally
		{
			server.Stop();
			File.WriteAllBytes(config, saved);
		}
	}

	[Fact]
	public void AnyBodyThereRegistersToTheSource()
	{
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		try
		{
			int result = -1;
			byte[] letter = Encoding.UTF8.GetBytes("<letter><headline>any_body_there</headline><details/></letter>");
			// The listener's endpoint is given as the broadcast's source. It was started first, so
			// the module's connection waits in its backlog until Received accepts it.
			OnThread(delegate { result = agent.Module.ProcessBroadcast(letter, (IPEndPoint)server.LocalEndpoint); });
			Assert.Equal(1, result);
			Assert.Contains("<headline>Client_Register</headline>", Received(server));
		}
		finally
		{
			server.Stop();
		}
	}
}
