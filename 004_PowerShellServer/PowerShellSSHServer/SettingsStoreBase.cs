namespace PowerShellServer.core
{
    /// <summary>
    /// Storage of the PowerShell Server settings
    /// </summary>
    internal interface SettingsStoreBase
    {
        object ReadValue(string name, object defaultValue);

        void WriteValue(string name, object value);
    }
}
