using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Melretro.Licensing;

namespace Melretro.Tools.Core
{
    // Shows the stored key and takes a new one; FENSAREXLicense is set only when the licence check accepts the new key.
    public class Form_ManageLicense : Form
    {
        private Label labelMessage;
        private TextBox textBoxKey;
        private Button buttonAdd;
        private Button buttonClose;

        public FENSAREXProductLicense FENSAREXLicense = null;

        public Form_ManageLicense()
        {
            InitializeComponent();
            labelMessage.Text = LicenseErrorMsgs.LicenseAddHeading + "\n" + FENSAREXProductLicense.ReadProductLicense() + "\n\n" + LicenseErrorMsgs.LicenseAddSubHeading;
        }

        private void InitializeComponent()
        {
            labelMessage = new Label();
            textBoxKey = new TextBox();
            buttonAdd = new Button();
            buttonClose = new Button();

            labelMessage.Name = "labelMessage";
            labelMessage.Location = new Point(12, 12);
            labelMessage.Size = new Size(420, 80);
            textBoxKey.Name = "textBoxKey";
            textBoxKey.Location = new Point(12, 100);
            textBoxKey.Size = new Size(420, 20);
            buttonAdd.Name = "buttonAdd";
            buttonAdd.Text = "Add";
            buttonAdd.Location = new Point(272, 132);
            buttonAdd.Click += new EventHandler(buttonAdd_Click);
            buttonClose.Name = "buttonClose";
            buttonClose.Text = "Close";
            buttonClose.Location = new Point(352, 132);
            buttonClose.DialogResult = DialogResult.Cancel;

            ClientSize = new Size(444, 168);
            Controls.AddRange(new Control[] { labelMessage, textBoxKey, buttonAdd, buttonClose });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            CancelButton = buttonClose;
            Text = LicenseErrorMsgs.LicenseAddTitle;
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            string key = textBoxKey.Text.Trim();
            FENSAREXProductLicense license = new FENSAREXProductLicense(Assembly.GetExecutingAssembly().GetName().Version, key);
            if (license.licenseData.daysToExpire > 0)
            {
                FENSAREXProductLicense.WriteProductLicense(key);
                FENSAREXLicense = license;
                DialogResult = DialogResult.OK;
            }
            else
            {
                labelMessage.Text = String.Format(LicenseErrorMsgs.LicenseInvalid, key);
            }
        }
    }
}
