using System;
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;

namespace App.Text
{
    internal sealed class FrameCodec : Asn1Element
    {
        internal PrimaryCodec Primary = new PrimaryCodec();
        internal ValueElement Body = new ValueElement();
        internal IntegerElement Control = new IntegerElement();
        private bool controlChecked = false;

        public FrameCodec()
        {
            base.Tag = 48;
        }

        public override void Write(BerCodec output)
        {
            BerCodec buffer = new BerCodec();
            Primary.Write(buffer);
            Body.Write(buffer);
            if (Control.IsLengthKnown())
            {
                Control.Write(buffer);
            }
            buffer.SetMode(base.Tag);
            output.WriteBlock(buffer.ReadBlock());
        }

        protected internal override int ReadContent(byte[] data, int offset)
        {
            offset = Primary.ReadElement(data, offset);
            if (!Primary.Completed)
            {
                return offset;
            }
            offset = Body.ReadElement(data, offset);
            if (!Body.Completed)
            {
                return offset;
            }
            if (!controlChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                CheckControl(data, offset);
            }
            if (Control.IsLengthKnown())
            {
                offset = Control.ReadElement(data, offset);
            }
            return SkipEocMarker(data, offset);
        }

        private void CheckControl(byte[] data, int offset)
        {
            Control.SetLengthKnown(PeekByte(data, offset) == 2);
            controlChecked = true;
        }

        internal static PlatformID GetPlatformId(OperatingSystem system, int key1, int key2)
        {
            return system.Platform;
        }

        internal static byte[] GetPublicKeyBytes(X509Certificate certificate, int key1, int key2)
        {
            return certificate.GetPublicKey();
        }

        internal static bool SwitchToBool(SwitchParameter value, int key1, int key2)
        {
            return (bool)value;
        }
    }

    internal sealed class ClientRecordList : CompositeElement
    {
        public ClientRecordList()
        {
            base.Tag = 48;
        }

        public override void Write(BerCodec output)
        {
            BerCodec buffer = new BerCodec();
            for (int index = 0; index < elements.XX(); index++)
            {
                if (!(elements.JK(index) is RecordStage))
                {
                    throw new CodecException(222, StringDecryptor.GetText(1768585050));
                }
                ((RecordStage)elements.JK(index)).Write(buffer);
            }
            buffer.SetMode(base.Tag);
            output.WriteBlock(buffer.ReadBlock());
        }

        protected internal override Asn1Element CreateElement()
        {
            Asn1Element element = new RecordStage();
            return element;
        }
    }

    internal sealed class ServerRecordList : CompositeElement
    {
        public ServerRecordList()
        {
            base.Tag = 48;
        }

        public override void Write(BerCodec output)
        {
            BerCodec buffer = new BerCodec();
            for (int index = 0; index < elements.XX(); index++)
            {
                if (!(elements.JK(index) is SecureSession))
                {
                    throw new CodecException(222, StringDecryptor.GetText(1768585051));
                }
                ((SecureSession)elements.JK(index)).Write(buffer);
            }
            buffer.SetMode(base.Tag);
            output.WriteBlock(buffer.ReadBlock());
        }

        protected internal override Asn1Element CreateElement()
        {
            Asn1Element element = new SecureSession();
            return element;
        }

        internal static long ToTicks(ref DateTime value, int key1, int key2)
        {
            return value.Ticks;
        }
    }

    internal sealed class SecureSession : Asn1Element
    {
        internal HeaderRecord Header = new HeaderRecord();
        internal BufferSegment Payload = new BufferSegment(160);
        internal ExtensionList Footer = new ExtensionList();
        private bool footerChecked = false;

        public SecureSession()
        {
            base.Tag = 48;
        }

        public override void Write(BerCodec output)
        {
            BerCodec buffer = new BerCodec();
            Header.Write(buffer);
            Payload.Write(buffer);
            if (((Asn1Element)Footer).IsLengthKnown())
            {
                Footer.SetTag(49);
                Footer.Write(buffer);
            }
            buffer.SetMode(base.Tag);
            output.WriteBlock(buffer.ReadBlock());
        }

        protected internal override int ReadContent(byte[] data, int offset)
        {
            offset = Header.ReadElement(data, offset);
            if (!Header.Completed)
            {
                return offset;
            }
            if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(((ObjectIdentifierElement)Header).Oid, FieldNames.JJ, 603, 528))
            {
                offset = Payload.d(data, offset, new PayloadDecoder());
                if (!Header.Completed)
                {
                    return offset;
                }
            }
            else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(((ObjectIdentifierElement)Header).Oid, FieldNames.JX, 170, 225))
            {
                offset = Payload.d(data, offset, new LinkNode());
                if (!Header.Completed)
                {
                    return offset;
                }
            }
            else
            {
                throw new CodecException(224, FramedStage.Concat(StringDecryptor.DecryptString2(2062723274), ((ObjectIdentifierElement)Header).Oid, 328, 333));
            }
            if (!footerChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                CheckFooter(data, offset);
            }
            if (((Asn1Element)Footer).IsLengthKnown())
            {
                offset = Footer.ReadElement(data, offset);
            }
            return SkipEocMarker(data, offset);
        }

        private void CheckFooter(byte[] data, int offset)
        {
            if (PeekByte(data, offset) == 49)
            {
                Footer.SetLengthKnown(true);
            }
            else
            {
                Footer.SetLengthKnown(false);
            }
            footerChecked = true;
        }

        internal static int MaxOf(int first, int second, int key1, int key2)
        {
            return Math.Max(first, second);
        }
    }

    internal sealed class ExtensionList : CompositeElement
    {
        public ExtensionList()
        {
            base.Tag = 49;
        }

        public override void Write(BerCodec output)
        {
            BerCodec buffer = new BerCodec();
            for (int index = 0; index < elements.XX(); index++)
            {
                if (!(elements.JK(index) is ShortWriter))
                {
                    throw new CodecException(222, StringDecryptor.GetText(1768585124));
                }
                ((ShortWriter)elements.JK(index)).Write(buffer);
            }
            buffer.SetMode(base.Tag);
            output.WriteBlock(buffer.ReadBlock());
        }

        protected internal override Asn1Element CreateElement()
        {
            Asn1Element element = new ShortWriter();
            return element;
        }
    }
}
