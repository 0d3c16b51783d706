using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace WindowsApplication1
{
    [DesignerGenerated()]
    public class Form1 : Form
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        private System.ComponentModel.IContainer components;

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // NOTE: the following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
            Text = "Form1";
        }

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, ref COPYDATASTRUCT lParam);

        private bool OpenFile(string Path)
        {
            global::RalleNix.IPC.RalleNix.Stub.SimpleIPC.PowerShellPlusFile theFile = new global::RalleNix.IPC.RalleNix.Stub.SimpleIPC.PowerShellPlusFile(Path, DateTime.Today);
            global::RalleNix.IPC.RalleNix.Stub.SimpleIPC.CopyDataObjectData objdata = new global::RalleNix.IPC.RalleNix.Stub.SimpleIPC.CopyDataObjectData(theFile, "PowerShellPlusEditor");

            // Serialize the object data
            BinaryFormatter objSerializer = new BinaryFormatter();
            // First write object data to IO Stream
            MemoryStream IOStream = new MemoryStream();
            objSerializer.Serialize(IOStream, objdata);
            IOStream.Flush();

            // Now allocate the necessary unmanaged memory and copy the string to process.
            const int WM_COPYDATA = 0x4A;
            int dwSize;
            dwSize = (int)IOStream.Length;
            if (dwSize > 0)
            {
                byte[] byteArray = new byte[dwSize + 1];
                IOStream.Seek(0, SeekOrigin.Begin);
                IOStream.Read(byteArray, 0, dwSize);
                IntPtr dwData = Marshal.AllocCoTaskMem(dwSize);
                Marshal.Copy(byteArray, 0, dwData, dwSize);

                // find powershellplus window
                RalleNix.NativeAPI.EnumWindows enumWindows = new RalleNix.NativeAPI.EnumWindows();
                enumWindows.GetWindows();

                foreach (RalleNix.NativeAPI.EnumWindowsItem i in enumWindows.Items)
                {
                    string propName = "PowerShellPlusEditor";
                    if (GetProp(i.Handle, ref propName) != 0)
                    {
                        // found Windows PowerShell Editor
                        COPYDATASTRUCT cds;

                        int toReturn;
                        cds.cbData = dwSize;
                        cds.dwData = System.IntPtr.Zero;
                        cds.lpData = dwData;
                        toReturn = SendMessage(i.Handle, WM_COPYDATA, (int)Handle, ref cds);

                        found = true;

                        break;
                    }
                }

                Marshal.FreeCoTaskMem(dwData);
            }
            IOStream.Close();

            return found;
        }

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int SetProp(IntPtr hwnd, [MarshalAs(UnmanagedType.VBByRefStr)]
ref string lpString, IntPtr hData);

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int RemoveProp(IntPtr hwnd, [MarshalAs(UnmanagedType.VBByRefStr)]
ref string lpString);

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetProp(IntPtr hwnd, [MarshalAs(UnmanagedType.VBByRefStr)]
ref string lpString);

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void Form1_Load1(object sender, EventArgs e)
        {
            try
            {
                string[] CmdLine;
                string installPath;
                string configText;
                int n, lastArg;

                CmdLine = Environment.GetCommandLineArgs();

                string Path = "";

                string strargs = "";

                string qt = "";

                lastArg = CmdLine.Length - 1;

                string psversion = "";

                for (n = 1; n <= lastArg; n++)
                {
                    string CmdLinePart = CmdLine[n];

                    if (CmdLinePart.ToLower() == "-version".ToLower())
                    {
                        psversion = Environment.GetCommandLineArgs()[n + 1];
                        if (!(psversion == "2" | psversion == "3"))
                        {
                            Interaction.MsgBox("Incorrect Version Error", MsgBoxStyle.SystemModal | MsgBoxStyle.Question | MsgBoxStyle.Critical, "Version Error");
                            ProjectData.EndApp();
                        }
                    }

                    else if (File.Exists(CmdLinePart))
                    {
                        Path = Path + qt + CmdLinePart;
                        strargs = strargs + " \"" + CmdLinePart + "\"";
                        qt = "\t";
                    }


                }

                installPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(Application.ExecutablePath));

                StreamReader sr = File.OpenText(System.IO.Path.Combine(installPath, "PowerShellPlus.exe.config"));
                configText = sr.ReadToEnd();
                sr.Close();

                string configPath = System.IO.Path.Combine(installPath, "Internal", "Settings");

                if (psversion == "2")
                {
                    if (configText.Contains("<supportedRuntime version=\"v4.0\"/>"))
                        FileSystem.FileCopy(System.IO.Path.Combine(configPath, "PowerShellPlusv2.exe.config"), System.IO.Path.Combine(installPath, "PowerShellPlus.exe.config"));
                }
                else if (psversion == "3")
                {
                    if (configText.Contains("<!--supportedRuntime version=\"v4.0\"-->"))
                        FileSystem.FileCopy(System.IO.Path.Combine(configPath, "PowerShellPlusv4.exe.config"), System.IO.Path.Combine(installPath, "PowerShellPlus.exe.config"));
                }
                else
                {
                    if ((Environment.OSVersion.Version.Major == 6 & Environment.OSVersion.Version.Minor > 1))
                    {
                        if (configText.Contains("<!--supportedRuntime version=\"v4.0\"-->"))
                            FileSystem.FileCopy(System.IO.Path.Combine(configPath, "PowerShellPlusv4.exe.config"), System.IO.Path.Combine(installPath, "PowerShellPlus.exe.config"));
                    }
                    else
                    {
                        if (configText.Contains("<supportedRuntime version=\"v4.0\"/>"))
                            FileSystem.FileCopy(System.IO.Path.Combine(configPath, "PowerShellPlusv2.exe.config"), System.IO.Path.Combine(installPath, "PowerShellPlus.exe.config"));
                    }
                }

                string strexepath = System.IO.Path.Combine(installPath, "powershellplus.exe");

                if (lastArg == 0)
                {
                    if (File.Exists(strexepath))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo(strexepath);
                        Process.Start(startInfo);
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                        Interaction.MsgBox("Unable to find executable '" + strexepath + "'", MsgBoxStyle.SystemModal | MsgBoxStyle.Question | MsgBoxStyle.Critical, "File not found");
                }
                else if (OpenFile(Path) == false)
                {
                    if (File.Exists(strexepath))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo(strexepath, "-editor " + strargs);
                        Process.Start(startInfo);
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                        Interaction.MsgBox("Unable to find executable '" + strexepath + "'", MsgBoxStyle.SystemModal | MsgBoxStyle.Question | MsgBoxStyle.Critical, "File not found");
                }
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("An exception occured: " + ex.Message, MsgBoxStyle.SystemModal, null);
            }

           ProjectData.EndApp();
        }

        public Form1()
        {
            {
                Load += Form1_Load1;
                InitializeComponent();
            }
        }

        private bool found;
        private const int WM_COPYDATA = 0x4A;
    }
}
