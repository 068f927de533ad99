/*
 * Builds the WinForms controls for a device's settings panel and for one communication object's
 * panel, and writes the user's edits straight back into the model objects the controls were built
 * from. DeviceConfigContainer stacks its children top to bottom: the active logic-field selectors,
 * the EnOcean sending and data-integrity options, one group container per EEP that has groups, and
 * a button that toggles the periodic KNX controls. ComObjectContainer stacks a long description,
 * the change-of-value and periodic KNX options, and one row per text-box or drop-down user
 * control. Most containers place each child relative to the previous one through a lastControl
 * reference, so the order of creation fixes the layout. Several handlers, after changing the
 * model, select the related tree node in the configuration dialog and ask it to update its control
 * panels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using JaldeLor.Properties;
using JaldeLor.Model;

namespace JaldeLor
{
    /// <summary>
    /// Holds only nested types and no state of its own. DeviceItems groups the device-level
    /// controls and ComObjectItems the controls for a single communication object.
    /// </summary>
    class UserPanelItems
    {
        public UserPanelItems() { }
        public class DeviceItems {
            public DeviceItems() { }
            /// <summary>
            /// Header strip of a device panel: the number and EEP label on the left, and the device
            /// name with its full name below it to the right. The panel sizes itself to its
            /// children once they have been added.
            /// </summary>
            public class DeviceHeaderContainer : Panel {
                private configuration dialog;
                private SettingDevice_v2 dev;

                /// <summary>
                /// Order matters here: the children are created by fillWithItems before the size
                /// loop runs, so the loop sees all three labels when it measures the bounding box.
                /// </summary>
                public DeviceHeaderContainer(configuration dialog, SettingDevice_v2 dev, Point location) {
                    this.dialog = dialog;
                    this.AutoSize = true;
                    this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    this.Controls.Clear();
                    this.Location = location;
                    this.dev = dev;
                    fillWithItems();
                    // Measures the bounding box of the children from the panel's origin. The
                    // largest right edge (X + Width) becomes Width and the largest bottom edge (Y
                    // + Height) becomes Height. For example, a label at X 10 that is 60 wide and
                    // another at X 80 that is 200 wide give a Width of 280. The one variable holds
                    // the right-edge candidate and then the bottom-edge candidate in turn.
                    int maxRight = 0;
                    int maxDown = 0;
                    int compareRight = 0;
                    for (int i = 0; i < this.Controls.Count; i++) {
                        compareRight = this.Controls[i].Location.X + this.Controls[i].Width;
                        if (compareRight > maxRight) maxRight = compareRight;
                        compareRight = this.Controls[i].Location.Y + this.Controls[i].Height;
                        if (compareRight > maxDown) maxDown = compareRight;
                    }
                    this.Height = maxDown;
                    this.Width = maxRight;
                }
                private void fillWithItems()
                {
                    // The number label goes first, at (10, 5), in bold and in the same teal used
                    // by ComObjectContainer.emphasize. The name label's X is taken from the number
                    // label's Width plus 10, so the number label must exist before the name label
                    // is placed.
                    DeviceNumberLabel devNumLab = new DeviceNumberLabel(dev, new Point(10, 5));
                    devNumLab.Font = new Font(devNumLab.Font, FontStyle.Bold);
                    devNumLab.ForeColor = Color.FromArgb(12, 132, 126);
                    this.Controls.Add(devNumLab);
                    DeviceNameLabel devNameLab = new DeviceNameLabel(dev, new Point(devNumLab.Location.X + devNumLab.Width + 10, 0));
                    this.Controls.Add(devNameLab);

                    // The full name shares the name label's X and sits under it, overlapping it by
                    // 2 px (Y + Height - 2).
                    DeviceFullNameLabel devFullNameLab = new DeviceFullNameLabel(dev, new Point(devNameLab.Location.X, devNameLab.Location.Y + devNameLab.Height - 2));
                    this.Controls.Add(devFullNameLab);
                }
                /// <summary>
                /// Moves the header to its parent's top-left corner, replacing the location given
                /// to the constructor.
                /// </summary>
                public void setLocation()
                {
                    this.Location = new Point(0, 0);
                }
            }
            /// <summary>
            /// Three-line label. The first line is the device number after Resources.deviceNode.
            /// The second is the same number zero-padded to two digits inside "( N..)". The third
            /// is the rorg, func and type of the EEP stored under key 0, each as two-digit hex
            /// inside braces.
            /// </summary>
            public class DeviceNumberLabel : Label {
                public DeviceNumberLabel(SettingDevice_v2 dev, Point location) {
                    // Numbers are shown one-based, so index 0 gives "1" and index 11 gives "12".
                    string numberString_int = "" + (dev.index + 1);
                    string numberString_hex = numberString_int;
                    string rorg_str = "", func_str = "", type_str = "";

                    // Formats each EEP field as upper-case hex and pads it to two digits, so func
                    // 2 and type 1 give "02" and "01". The catch swallows any exception. A field
                    // not yet formatted when the failure happens therefore stays empty, and if
                    // none was formatted the third line reads "{--}".
                    try {
                        SettingEEP_v2 eep;
                        dev.listOfEEPs_v2.TryGetValue(0, out eep);
                        rorg_str = String.Format("{0:X}", eep.rorg);
                        if (rorg_str.Length < 2) rorg_str = "0" + rorg_str;
                        func_str = String.Format("{0:X}", eep.func);
                        if (func_str.Length < 2) func_str = "0" + func_str;
                        type_str = String.Format("{0:X}", eep.type);
                        if (type_str.Length < 2) type_str = "0" + type_str;
                    }
                    catch (Exception) { }

                    // Only single-digit numbers get the leading zero: "1" becomes "01", while "12"
                    // is kept as it is.
                    if (numberString_int.Length < 2) numberString_hex = "0" + numberString_int;
                    this.Text = Resources.deviceNode + numberString_int + " :";
                    // The indents are derived from the length of Resources.deviceNode. A
                    // 6-character string gives 6 / 2 + 2 = 5 spaces before "( N", and 5 - 4 = 1
                    // space before the brace on the next line. A string shorter than 4 characters
                    // makes the second width negative, and PadLeft rejects a negative width with
                    // an exception.
                    this.Text += "\r\n" + "".PadLeft(Resources.deviceNode.Length / 2 + 2) + "( N" + numberString_hex + " )";
                    this.Text += "\n" + "".PadLeft(Resources.deviceNode.Length / 2 + 2 - 4) + "{" + rorg_str + "-" + func_str + "-" + type_str + "}";
                    this.AutoSize = true;
                    this.setFont();
                    this.Location = location;
                }

                /// <summary>
                /// Has no effect. The bold style and colour seen in the header are applied by
                /// DeviceHeaderContainer after it constructs this label.
                /// </summary>
                private void setFont() { }
            }
            /// <summary>
            /// Shows dev.name in an 11-point bold font of the label's current font family.
            /// </summary>
            public class DeviceNameLabel : Label {
                public DeviceNameLabel(SettingDevice_v2 dev, Point location) {
                    this.Text = dev.name;
                    this.AutoSize = true;
                    this.setFont();
                    this.Location = location;
                }

                private void setFont() {
                    this.Font = new Font(this.Font.FontFamily.Name, 11, FontStyle.Bold);
                }
            }
            /// <summary>
            /// Shows the full name in the language from Constants.lang. The label has AutoSize off
            /// and a fixed 390 × 30 box, so long text wraps within that box instead of widening the
            /// header.
            /// </summary>
            public class DeviceFullNameLabel : Label {
                public DeviceFullNameLabel(SettingDevice_v2 dev, Point location) {
                    this.Text = dev.get_originalFullName(Constants.lang);
                    this.AutoSize = false; this.Width = 390; this.Height = 30;
                    this.setFont();
                    this.Location = location;
                }
                private void setFont()
                {
                }
                /// <summary>
                /// Places the label 5 px below the bottom of devNameLabel, or at (0, 5) when no
                /// label is given; the 5 px offset applies in both cases.
                /// </summary>
                public void setLocation(DeviceNameLabel devNameLabel) {
                    Point point;
                    if (devNameLabel == null) point = new Point(0, 0);
                    else point = new Point(devNameLabel.Location.X, devNameLabel.Location.Y + devNameLabel.Size.Height);
                    point.Offset(0, 5);
                    this.Location = point;
                }
            }
            /// <summary>
            /// Group box holding a device's editable settings. It is at least 500 × 70 px. Like the
            /// header, it sets its Width and Height from its children's bounding box once
            /// fillWithItems has placed them.
            /// </summary>
            public class DeviceConfigContainer : GroupBox {
                private configuration dialog;
                private SettingDevice_v2 dev;

                /// <summary>
                /// The Resources.general title and the bold font are set before the children are
                /// built. Children that need regular text set that style themselves.
                /// </summary>
                public DeviceConfigContainer(configuration dialog, SettingDevice_v2 dev, Point location) {
                    this.dialog = dialog;
                    this.AutoSize = true;
                    this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    this.MinimumSize = new Size(500, 70);
                    this.Text = Resources.general;
                    this.Font = new Font(this.Font, FontStyle.Bold);
                    this.Controls.Clear();
                    // Point is a value type, so the 5 px offset changes only this copy of the
                    // point; the caller's point is left as it was passed.
                    location.Offset(5, 5);
                    this.Location = location;
                    this.dev = dev;
                    fillWithItems();
                    int maxRight = 0;
                    int maxDown = 0;
                    int compareRight = 0;
                    for (int i = 0; i < this.Controls.Count; i++) {
                        compareRight = this.Controls[i].Location.X + this.Controls[i].Width;
                        if (compareRight > maxRight) maxRight = compareRight;
                        compareRight = this.Controls[i].Location.Y + this.Controls[i].Height;
                        if (compareRight > maxDown) maxDown = compareRight;
                    }
                    this.Height = maxDown;
                    this.Width = maxRight;
                }
                private void fillWithItems()
                {
                    // Checks whether any EEP of the device has a transmit channel. The answer
                    // decides further down whether the sending and integrity options are shown at
                    // all.
                    bool devHasTxChannel = false;
                    foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        if (eep.txChannel_v2 != null)
                        {
                            devHasTxChannel = true;
                            break;
                        }
                    }

                    // Collects, in EEP order, the receive channels that have at least one active
                    // logic field. EEPs without a receive channel, or whose channel has no fields,
                    // are skipped.
                    SettingChannel_v2[] logicFieldsUsedChannels = new SettingChannel_v2[0];
                    foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        if (eep.rxChannel_v2 != null)
                        {
                            if (eep.rxChannel_v2.logicFields_v2.Length > 0)
                            {
                                for (int c = 0; c < eep.rxChannel_v2.logicFields_v2.Length; c++)
                                {
                                    if (eep.rxChannel_v2.logicFields_v2[c].active)
                                    {
                                        // Grows the array by one and copies the old entries. The
                                        // channel is appended once, at its first active field.
                                        SettingChannel_v2[] logicFieldsUsedChannels_aux = logicFieldsUsedChannels;
                                        logicFieldsUsedChannels = new SettingChannel_v2[logicFieldsUsedChannels_aux.Length + 1];
                                        for (int i = 0; i < logicFieldsUsedChannels_aux.Length; i++)
                                        {
                                            logicFieldsUsedChannels[i] = logicFieldsUsedChannels_aux[i];
                                        }
                                        logicFieldsUsedChannels[logicFieldsUsedChannels.Length - 1] = eep.rxChannel_v2;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // A zero-sized placeholder at (10, 20) stands in as the previous control, so
                    // the first real child starts at (10, 20). From here on, each child is placed
                    // below lastControl, and lastControl is moved on after each one is added.
                    Control lastControl = new Control();
                    lastControl.Location = new Point(10, 20);
                    lastControl.Height = 0;
                    lastControl.Width = 0;

                        // When any channel was collected, a caption is shown first; the "{#}"
                        // markers in Resources.several become line breaks. After it comes one
                        // LogicFieldContainer per active field, channel by channel.
                        if (logicFieldsUsedChannels.Length > 0)
                        {
                            Point newLocation = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);

                                Label label = new Label();
                                label.Text = Resources.several.Replace("{#}", "\n");
                                label.Font = new Font(this.Font, FontStyle.Regular);
                                label.AutoSize = true;
                                label.Location = newLocation;
                                lastControl = label;
                                this.Controls.Add(label);
                                for (int i = 0; i < logicFieldsUsedChannels.Length; i++)
                                {
                                    for (int j = 0; j < logicFieldsUsedChannels[i].logicFields_v2.Length; j++)
                                    {
                                        if (logicFieldsUsedChannels[i].logicFields_v2[j].active)
                                        {
                                            // Only the field at channel 0, index 0 is indented by
                                            // 20 px. Every later field copies the X of the control
                                            // above it, so the indent carries on. With the caption
                                            // at X 10 and field 0 active, all fields stand at X
                                            // 30. If field 0 is inactive, none is indented and all
                                            // stay at X 10.
                                            newLocation = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                                            if (i == 0 && j == 0) newLocation.Offset(20, 0);
                                            LogicFieldContainer logicField = new LogicFieldContainer(logicFieldsUsedChannels[i].logicFields_v2[j], newLocation);
                                            logicField.Location = newLocation;
                                            lastControl = logicField;
                                            this.Controls.Add(logicField);
                                        }
                                    }
                                }
                        }

                        // The periodic EnOcean sending selector is added only when no EEP passes
                        // RockerPassiveComObjectGroupsContainer.isTarget. The integrity container
                        // is added for every device that has a transmit channel.
                        if (devHasTxChannel)
                        {
                            Point newLocation = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);

                            bool foundTargetEEP = false;
                            foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                            {
                                // The flag passed to isTarget is the negation of
                                // dev.knxEnoIsMainlyActive, both here and in the group loop below.
                                if (UserPanelItems.DeviceItems.ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer.isTarget(eep, !dev.knxEnoIsMainlyActive))
                                {
                                    foundTargetEEP = true;
                                    break;
                                }
                            }
                            if (!foundTargetEEP)
                            {
                                periodicENOsendingContainer periodicENOsendingContainer = new periodicENOsendingContainer(dev, newLocation);
                                this.Controls.Add(periodicENOsendingContainer);
                                lastControl = periodicENOsendingContainer;
                            }

                            // Placed below whichever control came last: the sending selector, or,
                            // when that was skipped, the logic-field block or the placeholder.
                            Point newLocation_2 = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                            DeviceDataIntegrityControlContainer controlsContainer = new DeviceDataIntegrityControlContainer(dev, newLocation_2);
                            this.Controls.Add(controlsContainer);
                            lastControl = controlsContainer;
                        }

                    // Adds one group container per EEP that has groups, each at X 5 and 10 px
                    // below the previous control. The active and passive tests differ only in the
                    // flag, and the same negated flag is passed to both, so no EEP matches both.
                    // Rocker EEPs get the picture layouts. Every other EEP with groups gets the
                    // plain row layout.
                    foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        if (eep.groups_v2.Count > 0)
                        {
                            if (UserPanelItems.DeviceItems.ComObjectGroupsContainer.RockerActiveComObjectGroupsContainer.isTarget(eep, !dev.knxEnoIsMainlyActive))
                            {
                                ComObjectGroupsContainer.RockerActiveComObjectGroupsContainer comObjGroupContainer = new ComObjectGroupsContainer.RockerActiveComObjectGroupsContainer(dialog, eep, new Point(5, lastControl.Location.Y + lastControl.Height + 10));
                                this.Controls.Add(comObjGroupContainer);
                                lastControl = comObjGroupContainer;
                            }
                            else if (UserPanelItems.DeviceItems.ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer.isTarget(eep, !dev.knxEnoIsMainlyActive))
                            {
                                ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer comObjGroupContainer = new ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer(dialog, eep, new Point(5, lastControl.Location.Y + lastControl.Height + 10));
                                this.Controls.Add(comObjGroupContainer);
                                lastControl = comObjGroupContainer;
                            }
                            else
                            {
                                ComObjectGroupsContainer comObjGroupContainer = new ComObjectGroupsContainer(dialog, eep, new Point(5, lastControl.Location.Y + lastControl.Height + 10));
                                this.Controls.Add(comObjGroupContainer);
                                lastControl = comObjGroupContainer;
                            }
                        }
                    }

                    // The toggle button always closes the box, at X 10 and 10 px below the last
                    // control. lastControl.Top is the same value as the Location.Y used elsewhere.
                    HidePeriodicKNXsendingButton x = new HidePeriodicKNXsendingButton(dialog, dev, new Point(10, lastControl.Top + lastControl.Height + 10));
                    this.Controls.Add(x);
                    lastControl = x;
                }
                /// <summary>
                /// Moves the box to its parent's top-left corner, replacing the constructor's
                /// offset location.
                /// </summary>
                public void setLocation() {
                    this.Location = new Point(0, 0);
                }
            }
            /// <summary>
            /// Panel holding the wait-for-integrity check box and, beside it, a link-style label
            /// that opens the default-data dialog.
            /// </summary>
            public class DeviceDataIntegrityControlContainer : Panel {
                public SettingDevice_v2 device;
                public DeviceDataIntegrityControlContainer(SettingDevice_v2 device, Point location) {
                    this.device = device;
                    this.fillWithItems();
                    this.Font = new Font(this.Font, FontStyle.Regular);
                    this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    this.AutoSize = true;
                    this.setFont();
                    this.Location = location;
                }
                private void setFont()
                {
                }
                private void fillWithItems() {
                    this.Controls.Clear();

                    Point newLocation = new Point(0, 0);
                    // The check box sits at (0, 0); when the label is added, its position is taken
                    // from the check box.
                    DeviceDataIntegrityCheckBox checkBox = new DeviceDataIntegrityCheckBox(device, newLocation);
                    this.Controls.Add(checkBox);

                    // The edit link is left out for devices that have an EEP passing the
                    // passive-rocker test, the same test DeviceConfigContainer uses to leave out
                    // the sending selector.
                    bool foundTargetEEP = false;

                    foreach (SettingEEP_v2 eep in device.listOfEEPs_v2.Values)
                    {
                        if (DeviceItems.ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer.isTarget(eep, !device.knxEnoIsMainlyActive))
                        {
                            foundTargetEEP = true;
                            break;
                        }
                    }

                    if (!foundTargetEEP)
                    {
                        // The label starts at the check box's right edge, on the same line.
                        Point newLocation_2 = new Point(checkBox.Location.X + checkBox.Width, checkBox.Location.Y);
                        DeviceDataIntegrityLabel label = new DeviceDataIntegrityLabel(device, newLocation_2);
                        this.Controls.Add(label);
                    }
                }
                /// <summary>
                /// Mirrors dev.waitForIntegrity. Checked is assigned before the handler is
                /// attached, so building the control does not write to the device.
                /// </summary>
                public class DeviceDataIntegrityCheckBox : CheckBox {
                    public SettingDevice_v2 dev;
                    public DeviceDataIntegrityCheckBox(SettingDevice_v2 dev, Point location) {
                        this.dev = dev;
                        this.Text = Resources.waitforInt;
                        this.Font = new Font(this.Font, FontStyle.Regular);
                        this.AutoSize = true;
                        this.Location = location;
                        this.Checked = dev.waitForIntegrity;
                        this.CheckedChanged += new System.EventHandler(this.DeviceDataIntegrityCheckBox_CheckedChanged);
                    }
                    /// <summary>
                    /// Returns a fixed English text rather than a resource string.
                    /// </summary>
                    public string get_toolTipText()
                    {
                        return "No telegram will sent to EnOcean until\r\nthe entire content is received through KNX objects";
                    }
                    /// <summary>
                    /// Writes the check state into the device: Checked stores true and Unchecked
                    /// stores false. The Indeterminate state can only be set in code here, since
                    /// ThreeState is off, and it leaves the flag unchanged.
                    /// </summary>
                    private void DeviceDataIntegrityCheckBox_CheckedChanged(Object sender, EventArgs e)
                    {
                        if (sender is DeviceDataIntegrityControlContainer.DeviceDataIntegrityCheckBox) {
                            DeviceDataIntegrityControlContainer.DeviceDataIntegrityCheckBox box = (DeviceDataIntegrityControlContainer.DeviceDataIntegrityCheckBox)sender;
                            if (box.CheckState.Equals(CheckState.Checked))
                            {
                                box.dev.waitForIntegrity = true;
                            }
                            else if (box.CheckState.Equals(CheckState.Unchecked)) { 
                                box.dev.waitForIntegrity = false;
                            }
                        }
                    }
                }
                /// <summary>
                /// Blue label that works as a link to the device's default transmit data.
                /// </summary>
                public class DeviceDataIntegrityLabel : Label {
                    public SettingDevice_v2 dev;
                    public DeviceDataIntegrityLabel(SettingDevice_v2 dev, Point location)
                    {
                        this.dev = dev;
                        this.Text = Resources.editInitialData;
                        this.ForeColor = Color.Blue;
                        this.Location = location;
                        this.AutoSize = true;
                        this.SetAutoSizeMode(AutoSizeMode.GrowAndShrink);
                        this.Font = new Font(this.Font.FontFamily.Name, this.Font.SizeInPoints, FontStyle.Regular); ;
                        this.Click += new EventHandler(this.DeviceDataIntegrityLink_Click);
                        this.MouseHover += DeviceDataIntegrityLink_MouseHover;
                    }
                    /// <summary>
                    /// Opens TxChannelDefaultData for this label's device as a modal dialog. The
                    /// call returns only after that dialog is closed.
                    /// </summary>
                    public void DeviceDataIntegrityLink_Click(Object sender, EventArgs e)
                    {
                        if (sender is DeviceItems.DeviceDataIntegrityControlContainer.DeviceDataIntegrityLabel)
                        {
                            DeviceItems.DeviceDataIntegrityControlContainer.DeviceDataIntegrityLabel label = (DeviceItems.DeviceDataIntegrityControlContainer.DeviceDataIntegrityLabel)sender;
                            JaldeLor.Dialogs.TxChannelDefaultData newDialog = new JaldeLor.Dialogs.TxChannelDefaultData(this.dev);
                            newDialog.ShowDialog();
                        }
                    }
                    /// <summary>
                    /// Switches the label's cursor to the hand. Nothing sets it back, so the label
                    /// keeps the hand cursor from then on.
                    /// </summary>
                    public void DeviceDataIntegrityLink_MouseHover(Object sender, EventArgs e)
                    {
                        if (sender is DeviceItems.DeviceDataIntegrityControlContainer.DeviceDataIntegrityLabel)
                        {
                            DeviceItems.DeviceDataIntegrityControlContainer.DeviceDataIntegrityLabel label = (DeviceItems.DeviceDataIntegrityControlContainer.DeviceDataIntegrityLabel)sender;
                            this.Cursor = Cursors.Hand;
                        }
                    }
                }
            }
            /// <summary>
            /// Panel with the periodic EnOcean sending caption and, to its right, the interval
            /// selector.
            /// </summary>
            public class periodicENOsendingContainer : Panel {
                public SettingDevice_v2 device;
                public periodicENOsendingContainer(SettingDevice_v2 device, Point location) {
                    this.device = device;
                    this.fillWithItems();
                    this.Font = new Font(this.Font, FontStyle.Regular);
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                    this.AutoSize = true;
                    this.setFont();
                    this.Location = location;
                }
                private void setFont()
                {
                }
                private void fillWithItems() {
                    this.Controls.Clear();

                    Point newLocation = new Point(0, 0);
                    periodicENOSendingText text = new periodicENOSendingText(device, newLocation);
                    this.Controls.Add(text);

                    Point newLocation_2 = new Point(text.Location.X + text.Width, text.Location.Y);
                    periodicENOSendingComboBox checkBox = new periodicENOSendingComboBox(device, newLocation_2);
                    this.Controls.Add(checkBox);

                    // The caption is moved 3 px down only after the combo box has been positioned
                    // from the caption's original Y, so the combo stays at Y 0.
                    text.Location = new Point(text.Location.X, text.Location.Y + 3);
                }

                public class periodicENOSendingText : Label {
                    public SettingDevice_v2 device;
                    public periodicENOSendingText(SettingDevice_v2 device, Point location) {
                        this.device = device;
                        this.AutoSize = true;
                        this.Location = location;
                        this.Text = Resources.peroutput;
                        this.Font = new Font(this.Font, FontStyle.Regular);
                    }
                }
                /// <summary>
                /// Interval selector whose entries carry a value in seconds. The selected entry's
                /// value is written to the device through
                /// set_periodicENOsending_reloadVal_inSeconds.
                /// </summary>
                public class periodicENOSendingComboBox : ComboBox {

                    public SettingDevice_v2 device;

                    public periodicENOSendingComboBox(SettingDevice_v2 device, Point location) {
                        this.device = device;
                        this.Location = location;

                        this.DropDownStyle = ComboBoxStyle.DropDownList;
                        this.Font = new Font(this.Font, FontStyle.Regular);
                        // The handler is attached before the list is filled, so the selection made
                        // in update_from_target_val also runs it. When the stored interval has a
                        // matching entry, the values match and nothing is written. When it has
                        // none, for example 45 s, index 0 is selected and the handler passes 0 to
                        // the device setter.
                        this.SelectedIndexChanged += new System.EventHandler(this.periodicENOSendingComboBox_SelectedIndexChanged);
                        update_from_target_val();
                        set_autoWidth();
                    }

                    /// <summary>
                    /// Width is the widest trimmed item text, measured in the current font, plus
                    /// the system's vertical scroll bar width. For example, 70 px of text and a 17
                    /// px scroll bar give 87. AutoSize is turned off so that this width holds.
                    /// </summary>
                    public void set_autoWidth()
                    {
                        int maxWidth = 0;
                        int measuredWidth = 0;
                        foreach (Object item in this.Items)
                        {
                            measuredWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                            if (measuredWidth > maxWidth)
                                maxWidth = measuredWidth;
                        }
                        this.AutoSize = false;
                        this.Width = maxWidth + SystemInformation.VerticalScrollBarWidth;
                    }
                    /// <summary>
                    /// Rebuilds the fixed list: 0 with the Resources.text90 caption first, then 30
                    /// s through 40 min, each value in seconds ("2 min" is 120). The stored
                    /// interval picks the selected entry. The loop keeps the last match, which is
                    /// the only one because the values are distinct.
                    /// </summary>
                    public void update_from_target_val()
                    {
                        this.Items.Clear();
                        int i = 0;
                        this.Items.Insert(i++, new ListItem(0, Resources.text90));
                        this.Items.Insert(i++, new ListItem(30, "30 s"));
                        this.Items.Insert(i++, new ListItem(60, "1 min"));
                        this.Items.Insert(i++, new ListItem(120, "2 min"));
                        this.Items.Insert(i++, new ListItem(300, "5 min"));
                        this.Items.Insert(i++, new ListItem(600, "10 min"));
                        this.Items.Insert(i++, new ListItem(1200, "20 min"));
                        this.Items.Insert(i++, new ListItem(1800, "30 min"));
                        this.Items.Insert(i++, new ListItem(2400, "40 min"));
                        int val = device.get_periodicENOsending_reloadVal_inSeconds();
                        ListItem item_to_be_selected = null;
                        foreach (ListItem listItem in this.Items)
                        {
                            if (listItem.value == val)
                            {
                                item_to_be_selected = listItem;
                            }
                        }
                        if (item_to_be_selected != null)
                        {
                            this.SelectedItem = item_to_be_selected;
                        }
                        else
                        {
                            this.SelectedIndex = 0;
                        }
                    }

                    /// <summary>
                    /// Writes only when the selection differs from the stored interval, then
                    /// rebuilds the list from the stored value. The reselection inside the rebuild
                    /// runs this handler again. Once the setter has stored the new value, the
                    /// values match, nothing is written and the chain stops.
                    /// </summary>
                    private void periodicENOSendingComboBox_SelectedIndexChanged(Object sender, EventArgs e)
                    {
                        int val = device.get_periodicENOsending_reloadVal_inSeconds();
                        ListItem selItem = (ListItem)this.SelectedItem;
                        int selVal = selItem.value;
                        if (val != selVal) {
                            device.set_periodicENOsending_reloadVal_inSeconds(selVal);
                            update_from_target_val();
                        }
                    }

                    /// <summary>
                    /// Pairs a value in seconds with its caption. ToString returns the caption,
                    /// which the combo box displays and set_autoWidth measures.
                    /// </summary>
                    public class ListItem
                    {
                        public int value;
                        public string text;

                        public ListItem(int val, string text)
                        {
                            this.value = val;
                            this.text = text;
                        }

                        public override string ToString()
                        {
                            return text;
                        }
                    }
                }
            }
            /// <summary>
            /// One row for a logic field: its quoted name followed by a colon, then the report-mode
            /// selector 5 px to the right.
            /// </summary>
            public class LogicFieldContainer : Panel {

                private JaldeLor.Model.SettingLogicField_v2 logicField;
                public LogicFieldContainer(JaldeLor.Model.SettingLogicField_v2 logicField, Point location) {
                    this.logicField = logicField;
                    this.fillWithItems();
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                    this.AutoSize = true;
                    this.setFont();
                    this.Location = location;
                }
                private void fillWithItems() {
                    this.Controls.Clear();
                    Control lastControl;

                    Point newLocation = new Point(0, 0);
                    LogicFieldText text = new LogicFieldText(this.logicField, newLocation);
                    this.Controls.Add(text);
                    lastControl = text;

                    // The 5 px gap used here is the only spacing between caption and selector in
                    // this file's rows; the other rows place the selector right at the caption's
                    // edge.
                    Point newLocation_2 = new Point(lastControl.Location.X + lastControl.Width + 5, lastControl.Location.Y);
                    LogicFieldUsedComboBox2 usedComboBox = new LogicFieldUsedComboBox2(this.logicField, newLocation_2);
                    this.Controls.Add(usedComboBox);
                    lastControl = usedComboBox;

                    text.Location = new Point(text.Location.X, text.Location.Y + 3);
                }
                private void setFont()
                {
                    this.Font = new Font(this.Font, FontStyle.Regular);
                }

                public class LogicFieldText : Label {
                    public JaldeLor.Model.SettingLogicField_v2 logicField;
                    public LogicFieldText(JaldeLor.Model.SettingLogicField_v2 logicField, Point location) {
                        this.logicField = logicField;
                        // For example, a field named Open in the current language is shown as
                        // "Open": with the quotes and the colon.
                        this.Text = "\"" + logicField.name_MLT.get_translationText(Constants.lang) + "\":";
                        this.AutoSize = true;
                        this.Location = location;
                    }
                }
                /// <summary>
                /// Report-mode selector for a logic field. The three index constants tie list
                /// positions to model states: DISABLED_INDEX means used is false, ORED_INDEX means
                /// used and ored are true, and ANDED_INDEX means used is true and ored is false.
                /// </summary>
                public class LogicFieldUsedComboBox2 : ComboBox {
                    public const int DISABLED_INDEX = 0;
                    public const int ORED_INDEX = 1;
                    public const int ANDED_INDEX = 2;
                    public JaldeLor.Model.SettingLogicField logicField;

                    public LogicFieldUsedComboBox2(JaldeLor.Model.SettingLogicField_v2 logicField, Point location) {
                        this.logicField = logicField;
                        this.Location = location;

                        this.DropDownStyle = ComboBoxStyle.DropDownList;
                        // Both captions are built as reportTitle, the weak-value name in quotes,
                        // reportText, then the same name in quotes again. With the name Open,
                        // reportTitle A and reportText B, a caption reads A "Open" B "Open". The
                        // ORed caption uses the ORed weak-value name and the ANDed caption uses
                        // the ANDed one.
                        string disabled_str = Resources.report;
                        string ored_str = Resources.reportTitle + " \"";
                        string anded_str = Resources.reportTitle + " \"";
                        string blank1 = "\" " + Resources.reportText + " \"";
                        string blank2 = "\" " + Resources.reportText + " \"";
                        string comparedStr;
                        string endPhrase = "\"";

                        comparedStr = logicField.get_weakValName_whenORed(Constants.lang);
                        ored_str += comparedStr + blank1 + comparedStr + endPhrase;

                        comparedStr = logicField.get_weakValName_whenANDed(Constants.lang);
                        anded_str += comparedStr + blank2 + comparedStr + endPhrase;

                        this.Items.Clear();
                        this.Items.Insert(DISABLED_INDEX, disabled_str);
                        this.Items.Insert(ORED_INDEX, ored_str);
                        this.Items.Insert(ANDED_INDEX, anded_str);
                        // The selection follows the model: a field that is not used shows the
                        // disabled entry, a used and ored field shows ORed, and anything else
                        // shows ANDed. The selection is made before the handler is attached, so
                        // building the box writes nothing.
                        if (!this.logicField.used) this.SelectedItem = disabled_str;
                        else if (this.logicField.ored) this.SelectedItem = ored_str;
                        else this.SelectedItem = anded_str;

                        this.SelectedIndexChanged += new EventHandler(this.LogicFieldUsedComboBox2_SelectedIndexChanged);
                        set_autoWidth();
                    }

                    public void set_autoWidth()
                    {
                        int maxWidth = 0;
                        int measuredWidth = 0;
                        foreach (Object item in this.Items)
                        {
                            measuredWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                            if (measuredWidth > maxWidth)
                                maxWidth = measuredWidth;
                        }
                        this.AutoSize = false;
                        this.Width = maxWidth + SystemInformation.VerticalScrollBarWidth;
                    }
                    /// <summary>
                    /// Sets only the flags that differ from the chosen mode. Choosing the disabled
                    /// entry clears used and leaves ored as it was.
                    /// </summary>
                    private void LogicFieldUsedComboBox2_SelectedIndexChanged(Object sender, EventArgs e) {
                        if (this.SelectedIndex == LogicFieldUsedComboBox2.ORED_INDEX)
                        {
                            if (!this.logicField.used) this.logicField.used = true;
                            if (!this.logicField.ored) this.logicField.ored = true;
                        }
                        else if (this.SelectedIndex == LogicFieldUsedComboBox2.ANDED_INDEX)
                        {
                            if (!this.logicField.used) this.logicField.used = true;
                            if (this.logicField.ored) this.logicField.ored = false;
                        }
                        else
                        {
                            if (this.logicField.used) this.logicField.used = false;
                        }
                    }
                }
                /// <summary>
                /// Another view of the same three report modes, shown as radio buttons stacked top
                /// to bottom. Its captions are fixed English text, while the combo-box version uses
                /// resource strings.
                /// </summary>
                public class LogicFieldUsedRadioButtonsContainer : Panel {
                    public JaldeLor.Model.SettingLogicField logicField;
                    private RadioButton button_disabled;
                    private RadioButton button_ORed;
                    private RadioButton button_ANDed;

                    public LogicFieldUsedRadioButtonsContainer(JaldeLor.Model.SettingLogicField_v2 logicField, Point location) {
                        this.logicField = logicField;
                        this.AutoSize = true;
                        this.Location = location;
                        // The first caption names both weak values. With Open and Closed it reads:
                        // Report last value ("Open" or "Closed") reported by any device.
                        string disabled_str = "Report last value (\"" + logicField.weakValName_whenORed_MLT.get_translationText(Constants.lang) + "\" or \""
                            + logicField.weakValName_whenANDed_MLT.get_translationText(Constants.lang) + "\") reported by any device";
                        string ored_str = "Report \"";
                        string anded_str = "Report \"";
                        string blank1 = "\" only when all devices report \"";
                        string comparedStr;
                        string endPhrase = "\"";
                        comparedStr = logicField.weakValName_whenORed_MLT.get_translationText(Constants.lang);
                        ored_str += comparedStr + blank1 + comparedStr + endPhrase;
                        comparedStr = logicField.weakValName_whenANDed_MLT.get_translationText(Constants.lang);
                        anded_str += comparedStr + blank1 + comparedStr + endPhrase;

                        Control lastControl = null;

                        this.Controls.Clear();

                        this.button_disabled = new RadioButton();
                        this.button_disabled.AutoSize = true;
                        this.button_disabled.Text = disabled_str;
                        this.button_disabled.Location = new Point(0, 0);
                        this.button_disabled.CheckedChanged += new EventHandler(this.button_disabled_CheckedChanged);
                        this.Controls.Add(button_disabled);
                        lastControl = button_disabled;

                        this.button_ORed = new RadioButton();
                        this.button_ORed.AutoSize = true;
                        this.button_ORed.Text = ored_str;
                        this.button_ORed.Location = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        this.button_ORed.CheckedChanged += new EventHandler(this.button_ORed_CheckedChanged);
                        this.Controls.Add(button_ORed);
                        lastControl = button_ORed;

                        this.button_ANDed = new RadioButton();
                        this.button_ANDed.AutoSize = true;
                        this.button_ANDed.Text = anded_str;
                        this.button_ANDed.Location = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        this.button_ANDed.CheckedChanged += new EventHandler(this.button_ANDed_CheckedChanged);
                        this.Controls.Add(button_ANDed);
                        lastControl = button_ANDed;

                        // Checks the button that matches the model once all three buttons exist.
                        // The handlers are already attached, so this runs the matching handler;
                        // that handler finds the model already in that state and writes nothing.
                        this.update_from_target();

                    }

                    /// <summary>
                    /// Checks exactly one button from the model, in priority order: not used first,
                    /// then ored, then ANDed. The buttons share a parent, so checking one unchecks
                    /// the others.
                    /// </summary>
                    public void update_from_target()
                    {
                        if (!logicField.used) { button_disabled.Checked = true; return; }
                        if (logicField.ored) { button_ORed.Checked = true; return; }
                        button_ANDed.Checked = true; return;
                    }

                    /// <summary>
                    /// Reacts only when the button becomes checked, not when it is unchecked. It
                    /// clears used and re-syncs the buttons; ored is left as it was.
                    /// </summary>
                    private void button_disabled_CheckedChanged(Object sender, EventArgs e) {
                        if (this.button_disabled.Checked) {
                            if (this.logicField.used) {
                                this.logicField.used = false;
                                update_from_target();
                            }
                        }
                    }

                    /// <summary>
                    /// Sets used and ored in two steps and re-syncs after each. After the first
                    /// step the model can still read as ANDed, so update_from_target briefly checks
                    /// the ANDed button. That button's handler sees used true and ored false and
                    /// writes nothing. The second step then sets ored and checks this button again.
                    /// </summary>
                    private void button_ORed_CheckedChanged(Object sender, EventArgs e) {
                        if (this.button_ORed.Checked) {
                            if (!this.logicField.used) {
                                this.logicField.used = true;
                                update_from_target();
                            }
                            if (!this.logicField.ored)
                            {
                                this.logicField.ored = true;
                                update_from_target();
                            }
                        }
                    }

                    /// <summary>
                    /// Mirror of the ORed handler: it sets used, then clears ored, re-syncing the
                    /// buttons after each change.
                    /// </summary>
                    private void button_ANDed_CheckedChanged(Object sender, EventArgs e) {
                        if (this.button_ANDed.Checked)
                        {
                            if (!this.logicField.used)
                            {
                                this.logicField.used = true;
                                update_from_target();
                            }
                            if (this.logicField.ored)
                            {
                                this.logicField.ored = false;
                                update_from_target();
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Toggles the device's hide_periodicKNXsending_userControl flag. The caption shows
            /// Resources.text95 while the flag is set and Resources.text94 while it is clear.
            /// </summary>
            public class HidePeriodicKNXsendingButton : Button {
                public configuration dialog;
                public SettingDevice_v2 dev;
                public HidePeriodicKNXsendingButton(configuration dialog, SettingDevice_v2 dev, Point location) {
                    this.dialog = dialog;
                    this.dev = dev;

                    this.Text = Resources.text94;
                    this.Font = new Font(this.Font, FontStyle.Regular);
                    this.AutoSize = true;
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

                    this.ImageAlign = ContentAlignment.MiddleRight;
                    this.TextImageRelation = TextImageRelation.ImageBeforeText;
                    this.UseVisualStyleBackColor = true;
                    this.Location = location;
                    // The caption is corrected from the current flag before the click handler is
                    // attached.
                    paint(this.dev.hide_periodicKNXsending_userControl);
                    this.Click += new EventHandler(this.HidePeriodicKNXsendingButton_Click);
                }
                /// <summary>
                /// Changes only the button's caption.
                /// </summary>
                private void paint(bool KNXupdatesHidden)
                {
                    if (KNXupdatesHidden)
                    {
                        this.Text = Resources.text95;
                    }
                    else
                    {
                        this.Text = Resources.text94;
                    }
                }
                /// <summary>
                /// Flips the flag and updates the caption. When the dialog finds the device's tree
                /// node, it selects that node and calls update_controlsPanels(devNode, true, true).
                /// When no node is found, only the flag and the caption change.
                /// </summary>
                public void HidePeriodicKNXsendingButton_Click(Object sender, EventArgs e)
                {
                    if (sender is DeviceItems.HidePeriodicKNXsendingButton)
                    {
                        if (this.dev.hide_periodicKNXsending_userControl)
                        {
                            this.dev.hide_periodicKNXsending_userControl = false;
                        }
                        else
                        {
                            this.dev.hide_periodicKNXsending_userControl = true;
                        }
                        paint(dev.hide_periodicKNXsending_userControl);
                        TreeNode devNode = dialog.get_relatedTreeNode(this.dev);
                        if (devNode != null)
                        {
                            dialog.treeView1.SelectedNode = devNode;
                            dialog.update_controlsPanels(devNode, true, true);
                        }
                    }
                }
            }
            /// <summary>
            /// Check-box form of the same flag. The initial Checked value is set before the handler
            /// is attached, so building the control writes nothing.
            /// </summary>
            public class HidePeriodicKNXsendingCheckBox : CheckBox {
                public configuration dialog;
                public SettingDevice_v2 dev;
                public HidePeriodicKNXsendingCheckBox(configuration dialog, SettingDevice_v2 dev, Point location) {
                    this.dialog = dialog;
                    this.dev = dev;

                    this.Text = Resources.text94;
                    this.Font = new Font(this.Font, FontStyle.Regular);
                    this.AutoSize = true;
                    this.Location = location;
                    this.Checked = dev.hide_periodicKNXsending_userControl;
                    this.CheckedChanged += new EventHandler(this.HidePeriodicKNXsendingUserControl_CheckedChanged);
                }
                /// <summary>
                /// Copies Checked or Unchecked into the flag and leaves it unchanged on
                /// Indeterminate. It then refreshes through the tree node in the same way as the
                /// button, and that refresh runs even when the state was Indeterminate.
                /// </summary>
                public void HidePeriodicKNXsendingUserControl_CheckedChanged(Object sender, EventArgs e)
                {
                    if (sender is DeviceItems.HidePeriodicKNXsendingCheckBox)
                    {
                        DeviceItems.HidePeriodicKNXsendingCheckBox box = (DeviceItems.HidePeriodicKNXsendingCheckBox)sender;
                        if (box.CheckState.Equals(CheckState.Checked))
                        {
                            box.dev.hide_periodicKNXsending_userControl = true;
                        }
                        else if (box.CheckState.Equals(CheckState.Unchecked))
                        {
                            box.dev.hide_periodicKNXsending_userControl = false;
                        }
                        TreeNode devNode = dialog.get_relatedTreeNode(this.dev);
                        if (devNode != null)
                        {
                            dialog.treeView1.SelectedNode = devNode;
                            dialog.update_controlsPanels(devNode, true, true);
                        }
                    }
                }
            }
            /// <summary>
            /// Group box that lists, for one EEP, every subgroup of every group as a row: group
            /// label, subgroup label, and a selector of that subgroup's sub-subgroups. The rocker
            /// subclasses reuse generateItems but lay the items out over pictures.
            /// </summary>
            public class ComObjectGroupsContainer : GroupBox {
                private SettingEEP_v2 eep;
                public ComObjectGroupsContainer(configuration dialog, SettingEEP_v2 eep, Point location) {
                    this.AutoSize = true;
                    this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    this.Controls.Clear();
                    this.Location = location;
                    this.eep = eep;
                    this.Text = Resources.text93;
                    // fillWithItems calls this class's own allocateItems, because that method is
                    // not virtual. A subclass constructor, which runs after this one, therefore
                    // starts with the row layout already in Controls.
                    fillWithItems(dialog);

                }
                private void fillWithItems(configuration dialog) {
                    SortedList<int, itemsGroup> items = generateItems(dialog);
                    this.allocateItems(items);
                }
                /// <summary>
                /// Creates fresh controls on every call. The keys are the running count 0, 1, 2 and
                /// so on, so the SortedList keeps the creation order: groups in the order of
                /// eep.groups_v2.Values and, within each group, subgroups in the order of
                /// SubGroups_v2.Values.
                /// </summary>
                private SortedList<int, itemsGroup> generateItems(configuration dialog) {
                    SortedList<int, itemsGroup> items = new SortedList<int, itemsGroup>();
                    Label groupLabel;
                    Label subGroupLabel;
                    SubSubGroupsComboBox subSubGroupsComboBox;

                    foreach (JaldeLor.Model.SettingGroup_v2 group in eep.groups_v2.Values) {
                        foreach (JaldeLor.Model.SettingSubGroup_v2 subGroup in group.SubGroups_v2.Values) {
                            groupLabel = new Label();
                            groupLabel.AutoSize = true;
                            groupLabel.Text = group.get_name(Constants.lang);
                            groupLabel.Font = new Font(this.Font, FontStyle.Regular);

                            subGroupLabel = new Label();
                            subGroupLabel.AutoSize = true;
                            subGroupLabel.Text = subGroup.get_name(Constants.lang);
                            subGroupLabel.Font = new Font(this.Font, FontStyle.Regular);

                            // Each selector is created at (0, 0); its final position is set by
                            // whichever allocateItems lays it out.
                            subSubGroupsComboBox = new SubSubGroupsComboBox(dialog, subGroup, new Point(0, 0));
                            subSubGroupsComboBox.Font = new Font(this.Font, FontStyle.Regular);

                            itemsGroup group_ = new itemsGroup(groupLabel, subGroupLabel, subSubGroupsComboBox);
                            items.Add(items.Count, group_);
                        }
                    }
                    return items;
                }
                /// <summary>
                /// Lays each item out as one row, starting at (10, 20): the labels left to right,
                /// then the selector. After each row, left returns to 10 and top grows by the
                /// selector's height, so with selectors 21 px high the second row starts at top 41.
                /// </summary>
                public void allocateItems(SortedList<int, itemsGroup> items) {
                    bool oneSubGroupOnly = false;
                    this.Controls.Clear();
                    int left = 10;
                    int top = 20;

                    // When the EEP has exactly one group, the group label still gets its " :"
                    // suffix and a position but is never added to Controls, so each row shows only
                    // the subgroup label and the selector.
                    if (eep.groups_v2.Count == 1) oneSubGroupOnly = true;

                    foreach (itemsGroup itemGr in items.Values) {
                        itemGr.groupLabel.Text += " :";
                        itemGr.groupLabel.Location = new Point(left, top);
                        if (!oneSubGroupOnly) {
                            this.Controls.Add(itemGr.groupLabel);
                            // Labels are lowered 3 px after being added, and their widths then
                            // advance left. The selector keeps the row's top.
                            itemGr.groupLabel.Location = new Point(itemGr.groupLabel.Location.X, itemGr.groupLabel.Location.Y + 3);
                            left += itemGr.groupLabel.Width;
                        }
                        itemGr.subGroupLabel.Location = new Point(left, top);
                        this.Controls.Add(itemGr.subGroupLabel);
                        itemGr.subGroupLabel.Location = new Point(itemGr.subGroupLabel.Location.X, itemGr.subGroupLabel.Location.Y + 3);
                        left += itemGr.subGroupLabel.Width;
                        itemGr.subSubGroupsComboBox.Location = new Point(left, top);
                        this.Controls.Add(itemGr.subSubGroupsComboBox);
                        top += itemGr.subSubGroupsComboBox.Height;
                        left = 10;
                    }
                }
                /// <summary>
                /// Keeps the three controls of one subgroup row together so that either layout can
                /// place them as a unit.
                /// </summary>
                public class itemsGroup {
                    public Label groupLabel;
                    public Label subGroupLabel;
                    public SubSubGroupsComboBox subSubGroupsComboBox;

                    public itemsGroup(Label gLab, Label sgLab, SubSubGroupsComboBox ssgCB) {
                        this.groupLabel = gLab;
                        this.subGroupLabel = sgLab;
                        this.subSubGroupsComboBox = ssgCB;
                    }
                }
                /// <summary>
                /// Lists Resources.none first, then each sub-subgroup of the subgroup as an object,
                /// displayed through that object's own ToString. Index 0 therefore means none, and
                /// any index i above 0 means the (i-1)th sub-subgroup.
                /// </summary>
                public class SubSubGroupsComboBox : ComboBox {
                    public configuration dialog;
                    public JaldeLor.Model.SettingSubGroup_v2 subGroup_v2;
                    public SubSubGroupsComboBox(configuration dialog, JaldeLor.Model.SettingSubGroup_v2 subGroup_v2, Point location) {
                        this.dialog = dialog;
                        this.subGroup_v2 = subGroup_v2;
                        this.Location = location;

                        this.DropDownStyle = ComboBoxStyle.DropDownList;
                        this.fillWithItems();
                        this.set_autoWidth();
                        this.SelectedIndexChanged += new EventHandler(this.subSubGroupComboBox_SelectedIndexChanged);
                    }
                    public void set_autoWidth()
                    {
                        int maxWidth = 0;
                        int measuredWidth = 0;
                        foreach (Object item in this.Items)
                        {
                            measuredWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                            if (measuredWidth > maxWidth)
                                maxWidth = measuredWidth;
                        }
                        this.AutoSize = false;
                        this.Width = maxWidth + SystemInformation.VerticalScrollBarWidth;
                    }
                    private void fillWithItems() {
                        this.Items.Clear();
                        this.Items.Add(Resources.none);
      
                        foreach (JaldeLor.Model.SettingSubSubGroup_v2 subSubGroup in subGroup_v2.SubSubGroups_v2.Values) {
                            this.Items.Add(subSubGroup);
                        }

                        // Selects the entry equal to the subgroup's active sub-subgroup, or index
                        // 0 when nothing matches. This runs before the handler is attached, so
                        // opening the panel changes nothing in the model.
                        int selectedIndex = 0;
                        JaldeLor.Model.SettingSubSubGroup_v2 activeSubSubGroup = subGroup_v2.getActiveSubSubGroup_v2();
                        for (int i = 0; i < this.Items.Count; i++) {
                            if (this.Items[i].Equals(activeSubSubGroup)) {
                                selectedIndex = i;
                                break;
                            }
                        }
                        this.SelectedIndex = selectedIndex;
                    }
                    /// <summary>
                    /// A sub-subgroup entry is passed to that sub-subgroup's select method together
                    /// with the dialog. The none entry makes the subgroup disable all its members,
                    /// and then the tree view and control panel are refreshed from a TreeStatus
                    /// taken of treeView1.
                    /// </summary>
                    private void subSubGroupComboBox_SelectedIndexChanged(Object sender, EventArgs e) {
                        if (sender is DeviceItems.ComObjectGroupsContainer.SubSubGroupsComboBox) {
                            SubSubGroupsComboBox subSubGroupComboBox = (SubSubGroupsComboBox)sender;
                            if (subSubGroupComboBox.Items[subSubGroupComboBox.SelectedIndex] is JaldeLor.Model.SettingSubSubGroup_v2) {
                                JaldeLor.Model.SettingSubSubGroup_v2 target = (JaldeLor.Model.SettingSubSubGroup_v2)subSubGroupComboBox.Items[subSubGroupComboBox.SelectedIndex];
                                target.select(dialog);
                            }
                            else {
                                subSubGroupComboBox.subGroup_v2.disableAllMembers(dialog);
                                dialog.update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(dialog.treeView1), true);
                            }
                        }
                    }
                }
                /// <summary>
                /// Picture layout for active rockers. After the base constructor has built the row
                /// layout, this constructor generates a new set of items and lays them out with its
                /// own allocateItems, which clears Controls first.
                /// </summary>
                public class RockerActiveComObjectGroupsContainer : ComObjectGroupsContainer {
                    public RockerActiveComObjectGroupsContainer(configuration dialog, SettingEEP_v2 eep, Point location) : base(dialog, eep, location)
                    {
                        SortedList<int, itemsGroup> items = generateItems(dialog);
                        allocateItems(items);
                    }
                    /// <summary>
                    /// True only for an EEP whose rorg equals Constants.RPS, whose func is 0x01,
                    /// 0x02 or 0x03 and whose type is 0x01, and then only when the flag is true.
                    /// RockerPassiveComObjectGroupsContainer.isTarget is the same test with the
                    /// flag inverted.
                    /// </summary>
                    public static bool isTarget(SettingEEP_v2 eep, bool deviceIsMainlyEnoActive)
                    {
                        if (eep.rorg == Constants.RPS)
                        {
                            if (eep.func == 0x01 || eep.func == 0x02 || eep.func == 0x03)
                            {
                                if (eep.type == 0x01)
                                {
                                    if (deviceIsMainlyEnoActive)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                    /// <summary>
                    /// Draws the image onto a new bitmap of the target size. With
                    /// preserveAspectRatio, the smaller of the two scale factors is used for both
                    /// sides: a 200 × 100 image fitted into 100 × 100 gives factors 0.5 and 1.0, so
                    /// the result is 100 × 50. Without it, the image is stretched to exactly the
                    /// given size. Sizes are truncated to whole pixels.
                    /// </summary>
                    public static Image ResizeImage(Image image, Size size, bool preserveAspectRatio = true)
                    {
                        int newWidth;
                        int newHeight;
                        if (preserveAspectRatio)
                        {
                            int originalWidth = image.Width;
                            int originalHeight = image.Height;
                            float percentWidth = (float)size.Width / (float)originalWidth;
                            float percentHeight = (float)size.Height / (float)originalHeight;
                            float percent = percentHeight < percentWidth ? percentHeight : percentWidth;
                            newWidth = (int)(originalWidth * percent);
                            newHeight = (int)(originalHeight * percent);
                        }
                        else
                        {
                            newWidth = size.Width;
                            newHeight = size.Height;
                        }
                        Image newImage = new Bitmap(newWidth, newHeight);
                        using (Graphics graphicsHandle = Graphics.FromImage(newImage))
                        {
                            graphicsHandle.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
                            graphicsHandle.DrawImage(image, 0, 0, newWidth, newHeight);
                        }
                        return newImage;
                    }
                    /// <summary>
                    /// Builds a row of pictures for the rocker, with each key between frame or join
                    /// pieces. Keys always land at odd picture indices, and index 1, 3, 5 or 7 is
                    /// linked to the group whose Number is 0, 1, 2 or 3.
                    /// </summary>
                    public void allocateItems(SortedList<int, itemsGroup> items)
                    {
                        this.Controls.Clear();

                        SortedList<int, Image> images = new SortedList<int, Image>();
                        int numOfItems = 0;
                        // numOfItems is 1 for func 0x01, 2 for 0x02 and 4 for 0x03. Any other func
                        // leaves it at 0, which takes the same default two-key layout as 2.
                        switch (eep.func)
                        {
                            case 0x01:
                                numOfItems = 1;
                                break;
                            case 0x02:
                                numOfItems = 2;
                                break;
                            case 0x03:
                                numOfItems = 4;
                                break;
                        }
                        int i = 0;
                        switch (numOfItems)
                        {
                            case 1:
                                images.Add(i++, Resources.rocker_marcEsquerra);
                                images.Add(i++, Resources.rocker_teclaUnica);
                                images.Add(i++, Resources.rocker_marcDret);
                                break;
                            case 4:
                                // The four-key layout shrinks each key picture to 80 % of its
                                // width and keeps its height, using integer maths, so a 100 px key
                                // becomes 80 px. The frames and joins keep their size. The row
                                // then has nine pictures: frame, key, join, key, join, key, join,
                                // key, frame.
                                int scale = 80;
                                images.Add(i++, Resources.rocker_marcEsquerra);
                                Image scaledImage;
                                scaledImage = Resources.rocker_teclaEsquerra;
                                images.Add(i++, ResizeImage(scaledImage, new Size((scaledImage.Width * scale) / 100, scaledImage.Height), false));
                                images.Add(i++, Resources.rocker_unio);
                                scaledImage = Resources.rocker_teclaMig; 
                                images.Add(i++, ResizeImage(scaledImage, new Size((scaledImage.Width * scale) / 100, scaledImage.Height), false));
                                images.Add(i++, Resources.rocker_unio);
                                scaledImage = Resources.rocker_teclaMig;
                                images.Add(i++, ResizeImage(scaledImage, new Size((scaledImage.Width * scale) / 100, scaledImage.Height), false));
                                images.Add(i++, Resources.rocker_unio);
                                scaledImage = Resources.rocker_teclaDreta;
                                images.Add(i++, ResizeImage(scaledImage, new Size((scaledImage.Width * scale) / 100, scaledImage.Height), false));
                                images.Add(i++, Resources.rocker_marcDret);
                                break;
                            default:
                                images.Add(i++, Resources.rocker_marcEsquerra);
                                images.Add(i++, Resources.rocker_teclaEsquerra);
                                images.Add(i++, Resources.rocker_unio);
                                images.Add(i++, Resources.rocker_teclaDreta);
                                images.Add(i++, Resources.rocker_marcDret);
                                break;
                        }
                        // Pictures are chained left to right from (10, 20), each starting at the
                        // previous picture's X plus its Width. The zero-width placeholder makes
                        // the first one start at X 10.
                        PictureBox lastPicture = new PictureBox();
                        lastPicture.Location = new Point(10, 20);
                        lastPicture.Width = 0;
                        SortedList<int, PictureBox> pictures = new SortedList<int, PictureBox>();
                        int a = 0;
                        foreach (Image image in images.Values)
                        {
                            System.Windows.Forms.PictureBox newPicture = new PictureBox();
                            ((System.ComponentModel.ISupportInitialize)(newPicture)).BeginInit();
                            newPicture.Image = image;
                            newPicture.SizeMode = PictureBoxSizeMode.AutoSize;
                            newPicture.Location = new Point(lastPicture.Location.X + lastPicture.Width, lastPicture.Location.Y);

                            pictures.Add(a++, newPicture);

                            lastPicture = newPicture;
                        }
                        // For each key picture, every item of the matching group is placed by its
                        // subgroup Number. Number 0 puts the bold subgroup label inside the
                        // picture at Y 45, Number 1 puts it inside at half the picture height plus
                        // 5, and Number 2 puts it below the picture. Items with other Numbers, and
                        // pictures at even indices, get no label or selector.
                        foreach (PictureBox picture in pictures.Values)
                        {
                            int subGroupIndex = -1;
                            // IndexOfValue finds the picture by reference; because the keys are 0,
                            // 1, 2 and so on, the index it returns equals the picture's key.
                            int index = pictures.IndexOfValue(picture);
                            switch (index)
                            {
                                case 1:
                                    subGroupIndex = 0;
                                    break;
                                case 3:
                                    subGroupIndex = 1;
                                    break;
                                case 5:
                                    subGroupIndex = 2;
                                    break;
                                case 7:
                                    subGroupIndex = 3;
                                    break;
                            }
                            if (subGroupIndex != -1)
                            {
                                foreach (itemsGroup item in items.Values)
                                {
                                    // Items are matched through their subgroup's parent Number, so
                                    // every subgroup of one group is placed on the same key
                                    // picture.
                                    if (item.subSubGroupsComboBox.subGroup_v2.Parent.Number == subGroupIndex)
                                    {
                                        switch (item.subSubGroupsComboBox.subGroup_v2.Number) 
                                        {
                                            case 0:
                                                //upper part of the button or the only one available
                                                Label subGroupLabel = item.subGroupLabel;
                                                // The label becomes a child of the PictureBox with a
                                                // transparent background, so its coordinates are
                                                // relative to the picture. The selector goes into
                                                // the group box just under the label: for a picture
                                                // at Y 20 and a 23 px label at Y 45, the selector's
                                                // Y is 20 + 45 + 23 = 88.
                                                subGroupLabel.Location = new Point(0, 45);
                                                subGroupLabel.AutoSize = false;
                                                subGroupLabel.Width = picture.Width;
                                                subGroupLabel.BackColor = Color.Transparent;
                                                subGroupLabel.TextAlign = ContentAlignment.MiddleCenter;
                                                subGroupLabel.Font = new Font(this.Font, FontStyle.Bold);
                                                picture.Controls.Add(subGroupLabel);
                                                ComboBox subGroupsComboBox = item.subSubGroupsComboBox;
                                                subGroupsComboBox.Width = picture.Width;
                                                subGroupsComboBox.Location = new Point(picture.Location.X, picture.Location.Y + subGroupLabel.Location.Y + subGroupLabel.Height);
                                                this.Controls.Add(subGroupsComboBox);
                                                break;
                                            case 1:
                                                //lower part of the button
                                                subGroupLabel = item.subGroupLabel;
                                                // For example, a picture 120 px high puts this label
                                                // at Y 65 inside it.
                                                subGroupLabel.Location = new Point(0, (picture.Height / 2) + 5);
                                                subGroupLabel.AutoSize = false;
                                                subGroupLabel.Width = picture.Width;
                                                subGroupLabel.BackColor = Color.Transparent;
                                                subGroupLabel.TextAlign = ContentAlignment.MiddleCenter;
                                                subGroupLabel.Font = new Font(this.Font, FontStyle.Bold);
                                                picture.Controls.Add(subGroupLabel);
                                                subGroupsComboBox = item.subSubGroupsComboBox;
                                                subGroupsComboBox.Width = picture.Width;
                                                subGroupsComboBox.Location = new Point(picture.Location.X, picture.Location.Y + subGroupLabel.Location.Y + subGroupLabel.Height);
                                                this.Controls.Add(subGroupsComboBox);
                                                break;
                                            case 2:
                                                //whole button, label and list below the picture
                                                subGroupLabel = item.subGroupLabel;
                                                // Here the label is added to the group box itself, 5
                                                // px below the picture. The selector is 10 px wider
                                                // than the picture and starts 5 px to its left, so
                                                // it overhangs both sides by 5 px.
                                                subGroupLabel.Location = new Point(picture.Location.X, picture.Location.Y + picture.Height + 5);
                                                subGroupLabel.AutoSize = false;
                                                subGroupLabel.Width = picture.Width;
                                                subGroupLabel.TextAlign = ContentAlignment.MiddleCenter;
                                                subGroupLabel.Font = new Font(this.Font, FontStyle.Bold);
                                                this.Controls.Add(subGroupLabel);
                                                subGroupsComboBox = item.subSubGroupsComboBox;
                                                subGroupsComboBox.Width = picture.Width + 10;
                                                subGroupsComboBox.Location = new Point(picture.Location.X - 5, subGroupLabel.Location.Y + subGroupLabel.Height);
                                                this.Controls.Add(subGroupsComboBox);
                                                break;
                                        }
                                    }
                                }
                            }
                            // Each picture is added after its labels and selectors, and its
                            // EndInit follows the addition.
                            this.Controls.Add(picture);
                            ((System.ComponentModel.ISupportInitialize)(picture)).EndInit();
                        }
                    }
                }
                /// <summary>
                /// Picture layout for passive rockers. Unlike the active subclass, its
                /// allocateItems does not clear Controls, so the rows placed by the base
                /// constructor stay and are pushed below a single fixed picture.
                /// </summary>
                public class RockerPassiveComObjectGroupsContainer : ComObjectGroupsContainer {
                    public RockerPassiveComObjectGroupsContainer(configuration dialog, SettingEEP_v2 eep, Point location) : base(dialog, eep, location)
                    {
                        SortedList<int, itemsGroup> items = generateItems(dialog);
                        allocateItems(items);
                    }
                    public static bool isTarget(SettingEEP_v2 eep, bool deviceIsMainlyEnoActive)
                    {
                        if (eep.rorg == Constants.RPS)
                        {
                            if (eep.func == 0x01 || eep.func == 0x02 || eep.func == 0x03)
                            {
                                if (eep.type == 0x01)
                                {
                                    if (!deviceIsMainlyEnoActive)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                    public void allocateItems(SortedList<int, itemsGroup> items)
                    {
                        // Every case of the switch adds the same single image, so func does not
                        // change what is shown.
                        SortedList<int, Image> images = new SortedList<int, Image>();
                        int numOfItems = 0;
                        switch (eep.func)
                        {
                            case 0x01:
                                numOfItems = 1;
                                break;
                            case 0x02:
                                numOfItems = 2;
                                break;
                            case 0x03:
                                numOfItems = 4;
                                break;
                        }
                        int i = 0;
                        switch (numOfItems)
                        {
                            case 1:
                                images.Add(i++, Resources.rockerPassive_fixedImage);
                                break;
                            case 4:
                                images.Add(i++, Resources.rockerPassive_fixedImage);
                                break;
                            default:
                                images.Add(i++, Resources.rockerPassive_fixedImage);
                                break;
                        }
                        PictureBox lastPicture = new PictureBox();
                        lastPicture.Location = new Point(10, 20);
                        lastPicture.Width = 0;
                        SortedList<int, PictureBox> pictures = new SortedList<int, PictureBox>();
                        int a = 0;
                        foreach (Image image in images.Values)
                        {
                            System.Windows.Forms.PictureBox newPicture = new PictureBox();
                            ((System.ComponentModel.ISupportInitialize)(newPicture)).BeginInit();
                            newPicture.Image = image;
                            newPicture.SizeMode = PictureBoxSizeMode.AutoSize;
                            newPicture.Location = new Point(lastPicture.Location.X + lastPicture.Width, lastPicture.Location.Y);

                            pictures.Add(a++, newPicture);

                            lastPicture = newPicture;
                        }
                        // After the picture is added, every other control in the box, which here
                        // means the base rows, moves down by the picture's height plus 10. For
                        // example, with a 150 px picture, a selector at Y 20 moves to Y 180.
                        foreach (PictureBox picture in pictures.Values)
                        {
                            this.Controls.Add(picture);
                            ((System.ComponentModel.ISupportInitialize)(picture)).EndInit();
                            foreach (Control item in this.Controls)
                            {
                                if (!item.Equals(picture))
                                {
                                    item.Location = new Point(item.Location.X, item.Location.Y + picture.Height + 10);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Controls for one communication object's panel.
        /// </summary>
        public class ComObjectItems {
            public ComObjectItems() { }
            /// <summary>
            /// Group box for one communication object, titled with the object's name. The text
            /// colour marks whether the object is selected.
            /// </summary>
            public class ComObjectContainer : GroupBox {
                public JaldeLor.Model.SettingComObj_v2 comObj;
                ToolTip toolTip1;
                configuration dialog;
                public ComObjectContainer(configuration dialog, JaldeLor.Model.SettingComObj_v2 comObj, Point location, bool isSelected, bool hidePeriodicKNXcontrol) {
                    this.dialog = dialog;
                    this.AutoSize = false;
                    this.Controls.Clear();
                    // At least 500 × 70 px, the same minimum size as DeviceConfigContainer.
                    this.MinimumSize = new Size(500, 70);
                    this.comObj = comObj;
                    this.Location = location;
                    // The change-of-value check box is offered only when the periodic KNX controls
                    // are not hidden and the object's channel does not run in the KNX-to-EnOcean
                    // direction.
                    bool showChangeOfValue = false;
                    if (!hidePeriodicKNXcontrol && !this.comObj.get_channel_v2().directionKNXtoENO) showChangeOfValue = true;
                    toolTip1 = new ToolTip();
                    this.Text = comObj.get_name();
                    this.MouseHover += new EventHandler(show_Tooltip);
                    this.MouseLeave += new EventHandler(hide_Tooltip);

                    this.Font = new Font(this.Font, FontStyle.Bold);
                    // AutoSize stays off while the children are built and their heights
                    // normalised; it is turned on only at the end of the constructor.
                    this.fillWithItems(dialog, hidePeriodicKNXcontrol, showChangeOfValue);
                    // An inactive object, as isActive reports at construction, gets a grey
                    // ForeColor and has every child disabled.
                    if (!this.comObj.isActive())
                    {
                        this.ForeColor = Color.Gray;
                        foreach (Control item in this.Controls) item.Enabled = false;
                    }
                    this.emphasize(isSelected);
                    this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                    #region Normalize heights of homonymous user control containers
                    // Gives every drop-down and text-box row the height of the tallest such row,
                    // so rows of 23 and 27 px both become 27. Other children keep their own
                    // height.
                    int maxHeight = 0;
                    foreach (Control comp0 in this.Controls) {
                        if (comp0 is ComObjectContainer.ComObjectDropDownUserControlContainer || comp0 is ComObjectContainer.ComObjectTextBoxUserControlContainer) {
                            maxHeight = Math.Max(maxHeight, comp0.Height);
                        } 
                    }
                    foreach (Control comp1 in this.Controls) {
                        if (comp1 is ComObjectContainer.ComObjectDropDownUserControlContainer || comp1 is ComObjectContainer.ComObjectTextBoxUserControlContainer) {
                            comp1.Height = maxHeight;
                        } 
                    }
                    #endregion Normalize heights of homonymous user control containers
                    this.AutoSize = true;
               }

                /// <summary>
                /// Shows the object's DPT tooltip on the dialog's userControlsPanel, 15 px right of
                /// and 15 px above this box's Location, which is used as a point in that panel.
                /// </summary>
                public void show_Tooltip(object sender, EventArgs e) {
                    toolTip1.Show(this.comObj.get_tooltip_Dpt(), this.dialog.userControlsPanel, this.Location.X + 15, this.Location.Y - 15);
                }
                public void hide_Tooltip(object sender, EventArgs e) {
                    toolTip1.Hide(this.dialog.userControlsPanel);
                }
                /// <summary>
                /// Teal, the same colour as the device number, marks the selected object; otherwise
                /// the text is black.
                /// </summary>
                public void emphasize(bool emphasize) {
                    if (emphasize) this.ForeColor = Color.FromArgb(12, 132, 126);
                    else this.ForeColor = Color.Black;
                }
                /// <summary>
                /// Stacks the children from (10, 20), below a zero-sized placeholder. First comes
                /// the long description, if there is one. Then, unless the periodic KNX controls
                /// are hidden, come the optional change-of-value box and the periodic KNX selector.
                /// Last comes one row per user control.
                /// </summary>
                private void fillWithItems(configuration dialog, bool hidePeriodicKNXcontrol, bool showChangeOfValue) {
                    this.Controls.Clear();

                    Control lastControl = new Control();
                    lastControl.Location = new Point(10, 20);
                    lastControl.Width = 0;
                    lastControl.Height = 0;
                    Point newLocation;

                    // The description is added only when get_longDescription returns a non-empty
                    // string.
                    if (comObj.get_longDescription().Length > 0)
                    {
                        newLocation = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        ComObjectLongDescription longDescription = new ComObjectLongDescription(comObj, newLocation);
                        this.Controls.Add(longDescription);
                        lastControl = longDescription;
                    }

                    if (!hidePeriodicKNXcontrol) {
                        if (showChangeOfValue)
                        {
                            newLocation = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                            ReportOnChangeOfValueContainer checkboxContainer = new ReportOnChangeOfValueContainer(comObj, newLocation);
                            this.Controls.Add(checkboxContainer);
                            lastControl = checkboxContainer;
                        }
                        newLocation = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        ComObjectKNXPeriodicActionContainer periodContainer = new ComObjectKNXPeriodicActionContainer(comObj, newLocation);
                        this.Controls.Add(periodContainer);
                        lastControl = periodContainer;
                    }

                    // Only the first user-control row gets 10 px of extra space above it; the
                    // following rows sit directly under the previous one. The concrete type of
                    // each user control decides whether it gets a drop-down row or a text-box row.
                    bool isFirstControl = true;
                    int additionalSpace;
                    for (int i = 0; i < this.comObj.userControls_v2.Length; i++) {
                        if (isFirstControl) {
                            isFirstControl = false;
                            additionalSpace = 10;
                        }
                        else {
                            additionalSpace = 0;
                        }
                        newLocation = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height + additionalSpace);
                        Control control = null;
                        if (comObj.userControls_v2[i] is JaldeLor.Model.SettingFunctionParameterUserControl_v2.DropDownUserControl_v2)
                        {
                            control = new ComObjectDropDownUserControlContainer(dialog, comObj, (JaldeLor.Model.SettingFunctionParameterUserControl_v2.DropDownUserControl_v2)comObj.userControls_v2[i], newLocation);
                        }
                        else if (comObj.userControls_v2[i] is JaldeLor.Model.SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2)
                        {
                            control = new ComObjectTextBoxUserControlContainer(dialog, comObj, (JaldeLor.Model.SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2)comObj.userControls_v2[i], newLocation);
                        }
                        this.Controls.Add(control);
                        lastControl = control;
                    }
                }
                /// <summary>
                /// Italic description text. Enabled is false, so it is drawn in the disabled style
                /// and takes no input.
                /// </summary>
                public class ComObjectLongDescription : Label {
                    public ComObjectLongDescription(JaldeLor.Model.SettingComObj_v2 comObj, Point location) {
                        this.Text = comObj.get_longDescription();
                        this.AutoSize = true;
                        this.setFont();
                        this.Location = location;
                    }
                    private void setFont()
                    {
                        this.Font = new Font(this.Font, FontStyle.Italic);
                        this.ForeColor = Color.Black;
                        this.Enabled = false;
                    }
                }
                /// <summary>
                /// Panel with the periodic KNX action caption and the interval selector side by
                /// side, arranged like the EnOcean sending panel.
                /// </summary>
                public class ComObjectKNXPeriodicActionContainer : Panel {
                    public JaldeLor.Model.SettingComObj_v2 comObj;
                    public ComObjectKNXPeriodicActionContainer(JaldeLor.Model.SettingComObj_v2 comObj, Point location) {
                        this.comObj = comObj;
                        this.fillWithItems();
                        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                        this.AutoSize = true;
                        this.setFont();
                        this.Location = location;
                    }
                    private void setFont()
                    {
                        this.Font = new Font(this.Font, FontStyle.Regular);
                        this.ForeColor = Color.Black;
                    }
                    private void fillWithItems() {
                        this.Controls.Clear();

                        Point newLocation = new Point(0, 0);
                        ComObjectKNXPeriodicActionText text = new ComObjectKNXPeriodicActionText(comObj, newLocation);
                        this.Controls.Add(text);

                        Point newLocation_2 = new Point(text.Location.X + text.Width, text.Location.Y);
                        ComObjectKNXPeriodicActionComboBox checkBox = new ComObjectKNXPeriodicActionComboBox(comObj, newLocation_2);
                        this.Controls.Add(checkBox);

                        text.Location = new Point(text.Location.X, text.Location.Y + 3);
                    }

                    public class ComObjectKNXPeriodicActionText : Label
                    {
                        private JaldeLor.Model.SettingComObj_v2 comObj;
                        public ComObjectKNXPeriodicActionText(JaldeLor.Model.SettingComObj_v2 comObj, Point location)
                        {
                            this.comObj = comObj;
                            this.AutoSize = true;
                            this.Location = location;
                            string str;
                            // The caption depends on the channel direction. KNX to EnOcean uses
                            // Resources.text92 when
                            // Constants._theDevice.ApplicationProgram.Version is 38 or lower, and
                            // text922 above that. The other direction uses text91.
                            JaldeLor.Model.SettingChannel_v2 channel = this.comObj.get_channel_v2();
                            if (channel.directionKNXtoENO)
                            {
                                if (Constants._theDevice.ApplicationProgram.Version <= 38) { str = Resources.text92; }
                                else                                                       { str = Resources.text922; }
                            }
                            else
                            {
                                str = Resources.text91;
                            }
                            this.Text = str;
                            
                        }
                    }
                    /// <summary>
                    /// Works like the EnOcean interval selector but also offers 10 s and 20 s, and
                    /// is backed by the object's periodic KNX action reload value.
                    /// </summary>
                    public class ComObjectKNXPeriodicActionComboBox : ComboBox
                    {
                        private JaldeLor.Model.SettingComObj_v2 comObj;
                        public ComObjectKNXPeriodicActionComboBox(JaldeLor.Model.SettingComObj_v2 comObj, Point location)
                        {
                            this.comObj = comObj;
                            this.Location = location;

                            this.DropDownStyle = ComboBoxStyle.DropDownList;
                            // Attached before the list is filled, so the initial selection also
                            // runs the handler. A stored value with no entry, for example 15 s,
                            // leads to index 0 being selected and 0 being passed to
                            // set_periodicKNXaction_reloadVal_inSeconds.
                            this.SelectedIndexChanged += new EventHandler(this.ComObjectKNXPeriodicActionComboBox_SelectedIndexChanged);
                            update_from_target_val();
                            set_autoWidth();
                        }
                        public void set_autoWidth()
                        {
                            int maxWidth = 0;
                            int measuredWidth = 0;
                            foreach (Object item in this.Items)
                            {
                                measuredWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                                if (measuredWidth > maxWidth)
                                    maxWidth = measuredWidth;
                            }
                            this.AutoSize = false;
                            this.Width = maxWidth + SystemInformation.VerticalScrollBarWidth;
                        }
                        /// <summary>
                        /// Values are in seconds: index 0 holds 0 with the text90 caption, index 5
                        /// holds 120 ("2 min"), and the last index holds 2400.
                        /// </summary>
                        public void update_from_target_val()
                        {
                            this.Items.Clear();
                            int i = 0;
                            this.Items.Insert(i++, new ListItem(0, Resources.text90));
                            this.Items.Insert(i++, new ListItem(10, "10 s"));
                            this.Items.Insert(i++, new ListItem(20, "20 s"));
                            this.Items.Insert(i++, new ListItem(30, "30 s"));
                            this.Items.Insert(i++, new ListItem(60, "1 min"));
                            this.Items.Insert(i++, new ListItem(120, "2 min"));
                            this.Items.Insert(i++, new ListItem(300, "5 min"));
                            this.Items.Insert(i++, new ListItem(600, "10 min"));
                            this.Items.Insert(i++, new ListItem(1200, "20 min"));
                            this.Items.Insert(i++, new ListItem(1800, "30 min"));
                            this.Items.Insert(i++, new ListItem(2400, "40 min"));
                            int val = comObj.get_periodicKNXaction_reloadVal_inSeconds();
                            ListItem item_to_be_selected = null;
                            foreach (ListItem listItem in this.Items)
                            {
                                if (listItem.value == val)
                                {
                                    item_to_be_selected = listItem;
                                }
                            }
                            if (item_to_be_selected != null)
                            {
                                this.SelectedItem = item_to_be_selected;
                            }
                            else
                            {
                                this.SelectedIndex = 0;
                            }
                        }

                        /// <summary>
                        /// Writes and rebuilds only on a real change; that check is what ends the
                        /// re-entry caused by the reselection inside the rebuild.
                        /// </summary>
                        private void ComObjectKNXPeriodicActionComboBox_SelectedIndexChanged(Object sender, EventArgs e)
                        {
                            int val = comObj.get_periodicKNXaction_reloadVal_inSeconds();
                            ListItem selItem = (ListItem)this.SelectedItem;
                            int selVal = selItem.value;
                            if (val != selVal)
                            {
                                comObj.set_periodicKNXaction_reloadVal_inSeconds(selVal);
                                update_from_target_val();
                            }
                        }

                        public class ListItem
                        {
                            public int value;
                            public string text;

                            public ListItem(int val, string text)
                            {
                                this.value = val;
                                this.text = text;
                            }

                            public override string ToString()
                            {
                                return text;
                            }
                        }
                    }
                }
                /// <summary>
                /// Panel that wraps the single change-of-value check box at (0, 0).
                /// </summary>
                public class ReportOnChangeOfValueContainer : Panel
                {
                    public JaldeLor.Model.SettingComObj_v2 comObj;
                    public ReportOnChangeOfValueContainer(JaldeLor.Model.SettingComObj_v2 comObj, Point location)
                    {
                        this.comObj = comObj;
                        this.fillWithItems();
                        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                        this.AutoSize = true;
                        this.setFont();
                        this.Location = location;
                    }
                    private void setFont()
                    {
                        this.Font = new Font(this.Font, FontStyle.Regular);
                        this.ForeColor = Color.Black;
                    }
                    private void fillWithItems()
                    {
                        this.Controls.Clear();

                        Point newLocation = new Point(0, 0);
                        ReportOnChangeOfValueCheckBox checkBox = new ReportOnChangeOfValueCheckBox(comObj, newLocation);
                        this.Controls.Add(checkBox);
                    }
                }
                /// <summary>
                /// Bound to the object's report-only-if-EnOcean-value-changed setting through its
                /// getter and setter.
                /// </summary>
                public class ReportOnChangeOfValueCheckBox : CheckBox
                {
                    public JaldeLor.Model.SettingComObj_v2 comObj;
                    public ReportOnChangeOfValueCheckBox(JaldeLor.Model.SettingComObj_v2 comObj, Point location)
                    {
                        this.comObj = comObj;

                        this.Text = Resources.changeOfValue;
                        this.Font = new Font(this.Font, FontStyle.Regular);
                        this.AutoSize = true;
                        this.Location = location;
                        // The initial state is set before the handler is attached, so opening the
                        // panel writes nothing.
                        this.Checked = this.comObj.get_reportOnlyIfEnoceanValueHasChanged();
                        this.CheckedChanged += new EventHandler(this.DeviceDataIntegrityCheckBox_CheckedChanged);
                    }
                    public string get_toolTipText()
                    {
                        return Resources.changeOfValue;
                    }
                    /// <summary>
                    /// Checked stores true and Unchecked stores false; Indeterminate changes
                    /// nothing.
                    /// </summary>
                    private void DeviceDataIntegrityCheckBox_CheckedChanged(Object sender, EventArgs e)
                    {
                        if (sender is ComObjectItems.ComObjectContainer.ReportOnChangeOfValueCheckBox)
                        {
                            ComObjectItems.ComObjectContainer.ReportOnChangeOfValueCheckBox box = (ComObjectItems.ComObjectContainer.ReportOnChangeOfValueCheckBox)sender;
                            if (box.CheckState.Equals(CheckState.Checked))
                            {
                                box.comObj.set_reportOnlyIfEnoceanValueHasChanged(true);
                            }
                            else if (box.CheckState.Equals(CheckState.Unchecked))
                            {
                                box.comObj.set_reportOnlyIfEnoceanValueHasChanged(false);
                            }
                        }
                    }
                }
                /// <summary>
                /// Row for a numeric user control: caption, text box, and the allowed range in
                /// brackets, left to right.
                /// </summary>
                public class ComObjectTextBoxUserControlContainer : Panel {
                    public configuration dialog;
                    public JaldeLor.Model.SettingComObj_v2 comObj;
                    public JaldeLor.Model.SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2;
                    public ComObjectTextBoxUserControlContainer(configuration dialog, JaldeLor.Model.SettingComObj_v2 comObj, JaldeLor.Model.SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2, Point location) {
                        this.dialog = dialog;
                        this.comObj = comObj;
                        this.uc_v2 = uc_v2;
                        this.fillWithItems();
                        this.AutoSize = true;
                        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                        this.SetAutoSizeMode(AutoSizeMode.GrowAndShrink);
                        this.setFont();
                        this.Location = location;
                    }
                    private void setFont() {
                        this.Font = new Font(this.Font, FontStyle.Regular);
                        this.ForeColor = Color.Black;
                    }
                    private void fillWithItems() {
                        this.Controls.Clear();

                        Point newLocation = new Point(0,0);
                        ComObjectTextBoxUserControlText text = new ComObjectTextBoxUserControlText(this.comObj, this.uc_v2, newLocation);
                        this.Controls.Add(text);

                        // Each part starts at the previous part's right edge, with no gap.
                        Point newLocation_2 = new Point(text.Location.X + text.Width, text.Location.Y);
                        ComObjectTextBoxUserControlTextBox value = new ComObjectTextBoxUserControlTextBox(this.dialog, this.comObj, this.uc_v2, newLocation_2);
                        this.Controls.Add(value);

                        Point newLocation_3 = new Point(value.Location.X + value.Width, value.Location.Y);
                        ComObjectTextBoxUserControlTextAux aux = new ComObjectTextBoxUserControlTextAux(this.comObj, this.uc_v2, newLocation_3);
                        this.Controls.Add(aux);

                        // Both labels move 3 px down after the text box has been placed from their
                        // original Y.
                        text.Location = new Point(text.Location.X, text.Location.Y + 3);
                        aux.Location = new Point(aux.Location.X, aux.Location.Y + 3);
                    }
                    public class ComObjectTextBoxUserControlText : Label{
                        private JaldeLor.Model.SettingComObj_v2 comObj;

                        public ComObjectTextBoxUserControlText(JaldeLor.Model.SettingComObj_v2 comObj, JaldeLor.Model.SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2, Point location) {
                            this.comObj = comObj;
                            this.AutoSize = true;
                            this.Location = location;
                            this.Text = uc_v2.get_text(Constants.lang);
                        }
                    }
                    /// <summary>
                    /// Numeric entry for the user control's high-level value. The box is capped at
                    /// 60 × 60 px and shows the stored value centred.
                    /// </summary>
                    public class ComObjectTextBoxUserControlTextBox : TextBox{
                        public configuration dialog;
                        private JaldeLor.Model.SettingComObj_v2 comObj;
                        private JaldeLor.Model.SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2;

                        public ComObjectTextBoxUserControlTextBox(configuration dialog, JaldeLor.Model.SettingComObj_v2 comObj, JaldeLor.Model.SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2, Point location) {
                            this.dialog = dialog;
                            this.comObj = comObj;
                            this.uc_v2 = uc_v2;
                            this.MaximumSize = new Size(60, 60);
                            this.AutoSize = true;
                            this.SetAutoSizeMode(AutoSizeMode.GrowAndShrink);
                            this.Location = location;
                            this.TextAlign = HorizontalAlignment.Center;
                            this.Text = "" + this.uc_v2.get_target_highLevelVal();

                            // Input is checked when Enter is pressed and when focus leaves the
                            // box.
                            this.KeyPress +=new KeyPressEventHandler(this.ComObjectTextBoxUserControlTextBox_KeyPress);
                            this.Leave+=new EventHandler(this.ComObjectTextBoxUserControlTextBox_Leave);
                        }
                        private void ComObjectTextBoxUserControlTextBox_Leave(object sender, EventArgs e)
                        {
                            // Leave and Enter both go through the same check, with the box itself
                            // as the argument.
                            ComObjectTextBoxUserControlTextBox_checkText((ComObjectTextBoxUserControlContainer.ComObjectTextBoxUserControlTextBox)sender);
                        }
                        /// <summary>
                        /// Blocks every printable character other than digits, '.' and '-'. Control
                        /// characters pass, so Backspace still works and Enter reaches the check
                        /// below. The filter does not limit where '.' or '-' appear, so text such
                        /// as 1-.2 can be typed; it then fails to parse in the check.
                        /// </summary>
                        private void ComObjectTextBoxUserControlTextBox_KeyPress(object sender, KeyPressEventArgs e) {
                            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) &&
                                (e.KeyChar != '.') && (e.KeyChar != '-')) {
                                e.Handled = true;
                            }
                            if (e.KeyChar.Equals('\r')) {
                                ComObjectTextBoxUserControlTextBox_checkText((ComObjectTextBoxUserControlContainer.ComObjectTextBoxUserControlTextBox)sender);
                            }
                        }
                        /// <summary>
                        /// Commits only text that parses as a double. TryParse uses the invariant
                        /// culture, so '.' is the decimal separator, as the key filter allows. The
                        /// stored value is compared with the input truncated toward zero: 5.7 against a
                        /// stored 5 counts as unchanged and nothing is written, while 6.2 against 5 writes 6.2.
                        /// </summary>
                        private void ComObjectTextBoxUserControlTextBox_checkText(ComObjectTextBoxUserControlContainer.ComObjectTextBoxUserControlTextBox textBox1) {
                            double numero;
                            if (Double.TryParse(textBox1.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out numero)) {
                                if (!textBox1.uc_v2.get_target_highLevelVal().Equals((int)numero)) {
                                    // The write passes the text box's object and the target's bit
                                    // offset along the function parameters. Afterwards, when the
                                    // object's tree node is found, that node is selected and the
                                    // control panels are refreshed.
                                    uc_v2.set_target_val(textBox1.comObj, textBox1.uc_v2.target_v2.bitOffset_along_functionPars, numero);
                                    TreeNode relatedTreeNode = this.dialog.get_relatedTreeNode(this.comObj);
                                    if (relatedTreeNode != null)
                                    {
                                        this.dialog.treeView1.SelectedNode = relatedTreeNode;
                                        this.dialog.update_controlsPanels(relatedTreeNode, true, true);
                                    }
                                }
                            }
                            // The box always shows the stored value afterwards. Text that fails to
                            // parse is therefore discarded, and a value that was written is shown
                            // as the model now returns it.
                            this.Text = "" + this.uc_v2.get_target_highLevelVal();
                        }
                    }
                    /// <summary>
                    /// Disabled label that shows the range as "[min..max]", for example "[0..100]".
                    /// </summary>
                    public class ComObjectTextBoxUserControlTextAux : Label {
                        private JaldeLor.Model.SettingComObj_v2 comObj;

                        public ComObjectTextBoxUserControlTextAux(JaldeLor.Model.SettingComObj_v2 comObj, JaldeLor.Model.SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2, Point location) {
                            this.comObj = comObj;
                            this.AutoSize = true;
                            this.Location = location;
                            this.Enabled = false;
                            this.Text = "[" + uc_v2.get_target_min_highLevelVal() + ".." + uc_v2.get_target_max_highLevelVal() + "]";
                        }
                    }
                }
                /// <summary>
                /// Row for a choice user control: its caption followed by a drop-down of its items.
                /// </summary>
                public class ComObjectDropDownUserControlContainer : Panel {
                    public configuration dialog;
                    public JaldeLor.Model.SettingComObj_v2 comObj;
                    public JaldeLor.Model.SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2;
                    public ComObjectDropDownUserControlContainer(configuration dialog, JaldeLor.Model.SettingComObj_v2 comObj, JaldeLor.Model.SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2, Point location) {
                        this.dialog = dialog;
                        this.comObj = comObj;
                        this.uc_v2 = uc_v2;
                        this.fillWithItems();
                        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                        this.AutoSize = true;
                        this.setFont();
                        this.Location = location;
                    }
                    private void setFont() {
                        this.Font = new Font(this.Font, FontStyle.Regular);
                        this.ForeColor = Color.Black;
                    }
                    private void fillWithItems() {
                        this.Controls.Clear();

                        Point newLocation = new Point(0, 0);
                        ComObjectDropDownUserControlText text = new ComObjectDropDownUserControlText(this.comObj, this.uc_v2, newLocation);
                        this.Controls.Add(text);

                        // The drop-down starts at the caption's right edge, and the caption is
                        // then lowered 3 px.
                        Point newLocation_2 = new Point(text.Location.X + text.Width, text.Location.Y);
                        ComObjectDropDownUserControlDropDown comboBox = new ComObjectDropDownUserControlDropDown(this.dialog, this.comObj, this.uc_v2, newLocation_2);
                        this.Controls.Add(comboBox);

                        text.Location = new Point(text.Location.X, text.Location.Y + 3);
                    }
                    public class ComObjectDropDownUserControlText : Label {
                        private JaldeLor.Model.SettingComObj_v2 comObj;
                        public ComObjectDropDownUserControlText(JaldeLor.Model.SettingComObj_v2 comObj, JaldeLor.Model.SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2, Point location) {
                            this.comObj = comObj;
                            this.AutoSize = true;
                            this.Location = location;
                            this.Text = uc_v2.get_text(Constants.lang);
                        }
                    }
                    /// <summary>
                    /// Lists the texts of uc_v2.items_v2 in order, so list index a always
                    /// corresponds to items_v2[a]; the handler relies on this to look up the
                    /// selected value.
                    /// </summary>
                    public class ComObjectDropDownUserControlDropDown : ComboBox {
                        public configuration dialog;
                        private JaldeLor.Model.SettingComObj_v2 comObj;
                        private JaldeLor.Model.SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2;
                        public ComObjectDropDownUserControlDropDown(configuration dialog, JaldeLor.Model.SettingComObj_v2 comObj, JaldeLor.Model.SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2, Point location) {
                            this.dialog = dialog;
                            this.comObj = comObj;
                            this.uc_v2 = uc_v2;
                            this.Location = location;

                            this.DropDownStyle = ComboBoxStyle.DropDownList;
                            // Attached before update_from_target_val, so the initial selection
                            // runs the handler. The handler writes only when the stored low-level
                            // value matches no item; index 0 is chosen in that case and then
                            // written.
                            this.SelectedIndexChanged += new EventHandler(this.ComObjectDropDownUserControlTextBox_SelectedIndexChanged);
                            this.update_from_target_val();
                            set_autoWidth();
                        }
                        public void set_autoWidth()
                        {
                            int maxWidth = 0;
                            int measuredWidth = 0;
                            foreach (Object item in this.Items)
                            {
                                measuredWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                                if (measuredWidth > maxWidth)
                                    maxWidth = measuredWidth;
                            }
                            this.AutoSize = false;
                            this.Width = maxWidth + SystemInformation.VerticalScrollBarWidth;
                        }
                        /// <summary>
                        /// Selects the first item whose value compare_lowLevelVals judges equal to
                        /// the stored low-level value at lowDataSizeInBits, or index 0 when none
                        /// matches. With no items at all, setting index 0 throws, so the control
                        /// needs at least one item.
                        /// </summary>
                        public void update_from_target_val() {
                            int target_lowLevelVal = uc_v2.get_target_lowLevelVal();
                            this.Items.Clear();
                            for(int a = 0; a < uc_v2.items_v2.Length; a++) {
                                this.Items.Insert(a, uc_v2.items_v2[a].get_text(Constants.lang));
                            }
                            int index = find_index_in_list(target_lowLevelVal);
                            if (index != -1) {
                                this.SelectedIndex = index;
                            }
                            else {
                                this.SelectedIndex = 0;
                            }
                        }
                        /// <summary>
                        /// Linear search that returns the first matching index, or -1 when no item
                        /// matches.
                        /// </summary>
                        private int find_index_in_list(int lowLevelVal) {
                            for(int a = 0; a < uc_v2.items_v2.Length; a++) {
                                if (JaldeLor.Model.SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.compare_lowLevelVals(lowLevelVal, uc_v2.items_v2[a].value, uc_v2.lowDataSizeInBits))
                                {
                                    return a;
                                }
                            }
                            return -1;
                        }
                        /// <summary>
                        /// Compares the stored value with the selected item's value, using the same
                        /// bit-size comparison. On a change it passes the selected index, together
                        /// with uc_v2.co_v2 and the target's bit offset, to set_target_val. It then
                        /// rebuilds the list from the stored value and refreshes the object's tree
                        /// node as the text box does.
                        /// </summary>
                        private void ComObjectDropDownUserControlTextBox_SelectedIndexChanged(Object sender, EventArgs e) {
                            int target_lowLevelVal_previous = uc_v2.get_target_lowLevelVal();
                            int target_lowLevelVal_new = uc_v2.items_v2[this.SelectedIndex].value;
                            if (!JaldeLor.Model.SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.compare_lowLevelVals(target_lowLevelVal_previous, target_lowLevelVal_new, uc_v2.lowDataSizeInBits))
                            {
                                uc_v2.set_target_val(uc_v2.co_v2, uc_v2.target_v2.bitOffset_along_functionPars, this.SelectedIndex);
                                this.update_from_target_val();

                                TreeNode relatedTreeNode = this.dialog.get_relatedTreeNode(this.comObj);
                                if (relatedTreeNode != null)
                                {
                                    this.dialog.treeView1.SelectedNode = relatedTreeNode;
                                    this.dialog.update_controlsPanels(relatedTreeNode, true, true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
