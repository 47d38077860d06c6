using System;
using System.Net;

namespace LanriDor.AmOfficeRoaming
{
	/// <summary>
	/// What the agent program tells a module about the office it runs in.
	/// </summary>
	public interface IAmOfficeRoaming
	{
		string PostalCode { get; }
		IPEndPoint BindingEndPoint { get; }
	}
}

namespace LanriDor.AppMon
{
	using LanriDor.AmOfficeRoaming;

	/// <summary>
	/// Carries a module's letters: SendAmLetter answers the sender, PostAmLetter sends to a given end point.
	/// </summary>
	public interface IAmPostman
	{
		IPEndPoint RemoteEndPoint { get; }
		void SendAmLetter(string headline, string details, string user, string password);
		void PostAmLetter(string module, IPEndPoint to, string headline, string details, string user, string password);
	}

	/// <summary>
	/// A module the agent program loads.
	/// </summary>
	public interface IAmClientModule
	{
		string AmModuleName { get; }
		string AmModuleDesc { get; }
		bool IsSingleInstance { get; }
		int ProcessPacket(byte[] packet, IAmPostman postman);
		int ProcessBroadcast(byte[] packet, IPEndPoint source);
		void Start();
		void Stop();
		object Clone();
	}

	public interface IAmClientModuleFactory
	{
		string GetModuleNameList();
		IAmClientModule CreateInstance(string name, IAmOfficeRoaming roaming);
	}
}
