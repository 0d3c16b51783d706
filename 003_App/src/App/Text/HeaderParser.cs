/*
 * Splits a header line into a name and a value around a colon, and handles lines that start with a
 * space or tab separately. Both parsing methods are static and independent, so they can be called
 * in any order without creating a parser.
 */
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
    sealed class HeaderParser
    {
        /// <summary>
        /// Only a space or a tab counts as blank, and a line that begins with either one is not
        /// split into a name and a value.
        /// </summary>
        static private bool IsBlank(char c)
        {
            return c == ' ' || c == '\t';
        }

        private string text = StringDecryptor.GetText(1768584998);
        private ObjectList items = new ObjectList();

        internal HeaderParser()
        {
        }

        static internal string ParseName(string header)
        {
            if (header == null
                || StringLengthHelper.GetLength(header, 770, 775) == 0
                || IsBlank(NetworkHelpers.GetCharAt(header, 0, 783, 876)))
            {
                return StringDecryptor.DecodeString4(748154502);
            }

            int index = ServerConfig.IndexOfChar(header, ':', 855, 777);
            // When no colon is found, the full length is used as the end, so the whole line is
            // returned as the name.
            if (index == -1)
            {
                index = StringLengthHelper.GetLength(header, 22, 19);
            }

            return BinaryCodec.SubstringRange(header, 0, index);
        }

        static internal string ParseValue(string header)
        {
            if (header == null
                || StringLengthHelper.GetLength(header, 768, 773) == 0
                || IsBlank(NetworkHelpers.GetCharAt(header, 0, 1009, 914)))
            {
                return BinaryCodec.SubstringFrom(header, 0);
            }

            // A match on this separator skips two characters, so it is tried before the bare
            // colon, which skips only one.
            int index = SMIMECryptProv.IndexOfText(header, StringDecryptor.DecryptString(1421193964), 647, 654);
            if (index != -1)
            {
                return BinaryCodec.SubstringFrom(header, index + 2);
            }

            index = ServerConfig.IndexOfChar(header, ':', 742, 696);
            if (index == -1)
            {
                return StringDecryptor.DecryptString3(1537393799);
            }

            return BinaryCodec.SubstringFrom(header, index + 1);
        }
    }
}
