using System.Text;

namespace PowerShellServer.core
{
    /// <summary>A BER OBJECT IDENTIFIER in dotted form</summary>
    internal class Asn1ObjectIdentifier : Asn1Element
    {
        internal string ObjectId = "";

        public Asn1ObjectIdentifier()
        {
            ExpectedTag = 6;
        }

        public override void WriteTo(BerStream output)
        {
            output.WriteOid(ObjectId, ExpectedTag);
        }

        protected internal override void FinishContent()
        {
            if (ContentLength == 0)
            {
                throw new ServerException(446, "Error decoding: empty object identifier.");
            }
            StringBuilder text = new StringBuilder();
            long value = 0;
            bool first = true;
            for (int i = 0; i < ContentLength; i++)
            {
                value = (value << 7) | (long)(Content[i] & 127);
                if ((Content[i] & 128) != 0)
                {
                    continue;
                }
                if (first)
                {
                    long top = value < 80 ? value / 40 : 2;
                    text.Append(top).Append('.').Append(value - top * 40);
                    first = false;
                }
                else
                {
                    text.Append('.').Append(value);
                }
                value = 0;
            }
            ObjectId = text.ToString();
        }
    }
}
