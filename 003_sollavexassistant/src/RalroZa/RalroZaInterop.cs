/*
 * Exposes a small set of native call-control functions to managed code. RalroZaInterop checks the
 * pointer size at run time on every call and forwards the call to one of two P/Invoke classes.
 * Those two classes bind the same entry points in a 64-bit or a 32-bit native library. Calls are
 * identified by 64-bit handles returned from CreateCall and passed back to DropCall and
 * CallConnected. ListenerStart hands native code one delegate of each type declared in
 * RalroZaInterop_Callbacks, and ListenerStop ends that listening.
 */
using System;
using System.Runtime.InteropServices;

namespace RalroZa
{
    /// <summary>
    /// Delegate types that native code invokes through marshaled function pointers, so StdCall here
    /// must match what the native side calls with. The caller must keep the delegate instances
    /// passed to ListenerStart referenced until ListenerStop, because the marshaled function
    /// pointer does not keep the managed delegate alive.
    /// </summary>
    class RalroZaInterop_Callbacks
    {

        /// <summary>
        /// A bool return from a callback is marshaled back to native code as a 4-byte Win32 BOOL by
        /// default.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool AnswerCall(ulong ui64CallHandle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CallAccepted(ulong ui64CallHandle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CallDropped(ulong ui64CallHandle);

        /// <summary>
        /// CharSet.Unicode makes the marshaler read the incoming number as a UTF-16 string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate bool MakeOutboundCall(ulong ui64CallHandle, string sNumber);

    }

    /// <summary>
    /// Dispatcher that callers use instead of the platform-specific classes, so the choice of
    /// library stays in one place.
    /// </summary>
    class RalroZaInterop
    {
        /// <summary>
        /// bInBound and sNumber are passed straight through, and the returned handle is what the
        /// other call methods take.
        /// </summary>
        public static ulong CreateCall(bool bInBound, string sNumber)
        {
            // IntPtr.Size is 8 only in a 64-bit process. DllImport resolves a library on the first
            // call into it, so only the library matching the running bitness is ever loaded.
            return (System.IntPtr.Size == 8) ? RalroZaInterop_x64.CreateCall(bInBound, sNumber) :
                RalroZaInterop_x86.CreateCall(bInBound, sNumber);
        }

        public static bool DropCall(ulong ui64CallHandle)
        {
            return (System.IntPtr.Size == 8) ? RalroZaInterop_x64.DropCall(ui64CallHandle) :
                RalroZaInterop_x86.DropCall(ui64CallHandle);
        }

        public static bool CallConnected(ulong ui64CallHandle)
        {
            return (System.IntPtr.Size == 8) ? RalroZaInterop_x64.CallConnected(ui64CallHandle) :
                RalroZaInterop_x86.CallConnected(ui64CallHandle);
        }

        public static bool IsTAPIServiceProviderListening()
        {
            return (System.IntPtr.Size == 8) ? RalroZaInterop_x64.IsTAPIServiceProviderListening() :
                RalroZaInterop_x86.IsTAPIServiceProviderListening();
        }

        public static bool IsOtherClientStarted()
        {
            return (System.IntPtr.Size == 8) ? RalroZaInterop_x64.IsOtherClientStarted() :
                RalroZaInterop_x86.IsOtherClientStarted();
        }


        /// <summary>
        /// All four delegates go to native code in one call; the argument order must match the
        /// native signature exactly.
        /// </summary>
        public static bool ListenerStart(RalroZaInterop_Callbacks.MakeOutboundCall delegateMOC, 
        RalroZaInterop_Callbacks.CallAccepted delegateCA,
        RalroZaInterop_Callbacks.AnswerCall delegateAC,
         RalroZaInterop_Callbacks.CallDropped delegateCD)
        {
            return (System.IntPtr.Size == 8) ? RalroZaInterop_x64.ListenerStart(delegateMOC, delegateCA, delegateAC, delegateCD) :
                RalroZaInterop_x86.ListenerStart(delegateMOC, delegateCA, delegateAC, delegateCD);
        }


        /// <summary>
        /// The native ListenerStop returns nothing, so an if/else is used here instead of the
        /// conditional operator the other methods use.
        /// </summary>
        public static void ListenerStop()
        {
            if (System.IntPtr.Size == 8)
                RalroZaInterop_x64.ListenerStop();
            else
                RalroZaInterop_x86.ListenerStop();
        }
       

    }

    /// <summary>
    /// Bindings for the 64-bit library. Each bool parameter and return value is marshaled as a
    /// 4-byte BOOL, and CharSet only affects the string parameter of CreateCall.
    /// </summary>
    class RalroZaInterop_x64
    {
        [DllImport("3cxtapiclient_x64.dll", EntryPoint = "CreateCall", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern ulong CreateCall(bool bInBound, string sNumber);


        [DllImport("3cxtapiclient_x64.dll", EntryPoint = "DropCall", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool DropCall(ulong ui64CallHandle);

        [DllImport("3cxtapiclient_x64.dll", EntryPoint = "CallConnected", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool CallConnected(ulong ui64CallHandle);


        [DllImport("3cxtapiclient_x64.dll", EntryPoint = "IsTAPIServiceProviderListening", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool IsTAPIServiceProviderListening();

        [DllImport("3cxtapiclient_x64.dll", EntryPoint = "IsOtherClientStarted", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool IsOtherClientStarted();


        [DllImport("3cxtapiclient_x64.dll", EntryPoint = "ListenerStart", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool ListenerStart(
            RalroZaInterop_Callbacks.MakeOutboundCall delegateMOC,
            RalroZaInterop_Callbacks.CallAccepted delegateCA,
            RalroZaInterop_Callbacks.AnswerCall delegateAC,
            RalroZaInterop_Callbacks.CallDropped delegateCD
            );

        [DllImport("3cxtapiclient_x64.dll", EntryPoint = "ListenerStop", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern void ListenerStop();
    }

    /// <summary>
    /// Bindings for the 32-bit library with the same entry points. Only on x86 does StdCall change
    /// how arguments are pushed and cleaned up, so it must match the native exports there.
    /// </summary>
    class RalroZaInterop_x86
    {
        [DllImport("3cxtapiclient.dll", EntryPoint = "CreateCall", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern ulong CreateCall(bool bInBound, string sNumber);


        [DllImport("3cxtapiclient.dll", EntryPoint = "DropCall", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool DropCall(ulong ui64CallHandle);

        [DllImport("3cxtapiclient.dll", EntryPoint = "CallConnected", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool CallConnected(ulong ui64CallHandle);


        [DllImport("3cxtapiclient.dll", EntryPoint = "IsTAPIServiceProviderListening", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool IsTAPIServiceProviderListening();

        [DllImport("3cxtapiclient.dll", EntryPoint = "IsOtherClientStarted", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool IsOtherClientStarted();


        [DllImport("3cxtapiclient.dll", EntryPoint = "ListenerStart", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool ListenerStart(
            RalroZaInterop_Callbacks.MakeOutboundCall delegateMOC,
            RalroZaInterop_Callbacks.CallAccepted delegateCA,
            RalroZaInterop_Callbacks.AnswerCall delegateAC,
            RalroZaInterop_Callbacks.CallDropped delegateCD
            );

        [DllImport("3cxtapiclient.dll", EntryPoint = "ListenerStop", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern void ListenerStop();
    }
}
