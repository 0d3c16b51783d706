using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using PowerShellServer.core;
using Xunit;

public class ServerStartTests
{
    // Closes the first box the program opens and returns its text
    static string CloseNextBox(Action show)
    {
        string text = null;
        var timer = new Timer { Interval = 200 };
        timer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms)
            {
                // Mono's message box draws its text itself: read it from the form's fields
                foreach (FieldInfo fi in f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                    if (fi.FieldType == typeof(string)) text += fi.GetValue(f);
                timer.Stop();
                f.Close();
                return;
            }
        };
        timer.Start();
        show();
        return text;
    }

    [Fact]
    public void HelpSwitchShowsUsageAndReturns()
    {
        MethodInfo main = typeof(MainForm).Assembly.EntryPoint;
        string text = CloseNextBox(() => main.Invoke(null, new object[] { new[] { "/?" } }));
        Assert.Contains("/RegisterService", text);
    }

    [Fact]
    public void MainWindowShowsTraceAndRestoresOnMessage()
    {
        var listener = new DebugTraceListener();
        Trace.Listeners.Add(listener);
        using (var form = new MainForm())
        {
            form.Show();
            Application.DoEvents();
            Assert.Contains("started", form.TraceText);

            form.WindowState = FormWindowState.Minimized;
            var msg = Message.Create(form.Handle, Program.RestoreWindowMessage, IntPtr.Zero, IntPtr.Zero);
            form.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { msg });
            Assert.Equal(FormWindowState.Normal, form.WindowState);
            form.Close();
        }
        Trace.Listeners.Remove(listener);
    }
}
