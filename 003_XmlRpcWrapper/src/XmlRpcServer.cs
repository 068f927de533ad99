/*
 * Wraps a native XML-RPC server pointer. BindAndListen binds and listens with a shared backlog,
 * Work passes a millisecond count to the native server, and ListenPort reads the port back from
 * native code. Disposal releases the native server through DestroyNative.
 */
using System;
using System.Collections.Generic;

namespace XmlRpcWrapper
{
    public partial class XmlRpcServer : IDisposable
    {
        private unsafe XmlRpc.XmlRpcServer* _nativeServer;
        private Dictionary<string, XmlRpcDelegateCallbackWrapper> _dictCallbackWrappers;

        public unsafe void Work(int ms)
        {
            NativeMethods.ServerWork(_nativeServer, ms);
        }

        public unsafe int ListenPort
        {
            get
            {
                int val = NativeMethods.ServerGetListenPort(_nativeServer);
                return val;
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool BindAndListen()
        {
            // The parameterless overload passes 0 as the port, with the same Backlog as the other
            // overload.
            bool val = NativeMethods.ServerBindAndListen(_nativeServer, 0, Backlog);
            return val;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool BindAndListen(int port)
        {
            bool val = NativeMethods.ServerBindAndListen(_nativeServer, port, Backlog);
            return val;
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Static and not readonly, so one value serves every instance and both BindAndListen
        /// overloads.
        /// </summary>
        private static int Backlog = 100;

        /// <summary>
        /// Handler shape: takes the call's parameters as an object array and returns one result
        /// object.
        /// </summary>
        public delegate object MethodDelegate(object[] parameters);
    }
}
