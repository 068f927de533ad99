using System;

using System.Windows.Forms;
using System.Runtime.InteropServices;

using EIBA.Interop.EtecDOM;
using System.Threading;
using System.Globalization;

using JaldeLor.Model;
using static JaldeLor.MyExceptions;

namespace JaldeLor
{    
    // Klassenadapter für die IDeviceParameterDialog-Schnittstelle
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("187D2432-49B1-457F-9BD1-F960C8C3BAD0")]
    public class UiPlugInAdapter :
        IDeviceParameterDialog
        , IDataPluginDeviceImportExportEvent
        , IDataPluginDeviceEvent
    {
        public configuration dialog; //public for easier manipulation of Done button
        /// <summary>
        /// Static, so it is shared by every adapter instance. It is set when ShowModal starts, and
        /// cleared only if no handled warning or error occurred.
        /// </summary>
        private static bool _pluginOpen = false;
        private IDevice _theDevice;




        #region constructor_and_destructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public UiPlugInAdapter()
            : base()
        {
            #region set the correct languages
            // set the correct cultures (language environment) for the current thread (ETS3 is a multi-threaded application: Hawk, Comright are separated threads)
            CultureInfo culture = new System.Globalization.CultureInfo((int)Ets3Helper.CurrentRunningEts3Language); // language is read from the infrastructure via P/Invoke
            // A culture name shorter than two characters makes Substring throw. The exception is
            // swallowed, and the static Constants.lang keeps its previous value.
            try
            {
                Constants.lang = culture.Name.Substring(0, 2).ToLower();
            }
            catch { }
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Application.CurrentCulture = culture;
            // Every new adapter instance sets these again for the thread that creates it.
            InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(culture);
            #endregion
        }
        #endregion


        #region IDeviceParameterDialog_imlementation
        #region SetObjects
        /// <summary>
        /// The IDeviceParameterDialog::SetObjects() interface method.
        /// ETS calls this method after construction of the object.
        /// </summary>
        /// <param name="cObjects">number of objects; must be = 1</param>
        /// <param name="theDevice">pointer to an IDevice</param>
        public void SetObjects(uint cObjects, ref object theDevice)
        {
            // Argument errors are rethrown unchanged to the caller.
            try
            {
                // Exactly one object must be passed, and it must implement IDevice.
                if (cObjects != 1)
                    throw new ArgumentException("cObjects must be exactly 1", "cObjects");

                if (!(theDevice is IDevice))
                    throw new ArgumentException("the ppUnk object must implement IDevice ", "ppUnk");

                _theDevice = (IDevice)theDevice;

                // _theDevice now points to the device we have to handle
            }
            catch (Exception /* e */)
            {
                throw;
            }
        } //public void SetObjects(uint cObjects, ref object theDevice)
        #endregion


        #region areParametersDownloaded
        /// <summary>
        /// Reads the settings of the given device from the database and
        /// checks whether they are synchronized with the device.
        /// </summary>
        /// <param name="_theDevice">the device</param>
        /// <param name="idevExtData">the extended data of the device</param>
        /// <returns>true if the device is synchronized, false otherwise or on error</returns>
        public bool areParametersDownloaded(IDevice _theDevice, IDeviceExtData idevExtData)
        {
            // Sets the static Constants._theDevice and Constants.settings as a side effect. Any
            // exception gives false, so "not synchronized" and "error" look the same to the
            // caller.
            try
            {
                configuration dialog = new configuration();
                Constants._theDevice = _theDevice;
                Constants.settings = dialog.get_settings_from_DB(idevExtData);

                if (configuration.deviceIsSync(dialog, Constants.settings))
                    return true;
                else
                    return false;
            } //try
            catch (Exception)
            {
                return false;
            }
        } //public bool areParametersDownloaded(...)
        #endregion


        #region getSettingsFromDatabase
        /// <summary>
        /// Reads the settings of the given device from the database.
        /// </summary>
        /// <param name="_theDevice">the device</param>
        /// <param name="idevExtData">the extended data of the device</param>
        /// <returns>the settings, or null on error</returns>
        public Settings_v2 getSettingsFromDatabase(IDevice _theDevice, IDeviceExtData idevExtData)
        {
            // Same static side effects as areParametersDownloaded. Any exception gives null, which
            // OnAddDevice treats as "no settings".
            try
            {
                configuration dialog = new configuration();
                Constants._theDevice = _theDevice;
                Constants.settings = dialog.get_settings_from_DB(idevExtData);

                return Constants.settings;
            } //try
            catch (Exception)
            {
                return null;
            }
        } //public Settings_v2 getSettingsFromDatabase(...)
        #endregion


        #region saveSettingsToDatabase
        /// <summary>
        /// Saves the given settings of the device into the database.
        /// </summary>
        /// <param name="_theDevice">the device</param>
        /// <param name="settings">the settings to save</param>
        /// <returns>true if saved, false on error</returns>
        public bool saveSettingsToDatabase(IDevice _theDevice, Settings_v2 settings)
        {
            // The dialog is created only to reach save_settings_in_DB. Constants._theDevice still
            // points to this device afterwards.
            try
            {
                configuration dialog = new configuration();
                Constants._theDevice = _theDevice;
                
                //save
                dialog.save_settings_in_DB(_theDevice, settings);

                //return
                return true;
            } //try
            catch (Exception)
            {
                return false;
            }
        } //public bool saveSettingsToDatabase(...)
        #endregion


        #region showModal
        /// <summary>
        /// The IDeviceParameterDialog::ShowModal() interface method. Here the main work is done!
        /// ETS calls this method when it is time to display the dialog.
        /// </summary>
        /// <param name="hWndOwner">handle of the parent window (= the ETS main window)</param>
        public void ShowModal(ref _RemotableHandle hWndOwner)
        {
            // Decides in finally whether _pluginOpen is cleared; other exceptions are rethrown
            // after finally has run.
            bool isException = false;
            try
            {
                // Needs a prior SetObjects call; finally clears _theDevice, so every ShowModal
                // needs a fresh SetObjects.
                if (_theDevice == null)
                    throw new InvalidOperationException(
                        "SetObjects() has not been called! This must be done by ETS 3 previous to this call");


                _pluginOpen = true;
                #region Start new plugIn instance
                dialog = new configuration();
                dialog.StartForThisDevice(_theDevice);
                #endregion
            } //try
            catch (Exception exc)
            {
                isException = false;
                // Warnings and errors of the plug-in's own types are written to the dialog's
                // output and swallowed.
                if (exc is MyWarningException)
                {
                    dialog.write_stdout_line(exc.Message);
                    isException = true;
                }
                else if (exc is MyErrorException)
                {
                    dialog.write_stdout_line(exc.Message);
                    isException = true;
                }
                else
                {
                    throw;
                } //if(w || f)
            } //catch
            finally
            {
                Constants._theDevice = null;
                this._theDevice = null;
                if (dialog != null)
                {
                    dialog.Close();
                    dialog.Dispose();
                }
                dialog = null;

                // After a handled warning or error, _pluginOpen stays true.
                if (!isException)
                {
                    _pluginOpen = false;
                }
            }
        } //public void ShowModal()
        #endregion


        #region pages
        /// <summary>
        /// The IDeviceParameterDialog::GetPages() interface method.
        /// ETS calls this method to get the device parameter pages.
        /// </summary>
        /// <param name="pPages">the pages of the dialog</param>
        public void GetPages(out tagCAUUID pPages)
        {
            // this method must return 0 if it is a "simple" driver (ModelVersion 1)
            // it must return 1 (meaning there is one page in this.Pages) if it is
            // a driver with special download methods (ModelVersion 2)
            // if we want to implement ..Import or Export Event notifications (see further
            // below), then we must have one page as well

            pPages = new tagCAUUID();
            // A new tagCAUUID has cElems 0, so this reports exactly one page.
            pPages.cElems = pPages.cElems + 1;
        }
        #endregion


        #region events
            /// <summary>
        /// Handles the OnAddDevice event. This is done when an instance of
        /// your device was added in the product database.
        /// </summary>
        /// <param name="Device">the new device instance</param>
        /// <param name="CreatedFrom">the device which was copied to build the new instance</param>
        public void OnAddDevice(IDomBaseObject Device, IDomBaseObject CreatedFrom)
        {
            // Settings are copied only when both objects are devices. They are read through
            // CreatedFrom as IDeviceExtData.
            if (CreatedFrom is IDevice && Device is IDevice)
            {
                IDevice orgDevice;
                IDevice devCopying;
                orgDevice = CreatedFrom as IDevice;
                devCopying = Device as IDevice;

                Settings_v2 sett = null;
                IDeviceExtData idevExtData = CreatedFrom as IDeviceExtData;
                // Building a new adapter sets the thread cultures and Constants.lang again.
                UiPlugInAdapter plugInAdap = new UiPlugInAdapter();
                //get settings from original device
                sett = plugInAdap.getSettingsFromDatabase(orgDevice, idevExtData);

                //if there is no settings, no action must be taken
                if (sett == null)
                {
                    // A read failure also ends up here, because getSettingsFromDatabase returns
                    // null on any exception.
                    return;
                } //if (sett == null)


                //copy EEPs from original to the copied one
                plugInAdap.saveSettingsToDatabase(devCopying, sett);
            } //if (CreatedFrom is IDevice && Device is IDevice)
        } //public void OnAddDevice(IDomBaseObject Device, IDomBaseObject CreatedFrom)


        /// <summary>
        /// Handles the OnDeleteDevice event, before the instance is removed from the database.
        /// </summary>
        /// <param name="Device">the device</param>
        public void OnDeleteDevice(IDomBaseObject Device)
        {
        } //public void OnDeleteDevice(IDomBaseObject Device)


        /// <summary>
        /// Handles the OnExportDevice event, before the instance is exported to file.
        /// No additional files are created.
        /// </summary>
        /// <param name="Device">the device being exported</param>
        /// <param name="FileType">the file type being exported</param>
        /// <param name="BaseDir">the file path where the file is to be exported</param>
        /// <param name="AdditionalFiles">an output array of the additional files created by the driver (null)</param>
        /// <param name="Temporary">an output array of files considered temporary (null)</param>
        public void OnExportDevice(IDomBaseObject Device, string FileType, string BaseDir, out Array AdditionalFiles, out Array Temporary)
        {
            // Export creates no additional or temporary files.
            AdditionalFiles = null;
            Temporary = null;
        } //public void OnExportDevice(IDomBaseObject Device, string FileType, string BaseDir, out Array AdditionalFiles, out Array Temporary)


        /// <summary>
        /// Handles the OnImportDevice event, after the instance is imported from a file.
        /// </summary>
        /// <param name="Device">the imported device</param>
        /// <param name="FileType">the file type</param>
        /// <param name="BaseDir">the file path</param>
        public void OnImportDevice(IDomBaseObject Device, string FileType, string BaseDir)
        {
        } //public void OnImportDevice(IDomBaseObject Device, string FileType, string BaseDir)

#endregion
#endregion
    }
}
