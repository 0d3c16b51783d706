using System;

namespace PowerShellServer.core
{
    internal class SspiBufferHelper
    {
        private const int SslChainPolicy = 4;

        internal static unsafe int ApplySequenceNumber(
            ref BufferInfo buffer, ref CredentialHandle context
            )
        {
            SecBufferDescriptor descriptor;
            descriptor = new SecBufferDescriptor();
            uint token = 1;

            fixed (BufferInfo* bufferPtr = &buffer)
            {
                buffer.c = ((byte*)&token);
                buffer.b = 2;
                buffer.a = 4;

                
                descriptor.b = 1;
                descriptor.c = bufferPtr;
                descriptor.a = 0;
                
                return CertContextFactory.b0.Invoke(
                    context, ref descriptor);
            }
        }

        internal static unsafe int EncryptBuffers(byte[] data, int headerSize, int trailerSize,
            int messageSize, CredentialHandle context)
        {
            SecBufferDescriptor descriptor;
            BufferInfo[] buffers = new BufferInfo[4];

            fixed (byte* dataPtr = data)
            {
                buffers[0].c = dataPtr;
                buffers[0].a = headerSize;
                buffers[0].b = 7;

                buffers[1].c = dataPtr + headerSize;
                buffers[1].a = messageSize;
                buffers[1].b = 1;

                buffers[2].c = dataPtr + headerSize + messageSize;
                buffers[2].a = trailerSize;
                buffers[2].b = 6;

                buffers[3].c = null;
                buffers[3].a = 0; 
                buffers[3].b = 0;

                descriptor.a = 0;
                descriptor.b = 4;

                fixed (BufferInfo* buffersPtr = buffers)
                {
                    descriptor.c = buffersPtr;
                    int result = CertContextFactory.bz.Invoke(
                    context, 0, (void*)(&descriptor), 0);
                    if (result < 0)
                    {
                        string message = "Error encrypting data: " + NativeMethods.GetErrorMessage(result);
                        throw new CertificateException(message);
                    }
                }
                return buffers[0].a+buffers[1].a+buffers[2].a;
            }
        }

        internal static unsafe int InitializeContextCore(
            CredentialHandle credentials,
            string targetName,
            uint contextFlags,
            ref uint contextAttributes, 
            ref ulong expiry,
            ref CredentialHandle context, 
            ref BufferInfo outBuffer)
        {
            SecBufferDescriptor descriptor;

            descriptor = new SecBufferDescriptor();

            outBuffer.c = null;
            outBuffer.b = 2;
            outBuffer.a = 0;

            fixed (BufferInfo* outPtr = &outBuffer)
            {
                descriptor.b = 1;
                descriptor.c = outPtr;
                descriptor.a = 0;

                CredentialHandle newContext = context == null ? new CredentialHandle() : context;
                
                int result = SspiApi.d(credentials, context, targetName, contextFlags, 0, 16, null, 0, newContext,
                    &descriptor, ref contextAttributes, ref expiry);
                context = newContext;
                return result;
            }
            
        }

        internal static unsafe IntPtr GetBufferPointer(BufferInfo buffer)
        {
            return new IntPtr(buffer.c);
        }

        internal static unsafe void FreeBuffer(BufferInfo buffer)
        {
            SspiApi.d((void*)buffer.c);
        }

        internal static unsafe byte[] CopyBufferBytes(BufferInfo buffer)
        {
            byte[] bytes = new byte[buffer.a];
            fixed (byte* bytesPtr = bytes)
            {
                Win32Native.CopyMemory(bytesPtr, buffer.c, buffer.a);
            }
            return bytes;
        }

        internal static unsafe int ProcessMessage(
            byte[] input,
            BufferInfo[] inBuffers,
            uint contextFlags,
            CredentialHandle credentials,
            bool isServer,
            int length,
            int offset,
            ref BufferInfo outBuffer,
            ref CredentialHandle context,
            ref uint contextAttributes,
            ref ulong expiry)
        {
            SecBufferDescriptor inDescriptor, outDescriptor;
            int result;

            fixed (byte* inputPtr = input)
            {
                inBuffers[0].c = inputPtr + offset;
                inBuffers[0].a = length - offset;
                inBuffers[0].b = 2;

                inBuffers[1].c = null;
                inBuffers[1].a = 0;
                inBuffers[1].b = 0;

                fixed (BufferInfo* inPtr = inBuffers)
                {
                    inDescriptor.b = 2;
                    inDescriptor.c = inPtr;
                    inDescriptor.a = 0;

                    outBuffer.c = null;
                    outBuffer.b = 2;
                    outBuffer.a = 0;

                    fixed (BufferInfo* outPtr = &outBuffer)
                    {
                        outDescriptor.b = 1;
                        outDescriptor.c = outPtr;
                        outDescriptor.a = 0;

                        CredentialHandle newContext = context == null ? new CredentialHandle() : context;
                        if (isServer)
                        {
                            result = SspiApi.d(credentials, context, &inDescriptor, contextFlags, 16, newContext,
                                &outDescriptor, ref contextAttributes, ref expiry);
                        }
                        else
                        {
                            result = SspiApi.d(credentials, context, (string)null, contextFlags, 0, 16, &inDescriptor, 0,
                                newContext, &outDescriptor, ref contextAttributes, ref expiry);
                        }
                        context = newContext;
                    }
                }
            }
            return result;
        }

        internal static unsafe void CopyTrailerBuffer(byte[] data, BufferInfo[] buffers, ref int offset)
        {
            fixed (byte* dataPtr = data)
            {
                if (buffers[1].b == 5 && buffers[1].a > 0)
                {
                    byte* destination = dataPtr + offset;
                    byte* source = dataPtr + offset + buffers[0].a - buffers[1].a;
                    Win32Native.CopyMemory(destination, source, buffers[1].a);
                    offset = offset + buffers[1].a;
                }
            }
        }

        internal static unsafe int QueryConnectionInfo(CredentialHandle context, ref ConnectionInfo info)
        {
            fixed (ConnectionInfo* infoPtr = &info)
            {
                return SspiApi.d(context, 90, (void*)infoPtr);
            }
        }

        internal static unsafe int QueryStreamSizes(CredentialHandle context, ref SslStreamSizes sizes)
        {
            fixed (SslStreamSizes* sizesPtr = &sizes)
            {
                return SspiApi.d(context, 4, (void*)sizesPtr);
            }
        }

        internal static unsafe int QueryConnectionHandle(CredentialHandle context, ref IntPtr handle)
        {
            CertContext* certContext = (CertContext*)handle.ToPointer();
            int result = SspiApi.d(context, 83, (void*)(&certContext));
            handle = new IntPtr(certContext);
            return result;
        }

        internal static unsafe bool VerifyCertificateChain(
            string serverName,
            IntPtr certContext,
            uint authType,
            int flags,
            ref ProcessInfoBlock status
            )
        {
            TokenInfo policyInfo;

            fixed (char* namePtr = serverName)
            {
                policyInfo.Id = sizeof(TokenInfo);
                policyInfo.Flags = authType;
                policyInfo.Mask = 0;
                policyInfo.Name = (flags & 0x80000000L) != 0 ? null : namePtr;

                ChainPolicyParameters policyParameters;
                policyParameters.a = sizeof(ChainPolicyParameters);
                policyParameters.b = flags;
                policyParameters.c = (void*)&policyInfo;

                status.a = sizeof(ProcessInfoBlock);
                status.b = 0;
                status.c = 0;
                status.d = 0;
                status.e = null;

                fixed (ProcessInfoBlock* statusPtr = &status)
                {
                    return CryptApi.
                        CertVerifyCertificateChainPolicy(
                        (void*)SslChainPolicy, certContext.ToPointer(),
                       (void*) &policyParameters, (void*) statusPtr);
                }
            }
        }

        internal static unsafe int DecryptBuffers(
            BufferInfo[] buffers, 
            CredentialHandle context,
            byte[] data, 
            int offset,
            int length)
        {
            SecBufferDescriptor descriptor;

            fixed (byte* dataPtr = data)
            {
                buffers[0].c = dataPtr + offset;
                buffers[0].a = length - offset;
                buffers[0].b = 1;

                buffers[1].c = null;
                buffers[1].a = 0;
                buffers[1].b = 0;

                buffers[2].c = null;
                buffers[2].a = 0;
                buffers[2].b = 0;

                buffers[3].c = null;
                buffers[3].a = 0; 
                buffers[3].b = 0;

                descriptor.a = 0;
                descriptor.b = 4;

                fixed (BufferInfo* buffersPtr = buffers)
                {
                    descriptor.c = buffersPtr;
                    return CertContextFactory.by.Invoke(
                   context, (void*)(&descriptor), 0, null);
                }
            }
        }
    }
}
