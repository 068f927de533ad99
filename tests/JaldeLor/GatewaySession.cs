using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ets;
using JaldeLor;
using JaldeLor.Model;
using Tests.Support;

namespace Tests.JaldeLor
{
    /// <summary>
    /// The parameter dialog's session on a gateway device of the project (its simulated gateway on
    /// the bus), opened as the plug-in opens it (configuration.OpenSession: the settings stored in
    /// the device or new ones, the catalogue of the store, the tree) and shown modeless, so that a
    /// test clicks its buttons and menus as the user does. Windows answers the windows they open.
    /// The catalogue store is 001_JaldeLor/CatalogueStore, copied to the folder the code reads (see
    /// README).
    /// </summary>
    public sealed class GatewaySession : IDisposable
    {
        public readonly Device Device;
        public readonly configuration Dialog = new configuration();
        public readonly Settings_v2 Settings;
        public readonly ModalWindows Windows = new ModalWindows();

        /// <param name="device">the gateway device; a new one when null</param>
        public GatewaySession(Device device = null)
        {
            Device = device ?? GatewayDevice.Create();
            // On failure load_catalogue shows a message box; it is closed and the session fails.
            if (!Dialog.OpenSession(Device) || Windows.Messages.Count > 0)
                throw new InvalidOperationException("The catalogue did not load: " + string.Join(" / ", Windows.Messages) + "\n" + Dialog.stdout.Text);
            Settings = Constants.settings;
            Dialog.Show();
        }

        /// <summary>Clicks the dialog's button of that text, on its tab page, as the user does.</summary>
        public void Click(string text)
        {
            Button button = All(Dialog).OfType<Button>().Single(b => b.Text == text);
            TabPage page = All(Dialog).OfType<TabPage>().SingleOrDefault(p => p.Contains(button));
            if (page != null)
                ((TabControl)page.Parent).SelectedTab = page;
            button.PerformClick();
        }

        /// <summary>Clicks the item of that text in the tree node's context menu.</summary>
        public static void Click(TreeNode node, string text)
        {
            node.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text).PerformClick();
        }

        /// <summary>The device nodes of the tree.</summary>
        public TreeNodeCollection DeviceNodes
        {
            get { return Dialog.treeView1.Nodes[0].Nodes; }
        }

        /// <summary>The chips grid with the row of the device (by its index) selected, as the user selects it.</summary>
        public DataGridView SelectChipsRow(SettingDevice_v2 dev)
        {
            DataGridView grid = All(Dialog).OfType<DataGridView>().Single();
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => ((ImportedDeviceChips)r.Tag).DeviceId == dev.index).Cells[0];
            return grid;
        }

        /// <summary>"Add chip ID..." on the device's row of the chips grid, the chip ID typed in AddChipIdDialog and OK clicked; the grid.</summary>
        public DataGridView AddChipId(SettingDevice_v2 dev, string chipId)
        {
            DataGridView grid = SelectChipsRow(dev);
            Windows.Answers["AddChipIdDialog"] = add =>
            {
                All(add).OfType<TextBox>().Single().Text = chipId;
                All(add).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            };
            Click("Add chip ID...");
            return grid;
        }

        /// <summary>
        /// "Add device..." with the catalogue device of that name chosen in AddNewDeviceList (either
        /// role, any group); the device added.
        /// </summary>
        public SettingDevice_v2 AddDevice(string catalogueName)
        {
            int count = Settings.ListOfDevices_v2.Count;
            Windows.Answers["AddNewDeviceList"] = list => Choose(list, catalogueName);
            Click("Add device...");
            SettingDevice_v2 dev = Settings.ListOfDevices_v2.Values.LastOrDefault();
            if (Settings.ListOfDevices_v2.Count == count)
                throw new ArgumentException("The catalogue device \"" + catalogueName + "\" was not added: " + string.Join(" / ", Windows.Messages), "catalogueName");
            return dev;
        }

        /// <summary>In AddNewDeviceList: each role, each group, until the device is listed; it is chosen with OK.</summary>
        private static void Choose(Form list, string catalogueName)
        {
            List<Control> controls = All(list).ToList();
            ListBox groups = (ListBox)controls.Single(c => c.Name == "listBox1"), devices = (ListBox)controls.Single(c => c.Name == "listBox2");
            foreach (RadioButton role in controls.OfType<RadioButton>())
            {
                role.PerformClick();
                for (int g = 0; g < groups.Items.Count; g++)
                {
                    groups.SelectedIndex = g;
                    int d = devices.Items.Cast<string>().ToList().FindIndex(t => t.StartsWith(catalogueName + " {"));
                    if (d < 0)
                        continue;
                    devices.SelectedIndex = d;
                    controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                    return;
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
            Dialog.closeWithoutActions();
            Dialog.Dispose();
            Windows.Dispose();
            Constants.settings = null;
            Constants._theDevice = null;
        }
    }
}
