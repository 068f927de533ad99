// Stand-in for the HRESULTs that the host's bus access, download engine and project database report
// (their texts are in the stand-in header files HResults\FalconHResults.h, HawkMsg.h and EtecDomMsg.h,
// which the build copies next to the assemblies, where the plug-in's HResultsParser reads them).
// Only the codes the stand-in raises; values and texts are the stand-in's own.
using System.Runtime.InteropServices;

namespace Ets
{
    public static class HResultCodes
    {
        /// <summary>Bus access: no device answers at the device's address (HResults\FalconHResults.h).</summary>
        public const int FALCON_E_NO_ANSWER = unchecked((int)0xC0030101);
        /// <summary>Bus access: the device refused the access (HResults\FalconHResults.h).</summary>
        public const int FALCON_E_ACCESS_REFUSED = unchecked((int)0xC0030102);
        /// <summary>Download engine: a value read back differs from the one expected (HResults\HawkMsg.h).</summary>
        public const int HAWK_E_COMPARE_FAILED = unchecked((int)0xC0042B09);
        /// <summary>Project database: the download names no device of the project (HResults\EtecDomMsg.h).</summary>
        public const int ETECDOM_E_NO_DEVICE = unchecked((int)0xC0050101);

        /// <summary>The exception that reports the code; its message ends with the code, e.g. "(0xC0030102)".</summary>
        public static COMException Exception(int code, string text)
        {
            return new COMException(text + " (0x" + code.ToString("X8") + ")", code);
        }
    }
}
