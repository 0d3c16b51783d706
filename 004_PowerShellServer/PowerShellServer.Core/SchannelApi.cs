namespace PowerShellServer.core
{
    /// <summary>
    /// After SChannel's DecryptMessage: the plaintext (SECBUFFER_DATA) moves next to what was decrypted
    /// before it, the bytes not yet decrypted (SECBUFFER_EXTRA) follow it. The other SChannel steps are
    /// SspiBufferHelper's.
    /// </summary>
    internal static class SchannelApi
    {
        internal static unsafe void HandleDecryptedBuffers(byte[] data, BufferInfo[] buffers, ref int decryptedCount, ref int bufferedCount)
        {
            fixed (byte* dataPtr = data)
            {
                int extra = 0;
                for (int i = 1; i < buffers.Length; i++)
                {
                    if (buffers[i].b == 1 && buffers[i].a > 0)
                    {
                        Win32Native.CopyMemory(dataPtr + decryptedCount, buffers[i].c, buffers[i].a);
                        decryptedCount += buffers[i].a;
                    }
                }
                for (int i = 1; i < buffers.Length; i++)
                {
                    if (buffers[i].b == 5 && buffers[i].a > 0)
                    {
                        Win32Native.CopyMemory(dataPtr + decryptedCount, dataPtr + bufferedCount - buffers[i].a, buffers[i].a);
                        extra = buffers[i].a;
                    }
                }
                bufferedCount = decryptedCount + extra;
            }
        }
    }
}
