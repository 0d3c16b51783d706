using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace nsoftware.Sys.Internal.Public {

	// A native structure in a block of unmanaged memory: the Win32 helper records (RAS, IP Helper, Winsock)
	// read and write their fields at byte offsets. Its own block is freed on Dispose; a view of another block is not.
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class StructBase : IDisposable {
		protected internal static readonly PlatformID osPlatform = Environment.OSVersion.Platform;
		protected internal static readonly int PTR_SIZE = IntPtr.Size;
		protected internal static readonly int CHAR_WIDTH = (osPlatform == PlatformID.Win32Windows) ? 1 : 2;

		protected internal IntPtr Handle = IntPtr.Zero;
		private bool ownsMemory = false;
		private bool ansi = false;

		protected virtual int Size { get { return 0; } }

		protected StructBase() : this(false, false) {}

		// setSize: the structure starts with its own size (dwSize), as the RAS structures do.
		protected StructBase(bool setSize, bool ansi) {
			this.ansi = ansi;
			ReAlloc(Size);
			if (setSize) WriteInt32(0, Size);
		}

		protected StructBase(bool setSize, bool ansi, IntPtr ptr) {
			this.ansi = ansi;
			Handle = ptr;
		}

		~StructBase() {
			Dispose();
		}

		public virtual void Dispose() {
			Free();
		}

		private void Free() {
			if (ownsMemory && Handle != IntPtr.Zero) Marshal.FreeHGlobal(Handle);
			ownsMemory = false;
			Handle = IntPtr.Zero;
		}

		public static explicit operator IntPtr(StructBase s) {
			return s.Handle;
		}

		// A new zeroed block of size bytes in place of the current one.
		protected void ReAlloc(int size) {
			Free();
			Handle = Marshal.AllocHGlobal(size);
			ownsMemory = true;
			for (int i = 0; i < size; i++) Marshal.WriteByte(Handle, i, 0);
		}

		protected IntPtr ReadIntPtr(int offset) { return Marshal.ReadIntPtr(Handle, offset); }
		protected int ReadInt32(int offset) { return Marshal.ReadInt32(Handle, offset); }
		protected IntPtr ReadStruct(int offset, int size) { return new IntPtr(Handle.ToInt64() + offset); }

		protected long ReadLong(int offset, int size) {
			long value = 0;
			for (int i = size - 1; i >= 0; i--) value = (value << 8) | Marshal.ReadByte(Handle, offset + i);
			return value;
		}

		protected byte[] ReadBString(int offset, int length) { return ReadBString(new IntPtr(Handle.ToInt64() + offset), length); }

		protected static byte[] ReadBString(IntPtr ptr, int length) {
			byte[] data = new byte[Math.Max(length, 0)];
			if (data.Length > 0) Marshal.Copy(ptr, data, 0, data.Length);
			return data;
		}

		// A character array of length bytes held in the structure, ending at its first NUL.
		protected string ReadCString(int offset, int length) { return ReadCString(offset, length, ansi); }

		protected string ReadCString(int offset, int length, bool ansi) {
			byte[] data = ReadBString(offset, length);
			string text = ansi ? Encoding.Default.GetString(data) : Encoding.Unicode.GetString(data);
			int end = text.IndexOf('\0');
			return end < 0 ? text : text.Substring(0, end);
		}

		protected string ReadPCHARString(int offset) {
			IntPtr ptr = ReadIntPtr(offset);
			return ptr == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(ptr);
		}

		protected string ReadPWCHARString(int offset) {
			IntPtr ptr = ReadIntPtr(offset);
			return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUni(ptr);
		}

		protected void WriteInt16(int offset, short value) { Marshal.WriteInt16(Handle, offset, value); }
		protected void WriteInt32(int offset, int value) { Marshal.WriteInt32(Handle, offset, value); }
		protected static void WriteInt32(IntPtr ptr, int offset, int value) { Marshal.WriteInt32(ptr, offset, value); }
		protected void WriteBString(int offset, byte[] data, int count) { Marshal.Copy(data, 0, new IntPtr(Handle.ToInt64() + offset), count); }
		protected static void WriteBString(IntPtr ptr, byte[] data) { Marshal.Copy(data, 0, ptr, data.Length); }
	}
}
