namespace PowerShellServer.core
{
  /// <summary>
  /// A name paired with a byte buffer.
  /// </summary>
  internal class NamedBuffer : CloneableBase
  {
    private string name = "";
    private byte[] content = new byte[0];

    public NamedBuffer(string name, byte[] content)
    {
      this.name = name;
      // The constructor stores the array reference as given, while SetContent passes its argument
      // through ByteUtilities.n first.
      this.content = content;
    }

    /// <summary>Returns the name</summary>
    public string GetFrameworkName()
    {
      // This instance method shares its name with the static EnvironmentInfo.GetFrameworkName,
      // which it hides.
      return name;
    }

    /// <summary>Returns the content</summary>
    public byte[] GetOsMajorVersion()
    {
      return content;
    }

    /// <summary>Sets the content</summary>
    public void SetContent(byte[] content)
    {
      this.content = ByteUtilities.n(content);
    }

    public override object Clone()
    {
      // Shallow: the clone shares the same content array.
      return MemberwiseClone();
    }
  }
}
