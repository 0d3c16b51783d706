namespace PowerShellServer.core
{
    /// <summary>A constructed element (SEQUENCE unless tagged otherwise) kept as its content octets</summary>
    internal class Asn1Sequence : Asn1Element
    {
        public Asn1Sequence()
        {
            ExpectedTag = 48;
        }
    }
}
