namespace PowerShellServer.core
{
    /// <summary>A BER INTEGER of any size, kept as its content octets</summary>
    internal class Asn1RawInteger : Asn1Element
    {
        public Asn1RawInteger()
        {
            ExpectedTag = 2;
        }
    }
}
