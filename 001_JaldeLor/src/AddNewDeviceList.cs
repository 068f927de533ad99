/*
 * A Windows Forms dialog for picking a device type from the catalogue, either by browsing groups
 * in listBox1 and devices in listBox2 or by running a bus discovery that narrows both lists to
 * what was found. On Load it builds one group map for each role; the role radio buttons choose
 * which map fills listBox1, and each group selection refills listBox2 with that group's devices,
 * labelled with their rorg-func-type codes. The currentRorg, currentFunc and currentType fields,
 * set by discovery, filter which entries listBox2 gets. When OK is pressed the chosen node goes
 * into the public deviceNode field, and callers read it together with SelectedGroup,
 * SelectedSubGroup, ToBeIntegrated and ReadChipId after the dialog closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Text;
using System.Globalization;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecFwk;
using JaldeLor.BusProcesses;
using JaldeLor.Model;
using EIBA.DownloadImageHelper;
using EIBA.Interop.EtecHawk;

namespace JaldeLor
{
	public class AddNewDeviceList : Form
	{
        configuration dialog;
        Settings_v2 settings;
        TreeView treeView1;
        /// <summary>
        /// These stay null until discovery runs. An empty or null currentRorg means no filter;
        /// after discovery each holds a two-character code cut from the first found key.
        /// </summary>
        string currentRorg;
        string currentFunc;
        string currentType;
        /// <summary>
        /// Set only by a discovery run, and only then can the auto-add checkbox change readChipId.
        /// </summary>
        bool isDiscoverMode = false;

		/// <summary>
		/// Passed by ref to LearnDeviceChipsId, so it holds whatever that call writes.
		/// </summary>
		byte[] response;
		public byte[] Response
		{
			get { return response; }
			set { response = value; }
		}
        DeviceCatalogue deviceCatalogue;
        bool toBeIntegrated;
		public bool ToBeIntegrated 
		{ 
			get { return toBeIntegrated;}
			set { toBeIntegrated = value;}
		}
		
		public DeviceNode deviceNode;
		/// <summary>
		/// Both maps are keyed by group text, since get_currentGroupNode looks a group up by
		/// listBox1.Text; they are empty until the Load event fills them.
		/// </summary>
		SortedList devicesMap_toBeIntegrated;
		SortedList devicesMap_toBeEmulated;
		/// <summary>
		/// Points at one of the two role maps by reference, not a copy.
		/// </summary>
		SortedList currentListOfGroupNodes;
		/// <summary>
		/// Points at the selected group's ListOfDeviceNodes, keyed by the device text without its "
		/// {..}" code suffix.
		/// </summary>
		SortedList currentListOfDeviceNodes;
		bool readChipId;
		public bool ReadChipId
		{
			get { return readChipId; }
			set { readChipId = value; }
		}
		/// <summary>
		/// Index restored into listBox1 whenever it is refilled; role changes and discovery reset
		/// it to 0.
		/// </summary>
		int selectedGroup;
		public int SelectedGroup
		{
			get { return selectedGroup; }
			set { selectedGroup = value; }
		}
		int selectedSubGroup;
		public int SelectedSubGroup
		{
			get { return selectedSubGroup; }
			set { selectedSubGroup = value; }
		}

		Panel panel1;
		Label label1;
		Button button2;
		Button button1;
		Label label2;
		RadioButton radioButton1;
		RadioButton radioButton2;
		Label label3;
		ListBox listBox2;
		ListBox listBox1;
		Panel panelDiscover;
		Label label4;
		PictureBox pictureBox1;
		Button button3;
		CheckBox checkAddAuto;
		
		/// <summary>
		/// The role captions depend on whether the assembly company name contains a given marker,
		/// which picks between two resource keys.
		/// </summary>
		string roleIntegrate_text = Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO") 
		    ? Properties.Resources.ResourceManager.GetString("text82DRAVEVIO") 
		    : Properties.Resources.ResourceManager.GetString("text82");
		string roleEmulate_text = Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO") 
		    ? Properties.Resources.ResourceManager.GetString("text83DRAVEVIO") 
		    : Properties.Resources.ResourceManager.GetString("text83");

		System.ComponentModel.IContainer components = null;
		
        /// <summary>
        /// The catalogue comes from Constants.settings, not from the settings argument, which
        /// update_deviceItems uses instead. Nothing is listed until the Load event runs.
        /// </summary>
        public AddNewDeviceList(configuration dialog,
            Settings_v2 settings, 
            TreeView treeView1, bool toBeIntegrated, int selectedGroup, int selectedSubGroup)
		{
			InitializeComponent();
			this.label2.Text = Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO") ? Properties.Resources.ResourceManager.GetString("chooseRoleDRAVEVIO") : Properties.Resources.ResourceManager.GetString("chooseRole");
			this.dialog = dialog;
			deviceCatalogue = Constants.settings.deviceCatalogue;
			this.toBeIntegrated = toBeIntegrated;
			devicesMap_toBeIntegrated = new System.Collections.SortedList();
			devicesMap_toBeEmulated = new System.Collections.SortedList();
			currentListOfGroupNodes = new SortedList();
			currentListOfDeviceNodes = new SortedList();
			this.selectedGroup = selectedGroup;
			this.selectedSubGroup = selectedSubGroup;
			this.settings = settings;
			this.treeView1 = treeView1;
			this.Icon = Constants.GetFormIco();
		}
		
		/// <summary>
		/// Switches the group source to the role's map, then cascades through update_groupItems and
		/// update_deviceItems.
		/// </summary>
		void update_roleItems()
		{
			radioButton1.Text = roleIntegrate_text;
			radioButton2.Text = roleEmulate_text;
			if (toBeIntegrated)
			{
				currentListOfGroupNodes = devicesMap_toBeIntegrated;
			}
			else
			{
				currentListOfGroupNodes = devicesMap_toBeEmulated;
			}
			update_groupItems();
		}
		
		/// <summary>
		/// Items keep the SortedList key order. Setting SelectedIndex raises SelectedIndexChanged,
		/// which already refills listBox2 through comboBox2_SelectedIndexChanged; the explicit call
		/// below also covers an empty list.
		/// </summary>
		void update_groupItems()
		{
			this.label3.Text =JaldeLor.Properties.Resources.ResourceManager.GetString("text84");
			this.listBox1.Items.Clear();
			int j = 0;
			foreach (DeviceGroupNode deviceGroupNode in currentListOfGroupNodes.Values)
			{
				listBox1.Items.Insert(j++, deviceGroupNode.Text);
			}
            if (listBox1.Items.Count > 0)
            {
			    listBox1.SelectedIndex = this.selectedGroup;
            }
			update_deviceItems();
		}
		
		DeviceGroupNode get_currentGroupNode()
		{
			// IndexOfKey gives -1 when the selected text is not a key, and GetByIndex then throws
			// ArgumentOutOfRangeException. The lookup also records the current index in
			// selectedGroup.
			DeviceGroupNode deviceGroupNode = (DeviceGroupNode)currentListOfGroupNodes.GetByIndex(currentListOfGroupNodes.IndexOfKey(listBox1.Text));
			this.selectedGroup = listBox1.SelectedIndex;
			return deviceGroupNode;
		}
		
		DeviceNode get_currentDeviceNode()
		{
			// The key is the item text up to the brace, minus the space before it: "Sensor
			// {A5-02-05}" gives "Sensor". With no selection the text is empty, Substring gets a
			// length of -2 and throws, which button1_Click catches.
			DeviceNode deviceNode = (DeviceNode)currentListOfDeviceNodes.GetByIndex(currentListOfDeviceNodes.IndexOfKey(listBox2.Text.Substring(0,listBox2.Text.IndexOf("{")-1)));
			this.selectedSubGroup = listBox2.SelectedIndex;
			return deviceNode;
		}
		
		void update_deviceItems()
		{
			if (toBeIntegrated)
			{
			    label1.Text =
			        JaldeLor.Properties.Resources.ResourceManager.GetString("text85");
			}
        	else
			{
			    label1.Text =
			        JaldeLor.Properties.Resources.ResourceManager.GetString("text85");
			}
            // With no group selected there are no devices to show.
            if (listBox1.SelectedIndex < 0)
            {
                this.listBox2.Items.Clear();
                return;
            }
            currentListOfDeviceNodes = get_currentGroupNode().ListOfDeviceNodes;
		    this.listBox2.Items.Clear();
			int j = 0;
			
			// Keyed by a packed code so entries sort by rorg, then func, then type. Rorg values of
			// 0x80 and above set the int sign bit, so their keys are negative and sort before
			// lower rorgs.
			SortedList<int, string> _sorted = new SortedList<int, string>();
			// This separate instance is used only for its child-tag helper.
			DeviceCatalogue _deviceCatalogue = new DeviceCatalogue();
            
            foreach (DeviceNode deviceNode in currentListOfDeviceNodes.Values)
			{
				// Holds the previous implementation's code so that consecutive identical ones are
				// skipped in the "A5" branch below.
				string _rorgFuncType_last = string.Empty;
			    SortedList eepImplementations = settings.deviceCatalogue.getListOf_eepImplementations_xml(dialog, deviceNode.DeviceXml);
			    
			    foreach (XmlElement eepImplementation in eepImplementations.Values)
				{
					XmlElement _eepImplementation_xml = eepImplementation;
				    string _rorg = _deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref _eepImplementation_xml, "rorg");
					string _func = _deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref _eepImplementation_xml, "func");
					string _type = _deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref _eepImplementation_xml, "type");
					
					// The "0x" is stripped and the code left-padded to two digits: "0x5" becomes
					// "05". int.Parse throws FormatException on non-hex text.
					string _rorg_formattedToHex = _rorg.Replace("0x","");
					string _func_formattedToHex = _func.Replace("0x","");
					string _type_formattedToHex = _type.Replace("0x","");
					
					if (_rorg_formattedToHex.Length < 2)
						_rorg_formattedToHex = "0" + _rorg_formattedToHex;
					if (_func_formattedToHex.Length < 2)
						_func_formattedToHex = "0" + _func_formattedToHex;
					if (_type_formattedToHex.Length < 2)
						_type_formattedToHex = "0" + _type_formattedToHex;
					
					int _rorg_formattedToDecimal = int.Parse(_rorg_formattedToHex, NumberStyles.HexNumber);
					int _func_formattedToDecimal = int.Parse(_func_formattedToHex, NumberStyles.HexNumber);
					int _type_formattedToDecimal = int.Parse(_type_formattedToHex, NumberStyles.HexNumber);
					// Example: "A5", "02", "05" pack to 0xA5020500. The low byte stays zero,
					// leaving room for the collision bump below.
					int _rorgFuncType_formattedToDecimal = (_rorg_formattedToDecimal << 24) + (_func_formattedToDecimal << 16) + (_type_formattedToDecimal << 8);
					// Devices sharing a code get the next free key, so none is dropped.
					while (_sorted.ContainsKey(_rorgFuncType_formattedToDecimal))
					{
						_rorgFuncType_formattedToDecimal += 1;
					}
					
					// Without a filter, only the device's first implementation is listed, and the
					// loop stops.
					if (this.currentRorg == null || currentRorg.Equals(string.Empty))
                    {
						_sorted.Add(_rorgFuncType_formattedToDecimal, deviceNode.get_text(Constants.lang)+" {"+_rorg_formattedToHex+"-"+_func_formattedToHex+"-"+_type_formattedToHex+"}") ;
						break;
					}
					// for interpretation of only rorg 
					else if (currentRorg.Equals(_rorg_formattedToHex) && !currentRorg.Equals("A5"))
					{	
						_sorted.Add(_rorgFuncType_formattedToDecimal, deviceNode.get_text(Constants.lang)+" {"+_rorg_formattedToHex+"-"+_func_formattedToHex+"-"+_type_formattedToHex+"}") ;
						break;
					}
					else if (!_rorgFuncType_last.Equals(_rorg_formattedToHex+_func_formattedToHex+_type_formattedToHex) && currentRorg.Equals(_rorg_formattedToHex) && currentRorg.Equals("A5") && currentFunc.Equals(_func_formattedToHex) && currentType.Equals(_type_formattedToHex))
					{
						_sorted.Add(_rorgFuncType_formattedToDecimal, deviceNode.get_text(Constants.lang)+" {"+_rorg_formattedToHex+"-"+_func_formattedToHex+"-"+_type_formattedToHex+"}") ;
					}
					_rorgFuncType_last = _rorg_formattedToHex+_func_formattedToHex+_type_formattedToHex;
				}	
            }
			foreach (string deviceNode_text in _sorted.Values)
			{
				listBox2.Items.Insert(j++, deviceNode_text);
			}
			
			// The earlier sub-selection is restored only if it is still in range.
			if (this.listBox2.Items.Count > selectedSubGroup && this.listBox2.Items.Count > 0)
				this.listBox2.SelectedIndex = this.selectedSubGroup;
		}
		
		/// <summary>
		/// Setting Checked in code raises no Click event, so update_roleItems is called here
		/// directly.
		/// </summary>
		void AddNewDevice_Load(object sender, EventArgs e)
		{
			devicesMap_toBeIntegrated = deviceCatalogue.getListOfDeviceGroupNodes(dialog, true, Constants.xDoc);
			devicesMap_toBeEmulated = deviceCatalogue.getListOfDeviceGroupNodes(dialog, false, Constants.xDoc);
			if (toBeIntegrated)
			{
				radioButton1.Checked = true;
				radioButton2.Checked = false;
			}
			else
			{
				radioButton1.Checked = false;
				radioButton2.Checked = true;
			}
			update_roleItems();
		}
		
		/// <summary>
		/// Any exception from the lookup or the catalogue queries shows error29 and turns the
		/// result into Cancel; Close runs in both cases.
		/// </summary>
		void button1_Click(object sender, EventArgs e)
		{
			try
			{
				this.deviceNode = get_currentDeviceNode();
				this.DialogResult = DialogResult.OK;
				this.selectedSubGroup = this.listBox2.SelectedIndex;
				
				bool _isRocker = Constants.settings.deviceCatalogue.isRocker(dialog, this.deviceNode);
				bool _isBidir = Constants.settings.deviceCatalogue.isBidir(dialog, this.deviceNode);
			
				bool _isNotToBeAdded = true;
				// The auto-add checkbox only counts for a discovered device that is neither
				// rocker, bidirectional nor IsJalvirix; in every other case readChipId keeps its
				// previous value.
				if (_isRocker || this.deviceNode.IsJalvirix || _isBidir || !isDiscoverMode)
					_isNotToBeAdded = false;
				if (_isNotToBeAdded)
					this.readChipId = this.checkAddAuto.Checked;
			}
			catch (Exception)
			{
                MessageBox.Show(Properties.Resources.ResourceManager.GetString("error29"),"", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.DialogResult = DialogResult.Cancel;
			}
			Close();
		}
		
		/// <summary>
		/// Both role buttons route here to turn the checked state into toBeIntegrated and rebuild
		/// every list.
		/// </summary>
		void check_radioButtons()
		{
			if (radioButton1.Checked)
				this.toBeIntegrated = true;
			else
				this.toBeIntegrated = false;
			update_roleItems();
		}
		
		/// <summary>
		/// Wired to listBox1.SelectedIndexChanged despite its name.
		/// </summary>
		void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
		{
            update_deviceItems();
		}
		
		/// <summary>
		/// button2 is the form's CancelButton with DialogResult Cancel, so the dialog closes after
		/// this handler clears the learning flag and records the sub-selection.
		/// </summary>
		void button2_Click(object sender, EventArgs e)
		{
            LearnTeach.Learning =
			    false;
			this.selectedSubGroup = this.listBox2.SelectedIndex;
        }
		
		/// <summary>
		/// Indices from the other role's lists mean nothing after the switch, so both reset to 0
		/// before the rebuild.
		/// </summary>
		void radioButton1_Click(object sender, EventArgs e)
		{
			this.selectedGroup = 0;
			this.selectedSubGroup = 0;
			check_radioButtons();
		}
		
		void radioButton2_Click(object sender, EventArgs e)
		{
			this.selectedGroup = 0;
			this.selectedSubGroup = 0;
			check_radioButtons();
		}
		
		/// <summary>
		/// A newly clicked group starts at its first device.
		/// </summary>
		void listBox1_Click(object sender, EventArgs e)
		{
			this.selectedSubGroup = 0;
		}
		
		/// <summary>
		/// Discovery handler. Controls are disabled, filters cleared and the integrate role forced
		/// before the blocking LearnDeviceChipsId call. DoEvents lets the disabled state paint
		/// first.
		/// </summary>
		void button3_Click(object sender, EventArgs e)
		{
		    button3.Enabled = false;
		    listBox1.Enabled = false;
		    listBox1.BackColor = Color.LightGray;
		    listBox2.Enabled = false;
		    listBox2.BackColor = Color.LightGray;
		    radioButton1.Checked = true;
		    this.selectedGroup = 0;
		    this.selectedSubGroup = 0;
		    button1.Enabled = false;
			currentRorg = "";
		    currentFunc = "";
		    currentType = "";
		    check_radioButtons();
		    radioButton1.Enabled = false;
		    radioButton2.Enabled = false;
		    Application.DoEvents();
		    isDiscoverMode = true;
		    Constants.IsJalvirixDevice = false;
		    SortedList foundDevices = LearnTeach.LearnDeviceChipsId(this.dialog, null, null, 0, false, settings, ref response, panelDiscover, null);
		    if (foundDevices != null && foundDevices.Count > 0)
		    {
		        //region for trying to full-select devices
			    string eepMatching = string.Empty;
		        ArrayList _groupText = new ArrayList();
		        ArrayList _groupNodes = new ArrayList();
                DeviceNode _jalvirixDeviceNode = null;
		        string _jalvirixDeviceText = string.Empty;

                // Only the first key is read; its characters at offsets 2, 7 and 12, two each,
                // become the rorg, func and type filters.
                foreach (string _eepId in foundDevices.Keys)
		        {
                    currentRorg = _eepId.ToString().Substring(2, 2);
                    currentFunc = _eepId.ToString().Substring(7, 2);
                    currentType = _eepId.ToString().Substring(12, 2);
                    break;
                }
		        
		        // Parallel lists pair each found device with its group text. The last node flagged
		        // IsEepPrioritary, or the last one when Constants.IsJalvirixDevice is set, becomes
		        // the preferred device.
		        foreach (DeviceNode _node in foundDevices.Values)
		        {
		            _groupText.Add(_node.Parent.Text);
		            _groupNodes.Add(_node);
		            if ((_node.IsEepPrioritary) ||
		                (Constants.IsJalvirixDevice))
		            {
		                _jalvirixDeviceText = _node.Parent.Text; 
		                _jalvirixDeviceNode = _node;
		            }
		        }
		        
		        DeviceNode _deviceNode = null;
		        listBox1.SelectedIndex = 0;
		        bool _setPrioritary = false;
		        // Walks backwards so RemoveAt does not shift indices still to visit. Groups
		        // without a found device are removed. The highest matching index is selected
		        // first, then replaced by any lower one whose text occurs in the preferred group's
		        // text.
		        for (int i = listBox1.Items.Count - 1; i >= 0; i--)
		        {
                    int _index = _groupText.IndexOf(listBox1.Items[i].ToString(), 0);
		            
		            if (_index >= 0)
		            {
		                _deviceNode = (DeviceNode)_groupNodes[_index];
		                if (!_setPrioritary || (_jalvirixDeviceText.IndexOf(listBox1.Items[i].ToString()) > -1))
		                {
		                    listBox1.SelectedIndex = i;
		                    _setPrioritary = true;
		                }
		            }
		            else
		            {
		                listBox1.Items.RemoveAt(i);
		            }
		        }
		        // When the final index is 0 it may not have changed since the earlier assignment,
		        // so no change event refilled listBox2; it is refilled here.
		        if (listBox1.SelectedIndex == 0)
                {
                    update_deviceItems();
		        }
		        
		        _setPrioritary = false;
		        if  (listBox1.Items.Count > 0)
                {
			        // Again walks backwards while removing. "A5" entries are kept if their braced
			        // code contains the func and type codes, others if it contains the rorg code.
			        // Selection prefers entries containing the preferred device's text.
			        for (int i = listBox2.Items.Count - 1; i >= 0; i--)
			        {
			            if 
			                (
			                    (
			                        (currentRorg.Equals("A5")) && (listBox2.Items[i].ToString().Substring(listBox2.Items[i].ToString().IndexOf("{")).IndexOf(currentFunc) > -1) && (listBox2.Items[i].ToString().Substring(listBox2.Items[i].ToString().IndexOf("{")).IndexOf(currentType) > -1)
			                    ) 
			                    ||
			                    (
			                        (!currentRorg.Equals("A5")) && (listBox2.Items[i].ToString().Substring(listBox2.Items[i].ToString().IndexOf("{")).IndexOf(currentRorg) > -1)
			                    )
			                )
			            {
			                if ((!_setPrioritary) || _jalvirixDeviceNode == null || (listBox2.Items[i].ToString().IndexOf(_jalvirixDeviceNode.get_text(Constants.lang))>-1))
			                {
		                        listBox2.SelectedIndex = i;
		                        _setPrioritary = true;
			                }
			            }
			            else
			            {
			                listBox2.Items.RemoveAt(i);
			            }
			        }
			    }
			   // end region
		    }
		    // The lists and OK come back, but both role buttons stay disabled after a discovery.
		    listBox2.Enabled = true;
		    listBox2.BackColor = Color.White;
		    listBox1.Enabled = true;
		    listBox1.BackColor = Color.White;
		    panelDiscover.Visible = false;
		    button1.Enabled = true;
		    Application.DoEvents();
            button3.Enabled = true;
		    this.Cursor = Cursors.Default;
        }
		
		/// <summary>
		/// Picking a device by hand clears any chip-id request.
		/// </summary>
		void listBox2_Click(object sender, EventArgs e)
		{
			readChipId = false;
		}

        /// <summary>
        /// Selected items are drawn white on a teal background. XOR clears the Selected bit so
        /// DrawBackground uses the supplied back colour rather than the system highlight.
        /// </summary>
        void listBox1_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
                return;

            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                e = new DrawItemEventArgs(e.Graphics,
                                        e.Font,
                                        e.Bounds,
                                        e.Index,
                                        e.State ^ DrawItemState.Selected,
                                        Color.White,
                                        Color.FromArgb(12, 132, 126));

                // Draw the default background
                e.DrawBackground();
                e.Graphics.DrawString(listBox1.Items[e.Index].ToString(), e.Font, Brushes.White, e.Bounds, StringFormat.GenericDefault);
                
                e.DrawFocusRectangle();
            }
            else
            {
                // Draw the default background
                e.DrawBackground();
                e.Graphics.DrawString(listBox1.Items[e.Index].ToString(), e.Font, Brushes.Black, e.Bounds, StringFormat.GenericDefault);
                
                e.DrawFocusRectangle();
            }
        }

        /// <summary>
        /// Same custom selection drawing as listBox1_DrawItem, applied to listBox2.
        /// </summary>
        void listBox2_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
                return;

            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                e = new DrawItemEventArgs(e.Graphics,
                                        e.Font,
                                        e.Bounds,
                                        e.Index,
                                        e.State ^ DrawItemState.Selected,
                                        Color.White,
                                        Color.FromArgb(12,132,126));

                // Draw the default background
                e.DrawBackground();
                e.Graphics.DrawString(listBox2.Items[e.Index].ToString(), e.Font, Brushes.White, e.Bounds, StringFormat.GenericDefault);
                
                e.DrawFocusRectangle();
            }
            else
            {
                // Draw the default background
                e.DrawBackground();
                e.Graphics.DrawString(listBox2.Items[e.Index].ToString(), e.Font, Brushes.Black, e.Bounds, StringFormat.GenericDefault);
                
                e.DrawFocusRectangle();
            }
        }
        void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout comes from the form's resources through ApplyResources, and event wiring happens
        /// here. button1 has no DialogResult of its own, so button1_Click sets the result and
        /// closes. checkAddAuto starts checked.
        /// </summary>
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNewDeviceList));
            this.panel1 = new Panel();
            this.checkAddAuto = new CheckBox();
            this.button3 = new Button();
            this.panelDiscover = new Panel();
            this.label4 = new Label();
            this.pictureBox1 = new PictureBox();
            this.listBox2 = new ListBox();
            this.listBox1 = new ListBox();
            this.label3 = new Label();
            this.radioButton2 = new RadioButton();
            this.radioButton1 = new RadioButton();
            this.label2 = new Label();
            this.button2 = new Button();
            this.button1 = new Button();
            this.label1 = new Label();
            this.panel1.SuspendLayout();
            this.panelDiscover.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = SystemColors.Control;
            this.panel1.Controls.Add(this.checkAddAuto);
            this.panel1.Controls.Add(this.button3);
            this.panel1.Controls.Add(this.panelDiscover);
            this.panel1.Controls.Add(this.listBox2);
            this.panel1.Controls.Add(this.listBox1);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.radioButton2);
            this.panel1.Controls.Add(this.radioButton1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Name = "panel1";
            this.panel1.Paint += new PaintEventHandler(this.panel1_Paint);
            // 
            // checkAddAuto
            // 
            resources.ApplyResources(this.checkAddAuto, "checkAddAuto");
            this.checkAddAuto.Checked = true;
            this.checkAddAuto.CheckState = CheckState.Checked;
            this.checkAddAuto.Name = "checkAddAuto";
            this.checkAddAuto.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            resources.ApplyResources(this.button3, "button3");
            this.button3.Image = JaldeLor.Properties.Resources._275broadcast;
            this.button3.Name = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            // 
            // panelDiscover
            // 
            resources.ApplyResources(this.panelDiscover, "panelDiscover");
            this.panelDiscover.BackColor = Color.LightGray;
            this.panelDiscover.BorderStyle = BorderStyle.FixedSingle;
            this.panelDiscover.Controls.Add(this.label4);
            this.panelDiscover.Controls.Add(this.pictureBox1);
            this.panelDiscover.Name = "panelDiscover";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = JaldeLor.Properties.Resources.loader;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // listBox2
            // 
            resources.ApplyResources(this.listBox2, "listBox2");
            this.listBox2.DrawMode = DrawMode.OwnerDrawFixed;
            this.listBox2.FormattingEnabled = true;
            this.listBox2.Name = "listBox2";
            this.listBox2.Click += new EventHandler(this.listBox2_Click);
            this.listBox2.DrawItem += new DrawItemEventHandler(this.listBox2_DrawItem);
            // 
            // listBox1
            // 
            resources.ApplyResources(this.listBox1, "listBox1");
            this.listBox1.BackColor = Color.White;
            this.listBox1.DrawMode = DrawMode.OwnerDrawFixed;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Name = "listBox1";
            this.listBox1.Click += new EventHandler(this.listBox1_Click);
            this.listBox1.DrawItem += new DrawItemEventHandler(this.listBox1_DrawItem);
            this.listBox1.SelectedIndexChanged += new EventHandler(this.comboBox2_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // radioButton2
            // 
            resources.ApplyResources(this.radioButton2, "radioButton2");
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.TabStop = true;
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.Click += new EventHandler(this.radioButton2_Click);
            // 
            // radioButton1
            // 
            resources.ApplyResources(this.radioButton1, "radioButton1");
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabStop = true;
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.Click += new EventHandler(this.radioButton1_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // AddNewDeviceList
            // 
            this.AcceptButton = this.button1;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddNewDeviceList";
            this.Load += new EventHandler(this.AddNewDevice_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelDiscover.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
