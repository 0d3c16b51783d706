// The obfuscator's junk-int helpers (shared/MAP.md 5.2): each call ends in two int keys whose XOR names the
// operation; every helper checks its XOR like the declared ones (NetworkHelpers, CertificateHelper) and does one
// BCL operation. The classes are partial: several are also real types whose other members live elsewhere.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Management.Automation;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace App.Text
{
	partial class AesHelper
	{
		internal static byte[] Q(HashAlgorithm h, byte[] data, int k1, int k2) { return (k1 ^ k2) == 61 ? h.ComputeHash(data) : null; }
		internal static byte[] ComputeHash(HashAlgorithm h, byte[] data, int k1, int k2) { return Q(h, data, k1, k2); }
	}
	partial class ArrayCopier
	{
		internal static DateTime Q(ref DateTime time, int days, int k1, int k2) { return (k1 ^ k2) == 115 ? time.AddDays(days) : time; }
	}
	partial class BlockCipherBase
	{
		internal static bool Q(string text, string suffix, int k1, int k2) { return (k1 ^ k2) == 37 && text.EndsWith(suffix); }
		internal static bool EndsWith(string text, string suffix, int k1, int k2) { return Q(text, suffix, k1, k2); }
	}
	partial class BoolToSwitch
	{
		internal static void WriteOutput(Cmdlet cmdlet, object value, int k1, int k2) { if ((k1 ^ k2) == 27) cmdlet.WriteObject(value); }
		internal static PSObject Q(object value, int k1, int k2) { return (k1 ^ k2) == 27 ? PSObject.AsPSObject(value) : null; }
	}
	partial class BufferFinalizer
	{
		internal static bool J(object a, object b, int k1, int k2) { return (k1 ^ k2) == 17 && Equals(a, b); }
		internal static bool AreEqual(object a, object b, int k1, int k2) { return J(a, b, k1, k2); }
		internal static void Q(object lockObject, int k1, int k2) { if ((k1 ^ k2) == 54) Monitor.Exit(lockObject); }
	}
	partial class BufferSegment
	{
		internal static string J(string format, object[] values, int k1, int k2) { return (k1 ^ k2) == 30 ? string.Format(format, values) : null; }
	}
	partial class BuilderHelper
	{
		internal static int J(StringBuilder builder, int k1, int k2) { return (k1 ^ k2) == 73 ? builder.Length : 0; }
	}
	partial class CertStoreCollector
	{
		internal static long GetStreamLength(Stream stream, int k1, int k2) { return (k1 ^ k2) == 87 ? stream.Length : 0; }
	}
	partial class ChunkReader
	{
		internal static void WriteDebugOrWarning(Cmdlet cmdlet, string text, int k1, int k2) { if ((k1 ^ k2) == 51) cmdlet.WriteDebug(text); else if ((k1 ^ k2) == 52) cmdlet.WriteWarning(text); }
		internal static void SetPercentComplete(ProgressRecord record, int percent, int k1, int k2) { if ((k1 ^ k2) == 51) record.PercentComplete = percent; }
		internal static bool ConfirmProcess(Cmdlet cmdlet, string target, string action, int k1, int k2) { return (k1 ^ k2) == 51 && cmdlet.ShouldProcess(target, action); }
		internal static IntPtr ToIntPtr(int value, int k1, int k2) { return (k1 ^ k2) == 52 ? new IntPtr(value) : IntPtr.Zero; }
	}
	partial class CloneableBase
	{
		internal static string BuildString(StringBuilder builder, int start, int length, int k1, int k2) { return (k1 ^ k2) == 90 ? builder.ToString(start, length) : null; }
	}
	partial class CodecException
	{
		internal static bool IsRooted(string path, int k1, int k2) { return (k1 ^ k2) == 14 && Path.IsPathRooted(path); }
		internal static IPAddress[] J(IPHostEntry entry, int k1, int k2) { return (k1 ^ k2) == 50 ? entry.AddressList : null; }
		internal static string X(object[] parts, int k1, int k2) { return (k1 ^ k2) == 62 ? string.Concat(parts) : null; }
		internal static string Concat(object[] parts, int k1, int k2) { return X(parts, k1, k2); }
	}
	partial class Collection2
	{
		internal static void X(ArrayList list, int index, object value, int k1, int k2) { if ((k1 ^ k2) == 1) list.Insert(index, value); }
		internal static object J(Array array, int k1, int k2) { return (k1 ^ k2) == 115 ? array.Clone() : null; }
	}
	partial class CompatHelper
	{
		internal static Type GetExceptionType(object value, int k1, int k2) { return (k1 ^ k2) == 28 ? value.GetType() : null; }
		internal static CultureInfo GetInvariantFormat(int k1, int k2) { return (k1 ^ k2) == 44 ? CultureInfo.InvariantCulture : null; }
		internal static SessionState GetSessionState(PSCmdlet cmdlet, int k1, int k2) { return (k1 ^ k2) == 113 ? cmdlet.SessionState : null; }
	}
	partial class CompositeElement
	{
		internal static DateTime CurrentTime(int k1, int k2) { return (k1 ^ k2) == 40 ? DateTime.Now : DateTime.MinValue; }
		internal static int ReadPointer(IntPtr pointer, int k1, int k2) { return (k1 ^ k2) == 81 ? Marshal.ReadInt16(pointer) : 0; }
	}
	partial class ConnectionSettings
	{
		internal static void AppendFormatted(StringBuilder builder, string format, object arg, int k1, int k2) { if ((k1 ^ k2) == 51) builder.AppendFormat(format, arg); }
	}
	partial class CryptBlockReader
	{
		internal static MethodInfo J(Type type, string name, Type[] types, int k1, int k2) { return (k1 ^ k2) == 21 ? type.GetMethod(name, types) : null; }
	}
	partial class DateParser
	{
		internal static void ImportDsaParameters(DSA dsa, DSAParameters parameters, int k1, int k2) { if ((k1 ^ k2) == 64) dsa.ImportParameters(parameters); }
		internal static DateTime Subtract(ref DateTime time, TimeSpan span, int k1, int k2) { return (k1 ^ k2) == 74 ? time.Subtract(span) : time; }
	}
	unsafe partial class Diagnostics
	{
		internal static IntPtr J(void* pointer, int k1, int k2) { return (k1 ^ k2) == 45 ? new IntPtr(pointer) : IntPtr.Zero; }
		internal static long X(ref IntPtr handle, int k1, int k2) { return (k1 ^ k2) == 45 ? handle.ToInt64() : 0; }
		internal static bool VerifyDsaHash(DSACryptoServiceProvider dsa, byte[] hash, string algorithm, byte[] signature, int k1, int k2) { return (k1 ^ k2) == 62 && dsa.VerifyHash(hash, algorithm, signature); }
		internal static IFormatProvider GetFormatProvider(CultureInfo culture, int k1, int k2) { return (k1 ^ k2) == 89 ? culture.DateTimeFormat : null; }
	}
	partial class DsaSignatureHelper
	{
		internal static byte[] SignHash(DSACryptoServiceProvider dsa, byte[] hash, string algorithm, int k1, int k2) { return (k1 ^ k2) == 55 ? dsa.SignHash(hash, algorithm) : null; }
	}
	partial class EncodingHelper
	{
		internal static byte[] GetBytes(Encoding encoding, string text, int k1, int k2) { return (k1 ^ k2) == 120 ? encoding.GetBytes(text) : null; }
	}
	partial class EncryptorBase
	{
		internal static Type ResolveType(RuntimeTypeHandle handle, int k1, int k2) { return (k1 ^ k2) == 84 ? Type.GetTypeFromHandle(handle) : null; }
	}
	partial class EnvironmentProbe
	{
		internal static string JoinValues(object a, object b, int k1, int k2) { return (k1 ^ k2) == 29 ? string.Concat(a, b) : null; }
		internal static OperatingSystem GetOsVersion(int k1, int k2) { return (k1 ^ k2) == 29 ? Environment.OSVersion : null; }
		internal static string ToUpperCase(string text, int k1, int k2) { return (k1 ^ k2) == 29 ? text.ToUpper() : null; }
	}
	partial class ErrorFormatter
	{
		internal static string J(string a, string b, int k1, int k2) { return (k1 ^ k2) == 47 ? a + b : null; }
	}
	partial class ErrorHelper
	{
		internal static string J(object a, object b, object c, int k1, int k2) { return (k1 ^ k2) == 32 ? string.Concat(a, b, c) : null; }
		internal static string Format(object a, object b, object c, int k1, int k2) { return J(a, b, c, k1, k2); }
	}
	partial class ExceptionMessageBuilder
	{
		internal static string Q(string[] parts, int k1, int k2) { return (k1 ^ k2) == 57 ? string.Concat(parts) : null; }
		internal static string Concat(string[] parts, int k1, int k2) { return Q(parts, k1, k2); }
		internal static string Join(string[] parts, int k1, int k2) { return Q(parts, k1, k2); }
	}
	unsafe partial class FramedStage
	{
		internal static string Concat(object a, object b, int k1, int k2) { return (k1 ^ k2) == 5 ? string.Concat(a, b) : null; }
		internal static bool AreEqual(IntPtr a, IntPtr b, int k1, int k2) { return (k1 ^ k2) == 5 ? a == b : (k1 ^ k2) == 6 && a != b; }
		internal static void* ToPointer(IntPtr pointer, int k1, int k2) { return (k1 ^ k2) == 5 ? pointer.ToPointer() : null; }
	}
	partial class HashedReader
	{
		internal static byte[] ComputeHash(HashAlgorithm h, int k1, int k2) { return (k1 ^ k2) == 23 ? h.Hash : null; }
		internal static byte[] DecryptBlock(RSACryptoServiceProvider rsa, byte[] data, bool oaep, int k1, int k2) { return (k1 ^ k2) == 100 ? rsa.Decrypt(data, oaep) : null; }
	}
	partial class HashFactory
	{
		internal static IEnumerator X(IEnumerable items, int k1, int k2) { return (k1 ^ k2) == 40 ? items.GetEnumerator() : null; }
		internal static PathIntrinsics GetPath(SessionState state, int k1, int k2) { return (k1 ^ k2) == 82 ? state.Path : null; }
		internal static HashAlgorithm a(string name, int k1, int k2) { return (k1 ^ k2) == 120 ? HashAlgorithm.Create(name) : null; }
		internal static double r(double x, double y, int k1, int k2) { return (k1 ^ k2) == 120 ? Math.Pow(x, y) : 0; }
	}
	partial class HashHelper
	{
		internal static void SetFeedbackSize(SymmetricAlgorithm algorithm, int size, int k1, int k2) { if ((k1 ^ k2) == 57) algorithm.FeedbackSize = size; }
		internal static int X(HashAlgorithm h, byte[] input, int offset, int count, byte[] output, int outputOffset, int k1, int k2) { return (k1 ^ k2) == 106 ? h.TransformBlock(input, offset, count, output, outputOffset) : 0; }
		internal static char r(StringBuilder builder, int index, int k1, int k2) { return (k1 ^ k2) == 110 ? builder[index] : '\0'; }
	}
	partial class HashHelperBase
	{
		internal static void J(HashAlgorithm h, int k1, int k2) { if ((k1 ^ k2) == 65) h.Initialize(); }
	}
	partial class HashtableAccessor
	{
		internal static object ToStructure(IntPtr pointer, Type type, int k1, int k2) { return (k1 ^ k2) == 94 ? Marshal.PtrToStructure(pointer, type) : null; }
	}
	partial class HeaderRecord
	{
		internal static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode padding, int k1, int k2) { if ((k1 ^ k2) == 79) algorithm.Padding = padding; }
	}
	partial class HeaderStage
	{
		internal static PathInfo GetCurrentLocation(PathIntrinsics path, int k1, int k2) { return (k1 ^ k2) == 67 ? path.CurrentLocation : null; }
		internal static RSAParameters ExportRsaParameters(RSA rsa, bool includePrivate, int k1, int k2) { return (k1 ^ k2) == 75 ? rsa.ExportParameters(includePrivate) : default(RSAParameters); }
	}
	partial class HmacVariantA
	{
		internal static byte ReadByteAt(IntPtr pointer, int offset, int k1, int k2) { return (k1 ^ k2) == 14 ? Marshal.ReadByte(pointer, offset) : (byte)0; }
		internal static void SetKeySize(AsymmetricAlgorithm algorithm, int size, int k1, int k2) { if ((k1 ^ k2) == 22) algorithm.KeySize = size; }
		internal static char[] StringToChars(string text, int k1, int k2) { return (k1 ^ k2) == 92 ? text.ToCharArray() : null; }
	}
	partial class HmacVariantB
	{
		internal static void FreeNativeBuffer(IntPtr pointer, int k1, int k2) { if ((k1 ^ k2) == 45) Marshal.FreeHGlobal(pointer); }
		internal static long ParseInt64(string text, int k1, int k2) { return (k1 ^ k2) == 89 ? long.Parse(text) : 0; }
	}
	partial class HostResolverBase
	{
		internal static string ConvertToString(object value, int k1, int k2) { return (k1 ^ k2) == 1 ? value.ToString() : null; }
	}
	partial class InteropHelpers
	{
		internal static void AppendFormatted(StringBuilder builder, string format, object a, object b, object c, int k1, int k2) { if ((k1 ^ k2) == 15) builder.AppendFormat(format, a, b, c); }
		internal static void ReportProgress(Cmdlet cmdlet, ProgressRecord record, int k1, int k2) { if ((k1 ^ k2) == 61) cmdlet.WriteProgress(record); }
	}
	partial class InvocationReader
	{
		internal static object InvokeMethod(MethodInfo method, object target, object[] arguments, int k1, int k2) { return (k1 ^ k2) == 6 ? method.Invoke(target, arguments) : null; }
	}
	partial class KeyLabelPair
	{
		internal static short NetworkToHost(short value, int k1, int k2) { return (k1 ^ k2) == 53 ? IPAddress.NetworkToHostOrder(value) : value; }
	}
	partial class KeySizeHelper
	{
		internal static int r(HashAlgorithm h, int k1, int k2) { return (k1 ^ k2) == 74 ? h.HashSize : 0; }
		internal static int GetHashSize(HashAlgorithm h, int k1, int k2) { return r(h, k1, k2); }
	}
	partial class ListHelper
	{
		internal static DateTime r(int k1, int k2) { return (k1 ^ k2) == 15 ? DateTime.Now : DateTime.MinValue; }
		internal static int X(IList list, object value, int k1, int k2) { return (k1 ^ k2) == 40 ? list.Add(value) : -1; }
		internal static int AddItem(IList list, object value, int k1, int k2) { return X(list, value, k1, k2); }
		internal static int Add(IList list, object value, int k1, int k2) { return X(list, value, k1, k2); }
	}
	partial class ListRangeAdder
	{
		internal static void Q(ArrayList list, ICollection items, int k1, int k2) { if ((k1 ^ k2) == 34) list.AddRange(items); }
	}
	partial class ListRemover
	{
		internal static void Q(IList list, int index, int k1, int k2) { if ((k1 ^ k2) == 8) list.RemoveAt(index); }
	}
	partial class ListSize
	{
		internal static int J(ICollection items, int k1, int k2) { return (k1 ^ k2) == 25 ? items.Count : 0; }
	}
	partial class LookupCache
	{
		internal static void SetHashKey(KeyedHashAlgorithm algorithm, byte[] key, int k1, int k2) { if ((k1 ^ k2) == 94) algorithm.Key = key; }
	}
	partial class MathHelper
	{
		internal static double Q(double value, int k1, int k2) { return (k1 ^ k2) == 113 ? Math.Ceiling(value) : 0; }
	}
	partial class MessageFormatter
	{
		internal static string J(string format, object a, object b, int k1, int k2) { return (k1 ^ k2) == 29 ? string.Format(format, a, b) : null; }
		internal static string Format(string format, object a, object b, int k1, int k2) { return J(format, a, b, k1, k2); }
	}
	partial class MirroredStage
	{
		internal static void CopyArray(byte[] source, byte[] target, int length, int k1, int k2) { if ((k1 ^ k2) == 111) Array.Copy(source, target, length); }
	}
	partial class NamedReader
	{
		internal static string JoinText(string separator, string[] parts, int k1, int k2) { return (k1 ^ k2) == 66 ? string.Join(separator, parts) : null; }
		internal static int NextRandom(Random random, int min, int max, int k1, int k2) { return (k1 ^ k2) == 105 ? random.Next(min, max) : 0; }
	}
	partial class PacketCodec
	{
		internal static void AppendChars(StringBuilder builder, char[] chars, int k1, int k2) { if ((k1 ^ k2) == 111) builder.Append(chars); }
	}
	partial class ParsedDocument
	{
		internal static Encoding GetEncoding(int k1, int k2) { return (k1 ^ k2) == 69 ? Encoding.UTF8 : null; }
	}
	partial class PayloadDecoder
	{
		internal static int Q(ref DateTime time, int k1, int k2) { return (k1 ^ k2) == 42 ? time.Year : 0; }
	}
	partial class RangeRemover
	{
		internal static void J(ArrayList list, int index, int count, int k1, int k2) { if ((k1 ^ k2) == 9) list.RemoveRange(index, count); }
	}
	partial class RasInterop
	{
		internal static IntPtr ReadPointerAt(IntPtr pointer, int k1, int k2) { return (k1 ^ k2) == 65 ? Marshal.ReadIntPtr(pointer) : IntPtr.Zero; }
	}
	partial struct SecHandle
	{
#pragma warning disable 618
		internal static long Q(IPAddress address, int k1, int k2) { return (k1 ^ k2) == 42 ? address.Address : 0; }
#pragma warning restore 618
	}
	partial class ServerConfig
	{
		internal static object CreateInstance(Type type, int k1, int k2) { return (k1 ^ k2) == 11 ? Activator.CreateInstance(type) : null; }
		internal static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode, int k1, int k2) { if ((k1 ^ k2) == 11) algorithm.Mode = mode; }
		internal static int IndexOfChar(string text, char value, int k1, int k2) { return (k1 ^ k2) == 94 ? text.IndexOf(value) : -1; }
	}
	partial class ShortReader
	{
		internal static int Compare(string a, string b, StringComparison comparison, int k1, int k2) { return (k1 ^ k2) == 125 ? string.Compare(a, b, comparison) : -1; }
	}
	partial class SocketConnection
	{
		internal static void WriteErrorRecord(Cmdlet cmdlet, ErrorRecord record, int k1, int k2) { if ((k1 ^ k2) == 123) cmdlet.WriteError(record); else if ((k1 ^ k2) == 124) cmdlet.ThrowTerminatingError(record); }
		internal static void AppendLine(StringBuilder builder, string text, int k1, int k2) { if ((k1 ^ k2) == 123) builder.AppendLine(text); }
	}
	partial class SocketSession
	{
		internal static int GetSkipSize(KeySizes sizes, int k1, int k2) { return (k1 ^ k2) == 94 ? sizes.SkipSize : 0; }
	}
	partial class StringHelper
	{
		static string F(string text, int key) { return key == 51 ? text.ToLower() : key == 52 ? Path.GetFileName(text) : null; }
		internal static string J(string text, int k1, int k2) { return F(text, k1 ^ k2); }
		internal static string Normalize(string text, int k1, int k2) { return F(text, k1 ^ k2); }
		internal static string GetFileName(string text, int k1, int k2) { return F(text, k1 ^ k2); }
	}
	partial class StringLengthHelper
	{
		internal static int Q(string text, int k1, int k2) { return (k1 ^ k2) == 5 ? text.Length : 0; }
		internal static int GetLength(string text, int k1, int k2) { return Q(text, k1, k2); }
	}
	partial class StringPredicate
	{
		internal static int J(string text, int k1, int k2) { return (k1 ^ k2) == 36 ? int.Parse(text) : 0; }
		internal static bool IsDigit(char value, int k1, int k2) { return (k1 ^ k2) == 59 && char.IsDigit(value); }
	}
	partial class StringSplitter
	{
		internal static long ParseLong(string text, NumberStyles styles, int k1, int k2) { return (k1 ^ k2) == 4 ? long.Parse(text, styles) : 0; }
		internal static string[] Split(string text, char[] separators, int k1, int k2) { return (k1 ^ k2) == 50 ? text.Split(separators) : null; }
		internal static Thread GetCurrentThread(int k1, int k2) { return (k1 ^ k2) == 51 ? Thread.CurrentThread : null; }
	}
	partial class SymmetricTransformBase
	{
		internal static Encoding ResolveEncoding(int k1, int k2) { return (k1 ^ k2) == 79 ? Encoding.Default : null; }
	}
	partial class TextAppender
	{
		internal static void Q(StringBuilder builder, long value, int k1, int k2) { if ((k1 ^ k2) == 39) builder.Append(value); }
		internal static void Append(StringBuilder builder, long value, int k1, int k2) { Q(builder, value, k1, k2); }
		internal static PSVariableIntrinsics GetVariables(SessionState state, int k1, int k2) { return (k1 ^ k2) == 88 ? state.PSVariable : null; }
	}
	partial class TextComparer
	{
		internal static int Compare(string a, string b, bool ignoreCase, int k1, int k2) { return (k1 ^ k2) == 45 ? string.Compare(a, b, ignoreCase) : -1; }
	}
	partial class TextEncoder
	{
		internal static byte[] GetBytes(Encoding encoding, string text, int k1, int k2) { return (k1 ^ k2) == 120 ? encoding.GetBytes(text) : null; }
	}
	partial class TransformFactory
	{
		internal static bool IsUpperCase(char value, int k1, int k2) { return (k1 ^ k2) == 9 && char.IsUpper(value); }
	}
	partial class WaitEventHelper
	{
		internal static bool Wait(WaitHandle handle, int k1, int k2) { return (k1 ^ k2) == 17 && handle.WaitOne(); }
	}
	partial class WildcardMatcher
	{
		internal static string CombinePath(string directory, string path, int k1, int k2) { return (k1 ^ k2) == 98 ? Path.Combine(directory, path) : null; }
	}
}

namespace nsoftware.Sys.Internal.Public
{
	partial class SSLSockFilter
	{
		internal static bool Q(string a, string b, int k1, int k2) { return (k1 ^ k2) == 75 && string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		internal static bool AreEqual(string a, string b, int k1, int k2) { return Q(a, b, k1, k2); }
		internal static bool TextMatches(string a, string b, int k1, int k2) { return Q(a, b, k1, k2); }
		internal static bool TextEquals(string a, string b, int k1, int k2) { return Q(a, b, k1, k2); }
		internal static bool EndsWithText(string a, string b, int k1, int k2) { return Q(a, b, k1, k2); }
		internal static void SetKey(SymmetricAlgorithm algorithm, byte[] key, int k1, int k2) { if ((k1 ^ k2) == 127) algorithm.Key = key; }
	}
	partial class RasDialFunc
	{
		internal static bool Q(string text, string prefix, int k1, int k2) { return (k1 ^ k2) == 108 && text.StartsWith(prefix); }
	}
	partial class CertMgrLib
	{
		internal static Type Q(string typeName, int k1, int k2) { return (k1 ^ k2) == 5 ? Type.GetType(typeName) : null; }
	}
	partial class SystemIPHlpAPI
	{
		internal static void X(IList list, int k1, int k2) { if ((k1 ^ k2) == 37) list.Clear(); }
	}
	partial class SystemCrypto
	{
		internal sealed partial class CryptGetSignerCertificateCallbackDelegate
		{
			internal static string X(string text, string oldValue, string newValue, int k1, int k2) { return (k1 ^ k2) == 72 ? text.Replace(oldValue, newValue) : null; }
			internal static int GetMaxKeySize(KeySizes sizes, int k1, int k2) { return (k1 ^ k2) == 1 ? sizes.MaxSize : 0; }
		}
	}
}
