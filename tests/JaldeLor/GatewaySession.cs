using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Ets;
using JaldeLor;
using JaldeLor.Model;
using Tests.Support;

namespace Tests.JaldeLor
{
    /// <summary>
    /// What the parameter dialog's session sets up before its jobs, without showing the dialog
    /// (configuration.StartForThisDevice): the project's gateway device (its simulated gateway on the
    /// bus) as Constants._theDevice, a dialog the code logs into, new settings as Constants.settings,
    /// and the catalogue of the store loaded by DeviceCatalogue.load_catalogue (the store is
    /// 001_JaldeLor/CatalogueStore, copied to the folder the code reads, see README). AddDevice adds
    /// a catalogue device as the add-device job does.
    /// </summary>
    public sealed class GatewaySession : IDisposable
    {
        public readonly Device Device = GatewayDevice.Create();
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

        /// <summary>The controls of a window, nested ones included.</summary>
        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child)) yield return grandChild;
            }
        }

        /// <summary>The gateway's tables, read in the shape of those made from the settings, equal them.</summary>
        public static bool GatewayHolds(Gateway gateway, Settings_v2 settings)
        {
            DeviceConfigurationTables.ConfigurationTable[] held = DeviceConfigurationTables.generateTables(settings, false);
            foreach (DeviceConfigurationTables.ConfigurationTable table in held)
                for (int row = 0; row < table.rows.Length; row++)
                    table.rows[row].dataBytes = gateway.ReadResource(table.resourceIndex, (byte)row);
            return DeviceConfigurationTables.configurationTablesAreEqual(DeviceConfigurationTables.generateTables(settings, false), held);
        }

        public void Dispose()
        {
            Dialog.Dispose();
            Constants.settings = null;
            Constants._theDevice = null;
        }
    }
}
