namespace PowerShellServer.core
{
    /// <summary>
    /// The listener of SshServerSession's events (shared/MAP.md 1.3 gives what each one means)
    /// </summary>
    public interface IFileOperations
    {
        void AuthAttempt(string connectionID, int type, bool[] accept);

        void PtyRequest(string connectionID, string userName, string service, string method, string data, bool[] accept, string[] reply);

        void ChannelData(string channelID, string channelType, byte[] data, bool[] accept);

        void ChannelAdded(string channelID);

        void ChannelMessage(string channelID, byte[] data);

        void ExtendedData(string channelID, string channelType, byte[] data, bool[] accept);

        void Signal(string channelID, string signal, byte[] data);

        void RequestReply(string channelID, string requestType, bool[] accept);

        void ChannelClosed(string channelID);

        void ChannelRemoved(string channelID);

        void ChannelEvent(string channelID, string eventType);

        void TunnelRequest(string connectionID, int code, string description);

        void ConnectionClosed(string connectionID, int code, string description);
    }
}
