using System;
using System.Threading;

namespace App.Text
{
	/// <summary>
	/// The cmdlet side the client classes report to (implemented by CmdletBase): output, log, errors,
	/// progress, confirmations, paths, the cmdlet's parameters and connection, and its stop state.
	/// </summary>
	internal interface ErrorSink
	{
		void WriteOutput(object value);

		/// <summary>A log line: to the -LogFile and the debug stream.</summary>
		void SetLocation(string message);

		/// <summary>A warning.</summary>
		bool WriteMessage(string message);

		bool ReportError(CodecException error);

		bool ReportError(Exception error);

		bool ReportError(int code, string message);

		void WriteError(int code, string message);

		void WriteError(CodecException error);

		void WriteError(Exception error);

		void WriteProgress(int activityId, string status, int percent);

		bool ConfirmProcess(string path);

		bool ConfirmPrompt(string caption, string message, string choices, bool useDefault);

		bool ConfirmWrite(byte[] data, string path, bool overwrite);

		string ResolvePath(string path);

		string[] ResolveFiles(string path);

		object GetProperties();

		object GetConnection();

		bool IsStopping();

		WaitHandle GetStopHandle();
	}
}
