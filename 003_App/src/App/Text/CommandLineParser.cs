global using CommandLineParser = PowerShellServer.core.AuthOptions;

namespace App.Text
{
	/// <summary>
	/// The client library's configuration setting (CommandLineParser) is 004's AuthOptions: these are its names as 003 calls them.
	/// </summary>
	internal static class CommandLineParserNames
	{
		internal static bool MatchesPath(this CommandLineParser setting, string name)
		{
			return setting.a(name);
		}

		internal static bool HasNoArguments(this CommandLineParser setting)
		{
			return setting.b();
		}

		internal static string GetArgumentString(this CommandLineParser setting)
		{
			return setting.f();
		}

		internal static string GetArguments(this CommandLineParser setting)
		{
			return setting.c();
		}

		internal static bool CheckExecutable(this CommandLineParser setting)
		{
			return setting.h();
		}

		internal static int ParseIntValue(this CommandLineParser setting)
		{
			return setting.g();
		}

		internal static long ParseLongValue(this CommandLineParser setting)
		{
			return setting.e();
		}
	}
}
