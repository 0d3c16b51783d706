using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace WindowsApplication1.My
{
    // What the VB compiler generates for the My namespace, in its shortest form.
    internal static class MyProject
    {
        private static MyApplication m_application = new MyApplication();

        internal static MyApplication Application
        {
            get
            {
                return m_application;
            }
        }
    }

    internal class MyApplication
    {
        public bool SaveMySettingsOnExit = true;

        public event ShutdownEventHandler Shutdown;

        [STAThread()]
        internal static void Main(string[] Args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new Form1());
        }
    }

    internal static class MySettingsProperty
    {
        internal static MySettings Settings
        {
            get
            {
                return MySettings.Default;
            }
        }
    }
}
