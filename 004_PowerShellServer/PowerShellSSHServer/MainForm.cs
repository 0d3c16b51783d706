#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// The PowerShell Server administration window: starts and stops the SSH server
    /// and shows the trace output
    /// </summary>
    internal class MainForm : Form
    {
        private TextBox txtTrace;
        private Label lblStatus;
        private Button btnStartStop;
        private Label lblHostKey;
        private Label lblService;
        private SshDaemonController controller = new SshDaemonController();

        public MainForm()
        {
            txtTrace = new TextBox();
            txtTrace.Multiline = true;
            txtTrace.ReadOnly = true;
            txtTrace.ScrollBars = ScrollBars.Both;
            txtTrace.WordWrap = false;
            txtTrace.Dock = DockStyle.Fill;
            txtTrace.Font = new Font(FontFamily.GenericMonospace, 9f);
            Controls.Add(txtTrace);

            Panel pnlServer = new Panel();
            pnlServer.Dock = DockStyle.Top;
            pnlServer.Height = 32;
            btnStartStop = new Button();
            btnStartStop.Location = new Point(4, 4);
            btnStartStop.Click += delegate { StartStopServer(!controller.IsRunning()); };
            lblStatus = new Label();
            lblStatus.Location = new Point(88, 9);
            lblStatus.AutoSize = true;
            pnlServer.Controls.Add(btnStartStop);
            pnlServer.Controls.Add(lblStatus);
            Controls.Add(CreateSettingsPanel());
            Controls.Add(pnlServer);

            Text = ProductInfo.ProductTitleWithBuild;
            ClientSize = new Size(640, 400);
            DebugTraceListener.MessageWritten += AppendTrace;
            Load += delegate
            {
                Logger.b("{0} started", ProductInfo.ProductTitleWithBuild);
                // When the service runs the server, the window only watches it
                StartStopServer(!AppSettings.IsRunAsService());
            };
        }

        /// <summary>
        /// Starts or stops the SSH server and shows whether it runs
        /// </summary>
        private void StartStopServer(bool start)
        {
            try
            {
                if (start)
                    controller.Start();
                else
                    controller.Stop();
            }
            catch (Exception ex)
            {
                Logger.a("The server could not be {0}: {1}", start ? "started" : "stopped", ex.Message);
            }
            bool running = controller.IsRunning();
            btnStartStop.Text = running ? "Stop" : "Start";
            lblStatus.Text = running ? "PowerShell Server is running on port " + controller.GetPort() : "PowerShell Server is stopped";
        }

        /// <summary>
        /// The administrator's settings: host key, SCP, SSH tunnels, GSSAPI, the security group, the
        /// connection limit, the Windows service and About (the free edition keeps GSSAPI and the group off)
        /// </summary>
        private Panel CreateSettingsPanel()
        {
            Panel pnlSettings = new Panel();
            pnlSettings.Dock = DockStyle.Top;
            pnlSettings.Height = 120;

            Button btnHostKey = new Button();
            btnHostKey.Name = "btnHostKey";
            btnHostKey.Text = "Host Key...";
            btnHostKey.Location = new Point(4, 4);
            btnHostKey.Click += delegate { ChooseHostKey(); };
            lblHostKey = new Label();
            lblHostKey.Location = new Point(88, 9);
            lblHostKey.AutoSize = true;
            ShowHostKey();

            CheckBox chkScp = CreateSettingCheckBox("EnableSCP", AppSettings.IsScpEnabled(), 4);
            CheckBox chkTunnel = CreateSettingCheckBox("EnableSSHTunnel", AppSettings.IsSshTunnelEnabled(), 150);
            CheckBox chkGssapi = CreateSettingCheckBox("GSSAPIAuthEnabled", AppSettings.IsGssapiAuthEnabled(), 296);
            Label lblMaxConnections = new Label();
            lblMaxConnections.Text = AppSettings.GetMaxConnectionsText();
            lblMaxConnections.Location = new Point(460, 40);
            lblMaxConnections.AutoSize = true;

            Label lblGroup = new Label();
            lblGroup.Text = "Security group:";
            lblGroup.Location = new Point(4, 69);
            lblGroup.AutoSize = true;
            TextBox txtGroup = new TextBox();
            txtGroup.Name = "txtSecurityGroup";
            txtGroup.Text = AppSettings.GetSecurityGroup();
            txtGroup.Location = new Point(100, 66);
            txtGroup.Width = 250;
            Button btnGroup = new Button();
            btnGroup.Name = "btnSecurityGroup";
            btnGroup.Text = "Set";
            btnGroup.Location = new Point(356, 64);
            btnGroup.Click += delegate { AppSettings.SetSecurityGroup(txtGroup.Text); };
            chkGssapi.Enabled = txtGroup.Enabled = btnGroup.Enabled = !AppSettings.IsFreeVersion();

            Button btnServiceStart = new Button();
            btnServiceStart.Name = "btnServiceStart";
            btnServiceStart.Text = "Start Service";
            btnServiceStart.Location = new Point(4, 92);
            btnServiceStart.Width = 100;
            btnServiceStart.Click += delegate { ChangeService(true); };
            Button btnServiceStop = new Button();
            btnServiceStop.Name = "btnServiceStop";
            btnServiceStop.Text = "Stop Service";
            btnServiceStop.Location = new Point(108, 92);
            btnServiceStop.Width = 100;
            btnServiceStop.Click += delegate { ChangeService(false); };
            Button btnServiceRestart = new Button();
            btnServiceRestart.Name = "btnServiceRestart";
            btnServiceRestart.Text = "Restart Service";
            btnServiceRestart.Location = new Point(212, 92);
            btnServiceRestart.Width = 100;
            btnServiceRestart.Click += delegate { ChangeService(null); };
            lblService = new Label();
            lblService.Name = "lblService";
            lblService.Location = new Point(316, 97);
            lblService.AutoSize = true;
            lblService.Text = "Service: " + ServiceManager.GetServiceStatus();
            Button btnAbout = new Button();
            btnAbout.Name = "btnAbout";
            btnAbout.Text = "About...";
            btnAbout.Location = new Point(556, 4);
            btnAbout.Click += delegate
            {
                try
                {
                    AboutDialog.ShowAboutDialog();
                }
                catch (Exception ex)
                {
                    Logger.a("The product website could not be opened: {0}", ex.Message);
                }
            };

            pnlSettings.Controls.AddRange(new Control[] { btnHostKey, lblHostKey, chkScp, chkTunnel, chkGssapi, lblMaxConnections,
                lblGroup, txtGroup, btnGroup, btnServiceStart, btnServiceStop, btnServiceRestart, lblService, btnAbout });
            return pnlSettings;
        }

        private static CheckBox CreateSettingCheckBox(string setting, bool value, int x)
        {
            CheckBox chkSetting = new CheckBox();
            chkSetting.Name = "chk" + setting;
            chkSetting.Text = setting;
            chkSetting.Checked = value;
            chkSetting.Location = new Point(x, 38);
            chkSetting.AutoSize = true;
            chkSetting.CheckedChanged += delegate { AppSettings.WriteBoolSetting(setting, chkSetting.Checked); };
            return chkSetting;
        }

        /// <summary>
        /// Opens the key-selection window on the stored host key; OK stores the chosen one,
        /// which the server uses from its next start
        /// </summary>
        private void ChooseHostKey()
        {
            using (StoreSettingsHolder holder = new StoreSettingsHolder(AppSettings.LoadSshStore()))
            {
                if (holder.ShowDialog(this) == DialogResult.OK)
                {
                    AppSettings.SaveSshStore(holder.GetStore());
                    ShowHostKey();
                }
            }
        }

        private void ShowHostKey()
        {
            lblHostKey.Text = "Host key: " + AppSettings.ReadSetting("SSHStore", "") + " " + AppSettings.ReadSetting("SSHCertSubject", "");
        }

        /// <summary>
        /// Starts (true), stops (false) or restarts (null) the Windows service
        /// </summary>
        private void ChangeService(bool? start)
        {
            try
            {
                if (start == null)
                    ServiceManager.RestartService();
                else if (start.Value)
                    ServiceManager.StartService();
                else
                    ServiceManager.StopService();
                lblService.Text = "Service: " + ServiceManager.GetServiceStatus();
            }
            catch (Exception ex)
            {
                lblService.Text = "The service status could not be changed: " + ex.Message;
                Logger.a("The service could not be {0}: {1}", start == null ? "restarted" : start.Value ? "started" : "stopped", ex.Message);
            }
        }

        /// <summary>
        /// Returns the trace output shown in the window
        /// </summary>
        public string TraceText
        {
            get { return txtTrace.Text; }
        }

        private void AppendTrace(string message)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(AppendTrace), message);
                return;
            }
            txtTrace.AppendText(message);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            controller.Stop();
            DebugTraceListener.MessageWritten -= AppendTrace;
            base.OnFormClosed(e);
        }

        /// <summary>
        /// A second start of the program posts RestoreWindowMessage: bring this window back
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == Program.RestoreWindowMessage)
            {
                Show();
                WindowState = FormWindowState.Normal;
                Activate();
                return;
            }
            base.WndProc(ref m);
        }
    }
}
