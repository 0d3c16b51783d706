/*
 * Runs a PowerShell cmdlet's lifecycle work on a pool thread while the pipeline thread waits, and
 * routes every call the worker makes back to the pipeline thread. BeginProcessing, ProcessRecord
 * and EndProcessing each hand an overridable hook to RunAndWait. RunAndWait keeps draining
 * pendingQueue until the hook finishes. The ErrorSink members wrap each output, error, progress or
 * prompt call in InvokeOnPipelineThread, which queues it when called from another thread.
 * mainThread, pendingQueue, stopping and stopEvent are shared between the two threads, so
 * BeginProcessing must run before any hook.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Text;
using System.Threading;

namespace App.Text
{
	public abstract class CmdletBase : PSCmdlet, ErrorSink
	{
		protected abstract object DoGetProperties();

		protected abstract string GetCmdletName();

		/// <summary>
		/// Subclasses build the exception placed in the error record that WriteError(int, string)
		/// writes.
		/// </summary>
		internal abstract Exception CreateException(int code, string message);

		internal abstract Exception ResolveTarget(CodecException error);

		internal abstract Exception ResolveTarget(Exception error);

		/// <summary>
		/// Turns a prompt message into the value that ConfirmPrompt stores in a scoped variable;
		/// the byte[] overload below does the same for ConfirmWrite.
		/// </summary>
		internal abstract object ResolveTarget(string value);

		internal abstract object ResolveTarget(byte[] value);

		internal abstract void SetPath(string path);

		/// <summary>
		/// Starts from a fixed string; the constructor replaces it before any use.
		/// </summary>
		private string currentPath = StringDecryptor.DecodeString3(1452862072);
		/// <summary>
		/// Set in BeginProcessing and compared by IsWorkerThread to decide whether a call must be
		/// queued.
		/// </summary>
		private Thread mainThread = null;
		private bool stopping = false;
		private ManualResetEvent stopEvent = new ManualResetEvent(false);
		/// <summary>
		/// Holds calls that worker threads have queued until the pipeline thread runs them in
		/// ProcessPending.
		/// </summary>
		private AsyncResultQueue pendingQueue = new AsyncResultQueue();

		private delegate void CmdletAction();

		public CmdletBase()
		{
			// With a session state, the path comes from its current location; without one, from
			// the process working directory.
			if ((CompatHelper.GetSessionState(this, 172, 221)) != null)
				this.currentPath = HeaderStage.GetCurrentLocation(HashFactory.GetPath(CompatHelper.GetSessionState(this, 174, 223), 821, 871), 618, 553).Path;
			else
				this.currentPath = Directory.GetCurrentDirectory();
		}

		protected sealed override void BeginProcessing()
		{
			// The path is refreshed here and again for each record, so relative paths follow
			// location changes made between records.
			RefreshCurrentPath();
			// Must be captured before RunAndWait: until then mainThread is null, so every thread
			// counts as a worker.
			mainThread = StringSplitter.GetCurrentThread(411, 424);
			DoLicenseCheck();
			RunAndWait(OnBeginProcessing);
		}

		protected sealed override void EndProcessing()
		{
			RunAndWait(OnEndProcessing);
		}

		protected sealed override void StopProcessing()
		{
			// The flag and the event let worker code poll IsStopping or wait on GetStopHandle to
			// notice the stop.
			stopping = true;
			SspiHelper.SignalEvent(stopEvent, 141, 137);
			// The stop hook is not awaited; the stop request returns at once.
			RunInBackground(OnStopProcessing);
		}

		protected sealed override void ProcessRecord()
		{
			RefreshCurrentPath();
			RunAndWait(OnProcessRecord);
		}

		private object GetScopedVariable(string name)
		{
			return TextAppender.GetVariables(CompatHelper.GetSessionState(this, 429, 476), 402, 458).GetValue(name);
		}

		private void SetScopedVariable(string name, object value)
		{
			PSVariable variable;

			// AllScope makes the variable visible in every scope of the session, not just the
			// current one.
			variable = new PSVariable(name, value, ScopedItemOptions.AllScope);
			TextAppender.GetVariables(CompatHelper.GetSessionState(this, 231, 150), 88, 0).Set(variable);
		}

		private void RefreshCurrentPath()
		{
			if ((CompatHelper.GetSessionState(this, 84, 37)) == null)
				this.currentPath = Directory.GetCurrentDirectory();
			else
				this.currentPath = HeaderStage.GetCurrentLocation(HashFactory.GetPath(CompatHelper.GetSessionState(this, 927, 1006), 808, 890), 96, 35).Path;
		}

		private void RunInBackground(CmdletAction action)
		{
			Exception error;

			error = null;
			AsyncInvoker.QueueWork(delegate
			{
				try { action(); }
				catch (Exception ex) { error = ex; }
			}, null);
		}

		private void RunAndWait(CmdletAction action)
		{
			IAsyncResult result;
			CodecException codecError;
			Exception error;

			error = null;
			// The hook runs on a pool thread, and any exception it throws is captured in error for
			// this thread to handle.
			result = AsyncInvoker.QueueWork(delegate
			{
				try { action(); }
				catch (Exception ex) { error = ex; }
			}, null);

			while (!result.IsCompleted)
			{
				// While the hook runs, this thread serves its queued calls; the wait wakes early
				// when items arrive or after 50 units at most.
				ProcessPending();
				pendingQueue.WaitForItems(50);
			}

			// A last drain serves calls queued just before the hook completed.
			ProcessPending();

			if ((error != null))
			{
				codecError = error as CodecException;

				// A CodecException becomes a non-terminating error, so the pipeline continues.
				if ((codecError != null))
					SocketConnection.WriteErrorRecord(this, new ErrorRecord(ResolveTarget(codecError), EnvironmentProbe.JoinValues(StringDecryptor.Decode(1153487716), codecError.GetCode(), 403, 398), ErrorCategory.OperationStopped, (object) this), 376, 260);
				else
				{
					// Only an error whose exact type matches the resolved Exception type ends the
					// pipeline through ThrowTerminatingError; an error of any derived type is
					// rethrown as is.
					if ((CompatHelper.GetExceptionType((object) error, 184, 164) == EncryptorBase.ResolveType(typeof (Exception).TypeHandle, 634, 558)))
						base.ThrowTerminatingError(new ErrorRecord(ResolveTarget(error), EnvironmentProbe.JoinValues(StringDecryptor.GetText(1768584998), 9543, 618, 631), ErrorCategory.OperationStopped, (object) this));
					else
						throw error;
				}
			}
		}

		private void ProcessPending()
		{
			foreach (AsyncResult item in pendingQueue.TakeAll())
			{
				try
				{
					// Runs on the pipeline thread; the result or the exception is stored for the
					// waiting worker.
					item.State = item.Operation.Invoke();
				}
				catch (Exception ex)
				{
					item.Error = ex;
				}
				finally
				{
					// Signalling in finally releases the waiting worker even when the operation
					// throws.
					SspiHelper.SignalEvent(item.Completed, 848, 852);
				}
			}
		}

		protected internal virtual void OnBeginProcessing()
		{
		}

		protected internal virtual void OnEndProcessing()
		{
		}

		protected internal virtual void OnProcessRecord()
		{
		}

		protected internal virtual void OnStopProcessing()
		{
		}

		protected internal virtual void DoLicenseCheck()
		{
		}

		/// <summary>
		/// Defaults to true.
		/// </summary>
		protected internal virtual bool RunOnSeparateThread()
		{
			return true;
		}

		internal ErrorSink AsHost()
		{
			// The cast lets code call the explicit ErrorSink members, which are not reachable
			// through this class's own type.
			return (ErrorSink) this;
		}

		private bool IsWorkerThread()
		{
			return (StringSplitter.GetCurrentThread(617, 602) != mainThread);
		}

		private object InvokeOnPipelineThread(CallbackWrapper operation)
		{
			AsyncResult item;
			object result;

			// A worker blocks until the pipeline thread serves its item, so this path only
			// completes while a RunAndWait loop is draining the queue.
			if (IsWorkerThread())
			{
				item = new AsyncResult();
				item.Operation = operation;
				pendingQueue.Put(item);
				WaitEventHelper.Wait((WaitHandle) item.Completed, 992, 1009);

				// The worker receives any exception thrown on the pipeline thread, or otherwise
				// the stored result.
				if ((item.Error != null))
					throw item.Error;
				else
					result = item.State;
			}
			else
			{
				result = operation.Invoke();
			}
			return result;
		}

		void ErrorSink.WriteOutput(object value)
		{
			InvokeOnPipelineThread(delegate
			{
				BoolToSwitch.WriteOutput(this, value, 565, 558);
				return (object) null;
			});
		}

		void ErrorSink.SetLocation(string path)
		{
			// SetPath runs on the calling thread; only the message that follows is marshalled.
			SetPath(path);
			InvokeOnPipelineThread(delegate
			{
				ChunkReader.WriteDebugOrWarning(this, path, 990, 1005);
				return (object) null;
			});
		}

		bool ErrorSink.WriteMessage(string message)
		{
			return (bool) InvokeOnPipelineThread(delegate
			{
				ChunkReader.WriteDebugOrWarning(this, message, 435, 391);
				return (object) true;
			});
		}

		bool ErrorSink.ReportError(CodecException error)
		{
			return (bool) InvokeOnPipelineThread(delegate
			{
				SocketConnection.WriteErrorRecord(this, new ErrorRecord(ResolveTarget(error), EnvironmentProbe.JoinValues(StringDecryptor.DecryptString3(1537393799), error.GetCode(), 0, 29), ErrorCategory.NotSpecified, (object) null), 408, 483);
				return (object) true;
			});
		}

		bool ErrorSink.ReportError(Exception error)
		{
			// Both overloads below wrap their arguments in a CodecException and reuse the
			// CodecException overload.
			return AsHost().ReportError(new CodecException(error));
		}

		bool ErrorSink.ReportError(int code, string message)
		{
			return AsHost().ReportError(new CodecException(code, message));
		}

		void ErrorSink.WriteError(int code, string message)
		{
			InvokeOnPipelineThread(delegate
			{
				SocketConnection.WriteErrorRecord(this, new ErrorRecord(CreateException(code, message), EnvironmentProbe.JoinValues(StringDecryptor.DecodeString3(1452862072), code, 0, 29), ErrorCategory.OperationStopped, (object) this), 408, 484);
				return (object) null;
			});
		}

		void ErrorSink.WriteError(CodecException error)
		{
			InvokeOnPipelineThread(delegate
			{
				SocketConnection.WriteErrorRecord(this, new ErrorRecord(ResolveTarget(error), EnvironmentProbe.JoinValues(StringDecryptor.DecryptString3(1537393799), error.GetCode(), 0, 29), ErrorCategory.OperationStopped, (object) this), 435, 463);
				return (object) null;
			});
		}

		void ErrorSink.WriteError(Exception error)
		{
			InvokeOnPipelineThread(delegate
			{
				// A plain exception has no code, so 1 is used in its error id.
				SocketConnection.WriteErrorRecord(this, new ErrorRecord(ResolveTarget(error), EnvironmentProbe.JoinValues(StringDecryptor.DecryptString3(1537393799), 1, 0, 29), ErrorCategory.OperationStopped, (object) this), 435, 463);
				return (object) null;
			});
		}

		void ErrorSink.WriteProgress(int activityId, string status, int percent)
		{
			InvokeOnPipelineThread(delegate
			{
				ProgressRecord record;

				// Only the upper bound is applied: 150 becomes 100.
				if (percent > 100)
					percent = 100;

				record = new ProgressRecord(activityId, GetCmdletName(), status);
				ChunkReader.SetPercentComplete(record, percent, 990, 1005);
				InteropHelpers.ReportProgress(this, record, 122, 71);
				return (object) null;
			});
		}

		bool ErrorSink.ConfirmProcess(string path)
		{
			return (bool) InvokeOnPipelineThread(delegate
			{
				if (ChunkReader.ConfirmProcess(this, path, GetCmdletName(), 990, 1005))
					return (object) true;
				else
					return (object) false;
			});
		}

		bool ErrorSink.ConfirmPrompt(string caption, string message, string choices, bool useDefault)
		{
			return (bool) InvokeOnPipelineThread(delegate
			{
				int answer;
				StringBuilder text;

				// The variable is set before any check, so it is updated even when the prompt is
				// skipped.
				SetScopedVariable(StringDecryptor.Decode(1153487784), ResolveTarget(message));

				// The base ShouldForce returns true, so unless a subclass overrides it, this
				// returns true without prompting.
				if (useDefault || ShouldForce())
					return (object) true;

				// A stored preference of 1 answers yes and 2 answers no; 0 falls through to asking
				// the user.
				answer = GetAnswerPreference(StringDecryptor.DecodeString2(838501649));

				if (answer == 2)
					return (object) false;
				else if (answer == 1)
					return (object) true;

				ChunkReader.WriteDebugOrWarning(this, StringDecryptor.DecodeString2(838501650), 0, 51);

				text = new StringBuilder();
				SocketConnection.AppendLine(text, StringDecryptor.DecodeString3(1452862080), 408, 483);
				InteropHelpers.AppendFormatted(text, StringDecryptor.DecodeString2(838501651), choices, caption, message, 968, 967);

				if (FileWriteStream.ConfirmContinue(this, NetworkHelpers.ToText(text, 587, 550), StringDecryptor.DecryptText(226261392), 612, 577))
					return (object) true;
				else
					return (object) false;
			});
		}

		bool ErrorSink.ConfirmWrite(byte[] data, string path, bool overwrite)
		{
			return (bool) InvokeOnPipelineThread(delegate
			{
				int answer;
				StringBuilder text;

				// Same flow as ConfirmPrompt: store the data, honour overwrite or force, then the
				// preference, then ask.
				SetScopedVariable(StringDecryptor.Decode(1153487785), ResolveTarget(data));

				if (overwrite || ShouldForce())
					return (object) true;

				answer = GetAnswerPreference(StringDecryptor.DecodeString2(838501652));

				if (answer == 2)
					return (object) false;
				else if (answer == 1)
					return (object) true;

				ChunkReader.WriteDebugOrWarning(this, StringDecryptor.DecodeString(1698793339), 0, 51);

				text = new StringBuilder();
				SocketConnection.AppendLine(text, StringDecryptor.Decode(1153487798), 435, 456);
				ConnectionSettings.AppendFormatted(text, StringDecryptor.DecodeString(1698793338), path, 488, 475);

				if (FileWriteStream.ConfirmContinue(this, NetworkHelpers.ToText(text, 489, 388), StringDecryptor.DecryptString(1421193840), 122, 95))
					return (object) true;
				else
					return (object) false;
			});
		}

		string ErrorSink.ResolvePath(string path)
		{
			return ResolveFullPath(path);
		}

		string[] ErrorSink.ResolveFiles(string path)
		{
			return ResolveFiles(path);
		}

		object ErrorSink.GetProperties()
		{
			return DoGetProperties();
		}

		object ErrorSink.GetConnection()
		{
			return DoGetConnection();
		}

		bool ErrorSink.IsStopping()
		{
			return stopping;
		}

		WaitHandle ErrorSink.GetStopHandle()
		{
			return stopEvent;
		}

		protected virtual object DoGetConnection()
		{
			return null;
		}

		/// <summary>
		/// Returning true skips every confirmation in the two Confirm methods.
		/// </summary>
		protected virtual bool ShouldForce()
		{
			return true;
		}

		/// <summary>
		/// Yields 0 when the variable is missing, its text is empty, or the extracted value matches
		/// neither name; 1 or 2 when it matches the first or second.
		/// </summary>
		private int GetAnswerPreference(string name)
		{
			object value;
			string text, answer;
			int result;

			result = 0;

			if ((value = GetScopedVariable(name)) != null)
			{
				text = HostResolverBase.ConvertToString(value, 938, 939);

				if (!SspiHelper.IsEmpty(text, 50, 54))
				{
					answer = StringHelper.GetFileName(text, 368, 323);

					if ((answer != null))
					{
						if (CertificateHelper.MatchesName(answer, StringDecryptor.DecryptString2(2062723197), 968, 1017))
							result = 1;
						else if (CertificateHelper.MatchesName(answer, StringDecryptor.DecodeString(1698793341), 793, 808))
							result = 2;
					}
				}
			}

			return result;
		}

		private string ResolveFullPath(string path)
		{
			string result;

			// A null path is replaced by a fixed default before resolution.
			path = path == null ? StringDecryptor.DecodeString(1698793354) : path;
			// Rooted paths are returned unchanged; other non-empty paths are combined with the
			// current path, and normalized unless CheckHostName accepts them; an empty path
			// resolves to the current path itself.
			if (CodecException.IsRooted(path, 575, 561))
				result = path;
			else if (NetworkHelpers.CheckHostName(path))
				result = WildcardMatcher.CombinePath(GetCurrentPath(), path, 657, 755);
			else if (StringLengthHelper.GetLength(path, 725, 720) > 0)
				result = CipherFactory.NormalizePath(WildcardMatcher.CombinePath(GetCurrentPath(), path, 432, 466), 761, 725);
			else
				result = Path.GetFullPath(GetCurrentPath());
			return result;
		}

		private string[] ResolveFiles(string path)
		{
			string fullPath, pattern;

			fullPath = ResolveFullPath(path);
			// The last segment becomes the search pattern and the rest the directory passed to
			// Directory.GetFiles.
			pattern = StringHelper.GetFileName(fullPath, 1001, 989);
			fullPath = PathPair.GetDirectory(fullPath, 388, 474);

			return Directory.GetFiles(fullPath, pattern);
		}

		internal string GetCurrentPath()
		{
			return currentPath;
		}

		internal void AppendToLog(string fileName, string message)
		{
			byte[] data;
			string line;
			string[] parts;

			// Without a file name, logging is silently skipped.
			if (SspiHelper.IsEmpty(fileName, 78, 74))
				return;

			try
			{
				// Append mode writes at the end of the file and creates it if missing;
				// FileShare.None keeps other writers out while the line is written.
				using (FileStream stream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.None))
				{
					if (CryptProvider.CanWriteStream(stream, 1001, 1009))
					{
						// The line is built from five parts: two fixed strings around a timestamp
						// formatted with an invariant-culture provider, then the message and a
						// fixed suffix.
						parts = new string[] { StringDecryptor.DecryptString(1421193837), CompositeElement.CurrentTime(907, 931).ToString((IFormatProvider) Diagnostics.GetFormatProvider(CredentialItemProvider.GetInvariantCulture(587, 587), 547, 634)), StringDecryptor.DecryptString2(2062723123), message, StringDecryptor.DecodeString(1698793462) };
						line = ExceptionMessageBuilder.Join(parts, 460, 501);
						data = TextEncoder.GetBytes(ParsedDocument.GetEncoding(356, 289), line, 425, 465);

						SecurityInterop.WriteBytes(stream, data, 0, data.Length, 693, 698);
					}
				}
			}
			catch (Exception ex)
			{
				// A failure to log is reported as a non-terminating error instead of being thrown.
				AsHost().ReportError(ex);
			}
		}

		internal static byte[] ToBytes(int value, int key1, int key2)
		{
			// Returns the four bytes of value in machine byte order.
			return BitConverter.GetBytes(value);
		}
	}
}
