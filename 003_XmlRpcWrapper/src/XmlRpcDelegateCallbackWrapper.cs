/*
 * Wraps a managed XmlRpcServer.MethodDelegate together with a native-signature delegate bound to
 * XmlRpcExecute. Storing that delegate in a field keeps it reachable for as long as the wrapper
 * lives.
 */
namespace XmlRpcWrapper
{
    using XmlRpc;

    internal partial class XmlRpcDelegateCallbackWrapper
    {
        private XmlRpcServer.MethodDelegate _serverMethodDelegate;
        private NativeXmlRpcDelegate _nativeDelegate;

        unsafe delegate void NativeXmlRpcDelegate(XmlRpcValue* @params, XmlRpcValue* result);

        public unsafe XmlRpcDelegateCallbackWrapper(XmlRpcServer.MethodDelegate d)
        {
            _serverMethodDelegate = d;
            _nativeDelegate = XmlRpcExecute;
        }
    }
}
