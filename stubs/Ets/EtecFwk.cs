// Stand-in for the host's framework interop assembly (namespace EIBA.Interop.EtecFwk): the services a
// plug-in asks the framework for, written from the plug-ins' callers. Plain managed classes, no COM.
using System;

namespace EIBA.Interop.EtecFwk
{
    /// <summary>Hands out the framework's services by id.</summary>
    public interface IServiceProvider
    {
        void RemoteQueryService(ref Guid guidService, ref Guid riid, out object ppvObject);
    }

    /// <summary>
    /// The framework manager. The stand-in host offers no remote services (no event manager, so no
    /// bulk operation): every query gives null.
    /// </summary>
    public class FwkManagerClass : IServiceProvider
    {
        public void RemoteQueryService(ref Guid guidService, ref Guid riid, out object ppvObject)
        {
            ppvObject = null;
        }
    }

    public enum LOGSEVERITY
    {
        LOG_SEVERITY_WARNING = 2,
        FWKLOG_WARNING = LOG_SEVERITY_WARNING,
        LOG_SEVERITY_ERROR = 3,
    }

    /// <summary>Writes to the host's log.</summary>
    public interface ILogSource
    {
        void Log(LOGSEVERITY severity, string message);
    }

    /// <summary>The host's log is the console of the stand-in host.</summary>
    public class LogSourceClass : ILogSource
    {
        public void Log(LOGSEVERITY severity, string message)
        {
            Console.WriteLine("[log " + (severity == LOGSEVERITY.LOG_SEVERITY_ERROR ? "error" : "warning") + "] " + message);
        }
    }

    public interface ILocalise
    {
        /// <summary>The language the host runs in.</summary>
        void GetDefaultLCID(out uint lcid);
    }

    /// <summary>The stand-in host runs in English (United States).</summary>
    public class LocaliseClass : ILocalise
    {
        public void GetDefaultLCID(out uint lcid)
        {
            lcid = 1033;
        }
    }

    /// <summary>Formats values as the host shows them.</summary>
    public class FormatterParserClass
    {
        /// <summary>
        /// Formats a value of the named type; the plug-ins and the stand-in ask only for
        /// "eteC.GroupAddress", a 16-bit group address shown in three levels: main group 5 bits,
        /// middle group 3 bits, sub group 8 bits.
        /// </summary>
        public string Format(int value, string typeName, int flags)
        {
            return ((value >> 11) & 0x1F) + "/" + ((value >> 8) & 0x07) + "/" + (value & 0xFF);
        }
    }
}
