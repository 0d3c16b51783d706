using System;
using System.Collections;
using System.Net;
using System.Security.Cryptography;
using CipherSuite = PowerShellServer.core.CipherSuite;

namespace App.Text
{
    internal sealed class SshSession : ISocketHandler
    {
        private bool isClient = true;
        private object sendLock = new object();
        private object receiveLock = new object();
        private byte[] pendingInput = null;
        private TlsSecurityParameters currentParameters = null;
        private TlsSecurityParameters pendingParameters = null;
        private int state = 0;
        private PacketBuffer handshakeMessages = null;
        private bool strictMode = false;
        private CryptoSession hostKeyStore = null;
        private CacheItem cachedSession = null;
        private bool allowRekey = true;
        private bool closed = false;
        private bool sessionResumed = false;
        private CacheStore sessionCache = null;
        private int optionFlags = 65535;
        private string userName = null;
        private PacketBuffer batchBuffer = null;
        private string cipherSuites = StringDecryptor.DecryptString(1421193917);
        private byte[] bufferedData = null;
        private byte[] partialHandshake = null;
        private int flags = 0;
        private ISocketSink transport = null;
        private IConnectionListener listener = null;

        public SshSession(bool isClient, int flags)
        {
            this.isClient = isClient;
            this.flags = flags;
        }

        public void SetHostKeyStore(CryptoSession store)
        {
            hostKeyStore = store;
        }

        public void SetStrictMode(bool value)
        {
            strictMode = value;
        }

        public object GetAuthContext()
        {
            return cachedSession;
        }

        public void SetAuthContext(object context)
        {
            if (context is CacheItem)
                cachedSession = (CacheItem)context;
        }

        public void SetEventSink(CacheStore cache)
        {
            sessionCache = cache;
        }

        public void SetOptionFlags(int value)
        {
            optionFlags = value;
        }

        public bool HasKeyExchangeFlag()
        {
            return (optionFlags & 48) != 0;
        }

        public bool HasCipherFlag()
        {
            return (optionFlags & 192) != 0;
        }

        public bool HasMacFlag()
        {
            return (optionFlags & 768) != 0;
        }

        public bool HasCompressionFlag()
        {
            return (optionFlags & 3072) != 0;
        }

        public void SetUserName(string value)
        {
            userName = value;
        }

        public void SetSessionId(string value)
        {
            if (value == null || value.Length == 0)
                value = StringDecryptor.DecryptString3(1537393718);
            cipherSuites = value.ToUpper();
        }

        public void SetAllowRekey(bool value)
        {
            allowRekey = value;
        }

        public bool IsClosed()
        {
            return closed;
        }

        public void SetClosed(bool value)
        {
            closed = value;
        }

        public bool IsConnected()
        {
            return state != 10 && state != 20;
        }

        public void AttachTransport(ISocketSink sink)
        {
            transport = sink;
            try
            {
                currentParameters = pendingParameters = null;
                if (isClient)
                    StartClientHandshake();
                else
                    state = 2;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                throw new CodecException(ex);
            }
        }

        public void Disconnect()
        {
            if (state == 20)
            {
                transport = null;
                return;
            }
            try
            {
                SendAlert(1, 0);
            }
            catch (Exception)
            {
            }
        }

        public bool HasOutputBuffer()
        {
            return bufferedData != null;
        }

        public int ReadBuffered(byte[] buffer, int offset, int count)
        {
            count = Math.Min(buffer.Length - offset, count);
            count = Math.Min(bufferedData.Length, count);
            Array.Copy(bufferedData, 0, buffer, offset, count);
            if (count >= bufferedData.Length)
                bufferedData = null;
            else
                bufferedData = BinaryCodec.Slice(bufferedData, count, bufferedData.Length - count);
            return count;
        }

        public void SendData(byte[] data, int offset, int count)
        {
            if (count == 0)
                return;

            Exception error = null;
            PacketBuffer input;
            lock (receiveLock)
            {
                int pendingLength = pendingInput == null ? 0 : pendingInput.Length;
                input = new PacketBuffer(pendingLength + count);
                if (pendingLength > 0)
                    input.WriteAll(pendingInput);
                input.WriteData(data, offset, count);
            }

            try
            {
                ProcessInput(input);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                HandleError(error);
                if (error is CodecException)
                    throw (CodecException)error;
                throw new CodecException(error);
            }

            if (state == 20 && transport != null)
                transport.Release(true);
        }

        public void WriteWithRetry(byte[] data, int offset, int count, int mode)
        {
            lock (sendLock)
            {
                if (state == 20 && transport != null)
                {
                    transport.Send(data, offset, count, mode, count);
                    return;
                }

                while (IsConnected())
                    WaitForTransport();

                try
                {
                    WriteApplicationData(data, offset, count, mode);
                }
                catch (Exception ex)
                {
                    HandleError(ex);
                    if (ex is CodecException)
                        throw;
                    throw new CodecException(ex);
                }
            }
        }

        public void SetCallback(IConnectionListener callback)
        {
            listener = callback;
        }

        private void ReportWarning(int code, string message)
        {
            if (transport != null)
                transport.ReportError(new CodecException(code, message));

            if (listener != null)
            {
                PowerShellServer.core.ConnectionBase component = listener as PowerShellServer.core.ConnectionBase;
                if (component != null)
                    component.Report(code, message);
            }
        }

        private void HandleError(Exception ex)
        {
            CodecException error = ex is CodecException ? (CodecException)ex : new CodecException(ex);

            if (transport != null)
                transport.ReportError(error);

            if (listener != null)
            {
                PowerShellServer.core.ConnectionBase component = listener as PowerShellServer.core.ConnectionBase;
                if (component != null)
                    component.Report(error.GetCode(), ex.Message);
            }

            if (state != 10)
                NotifyHandshakeEnd(error);
        }

        private void Log(string message)
        {
            if (listener != null)
                listener.LogMessage(message);
        }

        private bool VerifyCertificate(byte[] chain, CryptoSession certificate, uint status, string reason)
        {
            if (listener == null)
                return status == RecordParser.ResultNone;

            bool[] accept = new bool[1];
            accept[0] = status == RecordParser.ResultNone;
            listener.ValidateCertificate(chain, certificate.GetHostName(), certificate.GetSecret(), reason, accept);
            return accept[0];
        }

        private void NotifyHandshakeEnd(CodecException error)
        {
            if (listener != null)
            {
                TlsConnection connection = listener as TlsConnection;
                if (connection != null)
                    connection.OnError(error);
            }

            if (transport != null)
                transport.HandshakeCompleted();
        }

        private void WaitForTransport()
        {
            if (listener != null)
                transport.ProcessEvents();
        }

        private void BeginBatch()
        {
            batchBuffer = new PacketBuffer(16384);
        }

        private void EndBatch()
        {
            PacketBuffer buffer = batchBuffer;
            batchBuffer = null;
            Transmit(buffer);
        }

        private void WriteApplicationData(byte[] data, int offset, int count, int mode)
        {
            int remaining = count;
            while (remaining > 0)
            {
                int chunk = Math.Min(16384, remaining);

                while (IsConnected())
                    WaitForTransport();

                SendRecord(23, currentParameters.ProtocolVersion, data, offset, chunk);

                if (mode == 2 && transport != null)
                    transport.DeliverData(BinaryCodec.Slice(data, offset, chunk));
                else if (mode == 3 && transport != null)
                    transport.DeliverData(null);

                offset += chunk;
                remaining -= chunk;
            }
        }

        private void SendRecord(byte type, short version, PacketBuffer body)
        {
            SendRecord(type, version, body.GetBuffer(), 0, body.GetLength());
        }

        private void SendRecord(byte type, short version, byte[] data, int offset, int length)
        {
            PacketBuffer record = CreateRecordHeader(type, version);
            record.WriteUInt16(length);
            record.WriteData(data, offset, length);

            if (currentParameters != null && currentParameters.HasPendingWriteState())
            {
                record.ResetPosition();
                EncryptRecord(record);
            }
            else
            {
                Transmit(record);
            }
        }

        private void SendHandshake(PacketBuffer message)
        {
            SetHandshakeLength(message);
            handshakeMessages.WriteAll(message.GetBuffer());
            SendRecord(22, pendingParameters.ProtocolVersion, message);
        }

        private void SetHandshakeLength(PacketBuffer message)
        {
            int length = message.GetLength() - 4;
            message.WriteInt24At(1, length);
        }

        private void EncryptRecord(PacketBuffer record)
        {
            byte contentType = record.ReadByte();
            short version = record.ReadInt16();
            int length = record.ReadInt16();
            PacketBuffer plain = new PacketBuffer();
            int blockSize = currentParameters.WriteCipher.Engine.GetIvLength();

            if (currentParameters.IsTls11OrLater())
            {
                byte[] iv = CryptoUtil.GenerateRandomBytes(blockSize);
                plain.WriteAll(iv);
            }

            byte[] data = record.ReadExactBytes(length);
            plain.WriteAll(data);
            long sequence = currentParameters.WriteCipher.NextCounter();
            AppendMac(data, plain, sequence, contentType);

            int size = plain.GetLength();
            int padding = blockSize - (size + 1) % blockSize;
            if (padding == blockSize)
                padding = 0;
            for (int i = 0; i < padding; i++)
                plain.WriteByteValue(padding);
            plain.WriteByteValue(padding);

            byte[] encrypted = currentParameters.WriteCipher.Engine.Encrypt(plain.ToArray());
            PacketBuffer output = CreateRecordHeader(contentType, version);
            output.WriteUInt16(encrypted.Length);
            output.WriteAll(encrypted);
            Transmit(output);
        }

        private void Transmit(PacketBuffer packet)
        {
            byte[] buffer = packet.GetBuffer();
            int length = packet.GetLength();

            if (batchBuffer != null)
                batchBuffer.WriteData(buffer, 0, length);
            else if (transport != null)
                transport.Send(buffer, 0, length, 1, length);
        }

        private PacketBuffer CreateRecordHeader(byte type, short version)
        {
            PacketBuffer header = new PacketBuffer();
            header.WriteByte(type);
            header.WriteInt16(version);
            return header;
        }

        private PacketBuffer CreateHandshakeMessage(byte type)
        {
            PacketBuffer message = new PacketBuffer();
            message.WriteByte(type);
            message.WriteInt24(0);
            return message;
        }

        private void ProcessRecord(PacketBuffer record)
        {
            PacketBuffer packet = record;

            if (state == 20)
            {
                Deliver(packet.GetBuffer(), 0, packet.GetLength());
                return;
            }

            if (currentParameters != null && currentParameters.HasPendingReadState())
                packet = DecryptRecord(packet);

            byte contentType = 0;
            short version = currentParameters != null
                ? currentParameters.ProtocolVersion
                : (pendingParameters != null ? pendingParameters.ProtocolVersion : SelectHighestVersion());
            int length = 0;

            if (partialHandshake != null)
            {
                byte[] joined = RecordParser.ConcatTwo(partialHandshake, packet.GetBytesFrom(5));
                packet = new PacketBuffer(joined);
                contentType = 22;
                length = joined.Length;
                partialHandshake = null;
            }
            else
            {
                contentType = packet.ReadByte();
                version = packet.ReadInt16();
                length = packet.ReadInt16();
            }

            switch (contentType)
            {
                case 20:
                    ProcessChangeCipherSpec();
                    break;
                case 21:
                    ProcessAlert(packet);
                    break;
                case 22:
                    ProcessHandshakeRecord(packet, length);
                    break;
                case 23:
                    ProcessApplicationData(packet, length);
                    break;
                default:
                    if (state != 2)
                        throw new CodecException(278, StringDecryptor.DecryptString2(2062723083));
                    ProcessSslV2Hello(record);
                    break;
            }
        }

        private void ProcessSslV2Hello(PacketBuffer record)
        {
            record.ResetPosition();
            int length = record.ReadInt16() & 32767;
            byte type = record.ReadByte();
            if (type != 1)
                throw new CodecException(278, StringDecryptor.DecryptString3(1537393724));

            handshakeMessages = new PacketBuffer();
            AppendHandshake(type, record, 2, length);
            ProcessSslV2ClientHello(record);
        }

        private void AppendHandshake(byte type, PacketBuffer packet, int offset, int length)
        {
            if (type != 0)
                handshakeMessages.WriteData(packet.GetBuffer(), offset, length);
        }

        private PacketBuffer DecryptRecord(PacketBuffer record)
        {
            PacketBuffer result = new PacketBuffer();
            byte contentType = record.ReadByte();
            result.WriteByte(contentType);
            short version = record.ReadInt16();
            result.WriteInt16(version);

            int length = record.ReadInt16();
            byte[] encrypted = record.ReadExactBytes(length);
            byte[] decrypted = currentParameters.ReadCipher.Engine.Decrypt(encrypted);
            int total = decrypted.Length;

            int padding = decrypted[total - 1];
            if (padding >= total)
            {
                SendAlert(2, 20);
                throw new CodecException(286, StringDecryptor.DecodeString2(838501752));
            }

            int start = 0;
            if (currentParameters.IsTls11OrLater())
                start += currentParameters.ReadCipher.Engine.GetIvLength();

            int macSize = currentParameters.ReadCipher.Engine.GetHashSize();
            int end = total - 1 - padding - macSize;
            long sequence = currentParameters.ReadCipher.NextCounter();
            byte[] mac = ComputeMac(currentParameters.ReadCipher, decrypted, start, end - start, sequence, contentType);

            if (currentParameters.IsTls10OrLater())
            {
                for (int i = total - 2; i > total - 1 - padding; i--)
                {
                    if (decrypted[i] != (byte)padding)
                    {
                        SendAlert(2, 20);
                        throw new CodecException(286, StringDecryptor.DecodeString3(1452862105));
                    }
                }
            }

            for (int i = 0; i < macSize; i++)
            {
                if (decrypted[end + i] != mac[i])
                {
                    SendAlert(2, 20);
                    throw new CodecException(286, StringDecryptor.DecodeString(1698793280));
                }
            }

            result.WriteUInt16(end - start);
            result.WriteData(decrypted, start, end - start);
            result.ResetPosition();
            return result;
        }

        private void SavePending(PacketBuffer input, int offset)
        {
            int remaining = input.GetLength() - offset;
            if (remaining == 0)
                pendingInput = null;
            else
                pendingInput = input.GetBytesFrom(offset);
        }

        private PacketBuffer ExtractRecord(PacketBuffer input, int offset)
        {
            int available = input.GetLength() - offset;
            if (available < 5)
            {
                SavePending(input, offset);
                return null;
            }

            byte contentType = input.PeekByte(offset);
            int length;
            if (RecordParser.IsSeparatorByte(contentType))
            {
                length = input.ReadInt16At(offset + 3);
                if (available < length + 5)
                {
                    SavePending(input, offset);
                    return null;
                }
                return new PacketBuffer(input.GetBuffer(), offset, length + 5);
            }

            if (isClient)
                throw new CodecException(276, StringDecryptor.DecryptText(226261478));

            length = input.ReadInt16At(0) & 32767;
            if (available < length + 2)
            {
                SavePending(input, offset);
                return null;
            }
            return new PacketBuffer(input.GetBuffer(), offset, length + 2);
        }

        private void ProcessInput(PacketBuffer input)
        {
            int offset = 0;
            bool more = true;
            while (more)
            {
                PacketBuffer record = ExtractRecord(input, offset);
                if (record == null || record.GetLength() == 0)
                {
                    more = false;
                }
                else
                {
                    offset += record.GetLength();
                    ProcessRecord(record);
                }
            }
        }

        private void ProcessApplicationData(PacketBuffer packet, int length)
        {
            if (transport == null)
                return;

            int consumed = 0;
            int position = packet.GetPosition();
            byte[] buffer = packet.GetBuffer();

            if (bufferedData != null)
            {
                consumed = Deliver(bufferedData, 0, bufferedData.Length);
                if (consumed < bufferedData.Length)
                {
                    PacketBuffer merged = new PacketBuffer(bufferedData.Length - consumed + length);
                    merged.WriteData(bufferedData, consumed, bufferedData.Length - consumed);
                    merged.WriteData(buffer, position, length);
                    bufferedData = merged.GetBuffer();
                    return;
                }
            }

            consumed = Deliver(buffer, position, length);
            if (consumed < length)
                bufferedData = BinaryCodec.Slice(buffer, position + consumed, length - consumed);
            else
                bufferedData = null;
        }

        private int Deliver(byte[] data, int offset, int count)
        {
            if (transport == null)
                return count;
            return transport.Read(data, offset, count);
        }

        private void FlushBuffered()
        {
            if (transport != null && bufferedData != null)
                Deliver(bufferedData, 0, bufferedData.Length);
        }

        private void ProcessAlert(PacketBuffer packet)
        {
            byte level = packet.ReadByte();
            byte description = packet.ReadByte();
            string name = RecordParser.LookupToken(description);

            if (description == 0)
            {
                FlushBuffered();
                Log(StringDecryptor.DecryptString3(1537393727));
                if (state != 20)
                {
                    try
                    {
                        SendAlert(1, 0);
                    }
                    catch (CodecException)
                    {
                    }
                }
                state = 20;
            }
            else if (level == 2)
            {
                HandleError(new CodecException(286, string.Concat(StringDecryptor.DecodeString2(838501753), name)));
            }
            else
            {
                Log(string.Concat(StringDecryptor.DecodeString(1698793283), name));
            }
        }

        private void ProcessChangeCipherSpec()
        {
            currentParameters.ReadCipher = pendingParameters.ReadCipher;
            currentParameters.ReadCipher.Reset();
            Log(StringDecryptor.DecodeString2(838501754));
            currentParameters.CopyFrom(pendingParameters);
            currentParameters.InitializeCipher();
        }

        private void ProcessHandshakeRecord(PacketBuffer packet, int length)
        {
            while (length > 0)
            {
                int position = packet.GetPosition();
                int bodyLength = packet.ReadInt24At(position + 1);
                int messageLength = bodyLength + 4;

                if (messageLength == length)
                {
                    ProcessHandshakeMessage(packet);
                    partialHandshake = null;
                    length -= messageLength;
                }
                else if (messageLength >= length)
                {
                    partialHandshake = packet.GetBytesFrom(position);
                    length = 0;
                }
                else
                {
                    PacketBuffer message = new PacketBuffer(packet.ReadExactBytes(messageLength));
                    ProcessHandshakeMessage(message);
                    partialHandshake = null;
                    length -= messageLength;
                }
            }
        }

        private void ProcessHandshakeMessage(PacketBuffer packet)
        {
            int position = packet.GetPosition();
            byte type = packet.ReadByte();
            int length = packet.ReadInt24();
            int total = length + 4;

            switch (type)
            {
                case 0:
                    ProcessHelloRequest(packet, length);
                    break;
                case 1:
                    handshakeMessages = new PacketBuffer();
                    AppendHandshake(type, packet, position, total);
                    ProcessClientHello(packet, length);
                    break;
                case 2:
                    AppendHandshake(type, packet, position, total);
                    ProcessServerHello(packet, length);
                    break;
                case 11:
                    AppendHandshake(type, packet, position, total);
                    ProcessCertificate(packet, length);
                    break;
                case 12:
                    AppendHandshake(type, packet, position, total);
                    ProcessServerKeyExchange(packet, length);
                    break;
                case 13:
                    AppendHandshake(type, packet, position, total);
                    ProcessCertificateRequest(packet, length);
                    break;
                case 14:
                    AppendHandshake(type, packet, position, total);
                    ProcessServerHelloDone(length);
                    break;
                case 15:
                    ProcessCertificateVerify(packet, length);
                    AppendHandshake(type, packet, position, total);
                    break;
                case 16:
                    AppendHandshake(type, packet, position, total);
                    ProcessClientKeyExchange(packet, length);
                    DeriveKeys(pendingParameters);
                    break;
                case 20:
                    ProcessFinished(packet, length);
                    AppendHandshake(type, packet, position, total);
                    bool finishOnly = isClient ? !sessionResumed : sessionResumed;
                    if (!finishOnly)
                    {
                        SendChangeCipherSpec();
                        SendFinished(pendingParameters);
                    }
                    CompleteHandshake();
                    break;
                default:
                    Log(string.Concat(StringDecryptor.DecodeString(1698793282), type));
                    break;
            }
        }

        private void ProcessHelloRequest(PacketBuffer packet, int length)
        {
            Log(StringDecryptor.DecodeString4(748154420));
            if (state == 10)
                SendClientHello();
        }

        private void ProcessClientHello(PacketBuffer packet, int length)
        {
            Log(StringDecryptor.Decode(1153487833));
            if (state != 10 && state != 2)
                RejectUnexpected(StringDecryptor.DecryptString(1421193743));

            pendingParameters = CreateSecurityParameters();
            short clientVersion = packet.ReadInt16();
            pendingParameters.CompressionMethod = clientVersion;
            clientVersion = NegotiateVersion(clientVersion);
            pendingParameters.ProtocolVersion = clientVersion;

            pendingParameters.MasterSecret = packet.ReadExactBytes(32);
            byte[] sessionId = packet.ReadExactBytes((int)packet.ReadByte());
            CacheItem cached = FindCachedSession(sessionId);
            if (cached == null)
                sessionId = NewRandom();

            int count = packet.ReadInt16() / 2;
            int[] suites = new int[count];
            for (int i = 0; i < count; i++)
                suites[i] = packet.ReadInt16();

            CipherSuite cipher = CipherSuite.SelectSuites(suites, KeyStoreCertificate.From(hostKeyStore), cipherSuites, strictMode);
            if (cipher == null)
            {
                SendAlert(2, 40);
                throw new CodecException(278, StringDecryptor.DecodeString2(838501755));
            }
            Log(string.Concat(StringDecryptor.DecryptString3(1537393726), cipher));

            byte[] compressions = packet.ReadExactBytes((int)packet.ReadByte());
            int compression = -1;
            for (int i = 0; i < compressions.Length; i++)
            {
                if (compressions[i] == 0)
                {
                    compression = compressions[i];
                    break;
                }
            }

            if (compression != 0)
            {
                SendAlert(2, 40);
                throw new CodecException(278, StringDecryptor.DecodeString3(1452862106));
            }

            pendingParameters.ClientRandom = sessionId;
            pendingParameters.ReadCipher.UseEngine(cipher);
            pendingParameters.ReadCipher.SetMode(compression);
            pendingParameters.WriteCipher.UseEngine(cipher.Clone());
            pendingParameters.WriteCipher.SetMode(compression);
            pendingParameters.InitializeCipher();

            RespondToClientHello(cached);
        }

        private void ProcessSslV2ClientHello(PacketBuffer packet)
        {
            Log(StringDecryptor.DecryptString(1421193742));
            short clientVersion = packet.ReadInt16();
            if (clientVersion < 768)
                throw new CodecException(278, StringDecryptor.DecodeString(1698793285));

            pendingParameters = CreateSecurityParameters();
            pendingParameters.CompressionMethod = clientVersion;
            clientVersion = NegotiateVersion(clientVersion);
            pendingParameters.ProtocolVersion = clientVersion;

            int count = packet.ReadInt16() / 3;
            int sessionIdLength = packet.ReadInt16();
            int challengeLength = packet.ReadInt16();
            int[] suites = new int[count];
            for (int i = 0; i < count; i++)
                suites[i] = packet.ReadInt24();

            CipherSuite cipher = CipherSuite.SelectSuites(suites, KeyStoreCertificate.From(hostKeyStore), cipherSuites, strictMode);
            if (cipher == null)
            {
                SendAlert(2, 40);
                throw new CodecException(278, StringDecryptor.Decode(1153487782));
            }
            Log(string.Concat(StringDecryptor.DecodeString(1698793284), cipher));

            packet.ReadExactBytes(sessionIdLength);
            byte[] sessionId = NewRandom();

            byte[] challenge = packet.ReadExactBytes(challengeLength);
            if (challengeLength < 16)
                throw new CodecException(278, StringDecryptor.DecryptText(226261479));

            if (challengeLength < 32)
            {
                byte[] padded = new byte[32];
                Array.Copy(challenge, 0, padded, padded.Length - challengeLength, challengeLength);
                challenge = padded;
            }
            else if (challengeLength > 32)
            {
                byte[] trimmed = new byte[32];
                Array.Copy(challenge, challenge.Length - trimmed.Length, trimmed, 0, trimmed.Length);
                challenge = trimmed;
            }

            pendingParameters.ClientRandom = sessionId;
            pendingParameters.MasterSecret = challenge;
            pendingParameters.ReadCipher.UseEngine(cipher);
            pendingParameters.WriteCipher.UseEngine(cipher);
            pendingParameters.ReadCipher.SetMode(0);
            pendingParameters.WriteCipher.SetMode(0);
            pendingParameters.InitializeCipher();

            RespondToClientHello(null);
        }

        private void RespondToClientHello(CacheItem cached)
        {
            SendServerHello(pendingParameters);
            state = 8;
            if (currentParameters == null)
                currentParameters = CreateSecurityParameters();

            if (cached != null)
            {
                pendingParameters.ServerRandom = cached.GetValueBytes();
                sessionResumed = true;
                DeriveKeys(pendingParameters);
                SendChangeCipherSpec();
                SendFinished(pendingParameters);
                return;
            }

            BeginBatch();
            try
            {
                if (hostKeyStore != null && !pendingParameters.ReadCipher.Engine.IsAnonymous())
                    SendCertificate();

                SendServerKeyExchange();

                if (strictMode && !pendingParameters.ReadCipher.Engine.IsAnonymous())
                    SendCertificateRequest();

                SendServerHelloDone();
            }
            finally
            {
                EndBatch();
            }
        }

        private void ProcessServerHello(PacketBuffer packet, int length)
        {
            Log(StringDecryptor.DecodeString3(1452862107));
            if (state != 0)
                RejectUnexpected(StringDecryptor.DecryptString(1421193737));

            short version = packet.ReadInt16();
            length -= 2;
            pendingParameters.SessionId = packet.ReadExactBytes(32);
            length -= 32;
            byte[] sessionId = packet.ReadExactBytes((int)packet.ReadByte());
            length -= sessionId.Length + 1;
            int suite = packet.ReadInt16();
            byte compression = packet.ReadByte();
            length -= 3;

            pendingParameters.ProtocolVersion = version;
            pendingParameters.ClientRandom = sessionId;
            pendingParameters.ReadCipher.SelectEngine(suite);
            pendingParameters.ReadCipher.SetMode(compression);
            pendingParameters.WriteCipher.SelectEngine(suite);
            pendingParameters.WriteCipher.SetMode(compression);
            pendingParameters.InitializeCipher();

            if (length > 0)
            {
                int extensionsLength = packet.ReadInt16();
                if (extensionsLength > 0)
                    packet.ReadExactBytes(extensionsLength);
            }

            Log(string.Concat(StringDecryptor.DecryptString2(2062723082), pendingParameters.ReadCipher.Engine, StringDecryptor.DecodeString4(748154421)));
            state = 1;
            sessionResumed = false;

            if (cachedSession != null && sessionId.Length > 0 && cachedSession.KeyEquals(sessionId))
            {
                state = 8;
                DeriveKeys(pendingParameters);
                if (currentParameters == null)
                    currentParameters = pendingParameters;
                else
                    currentParameters.CopyFrom(pendingParameters);
                sessionResumed = true;
                Log(StringDecryptor.DecryptText(226261476));
            }
        }

        private void ProcessCertificate(PacketBuffer packet, int length)
        {
            Log(StringDecryptor.GetText(1768585199));
            bool expected = isClient ? state == 1 : state == 3;
            if (!expected)
                RejectUnexpected(StringDecryptor.DecodeString3(1452862108));

            ObjectList certificates = new ObjectList();
            int total = packet.ReadInt24();
            int read = 0;
            while (read < total)
            {
                int size = packet.ReadInt24();
                read += 3;
                if (size <= 0)
                    continue;

                byte[] certificate = packet.ReadExactBytes(size);
                certificates.AppendItem(certificate);
                read += size;

                if (!IsClosed())
                    break;
            }

            if (certificates.CountItems() > 0)
                pendingParameters.RemoteKey = new CryptoSession((byte[])certificates.GetElement(0));

            if (pendingParameters.RemoteKey == null && !isClient && strictMode)
                throw new CodecException(276, StringDecryptor.DecryptString(1421193736));

            ValidateCertificate(pendingParameters.RemoteKey, certificates);

            if (!isClient)
                state = 4;
        }

        private void ProcessCertificateVerify(PacketBuffer packet, int length)
        {
            Log(StringDecryptor.DecodeString2(838501756));
            if (state != 4)
                RejectUnexpected(StringDecryptor.DecryptString(1421193739));

            byte[] signature = packet.ReadExactBytes((int)packet.ReadInt16());
            byte[] hash = GetHandshakeHash();
            byte[] expected = null;
            if (!pendingParameters.IsSsl3())
                expected = pendingParameters.ComputeVerifyData(hash);
            else
                expected = ComputeSsl3Hash(null, pendingParameters.ServerRandom, hash);

            if (!pendingParameters.VerifyServerSignature(expected, signature))
            {
                Log(StringDecryptor.DecryptString(1421193738));
                throw new CodecException(276, StringDecryptor.DecryptString3(1537393721));
            }
            state = 8;
        }

        private void ProcessServerKeyExchange(PacketBuffer packet, int length)
        {
            Log(StringDecryptor.DecryptText(226261477));
            if (state != 1)
                RejectUnexpected(StringDecryptor.DecodeString(1698793287));

            switch (pendingParameters.ReadCipher.Engine.GetKeyExchange())
            {
                case 1:
                case 2:
                    ProcessRsaKeyExchange(packet, length);
                    break;
                default:
                    ProcessDhKeyExchange(packet, length);
                    break;
            }
        }

        private void ProcessCertificateRequest(PacketBuffer packet, int length)
        {
            Log(StringDecryptor.DecryptString3(1537393720));
            if (state != 1)
                RejectUnexpected(StringDecryptor.DecodeString2(838501757));

            int count = packet.ReadByte() & 65535;
            int[] types = new int[count];
            for (int i = 0; i < count; i++)
                types[i] = packet.ReadByte();

            int authoritiesLength = packet.ReadInt16();
            packet.ReadExactBytes(authoritiesLength);
            pendingParameters.IsClient = true;
        }

        private void ProcessDhKeyExchange(PacketBuffer packet, int length)
        {
            HashBase exchange = HashBase.CreateForward();
            int start = packet.GetPosition();
            exchange.SetRightKey(packet.ReadExactBytes((int)packet.ReadInt16()));
            exchange.SetLeftKey(packet.ReadExactBytes((int)packet.ReadInt16()));
            exchange.Update(packet.ReadExactBytes((int)packet.ReadInt16()));
            int end = packet.GetPosition();
            byte[] parameters = packet.SubArray(start, end - start);

            if (!pendingParameters.ReadCipher.Engine.IsAnonymous())
                VerifyServerKeySignature(parameters, packet);

            pendingParameters.Transport = exchange;
        }

        private void ProcessRsaKeyExchange(PacketBuffer packet, int length)
        {
            RSAParameters key = default(RSAParameters);
            int start = packet.GetPosition();
            key.Modulus = packet.ReadExactBytes((int)packet.ReadInt16());
            key.Exponent = packet.ReadExactBytes((int)packet.ReadInt16());
            int end = packet.GetPosition();
            byte[] parameters = packet.SubArray(start, end - start);
            VerifyServerKeySignature(parameters, packet);
            pendingParameters.SetRsaParameters(key);
        }

        private void ProcessServerHelloDone(int length)
        {
            Log(StringDecryptor.Decode(1153487783));
            state = 8;
            BeginBatch();
            try
            {
                if (pendingParameters.IsClient)
                    SendCertificate();

                SendClientKeyExchange();

                if (pendingParameters.IsClient)
                    SendCertificateVerify();

                SendChangeCipherSpec();
                SendFinished(pendingParameters);
            }
            finally
            {
                EndBatch();
            }
        }

        private void ProcessFinished(PacketBuffer packet, int length)
        {
            if (state != 8)
                RejectUnexpected(StringDecryptor.DecryptString3(1537393723));

            byte[] received = packet.ReadExactBytes(length);
            byte[] label = currentParameters.GetLabelBytes(false);
            byte[] expected = ComputeFinished(currentParameters, label);
            for (int i = 0; i < expected.Length; i++)
            {
                if (expected[i] != received[i])
                {
                    SendAlert(2, 40);
                    throw new CodecException(286, StringDecryptor.DecodeString4(748154422));
                }
            }
            Log(StringDecryptor.DecryptString2(2062723081));
        }

        private void ProcessClientKeyExchange(PacketBuffer packet, int length)
        {
            if (state != 8 && state != 4)
                RejectUnexpected(StringDecryptor.DecryptString2(2062723080));

            switch (pendingParameters.ReadCipher.Engine.GetKeyExchange())
            {
                case 1:
                case 2:
                    ProcessRsaClientKeyExchange(packet, length);
                    break;
                default:
                    ProcessDhClientKeyExchange(packet, length);
                    break;
            }
        }

        private void ProcessRsaClientKeyExchange(PacketBuffer packet, int length)
        {
            Log(StringDecryptor.DecodeString3(1452862109));
            int size = length;
            if (pendingParameters.IsTls10OrLater())
                size = packet.ReadInt16();

            byte[] encrypted = packet.ReadExactBytes(size);
            byte[] secret = pendingParameters.DecryptWithLocalKey(encrypted);
            byte major = (byte)(pendingParameters.CompressionMethod >> 8);
            byte minor = (byte)(pendingParameters.CompressionMethod & 255);

            if (secret[0] != major || secret[1] != minor)
            {
                secret = CryptoUtil.GenerateRandomBytes(48);
                Log(StringDecryptor.DecodeString3(1452862110));
            }

            SetPreMasterSecret(secret);
            Clear(secret);
        }

        private void ProcessDhClientKeyExchange(PacketBuffer packet, int length)
        {
            Log(StringDecryptor.GetText(1768585192));
            byte[] publicValue = packet.ReadExactBytes((int)packet.ReadInt16());
            if (publicValue.Length == 0)
            {
                if (pendingParameters.RemoteKey != null)
                    throw new CodecException(278, StringDecryptor.DecodeString3(1452862111));
                throw new CodecException(276, StringDecryptor.DecryptString3(1537393722));
            }

            pendingParameters.Transport.Update(publicValue);
            byte[] secret = pendingParameters.Transport.GetHash();
            SetPreMasterSecret(TlsSecurityParameters.StripLeadingZero(secret));
            Clear(secret);
        }

        private void CompleteHandshake()
        {
            string message = StringDecryptor.GetText(1768585193);
            message = string.Concat(message, StringDecryptor.DecryptString(1421193733));

            switch (currentParameters.ProtocolVersion)
            {
                case 768:
                    message = string.Concat(message, StringDecryptor.DecodeString2(838501758));
                    break;
                case 769:
                    message = string.Concat(message, StringDecryptor.DecodeString4(748154423));
                    break;
                case 770:
                    message = string.Concat(message, StringDecryptor.DecodeString3(1452862096));
                    break;
                case 771:
                    message = string.Concat(message, StringDecryptor.DecryptString3(1537393669));
                    break;
            }

            CipherSuite cipher = currentParameters.ReadCipher.Engine;
            message = string.Concat(new object[]
            {
                message,
                StringDecryptor.DecodeString2(838501759),
                cipher.GetCipherName(),
                StringDecryptor.GetText(1768585194),
                cipher.GetKeySize() * 8
            });
            message = string.Concat(message, StringDecryptor.DecryptText(226261474), cipher.GetHashName());
            message = string.Concat(message, StringDecryptor.GetText(1768585195), BinaryCodec.LongToText(cipher.GetHashSize(), 4));
            message = string.Concat(message, StringDecryptor.DecodeString4(748154416), cipher.GetKeyExchangeAlgorithm());
            message = string.Concat(message, StringDecryptor.DecryptString3(1537393668), currentParameters.GetRsaKeySize());
            Log(message);

            handshakeMessages = null;
            state = 10;
            NotifyHandshakeEnd(null);
        }

        private void RejectUnexpected(string message)
        {
            SendAlert(2, 10);
            Log(string.Concat(StringDecryptor.DecryptText(226261475), message, StringDecryptor.DecodeString(1698793286)));
            throw new CodecException(276, message);
        }

        private void StartClientHandshake()
        {
            if (HasKeyExchangeFlag())
                SendSslV2ClientHello();
            else
                SendClientHello();
        }

        private void SendSslV2ClientHello()
        {
            state = 0;
            partialHandshake = null;
            handshakeMessages = new PacketBuffer();
            pendingParameters = CreateSecurityParameters();

            PacketBuffer hello = new PacketBuffer();
            hello.WriteUInt16(0);
            hello.WriteByte(1);
            pendingParameters.CompressionMethod = SelectHighestVersion();
            hello.WriteInt16(pendingParameters.CompressionMethod);

            int[] suites = CipherSuite.GetSuiteCodes(cipherSuites, pendingParameters.CompressionMethod);
            byte[] sessionId = pendingParameters.ClientRandom;
            if (sessionId == null)
                sessionId = ComponentBase.EmptyBytes;

            hello.WriteUInt16(suites.Length * 3);
            hello.WriteUInt16(sessionId.Length);
            hello.WriteUInt16(16);
            for (int i = 0; i < suites.Length; i++)
                hello.WriteInt24(suites[i]);
            hello.WriteAll(sessionId);

            for (int i = 0; i < 16; i++)
                pendingParameters.MasterSecret[i] = 0;
            hello.WriteData(pendingParameters.MasterSecret, 16, 16);

            int length = hello.GetLength() - 2;
            length = length & 32767 | 32768;
            hello.WriteInt16At(0, length);
            handshakeMessages.WriteData(hello.GetBuffer(), 2, hello.GetLength() - 2);

            Transmit(hello);
            Log(StringDecryptor.DecryptString2(2062723087));
        }

        private void SendClientHello()
        {
            state = 0;
            partialHandshake = null;
            handshakeMessages = new PacketBuffer();
            pendingParameters = CreateSecurityParameters();

            PacketBuffer hello = CreateHandshakeMessage(1);
            pendingParameters.CompressionMethod = SelectHighestVersion();
            hello.WriteInt16(pendingParameters.CompressionMethod);
            hello.WriteAll(pendingParameters.MasterSecret);

            if (pendingParameters.ClientRandom != null)
            {
                hello.WriteByteValue(pendingParameters.ClientRandom.Length);
                hello.WriteAll(pendingParameters.ClientRandom);
            }
            else
            {
                hello.WriteByteValue(0);
            }

            int[] suites = CipherSuite.GetSuiteCodes(cipherSuites, pendingParameters.CompressionMethod);
            hello.WriteUInt16(suites.Length * 2);
            for (int i = 0; i < suites.Length; i++)
                hello.WriteUInt16(suites[i]);

            hello.WriteByteValue(1);
            hello.WriteByteValue(0);

            PacketBuffer extensions = BuildExtensions();
            if (extensions.GetLength() > 0)
            {
                hello.WriteUInt16(extensions.GetLength());
                hello.WriteAll(extensions.ToArray());
            }

            SendHandshake(hello);
            Log(StringDecryptor.DecodeString3(1452862097));
        }

        private PacketBuffer BuildExtensions()
        {
            PacketBuffer extensions = new PacketBuffer();
            if (IsValidHostName(userName))
            {
                byte[] name = BinaryCodec.EncodeKey(userName);
                extensions.WriteUInt16(0);
                extensions.WriteUInt16(name.Length + 1 + 2 + 2);
                extensions.WriteUInt16(name.Length + 1 + 2);
                extensions.WriteByteValue(0);
                extensions.WriteUInt16(name.Length);
                extensions.WriteAll(name);
            }
            return extensions;
        }

        private void SendServerHello(TlsSecurityParameters parameters)
        {
            PacketBuffer hello = CreateHandshakeMessage(2);
            hello.WriteInt16(parameters.ProtocolVersion);
            hello.WriteAll(parameters.SessionId);
            hello.WriteByteValue(parameters.ClientRandom.Length);
            hello.WriteAll(parameters.ClientRandom);
            hello.WriteUInt16(parameters.ReadCipher.Engine.GetSuiteCode());
            hello.WriteByteValue(parameters.ReadCipher.GetMode());
            SendHandshake(hello);
            Log(StringDecryptor.DecodeString(1698793289));
        }

        private void SendServerHelloDone()
        {
            PacketBuffer message = CreateHandshakeMessage(14);
            SendHandshake(message);
            Log(StringDecryptor.DecodeString4(748154417));
        }

        private void SendCertificateRequest()
        {
            PacketBuffer request = CreateHandshakeMessage(13);
            request.WriteByteValue(2);
            request.WriteByteValue(1);
            request.WriteByteValue(2);

            HostKeyValidator validator = new HostKeyValidator();
            ObjectList authorities = validator.BuildAttributes();
            int position = request.GetPosition();
            request.WriteUInt16(0);

            int total = 0;
            for (int i = 0; i < authorities.CountItems(); i++)
            {
                byte[] authority = (byte[])authorities.GetElement(i);
                request.WriteUInt16(authority.Length);
                request.WriteAll(authority);
                total += authority.Length + 2;
            }

            request.WriteInt16At(position, total);
            SendHandshake(request);
            state = 3;
            Log(StringDecryptor.DecryptString2(2062723086));
        }

        private void SendChangeCipherSpec()
        {
            PacketBuffer body = new PacketBuffer();
            body.WriteByteValue(1);
            SendRecord(20, pendingParameters.ProtocolVersion, body);

            if (isClient)
            {
                cachedSession = pendingParameters.CreateKeyMaterial();
                cachedSession.SetLabel(userName);
            }
            else
            {
                CacheSession(pendingParameters.CreateKeyMaterial());
            }

            if (!isClient || currentParameters == null)
                currentParameters = pendingParameters;

            currentParameters.WriteCipher = pendingParameters.WriteCipher;
            currentParameters.WriteCipher.Reset();
            Log(StringDecryptor.DecryptString(1421193732));
        }

        private void SendFinished(TlsSecurityParameters parameters)
        {
            byte[] label = parameters.GetLabelBytes(true);
            PacketBuffer message = CreateHandshakeMessage(20);
            message.WriteAll(ComputeFinished(parameters, label));
            SendHandshake(message);
            Log(StringDecryptor.DecodeString2(838501728));
        }

        private void SendAlert(int level, int description)
        {
            PacketBuffer alert = new PacketBuffer(2);
            alert.WriteByteValue(level);
            alert.WriteByteValue(description);
            short version = pendingParameters != null ? pendingParameters.ProtocolVersion : currentParameters.ProtocolVersion;
            SendRecord(21, version, alert);
        }

        private byte[] GetHandshakeHash()
        {
            return handshakeMessages.ToArray();
        }

        private void SendCertificate()
        {
            PacketBuffer message = CreateHandshakeMessage(11);
            if (hostKeyStore == null)
            {
                message.WriteInt24(0);
            }
            else
            {
                PacketBuffer chain = new PacketBuffer();
                CryptoSession[] certificates = null;
                try
                {
                    certificates = hostKeyStore.BuildSessions();
                }
                catch (CodecException)
                {
                    ReportWarning(279, StringDecryptor.DecodeString(1698793288));
                    certificates = new CryptoSession[] { hostKeyStore };
                }

                for (int i = 0; i < certificates.Length; i++)
                {
                    if (i == certificates.Length - 1 && i > 0)
                        break;

                    byte[] encoded = certificates[i].GetRawBytes();
                    if (encoded != null && encoded.Length > 0)
                    {
                        chain.WriteInt24(encoded.Length);
                        chain.WriteAll(encoded);
                    }
                }

                message.WriteInt24(chain.GetLength());
                message.WriteData(chain.GetBuffer(), 0, chain.GetLength());
            }

            SendHandshake(message);
            Log(StringDecryptor.DecryptString(1421193735));
        }

        private void SendServerKeyExchange()
        {
            switch (pendingParameters.ReadCipher.Engine.GetKeyExchange())
            {
                case 2:
                    if (pendingParameters.HasLargeRsaKey())
                        SendRsaServerKeyExchange();
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    SendDhServerKeyExchange();
                    break;
            }
        }

        private void SendRsaServerKeyExchange()
        {
            RSAParameters key = TlsSecurityParameters.GetSharedRsaParameters();
            byte[] modulus = TlsSecurityParameters.StripLeadingZero(key.Modulus);
            byte[] exponent = TlsSecurityParameters.StripLeadingZero(key.Exponent);
            pendingParameters.SetRsaParameters(key);

            PacketBuffer parameters = new PacketBuffer(modulus.Length + exponent.Length + 4);
            parameters.WriteUInt16(modulus.Length);
            parameters.WriteAll(modulus);
            parameters.WriteUInt16(exponent.Length);
            parameters.WriteAll(exponent);
            byte[] encoded = parameters.ToArray();

            PacketBuffer message = CreateHandshakeMessage(12);
            message.WriteAll(encoded);
            byte[] signature = SignServerParameters(encoded);
            message.WriteUInt16(signature.Length);
            message.WriteAll(signature);

            SendHandshake(message);
            Log(StringDecryptor.DecodeString2(838501729));
        }

        private void SendDhServerKeyExchange()
        {
            HashBase exchange = HashBase.CreateReverse();
            exchange.ConfigureVariant(pendingParameters.ReadCipher.Engine.IsExport());
            byte[] prime = TlsSecurityParameters.StripLeadingZero(exchange.GetRightKey());
            byte[] generator = exchange.GetLeftKey();
            byte[] publicValue = TlsSecurityParameters.StripLeadingZero(exchange.GetDigest());

            PacketBuffer parameters = new PacketBuffer(prime.Length + generator.Length + publicValue.Length + 6);
            parameters.WriteUInt16(prime.Length);
            parameters.WriteAll(prime);
            parameters.WriteUInt16(generator.Length);
            parameters.WriteAll(generator);
            parameters.WriteUInt16(publicValue.Length);
            parameters.WriteAll(publicValue);
            byte[] encoded = parameters.ToArray();

            PacketBuffer message = CreateHandshakeMessage(12);
            message.WriteAll(encoded);
            if (!pendingParameters.ReadCipher.Engine.IsAnonymous())
            {
                byte[] signature = SignServerParameters(encoded);
                message.WriteUInt16(signature.Length);
                message.WriteAll(signature);
            }

            pendingParameters.Transport = exchange;
            SendHandshake(message);
            Log(StringDecryptor.DecryptString3(1537393671));
        }

        private void SendClientKeyExchange()
        {
            switch (pendingParameters.WriteCipher.Engine.GetKeyExchange())
            {
                case 1:
                case 2:
                    SendRsaClientKeyExchange();
                    break;
                default:
                    SendDhClientKeyExchange();
                    break;
            }
            DeriveKeys(pendingParameters);
        }

        private void SendRsaClientKeyExchange()
        {
            byte[] secret = CryptoUtil.GenerateRandomBytes(48);
            secret[0] = (byte)(pendingParameters.CompressionMethod >> 8);
            secret[1] = (byte)(pendingParameters.CompressionMethod & 255);
            SetPreMasterSecret(secret);

            PacketBuffer message = CreateHandshakeMessage(16);
            pendingParameters.WriteEncryptedSecret(secret, message);
            SendHandshake(message);
            Log(StringDecryptor.DecryptString2(2062723085));
            Clear(secret);
        }

        private void SendDhClientKeyExchange()
        {
            pendingParameters.Transport.Finish();
            byte[] publicValue = pendingParameters.Transport.GetDigest();
            PacketBuffer message = CreateHandshakeMessage(16);

            if ((publicValue.Length & 1) == 0)
            {
                message.WriteUInt16(publicValue.Length);
                message.WriteAll(publicValue);
            }
            else
            {
                message.WriteUInt16(publicValue.Length - 1);
                message.WriteData(publicValue, 1, publicValue.Length - 1);
            }

            SendHandshake(message);
            Log(StringDecryptor.DecryptString3(1537393670));

            byte[] secret = pendingParameters.Transport.GetHash();
            SetPreMasterSecret(TlsSecurityParameters.StripLeadingZero(secret));
            Clear(secret);
        }

        private void SendCertificateVerify()
        {
            if (hostKeyStore == null)
                return;

            PacketBuffer message = CreateHandshakeMessage(15);
            byte[] hash = GetHandshakeHash();
            byte[] data = null;
            if (!pendingParameters.IsSsl3())
                data = pendingParameters.ComputeVerifyData(hash);
            else
                data = ComputeSsl3Hash(null, pendingParameters.ServerRandom, hash);

            byte[] signature = pendingParameters.ComputeSignature(data);
            message.WriteUInt16(signature.Length);
            message.WriteAll(signature);
            SendHandshake(message);
        }

        private byte[] ComputeFinished(TlsSecurityParameters parameters, byte[] label)
        {
            byte[] secret = parameters.ServerRandom;
            byte[] hash = GetHandshakeHash();

            if (parameters.IsSsl3())
                return ComputeSsl3Hash(label, secret, hash);

            byte[] verifyData = parameters.ComputeVerifyData(hash);
            CipherSuite cipher = parameters.WriteCipher.Engine;
            if (cipher == null)
                cipher = parameters.ReadCipher.Engine;

            return currentParameters.ComputeKeyBlock(secret, label, verifyData, cipher.GetFixedLength());
        }

        private byte[] ComputeSsl3Hash(byte[] sender, byte[] secret, byte[] handshake)
        {
            HashAlgorithm first = HashAlgorithm.Create(StringDecryptor.DecryptText(226261294));
            HashAlgorithm second = HashAlgorithm.Create(StringDecryptor.DecryptString3(1537393876));
            PacketBuffer data = new PacketBuffer();
            data.WriteAll(handshake);
            if (sender != null)
                data.WriteAll(sender);
            data.WriteAll(secret);

            byte[] firstHash = OuterHash(first, secret, CipherSuite.Ssl3OuterPadMd5, InnerHash(first, data.ToArray(), CipherSuite.Ssl3InnerPadMd5));
            byte[] secondHash = OuterHash(second, secret, CipherSuite.Ssl3OuterPadSha, InnerHash(second, data.ToArray(), CipherSuite.Ssl3InnerPadSha));
            return RecordParser.ConcatTwo(firstHash, secondHash);
        }

        private void SetPreMasterSecret(byte[] secret)
        {
            LogBytes(StringDecryptor.DecryptString2(2062723084), secret);
            pendingParameters.ServerRandom = pendingParameters.IsTls10OrLater() ? DeriveTlsMasterSecret(secret) : DeriveSsl3MasterSecret(secret);
            LogBytes(StringDecryptor.DecryptString(1421193734), pendingParameters.ServerRandom);
            Log(StringDecryptor.GetText(1768585204));
        }

        private byte[] DeriveTlsMasterSecret(byte[] secret)
        {
            byte[] label = RecordParser.FirstBlock;
            byte[] clientRandom = pendingParameters.MasterSecret;
            LogBytes(StringDecryptor.DecryptString3(1537393665), clientRandom);
            byte[] serverRandom = pendingParameters.SessionId;
            LogBytes(StringDecryptor.DecodeString(1698793291), serverRandom);
            byte[] seed = RecordParser.ConcatThree(label, clientRandom, serverRandom);
            return pendingParameters.ComputePrfOutput(secret, seed, 48);
        }

        private byte[] DeriveSsl3MasterSecret(byte[] secret)
        {
            byte[] clientRandom = pendingParameters.MasterSecret;
            LogBytes(StringDecryptor.DecodeString(1698793290), clientRandom);
            byte[] serverRandom = pendingParameters.SessionId;
            LogBytes(StringDecryptor.DecryptString3(1537393664), serverRandom);
            byte[] seed = RecordParser.ConcatTwo(clientRandom, serverRandom);
            return pendingParameters.ComputePrfOutput(secret, seed, 48);
        }

        private byte[] InnerHash(HashAlgorithm hash, byte[] data, byte[] pad)
        {
            hash.Initialize();
            hash.TransformBlock(data, 0, data.Length, data, 0);
            hash.TransformFinalBlock(pad, 0, pad.Length);
            return CryptoUtil.GetHashValue(hash);
        }

        private byte[] OuterHash(HashAlgorithm hash, byte[] secret, byte[] pad, byte[] inner)
        {
            hash.Initialize();
            hash.TransformBlock(secret, 0, secret.Length, secret, 0);
            hash.TransformBlock(pad, 0, pad.Length, pad, 0);
            hash.TransformFinalBlock(inner, 0, inner.Length);
            return CryptoUtil.GetHashValue(hash);
        }

        private TlsSecurityParameters CreateSecurityParameters()
        {
            TlsSecurityParameters parameters = new TlsSecurityParameters();
            parameters.IsServer = isClient;
            parameters.ProtocolVersion = 769;
            parameters.LocalKey = hostKeyStore;

            if (currentParameters != null)
            {
                parameters.ClientRandom = currentParameters.ClientRandom;
                parameters.RemoteKey = currentParameters.RemoteKey;
                parameters.ServerRandom = currentParameters.ServerRandom;
            }

            if (cachedSession != null && cachedSession.IsFresh() && allowRekey && cachedSession.MatchesLabel(userName))
            {
                parameters.ClientRandom = cachedSession.GetKeyBytes();
                parameters.ServerRandom = cachedSession.GetValueBytes();
            }

            PacketBuffer random = new PacketBuffer();
            random.WriteUInt32(ArrayCopier.GetTimeMillis() / 1000L);
            random.WritePadding(28);

            if (isClient)
                parameters.MasterSecret = random.ToArray();
            else
                parameters.SessionId = random.ToArray();

            return parameters;
        }

        private void DeriveKeys(TlsSecurityParameters parameters)
        {
            byte[] masterSecret = parameters.ServerRandom;
            CipherSuite cipher = parameters.ReadCipher.Engine;
            byte[] label = parameters.IsSsl3() ? ComponentBase.EmptyBytes : RecordParser.FourthBlock;
            byte[] seed = RecordParser.ConcatTwo(parameters.SessionId, parameters.MasterSecret);
            byte[] keyBlock = parameters.ComputeKeyBlock(masterSecret, label, seed, 256);
            LogBytes(StringDecryptor.DecryptString2(2062723075), keyBlock);

            PacketBuffer reader = new PacketBuffer(keyBlock);
            byte[] clientMac = reader.ReadExactBytes(cipher.GetHashSize());
            LogBytes(StringDecryptor.DecryptText(226261472), clientMac);
            byte[] serverMac = reader.ReadExactBytes(cipher.GetHashSize());
            LogBytes(StringDecryptor.DecodeString2(838501730), serverMac);
            byte[] clientKey = reader.ReadExactBytes(cipher.GetKeySize());
            byte[] serverKey = reader.ReadExactBytes(cipher.GetKeySize());

            if (cipher.IsExport())
            {
                seed = RecordParser.ConcatTwo(parameters.MasterSecret, parameters.SessionId);
                clientKey = parameters.ComputeKeyBlock(clientKey, RecordParser.FifthBlock, seed, cipher.GetEffectiveKeySize());
                serverKey = parameters.ComputeKeyBlock(serverKey, RecordParser.SixthBlock, seed, cipher.GetEffectiveKeySize());
                reader = new PacketBuffer(parameters.ComputeKeyBlock(ComponentBase.EmptyBytes, RecordParser.SeventhBlock, seed, 2 * cipher.GetIvLength()));
            }

            byte[] clientIv = reader.ReadExactBytes(cipher.GetIvLength());
            byte[] serverIv = reader.ReadExactBytes(cipher.GetIvLength());
            LogBytes(StringDecryptor.Decode(1153487780), clientKey);
            LogBytes(StringDecryptor.GetText(1768585205), serverKey);
            LogBytes(StringDecryptor.DecryptString2(2062723074), clientIv);
            LogBytes(StringDecryptor.DecodeString(1698793293), serverIv);

            parameters.ExchangeStates(clientMac, serverMac);
            parameters.UpdateWriteState(clientKey, clientIv);
            parameters.UpdateReadState(serverKey, serverIv);
        }

        private bool ValidateCertificate(CryptoSession certificate, ObjectList chain)
        {
            uint status = RecordParser.ResultNone;
            string reason = StringDecryptor.Decode(1153487622);
            int expiry = certificate.CompareExpiry();
            if (expiry != 0)
            {
                reason = StringDecryptor.GetText(1768585206);
                status = RecordParser.ResultCodeA;
            }

            try
            {
                HostKeyValidator validator = new HostKeyValidator();
                if (validator.ValidateKey(certificate) != 0)
                {
                    status = RecordParser.ResultCodeB;
                    reason = StringDecryptor.DecryptString3(1537393667);
                }
            }
            catch (Exception ex)
            {
                ReportWarning(280, string.Concat(StringDecryptor.DecryptText(226261473), ex));
            }

            if (isClient && (flags & 0x80000000L) == 0L && !RecordParser.ContainsEntry(certificate.GetHostName(), userName))
            {
                status = 275u;
                reason = StringDecryptor.DecodeString2(838501731);
            }

            string side = isClient ? StringDecryptor.DecryptString2(2062723073) : StringDecryptor.DecryptString(1421193729);
            if (status != RecordParser.ResultNone)
            {
                string message = string.Concat(new string[]
                {
                    StringDecryptor.DecryptString(1421193728),
                    side,
                    StringDecryptor.DecryptText(226261406),
                    BinaryCodec.LongToTextWithOptions((long)status, 4, true),
                    StringDecryptor.DecryptString2(2062723306),
                    reason
                });
                Log(message);
                ReportWarning(280, message);
            }

            string encoded = StringDecryptor.DecodeString(1698793354);
            for (int i = 0; i < chain.CountItems(); i++)
            {
                byte[] item = (byte[])chain.GetElement(i);
                if (encoded.Length > 0)
                    encoded = string.Concat(encoded, StringDecryptor.DecodeString(1698793462));
                encoded = string.Concat(encoded, BinaryCodec.DecodePlatformText(BinaryCodec.Protect(item, StringDecryptor.DecodeString4(748154609))));
            }

            bool accepted = VerifyCertificate(BinaryCodec.ReadKeyBytes(encoded), certificate, status, reason);
            if (!accepted)
            {
                SendAlert(2, 46);
                Log(side + StringDecryptor.GetText(1768585207));
                throw new CodecException(280, side + StringDecryptor.DecryptString3(1537393666));
            }
            return accepted;
        }

        private void AppendMac(byte[] data, PacketBuffer output, long sequence, byte contentType)
        {
            byte[] mac = ComputeMac(currentParameters.WriteCipher, data, 0, data.Length, sequence, contentType);
            output.WriteAll(mac);
        }

        private byte[] ComputeMac(HashSession session, byte[] data, int offset, int count, long sequence, byte contentType)
        {
            if (currentParameters.IsTls10OrLater())
                return ComputeHmac(session, data, offset, count, sequence, contentType);
            return ComputeSsl3Mac(session, data, offset, count, sequence, contentType);
        }

        private byte[] ComputeHmac(HashSession session, byte[] data, int offset, int count, long sequence, byte contentType)
        {
            PacketBuffer buffer = new PacketBuffer(13 + count);
            buffer.WriteInt64(sequence);
            buffer.WriteByte(contentType);
            buffer.WriteInt16(currentParameters.ProtocolVersion);
            buffer.WriteUInt16(count);
            buffer.WriteData(data, offset, count);
            return session.Engine.ComputeMac(buffer.ToArray());
        }

        private byte[] ComputeSsl3Mac(HashSession session, byte[] data, int offset, int count, long sequence, byte contentType)
        {
            CipherSuite cipher = session.Engine;
            byte[] macKey = cipher.GetMacKey();
            byte[] pad = cipher.GetInnerPad();
            PacketBuffer buffer = new PacketBuffer(macKey.Length + 8 + 1 + 2 + count + pad.Length);
            buffer.WriteAll(macKey);
            buffer.WriteAll(pad);
            buffer.WriteInt64(sequence);
            buffer.WriteByte(contentType);
            buffer.WriteUInt16(count);
            buffer.WriteData(data, offset, count);

            string algorithm = cipher.GetHashName();
            byte[] inner = HashWith(algorithm, buffer.ToArray());
            byte[] outer = RecordParser.ConcatThree(macKey, cipher.GetOuterPad(), inner);
            return HashWith(algorithm, outer);
        }

        private static byte[] HashWith(string algorithm, byte[] data)
        {
            return HashAlgorithm.Create(algorithm).ComputeHash(data);
        }

        private void VerifyServerKeySignature(byte[] parameters, PacketBuffer packet)
        {
            byte[] data = RecordParser.ConcatThree(pendingParameters.MasterSecret, pendingParameters.SessionId, parameters);
            HashAlgorithm hash = null;
            if (pendingParameters.ReadCipher.Engine.UsesRsaKey())
                hash = CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecodeString4(748154418));
            else
                hash = CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecodeString(1698793444));

            data = hash.ComputeHash(data);
            byte[] signature = packet.ReadExactBytes((int)packet.ReadInt16());
            if (!pendingParameters.VerifyServerSignature(data, signature))
            {
                SendAlert(1, 40);
                throw new CodecException(276, StringDecryptor.DecryptString3(1537393677));
            }
        }

        private byte[] SignServerParameters(byte[] parameters)
        {
            byte[] data = RecordParser.ConcatThree(pendingParameters.MasterSecret, pendingParameters.SessionId, parameters);
            if (!pendingParameters.ReadCipher.Engine.UsesRsaKey())
                data = CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecryptString3(1537393876)).ComputeHash(data);
            else
                data = CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecryptString2(2062723072)).ComputeHash(data);
            return pendingParameters.ComputeSignature(data);
        }

        private byte[] NewRandom()
        {
            return CryptoUtil.GenerateRandomBytes(32);
        }

        private void Clear(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = 0;
        }

        private void CacheSession(CacheItem item)
        {
            if (sessionCache != null)
                sessionCache.Put(item);
        }

        private CacheItem FindCachedSession(byte[] sessionId)
        {
            if (sessionCache == null)
                return null;
            return sessionCache.Find(sessionId);
        }

        private short SelectHighestVersion()
        {
            if (HasCompressionFlag())
                return 771;
            if (HasMacFlag())
                return 770;
            if (HasCipherFlag())
                return 769;
            if (HasKeyExchangeFlag())
                return 768;
            throw new CodecException(278, StringDecryptor.DecodeString4(748154419));
        }

        private short NegotiateVersion(short version)
        {
            if (version < 768)
                throw new CodecException(278, StringDecryptor.DecryptString2(2062723079));

            if (version > 771)
                version = 771;
            if (version > 770 && !HasCompressionFlag())
                version = 770;
            if (version > 769 && !HasMacFlag())
                version = 769;
            if (version > 768 && !HasCipherFlag())
                version = 768;

            if (version == 768 && !HasKeyExchangeFlag())
            {
                SendAlert(2, 40);
                throw new CodecException(276, StringDecryptor.Decode(1153487781));
            }
            return version;
        }

        internal static bool IsValidHostName(string name)
        {
            if (name == null || name.Length == 0)
                return false;

            try
            {
                IPAddress.Parse(name);
                return false;
            }
            catch
            {
                return true;
            }
        }

        internal void LogBytes(string label, byte[] data)
        {
        }

        private sealed class HostKeyValidator : ConfigBase
        {
            private Hashtable entries;
            private Hashtable aliases;
            private int limit = 0;

            public static string CipherName = StringDecryptor.DecryptText(226261444);
            public static string MacName = StringDecryptor.DecryptText(226261445);
            public static string KeyExchangeName = StringDecryptor.DecryptText(226261442);
            public static string HostKeyName = StringDecryptor.DecryptText(226261443);
            public static string CompressionName = StringDecryptor.DecryptText(226261440);
            public static string LanguageName = StringDecryptor.DecryptText(226261441);
            public static string AuthName = StringDecryptor.DecryptText(226261502);
            public static string ClientVersion = StringDecryptor.DecryptText(226261503);
            public static string ServerVersion = StringDecryptor.DecryptText(226261500);
            public static string SessionKeyName = StringDecryptor.DecryptText(226261501);
            public static string PacketTypeName = StringDecryptor.DecryptText(226261498);
            public static string ChannelTypeName = StringDecryptor.DecryptText(226261499);
            public static string RequestName = StringDecryptor.DecryptText(226261496);
            public static string ReplyName = StringDecryptor.DecryptText(226261497);
            public static string NoneName = StringDecryptor.DecryptText(226261494);
            public static string DefaultName = StringDecryptor.DecryptText(226261495);

            public HostKeyValidator()
            {
            }

            public int ValidateKey(CryptoSession certificate)
            {
                CertStoreCollector collector = new CertStoreCollector(this, this);
                collector.SetCurrentStore(certificate);
                collector.BuildChainReport();
                return limit;
            }

            public ObjectList BuildAttributes()
            {
                InitializeAliases();
                CertStoreCollector collector = new CertStoreCollector(this, this);
                collector.SetPayload(BinaryCodec.ReadKeyBytes(StringDecryptor.Decode(1153487828)));
                collector.SetOperation(1);
                entries = new Hashtable();
                collector.ExportCertificates();
                collector.Reset();
                collector.SetPayload(BinaryCodec.ReadKeyBytes(StringDecryptor.Decode(1153487828)));
                collector.SetOperation(0);

                ObjectList result = new ObjectList();
                IEnumerator keys = entries.Keys.GetEnumerator();
                while (keys.MoveNext())
                    result.AppendItem(entries[keys.Current]);
                return result;
            }

            public void SetLimit(byte[] data, string subject, string issuer, string serial, int status, int flags)
            {
                limit = status;
            }

            public void SetValue(byte[] data, string subject, string issuer, string serial, bool valid)
            {
                if (!entries.ContainsKey(subject))
                    entries[subject] = EncodeName(subject);
            }

            public void RemoveEntry(int code, string name)
            {
            }

            public void AddEntry(string name, int code, string value, int flags)
            {
            }

            public void ClearEntry(string name)
            {
            }

            private byte[] EncodeName(string name)
            {
                BerCodec sequence = new BerCodec();
                TextBuilder key = new TextBuilder();
                TextBuilder value = new TextBuilder();
                bool readingKey = true;
                bool quoted = false;
                bool complete = false;

                for (int i = 0; i < name.Length; i++)
                {
                    char ch = name[i];
                    if (readingKey)
                    {
                        if (ch == '=')
                            readingKey = false;
                        else if (ch != ' ')
                            key.Append(ch);
                        continue;
                    }

                    if (quoted)
                    {
                        if (ch == '"')
                            quoted = false;
                        else
                            value.Append(ch);
                    }
                    else if (ch == '"')
                    {
                        quoted = true;
                    }
                    else if (ch == ',')
                    {
                        readingKey = true;
                        complete = true;
                    }
                    else
                    {
                        value.Append(ch);
                    }

                    if (i == name.Length - 1)
                        complete = true;

                    if (complete)
                    {
                        BerCodec attribute = BuildAttribute(key.ToText(), value.ToText());
                        BerCodec set = WrapSet(attribute);
                        sequence.WriteReader(set);
                        value.SetLength(0);
                        key.SetLength(0);
                        complete = false;
                    }
                }

                sequence.SetMode(48);
                return sequence.ReadBlockData();
            }

            private BerCodec WrapSet(BerCodec content)
            {
                BerCodec set = new BerCodec();
                set.SetMode(49);
                set.WriteReader(content);
                return set;
            }

            private BerCodec BuildAttribute(string key, string value)
            {
                BerCodec attribute = new BerCodec();
                string oid = ResolveOid(key);
                attribute.WriteObjectId(oid, 6);
                attribute.WriteBytes(BinaryCodec.EncodeKey(value), GetStringTag(oid));
                attribute.SetSequenceMode();
                return attribute;
            }

            private string ResolveOid(string key)
            {
                string oid = (string)aliases[key];
                if (oid == null)
                    oid = key;
                return oid;
            }

            private int GetStringTag(string oid)
            {
                if (oid == KeyExchangeName || oid == MacName || oid == DefaultName)
                    return 19;
                if (oid == RequestName || oid == ReplyName || oid == ChannelTypeName || oid.Equals(NoneName))
                    return 22;
                return 12;
            }

            private void InitializeAliases()
            {
                aliases = new Hashtable();
                aliases[StringDecryptor.DecodeString(1698793298)] = RequestName;
                aliases[StringDecryptor.GetText(1768585119)] = ReplyName;
                aliases[StringDecryptor.DecryptText(226261449)] = CipherName;
                aliases[StringDecryptor.DecryptString2(2062723101)] = KeyExchangeName;
                aliases[StringDecryptor.Decode(1153487829)] = HostKeyName;
                aliases[StringDecryptor.DecodeString(1698793301)] = CompressionName;
                aliases[StringDecryptor.GetText(1768585112)] = LanguageName;
                aliases[StringDecryptor.DecryptText(226261446)] = AuthName;
                aliases[StringDecryptor.DecryptString2(2062723299)] = ClientVersion;
                aliases[StringDecryptor.Decode(1153487826)] = ServerVersion;
                aliases[StringDecryptor.DecodeString(1698793300)] = SessionKeyName;
                aliases[StringDecryptor.GetText(1768585113)] = MacName;
                aliases[StringDecryptor.DecryptText(226261447)] = NoneName;
                aliases[StringDecryptor.DecryptString2(2062723100)] = NoneName;
            }
        }
    }
}
