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
