/*
 * A PacketBuffer whose overridden CreateAccessor installs ReversedIntegerAccessor in place of the
 * default, so every integer read and write goes through it. All other buffer behaviour is
 * inherited unchanged. The static helpers are thin wrappers that return Marshal, Dns, Regex
 * Capture and X509Certificate2 results.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;

namespace App.Text {
	internal sealed class NativePacketBuffer : PacketBuffer {
		internal NativePacketBuffer()
		{
		}

		/// <summary>
		/// Chaining to this() runs the base constructor first, and its virtual CreateAccessor call
		/// reaches the override below, so Accessor is already set when Attach runs.
		/// </summary>
		internal NativePacketBuffer(byte[] data, int offset, int count) : this()
		{
			this.Attach(data, offset, count);
		}

		/// <summary>
		/// data.Length is read while the arguments are evaluated, so a null array throws before any
		/// constructor body runs.
		/// </summary>
		internal NativePacketBuffer(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Runs inside the base constructor, before this class's constructor bodies, so it must not
		/// rely on instance state.
		/// </summary>
		protected internal override IntegerAccessor CreateAccessor()
		{
			IntegerAccessor accessor = new ReversedIntegerAccessor();
			return accessor;
		}

		internal static void WriteNativeByte(IntPtr pointer, int offset, byte value, int check, int key)
		{
			{
				Marshal.WriteByte(pointer, offset, value);
			}
		}

		/// <summary>
		/// Memory from AllocHGlobal is unmanaged and stays allocated until Marshal.FreeHGlobal is
		/// called on the returned pointer.
		/// </summary>
		internal static IntPtr AllocateNativeMemory(int size, int check, int key)
		{
			IntPtr result = default(IntPtr);
			{
				result = Marshal.AllocHGlobal(size);
			}
			return result;
		}

		internal static string GetHostName(int check, int key)
		{
			string result = null;
			{
				result = Dns.GetHostName();
			}
			return result;
		}

		internal static int GetCaptureIndex(Capture capture, int check, int key)
		{
			int result = 0;
			{
				result = capture.Index;
			}
			return result;
		}

		internal static string GetCertificateSerialNumber(X509Certificate2 certificate, int check, int key)
		{
			string result = null;
			{
				result = certificate.SerialNumber;
			}
			return result;
		}
	}
}
