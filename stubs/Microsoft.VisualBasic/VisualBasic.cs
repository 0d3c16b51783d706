// Stand-in for the Microsoft.VisualBasic runtime (Mono has none): only the members
// the PowerShellPlusEditor launcher (001) calls. MsgBox hands on to MessageBox.Show.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.VisualBasic
{
    [Flags]
    public enum MsgBoxStyle
    {
        OkOnly = 0,
        Critical = 16,
        Question = 32,
        SystemModal = 4096
    }

    public static class Interaction
    {
        public static void MsgBox(object Prompt, MsgBoxStyle Buttons, object Title)
        {
            MessageBox.Show(Convert.ToString(Prompt), Convert.ToString(Title), (MessageBoxButtons)((int)Buttons & 7), (MessageBoxIcon)((int)Buttons & 0x70));
        }
    }

    public static class FileSystem
    {
        public static void FileCopy(string Source, string Destination)
        {
            File.Copy(Source, Destination, true);
        }
    }
}

namespace Microsoft.VisualBasic.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DesignerGeneratedAttribute : Attribute
    {
    }

    public static class ProjectData
    {
        public static void EndApp()
        {
            Environment.Exit(0);
        }
    }

    public static class ObjectFlowControl
    {
        public static void CheckForSyncLockOnValueType(object Expression)
        {
            if (Expression != null && Expression.GetType().IsValueType)
                throw new ArgumentException("SyncLock on a value type");
        }
    }
}

namespace Microsoft.VisualBasic.ApplicationServices
{
    public delegate void ShutdownEventHandler(object sender, EventArgs e);
}
