/*
 * Builds the WinForms controls shown in the configuration dialog's user panel. For a device these
 * are a header, and a settings group box with logic-field selectors, periodic EnOcean sending,
 * data integrity and com-object group rows, drawn over rocker pictures for F6 profiles. For a com
 * object they are a group box with periodic action, change-of-value and parameter text-box or
 * drop-down rows. Most containers build their children in a fillWithItems or allocateItems step,
 * placing each new control from the previous one's location and size (a lastControl chain), and
 * then size themselves through AutoSize or an explicit bounding-box loop. Controls read their
 * initial state from the model objects passed in and write changes straight back into them from
 * event handlers. Several handlers then look up the related tree node through the configuration
 * dialog, select it and call update_controlsPanels, so the panels are rebuilt from the changed
 * model rather than patched in place.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using JaldeLor.Model;
using Device_v2 = JaldeLor.Model.SettingDevice_v2;
using ComObj_v2 = JaldeLor.Model.SettingComObj_v2;
using Eep_v2 = JaldeLor.Model.SettingEEP_v2;
using Chnl_v2 = JaldeLor.Model.SettingChannel_v2;

namespace JaldeLor
{
    /// <summary>
    /// Holds no state of its own; its constructor is empty and it serves as the enclosing scope for
    /// the DeviceItems and ComObjectItems control families below.
    /// </summary>
    class UserPanelItems
    {
        public UserPanelItems() { }
        /// <summary>
        /// Groups the controls that make up a device's panel: a header panel with number, name and
        /// full name, and a settings group box whose contents depend on the device's EEP profiles
        /// and channels.
        /// </summary>
        public class DeviceItems
        {
            public DeviceItems() { }

            /// <summary>
            /// Panel for the top of a device page. The constructor stores the dialog and device,
            /// lets fillWithItems add three labels, and then sets its own size to the bounding box
            /// of those children.
            /// </summary>
            public class DeviceHeaderContainer : Panel
            {
                configuration dialog;
                Device_v2 dev;

                public DeviceHeaderContainer(configuration dialog, Device_v2 dev, Point location)
                {
                    this.dialog = dialog;
                    this.AutoSize = true;
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

                    // Clearing before fillWithItems means the panel's children are exactly the
                    // three labels added there, which is what the bounding-box loop below
                    // measures.
                    Controls.Clear();

                    this.Location = location;
                    this.dev = dev;
                    fillWithItems();

                    // Bounding box of the children: the largest right edge and the lowest bottom
                    // edge, measured from the panel's origin. For example, a full-name label at X
                    // 80 with its fixed width of 390 gives a right edge of 470, so Width becomes
                    // 470 unless another child reaches further. No margin is added beyond the
                    // children's own offsets.
                    int maxWidth_iterator = 0;
                    int maxHeight_iterator = 0;
                    for (int i = 0; i < Controls.Count; i++)
                    {
                        int localWidth = (Controls[i].Location.X + Controls[i].Width);
                        if (localWidth > maxWidth_iterator) maxWidth_iterator = localWidth;
                        int localHeight = (Controls[i].Location.Y + Controls[i].Height);
                        if (localHeight > maxHeight_iterator) maxHeight_iterator = localHeight;
                    }
                    Height = maxHeight_iterator;
                    Width = maxWidth_iterator;
                }
                /// <summary>
                /// Places the labels relative to each other: the number label at (10,5), the name
                /// label 10 pixels to the right of it at Y 0, and the full-name label under the
                /// name label. The order matters, because each position reads the size of a label
                /// created just before it.
                /// </summary>
                void fillWithItems()
                {
                    Control lastControl = null;

                    DeviceNumberLabel deviceNumberLabel1 = new DeviceNumberLabel(dev, new Point(10, 5));
                    // The bold font and teal color are applied after construction; because the
                    // label was built with AutoSize on, its width follows the bolder text, and the
                    // name label's X below reads that width.
                    deviceNumberLabel1.Font = new System.Drawing.Font(deviceNumberLabel1.Font, System.Drawing.FontStyle.Bold);
                    deviceNumberLabel1.ForeColor = Color.FromArgb(12, 132, 126);
                    Controls.Add(deviceNumberLabel1);

                    // X is the number label's right edge plus a 10-pixel gap; a number label at X
                    // 10 with width 70 puts the name label at X 90.
                    DeviceNameLabel deviceNameLabel = new DeviceNameLabel(dev, new Point(deviceNumberLabel1.Location.X + deviceNumberLabel1.Width + 10, 0));
                    Controls.Add(deviceNameLabel);

                    // Starts at the name label's bottom edge minus 2 pixels, so the full name sits
                    // slightly tucked under the name; with the name label at Y 0 and height 20 it
                    // lands at Y 18.
                    DeviceFullNameLabel deviceFullNameLabel = new DeviceFullNameLabel(dev, new Point(deviceNameLabel.Location.X, deviceNameLabel.Location.Y + deviceNameLabel.Height - 2));
                    Controls.Add(deviceFullNameLabel);
                    lastControl = deviceFullNameLabel;
                }
                /// <summary>
                /// Moves the panel to the parent's origin, discarding the location that was given
                /// to the constructor.
                /// </summary>
                public void setLocation()
                {
                    Location = new Point(0, 0);
                }
            }
            /// <summary>
            /// Label with three text lines for one device: the resource prefix with the 1-based
            /// device number, an indented "( N..)" line with the number padded to two digits, and
            /// an indented "{RR-FF-TT}" line built from the hex values of the device's EEP stored
            /// under key 0.
            /// </summary>
            public class DeviceNumberLabel : Label
            {
                public DeviceNumberLabel(Device_v2 dev, Point location)
                {
                    // Device indexes are zero-based and shown one-based: index 4 is displayed as
                    // "5".
                    string devNum = ((dev.index + 1).ToString());
                    string devNumStr = devNum;

                    string rorg_str = "";
                    string func_str = "";
                    string type_str = "";

                    //try to get profile
                    Eep_v2 _eep;
                    // TryGetValue leaves _eep null when no entry has key 0; the first member
                    // access then throws, and the empty catch keeps the profile strings empty, so
                    // the last line reads "{--}". Any other exception raised while formatting is
                    // swallowed the same way.
                    try
                    {
                        dev.listOfEEPs_v2.TryGetValue(0, out _eep);
                        // Each part is formatted as uppercase hex and left-padded to two digits:
                        // rorg 0xF6 gives "F6", func 2 gives "02" and type 1 gives "01", producing
                        // "{F6-02-01}". A value of 0x100 or more keeps all of its digits.
                        rorg_str = String.Format("{0:X}", _eep.rorg);
                        if (rorg_str.Length < 2) rorg_str = "0" + rorg_str;
                        func_str = String.Format("{0:X}", _eep.func);
                        if (func_str.Length < 2) func_str = "0" + func_str;
                        type_str = String.Format("{0:X}", _eep.type);
                        if (type_str.Length < 2) type_str = "0" + type_str;
                    }
                    catch (Exception) { }

                    // Only the second line uses the padded form: device number 7 shows as "7" in
                    // the first line and "N07" in the second, while 12 stays "12" in both.
                    if (devNum.Length < 2) devNumStr = "0" + devNum;
                    Text = JaldeLor.Properties.Resources.deviceNode + devNum + " :";
                    // The indentation is derived from the prefix's length: half of it,
                    // integer-divided, plus 2 spaces for the "( N..)" line and 4 fewer for the
                    // profile line. A 10-character prefix gives 7 spaces and 3 spaces
                    // respectively.
                    Text += "\r\n" + "".PadLeft((JaldeLor.Properties.Resources.deviceNode.Length / 2) + 2) + "( N" + devNumStr + " )";
                    Text += "\n" + "".PadLeft((JaldeLor.Properties.Resources.deviceNode.Length / 2) + 2 - 4) + "{" + rorg_str + "-" + func_str + "-" + type_str + "}";

                    // AutoSize makes the label fit its three lines of text; the header panel reads
                    // this size when it places the name label to the right.
                    AutoSize = true;
                    setFont();
                    Location = location;
                }
                void setFont() {}
            }
            /// <summary>
            /// Shows the device's name in bold 11-point type of the label's current font family;
            /// AutoSize lets the header panel read its width and height when it places the
            /// full-name label below it.
            /// </summary>
            public class DeviceNameLabel : Label
            {
                public DeviceNameLabel(Device_v2 dev, Point location)
                {
                    Text = dev.name;
                    AutoSize = true;
                    setFont();
                    Location = location;
                }
                void setFont()
                {
                    Font = new System.Drawing.Font(this.Font.FontFamily.Name, 11, System.Drawing.FontStyle.Bold);
                }
            }
            /// <summary>
            /// Shows the localized original full name in a fixed 390 by 30 box; with AutoSize off
            /// the box does not grow with the text, and the label wraps or cuts off text that does
            /// not fit.
            /// </summary>
            public class DeviceFullNameLabel : Label
            {
                public DeviceFullNameLabel(Device_v2 dev, Point location)
                {
                    Text = dev.get_originalFullName(Constants.lang);
                    AutoSize = false;
                    Width = 390;
                    Height = 30;
                    setFont();
                    Location = location;
                }
                void setFont() { }
                /// <summary>
                /// Positions this label 5 pixels below the given name label, aligned with its left
                /// edge; with no name label it goes to (0,5). For example, a name label at (90,0)
                /// of height 20 gives (90,25).
                /// </summary>
                public void setLocation(DeviceNameLabel devNameLabel)
                {
                    Point newPoint;
                    if (devNameLabel == null)//case, this is the first form item of the userControl form
                    {
                        newPoint = new Point(0, 0);
                    }
                    else
                    {
                        int newX = devNameLabel.Location.X;
                        int newY = devNameLabel.Location.Y + devNameLabel.Size.Height;
                        newPoint = new Point(newX, newY);
                    }
                    newPoint.Offset(0, 5);
                    Location = newPoint;
                }
            }

            /// <summary>
            /// Group box titled with the "general" resource that gathers a device's settings. The
            /// constructor offsets the location, fills the box through fillWithItems and then sizes
            /// it to its children, with MinimumSize keeping it at least 500 by 70.
            /// </summary>
            public class DeviceConfigContainer : GroupBox
            {
                configuration dialog;
                Device_v2 dev;

                public DeviceConfigContainer(configuration dialog, Device_v2 dev, Point location)
                {
                    this.dialog = dialog;
                    this.AutoSize = true;
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                    this.MinimumSize = new System.Drawing.Size(500, 70);

                    this.Text = JaldeLor.Properties.Resources.general;
                    // Children that do not set a font of their own inherit this bold font once
                    // added, which is why the label and the subcontainers built below assign a
                    // Regular font explicitly.
                    this.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);

                    Controls.Clear();

                    // Point is a value type, so the 5-pixel offset changes only this copy: a
                    // caller's (0,0) becomes (5,5) here without affecting the caller's variable.
                    location.Offset(5, 5);
                    this.Location = location;
                    this.dev = dev;
                    fillWithItems();

                    // Same bounding-box sizing as the header panel. Children start at Y 20 or
                    // lower, so the caption row lies inside the measured height.
                    int maxWidth_iterator = 0;
                    int maxHeight_iterator = 0;
                    for (int i = 0; i < Controls.Count; i++)
                    {
                        int localWidth = (Controls[i].Location.X + Controls[i].Width);
                        if (localWidth > maxWidth_iterator) maxWidth_iterator = localWidth;
                        int localHeight = (Controls[i].Location.Y + Controls[i].Height);
                        if (localHeight > maxHeight_iterator) maxHeight_iterator = localHeight;
                    }
                    Height = maxHeight_iterator;
                    Width = maxWidth_iterator;
                }

                /// <summary>
                /// Builds the contents in a fixed top-to-bottom order. First come the logic-field
                /// selectors. Devices with a transmit channel then get periodic EnOcean sending and
                /// data integrity. After that comes one com-object group box per EEP that has
                /// groups, and the hide button comes last. Each piece is placed from lastControl,
                /// the control added just before it.
                /// </summary>
                void fillWithItems()
                {
                    // Set when any EEP of the device has a transmit channel; the scan stops at the
                    // first one found. It decides whether the periodic sending and data-integrity
                    // rows are built.
                    bool device_is_mainly_eno_active = false;
                    foreach (Eep_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        var _eep = eep as JaldeLor.Model.SettingEEP_v2;
                        if (_eep.txChannel_v2 != null)
                        {
                            device_is_mainly_eno_active = true;
                            break;
                        }
                    }
                    // This array grows by one slot for every channel with at least one active
                    // logic field. The nested loops below walk every field of each entry.
                    JaldeLor.Model.SettingChannel_v2[] logicFieldContainingRxChannels = new JaldeLor.Model.SettingChannel_v2[0];
                    // For each EEP with a receive channel, scans its logic fields for the first
                    // active one and then appends that channel. A channel without active fields is
                    // skipped, and an EEP without a receive channel contributes nothing.
                    foreach (Eep_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        var _eep = eep as JaldeLor.Model.SettingEEP_v2;
                        if(_eep.rxChannel_v2 != null)
                        {
                            if (_eep.rxChannel_v2.logicFields_v2.Length > 0)
                            {
                                for (int i = 0; i < _eep.rxChannel_v2.logicFields_v2.Length; i++)
                                {
                                    if (_eep.rxChannel_v2.logicFields_v2[i].active)
                                    {
                                        var arrayIterator = logicFieldContainingRxChannels;
                                        logicFieldContainingRxChannels = new JaldeLor.Model.SettingChannel_v2[arrayIterator.Length + 1];
                                        // The old entries are copied into the new array, which is
                                        // one slot longer, and the channel goes into the last
                                        // slot. The break then ends the field scan, so fields
                                        // [inactive, active, active] still append the channel only
                                        // once, at the second field.
                                        for (int j = 0; j < arrayIterator.Length; j++) logicFieldContainingRxChannels[j] = arrayIterator[j]; logicFieldContainingRxChannels[logicFieldContainingRxChannels.Length - 1] = _eep.rxChannel_v2;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // A zero-sized placeholder at (10,20) stands in for the previous control, so
                    // the first real child is placed at (10,20), below the group box caption. It
                    // is never added to Controls and so does not enter the size calculation.
                    Control lastControl = new Control();
                    lastControl.Location = new Point(10, 20);
                    lastControl.Height = 0;
                    lastControl.Width = 0;
                    if (logicFieldContainingRxChannels.Length > 0)
                    {
                        Point newPoint = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        Label label1 = new Label();
                        // The "{#}" marker in the resource text is replaced by a line break, so
                        // the label can span several lines; AutoSize makes its height follow, and
                        // the first logic-field row starts below it.
                        label1.Text = JaldeLor.Properties.Resources.several.Replace("{#}", "\n");
                        label1.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Regular);
                        label1.AutoSize = true;
                        label1.Location = newPoint;
                        lastControl = label1;
                        Controls.Add(label1);
                        // One LogicFieldContainer per active field, each directly under the
                        // previous control; inactive fields of a collected channel get no row.
                        for (int i = 0; i < logicFieldContainingRxChannels.Length; i++)
                        {
                            for (int j = 0; j < logicFieldContainingRxChannels[i].logicFields_v2.Length; j++)
                            {
                                if (logicFieldContainingRxChannels[i].logicFields_v2[j].active)
                                {
                                    newPoint = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                                    // Only the row for field 0 of the first collected channel is
                                    // shifted 20 pixels right, but later rows take their X from
                                    // the previous row and so inherit the indent. With the label
                                    // at (10,20) and height 26, rows land at (30,46), (30,46+h)
                                    // and so on. If field 0 of the first channel is inactive,
                                    // every row stays at X 10.
                                    if (i == 0 && j == 0) newPoint.Offset(20, 0);
                                    LogicFieldContainer logicFieldContainer1 = new LogicFieldContainer(logicFieldContainingRxChannels[i].logicFields_v2[j], newPoint);
                                    logicFieldContainer1.Location = newPoint;
                                    lastControl = logicFieldContainer1;
                                    Controls.Add(logicFieldContainer1);
                                }
                            }
                        }
                    }

                    // Runs only for devices with a transmit channel. The periodic EnOcean sending
                    // row is left out when any EEP is a passive rocker target, and the
                    // data-integrity row then goes directly under the previous control.
                    if (device_is_mainly_eno_active)
                    {
                        Point newPoint = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        bool hide_periodicKNXsending = false;
                        foreach(Eep_v2 eep in dev.listOfEEPs_v2.Values)
                        {
                            var _eep = eep as Eep_v2;
                            // The flag passed is the negation of knxEnoIsMainlyActive, so the
                            // passive check matches an F6 profile with func 1, 2 or 3 and type 1
                            // only while knxEnoIsMainlyActive is true. The same test decides
                            // whether the data-integrity container shows its initial-data label.
                            if (ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer.isTarget(_eep, !dev.knxEnoIsMainlyActive))
                            {
                                hide_periodicKNXsending = true;
                                break;
                            }
                        }
                        if (!hide_periodicKNXsending)
                        {
                            periodicENOsendingContainer periodicENOsendingCont1 = new periodicENOsendingContainer(dev, newPoint);
                            Controls.Add(periodicENOsendingCont1);
                            lastControl = periodicENOsendingCont1;
                        }
                        // newPoint2 is taken after the optional periodic row, so the integrity row
                        // sits directly beneath that row or, when it is hidden, beneath the
                        // earlier control.
                        Point newPoint2 = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        DeviceDataIntegrityControlContainer devDataIntegrityControlCont = new DeviceDataIntegrityControlContainer(dev, newPoint2);
                        Controls.Add(devDataIntegrityControlCont);
                        lastControl = devDataIntegrityControlCont;
                    }
                    // Each EEP with at least one group gets its own group box at X 5, 10 pixels
                    // below the previous control. The active and passive rocker tests receive the
                    // same flag and require opposite values of it, so at most one of them matches;
                    // any other EEP gets the generic ComObjectGroupsContainer.
                    foreach (Eep_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        if (eep.groups_v2.Count > 0)
                        {
                            if (ComObjectGroupsContainer.RockerActiveComObjectGroupsContainer.isTarget(eep, !dev.knxEnoIsMainlyActive))
                            {
                                //active rocker
                                ComObjectGroupsContainer.RockerActiveComObjectGroupsContainer comObjectGroupsContainer = new ComObjectGroupsContainer.RockerActiveComObjectGroupsContainer(dialog, eep, new Point(5, lastControl.Location.Y + lastControl.Height + 10));
                                Controls.Add(comObjectGroupsContainer);
                                lastControl = comObjectGroupsContainer;
                            }
                            else if (ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer.isTarget(eep, !dev.knxEnoIsMainlyActive)) {
                                //passive rocker
                                ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer comObjectGroupsContainer = new ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer(dialog, eep, new Point(5, lastControl.Location.Y + lastControl.Height + 10));
                                Controls.Add(comObjectGroupsContainer);
                                lastControl = comObjectGroupsContainer;
                            }
                            else
                            {
                                ComObjectGroupsContainer comObjectGroupsContainer = new ComObjectGroupsContainer(dialog, eep, new Point(5, lastControl.Location.Y + lastControl.Height + 10));
                                Controls.Add(comObjectGroupsContainer);
                                lastControl = comObjectGroupsContainer;
                            }
                        }   
                    }
                    // The hide/show button is added for every device, last and 10 pixels below the
                    // previous control, so the bounding box computed in the constructor includes
                    // it.
                    HidePeriodicKNXsendingButton hideChange = new HidePeriodicKNXsendingButton(dialog, dev, new Point(10, lastControl.Location.Y + lastControl.Height + 10));
                    Controls.Add(hideChange);
                    lastControl = hideChange;
                }
                /// <summary>
                /// Moves the group box to the parent's origin, dropping the 5-pixel offset added in
                /// the constructor.
                /// </summary>
                public void setLocation()
                {
                    Location = new Point(0, 0);
                }
            }

            /// <summary>
            /// Panel with a check box bound to the device's waitForIntegrity flag and, for devices
            /// without a passive rocker profile, a link-style label that opens the initial-data
            /// dialog. The children are built before the panel's own font and AutoSize are set.
            /// </summary>
            public class DeviceDataIntegrityControlContainer : Panel
            {
                public Device_v2 device;

                public DeviceDataIntegrityControlContainer(Device_v2 device, Point location)
                {
                    this.device = device;

                    fillWithItems();

                    this.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Regular);
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                    this.AutoSize = true;
                    
                    setFont();

                    this.Location = location;
                }
                void setFont(){}

                void fillWithItems()
                {
                    // fillWithItems is called from the constructor, so Clear makes the panel hold
                    // exactly the controls added below.
                    this.Controls.Clear();

                    Point newPoint = new Point(0, 0);
                    DeviceDataIntegrityCheckBox deviceDataIntegrityCheckBox1 = new DeviceDataIntegrityCheckBox(device, newPoint);
                    this.Controls.Add(deviceDataIntegrityCheckBox1);

                    // Same passive-rocker test as in DeviceConfigContainer: if any EEP matches it,
                    // the initial-data label is omitted and the panel holds only the check box.
                    bool hideLabel = false;
                    foreach(Eep_v2 eep in device.listOfEEPs_v2.Values)
                    {
                        var _eep = eep as Eep_v2;
                        if (ComObjectGroupsContainer.RockerPassiveComObjectGroupsContainer.isTarget(_eep, !device.knxEnoIsMainlyActive))
                        {
                            hideLabel = true;
                            break;
                        }
                    }
                    if (!hideLabel)
                    {
                        // The label starts at the check box's right edge on the same row; the
                        // check box's width is already known because it was created with AutoSize
                        // on.
                        newPoint = new Point(deviceDataIntegrityCheckBox1.Location.X + deviceDataIntegrityCheckBox1.Width, deviceDataIntegrityCheckBox1.Location.Y);
                        DeviceDataIntegrityLabel deviceDataIntegrityLabel1 = new DeviceDataIntegrityLabel(device, newPoint);
                        this.Controls.Add(deviceDataIntegrityLabel1);
                    }
                }

                /// <summary>
                /// Check box that mirrors dev.waitForIntegrity. Checked is assigned before the
                /// handler is attached, so loading the initial state writes nothing back to the
                /// device.
                /// </summary>
                public class DeviceDataIntegrityCheckBox : CheckBox
                {
                    public Device_v2 dev;

                    public DeviceDataIntegrityCheckBox(Device_v2 dev, Point location)
                    {
                        this.dev = dev;
                        this.Text = JaldeLor.Properties.Resources.waitforInt;
                        this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                        this.AutoSize = true;
                        this.Location = location;
                        this.Checked = dev.waitForIntegrity;
                        System.EventHandler eventHandler_DeviceDataIntegrityCheckBox = new System.EventHandler(DeviceDataIntegrityCheckBox_CheckedChanged);
                        this.CheckedChanged += eventHandler_DeviceDataIntegrityCheckBox;
                    }
                    public string get_toolTipText()
                    {
                        return "No telegram will sent to EnOcean until\r\nthe entire content is received through KNX objects";
                    }
                    /// <summary>
                    /// Copies the new state into the device: Checked sets waitForIntegrity true,
                    /// Unchecked sets it false, and Indeterminate leaves it unchanged. The sender
                    /// test ignores events raised by any other control type.
                    /// </summary>
                    void DeviceDataIntegrityCheckBox_CheckedChanged(object sender, EventArgs e)
                    {
                        if (sender is DeviceDataIntegrityCheckBox)
                        {
                            var checkBox = (DeviceDataIntegrityCheckBox)sender as DeviceDataIntegrityCheckBox;

                            if (checkBox.CheckState.Equals(CheckState.Checked))
                            {
                                checkBox.dev.waitForIntegrity = true;
                            }
                            else if (checkBox.CheckState.Equals(CheckState.Unchecked))
                            {
                                checkBox.dev.waitForIntegrity = false;
                            }
                        }
                    }
                }

                /// <summary>
                /// Blue clickable label that opens the TxChannelDefaultData dialog for its device
                /// and switches to a hand cursor on hover.
                /// </summary>
                public class DeviceDataIntegrityLabel : Label
                {
                    public Device_v2 dev;

                    public DeviceDataIntegrityLabel(Device_v2 dev, Point location)
                    {
                        this.dev = dev;
                        this.Text = JaldeLor.Properties.Resources.editInitialData;
                        this.ForeColor = Color.Blue;
                        this.Location = location;
                        this.AutoSize = true;
                        this.SetAutoSizeMode(System.Windows.Forms.AutoSizeMode.GrowAndShrink);
                        this.Font = new System.Drawing.Font(this.Font.FontFamily.Name, this.Font.SizeInPoints, System.Drawing.FontStyle.Regular);
                        System.EventHandler eventHandler_DeviceDataIntegrityLabel = new System.EventHandler(DeviceDataIntegrityLink_Click);
                        this.Click += eventHandler_DeviceDataIntegrityLabel;
                        System.EventHandler eventHandler_DeviceDataIntegrityLabel2 = new System.EventHandler(this.DeviceDataIntegrityLink_MouseHover);
                        this.MouseHover += eventHandler_DeviceDataIntegrityLabel2;
                    }

                    /// <summary>
                    /// Creates a new TxChannelDefaultData for the stored device on every click and
                    /// shows it modally, so the handler returns only after that dialog is closed.
                    /// The device comes from the field, not from the sender.
                    /// </summary>
                    public void DeviceDataIntegrityLink_Click(object sender, EventArgs e)
                    {
                        if (sender is DeviceDataIntegrityLabel) 
                        {
                            var label = (DeviceDataIntegrityLabel)sender;
                            JaldeLor.Dialogs.TxChannelDefaultData txChannelDefaultData1 = new JaldeLor.Dialogs.TxChannelDefaultData(dev);
                            txChannelDefaultData1.ShowDialog();
                        }
                    }

                    /// <summary>
                    /// Sets the hand cursor on the first hover; nothing resets it afterwards, so it
                    /// stays the label's cursor from then on.
                    /// </summary>
                    public void DeviceDataIntegrityLink_MouseHover(object sender, EventArgs e)
                    {
                        if (sender is DeviceDataIntegrityLabel)
                        {
                            var label = (DeviceDataIntegrityLabel)sender;
                            this.Cursor = Cursors.Hand;
                        }
                    }
                }
            }

            /// <summary>
            /// Panel holding a caption and a combo box for the device's periodic EnOcean sending
            /// interval; DeviceConfigContainer creates it for devices with a transmit channel and
            /// no passive rocker profile.
            /// </summary>
            public class periodicENOsendingContainer : Panel
            {
                public Device_v2 device;

                public periodicENOsendingContainer(Device_v2 device, Point location)
                {
                    this.device = device;

                    fillWithItems();

                    this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                    this.AutoSize = true;

                    setFont();

                    this.Location = location;
                }
                void setFont() { }

                /// <summary>
                /// Places the caption at (0,0) and the combo box at the caption's right edge, then
                /// moves the caption down 3 pixels. The shift comes after the combo box has been
                /// positioned, so only the caption moves and the combo box keeps Y 0.
                /// </summary>
                void fillWithItems()
                {
                    this.Controls.Clear();

                    Point newPoint = new Point(0, 0);
                    periodicENOSendingText t1 = new periodicENOSendingText(device, newPoint);
                    this.Controls.Add(t1);

                    newPoint = new Point(t1.Location.X + t1.Width, t1.Location.Y);
                    periodicENOSendingComboBox c1 = new periodicENOSendingComboBox(device, newPoint);
                    this.Controls.Add(c1);

                    t1.Location = new Point(t1.Location.X, t1.Location.Y+3);
                }

                public class periodicENOSendingText : Label
                {
                    public Device_v2 device;

                    public periodicENOSendingText(Device_v2 device, Point location)
                    {
                        this.device = device;
                        this.AutoSize = true;
                        this.Location = location;
                        this.Text = JaldeLor.Properties.Resources.peroutput;
                        this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                    }
                }

                /// <summary>
                /// Drop-down list of fixed intervals in seconds; the selection is read from and
                /// written to the device's periodic EnOcean sending reload value.
                /// </summary>
                public class periodicENOSendingComboBox : ComboBox
                {
                    public Device_v2 device;

                    public periodicENOSendingComboBox(Device_v2 device, Point location)
                    {
                        this.device = device;
                        this.Location = location;
                        this.DropDownStyle = ComboBoxStyle.DropDownList;
                        this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                        // The handler is attached before update_from_target_val fills the list, so
                        // selection changes made during this first fill go through the same
                        // compare-and-write path as user changes.
                        System.EventHandler h = new System.EventHandler(periodicENOSendingComboBox_SelectedIndexChanged);
                        this.SelectedIndexChanged += h;
                        update_from_target_val();
                        set_autoWidth();
                    }
                    /// <summary>
                    /// Sizes the drop-down to its widest trimmed item text plus the width of a
                    /// vertical scroll bar; a widest text of 40 pixels with a 17-pixel scroll bar
                    /// gives 57. AutoSize is turned off so this width is kept.
                    /// </summary>
                    public void set_autoWidth()
                    {
                        int longestTextWidth = 0;
                        int currentTextWidth = 0;
                        foreach (object item in this.Items)
                        {
                            currentTextWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                            if (currentTextWidth > longestTextWidth)
                            {
                                longestTextWidth = currentTextWidth;
                            }
                        }
                        this.AutoSize = false;
                        this.Width = longestTextWidth + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                    }
                    /// <summary>
                    /// Rebuilds the list in a fixed order (0, 30 s, 1, 2, 5, 10, 20, 30 and 40 min)
                    /// and selects the entry whose value equals the device's current reload value
                    /// in seconds. The entry for 0 uses the text90 resource instead of a duration.
                    /// </summary>
                    public void update_from_target_val()
                    {
                        this.Items.Clear();
                        int i = 0;
                        this.Items.Insert(i++, new ListItem(0, JaldeLor.Properties.Resources.text90));
                        this.Items.Insert(i++, new ListItem(30, "30 s"));
                        this.Items.Insert(i++, new ListItem(60, "1 min"));
                        this.Items.Insert(i++, new ListItem(120, "2 min"));
                        this.Items.Insert(i++, new ListItem(300, "5 min"));
                        this.Items.Insert(i++, new ListItem(600, "10 min"));
                        this.Items.Insert(i++, new ListItem(1200, "20 min"));
                        this.Items.Insert(i++, new ListItem(1800, "30 min"));
                        this.Items.Insert(i++, new ListItem(2400, "40 min"));

                        int reloadVal = device.get_periodicENOsending_reloadVal_inSeconds();

                        ListItem searchedListItem = null;
                        // The values in the list are distinct, so at most one entry matches; a
                        // stored 300 selects "5 min".
                        foreach (ListItem listItem_iterator in this.Items)
                        {
                            if(listItem_iterator.value == reloadVal)
                            {
                                searchedListItem = listItem_iterator;
                            }
                        }
                        // A stored interval missing from the list, such as 45, selects index 0,
                        // the entry with value 0.
                        if (searchedListItem != null) this.SelectedItem = searchedListItem;
                        else this.SelectedIndex = 0;
                    }
                    /// <summary>
                    /// Writes to the device only when the chosen value differs from the stored one,
                    /// then rebuilds the list from the device so the display shows what was stored.
                    /// If the rebuild raises the event again, the two values are now equal and
                    /// nothing further is written.
                    /// </summary>
                    void periodicENOSendingComboBox_SelectedIndexChanged(object sender, EventArgs e)
                    {
                        int reloadVal_targetState = device.get_periodicENOsending_reloadVal_inSeconds();
                        ListItem selectedElement = (ListItem)this.SelectedItem;
                        int reloadVal_selectedState = selectedElement.value;
                        if (reloadVal_targetState != reloadVal_selectedState)
                        {
                            device.set_periodicENOsending_reloadVal_inSeconds(reloadVal_selectedState);

                            update_from_target_val();
                        }
                    }
                    /// <summary>
                    /// Pairs an interval in seconds with its display text; ToString returns the
                    /// text, which is what the combo box shows and set_autoWidth measures.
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
                            return this.text;
                        }
                    }
                } 
            }

            /// <summary>
            /// Panel for one logic field: a quoted field-name caption followed by a combo box that
            /// chooses between not reporting, ORed and ANDed reporting.
            /// </summary>
            public class LogicFieldContainer : Panel
            {
                SettingLogicField_v2 logicField;

                public LogicFieldContainer(SettingLogicField_v2 logicField, Point location)
                {
                    this.logicField = logicField;
                    fillWithItems();
                    
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                    this.AutoSize = true;

                    setFont();

                    this.Location = location;
                }

                /// <summary>
                /// Same layout rule as the other caption-and-combo panels: caption at (0,0), combo
                /// box 5 pixels to the right of it, then the caption lowered by 3 pixels while the
                /// combo box keeps Y 0.
                /// </summary>
                void fillWithItems()
                {
                    Controls.Clear();
                    
                    Control lastControl;

                    Point newPoint = new Point(0, 0);
                    LogicFieldText t1 = new LogicFieldText(logicField, newPoint);
                    this.Controls.Add(t1);
                    lastControl = t1;

                    newPoint = new Point(lastControl.Location.X + lastControl.Width + 5, lastControl.Location.Y);
                    LogicFieldUsedComboBox2 c1 = new LogicFieldUsedComboBox2(logicField, newPoint);
                    this.Controls.Add(c1);
                    lastControl = c1;

                    t1.Location = new Point(t1.Location.X, t1.Location.Y + 3);
                }

                void setFont()
                {
                    this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                }

                /// <summary>
                /// Caption built from the field name in the current language, wrapped in double
                /// quotes and followed by a colon; a name X gives the text "X": with the quotes
                /// included.
                /// </summary>
                public class LogicFieldText : Label
                {
                    public SettingLogicField_v2 logicField;

                    public LogicFieldText(SettingLogicField_v2 logicField, Point location)
                    {
                        this.logicField = logicField;
                        this.Text = "\"" + logicField.name_MLT.get_translationText(Constants.lang) + "\":";
                        this.AutoSize = true;
                        this.Location = location;
                    }
                }

                /// <summary>
                /// Combo box whose three items sit at fixed indexes (0 not reported, 1 ORed, 2
                /// ANDed); the chosen index maps onto the logic field's used and ored flags.
                /// </summary>
                public class LogicFieldUsedComboBox2 : ComboBox
                {
                    public const int DISABLED_INDEX = 0;
                    public const int ORED_INDEX = 1;
                    public const int ANDED_INDEX = 2;

                    public SettingLogicField logicField;

                    public LogicFieldUsedComboBox2(SettingLogicField_v2 logicField, Point location)
                    {
                        this.logicField = logicField;
                        this.Location = location;
                        this.DropDownStyle = ComboBoxStyle.DropDownList;

                        string text0 = JaldeLor.Properties.Resources.report;

                        string text1;
                        string text2;

                        string text1_a = JaldeLor.Properties.Resources.reportTitle + " \"";
                        string text2_a = "\" " + JaldeLor.Properties.Resources.reportText + " \"";

                        string text1_woName = logicField.get_weakValName_whenORed(Constants.lang);
                        string text2_woName = logicField.get_weakValName_whenANDed(Constants.lang);
                        string paraula_encomillat = "\"";

                        // Both texts follow one pattern: reportTitle, the weak-value name in
                        // quotes, reportText, and the same name in quotes again. With reportTitle
                        // R, reportText T and an ORed weak-value name X, text1 reads R "X" T "X";
                        // text2 uses the ANDed name instead.
                        text1 = text1_a;
                        text1 += text1_woName;
                        text1 += text2_a;
                        text1 += text1_woName;
                        text1 += paraula_encomillat;
                        text2 = text1_a;
                        text2 += text2_woName;
                        text2 += text2_a;
                        text2 += text2_woName;
                        text2 += paraula_encomillat;

                        // Items are inserted at the index constants, so the handler's switch can
                        // rely on those positions.
                        this.Items.Clear();
                        this.Items.Insert(DISABLED_INDEX, text0);
                        this.Items.Insert(ORED_INDEX, text1);
                        this.Items.Insert(ANDED_INDEX, text2);
                        
                        // Picks the item from the model: used false selects item 0 whatever ored
                        // holds; otherwise ored true picks item 1 and ored false picks item 2. The
                        // handler is attached only after this, so the initial selection does not
                        // write back.
                        if (this.logicField.used == false) this.SelectedItem = text0;
                        else
                        {
                            if (this.logicField.ored == true) this.SelectedItem = text1;
                            else this.SelectedItem = text2;
                        }
                        EventHandler EventHandler_LogicFieldUsedComboBox2_SelectedIndexChanged = new System.EventHandler(LogicFieldUsedComboBox2_SelectedIndexChanged);
                        this.SelectedIndexChanged += EventHandler_LogicFieldUsedComboBox2_SelectedIndexChanged;
                        set_autoWidth();
                    }
                    public void set_autoWidth()
                    {
                        int longestTextWidth = 0;
                        int currentTextWidth = 0;
                        foreach (object item in this.Items)
                        {
                            currentTextWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                            if (currentTextWidth > longestTextWidth)
                            {
                                longestTextWidth = currentTextWidth;
                            }
                        }
                        this.AutoSize = false;
                        this.Width = longestTextWidth + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                    }
                    
                    /// <summary>
                    /// Maps the selected index onto the field's flags, assigning each only when it
                    /// differs. ORed sets used and ored, and ANDed sets used and clears ored. Any
                    /// other index (0, or -1 with nothing selected) clears used and leaves ored as
                    /// it was.
                    /// </summary>
                    void LogicFieldUsedComboBox2_SelectedIndexChanged(object sender, EventArgs e)
                    {
                        switch (this.SelectedIndex)
                        {
                            case ORED_INDEX:
                                if (!this.logicField.used) this.logicField.used = true;
                                if (!this.logicField.ored) this.logicField.ored = true;
                                break;
                            case ANDED_INDEX:
                                if (!this.logicField.used) this.logicField.used = true;
                                if (this.logicField.ored) this.logicField.ored = false;
                                break;
                            default:
                                if (this.logicField.used) this.logicField.used = false;
                                break;
                        }
                    }
                }
                
                /// <summary>
                /// Alternative editor for the same used and ored flags, using three stacked radio
                /// buttons with fixed English captions instead of the combo box.
                /// </summary>
                public class LogicFieldUsedRadioButtonsContainer : Panel
                {
                    public SettingLogicField logicField;
                    RadioButton button_disabled;
                    RadioButton button_ORed;
                    RadioButton button_ANDed;

                    public LogicFieldUsedRadioButtonsContainer(SettingLogicField_v2 logicField, Point location)
                    {
                        this.logicField = logicField;
                        this.AutoSize = true;
                        this.Location = location;
                        // The captions use the field's weak-value names in the current language;
                        // the OR text repeats the ORed name twice and the AND text repeats the
                        // ANDed name twice.
                        string transparentText = "Report last value (\"" + logicField.weakValName_whenORed_MLT.get_translationText(Constants.lang) + "\" or \"" + logicField.weakValName_whenANDed_MLT.get_translationText(Constants.lang) + "\") reported by any device";
                        string ORsetText = "Report \"" + logicField.weakValName_whenORed_MLT.get_translationText(Constants.lang) + "\" only when all devices report \"" + logicField.weakValName_whenORed_MLT.get_translationText(Constants.lang) + "\"";
                        string ANDsetText = "Report \"" + logicField.weakValName_whenANDed_MLT.get_translationText(Constants.lang) + "\" only when all devices report \"" + logicField.weakValName_whenANDed_MLT.get_translationText(Constants.lang) + "\"";

                        Control lastControl = null;
                        this.Controls.Clear();

                        button_disabled = new RadioButton();
                        button_disabled.AutoSize = true;
                        button_disabled.Text = transparentText;
                        button_disabled.Location = new Point(0,0);
                        button_disabled.CheckedChanged += new System.EventHandler(button_disabled_CheckedChanged);
                        this.Controls.Add(button_disabled);
                        lastControl = button_disabled;

                        button_ORed = new RadioButton();
                        button_ORed.AutoSize = true;
                        button_ORed.Text = ORsetText;
                        // Each button sits directly under the previous one's bottom edge at the
                        // same X, so the three stack with no gap.
                        button_ORed.Location = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        button_ORed.CheckedChanged += new System.EventHandler(button_ORed_CheckedChanged);
                        this.Controls.Add(button_ORed);
                        lastControl = button_ORed;

                        button_ANDed = new RadioButton();
                        button_ANDed.AutoSize = true;
                        button_ANDed.Text = ANDsetText;
                        button_ANDed.Location = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        button_ANDed.CheckedChanged += new System.EventHandler(button_ANDed_CheckedChanged);
                        this.Controls.Add(button_ANDed);
                        lastControl = button_ANDed;
                        
                        // The CheckedChanged handlers are already attached, so checking a button
                        // here raises its handler; each handler writes only when the model
                        // differs, so this initial sync leaves the field unchanged.
                        update_from_target();
                    }

                    /// <summary>
                    /// Checks the button that matches the model: not used selects the first button,
                    /// used with ored the OR button, and used without ored the AND button. Radio
                    /// buttons sharing this panel uncheck one another.
                    /// </summary>
                    public void update_from_target()
                    {
                        if (!logicField.used) button_disabled.Checked = true;
                        else
                        {
                            if (logicField.ored) button_ORed.Checked = true;
                            else button_ANDed.Checked = true;
                        }
                    }

                    /// <summary>
                    /// CheckedChanged fires both when a button is checked and when it is unchecked;
                    /// only the newly checked button acts. Choosing the first button clears used
                    /// and re-syncs, leaving ored untouched.
                    /// </summary>
                    void button_disabled_CheckedChanged(object sender, EventArgs e)
                    {
                        if (button_disabled.Checked)
                        {
                            if (logicField.used)
                            {
                                logicField.used = false;
                                update_from_target();
                            }
                        }
                    }

                    /// <summary>
                    /// Sets used and then ored when either is false, re-syncing after each write;
                    /// the re-sync checks this button again, which is already checked, so no
                    /// further writes follow.
                    /// </summary>
                    void button_ORed_CheckedChanged(object sender, EventArgs e)
                    {
                        if (button_ORed.Checked)//ORAND_radioButton se haurà marcat OR => cal actualitzar valor del target
                        {
                            if (!logicField.used)
                            {
                                logicField.used = true;
                                update_from_target();
                            }
                            if (!logicField.ored)
                            {
                                logicField.ored = true;
                                update_from_target();
                            }
                        }
                    }

                    /// <summary>
                    /// Mirror of the OR handler: sets used if needed and clears ored if it was set,
                    /// re-syncing after each change.
                    /// </summary>
                    void button_ANDed_CheckedChanged(object sender, EventArgs e)
                    {
                        if (button_ANDed.Checked)//ORAND_radioButton se haurà marcat AND => cal actualitzar valor del target
                        {
                            if (!logicField.used)
                            {
                                logicField.used = true;
                                update_from_target();
                            }
                            if (logicField.ored)
                            {
                                logicField.ored = false;
                                update_from_target();
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Button that toggles dev.hide_periodicKNXsending_userControl. Its text is text94
            /// while the flag is false and text95 while it is true, and a click flips the flag and
            /// asks the dialog to rebuild the device's panels.
            /// </summary>
            public class HidePeriodicKNXsendingButton : Button
            {
                public configuration dialog;
                public Device_v2 dev;

                public HidePeriodicKNXsendingButton(configuration dialog, Device_v2 dev, Point location)
                {
                    this.dialog = dialog;
                    this.dev = dev;
                    this.Text = JaldeLor.Properties.Resources.text94;
                    this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                    this.AutoSize = true;
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                    this.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
                    this.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
                    this.UseVisualStyleBackColor = true;
                    this.Location = location;

                    // The initial text comes from the device flag, before the click handler is
                    // attached.
                    paint(dev.hide_periodicKNXsending_userControl);
                    this.Click += HidePeriodicKNXsendingButton_Click;
                }

                void paint(bool KNXupdatesHidden)
                {
                    if (KNXupdatesHidden)
                    {
                        this.Text = JaldeLor.Properties.Resources.text95;
                    }
                    else
                    {
                        this.Text = JaldeLor.Properties.Resources.text94;
                    }
                }

                /// <summary>
                /// Flips the flag, updates the text, and then selects the device's tree node and
                /// calls update_controlsPanels with it, so the panels are built again from the
                /// changed flag. When the dialog finds no related node, only the button text
                /// changes.
                /// </summary>
                public void HidePeriodicKNXsendingButton_Click(object sender, EventArgs e)
                {
                    if (sender is HidePeriodicKNXsendingButton)
                    {
                        if (dev.hide_periodicKNXsending_userControl) dev.hide_periodicKNXsending_userControl = false;
                        else dev.hide_periodicKNXsending_userControl = true;
                        paint(dev.hide_periodicKNXsending_userControl);

                        TreeNode node = dialog.get_relatedTreeNode(dev);
                        if (node != null) 
                        {
                            dialog.treeView1.SelectedNode = node;
                            dialog.update_controlsPanels(node, true, true);
                        }
                    }
                }
            }

            /// <summary>
            /// Check-box form of the same toggle. Checked starts from the device flag before the
            /// handler is attached, and each user change writes the flag and refreshes the device's
            /// panels through the dialog.
            /// </summary>
            public class HidePeriodicKNXsendingCheckBox : CheckBox
            {
                public configuration dialog;
                public Device_v2 dev;

                public HidePeriodicKNXsendingCheckBox(configuration dialog, Device_v2 dev, Point location)
                {
                    this.dialog = dialog;
                    this.dev = dev;
                    this.Text = JaldeLor.Properties.Resources.text94;
                    this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                    this.AutoSize = true;
                    this.Location = location;
                    this.Checked = dev.hide_periodicKNXsending_userControl;
                    System.EventHandler HidePeriodicKNXsendingItemsCheckBoxChanged = new System.EventHandler(HidePeriodicKNXsendingUserControl_CheckedChanged);
                    this.CheckedChanged += HidePeriodicKNXsendingItemsCheckBoxChanged;
                }

                /// <summary>
                /// Checked sets the flag, Unchecked clears it and Indeterminate leaves it; the
                /// panel refresh runs in all three cases once the sender is this type, and is
                /// skipped when the dialog finds no tree node for the device.
                /// </summary>
                public void HidePeriodicKNXsendingUserControl_CheckedChanged(object sender, EventArgs e)
                {
                    if (sender is HidePeriodicKNXsendingCheckBox)
                    {
                        var checkBox = (HidePeriodicKNXsendingCheckBox)sender as HidePeriodicKNXsendingCheckBox;

                        if (checkBox.CheckState.Equals(CheckState.Checked))
                        {
                            checkBox.dev.hide_periodicKNXsending_userControl = true;
                        }
                        else if (checkBox.CheckState.Equals(CheckState.Unchecked))
                        {
                            checkBox.dev.hide_periodicKNXsending_userControl = false;
                        }
                        TreeNode node = dialog.get_relatedTreeNode(dev);
                        if (node != null)
                        {
                            dialog.treeView1.SelectedNode = node;
                            dialog.update_controlsPanels(node, true, true);
                        }
                    }
                }
            } 
            
            /// <summary>
            /// Group box titled text93 with one row per subgroup of an EEP: the group name, the
            /// subgroup name and a combo box that chooses its active sub-subgroup. generateItems
            /// builds the rows' controls and allocateItems places them; the rocker subclasses reuse
            /// generateItems with their own placement.
            /// </summary>
            public class ComObjectGroupsContainer : GroupBox
            {
                Eep_v2 eep;

                public ComObjectGroupsContainer(configuration dialog, Eep_v2 eep, Point location)
                {
                    this.AutoSize = true;
                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

                    Controls.Clear();

                    this.Location = location;
                    this.eep = eep;
                    this.Text = JaldeLor.Properties.Resources.text93;

                    // fillWithItems calls this class's allocateItems, which the rocker subclasses
                    // hide rather than override, so every instance first gets the generic row
                    // layout. The subclass constructors then generate a fresh set of rows and
                    // apply their own layout.
                    fillWithItems(dialog);
                }
                void fillWithItems(configuration dialog)
                {
                    SortedList<int, itemsGroup> itemsGroups_ = generateItems(dialog);
                    
                    allocateItems(itemsGroups_);
                }

                /// <summary>
                /// Produces one row per (group, subgroup) pair, in the enumeration order of
                /// groups_v2 and of each group's SubGroups_v2; a group with three subgroups yields
                /// three rows, each with its own copy of the group label. Keys are the running
                /// count (0, 1, 2, ...), so the sorted list keeps creation order.
                /// </summary>
                SortedList<int, itemsGroup> generateItems(configuration dialog)
                {
                    SortedList<int, itemsGroup> itemsGroups_ = new SortedList<int, itemsGroup>();
                    foreach(SettingGroup_v2 group in eep.groups_v2.Values)
                    {
                        foreach (SettingSubGroup_v2 subGroup in group.SubGroups_v2.Values)
                        {
                            Label groupLabel = new Label();
                            groupLabel.AutoSize = true;
                            groupLabel.Text = group.get_name(Constants.lang);
                            groupLabel.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                            Label subGroupLabel = new Label();
                            subGroupLabel.AutoSize = true;
                            subGroupLabel.Text = subGroup.get_name(Constants.lang);
                            subGroupLabel.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                            // Each combo box is created at (0,0) and moved later by allocateItems
                            // or a subclass layout. Its set_autoWidth ran inside the constructor,
                            // before the font on the next line was assigned.
                            SubSubGroupsComboBox subSubGroupsComboBox = new SubSubGroupsComboBox(dialog, subGroup, new Point(0, 0));
                            subSubGroupsComboBox.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                            itemsGroup itemsGroup_ = new itemsGroup(groupLabel, subGroupLabel, subSubGroupsComboBox);
                            itemsGroups_.Add(itemsGroups_.Count, itemsGroup_);
                        }
                    }
                    return itemsGroups_;
                }

                /// <summary>
                /// Lays the rows out top to bottom from (10,20): an optional group label, the
                /// subgroup label and the combo box side by side, each row one combo-box height
                /// below the previous one. Controls are cleared first, so a later call replaces the
                /// earlier layout.
                /// </summary>
                public void allocateItems(SortedList<int, itemsGroup> items)
                {
                    bool hideFirstGroupLabel = false;
                    
                    this.Controls.Clear();

                    int maxLeft = 10;
                    int maxTop = 20;

                    // With exactly one group the flag is set once and never reset in the loop, so
                    // no row shows its group label; with two or more groups every row shows it.
                    if (eep.groups_v2.Count == 1) hideFirstGroupLabel = true;
                    foreach (itemsGroup itemsGroup_ in items.Values)
                    {
                        itemsGroup_.groupLabel.Text += " :";
                        itemsGroup_.groupLabel.Location = new Point(maxLeft, maxTop);
                        if (!hideFirstGroupLabel) 
                        {
                            this.Controls.Add(itemsGroup_.groupLabel);
                            // The label is moved down 3 pixels after being added, and maxLeft
                            // advances by its width. For example, a group label 50 wide at X 10
                            // puts the subgroup label at X 60, and a subgroup label 40 wide then
                            // puts the combo box at X 100.
                            itemsGroup_.groupLabel.Location = new Point(itemsGroup_.groupLabel.Location.X, itemsGroup_.groupLabel.Location.Y + 3);
                            maxLeft += itemsGroup_.groupLabel.Width;
                        }
                        itemsGroup_.subGroupLabel.Location = new Point(maxLeft, maxTop);
                        this.Controls.Add(itemsGroup_.subGroupLabel);
                        itemsGroup_.subGroupLabel.Location = new Point(itemsGroup_.subGroupLabel.Location.X, itemsGroup_.subGroupLabel.Location.Y + 3);
                        maxLeft += itemsGroup_.subGroupLabel.Width;
                        itemsGroup_.subSubGroupsComboBox.Location = new Point(maxLeft, maxTop);
                        this.Controls.Add(itemsGroup_.subSubGroupsComboBox);
                        // The next row starts one combo-box height lower and back at X 10; with
                        // rows starting at Y 20 and combo boxes 21 high, the rows sit at 20, 41
                        // and 62.
                        maxTop += itemsGroup_.subSubGroupsComboBox.Height;
                        maxLeft = 10;
                    }
                }

                /// <summary>
                /// Holds the three controls of one row so that a layout method can position them
                /// together.
                /// </summary>
                public class itemsGroup 
                {
                    public Label groupLabel;
                    public Label subGroupLabel;
                    public SubSubGroupsComboBox subSubGroupsComboBox;
                    public itemsGroup(Label gLab, Label sgLab, SubSubGroupsComboBox ssgCB)
                    {
                        this.groupLabel = gLab;
                        this.subGroupLabel = sgLab;
                        this.subSubGroupsComboBox = ssgCB;
                    }
                }
                /// <summary>
                /// Combo box for one subgroup: item 0 is the "none" resource text and the rest are
                /// the subgroup's SettingSubSubGroup_v2 objects, shown through their ToString.
                /// Choosing an item activates that sub-subgroup; choosing "none" calls
                /// disableAllMembers on the subgroup.
                /// </summary>
                public class SubSubGroupsComboBox : ComboBox
                {
                    public configuration dialog;
                    public SettingSubGroup_v2 subGroup_v2;

                    public SubSubGroupsComboBox(configuration dialog, SettingSubGroup_v2 subGroup_v2, Point location)
                    {
                        this.dialog = dialog;
                        this.subGroup_v2 = subGroup_v2;
                        this.Location = location;
                        this.DropDownStyle = ComboBoxStyle.DropDownList;

                        // fillWithItems selects the current sub-subgroup before the handler is
                        // attached, so building the box calls neither select nor
                        // disableAllMembers.
                        fillWithItems();
                        set_autoWidth();

                        System.EventHandler SubSubGroupsComboBox_Handler = new EventHandler(subSubGroupComboBox_SelectedIndexChanged);
                        SelectedIndexChanged += SubSubGroupsComboBox_Handler;
                    }
                    public void set_autoWidth()
                    {
                        int longestTextWidth = 0;
                        int currentTextWidth = 0;
                        foreach (object item in this.Items)
                        {
                            currentTextWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                            if (currentTextWidth > longestTextWidth)
                            {
                                longestTextWidth = currentTextWidth;
                            }
                        }
                        this.AutoSize = false;
                        this.Width = longestTextWidth + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                    }
                    void fillWithItems()
                    {
                        Items.Clear();
                        Items.Add(JaldeLor.Properties.Resources.none);
                        foreach (var tmp in subGroup_v2.SubSubGroups_v2.Values)
                        {
                            SettingSubSubGroup_v2 subSubGroup_v2 = (SettingSubSubGroup_v2)tmp;
                            Items.Add(subSubGroup_v2);
                        }
                        // Finds the active sub-subgroup's position by Equals. Index 0 stays
                        // selected when nothing matches, as when getActiveSubSubGroup_v2 returns
                        // null, so "none" is shown.
                        int selectedIndex = 0;
                        SettingSubSubGroup_v2 selectedSubSubGroup_v2 = subGroup_v2.getActiveSubSubGroup_v2();
                        for (int i = 0; i < Items.Count; i++)
                        {
                            if (Items[i].Equals(selectedSubSubGroup_v2))
                            {
                                selectedIndex = i;
                                break;
                            }
                        }
                        SelectedIndex = selectedIndex;
                    }

                    /// <summary>
                    /// Acts on the item at the new index. A SettingSubSubGroup_v2 is activated
                    /// through its select method with the dialog. The "none" string instead calls
                    /// disableAllMembers and rebuilds the dialog's tree view and controls panel,
                    /// passing a TreeStatus built from the current tree.
                    /// </summary>
                    void subSubGroupComboBox_SelectedIndexChanged(object sender, EventArgs e)
                    {
                        if (sender is SubSubGroupsComboBox)
                        {
                            var subSubGroupComboBox = (SubSubGroupsComboBox)sender as SubSubGroupsComboBox;
                            
                            if (subSubGroupComboBox.Items[subSubGroupComboBox.SelectedIndex] is SettingSubSubGroup_v2)
                            {
                                //selected subSubGroup
                                SettingSubSubGroup_v2 subSubGroup_v2 = (SettingSubSubGroup_v2)subSubGroupComboBox.Items[subSubGroupComboBox.SelectedIndex];
                                subSubGroup_v2.select(dialog);
                            }
                            else
                            {
                                //none subSubGroup
                                subSubGroupComboBox.subGroup_v2.disableAllMembers(dialog);
                                dialog.update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(dialog.treeView1), true);
                            }
                        }
                    }
                }

                /// <summary>
                /// Rocker layout used when isTarget matches with the flag true: the generic rows
                /// are cleared and the subgroup combo boxes are placed on or below pictures of
                /// rocker keys.
                /// </summary>
                public class RockerActiveComObjectGroupsContainer : ComObjectGroupsContainer
                {
                    public RockerActiveComObjectGroupsContainer(configuration dialog, Eep_v2 eep, Point location) : base(dialog, eep, location)
                    {
                        // The base constructor has already run generateItems and the generic
                        // layout; this builds a second, fresh set of rows and hands it to this
                        // class's allocateItems, which clears the generic layout.
                        SortedList<int, itemsGroup> itemsGroups_ = generateItems(dialog);

                        allocateItems(itemsGroups_);
                    }

                    /// <summary>
                    /// True only for rorg 0xF6 with func 1, 2 or 3 and type 1, and only when the
                    /// flag is true. F6-02-01 with the flag true matches; F6-04-01, or any profile
                    /// with the flag false, does not. The passive variant has the same profile test
                    /// but requires the flag to be false.
                    /// </summary>
                    static public bool isTarget(Eep_v2 eep, bool deviceIsMainlyEnoActive)
                    {
                        if (eep.rorg == 0xF6 && (eep.func == 1 || eep.func == 2 || eep.func == 3) && eep.type == 1 && deviceIsMainlyEnoActive) return true;
                        return false;
                    }

                    /// <summary>
                    /// Returns a new bitmap of the requested size. With preserveAspectRatio the
                    /// image is scaled by the smaller of the two ratios: 200x100 into 100x100 gives
                    /// ratios 0.5 and 1.0, so the result is 100x50. Without it the size is used as
                    /// given. A computed width or height of 0 makes the Bitmap constructor throw.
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
                        // The caller owns the returned bitmap; the Graphics used to draw into it
                        // is disposed by the using block.
                        Image newImage = new Bitmap(newWidth, newHeight);
                        using (Graphics graphicsHandle = Graphics.FromImage(newImage))
                        {
                            graphicsHandle.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
                            graphicsHandle.DrawImage(image, 0, 0, newWidth, newHeight);
                        }
                        return newImage;
                    }

                    /// <summary>
                    /// Replaces the generic layout with a row of rocker pictures starting at
                    /// (10,20). Each subgroup's label and combo box then go on or under the key
                    /// picture that matches its group number.
                    /// </summary>
                    public void allocateItems(SortedList<int, itemsGroup> items)
                    {
                        this.Controls.Clear();

                        SortedList<int, Image> ordered_panelImages1 = new SortedList<int, Image>();

                        // Maps func 1 to 1, 2 to 2 and 3 to 4; only 1 and 4 have their own cases
                        // below, so func 2 and unmapped values use the default picture set.
                        int func_uInt = 0;
                        switch (eep.func)
                        {
                            case 1:
                                func_uInt = 1;
                                break;
                            case 2:
                                func_uInt = 2;
                                break;
                            case 3:
                                func_uInt = 4;
                                break;
                        }

                        int j = 0;
                        // Picture sequences. Case 1 is frame, one key, frame (3 pictures). Case 4
                        // is frame, four keys narrowed to 80 % width with a join between each
                        // pair, frame (9 pictures). The default is frame, left key, join, right
                        // key, frame (5 pictures). In all three, keys sit at odd positions.
                        switch (func_uInt)
                        {
                            case 1:
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_marcEsquerra);
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_teclaUnica);
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_marcDret);
                                break;
                            case 4:
                                int widthRatio = 80;
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_marcEsquerra);
                                var image = JaldeLor.Properties.Resources.rocker_teclaEsquerra;
                                // The width is scaled with integer arithmetic: a key 45 pixels
                                // wide becomes 45*80/100 = 36. Passing false keeps the original
                                // height instead of scaling it.
                                ordered_panelImages1.Add(j++, ResizeImage(image, new Size((image.Width*widthRatio)/100, image.Height), false));
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_unio);
                                image = JaldeLor.Properties.Resources.rocker_teclaMig;
                                ordered_panelImages1.Add(j++, ResizeImage(image, new Size((image.Width * widthRatio) / 100, image.Height), false));
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_unio);
                                image = JaldeLor.Properties.Resources.rocker_teclaMig;
                                ordered_panelImages1.Add(j++, ResizeImage(image, new Size((image.Width * widthRatio) / 100, image.Height), false));
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_unio);
                                image = JaldeLor.Properties.Resources.rocker_teclaDreta;
                                ordered_panelImages1.Add(j++, ResizeImage(image, new Size((image.Width * widthRatio) / 100, image.Height), false));
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_marcDret);
                                break;
                            default:
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_marcEsquerra);
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_teclaEsquerra);
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_unio);
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_teclaDreta);
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rocker_marcDret);
                                break;
                        }

                        // A zero-width placeholder at (10,20) seeds the left-to-right chain, so
                        // the first picture starts at (10,20) and each later one at the previous
                        // picture's right edge.
                        PictureBox lastPictureBox = new PictureBox();
                        lastPictureBox.Location = new Point(10, 20);
                        lastPictureBox.Width = 0;

                        SortedList<int, PictureBox> ordered_panelPictureBoxs1 = new SortedList<int, PictureBox>();
                        int k = 0;
                        foreach(Image ordered_panelImages1_iterator in ordered_panelImages1.Values)
                        {
                            Image img1 = ordered_panelImages1_iterator;
                            PictureBox panelPictureBox1 = new PictureBox();
                            ((System.ComponentModel.ISupportInitialize)(panelPictureBox1)).BeginInit();
                            panelPictureBox1.Image = img1;
                            panelPictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
                            panelPictureBox1.Location = new Point(lastPictureBox.Location.X + lastPictureBox.Width, lastPictureBox.Location.Y);
                            ordered_panelPictureBoxs1.Add(k++, panelPictureBox1);
                            lastPictureBox = panelPictureBox1;
                        }
                        // Odd positions 1, 3, 5 and 7 map to group numbers 0 to 3; frames and
                        // joins get -1 and receive no controls. Rows whose group number has no key
                        // picture, such as group 1 when func is 1, are never added to the box.
                        foreach (PictureBox ordered_panelPictureBoxs1_iterator in ordered_panelPictureBoxs1.Values)
                        {
                            int imageCode = -1;
                            // IndexOfValue searches the list for this picture box, giving its
                            // position in the sequence.
                            switch (ordered_panelPictureBoxs1.IndexOfValue(ordered_panelPictureBoxs1_iterator))
                            {
                                case 1:
                                    imageCode = 0;
                                    break;
                                case 3:
                                    imageCode = 1;
                                    break;
                                case 5:
                                    imageCode = 2;
                                    break;
                                case 7:
                                    imageCode = 3;
                                    break;
                            }
                            if (imageCode != (int)-1)
                            {
                                foreach (itemsGroup itemsGroup_ in items.Values)
                                {
                                    // A row belongs to this key when its subgroup's parent has the
                                    // key's number. The subgroup's own Number then picks one of
                                    // three placements; numbers other than 0, 1 and 2 are not
                                    // placed.
                                    if (itemsGroup_.subSubGroupsComboBox.subGroup_v2.Parent.Number == imageCode)
                                    {
                                        switch (itemsGroup_.subSubGroupsComboBox.subGroup_v2.Number)
                                        {
                                            // Subgroup 0: the label goes inside the picture at Y
                                            // 45, as wide as the picture, and the combo box goes
                                            // under that label in the box's own coordinates. With
                                            // the picture at (60,20) and a label 23 high, the
                                            // combo box sits at (60,88).
                                            case 0:
                                                Label subGroupLabel1 = itemsGroup_.subGroupLabel;
                                                subGroupLabel1.Location = new Point(0, 45);
                                                subGroupLabel1.AutoSize = false;
                                                subGroupLabel1.Width = ordered_panelPictureBoxs1_iterator.Width;
                                                subGroupLabel1.BackColor = Color.Transparent;
                                                subGroupLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                                                subGroupLabel1.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
                                                ordered_panelPictureBoxs1_iterator.Controls.Add(subGroupLabel1);

                                                SubSubGroupsComboBox subSubGroupsComboBox1 = itemsGroup_.subSubGroupsComboBox;
                                                subSubGroupsComboBox1.Width = ordered_panelPictureBoxs1_iterator.Width;
                                                subSubGroupsComboBox1.Location = new Point(ordered_panelPictureBoxs1_iterator.Location.X, ordered_panelPictureBoxs1_iterator.Location.Y + subGroupLabel1.Location.Y + subGroupLabel1.Height);
                                                this.Controls.Add(subSubGroupsComboBox1);
                                                break;
                                            // Subgroup 1: the label sits inside the picture at
                                            // half its height plus 5 (a 100-high picture gives Y
                                            // 55), and the combo box follows under the label,
                                            // converted to the box's coordinates by adding the
                                            // picture's location.
                                            case 1:
                                                Label subGroupLabel2 = itemsGroup_.subGroupLabel;
                                                subGroupLabel2.Location = new Point(0, ordered_panelPictureBoxs1_iterator.Height / 2 + 5);
                                                subGroupLabel2.AutoSize = false;
                                                subGroupLabel2.Width = ordered_panelPictureBoxs1_iterator.Width;
                                                subGroupLabel2.BackColor = Color.Transparent;
                                                subGroupLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                                                subGroupLabel2.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
                                                ordered_panelPictureBoxs1_iterator.Controls.Add(subGroupLabel2);

                                                SubSubGroupsComboBox subSubGroupsComboBox2 = itemsGroup_.subSubGroupsComboBox;
                                                subSubGroupsComboBox2.Width = ordered_panelPictureBoxs1_iterator.Width;
                                                subSubGroupsComboBox2.Location = new Point(ordered_panelPictureBoxs1_iterator.Location.X, ordered_panelPictureBoxs1_iterator.Location.Y + subGroupLabel2.Location.Y + subGroupLabel2.Height);
                                                this.Controls.Add(subSubGroupsComboBox2);
                                                break;
                                            // Subgroup 2: label and combo box go below the picture
                                            // in the box itself rather than inside the picture,
                                            // and the combo box is 10 pixels wider and starts 5
                                            // pixels further left. With a picture at (60,20) and
                                            // 100 high, the label is at (60,125).
                                            case 2:
                                                Label subGroupLabel3 = itemsGroup_.subGroupLabel;
                                                subGroupLabel3.Location = new Point(ordered_panelPictureBoxs1_iterator.Location.X, ordered_panelPictureBoxs1_iterator.Location.Y + ordered_panelPictureBoxs1_iterator.Height + 5);
                                                subGroupLabel3.AutoSize = false;
                                                subGroupLabel3.Width = ordered_panelPictureBoxs1_iterator.Width;
                                                subGroupLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                                                subGroupLabel3.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
                                                this.Controls.Add(subGroupLabel3);

                                                SubSubGroupsComboBox subSubGroupsComboBox3 = itemsGroup_.subSubGroupsComboBox;
                                                subSubGroupsComboBox3.Width = ordered_panelPictureBoxs1_iterator.Width + 10;
                                                subSubGroupsComboBox3.Location = new Point(ordered_panelPictureBoxs1_iterator.Location.X - 5, subGroupLabel3.Location.Y + subGroupLabel3.Height);
                                                this.Controls.Add(subSubGroupsComboBox3);
                                                break;
                                        }
                                    }
                                }
                            }
                            // The picture is added after the combo boxes placed over or beside it,
                            // so those earlier-added controls come first in the collection and are
                            // drawn in front of it.
                            this.Controls.Add(ordered_panelPictureBoxs1_iterator);
                            ((System.ComponentModel.ISupportInitialize)(ordered_panelPictureBoxs1_iterator)).EndInit();
                        }
                    }
                }

                /// <summary>
                /// Rocker layout used when isTarget matches with the flag false: the generic rows
                /// from the base constructor stay, and one fixed picture is placed above them.
                /// </summary>
                public class RockerPassiveComObjectGroupsContainer : ComObjectGroupsContainer
                {
                    public RockerPassiveComObjectGroupsContainer(configuration dialog, Eep_v2 eep, Point location) : base(dialog, eep, location)
                    {
                        SortedList<int, itemsGroup> itemsGroups_ = generateItems(dialog);

                        allocateItems(itemsGroups_);
                    }

                    static public bool isTarget(Eep_v2 eep, bool deviceIsMainlyEnoActive)
                    {
                        if (eep.rorg == 0xF6 && (eep.func == 1 || eep.func == 2 || eep.func == 3) && eep.type == 1 && !deviceIsMainlyEnoActive) return true;
                        return false;
                    }

                    /// <summary>
                    /// Controls is not cleared here: all three switch branches add the same
                    /// picture, which is placed at (10,20) while every other control, the generic
                    /// rows included, moves down by the picture's height plus 10. With a picture 80
                    /// high, rows at Y 20 and 41 move to 110 and 131.
                    /// </summary>
                    public void allocateItems(SortedList<int, itemsGroup> items)
                    {
                        SortedList<int, Image> ordered_panelImages1 = new SortedList<int, Image>();

                        int func_uInt = 0;
                        switch (eep.func)
                        {
                            case 1:
                                func_uInt = 1;
                                break;
                            case 2:
                                func_uInt = 2;
                                break;
                            case 3:
                                func_uInt = 4;
                                break;
                        }

                        int j = 0;
                        switch (func_uInt)
                        {
                            case 1:
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rockerPassive_fixedImage);
                                break;
                            case 4:
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rockerPassive_fixedImage);
                                break;
                            default:
                                ordered_panelImages1.Add(j++, JaldeLor.Properties.Resources.rockerPassive_fixedImage);
                                break;
                        }

                        PictureBox lastPictureBox = new PictureBox();
                        lastPictureBox.Location = new Point(10, 20);
                        lastPictureBox.Width = 0;

                        SortedList<int, PictureBox> ordered_panelPictureBoxs1 = new SortedList<int, PictureBox>();
                        int k = 0;
                        foreach (Image ordered_panelImages1_iterator in ordered_panelImages1.Values)
                        {
                            Image img1 = ordered_panelImages1_iterator;
                            PictureBox panelPictureBox1 = new PictureBox();
                            ((System.ComponentModel.ISupportInitialize)(panelPictureBox1)).BeginInit();
                            panelPictureBox1.Image = img1;
                            panelPictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
                            panelPictureBox1.Location = new Point(lastPictureBox.Location.X + lastPictureBox.Width, lastPictureBox.Location.Y);
                            ordered_panelPictureBoxs1.Add(k++, panelPictureBox1);
                            lastPictureBox = panelPictureBox1;
                        }
                        foreach (PictureBox ordered_panelPictureBoxs1_iterator in ordered_panelPictureBoxs1.Values)
                        {
                            this.Controls.Add(ordered_panelPictureBoxs1_iterator);
                            ((System.ComponentModel.ISupportInitialize)(ordered_panelPictureBoxs1_iterator)).EndInit();
                            foreach(Control ctrl in this.Controls)
                            {
                                if (!ctrl.Equals(ordered_panelPictureBoxs1_iterator))
                                {
                                    ctrl.Location = new Point(ctrl.Location.X, ctrl.Location.Y + ordered_panelPictureBoxs1_iterator.Height + 10);
                                }
                            }
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// Groups the controls that make up one communication object's panel; the class itself has
        /// only an empty constructor.
        /// </summary>
        public class ComObjectItems
        {
            public ComObjectItems() { }

            /// <summary>
            /// Group box for one com object, titled with its name and showing its DPT tooltip on
            /// hover. The constructor fills it, disables the children of an inactive object, sets
            /// the title color from isSelected and gives the parameter rows a common height.
            /// </summary>
            public class ComObjectContainer : GroupBox
            {
                public ComObj_v2 comObj;
                private ToolTip toolTip1;
                
                configuration dialog;

                public ComObjectContainer(configuration dialog, ComObj_v2 comObj, Point location, bool isSelected, bool hidePeriodicKNXcontrol)
                {
                    this.dialog = dialog;
                    this.AutoSize = false;
                    Controls.Clear();
                    this.MinimumSize = new System.Drawing.Size(500, 70);
                    this.comObj = comObj;
                    this.Location = location;
                    bool showChangeOfValue = false;
                    // The change-of-value check box is shown only when the periodic controls are
                    // shown and the object's channel does not run from KNX to EnOcean.
                    if (!hidePeriodicKNXcontrol && !this.comObj.get_channel_v2().directionKNXtoENO) showChangeOfValue = true;
                    toolTip1 = new ToolTip();
                    this.Text = comObj.get_name();
                    this.MouseHover += new EventHandler(show_Tooltip);
                    this.MouseLeave += new EventHandler(hide_Tooltip);
                    this.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);

                    fillWithItems(dialog, hidePeriodicKNXcontrol, showChangeOfValue);

                    // For an inactive com object every child control is disabled, so the user
                    // cannot change any of its settings through them.
                    if (!this.comObj.isActive())
                    {
                        this.ForeColor = System.Drawing.Color.Gray;
                        foreach (Control control in this.Controls)
                        {
                            control.Enabled = false;
                        }
                    }
                    emphasize(isSelected);

                    this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

                    // maxDDWidth holds the largest height among the text-box and drop-down rows,
                    // and every such row is then given that height, so rows 23 and 26 high both
                    // become 26. Their positions stay as fillWithItems set them.
                    int maxDDWidth = 0;
                    foreach (Control c in this.Controls)
                    {
                        if (c is ComObjectDropDownUserControlContainer || c is ComObjectTextBoxUserControlContainer)
                            maxDDWidth = Math.Max(maxDDWidth, c.Height);
                    }
                    foreach (Control c in this.Controls)
                    {
                        if (c is ComObjectDropDownUserControlContainer || c is ComObjectTextBoxUserControlContainer)
                        {
                            c.Height = maxDDWidth;
                        }
                    }

                    this.AutoSize = true;
                }

                /// <summary>
                /// Shows the DPT text on the dialog's userControlsPanel at this box's location
                /// moved 15 right and 15 up, in that panel's coordinates; MouseLeave hides it
                /// again.
                /// </summary>
                public void show_Tooltip(Object sender, EventArgs e)
                {
                    toolTip1.Show(comObj.get_tooltip_Dpt(), this.dialog.userControlsPanel, this.Location.X + 15, this.Location.Y-15);
                }

                public void hide_Tooltip(Object sender, EventArgs e)
                {
                    toolTip1.Hide(this.dialog.userControlsPanel);
                }

                /// <summary>
                /// Teal title when selected, black otherwise; the constructor calls it after the
                /// inactive check.
                /// </summary>
                public void emphasize(bool emphasize)
                {
                    if (emphasize) this.ForeColor = Color.FromArgb(12, 132, 126);
                    else this.ForeColor = Color.Black;
                }
                
                /// <summary>
                /// Stacks, from (10,20), the long description if it is non-empty. Unless periodic
                /// controls are hidden, it then adds the change-of-value row (when requested) and
                /// the periodic action row. One row per user-control parameter comes last, and the
                /// first of them gets an extra 10-pixel gap.
                /// </summary>
                void fillWithItems(configuration dialog, bool hidePeriodicKNXcontrol, bool showChangeOfValue)
                {
                    this.Controls.Clear();

                    Control lastControl = new Control();
                    lastControl.Location = new Point(10, 20);
                    lastControl.Width = 0;
                    lastControl.Height = 0;

                    if (comObj.get_longDescription().Length > 0)
                    {
                        Point newPoint = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                        ComObjectLongDescription ccb1 = new ComObjectLongDescription(comObj, newPoint);
                        this.Controls.Add(ccb1);
                        lastControl = ccb1;
                    }

                    if (!hidePeriodicKNXcontrol)
                    {

                        if (showChangeOfValue)
                        {
                            Point newPoint = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                            ReportOnChangeOfValueContainer reportOnChangeOfValueContainer1 = new ReportOnChangeOfValueContainer(comObj, newPoint);
                            this.Controls.Add(reportOnChangeOfValueContainer1);
                            lastControl = reportOnChangeOfValueContainer1;
                        }

                        {
                            Point newPoint = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);
                            ComObjectKNXPeriodicActionContainer knxPeriodicActionContainer = new ComObjectKNXPeriodicActionContainer(comObj, newPoint);
                            this.Controls.Add(knxPeriodicActionContainer);
                            lastControl = knxPeriodicActionContainer;
                        }
                    }

                    bool firstIteration = true;
                    // Each parameter becomes a text-box row or a drop-down row depending on its
                    // runtime type, in the order of userControls_v2.
                    for(int i=0; i<comObj.userControls_v2.Length; i++)
                    {
                        Control newControl = null;
                        Point newPoint;
                        if (firstIteration)
                        {
                            firstIteration = false;
                            // A periodic action row at (10,20) with height 24 puts the first
                            // parameter row at Y 54; the next row goes directly under it.
                            newPoint = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height + 10);
                        }
                        else newPoint = new Point(lastControl.Location.X, lastControl.Location.Y + lastControl.Height);

                        if (comObj.userControls_v2[i] is SettingFunctionParameterUserControl_v2.DropDownUserControl_v2)
                        {
                            newControl = new ComObjectDropDownUserControlContainer(dialog, comObj, comObj.userControls_v2[i] as SettingFunctionParameterUserControl_v2.DropDownUserControl_v2, newPoint);
                        }
                        else if (comObj.userControls_v2[i] is SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2)
                        {
                            newControl = new ComObjectTextBoxUserControlContainer(dialog, comObj, comObj.userControls_v2[i] as SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2, newPoint);
                        }
                        
                        this.Controls.Add(newControl);
                        lastControl = newControl;
                    }
                }
                
                /// <summary>
                /// Italic black label for the com object's long description; the label is disabled,
                /// and WinForms draws disabled labels grayed.
                /// </summary>
                public class ComObjectLongDescription : Label
                {
                    public ComObjectLongDescription(ComObj_v2 comObj, Point location)
                    {
                        this.Text = comObj.get_longDescription();
                        this.AutoSize = true;
                        setFont();
                        this.Location = location;
                    }
                    void setFont()
                    {
                        this.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Italic);
                        this.ForeColor = Color.Black;
                        this.Enabled = false;
                    }
                }

                /// <summary>
                /// Panel with a caption and an interval combo box for the com object's periodic KNX
                /// action.
                /// </summary>
                public class ComObjectKNXPeriodicActionContainer : Panel
                {
                    public ComObj_v2 comObj;

                    public ComObjectKNXPeriodicActionContainer(ComObj_v2 comObj, Point location)
                    {
                        this.comObj = comObj;

                        fillWithItems();

                        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                        this.AutoSize = true;

                        setFont();

                        this.Location = location;
                    }
                    void setFont()
                    {
                        this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                        this.ForeColor = Color.Black;
                    }

                    /// <summary>
                    /// Caption at (0,0), combo box at its right edge, then the caption lowered 3
                    /// pixels while the combo box keeps Y 0.
                    /// </summary>
                    void fillWithItems()
                    {
                        this.Controls.Clear();

                        Point newPoint = new Point(0, 0);
                        ComObjectKNXPeriodicActionText t1 = new ComObjectKNXPeriodicActionText(comObj, newPoint);
                        this.Controls.Add(t1);

                        newPoint = new Point(t1.Location.X + t1.Width, t1.Location.Y);
                        ComObjectKNXPeriodicActionComboBox c1 = new ComObjectKNXPeriodicActionComboBox(comObj, newPoint);
                        this.Controls.Add(c1);

                        t1.Location = new Point(t1.Location.X, t1.Location.Y+3);
                    }

                    public class ComObjectKNXPeriodicActionText : Label
                    {
                        ComObj_v2 comObj;

                        /// <summary>
                        /// Caption chosen by channel direction: text92 when the channel runs from
                        /// KNX to EnOcean, text91 otherwise.
                        /// </summary>
                        public ComObjectKNXPeriodicActionText(ComObj_v2 comObj, Point location)
                        {
                            this.comObj = comObj;
                            this.AutoSize = true;
                            this.Location = location;
                            string text;
                            Chnl_v2 chnl = this.comObj.get_channel_v2();
                            if (chnl.directionKNXtoENO)
                            {
                                text = JaldeLor.Properties.Resources.text92;
                            }
                            else
                            {
                                text = JaldeLor.Properties.Resources.text91;
                            }
                            this.Text = text;
                        }
                    }

                    /// <summary>
                    /// Same pattern as the device interval combo box, with a longer list that adds
                    /// 10 s and 20 s, reading and writing the com object's periodic KNX action
                    /// reload value.
                    /// </summary>
                    public class ComObjectKNXPeriodicActionComboBox : ComboBox
                    {
                        ComObj_v2 comObj;

                        public ComObjectKNXPeriodicActionComboBox(ComObj_v2 comObj, Point location)
                        {
                            this.comObj = comObj;
                            this.Location = location;
                            this.DropDownStyle = ComboBoxStyle.DropDownList;
                            // Attached before the first fill, so any selection change made during
                            // update_from_target_val passes through the compare-and-write handler.
                            EventHandler ComboBoxKNXPeriodicActionHandler = new System.EventHandler(ComObjectKNXPeriodicActionComboBox_SelectedIndexChanged);
                            this.SelectedIndexChanged += ComboBoxKNXPeriodicActionHandler;
                            update_from_target_val();
                            set_autoWidth();
                        }
                        public void set_autoWidth()
                        {
                            int longestTextWidth = 0;
                            int currentTextWidth = 0;
                            foreach (object item in this.Items)
                            {
                                currentTextWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                                if (currentTextWidth > longestTextWidth)
                                {
                                    longestTextWidth = currentTextWidth;
                                }
                            }
                            this.AutoSize = false;
                            this.Width = longestTextWidth + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                        }
                        /// <summary>
                        /// Fixed list of 0 (text90), 10 s, 20 s, 30 s, 1, 2, 5, 10, 20, 30 and 40
                        /// min, stored in seconds; the stored value picks the entry, and a value
                        /// not in the list, such as 90, falls back to index 0.
                        /// </summary>
                        public void update_from_target_val()
                        {
                            this.Items.Clear();
                            int i = 0;
                            this.Items.Insert(i++, new ListItem(0, JaldeLor.Properties.Resources.text90));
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

                            int reloadVal = comObj.get_periodicKNXaction_reloadVal_inSeconds();

                            ListItem searchedListItem = null;
                            foreach (ListItem listItem_iterator in this.Items)
                            {
                                if (listItem_iterator.value == reloadVal)
                                {
                                    searchedListItem = listItem_iterator;
                                }
                            }
                            if (searchedListItem != null) this.SelectedItem = searchedListItem;
                            else this.SelectedIndex = 0;
                        }

                        /// <summary>
                        /// Writes only when the selection differs from the stored value, then
                        /// rebuilds the list from the com object so the shown entry reflects what
                        /// was stored.
                        /// </summary>
                        void ComObjectKNXPeriodicActionComboBox_SelectedIndexChanged(object sender, EventArgs e)
                        {
                            int reloadVal_targetState = comObj.get_periodicKNXaction_reloadVal_inSeconds();
                            ListItem selectedElement = (ListItem)this.SelectedItem;
                            int reloadVal_selectedState = selectedElement.value;
                            if (reloadVal_targetState != reloadVal_selectedState)
                            {
                                comObj.set_periodicKNXaction_reloadVal_inSeconds(reloadVal_selectedState);

                                update_from_target_val();
                            }
                        }

                        /// <summary>
                        /// Seconds value plus display text; ToString supplies the text that the
                        /// combo box shows and set_autoWidth measures.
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
                                return this.text;
                            }
                        }
                    }
                }

                /// <summary>
                /// Panel wrapping the change-of-value check box at (0,0), sized to it by AutoSize.
                /// </summary>
                public class ReportOnChangeOfValueContainer : Panel
                {
                    public ComObj_v2 comObj;

                    public ReportOnChangeOfValueContainer(ComObj_v2 comObj, Point location)
                    {
                        this.comObj = comObj;

                        fillWithItems();

                        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                        this.AutoSize = true;

                        setFont();

                        this.Location = location;
                    }
                    void setFont()
                    {
                        this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                        this.ForeColor = Color.Black;
                    }

                    void fillWithItems()
                    {
                        this.Controls.Clear();

                        Point newPoint = new Point(0, 0);
                        ReportOnChangeOfValueCheckBox r1 = new ReportOnChangeOfValueCheckBox(comObj, newPoint);
                        this.Controls.Add(r1);
                    }
                }

                /// <summary>
                /// Check box bound to the com object's report-only-on-change setting. Checked is
                /// read through get_reportOnlyIfEnoceanValueHasChanged before the handler is
                /// attached, so the initial load does not write back.
                /// </summary>
                public class ReportOnChangeOfValueCheckBox : CheckBox
                {
                    public ComObj_v2 comObj;

                    public ReportOnChangeOfValueCheckBox(ComObj_v2 comObj, Point location)
                    {
                        this.comObj = comObj;
                        this.Text = JaldeLor.Properties.Resources.changeOfValue;
                        this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                        this.AutoSize = true;
                        this.Location = location;
                        this.Checked = comObj.get_reportOnlyIfEnoceanValueHasChanged();
                        EventHandler DeviceDataIntegrityCheckBox_EventHandler = new System.EventHandler(DeviceDataIntegrityCheckBox_CheckedChanged);
                        this.CheckedChanged += DeviceDataIntegrityCheckBox_EventHandler;
                    }
                    public string get_toolTipText()
                    {
                        return JaldeLor.Properties.Resources.changeOfValue;
                    }
                    /// <summary>
                    /// Checked calls the setter with true and Unchecked with false; Indeterminate
                    /// does nothing.
                    /// </summary>
                    void DeviceDataIntegrityCheckBox_CheckedChanged(object sender, EventArgs e)
                    {
                        if (sender is ReportOnChangeOfValueCheckBox)
                        {
                            var checkBox = (ReportOnChangeOfValueCheckBox)sender as ReportOnChangeOfValueCheckBox;

                            if (checkBox.CheckState.Equals(CheckState.Checked))
                            {
                                checkBox.comObj.set_reportOnlyIfEnoceanValueHasChanged(true);
                            }
                            else if (checkBox.CheckState.Equals(CheckState.Unchecked))
                            {
                                checkBox.comObj.set_reportOnlyIfEnoceanValueHasChanged(false);
                            }
                        }
                    }
                }

                /// <summary>
                /// Row for a numeric parameter: a caption, a narrow text box holding the current
                /// high-level value, and a disabled label showing the allowed range.
                /// </summary>
                public class ComObjectTextBoxUserControlContainer : Panel
                {
                    public configuration dialog;
                    public ComObj_v2 comObj;
                    public SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2;

                    public ComObjectTextBoxUserControlContainer(configuration dialog, ComObj_v2 comObj, SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2, Point location)
                    {
                        this.dialog = dialog;
                        this.comObj = comObj;
                        this.uc_v2 = uc_v2;

                        fillWithItems();

                        this.AutoSize = true;
                        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

                        setFont();

                        this.Location = location;
                    }
                    void setFont()
                    {
                        this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                        this.ForeColor = Color.Black;
                    }

                    /// <summary>
                    /// Each control starts at the previous one's right edge on the same row;
                    /// afterwards both labels are lowered 3 pixels while the text box stays at Y 0.
                    /// </summary>
                    void fillWithItems()
                    {
                        this.Controls.Clear();

                        Control lastControl;

                        Point newPoint = new Point(0, 0);
                        ComObjectTextBoxUserControlText t1 = new ComObjectTextBoxUserControlText(comObj, uc_v2, newPoint);
                        this.Controls.Add(t1);
                        lastControl = t1;

                        newPoint = new Point(lastControl.Location.X + lastControl.Width, lastControl.Location.Y);
                        ComObjectTextBoxUserControlTextBox tb1 = new ComObjectTextBoxUserControlTextBox(dialog, comObj, uc_v2, newPoint);
                        this.Controls.Add(tb1);
                        lastControl = tb1;

                        newPoint = new Point(lastControl.Location.X + lastControl.Width, lastControl.Location.Y);
                        ComObjectTextBoxUserControlTextAux t2 = new ComObjectTextBoxUserControlTextAux(comObj, uc_v2, newPoint);
                        this.Controls.Add(t2);
                        lastControl = t2;

                        t1.Location = new Point(t1.Location.X, t1.Location.Y+3);
                        t2.Location = new Point(t2.Location.X, t2.Location.Y + 3);
                    }

                    public class ComObjectTextBoxUserControlText : Label
                    {
                        ComObj_v2 comObj;

                        public ComObjectTextBoxUserControlText(ComObj_v2 comObj, SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2, Point location)
                        {
                            this.comObj = comObj;
                            this.AutoSize = true;
                            this.Location = location;
                            this.Text = uc_v2.get_text(Constants.lang);
                        }
                    }

                    public class ComObjectTextBoxUserControlTextBox : TextBox
                    {
                        public configuration dialog;
                        ComObj_v2 comObj;
                        SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2;

                        /// <summary>
                        /// Text box of at most 60 by 60 pixels with centered text, initialized from
                        /// the parameter's current high-level value. Input is filtered per key, and
                        /// the value is checked and stored on Enter and when focus leaves.
                        /// </summary>
                        public ComObjectTextBoxUserControlTextBox(configuration dialog, ComObj_v2 comObj, SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2, Point location)
                        {
                            this.dialog = dialog;
                            this.comObj = comObj;
                            this.uc_v2 = uc_v2;
                            this.MaximumSize = new System.Drawing.Size(60, 60);
                            this.AutoSize = true;
                            this.SetAutoSizeMode(System.Windows.Forms.AutoSizeMode.GrowAndShrink);
                            this.Location = location;
                            this.TextAlign = HorizontalAlignment.Center;
                            this.Text = ""+uc_v2.get_target_highLevelVal();
                            System.Windows.Forms.KeyPressEventHandler eventHandler_textBox_keyPressHandler = new System.Windows.Forms.KeyPressEventHandler(this.ComObjectTextBoxUserControlTextBox_KeyPress);
                            this.KeyPress += eventHandler_textBox_keyPressHandler;
                            EventHandler EventHandler_ComObjectTextBoxUserControlTextBox = new System.EventHandler(ComObjectTextBoxUserControlTextBox_Leave);
                            this.Leave += EventHandler_ComObjectTextBoxUserControlTextBox;
                        }

                        void ComObjectTextBoxUserControlTextBox_Leave(object sender, EventArgs e)
                        {
                            ComObjectTextBoxUserControlTextBox_checkText((ComObjectTextBoxUserControlTextBox)sender);
                        }

                        void ComObjectTextBoxUserControlTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
                        {
                            // Lets through control characters, digits, '.' and '-', and drops
                            // everything else such as letters or ','. Enter is a control
                            // character, so it passes the filter and triggers the check. Text
                            // pasted through the context menu does not pass through KeyPress, so
                            // the check may receive any text.
                            if (!(Char.IsControl(e.KeyChar) || Char.IsDigit(e.KeyChar) || e.KeyChar == '.' || e.KeyChar == '-'))
                                e.Handled = true;
                            else if (e.KeyChar.Equals('\r'))
                                ComObjectTextBoxUserControlTextBox_checkText((ComObjectTextBoxUserControlTextBox)sender);
                        }
                        /// <summary>
                        /// Parses the text. When it is a number whose int truncation differs from
                        /// the stored high-level value, it stores the parsed number and refreshes
                        /// the com object's tree node and panels. In every case the box is then
                        /// rewritten from the model, so unparsable input such as "-" or "1.2.3"
                        /// reverts to the stored value.
                        /// </summary>
                        private void ComObjectTextBoxUserControlTextBox_checkText(ComObjectTextBoxUserControlTextBox textBox1)
                        {
                            double num;
                            // TryParse uses the invariant culture, so '.' is always the decimal
                            // separator, matching the key filter.
                            bool isNum = double.TryParse(textBox1.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out num);
                            if (isNum)
                            {
                                // The comparison uses the parsed number cast to int, which
                                // truncates toward zero: with 12 stored, entering 12.7 compares 12
                                // with 12, stores nothing, and the box shows 12 again.
                                if (!textBox1.uc_v2.get_target_highLevelVal().Equals((int)num))
                                {
                                    // Passes the target's bitOffset_along_functionPars and the
                                    // full parsed value, not its truncation; the refresh
                                    // afterwards selects the com object's node so that the dialog
                                    // rebuilds its panels.
                                    uc_v2.set_target_val(textBox1.comObj, textBox1.uc_v2.target_v2.bitOffset_along_functionPars, num);

                                    /////update the device image in tree view
                                    TreeNode node = dialog.get_relatedTreeNode(comObj);
                                    if (node != null)
                                    {
                                        dialog.treeView1.SelectedNode = node;
                                        dialog.update_controlsPanels(node, true, true);
                                    }
                                }
                            }
                            // Runs on both paths, so after every check the box shows the value the
                            // model now reports.
                            textBox1.Text = "" + textBox1.uc_v2.get_target_highLevelVal();
                        }
                    }

                    public class ComObjectTextBoxUserControlTextAux : Label
                    {
                        ComObj_v2 comObj;

                        /// <summary>
                        /// Disabled label showing the allowed range from the parameter's minimum
                        /// and maximum high-level values, e.g. "[0..100]" for 0 and 100.
                        /// </summary>
                        public ComObjectTextBoxUserControlTextAux(ComObj_v2 comObj, SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 uc_v2, Point location)
                        {
                            this.comObj = comObj;
                            this.AutoSize = true;
                            this.Location = location;
                            this.Enabled = false;
                            this.Text = "[" + uc_v2.get_target_min_highLevelVal() + ".." + uc_v2.get_target_max_highLevelVal() + "]";
                        }
                    }
                }

                /// <summary>
                /// Row for an enumerated parameter: a caption and a drop-down of the parameter's
                /// items.
                /// </summary>
                public class ComObjectDropDownUserControlContainer : Panel
                {
                    public configuration dialog;
                    public ComObj_v2 comObj;
                    public SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2;

                    public ComObjectDropDownUserControlContainer(configuration dialog, ComObj_v2 comObj, SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2, Point location)
                    {
                        this.dialog = dialog;
                        this.comObj = comObj;
                        this.uc_v2 = uc_v2;

                        fillWithItems();
                        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                        this.AutoSize = true;

                        setFont();

                        this.Location = location;
                    }
                    void setFont()
                    {
                        this.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                        this.ForeColor = Color.Black;
                    }

                    /// <summary>
                    /// Caption at (0,0), drop-down at its right edge, then the caption lowered 3
                    /// pixels while the drop-down keeps Y 0.
                    /// </summary>
                    void fillWithItems()
                    {
                        this.Controls.Clear();
                        
                        Control lastControl;

                        Point newPoint = new Point(0, 0);
                        ComObjectDropDownUserControlText t1 = new ComObjectDropDownUserControlText(comObj, uc_v2, newPoint);
                        this.Controls.Add(t1);
                        lastControl = t1;

                        newPoint = new Point(lastControl.Location.X + lastControl.Width, lastControl.Location.Y);
                        ComObjectDropDownUserControlDropDown dd1 = new ComObjectDropDownUserControlDropDown(dialog, comObj, uc_v2, newPoint);
                        this.Controls.Add(dd1);
                        lastControl = dd1;

                        t1.Location = new Point(t1.Location.X, t1.Location.Y+3);
                    }

                    
                    public class ComObjectDropDownUserControlText : Label
                    {
                        ComObj_v2 comObj;

                        public ComObjectDropDownUserControlText(ComObj_v2 comObj, SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2, Point location)
                        {
                            this.comObj = comObj;
                            this.AutoSize = true;
                            this.Location = location;
                            this.Text = uc_v2.get_text(Constants.lang);
                        }
                    }

                    /// <summary>
                    /// Drop-down whose index i shows items_v2[i] in the current language, so list
                    /// indexes and items_v2 positions correspond one to one; the selection is
                    /// matched against the target's low-level value.
                    /// </summary>
                    public class ComObjectDropDownUserControlDropDown : ComboBox
                    {
                        public configuration dialog;
                        ComObj_v2 comObj;
                        SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2;

                        public ComObjectDropDownUserControlDropDown(configuration dialog, ComObj_v2 comObj, SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 uc_v2, Point location)
                        {
                            this.dialog = dialog;
                            this.comObj = comObj;
                            this.uc_v2 = uc_v2;
                            this.Location = location;
                            this.DropDownStyle = ComboBoxStyle.DropDownList;
                            // Attached before the first update_from_target_val, so a selection
                            // change raised during that fill runs the same compare-and-write
                            // handler as a user choice.
                            EventHandler ComObjectDropDownUserControl_EventHandler = new System.EventHandler(ComObjectDropDownUserControlTextBox_SelectedIndexChanged);
                            this.SelectedIndexChanged += ComObjectDropDownUserControl_EventHandler;
                            update_from_target_val();
                            set_autoWidth();
                        }
                        public void set_autoWidth()
                        {
                            int longestTextWidth = 0;
                            int currentTextWidth = 0;
                            foreach (object item in this.Items)
                            {
                                currentTextWidth = TextRenderer.MeasureText(item.ToString().Trim(), this.Font).Width;
                                if (currentTextWidth > longestTextWidth)
                                {
                                    longestTextWidth = currentTextWidth;
                                }
                            }
                            this.AutoSize = false;
                            this.Width = longestTextWidth + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                        }
                        /// <summary>
                        /// Reads the stored low-level value before clearing the list, rebuilds the
                        /// items and selects the first item whose value matches it.
                        /// </summary>
                        public void update_from_target_val()
                        {
                            int target_lowLevelVal = uc_v2.get_target_lowLevelVal();
                            
                            this.Items.Clear();
                            int i = 0;
                            for (i = 0; i < uc_v2.items_v2.Length; i++) this.Items.Insert(i, uc_v2.items_v2[i].get_text(Constants.lang));
                            int selectedIndex = find_index_in_list(target_lowLevelVal);
                            if (selectedIndex != -1) this.SelectedIndex = selectedIndex;
                            else
                            {
                                //select a fake element (to avoid unknown value)
                                this.SelectedIndex = 0;
                            }
                        }

                        /// <summary>
                        /// Returns the first index whose item value equals the given value under
                        /// compare_lowLevelVals with the parameter's lowDataSizeInBits, or -1 when
                        /// none matches.
                        /// </summary>
                        int find_index_in_list(int lowLevelVal)
                        {
                            for (int i = 0; i < uc_v2.items_v2.Length; i++)
                            {
                                if (SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.compare_lowLevelVals(lowLevelVal, uc_v2.items_v2[i].value, uc_v2.lowDataSizeInBits)) return i;
                            }
                            return -1;
                        }

                        /// <summary>
                        /// Compares the chosen item's value with the stored one using the same
                        /// bit-size rule. When they differ, it passes the selected index and the
                        /// target's bit offset to set_target_val, rebuilds the list from the model
                        /// and refreshes the com object's tree node and panels.
                        /// </summary>
                        void ComObjectDropDownUserControlTextBox_SelectedIndexChanged(object sender, EventArgs e)
                        {
                            int target_lowLevelVal = uc_v2.get_target_lowLevelVal();
                            int enteredVal = uc_v2.items_v2[this.SelectedIndex].value;
                            if (!SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.compare_lowLevelVals(target_lowLevelVal, enteredVal, uc_v2.lowDataSizeInBits))
                            {
                                uc_v2.set_target_val(uc_v2.co_v2, uc_v2.target_v2.bitOffset_along_functionPars, this.SelectedIndex);

                                update_from_target_val();

                                /////update the device image in tree view
                                TreeNode node = dialog.get_relatedTreeNode(comObj);
                                if (node != null)
                                {
                                    dialog.treeView1.SelectedNode = node;
                                    dialog.update_controlsPanels(node, true, true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
