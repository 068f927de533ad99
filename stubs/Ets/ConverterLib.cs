// Stand-in for the host's device configuration converter (namespace DeviceConfigurationConverterLib):
// it copies the configuration of another device into a target device. Written from the plug-in's
// caller; the stand-in reports the conversion it was asked for instead of showing its selection UI.
using System;
using System.Runtime.InteropServices;
using EIBA.Interop.EtecDOM;

namespace DeviceConfigurationConverterLib
{
    /// <summary>The converter's source-device selection.</summary>
    public interface SourceDeviceSelectionUI
    {
        /// <summary>Copy the source's group address associations, too.</summary>
        bool AlwaysCopyAssociations { get; set; }
        /// <summary>Converts a source device's configuration into the target device.</summary>
        void ConvertInto(IDevice target, object sourceDevice, object options, object reserved);
    }

    public class SourceDeviceSelectionUIClass : SourceDeviceSelectionUI
    {
        /// <summary>E_ABORT, as the host's converter reports a cancelled conversion.</summary>
        public const int E_ABORT = unchecked((int)0x80004004);

        /// <summary>Every conversion that ran in this process, in order (read back by the host and the tests).</summary>
        public static readonly System.Collections.Generic.List<string> Conversions = new System.Collections.Generic.List<string>();

        public bool AlwaysCopyAssociations { get; set; }

        /// <summary>
        /// Without a target device there is nothing to convert: the converter cancels with E_ABORT.
        /// Otherwise it records and reports the conversion (the plug-in leaves the source device to
        /// the selection UI).
        /// </summary>
        public void ConvertInto(IDevice target, object sourceDevice, object options, object reserved)
        {
            if (target == null)
                throw new COMException("No target device to convert into.", E_ABORT);
            string report = "Convert device data: (source device to be selected) -> " + target.Name
                + " (" + target.ApplicationProgram.Name + ")"
                + (AlwaysCopyAssociations ? ", associations always copied" : "");
            Conversions.Add(report);
            Console.WriteLine(report);
        }
    }
}
