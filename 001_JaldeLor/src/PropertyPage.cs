using System;
using System.Windows.Forms;


namespace JaldeLor
{
    /// <summary>
    /// The plug-in property page form. It only sets the vendor icon on top of the designer layout.
    /// </summary>
    public class PropertyPage : Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(127, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Pàgina creada pel plug-in";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(156, 75);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // PropertyPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Name = "PropertyPage";
            this.Text = "PropertyPage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public PropertyPage()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // we personalize the Property page 
            this.Icon = Constants.GetFormIco();
        }

        private void button1_Click(object sender, EventArgs e)
        {

        }

    }
}
