/*
 * A dialog for removing up to five chip IDs from a node, shown as read-only text boxes that can
 * each be emptied with its own trash button. The caller fills the boxes through InitializeFields,
 * which must run before the OK handler, since that handler reads the shared eepList array. Each
 * clear button empties one box and raises the change flag. OK then writes the cleared slots back
 * into every entry of that array, marks those entries for transfer and closes with
 * DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeLor.Model;

namespace JaldeLor
{
    public class DeleteChipDialog : Form
    {
        /// <summary>
        /// Caller-owned settings array, changed in place by the OK handler; no copy is made.
        /// </summary>
        private SettingEEP_v2[] eepList;
        /// <summary>
        /// Set only when a clear button empties a box that had text; clicking on an already empty
        /// box leaves it unchanged.
        /// </summary>
        private Boolean hasChanged = false;
        private Panel panelDeleteChip;
        private Button button15;
        private Button button12;
        private Button button11;
        private Button button10;
        private Button button9;
        private Button button8;
        private TextBox textPanelChip5;
        private TextBox textPanelChip4;
        private TextBox textPanelChip3;
        private TextBox textPanelChip2;
        private TextBox textPanelChip1;
        private Label label8;
        private Label label7;
        private Label label6;
        private Label label5;
        private Label label4;
        private Label lblDeleteNodeName;
        public Boolean HasChanged
        {
            get { return hasChanged; }
            set { hasChanged = value; }
        }

        /// <summary>
        /// With the value 1, the Load handler disables slots 2 to 5; any other value leaves all
        /// five slots enabled.
        /// </summary>
        private int maxChipIds = 1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public DeleteChipDialog()
        {
            InitializeComponent();
            this.Icon = Constants.GetFormIco();
        }        

        /// <summary>
        /// Empty strings mark slots that are already free, because the OK handler treats empty text
        /// as a cleared slot.
        /// </summary>
        public void InitializeFields(String nodeName, String chip1, String chip2, String chip3, String chip4, String chip5, SettingEEP_v2[] eepList, int maxChipIds)
        {
            lblDeleteNodeName.Text = nodeName;

            this.textPanelChip1.Text = chip1;
            this.textPanelChip2.Text = chip2;
            this.textPanelChip3.Text = chip3;
            this.textPanelChip4.Text = chip4;
            this.textPanelChip5.Text = chip5;

            this.eepList = eepList;
            this.maxChipIds = maxChipIds;
        }

        private void button16_Click_1(object sender, EventArgs e)
        {
            panelDeleteChip.Visible = false;
        }

        /// <summary>
        /// Slot 1 maps to chipIDs[0]. Its handler and the next four differ only in the box they
        /// clear.
        /// </summary>
        private void button9_Click(object sender, EventArgs e)
        {
            if(!textPanelChip1.Text.Equals(string.Empty))
                hasChanged = true;

            textPanelChip1.Text = "";
        }

        private void button10_Click(object sender, EventArgs e)
        {
            if (!textPanelChip2.Text.Equals(string.Empty))
                hasChanged = true;

            textPanelChip2.Text = "";
        }

        private void button11_Click(object sender, EventArgs e)
        {
            if (!textPanelChip3.Text.Equals(string.Empty))
                hasChanged = true;

            textPanelChip3.Text = "";
        }

        private void button12_Click(object sender, EventArgs e)
        {
            if (!textPanelChip4.Text.Equals(string.Empty))
                hasChanged = true;

            textPanelChip4.Text = "";
        }

        private void button15_Click(object sender, EventArgs e)
        {
            if (!textPanelChip5.Text.Equals(string.Empty))
                hasChanged = true;

            textPanelChip5.Text = "";
        }

        /// <summary>
        /// Example: chip1 holds text and chip2 was cleared, so chipIDs[1].Used becomes false and
        /// chipIDs[0] keeps its current value. No slot is ever set back to used.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < eepList.Length; i++)
            {
                // Entries without an rx channel are skipped and are not marked for transfer.
                if (eepList[i].rxChannel_v2 != null)
                {
                    // Each chipIDs array needs at least five elements, because all five slots are
                    // indexed even when maxChipIds is 1.
                    if (textPanelChip1.Text.Equals(string.Empty))
                    {
                        eepList[i].rxChannel_v2.chipIDs[0].Used = false;
                    }
                    if (textPanelChip2.Text.Equals(string.Empty))
                    {
                        eepList[i].rxChannel_v2.chipIDs[1].Used = false;
                    }
                    if (textPanelChip3.Text.Equals(string.Empty))
                    {
                        eepList[i].rxChannel_v2.chipIDs[2].Used = false;
                    }
                    if (textPanelChip4.Text.Equals(string.Empty))
                    {
                        eepList[i].rxChannel_v2.chipIDs[3].Used = false;
                    }
                    if (textPanelChip5.Text.Equals(string.Empty))
                    {
                        eepList[i].rxChannel_v2.chipIDs[4].Used = false;
                    }

                    // Set on every entry that has an rx channel, even if no box was cleared.
                    eepList[i].rxChannel_v2.chipIDsMustBeTransferred = true;
                }
            }

            // Setting DialogResult lets ShowDialog return OK. The explicit Close ends the dialog
            // right away.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Runs on first show, so values from InitializeFields are already in place when it is
        /// called before ShowDialog.
        /// </summary>
        private void DeleteChipDialog_Load(object sender, EventArgs e)
        {
            if (maxChipIds == 1)
            {
                this.textPanelChip2.BackColor = Color.DarkGray;
                this.textPanelChip2.Enabled = false;
                this.button10.Enabled = false;

                this.textPanelChip3.BackColor = Color.DarkGray;
                this.textPanelChip3.Enabled = false;
                this.button11.Enabled = false;

                this.textPanelChip4.BackColor = Color.DarkGray;
                this.textPanelChip4.Enabled = false;
                this.button12.Enabled = false;

                this.textPanelChip5.BackColor = Color.DarkGray;
                this.textPanelChip5.Enabled = false;
                this.button15.Enabled = false;
            }

            // Puts focus on the OK button, so the Enter key confirms.
            button8.Focus();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The chip text boxes are ReadOnly, so the trash buttons are the only way to change them.
        /// </summary>
        private void InitializeComponent()
        {
           System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteChipDialog));
           this.panelDeleteChip = new System.Windows.Forms.Panel();
           this.button15 = new System.Windows.Forms.Button();
           this.button12 = new System.Windows.Forms.Button();
           this.button11 = new System.Windows.Forms.Button();
           this.button10 = new System.Windows.Forms.Button();
           this.button9 = new System.Windows.Forms.Button();
           this.button8 = new System.Windows.Forms.Button();
           this.textPanelChip5 = new System.Windows.Forms.TextBox();
           this.textPanelChip4 = new System.Windows.Forms.TextBox();
           this.textPanelChip3 = new System.Windows.Forms.TextBox();
           this.textPanelChip2 = new System.Windows.Forms.TextBox();
           this.textPanelChip1 = new System.Windows.Forms.TextBox();
           this.label8 = new System.Windows.Forms.Label();
           this.label7 = new System.Windows.Forms.Label();
           this.label6 = new System.Windows.Forms.Label();
           this.label5 = new System.Windows.Forms.Label();
           this.label4 = new System.Windows.Forms.Label();
           this.lblDeleteNodeName = new System.Windows.Forms.Label();
           this.panelDeleteChip.SuspendLayout();
           this.SuspendLayout();
           // 
           // panelDeleteChip
           // 
           resources.ApplyResources(this.panelDeleteChip, "panelDeleteChip");
           this.panelDeleteChip.BackColor = System.Drawing.SystemColors.Control;
           this.panelDeleteChip.Controls.Add(this.button15);
           this.panelDeleteChip.Controls.Add(this.button12);
           this.panelDeleteChip.Controls.Add(this.button11);
           this.panelDeleteChip.Controls.Add(this.button10);
           this.panelDeleteChip.Controls.Add(this.button9);
           this.panelDeleteChip.Controls.Add(this.button8);
           this.panelDeleteChip.Controls.Add(this.textPanelChip5);
           this.panelDeleteChip.Controls.Add(this.textPanelChip4);
           this.panelDeleteChip.Controls.Add(this.textPanelChip3);
           this.panelDeleteChip.Controls.Add(this.textPanelChip2);
           this.panelDeleteChip.Controls.Add(this.textPanelChip1);
           this.panelDeleteChip.Controls.Add(this.label8);
           this.panelDeleteChip.Controls.Add(this.label7);
           this.panelDeleteChip.Controls.Add(this.label6);
           this.panelDeleteChip.Controls.Add(this.label5);
           this.panelDeleteChip.Controls.Add(this.label4);
           this.panelDeleteChip.Controls.Add(this.lblDeleteNodeName);
           this.panelDeleteChip.Name = "panelDeleteChip";
           // 
           // button15
           // 
           resources.ApplyResources(this.button15, "button15");
           this.button15.Image = global::JaldeLor.Properties.Resources.trash2;
           this.button15.Name = "button15";
           this.button15.UseVisualStyleBackColor = true;
           this.button15.Click += new System.EventHandler(this.button15_Click);
           // 
           // button12
           // 
           resources.ApplyResources(this.button12, "button12");
           this.button12.Image = global::JaldeLor.Properties.Resources.trash2;
           this.button12.Name = "button12";
           this.button12.UseVisualStyleBackColor = true;
           this.button12.Click += new System.EventHandler(this.button12_Click);
           // 
           // button11
           // 
           resources.ApplyResources(this.button11, "button11");
           this.button11.Image = global::JaldeLor.Properties.Resources.trash2;
           this.button11.Name = "button11";
           this.button11.UseVisualStyleBackColor = true;
           this.button11.Click += new System.EventHandler(this.button11_Click);
           // 
           // button10
           // 
           resources.ApplyResources(this.button10, "button10");
           this.button10.Image = global::JaldeLor.Properties.Resources.trash2;
           this.button10.Name = "button10";
           this.button10.UseVisualStyleBackColor = true;
           this.button10.Click += new System.EventHandler(this.button10_Click);
           // 
           // button9
           // 
           resources.ApplyResources(this.button9, "button9");
           this.button9.Image = global::JaldeLor.Properties.Resources.trash2;
           this.button9.Name = "button9";
           this.button9.UseVisualStyleBackColor = true;
           this.button9.Click += new System.EventHandler(this.button9_Click);
           // 
           // button8
           // 
           resources.ApplyResources(this.button8, "button8");
           this.button8.Name = "button8";
           this.button8.UseVisualStyleBackColor = true;
           this.button8.Click += new System.EventHandler(this.button8_Click);
           // 
           // textPanelChip5
           // 
           resources.ApplyResources(this.textPanelChip5, "textPanelChip5");
           this.textPanelChip5.BackColor = System.Drawing.Color.White;
           this.textPanelChip5.Name = "textPanelChip5";
           this.textPanelChip5.ReadOnly = true;
           // 
           // textPanelChip4
           // 
           resources.ApplyResources(this.textPanelChip4, "textPanelChip4");
           this.textPanelChip4.BackColor = System.Drawing.Color.White;
           this.textPanelChip4.Name = "textPanelChip4";
           this.textPanelChip4.ReadOnly = true;
           // 
           // textPanelChip3
           // 
           resources.ApplyResources(this.textPanelChip3, "textPanelChip3");
           this.textPanelChip3.BackColor = System.Drawing.Color.White;
           this.textPanelChip3.Name = "textPanelChip3";
           this.textPanelChip3.ReadOnly = true;
           // 
           // textPanelChip2
           // 
           resources.ApplyResources(this.textPanelChip2, "textPanelChip2");
           this.textPanelChip2.BackColor = System.Drawing.Color.White;
           this.textPanelChip2.Name = "textPanelChip2";
           this.textPanelChip2.ReadOnly = true;
           // 
           // textPanelChip1
           // 
           resources.ApplyResources(this.textPanelChip1, "textPanelChip1");
           this.textPanelChip1.BackColor = System.Drawing.Color.White;
           this.textPanelChip1.Name = "textPanelChip1";
           this.textPanelChip1.ReadOnly = true;
           // 
           // label8
           // 
           resources.ApplyResources(this.label8, "label8");
           this.label8.Name = "label8";
           // 
           // label7
           // 
           resources.ApplyResources(this.label7, "label7");
           this.label7.Name = "label7";
           // 
           // label6
           // 
           resources.ApplyResources(this.label6, "label6");
           this.label6.Name = "label6";
           // 
           // label5
           // 
           resources.ApplyResources(this.label5, "label5");
           this.label5.Name = "label5";
           // 
           // label4
           // 
           resources.ApplyResources(this.label4, "label4");
           this.label4.Name = "label4";
           // 
           // lblDeleteNodeName
           // 
           resources.ApplyResources(this.lblDeleteNodeName, "lblDeleteNodeName");
           this.lblDeleteNodeName.BackColor = System.Drawing.SystemColors.Control;
           this.lblDeleteNodeName.Name = "lblDeleteNodeName";
           // 
           // DeleteChipDialog
           // 
           resources.ApplyResources(this, "$this");
           this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
           this.Controls.Add(this.panelDeleteChip);
           this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
           this.MaximizeBox = false;
           this.MinimizeBox = false;
           this.Name = "DeleteChipDialog";
           this.Load += new System.EventHandler(this.DeleteChipDialog_Load);
           this.panelDeleteChip.ResumeLayout(false);
           this.panelDeleteChip.PerformLayout();
           this.ResumeLayout(false);
        }
    }
}
