using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using EIBA.Interop.EtecDOM;
using EIBA.Hawk.Types;
using EIBA.Hawk.Utils;
using EIBA.DownloadImageHelper;

using JaldeLor.Model;
using JaldeLor.Dialogs;
using JaldeLor.FSMs;
using JaldeLor.FSMs.BusFSMs;
using JaldeLor.Properties;

namespace JaldeLor
{
    /// <summary>
    /// The plug-in's main dialog: the device tree with its panel of options, the chip IDs of the
    /// devices (learn, teach-in, add, delete, read from and write to the gateway), the download of
    /// the configuration and the log. It is also built as a plain helper that is never shown (the
    /// settings are read and written through it, and the models log into it), so the constructor
    /// loads nothing.
    /// </summary>
    public partial class configuration : Form
    {
        #region fields

        /// <summary>
        /// The bus session to the gateway. LearnTeach and the dialog's bus jobs create it on first
        /// use when it is still null.
        /// </summary>
        public BusAccess ba;

        /// <summary>
        /// Set by closeWithoutActions: the dialog closes without saving, updating ETS or anything
        /// else.
        /// </summary>
        private bool closeWithoutActionsRequested = false;
        /// <summary>
        /// true from StartForThisDevice until the close actions have run; the helper instances
        /// never get it, so closing them does nothing.
        /// </summary>
        private bool sessionIsRunning = false;
        /// <summary>
        /// A learn loop is running (it pumps messages, so a close has to wait for its end).
        /// </summary>
        private bool learningInProgress = false;
        private bool closeAfterLearning = false;

        // AddNewDeviceList's last choices, passed back the next time it opens
        private bool toBeIntegrated = true;
        private int selectedGroup = 0;
        private int selectedSubGroup = 0;

        #endregion


        #region constructor

        public configuration()
        {
            InitializeComponent();
        }

        #endregion


        #region session

        /// <summary>
        /// Runs one session of the dialog for the ETS device: the settings stored in the device (or
        /// new ones), the catalogue, the tree, the panel and the chips grid, then the dialog itself.
        /// On closing, the settings are saved into the device and the ETS device is updated (see
        /// configuration_FormClosing), unless closeWithoutActions was called.
        /// </summary>
        /// <param name="theDevice">the ETS device of the gateway</param>
        public DialogResult StartForThisDevice(IDevice theDevice)
        {
            if (!OpenSession(theDevice))
            {
                return DialogResult.Abort;
            }
            return ShowDialog();
        }

        /// <summary>
        /// The session up to showing the dialog (see StartForThisDevice); false when the dialog
        /// closes at once, without actions (no valid catalogue).
        /// </summary>
        public bool OpenSession(IDevice theDevice)
        {
            Constants._theDevice = theDevice;

            #region settings
            // The model code reads Constants.settings everywhere, so it is set first.
            Constants.settings = get_settings_from_DB(theDevice as IDeviceExtData);
            if (Constants.settings == null)
            {
                // The name of the current ETS device names the new configuration.
                Constants.settings = new Settings_v2(this, theDevice.Name);
                write_stdout_line(Resources.text81);
            }
            #endregion

            #region form
            string title = Constants.getTitle();
            this.Text = (title == null ? "" : title + " - ") + theDevice.Name;
            Icon formIcon = Constants.GetFormIco();
            if (formIcon != null) this.Icon = formIcon;
            this.pictureBoxLogo.Image = Constants.GetLogo();
            #endregion

            #region catalogue
            // On failure load_catalogue shows its message and calls closeWithoutActions.
            Constants.settings.deviceCatalogue.load_catalogue(this);
            if (closeWithoutActionsRequested)
            {
                return false;
            }
            #endregion

            #region tree, panel and chips
            CustomTreeNodes.load_imageList(treeView1);
            CustomTreeNodes.update_treeView(this, Constants.settings, treeView1, new CustomTreeNodes.TreeStatus(), Constants.settings.hideDisabledKNXobjects);
            update_controlsPanels(treeView1.SelectedNode, true, true);
            RefreshChipsGrid(-1, false);
            #endregion

            sessionIsRunning = true;
            return true;
        }

        /// <summary>
        /// Closes the dialog without saving or updating anything. It may come before the dialog is
        /// shown (a failed catalogue load), then StartForThisDevice does not show it.
        /// </summary>
        public void closeWithoutActions()
        {
            closeWithoutActionsRequested = true;
            LearnTeach.Learning = false;
            if (this.Visible)
            {
                this.DialogResult = DialogResult.Abort;
                Close();
            }
        }

        private void configuration_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A running learn loop pumps messages: it is stopped first and the dialog closes when
            // the loop has ended.
            if (learningInProgress)
            {
                LearnTeach.Learning = false;
                closeAfterLearning = true;
                e.Cancel = true;
                return;
            }
            if (!sessionIsRunning || closeWithoutActionsRequested)
            {
                return;
            }
            sessionIsRunning = false;

            LearnTeach.Learning = false;
            if (ba != null)
            {
                ba.disconnect(this);
            }

            // save the settings into the device and update the ETS device
            Exception exc = run_RunningDialog(Resources.text73, RunningDialog.RunningDialogMode.SAVE_SETTING_IN_DB_AND_UPDATE_ETS, false, false);
            if (exc != null)
            {
                write_stdout_line(Resources.error13 + " " + exc.Message);
                show_PopUp_msg(Resources.error13 + " " + exc.Message);
            }
        }

        private void buttonDone_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Shows a RunningDialog for the job and returns the exception it caught, or null. With
        /// reportError the failure is also logged and shown.
        /// </summary>
        private Exception run_RunningDialog(string info, RunningDialog.RunningDialogMode mode, bool partialDownload, bool reportError)
        {
            RunningDialog rd = new RunningDialog(info, mode, this, Constants._theDevice, Constants.settings, partialDownload);
            if (this.Visible) rd.ShowDialog(this);
            else rd.ShowDialog();
            Exception exc = rd.resultingException;
            rd.Dispose();
            if (exc != null && reportError)
            {
                write_stdout_line(Resources.text75 + " " + exc.Message);
                show_PopUp_msg(Resources.text75 + " " + exc.Message);
            }
            return exc;
        }

        private void waitKNXENOreset_Tick(object sender, EventArgs e)
        {
            // The gateway has had its time to restart after the diagnosis mode: BusAccess.connect
            // waits for this flag.
            waitKNXENOreset.Stop();
            if (ba != null)
            {
                ba.waitForKNXENOreseting = false;
            }
            write_stdout_line(Resources.text80);
        }

        #endregion


        #region output

        /// <summary>
        /// Appends a line to the log. It works as well when the dialog is never shown.
        /// </summary>
        public void write_stdout_line(string line)
        {
            if (stdout.IsDisposed) return;
            stdout.AppendText(line + Environment.NewLine);
        }

        /// <summary>
        /// Informs the user; the caller goes on afterwards.
        /// </summary>
        public void show_PopUp_msg(string msg)
        {
            string caption = Constants.getTitle();
            if (caption == null) caption = "";
            if (this.Visible)
                MessageBox.Show(this, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion


        #region conversions

        /// <summary>
        /// The property data type of the gateway's interface object whose element has byteCount
        /// bytes (1 for command, start and status, 10 for parameters and response).
        /// </summary>
        public EibPropertyDataTypes getDataType_from_length(int byteCount)
        {
            EibPropertyDataTypes[] interfaceObjectTypes = { Constants.CommandDataType, Constants.StartDataType, Constants.StatusDataType,
                                                            Constants.ParametersDataType, Constants.ResponseDataType };
            foreach (EibPropertyDataTypes dataType in interfaceObjectTypes)
            {
                if (PropertyDescription.GetByteCountOfPropertyDataType(dataType) == byteCount) return dataType;
            }
            throw new ArgumentOutOfRangeException("byteCount", byteCount, "No property data type has this size.");
        }

        /// <summary>
        /// Two upper-case hex digits per byte, separated by spaces: {0x1A, 0x02} gives "1A 02".
        /// </summary>
        public string getSpaceString_from_dataBytes(byte[] dataBytes)
        {
            string[] pairs = new string[dataBytes.Length];
            for (int i = 0; i < dataBytes.Length; i++)
            {
                pairs[i] = dataBytes[i].ToString("X2");
            }
            return String.Join(" ", pairs);
        }

        /// <summary>
        /// The inverse of getSpaceString_from_dataBytes: "1A 02" (or "1A02") gives {0x1A, 0x02}.
        /// </summary>
        public static byte[] getBytes_from_spaceString(string spaceString)
        {
            string hex = spaceString.Replace(" ", "");
            byte[] bytes = new byte[(hex.Length + 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, Math.Min(2, hex.Length - (i * 2))), 16);
            }
            return bytes;
        }

        #endregion


        #region settings in the ETS database

        /// <summary>
        /// The settings stored in the device (Constants._theDevice, else idevExtData), converted
        /// from the first version when needed; null when the device holds none.
        /// </summary>
        public Settings_v2 get_settings_from_DB(IDeviceExtData idevExtData)
        {
            object stored = BlobAccess.loadObjectFromBlob(this, Constants.bstrText_for_settings, Constants._theDevice, idevExtData);

            // Settings_v2 is a Settings too, so it is tested first.
            if (stored is Settings_v2)
            {
                return (Settings_v2)stored;
            }
            else if (stored is Settings)
            {
                return Settings_v2.convertFromSettings(this, (Settings)stored);
            }
            return null;
        }

        /// <summary>
        /// Stores the settings in the given device. Any failure is thrown to the caller.
        /// </summary>
        public void save_settings_in_DB(IDevice device, Settings_v2 settings)
        {
            settings.dateTime_lastTimeStored = DateTime.Now;
            BlobAccess.saveObjectToBlob(this, Constants.bstrText_for_settings, device, settings);
        }

        /// <summary>
        /// true when the tables made from the settings are the ones last downloaded to the gateway.
        /// </summary>
        public static bool deviceIsSync(configuration dialog, Settings_v2 settings)
        {
            try
            {
                if (settings == null || settings.lastFlush == null) return false;
                return DeviceConfigurationTables.configurationTablesAreEqual(DeviceConfigurationTables.generateTables(dialog, settings, false), settings.lastFlush);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion


        #region ETS device

        /// <summary>
        /// Brings the ETS device's communication objects in line with the settings, step by step
        /// (UpdateETSdeviceFSM saves the settings at its end).
        /// </summary>
        public void update_ETSdevice(RunningDialog rd)
        {
            UpdateETSdeviceFSM updateETSdeviceFSM = new UpdateETSdeviceFSM();
            bool isOk;
            int progressPercent;
            bool hasEnded = false;
            while (!hasEnded)
            {
                hasEnded = updateETSdeviceFSM.doFSM(this, Constants.settings, out isOk, out progressPercent);
                if (rd != null) rd.setProgressPercent(progressPercent);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// After objects were enabled or disabled: the ETS device is updated at once when the
        /// settings ask for it (else on closing), then the tree and the panel are rebuilt.
        /// </summary>
        public void update_ETSdevice_treeView_and_controlsPanel(CustomTreeNodes.TreeStatus ts, bool updateETSdevice)
        {
            if (updateETSdevice && Constants.settings.alwaysUpdateETSdevice && sessionIsRunning)
            {
                run_RunningDialog(Resources.text73, RunningDialog.RunningDialogMode.SAVE_SETTING_IN_DB_AND_UPDATE_ETS, false, true);
            }
            CustomTreeNodes.update_treeView(this, Constants.settings, treeView1, ts, Constants.settings.hideDisabledKNXobjects);
            // Mono keeps a node of the cleared tree selected (e.g. of a deleted device): nothing is selected then
            if (treeView1.SelectedNode != null && treeView1.SelectedNode.TreeView != treeView1) treeView1.SelectedNode = null;
            update_controlsPanels(treeView1.SelectedNode, true, true);
        }

        #endregion


        #region labels

        /// <summary>
        /// Catalogue version, devices, communication objects and channels in use, and whether the
        /// gateway holds this configuration.
        /// </summary>
        public void update_labels()
        {
            Settings_v2 settings = Constants.settings;
            if (settings == null) return;

            lblCatalogueVersion.Text = Resources.text48 + " " + settings.deviceCatalogue.version + "." + settings.deviceCatalogue.subVersion + "." + settings.deviceCatalogue.subSubVersion;
            lblDevices.Text = Resources.text52 + " " + settings.ListOfDevices_v2.Count + " / " + Constants.MAX_DEVICES;
            lblComObjects.Text = Resources.text49 + " " + settings.get_used_COs() + " / " + Constants.CO_AMOUNT;
            lblRxChannels.Text = Resources.text50 + " " + settings.getUsedChannels(false) + " / " + Constants.MAX_ENOtoKNX_CHANNELS;
            lblTxChannels.Text = Resources.text51 + " " + settings.getUsedChannels(true) + " / " + Constants.MAX_KNXtoENO_CHANNELS;
            lblSyncState.Text = deviceIsSync(this, settings) ? Resources.text53 : Resources.text54;
        }

        #endregion


        #region tree

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            update_controlsPanels(e.Node, true, true);
        }

        private void treeView1_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
            string tip = "";
            if (e.Node is CustomTreeNodes.DeviceTreeNode) tip = ((CustomTreeNodes.DeviceTreeNode)e.Node).getToolTipText();
            else if (e.Node is CustomTreeNodes.ChannelGroupTreeNode) tip = ((CustomTreeNodes.ChannelGroupTreeNode)e.Node).getToolTipText();
            else if (e.Node is CustomTreeNodes.ComObjTreeNode) tip = ((CustomTreeNodes.ComObjTreeNode)e.Node).getToolTipText();
            toolTipTree.SetToolTip(treeView1, tip);
        }

        /// <summary>
        /// The device node of the device, or null when the tree has none.
        /// </summary>
        public TreeNode get_relatedTreeNode(SettingDevice_v2 dev)
        {
            if (treeView1.Nodes.Count == 0) return null;
            foreach (TreeNode node in treeView1.Nodes[0].Nodes)
            {
                CustomTreeNodes.DeviceTreeNode dtn = node as CustomTreeNodes.DeviceTreeNode;
                if (dtn != null && object.ReferenceEquals(dtn.dev, dev)) return dtn;
            }
            return null;
        }

        /// <summary>
        /// The node of the communication object, or null when the tree has none (hidden disabled
        /// objects have no node).
        /// </summary>
        public TreeNode get_relatedTreeNode(SettingComObj_v2 co)
        {
            if (treeView1.Nodes.Count == 0) return null;
            foreach (TreeNode devNode in treeView1.Nodes[0].Nodes)
            {
                foreach (TreeNode groupNode in devNode.Nodes)
                {
                    foreach (TreeNode coNode in groupNode.Nodes)
                    {
                        CustomTreeNodes.ComObjTreeNode cotn = coNode as CustomTreeNodes.ComObjTreeNode;
                        if (cotn != null && object.ReferenceEquals(cotn.co, co)) return cotn;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The device of a device, channel group or communication object node; null for the main
        /// node or none.
        /// </summary>
        private SettingDevice_v2 get_deviceOfTreeNode(TreeNode node)
        {
            while (node != null)
            {
                if (node is CustomTreeNodes.DeviceTreeNode) return ((CustomTreeNodes.DeviceTreeNode)node).dev;
                node = node.Parent;
            }
            return null;
        }

        private void buttonExpandAll_Click(object sender, EventArgs e)
        {
            if (treeView1.Nodes.Count > 0) ((CustomTreeNodes.MainTreeNode)treeView1.Nodes[0]).expandAll();
        }

        private void buttonCollapseAll_Click(object sender, EventArgs e)
        {
            if (treeView1.Nodes.Count > 0) ((CustomTreeNodes.MainTreeNode)treeView1.Nodes[0]).collapseAll();
        }

        #region context menus

        /// <summary>
        /// Device menu "rename": the new name through a StringInputDialog; a name that another
        /// device has is refused.
        /// </summary>
        public void deviceContextMenu_function_rename_Click(object sender, EventArgs e)
        {
            CustomTreeNodes.DeviceTreeNode.DeviceContextMenu.DeviceContextMenuTag tag =
                (CustomTreeNodes.DeviceTreeNode.DeviceContextMenu.DeviceContextMenuTag)((MenuItem)sender).GetContextMenu().Tag;
            SettingDevice_v2 dev = Constants.settings.get_device_v2(tag.getDeviceIndex());
            if (dev == null) return;

            StringInputDialog sid = new StringInputDialog(Resources.text22, Constants.deviceNameLength_min, Constants.deviceNameLength_max, dev.name);
            if (sid.ShowDialog(this) == DialogResult.OK && sid.introducedText != null && !sid.introducedText.Equals(dev.name))
            {
                if (Constants.settings.deviceNameAlreadyExist(this, sid.introducedText))
                {
                    show_PopUp_msg(Resources.text76);
                }
                else
                {
                    dev.name = sid.introducedText;
                    write_stdout_line(Resources.text100 + " \"" + dev.name + "\"");
                    update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(treeView1), true);
                    RefreshChipsGrid(-1, false);
                }
            }
            sid.Dispose();
        }

        /// <summary>
        /// Communication object menu "disable".
        /// </summary>
        public void comObjContextMenu_function_disable_Click(object sender, EventArgs e)
        {
            SettingComObj_v2 co = get_comObjOfContextMenu(sender);
            if (co == null) return;
            co.disable(this);
            update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(treeView1), true);
        }

        /// <summary>
        /// Communication object menu "enable".
        /// </summary>
        public void comObjContextMenu_function_enable_Click(object sender, EventArgs e)
        {
            SettingComObj_v2 co = get_comObjOfContextMenu(sender);
            if (co == null) return;
            co.enable(this);
            update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(treeView1), true);
        }

        private SettingComObj_v2 get_comObjOfContextMenu(object sender)
        {
            CustomTreeNodes.ComObjTreeNode.ComObjectContextMenu.ComObjectContextMenuTag tag =
                (CustomTreeNodes.ComObjTreeNode.ComObjectContextMenu.ComObjectContextMenuTag)((MenuItem)sender).GetContextMenu().Tag;
            SettingDevice_v2 dev = Constants.settings.get_device_v2(tag.getDeviceIndex());
            if (dev == null) return null;
            SettingEEP_v2 eep = dev.get_eep(tag.getEepIndex());
            if (eep == null) return null;
            SettingChannel_v2 ch = eep.get_channel(tag.getIsTxChannelGroup());
            if (ch == null) return null;
            return ch.get_comObj(tag.getComObjIndex());
        }

        #endregion

        #endregion


        #region panel

        /// <summary>
        /// Fills userControlsPanel for the node's device: its header and options, then one box per
        /// communication object (in the tree's order), the box of a selected object emphasized.
        /// The boxes are direct children of the panel (their tooltips use its coordinates).
        /// </summary>
        public void update_controlsPanels(TreeNode node, bool showDeviceItems, bool showComObjectItems)
        {
            // The old items may be the control whose event called here: they are disposed later.
            Control[] oldItems = new Control[userControlsPanel.Controls.Count];
            userControlsPanel.Controls.CopyTo(oldItems, 0);
            userControlsPanel.SuspendLayout();
            userControlsPanel.Controls.Clear();
            userControlsPanel.AutoScrollPosition = new Point(0, 0);
            dispose_later(oldItems);

            SettingDevice_v2 dev = get_deviceOfTreeNode(node);
            if (dev == null || Constants.settings == null)
            {
                userControlsPanel.ResumeLayout();
                return;
            }
            SettingComObj_v2 selectedCo = null;
            if (node is CustomTreeNodes.ComObjTreeNode) selectedCo = ((CustomTreeNodes.ComObjTreeNode)node).co;

            int y = 0;
            if (showDeviceItems)
            {
                UserPanelItems.DeviceItems.DeviceHeaderContainer header = new UserPanelItems.DeviceItems.DeviceHeaderContainer(this, dev, new Point(0, y));
                userControlsPanel.Controls.Add(header);
                y = header.Bottom + 5;

                UserPanelItems.DeviceItems.DeviceConfigContainer config = new UserPanelItems.DeviceItems.DeviceConfigContainer(this, dev, new Point(0, y));
                userControlsPanel.Controls.Add(config);
                y = config.Top + height_of(config) + 10;
            }

            Control selectedItem = null;
            if (showComObjectItems)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    SettingChannel_v2[] channels = { eep.txChannel_v2, eep.rxChannel_v2 };
                    foreach (SettingChannel_v2 ch in channels)
                    {
                        if (ch == null) continue;
                        foreach (SettingComObj_v2 co in ch.listOf_comObjs_v2.Values)
                        {
                            if (Constants.settings.hideDisabledKNXobjects && !co.isActive()) continue;
                            bool isSelected = object.ReferenceEquals(co, selectedCo);
                            UserPanelItems.ComObjectItems.ComObjectContainer coItem = new UserPanelItems.ComObjectItems.ComObjectContainer(this, co, new Point(5, y), isSelected, dev.hide_periodicKNXsending_userControl);
                            userControlsPanel.Controls.Add(coItem);
                            y = coItem.Top + height_of(coItem) + 5;
                            if (isSelected) selectedItem = coItem;
                        }
                    }
                }
            }
            userControlsPanel.ResumeLayout();
            if (selectedItem != null) userControlsPanel.ScrollControlIntoView(selectedItem);
        }

        /// <summary>
        /// The height an item takes in the panel (auto-sized items grow to their content).
        /// </summary>
        private static int height_of(Control item)
        {
            if (item.AutoSize) return Math.Max(item.Height, item.PreferredSize.Height);
            return item.Height;
        }

        private void dispose_later(Control[] items)
        {
            if (items.Length == 0) return;
            MethodInvoker disposeItems = delegate { foreach (Control item in items) item.Dispose(); };
            if (this.IsHandleCreated) BeginInvoke(disposeItems);
            else disposeItems();
        }

        #endregion


        #region devices

        /// <summary>
        /// A device from the catalogue (AddNewDeviceList); a device found by "discover" also gets
        /// the chip ID of the telegram that found it, when the list asks for it.
        /// </summary>
        private void buttonAddDevice_Click(object sender, EventArgs e)
        {
            AddNewDeviceList addNewDeviceList = new AddNewDeviceList(this, Constants.settings, treeView1, toBeIntegrated, selectedGroup, selectedSubGroup);
            DialogResult result = addNewDeviceList.ShowDialog(this);
            toBeIntegrated = addNewDeviceList.ToBeIntegrated;
            selectedGroup = Math.Max(0, addNewDeviceList.SelectedGroup);
            selectedSubGroup = Math.Max(0, addNewDeviceList.SelectedSubGroup);

            if (result == DialogResult.OK && addNewDeviceList.deviceNode != null)
            {
                CustomTreeNodes.TreeStatus ts = new CustomTreeNodes.TreeStatus(treeView1);
                SettingDevice_v2 dev = Constants.settings.addNew_Device_v2(this, addNewDeviceList.deviceNode, Constants.xDoc);
                if (dev != null)
                {
                    if (addNewDeviceList.ReadChipId && addNewDeviceList.Response != null)
                    {
                        // The telegram is stored in the first receiving channel whose profile it
                        // fits (LearnChipsId gives 0 for another RORG).
                        foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                        {
                            if (eep.rxChannel_v2 == null) continue;
                            int learned = LearnTeach.LearnChipsId(addNewDeviceList.Response, eep, dev);
                            if (learned == 1) write_stdout_line(Resources.text99);
                            if (learned != 0) break;
                        }
                    }
                    // the new device is shown selected and expanded
                    ts.selectedDeviceIndex = dev.index;
                    ts.selectedRxChannelGroup = false;
                    ts.selectedTxChannelGroup = false;
                    if (!ts.expandedDevices.ContainsKey(dev.index)) ts.expandedDevices.Add(dev.index, dev.index);
                    update_ETSdevice_treeView_and_controlsPanel(ts, true);
                    RefreshChipsGrid(-1, false);
                }
            }
            addNewDeviceList.Dispose();
        }

        /// <summary>
        /// Deletes the device of the selected tree node, after asking.
        /// </summary>
        private void buttonDeleteDevice_Click(object sender, EventArgs e)
        {
            SettingDevice_v2 dev = get_deviceOfTreeNode(treeView1.SelectedNode);
            if (dev == null)
            {
                show_PopUp_msg(Resources.text58);
                return;
            }
            string question = "N" + (dev.index + 1).ToString().PadLeft(2, '0') + " : " + dev.name + "\r\n\r\n" + Resources.text57;
            if (MessageBox.Show(this, question, Resources.text32, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            CustomTreeNodes.TreeStatus ts = new CustomTreeNodes.TreeStatus(treeView1);
            short deletedIndex = dev.index;
            Constants.settings.delete_device(this, deletedIndex);
            // the devices after the deleted one move down by one
            ts.shift_expandedDevices((short)(deletedIndex + 1), -1);
            ts.selectedDeviceIndex = CustomTreeNodes.TreeStatus.noSelected;
            update_ETSdevice_treeView_and_controlsPanel(ts, true);
            RefreshChipsGrid(-1, false);
        }

        #endregion


        #region chip IDs

        /// <summary>
        /// Rebuilds the chips grid from the settings (one row per device) and, with selectRow,
        /// selects row rowIndex again.
        /// </summary>
        public void RefreshChipsGrid(int rowIndex, bool selectRow)
        {
            if (Constants.settings == null) return;
            ArrayList devicesChips = LearnTeach.ImportDeviceChips(Constants.settings);

            chipsGrid.Rows.Clear();
            foreach (ImportedDeviceChips idc in devicesChips)
            {
                int r = chipsGrid.Rows.Add(idc.DeviceName, idc.ChipID_1, idc.ChipID_2, idc.ChipID_3, idc.ChipID_4, idc.ChipID_5);
                DataGridViewRow row = chipsGrid.Rows[r];
                row.Tag = idc;
                // slots beyond the device's number of chip IDs are greyed out
                for (int c = 1; c <= Constants.CHIPIDS_PER_RX_CHANNEL; c++)
                {
                    if (c > idc.MaxNumChips) row.Cells[c].Style.BackColor = Color.DarkGray;
                }
            }
            // the device cells hold two lines
            chipsGrid.AutoResizeRows();
            if (selectRow && rowIndex >= 0 && rowIndex < chipsGrid.Rows.Count)
            {
                chipsGrid.ClearSelection();
                chipsGrid.CurrentCell = chipsGrid.Rows[rowIndex].Cells[0];
                chipsGrid.Rows[rowIndex].Selected = true;
            }
        }

        /// <summary>
        /// The grid row selected, with its device; false (and a message) when there is none.
        /// </summary>
        private bool get_selectedChipsRow(out int rowIndex, out ImportedDeviceChips idc, out SettingDevice_v2 dev)
        {
            rowIndex = -1; idc = null; dev = null;
            if (chipsGrid.CurrentRow != null)
            {
                rowIndex = chipsGrid.CurrentRow.Index;
                idc = chipsGrid.CurrentRow.Tag as ImportedDeviceChips;
            }
            if (idc != null) dev = Constants.settings.get_device_v2((short)idc.DeviceId);
            if (dev == null)
            {
                show_PopUp_msg(Resources.text58);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The profile whose receiving channel holds the device's chip IDs (the one the grid
        /// shows), or null when the device has no receiving channel.
        /// </summary>
        private static SettingEEP_v2 get_chipsEep(SettingDevice_v2 dev)
        {
            SettingEEP_v2 chipsEep = null;
            foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
            {
                if (eep.rxChannel_v2 != null) chipsEep = eep;
            }
            return chipsEep;
        }

        private static string get_eepText(SettingEEP_v2 eep)
        {
            return "EEP " + eep.rorg.ToString("X2") + "-" + eep.func.ToString("X2") + "-" + eep.type.ToString("X2");
        }

        /// <summary>
        /// Learns chip IDs from the telegrams the gateway receives; devices the gateway knows
        /// itself are learned by the gateway.
        /// </summary>
        private void buttonLearnChips_Click(object sender, EventArgs e)
        {
            int rowIndex; ImportedDeviceChips idc; SettingDevice_v2 dev;
            if (!get_selectedChipsRow(out rowIndex, out idc, out dev)) return;

            set_learningMode(true);
            try
            {
                if (dev.isJalvirix)
                {
                    SettingEEP_v2[] eepList = LearnTeach.GetDeviceEEPsArray(dev.index, Constants.settings);
                    if (eepList == null || eepList.Length == 0 || eepList[0].rxChannel_v2 == null)
                    {
                        show_PopUp_msg(Resources.text59);
                        return;
                    }
                    LearnTeach.LearnDeviceJalvirixChipsId(this, eepList, learnPanel);
                }
                else
                {
                    SettingEEP_v2 eep = get_chipsEep(dev);
                    if (eep == null)
                    {
                        show_PopUp_msg(Resources.text59);
                        return;
                    }
                    bool isBidi = (eep.txChannel_v2 != null);
                    Panel rockerHint = Constants.settings.deviceCatalogue.isRocker(this, eep.rorg, eep.func, eep.type) ? rockerPanel : null;
                    byte[] response = new byte[10];
                    LearnTeach.LearnDeviceChipsId(this, eep, dev, rowIndex, isBidi, Constants.settings, ref response, learnPanel, rockerHint);
                }
            }
            finally
            {
                set_learningMode(false);
            }
            RefreshChipsGrid(rowIndex, true);
            update_labels();
            if (closeAfterLearning) Close();
        }

        /// <summary>
        /// While learning only Stop (and closing, which stops too) is possible.
        /// </summary>
        private void set_learningMode(bool learning)
        {
            learningInProgress = learning;
            if (!learning)
            {
                learnPanel.Visible = false;
                rockerPanel.Visible = false;
            }
            panelChipsButtons.Enabled = !learning;
            panelTreeButtons.Enabled = !learning;
            panelBottom.Enabled = !learning;
            treeView1.Enabled = !learning;
            chipsGrid.Enabled = !learning;
        }

        private void buttonStopLearning_Click(object sender, EventArgs e)
        {
            LearnTeach.Learning = false;
        }

        /// <summary>
        /// A chip ID typed in (AddChipIdDialog) goes into the first free slot of the device.
        /// </summary>
        private void buttonAddChip_Click(object sender, EventArgs e)
        {
            int rowIndex; ImportedDeviceChips idc; SettingDevice_v2 dev;
            if (!get_selectedChipsRow(out rowIndex, out idc, out dev)) return;
            SettingEEP_v2 eep = get_chipsEep(dev);
            if (eep == null)
            {
                show_PopUp_msg(Resources.text59);
                return;
            }
            SettingChannel_v2 ch = eep.rxChannel_v2;
            int freePos = -1;
            for (int i = 0; i < ch.maxChipIDs && i < ch.chipIDs.Length; i++)
            {
                if (!ch.chipIDs[i].Used) { freePos = i; break; }
            }
            if (freePos < 0)
            {
                show_PopUp_msg(Resources.text62);
                return;
            }

            AddChipIdDialog addChipIdDialog = new AddChipIdDialog(get_eepText(eep));
            addChipIdDialog.ShowDialog(this);
            string chipId = addChipIdDialog.ChipId;
            addChipIdDialog.Dispose();
            // cancelled, or accepted empty: nothing to add
            if (String.IsNullOrEmpty(chipId)) return;

            uint chipIdValue;
            try
            {
                chipIdValue = Convert.ToUInt32(chipId, 16);
            }
            catch (Exception)
            {
                show_PopUp_msg(Resources.text63);
                return;
            }
            byte[] chipBytes = { (byte)(chipIdValue >> 24), (byte)(chipIdValue >> 16), (byte)(chipIdValue >> 8), (byte)chipIdValue };
            if (LearnTeach.CheckChipId(ch.maxChipIDs, ch.chipIDs, chipBytes, 0))
            {
                show_PopUp_msg(Resources.text64);
                return;
            }
            for (int b = 0; b < SettingChipID.BytesPerChipID; b++)
            {
                ch.chipIDs[freePos].Bytes[b] = chipBytes[b];
            }
            ch.chipIDs[freePos].Used = true;
            ch.chipIDsMustBeTransferred = true;
            RefreshChipsGrid(rowIndex, true);
            update_labels();
        }

        /// <summary>
        /// Clears chip IDs of the device (DeleteChipDialog).
        /// </summary>
        private void buttonDeleteChips_Click(object sender, EventArgs e)
        {
            int rowIndex; ImportedDeviceChips idc; SettingDevice_v2 dev;
            if (!get_selectedChipsRow(out rowIndex, out idc, out dev)) return;

            DeleteChipDialog deleteChipDialog = new DeleteChipDialog();
            deleteChipDialog.InitializeFields(idc.DeviceName, idc.ChipID_1, idc.ChipID_2, idc.ChipID_3, idc.ChipID_4, idc.ChipID_5,
                                              LearnTeach.GetDeviceEEPsArray(idc.DeviceId, Constants.settings), idc.MaxNumChips);
            DialogResult result = deleteChipDialog.ShowDialog(this);
            deleteChipDialog.Dispose();
            if (result == DialogResult.OK)
            {
                RefreshChipsGrid(rowIndex, true);
                update_labels();
            }
        }

        /// <summary>
        /// Teach-in of a device with a KNX to EnOcean channel: the gateway sends the number of
        /// teach-in telegrams chosen in TeachInProcedureDialog.
        /// </summary>
        private void buttonTeachIn_Click(object sender, EventArgs e)
        {
            int rowIndex; ImportedDeviceChips idc; SettingDevice_v2 dev;
            if (!get_selectedChipsRow(out rowIndex, out idc, out dev)) return;
            SettingEEP_v2 txEep = null;
            foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
            {
                if (eep.txChannel_v2 != null) { txEep = eep; break; }
            }
            if (txEep == null)
            {
                show_PopUp_msg(Resources.text61);
                return;
            }

            TeachInProcedureDialog teachInProcedureDialog = new TeachInProcedureDialog();
            teachInProcedureDialog.ShowDialog(this);
            int teachNum = teachInProcedureDialog.TeachNum;
            teachInProcedureDialog.Dispose();
            // 0: cancelled
            if (teachNum <= 0) return;

            this.Cursor = Cursors.WaitCursor;
            bool ok = LearnTeach.TeachDevice(this, txEep, dev, true, !idc.IsUnidirectional, teachNum);
            this.Cursor = Cursors.Default;
            write_stdout_line(ok ? Resources.text65 : Resources.text66);
        }

        /// <summary>
        /// Reads the chip IDs stored in the gateway into the settings (after asking).
        /// </summary>
        private void buttonReadChips_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, Resources.text78, Resources.text44, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            run_RunningDialog(Resources.text71, RunningDialog.RunningDialogMode.OFFER_IMPORT_CHIPIDS, false, true);
            RefreshChipsGrid(-1, false);
            update_labels();
        }

        /// <summary>
        /// Writes the chip IDs of the settings into the gateway (after asking).
        /// </summary>
        private void buttonWriteChips_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, Resources.text79, Resources.text45, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            run_RunningDialog(Resources.text72, RunningDialog.RunningDialogMode.OFFER_EXPORT_CHIPIDS, false, true);
            RefreshChipsGrid(-1, false);
            update_labels();
        }

        /// <summary>
        /// Reads the chip IDs stored in the gateway into the settings (UploadChipIDsFSM). Run by a
        /// RunningDialog, which keeps the exception thrown on failure.
        /// </summary>
        public void offer_import_chipIDs(RunningDialog rd)
        {
            run_chipIDsFSM(new UploadChipIDsFSM().doFSM, rd, Resources.text67, Resources.text68);
        }

        /// <summary>
        /// Writes the chip IDs of the settings into the gateway (DownloadChipIDsFSM). Run by a
        /// RunningDialog, which keeps the exception thrown on failure.
        /// </summary>
        public void offer_export_chipIDs(RunningDialog rd)
        {
            run_chipIDsFSM(new DownloadChipIDsFSM().doFSM, rd, Resources.text69, Resources.text70);
        }

        /// <summary>
        /// One step of UploadChipIDsFSM or DownloadChipIDsFSM; true when the FSM has ended.
        /// </summary>
        private delegate bool ChipIDsFSMstep(bool isCalledByHawkPlugIn, ImageHelper helper, configuration dialog, Settings_v2 settings,
                                             out bool isOk, out string errMsg, out int progressPercent);

        /// <summary>
        /// Runs the chip IDs FSM over dialog.ba step by step; throws with failedText when it
        /// fails.
        /// </summary>
        private void run_chipIDsFSM(ChipIDsFSMstep doFSM, RunningDialog rd, string doneText, string failedText)
        {
            if (ba == null)
            {
                ba = new BusAccess(this.Handle, this);
            }
            ImageHelper helper = new ImageHelper();
            bool isOk = false;
            string errMsg = "";
            bool hasEnded = false;
            while (!hasEnded)
            {
                string stepErrMsg;
                int progressPercent;
                hasEnded = doFSM(false, helper, this, Constants.settings, out isOk, out stepErrMsg, out progressPercent);
                // each step starts with an empty message: the last one given is kept
                if (!String.IsNullOrEmpty(stepErrMsg)) errMsg = stepErrMsg;
                if (rd != null) rd.setProgressPercent(progressPercent);
                Application.DoEvents();
            }
            if (!isOk)
            {
                // the RunningDialog keeps it and its caller reports it
                throw new MyExceptions.MyErrorException(failedText + " " + errMsg);
            }
            write_stdout_line(doneText);
        }

        #endregion


        #region download and catalogue

        private void buttonDownload_Click(object sender, EventArgs e)
        {
            download_configuration(false);
        }

        private void buttonDownloadChanges_Click(object sender, EventArgs e)
        {
            download_configuration(true);
        }

        /// <summary>
        /// Downloads the configuration tables to the gateway; partialDownload sends only what
        /// changed since the last download.
        /// </summary>
        private void download_configuration(bool partialDownload)
        {
            run_RunningDialog(Resources.text74, RunningDialog.RunningDialogMode.FLUSH_CONFIGURATIONTABLES_TO_DEVICE, partialDownload, true);
            RefreshChipsGrid(-1, false);
            update_labels();
        }

        private void buttonImportCatalogue_Click(object sender, EventArgs e)
        {
            Constants.settings.deviceCatalogue.import_catalogue(this);
        }

        #endregion
    }
}
