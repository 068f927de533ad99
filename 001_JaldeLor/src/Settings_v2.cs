/*
 * Holds the v2 project model: a sorted list of v2 devices keyed by device index. Each device holds
 * EEPs, and each EEP has an optional rx (EnOcean to KNX) and tx (KNX to EnOcean) channel carrying
 * communication objects. convertFromSettings copies the top-level fields of an older Settings and
 * converts each device. addNew_Device_v2 picks a unique name, checks channel capacity, then
 * creates EEPs on consecutive channel numbers, and removes the device again on failure. Deleting a
 * device closes the gap in device indices and then renumbers the real ETS indices of all active
 * communication objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using EIBA.Interop.EtecDOM;
using JaldeLor.Model;

namespace JaldeLor
{
    [Serializable]
    public class Settings_v2 : Settings
    {
        /// <summary>
        /// Keys are the devices' index values; delete_device rebuilds the list so that keys follow
        /// the renumbered indices.
        /// </summary>
        private SortedList<int, SettingDevice_v2> listOfDevices_v2;
        public SortedList<int, SettingDevice_v2> ListOfDevices_v2 { get { return listOfDevices_v2; } set { listOfDevices_v2 = value; } }

        public Settings_v2(configuration dialog, string KNXENOdeviceName): base(dialog, KNXENOdeviceName)
        {
            this.listOfDevices_v2 = new SortedList<int, SettingDevice_v2>();
        }

        /// <summary>
        /// Builds a new Settings_v2 with the same device name and copies the scalar and reference
        /// fields across as they are. Each device is then converted and stored under the converted
        /// device's index. Two devices that convert to the same index make Add throw.
        /// </summary>
        public static Settings_v2 convertFromSettings(configuration dialog, Settings settings)
        {
            Settings_v2 settingsToRet_v2 = new Settings_v2(dialog, settings.KNXENOdeviceName);

            settingsToRet_v2.dateTime_creation = settings.dateTime_creation;
            settingsToRet_v2.dateTime_lastTimeStored = settings.dateTime_lastTimeStored;
            settingsToRet_v2.eepURL = settings.eepURL;
            settingsToRet_v2.lastFlush = settings.lastFlush;
            settingsToRet_v2.deviceCatalogue = settings.deviceCatalogue;
            settingsToRet_v2.alwaysUpdateETSdevice = settings.alwaysUpdateETSdevice;
            settingsToRet_v2.hideDisabledKNXobjects = settings.hideDisabledKNXobjects;
            foreach (SettingDevice dev in settings.ListOfDevices.Values)
            {
                SettingDevice_v2 dev_v2 = SettingDevice_v2.convertFromSettingDevice(dialog, settingsToRet_v2, dev);
                // dev_v2.index becomes the key, so the resulting order follows the converted
                // indices rather than the old keys.
                settingsToRet_v2.ListOfDevices_v2.Add(dev_v2.index, dev_v2);
            }

            return settingsToRet_v2;
        }

        /// <summary>
        /// Returns the new device. It returns null, after a pop-up, when channel capacity is short
        /// or an EEP cannot be created; in those cases the device entry added to the list is
        /// removed again before returning.
        /// </summary>
        public SettingDevice_v2 addNew_Device_v2(configuration dialog, DeviceNode deviceNode, XmlDocument xDoc)
        {
            SettingDevice_v2 dev = null;

            // The loop body runs at least once, so this placeholder is always replaced before use.
            string candidateName = "myDeviceName";
            int x = 1;
            bool exitFlag = false;
            while (!exitFlag)
            {
                // Tries suffix numbers 1, 2, 3 and so on with the device's text in Constants.lang
                // until a name not used by any existing device comes back.
                candidateName = this.get_candidateCustomName(dialog, deviceNode.get_text(Constants.lang), x);
                if (!this.deviceNameAlreadyExist(dialog, candidateName)) { exitFlag = true; }
                x++;
            }

            // Both flags are read from the catalogue entry of this device and passed to the new
            // device's constructor.
            bool knxEnoIsMainlyEnoActive = this.deviceCatalogue.get_knxEnoIsMainlyEnoActive(dialog, deviceNode.DeviceXml);
            bool isJalvirix = this.deviceCatalogue.get_isJalvirix(dialog, deviceNode.DeviceXml);
            dev = new SettingDevice_v2(this,deviceNode.get_text_MLT(),candidateName, knxEnoIsMainlyEnoActive, isJalvirix);
            dialog.write_stdout_line("Adding Device #" + dev.index.ToString() + "...");
            // Inserted before the capacity checks; every failure path below removes it again
            // through dev.index. Add throws if that index is already a key.
            listOfDevices_v2.Add(dev.index, dev);

            // These counts read the catalogue with Constants.xDoc, while EEP creation further down
            // uses the xDoc parameter.
            short numRxChannels = deviceCatalogue.get_numOfChannels(dialog, deviceNode.DeviceXml, false, Constants.xDoc);
            short numTxChannels = deviceCatalogue.get_numOfChannels(dialog, deviceNode.DeviceXml, true, Constants.xDoc);

            // Each returned start index is used as the first of the device's consecutive channel
            // numbers in that direction.
            short indexOfRxChannel = getFirstAvailableChannelIndex_ofARow(false, numRxChannels);
            short indexOfTxChannel = getFirstAvailableChannelIndex_ofARow(true, numTxChannels);

            bool addingEEPsSucceed = true;
            string errorMsgForThisWriteInStdout = "";
            string errorMsgForPopUp = "";
            // A device uses channels start to start+count-1, so start 30 with 3 channels uses 30
            // to 32 and passes only if the limit is at least 33. A device with no rx channels
            // skips this test. Only the first failing check in this chain sets the messages.
            if (numRxChannels > 0 &&
                indexOfRxChannel + numRxChannels > Constants.MAX_ENOtoKNX_CHANNELS)
            {
                errorMsgForThisWriteInStdout = "There are not enough channels with direction \"EnOcean to KNX\" available!";
                errorMsgForPopUp = "There are not enough channels available!";
                dialog.write_stdout_line(errorMsgForThisWriteInStdout);
                addingEEPsSucceed = false;
            }
            else if (numTxChannels > 0 &&
                indexOfTxChannel + numTxChannels > Constants.MAX_KNXtoENO_CHANNELS)
            {
                errorMsgForThisWriteInStdout = "There are not enough channels with direction \"KNX to EnOcean\" available!";
                errorMsgForPopUp = "There are not enough channels available!";
                dialog.write_stdout_line(errorMsgForThisWriteInStdout);
                addingEEPsSucceed = false;
            }
            else if (this.getUsedComercialChannels() + 1 > 32)
            {
                errorMsgForThisWriteInStdout = "There are not enough comercial channels available!";
                errorMsgForPopUp = "There are not enough channels available!";
                dialog.write_stdout_line(errorMsgForThisWriteInStdout);
                addingEEPsSucceed = false;
            }
            else
            {
                SortedList listOf_DeviceEEPimplementations = deviceCatalogue.getListOf_DeviceEEPimplementations(dialog, deviceNode.DeviceXml);
                // i numbers the EEPs 0, 1, 2 and so on in catalogue order, while the channel
                // counters start at the free indices found above.
                short i = 0;
                short currRxChNr = indexOfRxChannel;
                short currTxChNr = indexOfTxChannel;

                foreach (DeviceEEPimplementation deviceEEPimpl in listOf_DeviceEEPimplementations.Values)
                {
                    SettingEEP_v2 eep = dev.addNew_EEP(dialog, i++, deviceEEPimpl, currRxChNr, currTxChNr, xDoc);

                    // A null EEP ends the loop at once; EEPs already added stay on dev, but the
                    // whole device is removed in the failure branch below.
                    if (eep == null)
                    {
                        string deviceEEPimplAsString  = deviceEEPimpl.Rorg.ToString() + "," + 
                            deviceEEPimpl.Func.ToString() + "," + 
                            deviceEEPimpl.Type.ToString();

                        errorMsgForThisWriteInStdout = "There was an error adding EEP \"" + 
                            deviceEEPimplAsString + "\"!";

                        dialog.write_stdout_line( errorMsgForThisWriteInStdout );
                        addingEEPsSucceed = false;
                        break;
                    }
                    // A counter advances only when the catalogue says this EEP has that direction,
                    // so EEPs lacking a direction do not consume a number in it. For example, an
                    // rx-only EEP followed by a bidirectional one at start 5 gives rx 5 and 6 but
                    // tx 5 only.
                    if (this.deviceCatalogue.hasRxChannel(dialog, deviceEEPimpl, xDoc)) { currRxChNr++; }
                    if (this.deviceCatalogue.hasTxChannel(dialog, deviceEEPimpl, xDoc)) { currTxChNr++; }
                }

                // This step also runs after a failed EEP, before the device is discarded. Every rx
                // channel receives the same chip-ID limit, and tx channels always get 0.
                byte maxChipIDs = get_maxChipIDs(dev);
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (eep.rxChannel_v2 != null) eep.rxChannel_v2.maxChipIDs = maxChipIDs;
                    if (eep.txChannel_v2 != null) eep.txChannel_v2.maxChipIDs = 0;
                }
            }
            if (!addingEEPsSucceed)
            {
                dialog.show_PopUp_msg("Device cannot be added!\r\n\r\n" + errorMsgForPopUp);
                this.listOfDevices_v2.Remove(dev.index);
                dialog.write_stdout_line("Device #" + dev.index.ToString() + " \"" + dev.name + "\" has been erased.");
                return null;
            }
            else
            {
                dialog.write_stdout_line("Device #" + dev.index.ToString() + " \"" + dev.name + "\" has been added.");
                return dev;
            }
        }
        /// <summary>
        /// Searches the settings argument, not this instance, and returns the first active object
        /// whose real ETS index matches. Within each EEP it checks the rx channel before the tx
        /// channel. Inactive objects never match, and it returns null when nothing matches.
        /// </summary>
        public SettingComObj_v2 findComObject(Settings_v2 settings, short index)
        {
            foreach (SettingDevice_v2 dev in settings.listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (eep.rxChannel_v2 != null) {
                        foreach (SettingComObj_v2 co in eep.rxChannel_v2.listOf_comObjs_v2.Values) {
                            if (co.isActive() && co.get_realETSindex() == index) { return co; }
                        }
                    }
                    if (eep.txChannel_v2 != null) {
                        foreach (SettingComObj_v2 co in eep.txChannel_v2.listOf_comObjs_v2.Values)
                        {
                            if (co.isActive() && co.get_realETSindex() == index) { return co; }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the smallest non-negative key not yet present: with keys 0, 1 and 3 it returns
        /// 2, and with an empty list it returns 0.
        /// </summary>
        public override short getFirstAvailableDeviceIndex()
        {
            short indexCandidate = 0;
            bool exitFlag = false;
            while (!exitFlag)
            {
                if (listOfDevices_v2.ContainsKey(indexCandidate))
                {
                    indexCandidate++;
                }
                else
                {
                    exitFlag = true;
                }
            }
            return indexCandidate;
        }
        /// <summary>
        /// Counts EEPs with a channel in the requested direction: tx when directionKNXtoENO is
        /// true, rx otherwise. It counts channels, not the indices they occupy.
        /// </summary>
        public override short getUsedChannels(bool directionKNXtoENO)
        {
            short retval = 0;

            foreach (SettingDevice_v2 dev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (directionKNXtoENO)
                    {
                        if (eep.txChannel_v2 != null) retval++;
                    }
                    else
                    {
                        if (eep.rxChannel_v2 != null) retval++;
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// Each device counts as many commercial channels as its larger one-direction count, so a
        /// device with 3 rx and 1 tx channels adds 3, not 4.
        /// </summary>
        public override short getUsedComercialChannels()
        {
            short retval = 0;

            foreach (SettingDevice_v2 dev in listOfDevices_v2.Values)
            {
                short numOfRxChannelsForThisDevice = 0;
                short numOfTxChannelsForThisDevice = 0;

                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (eep.rxChannel_v2 != null) { numOfRxChannelsForThisDevice++; }
                    if (eep.txChannel_v2 != null) { numOfTxChannelsForThisDevice++; }
                }
                // Math.Max on two shorts returns a short, so the sum stays in short arithmetic.
                retval += Math.Max(numOfRxChannelsForThisDevice, numOfTxChannelsForThisDevice);
            }

            return retval;
        }

        /// <summary>
        /// Returns the smallest index at or above startIdx that no channel of the given direction
        /// uses. Each pass scans devices until the candidate is found in use, then retries with the
        /// next candidate. With indices 0, 1 and 2 taken and startIdx 1, the passes test 1 and 2
        /// and then stop at 3.
        /// </summary>
        public override short getFirstAvailableChannelIndex(bool directionKNXtoENO, short startIdx = 0)
        {
            short tmpCandidate = startIdx;
            bool exitFlag1 = false;
            bool exitFlag2 = false;

            while (!exitFlag1)
            {
                foreach (SettingDevice_v2 dev in listOfDevices_v2.Values)
                {
                    // Once the inner loop has found the candidate in use, this skips the remaining
                    // devices so the outer loop can try the next number.
                    if (exitFlag2) break;

                    foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        if (directionKNXtoENO)
                        {
                            if (eep.txChannel_v2 != null &&
                                eep.txChannel_v2.absolutIndex == tmpCandidate)
                            {
                                exitFlag2 = true;
                                break;
                            }
                        }
                        else
                        {
                            if (eep.rxChannel_v2 != null &&
                                eep.rxChannel_v2.absolutIndex == tmpCandidate)
                            {
                                exitFlag2 = true;
                                break;
                            }
                        }
                    }
                }
                // A pass with no hit means the candidate is free and becomes the result.
                if (exitFlag2)
                {
                    tmpCandidate++;
                    exitFlag2 = false;
                }
                else
                {
                    exitFlag1 = true;
                }
            }
            return tmpCandidate;
        }

        /// <summary>
        /// Scans downward from 31 and returns the highest index in use for the direction. It
        /// returns -1 when no channel of that direction sits at any index from 0 to 31; indices
        /// above 31 are never found.
        /// </summary>
        public override short getLastUsedChannelIndex(bool directionKNXtoENO)
        {
            short tmpCandidate;
            if (directionKNXtoENO) { tmpCandidate = 31; }
            else { tmpCandidate = 31; }

            bool exitFlag1 = false;

            while (!exitFlag1)
            {
                foreach (SettingDevice_v2 dev in listOfDevices_v2.Values)
                {
                    foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        if (directionKNXtoENO)
                        {
                            if (eep.txChannel_v2 != null &&
                                eep.txChannel_v2.absolutIndex == tmpCandidate)
                            {
                                return tmpCandidate;
                            }
                        }
                        else
                        {
                            if (eep.rxChannel_v2 != null &&
                                eep.rxChannel_v2.absolutIndex == tmpCandidate)
                            {
                                return tmpCandidate;
                            }
                        }
                    }
                }
                // Stopping at 0 prevents the candidate from going below zero; an empty model gives
                // -1 after 32 passes.
                if (tmpCandidate == 0)
                {
                    return -1;
                }
                else
                {
                    tmpCandidate--;
                }
            }

            return tmpCandidate;
        }
        /// <summary>
        /// Searches the devices by their index field rather than by key, and returns null when none
        /// matches.
        /// </summary>
        public SettingDevice_v2 get_device_v2(short dev_idx) {
            foreach (SettingDevice_v2 dev in this.listOfDevices_v2.Values) {
                if (dev.index == dev_idx) { return dev; }
            }
            return null;
        }

        /// <summary>
        /// Throws a MyErrorException if no device has the key. After removal, every device with a
        /// higher index drops by one, so deleting 1 from devices 0, 1, 2, 3 leaves indices 0, 1, 2.
        /// The list is then rebuilt under those indices. Real ETS indices are reassigned because
        /// later devices' active objects now come earlier in the numbering.
        /// </summary>
        public override void delete_device(configuration dialog, short device_idx_to_delete)
        {
            if (!this.listOfDevices_v2.ContainsKey(device_idx_to_delete)) { throw new MyExceptions.MyErrorException(Properties.Resources.error27 + device_idx_to_delete.ToString() + Properties.Resources.error28); }
            string deviceName = "";

            int index = this.listOfDevices_v2.IndexOfKey(device_idx_to_delete);
            // Remove happens inside the foreach, and the immediate break stops enumeration before
            // the changed list is iterated further.
            foreach (SettingDevice_v2 dev in this.listOfDevices_v2.Values)
            {
                if (dev.index.Equals(device_idx_to_delete))
                {
                    deviceName = dev.name;
                    this.listOfDevices_v2.Remove(device_idx_to_delete);
                    break;
                }
            }

            foreach (SettingDevice_v2 dev in this.listOfDevices_v2.Values)
            {
                // Only device objects change here; the old keys stay until the list is rebuilt
                // below.
                if (dev.index > device_idx_to_delete) dev.index--;
            }

            // SortedList keys cannot be changed in place, so a new list is filled. Add would throw
            // if two devices shared an index.
            SortedList<int, SettingDevice_v2> sortedList = new SortedList<int, SettingDevice_v2>(64);
            foreach (SettingDevice_v2 dev in this.listOfDevices_v2.Values)
            {
                sortedList.Add( dev.index, dev );
            }
            this.listOfDevices_v2 = sortedList;

            // Must run after the rebuild, since the numbering walks the devices in their new key
            // order.
            this.update_realETSindexs(dialog);

            dialog.write_stdout_line(Properties.Resources.device + " \"" + deviceName + "\"" + Properties.Resources.text96);
        }
        /// <summary>
        /// Returns the first tx channel (direction KNX to EnOcean) or rx channel whose absolutIndex
        /// equals ch_index, or null.
        /// </summary>
        public SettingChannel_v2 get_channel_v2(bool directionKnxToEno, short ch_index)
        {
            foreach (SettingDevice_v2 dev in this.listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (directionKnxToEno) {
                        if (eep.txChannel_v2 != null && eep.txChannel_v2.absolutIndex.Equals(ch_index)) {
                            return eep.txChannel_v2;
                        }
                    } else {
                        if (eep.rxChannel_v2 != null && eep.rxChannel_v2.absolutIndex.Equals(ch_index)) {
                            return eep.rxChannel_v2;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Sums get_usedCOs of every tx and rx channel of every EEP in every device.
        /// </summary>
        public override short get_used_COs()
        {
            short retval = 0;

            foreach (SettingDevice_v2 dev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (eep.txChannel_v2 != null) retval += eep.txChannel_v2.get_usedCOs();
                    if (eep.rxChannel_v2 != null) retval += eep.rxChannel_v2.get_usedCOs();
                }
            }
            return retval;
        }
        /// <summary>
        /// Gives the same count as getUsedChannels(true).
        /// </summary>
        public override short get_KNXtoENO_channels()
        {
            short retval = 0;

            foreach (SettingDevice_v2 dev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (eep.txChannel_v2 != null) retval++;
                }
            }
            return retval;
        }
        /// <summary>
        /// Gives the same count as getUsedChannels(false).
        /// </summary>
        public override short get_ENOtoKNX_channels()
        {
            short retval = 0;

            foreach (SettingDevice_v2 dev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (eep.rxChannel_v2 != null) retval++;
                }
            }
            return retval;
        }
        
        /// <summary>
        /// Numbers active communication objects 0, 1, 2 and so on across devices in key order:
        /// within a device, all tx channels first, then all rx channels. A device with tx objects A
        /// and B and rx object C, followed by a device with rx object D, gives A 0, B 1, C 2, D 3.
        /// maxIsReached is passed by value, so each channel call re-derives the limit from the
        /// running index.
        /// </summary>
        public override void update_realETSindexs(configuration dialog)
        {
            short realETSindex = 0;
            bool maxIsReached  = false;

            foreach (SettingDevice_v2 dev in listOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (eep.txChannel_v2 != null)
                    {
                        realETSindex = update_realETSindexs_auxFunc(dialog, eep.txChannel_v2, maxIsReached, realETSindex);
                    }
                }
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    if (eep.rxChannel_v2 != null)
                    {
                        realETSindex = update_realETSindexs_auxFunc(dialog, eep.rxChannel_v2, maxIsReached, realETSindex);
                    }
                }
            }
        }
        /// <summary>
        /// Gives the channel's active objects consecutive real ETS indices and returns the next
        /// free index. Once the running index reaches Constants.CO_AMOUNT, every further active
        /// object triggers a pop-up and is disabled instead, and the counter stops growing.
        /// Inactive objects are skipped and keep whatever index they had.
        /// </summary>
        public short update_realETSindexs_auxFunc(configuration dialog, SettingChannel_v2 ch, bool maxIsReached, short realETSindex)
        {
            foreach (SettingComObj_v2 co in ch.listOf_comObjs_v2.Values)
            {
                if (co.isActive())
                {
                    if (realETSindex >= Constants.CO_AMOUNT) { maxIsReached = true; }

                    if (maxIsReached)
                    {
                        dialog.show_PopUp_msg(Properties.Resources.text97 + "\r\n\r\n\"CO" + co.get_index().ToString() + " " + co.get_name() + "\"" + Properties.Resources.text98);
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
        /// Compares this object field by field with another Settings_v2. Any exception thrown
        /// during the comparison makes the result false rather than propagating.
        /// </summary>
        public override bool Equals(object settingsToComp)
        {
            try
            {
                Settings_v2 settingsToComp_v2;
                try
                {
                    // An object of another type throws InvalidCastException, caught just below. A
                    // null argument casts without error and is rejected by the next check.
                    settingsToComp_v2 = (Settings_v2)settingsToComp;
                }
                catch
                {
                    return false;
                }
                if (settingsToComp_v2 == null) return false;

                if (!this.alwaysUpdateETSdevice.Equals(settingsToComp_v2.alwaysUpdateETSdevice)) return false;
                if (!this.dateTime_creation.Equals(settingsToComp_v2.dateTime_creation)) return false;
                if (!this.dateTime_lastTimeStored.Equals(settingsToComp_v2.dateTime_lastTimeStored)) return false;
                if (Settings.xorNulls(this.deviceCatalogue, settingsToComp_v2.deviceCatalogue)) return false;
                if (!Settings.andNulls(this.deviceCatalogue, settingsToComp_v2.deviceCatalogue))
                {
                    if (!this.deviceCatalogue.Equals(settingsToComp_v2.deviceCatalogue)) return false;
                }
                if (!this.KNXENOdeviceName.Equals(settingsToComp_v2.KNXENOdeviceName)) return false;
                if (Settings.xorNulls(this.lastFlush, settingsToComp_v2.lastFlush)) return false;
                if (!Settings.andNulls(this.lastFlush, settingsToComp_v2.lastFlush))
                {
                    // The stored flush data is compared block by row by byte, with lengths checked
                    // first at each level. A differing byte is tolerated only when
                    // Settings.isException1 or isException2 accepts that byte position for the
                    // block.
                    if (this.lastFlush.Length != settingsToComp_v2.lastFlush.Length) return false;
                    for (int idx = 0; idx < this.lastFlush.Length; idx++)
                    {
                        if (this.lastFlush[idx].rows.Length != settingsToComp_v2.lastFlush[idx].rows.Length) return false;
                        for (int idx2 = 0; idx2 < this.lastFlush[idx].rows.Length; idx2++)
                        {
                            if (this.lastFlush[idx].rows[idx2].dataBytes.Length != settingsToComp_v2.lastFlush[idx].rows[idx2].dataBytes.Length) return false;
                            for (int idx3 = 0; idx3 < this.lastFlush[idx].rows[idx2].dataBytes.Length; idx3++)
                            {
                                if (this.lastFlush[idx].rows[idx2].dataBytes[idx3] != settingsToComp_v2.lastFlush[idx].rows[idx2].dataBytes[idx3])
                                {
                                    if (Settings.isException1(this.lastFlush[idx], idx3)) { }
                                    else if (Settings.isException2(this.lastFlush[idx], idx3)) { }
                                    else { return false; }
                                }
                            }
                        }
                    }
                }
                // Device lists are compared last, after all scalar fields have matched.
                if (!compareListOfDevices(this.listOfDevices_v2, settingsToComp_v2.listOfDevices_v2)) return false;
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
        public override bool deviceNameAlreadyExist(configuration dialog, string candidateName)
        {
            bool flag = false;
            foreach (SettingDevice_v2 someDev in Constants.settings.listOfDevices_v2.Values)
            {
                if (someDev.name.Equals(candidateName))
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
        /// <summary>
        /// Requires equal counts, then compares each current device with the previous device stored
        /// under the same key. When that key is absent from prev_list, IndexOfKey gives -1 and the
        /// Values indexer throws; inside Equals that turns into false. EEPs are compared through
        /// listOfEEPs with Settings.compareListOfEEPs.
        /// </summary>
        public static bool compareListOfDevices(SortedList<int, SettingDevice_v2> curr_list, SortedList<int, SettingDevice_v2> prev_list)
        {
            if (!curr_list.Count.Equals(prev_list.Count)) return false;

            foreach (SettingDevice_v2 currDev in curr_list.Values)
            {
                // Recovers the current device's key from its position, since only the value is at
                // hand in the foreach.
                int index = curr_list.IndexOfValue(currDev);
                int key = curr_list.Keys[index];
                int idx = prev_list.IndexOfKey(key);
                SettingDevice_v2 prevDev = prev_list.Values[idx];

                if (prevDev == null) return false;
                if (!currDev.index.Equals(prevDev.index)) return false;
                if (!currDev.isJalvirix.Equals(prevDev.isJalvirix)) return false;
                if (!currDev.knxEnoIsMainlyActive.Equals(prevDev.knxEnoIsMainlyActive)) return false;
                if (!currDev.name.Equals(prevDev.name)) return false;
                if (!currDev.get_originalFullName_MLT().Equals(prevDev.get_originalFullName_MLT())) return false;
                if (!currDev.waitForIntegrity.Equals(prevDev.waitForIntegrity)) return false;
                if (!Settings.compareListOfEEPs(currDev.listOfEEPs, prevDev.listOfEEPs)) return false;
                if (!currDev.hide_periodicKNXsending_userControl.Equals(prevDev.hide_periodicKNXsending_userControl)) return false;
                byte curr = currDev.get_periodicENOsending_currVal_in10secondTics();
                if (!curr.Equals(prevDev.get_periodicENOsending_currVal_in10secondTics())) return false;
                if (!currDev.get_periodicENOsending_reloadVal_in10secondTics().Equals(prevDev.get_periodicENOsending_reloadVal_in10secondTics())) return false;
                if (!currDev.rpsInvertedFlags.Equals(prevDev.rpsInvertedFlags)) return false;
            }
            return true;
        }
        /// <summary>
        /// Two null lists are equal, and one null list differs from a non-null one. Each current
        /// object is paired with the previous object whose key equals the current object's position
        /// in curr_list. The pairing therefore lines up by key only when keys run 0, 1, 2 and so
        /// on. A missing key makes the indexer throw.
        /// </summary>
        public static bool comparelistOf_comObjs(SortedList<int, SettingComObj_v2> curr_list, SortedList<int, SettingComObj_v2> prev_list)
        {
            if (xorNulls(curr_list, prev_list)) { return false; }
            if (andNulls(curr_list, prev_list)) { return true; }
            if (!curr_list.Values.Count.Equals(prev_list.Values.Count)) return false;

            foreach (SettingComObj_v2 currCo in curr_list.Values)
            {
                int index = curr_list.IndexOfValue(currCo);
                SettingComObj_v2 prevCo = prev_list.Values[prev_list.IndexOfKey(index)];

                if (currCo == null) return false;
                bool curr = currCo.isActive();
                if (!curr.Equals(prevCo.isActive())) return false;
                if (!currCo.get_name().Equals(prevCo.get_name())) return false;
                if (!currCo.get_name_MLT().Equals(prevCo.get_name_MLT())) return false;
                if (!currCo.get_dpt().Equals(prevCo.get_dpt())) return false;
                if (!currCo.get_description().Equals(prevCo.get_description())) return false;
                if (!currCo.get_description_MLT().Equals(prevCo.get_description_MLT())) return false;
                curr = currCo.get_communicationEnabled();
                if (!curr.Equals(prevCo.get_communicationEnabled())) return false;
                curr = currCo.get_readEnabled();
                if (!curr.Equals(prevCo.get_readEnabled())) return false;
                curr = currCo.get_writeEnabled();
                if (!curr.Equals(prevCo.get_writeEnabled())) return false;
                if (!currCo.get_periodicKNXaction_reloadVal_in10SecondTics().Equals(prevCo.get_periodicKNXaction_reloadVal_in10SecondTics())) return false;
                curr = currCo.get_transmissionEnabled();
                if (!curr.Equals(prevCo.get_transmissionEnabled())) return false;
                if (!currCo.get_updateEnabled().Equals(prevCo.get_updateEnabled())) return false;
                if (!currCo.get_transmissionPriority().Equals(prevCo.get_transmissionPriority())) return false;
                if (!SettingComObj.compareGroupAddresses(currCo.get_groupAddresses(), prevCo.get_groupAddresses())) return false;
                short curr_idx = currCo.get_index();
                if (!curr_idx.Equals(prevCo.get_index())) return false;
                if (!currCo.get_realETSindex().Equals(prevCo.get_realETSindex())) return false;
                if (!currCo.get_conversion().Equals(prevCo.get_conversion())) return false;
            }
            return true;
        }
        /// <summary>
        /// Returns 1 when any EEP of the device has both an rx and a tx channel; otherwise it
        /// returns Constants.CHIPIDS_PER_RX_CHANNEL cast to byte.
        /// </summary>
        public static byte get_maxChipIDs(SettingDevice_v2 dev) {
            bool hasBidirectionalEep = false;
            foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values) {
                if (eep.rxChannel_v2 != null && eep.txChannel_v2 != null) {
                    hasBidirectionalEep = true;
                    break;
                }
            }
            if (hasBidirectionalEep) return (byte) 1;
            return (byte) Constants.CHIPIDS_PER_RX_CHANNEL;
        }
    }
}
