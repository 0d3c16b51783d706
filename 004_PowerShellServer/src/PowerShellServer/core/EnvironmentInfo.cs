/*
 * Holds the CR, LF, space, tab and colon constants as chars, bytes, strings and byte arrays, plus
 * values read from the running environment. The static constructor fills the line separator, its
 * byte form and a runtime label the first time the type is used. The separator comes from
 * Environment.NewLine, so it can differ from the fixed CR LF pair in NewLineText and
 * CrLfByteArray.
 */
using System;
using System.Configuration;

namespace PowerShellServer.core
{
  /// <summary>
  /// Shared character, byte and string constants and environment details.
  /// </summary>
  internal class EnvironmentInfo
  {
    /// <summary>CR</summary>
    public const char CarriageReturnChar = '\r';

    /// <summary>LF</summary>
    public const char LineFeedChar = '\n';

    /// <summary>Space</summary>
    public const char SpaceChar = ' ';

    /// <summary>Tab</summary>
    public const char TabChar = '\t';

    /// <summary>Colon</summary>
    public const char ColonChar = ':';

    /// <summary>CR</summary>
    public const byte CrByte = 13;

    /// <summary>LF</summary>
    public const byte LfByte = 10;

    /// <summary>Space</summary>
    public const byte SpaceByte = 32;

    /// <summary>Tab</summary>
    public const byte TabByte = 9;

    /// <summary>Colon</summary>
    public const byte ColonByte = 58;

    public static byte[] EmptyByteArray = new byte[0];

    public static char[] EmptyCharArray = new char[0];

    public static string EmptyString = "";

    public static string CrString = "" + CarriageReturnChar;

    public static string LfString = "" + LineFeedChar;

    public static string ColonString = "" + ColonChar;

    public static string NewLineText = CrString + LfString;

    public static byte[] CrByteArray = new byte[] { CrByte};

    public static byte[] LfByteArray = new byte[] { LfByte};

    public static byte[] SpaceByteArray = new byte[] { SpaceByte};

    public static byte[] TabByteArray = new byte[] { TabByte};

    public static byte[] CrLfByteArray = new byte[] { CrByte, LfByte};

    public static byte[] CrLfCrLfByteArray = new byte[] { CrByte, LfByte, CrByte, LfByte};

    public static string BackslashText = "\\";

    /// <summary>The environment's line separator</summary>
    public static string LineSeparator;

    public static byte[] LineSeparatorBytes;

    public static string DotNetLabel;

    public static string GetNewLine()
    {
      return System.Environment.NewLine;
    }

    public static string GetDotNetLabel()
    {
      // Only the runtime's major version is used, so a runtime reporting version 4.0.30319 gives
      // "DN4".
      return "DN" + System.Environment.Version.Major;
    }

    public static string GetFrameworkName()
    {
      // Fixed text that does not read the runtime, unlike GetDotNetLabel.
      return ".NET 2.0";
    }

    public static int GetOsMajorVersion()
    {
      return System.Environment.OSVersion.Version.Major;
    }

    static EnvironmentInfo()
    {
      // LineSeparatorBytes is derived from LineSeparator, so the separator must be set first.
      LineSeparator = GetNewLine();
      LineSeparatorBytes = ByteUtilities.f(LineSeparator);
      DotNetLabel = GetDotNetLabel();

      // An exception from the configuration lookup is discarded, so it cannot fail the static
      // constructor and with it every later use of this type.
      try
      {
        ConfigurationSettings.GetConfig("");
      }
      catch (Exception)
      {
      }
    }
  }
}
