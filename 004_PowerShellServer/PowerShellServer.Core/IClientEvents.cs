namespace PowerShellServer.core
{
    /// <summary>
    /// The listener of SshClient's events (003's uC): status, log, disconnect, error, channel
    /// opened/closed/end of data, channel data and channel requests and their replies.
    /// </summary>
    internal interface IClientEvents
    {
        void a(int code, string description);

        void a(string message, int level, string logType);

        void b(int code, string description);

        void c(int code, string description);

        void b(string channelId);

        void a(string channelId);

        void c(string channelId);

        void a(string channelId, byte[] data);

        void a(string channelId, string requestType, byte[] data, bool[] accepted);

        void a(string channelId, string requestType, byte[] data);
    }
}
