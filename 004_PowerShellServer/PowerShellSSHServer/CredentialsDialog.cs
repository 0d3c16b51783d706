#region Using Directives

using System.Drawing;
using System.Windows.Forms;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// Asks for a Windows account's user name (d) and password (b)
    /// </summary>
    internal class CredentialsDialog : Form
    {
        private TextBox txtUser = new TextBox();
        private TextBox txtPassword = new TextBox();

        public CredentialsDialog()
        {
            Label lblUser = new Label();
            lblUser.Text = "User name:";
            lblUser.Location = new Point(12, 15);
            lblUser.AutoSize = true;
            txtUser.Name = "tbUser";
            txtUser.Location = new Point(90, 12);
            txtUser.Width = 180;
            Label lblPassword = new Label();
            lblPassword.Text = "Password:";
            lblPassword.Location = new Point(12, 43);
            lblPassword.AutoSize = true;
            txtPassword.Name = "tbPassword";
            txtPassword.Location = new Point(90, 40);
            txtPassword.Width = 180;
            txtPassword.UseSystemPasswordChar = true;
            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(114, 72);
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(195, 72);
            Controls.AddRange(new Control[] { lblUser, txtUser, lblPassword, txtPassword, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            Text = "Change User";
            ClientSize = new Size(282, 107);
        }

        public string d()
        {
            return txtUser.Text;
        }

        public string b()
        {
            return txtPassword.Text;
        }
    }
}
