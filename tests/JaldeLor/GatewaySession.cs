using System;
using System.Collections;
using Ets;
using JaldeLor;
using JaldeLor.Model;
using Tests.Support;

namespace Tests.JaldeLor
{
    /// <summary>
    /// What the parameter dialog's session sets up before its jobs, without showing the dialog
    /// (configuration.StartForThisDevice): the gateway device as Constants._theDevice, a dialog the
    /// code logs into, new settings as Constants.settings, and the catalogue of the store loaded by
    /// DeviceCatalogue.load_catalogue (the store is 001_JaldeLor/CatalogueStore, copied to the folder
    /// the code reads, see README). AddDevice adds a catalogue device as the add-device job does.
    /// </summary>
    public sealed class GatewaySession : IDisposable
    {
        /// <summary>Application program version 2.0: above the catalogue's minimum firmware (1.0).</summary>
        public const short ProgramVersion = 0x20;

        public readonly Device Device = new Device("KNX-EnOcean gateway", new ApplicationProgram("KNX-EnOcean gateway", 0x00C5, 0x0001, ProgramVersion));
        public readonly configuration Dialog = new configuration();
        public readonly Settings_v2 Settings;

        public GatewaySession()
        {
            Constants._theDevice = Device;
            Settings = Constants.settings = new Settings_v2(Dialog, Device.Name);
            // On failure load_catalogue shows a message box; it is closed and the session fails.
            using (ModalWindows windows = new ModalWindows())
            {
                Settings.deviceCatalogue.load_catalogue(Dialog);
                if (windows.Messages.Count > 0 || Constants.xDoc == null)
                    throw new InvalidOperationException("The catalogue did not load: " + string.Join(" / ", windows.Messages) + "\n" + Dialog.stdout.Text);
            }
        }

        /// <summary>The catalogue device of that name (either role) added to the settings, as AddNewDeviceList hands it over.</summary>
        public SettingDevice_v2 AddDevice(string catalogueName)
        {
            foreach (bool toBeIntegrated in new[] { true, false })
            {
                SortedList groups = Settings.deviceCatalogue.getListOfDeviceGroupNodes(Dialog, toBeIntegrated, Constants.xDoc);
                foreach (DeviceGroupNode group in groups.Values)
                {
                    DeviceNode node = (DeviceNode)group.ListOfDeviceNodes[catalogueName];
                    if (node != null)
                        return Settings.addNew_Device_v2(Dialog, node, Constants.xDoc);
                }
            }
            throw new ArgumentException("The catalogue has no device \"" + catalogueName + "\".", "catalogueName");
        }

        public void Dispose()
        {
            Dialog.Dispose();
            Constants.settings = null;
            Constants._theDevice = null;
        }
    }
}
