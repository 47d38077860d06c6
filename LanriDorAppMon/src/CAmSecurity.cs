using System;
using System.Security.Cryptography;

namespace LanriDor.AppMon
{
	/// <summary>
	/// Hashing and the RSA key a module encrypts with.
	/// </summary>
	public class CAmSecurity
	{
		private RSAParameters rsaKey;

		public RSAParameters RsaKey
		{
			get { return rsaKey; }
		}

		public byte[] Hash(byte[] data)
		{
			using (SHA1 sha = SHA1.Create())
			{
				return sha.ComputeHash(data);
			}
		}

		public void SetRsaKey(RSAParameters key)
		{
			rsaKey = key;
		}
	}

	/// <summary>
	/// The client side's security object.
	/// </summary>
	public class CAmSecurityCli : CAmSecurity
	{
	}
}
