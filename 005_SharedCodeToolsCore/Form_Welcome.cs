using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Melretro.Licensing;

namespace Melretro.Tools.Core
{
    // Shown at start for a trial, beta, expiring or refused licence: take a new key, go on while days are left, or Exit (Abort).
    public class Form_Welcome : Form
    {
        private Label labelMessage;
        private TextBox textBoxKey;
        private Button buttonUseKey;
        private Button buttonContinue;
        private Button buttonExit;

        public string NewLicenseKey = "";

        public Form_Welcome(bool betaCopy, bool trialCopy, int daysToExpire, bool isAboutToExpire, string appVersion, string productName)
        {
            InitializeComponent();
            Text = (productName + " " + appVersion).Trim();
            if (daysToExpire <= 0)
            {
                labelMessage.Text = trialCopy ? LicenseErrorMsgs.LicenseTrialExpiredText : LicenseErrorMsgs.LicenseNoValidLicense;
            }
            else
            {
                labelMessage.Text = String.Format("{0} {1}: {2} days left.", productName, betaCopy ? "beta" : trialCopy ? "trial" : "license", daysToExpire);
            }
            buttonContinue.Enabled = daysToExpire > 0;
        }

        private void InitializeComponent()
        {
            labelMessage = new Label();
            textBoxKey = new TextBox();
            buttonUseKey = new Button();
            buttonContinue = new Button();
            buttonExit = new Button();

            labelMessage.Name = "labelMessage";
            labelMessage.Location = new Point(12, 12);
            labelMessage.Size = new Size(420, 80);
            textBoxKey.Name = "textBoxKey";
            textBoxKey.Location = new Point(12, 100);
            textBoxKey.Size = new Size(420, 20);
            buttonUseKey.Name = "buttonUseKey";
            buttonUseKey.Text = "Use key";
            buttonUseKey.Location = new Point(192, 132);
            buttonUseKey.Click += new EventHandler(buttonUseKey_Click);
            buttonContinue.Name = "buttonContinue";
            buttonContinue.Text = "Continue";
            buttonContinue.Location = new Point(272, 132);
            buttonContinue.DialogResult = DialogResult.OK;
            buttonExit.Name = "buttonExit";
            buttonExit.Text = "Exit";
            buttonExit.Location = new Point(352, 132);
            buttonExit.DialogResult = DialogResult.Abort;

            ClientSize = new Size(444, 168);
            Controls.AddRange(new Control[] { labelMessage, textBoxKey, buttonUseKey, buttonContinue, buttonExit });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            CancelButton = buttonExit;
        }

        // A new key is taken only if the licence check accepts it
        private void buttonUseKey_Click(object sender, EventArgs e)
        {
            string key = textBoxKey.Text.Trim();
            FENSAREXProductLicense license = new FENSAREXProductLicense(Assembly.GetExecutingAssembly().GetName().Version, key);
            if (license.licenseData.daysToExpire > 0)
            {
                NewLicenseKey = key;
                DialogResult = DialogResult.OK;
            }
            else
            {
                labelMessage.Text = String.Format(LicenseErrorMsgs.LicenseInvalid, key);
            }
        }
    }
}
