using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LanriDor.AppMon
{
	/// <summary>
	/// Hands out postmen: each sends a letter &lt;letter&gt;&lt;headline/&gt;&lt;details/&gt;&lt;/letter&gt; as UTF-8 over one TCP connection.
	/// </summary>
	public class CAmPostOffice
	{
		private CAmPostOffice()
		{}

		/// <summary>
		/// A postman for a module; remote is the end point SendAmLetter answers (null: none).
		/// </summary>
		public static IAmPostman CreatePostman(string moduleName, CAmSecurity security, IPEndPoint remote)
		{
			return new CAmPostman(moduleName, security, remote);
		}

		private class CAmPostman : IAmPostman
		{
			private string ModuleName;
			private CAmSecurity Security;
			private IPEndPoint Remote;

			public CAmPostman(string moduleName, CAmSecurity security, IPEndPoint remote)
			{
				ModuleName = moduleName;
				Security = security;
				Remote = remote;
			}

			public IPEndPoint RemoteEndPoint
			{
				get { return Remote; }
			}

			public void SendAmLetter(string headline, string details, string user, string password)
			{
				if( Remote == null )
				{
					throw new InvalidOperationException("no sender to answer.");
				}
				PostAmLetter(ModuleName, Remote, headline, details, user, password);
			}

			public void PostAmLetter(string module, IPEndPoint to, string headline, string details, string user, string password)
			{
				byte[] letter = Encoding.UTF8.GetBytes("<letter><headline>" + headline + "</headline><details>" + details + "</details></letter>");
				TcpClient client = new TcpClient();
				try
				{
					client.Connect(to);
					client.GetStream().Write(letter, 0, letter.Length);
				}
				finally
				{
					client.Close();
				}
			}
		}
	}
}
