/*
 * Modal dialog that asks for a hexadecimal chip ID. Keystrokes are filtered to hex digits, and the
 * OK button uppercases and validates the whole text. On success it stores the text in chipId,
 * which the caller reads through ChipId after the form closes.
 */
using System;
using System.Windows.Forms;

namespace JaldeLor
{
    public class AddChipIdDialog : Form
    {
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label labelEEP;

        /// <summary>
        /// Stays null unless OK succeeds or the setter is used; an accepted empty box stores an
        /// empty string, which is distinct from null.
        /// </summary>
        private String chipId;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddChipIdDialog));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.labelEEP = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // labelEEP
            // 
            resources.ApplyResources(this.labelEEP, "labelEEP");
            this.labelEEP.Name = "labelEEP";
            // 
            // AddChipIdDialog
            // 
            this.AcceptButton = this.button1;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.Controls.Add(this.labelEEP);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddChipIdDialog";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public String ChipId
        {
            get
            {
                return this.chipId;
            }
            set
            {
                this.chipId = value;
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public AddChipIdDialog(String eep)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.labelEEP.Text = eep;
            Icon = Constants.GetFormIco();
        }

        /// <summary>
        /// Accepts an empty box or one made only of hex digits: "1a2b" becomes "1A2B" and is
        /// stored. Anything else shows an error, reselects the text and keeps the dialog open.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text.ToUpper();
            if ((textBox1.Text.Equals(String.Empty)) || (this.OnlyHexInString(textBox1.Text)))
            {
                chipId = textBox1.Text;
                this.Close();
            }
            else
            {
                MessageBox.Show("ERROR: Introduced Value is not a valid hexadecimal number", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                textBox1.SelectAll();
                textBox1.Focus();
            }
            
        }

        /// <summary>
        /// \A and \Z make the whole string match, and + needs at least one digit, so the caller
        /// checks the empty case separately.
        /// </summary>
        private Boolean OnlyHexInString(String test)
        {
            // For C-style hex notation (0xFF) you can use @"\A\b(0[xX])?[0-9a-fA-F]+\b\Z"  
            return System.Text.RegularExpressions.Regex.IsMatch(test, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Swallows every character except 0-9, a-f, A-F and backspace (char 8).
            if (!(e.KeyChar >= 'a' && e.KeyChar <= 'f') && !(e.KeyChar >= '0' && e.KeyChar <= '9') && e.KeyChar != 8 && !(e.KeyChar >= 'A' && e.KeyChar <= 'F'))
            {
                e.Handled = true;
                return;
            }
        }

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
