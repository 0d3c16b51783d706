using System.Security.Cryptography;

namespace PowerShellServer.core
{
    /// <summary>Signs with an RSA key given as RSAParameters (ImportParameters, SignData), through the BCL provider</summary>
    internal class RsaSigner
    {
        private RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

        public void ImportParameters(RSAParameters parameters)
        {
            rsa.ImportParameters(parameters);
        }

        public byte[] SignData(byte[] data, HashAlgorithm hash)
        {
            return rsa.SignData(data, hash);
        }
    }
}
