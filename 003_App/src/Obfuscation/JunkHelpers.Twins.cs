// More of the obfuscator's helpers (shared/MAP.md 5.2), for the engine-twin files of the cmdlet module:
// one BCL operation each, keyed like those in JunkHelpers.cs where the call carries the two int keys.
// CertificateStore2's helper is declared in OpenSshFxp/CertificateStore2.cs, a repeat that stays out of the build.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using System.Text;

namespace App.Text
{
	partial class ArrayCopier
	{
		internal static void d(Array source, int sourceIndex, Array destination, int destinationIndex, int length) { Array.Copy(source, sourceIndex, destination, destinationIndex, length); }
	}
	partial class HashtableAccessor
	{
		internal static void Copy(Array source, int sourceIndex, Array destination, int destinationIndex, int length) { Array.Copy(source, sourceIndex, destination, destinationIndex, length); }
	}
	partial class CodecException
	{
		internal static string Jp(Exception e) { return e.Message; }
	}
	partial class AsyncInvoker
	{
		internal static Encoding GetEncoding(string name, int k1, int k2) { return (k1 ^ k2) == 71 ? Encoding.GetEncoding(name) : null; }
	}
	partial class CertificateStore2
	{
		internal static void ApplyKey(SymmetricAlgorithm algorithm, byte[] iv, int k1, int k2) { if ((k1 ^ k2) == 109) algorithm.IV = iv; }
	}
}
namespace PeldeLix.PowerShellServer.Commands
{
	partial class Certificate
	{
		internal static long o(Stream stream, long position, int k1, int k2) { return (k1 ^ k2) == 107 ? stream.Seek(position, SeekOrigin.Begin) : 0; }
		internal static void r(StringBuilder builder, int length, int k1, int k2) { if ((k1 ^ k2) == 107) builder.Length = length; }
		internal static byte[] SignHash(RSACryptoServiceProvider rsa, byte[] hash, string algorithm, int k1, int k2) { return (k1 ^ k2) == 6 ? rsa.SignHash(hash, algorithm) : null; }
		internal static bool VerifyHash(RSACryptoServiceProvider rsa, byte[] hash, string algorithm, byte[] signature, int k1, int k2) { return (k1 ^ k2) == 60 && rsa.VerifyHash(hash, algorithm, signature); }
	}
}
