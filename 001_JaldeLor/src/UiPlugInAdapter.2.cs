using System;
using System.Diagnostics;
using System.Linq;

using System.Windows.Forms;

using EIBA.Interop.EtecDOM;
using System.Runtime.InteropServices;
using EIBA.Interop.EtecHawk;
using EIBA.Hawk.Utils;
using JaldeLor.Model;
using JaldeLor;

namespace JaldeLor 
{
    /// <summary>
    /// The GUID is the COM identity this class is registered under; changing it breaks existing
    /// registrations.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("187D2432-49B1-457F-9BD1-F960C8C3BAD0")]
    public class UiPlugInAdapter : IDeviceParameterDialog, IDataPluginDeviceImportExportEvent, IDataPluginDeviceEvent {
        /// <summary>
        /// Set when the dialog opens, and left true after a warning or error exception in
        /// ShowModal.
        /// </summary>
        private static bool _pluginOpen = false;
        public configuration dialog;
        private IDevice _theDevice;
        
        /// <summary>
        /// Culture follows the running ETS language. Constants.lang, shared by all instances, gets
        /// the lowercased first two letters, e.g. "de-DE" gives "de"; a name shorter than two
        /// characters keeps the previous value.
        /// </summary>
        public UiPlugInAdapter() // constructor
        {
            System.Globalization.CultureInfo cultureInfo=new System.Globalization.CultureInfo((int)Ets3Helper.CurrentRunningEts3Language);
            try {
                Constants.lang = cultureInfo.Name.Substring(0, 2).ToLower();
            }
            catch {}

            System.Threading.Thread.CurrentThread.CurrentUICulture     = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentCulture       = cultureInfo;  
            System.Windows.Forms.Application.CurrentCulture           = cultureInfo;
            System.Windows.Forms.InputLanguage.CurrentInputLanguage    = System.Windows.Forms.InputLanguage.FromCulture(cultureInfo);
        }
        #region IDeviceParameterDialog members
        /// <summary>
        /// ETS must pass exactly one object implementing IDevice before ShowModal; anything else
        /// fails the debug assertion and is rethrown.
        /// </summary>
        public void SetObjects(uint cObjects, ref object theDevice)
        // Creates the links between plug-in and applications (ETS and Hawk).
        {
            try {
                
                if (cObjects != 1)
                {
                    throw new ArgumentException("cObjects must be exactly 1", "cObjects");
                }
                if (!(theDevice is IDevice))
                {
                    throw new ArgumentException("the ppUnk object must implement IDevice ", "ppUnk");
                }
                _theDevice = theDevice as IDevice;
            }
            catch (Exception e)
            {
                Debug.Fail(e.Message);
                throw;
            }
        }
        /// <summary>
        /// Sets the shared Constants._theDevice and Constants.settings as a side effect; any
        /// failure returns false.
        /// </summary>
        public bool areParametersDownloaded(IDevice _theDevice, IDeviceExtData idevExtData) {
            try
            {
                configuration conf = new configuration();
                Constants._theDevice = _theDevice;
                Constants.settings = conf.get_settings_from_DB(idevExtData);
                return configuration.deviceIsSync(conf, Constants.settings);
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Same shared side effects; any failure returns null instead of throwing.
        /// </summary>
        public Settings_v2 getSettingsFromDatabase(IDevice _theDevice, IDeviceExtData idevExtData) {
            try
            {
                configuration conf = new configuration();
                Constants._theDevice = _theDevice;
                Constants.settings = conf.get_settings_from_DB(idevExtData);
                return Constants.settings;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Any failure while saving returns false instead of throwing.
        /// </summary>
        public bool saveSettingsToDatabase(IDevice _theDevice, Settings_v2 settings) {
            try
            {
                configuration conf = new configuration();
                Constants._theDevice = _theDevice;
                conf.save_settings_in_DB(_theDevice, settings);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The finally block always drops the device and disposes the dialog, so every ShowModal
        /// needs a fresh SetObjects. Warning and error exceptions are written to the dialog output
        /// and swallowed; others are rethrown.
        /// </summary>
        public void ShowModal(ref _RemotableHandle hWndOwner)       // Here we only want to show the dialog
        // This method is called once when EKlocks with the ETS 3 program and checks if the plugin has been 
        // implemented instead of the standard interface. So here we off course have to show or generate the dialog.
        {
            bool return_value = false;
            object windowtest = null;
            try
            {
                if (_theDevice== null)
                {
                    throw new System.InvalidOperationException("SetObjects() has not been called! This must be done by ETS 3 previous to this call");
                }

                _pluginOpen = true;
                dialog = new configuration();
                windowtest = dialog.StartForThisDevice(_theDevice);
            }
            catch (Exception ex)
            {
                return_value = false;
                if (ex is MyExceptions.MyWarningException)
                {
                    dialog.write_stdout_line(ex.Message);
                    return_value = true;
                } else if (ex is MyExceptions.MyErrorException) {
                    dialog.write_stdout_line(ex.Message);
                    return_value = true;
                } else {
                    Debug.Fail(ex.Message);
                    throw; 
                }
            }
            finally
            {
                Constants._theDevice = null;
                _theDevice = null;
                dialog.Close();
                dialog.Dispose();
                dialog = null;
                windowtest = null;
                
                if (!return_value)
                {
                    _pluginOpen = false;
                }
            }
        }

        public void GetPages(out tagCAUUID pPages )    // guids of the Property Pages
        {
            // If not done there will occur AccessViolationsExceptions
            tagCAUUID guids = new tagCAUUID();
            
            guids.cElems = guids.cElems + 1;
            
            // return the guids
            pPages = guids;

            //GetPages needs t be implemented by the plugin, but it seems to be not in use, since ETS 3 does not show a property page in the context menu
        }
        #endregion

        #region IDataPluginDeviceEvent Member
        /// <summary>
        /// On copying a device, reads the source's settings and saves them to the new device; a
        /// read or save failure returns silently. The helper instance resets the thread culture,
        /// and the shared settings end up holding the source's settings.
        /// </summary>
        public void OnAddDevice(IDomBaseObject Device, IDomBaseObject CreatedFrom)
        {
            // called, after a device has been added, but before it is saved in the database
            if (CreatedFrom is IDevice)
            {
                if (Device is IDevice)
                {
                    IDevice iDeviceCreatedFrom = CreatedFrom as IDevice;
                    IDevice iDeviceCreated = Device as IDevice;
                    Settings_v2 devSettingsCreatedFrom = null;

                    IDeviceExtData IDeviceExtDataCreatedFrom = CreatedFrom as IDeviceExtData;
                    IDeviceExtData IDeviceExtDataCreated = Device as IDeviceExtData;

                    UiPlugInAdapter uipia = new UiPlugInAdapter();

                    devSettingsCreatedFrom = uipia.getSettingsFromDatabase(iDeviceCreatedFrom, IDeviceExtDataCreatedFrom);
                    if (object.ReferenceEquals(devSettingsCreatedFrom,null))
                    {
                        return; //Return silently. Previously was required configuration for non-ENO devices.
                    }

                    if (!(uipia.saveSettingsToDatabase(iDeviceCreated, devSettingsCreatedFrom)))
                    {
                        return; //Return silently. Previouly was required configuration for non-ENO devices.
                    }
                }
            }
        }//End of OnAddDevice method

        public void OnDeleteDevice(IDomBaseObject Device)
        {
            // called, after a device is deleted from the database
        }
        #endregion // IDataPluginDeviceEvent

        #region IDataPluginDeviceImportExportEvent Member
        /// <summary>
        /// Export adds no files, and import does nothing.
        /// </summary>
        public void OnExportDevice(IDomBaseObject Device, string FileType, string BaseDir, out Array AdditionalFiles, out Array Temporary)
        {
           AdditionalFiles = null;
           Temporary = null;
        }
        public void OnImportDevice(IDomBaseObject Device, string FileType, string BaseDir)
        {
        }
        #endregion
   }
}
