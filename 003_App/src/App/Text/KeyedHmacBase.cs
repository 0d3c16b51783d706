using System.Security.Cryptography;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// Base of the client library's HMACs (HmacVariantA/B/C): the engine's KeyedHash, a keyed hash over one of the BCL's HMACs.
	/// </summary>
	internal abstract class KeyedHmacBase : KeyedHash
	{
		protected KeyedHmacBase(HMAC hmac) : base(hmac)
		{
		}
	}
}
