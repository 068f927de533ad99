/*
 * Builds a dialog for viewing and editing the default transmit data of a device's channels, with
 * one tab for each EEP that has a transmit channel. Each tab holds a FieldsDataContainer panel
 * that lists the channel's fields. Each field gets a label, a numeric text box and a range hint.
 * The text boxes read and write the field's bits directly in the channel's four-byte TXchannelData
 * array. A restore button copies the default bytes back into that array and refreshes every text
 * box. Closing the form first moves focus so that the Leave handler commits any value still being
 * typed.
 */
using EIBA.Hawk.Utils;
using JaldeLor.Model;
using JaldeLor.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeLor.Dialogs
{
    /// <summary>
    /// Modal-style form whose tabs are rebuilt from device.listOfEEPs_v2 each time it loads.
    /// </summary>
    public class TxChannelDefaultData : Form
    {
        /// <summary>
        /// Source of the EEP list read in the Load handler; the form edits the channel data objects
        /// it holds rather than copies.
        /// </summary>
        private SettingDevice_v2 device;

        #region windows form designer
        /// <summary>
        /// Designer container, released in Dispose only when it was created.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// InitializeComponent must run before the icon is set and before Load fires, since it
        /// creates tabControl1 and wires the Load and FormClosing handlers.
        /// </summary>
        public TxChannelDefaultData(SettingDevice_v2 device)
        {
            this.device = device;

            InitializeComponent();

            Icon = Constants.GetFormIco();
        }
        #endregion

        #region form events
        /// <summary>
        /// Creates one tab for each EEP whose txChannel_v2 is not null and skips the others. Each
        /// tab is titled with the two-digit hex rorg, func and type, for example rorg 0xA5, func 2,
        /// type 5 gives "{A5-02-05}".
        /// </summary>
        private void TxChannelDefaultData_Load(object sender, EventArgs e)
        {
            Text = Resources.ResourceManager.GetString("initialData");

            // Removes the two placeholder pages added by InitializeComponent, so only generated
            // tabs remain.
            tabControl1.TabPages.Clear();

            foreach (SettingEEP_v2 item in device.listOfEEPs_v2.Values)
            {
                if (item.txChannel_v2 != null)
                {
                    TabPage tabPage = new TabPage();
                    tabPage.AutoScroll = true;
                    string rorgHex = "";
                    string funcHex = "";
                    string typeHex = "";
                    // If a format call throws, the parts not yet formatted stay empty (for example
                    // "{A5--}") and the tab is still added.
                    try
                    {
                        rorgHex = string.Format("{0:X}", item.rorg);
                        // Pads single hex digits to two characters, so 2 becomes "02".
                        if (rorgHex.Length < 2) rorgHex = "0" + rorgHex;
                        funcHex = string.Format("{0:X}", item.func);
                        if (funcHex.Length < 2) funcHex = "0" + funcHex;
                        typeHex = string.Format("{0:X}", item.type);
                        if (typeHex.Length < 2) typeHex = "0" + typeHex;
                    }
                    catch (Exception) { }
                    tabPage.Text += "{" + rorgHex + "-" + funcHex + "-" + typeHex + "}";
                    // The panel keeps a reference to the channel itself, so edits made in it
                    // change the device's data in place.
                    FieldsDataContainer fieldsDataContainer = new FieldsDataContainer(item.txChannel_v2);
                    tabPage.Controls.Add(fieldsDataContainer);
                    tabControl1.TabPages.Add(tabPage);
                }
            }
        }

        /// <summary>
        /// Focusing a control raises Leave on the text box being edited, which parses and stores
        /// its text before the form closes.
        /// </summary>
        private void TxChannelDefaultData_FormClosing(object sender, FormClosingEventArgs e)
        {
            //se fuerza el perder el foco de todos los campos de entrada de esta ventana (dispara el evento "leave"), para q si el 
            //usuario teclea algo en un campo edit y luego cierra la ventana sin cambiar de campo no de problemas
            foreach (Control item in this.Controls)
            {
                // Only the first top-level control is focused; the break ends the loop after one
                // pass.
                item.Focus();
                break;
            }
        }
        #endregion

        /// <summary>
        /// Standard designer disposal: the components container first, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-generated layout; texts, sizes and positions come from the form's resource file
        /// through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TxChannelDefaultData));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // TxChannelDefaultData
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TxChannelDefaultData";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TxChannelDefaultData_FormClosing);
            this.Load += new System.EventHandler(this.TxChannelDefaultData_Load);
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The only control the Load handler fills at runtime.
        /// </summary>
        private System.Windows.Forms.TabControl tabControl1;
        /// <summary>
        /// Placeholder page that exists only until the Load handler clears the tab control.
        /// </summary>
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;

        /// <summary>
        /// Auto-sizing, scrollable panel that lays out one row for each editable field of a
        /// transmit channel. Below the rows it adds a restore button, a title and a link label.
        /// </summary>
        public class FieldsDataContainer : Panel
        {
            /// <summary>
            /// Channel whose field list, current data, default data and communication objects drive
            /// the layout and the edits.
            /// </summary>
            private SettingChannel_v2 txChannel;
            #region windows form designer
            /// <summary>
            /// Builds all child controls at construction, so the panel is complete before it is
            /// added to its tab page.
            /// </summary>
            public FieldsDataContainer(SettingChannel_v2 txChannel)
            {
                this.txChannel = txChannel;

                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
                AutoScroll = true;

                fillWithItems();
            }
            #endregion

            /// <summary>
            /// Rebuilds every child control. Rows are first stacked top to bottom, with each label
            /// placed 5 pixels below the previous one. A second pass then lines every text box up
            /// on a common vertical axis.
            /// </summary>
            public void fillWithItems()
            {
                Controls.Clear();

                // Zero-sized placeholder at (0, 5), so the first row lands at y = 5 + 0 + 5 = 10
                // without a special case.
                Control lastLabel = new Control();
                Control lastTextBox = new Control();

                lastLabel.Location = new Point(0, 5);
                lastLabel.Width = 0;
                lastLabel.Height = 0;
                lastTextBox.Location = new Point(0, 5);
                lastTextBox.Width = 0;
                lastTextBox.Height = 0;

                // A null or empty field list shows only a disabled explanatory message, with "{#}"
                // in the resource text turned into a line break. It then returns, so no restore
                // button or link is created.
                if ((txChannel.listOfFields_v2 == null) || (txChannel.listOfFields_v2.Count == 0))
                {
                    Label noFieldsLabel = new Label();
                    noFieldsLabel.AutoSize = true;
                    noFieldsLabel.Text = Resources.ResourceManager.GetString("listOfFields");
                    noFieldsLabel.Text += Resources.ResourceManager.GetString("listOfFields2").Replace("{#}", "\n");
                    noFieldsLabel.Enabled = false;
                    noFieldsLabel.Location = new Point(30, 30);
                    Controls.Add(noFieldsLabel);
                    return;
                }

                foreach (SettingEEPField_v2 eepField in txChannel.listOfFields_v2.Values)
                {
                    // Fields named "LRN Bit" or "LRN bit" in any translation get no row and cannot
                    // be edited here.
                    if ((eepField.get_name_MLT().isTextOfAnyTranslation("LRN Bit") == false) &&
                        (eepField.get_name_MLT().isTextOfAnyTranslation("LRN bit") == false))
                    {
                        bool isNotControlledByAnyComObject = isUsedByAnyComObject(eepField) == false;
                        Point dataTextLocation = new Point(lastLabel.Location.X, lastLabel.Location.Y + lastLabel.Height + 5);
                        FieldDataText fieldDataText = new FieldDataText(eepField, dataTextLocation, isNotControlledByAnyComObject);
                        Controls.Add(fieldDataText);
                        // lastLabel refers to the same label object, so the 3-pixel nudge applied
                        // below also moves the point from which the next row is measured.
                        lastLabel = fieldDataText;

                        // The text box starts where the label ends. This x is only provisional,
                        // because the realignment pass moves it.
                        Point dataTextBoxLocation = new Point(lastLabel.Location.X + lastLabel.Width, lastLabel.Location.Y);
                        FieldDataTextBox fieldDataTextBox = new FieldDataTextBox(txChannel, eepField, txChannel.TXchannelData, txChannel.defaultTXchannelData, dataTextBoxLocation);
                        Controls.Add(fieldDataTextBox);
                        lastTextBox = fieldDataTextBox;

                        Point dataAuxLocation = new Point(lastTextBox.Location.X + fieldDataTextBox.Width, lastTextBox.Location.Y);
                        FieldDataTextAux dataAux = new FieldDataTextAux(eepField, dataAuxLocation);
                        Controls.Add(dataAux);

                        // Labels and range hints are moved down 3 pixels after placement, so their
                        // text sits level with the text inside the taller text box.
                        fieldDataText.Location = new Point(fieldDataText.Location.X, fieldDataText.Location.Y + 3);
                        dataAux.Location = new Point(dataAux.Location.X, dataAux.Location.Y + 3);
                    }
                }

                // Placed 10 pixels below the last text box. If every field was skipped as an LRN
                // bit, lastTextBox is still the placeholder, so y = 5 + 0 + 10 = 15.
                Point restoreBtnPosition = new Point(lastTextBox.Location.X + lastTextBox.Width, lastTextBox.Location.Y + lastTextBox.Height + 10);
                RestoreButton restoreButton = new RestoreButton(txChannel.TXchannelData, txChannel.defaultTXchannelData, this, restoreBtnPosition);
                Controls.Add(restoreButton);

                Label title = new Label();
                title.AutoSize = false;
                // Title and link are a fixed 352 pixels wide, centered text, at x = 0, and are not
                // moved by the realignment pass.
                title.Width = 352;
                title.TextAlign = ContentAlignment.MiddleCenter;
                title.Text = Resources.ResourceManager.GetString("dataFieldControlled");
                Point titlePosition = new Point(0, restoreButton.Location.Y + restoreButton.Height + 5);
                title.Location = titlePosition;
                Controls.Add(title);

                LinkLabel eeplinkLabel = new LinkLabel();
                eeplinkLabel.Name = "eeplinkLabel";
                eeplinkLabel.Text = Resources.ResourceManager.GetString("downEsp");
                eeplinkLabel.TextAlign = ContentAlignment.MiddleCenter;
                eeplinkLabel.AutoSize = false;
                eeplinkLabel.Width = 352;
                eeplinkLabel.TabStop = true;
                Point linkPosition = new Point(0, title.Location.Y + title.Height + 5);
                eeplinkLabel.Location = linkPosition;
                eeplinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(eeplinkLabel_LinkClicked);
                Controls.Add(eeplinkLabel);

                #region Realineo los campos de texto para q vayan alineados a partir de un eje (el eje del campo de texto q mas a la derecha esta)

                // Finds the largest text box x, using at least 200, as the common axis. For
                // example, with text boxes at x = 150 and x = 230 the axis is 230.
                FieldDataTextBox rightestFieldDataTextBox = null;
                int rightestDataTextBoxX = 200;
                foreach (Control item in Controls)
                {
                    if (item is FieldDataTextBox)
                    {
                        if (rightestFieldDataTextBox == null) rightestFieldDataTextBox = (FieldDataTextBox)item;
                        else
                        {
                            if (rightestFieldDataTextBox.Location.X < item.Location.X) rightestFieldDataTextBox = (FieldDataTextBox)item;
                        }
                    }
                }
                if (rightestFieldDataTextBox != null)
                {
                    if (rightestFieldDataTextBox.Location.X > rightestDataTextBoxX) rightestDataTextBoxX = rightestFieldDataTextBox.Location.X;
                }

                // Labels end at the axis (x = axis minus width), text boxes start on it, and range
                // hints start 60 pixels right of it, matching the 60-pixel text box width. The
                // restore button is centered on x = 180.
                foreach (Control item in Controls)
                {
                    Point location = new Point(0, 0);
                    if (item is FieldDataText)
                    {
                        location.Y = item.Location.Y;
                        location.X = rightestDataTextBoxX - item.Width;
                        item.Location = location;
                    }
                    else if (item is FieldDataTextBox)
                    {
                        location.Y = item.Location.Y;
                        location.X = rightestDataTextBoxX;
                        item.Location = location;
                    }
                    else if (item is FieldDataTextAux)
                    {
                        location.Y = item.Location.Y;
                        location.X = rightestDataTextBoxX + 60;
                        item.Location = location;
                    }
                    else if (item is RestoreButton)
                    {
                        location.Y = item.Location.Y;
                        location.X = 180 - (item.Width / 2);
                        item.Location = location;
                    }
                }

                #endregion                
            }

            /// <summary>
            /// Opens the URL stored in the channel's settings with the shell's default handler.
            /// </summary>
            void eeplinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
            {
                Process.Start(txChannel.settings.eepURL);
            }

            /// <summary>
            /// Returns true when an active communication object's conversion points at a field with
            /// the same index. The first match ends the search, and an empty object list gives
            /// false.
            /// </summary>
            public bool isUsedByAnyComObject(SettingEEPField_v2 eepField)
            {
                bool isUsed = false;
                foreach (SettingComObj_v2 comObj in txChannel.listOf_comObjs_v2.Values)
                {
                    if (comObj.isActive())
                    {
                        SettingConversion conversion = comObj.get_conversion();
                        if (conversion.eepField.index == eepField.index)
                        {
                            isUsed = true;
                            break;
                        }
                    }
                }
                return isUsed;
            }

            /// <summary>
            /// Refreshes only the text boxes. Labels and range hints do not depend on the data
            /// bytes.
            /// </summary>
            public void updateItems()
            {
                foreach (Control item in Controls)
                {
                    if (item is FieldDataTextBox)
                    {
                        FieldDataTextBox fieldDataTextBox = (FieldDataTextBox)item;
                        fieldDataTextBox.updateText();
                    }
                }
            }

            /// <summary>
            /// Row label showing the field name in the current language. "(*)" is appended when no
            /// active communication object uses the field.
            /// </summary>
            public class FieldDataText : Label
            {
                private SettingEEPField_v2 eepField = null;

                public FieldDataText(SettingEEPField_v2 eepField, Point location, bool isNotControlledByAnyComObject)
                {
                    this.eepField = eepField;
                    AutoSize = true;
                    Location = location;
                    string text = "";
                    if (isNotControlledByAnyComObject) text = "(*)";
                    Text = eepField.get_name(Constants.lang) + text + ":";
                }
            }

            /// <summary>
            /// Numeric editor for one field's bits inside the channel's shared four-byte data
            /// array. Input is filtered on key press and committed on Enter or when the box loses
            /// focus.
            /// </summary>
            public class FieldDataTextBox : TextBox
            {
                private SettingChannel_v2 txChannel;
                private SettingEEPField_v2 eepField;
                private SettingTXchannelData currTxChannelData;
                private SettingTXchannelData defaultTxChannelData;

                public FieldDataTextBox(SettingChannel_v2 txChannel, SettingEEPField_v2 eepField, SettingTXchannelData currTxChannelData, SettingTXchannelData defaultTxChannelData, Point location)
                {
                    this.txChannel = txChannel;
                    this.eepField = eepField;
                    this.currTxChannelData = currTxChannelData;
                    this.defaultTxChannelData = defaultTxChannelData;
                    AutoSize = false;
                    // Fixed width of 60, which the container's realignment relies on when placing
                    // the range hint 60 pixels to the right.
                    Width = 60;
                    Location = location;
                    TextAlign = HorizontalAlignment.Center;
                    updateText();

                    KeyPress += new KeyPressEventHandler(FieldDataTextBox_KeyPress);
                    Leave += new EventHandler(FieldDataTextBox_Leave);
                }

                /// <summary>
                /// Shows the value decoded from the current bytes, which also discards any invalid
                /// text left in the box.
                /// </summary>
                public void updateText()
                {
                    Text = "" + getTargetVal();
                }

                /// <summary>
                /// Joins data[0]..data[3] into one 32-bit word, with data[0] as the most
                /// significant byte. The loop indexes data[3 - i], so data must hold four bytes.
                /// The field is then shifted down to bit 0 and masked to its size. For example,
                /// with bytes AB CD 00 00, offset 4 and size 4, the word AB CD 00 00 is shifted
                /// right by 24 to 0xAB and masked to 0x0B, giving 11.
                /// </summary>
                public Int32 getTargetVal()
                {
                    int bitsToShift = 0;
                    // For 1BS and RPS telegrams, 24 is added to the offset, so the field is read
                    // from the last byte, data[3]. For example, offset 0 and size 8 give a shift
                    // of 0, which is the whole byte.
                    if ((txChannel.eep.rorg == Constants.ONE_BS) || (txChannel.eep.rorg == Constants.RPS)) bitsToShift = 24;
                    uint allBits = 0;
                    for (int i = 0; i < currTxChannelData.data.Length; i++)
                    {
                        allBits += (UInt32)currTxChannelData.data[3 - i] << (8 * (3 - i));
                    }
                    allBits = allBits >> (32 - (eepField.offset + bitsToShift) - eepField.size); //corre los bits para que queden entre las posiciones 0..n
                    //primero pone en 0 todos los bits de la izqda (allBits), lo q m interesa
                    uint mask1 = UInt32.MaxValue & (UInt32.MaxValue << (int)eepField.size);
                    //invierte todos los bits (los q m interesan pasan a ser 1) 
                    uint mask2 = UInt32.MaxValue - mask1;
                    allBits = allBits & mask2;

                    return (Int32)allBits;
                }

                /// <summary>
                /// Rewrites only the field's bits and leaves every other field in the four bytes
                /// unchanged. The value is clamped to 0..2^size-1, so 20 in a 4-bit field stores 15
                /// and a negative value stores 0.
                /// </summary>
                public void setTargetVal(Int32 val)
                {
                    int bitsToShift = 0;
                    if ((txChannel.eep.rorg == Constants.ONE_BS) || (txChannel.eep.rorg == Constants.RPS)) bitsToShift = 24;
                    //primero pone en 0 (cero a la izqda) los bits a añadir
                    uint allBitsInverted = UInt32.MaxValue & (UInt32.MaxValue << (int)eepField.size);
                    // Holds size ones at the bottom of the word, for example 0x0000000F for size
                    // 4. This is both the clamp maximum and, shifted up, the field mask.
                    uint leftBits = UInt32.MaxValue - allBitsInverted; //y luego los invierto para q queden a 0 a la dcha
                    uint mask1 = leftBits << (int)(32 - (eepField.offset + bitsToShift) - eepField.size); //lo desplazo a la izqda y rellena con "0's" por la dcha
                                                                                             //por ultimo lo vuelvo a invertir para que queden a "1" los bits de los "otros" campos
                    uint mask2 = UInt32.MaxValue - mask1;

                    // Uses the same byte order as getTargetVal, so a value written here reads back
                    // unchanged.
                    uint allBits = 0;
                    for (int i = 0; i < currTxChannelData.data.Length; i++)
                    {
                        allBits += (UInt32)currTxChannelData.data[3 - i] << (8 * (3 - i));
                    }

                    //primero pone en 0 todos los bits de donde se añadira el nuevo valor (allBits)
                    allBits = allBits & mask2;

                    uint maximum = leftBits;
                    uint actualTargetBits;
                    if (val < 0) actualTargetBits = 0;
                    else if (val > maximum) actualTargetBits = maximum;
                    else actualTargetBits = (uint)val;

                    //y luego lo desplazo a la posicion q corresponda (en los bits parciales resultantes va a faltar 
                    //siempre '1' en la parte izqda correspondiente al byte 0, pero da igual porque pq los voy a enmascarar)
                    uint actualTargetInputBits = actualTargetBits << (int)(32 - (eepField.offset + bitsToShift) - eepField.size);
                    actualTargetInputBits = actualTargetInputBits & mask1; //nos aseguramos q todos los demas bits los dejamos a "0"

                    // Adding works like a bitwise OR here, because the field's bits were cleared
                    // with mask2 beforehand.
                    allBits += actualTargetInputBits; //ahora metemos todos los bits alterados donde sea, pero el resto '0'

                    //y actualizo los datos almacenados (para luego guardarlos en fichero xml, cuando el usuario lo haga de modo manual)
                    for (int i = 0; i < currTxChannelData.data.Length; i++)
                    {
                        uint temp = allBits >> (8 * (3 - i));
                        currTxChannelData.data[3 - i] = (byte)(temp & 0xFF);
                    }
                }

                #region special event handlers

                /// <summary>
                /// Commits the typed text when focus moves away, including the forced focus change
                /// made when the form closes.
                /// </summary>
                private void FieldDataTextBox_Leave(object sender, EventArgs e)
                {
                    this.FieldDataTextBox_checkText((FieldDataTextBox)sender);
                }

                private void FieldDataTextBox_KeyPress(object sender, KeyPressEventArgs e)
                {
                    // Blocks every key except control keys, digits, '.' and '-'. Enter is a
                    // control character, so it reaches the else branch and commits the value.
                    if (!(Char.IsControl(e.KeyChar) || Char.IsDigit(e.KeyChar) || e.KeyChar == '.' || e.KeyChar == '-'))
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        if (e.KeyChar.Equals((char)Keys.Enter))
                        {
                            this.FieldDataTextBox_checkText((FieldDataTextBox)sender);
                        }
                    }
                }

                /// <summary>
                /// Parses the text as a double, clamps it to the Int32 range and truncates it
                /// toward zero, so 3.7 becomes 3. The value is written only if it differs from the
                /// stored one. updateText always runs afterwards, so unparsable text reverts and
                /// out-of-range values show their clamped result, for example 300 in an 8-bit field
                /// shows 255.
                /// </summary>
                private void FieldDataTextBox_checkText(FieldDataTextBox textBox1)
                {
                    double valorBien;
                    bool valido = double.TryParse(textBox1.Text, out valorBien);
                    if (valido)
                    {
                        Int32 valor;
                        if (valorBien > Int32.MaxValue) valor = Int32.MaxValue;
                        else if (valorBien < Int32.MinValue) valor = Int32.MinValue;
                        else valor = (Int32)valorBien;

                        if (!textBox1.getTargetVal().Equals(valor))
                        {
                            setTargetVal(valor); //con lo q meta el usuario
                        }
                    }

                    updateText();
                }

                #endregion
            }

            /// <summary>
            /// Disabled hint showing a field's allowed range, computed as 2^size - 1 in floating
            /// point, so a 3-bit field shows "[0..7]".
            /// </summary>
            public class FieldDataTextAux : Label
            {
                private SettingEEPField_v2 eepField = null;

                public FieldDataTextAux(SettingEEPField_v2 eepField, Point location)
                {
                    this.eepField = eepField;
                    AutoSize = true;
                    Location = location;
                    Enabled = false;
                    Int32 min = 0;
                    Double max = Math.Pow(2, eepField.size) - 1;
                    Text = "[" + min + ".." + max + "]";
                }
            }

            /// <summary>
            /// Button that copies the channel's default bytes over its current bytes and then
            /// refreshes the panel's text boxes.
            /// </summary>
            public class RestoreButton : Button
            {
                private SettingTXchannelData currTxChannelData = null;
                private SettingTXchannelData defaultTxChannelData = null;
                private FieldsDataContainer thisContainer;
                public RestoreButton(SettingTXchannelData currTxChannelData, SettingTXchannelData defaultTxChannelData, FieldsDataContainer thisContainer, Point location)
                {
                    this.currTxChannelData = currTxChannelData;
                    this.defaultTxChannelData = defaultTxChannelData;
                    this.thisContainer = thisContainer;
                    Location = location;
                    Text = Resources.ResourceManager.GetString("restoreDefault");
                    AutoSize = true;
                    AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    Click += new EventHandler(RestoreButton_Click);
                }

                /// <summary>
                /// Copies byte by byte over the current array's length, so the default array must
                /// be at least as long. The text boxes read the same current data object, so
                /// updateItems then shows the restored values.
                /// </summary>
                void RestoreButton_Click(object sender, EventArgs e)
                {
                    for (int i = 0; i < currTxChannelData.data.Length; i++)
                    {
                        currTxChannelData.data[i] = defaultTxChannelData.data[i];
                    }
                    thisContainer.updateItems();
                }
            }
        }
        #endregion
    }
}
