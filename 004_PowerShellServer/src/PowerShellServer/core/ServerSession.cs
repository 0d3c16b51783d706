/*
 * Adds timed, interruptible waiting and an optional traffic transcript to the connection base.
 * WaitBriefly and WaitForTimeout both end in WaitMilliseconds, which holds SyncRoot, waits at most
 * 20 ms per call and throws any pending error before and after waiting. SetElapsed and
 * InterruptCore notify waiters on the same SyncRoot, so a waiting thread wakes early. The deadline
 * is StartTicks plus Counter times TimeoutMs, restarted through ResetTimeout or CheckTimeout.
 * OpenRecordFile must run before RecordOperation writes anything, and CloseRecordFile ends
 * recording.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace PowerShellServer.core
{
  /// <summary>
  /// Base class for synchronized sessions with timeouts and optional recording.
  /// </summary>
  internal class ServerSession : ConnectionBase
  {
    internal const int StateNone = 0;
    internal const int StateReady = 1;
    internal const int StateClosed = 2;

    protected internal TimeoutState CurrentState = null;
    /// <summary>
    /// Timeout count; WaitForTimeout multiplies it by TimeoutMs, and zero keeps StartTicks at 0,
    /// meaning no deadline.
    /// </summary>
    protected internal int Counter = 0;
    /// <summary>
    /// Zero means no timer is running; WaitForTimeout then waits 100 ms instead of computing a
    /// deadline.
    /// </summary>
    protected internal long StartTicks = 0L;
    /// <summary>
    /// When true, CheckTimeout leaves StartTicks alone, so the deadline counts from the last
    /// restart instead of sliding.
    /// </summary>
    protected internal bool AbsoluteTimeout = false;
    /// <summary>
    /// Only 1000 or 1 through the TimeoutInMilliseconds property, which reads back true only when
    /// the value is 1.
    /// </summary>
    protected internal int TimeoutMs = 1000;

    protected internal Thread MasterThread = null;

    // Stack of previous master threads
    private ObjectList waitingThreads = new ObjectList();

    /// <summary>
    /// When set, ResetTimeout makes the calling thread the master thread.
    /// </summary>
    protected internal bool SyncEventsFlag = false;

    private bool useMasterThread = true;

    // Whether GUI is available
    private bool guiAvailable = false;

    private bool useCustomEventQueue = true;

    // File for recording
    private string recordFile = ConnectionBase.EmptyText;

    // Stream used for recording
    private RecordWriter recordWriter = null;

    /// <summary>
    /// The base constructor has already set SyncRoot, which SetGuiAvailable locks; a
    /// ServerException from it is discarded so construction still succeeds.
    /// </summary>
    internal ServerSession(object syncRoot)
      : base(syncRoot)
    {
      try
      {
        SetGuiAvailable(defaultGuiAvailable);
      }
      catch (ServerException)
      {
      }
    }

    protected internal void SetUseMasterThread(bool value)
    {
      this.useMasterThread = value;
    }

    protected internal bool GetUseMasterThread()
    {
      return this.useMasterThread;
    }

    protected internal void SetSyncEvents(bool value)
    {
      this.SyncEventsFlag = value;
    }

    protected internal bool GetSyncEvents()
    {
      return this.SyncEventsFlag;
    }

    internal void AttachCurrentThread()
    {
      if (this.useMasterThread)
      {
        SetMasterThread(PlatformUtil.GetCurrentThread());
      }
    }

    internal Thread GetMasterThread()
    {
      return this.MasterThread;
    }

    internal void SetMasterThread(Thread thread)
    {
      // Pushing only on a change keeps repeated calls from one thread from growing the stack; the
      // previous value, even null, is saved.
      if (!(this.MasterThread == thread))
      {
        this.waitingThreads.Append(this.MasterThread);
        this.MasterThread = thread;
      }
    }

    internal void PopMasterThread()
    {
      // Restores the most recently saved thread: after setting A and then B, a pop returns A; an
      // empty stack yields null.
      if (this.waitingThreads.CountItems() > 0)
      {
        this.MasterThread = (Thread)this.waitingThreads.GetAt(this.waitingThreads.CountItems() - 1);
        this.waitingThreads.RemoveAtIndex(this.waitingThreads.CountItems() - 1);
      }
      else
      {
        this.MasterThread = null;
      }
    }

    /// <summary>Handles the session's configuration properties: AbsoluteTimeout, UseMasterThread,
    /// SynchronizeEvents, TimeoutInMilliseconds, GuiAvailable, RecordToFile and
    /// UseCustomAWTEventQueue; all others go to the base class.</summary>
    protected internal override string GetConfigProperty(AuthOptions entry)
    {
      // In each branch, when entry.b() is true the current value is returned as text; otherwise
      // the value from the entry is stored and an empty string is returned.
      if (entry.a("AbsoluteTimeout"))
      {
        if (entry.b())
        {
          return EmptyText + GetAbsoluteTimeout();
        }
        SetAbsoluteTimeout(entry.h());
      }
      else if (entry.a("UseMasterThread"))
      {
        if (entry.b())
        {
          return EmptyText + GetUseMasterThread();
        }
        SetUseMasterThread(entry.h());
      }
      else if (entry.a("SynchronizeEvents"))
      {
        if (entry.b())
        {
          return EmptyText + GetSyncEvents();
        }
        SetSyncEvents(entry.h());
      }
      else if (entry.a("TimeoutInMilliseconds"))
      {
        if (entry.b())
        {
          return EmptyText + (TimeoutMs == 1);
        }
        TimeoutMs = entry.h() ? 1 : 1000;
      }
      else if (entry.a("GuiAvailable"))
      {
        if (entry.b())
        {
          return EmptyText + GetGuiAvailable();
        }
        SetGuiAvailable(entry.h());
      }
      else if (entry.a("RecordToFile"))
      {
        if (entry.b())
        {
          return GetRecordFile();
        }
        SetRecordFile(entry.f());
      }
      else if (entry.a("UseCustomAWTEventQueue"))
      {
        if (entry.b())
        {
          return EmptyText + GetUseCustomEventQueue();
        }
        SetUseCustomEventQueue(entry.h());
      }
      else
      {
        // Unmatched names go to ConnectionBase, which throws for names it does not know either.
        return base.GetConfigProperty(entry);
      }
      return EmptyText;
    }

    public virtual void SetAbsoluteTimeout(bool value)
    {
      this.AbsoluteTimeout = value;
    }

    public virtual bool GetAbsoluteTimeout()
    {
      return this.AbsoluteTimeout;
    }

    public void SetRecordFile(string fileName)
    {
      this.recordFile = fileName;
    }

    public string GetRecordFile()
    {
      return this.recordFile;
    }

    public virtual void SetElapsed(int value)
    {
      // Notifying under SyncRoot lets a thread inside WaitMilliseconds wake and recompute its wait
      // with the new count.
      lock (this.SyncRoot)
      {
        this.Counter = value;
        PlatformUtil.NotifyAllWaiters(this.SyncRoot);
      }
    }

    public int GetElapsed()
    {
      return this.Counter;
    }

    public bool GetUseCustomEventQueue()
    {
      return this.useCustomEventQueue;
    }

    public void SetUseCustomEventQueue(bool value)
    {
      this.useCustomEventQueue = value;
    }

    internal void ResetTimeout()
    {
      lock (this.SyncRoot)
      {
        // The pending error is cleared after the restart, so an interrupt raised before this call
        // is discarded.
        if (this.SyncEventsFlag)
        {
          AttachCurrentThread();
        }
        RestartTimer();
        PendingError = null;
      }
    }

    internal virtual void RestartTimer()
    {
      // With Counter 0 StartTicks stays 0 and no deadline applies; otherwise the start comes from
      // ArrayCopier.a().
      StartTicks = (Counter == 0 ? 0 : ArrayCopier.a());
    }

    public virtual void Interrupt()
    {
      InterruptCore();
    }

    internal virtual void InterruptCore()
    {
      lock (this.SyncRoot)
      {
        // SetError keeps an earlier pending error if one exists; the notify wakes a waiter, which
        // then throws in ThrowPendingErrors.
        SetError(new ServerException(ConnectionBase.InterruptedCode, "Interrupted."));
        PlatformUtil.NotifyAllWaiters(this.SyncRoot);
      }
    }

    private object LoadHttpContext()
    {
      var version = Environment.Version;

      var typeName = $"System.Web.HttpContext, System.Web, Version={version.Major}.{version.Minor}.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
      var type = Type.GetType(typeName);
      if (type != null)
      {
        var currentProperty = type.GetProperty("Current");
        if (currentProperty != null)
        {
          return currentProperty.GetValue(null, null);
        }
      }
      return null;
    }

    private object GetHttpContext()
    {
      try
      {
        return LoadHttpContext();
      }
      catch
      {
        return null;
      }
    }

    public override void ReleaseResources(bool releasing)
    {
      // Dispose passes !Disposed, so only the first disposal interrupts waiters.
      if (!releasing || Disposed)
      {
        return;
      }
      InterruptCore();
    }

    public override void SetGuiAvailable(bool available)
    {
      lock (this.SyncRoot)
      {
        guiAvailable = available;
        if (available)
        {
          // A requested true is turned off when an HttpContext is current, so DoEvents is never
          // called for such sessions.
          guiAvailable = (GetHttpContext() == null);
        }
      }
    }

    public bool GetGuiAvailable()
    {
      return guiAvailable;
    }

    public virtual void CheckTimeout(int value)
    {
      // In relative mode each call restarts the timer and pushes the deadline forward; absolute
      // mode or a stopped timer keeps it.
      if (!(this.AbsoluteTimeout || (this.StartTicks == 0)))
      {
        RestartTimer();
      }
    }

    public void WaitBriefly()
    {
      WaitMilliseconds(50);
    }

    internal void WaitForTimeout()
    {
      // Example: Counter 5, TimeoutMs 1000, StartTicks T and ArrayCopier.a() now T+3000 give 2000;
      // past the deadline the value turns negative and WaitMilliseconds throws a timeout.
      int remaining = (StartTicks == 0 ? 100 : (int)(StartTicks + Counter * TimeoutMs - ArrayCopier.a()));
      WaitMilliseconds(remaining);
    }

    internal virtual void WaitMilliseconds(int milliseconds)
    {
      lock (this.SyncRoot)
      {
        // A negative wait means the deadline has passed; exactly 0 still checks errors and pumps
        // messages but does not block.
        if (!(milliseconds >= 0))
        {
          throw new ServerException(ConnectionBase.TimeoutCode, "Timeout.");
        }
        ThrowPendingErrors();
        if (guiAvailable && Application.MessageLoop)
        {
          Application.DoEvents();
        }
        if (!(milliseconds <= 0))
        {
          // Each call blocks at most 20 ms, so a request for 2000 returns after at most 20 ms and
          // callers must loop.
          PlatformUtil.WaitOnMonitor(this.SyncRoot, milliseconds > 20 ? 20 : milliseconds);
        }
        ThrowPendingErrors();
      }
    }

    internal void OpenRecordFile()
    {
      // Closing first keeps a reopen from leaving the old writer open; an empty file name leaves
      // recording off.
      CloseRecordFile();
      if (recordFile.Length > 0)
      {
        try
        {
          recordWriter = new RecordWriter(recordFile, true);
        }
        catch (IOException)
        {
          throw new ServerException(ConnectionBase.FileOpenErrorCode, "Error opening file to record.");
        }
      }
    }

    internal void CloseRecordFile()
    {
      if (recordWriter != null)
      {
        try
        {
          // Close errors are ignored and the writer is dropped either way.
          recordWriter.er();
        }
        catch (IOException)
        {
          // Ignored.
        }
        finally
        {
          recordWriter = null;
        }
      }
    }

    internal void RecordOutput(int kind, byte[] data)
    {
      RecordOutputRange(kind, data, 0, data.Length);
    }

    internal void RecordOutputRange(int kind, byte[] data, int offset, int length)
    {
      RecordOperation(kind, data, offset, length, "");
    }

    /// <summary>Writes data to the record file as an expect (0) or send (1) command.</summary>
    internal void RecordOperation(int kind, byte[] data, int offset, int length, string suffix)
    {
      // Nothing is written when recording is off, or when there is no data and no suffix.
      if (!(recordWriter == null || (length <= 0 && !(suffix.Length > 0))))
      {
        try
        {
          switch (kind)
          {

            // Kinds 0 and 1 become Expect-style expect and send lines; any other kind writes
            // nothing.
            case 0:
              recordWriter.ee(ByteUtilities.f("\r\nexpect -exact \""));
              WriteRecordedBytes(ByteUtilities.k(data, offset, length));
              WriteRecordedBytes(ByteUtilities.e(suffix));
              recordWriter.ee(ByteUtilities.f("\"\r\n"));
              break;

            case 1:
              recordWriter.ee(ByteUtilities.f("\r\nsend -nonewline \""));
              WriteRecordedBytes(ByteUtilities.k(data, offset, length));
              WriteRecordedBytes(ByteUtilities.e(suffix));
              recordWriter.ee(ByteUtilities.f("\"\r\n"));
              break;
          }
        }
        catch (IOException)
        {
          throw new ServerException(ConnectionBase.FileWriteErrorCode, "Error writing recorded data to file.");
        }
      }
    }

    /// <summary>Writes bytes to the record file, escaping special characters and writing
    /// non-printable bytes as octal escapes.</summary>
    internal void WriteRecordedBytes(byte[] data)
    {
      try
      {
        for (int index = 0; index < data.Length; index++)
        {
          char current = (char)data[index];
          // Printable covers space through 'z' plus CR and LF; any other byte, including those
          // above 127, becomes a backslash and three octal digits, such as \011 for a tab or \310
          // for 200.
          bool printable = current == '\n' || current == '\r' || (current >= ' ' && current <= 'z');
          if (!printable)
          {
            int value = data[index];
            string escaped = "\\" + (value >> 6 & 7) + (value >> 3 & 7) + (value & 7);
            recordWriter.ee(ByteUtilities.f(escaped));
          }
          else
          {
            // Backslash, dollar, double quote and square brackets get a leading backslash so they
            // stay literal inside the quoted command.
            bool special = current == '\\' || current == '$' || current == '"' || current == '{'
              || current == '}' || current == '[' || current == ']';
            if (special)
            {
              recordWriter.ee(ByteUtilities.f("\\"));
            }
            recordWriter.bj(current);
          }
        }
      }
      catch (IOException)
      {
        throw new ServerException(304, "Error writing recorded data to file.");
      }
    }

    private static bool defaultGuiAvailable = true;

    internal static string[] sessionLabels = new string[]{ "CLIENT", "SERVER", "INFO" };
  }
}
