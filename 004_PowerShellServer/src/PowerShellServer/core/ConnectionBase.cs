using System;
using System.Configuration;

namespace PowerShellServer.core
{
  /// <summary>
  /// Base class holding shared constants, configuration properties, error state and the synchronization object.
  /// </summary>
  internal class ConnectionBase : IDisposable
  {
    public const int NoError = 0;

    public const int ErrorCode508 = 508;

    /// <summary> Timed out.</summary>
    public const int TimeoutCode = 201;

    public const int InvalidArgumentCode = 202;

    public const int ErrorCode285 = 285;

    /// <summary> Interrupted.</summary>
    public const int InterruptedCode = 301;

    /// <summary> Error opening the record file.</summary>
    public const int FileOpenErrorCode = 303;

    /// <summary> Error writing to the record file.</summary>
    public const int FileWriteErrorCode = 304;

    public const int ErrorCode305 = 305;

    public const int ErrorCode306 = 306;

    public const int ErrorCode699 = 699;

    public const int ErrorCode700 = 700;

    public const int ErrorCode702 = 702;

    public const int NotFound = -1;

    protected internal const int MaxBufferSize = 65536;

    /// <summary> CR.</summary>
    public const int CarriageReturn = 13;

    /// <summary> LF.</summary>
    public const int LineFeed = 10;

    public const int ModeOne = 1;

    public const int ModeTwo = 2;

    public const int ModeThree = 3;

    public const int LengthZero = 0;

    public const int LengthOne = 1;

    public const int LengthTwo = 2;

    public const int LengthThree = 3;

    public const int IndexZero = 0;

    public const int IndexOne = 1;

    public const int IndexTwo = 2;

    public const int IndexThree = 3;

    public const int Disabled = 0;

    /// <summary> True when running on the Mono runtime. </summary>
    protected static bool IsMono = false;

    public static byte[] EmptyBytes = new byte[0];

    public static char[] EmptyChars = new char[0];

    /// <summary>Constant representing the empty string. </summary>
    public static String EmptyText = "";

    public static String NewLineCr = "\r";

    public static String NewLineLf = "\n";

    /// <summary>
    /// Built from the two fields above. Static field initializers run in textual order, so moving
    /// this line above them would concatenate nulls and give an empty string.
    /// </summary>
    public static String NewLine = NewLineCr + NewLineLf;

    /// <summary>Constant representing the colon string. </summary>
    public static String ColonText = ":";

    public static byte[] CrBytes = new byte[1];

    public static byte[] LfBytes = new byte[1];

    public static byte[] CrLfBytes = new byte[2];

    public static byte[] CrLfCrLfBytes = new byte[4];

    public static String DefaultNewLine;

    public static byte[] NewLineBytes;

    /// <summary>Constant representing the Windows path component delimiter. </summary>
    public static string Backslash;

    /// <summary> Flag indicating whether to use platform-specific security APIs. </summary>
    public static bool UsePlatformSecurity = true;

    /// <summary> Flag indicating whether to use the FIPS-Compliant security APIs. </summary>
    public static bool UseFipsCompliant = false;

    /// <summary>Returns whether the Mono runtime was detected.</summary>
    public static bool IsMonoRuntime()
    {
      return IsMono;
    }

    static ConnectionBase()
    {
      // The static constructor runs after all field initializers, so the byte arrays already exist
      // with the right lengths and only need filling here.
      CrBytes[0] = ConnectionBase.CarriageReturn;
      LfBytes[0] = ConnectionBase.LineFeed;
      CrLfBytes[0] = ConnectionBase.CarriageReturn;
      CrLfBytes[1] = ConnectionBase.LineFeed;
      CrLfCrLfBytes[0] = ConnectionBase.CarriageReturn;
      CrLfCrLfBytes[1] = ConnectionBase.LineFeed;
      CrLfCrLfBytes[2] = ConnectionBase.CarriageReturn;
      CrLfCrLfBytes[3] = ConnectionBase.LineFeed;
      DefaultNewLine = NewLine;
      // Must follow the assignment of DefaultNewLine on the line above, which it converts to
      // bytes.
      NewLineBytes = ByteUtilities.f(DefaultNewLine);
      Backslash = "\\";
      try
      {
        // Any failure from this configuration read is swallowed, so it can never make type
        // initialization fail.
        ConfigurationSettings.GetConfig("");
      }
      catch (Exception)
      {
      }
      // On Mono the platform security flag is forced off, overriding its default of true.
      if (Type.GetType("Mono.Runtime") != null)
      {
        IsMono = true;
        UsePlatformSecurity = false;
      }
    }

    public bool IsLocked = false;

    /// <summary> The charset settings. </summary>
    protected internal MimeCharsetEncoder Settings = new MimeCharsetEncoder(false);

    /// <summary> The error retained for a later throw.</summary>
    protected internal ServerException PendingError = null;

    /// <summary> The error retained from a callback.</summary>
    protected internal ServerException CallbackError = null;

    /// <summary> True once the object has been disposed.</summary>
    protected internal bool Disposed = false;

    /// <summary> The synchronization object.</summary>
    protected internal object SyncRoot = null;

    /// <summary> Constructor.</summary>
    protected internal ConnectionBase(object syncRoot)
    {
      // The sync root is checked first, so a null argument throws before any charset state is set.
      // GetCodePageMode is virtual and runs here, before a derived constructor body has run.
      SetSyncRoot(syncRoot);
      SetMode(GetCodePageMode());
    }

    /// <summary>
    /// Provides access to the synchronization object.
    /// </summary>
    public object GetSyncRoot()
    {
      return this.SyncRoot;
    }

    /// <summary>
    /// Sets the synchronization object, which must be a non-null object.
    /// </summary>
    public void SetSyncRoot(object syncRoot)
    {
      if (syncRoot == null)
      {
        throw new ServerException(ConnectionBase.InvalidArgumentCode, "Synchronization object cannot be null.");
      }
      this.SyncRoot = syncRoot;
    }

    /// <summary>Returns the default charset mode for the current code page.</summary>
    protected internal virtual int GetCodePageMode()
    {
      // Code page 932 selects mode 1; every other code page selects mode 0.
      if (ByteUtilities.a().CodePage == 932)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    ~ConnectionBase()
    {
      // Exceptions are swallowed because an exception escaping a finalizer would terminate the
      // process.
      try
      {
        Dispose();
      }
      catch (Exception)
      {
      }
    }

    public void Dispose()
    {
      try
      {
        // ReleaseResources gets true only on the first Dispose. Disposed is set in the finally
        // even if release throws, so every later call passes false.
        ReleaseResources(!this.Disposed);
      }
      finally
      {
        this.Disposed = true;
      }
    }

    public virtual void ReleaseResources(bool releasing)
    {
    }

    public virtual void SetGuiAvailable(bool available)
    {
    }

    public virtual int GetMode()
    {
      return Settings.GetMode();
    }

    public virtual void SetMode(int mode)
    {
      Settings.SetMode(mode);
    }

    public virtual void SetCharset(string charset)
    {
      Settings.ParseContentType(charset);
    }

    public virtual string GetCharset()
    {
      return Settings.GetContentType();
    }

    /// <summary>
    /// Retains an exception for a later throw. A null argument clears the retained exception;
    /// otherwise only an empty slot is filled.
    /// </summary>
    public virtual void SetError(Exception error)
    {
      if (error == null)
      {
        PendingError = null;
      }
      else if (PendingError == null)
      {
        // The first error is kept and later ones are dropped until the slot is cleared. Other
        // exception types are wrapped in a ServerException.
        PendingError = ((error is ServerException) ? (ServerException)error : new ServerException(error));
      }
    }

    /// <summary> Gets the retained exception, if any.</summary>
    protected internal ServerException GetError()
    {
      return PendingError;
    }

    /// <summary> Throws the retained exception, then the retained callback exception, clearing each.</summary>
    protected internal void ThrowPendingErrors()
    {
      if (PendingError != null)
      {
        try
        {
          // The finally clears the slot before the exception propagates. A pending callback error
          // is therefore left for the next call rather than thrown now.
          throw PendingError;
        }
        finally
        {
          PendingError = null;
        }
      }
      if (CallbackError != null)
      {
        try
        {
          throw CallbackError;
        }
        finally
        {
          CallbackError = null;
        }
      }
    }

    public void SetCallbackError(ServerException error)
    {
      this.CallbackError = error;
    }

    /// <summary>
    /// Handles the standard configuration properties: UsePlatformSecurityAPI, UseFIPSCompliantAPI,
    /// CryptoProvider, charset, encoding and charsetmode.
    /// </summary>
    protected internal virtual string GetConfigProperty(AuthOptions entry)
    {
      // In each branch, when entry.b() is true the current value is returned as text. Otherwise
      // the value is applied and an empty string is returned.
      if (entry.a("UsePlatformSecurityAPI"))
      {
        if (entry.b())
        {
          // Concatenating a bool gives "True" or "False", not the "1" or "0" that BoolToText
          // produces.
          return EmptyText + UsePlatformSecurity;
        }
        UsePlatformSecurity = entry.h();
      }
      else if (entry.a("UseFIPSCompliantAPI"))
      {
        if (entry.b())
        {
          return EmptyText + UseFipsCompliant;
        }
        UseFipsCompliant = entry.h();
        // The flag is also handed to CryptoConfig, so both stay in step.
        CryptoConfig.b(UseFipsCompliant);
      }
      else if (entry.a("CryptoProvider"))
      {
        if (entry.b())
        {
          return CryptoConfig.a().ct();
        }
        CryptoConfig.a(entry.c());
      }
      else if (entry.a("charset") || entry.a("encoding"))
      {
        if (entry.b())
        {
          return GetCharset();
        }
        SetCharset(entry.f());
      }
      else if (entry.a("charsetmode"))
      {
        if (entry.b())
        {
          return EmptyText + GetMode();
        }
        SetMode(entry.g());
      }
      else
      {
        // Unrecognised names fail with code 202.
        throw new ServerException(ConnectionBase.InvalidArgumentCode, "Unknown config property name \"" + entry.a() + "\".");
      }
      return EmptyText;
    }

    public string ReadConfigProperty(string property)
    {
      return GetConfigProperty(new AuthOptions(property));
    }

    /// <summary>
    /// Reports the error's code and text, or 0 and "OK" when there is no error.
    /// </summary>
    public void RaiseError(ServerException error)
    {
      if (error != null)
      {
        Report(error.ErrorCode(), error.GetMessageText());
      }
      else
      {
        Report(0, "OK");
      }
    }

    /// <summary>Reports the specified status code and text. </summary>
    public virtual void Report(int code, string text)
    {
    }

    public int GetLength(string text)
    {
      return text.Length;
    }

    public virtual int CompareStrings(string first, string second)
    {
      // string.CompareTo compares using the current culture. A null first argument throws.
      return (first).CompareTo(second);
    }

    /// <summary>Performs an ignore-case comparison on two strings.</summary>
    public virtual int CompareStringsIgnoreCase(string first, string second)
    {
      // ToLower uses the current culture, so the result can vary with the thread's culture.
      return (first.ToLower()).CompareTo(second.ToLower());
    }

    /// <summary>Compares at most the given number of leading characters of two strings.</summary>
    public virtual int CompareStringsPrefix(string first, string second, int count)
    {
      // Each length is capped at count. For "abcdef" and a count of 3 the length is 3. With a
      // count of 10 it stays 6.
      int firstLength = Math.Min(first.Length, count);
      int secondLength = Math.Min(second.Length, count);
      return ((ByteUtilities.a(first, 0, firstLength)).CompareTo(ByteUtilities.a(second, 0, secondLength)));
    }

    /// <summary>Parses the leading digits of a string, skipping a sign; returns 0 on failure.</summary>
    public int ParseInt(string text)
    {
      if (text == null || text.Length == 0)
      {
        return 0;
      }
      // The sign is only skipped, not applied: parsing starts after it. For "-42abc", start is 1
      // and end is 3.
      int start = 0;
      if (text[0] == '-' || text[0] == '+')
      {
        start++;
      }
      int end = start;
      while (end < text.Length && text[end] >= '0' && text[end] <= '9')
      {
        end++;
      }
      try
      {
        return int.Parse(ByteUtilities.a(text, start, end));
      }
      catch (Exception)
      {
        return 0;
      }
    }

    public int ParseNumber(string text)
    {
      return ParseInt(text);
    }

    public static String BoolToText(bool value)
    {
      return value ? "1" : "0";
    }

    public static string IntToText(int value)
    {
      return String.Concat("", value);
    }

    public static string StringToText(string value)
    {
      return value;
    }
  }
}
