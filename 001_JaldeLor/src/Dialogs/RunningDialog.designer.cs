using System;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeLor.Dialogs
{
    public partial class RunningDialog
	{
		private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunningDialog));
            this.panelImpSendInf = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.lblPercent = new System.Windows.Forms.Label();
            this.smoothProgressBar1 = new JaldeLor.SmoothProgressBar();
            this.lblImportSendConf = new System.Windows.Forms.Label();
            this.panelImpSendInf.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelImpSendInf
            // 
            resources.ApplyResources(this.panelImpSendInf, "panelImpSendInf");
            this.panelImpSendInf.Controls.Add(this.label2);
            this.panelImpSendInf.Controls.Add(this.lblPercent);
            this.panelImpSendInf.Controls.Add(this.smoothProgressBar1);
            this.panelImpSendInf.Controls.Add(this.lblImportSendConf);
            this.panelImpSendInf.Name = "panelImpSendInf";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // lblPercent
            // 
            resources.ApplyResources(this.lblPercent, "lblPercent");
            this.lblPercent.Name = "lblPercent";
            // 
            // smoothProgressBar1
            // 
            resources.ApplyResources(this.smoothProgressBar1, "smoothProgressBar1");
            this.smoothProgressBar1.Maximum = 100;
            this.smoothProgressBar1.Minimum = 0;
            this.smoothProgressBar1.Name = "smoothProgressBar1";
            this.smoothProgressBar1.ProgressBarColor = System.Drawing.SystemColors.ControlDarkDark;
            this.smoothProgressBar1.Value = 0;
            // 
            // lblImportSendConf
            // 
            resources.ApplyResources(this.lblImportSendConf, "lblImportSendConf");
            this.lblImportSendConf.Name = "lblImportSendConf";
            // 
            // RunningDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelImpSendInf);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RunningDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.RunningDialog_Shown);
            this.panelImpSendInf.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel panelImpSendInf;
        private System.Windows.Forms.Label lblImportSendConf;
        private SmoothProgressBar smoothProgressBar1;
        private Label label2;
        private Label lblPercent;

    }
}
