/*
 * A Windows Forms dialog for picking one device from a catalogue. The user either browses the
 * groups and devices for one of two roles, or runs a discovery that learns nearby devices and
 * narrows both lists to matching entries. Load builds a sorted map of group nodes for each role.
 * update_roleItems picks the map for the current role, update_groupItems fills listBox1 with group
 * names, and update_deviceItems fills listBox2 with device captions ending in a "{RR-FF-TT}" code.
 * selectedGroup, selectedSubGroup and the currentRorg/Func/Type filters are shared state that the
 * handlers reset and read; the result is exposed through deviceNode, DialogResult, ReadChipId,
 * Response and the selected indexes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeLor.Model;

namespace JaldeLor
{
	public class AddNewDeviceList : Form
	{
		private IContainer components;
		private Panel panel1;
		private Label label1;
		private Button button2;
		private Button button1;
		private Label label2;
		private RadioButton radioButton1;
		private RadioButton radioButton2;
		private Label label3;
		private ListBox listBox2;
		private ListBox listBox1;
		private Panel panelDiscover;
		private Label label4;
		private PictureBox pictureBox1;
		private Button button3;
		private CheckBox checkAddAuto;
		
		/// <summary>
		/// Both role captions use an alternate resource text when the assembly company name
		/// contains the marker tested here, and the standard text otherwise.
		/// </summary>
		private String roleIntegrate_text = Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO") ? Properties.Resources.text82DRAVEVIO : Properties.Resources.text82;
		private String roleEmulate_text = Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO") ? Properties.Resources.text83DRAVEVIO : Properties.Resources.text83;
		
		private configuration dialog;
		private Settings_v2 settings;
		
		private TreeView treeView1;
		/// <summary>
		/// An empty currentRorg means no EEP filter, so every device is listed. Discovery sets all
		/// three fields to two-character hex captions taken from the first learned device.
		/// </summary>
		private String currentRorg = String.Empty, currentFunc = String.Empty, currentType = String.Empty;
		private Boolean isDiscoverMode = false;
		/// <summary>
		/// The learn call in button3_Click receives this field by ref, so discovery can replace the
		/// array that Response returns.
		/// </summary>
		private byte[] response;
		public byte[] Response {
			get {
				return response;
			}
			set {
				response = value;
			}
		}
		
		private DeviceCatalogue deviceCatalogue;
		
		private Boolean toBeIntegrated;
		
		public Boolean ToBeIntegrated {
			get {
				return toBeIntegrated;
			}
			set {
				toBeIntegrated = value;
			}
		}
	
		public DeviceNode deviceNode;
		private Boolean readChipId;
	
		public Boolean ReadChipId {
			get {
				return readChipId;
			}
			set {
				readChipId = value;
			}
		}
	
		/// <summary>
		/// get_currentGroupNode and get_currentDeviceNode look entries up by the text shown in the
		/// list boxes. The keys of these maps therefore have to equal the displayed group and
		/// device names.
		/// </summary>
		private SortedList devicesMap_toBeIntegrated, devicesMap_toBeEmulated, currentListOfGroupNodes, currentListOfDeviceNodes;
		
		private int selectedGroup;
	
		public int SelectedGroup {
			get {
				return selectedGroup;
			}
			set {
				selectedGroup = value;
			}
		}
	
		private int selectedSubGroup;
	
		public int SelectedSubGroup {
			get {
				return selectedSubGroup;
			}
			set {
				selectedSubGroup = value;
			}
		}
	
		
		#region "New Device List" 
		/// <summary>
		/// The constructor only stores its arguments; the lists stay empty until the Load event
		/// fills them. The catalogue is taken from Constants.settings and not from the settings
		/// argument.
		/// </summary>
		public AddNewDeviceList(configuration dialog, Settings_v2 settings, TreeView treeView1, Boolean toBeIntegrated,
		                        int selectedGroup, int selectedSubGroup)
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			label2.Text = Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO") ? Properties.Resources.chooseRoleDRAVEVIO : Properties.Resources.chooseRole;

			this.dialog = dialog;
			this.deviceCatalogue = Constants.settings.deviceCatalogue;
			this.toBeIntegrated = toBeIntegrated;
			this.devicesMap_toBeIntegrated = new SortedList();
			this.devicesMap_toBeEmulated = new SortedList();
			this.currentListOfGroupNodes = new SortedList();
			this.currentListOfDeviceNodes = new SortedList();
			
			this.selectedGroup = selectedGroup;
			this.selectedSubGroup = selectedSubGroup;
			
			this.settings = settings;
			this.treeView1 = treeView1;

			Icon = Constants.GetFormIco();
		}
		
		/// <summary>
		/// The two role maps are reassigned on Load, so this selects the group map afresh on every
		/// call rather than caching it.
		/// </summary>
		private void update_roleItems() {
			radioButton1.Text = roleIntegrate_text;
			radioButton2.Text = roleEmulate_text;

			if(toBeIntegrated){
				currentListOfGroupNodes = devicesMap_toBeIntegrated;
			}
			else{
				currentListOfGroupNodes = devicesMap_toBeEmulated;
			}
			update_groupItems();

		}
		private void update_groupItems() {
			label3.Text = Properties.Resources.text84;
			
			listBox1.Items.Clear();
			int j = 0;
			foreach (DeviceGroupNode groupNode in currentListOfGroupNodes.Values)
				listBox1.Items.Insert(j++,groupNode.Text);

			// selectedGroup must lie below the item count here. Changing SelectedIndex raises
			// listBox1.SelectedIndexChanged, which also rebuilds the device list.
			if(listBox1.Items.Count > 0)  listBox1.SelectedIndex = selectedGroup;

			update_deviceItems();
		}
		
		private DeviceGroupNode get_currentGroupNode() {
			// IndexOfKey returns -1 when the shown text is not a key, and GetByIndex then throws.
			// The try/catch in button1_Click absorbs this.
			DeviceGroupNode currentGroupNode = (DeviceGroupNode) currentListOfGroupNodes.GetByIndex(currentListOfGroupNodes.IndexOfKey(listBox1.Text));
			selectedGroup = listBox1.SelectedIndex;
			return currentGroupNode;
		}
		
		private DeviceNode get_currentDeviceNode() {
			// This strips the " {..}" suffix before the lookup, so "Sensor {A5-02-05}" yields
			// "Sensor". Text without "{" makes Substring throw, which button1_Click catches.
			DeviceNode deviceNode = (DeviceNode) currentListOfDeviceNodes.GetByIndex(currentListOfDeviceNodes.IndexOfKey(listBox2.Text.Substring(0, listBox2.Text.IndexOf("{")-1)));
			selectedSubGroup = listBox2.SelectedIndex;
			return deviceNode;
		}
		
		private void update_deviceItems() {
			
			if (toBeIntegrated) {
				label1.Text = Properties.Resources.text85;
			} else {
				label1.Text = Properties.Resources.text85;
			}
			
			// With no group selected the device list is simply emptied.
			if (listBox1.SelectedIndex < 0) {
				listBox2.Items.Clear();
				return;
			}
			currentListOfDeviceNodes = get_currentGroupNode().ListOfDeviceNodes;

			listBox2.Items.Clear();
			int j = 0;
			SortedList<int,String> rorg_func_type_ids = new SortedList<int, String>();
			// This local instance is used only for its child-element helper; the EEP list itself
			// comes from settings.deviceCatalogue.
			DeviceCatalogue deviceCatalogue = new DeviceCatalogue();
			foreach (DeviceNode deviceNode in currentListOfDeviceNodes.Values) {
				String last = String.Empty;
				foreach (System.Xml.XmlElement eepImpl in settings.deviceCatalogue.getListOf_eepImplementations_xml(this.dialog, deviceNode.DeviceXml).Values) {
					System.Xml.XmlElement xmlEleEepImpl = (System.Xml.XmlElement)eepImpl;
		        	String rorg  = deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref xmlEleEepImpl, "rorg");
		        	String func = deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref xmlEleEepImpl, "func");
		        	String type = deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref xmlEleEepImpl, "type");
		        	// Each code loses its "0x" prefix and is padded to two characters, so "0x5"
		        	// becomes "05". This keeps captions uniform and comparable with the discovery
		        	// filters.
		        	String rorg_caption = rorg.Replace("0x", "");
		        	String func_caption = func.Replace("0x", "");
		        	String type_caption = type.Replace("0x", "");

		        	if (rorg_caption.Length<2) {
		        		rorg_caption = "0"+rorg_caption;
		        	}

		        	if (func_caption.Length<2) {
		        		func_caption = "0"+func_caption;
		        	}

		        	if (type_caption.Length<2) {
		        		type_caption = "0"+type_caption;
		        	}

		        	int rorg_id = int.Parse(rorg_caption, System.Globalization.NumberStyles.HexNumber);
		        	int func_id = int.Parse(func_caption, System.Globalization.NumberStyles.HexNumber);
		        	int type_id = int.Parse(type_caption, System.Globalization.NumberStyles.HexNumber);
		        	
					// For A5-02-05 this gives 0xA5020500, which wraps to a negative int, so codes
					// with a high first byte sort ahead of the others. listBox2 is ordered by
					// these keys, so entries appear in EEP order rather than by name. The low byte
					// is left free so that duplicate codes can be made unique by incrementing it.
					int unique_id = (rorg_id << 24) + (func_id << 16) + (type_id << 8);
					while (rorg_func_type_ids.ContainsKey(unique_id)) {
						// if an EEP from another range (e.g. A5-38-05) is used, an exception would be thrown, otherwise
						unique_id++;
					}
					// With no filter, only the first EEP of each device is listed.
					if (currentRorg == null || currentRorg.Equals(String.Empty)) {
		        		rorg_func_type_ids.Add(unique_id, deviceNode.get_text(Constants.lang)+ " {"+rorg_caption+"-"+func_caption+"-"+type_caption+"}");
						break;	//stop looking for more EEPs for this device
		        	} else if (currentRorg.Equals(rorg_caption) && !currentRorg.Equals("A5")) {
		        		rorg_func_type_ids.Add(unique_id, deviceNode.get_text(Constants.lang)+ " {"+rorg_caption+"-"+func_caption+"-"+type_caption+"}");
						break;	//stop looking for more EEPs for this device
		        	} else if (!last.Equals(rorg_caption+func_caption+type_caption) && currentRorg.Equals(rorg_caption) && currentRorg.Equals("A5") && currentFunc.Equals(func_caption) && currentType.Equals(type_caption)) {
		        		rorg_func_type_ids.Add(unique_id, deviceNode.get_text(Constants.lang)+ " {"+rorg_caption+"-"+func_caption+"-"+type_caption+"}");
		        	}

					last = rorg_caption + func_caption + type_caption;
				}
			}
			
			foreach (String deviceNode_text in rorg_func_type_ids.Values)
				listBox2.Items.Insert(j++,deviceNode_text);

			// The previous device selection is restored only while it still falls inside the
			// rebuilt list.
			if (listBox2.Items.Count > selectedSubGroup && listBox2.Items.Count > 0)
			{
				listBox2.SelectedIndex = selectedSubGroup;
			}
		}

		#endregion
		
		#region "Dialog Events" 
		void AddNewDevice_Load(object sender, EventArgs e) {
			// The true and false arguments build the maps for the integrate and emulate roles,
			// both from Constants.xDoc.
			devicesMap_toBeIntegrated = deviceCatalogue.getListOfDeviceGroupNodes(this.dialog, true, Constants.xDoc);
			devicesMap_toBeEmulated = deviceCatalogue.getListOfDeviceGroupNodes(this.dialog, false, Constants.xDoc);

			// Setting Checked in code does not raise the radio buttons' Click handlers, so the
			// lists are filled by the explicit call below.
			if (toBeIntegrated) {
				radioButton1.Checked = true;
				radioButton2.Checked = false;
			} else {
				radioButton1.Checked = false;
				radioButton2.Checked = true;
			}
			update_roleItems();

		}

		/// <summary>
		/// A failure in the lookup or in the catalogue checks shows a warning and turns the result
		/// into Cancel. The dialog closes either way.
		/// </summary>
		void button1_Click(object sender, EventArgs e) {
			try {
				this.deviceNode = get_currentDeviceNode();
				this.DialogResult = DialogResult.OK;
				selectedSubGroup = listBox2.SelectedIndex;

				Boolean isRocker = Constants.settings.deviceCatalogue.isRocker(this.dialog, this.deviceNode);
				Boolean isBidir = Constants.settings.deviceCatalogue.isBidir(this.dialog, this.deviceNode);
				
				Boolean isCheckBoxVisible = true;
	        	// The checkbox counts only for discovered devices that are not rockers, Jalvirix
	        	// or bidirectional; otherwise ReadChipId keeps its value.
	        	if ((isRocker || this.deviceNode.IsJalvirix || isBidir || !isDiscoverMode)) {
	        		isCheckBoxVisible = false;
	        	}
	        	
	        	if (isCheckBoxVisible == true) {
        			this.ReadChipId = checkAddAuto.Checked;
        		}
			} catch {
				MessageBox.Show(Properties.Resources.error29, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.DialogResult = DialogResult.Cancel;
			}
			Close();
		}
		
		/// <summary>
		/// The role is read from radioButton1 alone; the two buttons are treated as exclusive.
		/// </summary>
		private void check_radioButtons() {
			if (radioButton1.Checked) {
				toBeIntegrated = true;
			} else {
				toBeIntegrated = false;
			}
			update_roleItems();
		}
		
		/// <summary>
		/// Despite its name, this handler is wired to listBox1.SelectedIndexChanged, so choosing a
		/// group rebuilds the device list.
		/// </summary>
		void comboBox2_SelectedIndexChanged(object sender, EventArgs e) {
			update_deviceItems();
		}
		
		
		/// <summary>
		/// button2 is the form's Cancel button, so the designer-set DialogResult closes the dialog.
		/// This handler only stops learning and keeps the device index.
		/// </summary>
		void button2_Click(object sender, EventArgs e) {
			LearnTeach.Learning = false;
			selectedSubGroup = listBox2.SelectedIndex;
		}
		
		#endregion

		#region Windows Forms Designer generated code
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNewDeviceList));
			this.panel1 = new System.Windows.Forms.Panel();
			this.checkAddAuto = new System.Windows.Forms.CheckBox();
			this.button3 = new System.Windows.Forms.Button();
			this.panelDiscover = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.listBox2 = new System.Windows.Forms.ListBox();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.label3 = new System.Windows.Forms.Label();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.panelDiscover.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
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
			this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
			// 
			// checkAddAuto
			// 
			resources.ApplyResources(this.checkAddAuto, "checkAddAuto");
			this.checkAddAuto.Checked = true;
			this.checkAddAuto.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkAddAuto.Name = "checkAddAuto";
			this.checkAddAuto.UseVisualStyleBackColor = true;
			// 
			// button3
			// 
			resources.ApplyResources(this.button3, "button3");
			this.button3.Image = global::JaldeLor.Properties.Resources._275broadcast;
			this.button3.Name = "button3";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// panelDiscover
			// 
			resources.ApplyResources(this.panelDiscover, "panelDiscover");
			this.panelDiscover.BackColor = System.Drawing.Color.LightGray;
			this.panelDiscover.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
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
			this.pictureBox1.Image = global::JaldeLor.Properties.Resources.loader;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// listBox2
			// 
			resources.ApplyResources(this.listBox2, "listBox2");
			this.listBox2.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listBox2.FormattingEnabled = true;
			this.listBox2.Name = "listBox2";
			this.listBox2.Click += new System.EventHandler(this.listBox2_Click);
			this.listBox2.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox2_DrawItem);
			// 
			// listBox1
			// 
			resources.ApplyResources(this.listBox1, "listBox1");
			this.listBox1.BackColor = System.Drawing.Color.White;
			this.listBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listBox1.FormattingEnabled = true;
			this.listBox1.Name = "listBox1";
			this.listBox1.Click += new System.EventHandler(this.listBox1_Click);
			this.listBox1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox1_DrawItem);
			this.listBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);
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
			this.radioButton2.Click += new System.EventHandler(this.radioButton2_Click);
			// 
			// radioButton1
			// 
			resources.ApplyResources(this.radioButton1, "radioButton1");
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.TabStop = true;
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.Click += new System.EventHandler(this.radioButton1_Click);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Name = "button2";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// AddNewDeviceList
			// 
			resources.ApplyResources(this, "$this");
			this.AcceptButton = this.button1;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button2;
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddNewDeviceList";
			this.Load += new System.EventHandler(this.AddNewDevice_Load);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panelDiscover.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// A role change starts again at the first group and device before the lists are rebuilt.
		/// </summary>
		private void radioButton1_Click(object sender, EventArgs e)
		{
			selectedGroup = 0;
			selectedSubGroup = 0;
			check_radioButtons();
		}
		
		private void radioButton2_Click(object sender, EventArgs e)
		{
			selectedGroup = 0;
			selectedSubGroup = 0;
			check_radioButtons();
		}
		
		/// <summary>
		/// Picking a group resets the device index, so the next rebuild selects the first device of
		/// that group.
		/// </summary>
		void listBox1_Click(object sender, EventArgs e)
		{
			selectedSubGroup = 0;
		}
		
		/// <summary>
		/// Runs a discovery. Input is locked and the role is forced to integrate, and the filters
		/// are cleared so check_radioButtons first rebuilds the full, unfiltered lists. DoEvents
		/// repaints before the blocking learn call.
		/// </summary>
		void button3_Click(object sender, EventArgs e)
		{
			button3.Enabled = false;
			listBox1.Enabled = false;
			listBox1.BackColor = Color.LightGray;
			listBox2.Enabled = false;
			listBox2.BackColor = Color.LightGray;
			
			radioButton1.Checked = true;
			
			selectedGroup = 0;
			selectedSubGroup = 0;
			
			button1.Enabled = false;
			
			currentRorg = string.Empty;
			currentFunc = string.Empty;
			currentType = string.Empty;
			
			check_radioButtons();
			
			radioButton1.Enabled = false;
			radioButton2.Enabled = false;
			
			Application.DoEvents();
			
			isDiscoverMode = true;
			Constants.IsJalvirixDevice = false;
        	SortedList learnedDevices = LearnTeach.LearnDeviceChipsId(dialog, null, null, 0, false, settings, ref response, panelDiscover, null);
        	if (learnedDevices != null && learnedDevices.Count>0) {
        		ArrayList groupsToBeSeen = new ArrayList();
        		ArrayList nodesToBeSeen = new ArrayList();
        		
        		DeviceNode selectedNode = null;
        		String integratingDeviceName = string.Empty;
				foreach (String deviceLearned in learnedDevices.Keys) {
					// Only the first learned key sets the filters, by taking two characters at
					// offsets 2, 7 and 12. A key laid out as "0xA5-0x02-0x05" gives A5, 02 and 05.
					currentRorg = deviceLearned.ToString().Substring(2,2);
					currentFunc = deviceLearned.ToString().Substring(7,2);
					currentType = deviceLearned.ToString().Substring(12,2);
					break;
				}
        			
	        	// Every learned node marks its parent group as one to keep. The last node that is
	        	// EEP-priority, or any node once IsJalvirixDevice is set, becomes the preferred
	        	// group and device.
	        	foreach (DeviceNode node in learnedDevices.Values) {
	        			groupsToBeSeen.Add (node.Parent.Text);
						nodesToBeSeen.Add (node);
	        			if (node.IsEepPrioritary==true || Constants.IsJalvirixDevice==true) {
	        				integratingDeviceName = node.Parent.Text;
		        			selectedNode = node;
	        			}
				}
	        	
  				// Groups are scanned from the end so that RemoveAt does not shift the indexes
  				// still to be visited. The first kept group met is selected, and a later kept
  				// group replaces it only if its name is found within integratingDeviceName.
  				listBox1.SelectedIndex = 0;
	        	
        		Boolean group_selected = false;
					for (int d=listBox1.Items.Count-1; d >= 0; d--) {
						int index_of = groupsToBeSeen.IndexOf((String)listBox1.Items[d]);
						if (index_of>=0) {
							if (group_selected==false || integratingDeviceName.IndexOf((String)listBox1.Items[d]) >-1) {
								listBox1.SelectedIndex = d;
								group_selected = true;
							}
						} else {
							listBox1.Items.RemoveAt(d);
						}
					}
					
					// When the selection ends at 0 the index may never have changed, so no
					// SelectedIndexChanged rebuild ran. This call rebuilds the list with the new
					// filters applied.
					if (listBox1.SelectedIndex == 0) {
						update_deviceItems();
					}
					
					bool subgroup_selected = false;
  					
					
					if(listBox1.Items.Count>0) {
						for (int d=listBox2.Items.Count-1; d >= 0; d--) {
							// Only the "{...}" part of each caption is searched. A5 entries must
							// contain both the func and type codes, and other entries only the
							// rorg. Entries that do not match are removed, scanning backward for
							// the same reason as above.
							if ((currentRorg.Equals("A5") && ((String) listBox2.Items[d]).Substring(((String) listBox2.Items[d]).IndexOf("{")).IndexOf(currentFunc)>-1 && ((String) listBox2.Items[d]).Substring(((String) listBox2.Items[d]).IndexOf("{")).IndexOf(currentType)>-1) || (!currentRorg.Equals("A5") && ((String) listBox2.Items[d]).Substring(((String) listBox2.Items[d]).IndexOf("{")).IndexOf(currentRorg)>-1)) {
					        	if (subgroup_selected == false || selectedNode == null || ((String)listBox2.Items[d]).IndexOf(selectedNode.get_text(Constants.lang))>-1) {
					        		this.listBox2.SelectedIndex = d;
					        		subgroup_selected = true;
					        	}
							} else {
								listBox2.Items.RemoveAt(d);
							}
						}
					}
        	}
        	// Controls are re-enabled whether or not anything was learned. The radio buttons stay
        	// disabled, so the role stays fixed after a discovery.
        	listBox2.Enabled = true;
			listBox2.BackColor = Color.White;
			
			listBox1.Enabled = true;
			listBox1.BackColor = Color.White;
			
			panelDiscover.Visible = false;
			
			button1.Enabled = true;
			
			Application.DoEvents();
			
			button3.Enabled = true;
			this.Cursor = System.Windows.Forms.Cursors.Default;
		}
		
		/// <summary>
		/// Picking a device by hand clears the chip-id flag; button1_Click may then set it again
		/// from the checkbox.
		/// </summary>
		void listBox2_Click(object sender, EventArgs e)
		{
			readChipId = false;
		}
		
		/// <summary>
		/// For the selected item the Selected flag is cleared with XOR, so DrawBackground paints
		/// the supplied teal colour instead of the system highlight. White text is drawn over it.
		/// </summary>
		void listBox1_DrawItem(object sender, DrawItemEventArgs e) {
	    	if (e.Index < 0) return;
	    	
			Brush textBrush = Brushes.Black;
			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
			    e = new DrawItemEventArgs(e.Graphics,
			                              e.Font,
			                              e.Bounds,
			                              e.Index,
			                              e.State ^ DrawItemState.Selected,
			                              Color.White, //Choose the color
			                              Color.FromArgb(12,132,126));       // Choose the color
				textBrush = Brushes.White;
			}
			
			// Fill the background
			e.DrawBackground();
			
			// Draw the String
			 e.Graphics.DrawString(listBox1.Items[e.Index].ToString(),
			                       e.Font,
			                       textBrush,
			                       e.Bounds, StringFormat.GenericDefault);
			
			e.DrawFocusRectangle();
	    }
		
		/// <summary>
		/// Drawn the same way as listBox1, so the selected device appears in white on teal.
		/// </summary>
		void listBox2_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0) return;
	    	
			Brush textBrush = Brushes.Black;
			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
			    e = new DrawItemEventArgs(e.Graphics,
			                              e.Font,
			                              e.Bounds,
			                              e.Index,
			                              e.State ^ DrawItemState.Selected,
			                              Color.White, //Choose the color
			                              Color.FromArgb(12,132,126));       // Choose the color
				textBrush = Brushes.White;
			}
			
			// Fill the background
			e.DrawBackground();
			
			// Draw the String
			 e.Graphics.DrawString(listBox2.Items[e.Index].ToString(),
			                       e.Font,
			                       textBrush,
			                       e.Bounds, StringFormat.GenericDefault);
			
			e.DrawFocusRectangle();
		}

		
		private void panel1_Paint(object sender, PaintEventArgs e)
		{
		
		}
	}
}
