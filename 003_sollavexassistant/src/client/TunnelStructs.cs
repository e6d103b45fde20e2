/*
 * Marshals six string settings as sequential pointers in declaration order for native code, plus a
 * stdcall callback that receives an integer status.
 */
using System.Runtime.InteropServices;

namespace sollavex.assistant.client
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TunnelConfig
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszRemTunnelAddr;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszListeningSIPPort;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszLogfile;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszLocalInterface;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszRemTunnelPort;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string pszRemTunnelPass;
    }

    /// <summary>
    /// StdCall must match the native caller's convention, and a delegate handed to native code must
    /// stay referenced while it can be called.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    delegate void TunnelStatDel(int status);
}
