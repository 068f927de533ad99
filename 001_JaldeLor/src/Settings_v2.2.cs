/*
 * Holds the second-format configuration: a sorted list of devices keyed by each device's index,
 * plus the top-level fields inherited from Settings. Older settings are converted by copying those
 * fields and converting each device. New devices are built from a catalogue node, checked against
 * 32 channels per direction and 32 commercial channels, filled with EEPs and channels, and removed
 * again if any step fails. Deleting a device renumbers the remaining indexes so they stay
 * contiguous, then recomputes the real ETS indexes of all active communication objects. The
 * remaining members count and look up channels and objects across all devices, and Equals compares
 * two settings in depth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using EIBA.Hawk.Utils;
using JaldeLor.Model;
using MyExceptions;
using System.Xml;
using System.Text;

namespace JaldeLor
{
    /// <summary>
    /// Every insertion into listOfDevices_v2 here uses the device's index as key, and
    /// getFirstAvailableDeviceIndex searches those keys, so key and index are kept equal;
    /// delete_device rebuilds the list to preserve this after renumbering.
    /// </summary>
    [Serializable]
    public class Settings_v2 : Settings
    {
        private SortedList<int, SettingDevice_v2> listOfDevices_v2;
        public SortedList<int, SettingDevice_v2> ListOfDevices_v2
        {
            get { return listOfDevices_v2; }
            set { listOfDevices_v2 = value; }
        }

        /// <summary>
        /// The device list starts empty; everything else is set up by the base constructor from the
        /// dialog and the product name.
        /// </summary>
        public Settings_v2(configuration dialog, string KNXENOdeviceName) : base(dialog, KNXENOdeviceName)
        {
            this.listOfDevices_v2 = new SortedList<int, SettingDevice_v2>();
        }

        /// <summary>
        /// Copies the top-level fields one by one and converts every old device with settings_v2
        /// passed in. lastFlush is an array, so both settings objects end up holding the same one.
        /// </summary>
        public static Settings_v2 convertFromSettings(configuration dialog, Settings settings)
        {
            Settings_v2 settings_v2 = new Settings_v2(dialog, settings.KNXENOdeviceName);
            settings_v2.dateTime_creation = settings.dateTime_creation;
            settings_v2.dateTime_lastTimeStored = settings.dateTime_lastTimeStored;
            settings_v2.eepURL = settings.eepURL;
            settings_v2.lastFlush = settings.lastFlush;
            settings_v2.deviceCatalogue = settings.deviceCatalogue;
            settings_v2.alwaysUpdateETSdevice = settings.alwaysUpdateETSdevice;
            settings_v2.hideDisabledKNXobjects = settings.hideDisabledKNXobjects;

            SettingDevice_v2 auxDev_v2;
            foreach (SettingDevice auxDev in settings.ListOfDevices.Values)
            {
                auxDev_v2 = SettingDevice_v2.convertFromSettingDevice(dialog, settings_v2, auxDev);
                // SortedList.Add throws on a duplicate key, so two source devices reporting the
                // same index stop the conversion with an exception.
                settings_v2.ListOfDevices_v2.Add(auxDev_v2.index, auxDev_v2);
            }

            return settings_v2;
        }

        /// <summary>
        /// Builds one device from a catalogue node in this order: it picks a unique name, registers
        /// the device, checks capacity, then adds each EEP with its channels. It returns the new
        /// device, or null after showing a pop-up and removing the device again when any check or
        /// EEP fails.
        /// </summary>
        public SettingDevice_v2 addNew_Device_v2(configuration dialog, DeviceNode deviceNode, XmlDocument xDoc)
		{
            SettingDevice_v2 settingDevice = null;
            string deviceName = "myDeviceName";

            // Tries counter 1, 2, 3 and so on with get_candidateCustomName until
            // deviceNameAlreadyExist reports the candidate free; the counter has no upper limit.
            int counter = 1; bool deviceNameIsUniqued = false;
            while (!deviceNameIsUniqued)
            {
                deviceName = get_candidateCustomName(dialog, deviceNode.get_text(Constants.lang), counter);
                if (!deviceNameAlreadyExist(dialog, deviceName)) deviceNameIsUniqued = true;
                counter++;
            }

            bool knxEnoIsMainlyEnoActive = deviceCatalogue.get_knxEnoIsMainlyEnoActive(dialog, deviceNode.DeviceXml);
            bool isIntesis = deviceCatalogue.get_isIntesis(dialog, deviceNode.DeviceXml);

            // The index comes from getFirstAvailableDeviceIndex through the constructor; with
            // devices 0, 1 and 3 present the new one gets 2.
            settingDevice = new SettingDevice_v2(this, deviceNode.get_text_MLT(), deviceName, knxEnoIsMainlyEnoActive, isIntesis);
            dialog.write_stdout_line("Adding Device #" + settingDevice.index + "...");
            this.listOfDevices_v2.Add(settingDevice.index, settingDevice); //Storing here reference to settingDevice, so it can be eliminated if an error is detected
            
            // Each direction's needed channel count and start index feed the limit checks below
            // and seed the per-EEP index counters in the else branch.
            short numOfRxChannels = deviceCatalogue.get_numOfChannels(dialog, deviceNode.DeviceXml, false, Constants.xDoc);
            short numOfTxChannels = deviceCatalogue.get_numOfChannels(dialog, deviceNode.DeviceXml, true, Constants.xDoc);
            short firstAvailableIndexOfARow_RX = getFirstAvailableChannelIndex_ofARow(false, numOfRxChannels);
            short firstAvailableIndexOfARow_TX = getFirstAvailableChannelIndex_ofARow(true, numOfTxChannels);

            bool everythingFine = true;
            string popUpMsg = "";
            string consoleMsg = "";
            // Absolute channel indexes per direction must stay below 32: a start of 30 with 3 RX
            // channels reaches 33 and is refused, while a start of 29 with 3 reaches exactly 32
            // and passes. A direction that needs no channels is not checked, and only the first
            // failing test sets the messages.
            if (numOfRxChannels > 0 && firstAvailableIndexOfARow_RX + numOfRxChannels > 32)
            {
                popUpMsg = "There are not enough channels with direction \"EnOcean to KNX\" available!"; consoleMsg = "There are not enough channels available!";
                dialog.write_stdout_line(popUpMsg);
                everythingFine = false;
            }
            else if (numOfTxChannels > 0 && firstAvailableIndexOfARow_TX + numOfTxChannels > 32)
            {
                popUpMsg = "There are not enough channels with direction \"KNX to EnOcean\" available!"; consoleMsg = "There are not enough channels available!";
                dialog.write_stdout_line(popUpMsg);
                everythingFine = false;
            }
            else if (!(this.getUsedComercialChannels() < 32))
            {
                popUpMsg = "There are not enough comercial channels available!"; consoleMsg = "There are not enough channels available!";
                dialog.write_stdout_line(popUpMsg);
                everythingFine = false;
            }
            else
            {
                SortedList listOf_deviceEEPimplementation = deviceCatalogue.getListOf_DeviceEEPimplementations(dialog, deviceNode.DeviceXml);

                // counterAddedEEP numbers the EEPs 0, 1, 2 in catalogue order. The RX and TX
                // counters advance only when the catalogue says that EEP has a channel in that
                // direction. For example, EEPs with RX only, then RX and TX, then TX only,
                // starting from RX 4 and TX 7, are passed 4/7, 5/7 and 6/8.
                short counterAddedEEP = 0;
                short availChannelIndex_RX = firstAvailableIndexOfARow_RX;
                short availChannelIndex_TX = firstAvailableIndexOfARow_TX;
                foreach (DeviceEEPimplementation deviceEEP in listOf_deviceEEPimplementation.Values)
                {
                    SettingEEP_v2 addedSettingEEP = settingDevice.addNew_EEP(dialog, counterAddedEEP++, deviceEEP, availChannelIndex_RX, availChannelIndex_TX, xDoc);
                    // A null result stops the loop at the failing EEP; EEPs already attached stay
                    // on the device, which the failure path then removes as a whole.
                    if (addedSettingEEP == null)
                    {
                        string eepHexCombination = deviceEEP.Rorg + "," + deviceEEP.Func + "," + deviceEEP.Type;
                        popUpMsg = "There was an error adding EEP \"" + eepHexCombination + "\"!";
                        dialog.write_stdout_line(popUpMsg);
                        everythingFine = false;
                        break;
                    }
                    if (deviceCatalogue.hasRxChannel(dialog, deviceEEP, xDoc)) availChannelIndex_RX++;
                    if (deviceCatalogue.hasTxChannel(dialog, deviceEEP, xDoc)) availChannelIndex_TX++;
                }
                // Runs even after an EEP failure. Every RX channel gets the device-wide limit from
                // get_maxChipIDs, and every TX channel gets 0.
                byte maxChipIDs = get_maxChipIDs(settingDevice);
                foreach (SettingEEP_v2 settingEEP in settingDevice.listOfEEPs_v2.Values)
                {
                    if (settingEEP.rxChannel_v2 != null) settingEEP.rxChannel_v2.maxChipIDs = maxChipIDs;
                    if (settingEEP.txChannel_v2 != null) settingEEP.txChannel_v2.maxChipIDs = 0;
                }
            }

            // On failure the device is removed by its index and null is returned, so callers must
            // check for null. When an EEP failed, consoleMsg is still empty and the pop-up shows
            // only its first line.
            if (!everythingFine)
            {
                dialog.show_PopUp_msg("Device cannot be added!\r\n\r\n" + consoleMsg);
                this.listOfDevices_v2.Remove(settingDevice.index);
                dialog.write_stdout_line("Device #" + settingDevice.index + " \"" + settingDevice.name + "\" has been erased.");

                return null;
            }

            dialog.write_stdout_line("Device #" + settingDevice.index + " \"" + settingDevice.name + "\" has been added.");

            return settingDevice;
        }

        /// <summary>
        /// Searches the settings passed as argument, not necessarily this instance, in device key
        /// order, and within each EEP the RX channel before the TX one. It returns the first active
        /// object whose real ETS index matches; inactive objects never match, and null means
        /// nothing did.
        /// </summary>
        public SettingComObj_v2 findComObject(Settings_v2 settings, short index)
        {
            foreach (SettingDevice_v2 dev in settings.listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if(eep.rxChannel_v2 != null)
                    {
                        foreach (SettingComObj_v2 comObj in eep.rxChannel_v2.listOf_comObjs_v2.Values)
                        {
                            if (comObj.isActive())
                            {
                                if (comObj.get_realETSindex() == index)
                                {
                                    return comObj;
                                }
                            }
                        }
                    }
                    
                    if(eep.txChannel_v2 != null)
                    {
                        foreach (SettingComObj_v2 comObj in eep.txChannel_v2.listOf_comObjs_v2.Values)
                        {
                            if (comObj.isActive())
                            {
                                if (comObj.get_realETSindex() == index)
                                {
                                    return comObj;
                                }
                            }
                        }
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Scans keys upward from 0 and returns the first missing one: keys 0, 1, 3 give 2; keys 0,
        /// 1, 2 give 3; an empty list gives 0.
        /// </summary>
        public override short getFirstAvailableDeviceIndex()
        {
            short firstAvailableDeviceIndex = 0;
            bool devFouund = false;
            while (!devFouund)
            {
                if (this.listOfDevices_v2.ContainsKey(firstAvailableDeviceIndex))
                {
                    firstAvailableDeviceIndex++;
                }
                else
                {
                    devFouund = true;
                }
            }
            return firstAvailableDeviceIndex;
        }

        /// <summary>
        /// Counts channels rather than objects: each EEP adds at most one, from its TX channel when
        /// directionKNXtoENO is true and from its RX channel otherwise.
        /// </summary>
        public override short getUsedChannels(bool directionKNXtoENO)
        {
            short counter = 0;
            foreach (SettingDevice_v2 settingDevice in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 settingEEP in settingDevice.listOfEEPs_v2.Values)
                {
                    if (directionKNXtoENO)
                    {
                        if (settingEEP.txChannel_v2 != null)
                        {
                            counter++;
                        }
                    }
                    else
                    {
                        if (settingEEP.rxChannel_v2 != null)
                        {
                            counter++;
                        }
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Sums, per device, the larger of its RX and TX channel counts: a device with 3 RX and 1
        /// TX counts 3, another with only 2 TX counts 2, giving 5.
        /// </summary>
        public override short getUsedComercialChannels()
        {
            short counter = 0;
            foreach (SettingDevice_v2 sDev in listOfDevices_v2.Values)
            {
                short rxCounter = 0;
                short txCounter = 0;
                foreach (SettingEEP_v2 sEEP in sDev.listOfEEPs_v2.Values)
                {
                    if (sEEP.rxChannel_v2 != null) rxCounter += 1;
                    if (sEEP.txChannel_v2 != null) txCounter += 1;
                }

                counter += Math.Max(rxCounter, txCounter);
            }

            return counter;
        }

        /// <summary>
        /// Starting at startIdx, rescans every EEP for a channel of the chosen direction at the
        /// candidate absolutIndex and moves to the next candidate on a hit. With channels 0, 1, 2
        /// in use and startIdx 0 it returns 3; with 0 and 2 in use it returns 1. No upper bound is
        /// applied.
        /// </summary>
        public override short getFirstAvailableChannelIndex(bool directionKNXtoENO, short startIdx = 0)
        {
            short availableIdx = startIdx;
            bool deviceFound = false;
            bool gaFound = false;
            while (!deviceFound)
            {
                foreach (SettingDevice_v2 settingDevice in listOfDevices_v2.Values)
                {
                    // A hit found in the inner loop also ends the device loop, so the next
                    // candidate is tried without scanning the rest.
                    if (gaFound) break;
                    foreach (SettingEEP_v2 settingEEP in settingDevice.listOfEEPs_v2.Values)
                    {
                        if (directionKNXtoENO)
                        {
                            if (settingEEP.txChannel_v2 != null)
                            {
                                if (settingEEP.txChannel_v2.absolutIndex == availableIdx)
                                {
                                    gaFound = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (settingEEP.rxChannel_v2 != null)
                            {
                                if (settingEEP.rxChannel_v2.absolutIndex == availableIdx)
                                {
                                    gaFound = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (gaFound)
                {
                    availableIdx++;
                    gaFound = false;
                }
                else
                {
                    deviceFound = true;
                }
            }
            return availableIdx;
        }

        /// <summary>
        /// Walks down from 31 and returns the first index that some channel of the chosen direction
        /// occupies, which is the highest one in use within 0..31. Both direction branches start at
        /// 31.
        /// </summary>
        public override short getLastUsedChannelIndex(bool directionKNXtoENO)
        {
            short availableIdx;
            if (directionKNXtoENO)
            {
                availableIdx = 31;
            }
            else
            {
                availableIdx = 31;
            }
            bool gaFound = false;
            while (!gaFound)
            {
                foreach (SettingDevice_v2 settingDevice in listOfDevices_v2.Values)
                {
                    foreach (SettingEEP_v2 settingEEP in settingDevice.listOfEEPs_v2.Values)
                    {
                        if (directionKNXtoENO)
                        {
                            if (settingEEP.txChannel_v2 != null)
                            {
                                if (settingEEP.txChannel_v2.absolutIndex == availableIdx)
                                {
                                    return availableIdx;
                                }
                            }
                        }
                        else
                        {
                            if (settingEEP.rxChannel_v2 != null)
                            {
                                if (settingEEP.rxChannel_v2.absolutIndex == availableIdx)
                                {
                                    return availableIdx;
                                }
                            }
                        }
                    }
                }
                // Index 0 is still checked before giving up, so -1 comes only after all 32
                // positions missed.
                if (availableIdx == 0)
                {
                    return -1;
                }
                availableIdx--;
            }
            return availableIdx;
        }

        /// <summary>
        /// Matches on the index field rather than the list key, and returns null when no device
        /// carries that index.
        /// </summary>
        public SettingDevice_v2 get_device_v2(short dev_idx)
        {
            SettingDevice_v2 found_sDev = null;
            foreach (SettingDevice_v2 sDev in listOfDevices_v2.Values)
            {
                if (sDev.index == dev_idx)
                {
                    return sDev;
                }
            }
            return found_sDev;
        }

        /// <summary>
        /// Throws MyErrorException with localized text when the key is absent. Otherwise it removes
        /// the device, moves every higher index down by one, rebuilds the list under the new keys
        /// and reassigns real ETS indexes; deleting 1 from 0, 1, 2, 3 leaves 0, 1, 2.
        /// </summary>
        public override void delete_device(configuration dialog, short device_idx_to_delete)
        {
            if (!listOfDevices_v2.ContainsKey(device_idx_to_delete))
            {
                throw new MyErrorException(JaldeLor.Properties.Resources.ResourceManager.GetString("error27") + device_idx_to_delete + JaldeLor.Properties.Resources.ResourceManager.GetString("error28"));
            }
            string deviceName = "";

            //Remove the device
            int idxInList = this.listOfDevices_v2.IndexOfKey(device_idx_to_delete);
            SettingDevice_v2 sDev;
            foreach (SettingDevice_v2 sDev_aux in listOfDevices_v2.Values)
            {
                sDev = sDev_aux;
                if (sDev.index.Equals(device_idx_to_delete))
                {
                    deviceName = sDev.name;
                    // The break right after Remove is needed, because continuing to enumerate a
                    // SortedList after it has changed throws.
                    this.listOfDevices_v2.Remove(device_idx_to_delete);
                    break;
                }
            }

            //Update the indexes
            foreach (SettingDevice_v2 sDev_aux in listOfDevices_v2.Values)
            {
                sDev = sDev_aux;
                if (sDev.index > device_idx_to_delete)
                {
                    sDev.index--;
                }
            }
            // Decrementing index does not change the keys the old list stores, so a new list keyed
            // by the updated indexes replaces it; getFirstAvailableDeviceIndex and key lookups
            // depend on keys matching indexes.
            SortedList<int, SettingDevice_v2> auxList = new SortedList<int, SettingDevice_v2>(64);
            foreach (SettingDevice_v2 sDev_aux in listOfDevices_v2.Values)
            {
                auxList.Add(sDev_aux.index, sDev_aux);
            }
            listOfDevices_v2 = auxList;

            // Must run after the renumbering so objects are numbered in the new device order.
            update_realETSindexs(dialog);

            dialog.write_stdout_line(JaldeLor.Properties.Resources.ResourceManager.GetString("device") + " \"" + deviceName + "\"" + JaldeLor.Properties.Resources.ResourceManager.GetString("text96"));
        }

        /// <summary>
        /// Returns the first channel of the chosen direction with that absolutIndex (TX for
        /// KNX-to-EnOcean, RX otherwise), or null when none has it.
        /// </summary>
        public SettingChannel_v2 get_channel_v2(bool directionKnxToEno, short ch_index)
        {
            SettingChannel_v2 foundCh = null;
            foreach (SettingDevice_v2 sDev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 sEEP in sDev.listOfEEPs_v2.Values)
                {
                    if (directionKnxToEno)
                    {
                        if (sEEP.txChannel_v2 != null)
                        {
                            if (sEEP.txChannel_v2.absolutIndex == ch_index)
                            {
                                return sEEP.txChannel_v2;
                            }
                        }
                    }
                    else
                    {
                        if (sEEP.rxChannel_v2 != null)
                        {
                            if (sEEP.rxChannel_v2.absolutIndex == ch_index)
                            {
                                return sEEP.rxChannel_v2;
                            }
                        }
                    }
                }
            }
            return foundCh;
        }

        /// <summary>
        /// Adds up get_usedCOs of both channels of every EEP that has them.
        /// </summary>
        public override short get_used_COs()
        {
            short counter = 0;
            foreach (SettingDevice_v2 sDev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 sEEP in sDev.listOfEEPs_v2.Values)
                {
                    if (sEEP.txChannel_v2 != null)
                    {
                        counter += sEEP.txChannel_v2.get_usedCOs();
                    }
                    if (sEEP.rxChannel_v2 != null)
                    {
                        counter += sEEP.rxChannel_v2.get_usedCOs();
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// One per EEP with a TX channel, the same count getUsedChannels(true) gives.
        /// </summary>
        public override short get_KNXtoENO_channels()
        {
            short counter = 0;
            foreach (SettingDevice_v2 sDev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 sEEP in sDev.listOfEEPs_v2.Values)
                {
                    if (sEEP.txChannel_v2 != null)
                    {
                        counter++;
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// One per EEP with an RX channel, the same count getUsedChannels(false) gives.
        /// </summary>
        public override short get_ENOtoKNX_channels()
        {
            short counter = 0;
            foreach (SettingDevice_v2 sDev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 sEEP in sDev.listOfEEPs_v2.Values)
                {
                    if (sEEP.rxChannel_v2 != null)
                    {
                        counter++;
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Numbers active objects consecutively from 0 across devices in key order; within a
        /// device, all TX channels come before any RX channel. A device with 2 active TX objects
        /// and 3 active RX objects gets 0, 1 on TX and 2, 3, 4 on RX, and the next device starts at
        /// 5.
        /// </summary>
        public override void update_realETSindexs(configuration dialog)
        {
            short realETSindex = 0;
            bool maxIsReached = false;
            SettingChannel_v2 sCh;
            foreach (SettingDevice_v2 sDev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 sEEP in sDev.listOfEEPs_v2.Values)
                {
                    sCh = sEEP.txChannel_v2;
                    if (sCh != null)
                    {
                        // maxIsReached is passed by value and stays false here; each call detects
                        // the limit again from realETSindex, which stops growing once it reaches
                        // 253.
                        realETSindex = update_realETSindexs_auxFunc(dialog, sCh, maxIsReached, realETSindex);
                    }
                }

                foreach (SettingEEP_v2 sEEP in sDev.listOfEEPs_v2.Values)
                {
                    sCh = sEEP.rxChannel_v2;
                    if (sCh != null)
                    {
                        realETSindex = update_realETSindexs_auxFunc(dialog, sCh, maxIsReached, realETSindex);
                    }
                }
            }
        }

        /// <summary>
        /// Gives each active object of the channel the next real index and returns the next free
        /// one. Indexes 0 to 252 are handed out, so at most 253 objects get one. Each active object
        /// met after that triggers a pop-up and is disabled instead, and inactive objects are
        /// skipped without using an index.
        /// </summary>
        public short update_realETSindexs_auxFunc(configuration dialog, SettingChannel_v2 ch, bool maxIsReached, short realETSindex)
        {
            foreach (SettingComObj_v2 co in ch.listOf_comObjs_v2.Values)
            {
                if (co.isActive())
                {
                    if (!(realETSindex < 253)) maxIsReached = true;
                    if (maxIsReached)
                    {
                        dialog.show_PopUp_msg(JaldeLor.Properties.Resources.ResourceManager.GetString("text97") + "\r\n\r\n\"CO" + co.get_index() + " " + co.get_name() + "\"" + JaldeLor.Properties.Resources.ResourceManager.GetString("text98"));
                        co.disable(dialog);
                    }
                    else
                    {
                        co.set_realETSindex(dialog, realETSindex);
                        realETSindex++;
                    }
                }
            }
            return realETSindex;
        }

        /// <summary>
        /// Returns false at the first difference. An argument that is not a Settings_v2 makes the
        /// cast throw and gives false; a null argument passes the cast and is caught by the null
        /// check. Any exception during the comparison also gives false.
        /// </summary>
        public override bool Equals(Object settingsToComp)
        {
            try
            {
                Settings_v2 set2;
                try
                {
                    set2 = (Settings_v2)settingsToComp;
                }
                catch
                {
                    return false;
                }

                if (set2 == null) return false;

                if (!this.alwaysUpdateETSdevice.Equals(set2.alwaysUpdateETSdevice)) return false;
                if (!this.dateTime_creation.Equals(set2.dateTime_creation)) return false;
                if (!this.dateTime_lastTimeStored.Equals(set2.dateTime_lastTimeStored)) return false;
                if (xorNulls(this.deviceCatalogue, set2.deviceCatalogue)) return false;
                if (!andNulls(this.deviceCatalogue, set2.deviceCatalogue))
                {
                    if (!this.deviceCatalogue.Equals(set2.deviceCatalogue)) return false;
                }
                if (!this.KNXENOdeviceName.Equals(set2.KNXENOdeviceName)) return false;
                if (xorNulls(this.lastFlush, set2.lastFlush)) return false;
                if (!andNulls(this.lastFlush, set2.lastFlush))
                {
                    // lastFlush is compared entry by entry and row by row, lengths first and then
                    // byte by byte. A differing byte is tolerated whenever isException1 or
                    // isException2 returns true for that entry and byte position.
                    if (!(this.lastFlush.Length == set2.lastFlush.Length)) return false;
                    for (int i = 0; i < this.lastFlush.Length; i++)
                    {
                        if (!(this.lastFlush[i].rows.Length == set2.lastFlush[i].rows.Length)) return false;
                        for (int j = 0; j < this.lastFlush[i].rows.Length; j++)
                        {
                            if (!(this.lastFlush[i].rows[j].dataBytes.Length == set2.lastFlush[i].rows[j].dataBytes.Length)) return false;
                            for (int k = 0; k < this.lastFlush[i].rows[j].dataBytes.Length; k++)
                            {
                                if (!(this.lastFlush[i].rows[j].dataBytes[k] == set2.lastFlush[i].rows[j].dataBytes[k]))
                                {
                                    if (!isException1(this.lastFlush[i], k) && !isException2(this.lastFlush[i], k)) return false;
                                }
                            }
                        }
                    }
                }
                // Devices are compared last, key by key, through compareListOfDevices.
                if (!compareListOfDevices(this.listOfDevices_v2, set2.listOfDevices_v2)) return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Searches Constants.settings.listOfDevices_v2, not this instance's list, using
        /// case-sensitive ordinal string equality, so "Lamp" does not clash with "lamp".
        /// </summary>
        public override bool deviceNameAlreadyExist(configuration dialog, string candidateName)
        {
            bool deviceNameAlreadyExist = false;
            foreach (SettingDevice_v2 sDev in Constants.settings.listOfDevices_v2.Values)
            {
                if (sDev.name.Equals(candidateName))
                {
                    deviceNameAlreadyExist = true;
                    break;
                }
            }
            return deviceNameAlreadyExist;
        }

        /// <summary>
        /// Counts must match. Each device of curr_list is then paired with the prev_list entry
        /// under the same key, and its fields, EEP list and periodic-sending values are compared. A
        /// key missing from prev_list makes IndexOfKey return -1 and Values[-1] throw, which Equals
        /// turns into false.
        /// </summary>
        public static bool compareListOfDevices(SortedList<int, SettingDevice_v2> curr_list, SortedList<int, SettingDevice_v2> prev_list)
        {
            if (!curr_list.Count.Equals(prev_list.Count)) return false; else
            {
                int index_curr, keyOfCurrList, index_prev;
                SettingDevice_v2 sDev_1;
                foreach (SettingDevice_v2 sDev_0 in curr_list.Values)
                {
                    index_curr = curr_list.IndexOfValue(sDev_0);
                    keyOfCurrList = curr_list.Keys[index_curr];
                    index_prev = prev_list.IndexOfKey(keyOfCurrList);
                    sDev_1 = prev_list.Values[index_prev];

                    if (sDev_1 == null) return false;
                    if (!sDev_0.index.Equals(sDev_1.index)) return false;
                    if (!sDev_0.isIntesis.Equals(sDev_1.isIntesis)) return false;
                    if (!sDev_0.knxEnoIsMainlyActive.Equals(sDev_1.knxEnoIsMainlyActive)) return false;
                    if (!sDev_0.name.Equals(sDev_1.name)) return false;
                    if (!sDev_0.get_originalFullName_MLT().Equals(sDev_1.get_originalFullName_MLT())) return false;
                    if (!sDev_0.waitForIntegrity.Equals(sDev_1.waitForIntegrity)) return false;
                    if (!compareListOfEEPs(sDev_0.listOfEEPs, sDev_1.listOfEEPs)) return false;

                    if (!sDev_0.hide_periodicKNXsending_userControl.Equals(sDev_1.hide_periodicKNXsending_userControl)) return false;
                    if (!sDev_0.get_periodicENOsending_currVal_in10secondTics().Equals(sDev_1.get_periodicENOsending_currVal_in10secondTics())) return false;
                    if (!sDev_0.get_periodicENOsending_reloadVal_in10secondTics().Equals(sDev_1.get_periodicENOsending_reloadVal_in10secondTics())) return false;

                    if (!sDev_0.rpsInvertedFlags.Equals(sDev_1.rpsInvertedFlags)) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Two null lists count as equal and one null as different. With equal counts, each object
        /// is paired with a prev_list entry and compared on activity, names, DPT, descriptions,
        /// flags, periodic reload, priority, group addresses, indexes and conversion, stopping at
        /// the first mismatch.
        /// </summary>
        public static bool comparelistOf_comObjs(SortedList<int, SettingComObj_v2> curr_list, SortedList<int, SettingComObj_v2> prev_list)
        {
            if (xorNulls(curr_list, prev_list)) return false; else if (andNulls(curr_list, prev_list)) return true; else
            {
                if (!curr_list.Values.Count.Equals(prev_list.Values.Count)) return false; else
                {
                    int index_curr;
                    SettingComObj_v2 secondComObj;
                    foreach (SettingComObj_v2 co_0 in curr_list.Values)
                    {
                        index_curr = curr_list.IndexOfValue(co_0);
                        secondComObj = prev_list.Values[prev_list.IndexOfKey(index_curr)];

                        if (co_0 == null) return false;
                        if (!co_0.isActive().Equals(secondComObj.isActive())) return false;
                        if (!co_0.get_name().Equals(secondComObj.get_name())) return false;
                        if (!co_0.get_name_MLT().Equals(secondComObj.get_name_MLT())) return false;
                        if (!co_0.get_dpt().Equals(secondComObj.get_dpt())) return false;
                        if (!co_0.get_description().Equals(secondComObj.get_description())) return false;
                        if (!co_0.get_description_MLT().Equals(secondComObj.get_description_MLT())) return false;
                        if (!co_0.get_communicationEnabled().Equals(secondComObj.get_communicationEnabled())) return false;
                        if (!co_0.get_readEnabled().Equals(secondComObj.get_readEnabled())) return false;
                        if (!co_0.get_writeEnabled().Equals(secondComObj.get_writeEnabled())) return false;

                        if (!co_0.get_periodicKNXaction_reloadVal_in10SecondTics().Equals(secondComObj.get_periodicKNXaction_reloadVal_in10SecondTics())) return false;

                        if (!co_0.get_transmissionEnabled().Equals(secondComObj.get_transmissionEnabled())) return false;
                        if (!co_0.get_updateEnabled().Equals(secondComObj.get_updateEnabled())) return false;
                        if (!co_0.get_transmissionPriority().Equals(secondComObj.get_transmissionPriority())) return false;
                        if (!SettingComObj.compareGroupAddresses(co_0.get_groupAddresses(), secondComObj.get_groupAddresses())) return false;

                        if (!co_0.get_index().Equals(secondComObj.get_index())) return false;
                        if (!co_0.get_realETSindex().Equals(secondComObj.get_realETSindex())) return false;
                        if (!co_0.get_conversion().Equals(secondComObj.get_conversion())) return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns 1 as soon as any EEP has both an RX and a TX channel, and 5 otherwise, including
        /// for a device with no EEPs.
        /// </summary>
        public static byte get_maxChipIDs(SettingDevice_v2 dev)
        {
            bool twoWayEEP = false;
            foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
            {
                if(eep.rxChannel_v2 != null && eep.txChannel_v2 != null)
                {
                    twoWayEEP = true;
                    break;
                }
            }
            if (twoWayEEP)
            {
                return 1;
            }
            else
            {
                return 5;
            }
        }
    }
}
