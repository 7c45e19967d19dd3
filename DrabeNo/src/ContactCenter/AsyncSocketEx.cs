/*
 * Wraps a native socket object from AsyncSocketEx.dll through P/Invoke so managed code can
 * connect, send text or bytes and react to parsed incoming commands. Each instance owns one native
 * handle, created in the constructor and deleted once by Dispose or the finalizer under
 * m_SocketHandleLock; other methods pass that handle to a DLL export. Registering a handler gives
 * the DLL both the caller's delegate and a private wrapper. The DLL calls the wrapper with that
 * delegate, and the wrapper converts native strings and forwards the call. Data payloads can only
 * be read or dropped inside the callback, while the wrapper has set the current offsets.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace ContactCenter
{
    /// <summary>
    /// Holds references to every delegate handed to native code. The DLL keeps function pointers to
    /// them for later callbacks, and a delegate must stay reachable while native code may still
    /// call it.
    /// </summary>
    public class AsyncSocketEx : IDisposable
    {
        /// <summary>
        /// Deletes the native object and zeroes the handle under the same lock the finalizer uses.
        /// Whichever runs first frees the object, and the other sees zero and does nothing; a
        /// second Dispose call is likewise harmless.
        /// </summary>
        public void Dispose()
        {
            bool bLock = false;
            try
            {
                // This overload sets bLock only once the lock is actually taken, so the finally
                // block releases it only if it was acquired.
                Monitor.Enter(m_SocketHandleLock, ref bLock);
                // ------------------------------
                if (m_SocketHandle != IntPtr.Zero)
                {
                    _Delete(m_SocketHandle);
                    // Zeroing marks the native object as released; SendLock also checks for zero
                    // before asking the DLL for a lock.
                    m_SocketHandle = IntPtr.Zero;
                }
            }
            finally
            {
                if (bLock)
                    Monitor.Exit(m_SocketHandleLock);
            } // end finally
        } // end dispose


        #region private data
        /// <summary>
        /// Guards creation and deletion of the native handle; only the constructor, Dispose and the
        /// finalizer take it.
        /// </summary>
        protected Object m_SocketHandleLock = new Object();
        /// <summary>
        /// Native socket object returned by New; zero means not created or already deleted.
        /// </summary>
        protected IntPtr m_SocketHandle = IntPtr.Zero;

        /// <summary>
        /// One wrapper is added per AddTextCommandHandler call and none are removed. This keeps
        /// each wrapper handed to the DLL reachable for the lifetime of this instance.
        /// </summary>
        protected List<_TextCommandDelegateWrapper> m_TextCommandDelegateWrappers = new List<_TextCommandDelegateWrapper>();
        /// <summary>
        /// Per command name, holds the multicast delegate built from every text handler registered
        /// for it. This combined delegate is what the DLL receives as the actual target.
        /// </summary>
        protected Dictionary<string, TextCommandDelegate> m_TextCommandDelegates = new Dictionary<string, TextCommandDelegate>();

        /// <summary>
        /// Both stay -1 except while OnDataCommandDelegateWrapper is running. That is how
        /// GetCurrentData and RemoveCommandFromBuffer tell whether they are inside a data callback.
        /// </summary>
        protected int m_CurrentDataOverhead = -1; // not ok to expose, DLL frees buffer, use GetCurrentData instead
        protected int m_CurrentDataReceived = -1; // not ok to expose, DLL frees buffer, use GetCurrentData instead
        /// <summary>
        /// Same role as the text wrapper list: one entry per data handler registration, kept so the
        /// DLL's function pointers stay valid.
        /// </summary>
        protected List<_DataCommandDelegateWrapper> m_DataCommandDelegateWrappers = new List<_DataCommandDelegateWrapper>();
        /// <summary>
        /// Unlike the text map, each data registration overwrites the entry for its command instead
        /// of combining delegates.
        /// </summary>
        protected Dictionary<string, DataCommandDelegate> m_DataCommandDelegates = new Dictionary<string, DataCommandDelegate>();

        /// <summary>
        /// Each native event has a wrapper field and a delegate field, both passed to the DLL and
        /// kept here so they stay reachable. The setters extend the delegate with += but replace
        /// the wrapper.
        /// </summary>
        protected _SocketEventDelegateWrapper m_ConnectedDelegateWrapper;
        protected SocketEventDelegate m_ConnectedDelegate;

        protected _SocketEventDelegateWrapper m_ClosedDelegateWrapper;
        protected SocketEventDelegate m_ClosedDelegate;

        /// <summary>
        /// Same wrapper/delegate pairing as the connect and close events, used for the server time
        /// shift callback.
        /// </summary>
        protected _ServerTimeShiftChangedDelegateWrapper m_ServerTimeShiftChangedDelegateWrapper;
        protected ServerTimeShiftChangedDelegate m_ServerTimeShiftChangedDelegate;


        /// <summary>
        /// One wrapper/delegate pair per error setter below; each follows the same
        /// accumulate-and-rebind pattern as the socket event pairs.
        /// </summary>
        protected _SocketErrorDelegateWrapper m_ErrorDelegateWrapperCommandNotFound;
        protected SocketErrorDelegate m_ErrorDelegateCommandNotFound;
        protected _SocketErrorDelegateWrapper m_ErrorDelegateWrapperCommandNotAllowed;
        protected SocketErrorDelegate m_ErrorDelegateCommandNotAllowed;
        protected _SocketErrorDelegateWrapper m_ErrorDelegateWrapperCommandInvalidArgumentCount;
        protected SocketErrorDelegate m_ErrorDelegateCommandInvalidArgumentCount;
        protected _SocketErrorDelegateWrapper m_ErrorDelegateWrapperProcessCommandError;
        protected SocketErrorDelegate m_ErrorDelegateProcessCommandError;
        #endregion


        #region DLL Interface
        #region WinAPI
        // win32 time functions
        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetAutoSyncOnSystemTimeChanged", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetAutoSyncOnSystemTimeChanged(Boolean bAutoSync);
        #endregion // WinAPI


        #region socket functions
        /// <summary>
        /// Static export that needs no socket handle; it returns a port number computed by the DLL
        /// for the given host and client type.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "FindPort", CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 _FindPort([MarshalAs(UnmanagedType.LPWStr)] string HostAddress, [MarshalAs(UnmanagedType.LPWStr)] string ClientType);


        /// <summary>
        /// Allocates the native socket object; its handle must later be passed to Delete exactly
        /// once.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "New", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr _New();

        /// <summary>
        /// Returns 1 on success; Create treats any other value as failure.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "Create", CallingConvention = CallingConvention.StdCall)]
        static extern int _Create(IntPtr SocketHandle, UInt32 Port);

        [DllImport("AsyncSocketEx.dll", EntryPoint = "Delete", CallingConvention = CallingConvention.StdCall)]
        static extern void _Delete(IntPtr SocketHandle);


        [DllImport("AsyncSocketEx.dll", EntryPoint = "Connect", CallingConvention = CallingConvention.StdCall)]
        static extern int _Connect(IntPtr SocketHandle, [MarshalAs(UnmanagedType.LPWStr)] string HostAddress, UInt32 HostPort);

        [DllImport("AsyncSocketEx.dll", EntryPoint = "Disconnect", CallingConvention = CallingConvention.StdCall)]
        static extern void _Disconnect(IntPtr SocketHandle);

        /// <summary>
        /// Returns 1 when connected; IsConnected maps every other value to false.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "IsConnected", CallingConvention = CallingConvention.StdCall)]
        static extern int _IsConnected(IntPtr SocketHandle);
        

        [DllImport("AsyncSocketEx.dll", EntryPoint = "GetLastSocketError", CallingConvention = CallingConvention.StdCall)]
        static extern int _GetLastError(IntPtr SocketHandle);


        [DllImport("AsyncSocketEx.dll", EntryPoint = "SendText", CallingConvention = CallingConvention.StdCall)]
        static extern void _SendText(IntPtr SocketHandle, [MarshalAs(UnmanagedType.LPWStr)] string Text);

        /// <summary>
        /// Size is passed separately because a managed byte[] marshals as a bare pointer to its
        /// elements.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "SendData", CallingConvention = CallingConvention.StdCall)]
        static extern void _SendData(IntPtr SocketHandle, byte[] Data, uint Size);
        #endregion


        #region socket events
        // OnConnect, OnClose
        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetConnectedHandler", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetConnectedHandler(IntPtr SocketHandle, _SocketEventDelegateWrapper DelegateWrapper, SocketEventDelegate ActualDelegate);

        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetClosedHandler", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetClosedHandler(IntPtr SocketHandle, _SocketEventDelegateWrapper DelegateWrapper, SocketEventDelegate ActualDelegate);


        // server time shift changed
        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetHandlerServerTimeShiftChanged", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetHandlerServerTimeShiftChanged(IntPtr SocketHandle, _ServerTimeShiftChangedDelegateWrapper DelegateWrapper, ServerTimeShiftChangedDelegate ActualDelegate);
        #endregion


        #region Receive text/data delegates
        // OnReceive
        [DllImport("AsyncSocketEx.dll", EntryPoint = "AddReceiveTextHandler", CallingConvention = CallingConvention.StdCall)]
        static extern void _AddReceiveTextHandler(IntPtr SocketHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string Command,
            VerifyParametersType VerifyType, int[] arrParameterCounts, int nParameterCountsLength,
            _TextCommandDelegateWrapper DelegateWrapper, TextCommandDelegate ActualDelegate);

        /// <summary>
        /// Takes the same parameters as the text variant. The wrapper type differs because data
        /// callbacks also receive an overhead, a byte count and a pointer to an out flag.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "AddReceiveDataHandler", CallingConvention = CallingConvention.StdCall)]
        static extern void _AddReceiveDataHandler(IntPtr SocketHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string Command,
            VerifyParametersType VerifyType, int[] arrParameterCounts, int nParameterCountsLength, 
            _DataCommandDelegateWrapper DelegateWrapper, DataCommandDelegate ActualDelegate);
        #endregion


        #region Error delegates
        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetErrorHandlerCommandNotFound", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetErrorHandlerCommandNotFound(IntPtr SocketHandle, _SocketErrorDelegateWrapper DelegateWrapper, SocketErrorDelegate ActualDelegate);

        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetErrorHandlerCommandNotAllowed", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetErrorHandlerCommandNotAllowed(IntPtr SocketHandle, _SocketErrorDelegateWrapper DelegateWrapper, SocketErrorDelegate ActualDelegate);
        
        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetErrorHandlerCommandInvalidArgumentCount", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetErrorHandlerCommandInvalidArgumentCount(IntPtr SocketHandle, _SocketErrorDelegateWrapper DelegateWrapper, SocketErrorDelegate ActualDelegate);

        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetErrorHandlerProcessCommandError", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetErrorHandlerProcessCommandError(IntPtr SocketHandle, _SocketErrorDelegateWrapper DelegateWrapper, SocketErrorDelegate ActualDelegate);
        #endregion


        #region Data handling
        /// <summary>
        /// Drops LengthCommand bytes of the current command from the native receive buffer.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "RemoveCommandFromBuffer", CallingConvention = CallingConvention.StdCall)]
        static extern void _RemoveCommandFromBuffer(IntPtr SocketHandle, UInt32 LengthCommand);

        /// <summary>
        /// Returns a pointer into the DLL's own receive buffer at Offset; the memory belongs to the
        /// DLL, not to managed code.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "GetData", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr _GetData(IntPtr SocketHandle, UInt32 Offset);
        #endregion


        #region timeshift
        [DllImport("AsyncSocketEx.dll", EntryPoint = "GetTimeOffset", CallingConvention = CallingConvention.StdCall)]
        static extern int _GetTimeOffset(IntPtr SocketHandle);
        #endregion


        #region security
        /// <summary>
        /// The caller allocates the output buffer and states its size in bytes; GetSafeString frees
        /// that buffer after copying the result.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "GetSafeString", CallingConvention = CallingConvention.StdCall)]
        static extern void _GetSafeString([MarshalAs(UnmanagedType.LPWStr)] string Text, IntPtr pSafeText, Int32 nLengthSafeTextInBytes);

        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetInputTracePath", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetInputTracePath(IntPtr SocketHandle, [MarshalAs(UnmanagedType.LPWStr)] string Path);

        [DllImport("AsyncSocketEx.dll", EntryPoint = "SetOutputTracePath", CallingConvention = CallingConvention.StdCall)]
        static extern void _SetOutputTracePath(IntPtr SocketHandle, [MarshalAs(UnmanagedType.LPWStr)] string Path);

        [DllImport("AsyncSocketEx.dll", EntryPoint = "EncryptString", CallingConvention = CallingConvention.StdCall)]
        static extern void _EncryptString([MarshalAs(UnmanagedType.LPWStr)] string inputStr, IntPtr outputStr, Int32 nLengthInBytes);
        #endregion


        #region thread safety
        /// <summary>
        /// Returns a lock handle that SendLock.Dispose later passes to ReleaseSendLock; a zero
        /// handle is treated as no lock held.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "GetSendLock", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr _GetSendLock(IntPtr SocketHandle, UInt32 Timeout);

        [DllImport("AsyncSocketEx.dll", EntryPoint = "ReleaseSendLock", CallingConvention = CallingConvention.StdCall)]
        static extern void _ReleaseSendLock(IntPtr LockHandle);
        #endregion


        #region events
        /// <summary>
        /// Takes no socket handle, so the call is not tied to any one instance.
        /// </summary>
        [DllImport("AsyncSocketEx.dll", EntryPoint = "PumpMessages", CallingConvention = CallingConvention.StdCall)]
        static extern void _PumpMessages();
        #endregion

        #endregion // DLL Interface


        #region public interface
        #region Public constants, enums and structures

        /// <summary>
        /// Receives the command's parameters as managed strings, already converted from the native
        /// pointer array by OnTextCommandDelegateWrapper.
        /// </summary>
        public delegate void TextCommandDelegate(string[] Parameters);

        /// <summary>
        /// bDataFollows starts false in each callback. Whatever the handler leaves in it is written
        /// back to the DLL as 1 or 0.
        /// </summary>
        public delegate void DataCommandDelegate(string[] Parameters, int nBytesReceived, ref bool bDataFollows);

        /// <summary>
        /// Receives the native error code that the DLL reports with the connect or close event.
        /// </summary>
        public delegate void SocketEventDelegate(int nErrorCode);

        public delegate void ServerTimeShiftChangedDelegate(int nNewShift_sec);

        /// <summary>
        /// Receives three strings that the DLL passes as UTF-16 and that are marshalled before the
        /// handler runs.
        /// </summary>
        public delegate void SocketErrorDelegate(string Command, string Parameters, string ErrorInfo);

        /// <summary>
        /// Values are implicit: none is 0, minimum_count is 1 and counts is 2. The enum reaches the
        /// DLL as its integer value.
        /// </summary>
        public enum VerifyParametersType
        {
            none = 0,       // don't perform verification of parameter counts

            minimum_count,  // expected count is minimum

            counts          // expected count is actual, multiple parameter counts may be specified
        } // end enum VerifyType
        #endregion


        /// <summary>
        /// Releases the native object if Dispose was never called. The zero check under the lock
        /// keeps the object from being deleted a second time.
        /// </summary>
        ~AsyncSocketEx()
        {
            bool bLock = false;
            try
            {
                Monitor.Enter(m_SocketHandleLock, ref bLock);
                // ------------------------------
                if (m_SocketHandle != IntPtr.Zero)
                {
                    _Delete(m_SocketHandle);
                    m_SocketHandle = IntPtr.Zero;
                }
            }
            finally
            {
                if (bLock)
                    Monitor.Exit(m_SocketHandleLock);
            } // end finally
           
        } // end destructor


        #region socket functions
        /// <summary>
        /// The native object is created here, so every instance holds a handle from the start, and
        /// Create and Connect then act on that handle.
        /// </summary>
        public AsyncSocketEx()
        {
            bool bLock = false;
            try
            {
                Monitor.Enter(m_SocketHandleLock, ref bLock);
                // ------------------------------
                m_SocketHandle = _New();
            }
            finally
            {
                if (bLock)
                    Monitor.Exit(m_SocketHandleLock);
            } // end finally
        } // end constructor


        /// <summary>
        /// Static, so it can be called before any instance exists.
        /// </summary>
        public static UInt32 FindPort(string HostAddress, string ClientType)
        {
            return _FindPort(HostAddress, ClientType);
        } //end public function


        /// <summary>
        /// Passes port 0 to the DLL and reports success only when the DLL returns exactly 1.
        /// </summary>
        public Boolean Create()
        {
            return _Create(m_SocketHandle, 0) == 1;
        } // end public function


        /// <summary>
        /// Returns true both for immediate success and when the connect is still pending, so a true
        /// result does not by itself mean the socket is connected. HostPort is cast to UInt32, so
        /// 8080 arrives as 8080.
        /// </summary>
        public Boolean Connect(string HostAddress, Int32 HostPort)
        {
            // Return true for no error or "0" and also for this special non error 10035.
            int nError = _Connect(m_SocketHandle, HostAddress, (UInt32)HostPort);
            // Casting the .NET SocketError member gives the Winsock code to compare against. Any
            // other nonzero code makes Connect return false.
            bool bIgnoreErrorsWhichJustIndicateThatConnectIsInProgress =    (   ( nError == 0 ) ||      // no error
                                                                                ( nError == (int)SocketError.WouldBlock ) );     // "operation would block", in these cases connect()/OnConnect handle the issue                                                                                                
            return bIgnoreErrorsWhichJustIndicateThatConnectIsInProgress;
        } // end public function


        public void Disconnect()
        {
            _Disconnect(m_SocketHandle);
        } // end public function


        public Boolean IsConnected()
        {
            return _IsConnected(m_SocketHandle) == 1;
        } // end public function


        public int GetLastError()
        {
            return _GetLastError(m_SocketHandle);
        } // end public function


        /// <summary>
        /// Text always goes through string.Format, even with no args, so literal braces must be
        /// doubled. SendText("a{{b}}") sends "a{b}", while a lone "{" throws FormatException before
        /// anything is sent.
        /// </summary>
        public void SendText(string Text, params object[] args)
        {
            _SendText(m_SocketHandle, string.Format(Text, args));
        } // end public function overload


        /// <summary>
        /// Returns the DLL's transformed copy of Text; null is treated as an empty string.
        /// </summary>
        static public string GetSafeString(string Text)
        {
            if (Text == null)
                Text = "";

            // Sizes the output for Text.Length + 2 UTF-16 characters at 2 bytes each. For "abc"
            // that is (3 + 2) * 2 = 10 bytes, room for five characters including the terminator.
            int nLengthInBytes = (Text.Length + 2) * 2;
            IntPtr pSafeText = Marshal.AllocHGlobal(nLengthInBytes);
            _GetSafeString(Text, pSafeText, nLengthInBytes);
            // PtrToStringAuto reads up to the first null character, so the result is whatever the
            // DLL wrote before its terminator.
            string safeText = Marshal.PtrToStringAuto(pSafeText);
            Marshal.FreeHGlobal(pSafeText);
            return safeText;
        }

        /// <summary>
        /// An empty array sends nothing, and a null array throws at Data.Length before reaching the
        /// DLL.
        /// </summary>
        public void SendData(byte[] Data)
        {
            if (Data.Length > 0)
                _SendData(m_SocketHandle, Data, (UInt32)Data.Length);
        } // end public function
        #endregion

        
        #region Connected/Closed handlers
        /// <summary>
        /// Native code calls through this signature with the user delegate as the first argument,
        /// so one wrapper method can serve any SocketEventDelegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void _SocketEventDelegateWrapper(SocketEventDelegate ActualDelegate, Int32 nErrorCode);


        private void OnSocketConnectedDelegateWrapper(SocketEventDelegate ActualDelegate, Int32 nErrorCode)
        {
            // just forward the call to the target delegate
            // maybe this method could be used to perform some
            // more sanity checks
            ActualDelegate(nErrorCode);
        } // end internal function


        /// <summary>
        /// Each call adds Delegate to the existing chain, then re-registers the whole chain, so
        /// earlier handlers keep firing. Registering the same delegate twice makes it run twice per
        /// event.
        /// </summary>
        public void SetConnectedHandler(SocketEventDelegate Delegate)
        {
            m_ConnectedDelegate += Delegate;
            // Stored in a field so the function pointer given to the DLL stays valid after this
            // call returns.
            m_ConnectedDelegateWrapper = OnSocketConnectedDelegateWrapper;
            _SetConnectedHandler(m_SocketHandle, m_ConnectedDelegateWrapper, m_ConnectedDelegate);
        } // end public function


        private void OnSocketClosedDelegateWrapper(SocketEventDelegate ActualDelegate, Int32 nErrorCode)
        {
            // just forward the call to the target delegate
            // maybe this method could be used to perform some
            // more sanity checks
            ActualDelegate(nErrorCode);
        } // end internal function


        public void SetClosedHandler(SocketEventDelegate Delegate)
        {
            m_ClosedDelegate += Delegate;
            m_ClosedDelegateWrapper = OnSocketClosedDelegateWrapper;
            _SetClosedHandler(m_SocketHandle, m_ClosedDelegateWrapper, m_ClosedDelegate);
        } // end public function
        #endregion


        #region server time shift changed (if tools connected/disconnected)
        /// <summary>
        /// Same forwarding pattern as the socket event wrapper, with the new shift as the only
        /// payload.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void _ServerTimeShiftChangedDelegateWrapper(ServerTimeShiftChangedDelegate ActualDelegate, Int32 nNewShift_sec);


        private void OnServerTimeShiftChangedDelegateWrapper(ServerTimeShiftChangedDelegate ActualDelegate, Int32 nNewOffset_sec)
        {
            ActualDelegate(nNewOffset_sec);
        } // end internal function


        /// <summary>
        /// Accumulates like SetConnectedHandler: the DLL always receives the full chain of time
        /// shift handlers added so far.
        /// </summary>
        public void SetServerTimeShiftChangedHandler(ServerTimeShiftChangedDelegate Delegate)
        {
            m_ServerTimeShiftChangedDelegate += Delegate;
            m_ServerTimeShiftChangedDelegateWrapper = OnServerTimeShiftChangedDelegateWrapper;
            _SetHandlerServerTimeShiftChanged(m_SocketHandle, m_ServerTimeShiftChangedDelegateWrapper, m_ServerTimeShiftChangedDelegate);
        } // end public function
        #endregion


        #region TextCommandHandling
        /// <summary>
        /// Parameters points to Size native string pointers. Each is copied into a managed string
        /// before the handler runs, so the handler never touches DLL memory. For Size 3 it copies
        /// three pointers and builds a three-element array.
        /// </summary>
        private void OnTextCommandDelegateWrapper(TextCommandDelegate ActualDelegate, IntPtr Parameters, UInt32 Size)
        {
            // When Size is 0, the arrays are empty and Marshal.Copy copies nothing, so the handler
            // gets an empty array rather than null.
            IntPtr[] pStrings = new IntPtr[Size];
            string[] s = new string[Size];
            Marshal.Copy(Parameters, pStrings, 0, (int)Size);
            for( uint i=0; i<Size; ++i )
                s[i] = Marshal.PtrToStringAuto(pStrings[i]);
            ActualDelegate(s);
        } // end internal function



        /// <summary>
        /// Declared StdCall so the function pointer created from it matches the convention the DLL
        /// calls with.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void _TextCommandDelegateWrapper(TextCommandDelegate ActualDelegate, IntPtr Parameters, UInt32 Size);


        /// <summary>
        /// Shorthand for the counts mode with a single exact count.
        /// </summary>
        public void AddTextCommandHandler(string Command, Int32 ExpectedParameterCount, TextCommandDelegate Delegate)
        {
            // This merges the delegates into the existing list of delegates.
            if (m_TextCommandDelegates.ContainsKey(Command))
                m_TextCommandDelegates[Command] += Delegate;
            else
                m_TextCommandDelegates[Command] = Delegate;

            // A fresh wrapper is made per registration, and adding it to the list keeps it alive.
            _TextCommandDelegateWrapper Delegatewrapper = OnTextCommandDelegateWrapper;
            m_TextCommandDelegateWrappers.Add(Delegatewrapper);

            // For ExpectedParameterCount 2 this builds { 2 }, so under counts only commands with
            // exactly two parameters reach the handler.
            int[] ParameterCounts = new int[] { ExpectedParameterCount };
            // Passes the combined delegate for Command, not just the new one, so the DLL's
            // registration carries every handler added so far.
            _AddReceiveTextHandler(m_SocketHandle, Command, VerifyParametersType.counts, ParameterCounts, ParameterCounts.Length, Delegatewrapper, m_TextCommandDelegates[Command]);
        } // end public function
        
        
        /// <summary>
        /// arrParameterCounts must not be null because its Length is read. Under counts it lists
        /// each allowed count; under minimum_count it gives the expected minimum.
        /// </summary>
        public void AddTextCommandHandler(string Command, VerifyParametersType VerifyType, int[] arrParameterCounts, TextCommandDelegate Delegate)
        {
            // This merges the delegates into the existing list of delegates.
            if (m_TextCommandDelegates.ContainsKey(Command))
                m_TextCommandDelegates[Command] += Delegate;
            else
                m_TextCommandDelegates[Command] = Delegate;

            _TextCommandDelegateWrapper Delegatewrapper = OnTextCommandDelegateWrapper;
            m_TextCommandDelegateWrappers.Add(Delegatewrapper);
            _AddReceiveTextHandler(m_SocketHandle, Command, 
                VerifyType, arrParameterCounts, arrParameterCounts.Length, 
                Delegatewrapper, m_TextCommandDelegates[Command]);
        } // end public function
        #endregion


        #region DataCommandHandling
        // Boolean = BOOL in anything exported to an API
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void _DataCommandDelegateWrapper(DataCommandDelegate ActualDelegate,
            IntPtr Parameters, UInt32 Size,
            Int32 nOverhead, Int32 nBytesReceived, IntPtr bRefDataFollows);


        /// <summary>
        /// Converts parameters like the text wrapper. It also publishes nOverhead and
        /// nBytesReceived in fields while the handler runs, then writes the handler's bDataFollows
        /// back through the native pointer.
        /// </summary>
        private void OnDataCommandDelegateWrapper(DataCommandDelegate ActualDelegate, 
            IntPtr Parameters, UInt32 Size, 
            Int32 nOverhead, Int32 nBytesReceived, IntPtr bRefDataFollows)
        {
            IntPtr[] pStrings = new IntPtr[Size];
            string[] s = new string[Size];
            Marshal.Copy(Parameters, pStrings, 0, (int)Size);
            for (uint i=0; i<Size; ++i)
                s[i] = Marshal.PtrToStringAuto(pStrings[i]);

            bool bDataFollows = false;

            // These values let GetCurrentData and RemoveCommandFromBuffer find the payload while
            // the handler runs.
            m_CurrentDataOverhead = nOverhead;  // hackery for data retrieval
            m_CurrentDataReceived = nBytesReceived;

            ActualDelegate(s, nBytesReceived, ref (bDataFollows));

            // Reset to -1 so calls made after the handler returns get null or do nothing.
            m_CurrentDataOverhead = -1;         // hackery for data retrieval
            m_CurrentDataReceived = -1;

            // Writes a 4-byte integer, matching a native BOOL rather than a one-byte bool.
            Marshal.WriteInt32(bRefDataFollows, (bDataFollows ? 1 : 0));

        } // end internal function


        /// <summary>
        /// Registering again for the same Command replaces the previous handler in the map instead
        /// of merging it.
        /// </summary>
        public void AddDataCommandHandler(string Command, Int32 ExpectedParameterCount, DataCommandDelegate Delegate)
        {
            m_DataCommandDelegates[Command] = Delegate;

            _DataCommandDelegateWrapper Delegatewrapper = OnDataCommandDelegateWrapper;
            m_DataCommandDelegateWrappers.Add(Delegatewrapper);

            // For ExpectedParameterCount 1 this builds { 1 }, checked by the DLL in counts mode.
            int[] ParameterCounts = new int[] { ExpectedParameterCount };

            _AddReceiveDataHandler(m_SocketHandle, Command, VerifyParametersType.counts, ParameterCounts, ParameterCounts.Length, Delegatewrapper, m_DataCommandDelegates[Command]);
        } // end public function
        
        
        /// <summary>
        /// Same as the other overload but with caller-chosen verification; arrParameterCounts must
        /// not be null because its Length is read.
        /// </summary>
        public void AddDataCommandHandler(string Command, VerifyParametersType VerifyType, int[] arrParameterCounts, DataCommandDelegate Delegate)
        {
            m_DataCommandDelegates[Command] = Delegate;

            _DataCommandDelegateWrapper Delegatewrapper = OnDataCommandDelegateWrapper;
            m_DataCommandDelegateWrappers.Add(Delegatewrapper);
            
            _AddReceiveDataHandler(m_SocketHandle, Command, 
                VerifyType, arrParameterCounts, arrParameterCounts.Length, 
                Delegatewrapper, m_DataCommandDelegates[Command]);
        } // end public function


        /// <summary>
        /// Returns null when called outside a data handler, or when the overhead or the received
        /// count is not positive. With nMaxBytes at 0, or above the received count, the whole
        /// payload is copied. For example, with an overhead of 12 and 100 bytes received, it copies
        /// 100 bytes read from offset 12 of the native buffer.
        /// </summary>
        public byte[] GetCurrentData(int nMaxBytes = 0)
        {
            if ((m_CurrentDataOverhead <= 0) || (m_CurrentDataReceived <= 0))
                return null;

            if (nMaxBytes == 0 || nMaxBytes > m_CurrentDataReceived)
                nMaxBytes = m_CurrentDataReceived;

            // The overhead is the payload's offset within the DLL buffer, so the returned pointer
            // is at the first payload byte.
            IntPtr pData = _GetData(m_SocketHandle, (UInt32)m_CurrentDataOverhead);
            byte[] arrData = new byte[nMaxBytes];
            // Copies into a managed array so the returned bytes do not depend on native memory.
            Marshal.Copy(pData, arrData, 0, nMaxBytes);
            return arrData;
        } // end public function


        /// <summary>
        /// A ByteCount of 0 or less drops the whole current command, overhead included. With an
        /// overhead of 12 and 100 bytes received, it removes 112 bytes. A positive ByteCount is
        /// passed through unchanged.
        /// </summary>
        public void RemoveCommandFromBuffer(Int32 ByteCount)
        {
            // Outside a data callback both fields are -1, so nothing is removed.
            if ((m_CurrentDataOverhead > 0) || (m_CurrentDataReceived > 0))
            {
                if (ByteCount <= 0)
                    _RemoveCommandFromBuffer(m_SocketHandle, (UInt32)(m_CurrentDataOverhead + m_CurrentDataReceived));
                else
                    _RemoveCommandFromBuffer(m_SocketHandle, (UInt32)ByteCount);
            }
        } // end public function


        /// <summary>
        /// Returns the time offset the DLL keeps for this socket handle.
        /// </summary>
        public Int32 GetTimeOffset()
        {
            return _GetTimeOffset(m_SocketHandle);
        } // end public function
        #endregion


        #region error handling
        /// <summary>
        /// The three native wide strings are marshalled into managed strings before the wrapper
        /// runs, so handlers never see native pointers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void _SocketErrorDelegateWrapper(SocketErrorDelegate ActualDelegate,
            [MarshalAs(UnmanagedType.LPWStr)] string Command,
            [MarshalAs(UnmanagedType.LPWStr)] string Parameters,
            [MarshalAs(UnmanagedType.LPWStr)] string ErrorInfo);


        private void OnErrorCommandNotFoundDelegateWrapper(SocketErrorDelegate ActualDelegate, string Command, string Parameters, string ErrorInfo)
        {
            ActualDelegate(Command, Parameters, ErrorInfo);
        } // delegate
        /// <summary>
        /// Follows the same accumulate-and-rebind pattern as SetConnectedHandler. The three error
        /// setters below work the same way for their own export.
        /// </summary>
        public void SetErrorHandlerCommandNotFound(SocketErrorDelegate Delegate)
        {
            m_ErrorDelegateCommandNotFound += Delegate;
            m_ErrorDelegateWrapperCommandNotFound = OnErrorCommandNotFoundDelegateWrapper;
            _SetErrorHandlerCommandNotFound(m_SocketHandle, m_ErrorDelegateWrapperCommandNotFound, m_ErrorDelegateCommandNotFound);
        } // delegate


        private void OnErrorCommandNotAllowedDelegateWrapper(SocketErrorDelegate ActualDelegate, string Command, string Parameters, string ErrorInfo)
        {
            ActualDelegate(Command, Parameters, ErrorInfo);
        } // delegate
        public void SetErrorHandlerCommandNotAllowed(SocketErrorDelegate Delegate)
        {
            m_ErrorDelegateCommandNotAllowed += Delegate;
            m_ErrorDelegateWrapperCommandNotAllowed = OnErrorCommandNotAllowedDelegateWrapper;
            _SetErrorHandlerCommandNotAllowed(m_SocketHandle, m_ErrorDelegateWrapperCommandNotAllowed, m_ErrorDelegateCommandNotAllowed);
        } // delegate


        private void OnErrorCommandInvalidArgumentCountDelegateWrapper(SocketErrorDelegate ActualDelegate, string Command, string Parameters, string ErrorInfo)
        {
            ActualDelegate(Command, Parameters, ErrorInfo);
        } // delegate
        public void SetErrorHandlerCommandInvalidArgumentCount(SocketErrorDelegate Delegate)
        {
            m_ErrorDelegateCommandInvalidArgumentCount += Delegate;
            m_ErrorDelegateWrapperCommandInvalidArgumentCount = OnErrorCommandInvalidArgumentCountDelegateWrapper;
            _SetErrorHandlerCommandInvalidArgumentCount(m_SocketHandle, m_ErrorDelegateWrapperCommandInvalidArgumentCount, m_ErrorDelegateCommandInvalidArgumentCount);
        } // delegate


        private void OnErrorProcessCommandErrorDelegateWrapper(SocketErrorDelegate ActualDelegate, string Command, string Parameters, string ErrorInfo)
        {
            ActualDelegate(Command, Parameters, ErrorInfo);
        } // delegate
        public void SetErrorHandlerProcessCommandError(SocketErrorDelegate Delegate)
        {
            m_ErrorDelegateProcessCommandError += Delegate;
            m_ErrorDelegateWrapperProcessCommandError = OnErrorProcessCommandErrorDelegateWrapper;
            _SetErrorHandlerProcessCommandError(m_SocketHandle, m_ErrorDelegateWrapperProcessCommandError, m_ErrorDelegateProcessCommandError);
        } // delegate
        #endregion


        #region security
        /// <summary>
        /// The DLL writes into a fixed 256-byte buffer, which holds at most 128 UTF-16 characters
        /// including the terminator. Null input is treated as an empty string.
        /// </summary>
        public string EncryptString(string inputStr)
        {
            const int OutputBufferSize = 256;
            if (inputStr == null)
                inputStr = "";
            IntPtr outputStr = Marshal.AllocHGlobal(OutputBufferSize);
            _EncryptString(inputStr, outputStr, OutputBufferSize);
            // Reads up to the first null character the DLL wrote, then the buffer is freed.
            string encrypted = Marshal.PtrToStringAuto(outputStr);
            Marshal.FreeHGlobal(outputStr);
            return encrypted;
        }
        #endregion


        #region thread safety
        /// <summary>
        /// Disposable scope around the DLL's send lock for one socket. Meant for using blocks, so
        /// the lock is released even when the body throws.
        /// </summary>
        public class SendLock : IDisposable
        {
            private IntPtr m_LockHandle = IntPtr.Zero;
            /// <summary>
            /// Passes UInt32.MaxValue as the timeout. If socket is null or its handle is zero, no
            /// lock is requested and Dispose does nothing.
            /// </summary>
            public SendLock(AsyncSocketEx socket)
            {
                if ((socket != null) && (socket.m_SocketHandle != IntPtr.Zero))
                    m_LockHandle = _GetSendLock(socket.m_SocketHandle, UInt32.MaxValue);
            }
            /// <summary>
            /// Same as the other constructor but with a caller-chosen Timeout passed to the DLL.
            /// </summary>
            public SendLock(AsyncSocketEx socket, UInt32 Timeout)
            {
                if ((socket != null) && (socket.m_SocketHandle != IntPtr.Zero))
                    m_LockHandle = _GetSendLock(socket.m_SocketHandle, Timeout);
            }
            /// <summary>
            /// Releases only a nonzero handle and then clears it, so a second Dispose call does
            /// nothing.
            /// </summary>
            public void Dispose()
            {
                if (m_LockHandle != IntPtr.Zero)
                    _ReleaseSendLock(m_LockHandle);
                m_LockHandle = IntPtr.Zero;
            }
        } // end public class
        #endregion 


        #region events
        /// <summary>
        /// Forwards to PumpMessages, which takes no socket handle and so is not specific to this
        /// instance.
        /// </summary>
        public void DoEvents()
        {
            _PumpMessages();
        } // end public function
        #endregion // events
        #endregion // public interface



        #region tools support
        /// <summary>
        /// An instance method, yet the DLL call it makes takes no socket handle.
        /// </summary>
        public void RequestTimeToolsSync()
        {
            _RequestTimeToolsSync();
        } // end public function

        [DllImport("AsyncSocketEx.dll", EntryPoint = "RequestTimeToolsSync", CallingConvention = CallingConvention.StdCall)]
        static extern void _RequestTimeToolsSync();
        #endregion
    } // end public class
} // end namespace ContactCenter
