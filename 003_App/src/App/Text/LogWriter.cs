/*
 * Writes escaped entries to the file at logPath and paces retries with short waits on the shared
 * Source lock. FormatTemplate lets a command parser read or set one setting per matched path, and
 * passes any other path to the base class. Timing runs in steps: ResetDeadline stamps a start time
 * when Retries is nonzero, ScheduleDelay turns Retries times RetryDelay into the time left, and
 * Pause waits on Source in slices of at most 20 ms. SetRetries and RestartCore pulse Source to
 * wake those waiters early. OpenWriter must run before WriteEntry or WriteBytes write anything.
 */
namespace App.Text
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Threading;


	internal class LogWriter : ComponentBase
	{
		protected internal FileSizeProbe SizeProbe = null;
		protected internal int Retries = 0;
		/// <summary>
		/// Millisecond stamp set by ResetDeadline, or 0 when no deadline is running; ScheduleDelay
		/// and CheckDeadline both read 0 as no deadline.
		/// </summary>
		protected internal long DeadlineTicks = 0;
		protected internal bool Verbose = false;
		protected internal int RetryDelay = 1000;
		protected internal Thread Worker = null;
		/// <summary>
		/// Saved earlier workers: SetWorker pushes the old Worker, which may be null, and PopWorker
		/// restores them last in, first out.
		/// </summary>
		private ObjectList workerStack = new ObjectList();
		protected internal bool Suspended = false;
		private bool running = true;
		private bool interactive = false;
		private bool autoFlush = true;
		private string logPath = ComponentBase.NullMarker;
		private FileWriteStream writer = null;


		/// <summary>
		/// Applies the static DefaultInteractive through OnDisposing; a CodecException thrown there
		/// is swallowed, so construction still completes.
		/// </summary>
		internal LogWriter(object source): base(source)
		{
			try
			{
				OnDisposing(DefaultInteractive);
			}
			catch (CodecException)
			{
			}
		}


		protected internal void SetRunning(bool value)
		{
			this.running = value;
		}

		protected internal bool GetEncodingKind()
		{
			bool result = this.running;
			return result;
		}

		protected internal void SetSuspended(bool value)
		{
			this.Suspended = value;
		}

		protected internal bool IsSuspended()
		{
			bool result = this.Suspended;
			return result;
		}

		internal void EnsureWorker()
		{
			if (running)
			{
				SetWorker(HashtableAccessor.CurrentThread());
			}
		}

		internal void SetWorker(Thread thread)
		{
			// Pushing only on a change keeps repeated calls from the same thread from growing the
			// stack.
			if (Worker != thread)
			{
				workerStack.AppendItem(Worker);
				Worker = thread;
			}
		}

		internal void PopWorker()
		{
			// Restores the most recently replaced worker; with nothing saved, the worker is
			// cleared.
			if (workerStack.CountItems() > 0)
			{
				Worker = (Thread)workerStack.GetAt(workerStack.CountItems() - 1);
				workerStack.RemoveAtIndex(workerStack.CountItems() - 1);
			}
			else
			{
				Worker = null;
			}
		}

		protected internal override string FormatTemplate(CommandLineParser parser)
		{
			string result = null;
			// Each branch follows one pattern: with no arguments it reports the current value,
			// otherwise it sets the value from parser.CheckExecutable and returns the empty
			// marker.
			if (parser.MatchesPath(StringDecryptor.DecodeString(1698793391)))
			{
				if (parser.HasNoArguments())
				{
					result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, GetFlags(), 260, 281);
				}
				else
				{
					SetVerbose(parser.CheckExecutable());
					result = ComponentBase.NullMarker;
				}
			}
			else if (parser.MatchesPath(StringDecryptor.DecryptString(1421193976)))
			{
				if (parser.HasNoArguments())
				{
					result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, GetEncodingKind(), 1015, 1002);
				}
				else
				{
					SetRunning(parser.CheckExecutable());
					result = ComponentBase.NullMarker;
				}
			}
			else if (parser.MatchesPath(StringDecryptor.Decode(1153487649)))
			{
				if (parser.HasNoArguments())
				{
					result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, IsSuspended(), 812, 817);
				}
				else
				{
					SetSuspended(parser.CheckExecutable());
					result = ComponentBase.NullMarker;
				}
			}
			else if (parser.MatchesPath(StringDecryptor.DecodeString4(748154568)))
			{
				if (parser.HasNoArguments())
				{
					result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (RetryDelay == 1), 741, 760);
				}
				else
				{
					// True selects a 1 ms retry step and false the 1000 ms default; with Retries
					// at 3 this shrinks the ScheduleDelay window from 3000 ms to 3 ms.
					RetryDelay = parser.CheckExecutable() ? 1 : 1000;
					result = ComponentBase.NullMarker;
				}
			}
			else if (parser.MatchesPath(StringDecryptor.Decode(1153487662)))
			{
				if (parser.HasNoArguments())
				{
					result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, IsOpen(), 326, 347);
				}
				else
				{
					OnDisposing(parser.CheckExecutable());
					result = ComponentBase.NullMarker;
				}
			}
			else if (parser.MatchesPath(StringDecryptor.DecodeString4(748154569)))
			{
				if (parser.HasNoArguments())
				{
					result = GetText();
				}
				else
				{
					SetLogPath(parser.GetArgumentString());
					result = ComponentBase.NullMarker;
				}
			}
			else if (parser.MatchesPath(StringDecryptor.DecryptString3(1537393810)))
			{
				if (parser.HasNoArguments())
				{
					result = EnvironmentProbe.JoinValues(StringDecryptor.DecodeString4(748154502), ThrowPending(), 673, 700);
				}
				else
				{
					SetAutoFlush(parser.CheckExecutable());
					result = ComponentBase.NullMarker;
				}
			}
			else
			{
				result = base.FormatTemplate(parser);
			}
			return result;
		}

		public virtual void SetVerbose(bool value)
		{
			Verbose = value;
		}

		public virtual bool GetFlags()
		{
			bool result = Verbose;
			return result;
		}

		public void SetLogPath(string value)
		{
			logPath = value;
		}

		public string GetText()
		{
			string result = logPath;
			return result;
		}

		public virtual void SetRetries(int value)
		{
			// The update is made under the Source lock, and the pulse wakes threads blocked in
			// Pause early.
			lock (Source)
			{
				Retries = value;
				HashtableAccessor.PulseAll(Source);
			}
		}

		public bool ThrowPending()
		{
			bool result = autoFlush;
			return result;
		}

		public void SetAutoFlush(bool value)
		{
			autoFlush = value;
		}

		internal void Drain()
		{
			// Under the lock, a suspended instance first claims the calling thread, then the
			// deadline restarts and LastError is cleared.
			lock (Source)
			{
				if (Suspended)
				{
					EnsureWorker();
				}
				ResetDeadline();
				LastError = null;
			}
		}

		internal virtual void ResetDeadline()
		{
			// With no retries there is no deadline (0); otherwise the current time from
			// ArrayCopier.CurrentMillis marks the start of the retry window.
			DeadlineTicks = (Retries == 0) ? 0 : ArrayCopier.CurrentMillis();
		}

		public virtual void Restart()
		{
			RestartCore();
		}

		internal virtual void RestartCore()
		{
			lock (Source)
			{
				// Records an exception and pulses Source, so threads waiting in Pause wake and
				// reach base.ThrowPending.
				SetException(new CodecException(301, StringDecryptor.DecodeString3(1452862008)));
				HashtableAccessor.PulseAll(Source);
			}
		}


		private object QueryRuntimeProperty()
		{
			// Builds a type name from two parts of the framework version, looks that type up and
			// reads a static property from it; a missing type or property yields null.
			Version version = CertStore.GetFrameworkVersion(190, 246);
			string typeName = CodecException.Concat(new object[] {StringDecryptor.Decode(1153487663), RecordSession.GetVersionPart(version, 715, 678), StringDecryptor.GetText(1768585017), RecordSession.GetVersionPart(version, 665, 759), StringDecryptor.DecryptString2(2062723322)}, 499, 461);
			Type type = nsoftware.Sys.Internal.Public.CertMgrLib.FindType(typeName, 980, 977);
			object result = null;
			if (type != null)
			{
				PropertyInfo property = TypeReflector.GetProperty(type, StringDecryptor.DecryptString(1421193979), 423, 494);
				if (property != null)
				{
					result = property.GetValue(null, null);
				}
			}
			return result;
		}

		private object TryQueryRuntimeProperty()
		{
			try
			{
				return QueryRuntimeProperty();
			}
			catch
			{
				return null;
			}
		}

		public override void DisposeResources(bool disposing)
		{
			if (disposing && !Disposed)
			{
				RestartCore();
			}
		}

		public override void OnDisposing(bool value)
		{
			lock (Source)
			{
				interactive = value;
				// A request for true keeps the flag only when the runtime property cannot be read;
				// if the lookup returns a value, interactive becomes false.
				if (value)
				{
					interactive = (TryQueryRuntimeProperty() == null);
				}
			}
		}

		public bool IsOpen()
		{
			bool result = interactive;
			return result;
		}

		public virtual void CheckDeadline(int value)
		{
			if (!Verbose && DeadlineTicks != 0)
			{
				ResetDeadline();
			}
		}

		internal void ScheduleDelay()
		{
			// No deadline gives a fixed 100 ms; otherwise it is the rest of the window, e.g.
			// DeadlineTicks 10000, Retries 3, RetryDelay 1000 and now 11500 give 10000 + 3000 -
			// 11500 = 1500 ms, and a passed window gives a negative value.
			int delay = (DeadlineTicks == 0) ? 100 : (int)(DeadlineTicks + Retries * RetryDelay - ArrayCopier.CurrentMillis());
			Pause(delay);
		}

		internal virtual void Pause(int delay)
		{
			lock (Source)
			{
				// A negative delay, as ScheduleDelay yields once the window has passed, throws
				// CodecException 201 before any waiting.
				if (delay < 0)
				{
					throw new CodecException(201, StringDecryptor.DecodeString(1698793390));
				}
				base.ThrowPending();
				if (interactive)
				{
					if (FeatureFlags.IsEnabled(436, 428))
					{
						Diagnostics.Pump(512, 601);
					}
				}
				if (delay > 0)
				{
					// Each call waits at most 20 ms, so a 1500 ms delay needs repeated calls; a
					// pulse on Source ends the wait sooner.
					HashtableAccessor.Wait(Source, (delay > 20) ? 20 : delay);
				}
				base.ThrowPending();
			}
		}

		internal void OpenWriter()
		{
			// Closes any open writer first, so calling this again switches to the current logPath;
			// an empty path leaves no writer.
			CloseWriter();
			if (StringLengthHelper.GetLength(logPath, 777, 780) > 0)
			{
				try
				{
					writer = new FileWriteStream(logPath, true);
				}
				catch (IOException)
				{
					throw new CodecException(303, StringDecryptor.DecodeString4(748154570));
				}
			}
		}

		internal void CloseWriter()
		{
			if (writer != null)
			{
				try
				{
					writer.Close();
				}
				catch (IOException)
				{
				}
				finally
				{
					// Cleared in finally, so even a failed close leaves no writer behind and a
					// later OpenWriter starts fresh.
					writer = null;
				}
			}
		}

		internal void WriteBytes(int kind, byte[] buffer, int offset, int count)
		{
			WriteEntry(kind, buffer, offset, count, StringDecryptor.DecodeString4(748154502));
		}

		internal void WriteEntry(int kind, byte[] buffer, int offset, int count, string text)
		{
			// Nothing is written without an open writer, or when the byte count is zero and the
			// text is also empty.
			if (writer != null && (count > 0 || StringLengthHelper.GetLength(text, 460, 457) > 0))
			{
				try
				{
					// Kinds 0 and 1 differ only in their opening and closing markers; any other
					// kind writes nothing.
					switch (kind)
					{
						case 0:
							writer.Write(BinaryCodec.EncodeUtf8(StringDecryptor.DecodeString3(1452862009)));
							WriteEscaped(BinaryCodec.Slice(buffer, offset, count));
							WriteEscaped(BinaryCodec.ReadKeyBytes(text));
							writer.Write(BinaryCodec.EncodeUtf8(StringDecryptor.DecodeString2(838501864)));
							break;

						case 1:
							writer.Write(BinaryCodec.EncodeUtf8(StringDecryptor.Decode(1153487660)));
							WriteEscaped(BinaryCodec.Slice(buffer, offset, count));
							WriteEscaped(BinaryCodec.ReadKeyBytes(text));
							writer.Write(BinaryCodec.EncodeUtf8(StringDecryptor.DecodeString(1698793425)));
							break;
					}
				}
				catch (IOException)
				{
					throw new CodecException(304, StringDecryptor.Decode(1153487661));
				}
			}
		}

		internal void WriteEscaped(byte[] data)
		{
			try
			{
				for (int i = 0; i < data.Length; i++)
				{
					char ch = (char)data[i];
					// CR, LF and bytes from space through 'z' are written as characters; all other
					// bytes, including those above 'z', take the octal branch.
					if (ch == '\n' || ch == '\r' || (ch >= ' ' && ch <= 'z'))
					{
						if (ch == '\\' || ch == '$' || ch == '"' || ch == '{' || ch == '}' || ch == '[' || ch == ']')
						{
							writer.Write(BinaryCodec.EncodeUtf8(StringDecryptor.DecodeString4(748154571)));
						}
						writer.Write(ch);
					}
					else
					{
						int value = data[i];
						// Writes the escape prefix plus three octal digits; byte 200 gives
						// 200>>6&7 = 3, 200>>3&7 = 1 and 200&7 = 0, so 310.
						string octal = CodecException.Concat(new object[] {StringDecryptor.DecodeString4(748154571), value >> 6 & 7, value >> 3 & 7, value & 7}, 420, 410);
						writer.Write(BinaryCodec.EncodeUtf8(octal));
					}
				}
			}
			catch (IOException)
			{
				throw new CodecException(304, StringDecryptor.DecryptString(1421193978));
			}
		}

		private static bool DefaultInteractive = true;
		internal static string[] Labels = {StringDecryptor.Decode(1153487658), StringDecryptor.DecryptString2(2062723321), StringDecryptor.DecryptText(226261279)};
	}
}
