/*
 * Wraps framework calls (array copy, character lookup, IP address bytes, ToString, DNS resolution,
 * certificate raw data and version) so each one runs only when key1 XOR key2 equals that method's
 * fixed constant. Otherwise it returns a default value (null, '\0' or 0) or does nothing.
 * CheckHostName instead forwards to CertificateHelper.MatchesName with a text from StringDecryptor
 * and two fixed integers. The methods share no state.
 */
using System;



namespace App.Text
{
    internal static class NetworkHelpers
    {
        public static bool CheckHostName(string hostName)
        {
            return CertificateHelper.MatchesName(hostName, StringDecryptor.GetText((int)1768585048 ), (int)435, (int)385 );
        }
        internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length, int key1, int key2)
        {
            // A key mismatch skips the copy silently, so the destination keeps its old contents
            // and the caller gets no error.
            if((((key2 ^ key1) == 99)))
            {
                Array.Copy (source, sourceIndex, destination, destinationIndex, length);
            }
        }

        internal static char GetCharAt(string text, int index, int key1, int key2)
        {
            if((((key2 ^ key1) == 99)))
            {
                return text[index];
            }
            // A mismatch yields '\0', which a caller cannot tell apart from a real NUL character
            // in the text.
            return '\0';
        }

        internal static byte[] GetAddressBytes(System.Net.IPAddress address, int key1, int key2)
        {
            if((((key2 ^ key1) == 99)))
            {
                return address.GetAddressBytes();
            }
            // A caller must handle null, because a key mismatch returns it instead of throwing.
            return null;
        }

        internal static String ToText(Object value, int key1, int key2)
        {
            if((((key2 ^ key1) == 109)))
            {
                return value.ToString();
            }
            return null;
        }

        internal static System.Net.IPHostEntry ResolveHost(String hostName, int key1, int key2)
        {
            // This gate and ToText's use 109, while the copy, character and address methods use
            // 99.
            if((((key2 ^ key1) == 109)))
            {
                return System.Net.Dns.Resolve (hostName);
            }
            return null;
        }

        internal static byte[] GetCertificateData(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, int key1, int key2)
        {
            if((((key2 ^ key1) == 88)))
            {
                return certificate.RawData;
            }
            return null;
        }

        internal static int GetCertificateVersion(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, int key1, int key2)
        {
            if((((key2 ^ key1) == 37)))
            {
                return certificate.Version;
            }
            // A mismatch returns 0, which is outside the range of real certificate versions.
            return 0;
        }

    }
}
