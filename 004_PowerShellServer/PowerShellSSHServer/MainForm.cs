#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// The PowerShell Server administration window: shows the trace output
    /// </summary>
    internal class MainForm : Form
    {
        private TextBox txtTrace;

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

            Text = ProductInfo.ProductTitleWithBuild;
            ClientSize = new Size(640, 400);
            DebugTraceListener.MessageWritten += AppendTrace;
            Load += delegate { Logger.b("{0} started", ProductInfo.ProductTitleWithBuild); };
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
