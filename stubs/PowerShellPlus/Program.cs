// Stand-in for the PowerShellPlus editor (powershellplus.exe): it only appends the
// command line it was started with to powershellplus.log next to it, and ends.
using System;
using System.IO;

static class Program
{
    static void Main()
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "powershellplus.log"), Environment.CommandLine + Environment.NewLine);
    }
}
