/*
 * Lets the user pick a teach-in count from a drop-down of three resource-defined items and reports
 * the choice through TeachNum. The OK button converts the selected item's text to a 16-bit number,
 * stores it in teachNum and closes the form. Cancel sets teachNum to zero and closes. A hint panel
 * appears while the mouse moves over the drop-down and is hidden when the mouse leaves or a button
 * is released over it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EIBA.Interop.EtecFwk;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecDOM.KNX;
using EIBA.Interop.EtecHawk;
using JaldeLor.Model;

namespace JaldeLor
{
    public class TeachInProcedureDialog : Form
    {
        private Button button1;
        private Button button2;
        private Label label1;
        private Label label2;
        private Label label3;
        private Panel panel1;
        private ComboBox comboBox1;
        private Label label4;
        private Panel panelToolTip;
        private Label label5;
        private Label label7;
        private Label label6;
        /// <summary>
        /// InitializeComponent never assigns components, so it stays null and Dispose only reaches
        /// the base call.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The number of 4BS to teach in.
        /// </summary>
        private int teachNum;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JaldeLor.TeachInProcedureDialog));
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.panelToolTip = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panelToolTip.SuspendLayout();
            this.SuspendLayout();

            // button1
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);

            // button2
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);

            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";

            // label2
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";

            // label3
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";

            // panel1
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.comboBox1);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Name = "panel1";

            // comboBox1
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            resources.GetString("comboBox1.Items"),
            resources.GetString("comboBox1.Items1"),
            resources.GetString("comboBox1.Items2")});
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.MouseLeave += new System.EventHandler(this.comboBox1_MouseLeave);
            this.comboBox1.MouseHover += new System.EventHandler(this.comboBox1_MouseHover);
            this.comboBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.comboBox1_MouseMove);
            this.comboBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.comboBox1_MouseUp);

            // label4
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";

            // panelToolTip
            resources.ApplyResources(this.panelToolTip, "panelToolTip");
            this.panelToolTip.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.panelToolTip.Controls.Add(this.label7);
            this.panelToolTip.Controls.Add(this.label6);
            this.panelToolTip.Controls.Add(this.label5);
            this.panelToolTip.Name = "panelToolTip";

            // label7
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";

            //label6
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this.label6.Click += new System.EventHandler(this.label6_Click);


            //label5
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";

            //TeachInProcedureDialog
            this.AcceptButton = this.button1;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.Controls.Add(this.panelToolTip);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TeachInProcedureDialog";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelToolTip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The number of 4BS to teach in.
        /// </summary>
        public int TeachNum
        {
            get { return teachNum; }
            set { teachNum = value; }
        }

        /// <summary>
        /// Constructor of the dialog.
        /// Sets the position of the dialog and sets the selected 
        /// combox item to the first item.
        /// </summary>
        public TeachInProcedureDialog()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterParent;
            // Selecting the first item here means button1_Click always has a selected item's text
            // to convert.
            comboBox1.SelectedIndex = 0;
            Icon = Constants.GetFormIco();

        }

        private void comboBox1_MouseHover(object sender, EventArgs e)
        {

        }

        private void comboBox1_MouseLeave(object sender, EventArgs e)
        {
            panelToolTip.Visible = false;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Convert.ToInt16 throws a FormatException if the item text is not numeric; the short
            // result widens into the int field.
            this.teachNum = System.Convert.ToInt16(comboBox1.Text);
            this.Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // After Cancel, TeachNum reads zero. Closing through the title bar runs neither
            // handler and leaves teachNum as it was.
            this.teachNum = 0;
            this.Close();
        }

        private void comboBox1_MouseMove(object sender, MouseEventArgs e)
        {
            // The hint is shown on MouseMove because the MouseHover handler is empty.
            panelToolTip.Visible = true;
        }

        private void comboBox1_MouseUp(object sender, MouseEventArgs e)
        {
            // The next MouseMove over the drop-down shows the hint again.
            panelToolTip.Visible = false;
        }

        private void label6_Click(object sender, EventArgs e)
        {

        }
    }
}
