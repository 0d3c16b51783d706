// Stand-in for Windows Forms (System.Windows.Forms) beside the cmdlet module under PowerShell 7 on Linux,
// where there is none: the engine's wait loop asks whether a message loop runs (never, in a cmdlet) and
// would pump it. Only these two members.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Forms
{
	public sealed class Application
	{
		private Application()
		{
		}

		public static bool MessageLoop { get { return false; } }

		public static void DoEvents()
		{
		}
	}
}
