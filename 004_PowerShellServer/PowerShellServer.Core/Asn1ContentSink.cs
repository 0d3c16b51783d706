namespace PowerShellServer.core
{
    /// <summary>Takes the octets of a content that is streamed while decoding (data, offset, count)</summary>
    internal interface Asn1ContentSink
    {
        void a(byte[] data, int offset, int count);
    }
}
