/*
 * Wraps a native XML-RPC client pointer, forwarding fault-status reads and timeout reads and
 * writes to NativeMethods calls on that pointer, and releasing it through DestroyNative when
 * disposed.
 */
using System;

namespace XmlRpcWrapper
{
    public partial class XmlRpcClient : IDisposable
    {
        private unsafe XmlRpc.XmlRpcClient* _nativeClient;

        public unsafe bool IsFault
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                bool val = NativeMethods.ClientIsFault(_nativeClient);
                return val;
            }
        }

        public unsafe int Timeout
        {
            get
            {
                int val = NativeMethods.ClientGetTimeout(_nativeClient);
                return val;
            }
            set
            {
                NativeMethods.ClientSetTimeout(_nativeClient, value);
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // Native teardown runs only on explicit disposal; a call with false does nothing here.
            if (disposing)
            {
                DestroyNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after explicit disposal keeps the runtime from finalizing
            // this object later.
            GC.SuppressFinalize(this);
        }
    }
}
