using System;

namespace RalleNix.IPC.RalleNix.Stub.SimpleIPC
{
    // A file for the PowerShellPlus editor to open; sent inside a CopyDataObjectData.
    [Serializable]
    public class PowerShellPlusFile
    {
        public string Path;
        public DateTime Date;

        public PowerShellPlusFile(string Path, DateTime Date)
        {
            this.Path = Path;
            this.Date = Date;
        }
    }

    // The object sent with WM_COPYDATA and the channel it is meant for.
    [Serializable]
    public class CopyDataObjectData
    {
        public object Data;
        public string Channel;

        public CopyDataObjectData(object Data, string Channel)
        {
            this.Data = Data;
            this.Channel = Channel;
        }
    }
}
