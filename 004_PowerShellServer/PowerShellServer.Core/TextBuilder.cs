using System.Text;

namespace PowerShellServer.core
{
    /// <summary>
    /// The engine's string builder (003 TextBuilder with the 004 member names)
    /// </summary>
    public class TextBuilder
    {
        private StringBuilder builder;

        public TextBuilder() : this(2048)
        {
        }

        public TextBuilder(int capacity)
        {
            builder = new StringBuilder(capacity);
        }

        public TextBuilder(string text) : this()
        {
            builder.Append(text);
        }

        public int Length
        {
            get { return builder.Length; }
        }

        public TextBuilder AppendString(string value)
        {
            builder.Append(value);
            return this;
        }

        public TextBuilder AppendChar(char value)
        {
            builder.Append(value);
            return this;
        }

        /// <summary>Appends the byte as a decimal number</summary>
        public TextBuilder AppendByte(byte value)
        {
            builder.Append(value);
            return this;
        }

        public TextBuilder AppendBuilder(TextBuilder value)
        {
            builder.Append(value.ToText());
            return this;
        }

        public void Truncate(int length)
        {
            builder.Length = length;
        }

        public string ToText()
        {
            return builder.ToString();
        }
    }
}
