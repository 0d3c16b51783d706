/*
 * Static helpers that put .NET runtime services behind one class: the clock, monitor signalling,
 * DNS lookups, socket endpoint queries, list searches, dictionary access and text readers or
 * writers over a SourceStream. Local address lookup goes from the machine's host name to the first
 * address of the requested family, and raises ServerException when there is none. Socket queries
 * return 0 or ConnectionBase.EmptyText instead of throwing when the socket or its endpoint is
 * missing.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PowerShellServer.core
{
	internal class PlatformUtil
	{
		public static long CurrentTimeMillis()
		{
			// Ticks are 100 ns units counted from year 1; subtracting the Unix epoch's tick count
			// and dividing by 10000 gives milliseconds since 1970 UTC, e.g. 621355968010000000
			// ticks gives 1000.
			return (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
		}

		public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}

		public static Thread GetCurrentThread()
		{
			return Thread.CurrentThread;
		}

		public static void NotifyAllWaiters(object monitor)
		{
			// The caller must hold the lock on monitor, or Monitor throws
			// SynchronizationLockException.
			Monitor.PulseAll(monitor);
		}

		public static void WaitOnMonitor(object monitor, int timeout)
		{
			// Releases the held lock while waiting and takes it back before returning, whether
			// woken by a pulse or by the timeout in milliseconds.
			Monitor.Wait(monitor, timeout);
		}

		public static string GetHostName()
		{
			return Dns.GetHostName();
		}

		public static bool IsIPv6(IPAddress address)
		{
			return address.AddressFamily == AddressFamily.InterNetworkV6;
		}

		public static IPAddress ResolveHostAddress(string host, bool ipv6)
		{
			IPAddress[] addresses = null;
			try {
				addresses = Dns.GetHostAddresses(host);
			} catch(Exception ex){
				// Any DNS failure reaches callers only as a ServerException wrapping the cause.
				throw new ServerException(ex);
			}
			for(int i = 0; i < addresses.Length; i++){
				if(ipv6 && IsIPv6(addresses[i])){
					return addresses[i];
				}
				if(!ipv6 && !IsIPv6(addresses[i])){
					return addresses[i];
				}
			}
			// Also reached when DNS returns an empty array.
			throw new ServerException(ServerException.NoErrorCode, "Could not detect an IPv" + (ipv6 ? "6" : "4") + " address for hostname \"" + host + "\".");
		}

		public static string ResolveHostAddressString(string host, bool ipv6)
		{
			return ResolveHostAddress(host, ipv6).ToString();
		}

		public static string GetLocalHostAddress(bool ipv6)
		{
			return ResolveHostAddressString(GetHostName(), ipv6);
		}

		public static string GetLocalHostAddressDefault()
		{
			return GetLocalHostAddress(false);
		}

		public static object GetDictionaryValue(IDictionary dictionary, object key)
		{
			return dictionary[key];
		}

		public static void SetDictionaryValue(IDictionary dictionary, object key, object value)
		{
			dictionary[key] = value;
		}

		public static int IndexOf(ObjectList list, object item)
		{
			return IndexOfFrom(list, item, 0);
		}

		public static int IndexOfFrom(ObjectList list, object item, int startIndex)
		{
			// A startIndex at or past the count returns -1 without reading any item.
			for(int i = startIndex; i < list.CountItems(); i++){
				object current = list.ItemAt(i);
				// Two nulls match; otherwise the stored item's Equals decides, not the argument's.
				if((current == null && item == null) || (current != null && current.Equals(item))){
					return i;
				}
			}
			return -1;
		}

		public static int LastIndexOf(ObjectList list, object item)
		{
			// Scans from the end, so with duplicates the highest index is returned.
			for(int i = list.CountItems() - 1; i >= 0; i--){
				object current = list.ItemAt(i);
				if((current == null && item == null) || (current != null && current.Equals(item))){
					return i;
				}
			}
			return -1;
		}

		public static IEnumerator GetDictionaryEnumerator(IDictionary dictionary)
		{
			if(dictionary is Hashtable){
				// A Hashtable is cloned so its keys can be enumerated while the original changes;
				// other dictionaries are enumerated directly.
				dictionary = (IDictionary)((Hashtable)dictionary).Clone();
			}
			return GetEnumerator(dictionary.Keys);
		}

		public static IEnumerator GetEnumerator(ICollection collection)
		{
			return collection.GetEnumerator();
		}

		public static int GetCount(IDictionary dictionary)
		{
			return dictionary.Count;
		}

		public static int GetLocalPort(Socket socket)
		{
			if(socket == null || socket.LocalEndPoint == null){
				return 0;
			}
			return ((IPEndPoint)socket.LocalEndPoint).Port;
		}

		public static string GetLocalAddress(Socket socket)
		{
			if(socket == null || socket.LocalEndPoint == null){
				return ConnectionBase.EmptyText;
			}
			return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
		}

		public static string GetRemoteAddress(Socket socket)
		{
			if(socket == null || socket.RemoteEndPoint == null){
				return ConnectionBase.EmptyText;
			}
			return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
		}

		public static int GetRemotePort(Socket socket)
		{
			if(socket == null || socket.RemoteEndPoint == null){
				return 0;
			}
			return ((IPEndPoint)socket.RemoteEndPoint).Port;
		}

		public static bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public static TextReader CreateTextReader(SourceStream stream)
		{
			return new StreamReader(SourceStream.ToStream(stream));
		}

		public static TextReader CreateTextReaderWithEncoding(SourceStream stream, string encodingName)
		{
			try {
				return new StreamReader(SourceStream.ToStream(stream), Encoding.GetEncoding(encodingName));
			} catch {
				// Any exception, such as an unknown encoding name, retries with StreamReader's
				// default UTF-8.
				return new StreamReader(SourceStream.ToStream(stream));
			}
		}

		public static TextWriter CreateTextWriter(SourceStream stream)
		{
			return new StreamWriter(SourceStream.ToStream(stream));
		}

		public static TextWriter CreateTextWriterWithEncoding(SourceStream stream, string encodingName)
		{
			try {
				return new StreamWriter(SourceStream.ToStream(stream), Encoding.GetEncoding(encodingName));
			} catch {
				return new StreamWriter(SourceStream.ToStream(stream));
			}
		}

		public static long GetStreamLength(SourceStream stream)
		{
			long length;
			try {
				Stream inner = stream.InnerStream;
				// Counts only the bytes left after the current position; if the stream can't seek,
				// GetLength is tried and then 0 is used.
				length = inner.Length - inner.Position;
			} catch(Exception){
				try {
					length = stream.GetLength();
				} catch(Exception){
					length = 0L;
				}
			}
			return length;
		}

		public static object CreateInstance(Type type)
		{
			return Activator.CreateInstance(type);
		}

		public static bool IsValidFileName(string path)
		{
			if(path == null || path.Length == 0){
				return false;
			}
			// A path with an embedded NUL is rejected before FileEntry is built; beyond that,
			// validity means only that the entry exists.
			if(path.IndexOf('\0') >= 0){
				return false;
			}
			return new FileEntry(path).Exists();
		}
	}
}
