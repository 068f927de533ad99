/*
 * Builds and rebuilds a WinForms tree of the settings model: a root node, one node per device, up
 * to two channel-group nodes per device (one per direction), and communication-object nodes under
 * those. load_imageList must give the tree its keyed icons, since every node picks its icon by
 * key. update_treeView clears and rebuilds the tree from the settings. It then uses a TreeStatus
 * snapshot, taken from the old tree before the rebuild, to re-expand devices and groups and
 * reselect the old node. Context menus carry tag objects holding model indexes, so the dialog's
 * click handlers can find the device or communication object they act on.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using EIBA.Hawk.Utils;
using System.Resources;
using JaldeLor.Model;

namespace JaldeLor
{
    public class CustomTreeNodes
    {
        // load the list of images to use with the tree nodes
        public static void load_imageList(TreeView treeView)
        {
            // Nodes refer to these images by string key, not by position, so the numbered order in
            // the comments below only matters to code that uses image indexes.
            ImageList imageList = new ImageList();

            // 0- JalvirixIcon
            imageList.Images.Add("JalvirixIcon", Properties.Resources.Jalvirix);
            // 1- device
            imageList.Images.Add("device", Properties.Resources.device_ETS);
            // 2- comObj inactive (communication object disabled)
            imageList.Images.Add("co_disabled", Properties.Resources.comObj_ETS_disabled);
            // 3- comObj active (communication object enabled)
            imageList.Images.Add("co_enabled", Properties.Resources.comObj_ETS_enabled);
            // 4- channel group IN (enocean to knxBus)
            imageList.Images.Add("ch_in", Properties.Resources.playLeft);
            // 5- channel group OUT (knxBus to enocean)
            imageList.Images.Add("ch_out", Properties.Resources.playRight);

            // Replaces any image list the tree had before; node ImageKey values resolve against
            // this list.
            treeView.ImageList = imageList;
        }

        // Main nodes
        public class MainTreeNode : System.Windows.Forms.TreeNode
        {
            public MainTreeNode(Settings_v2 settings)
            {
                // The root caption comes from resource "text18"; the icon keys below must match a
                // key added in load_imageList.
                this.Text = Properties.Resources.ResourceManager.GetString("text18");

                this.ImageKey = "device";
                this.SelectedImageKey = "device";

            }
            public void setFont()
            {
                // Applies a 12-point font to the root node only; child nodes keep the tree's font
                // unless they set their own.
                this.NodeFont = new Font("Microsoft Sans Serif", (float)12);
            }

            // expand all
            public void expandAll()
            {
                ExpandAll();
            }

            // collapse all
            public void collapseAll()
            {
                // foreach with an explicit element type casts each child, so every child of the
                // root must be a DeviceTreeNode and every grandchild a ChannelGroupTreeNode, or
                // this throws InvalidCastException. Groups are collapsed before their device, and
                // the root itself stays expanded.
                foreach (DeviceTreeNode dtn in Nodes)
                {
                    foreach (ChannelGroupTreeNode cgtn in dtn.Nodes)
                    {
                        cgtn.Collapse();
                    }
                    dtn.Collapse();
                }
            }
        }

        // device nodes
        public class DeviceTreeNode : System.Windows.Forms.TreeNode
        {
            /// <summary>
            /// Kept so TreeStatus and update_treeView can read the device index, and so the tooltip
            /// can read the full name.
            /// </summary>
            public SettingDevice_v2 dev;
            public DeviceTreeNode(configuration dialog, SettingDevice_v2 dev)
            {
                this.dev = dev;

                // The zero-based index is shown one-based and padded to two digits: index 4 gives
                // "05", while index 99 gives "100" with no padding.
                string deviceIndex = (dev.index + 1).ToString();
                string deviceName = dev.name;
                string deviceOriginalFullName = dev.get_originalFullName(Constants.lang);
                if (deviceIndex.Length == 1) deviceIndex = "0" + deviceIndex;
                string deviceDescription = "";

                // RORG, FUNC and TYPE are only available in one row.
                SettingEEP_v2 eep;

                string hexaRorg = "";
                string hexaFunc = "";
                string hexaType = "";
                try
                {
                    // Only the EEP stored under key 0 is read. If that key is absent, eep keeps
                    // its default value; any exception below is swallowed, leaving every hex part
                    // not yet formatted as an empty string, e.g. " {--}".
                    dev.listOfEEPs_v2.TryGetValue(0, out eep);

                    // "{0:X}" gives uppercase hex without padding, so one leading zero is added to
                    // single digits: rorg 0xA5 gives "A5", func 2 gives "02", type 5 gives "05".
                    // Values above 0xFF keep all their digits.
                    hexaRorg = String.Format("{0:X}", eep.rorg);
                    if (hexaRorg.Length < 2) hexaRorg = "0" + hexaRorg;

                    hexaFunc = String.Format("{0:X}", eep.func);
                    if (hexaFunc.Length < 2) hexaFunc = "0" + hexaFunc;

                    hexaType = String.Format("{0:X}", eep.type);
                    if (hexaType.Length < 2) hexaType = "0" + hexaType;
                }
                catch (Exception)
                {

                }
                // For index 4, name "Sensor" and EEP A5-02-05 this gives "N05 : Sensor
                // {A5-02-05}".
                this.Text = "N" + deviceIndex + " : " + deviceName + deviceDescription + " {" + hexaRorg + "-" + hexaFunc + "-" + hexaType + "}";
                assignIcon();
                // The menu receives the device index, not this node, so the dialog locates the
                // device through the menu tag.
                assignContextMenu(dialog, dev.index);
            }

            public string getToolTipText()
            {
                // Returns the device's full name in the language held in Constants.lang.
                return dev.get_originalFullName(Constants.lang);
            }

            public void assignIcon()
            {
                string key = "device";
                this.ImageKey = key;
                this.SelectedImageKey = key;
            }

            public void assignContextMenu(configuration dialog, short dev_idx)
            {
                // Replaces any previous menu on the node; each call builds a new menu with a new
                // tag.
                this.ContextMenu = new DeviceContextMenu(dialog, dev_idx);
            }

            // device context menu
            public class DeviceContextMenu : System.Windows.Forms.ContextMenu
            {
                public DeviceContextMenu(configuration dialog, short dev_idx)
                {
                    this.Name = "DeviceContextMenu";
                    // tag is used to allow the dialog access to the device index
                    this.Tag = new DeviceContextMenuTag(dev_idx);

                    // The rename item's click is routed to the dialog's handler, which can read
                    // the device index from this menu's Tag.
                    MenuItem mi = new MenuItem(Properties.Resources.ResourceManager.GetString("text22"), new EventHandler(dialog.deviceContextMenu_function_rename_Click));
                    this.MenuItems.Add(mi);
                }

                /// <summary>
                /// Immutable holder of one device index, read by the dialog through getDeviceIndex.
                /// </summary>
                public class DeviceContextMenuTag
                {
                    private short deviceIndex;
                    public DeviceContextMenuTag(short deviceIndex)
                    {
                        this.deviceIndex = deviceIndex;
                    }

                    public short getDeviceIndex()
                    {
                        return this.deviceIndex;
                    }
                }

            }
        }

        // channel group nodes
        public class ChannelGroupTreeNode : System.Windows.Forms.TreeNode
        {
            /// <summary>
            /// True marks the KNX-to-EnOcean (TX) group and false the EnOcean-to-KNX (RX) group;
            /// TreeStatus and update_treeView tell a device's two groups apart only by this flag.
            /// </summary>
            public bool directionKnxToEno;
            public ChannelGroupTreeNode(configuration dialog, bool directionKnxToEno)
            {
                this.directionKnxToEno = directionKnxToEno;
                if (directionKnxToEno)
                {
                    // Caption resource "text23" is used for the TX group and "text24" for the RX
                    // group.
                    this.Text = Properties.Resources.ResourceManager.GetString("text23");
                }
                else
                {
                    this.Text = Properties.Resources.ResourceManager.GetString("text24");
                }
                assignIcon();
                assignContextMenu(dialog);
            }

            public void setFont()
            {
                // Sets a 10-point font for this group node only.
                this.NodeFont = new Font("Microsoft Sans Serif", (float)10);
            }
            public string getToolTipText()
            {
                if (directionKnxToEno)
                    return Properties.Resources.ResourceManager.GetString("text25");
                else
                    return Properties.Resources.ResourceManager.GetString("text26");
            }
            public void assignIcon()
            {
                string key;
                // TX groups get the "ch_out" icon and RX groups get "ch_in", matching the
                // directions noted in load_imageList.
                if (directionKnxToEno) key = "ch_out";
                else key = "ch_in";

                this.ImageKey = key;
                this.SelectedImageKey = key;
            }

            public void assignContextMenu(configuration dialog)
            {
                this.ContextMenu = new ChannelGroupContextMenu(dialog, this);
            }

            // channel group context menu
            public class ChannelGroupContextMenu : System.Windows.Forms.ContextMenu
            {
                public ChannelGroupContextMenu(configuration dialog, ChannelGroupTreeNode cgtn)
                {
                }
            }
        }

        // comObject nodes
        public class ComObjTreeNode : System.Windows.Forms.TreeNode
        {

            public SettingComObj_v2 co;
            public ComObjTreeNode(configuration dialog, SettingComObj_v2 co, short dev_idx, short eep_idx, bool isKnxToEno)
            {
                this.co = co;
                // Active objects show their ETS index and inactive ones show "##": index 12 named
                // "Switch" gives "12 : Switch", or "## : Switch" when inactive.
                string comObjIndex = co.get_realETSindex().ToString();
                string comObjName = co.get_name();
                if (!co.isActive()) comObjIndex = "##";
                this.Text = comObjIndex + " : " + comObjName;
                // These three steps read co.isActive() once, while the node is built; a later
                // change to the object shows only after the tree is rebuilt.
                setFont();
                assignIcon();
                assignContextMenu(dialog, dev_idx, eep_idx, isKnxToEno);
            }

            public void setFont()
            {
                // Only inactive objects are greyed out; active ones keep the tree's default color.
                if (!co.isActive())
                    this.ForeColor = System.Drawing.Color.Silver;
            }

            public string getToolTipText()
            {
                // get_dpt() is called once per part. For main 1, sub 1, length 1 the result starts
                // " [DPT_1.001 - 1bit]"; for main 9, sub 1, length 16 it starts " [DPT_9.001 -
                // 16bits]".
                string mainDPT = co.get_dpt().mainIndex.ToString();
                string subDPT = co.get_dpt().subIndex.ToString();
                string bits = co.get_dpt().lengthInBits.ToString();
                // This loop has an empty body and left-pads the sub-index with zeros up to three
                // characters, so 1 becomes "001"; longer values are left unchanged.
                for (; subDPT.Length < 3; subDPT = "0" + subDPT) ;
                if (co.get_dpt().lengthInBits == 1)
                    bits = bits + "bit";
                else
                    bits = bits + "bits";
                string strDPT = " [DPT_" + mainDPT + "." + subDPT + " - " + bits + "]";
                string description = co.get_description();
                return (strDPT + " " + description);
            }

            public void assignIcon()
            {
                string key;
                if (!co.isActive()) key = "co_disabled";
                else key = "co_enabled";

                this.ImageKey = key;
                this.SelectedImageKey = key;
            }

            public void assignContextMenu(configuration dialog, short dev_idx, short eep_idx, bool isKnxToEno)
            {
                // The active state picks which single item the menu offers: active objects can be
                // disabled, inactive ones enabled.
                if (co.isActive())
                {
                    this.ContextMenu = new ComObjectContextMenu(dialog, true, dev_idx, eep_idx, isKnxToEno, co.get_index());
                }
                else
                {
                    this.ContextMenu = new ComObjectContextMenu(dialog, false, dev_idx, eep_idx, isKnxToEno, co.get_index());
                }
            }

            // comObject context menu
            public class ComObjectContextMenu : System.Windows.Forms.ContextMenu
            {
                public ComObjectContextMenu(configuration dialog, bool active, short dev_idx, short eep_idx, bool isKnxToEno, short co_idx)
                {
                    this.Name = "ComObjectContextMenu";
                    // The tag carries all four indexes needed to find this object in
                    // Constants.settings again, since the handlers receive only the menu item.
                    this.Tag = new ComObjectContextMenuTag(dev_idx, eep_idx, isKnxToEno, co_idx);
                    // If it's a subgroup, an item of context menu shouldn't be displayed.
                    if (Constants.settings.get_device_v2(dev_idx).get_eep(eep_idx).get_channel(isKnxToEno).get_comObj(co_idx).subSubGroup == null)
                    {
                        // Active objects get item "text27" wired to the dialog's disable handler;
                        // inactive ones get "text28" wired to the enable handler. An object in a
                        // sub-subgroup gets a menu with no items.
                        if (active)
                        {
                            MenuItem mi = new MenuItem(Properties.Resources.ResourceManager.GetString("text27"), new EventHandler(dialog.comObjContextMenu_function_disable_Click));
                            this.MenuItems.Add(mi);
                        }
                        else
                        {
                            MenuItem mi = new MenuItem(Properties.Resources.ResourceManager.GetString("text28"), new EventHandler(dialog.comObjContextMenu_function_enable_Click));
                            this.MenuItems.Add(mi);
                        }
                    }
                }

                /// <summary>
                /// Immutable holder of the indexes the dialog's enable and disable handlers need;
                /// isTxChannelGroup receives the same value as a group node's directionKnxToEno.
                /// </summary>
                public class ComObjectContextMenuTag
                {
                    private short deviceIndex;
                    private short eepIndex;
                    private bool isTxChannelGroup;
                    private short comObjIndex;

                    public ComObjectContextMenuTag(short deviceIndex, short eepIndex, bool isTxChannelGroup, short comObjIndex)
                    {
                        this.deviceIndex = deviceIndex;
                        this.eepIndex = eepIndex;
                        this.isTxChannelGroup = isTxChannelGroup;
                        this.comObjIndex = comObjIndex;
                    }

                    public short getDeviceIndex()
                    {
                        return this.deviceIndex;
                    }
                    public short getEepIndex()
                    {
                        return this.eepIndex;
                    }
                    public bool getIsTxChannelGroup()
                    {
                        return this.isTxChannelGroup;
                    }
                    public short getComObjIndex()
                    {
                        return this.comObjIndex;
                    }
                }
            }
        }

        // a class to pass out the tree status to an update method
        public class TreeStatus
        {
            /// <summary>
            /// 0xFF (255) stands for "nothing selected" in both device and comObj index fields, so
            /// indexes have to stay below 255 to be told apart from it.
            /// </summary>
            public const short noSelected = 0xFF;

            /// <summary>
            /// Device indexes are stored as both key and value in expandedDevices;
            /// expandedChannelGroups maps a device index to its Par.
            /// </summary>
            public bool mainExpanded;
            public short selectedComObjIndex;
            public bool selectedRxChannelGroup;
            public bool selectedTxChannelGroup;
            public short selectedDeviceIndex;
            public SortedList expandedChannelGroups;
            public SortedList expandedDevices;

            /// <summary>
            /// A fresh status selects nothing and holds no expanded devices, so update_treeView
            /// given it expands only the root.
            /// </summary>
            public TreeStatus()
            {
                this.mainExpanded = true;
                this.selectedDeviceIndex = 0xFF;
                this.selectedRxChannelGroup = false;
                this.selectedTxChannelGroup = false;
                this.selectedComObjIndex = 0xFF;
                this.expandedChannelGroups = new SortedList();
                this.expandedDevices = new SortedList();
            }

            /// <summary>
            /// Captures the tree's shape before a rebuild. Nodes[0] must exist, or this throws, and
            /// the casts below need the root, device, group and comObj levels built by
            /// update_treeView.
            /// </summary>
            public TreeStatus(TreeView tv)
            {
                this.mainExpanded = tv.Nodes[0].IsExpanded;
                this.selectedComObjIndex = 0xFF;
                this.selectedRxChannelGroup = false;
                this.selectedTxChannelGroup = false;
                this.selectedDeviceIndex = 0xFF;
                // The checks go from deepest to shallowest; a selected root or no selection leaves
                // both indexes at 0xFF and both group flags false.
                if (tv.SelectedNode is ComObjTreeNode)
                {
                    ComObjTreeNode comobjtn = (ComObjTreeNode)tv.SelectedNode;
                    // This stores the node's position among its siblings, not the object's model
                    // index, and update_treeView matches the selection by that same position.
                    this.selectedComObjIndex = (short)tv.SelectedNode.Index;
                    ChannelGroupTreeNode cgtn = (ChannelGroupTreeNode)comobjtn.Parent;
                    if (cgtn.directionKnxToEno) this.selectedTxChannelGroup = true;
                    else this.selectedRxChannelGroup = true;
                    DeviceTreeNode dtn = (DeviceTreeNode)cgtn.Parent;
                    this.selectedDeviceIndex = dtn.dev.index;
                }
                else if (tv.SelectedNode is ChannelGroupTreeNode)
                {
                    ChannelGroupTreeNode cgtn = (ChannelGroupTreeNode)tv.SelectedNode;
                    if (cgtn.directionKnxToEno) this.selectedTxChannelGroup = true;
                    else this.selectedRxChannelGroup = true;
                    DeviceTreeNode dtn = (DeviceTreeNode)cgtn.Parent;
                    this.selectedDeviceIndex = dtn.dev.index;
                }
                else if (tv.SelectedNode is DeviceTreeNode)
                {
                    DeviceTreeNode dtn = (DeviceTreeNode)tv.SelectedNode;
                    this.selectedDeviceIndex = dtn.dev.index;
                }
                this.expandedDevices = new SortedList();
                this.expandedChannelGroups = new SortedList();
                foreach (DeviceTreeNode dtn in tv.Nodes[0].Nodes)
                {//select the device tree
                    // Only expanded devices are recorded; a collapsed device keeps no group state,
                    // even if its groups were expanded.
                    if (dtn.IsExpanded)
                    {
                        // SortedList.Add throws on a duplicate key, so device indexes in the tree
                        // must be unique.
                        this.expandedDevices.Add(dtn.dev.index, dtn.dev.index);
                        CustomTreeNodes.Par par = new Par();
                        par.deviceIndex = dtn.dev.index;
                        foreach (ChannelGroupTreeNode cgtn in dtn.Nodes)
                        {//select the channel group
                            // A device with only one group leaves the other direction's flag
                            // false.
                            if (cgtn.directionKnxToEno) par.txGroupIsExpanded = cgtn.IsExpanded;
                            else par.rxGroupIsExpanded = cgtn.IsExpanded;
                        }
                        this.expandedChannelGroups.Add(dtn.dev.index, par);
                    }
                }
            }

            /// <summary>
            /// Moves recorded device indexes at or above start by shift. With start 3 and shift +1,
            /// expanded {1,3,5} becomes {1,4,6} and a selected 3 becomes 4. With a negative shift,
            /// indexes from start+shift up to start-1 are dropped: start 3, shift -1 turns
            /// {1,2,3,5} into {1,2,4}.
            /// </summary>
            public void shift_expandedDevices(short start, short shift)
            {
                if (this.selectedDeviceIndex >= start) this.selectedDeviceIndex += shift;
                SortedList newList = new SortedList();
                foreach (short devIdx in this.expandedDevices.Values)
                {
                    if (devIdx < start) // only affects those devices whose index is not below 'start'
                    {
                        if ((start + shift) > devIdx) newList.Add(devIdx, devIdx);
                    }
                    else newList.Add((short)(devIdx + shift), (short)(devIdx + shift));
                }
                this.expandedDevices = newList;
                // The group list is shifted by the same rule, so its keys stay in step with
                // expandedDevices.
                this.shift_expandedChannelGroups(start, shift);
            }

            public void shift_expandedChannelGroups(short start, short shift)
            {
                SortedList newList = new SortedList();
                foreach (CustomTreeNodes.Par par in this.expandedChannelGroups.Values)
                {
                    if (par.deviceIndex < start) // only affects those channel groups whose index is not below 'start'
                    {
                        if ((start + shift) > par.deviceIndex)
                        {
                            newList.Add(par.deviceIndex, par);
                        }
                    }
                    else
                    {
                        // The existing Par object is changed in place and stored under its new key
                        // in the new list, which replaces the old one.
                        par.deviceIndex += shift;
                        newList.Add(par.deviceIndex, par);
                    }
                }
                this.expandedChannelGroups = newList;
            }
        }

        /// <summary>
        /// Expansion flags for the RX and TX groups of one device, identified by deviceIndex.
        /// </summary>
        public class Par
        {
            public short deviceIndex;
            public bool rxGroupIsExpanded;
            public bool txGroupIsExpanded;
            public Par()
            {
                this.deviceIndex = 0;
                this.rxGroupIsExpanded = false;
                this.txGroupIsExpanded = false;
            }
        }

        /// <summary>
        /// The snapshot ts must be taken before this call, because Clear discards the old nodes and
        /// their expansion state. The rebuild expands the root, restores expansion from ts,
        /// restores the selection, then refreshes the dialog's labels.
        /// </summary>
        public static void update_treeView(configuration dialog, Settings_v2 settings, TreeView treeView, TreeStatus ts, bool hideDisabledCOs)
        {
            treeView.Nodes.Clear();

            // create the main tree node
            MainTreeNode mtn = new MainTreeNode(settings);
            treeView.Nodes.Add(mtn);

            // create the (sub)nodes
            foreach (SettingDevice_v2 dev in settings.ListOfDevices_v2.Values)
            {
                DeviceTreeNode dtn = new DeviceTreeNode(dialog, dev);
                mtn.Nodes.Add(dtn);
                // Each device gets at most one group per direction. A group is created when the
                // first EEP with that channel is found, and the comObjs of all later EEPs are
                // added to it, so the order of the two groups follows the first EEP that has each
                // channel.
                ChannelGroupTreeNode cgtn_enocean = null;
                ChannelGroupTreeNode cgtn_knxbus = null;


                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (eep.txChannel_v2 != null)
                    {
                        if (cgtn_knxbus == null)
                        {
                            cgtn_knxbus = new ChannelGroupTreeNode(dialog, true);
                            dtn.Nodes.Add(cgtn_knxbus);
                        }
                        foreach (SettingComObj_v2 comObj in eep.txChannel_v2.listOf_comObjs_v2.Values)
                        {
                            // With hideDisabledCOs set, inactive objects are skipped, but their
                            // group node is still created even if it ends up empty.
                            if ((!hideDisabledCOs) || (comObj.isActive()))
                            {
                                // dev.index and eep.index go into the node's menu tag, so the
                                // handlers can look the object up again in Constants.settings.
                                ComObjTreeNode cotn = new ComObjTreeNode(dialog, comObj, dev.index, eep.index, true);
                                cgtn_knxbus.Nodes.Add(cotn);
                            }
                        }
                    }
                    if (eep.rxChannel_v2 != null)
                    {
                        if (cgtn_enocean == null)
                        {
                            cgtn_enocean = new ChannelGroupTreeNode(dialog, false);
                            dtn.Nodes.Add(cgtn_enocean);
                        }
                        foreach (SettingComObj_v2 comObj in eep.rxChannel_v2.listOf_comObjs_v2.Values)
                        {
                            if ((!hideDisabledCOs) || (comObj.isActive()))
                            {
                                ComObjTreeNode cotn = new ComObjTreeNode(dialog, comObj, dev.index, eep.index, false);
                                cgtn_enocean.Nodes.Add(cotn);
                            }
                        }
                    }
                }
            }

            // expand the main Tree Node
            mtn.Expand();

            // expand the device node (if it was previously expanded)
            foreach (DeviceTreeNode dtn in mtn.Nodes)
            {//select the device tree
                // Devices are matched by model index, not by position, so a device keeps its
                // expansion only if its index is unchanged or was moved with
                // shift_expandedDevices.
                if (ts.expandedDevices.ContainsKey(dtn.dev.index))
                {
                    dtn.Expand();

                    // Every Par is scanned, and the one whose deviceIndex matches this device sets
                    // the group flags.
                    foreach (CustomTreeNodes.Par par in ts.expandedChannelGroups.Values)
                    {
                        if (par.deviceIndex == dtn.dev.index)
                        {
                            if (par.rxGroupIsExpanded) expandRxGroup(dtn);
                            if (par.txGroupIsExpanded) expandTxGroup(dtn);
                        }
                    }
                }
            }

            // select the device/channelGroup/comObjects (if the tree update comes from an update of some of those nodes)
            if ((ts.selectedDeviceIndex != TreeStatus.noSelected)
                 && ((ts.selectedRxChannelGroup) || (ts.selectedTxChannelGroup))
                 && (ts.selectedComObjIndex != TreeStatus.noSelected))
            {
                // With a device, a direction and a comObj all recorded, the comObj is found by its
                // position in the group of the recorded direction. If fewer nodes exist now, for
                // example because disabled objects are hidden, nothing is selected.
                foreach (DeviceTreeNode dtn in mtn.Nodes)
                {
                    if (dtn.dev.index == ts.selectedDeviceIndex)
                    {
                        foreach (ChannelGroupTreeNode cgtn in dtn.Nodes)
                        {
                            if (((ts.selectedRxChannelGroup) && (!cgtn.directionKnxToEno))
                                || ((ts.selectedTxChannelGroup) && (cgtn.directionKnxToEno)))
                            {
                                foreach (ComObjTreeNode coTn in cgtn.Nodes)
                                {
                                    if (coTn.Index == ts.selectedComObjIndex)
                                    {
                                        treeView.SelectedNode = coTn;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if ((ts.selectedDeviceIndex != TreeStatus.noSelected)
                 && ((ts.selectedRxChannelGroup) || (ts.selectedTxChannelGroup)))
            {
                // Without a comObj, the device's group with the recorded direction is selected
                // instead.
                foreach (DeviceTreeNode dtn in mtn.Nodes)
                {
                    if (dtn.dev.index == ts.selectedDeviceIndex)
                    {
                        foreach (ChannelGroupTreeNode cgtn in dtn.Nodes)
                        {
                            if (((ts.selectedRxChannelGroup) && (!cgtn.directionKnxToEno))
                                || ((ts.selectedTxChannelGroup) && (cgtn.directionKnxToEno)))
                            {
                                treeView.SelectedNode = cgtn;
                                break;
                            }
                        }
                    }
                }
            }
            else if (ts.selectedDeviceIndex != TreeStatus.noSelected)
            {
                // With only a device recorded, the device node with that model index is selected.
                foreach (DeviceTreeNode dtn in mtn.Nodes)
                {
                    if (dtn.dev.index == ts.selectedDeviceIndex)
                    {
                        treeView.SelectedNode = dtn;
                        break;
                    }
                }
            }
            // Runs last, after the tree is built and the selection restored.
            dialog.update_labels();
        }

        /// <summary>
        /// Expands every RX group of the device; as built by update_treeView there is at most one.
        /// </summary>
        public static void expandRxGroup(DeviceTreeNode dtn)
        {
            foreach (ChannelGroupTreeNode cgtn in dtn.Nodes)
            {
                if (!cgtn.directionKnxToEno) cgtn.Expand();
            }
        }

        /// <summary>
        /// Expands every TX group of the device; as built by update_treeView there is at most one.
        /// </summary>
        public static void expandTxGroup(DeviceTreeNode dtn)
        {
            foreach (ChannelGroupTreeNode cgtn in dtn.Nodes)
            {
                if (cgtn.directionKnxToEno) cgtn.Expand();
            }
        }
    }
}
