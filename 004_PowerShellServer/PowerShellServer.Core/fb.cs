namespace PowerShellServer.core
{
    /// <summary>One PEM block of a key-file store: its label (a) and the block (b)</summary>
    internal class fb
    {
        internal string a;

        internal byte[] b;

        internal fb(string label, byte[] block)
        {
            a = label;
            b = block;
        }
    }
}
