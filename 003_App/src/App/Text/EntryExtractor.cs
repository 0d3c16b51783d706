using nsoftware.Sys.Internal.Public;
using System;

namespace App.Text
{
    internal sealed class EntryExtractor : RecordStore, CertExporter
    {
        protected internal EntryExtractor() : base()
        {
        }

        public override void Initialize(int source, byte[] data, string name)
        {
            if (source == 11)
            {
                CryptBlockReader reader = new CryptBlockReader(BinaryCodec.ToText(data));
                if (!reader.Exists())
                {
                    throw (new CodecException(303, HelperElement.Concatenate(StringDecryptor.DecodeString(1698793445), reader.GetName(), StringDecryptor.DecodeString3(1452861999), 770, 777)));
                }
                ByteBuffer buffer = new ByteBuffer();
                byte[] chunk = new byte[65536];
                int read = 0;
                FileReadStream stream = null;
                try
                {
                    stream = new FileReadStream(reader);
                    while (((read = stream.Read(chunk)) > 0))
                    {
                        buffer.AppendRange(chunk, 0, read);
                    }
                    stream.Close();
                }
                catch (Exception)
                {
                    throw (new CodecException(305, HelperElement.Concatenate(StringDecryptor.DecodeString4(748154616), reader.GetName(), StringDecryptor.Decode(1153487845), 783, 772)));
                }
                data = buffer.ToArray();
            }
            this.LoadEntries(data);
        }

        private void LoadEntries(byte[] data)
        {
            RecordStage stage = new RecordStage();
            stage.Parse(data);
            if ((stage.buffer.inner is ObjectList))
            {
                ObjectList list = ((ObjectList)stage.buffer.inner);
                for (int index = 0; index < list.CountItems(); index++)
                {
                    PartInfo part = new PartInfo();
                    part.Descriptor = (Reader)list.GetElement(index);
                    ListHelper.Add(entries, part, 855, 895);
                }
            }
            else
            {
                throw (new CodecException(271, StringDecryptor.Decode(1153487842)));
            }
        }

        public override SessionSettings CreateMessageBytes(string name, byte[] keyBytes)
        {
            PartInfo match = null;
            for (int index = 0; index < entries.CountItems(); index++)
            {
                PartInfo entry = (PartInfo)entries.GetElement(index);
                string signature = this.GetSignature(entry.Descriptor);
                if (SSLSockFilter.TextMatches(name, StringDecryptor.DecryptString2(2062723308), 22, 93))
                {
                    match = entry;
                }
                else if (BinaryCodec.TextEquals(signature, name))
                {
                    match = entry;
                }
                else if (match == null && SMIMECryptProv.IndexOfText(StringHelper.Normalize(signature, 768, 819), StringHelper.Normalize(name, 1009, 962), 647, 654) > -1)
                {
                    match = entry;
                }
                if (BinaryCodec.SameBytesCheck(keyBytes, this.GetKeyBytes(entry.Descriptor)))
                {
                    match = entry;
                }
            }
            SessionSettings settings = new SessionSettings();
            if ((match == null))
            {
                throw (new CodecException(272, StringDecryptor.DecodeString3(1452862074)));
            }
            serverName = this.GetSignature(match.Descriptor);
            byte[] payload = this.GetKeyBytes(match.Descriptor);
            settings.SetPayload(payload);
            settings.SetSessionName(this.GetCreatedTime(match.Descriptor));
            settings.SetHost(this.GetExpiryTime(match.Descriptor));
            settings.SetOptions(this.BuildCookies(match.Descriptor));
            settings.SetToken(this.GetPath(match.Descriptor));
            settings.SetKey(match.Name);
            settings.SetSecret(this.GetSubject(match.Descriptor));
            settings.SetFlags(this.GetKeySize(match.Descriptor));
            settings.SetSalt(this.ToHex(match.Descriptor));
            settings.SetRegion(this.GetAlgorithm(match.Descriptor));
            settings.SetLabel(serverName);
            settings.SetNote(CertificateBuilder.ComputeDigest(StringDecryptor.DecryptText(226261294), payload));
            settings.SetOwner(CertificateBuilder.ComputeDigest(StringDecryptor.DecryptText(226261358), payload));
            settings.SetCookie(this.GetKeyKind(match.Descriptor));
            lastBuffer = settings.GetPayload();
            return settings;
        }
    }

    internal sealed class PartInfo
    {
        internal string Name = ComponentBase.NullMarker;
        internal Reader Descriptor = null;

        public PartInfo()
        {
        }

        internal static void ApplyBlockSize(System.Security.Cryptography.SymmetricAlgorithm algorithm, int blockSize, int first, int second)
        {
            algorithm.BlockSize = blockSize;
        }
    }
}
