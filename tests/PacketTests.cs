using System;
using System.Linq;
using PowerShellServer.core;
using Xunit;

// Issue 3, C2: the SSH packet buffer (ByteWriter), the algorithm lists and DH groups (AlgorithmNames)
// and the byte helpers the transport leans on (ByteUtilities).
public class PacketTests
{
    static string Hex(byte[] data)
    {
        return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
    }

    // A message built as SshTransport.CreateMessage does (length and padding placeholders, type),
    // read back from its payload as the receive path does (skip the type, then the fields)
    [Fact]
    public void MessageRoundTrip()
    {
        ByteWriter message = new ByteWriter();
        message.h(0);
        message.n(0);
        message.a((byte)50);
        message.b("user");
        message.a("ssh-connection", ByteUtilities.awo);
        message.a(true);
        message.a(new byte[] { 1, 2, 3 });
        message.WriteLong(0x0102030405060708L);

        byte[] payload = message.l(5);
        Assert.Equal(message.c() - 5, payload.Length);

        ByteWriter packet = new ByteWriter(payload);
        Assert.Equal(50, packet.b(0));
        packet.f();
        Assert.Equal("user", packet.a());
        Assert.Equal("ssh-connection", packet.a(ByteUtilities.awm));
        Assert.True(packet.g());
        Assert.Equal(new byte[] { 1, 2, 3 }, packet.m());
        Assert.Equal(0x0102030405060708L, packet.ReadLong());
        Assert.Equal(packet.c(), packet.i());
    }

    // RFC 4251 section 5: strings carry a 4-byte big-endian length; mpints (a() of BigInteger.q())
    // get a leading zero byte when the top bit is set, and none otherwise; raw appends (b(byte[])) carry no length
    [Fact]
    public void StringAndMpintEncoding()
    {
        ByteWriter writer = new ByteWriter();
        writer.b("ssh-rsa");
        Assert.Equal("000000077373682d727361", Hex(writer.e()));

        writer = new ByteWriter();
        writer.a(new BigInteger(1, new byte[] { 0x80 }).q());
        writer.a(new BigInteger("9a378f9b2e332a7", 16).q());
        writer.b(new byte[] { 0xAB });
        Assert.Equal("000000020080" + "0000000809a378f9b2e332a7" + "ab", Hex(writer.e()));
    }

    // A length that runs past the packet is an error, not a read of the buffer's spare room
    [Fact]
    public void TruncatedStringRefused()
    {
        ByteWriter grown = new ByteWriter();
        grown.h(9);
        grown.b(new byte[] { 1, 2 });
        Assert.Throws<ServerException>(() => grown.m());
        Assert.Throws<ServerException>(() => new ByteWriter(new byte[] { 0, 0, 0 }).b());
    }

    // The configured lists keep the caller's order (the order offered in KEXINIT), drop names the engine
    // cannot run and duplicates, and the defaults are made only of names the engine runs
    [Fact]
    public void AlgorithmListsKeepOrderAndDropUnsupported()
    {
        Assert.Equal(new[] { "aes128-cbc", "3des-cbc", "aes256-ctr" },
            AlgorithmNames.ParseEncryptionAlgorithmList(ByteUtilities.Split(" aes128-cbc, blowfish-cbc,3des-cbc,aes128-cbc,aes256-ctr", ",", true)));
        Assert.Equal(new[] { "hmac-md5", "hmac-sha1" }, AlgorithmNames.ParseMacAlgorithmList(new[] { "hmac-sha2-256", "hmac-md5", "hmac-sha1" }));
        Assert.Equal(new[] { "diffie-hellman-group14-sha1" }, AlgorithmNames.ParseKeyExchangeAlgorithmList(new[] { "curve25519-sha256", "diffie-hellman-group14-sha1" }));
        Assert.Equal(AlgorithmNames.DEFAULT_PUBLIC_KEY_ALGORITHMS, AlgorithmNames.ParsePublicKeyAlgorithmList(new[] { "ssh-rsa", "ssh-dss" }));

        Assert.True(AlgorithmNames.f(AlgorithmNames.b2));
        Assert.False(AlgorithmNames.f(AlgorithmNames.b0));
        Assert.False(AlgorithmNames.f(AlgorithmNames.bz));
    }

    // group1 = Oakley group 2 (RFC 2409, 1024 bits), group14 = MODP 2048 (RFC 3526), and the group-exchange
    // table pairs each size with its prime: each is a safe prime (p and (p-1)/2 prime) of the stated size, so a
    // slip in any digit shows
    [Fact]
    public void DhGroupPrimes()
    {
        Assert.Equal(1024, new BigInteger(AlgorithmNames.bq, 16).k());
        Assert.Equal(2048, new BigInteger(AlgorithmNames.bs, 16).k());
        Assert.StartsWith("FFFFFFFFFFFFFFFFC90FDAA22168C234", AlgorithmNames.bq);
        Assert.EndsWith("ECE65381FFFFFFFFFFFFFFFF", AlgorithmNames.bq);
        Assert.EndsWith("8AACAA68FFFFFFFFFFFFFFFF", AlgorithmNames.bs);
        for (int i = 0; i < AlgorithmNames.cv.Length; i++)
        {
            System.Numerics.BigInteger p = System.Numerics.BigInteger.Parse("0" + AlgorithmNames.cw[i], System.Globalization.NumberStyles.HexNumber);
            Assert.Equal(AlgorithmNames.cv[i], new BigInteger(AlgorithmNames.cw[i], 16).k());
            Assert.True(IsProbablePrime(p), "group " + i);
            Assert.True(IsProbablePrime((p - 1) / 2), "group " + i + " (p-1)/2");
        }
    }

    static bool IsProbablePrime(System.Numerics.BigInteger n)
    {
        System.Numerics.BigInteger d = n - 1;
        int s = 0;
        while (d.IsEven) { d >>= 1; s++; }
        foreach (int a in new[] { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29 })
        {
            System.Numerics.BigInteger x = System.Numerics.BigInteger.ModPow(a, d, n);
            if (x.IsOne || x == n - 1) continue;
            bool composite = true;
            for (int r = 1; r < s && composite; r++)
            {
                x = System.Numerics.BigInteger.ModPow(x, 2, n);
                composite = x != n - 1;
            }
            if (composite) return false;
        }
        return true;
    }

    // The packet padding rounds up to the cipher block; the host-key fingerprint is hex of MD5 (formats 6, 8);
    // the public key text for the login listener is RFC 4716 armor and PEM comes back to the same bytes
    [Fact]
    public void PaddingFingerprintAndArmor()
    {
        Assert.Equal(16, ByteUtilities.a(16, 16));
        Assert.Equal(32, ByteUtilities.a(17, 16));
        Assert.Equal(8, ByteUtilities.a(5, 8));

        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ByteUtilities.f(ByteUtilities.a(8, ByteUtilities.a(6, ByteUtilities.f("abc")))));
        Assert.Equal(new byte[] { 0x90, 0x01, 0xff }, ByteUtilities.Decode(8, ByteUtilities.Str2Bytes("9001ff")));

        byte[] blob = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
        string text = ByteUtilities.f(ByteUtilities.a(blob, "SSH2 PUBLIC KEY", 4));
        Assert.StartsWith("---- BEGIN SSH2 PUBLIC KEY ----\r\n", text);
        Assert.EndsWith("\r\n---- END SSH2 PUBLIC KEY ----\r\n", text);
        Assert.Equal(blob, ByteUtilities.FromPem(ByteUtilities.f(text), "SSH2 PUBLIC KEY"));
        Assert.Equal(blob, ByteUtilities.FromPem(ByteUtilities.ToPem(blob, "CERTIFICATE"), "CERTIFICATE"));
    }

    // A config setting: "name" is a query, "name=value" a change whose value may itself hold '='
    [Fact]
    public void ConfigSettingParsing()
    {
        AuthOptions query = new AuthOptions("SSHEncryptionAlgorithms");
        Assert.True(query.IsNamed("sshencryptionalgorithms"));
        Assert.True(query.b());

        AuthOptions change = new AuthOptions("KerberosSPN=host/a=b");
        Assert.False(change.IsQuery());
        Assert.Equal("host/a=b", change.GetValue());
        Assert.True(new AuthOptions("LogSSHPackets=1").h());
        Assert.False(new AuthOptions("LogSSHPackets=False").GetBoolValue());
    }
}
