using JaldeLor.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace JaldeLor.Model
{
    /// <summary>
    /// Version 2 of the SettingDevice object.
    /// Handles multilanguage naming for the original device name.
    /// Works with SettingEEP_v2 objects.
    /// </summary>
    [Serializable]
    public class SettingDevice_v2 : SettingDevice
    {
        /// <summary>
        /// Multilanguage name of original device name.
        /// </summary>
        private MultiLanguageText originalFullName_MLT;

        /// <summary>
        /// List of EEP settings v2 objects.
        /// </summary>
        public SortedList<int, SettingEEP_v2> listOfEEPs_v2;

        //---------------------- Constructors ----------------------
        /// <summary>
        /// V2 object constructor.
        /// </summary>
        /// <param name="settings">Main settings object of configuration (EEPds, ChannelDs, MemberDs, and loaded EEP template files).</param>
        /// <param name="originalFullName_MLT">Multilanguage device's original name when it was imported.</param>
        /// <param name="customName">User's custom name for the device in the plug-in.</param>
        /// <param name="knxEnoIsMainlyActive">Flag passed on to the base device setting.</param>
        /// <param name="isIntesis">Flag passed on to the base device setting.</param>
        public SettingDevice_v2(Settings_v2 settings, MultiLanguageText originalFullName_MLT, string customName, bool knxEnoIsMainlyActive, bool isIntesis)
            : base(settings, originalFullName_MLT.get_translationText("default"), customName, knxEnoIsMainlyActive, isIntesis)
        {
            // Unlike the other v2 settings, the base name here is the "default" translation, not
            // the Constants.lang one.
            this.originalFullName_MLT = originalFullName_MLT;
            listOfEEPs_v2 = new SortedList<int, SettingEEP_v2>();
        }

        /// <summary>
        /// Converts a v1 of SettingDevice to a v2 of SettingDevice.
        /// </summary>
        /// <param name="dev">SettingDevice object to convert</param>
        /// <returns>V2 copy of parameter, including its converted EEPs.</returns>
        public static SettingDevice_v2 convertFromSettingDevice(configuration dialog, Settings_v2 settings_v2, SettingDevice dev)
        {
            MultiLanguageText origFullName_MLT = new MultiLanguageText();
            // After conversion only the "default" translation exists. Other languages have to be
            // added through set_originalFullName.
            origFullName_MLT.add_translationText(dev.originalFullName, "default");
            SettingDevice_v2 res = new SettingDevice_v2(settings_v2, origFullName_MLT, dev.name,
                dev.knxEnoIsMainlyActive, dev.isIntesis);
            res.index = dev.index;
            res.waitForIntegrity = dev.waitForIntegrity;
            res.rpsInvertedFlags = dev.rpsInvertedFlags;
            // This goes through the getter and setter rather than a field, so whatever those do
            // also applies to the copy.
            res.set_periodicENOsending_reloadVal_inSeconds(dev.get_periodicENOsending_reloadVal_inSeconds());
            res.hide_periodicKNXsending_userControl = dev.hide_periodicKNXsending_userControl;
            res.familyName = dev.familyName;

            SettingEEP_v2 res_eep;
            foreach (SettingEEP eep in dev.listOfEEPs.Values)
            {
                res_eep = SettingEEP_v2.convertFromSettingEEP(dialog, settings_v2, eep);
                // The EEP is keyed by its own index, not the v1 list key. Two v1 EEPs with the
                // same index make Add throw ArgumentException.
                res.listOfEEPs_v2.Add(res_eep.index, res_eep);
            }

            return res;
        }


        //---------------------- Translation setter/getters ----------------------


        /// <summary>
        /// Provides the translation for the given language code.
        /// </summary>
        /// <param name="lang">Code of language (2 letters).</param>
        /// <returns>The translation of name. Null if language not set.</returns>
        public string get_originalFullName(string lang)
        {
            return originalFullName_MLT.get_translationText(lang);
        }

        /// <summary>
        /// Sets a translation text for the given language code.
        /// </summary>
        /// <param name="text">Name to set in the given language. Null value resets the language translation.</param>
        /// <param name="lang">Code of language (2 letters).</param>
        public void set_originalFullName(string text, string lang)
        {
            originalFullName_MLT.add_translationText(text, lang);
        }


        /// <summary>
        /// Provides the Multilanguage name object for this Device setting object.
        /// </summary>
        /// <returns>The attribute "originalFullName_MLT" of this Device setting object.</returns>
        public MultiLanguageText get_originalFullName_MLT()
        {
            return originalFullName_MLT;
        }



        /// <summary>
        /// Gets EEP from setting v2 list.
        /// </summary>
        /// <param name="eep_idx">Index of EEP setting in EEP template.</param>
        /// <returns>EEP setting if found. Null otherwise.</returns>
        public SettingEEP_v2 get_eep(short eep_idx)
        {
            // This is a linear scan on eep.index rather than a key lookup. The first match in key
            // order wins, and null is returned when none matches.
            SettingEEP_v2 res = null;
            foreach (SettingEEP_v2 eep in listOfEEPs_v2.Values)
            {
                if (eep.index == eep_idx)
                {
                    return eep;
                }
            }


            return res;
        }

        /// <summary>
        /// Adds new EEP object to this setting object
        /// </summary>
        /// <param name="index">Index of new EEP object in Device template</param>
        /// <param name="devEepImpl">EEP implementation of the device.</param>
        /// <param name="rxChannelIndex">Index of the receiving channel.</param>
        /// <param name="txChannelIndex">Index of the transmission channel.</param>
        /// <param name="xDoc">Device catalogue document.</param>
        /// <returns>The new EEP object. Null if a channel could not be added.</returns>
        public SettingEEP_v2 addNew_EEP(configuration dialog, short index, DeviceEEPimplementation devEepImpl,
            short rxChannelIndex, short txChannelIndex, XmlDocument xDoc)
        {
            SettingEEP_v2 _newEEP = null;

            bool retriggerTXchanFlag = settings.deviceCatalogue.get_retriggerTXchan(dialog, devEepImpl, xDoc);

            MultiLanguageText MLT_eepName = new MultiLanguageText();
            MLT_eepName.add_translationText("myEepName", Constants.lang);

            _newEEP = new SettingEEP_v2(MLT_eepName, index, devEepImpl.Rorg,
                devEepImpl.Func, devEepImpl.Type, retriggerTXchanFlag);
            // The EEP is listed before its channels are created, so each channel failure below
            // must remove it again. An index already present makes Add throw.
            listOfEEPs_v2.Add(index, _newEEP);

            //------------------- New transmission channel part ------------------
            if (settings.deviceCatalogue.hasTxChannel(dialog, devEepImpl, xDoc))
            {
                MultiLanguageText MLT_TxChannelName = new MultiLanguageText();
                MLT_TxChannelName.add_translationText("myTxChannelName", Constants.lang);
                SettingChannel_v2 _newTxChannel = _newEEP.addNew_Channel(
                    dialog,
                    devEepImpl,
                    true,
                    MLT_TxChannelName,
                    txChannelIndex, xDoc);
                if (_newTxChannel == null)
                {
                    dialog.write_stdout_line("txChannel could not be added!");
                    // Removal uses the same index key as the Add above. The caller gets null and
                    // no EEP is kept.
                    this.listOfEEPs_v2.Remove(index);
                    dialog.write_stdout_line("EEP #" + index + " \"" + _newEEP.name + "\" has been erased.");
                    return null;
                }
            }


            //------------------- New receiving channel part ------------------
            if (settings.deviceCatalogue.hasRxChannel(dialog, devEepImpl, xDoc))
            {
                MultiLanguageText MLT_RxChannelName = new MultiLanguageText();
                MLT_RxChannelName.add_translationText("myRxChannelName", Constants.lang);
                SettingChannel_v2 _newRxChannel = _newEEP.addNew_Channel(
                    dialog,
                    devEepImpl,
                    false,
                    MLT_RxChannelName,
                    rxChannelIndex, xDoc);
                if (_newRxChannel == null)
                {
                    dialog.write_stdout_line("rxChannel could not be added!");
                    // A Tx channel already created above is discarded together with the EEP.
                    this.listOfEEPs_v2.Remove(index);
                    dialog.write_stdout_line("EEP #" + index + " \"" + _newEEP.name + "\" has been erased.");
                    return null;
                }
            }

            // User controls and groups are attached only once every required channel exists, so a
            // discarded EEP never receives them.
            settings.deviceCatalogue.incrustUserControls(dialog, devEepImpl, _newEEP, Constants.xDoc);
            settings.deviceCatalogue.incrustGroups(dialog, devEepImpl, _newEEP, Constants.xDoc);

            return _newEEP;
        }


        /// <summary>
        /// Same result as GetNextDeviceInList.
        /// </summary>
        public static SettingDevice_v2 GetNextDevice(
            SettingDevice_v2 _currDev,
            SortedList<int, SettingDevice_v2> _sortedList)
        {
            return GetNextDeviceInList(_currDev, _sortedList);
        }


        /// <summary>
        /// Returns the device after _currDev in key order, comparing with Equals. A null _currDev
        /// gives the first device. A _currDev that is last or absent, or an empty list, gives null.
        /// Example: for values A, B, C, passing B gives C and passing C gives null.
        /// </summary>
        public static SettingDevice_v2 GetNextDeviceInList(
            SettingDevice_v2 _currDev,
            SortedList<int, SettingDevice_v2> _sortedList)
        {
            SettingDevice_v2 res = null;
            bool lastDevWasTheCurrOne = false;

            foreach (SettingDevice_v2 dev in _sortedList.Values)
            {
                if (_currDev == null)
                {
                    res = dev;
                    break;
                }
                else
                {
                    // Devices equal to _currDev are never returned, so repeated entries of it are
                    // stepped over.
                    if (dev.Equals(_currDev))
                    {
                        lastDevWasTheCurrOne = true;
                    }
                    else if (lastDevWasTheCurrOne)
                    {
                        res = dev;
                        break;
                    }
                }


            }

            return res;
        }



    }
}
