/*
 * Wraps one native license object that mkLicense creates and that pLic holds. Each method taking a
 * string copies it into unmanaged memory, as ANSI for keys and UTF-16 for scopes, passes that
 * pointer to the native call, then frees the copy. Instance members need pLic to be live, so they
 * belong between construction and Dispose, which deletes the native object and clears the pointer.
 * CombineCounts merges count values, reading NoChange, Unlimited and NotApplicable as special
 * markers rather than amounts.
 */
using System;
using System.Runtime.InteropServices;

namespace FENSAREX.License
{
    public partial class FENSAREXLic : IDisposable
	{
		public unsafe FENSAREXLic()
		{
			pLic = mkLicense();
		}
		[DllImport("License.dll")]
		private unsafe static extern  CLicense * mkLicense();

		public LicErr LoadKeyString(string Key)
		{	LicErr ret = LicErr.OK;

			IntPtr buf = Marshal.StringToHGlobalAnsi(Key);
			unsafe
			{	sbyte * KeyC = (sbyte *)buf.ToPointer();
				// Native codes 1, 2, 3, 4 and 6 map to LicErr values; any other code, 0 and 5
				// included, leaves the result OK.
				switch(LoadKeyString(pLic, KeyC))
				{	case 1:
						ret = LicErr.NotBase64;
						break;
					case 2:
						ret = LicErr.UnsupportedKeyVersion;
						break;
					case 3:
						ret = LicErr.InvalidLength;
						break;
					case 4:
						ret = LicErr.ChecksumError;
						break;
					case 6:
						ret = LicErr.FutureKey;
						break;
				}
				// The copy is freed only after the native call returns, because that call reads
				// through the pointer.
				Marshal.FreeHGlobal((IntPtr)KeyC);
			}
			return ret;
		}

		[DllImport("License.dll")]
		private unsafe static extern int LoadKeyString(CLicense * This, sbyte * Key);

		public bool CheckScopeHash(string ScopeString)
		{	bool ret;

			// Scope strings are copied as UTF-16 characters, while keys are copied as ANSI bytes.
			IntPtr buf = Marshal.StringToHGlobalUni(ScopeString);
			unsafe
			{	char * c = (char *)buf.ToPointer();
				ret = CheckScopeHash(pLic, c);
				Marshal.FreeHGlobal((IntPtr)c);
			}
			return ret;
		}

		/// <summary>
		/// The native boolean result is read as a single byte.
		/// </summary>
		[DllImport("License.dll")]
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe static extern bool CheckScopeHash(CLicense * This, char * Scope);

		public static short NoChange = 0;
		public static short Unlimited = -1;
		public static short NotApplicable = -2;
		public static int Limit1Max = 8388607;

		public byte KeyVersion
		{	get
			{	unsafe 
				{	return KeyVersion_(pLic);
				}
			}
		}
		[DllImport("License.dll", EntryPoint="KeyVersion")]
		private unsafe static extern byte KeyVersion_(CLicense * This);

		public static UInt16 CombinedKeyId = 0;
		public static byte CurrentKeyVersion = 5;
		public static int CurrentKeyLength = 31;
		public static int V2KeyLength = 31;
		public static DateTime MaxExpirationDate = new DateTime(2017, 11, 5);

		public DateTime ExpirationDate
		{	set
			{	SetExpirationDate((uint)value.Year, (uint)value.Month, (uint)value.Day);
			}
		}

		public int DaysToExpiration
		{	get
			{	unsafe
				{	return DaysToExpiration_(pLic);
				}
			}
		}
		public bool IsExpired
		{	get
			{	unsafe
				{	return DaysToExpiration_(pLic) < 0;
				}
			}
		}

		[DllImport("License.dll", EntryPoint="DaysToExpiration")]
		private unsafe static extern int DaysToExpiration_(CLicense * This);

		public ushort KeyID
		{	get
			{	unsafe
				{	ushort * keyID = (ushort *)pLic;
					return *keyID;
				}
			}
			set
			{
				unsafe
				{	ushort * keyID = (ushort *)pLic;
					*keyID = value;
				}
			}
		}
		public static byte KeyStringVersion(string Key)
		{	byte ret;
			
			IntPtr buf = Marshal.StringToHGlobalAnsi(Key);
			unsafe
			{	sbyte * KeyC = (sbyte *)buf.ToPointer();
				ret = KeyStringVersion(KeyC);
				Marshal.FreeHGlobal((IntPtr)KeyC);
			}
			return ret;
		}

		[DllImport("License.dll")]
		private unsafe static extern byte KeyStringVersion(sbyte * Key);

		public static byte HashOf(string ScopeString)
		{	byte ret;

			IntPtr buf = Marshal.StringToHGlobalUni(ScopeString);
			unsafe
			{	char * c = (char *)buf.ToPointer();
				ret = HashOf(c);
				Marshal.FreeHGlobal((IntPtr)c);
			}
			return ret;
		}

		[DllImport("License.dll")]
		private unsafe static extern byte HashOf(char * ScopeString);

		public static int MaxDaysToExpiration
		{	get
			{	return MaxDaysToExpiration_();
			}
		}

		[DllImport("License.dll", EntryPoint="MaxDaysToExpiration")]
		private static extern int MaxDaysToExpiration_();

		// Help for derived classes
		protected virtual int CombineCounts(int originalCnt, int newCnt, int max)
		{	if (newCnt == NoChange)
			{	return originalCnt;
			}
			else
			if (newCnt == Unlimited || newCnt == NotApplicable)
			{	return newCnt;
			}
			else
			if (originalCnt == Unlimited)
			{	return Unlimited;
			}
			else
			if (originalCnt != NotApplicable && originalCnt != NoChange)
			{	int sum = originalCnt + newCnt;
				// Branches are checked in order: NoChange keeps the original, Unlimited or
				// NotApplicable replaces it, an Unlimited original stays, and a NotApplicable or
				// NoChange original takes the new value. A sum below either operand (int overflow)
				// or above max is clamped to max, so 8+5 with max 10 gives 10, while 5+3 gives 8.
				if (sum < originalCnt
				 || sum < newCnt
				 || sum > max)
				{	sum = max;
				}
				return sum;
			}
			else
			{	return newCnt;
			}
		}

		private unsafe CLicense * pLic = null;

		protected virtual unsafe void Dispose(bool disposing)
		{	if (disposing)
			{	if (pLic != null)
				{	DeleteLicense(pLic);
					// Clearing the pointer makes a second Dispose skip DeleteLicense.
					pLic = null;
				}
			}
		}

		public void Dispose()
		{	Dispose(true);
			GC.SuppressFinalize(this);
		}

		[DllImport("License.dll")]
		private unsafe static extern void DeleteLicense(CLicense * This);
	}

	public enum CombineErr {OK=0, NewKeyExpired, NewKeyHasOlderVersion, DifferentKeyTypes, DifferentCustomers, DifferentProducts, DifferentScopes};
	public enum LicErr : int
	{	OK=0,
		NotBase64,
		UnsupportedKeyVersion,
		InvalidLength,
		ChecksumError,
		FutureKey
	};
}

/// <summary>
/// A Size of 24 gives the managed side an opaque 24-byte shape; code only passes pointers to it,
/// and KeyID reads its first two bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct CLicense
{	private int data;
}
