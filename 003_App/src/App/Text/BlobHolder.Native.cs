using System;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	// The blob's memory: a LocalAlloc block of its own, here holding an X.500 name encoded by CertStrToName.
	internal sealed partial class BlobHolder
	{
		internal void Allocate(int size)
		{
			IntPtr old = this.blob.pbData;
			NSSystem.FreeHLocal(ref old);
			this.blob.pbData = NSSystem.AllocHLocal(size);
			this.blob.cbData = size;
		}

		internal void EncodeName(string name)
		{
			int size = 0;
			if (!SecurityInterop.CertStrToName(WinSSL.X509_ASN_ENCODING, name, 3, IntPtr.Zero, IntPtr.Zero, ref size, IntPtr.Zero))
			{
				throw new CSystemException();
			}
			this.Allocate(size);
			if (!SecurityInterop.CertStrToName(WinSSL.X509_ASN_ENCODING, name, 3, IntPtr.Zero, this.blob.pbData, ref size, IntPtr.Zero))
			{
				throw new CSystemException();
			}
			this.blob.cbData = size;
		}
	}
}
