// Stand-in for the host's context menu on a device: it hands the device to the context-menu plug-in,
// lets it fill a menu (the user32 stand-in records the items), shows the entries as a real popup menu
// and passes the chosen entry back to the plug-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Ets;
using EvneNia;

namespace EtsHost
{
    public class ContextMenuHost
    {
        /// <summary>The command ids the host gives the plug-in's entries start here.</summary>
        public const uint IdCmdFirst = 100;
        public const uint IdCmdLast = 0x7FFF;
        private const uint MF_BYPOSITION = 0x400;

        /// <summary>The context-menu plug-in registered for each application program.</summary>
        public static readonly Dictionary<string, Func<object>> Plugins = new Dictionary<string, Func<object>>
        {
            { AlarmPanel.ProgramName, () => new GmaEtsPlugin() },
        };

        [DllImport("user32")]
        private static extern IntPtr CreatePopupMenu();
        [DllImport("user32")]
        private static extern bool DestroyMenu(IntPtr hMenu);
        [DllImport("user32")]
        private static extern int GetMenuItemCount(IntPtr hMenu);
        [DllImport("user32")]
        private static extern uint GetMenuItemID(IntPtr hMenu, int position);
        [DllImport("user32", CharSet = CharSet.Ansi)]
        private static extern int GetMenuStringA(IntPtr hMenu, uint item, StringBuilder text, int max, uint flags);

        private readonly object _plugin;

        /// <summary>Creates the plug-in registered for the device's program and hands it the device.</summary>
        public ContextMenuHost(Device device)
        {
            _plugin = Plugins[device.Program.Name]();
            object unknown = device;
            ((IContextMenuInit)_plugin).SetObjects(1, ref unknown);
        }

        /// <summary>Lets the plug-in fill a new menu and reads its entries back: (command id, text).</summary>
        public List<KeyValuePair<uint, string>> QueryContextMenu()
        {
            IntPtr menu = CreatePopupMenu();
            try
            {
                ((IContextMenu)_plugin).QueryContextMenu(menu, 0, IdCmdFirst, IdCmdLast, 0);
                List<KeyValuePair<uint, string>> entries = new List<KeyValuePair<uint, string>>();
                for (int i = 0; i < GetMenuItemCount(menu); i++)
                {
                    StringBuilder text = new StringBuilder(256);
                    GetMenuStringA(menu, (uint)i, text, text.Capacity, MF_BYPOSITION);
                    entries.Add(new KeyValuePair<uint, string>(GetMenuItemID(menu, i), text.ToString()));
                }
                return entries;
            }
            finally
            {
                DestroyMenu(menu);
            }
        }

        /// <summary>Runs the entry with the command id.</summary>
        public void InvokeCommand(uint id)
        {
            CMINVOKECOMMANDINFO info = new CMINVOKECOMMANDINFO();
            info.cbSize = Marshal.SizeOf(typeof(CMINVOKECOMMANDINFO));
            info.lpVerb = (int)(id - IdCmdFirst);
            ((IContextMenu)_plugin).InvokeCommand(ref info);
        }

        /// <summary>
        /// menu [N]: the context menu of the first device that has a context-menu plug-in. Without N
        /// the entries are shown as a popup menu and the chosen one runs; with N, entry N runs.
        /// </summary>
        public static int Run(Project project, string[] args)
        {
            Device device = project.Devices.Find(d => Plugins.ContainsKey(d.Program.Name));
            if (device == null)
            {
                Console.Error.WriteLine("The project holds no device with a context menu.");
                return 1;
            }
            ContextMenuHost host = new ContextMenuHost(device);
            List<KeyValuePair<uint, string>> entries = host.QueryContextMenu();
            Console.WriteLine("Context menu of \"{0}\":", device.Name);
            for (int i = 0; i < entries.Count; i++)
                Console.WriteLine("  {0}: [{1}] {2}", i, entries[i].Key, entries[i].Value);

            uint? chosen;
            if (args.Length > 0)
            {
                int n = int.Parse(args[0]);
                if (n < 0 || n >= entries.Count)
                {
                    Console.Error.WriteLine("The menu has no entry " + n + ".");
                    return 1;
                }
                chosen = entries[n].Key;
            }
            else
                chosen = ShowPopup(device.Name, entries);

            if (chosen == null)
            {
                Console.WriteLine("No entry chosen.");
                return 0;
            }
            Console.WriteLine("Chosen: [{0}] {1}", chosen, entries.Find(e => e.Key == chosen).Value);
            host.InvokeCommand(chosen.Value);
            return 0;
        }

        /// <summary>Shows the entries as a popup menu in a host window; gives the chosen id or null.</summary>
        private static uint? ShowPopup(string deviceName, List<KeyValuePair<uint, string>> entries)
        {
            uint? chosen = null;
            using (Form window = new Form())
            using (ContextMenuStrip menu = new ContextMenuStrip())
            {
                window.Text = "EtsHost - " + deviceName;
                window.ClientSize = new Size(400, 300);
                window.StartPosition = FormStartPosition.Manual;
                window.Location = new Point(0, 0);
                foreach (KeyValuePair<uint, string> entry in entries)
                    menu.Items.Add(entry.Value).Tag = entry.Key;
                menu.ItemClicked += (sender, e) => chosen = (uint)e.ClickedItem.Tag;
                // Closing the menu, with or without a choice, closes the window.
                menu.Closed += (sender, e) => window.BeginInvoke((Action)window.Close);
                window.Shown += (sender, e) => menu.Show(window, new Point(20, 20));
                Application.Run(window);
            }
            return chosen;
        }
    }
}
