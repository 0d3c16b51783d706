/*
 * A modal Windows Forms dialog that lets the user pick a certificate or key from one of several
 * sources: current-user or local-machine stores, a PFX file, PEM data, a public key or certificate
 * file, or SSH public key data. The form drives a single CertificateTool. It sets that tool's
 * store type, store bytes and provider, then asks it to list stores or export store contents.
 * Results come back synchronously through the ICertificateCallback methods, which append to
 * scratch lists that the caller drains straight away. The chosen entry is kept in
 * selectedCertificate, which ReadSelectedCertificate returns and ApplySelectedCertificate can
 * restore, and the OK and Clear buttons are enabled only while a choice exists.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Globalization;

namespace PowerShellServer.core
{
    /// <summary>
    /// The form passes itself to CertificateTool as the callback target, so the explicit e0 to e4
    /// implementations are how that tool hands store names and certificates back to this form.
    /// </summary>
    internal class KeySelectorForm : Form, ICertificateCallback
    {
        /// <summary>
        /// Defaults to the public-key mode, which keeps all six tabs.
        /// </summary>
        public KeySelectorForm() : this(false)
        {
        }

        /// <summary>
        /// Exact pattern that certificate expiration strings must match in FormatDate: two-digit
        /// day, abbreviated month name, four-digit year, then a 24-hour time with seconds.
        /// </summary>
        private const string DateFormat = "dd-MMM-yyyy HH:mm:ss";

        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.TabPage systemStoreTab;
        private System.Windows.Forms.TabPage userStoreTab;
        private System.Windows.Forms.TabPage pfxStoreTab;
        private System.Windows.Forms.TabPage pemStoreTab;
        private System.Windows.Forms.TabPage publicKeyTab;
        private System.Windows.Forms.TabPage sshPublicKeyTab;
        private System.Windows.Forms.GroupBox systemStoresGroup;
        private System.Windows.Forms.GroupBox systemCertsGroup;
        private System.Windows.Forms.ComboBox systemStoresCombo;
        private System.Windows.Forms.ListView systemCertsList;
        private System.Windows.Forms.ColumnHeader systemIssuedToColumn;
        private System.Windows.Forms.ColumnHeader systemIssuedByColumn;
        private System.Windows.Forms.ColumnHeader systemExpirationColumn;
        private System.Windows.Forms.GroupBox userCertsGroup;
        private System.Windows.Forms.ListView userCertsList;
        private System.Windows.Forms.ColumnHeader userIssuedToColumn;
        private System.Windows.Forms.ColumnHeader userIssuedByColumn;
        private System.Windows.Forms.ColumnHeader userExpirationColumn;
        private System.Windows.Forms.GroupBox userStoresGroup;
        private System.Windows.Forms.ComboBox userStoresCombo;
        private System.Windows.Forms.GroupBox userGroup;
        private System.Windows.Forms.GroupBox pfxCertsGroup;
        private System.Windows.Forms.ListView pfxCertsList;
        private System.Windows.Forms.ColumnHeader pfxIssuedToColumn;
        private System.Windows.Forms.ColumnHeader pfxIssuedByColumn;
        private System.Windows.Forms.ColumnHeader pfxExpirationColumn;
        private System.Windows.Forms.GroupBox pfxStoreGroup;
        private System.Windows.Forms.Button browsePfxButton;
        private System.Windows.Forms.GroupBox pemDataGroup;
        private System.Windows.Forms.TextBox pemDataTextBox;
        private System.Windows.Forms.TextBox pfxFileTextBox;
        private System.Windows.Forms.Button openPfxButton;
        private System.Windows.Forms.GroupBox publicKeyDataGroup;
        private System.Windows.Forms.TextBox publicKeyDataTextBox;
        private System.Windows.Forms.GroupBox publicKeyGroup;
        private System.Windows.Forms.Button openPublicKeyButton;
        private System.Windows.Forms.Button browsePublicKeyButton;
        private System.Windows.Forms.TextBox publicKeyFileTextBox;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Label currentUserLabel;
        private System.Windows.Forms.Button changeUserButton;
        private System.Windows.Forms.Label pfxPasswordLabel;
        private System.Windows.Forms.TextBox pfxPasswordTextBox;
        private System.Windows.Forms.Label pfxFileLabel;
        private System.Windows.Forms.GroupBox pemFileGroup;
        private System.Windows.Forms.Label pemPasswordLabel;
        private System.Windows.Forms.TextBox pemPasswordTextBox;
        private System.Windows.Forms.Label pemFileLabel;
        private System.Windows.Forms.Button openPemButton;
        private System.Windows.Forms.TextBox pemFileTextBox;
        private System.Windows.Forms.Button browsePemButton;
        private System.Windows.Forms.GroupBox sshPublicKeyDataGroup;
        private System.Windows.Forms.TextBox sshPublicKeyDataTextBox;
        private System.Windows.Forms.GroupBox sshPublicKeyGroup;
        private System.Windows.Forms.Button openSshPublicKeyButton;
        private System.Windows.Forms.Button browseSshPublicKeyButton;
        private System.Windows.Forms.TextBox sshPublicKeyFileTextBox;

        /// <summary>
        /// Parses with the invariant culture so English month abbreviations are accepted whatever
        /// the user's culture, then re-renders in the current culture's short date form. Input that
        /// does not match DateFormat exactly throws FormatException, which aborts filling the list
        /// in LoadCertificates.
        /// </summary>
        private static string FormatDate(string value)
        {
            return DateTime.ParseExact(value, DateFormat, DateFormatProvider).ToShortDateString();
        }

        /// <summary>
        /// The entry the dialog will report; it is null when nothing is chosen, and every path that
        /// sets it also sets the enabled state of the OK and Clear buttons.
        /// </summary>
        private Certificate selectedCertificate = null;
        /// <summary>
        /// The one tool instance shared by every tab, so opening a store on any tab replaces the
        /// store type, bytes and provider that later callbacks stamp into new Certificate objects.
        /// </summary>
        private CertificateTool certificateTool = null;
        private UserContext userContext = null;
        /// <summary>
        /// Scratch list filled by e1 during ExportStoreContents; LoadCertificates clears it before
        /// and after, so it is empty between loads.
        /// </summary>
        private ArrayList certificates = new ArrayList();
        /// <summary>
        /// Scratch list filled by e4 while the tool lists stores; LoadStoreNames clears it before
        /// and after use.
        /// </summary>
        private ArrayList storeNames = new ArrayList();
        /// <summary>
        /// When true, e1 drops certificates without a private key, the two public-key tabs are
        /// removed, and the PEM browse filter offers only private key files.
        /// </summary>
        private bool privateKeyMode = false;

        public KeySelectorForm(bool privateKeyMode)
        {
            this.privateKeyMode = privateKeyMode;

            // Must run first because every later step touches controls created here.
            InitializeComponent();

            // Created after InitializeComponent but before any tab handler runs, since those
            // handlers call into it.
            this.certificateTool = new CertificateTool(this, this);
            this.userContext = new UserContext();

            if (this.privateKeyMode)
            {
                Name = "PrivateKeySelectorForm";
                Text = "Select a Private Key";
                // Removing these tab pages also means ApplySelectedCertificate cannot show them in
                // this mode; setting SelectedTab to a page not in the control has no visible
                // result.
                this.tabs.TabPages.Remove(publicKeyTab);
                this.tabs.TabPages.Remove(sshPublicKeyTab);
            }

            this.tabs.SelectedTab = this.userStoreTab;
            // The direct call loads the user stores without depending on whether setting
            // SelectedTab raised SelectedIndexChanged at this point.
            this.Tabs_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Builds six tab pages and the shared buttons. OK and Cancel carry DialogResult values, so
        /// clicking either closes the modal dialog; OK starts disabled. All three certificate lists
        /// are single-select, full-row and share CertificateList_Click, while every Browse and Open
        /// button shares Browse_Click and Open_Click, which tell the sources apart by sender.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.tabs = new System.Windows.Forms.TabControl();
            this.userStoreTab = new System.Windows.Forms.TabPage();
            this.userGroup = new System.Windows.Forms.GroupBox();
            this.currentUserLabel = new System.Windows.Forms.Label();
            this.changeUserButton = new System.Windows.Forms.Button();
            this.userCertsGroup = new System.Windows.Forms.GroupBox();
            this.userCertsList = new System.Windows.Forms.ListView();
            this.userIssuedToColumn = new System.Windows.Forms.ColumnHeader();
            this.userIssuedByColumn = new System.Windows.Forms.ColumnHeader();
            this.userExpirationColumn = new System.Windows.Forms.ColumnHeader();
            this.userStoresGroup = new System.Windows.Forms.GroupBox();
            this.userStoresCombo = new System.Windows.Forms.ComboBox();
            this.systemStoreTab = new System.Windows.Forms.TabPage();
            this.systemCertsGroup = new System.Windows.Forms.GroupBox();
            this.systemCertsList = new System.Windows.Forms.ListView();
            this.systemIssuedToColumn = new System.Windows.Forms.ColumnHeader();
            this.systemIssuedByColumn = new System.Windows.Forms.ColumnHeader();
            this.systemExpirationColumn = new System.Windows.Forms.ColumnHeader();
            this.systemStoresGroup = new System.Windows.Forms.GroupBox();
            this.systemStoresCombo = new System.Windows.Forms.ComboBox();
            this.pfxStoreTab = new System.Windows.Forms.TabPage();
            this.pfxCertsGroup = new System.Windows.Forms.GroupBox();
            this.pfxCertsList = new System.Windows.Forms.ListView();
            this.pfxIssuedToColumn = new System.Windows.Forms.ColumnHeader();
            this.pfxIssuedByColumn = new System.Windows.Forms.ColumnHeader();
            this.pfxExpirationColumn = new System.Windows.Forms.ColumnHeader();
            this.pfxStoreGroup = new System.Windows.Forms.GroupBox();
            this.pfxPasswordLabel = new System.Windows.Forms.Label();
            this.pfxFileTextBox = new System.Windows.Forms.TextBox();
            this.pfxPasswordTextBox = new System.Windows.Forms.TextBox();
            this.browsePfxButton = new System.Windows.Forms.Button();
            this.pfxFileLabel = new System.Windows.Forms.Label();
            this.openPfxButton = new System.Windows.Forms.Button();
            this.pemStoreTab = new System.Windows.Forms.TabPage();
            this.pemFileGroup = new System.Windows.Forms.GroupBox();
            this.pemPasswordLabel = new System.Windows.Forms.Label();
            this.pemPasswordTextBox = new System.Windows.Forms.TextBox();
            this.pemFileLabel = new System.Windows.Forms.Label();
            this.openPemButton = new System.Windows.Forms.Button();
            this.pemFileTextBox = new System.Windows.Forms.TextBox();
            this.browsePemButton = new System.Windows.Forms.Button();
            this.pemDataGroup = new System.Windows.Forms.GroupBox();
            this.pemDataTextBox = new System.Windows.Forms.TextBox();
            this.publicKeyTab = new System.Windows.Forms.TabPage();
            this.publicKeyDataGroup = new System.Windows.Forms.GroupBox();
            this.publicKeyDataTextBox = new System.Windows.Forms.TextBox();
            this.publicKeyGroup = new System.Windows.Forms.GroupBox();
            this.openPublicKeyButton = new System.Windows.Forms.Button();
            this.publicKeyFileTextBox = new System.Windows.Forms.TextBox();
            this.browsePublicKeyButton = new System.Windows.Forms.Button();
            this.sshPublicKeyTab = new System.Windows.Forms.TabPage();
            this.sshPublicKeyDataGroup = new System.Windows.Forms.GroupBox();
            this.sshPublicKeyDataTextBox = new System.Windows.Forms.TextBox();
            this.sshPublicKeyGroup = new System.Windows.Forms.GroupBox();
            this.openSshPublicKeyButton = new System.Windows.Forms.Button();
            this.sshPublicKeyFileTextBox = new System.Windows.Forms.TextBox();
            this.browseSshPublicKeyButton = new System.Windows.Forms.Button();
            this.tabs.SuspendLayout();
            this.userStoreTab.SuspendLayout();
            this.userGroup.SuspendLayout();
            this.userCertsGroup.SuspendLayout();
            this.userStoresGroup.SuspendLayout();
            this.systemStoreTab.SuspendLayout();
            this.systemCertsGroup.SuspendLayout();
            this.systemStoresGroup.SuspendLayout();
            this.pfxStoreTab.SuspendLayout();
            this.pfxCertsGroup.SuspendLayout();
            this.pfxStoreGroup.SuspendLayout();
            this.pemStoreTab.SuspendLayout();
            this.pemFileGroup.SuspendLayout();
            this.pemDataGroup.SuspendLayout();
            this.publicKeyTab.SuspendLayout();
            this.publicKeyDataGroup.SuspendLayout();
            this.publicKeyGroup.SuspendLayout();
            this.sshPublicKeyTab.SuspendLayout();
            this.sshPublicKeyDataGroup.SuspendLayout();
            this.SuspendLayout();
            //
            // bCancel
            //
            this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(525, 334);
            this.cancelButton.Name = "bCancel";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            //
            // bOK
            //
            this.okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(444, 334);
            this.okButton.Name = "bOK";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "OK";
            this.okButton.Enabled = false;
            //
            // bClear
            //
            this.clearButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.clearButton.Location = new System.Drawing.Point(12, 334);
            this.clearButton.Name = "bClear";
            this.clearButton.Size = new System.Drawing.Size(75, 23);
            this.clearButton.TabIndex = 6;
            this.clearButton.Text = "Clear";
            this.clearButton.Click += new System.EventHandler(this.ClearButton_Click);
            this.clearButton.Enabled = false;
            //
            // tcTabs
            //
            this.tabs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.tabs.Controls.Add(this.systemStoreTab);
            this.tabs.Controls.Add(this.userStoreTab);
            this.tabs.Controls.Add(this.pfxStoreTab);
            this.tabs.Controls.Add(this.pemStoreTab);
            this.tabs.Controls.Add(this.publicKeyTab);
            this.tabs.Controls.Add(this.sshPublicKeyTab);
            this.tabs.Location = new System.Drawing.Point(12, 12);
            this.tabs.Name = "tcTabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(588, 316);
            this.tabs.TabIndex = 7;
            this.tabs.SelectedIndexChanged += new System.EventHandler(this.Tabs_SelectedIndexChanged);
            //
            // tpSystemStore
            //
            this.systemStoreTab.Controls.Add(this.systemCertsGroup);
            this.systemStoreTab.Controls.Add(this.systemStoresGroup);
            this.systemStoreTab.Location = new System.Drawing.Point(4, 22);
            this.systemStoreTab.Name = "tpSystemStore";
            this.systemStoreTab.Size = new System.Drawing.Size(580, 290);
            this.systemStoreTab.TabIndex = 0;
            this.systemStoreTab.Text = "System Store";
            //
            // gbSystemCerts
            //
            this.systemCertsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.systemCertsGroup.Controls.Add(this.systemCertsList);
            this.systemCertsGroup.Location = new System.Drawing.Point(3, 55);
            this.systemCertsGroup.Name = "gbSystemCerts";
            this.systemCertsGroup.Size = new System.Drawing.Size(574, 232);
            this.systemCertsGroup.TabIndex = 1;
            this.systemCertsGroup.TabStop = false;
            this.systemCertsGroup.Text = "Certificates";
            //
            // lvwSystemCerts
            //
            this.systemCertsList.AllowColumnReorder = true;
            this.systemCertsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.systemCertsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.systemIssuedToColumn,
            this.systemIssuedByColumn,
            this.systemExpirationColumn});
            this.systemCertsList.Location = new System.Drawing.Point(6, 19);
            this.systemCertsList.Name = "lvwSystemCerts";
            this.systemCertsList.MultiSelect = false;
            this.systemCertsList.HideSelection = false;
            this.systemCertsList.FullRowSelect = true;
            this.systemCertsList.Size = new System.Drawing.Size(562, 207);
            this.systemCertsList.TabIndex = 0;
            this.systemCertsList.View = System.Windows.Forms.View.Details;
            this.systemCertsList.Click += new System.EventHandler(this.CertificateList_Click);
            //
            // chIssuedTo
            //
            this.systemIssuedToColumn.Text = "Issued To";
            this.systemIssuedToColumn.Width = 204;
            //
            // chIssuedBy
            //
            this.systemIssuedByColumn.Text = "Issued By";
            this.systemIssuedByColumn.Width = 204;
            //
            // chExpiration
            //
            this.systemExpirationColumn.Text = "Expiration Date";
            this.systemExpirationColumn.Width = 150;
            //
            // gbSystemStores
            //
            this.systemStoresGroup.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.systemStoresGroup.Controls.Add(this.systemStoresCombo);
            this.systemStoresGroup.Location = new System.Drawing.Point(3, 3);
            this.systemStoresGroup.Name = "gbSystemStores";
            this.systemStoresGroup.Size = new System.Drawing.Size(574, 46);
            this.systemStoresGroup.TabIndex = 0;
            this.systemStoresGroup.TabStop = false;
            this.systemStoresGroup.Text = "Store";
            //
            // cbSystemStores
            //
            this.systemStoresCombo.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.systemStoresCombo.Location = new System.Drawing.Point(6, 19);
            this.systemStoresCombo.Name = "cbSystemStores";
            this.systemStoresCombo.Size = new System.Drawing.Size(562, 21);
            this.systemStoresCombo.TabIndex = 0;
            this.systemStoresCombo.SelectedIndexChanged += new System.EventHandler(this.SystemStores_SelectedIndexChanged);
            //
            // tpUserStore
            //
            this.userStoreTab.Controls.Add(this.userGroup);
            this.userStoreTab.Controls.Add(this.userCertsGroup);
            this.userStoreTab.Controls.Add(this.userStoresGroup);
            this.userStoreTab.Location = new System.Drawing.Point(4, 22);
            this.userStoreTab.Name = "tpUserStore";
            this.userStoreTab.Size = new System.Drawing.Size(580, 290);
            this.userStoreTab.TabIndex = 1;
            this.userStoreTab.Text = "User Store";
            //
            // gbUser
            //
            this.userGroup.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.userGroup.Controls.Add(this.currentUserLabel);
            this.userGroup.Controls.Add(this.changeUserButton);
            this.userGroup.Location = new System.Drawing.Point(329, 3);
            this.userGroup.Name = "gbUser";
            this.userGroup.Size = new System.Drawing.Size(248, 46);
            this.userGroup.TabIndex = 1;
            this.userGroup.TabStop = false;
            this.userGroup.Text = "User Account";
            //
            // lblCurrentUser
            //
            this.currentUserLabel.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.currentUserLabel.Location = new System.Drawing.Point(6, 22);
            this.currentUserLabel.Name = "lblCurrentUser";
            this.currentUserLabel.Size = new System.Drawing.Size(155, 18);
            this.currentUserLabel.TabIndex = 0;
            this.currentUserLabel.Text = "Current User";
            //
            // bChangeUser
            //
            this.changeUserButton.Location = new System.Drawing.Point(167, 17);
            this.changeUserButton.Name = "bChangeUser";
            this.changeUserButton.Size = new System.Drawing.Size(75, 23);
            this.changeUserButton.TabIndex = 1;
            this.changeUserButton.Text = "Change...";
            this.changeUserButton.Click += new System.EventHandler(this.ChangeUser_Click);
            //
            // gbUserCerts
            //
            this.userCertsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.userCertsGroup.Controls.Add(this.userCertsList);
            this.userCertsGroup.Location = new System.Drawing.Point(3, 55);
            this.userCertsGroup.Name = "gbUserCerts";
            this.userCertsGroup.Size = new System.Drawing.Size(574, 232);
            this.userCertsGroup.TabIndex = 2;
            this.userCertsGroup.TabStop = false;
            this.userCertsGroup.Text = "Certificates";
            //
            // lvwUserCerts
            //
            this.userCertsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.userCertsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.userIssuedToColumn,
            this.userIssuedByColumn,
            this.userExpirationColumn});
            this.userCertsList.Location = new System.Drawing.Point(6, 19);
            this.userCertsList.Name = "lvwUserCerts";
            this.userCertsList.MultiSelect = false;
            this.userCertsList.HideSelection = false;
            this.userCertsList.FullRowSelect = true;
            this.userCertsList.Size = new System.Drawing.Size(562, 207);
            this.userCertsList.TabIndex = 0;
            this.userCertsList.View = System.Windows.Forms.View.Details;
            this.userCertsList.Click += new System.EventHandler(this.CertificateList_Click);
            //
            // chIssuedTo
            //
            this.userIssuedToColumn.Text = "Issued To";
            this.userIssuedToColumn.Width = 204;
            //
            // chIssuedBy
            //
            this.userIssuedByColumn.Text = "Issued By";
            this.userIssuedByColumn.Width = 204;
            //
            // chExpiration
            //
            this.userExpirationColumn.Text = "Expiration Date";
            this.userExpirationColumn.Width = 150;
            //
            // gbUserStores
            //
            this.userStoresGroup.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.userStoresGroup.Controls.Add(this.userStoresCombo);
            this.userStoresGroup.Location = new System.Drawing.Point(3, 3);
            this.userStoresGroup.Name = "gbUserStores";
            this.userStoresGroup.Size = new System.Drawing.Size(320, 46);
            this.userStoresGroup.TabIndex = 0;
            this.userStoresGroup.TabStop = false;
            this.userStoresGroup.Text = "Store";
            //
            // cbUserStores
            //
            this.userStoresCombo.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.userStoresCombo.Location = new System.Drawing.Point(6, 19);
            this.userStoresCombo.Name = "cbUserStores";
            this.userStoresCombo.Size = new System.Drawing.Size(308, 21);
            this.userStoresCombo.TabIndex = 0;
            this.userStoresCombo.SelectedIndexChanged += new System.EventHandler(this.UserStores_SelectedIndexChanged);
            //
            // tpPFXStore
            //
            this.pfxStoreTab.Controls.Add(this.pfxCertsGroup);
            this.pfxStoreTab.Controls.Add(this.pfxStoreGroup);
            this.pfxStoreTab.Location = new System.Drawing.Point(4, 22);
            this.pfxStoreTab.Name = "tpPFXStore";
            this.pfxStoreTab.Size = new System.Drawing.Size(580, 290);
            this.pfxStoreTab.TabIndex = 2;
            this.pfxStoreTab.Text = "PFX File";
            //
            // gbPFXCertificates
            //
            this.pfxCertsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.pfxCertsGroup.Controls.Add(this.pfxCertsList);
            this.pfxCertsGroup.Location = new System.Drawing.Point(3, 83);
            this.pfxCertsGroup.Name = "gbPFXCertificates";
            this.pfxCertsGroup.Size = new System.Drawing.Size(574, 204);
            this.pfxCertsGroup.TabIndex = 1;
            this.pfxCertsGroup.TabStop = false;
            this.pfxCertsGroup.Text = "Certificates";
            //
            // lvwPFXCerts
            //
            this.pfxCertsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pfxCertsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.pfxIssuedToColumn,
            this.pfxIssuedByColumn,
            this.pfxExpirationColumn});
            this.pfxCertsList.Location = new System.Drawing.Point(6, 19);
            this.pfxCertsList.Name = "lvwPFXCerts";
            this.pfxCertsList.MultiSelect = false;
            this.pfxCertsList.HideSelection = false;
            this.pfxCertsList.FullRowSelect = true;
            this.pfxCertsList.Size = new System.Drawing.Size(562, 179);
            this.pfxCertsList.TabIndex = 0;
            this.pfxCertsList.View = System.Windows.Forms.View.Details;
            this.pfxCertsList.Click += new System.EventHandler(this.CertificateList_Click);
            //
            // columnHeader1
            //
            this.pfxIssuedToColumn.Text = "Issued To";
            this.pfxIssuedToColumn.Width = 204;
            //
            // columnHeader2
            //
            this.pfxIssuedByColumn.Text = "Issued By";
            this.pfxIssuedByColumn.Width = 204;
            //
            // columnHeader3
            //
            this.pfxExpirationColumn.Text = "Expiration Date";
            this.pfxExpirationColumn.Width = 150;
            //
            // gbPFXStore
            //
            this.pfxStoreGroup.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.pfxStoreGroup.Controls.Add(this.pfxPasswordLabel);
            this.pfxStoreGroup.Controls.Add(this.pfxFileTextBox);
            this.pfxStoreGroup.Controls.Add(this.pfxPasswordTextBox);
            this.pfxStoreGroup.Controls.Add(this.browsePfxButton);
            this.pfxStoreGroup.Controls.Add(this.pfxFileLabel);
            this.pfxStoreGroup.Controls.Add(this.openPfxButton);
            this.pfxStoreGroup.Location = new System.Drawing.Point(3, 3);
            this.pfxStoreGroup.Name = "gbPFXStore";
            this.pfxStoreGroup.Size = new System.Drawing.Size(574, 74);
            this.pfxStoreGroup.TabIndex = 0;
            this.pfxStoreGroup.TabStop = false;
            this.pfxStoreGroup.Text = "PFX File";
            //
            // lblPFXPassword
            //
            this.pfxPasswordLabel.Location = new System.Drawing.Point(6, 50);
            this.pfxPasswordLabel.Name = "lblPFXPassword";
            this.pfxPasswordLabel.Size = new System.Drawing.Size(120, 13);
            this.pfxPasswordLabel.TabIndex = 3;
            this.pfxPasswordLabel.Text = "Password (Optional):";
            //
            // tbPFXFile
            //
            this.pfxFileTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.pfxFileTextBox.Location = new System.Drawing.Point(132, 18);
            this.pfxFileTextBox.Name = "tbPFXFile";
            this.pfxFileTextBox.Size = new System.Drawing.Size(355, 20);
            this.pfxFileTextBox.TabIndex = 1;
            //
            // tbPFXPassword
            //
            this.pfxPasswordTextBox.Location = new System.Drawing.Point(132, 47);
            this.pfxPasswordTextBox.Name = "tbPFXPassword";
            this.pfxPasswordTextBox.PasswordChar = '*';
            this.pfxPasswordTextBox.Size = new System.Drawing.Size(200, 20);
            this.pfxPasswordTextBox.TabIndex = 4;
            //
            // bBrowsePFX
            //
            this.browsePfxButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browsePfxButton.Location = new System.Drawing.Point(493, 16);
            this.browsePfxButton.Name = "bBrowsePFX";
            this.browsePfxButton.Size = new System.Drawing.Size(75, 23);
            this.browsePfxButton.TabIndex = 2;
            this.browsePfxButton.Text = "Browse...";
            this.browsePfxButton.Click += new System.EventHandler(this.Browse_Click);
            //
            // lblPFXFile
            //
            this.pfxFileLabel.Location = new System.Drawing.Point(6, 21);
            this.pfxFileLabel.Name = "lblPFXFile";
            this.pfxFileLabel.Size = new System.Drawing.Size(120, 13);
            this.pfxFileLabel.TabIndex = 0;
            this.pfxFileLabel.Text = "PFX File Location:";
            //
            // bOpenPFX
            //
            this.openPfxButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.openPfxButton.Location = new System.Drawing.Point(493, 45);
            this.openPfxButton.Name = "bOpenPFX";
            this.openPfxButton.Size = new System.Drawing.Size(75, 23);
            this.openPfxButton.TabIndex = 5;
            this.openPfxButton.Text = "Open";
            this.openPfxButton.Click += new System.EventHandler(this.Open_Click);
            //
            // tpPEMStore
            //
            this.pemStoreTab.Controls.Add(this.pemFileGroup);
            this.pemStoreTab.Controls.Add(this.pemDataGroup);
            this.pemStoreTab.Location = new System.Drawing.Point(4, 22);
            this.pemStoreTab.Name = "tpPEMStore";
            this.pemStoreTab.Size = new System.Drawing.Size(580, 290);
            this.pemStoreTab.TabIndex = 3;
            this.pemStoreTab.Text = "PEM";
            //
            // gbPEMFile
            //
            this.pemFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pemFileGroup.Controls.Add(this.pemPasswordLabel);
            this.pemFileGroup.Controls.Add(this.pemPasswordTextBox);
            this.pemFileGroup.Controls.Add(this.pemFileLabel);
            this.pemFileGroup.Controls.Add(this.openPemButton);
            this.pemFileGroup.Controls.Add(this.pemFileTextBox);
            this.pemFileGroup.Controls.Add(this.browsePemButton);
            this.pemFileGroup.Location = new System.Drawing.Point(3, 3);
            this.pemFileGroup.Name = "gbPEMFile";
            this.pemFileGroup.Size = new System.Drawing.Size(574, 74);
            this.pemFileGroup.TabIndex = 0;
            this.pemFileGroup.TabStop = false;
            this.pemFileGroup.Text = "PEM File";
            //
            // lblPEMPassword
            //
            this.pemPasswordLabel.Location = new System.Drawing.Point(6, 50);
            this.pemPasswordLabel.Name = "lblPEMPassword";
            this.pemPasswordLabel.Size = new System.Drawing.Size(120, 13);
            this.pemPasswordLabel.TabIndex = 3;
            this.pemPasswordLabel.Text = "Password (Optional):";
            //
            // tbPEMPassword
            //
            this.pemPasswordTextBox.Location = new System.Drawing.Point(132, 47);
            this.pemPasswordTextBox.Name = "tbPEMPassword";
            this.pemPasswordTextBox.PasswordChar = '*';
            this.pemPasswordTextBox.Size = new System.Drawing.Size(200, 20);
            this.pemPasswordTextBox.TabIndex = 4;
            //
            // lblPEMFile
            //
            this.pemFileLabel.Location = new System.Drawing.Point(6, 21);
            this.pemFileLabel.Name = "lblPEMFile";
            this.pemFileLabel.Size = new System.Drawing.Size(120, 13);
            this.pemFileLabel.TabIndex = 0;
            this.pemFileLabel.Text = "PEM File Location:";
            //
            // bPEMOpen
            //
            this.openPemButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.openPemButton.Location = new System.Drawing.Point(493, 45);
            this.openPemButton.Name = "bPEMOpen";
            this.openPemButton.Size = new System.Drawing.Size(75, 23);
            this.openPemButton.TabIndex = 5;
            this.openPemButton.Text = "Open";
            this.openPemButton.Click += new System.EventHandler(this.Open_Click);
            //
            // tbPEMFile
            //
            this.pemFileTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.pemFileTextBox.Location = new System.Drawing.Point(132, 18);
            this.pemFileTextBox.Name = "tbPEMFile";
            this.pemFileTextBox.Size = new System.Drawing.Size(355, 20);
            this.pemFileTextBox.TabIndex = 1;
            //
            // bPEMBrowse
            //
            this.browsePemButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browsePemButton.Location = new System.Drawing.Point(493, 16);
            this.browsePemButton.Name = "bPEMBrowse";
            this.browsePemButton.Size = new System.Drawing.Size(75, 23);
            this.browsePemButton.TabIndex = 2;
            this.browsePemButton.Text = "Browse...";
            this.browsePemButton.Click += new System.EventHandler(this.Browse_Click);
            //
            // gbPEMData
            //
            this.pemDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.pemDataGroup.Controls.Add(this.pemDataTextBox);
            this.pemDataGroup.Location = new System.Drawing.Point(3, 83);
            this.pemDataGroup.Name = "gbPEMData";
            this.pemDataGroup.Size = new System.Drawing.Size(574, 204);
            this.pemDataGroup.TabIndex = 1;
            this.pemDataGroup.TabStop = false;
            this.pemDataGroup.Text = "PEM-Encoded Key";
            //
            // tbPEMData
            //
            this.pemDataTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pemDataTextBox.Font = new System.Drawing.Font("Courier New", 8.25F);
            this.pemDataTextBox.Location = new System.Drawing.Point(6, 19);
            this.pemDataTextBox.Multiline = true;
            this.pemDataTextBox.Name = "tbPEMData";
            this.pemDataTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.pemDataTextBox.Size = new System.Drawing.Size(562, 179);
            this.pemDataTextBox.TabIndex = 0;
            //
            // tpPublicKey
            //
            this.publicKeyTab.Controls.Add(this.publicKeyDataGroup);
            this.publicKeyTab.Controls.Add(this.publicKeyGroup);
            this.publicKeyTab.Location = new System.Drawing.Point(4, 22);
            this.publicKeyTab.Name = "tpPublicKey";
            this.publicKeyTab.Size = new System.Drawing.Size(580, 290);
            this.publicKeyTab.TabIndex = 4;
            this.publicKeyTab.Text = "Public Key / Certificate";
            //
            // gbPublicKeyData
            //
            this.publicKeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.publicKeyDataGroup.Controls.Add(this.publicKeyDataTextBox);
            this.publicKeyDataGroup.Location = new System.Drawing.Point(3, 55);
            this.publicKeyDataGroup.Name = "gbPublicKeyData";
            this.publicKeyDataGroup.Size = new System.Drawing.Size(574, 232);
            this.publicKeyDataGroup.TabIndex = 1;
            this.publicKeyDataGroup.TabStop = false;
            this.publicKeyDataGroup.Text = "Public Key Data";
            //
            // tbPublicKeyData
            //
            this.publicKeyDataTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.publicKeyDataTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.publicKeyDataTextBox.Location = new System.Drawing.Point(6, 19);
            this.publicKeyDataTextBox.Multiline = true;
            this.publicKeyDataTextBox.Name = "tbPublicKeyData";
            this.publicKeyDataTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.publicKeyDataTextBox.Size = new System.Drawing.Size(562, 207);
            this.publicKeyDataTextBox.TabIndex = 0;
            this.publicKeyDataTextBox.ModifiedChanged += new System.EventHandler(this.PublicKeyData_ModifiedChanged);
            //
            // gbPublicKey
            //
            this.publicKeyGroup.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.publicKeyGroup.Controls.Add(this.openPublicKeyButton);
            this.publicKeyGroup.Controls.Add(this.publicKeyFileTextBox);
            this.publicKeyGroup.Controls.Add(this.browsePublicKeyButton);
            this.publicKeyGroup.Location = new System.Drawing.Point(3, 3);
            this.publicKeyGroup.Name = "gbPublicKey";
            this.publicKeyGroup.Size = new System.Drawing.Size(574, 46);
            this.publicKeyGroup.TabIndex = 0;
            this.publicKeyGroup.TabStop = false;
            this.publicKeyGroup.Text = "Public Key";
            //
            // bOpenPublicKey
            //
            this.openPublicKeyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.openPublicKeyButton.Location = new System.Drawing.Point(493, 17);
            this.openPublicKeyButton.Name = "bOpenPublicKey";
            this.openPublicKeyButton.Size = new System.Drawing.Size(75, 23);
            this.openPublicKeyButton.TabIndex = 2;
            this.openPublicKeyButton.Text = "Open";
            this.openPublicKeyButton.Click += new System.EventHandler(this.Open_Click);
            //
            // tbPublicKeyFile
            //
            this.publicKeyFileTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.publicKeyFileTextBox.Location = new System.Drawing.Point(6, 19);
            this.publicKeyFileTextBox.Name = "tbPublicKeyFile";
            this.publicKeyFileTextBox.Size = new System.Drawing.Size(400, 20);
            this.publicKeyFileTextBox.TabIndex = 0;
            //
            // bBrowsePublicKey
            //
            this.browsePublicKeyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browsePublicKeyButton.Location = new System.Drawing.Point(412, 17);
            this.browsePublicKeyButton.Name = "bBrowsePublicKey";
            this.browsePublicKeyButton.Size = new System.Drawing.Size(75, 23);
            this.browsePublicKeyButton.TabIndex = 1;
            this.browsePublicKeyButton.Text = "Browse...";
            this.browsePublicKeyButton.Click += new System.EventHandler(this.Browse_Click);
            //
            // tpSSHPublicKey
            //
            this.sshPublicKeyTab.Controls.Add(this.sshPublicKeyGroup);
            this.sshPublicKeyTab.Controls.Add(this.sshPublicKeyDataGroup);
            this.sshPublicKeyTab.Location = new System.Drawing.Point(4, 22);
            this.sshPublicKeyTab.Name = "tpSSHPublicKey";
            this.sshPublicKeyTab.Size = new System.Drawing.Size(580, 290);
            this.sshPublicKeyTab.TabIndex = 5;
            this.sshPublicKeyTab.Text = "SSH Public Key";
            //
            // gbSSHPublicKeyData
            //
            this.sshPublicKeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.sshPublicKeyDataGroup.Controls.Add(this.sshPublicKeyDataTextBox);
            this.sshPublicKeyDataGroup.Location = new System.Drawing.Point(3, 55);
            this.sshPublicKeyDataGroup.Name = "gbSSHPublicKeyData";
            this.sshPublicKeyDataGroup.Size = new System.Drawing.Size(574, 232);
            this.sshPublicKeyDataGroup.TabIndex = 1;
            this.sshPublicKeyDataGroup.TabStop = false;
            this.sshPublicKeyDataGroup.Text = "SSH Public Key Data";
            //
            // tbSSHPublicKeyData
            //
            this.sshPublicKeyDataTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.sshPublicKeyDataTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sshPublicKeyDataTextBox.Location = new System.Drawing.Point(6, 19);
            this.sshPublicKeyDataTextBox.Multiline = true;
            this.sshPublicKeyDataTextBox.Name = "tbSSHPublicKeyData";
            this.sshPublicKeyDataTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.sshPublicKeyDataTextBox.Size = new System.Drawing.Size(562, 207);
            this.sshPublicKeyDataTextBox.TabIndex = 0;
            this.sshPublicKeyDataTextBox.ModifiedChanged += new System.EventHandler(this.SshPublicKeyData_ModifiedChanged);
            //
            // gbSSHPublicKey
            //
            this.sshPublicKeyGroup.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.sshPublicKeyGroup.Controls.Add(this.openSshPublicKeyButton);
            this.sshPublicKeyGroup.Controls.Add(this.sshPublicKeyFileTextBox);
            this.sshPublicKeyGroup.Controls.Add(this.browseSshPublicKeyButton);
            this.sshPublicKeyGroup.Location = new System.Drawing.Point(3, 3);
            this.sshPublicKeyGroup.Name = "gbSSHPublicKey";
            this.sshPublicKeyGroup.Size = new System.Drawing.Size(574, 46);
            this.sshPublicKeyGroup.TabIndex = 0;
            this.sshPublicKeyGroup.TabStop = false;
            this.sshPublicKeyGroup.Text = "SSH Public Key";
            //
            // bOpenSSHPublicKey
            //
            this.openSshPublicKeyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.openSshPublicKeyButton.Location = new System.Drawing.Point(493, 17);
            this.openSshPublicKeyButton.Name = "bOpenSSHPublicKey";
            this.openSshPublicKeyButton.Size = new System.Drawing.Size(75, 23);
            this.openSshPublicKeyButton.TabIndex = 2;
            this.openSshPublicKeyButton.Text = "Open";
            this.openSshPublicKeyButton.Click += new System.EventHandler(this.Open_Click);
            //
            // tbSSHPublicKeyFile
            //
            this.sshPublicKeyFileTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.sshPublicKeyFileTextBox.Location = new System.Drawing.Point(6, 19);
            this.sshPublicKeyFileTextBox.Name = "tbSSHPublicKeyFile";
            this.sshPublicKeyFileTextBox.Size = new System.Drawing.Size(400, 20);
            this.sshPublicKeyFileTextBox.TabIndex = 0;
            //
            // bBrowseSSHPublicKey
            //
            this.browseSshPublicKeyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseSshPublicKeyButton.Location = new System.Drawing.Point(412, 17);
            this.browseSshPublicKeyButton.Name = "bBrowseSSHPublicKey";
            this.browseSshPublicKeyButton.Size = new System.Drawing.Size(75, 23);
            this.browseSshPublicKeyButton.TabIndex = 1;
            this.browseSshPublicKeyButton.Text = "Browse...";
            this.browseSshPublicKeyButton.Click += new System.EventHandler(this.Browse_Click);
            //
            // CertificateSelectorForm
            //
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(612, 369);
            this.Controls.Add(this.tabs);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CertificateSelectorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select a Public Key or Certificate";
            this.tabs.ResumeLayout(false);
            this.userStoreTab.ResumeLayout(false);
            this.userGroup.ResumeLayout(false);
            this.userCertsGroup.ResumeLayout(false);
            this.userStoresGroup.ResumeLayout(false);
            this.systemStoreTab.ResumeLayout(false);
            this.systemCertsGroup.ResumeLayout(false);
            this.systemStoresGroup.ResumeLayout(false);
            this.pfxStoreTab.ResumeLayout(false);
            this.pfxCertsGroup.ResumeLayout(false);
            this.pfxStoreGroup.ResumeLayout(false);
            this.pfxStoreGroup.PerformLayout();
            this.pemStoreTab.ResumeLayout(false);
            this.pemFileGroup.ResumeLayout(false);
            this.pemFileGroup.PerformLayout();
            this.pemDataGroup.ResumeLayout(false);
            this.pemDataGroup.PerformLayout();
            this.publicKeyTab.ResumeLayout(false);
            this.publicKeyDataGroup.ResumeLayout(false);
            this.publicKeyDataGroup.PerformLayout();
            this.publicKeyGroup.ResumeLayout(false);
            this.publicKeyGroup.PerformLayout();
            this.sshPublicKeyTab.ResumeLayout(false);
            this.sshPublicKeyDataGroup.ResumeLayout(false);
            this.sshPublicKeyDataGroup.PerformLayout();
            this.sshPublicKeyGroup.ResumeLayout(false);
            this.sshPublicKeyGroup.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Clears the highlighted rows in all three lists, not only the visible one, and drops the
        /// stored choice.
        /// </summary>
        private void ClearButton_Click(object sender, System.EventArgs e)
        {
            systemCertsList.SelectedItems.Clear();
            userCertsList.SelectedItems.Clear();
            pfxCertsList.SelectedItems.Clear();

            this.selectedCertificate = null;
            clearButton.Enabled = false;
        }

        /// <summary>
        /// Runs on every tab switch and from code. OK is disabled first, and only the two store
        /// tabs reload, which refills their store combos and cascades into loading the first
        /// store's certificates. The file and key tabs keep whatever the user last opened.
        /// </summary>
        private void Tabs_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.okButton.Enabled = false;

            if (tabs.SelectedTab == systemStoreTab)
            {
                LoadStoreNames(1, systemStoresCombo);
            }
            else if (tabs.SelectedTab == userStoreTab)
            {
                LoadUserStores();
            }
        }

        /// <summary>
        /// Ignored by this form; only e1 and e4 feed it data.
        /// </summary>
        void ICertificateCallback.e0(byte[] data, string name, string value, string info, int code, int flags)
        {
        }

        /// <summary>
        /// Called once per certificate while ExportStoreContents runs. The new Certificate takes
        /// its store type, bytes and provider from the tool's current settings at the moment of the
        /// call, so OpenStore must have run before the export.
        /// </summary>
        void ICertificateCallback.e1(byte[] data, string subject, string issuer, string serialNumber, bool hasPrivateKey)
        {
            if (privateKeyMode && !hasPrivateKey)
            {
                return;
            }

            this.certificates.Add(new Certificate(this.certificateTool.GetStoreType(), this.certificateTool.GetStoreBytes(), this.certificateTool.GetStoreProvider(), subject));
        }

        void ICertificateCallback.e3(string name, int index, string value, int length)
        {
        }

        void ICertificateCallback.e2(int code, string description)
        {
        }

        /// <summary>
        /// Called once per store name during ListCurrentUserStores or ListLocalMachineStores.
        /// </summary>
        void ICertificateCallback.e4(string storeName)
        {
            this.storeNames.Add(storeName);
        }

        /// <summary>
        /// Returns null when nothing is chosen.
        /// </summary>
        protected Certificate ReadSelectedCertificate()
        {
            return selectedCertificate;
        }

        /// <summary>
        /// Works in two passes. The first pass picks the tab from al(); the handler call then loads
        /// that tab's store names; the second pass restores the exact store and row. For example,
        /// with al() equal to 1, the system tab is chosen, LoadStoreNames(1) fills the combo, and
        /// setting SelectedItem reloads that store before SelectCertificate marks the matching row.
        /// With a null argument, the system tab is shown with its first certificate selected. Codes
        /// outside the listed cases change nothing. Any exception is shown in a message box.
        /// </summary>
        protected void ApplySelectedCertificate(Certificate certificate)
        {
            try
            {
                if (certificate != null)
                {
                    switch (certificate.al())
                    {
                        case 0:
                            tabs.SelectedTab = userStoreTab;
                            break;

                        case 1:
                            tabs.SelectedTab = systemStoreTab;
                            break;

                        case 2:
                            tabs.SelectedTab = pfxStoreTab;
                            break;

                        case 6:
                            tabs.SelectedTab = pemStoreTab;
                            break;

                        case 8:
                        case 9:
                            tabs.SelectedTab = publicKeyTab;
                            break;

                        case 10:
                            tabs.SelectedTab = sshPublicKeyTab;
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    tabs.SelectedTab = systemStoreTab;
                }

                // Must come before the second switch, because the combo boxes have to hold the
                // store names before SelectedItem can be set to one of them.
                Tabs_SelectedIndexChanged(null, null);

                if (certificate != null)
                {
                    switch (certificate.al())
                    {
                        case 0:
                            userStoresCombo.SelectedItem = ByteUtilities.f(certificate.ai());
                            SelectCertificate(userCertsList, certificate);
                            break;

                        case 1:
                            systemStoresCombo.SelectedItem = ByteUtilities.f(certificate.ai());
                            SelectCertificate(systemCertsList, certificate);
                            break;

                        // The tab handler does not load PFX files, so the path and password are
                        // put back and the file is reopened here before the row is matched.
                        case 2:
                            {
                                pfxFileTextBox.Text = ByteUtilities.f(certificate.ai());
                                pfxPasswordTextBox.Text = certificate.an();
                                OpenStore(2, pfxFileTextBox.Text, pfxPasswordTextBox.Text);
                                LoadCertificates(pfxCertsList);
                                SelectCertificate(pfxCertsList, certificate);
                                break;
                            }

                        case 6:
                            ShowPemKey(certificate);
                            break;

                        case 8:
                        case 9:
                            ShowPublicKey(certificate);
                            break;

                        case 10:
                            ShowSshPublicKey(certificate);
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error Reloading Certificate", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows the process environment's domain and user name, for example domain "D" and user
        /// "U" give "D\U", or just "U" when the domain is empty. Then it refills the user store
        /// list.
        /// </summary>
        private void LoadUserStores()
        {
            string domain = Environment.UserDomainName;
            string userName = Environment.UserName;

            if (domain.Length > 0)
            {
                this.currentUserLabel.Text = domain + "\\" + userName;
            }
            else
            {
                this.currentUserLabel.Text = userName;
            }

            LoadStoreNames(0, userStoresCombo);
        }

        /// <summary>
        /// storeType 0 lists current-user stores and 1 lists local-machine stores; any other value
        /// leaves the combo empty. Setting SelectedIndex to 0 raises the combo's
        /// SelectedIndexChanged, so filling the names also opens the first store and lists its
        /// certificates.
        /// </summary>
        private void LoadStoreNames(int storeType, ComboBox comboBox)
        {
            storeNames.Clear();
            comboBox.Items.Clear();

            this.certificateTool.SetStoreType(storeType);

            switch (storeType)
            {
                case 0:
                    this.certificateTool.ListCurrentUserStores();
                    break;

                case 1:
                    this.certificateTool.ListLocalMachineStores();
                    break;

                default:
                    break;
            }

            foreach (string storeName in this.storeNames)
            {
                comboBox.Items.Add(storeName);
            }

            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }

            this.storeNames.Clear();
        }

        /// <summary>
        /// Only configures the shared tool; nothing is read until ExportStoreContents is called.
        /// The password is what goes to SetStoreProvider, and the named stores pass an empty
        /// string.
        /// </summary>
        private void OpenStore(int storeType, string store, string password)
        {
            this.certificateTool.SetStoreType(storeType);
            this.certificateTool.SetStoreProvider(password);
            this.certificateTool.SetStoreBytes(ByteUtilities.f(store));
        }

        /// <summary>
        /// Opens the chosen current-user store (type 0) and lists its certificates.
        /// </summary>
        private void UserStores_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            OpenStore(0, (string)((ComboBox)sender).SelectedItem, "");
            LoadCertificates(userCertsList);
        }

        /// <summary>
        /// Same as the user-store handler but with type 1, for local-machine stores.
        /// </summary>
        private void SystemStores_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            OpenStore(1, (string)((ComboBox)sender).SelectedItem, "");
            LoadCertificates(systemCertsList);
        }

        /// <summary>
        /// Each row shows u(), e() and the formatted am() date in the three columns and keeps its
        /// Certificate in Tag, which the click and selection code read back. An empty store leaves
        /// the list empty. Otherwise, the first row is auto-selected, which enables OK.
        /// </summary>
        private void LoadCertificates(ListView listView)
        {
            listView.Items.Clear();
            listView.Focus();
            this.certificates.Clear();
            this.certificateTool.ExportStoreContents();
            {
                foreach (Certificate certificate in this.certificates)
                {
                    ListViewItem item = new ListViewItem();
                    item.Text = certificate.u();
                    item.SubItems.Add(certificate.e());
                    item.SubItems.Add(FormatDate(certificate.am()));
                    item.Tag = certificate;

                    listView.Items.Add(item);
                }
            }

            this.certificates.Clear();

            if (listView.Items.Count > 0)
            {
                SelectCertificate(listView, (Certificate)listView.Items[0].Tag);
            }
        }

        /// <summary>
        /// A click that lands on no row leaves the previous choice in place. A real row becomes the
        /// choice and is also passed to the tool through SetCertificate.
        /// </summary>
        private void CertificateList_Click(object sender, System.EventArgs e)
        {
            ListView listView = sender as ListView;

            if (listView != null && listView.SelectedItems.Count > 0)
            {
                this.selectedCertificate = (Certificate)listView.SelectedItems[0].Tag;
                this.certificateTool.SetCertificate(this.selectedCertificate);
                clearButton.Enabled = okButton.Enabled = true;
            }
        }

        /// <summary>
        /// Resets the choice and disables OK and Clear, then marks each row whose u() value is
        /// judged equal to the target's by ByteUtilities.d. If no row matches, the buttons stay
        /// disabled. If several match, selectedCertificate ends up holding the last match.
        /// </summary>
        private void SelectCertificate(ListView listView, Certificate target)
        {
            listView.SelectedItems.Clear();
            this.selectedCertificate = null;
            this.clearButton.Enabled = this.okButton.Enabled = false;
            listView.Focus();

            foreach (ListViewItem item in listView.Items)
            {
                Certificate certificate = (Certificate)item.Tag;

                if (ByteUtilities.d(target.u(), certificate.u()))
                {
                    item.Selected = true;
                    item.Focused = true;

                    this.selectedCertificate = certificate;
                    this.clearButton.Enabled = this.okButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The first three branches match specific Browse buttons. Any other sender, in practice
        /// the PEM Browse button, falls through to the last two branches, where the mode decides
        /// the file types offered.
        /// </summary>
        private void Browse_Click(object sender, System.EventArgs e)
        {
            if (sender == this.browsePfxButton)
            {
                this.BrowseForFile(this.pfxFileTextBox, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12");
            }
            else if (sender == this.browsePublicKeyButton)
            {
                this.BrowseForFile(this.publicKeyFileTextBox, "Certificate Files (*.cer;*.der)|*.cer;*.der");
            }
            else if (sender == this.browseSshPublicKeyButton)
            {
                this.BrowseForFile(this.sshPublicKeyFileTextBox, "SSH Public Key Files (*)|*");
            }
            else if (this.privateKeyMode)
            {
                this.BrowseForFile(this.pemFileTextBox, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
            }
            else
            {
                this.BrowseForFile(this.pemFileTextBox, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
            }
        }

        /// <summary>
        /// Always appends an All Files choice. For example, the PFX filter ends up with two
        /// entries, "*.pfx;*.p12" and "*.*". Cancelling the dialog leaves the text box unchanged.
        /// </summary>
        private void BrowseForFile(TextBox target, string filter)
        {
            this.openFileDialog.Filter = filter + "|All Files (*.*)|*.*";

            if (this.openFileDialog.ShowDialog() == DialogResult.OK)
            {
                target.Text = this.openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Fills the path, password and data boxes from the certificate. A non-empty c() text goes
        /// on a new line after the b() text. Showing a PEM key always counts as a valid choice and
        /// enables OK.
        /// </summary>
        private void ShowPemKey(Certificate certificate)
        {
            pemFileTextBox.Text = ByteUtilities.f(certificate.ai());
            pemPasswordTextBox.Text = certificate.an();

            string pemText = certificate.b();
            pemDataTextBox.Text = certificate.b();

            string extraText = ByteUtilities.f(certificate.c());
            if (extraText.Length > 0)
            {
                this.pemDataTextBox.Text += "\r\n" + extraText;
            }

            this.selectedCertificate = certificate;
            this.clearButton.Enabled = this.okButton.Enabled = true;
        }

        /// <summary>
        /// ModifiedChanged fires whenever the Modified flag flips. Acting only when it became true
        /// limits the reaction to user edits, and ShowPublicKey setting Modified back to false
        /// raises the event again without re-entering this branch. Empty text clears the choice;
        /// otherwise, the text is parsed into a new Certificate, and parse errors are reported
        /// without changing the current choice.
        /// </summary>
        private void PublicKeyData_ModifiedChanged(object sender, System.EventArgs e)
        {
            if (publicKeyDataTextBox.Modified)
            {
                try
                {
                    string data = this.publicKeyDataTextBox.Text;

                    if (data.Length == 0)
                    {
                        ShowPublicKey(null);
                    }
                    else
                    {
                        ShowPublicKey(new Certificate(ByteUtilities.f(data)));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// For al() equal to 8, the file path and the c() data are shown. For any other value, the
        /// file box is blanked and ai() is shown as the data. A null argument disables OK and Clear
        /// and clears the choice.
        /// </summary>
        private void ShowPublicKey(Certificate certificate)
        {
            if (certificate != null)
            {
                if (certificate.al() == 8)
                {
                    this.publicKeyFileTextBox.Text = ByteUtilities.f(certificate.ai());
                    this.publicKeyDataTextBox.Text = ByteUtilities.f(certificate.c());
                }
                else
                {
                    this.publicKeyFileTextBox.Text = "";
                    this.publicKeyDataTextBox.Text = ByteUtilities.f(certificate.ai());
                }

                this.clearButton.Enabled = this.okButton.Enabled = true;
            }
            else
            {
                this.clearButton.Enabled = this.okButton.Enabled = false;
            }

            // Reset after the Text assignments so the next user edit flips the flag and is noticed
            // again.
            this.publicKeyDataTextBox.Modified = false;
            this.selectedCertificate = certificate;
        }

        /// <summary>
        /// Follows the same Modified-flag pattern as the public key box. Pasted text is wrapped
        /// with type 10 in the same four-argument form that Open_Click uses with a file path.
        /// </summary>
        private void SshPublicKeyData_ModifiedChanged(object sender, System.EventArgs e)
        {
            if (sshPublicKeyDataTextBox.Modified)
            {
                try
                {
                    string data = this.sshPublicKeyDataTextBox.Text;

                    if (data.Length == 0)
                    {
                        ShowSshPublicKey(null);
                    }
                    else
                    {
                        ShowSshPublicKey(new Certificate(10, ByteUtilities.f(data), "", "*"));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Rewrites the data box with c() from the certificate, so what the user sees is taken from
        /// the Certificate object rather than the raw input.
        /// </summary>
        private void ShowSshPublicKey(Certificate certificate)
        {
            if (certificate != null)
            {
                this.sshPublicKeyDataTextBox.Text = ByteUtilities.f(certificate.c());
                this.clearButton.Enabled = this.okButton.Enabled = true;
            }
            else
            {
                this.clearButton.Enabled = this.okButton.Enabled = false;
            }

            this.sshPublicKeyDataTextBox.Modified = false;
            this.selectedCertificate = certificate;
        }

        /// <summary>
        /// Dispatches on the clicked Open button. The PFX path lists the file's certificates, while
        /// the other paths build one Certificate directly from the typed path. Any failure, such as
        /// a missing file or a bad password, is shown in a message box and leaves the previous
        /// choice unchanged.
        /// </summary>
        private void Open_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (sender == this.openPfxButton)
                {
                    OpenStore(2, pfxFileTextBox.Text, pfxPasswordTextBox.Text);
                    LoadCertificates(pfxCertsList);
                }
                else if (sender == openPemButton)
                {
                    this.ShowPemKey(new Certificate(6, pemFileTextBox.Text, pemPasswordTextBox.Text, "*"));
                }
                else if (sender == openPublicKeyButton)
                {
                    ShowPublicKey(new Certificate(publicKeyFileTextBox.Text));
                }
                else if (sender == openSshPublicKeyButton)
                {
                    ShowSshPublicKey(new Certificate(10, sshPublicKeyFileTextBox.Text, "", "*"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error Opening File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// On OK, passes the dialog's d() and b() values to userContext.a and then reloads the user
        /// stores. If anything throws, userContext.a() is called with no arguments before the error
        /// is shown.
        /// </summary>
        private void ChangeUser_Click(object sender, System.EventArgs e)
        {
            try
            {
                CredentialsDialog dialog = new CredentialsDialog();

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.userContext.a(dialog.d(), dialog.b());
                    this.LoadUserStores();
                }
            }
            catch (Exception ex)
            {
                this.userContext.a();
                MessageBox.Show(this, ex.Message, "Failed User Change", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Used by FormatDate at run time, after type initialization has assigned it.
        /// </summary>
        private static IFormatProvider DateFormatProvider = CultureInfo.InvariantCulture;
    }
}
