using System;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecFwk;

namespace EvneNia
{
    /// <summary>
    /// Class that causes BulkOperation to start with constructor and essentially ensures
    /// disposal through Dispose Call
    /// </summary>
    public class BulkOperation : IDisposable
    {
        /// <summary>
        /// operation used to block et with bulk operation
        /// </summary>
        private IDomBulkOperationUIHint _bulkOperation;
        /// <summary>
        /// log source
        /// </summary>
        private readonly ILogSource _logOperation = new LogSourceClass();
        /// <summary>
        /// ctor retrieves service and isssues call
        /// </summary>
        public BulkOperation()
        {
            // The framework manager is asked for the event manager service, which hands out the
            // bulk-operation interface.
            EIBA.Interop.EtecFwk.IServiceProvider sp = new FwkManagerClass();
            var guid = typeof(IEventManager).GUID;
            object result;
            // The same GUID is passed as both service and interface id.
            sp.RemoteQueryService(ref guid, ref guid, out result);
            var em = (IEventManager)result;
            var iid = typeof(IDomBulkOperationUIHint).GUID;
            // Only the event-interface lookup and the start of the bulk operation are guarded; a
            // failure leaves _bulkOperation null so Dispose does nothing.
            try
            {
                object unk;
                em.GetEventInterface(ref iid, out unk);
                var bulkOperation = (IDomBulkOperationUIHint)unk;
                bulkOperation.StartBulkOperation();
                _bulkOperation = bulkOperation;
            }
            catch (Exception ex)
            {
                _logOperation.Log(LOGSEVERITY.FWKLOG_WARNING, ex.Message);
            }
        }

        /// <summary>
        /// actual explicit dispose
        /// </summary>
        public void Dispose()
        {
            // Null when the lookup failed or Dispose already ran, so repeated calls end the bulk
            // operation at most once.
            if (_bulkOperation == null) return;
            _bulkOperation.EndBulkOperation();
            _bulkOperation = null;
        }
    }
}
