using System;
using System.Runtime.InteropServices;

namespace FENSAREX.License
{
    public partial class FENSAREXLic
	{
		private void SetExpirationDate(uint Year, uint Month, uint Day)
		{	unsafe
			{	SetExpirationDate(pLic, Year, Month, Day);
			}
		}

		[DllImport("License.dll")]
		private unsafe static extern void SetExpirationDate(CLicense * This, uint Year, uint Month, uint Day);
	}
}
