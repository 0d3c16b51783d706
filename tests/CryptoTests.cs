using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PowerShellServer.core;
using Xunit;

public class CryptoTests
{
    // a key pair made by ssh-keygen in PEM form; returns the private key file
    private static string KeyGen(string type, string password)
    {
        string path = Path.Combine(Path.GetTempPath(), "cryptotests_" + Guid.NewGuid().ToString("N"));
        ProcessStartInfo start = new ProcessStartInfo("ssh-keygen", "-q -t " + type + " -m PEM -N \"" + password + "\" -f " + path);
        start.UseShellExecute = false;
        Process.Start(start).WaitForExit();
        return path;
    }

    [Theory]
    [InlineData("rsa")]
    [InlineData("dsa")]
    public void PemHostKeySignatureVerifiesWithTheSshKeygenPublicKey(string type)
    {
        string path = KeyGen(type, "");
        Certificate hostKey = new Certificate(6, path, "", "*");
        Certificate publicKey = new Certificate(10, Convert.FromBase64String(File.ReadAllText(path + ".pub").Split(' ')[1]), "", "*");
        byte[] data = Encoding.ASCII.GetBytes("exchange hash");

        byte[] signature = CryptoHelper.b(SshTransport.GetKeyParameters(hostKey), data, "SHA1");

        Assert.True(CryptoHelper.b(SshTransport.GetKeyParameters(publicKey), signature, data, "SHA1"));
        Assert.False(CryptoHelper.b(SshTransport.GetKeyParameters(publicKey), signature, Encoding.ASCII.GetBytes("other hash"), "SHA1"));
    }

    [Fact]
    public void EncryptedPemKeyLoadsOnlyWithItsPassword()
    {
        string pem = File.ReadAllText(KeyGen("rsa", "secret"));

        Assert.NotNull(new Certificate(6, pem, "secret", "*").GetPrivateKey());
        Assert.Throws<ServerException>(() => new Certificate(6, pem, "wrong", "*"));
    }

    [Theory]
    [InlineData("3des-cbc", 24, "TripleDES")]
    [InlineData("aes256-cbc", 32, "AES")]
    public void CbcCipherMatchesDotNetAcrossCallsAndDecryptsInPlace(string name, int keyLength, string reference)
    {
        byte[] key = CryptoHelper.a(keyLength), plain = CryptoHelper.a(64);
        SymmetricAlgorithm cipher = CryptoHelper.f(name);
        CryptoHelper.a(cipher, CipherMode.CBC);
        CryptoHelper.a(cipher, PaddingMode.None);
        byte[] iv = CryptoHelper.a(cipher.BlockSize / 8);
        SymmetricAlgorithm expected = SymmetricAlgorithm.Create(reference);
        expected.Padding = PaddingMode.None;

        // two packets through one encryptor: the CBC chain runs on
        ICryptoTransform encryptor = cipher.CreateEncryptor(key, iv);
        byte[] cipherText = new byte[64];
        encryptor.TransformBlock(plain, 0, 32, cipherText, 0);
        encryptor.TransformBlock(plain, 32, 32, cipherText, 32);
        Assert.Equal(expected.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, 64), cipherText);

        cipher.CreateDecryptor(key, iv).TransformBlock(cipherText, 0, 64, cipherText, 0);
        Assert.Equal(plain, cipherText);
    }

    [Fact]
    public void HmacsMatchTheRfcVectors()
    {
        byte[] key = Encoding.ASCII.GetBytes("Jefe"), data = Encoding.ASCII.GetBytes("what do ya want for nothing?");

        KeyedHashAlgorithm sha1 = CryptoHelper.b("hmacsha1");
        CryptoHelper.a(sha1, key);
        sha1.ComputeHash(data);

        Assert.Equal("effcdf6ae5eb2fa2d27416d5f184df9c259a7c79", Hex(CryptoHelper.a(sha1)));
        Assert.Equal("750c783e6ab0b503eaa86e310a5db738", Hex(new HmacMd52(key).ComputeMac(data)));
    }

    [Fact]
    public void ZlibInflatesOpenSshPacketsAndReadsBackTheDeflater()
    {
        // two packets of one zlib stream, each ended with Z_PARTIAL_FLUSH as OpenSSH sends them (bits run on into the next packet)
        ZlibInflater inflater = new ZlibInflater();
        Assert.Equal("hello hello hello hello", Inflate(inflater, FromHex("789cca48cdc9c957c840270102"), 2));
        Assert.Equal(" world, hello world", Inflate(inflater, FromHex("48a13cbf28274507990310"), 0));

        ZlibDeflater deflater = new ZlibDeflater();
        ZlibInflater reader = new ZlibInflater();
        foreach (string text in new[] { "first packet, first packet", "second packet after the first packet" })
        {
            byte[] raw = Encoding.ASCII.GetBytes(text), packet = new byte[1000];
            int length = 0;
            deflater.a(raw, 0, raw.Length);
            do
            {
                deflater.c();
                length += deflater.f(packet, length, packet.Length - length);
            }
            while (!deflater.i());
            length += deflater.b(packet, length, packet.Length - length);
            Assert.Equal(text, Inflate(reader, packet.Take(length).ToArray(), 0));
        }
    }

    private static string Inflate(ZlibInflater inflater, byte[] packet, int start)
    {
        byte[] output = new byte[1000];
        int length = 0;
        inflater.b(packet, start, packet.Length - start);
        do
        {
            length += inflater.a(output, length, output.Length - length);
        }
        while (inflater.h() > 0);
        return Encoding.ASCII.GetString(output, 0, length);
    }

    private static byte[] FromHex(string hex)
    {
        return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
    }

    private static string Hex(byte[] bytes)
    {
        return string.Concat(bytes.Select(b => b.ToString("x2")));
    }
}
