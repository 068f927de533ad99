using System;
using System.Drawing;
using System.Windows.Forms;
using EIBA.Interop.EtecDOM;
using EvneNia.Properties;

namespace EvneNia
{
    /// <summary>
    /// Asks the user to confirm that the device data of the given device is converted. Shows the
    /// device's name and the name of its application program; the device may be null.
    /// </summary>
    public class UserConfirmDialog : Form
    {
        private readonly Label _headline = new Label();
        private readonly Label _hint = new Label();
        private readonly Label _deviceLabel = new Label();
        private readonly Label _deviceName = new Label();
        private readonly Label _programLabel = new Label();
        private readonly Label _programName = new Label();
        private readonly Button _okButton = new Button();
        private readonly Button _abortButton = new Button();

        /// <summary>
        /// ctor builds the dialog for the device
        /// </summary>
        /// <param name="device">device whose data is to be converted, may be null</param>
        public UserConfirmDialog(IDevice device)
        {
            Text = Resources.GmaEtsPlugin_ConfirmDialog_Headline;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(440, 220);

            _headline.Text = Resources.GmaEtsPlugin_ConfirmDialog_Headline;
            _headline.Font = new Font(Font, FontStyle.Bold);
            _headline.SetBounds(12, 12, 416, 20);

            _hint.Text = Resources.GmaEtsPlugin_ConfirmDialog_Hint;
            _hint.SetBounds(12, 40, 416, 60);

            _deviceLabel.Text = Resources.GmaEtsPlugin_ConfirmDialog_Device_Label;
            _deviceLabel.SetBounds(12, 108, 140, 20);
            _deviceName.Text = device != null ? device.Name : "";
            _deviceName.SetBounds(156, 108, 272, 20);

            _programLabel.Text = Resources.GmaEtsPlugin_ConfirmDialog_Program_Label;
            _programLabel.SetBounds(12, 132, 140, 20);
            _programName.Text = device != null && device.ApplicationProgram != null ? device.ApplicationProgram.Name : "";
            _programName.SetBounds(156, 132, 272, 20);

            // OK confirms, Abort (also Escape or closing the window) leaves Confirmed false.
            _okButton.Text = Resources.GmaEtsPlugin_ConfirmDialog_Button_OK;
            _okButton.SetBounds(252, 180, 84, 28);
            _okButton.Click += (sender, e) => { Confirmed = true; DialogResult = DialogResult.OK; };

            _abortButton.Text = Resources.GmaEtsPlugin_ConfirmDialog_Button_ABORT;
            _abortButton.SetBounds(344, 180, 84, 28);
            _abortButton.Click += (sender, e) => { Confirmed = false; DialogResult = DialogResult.Abort; };

            AcceptButton = _okButton;
            CancelButton = _abortButton;
            Controls.AddRange(new Control[] { _headline, _hint, _deviceLabel, _deviceName, _programLabel, _programName, _okButton, _abortButton });
        }

        /// <summary>
        /// true only when the user pressed OK
        /// </summary>
        public bool Confirmed { get; private set; }
    }
}
