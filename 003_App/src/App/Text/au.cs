using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// SHA-512, the "SHA512" hash of the managed crypto factory.
	/// </summary>
	internal class au : SHA512Managed
	{
	}
}
