/*
 * Gives components a common life cycle. TryStart, TryStop and TryFlush call the overridable
 * OnStart, OnStop and OnFlush hooks and pass any exception to the handler set by SetErrorHandler,
 * while TryCleanup discards errors. The static helpers build configuration and certificate objects
 * only from non-empty input.
 */
using System;
using PowerShellServer.core;

namespace App.Text
{
	internal class SafeRunnerBase
	{
		protected ErrorSink errorHandler = null;

		protected object syncRoot = new object();

		private System.Exception pendingError = null;

		public static readonly char[] PathSeparators = new char[2] { '/', '\\' };

		public virtual void SetErrorHandler(ErrorSink handler)
		{
			errorHandler = handler;
		}

		public void TryStart()
		{
			try
			{
				OnStart();
			}
			catch (CodecException ex)
			{
				// errorHandler must be set before the Try methods run, because these catch blocks
				// call it directly. A CodecException is passed typed as CodecException, other
				// exceptions as Exception.
				errorHandler.ReportError(ex);
			}
			catch (System.Exception exception)
			{
				errorHandler.ReportError(exception);
			}
		}

		public void TryStop()
		{
			try
			{
				OnStop();
			}
			catch (CodecException ex)
			{
				errorHandler.ReportError(ex);
			}
			catch (System.Exception exception)
			{
				errorHandler.ReportError(exception);
			}
		}

		public void TryFlush()
		{
			try
			{
				OnFlush();
			}
			catch (CodecException ex)
			{
				errorHandler.ReportError(ex);
			}
			catch (System.Exception exception)
			{
				errorHandler.ReportError(exception);
			}
		}

		public void TryCleanup()
		{
			try
			{
				OnCleanup();
			}
			catch
			{
			}
		}

		internal static void AddValidNames(ConnectionBase component, string[] names)
		{
			if (names == null)
			{
				return;
			}
			foreach (string name in names)
			{
				if (!SspiHelper.IsEmpty(name, 140, 136))
				{
					component.ReadConfigProperty(name);
				}
			}
		}

		internal static ServerConfig CreateResult(int kind, string name, int size, string value, string extra)
		{
			// An empty name yields null. The ServerConfig constructor takes its arguments in a
			// different order from this method.
			if (!SspiHelper.IsEmpty(name, 973, 969))
			{
				return new ServerConfig(name, extra, size, kind, value);
			}
			return null;
		}

		internal static PowerShellServer.core.Certificate CreateModule(int kind, string name, string label, string data)
		{
			// Both name and data must be non-empty; otherwise the result is null.
			if (!SspiHelper.IsEmpty(name, 525, 521) && !SspiHelper.IsEmpty(data, 143, 139))
			{
				return new PowerShellServer.core.Certificate(kind, name, label, data);
			}
			return null;
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnFlush()
		{
		}

		protected virtual void OnCleanup()
		{
		}

		public virtual bool IsReady()
		{
			return true;
		}
	}
}
