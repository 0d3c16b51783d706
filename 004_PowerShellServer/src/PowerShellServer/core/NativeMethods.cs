/*
 * Wraps Win32 and Windows CE native calls for local memory, performance counters, last-error
 * codes, system message text, qWave QoS flows and window messages, picking the kernel32 or coredll
 * entry point from the running platform on each call. Most wrappers throw SystemException on any
 * other platform; the counter readers return false instead, and the timestamp falls back to the
 * system clock. SetSocketQos is the QoS entry point: it lazily creates a QoS handle held by the
 * caller and moves a flow id from an old socket to a new one. MessageCrypto verifies detached
 * signatures and encrypts or decrypts messages through CryptoAPI, calling each sizing function
 * twice: once for the length, once to fill the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;

namespace PowerShellServer.core
{
  [EditorBrowsable (EditorBrowsableState. Never)] internal sealed class NativeMethods
  {
    /// <summary>
    /// Passed by reference to QOSCreateHandle; SetSocketQos sets MajorVersion to 1 and leaves
    /// MinorVersion at 0.
    /// </summary>
    internal struct QosVersion
    {
      public UInt16 MajorVersion, MinorVersion;
    }
    private const String Kernel32Dll= "Kernel32.dll", CoreDll= "coredll.dll", User32Dll= "user32.dll", QwaveDll= "qwave.dll";
    /// <summary>
    /// LPtr has the same value as LmemZeroInit and includes LmemFixed (zero), so AllocHLocal
    /// returns fixed, zero-filled memory.
    /// </summary>
    private const Int32 LmemFixed= 0x00000000, LmemMoveable= 0x00000002, LmemZeroInit= 0x00000040, LPtr= 0x00000040, FormatMessageAllocateBuffer= 0x00000100, FormatMessageIgnoreInserts= 0x00000200, FormatMessageFromString= 0x00000400, FormatMessageFromHModule= 0x00000800, FormatMessageFromSystem= 0x00001000, FormatMessageArgumentArray= 0x00002000, FormatMessageMaxWidthMask= 0x000000FF;
    public NativeMethods( ) { }
    /// <summary>
    /// Each native function is declared twice, once against kernel32 for NT and once against
    /// coredll for CE. P/Invoke resolves a DLL only on first call, so the variant for the other
    /// platform is never loaded.
    /// </summary>
    [DllImport ( Kernel32Dll, EntryPoint= "LocalAlloc" ) ] private static extern IntPtr LocalAllocNt( Int32 flags, Int32 size );
    [DllImport ( CoreDll, EntryPoint= "LocalAlloc" ) ] private static extern IntPtr LocalAllocCe( Int32 flags, Int32 size );
    [DllImport ( Kernel32Dll, EntryPoint= "LocalFree" ) ] private static extern IntPtr LocalFreeNt( IntPtr handle );
    [DllImport ( CoreDll, EntryPoint= "LocalFree" ) ] private static extern IntPtr LocalFreeCe( IntPtr handle );
    [DllImport ( Kernel32Dll, EntryPoint= "QueryPerformanceCounter" ) ] private static extern Boolean QueryPerformanceCounterNt( ref Int64 counter );
    [DllImport ( CoreDll, EntryPoint= "QueryPerformanceCounter" ) ] private static extern Boolean QueryPerformanceCounterCe( ref Int64 counter );
    [DllImport ( Kernel32Dll, EntryPoint= "QueryPerformanceFrequency" ) ] private static extern Boolean QueryPerformanceFrequencyNt( ref Int64 frequency );
    [DllImport ( CoreDll, EntryPoint= "QueryPerformanceFrequency" ) ] private static extern Boolean QueryPerformanceFrequencyCe( ref Int64 frequency );
    [DllImport ( Kernel32Dll, EntryPoint= "GetLastError" ) ] private static extern Int32 GetLastErrorNt( );
    [DllImport ( CoreDll, EntryPoint= "GetLastError" ) ] private static extern Int32 GetLastErrorCe( );
    [DllImport ( Kernel32Dll, EntryPoint= "SetLastError" ) ] private static extern void SetLastErrorNt( Int32 errorCode );
    [DllImport ( CoreDll, EntryPoint= "SetLastError" ) ] private static extern void SetLastErrorCe( Int32 errorCode );
    /// <summary>
    /// The message text comes back through the ref String parameter. CharSet.Auto picks the Unicode
    /// export on NT.
    /// </summary>
    [DllImport ( Kernel32Dll, EntryPoint= "FormatMessage", CharSet= CharSet. Auto ) ] private static extern Int32 FormatMessageNt( Int32 flags, IntPtr source, Int32 messageId, Int32 languageId, ref String buffer, Int32 size, IntPtr arguments );
    [DllImport ( CoreDll, EntryPoint= "FormatMessage", CharSet= CharSet. Auto ) ] private static extern Int32 FormatMessageCe( Int32 flags, IntPtr source, Int32 messageId, Int32 languageId, ref String buffer, Int32 size, IntPtr arguments );
    /// <summary>
    /// The qWave imports are reached only through wrappers that first check for NT version 6 or
    /// later.
    /// </summary>
    [DllImport ( QwaveDll, EntryPoint= "QOSCreateHandle", CharSet= CharSet. Auto ) ] private static extern Boolean QOSCreateHandle( ref NativeMethods. QosVersion version, ref IntPtr qosHandle );
    [DllImport ( QwaveDll, EntryPoint= "QOSCloseHandle", CharSet= CharSet. Auto ) ] private static extern Boolean QOSCloseHandle( IntPtr qosHandle );
    [DllImport ( QwaveDll, EntryPoint= "QOSAddSocketToFlow", CharSet= CharSet. Auto ) ] private static extern Boolean QOSAddSocketToFlow( IntPtr qosHandle, IntPtr socket, Byte[ ] destination, Int16 trafficType, Int32 flags, ref Int32 flowId );
    [DllImport ( QwaveDll, EntryPoint= "QOSRemoveSocketFromFlow", CharSet= CharSet. Auto ) ] private static extern Boolean QOSRemoveSocketFromFlow( IntPtr qosHandle, IntPtr socket, Int32 flowId, Int32 flags );
    /// <summary>
    /// These two imports are called directly, with no platform switch.
    /// </summary>
    [DllImport ( User32Dll, EntryPoint= "RegisterWindowMessage", CharSet= CharSet. Auto ) ] internal static extern Int32 RegisterWindowMessage( String message );
    [DllImport ( User32Dll, EntryPoint= "PostMessage", CharSet= CharSet. Auto ) ] internal static extern Boolean PostMessage( IntPtr window, Int32 message, IntPtr wParam, IntPtr lParam );
    /// <summary>
    /// Returns a fixed, zeroed block of size bytes. The caller owns it and releases it with
    /// FreeHLocal.
    /// </summary>
    internal static IntPtr AllocHLocal( Int32 size )
    {
      switch ( Environment. OSVersion. Platform )
      {
        case PlatformID. Win32NT:
          return NativeMethods. LocalAllocNt( LPtr, size );
        case PlatformID. WinCE:
          return NativeMethods. LocalAllocCe( LPtr, size );
        default:
          String s= String. Format ( "AllocHLocal not supported on current operating system ({0}).", Environment. OSVersion. ToString( ) );
          throw new SystemException ( s );
      }
    }
    internal static void FreeHLocal( ref IntPtr handle )
    {
      // A zero handle is skipped, so freeing twice through the same variable does nothing the
      // second time.
      if( handle != IntPtr. Zero )
        switch ( Environment. OSVersion. Platform )
        {
          case PlatformID. Win32NT:
            // LocalFree returns zero on success, so writing its result back clears the caller's
            // handle. A nonzero result means the free failed.
            handle= NativeMethods. LocalFreeNt( handle );
            break;
          case PlatformID. WinCE:
            handle= NativeMethods. LocalFreeCe( handle );
            break;
          default:
            String s= String. Format ( "FreeHLocal not supported on current operating system ({0}).", Environment. OSVersion. ToString( ) );
            throw new SystemException ( s );
        }
      if( handle != IntPtr. Zero )
        throw new NativeNetworkException( NativeMethods. GetLastErrorCode( ) );
    }
    /// <summary>
    /// Unknown platforms return false instead of throwing, so GetMillisecondTimestamp can fall back
    /// to the clock.
    /// </summary>
    internal static Boolean ReadPerformanceCounter( ref Int64 counter )
    {
      switch ( Environment. OSVersion. Platform )
      {
        case PlatformID. Win32NT:
          return NativeMethods. QueryPerformanceCounterNt( ref counter );
        case PlatformID. WinCE:
          return NativeMethods. QueryPerformanceCounterCe( ref counter );
      }
      return false;
    }
    internal static Boolean ReadPerformanceFrequency( ref Int64 frequency )
    {
      switch ( Environment. OSVersion. Platform )
      {
        case PlatformID. Win32NT:
          return NativeMethods. QueryPerformanceFrequencyNt( ref frequency );
        case PlatformID. WinCE:
          return NativeMethods. QueryPerformanceFrequencyCe( ref frequency );
      }
      return false;
    }
    internal static Int64 GetMillisecondTimestamp( )
    {
      switch ( Environment. OSVersion. Platform )
      {
        case PlatformID. Win32NT:
          Int64 endTime= 0, frequency= 0;
          // Dividing by ticks-per-millisecond gives milliseconds. For example, frequency
          // 10,000,000 and counter 25,000,000,000 give 25,000,000,000 / 10,000 = 2,500,000.
          if( NativeMethods. ReadPerformanceFrequency( ref frequency ) && NativeMethods. ReadPerformanceCounter( ref endTime ) )
            return( endTime / ( frequency / 1000 ) );
          break;
      }
      // Used on CE, on other platforms, or when the counter cannot be read. DateTime ticks are 100
      // ns, so dividing by 10,000 gives milliseconds since year 1, on a different base from the
      // counter value.
      return( DateTime. Now. Ticks / 10000 );
    }
    internal static Int32 GetLastErrorCode( )
    {
      switch ( Environment. OSVersion. Platform )
      {
        case PlatformID. Win32NT:
          return NativeMethods. GetLastErrorNt( );
        case PlatformID. WinCE:
          return NativeMethods. GetLastErrorCe( );
        default:
          String s= String. Format ( "GetLastError not supported on current operating system ({0}).", Environment. OSVersion. ToString( ) );
          throw new SystemException ( s );
      }
    }
    internal static void SetLastErrorCode( Int32 errorCode )
    {
      switch ( Environment. OSVersion. Platform )
      {
        case PlatformID. Win32NT:
          NativeMethods. SetLastErrorNt( errorCode );
          break;
        case PlatformID. WinCE:
          NativeMethods. SetLastErrorCe( errorCode );
          break;
        default:
          String s= String. Format ( "SetLastError not supported on current operating system ({0}).", Environment. OSVersion. ToString( ) );
          throw new SystemException ( s );
      }
    }
    /// <summary>
    /// Reads first and writes only when the code is nonzero.
    /// </summary>
    internal static void ClearLastError( )
    {
      if( NativeMethods. GetLastErrorCode( ) != 0x00000000 )
        NativeMethods. SetLastErrorCode( 0x00000000 );
    }
    internal static Int32 FormatSystemMessage( Int32 flags, IntPtr source, Int32 messageId, Int32 languageId, ref String buffer, Int32 size, IntPtr arguments )
    {
      switch ( Environment. OSVersion. Platform )
      {
        case PlatformID. Win32NT:
          return NativeMethods. FormatMessageNt( flags, source, messageId, languageId, ref buffer, size, arguments );
        case PlatformID. WinCE:
          return NativeMethods. FormatMessageCe( flags, source, messageId, languageId, ref buffer, size, arguments );
        default:
          String s= String. Format ( "FormatMessage not supported on current operating system ({0}).", Environment. OSVersion. ToString( ) );
          throw new SystemException ( s );
      }
    }
    /// <summary>
    /// QoS calls require the NT platform with a major version of at least 6. Anything else throws
    /// before the native function is touched.
    /// </summary>
    internal static Boolean CreateQosHandle( ref NativeMethods. QosVersion version, ref IntPtr qosHandle )
    {
      if( Environment. OSVersion. Version. Major < 0x00000006 || Environment. OSVersion. Platform != PlatformID. Win32NT )
      {
        String s= String. Format ( "QOSCreateHandle not supported on current operating system ({0}).", Environment. OSVersion. ToString( ) );
        throw new SystemException ( s );
      }
      return NativeMethods. QOSCreateHandle( ref version, ref qosHandle );
    }
    internal static Boolean CloseQosHandle( IntPtr qosHandle )
    {
      if( Environment. OSVersion. Version. Major < 0x00000006 || Environment. OSVersion. Platform != PlatformID. Win32NT )
      {
        String s= String. Format ( "QOSCloseHandle not supported on current operating system ({0}).", Environment. OSVersion. ToString( ) );
        throw new SystemException ( s );
      }
      return NativeMethods. QOSCloseHandle( qosHandle );
    }
    internal static Boolean AddSocketToQosFlow( IntPtr qosHandle, Socket socket, SocketAddress destination, Int16 trafficType, Int32 flags, ref Int32 flowId )
    {
      if( Environment. OSVersion. Version. Major < 0x00000006 || Environment. OSVersion. Platform != PlatformID. Win32NT )
      {
        String s= String. Format ( "QOSAddSocketToFlow not supported on current operating system ({0}).", Environment. OSVersion. ToString( ) );
        throw new SystemException ( s );
      }
      // SocketAddress exposes its bytes only through an indexer, so they are copied into an array
      // that the import can marshal.
      Byte[ ] address= new Byte[destination. Size];
      for ( Int32 i= 0x00000000; i < address. Length; i++ )
        address[i]= destination[i];
      return NativeMethods. QOSAddSocketToFlow( qosHandle, socket. Handle, address, trafficType, flags, ref flowId );
    }
    internal static Boolean RemoveSocketFromQosFlow( IntPtr qosHandle, Socket socket, Int32 flowId, Int32 flags )
    {
      if( Environment. OSVersion. Version. Major < 0x00000006 || Environment. OSVersion. Platform != PlatformID. Win32NT )
      {
        String s= String. Format ( "QOSRemoveSocketFromFlow not supported on current operating system ({0}).", Environment. OSVersion. ToString( ) );
        throw new SystemException ( s );
      }
      return NativeMethods. QOSRemoveSocketFromFlow( qosHandle, socket. Handle, flowId, flags );
    }
    /// <summary>
    /// Does nothing when trafficType is zero. Otherwise it creates the QoS handle if needed, moves
    /// the flow from oldSocket to newSocket, and writes the new flow id back through flowId.
    /// </summary>
    internal static void SetSocketQos( Socket oldSocket, Socket newSocket, ref IntPtr qosHandle, Int16 trafficType, ref Int32 flowId )
    {
      if( trafficType != 0x00000000 )
      {
        // The handle is created once and stored in the caller's variable, so later calls reuse it.
        if( qosHandle == IntPtr. Zero )
        {
          NativeMethods. QosVersion version= new NativeMethods. QosVersion( );
          version. MajorVersion= 0x00000001;
          if( !NativeMethods. CreateQosHandle( ref version, ref qosHandle ) )
            throw new Exception( "Could not initialize the QOS/QWave subsystem (error " + NativeMethods. GetLastErrorCode( ) + ")." );
        }
        if( oldSocket != null && flowId != 0x00000000 )
        {
          // The result of the removal is ignored, and flowId is reset even if removal failed, so
          // the next add starts from zero.
          NativeMethods. RemoveSocketFromQosFlow( qosHandle, oldSocket, flowId, 0x00000000 );
          flowId= 0x00000000;
        }
        // A null newSocket only detaches the old socket and keeps the handle open.
        if( newSocket == null )
          return;
        // The destination is the new socket's serialized remote endpoint, so newSocket must
        // already be connected. On failure flowId is zeroed before throwing.
        if( !NativeMethods. AddSocketToQosFlow( qosHandle, newSocket, newSocket. RemoteEndPoint. Serialize( ), trafficType, 0x00000002, ref flowId ) )
        {
          flowId= 0x00000000;
          throw new Exception( "Could not set QOS parameters on socket (error " + NativeMethods. GetLastErrorCode( ) + ")." );
        }
      }
    }
    internal static String GetLastErrorMessage( )
    {
      return NativeMethods. GetErrorMessage( NativeMethods. GetLastErrorCode( ) );
    }
    /// <summary>
    /// Returns the system text for errorCode with the code appended in hex, or "Unknown error."
    /// when no text is found.
    /// </summary>
    internal static String GetErrorMessage( Int32 errorCode )
    {
      // With AllocateBuffer the system allocates the text itself, so size stays zero.
      // IgnoreInserts leaves placeholders such as %1 unexpanded.
      const Int32 flags= FormatMessageFromSystem | FormatMessageIgnoreInserts | FormatMessageAllocateBuffer;
      String s= "";
      Int32 i= NativeMethods. FormatSystemMessage( flags, IntPtr. Zero, errorCode, 0x00000000, ref s, 0x00000000, IntPtr. Zero );
      // i is the number of characters returned. Zero means lookup failed.
      if( s != null && i > 0x00000000 )
      {
        // Strips trailing line breaks. For "Failed.\r\n", i starts at 9 and ends at 7, leaving
        // "Failed.".
        while ( s[i - 1] == '\r' || s[i - 1] == '\n' )
          i--;
        s= s. Substring ( 0x00000000, i );
      }
      else
        s= "Unknown error.";
      // The code is printed in uppercase hex without a prefix. For example, 87 becomes "(57)".
      return String. Format ( "{0} ({1:X})", s, errorCode );
    }
    /// <summary>
    /// Returns null for a zero pointer. Otherwise it copies length bytes, which must all be
    /// readable at ptr.
    /// </summary>
    internal static Byte[ ] ReadLocalMemory( IntPtr ptr, Int32 length )
    {
      if( ptr == IntPtr. Zero )
        return null;
      Byte[ ] bytes= new Byte[length];
      Marshal. Copy ( ptr, bytes, 0x00000000, length );
      return bytes;
    }
    internal static IntPtr CopyToLocalMemory( Byte[ ] data )
    {
      return NativeMethods. CopyToLocalMemory( data, 0, data. Length );
    }
    /// <summary>
    /// A null array yields IntPtr.Zero with no allocation. Otherwise count bytes from offset go
    /// into a new local block that the caller frees with FreeHLocal.
    /// </summary>
    internal static IntPtr CopyToLocalMemory( Byte[ ] data, Int32 offset, Int32 count )
    {
      if( data == null )
        return IntPtr. Zero;
      IntPtr ptr= NativeMethods. AllocHLocal( count );
      Marshal. Copy ( data, offset, ptr, count );
      return ptr;
    }
  }
  [EditorBrowsable (EditorBrowsableState. Never)] internal class MessageCrypto
  {
    /// <summary>
    /// Written into the encoding field of both the encrypt and the decrypt parameter structures.
    /// </summary>
    private const Int32 MessageEncodingType= 0x00010001;
    /// <summary>
    /// Pins signature and content so their addresses can be passed to native code. The content is
    /// passed as one block, of which only contentLength bytes are used.
    /// </summary>
    internal unsafe static Boolean VerifyDetachedSignature( ref ListEntry verifyPara, UInt32 signerIndex, Byte[ ] signature, Byte[ ] content, Int32 contentLength, IntPtr signerCert )
    {
      CertContext* cert= (CertContext*) signerCert. ToPointer( );
      fixed ( Byte* pb0= signature )
      fixed ( Byte* pb1= content )
      {
        // The API takes an array of content pointers, so a local copy of the pinned pointer
        // provides a one-element array.
        Byte* ptb1= pb1;
        return CryptApi. CryptVerifyDetachedMessageSignature
        (
          ref verifyPara,
          signerIndex,
          pb0,
          signature. Length,
          0x00000001,
          &ptb1,
          &contentLength,
          &cert
        );
      }
    }
    /// <summary>
    /// Encrypts content for every recipient certificate. algorithmId is pinned and referenced from
    /// the algorithm spec, and a nonzero keyLength adds an extra size block.
    /// </summary>
    internal unsafe static Byte[ ] EncryptMessage( Byte[ ] algorithmId, Byte[ ] content, IntPtr[ ] recipients, Int32 keyLength, ICryptoCleanup cleanup )
    {
      EncryptAlgorithmSpec spec= new EncryptAlgorithmSpec( );
      // The IntPtr handles are turned into certificate pointers so they can be pinned as a
      // contiguous array for the native call.
      CertContext*[ ] certs= new CertContext*[recipients. Length];
      for ( Int32 i= 0x00000000; i < recipients. Length; i++ )
        certs[i]= (CertContext*) recipients[i]. ToPointer( );
      try
      {
        fixed ( Byte* pb0= algorithmId )
        fixed ( Byte* pb1= content )
        fixed ( CertContext** ppf1= certs )
        {
          ProcessHandleInfo para= new ProcessHandleInfo( );
          // The structure's first field receives its own size, and SizeInt below gets the same
          // treatment.
          para. a= sizeof ( ProcessHandleInfo );
          para. b= MessageEncodingType;
          para. c= IntPtr. Zero;
          spec. b. a= 0x00000000;
          spec. b. b= IntPtr. Zero;
          spec. a= pb0;
          para. d= spec;
          if( keyLength != 0x00000000 )
          {
            SizeInt auxInfo= new SizeInt( );
            auxInfo. Width= sizeof ( SizeInt );
            auxInfo. Height= keyLength;
            // The pointer refers to a stack local, so no heap memory is needed for the key length.
            para. e= &auxInfo;
          }
          else
            para. e= null;
          para. f= 0x00000000;
          para. g= 0x00000000;
          Int32 length= 0x00000000;
          // The first call passes a null output buffer and only receives the required length.
          Boolean ok= CryptApi. CryptEncryptMessage
          (
            &para,
            recipients. Length,
            ppf1,
            pb1,
            content. Length,
            null,
            &length
          );
          if( !ok )
            throw new CertificateException( Win32Native. GetLastErrorText( ) );
          // The second call fills a buffer of that length and may report a smaller final length.
          Byte[ ] buffer= new Byte[length];
          fixed ( Byte* pb2= buffer )
          {
            ok= CryptApi. CryptEncryptMessage
            (
              &para,
              recipients. Length,
              ppf1,
              pb1,
              content. Length,
              pb2,
              &length
            );
            if( !ok )
              throw new CertificateException( Win32Native. GetLastErrorText( ) );
          }
          // Copying into an exactly sized array drops any unused tail reported by the second call.
          Byte[ ] result= new Byte[length];
          Array. Copy ( buffer, 0x00000000, result, 0x00000000, length );
          return result;
        }
      }
      finally
      {
        // Runs on success and on failure. Each recipient context is released with
        // CertFreeCertificateContext, so the references the caller passed in belong to this method
        // after the call.
        cleanup. b( );
        for ( Int32 i= 0x00000000; i < certs. Length; i++ )
        {
          if( certs[i] != null )
          {
            CertContextFactory. a( recipients[i] );
            CryptApi. CertFreeCertificateContext( certs[i] );
            certs[i]= null;
          }
        }
      }
    }
    /// <summary>
    /// Decrypts with keys found in a single certificate store, using the same two-call sizing
    /// pattern as EncryptMessage.
    /// </summary>
    internal unsafe static Byte[ ] DecryptMessage( Byte[ ] encrypted, IntPtr certStore )
    {
      fixed ( Byte* pb= encrypted )
      {
        PacketBuffer para= new PacketBuffer( );
        para. Offset= sizeof ( PacketBuffer );
        para. Size= MessageEncodingType;
        // Declares one store. Data points at the local certStore parameter, so this address stays
        // valid only inside this method.
        para. Capacity= 0x00000001;
        para. Data= (void**) &certStore;
        Int32 length;
        // The sizing call has a null output buffer, and its error message includes the numeric
        // last-error code ahead of the text.
        Boolean ok= CryptApi. CryptDecryptMessage
        (
          &para,
          pb,
          encrypted. Length,
          null,
          &length,
          null
        );
        if( !ok )
          throw new CertificateException( Win32Native. GetLastErrorCode( ) + ": " + Win32Native. GetLastErrorText( ) );
        Byte[ ] buffer= new Byte[length];
        fixed ( Byte* pb0= buffer )
        {
          ok= CryptApi. CryptDecryptMessage
          (
            &para,
            pb,
            encrypted. Length,
            pb0,
            &length,
            null
          );
          if( !ok )
            throw new CertificateException( Win32Native. GetLastErrorCode( ) + ": " + Win32Native. GetLastErrorText( ) );
        }
        // Trims to the length reported by the second call.
        Byte[ ] result= new Byte[length];
        Array. Copy ( buffer, 0x00000000, result, 0x00000000, length );
        return result;
      }
    }
  }
}
