using System.Text;

namespace PowerShellServer.core
{
    /// <summary>
    /// Byte and string helpers of the engine
    /// </summary>
    public class ByteUtilities
    {
        public static string BytesToString(byte[] data)
        {
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        public static byte[] StringToBytes(string value)
        {
            return value == null ? null : Encoding.UTF8.GetBytes(value);
        }
    }
}
