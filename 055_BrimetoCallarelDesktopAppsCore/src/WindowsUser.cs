using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// Native methods used to determine current user information in a Windows environment.
    /// </summary>
    public static class WindowsUser
    {
        /// <summary>
        /// Passed as the server handle to every WTS call so that the calls query sessions on the
        /// local machine.
        /// </summary>
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        /// <summary>
        /// Marker for "no session found": GetActiveSessionId starts from it, and
        /// GetActiveSessionUserInfo tests against it before querying anything.
        /// </summary>
        internal const uint INVALID_SESSION_ID = 0xFFFFFFFF;

        /// <summary>
        /// A value that indicates the impersonation level that is currently in effect for the token.
        /// </summary>
        private enum SECURITY_IMPERSONATION_LEVEL : int
        {
            /// <summary>
            /// The explicit numbers must match the native enumeration because the value is passed
            /// to DuplicateTokenEx as a plain integer.
            /// </summary>
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3
        }

        /// <summary>
        /// A value that indicates the account type.
        /// </summary>
        private enum SID_NAME_USE : int
        {
            User = 1,
            Group = 2,
            Domain = 3,
            Alias = 4,
            WellKnownGroup = 5,
            DeletedAccount = 6,
            Invalid = 7,
            Unknown = 8,
            Computer = 9,
            Label = 10
        }

        /// <summary>
        /// The TOKEN_INFORMATION_CLASS enumeration type is a list of enumeration constants 
        /// that identify the type of information the function retrieves or sets.
        /// </summary>
        private enum TOKEN_INFORMATION_CLASS : int
        {
            /// <summary>
            /// Only the user class is declared because GetUsernameFromToken asks the token for
            /// nothing but its user SID.
            /// </summary>
            TokenUser = 1,
        }

        /// <summary>
        /// The TOKEN_TYPE enumeration contains values that differentiate between a primary token 
        /// and an impersonation token.
        /// </summary>
        private enum TOKEN_TYPE : int
        {
            TokenPrimary = 1,
            TokenImpersonation = 2
        }

        /// <summary>
        /// The enum that defines all the states the specific session can be.
        /// </summary>
        private enum WTS_CONNECTSTATE_CLASS
        {
            /// <summary>
            /// Members are numbered implicitly from zero, and the marshaled State field is compared
            /// against them, so their order must not change; GetActiveSessionId only looks for
            /// WTSActive.
            /// </summary>
            WTSActive,              // User logged on to WinStation
            WTSConnected,           // WinStation connected to client
            WTSConnectQuery,        // In the process of connecting to client
            WTSShadow,              // Shadowing another WinStation
            WTSDisconnected,        // WinStation logged on without client
            WTSIdle,                // Waiting for client to connect
            WTSListen,              // WinStation is listening for connection
            WTSReset,               // WinStation is being reset
            WTSDown,                // WinStation is down due to error
            WTSInit,                // WinStation in initialization
        }

        private enum WTS_INFO_CLASS
        {
            /// <summary>
            /// Implicit numbering from zero must line up with the native enumeration, and
            /// reordering would make the WTSUserName and WTSDomainName queries return other data.
            /// </summary>
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession
        }

        /// <summary>
        /// Sequential layout mirrors the native record, so Marshal.SizeOf gives the stride used to
        /// step through the array that WTSEnumerateSessions returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            public readonly UInt32 SessionID;
            /// <summary>
            /// Read as an ANSI string, matching the default character set of the
            /// WTSEnumerateSessions import.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public readonly String pWinStationName;
            public readonly WTS_CONNECTSTATE_CLASS State;
        }

        [DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx")]
        private static extern bool DuplicateTokenEx(
            IntPtr ExistingTokenHandle,
            uint dwDesiredAccess,
            IntPtr lpThreadAttributes,
            Int32 TokenType,
            Int32 ImpersonationLevel,
            ref IntPtr DuplicateTokenHandle);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hSnapshot);

        [DllImport("kernel32.dll", EntryPoint = "WTSGetActiveConsoleSessionId")]
        private static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Returns nonzero on success, which is why GetSessionUserToken compares the result against
        /// zero.
        /// </summary>
        [DllImport("Wtsapi32.dll", EntryPoint = "WTSQueryUserToken")]
        private static extern uint WTSQueryUserToken(uint SessionId, ref IntPtr phToken);

        /// <summary>
        /// Returns nonzero on success; on failure the count stays zero, so the caller's loop does
        /// not run.
        /// </summary>
        [DllImport("wtsapi32.dll", EntryPoint = "WTSEnumerateSessions", SetLastError = true)]
        private static extern Int32 WTSEnumerateSessions(
            IntPtr hServer,
            Int32 Reserved,
            Int32 Version,
            ref IntPtr ppSessionInfo,
            ref Int32 pCount);

        /// <summary>
        /// Releases buffers allocated by the WTS calls and is used both for the session array and
        /// for the queried name strings.
        /// </summary>
        [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory", SetLastError = true)]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// Binds the wide-character entry point, so returned buffers hold UTF-16 text and are read
        /// with PtrToStringUni.
        /// </summary>
        [DllImport("wtsapi32.dll", EntryPoint = "WTSQuerySessionInformationW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformationW(
            IntPtr hServer,
            uint SessionId,
            WTS_INFO_CLASS WTSInfoClass,
            out IntPtr ppBuffer,
            out uint pBytesReturned);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(
            IntPtr TokenHandle,
            TOKEN_INFORMATION_CLASS TokenInformationClass,
            IntPtr TokenInformation,
            int TokenInformationLength,
            out int ReturnLength);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool LookupAccountSid(
            string lpSystemName,
            IntPtr Sid,
            StringBuilder Name,
            ref int cchName,
            StringBuilder ReferencedDomainName,
            ref int cchReferencedDomainName,
            out SID_NAME_USE peUse);

        /// <summary>
        /// Attempts to collect user information from a Windows token.
        /// </summary>
        /// <param name="tokenHandle"></param>
        /// <returns>The user information from the token. For example: domain\user</returns>
        /// <exception cref="WindowsUserException"></exception>
        private static string GetUsernameFromToken(nint tokenHandle)
        {
            // Call GetTokenInformation first to set the size correctly.
            var bufferSize = 0;
            // This first call passes no buffer and a length of zero, so it only reports the size
            // that is needed in bufferSize; its return value is ignored on purpose.
            GetTokenInformation(tokenHandle, TOKEN_INFORMATION_CLASS.TokenUser, IntPtr.Zero, 0, out bufferSize);
            // The buffer is released in the finally block on every path, including the exception
            // paths below.
            var bufferPtr = Marshal.AllocHGlobal(bufferSize);
            
            try
            {
                // Now get the token info for our buffer with the correct buffer size.
                var returnLength = 0;
                if (!GetTokenInformation(tokenHandle, TOKEN_INFORMATION_CLASS.TokenUser, bufferPtr, bufferSize, out returnLength))
                {
                    throw new WindowsUserException($"Failed to get token information. Win32 Error: {Marshal.GetLastWin32Error()}",
                        new Win32Exception(Marshal.GetLastWin32Error()));
                }

                // The user record begins with a pointer to the SID, so reading a pointer at offset
                // zero yields the SID, which lives inside bufferPtr and is only valid until the
                // buffer is freed.
                var sidPtr = Marshal.ReadIntPtr(bufferPtr);
                var accountName = new StringBuilder();
                var domainName = new StringBuilder();
                
                var cchAccountName = 0;
                var cchDomainName = 0;
                // Uses the same two-call sizing: with no builders and zero counts, the call only
                // writes the required character counts for the name and the domain.
                LookupAccountSid(null, sidPtr, null, ref cchAccountName, null, ref cchDomainName, out _);
                // Capacity is raised to the reported counts before the second call, so the
                // marshaled builders can hold the names.
                accountName.EnsureCapacity(cchAccountName);
                domainName.EnsureCapacity(cchDomainName);
                
                if (!LookupAccountSid(null, sidPtr, accountName, ref cchAccountName, domainName, ref cchDomainName, out SID_NAME_USE sidUse))
                {
                    throw new WindowsUserException($"Failed to lookup account SID. Win32 Error: {Marshal.GetLastWin32Error()}",
                        new Win32Exception(Marshal.GetLastWin32Error()));
                }

                return $"{domainName}\\{accountName}";
            }
            finally
            {
                Marshal.FreeHGlobal(bufferPtr);
            }
        }

        /// <summary>
        /// Returns the ID of the first session in the WTSActive state and falls back to the console
        /// session; the result can still be INVALID_SESSION_ID.
        /// </summary>
        internal static uint GetActiveSessionId()
        {
            var activeSessionId = INVALID_SESSION_ID;
            var ppSessionInfo = IntPtr.Zero;
            var count = 0;

            try
            {
                // Reserved must be 0 and Version must be 1 for this call.
                if (WTSEnumerateSessions(WTS_CURRENT_SERVER_HANDLE, 0, 1, ref ppSessionInfo, ref count) != 0)
                {
                    var dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                    var current = ppSessionInfo;

                    for (int i = 0; i < count; i++)
                    {
                        // Each element is copied into a managed struct, and the pointer then
                        // advances by one struct size; with three sessions, the reads fall at
                        // offsets 0, one size and two sizes.
                        var sessionInfo = (WTS_SESSION_INFO)Marshal.PtrToStructure(current, typeof(WTS_SESSION_INFO))!;
                        current += dataSize;

                        if (sessionInfo.State == WTS_CONNECTSTATE_CLASS.WTSActive)
                        {
                            activeSessionId = sessionInfo.SessionID;
                            // Enumeration order decides the result when several sessions are
                            // active.
                            break; // Stop after finding the first active session
                        }
                    }
                }
            }
            finally
            {
                // The array is freed even when the loop breaks early or marshaling throws; the
                // structs copied earlier remain usable.
                if (ppSessionInfo != IntPtr.Zero)
                {
                    WTSFreeMemory(ppSessionInfo);
                }
            }

            // If enumeration failed or no active session found, try the fallback method
            if (activeSessionId == INVALID_SESSION_ID)
            {
                // This is used both when enumeration fails and when no session is active, and it
                // can itself return the marker value.
                activeSessionId = WTSGetActiveConsoleSessionId();
            }

            return activeSessionId;
        }

        /// <summary>
        /// Reports every failure as null instead of throwing, so GetActiveSessionUserInfo can go on
        /// to the token path.
        /// </summary>
        internal static string? GetUsernameFromSessionInfo(uint sessionId)
        {
            var userNamePtr = IntPtr.Zero;
            var domainNamePtr = IntPtr.Zero;
            try
            {
                // Query the user name
                if (!WTSQuerySessionInformationW(WTS_CURRENT_SERVER_HANDLE, sessionId, WTS_INFO_CLASS.WTSUserName, out userNamePtr, out uint bytesReturned))
                {
                    return null;
                }
                
                var userName = Marshal.PtrToStringUni(userNamePtr);
                if (string.IsNullOrEmpty(userName))
                {
                    return null;
                }

                // Query the domain name
                if (!WTSQuerySessionInformationW(WTS_CURRENT_SERVER_HANDLE, sessionId, WTS_INFO_CLASS.WTSDomainName, out domainNamePtr, out bytesReturned))
                {
                    // A failed domain query returns null and drops the user name that was already
                    // read, so the caller moves on to the token route.
                    return null;
                }
                
                var domainName = Marshal.PtrToStringUni(domainNamePtr);
                if (string.IsNullOrEmpty(domainName))
                {
                    return userName;
                }

                return $"{domainName}\\{userName}";
            }
            finally
            {
                // Both pointers start at zero, so only buffers that were actually allocated are
                // freed, whichever return was taken.
                if (userNamePtr != IntPtr.Zero)
                {
                    WTSFreeMemory(userNamePtr);
                }
                if (domainNamePtr != IntPtr.Zero)
                {
                    WTSFreeMemory(domainNamePtr);
                }
            }
        }

        /// <summary>
        /// On success, phUserToken holds a duplicated token handle that the caller must close.
        /// </summary>
        private static bool GetSessionUserToken(uint sessionId, ref IntPtr phUserToken)
        {
            var tokenHandle = IntPtr.Zero;
            var result = WTSQueryUserToken(sessionId, ref tokenHandle);
            if (result != 0)
            {
                var success = DuplicateTokenEx(tokenHandle, 0, IntPtr.Zero, (int)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, (int)TOKEN_TYPE.TokenPrimary, ref phUserToken);
                // The queried token is closed whether or not duplication succeeded, so at most the
                // duplicate remains open.
                CloseHandle(tokenHandle); // Close the original token handle as we no longer need it
                return success;
            }
            return false;
        }

        /// <summary>
        /// Gets the current username from the Windows environment. If the worker is started interactively,
        /// it will return the current console user. If the worker is running as a service, it will return
        /// the current session's user.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="WindowsUserException"></exception>
        public static string GetCurrentKey()
        {
            // This check runs before any native call, so non-Windows hosts fail with a clear
            // exception instead of a failed DLL load.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new WindowsUserException("This method can only be called on Windows.", 
                    new PlatformNotSupportedException("This method is only supported on Windows."));
            }

            string currentIdentity;
            
            // An interactive process reports its own account, while any other process reports the
            // account of the active session.
            if (Environment.UserInteractive)
            {
                currentIdentity = Environment.UserDomainName + @"\" + Environment.UserName;
            }
            else
            {
                // A WindowsUserException thrown here propagates unwrapped because it sits outside
                // the try block below.
                currentIdentity = GetActiveSessionUserInfo();
            }
            
            try
            {
                // The caller receives the encrypted identity, never the plain account name.
                return DesktopEncryption.Encrypt(currentIdentity, DesktopResourceEncryptionKeys.GetKey(), DesktopResourceEncryptionKeys.GetIV());
            }
            catch (Exception ex)
            {
                throw new WindowsUserException("An error occurred while encrypting the user information.", ex);
            }
        }

        /// <summary>
        /// This method is intended to be called from a Windows service. It will attempt to get the current session ID
        /// and then get the user information from that session. If both methods fail, it will throw an exception.
        /// </summary>
        /// <returns>The user information from the session.</returns>
        /// <exception cref="WindowsUserException"></exception>
        internal static string GetActiveSessionUserInfo()
        {
            try
            {
                uint sessionId = GetActiveSessionId();
                if (sessionId == INVALID_SESSION_ID)
                {
                    throw new WindowsUserException("No active user session found.");
                }

                // Try to get info from session first
                var sessionInfo = GetUsernameFromSessionInfo(sessionId);
                // The session query is tried first; the token route runs only when that query
                // yields null or an empty string.
                if (!string.IsNullOrEmpty(sessionInfo))
                {
                    return sessionInfo;
                }

                // If that fails, try to get from token
                var phUserToken = IntPtr.Zero;
                // The inner finally closes the duplicated token even when GetUsernameFromToken
                // throws.
                try
                {
                    if (GetSessionUserToken(sessionId, ref phUserToken))
                    {
                        return GetUsernameFromToken(phUserToken);
                    }
                }
                finally
                {
                    if (phUserToken != IntPtr.Zero)
                    {
                        CloseHandle(phUserToken);
                    }
                }

                // Reached only when the session query and the token route both came back empty.
                throw new WindowsUserException(
                    $"Failed to retrieve user information for session {sessionId}. " +
                    "Both WTSQuerySessionInformation and WTSQueryUserToken failed.");
            }
            catch (WindowsUserException)
            {
                // Exceptions already of this type pass through unchanged, and every other
                // exception is wrapped below, so callers only ever see WindowsUserException.
                throw; // Rethrow our specific exceptions as-is
            }
            catch (Exception ex)
            {
                throw new WindowsUserException("An unexpected error occurred while retrieving the active Windows user.", ex);
            }
        }
    }
}
