// Stand-in for DevComponents.DotNetBar.MessageBoxEx (commercial DotNetBar suite):
// hands the one overload LicenseUI calls on to System.Windows.Forms.MessageBox.Show.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
