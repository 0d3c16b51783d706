using System;
using System.Collections;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace App.Text
{
    internal sealed class
    CertificateObjectBuilder :
    SafeRunnerBase,
    IProviderContext
    {
        private FileTransferClient
        client;
        private ConnectionSettings2
        settings;
        private ServerSession
        session;

        public override void
        SetErrorHandler(ErrorSink sink)
        {
            base.SetErrorHandler(sink);
            this.settings = (ConnectionSettings2)sink.GetProperties();
            this.session = (ServerSession)sink.GetConnection();
            
            return;
        }

        protected override void
        OnStart()
        {
            this.client = 
            session.Attach(errorHandler, this);

            this.session.Connect();

            return;
        }

        protected override void
        OnStop()
        {
            return;
        }

        protected override void
        OnFlush()
        {
            string c;

            c = this.settings.Command;
            if (this.errorHandler.ConfirmProcess(c))
            {
                this.client.ReadConfigProperty(StringDecryptor.GetText(1768585208));
                this.client.SetCipherList(c);
            }

            return;
        }

        protected override void
        OnCleanup()
        {
            if (session != null)
            {
                session.Reset();
            }

            return;
        }


        private System.Management.Automation.PSObject
        ToPSObject(
        string
        typeName,
        string
        value)
        {
            System.Management.Automation.PSObject c =
            BoolToSwitch.Q(this.ConvertValue(typeName, value), 565, 558);

            return c;
        }
        private object
        ConvertValue(
        string
        typeName,
        string
        value)
        {
            object e = null;
            System.TypeCode
            f = ValueElement.TypeCodeOf(
            nsoftware.Sys.Internal.Public.CertMgrLib.Q(typeName, 179, 182),
            989, 982);

            switch (f)
            {
                case System.TypeCode.UInt16:
                {
                    e = System.Xml.XmlConvert.ToUInt16(value);
                    break;
                }
                case System.TypeCode.UInt64:
                {
                    e = System.Xml.XmlConvert.ToUInt64(value);
                    break;
                }
                case System.TypeCode.DBNull:
                {
                    e = System.DBNull.Value;
                    break;
                }
                case System.TypeCode.Object:
                {
                    e = value;
                    break;
                }
                case System.TypeCode.Boolean:
                {
                    e = System.Xml.XmlConvert.ToBoolean(value);
                    break;
                }
                case System.TypeCode.SByte:
                {
                    e = System.Xml.XmlConvert.ToSByte(value);
                    break;
                }
                case System.TypeCode.UInt32:
                {
                    e = System.Xml.XmlConvert.ToUInt32(value);
                    break;
                }
                case System.TypeCode.Char:
                {
                    e = ListEnumerator.ParseChar(value, 299, 258);
                    break;
                }
                case System.TypeCode.Empty:
                {
                    e = value;
                    break;
                }
                case System.TypeCode.Byte:
                {
                    e = System.Xml.XmlConvert.ToByte(value);
                    break;
                }
                case System.TypeCode.Int16:
                {
                    e = System.Xml.XmlConvert.ToInt16(value);
                    break;
                }
                case System.TypeCode.Int32:
                {
                    e = System.Xml.XmlConvert.ToInt32(value);
                    break;
                }
                case System.TypeCode.Int64:
                {
                    e = System.Xml.XmlConvert.ToInt64(value);
                    break;
                }
                case System.TypeCode.String:
                {
                    e = value;
                    break;
                }
                case System.TypeCode.Single:
                {
                    e = System.Xml.XmlConvert.ToSingle(value);
                    break;
                }
                case System.TypeCode.Double:
                {
                    e = System.Xml.XmlConvert.ToDouble(value);
                    break;
                }
                case System.TypeCode.DateTime:
                {
                    e = System.Xml.XmlConvert.ToDateTime(
                    value,
                    System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
                    break;
                }
                case System.TypeCode.Decimal:
                {
                    e = System.Xml.XmlConvert.ToDecimal(value);
                    break;
                }
                default:
                {
                    e = value;
                    break;
                }
            }

            return e;
        }


        public void
        WriteRecord(
        int code,
        string
        message)
        {
            return;
        }
        public void
        WriteNamedValue(
        string
        name,
        int code,
        string
        value)
        {
            return;
        }
        public void
        WriteLabeledValue(
        int code,
        string
        label)
        {
            return;
        }
        public void
        WriteKeyValue(
        string typeName,
        string
        value)
        {
            App.Text.SessionStore
            c = this.client.IsHandshaking();
            System.Management.Automation.PSObject
            e;
            if (string.IsNullOrEmpty(value) == true)
            {
                e = new System.Management.Automation.PSObject();
                e.TypeNames.Add(typeName);
                System.Collections.Hashtable
                f = c.GetTable();
                foreach (
                string j in f.Keys)
                {
                    App.Text.SessionEntry
                    by = c.Find(j);
                    e.Properties.Add(
                    new System.Management.Automation.PSNoteProperty(
                    j, (by.IsActive()) ? 
                    null : 
                    this.ConvertValue(by.GetName(), by.GetValue())));
                }
            }
            else
            {
                e = this.ToPSObject(typeName, value);
            }
            errorHandler.WriteOutput((object)e);

            return;
        }

        public void WriteError(int code, string message)
        {
            if (this.errorHandler != null)
            {
                this.errorHandler.WriteMessage(
                MessageFormatter.J(
                StringDecryptor.GetText(1768585209),
                (object)code,
                message,
                692, 681));
            }
            return;
        }

        public void WriteMessage(string message)
        {
            if (this.errorHandler != null)
            {
                this.errorHandler.SetLocation(message);
            }
            return;
        }

        public void TryDecrypt(byte[] data, string host, string keyType, bool[] accept)
        {
            accept[0] = errorHandler.ConfirmWrite(data, host, accept[0]);

            return;
        }

        internal static string
        TrimPrefix(
        string text,
        int start,
        int key1,
        int key2)
        {
            return text.Substring(start);
        }

        internal static int
        GetMinKeySize(
        System.Security.Cryptography.KeySizes sizes,
        int key1,
        int key2)
        {
            return sizes.MinSize;
        }
    }
}
