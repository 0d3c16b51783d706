/*
 * Thin static helpers that forward to .NET formatting and decoding: an integer is rendered with a
 * format string, and a byte range is decoded by an encoding.
 */
namespace nsoftware.Sys.Internal.Public
{
    using System.Net.Sockets;
    using System.Text;
    using System.Runtime.CompilerServices;

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class CSystemCrypto
    {
        //only internal methods
        public CSystemCrypto()
        {
        }

        internal static string FormatInteger(ref int value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }

        /// <summary>
        /// The returned array holds as many characters as the encoding produces from those bytes,
        /// not necessarily count.
        /// </summary>
        internal static char[] GetCharsFromBytes(Encoding encoding, byte[] bytes, int index, int count, int key1, int key2)
        {
            return encoding.GetChars(bytes, index, count);
        }
    }

}
