namespace PowerShellServer.core
{
    /// <summary>
    /// The user-interaction side of SshClient (003's uL): negotiated algorithms, the host-key
    /// decision, the protocol log and the keyboard-interactive prompts.
    /// </summary>
    internal interface ILogSink
    {
        void a(string[] values);

        void a(byte[] hostKey, string fingerprint, string hostKeyAlgorithm, bool[] accepted);

        void d(string message);

        void a(string name, string instruction, string prompt, string[] results, bool echo);
    }
}
