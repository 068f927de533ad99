/*
 * Modal progress form that, once shown, runs one of four long operations chosen by the mode passed
 * in, then closes itself. The work runs synchronously on the UI thread inside the Shown handler.
 * The form passes itself to the operation so that code can call setProgressPercent as it goes. Any
 * exception is caught and kept in resultingException for the caller to inspect after the form
 * closes.
 */
using System;
using System.Windows.Forms;
using JaldeLor.Model;

namespace JaldeLor.Dialogs
{
    /// <summary>
    /// Modal dialog showing the progress of a long running operation.
    /// </summary>
    public partial class RunningDialog : Form
    {
        public enum RunningDialogMode
        {
            OFFER_IMPORT_CHIPIDS,
            OFFER_EXPORT_CHIPIDS,
            SAVE_SETTING_IN_DB_AND_UPDATE_ETS,
            FLUSH_CONFIGURATIONTABLES_TO_DEVICE
        }

        private RunningDialogMode mode;
        private configuration dialog;
        private Settings_v2 settings;
        private EIBA.Interop.EtecDOM.IDevice theDevice;
        private bool partialDownload;

        /// <summary>
        /// exception raised during the operation, null if none
        /// </summary>
        public Exception resultingException;

        public RunningDialog(string info, RunningDialogMode mode, configuration dialog, EIBA.Interop.EtecDOM.IDevice theDevice, Settings_v2 settings, bool partialDownload)
        {
            InitializeComponent();
            lblImportSendConf.Text = info;
            this.mode = mode;
            this.dialog = dialog;
            this.settings = settings;
            this.theDevice = theDevice;
            setProgressPercent(0);
            this.partialDownload = partialDownload;
            resultingException = null;
        }

        /// <summary>
        /// Runs in the Shown event, so the form is already visible before the blocking work starts;
        /// the wait cursor stays until the operation finishes or throws.
        /// </summary>
        private void RunningDialog_Shown(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                switch (mode)
                {
                    case RunningDialogMode.OFFER_IMPORT_CHIPIDS:
                        dialog.offer_import_chipIDs(this);
                        break;
                    case RunningDialogMode.OFFER_EXPORT_CHIPIDS:
                        dialog.offer_export_chipIDs(this);
                        break;
                    case RunningDialogMode.SAVE_SETTING_IN_DB_AND_UPDATE_ETS:
                        // DoEvents lets pending paint messages run, so the label and bar are drawn
                        // before the save call blocks the UI thread.
                        Application.DoEvents();
                        dialog.save_settings_in_DB(theDevice, settings);
                        Application.DoEvents();
                        dialog.update_ETSdevice(this);
                        break;
                    case RunningDialogMode.FLUSH_CONFIGURATIONTABLES_TO_DEVICE:
                        DeviceConfigurationTables.flushConfigurationTablesToDevice(dialog, settings, this, partialDownload);
                        break;
                }
                // Reached only when the operation did not throw, so a failed run leaves the bar at
                // its last reported value.
                setProgressPercent(100);
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                // Caught rather than rethrown so the form still restores the cursor and closes;
                // the caller reads this field once the form has closed.
                resultingException = ex;
            }
            this.Cursor = Cursors.Default;
            Close();
        }

        /// <summary>
        /// The designer sets the bar range to 0..100, so callers pass a percentage in that range;
        /// the label shows the same number.
        /// </summary>
        public void setProgressPercent(int progressPercent)
        {
            smoothProgressBar1.Value = progressPercent;
            lblPercent.Text = progressPercent.ToString();
        }
    }
}
