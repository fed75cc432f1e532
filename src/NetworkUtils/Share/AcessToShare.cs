/*
 * Connects to and disconnects from a Windows network disk share through the mpr.dll networking
 * functions, turning failure codes into AccessToShareException carrying the system's message text.
 * AddConnectionToShare marshals a NETRESOURCE into unmanaged memory and calls WNetAddConnection3
 * interactively with the owner window as parent, returning false when the user cancels.
 * RemoveConnectionToShare forcibly cancels a connection by its remote name. GetSystemMessage is
 * shared by both to look up the text for a Win32 error code.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Quest.Toad.SqlServer.NetworkUtils.Share
{
    public sealed class AcessToShare
    {
        /// <summary>
        /// Sequential layout keeps the native NETRESOURCE field order; strings marshal as pointers
        /// to UTF-16 text to match the W entry points.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpLocalName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpRemoteName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpComment;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpProvider;
        }
        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection3W")]
        private static extern int WNetAddConnection3(
            IntPtr hWnd,
            IntPtr pRes,
            [MarshalAs(UnmanagedType.LPWStr)] string lpPassword,
            [MarshalAs(UnmanagedType.LPWStr)] string lpUsername,
            int dwFlags);

        [DllImport("mpr.dll", EntryPoint = "WNetCancelConnectionW")]
        private static extern int WNetCancelConnection(
            [MarshalAs(UnmanagedType.LPWStr)] string lpRemoteName,
            int dwFlags,
            [MarshalAs(UnmanagedType.Bool)] bool bForce);

        [DllImport("kernel32.dll", EntryPoint = "FormatMessageW")]
        private static extern int FormatMessage(
            int dwFlags,
            IntPtr lpSource,
            int dwMessageId,
            int dwLanguageId,
            IntPtr lpBuffer,
            int nSize,
            IntPtr Arguments);

        private static int CONNECT_INTERACTIVE = 0x00000008;
        private static int RESOURCETYPE_DISK = 0x00000001;
        private static int RESOURCEDISPLAYTYPE_SHARE = 0x00000003;
        private static int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        private static int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        /// <summary>
        /// Win32 code returned when the user dismisses the interactive prompt.
        /// </summary>
        private static int ERROR_CANCELLED = 1223;

        public static bool AddConnectionToShare(IWin32Window owner, string path)
        {
            // Only the remote name and resource kind are set; with no local name the share is
            // connected without mapping a drive letter.
            NETRESOURCE netResource = new NETRESOURCE();
            netResource.lpRemoteName = path;
            netResource.dwType = RESOURCETYPE_DISK;
            netResource.dwDisplayType = RESOURCEDISPLAYTYPE_SHARE;

            IntPtr netResourceHandle = Marshal.AllocHGlobal(Marshal.SizeOf(netResource));
            // The block is freshly allocated, so there is no old structure for StructureToPtr to
            // free.
            Marshal.StructureToPtr(netResource, netResourceHandle, false);

            int result = WNetAddConnection3(owner.Handle,
                netResourceHandle,
                string.Empty,
                string.Empty,
                CONNECT_INTERACTIVE);

            // The strings that StructureToPtr copied out are freed with the struct.
            Marshal.DestroyStructure(netResourceHandle, typeof(NETRESOURCE));
            Marshal.FreeHGlobal(netResourceHandle);
            // Zero is success, a user cancel returns false, and any other code becomes an
            // exception with the system message.
            if (result == 0)//NO_ERROR
            {
                return true;
            }
            else if (result == ERROR_CANCELLED)
            {
                return false;
            }
            else
            {
                throw new AccessToShareException(GetSystemMessage(result), result);
            }

        }
        public static bool RemoveConnectionToShare(string path)
        {
            // Flags of zero leave stored persistent connections alone, and force set to true
            // disconnects even when files are open; every nonzero result throws.
            int rslt = WNetCancelConnection(path, 0, true);

            if (rslt == 0)//NO_ERROR
            {
                return true;
            }
            else
            {
                throw new AccessToShareException(GetSystemMessage(rslt), rslt);
            }
        }

        public static string GetSystemMessage(int systemErrorCode)
        {
            string strError = string.Empty;
            // FormatMessage returns the count of UTF-16 characters written, which is doubled into
            // bytes below; for example 30 characters copy 60 bytes.
            IntPtr Message = Marshal.AllocHGlobal(2000);
            int numChars = FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM
                                           | FORMAT_MESSAGE_IGNORE_INSERTS,
                                            IntPtr.Zero,
                                            systemErrorCode,
                                            0,
                                            Message,
                                            2000,
                                            IntPtr.Zero);
            // When the lookup fails, FormatMessage returns zero and an empty string is returned.
            if (numChars != 0)
            {
                byte[] bytes = new byte[numChars * 2];
                try
                {
                    for (int i = 0; i < (numChars * 2); i++)
                        bytes[i] = Marshal.ReadByte(Message, i);
                }
                catch (Exception)
                {
                }
                strError = System.Text.Encoding.Unicode.GetString(bytes, 0, numChars * 2); // decode using UTF-16LE                
            }
            Marshal.FreeHGlobal(Message);

            return strError;
        }
    }
    public sealed class AccessToShareException : Exception
    {
        /// <summary>
        /// Holds -1 only until the constructor stores the caller's Win32 code.
        /// </summary>
        int m_sysErrorCode = -1;

        public AccessToShareException(string message, int sysErrorCode):base(message)
        {
            this.m_sysErrorCode = sysErrorCode;
        }

        public int SystemErrorCode
        {
            get { return m_sysErrorCode; }
        }
    }
}
