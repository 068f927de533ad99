/*
 * Holds the saved state for the device named in KNXENOdeviceName: a SortedList of devices keyed by
 * their short index, where each device holds EEP entries whose rx and tx channels carry
 * communication objects, plus the last flushed configuration tables and a device catalogue. Equals
 * compares two instances field by field through the static helpers below, walking devices, EEPs
 * and table bytes, so that a deserialized copy can be matched against the live object. The query
 * methods walk the same device, EEP and channel hierarchy to count channels and COs or to find
 * free and used indices. delete_device renumbers the remaining devices, rebuilds the list with the
 * new keys and then calls update_realETSindexs, which hands out consecutive ETS indices up to the
 * 253 limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using DeviceConfigurationTables;
using JaldeLor.Model;
using MyExceptions;

namespace JaldeLor
{
    /// <summary>
    /// This file contains the key data of the ENO-dongle that belongs to a specific KNX-device
    /// </summary>
    [Serializable()]
    public class Settings
    {
        /// <summary>
        /// Compared with string.Equals inside Equals, so a null name there throws and is caught as
        /// "not equal".
        /// </summary>
        public string KNXENOdeviceName;
        public DateTime dateTime_creation;
        /// <summary>
        /// Set to DateTime.MaxValue by the constructor and compared exactly in Equals.
        /// </summary>
        public DateTime dateTime_lastTimeStored;
        public string eepURL;
        /// <summary>
        /// Null until a flush is stored; Equals treats two nulls as equal and compares non-null
        /// arrays byte by byte, except for the bytes excused by isException1 and isException2.
        /// </summary>
        public ConfigurationTable[] lastFlush;
        /// <summary>
        /// Keyed by each device's short index, because delete_device rebuilds it with dev.index as
        /// the key; getFirstAvailableDeviceIndex relies on the keys being boxed shorts.
        /// </summary>
        private SortedList listOfDevices;
        public bool alwaysUpdateETSdevice;
        public DeviceCatalogue deviceCatalogue;
        /// <summary>
        /// Not part of the Equals comparison, so a difference here alone does not make two
        /// instances unequal.
        /// </summary>
        public bool hideDisabledKNXobjects = false;

        public SortedList ListOfDevices
        {
            get { return listOfDevices; }
            // Replaces the list reference without any check; delete_device also swaps the field,
            // so a caller that kept the old reference from this getter will see a stale list
            // afterwards.
            set { listOfDevices = value; } 
        }

        /// <summary>
        /// The constructor ensures that the default values are correctly set
        /// </summary>
        /// <param name="KNXENOdeviceName">The name of the current ETS-device selected by Hawk. </param>
        public Settings(configuration dialog, String KNXENOdeviceName)
        {
            this.KNXENOdeviceName = KNXENOdeviceName;
            dateTime_creation = DateTime.Now;
            // DateTime.MaxValue is the starting value; Equals compares it exactly like the
            // creation time.
            dateTime_lastTimeStored = DateTime.MaxValue;
            deviceCatalogue = new DeviceCatalogue();
            //< default values
            listOfDevices = new SortedList(64);
            alwaysUpdateETSdevice = false;
            lastFlush = null;

        }

        /// <summary>
        /// A special Equals-method is required since serialized/deserialized objects will never pass a Equals-method of the .net framework
        /// though they are identical and semantically equal. Currently, this method is limited to
        /// the most relevant fields, but will probably be extended later when required.
        /// </summary>
        public override bool Equals(Object settingsToComp)
        {
            // The outer catch turns any exception from the nested comparisons into false, for
            // example a null device name, a missing key in the other device list or a failed cast
            // of a list value.
            try
            {
                Settings settingsObj;

                try
                {
                    // A failing cast, meaning settingsToComp is of another type, is caught and
                    // reported as not equal; a null argument passes the cast and is caught by the
                    // null check below.
                    settingsObj = (Settings)settingsToComp;
                }
                catch
                {
                    return false;
                }

                //< first compare simple fields
                if (settingsObj == null)
                    return false;
                if (!this.alwaysUpdateETSdevice.Equals(settingsObj.alwaysUpdateETSdevice))
                    return false;
                if (!this.dateTime_creation.Equals(settingsObj.dateTime_creation))
                    return false;
                if (!this.dateTime_lastTimeStored.Equals(settingsObj.dateTime_lastTimeStored))
                    return false;
                // xorNulls rejects the case where only one side is null; andNulls then skips the
                // deep comparison when both are null, so two null catalogues count as equal.
                if (xorNulls(this.deviceCatalogue, settingsObj.deviceCatalogue))
                    return false;
                if (!andNulls(this.deviceCatalogue, settingsObj.deviceCatalogue))
                {
                    if (!this.deviceCatalogue.Equals(settingsObj.deviceCatalogue))
                        return false;
                }
                if (!this.KNXENOdeviceName.Equals(settingsObj.KNXENOdeviceName))
                    return false;

                // Same null pattern as for the catalogue, followed by a length check at each of
                // three levels: tables, rows and data bytes.
                if (xorNulls(this.lastFlush, settingsObj.lastFlush))
                    return false;
                if (!andNulls(this.lastFlush, settingsObj.lastFlush))
                {
                    if (!(this.lastFlush.Length == settingsObj.lastFlush.Length))
                        return false;
                    for (int idx1 = 0; idx1 < this.lastFlush.Length; idx1++)
                    {
                        if (!(this.lastFlush[idx1].rows.Length == settingsObj.lastFlush[idx1].rows.Length))
                            return false;
                        for (int idx2 = 0; idx2 < this.lastFlush[idx1].rows.Length; idx2++)
                        {
                            if (!(this.lastFlush[idx1].rows[idx2].dataBytes.Length == settingsObj.lastFlush[idx1].rows[idx2].dataBytes.Length))
                                return false;
                            for (int idx3 = 0; idx3 < this.lastFlush[idx1].rows[idx2].dataBytes.Length; idx3++)
                            {
                                if (!(this.lastFlush[idx1].rows[idx2].dataBytes[idx3] == settingsObj.lastFlush[idx1].rows[idx2].dataBytes[idx3]))
                                {
                                    // A differing byte is tolerated only if this side's table type
                                    // excuses that index. Example: in a periodicKNXactionTable, a
                                    // difference at byte 3 is ignored because 3 % 2 == 1, and in a
                                    // TXchannelTable a difference at byte 6 is ignored.
                                    if(!isException1(this.lastFlush[idx1],idx3) && !isException2(this.lastFlush[idx1], idx3))
                                        return false;
                                }
                            }
                        }
                    }
                }

                // Device lists are compared last; the helper expects both lists to be non-null,
                // and otherwise the exception is caught by the outer catch.
                if (!compareListOfDevices(this.listOfDevices, settingsObj.listOfDevices))
                    return false;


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

        //<Configuration Table exceptions
        public static bool isException1(ConfigurationTable ct, int dataByte_idx)
        {
            // For periodicKNXactionTable every odd data byte index is excused from the comparison,
            // for example 1, 3 and 5, while even indices must match.
            if(ct is periodicKNXactionTable && dataByte_idx % 2 == 1)
                return true;
            return false;
        }
        public static bool isException2(ConfigurationTable ct, int dataByte_idx)
        {
            // For TXchannelTable only data byte index 6 is excused; any other type gives false.
            if (ct is TXchannelTable && dataByte_idx == 6)
                return true;
            return false;
        }

        //<Equals Helper
        public static bool xorNulls(object obj1, object obj2)
        {
            // Returns true exactly when one argument is null and the other is not; it is paired
            // with andNulls in all the comparisons.
            if (obj1 == null && obj2 != null)
                return true;
            else if (obj1 != null && obj2 == null)
                return true;
            return false;
        }

        public static bool compareListOfDevices(System.Collections.SortedList curr_list, System.Collections.SortedList prev_list)
        {
            // Lists of different sizes are unequal; after this, each entry of the current list
            // must be found by key in the previous list.
            if(!curr_list.Count.Equals(prev_list.Count))
                return false;

            foreach (SettingDevice devC in curr_list.Values)
            {
                // The key is recovered from the value through IndexOfValue, which returns the
                // first value that equals devC, and is then looked up in the other list.
                object key = curr_list.GetKey(curr_list.IndexOfValue(devC));
                // If the key is missing from prev_list, IndexOfKey returns -1 and GetByIndex
                // throws, which Equals catches as not equal. The cast requires that the stored
                // values be SettingDevice_v2 instances.
                SettingDevice devP = (SettingDevice_v2)prev_list.GetByIndex(prev_list.IndexOfKey(key)); //< Anmk. cast up

                if (devP == null)
                    return false;

                //< first compare simple fields
                if (!devC.index.Equals(devP.index))
                    return false;
                // Plain fields are compared first with Equals, so a null name or originalFullName
                // on the current side throws instead of returning false.
                if (!devC.isJalvirix.Equals(devP.isJalvirix))
                    return false;
                if (!devC.knxEnoIsMainlyActive.Equals(devP.knxEnoIsMainlyActive))
                    return false;
                if (!devC.name.Equals(devP.name))
                    return false;
                if (!devC.originalFullName.Equals(devP.originalFullName))
                    return false;
                if (!devC.waitForIntegrity.Equals(devP.waitForIntegrity))
                    return false;

                //< compare lists now
                if (!compareListOfEEPs(devC.listOfEEPs, devP.listOfEEPs))
                    return false;

                //<we dont compare userControls, also periodic-sending values are not compared here, some of them are saved in the library and probably changed during a session
                if (!devC.hide_periodicKNXsending_userControl.Equals(devP.hide_periodicKNXsending_userControl))
                    return false;

                // The periodic sending values are compared through their getters in 10-second
                // tics, both the current value and the reload value.
                if (!(devC.get_periodicENOsending_currVal_in10secondTics().Equals(devP.get_periodicENOsending_currVal_in10secondTics())))
                   return false;

                if (!(devC.get_periodicENOsending_reloadVal_in10secondTics().Equals(devP.get_periodicENOsending_reloadVal_in10secondTics())))
                   return false;

                if (!devC.rpsInvertedFlags.Equals(devP.rpsInvertedFlags))
                    return false;

            }
            return true;
        }
        public static bool compareListOfEEPs(SortedList curr_list, SortedList prev_list)
        {
            if (!curr_list.Count.Equals(prev_list.Count))
                return false;

            // Values must be SettingEEP_v2 instances, otherwise the foreach cast throws; keys are
            // matched the same way as in compareListOfDevices.
            foreach (SettingEEP_v2 eepC in curr_list.Values) //< Anmk. cast up
            {
                object key = curr_list.GetKey(curr_list.IndexOfValue(eepC));
                // As with devices, a key that is absent from prev_list makes GetByIndex(-1) throw.
                SettingEEP_v2 eepP = (SettingEEP_v2)prev_list.GetByIndex(prev_list.IndexOfKey(key)); //< Anmk. cast up

                if (eepP == null)
                    return false;

                //< first compare simple fields
                if (!eepC.func.Equals(eepP.func))
                    return false;
                if (!eepC.index.Equals(eepP.index))
                    return false;
                if (!eepC.name.Equals(eepP.name))
                    return false;
                if (!eepC.retriggerTXchan.Equals(eepP.retriggerTXchan))
                    return false;
                // rxChannel_v2 and txChannel_v2 are checked below only when the current side is
                // non-null, so a null channel on the current side passes whatever the previous
                // side holds.
                if (!eepC.rorg.Equals(eepP.rorg))
                    return false;

                // Anmk. v2 compare
                if(eepC.rxChannel_v2 != null)
                    if (!eepC.rxChannel_v2.Equals(eepP.rxChannel_v2))
                        return false;
                // Anmk. v2 compare
                if (eepC.txChannel_v2 != null)
                    if (!eepC.txChannel_v2.Equals(eepP.txChannel_v2))
                        return false;

                if (!eepC.type.Equals(eepP.type))
                    return false;

            }
            return true;
        }

        public static bool comparelistOf_comObjs(SortedList curr_list, SortedList prev_list)
        {
            // Both null counts as equal and exactly one null as unequal, before counts and entries
            // are checked.
            if (xorNulls(curr_list,prev_list))
                return false;
            if (andNulls(curr_list,prev_list))
                return true;

            if (!curr_list.Values.Count.Equals(prev_list.Values.Count))
                return false;

            foreach (SettingComObj coC in curr_list.Values)
            {
                //< get key of current object and access the other object through its key
                object key = curr_list.GetKey(curr_list.IndexOfValue(coC));
                // Looks up the counterpart by the same key; a key that is missing from prev_list
                // makes GetByIndex throw, and a null coP makes the first getter call throw.
                SettingComObj coP = (SettingComObj)prev_list.GetByIndex(prev_list.IndexOfKey(key));

                if (coC == null)
                    return false;

                //< compare first all direct variables
                if (!coC.isActive().Equals(coP.isActive()))
                    return false;
                if (!(coC.get_name()).Equals(coP.get_name()))
                    return false;
                if (!(coC.get_dpt()).Equals(coP.get_dpt()))
                    return false;
                if (!(coC.get_description()).Equals(coP.get_description()))
                    return false;
                if (!(coC.get_communicationEnabled()).Equals(coP.get_communicationEnabled()))
                    return false;
                if (!(coC.get_readEnabled()).Equals(coP.get_readEnabled()))
                    return false;
                if (!(coC.get_writeEnabled()).Equals(coP.get_writeEnabled()))
                    return false;
                if (!(coC.get_periodicKNXaction_reloadVal_in10SecondTics()).Equals(coP.get_periodicKNXaction_reloadVal_in10SecondTics()))
                    return false;
                if (!(coC.get_transmissionEnabled()).Equals(coP.get_transmissionEnabled()))
                    return false;
                if (!(coC.get_updateEnabled()).Equals(coP.get_updateEnabled()))
                    return false;
                if (!(coC.get_transmissionPriority()).Equals(coP.get_transmissionPriority()))
                    return false;

                //< the not so direct ones
                if (!SettingComObj.compareGroupAddresses(coC.get_groupAddresses(),coP.get_groupAddresses()))
                    return false;
                if (!(coC.get_index()).Equals(coP.get_index()))
                    return false;
                if (!(coC.get_realETSindex()).Equals(coP.get_realETSindex()))
                    return false;
                if(!(coC.get_conversion()).Equals(coP.get_conversion()))
                    return false;

                //< we dont compare the userControl because they are something I dont want to serialize and ignored during assembly

            }
            return true;
        }

        /// <summary>
        /// I found no reasonable built-in function for this probably trivial task...
        /// </summary>
        public static bool compareByteArray(byte[] ba1, byte[] ba2)
        {
            // Two null arrays are equal, one null array is not, and otherwise the lengths and then
            // each element must match; the first difference ends the loop.
            if (xorNulls(ba1, ba2))
                return false;
            if (andNulls(ba1, ba2))
                return true;
            if (!ba1.Length.Equals(ba2.Length))
                return false;
            for (int idx = 0; idx < ba1.Length; idx++)
            {
                if (!ba1[idx].Equals(ba2[idx]))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Compares two arrays of byte arrays
        /// </summary>
        public static bool compareByteArrayOfArrays(byte[][] baa1, byte[][] baa2)
        {
            if (xorNulls(baa1, baa2))
                return false;
            if (andNulls(baa1, baa2))
                return true;
            if (!baa1.Length.Equals(baa2.Length))
                return false;
            for (int idx = 0; idx < baa1.Length; idx++)
            {
                // Each inner array goes through compareByteArray, so a null inner array is equal
                // only to another null inner array at the same position.
                if (!compareByteArray(baa1[idx], baa2[idx])) //< the other function is called now
                    return false;
            }

            return true;
        }
        public static bool compareBoolArray(bool[] ba1, bool[] ba2)
        {
            // Same null, length and element rules as compareByteArray, applied to bool arrays.
            if (xorNulls(ba1, ba2))
                return false;
            if (andNulls(ba1, ba2))
                return true;
            if (!ba1.Length.Equals(ba2.Length))
                return false;
            for (int idx = 0; idx < ba1.Length; idx++)
            {
                if (!ba1[idx].Equals(ba2[idx]))
                    return false;
            }

            return true;
        }
        public static bool andNulls(object obj1, object obj2)
        {
            // True only when both arguments are null; callers run it after xorNulls, so once it is
            // false both sides are known to be non-null.
            if (obj1 == null && obj2 == null)
                return true;
            return false;
        }

        //<functions
        public SettingComObj findComObject(Settings settings, short index)
        {
            // Searches the settings argument rather than this instance, visiting each EEP's
            // rxChannel before its txChannel and each device in key order.
            foreach (SettingDevice dev in settings.listOfDevices.Values)
            {
                foreach (SettingEEP eep in dev.listOfEEPs.Values)
                {
                    if (eep.rxChannel != null) //< Anmk. v2 Have to use the ch. object differently
                    {
                        foreach (SettingComObj co in eep.rxChannel.listOf_comObjs.Values)
                        {
                            // Inactive COs are skipped even if their realETSindex matches, and the
                            // first active match is returned; null means that no active CO has
                            // that index.
                            if (co.isActive())
                            {
                                //< found
                                if (co.get_realETSindex() == index)
                                {
                                    return co;
                                }
                            }
                        }
                    }
                    if (eep.txChannel != null) //< Anmk. v2 Have to use the ch. object differently
                    {
                        foreach (SettingComObj co in eep.txChannel.listOf_comObjs.Values)
                        {
                            if (co.isActive())
                            {
                                //< found
                                if (co.get_realETSindex() == index)
                                {
                                    return co;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        public virtual short getFirstAvailableDeviceIndex()
        {
            // Returns the smallest non-negative key that is missing. Example: keys 0, 1 and 3 give
            // 2, and an empty list gives 0.
            short retVal = 0;
            bool stopLoop = false;
            //< add a loop and break condition to protect runtime
            while (!stopLoop)
            {
                // retVal is passed boxed as a short, so SortedList compares it with the stored
                // keys only if those keys are shorts too.
                if (this.listOfDevices.ContainsKey(retVal))
                {
                    retVal++;
                }
                else
                {
                    stopLoop = true;
                }
            }
            return retVal;
        }

        public virtual short getUsedChannels(bool directionKNXtoENO)
        {
            // Counts the EEPs that have a v2 channel in the requested direction: txChannel_v2 when
            // directionKNXtoENO is true, otherwise rxChannel_v2.
            short retVal = 0;
            foreach (SettingDevice dev in listOfDevices.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs.Values)
                {
                    if (directionKNXtoENO)
                    {
                        if (eep.txChannel_v2 != null)
                        {
                            retVal++;
                        }
                    }
                    else
                    {
                        if (eep.rxChannel_v2 != null)
                        {
                            retVal++;
                        }
                    }
                }
            }
            return retVal;
        }
        public virtual short getUsedComercialChannels()
        {
            short retVal = 0;
            foreach (SettingDevice dev in listOfDevices.Values)
            {
                short rxCount = 0;
                short txCount = 0;
                foreach (SettingEEP eep in dev.listOfEEPs.Values)
                {
                    if (eep.rxChannel != null)
                        rxCount++;
                    if (eep.txChannel != null)
                        txCount++;
                }
                // Each device adds the larger of its rx and tx counts. Example: a device with 3 rx
                // and 1 tx adds 3, a second one with 0 rx and 2 tx adds 2, which gives 5.
                retVal = (short) (retVal + Math.Max(rxCount, txCount));
            }
            return retVal;
        }
        
        public virtual short getFirstAvailableChannelIndex(bool directionKNXtoENO, short startIdx = 0)
        {
            // Starts at startIdx and moves up one at a time, rescanning all devices each time,
            // until no EEP uses retVal in the chosen direction. Example: tx indices 0, 1, 2 and 5
            // with startIdx 0 give 3, and startIdx 4 gives 4.
            short retVal = startIdx;
            bool stopLoop = false;
            bool currentChannelIsInUse = false;

            //< add a loop and break condition to protect runtime
            while (!stopLoop)
            {
                // iterate through all devices 
                //-------------------------
                foreach (SettingDevice dev in listOfDevices.Values)
                {
                    //< if already found, escape loop
                    if (currentChannelIsInUse)
                    {
                        // Leaves the device loop as soon as the inner loop has found retVal in
                        // use, so that the candidate is increased right away.
                        break;
                    }

                    //< iterate through all EEPs
                    //---------------------------
                    foreach (SettingEEP eep in dev.listOfEEPs.Values)
                    {
                        if (directionKNXtoENO)
                        {
                            if (eep.txChannel != null)
                            {
                                if (eep.txChannel.absolutIndex == retVal)
                                {
                                    //< found
                                    currentChannelIsInUse = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (eep.rxChannel != null)
                            {
                                if (eep.rxChannel.absolutIndex == retVal)
                                {
                                    //< found
                                    currentChannelIsInUse = true;
                                    break;
                                }
                            }
                        }

                    }

                }

                //< Logic for escaping or increasing
                if (currentChannelIsInUse)
                {
                    retVal++;
                    // The flag must be cleared before the next pass, otherwise the next scan would
                    // break out at once and count the new candidate as used.
                    currentChannelIsInUse = false;
                }
                else
                {
                    stopLoop = true;
                }

            }

            return retVal;
        }

        public virtual short getLastUsedChannelIndex(bool directionKNXtoENO)
        {
            short i;
            if (directionKNXtoENO)
            {
                // Both directions start their scan at 31, so only channel indices from 0 to 31 can
                // be reported.
                i = 31;
            }
            else
            {
                i = 31;
            }
            // Scans downward from 31 and returns the first index that any EEP uses in the chosen
            // direction, so the highest used index wins. Example: tx indices 2 and 7 give 7.
            bool stopLoop = false;

            //< add a loop and break condition to protect runtime
            while (!stopLoop)
            {
                // iterate through all devices 
                //-------------------------
                foreach (SettingDevice dev in listOfDevices.Values)
                {
                    //< iterate through all EEPs
                    //---------------------------
                    foreach (SettingEEP eep in dev.listOfEEPs.Values)
                    {
                        if (directionKNXtoENO)
                        {
                            if (eep.txChannel != null)
                            {
                                if (eep.txChannel.absolutIndex == i)
                                {
                                    //< found
                                    return i;
                                }
                            }
                        }
                        else
                        {
                            if (eep.rxChannel != null)
                            {
                                if (eep.rxChannel.absolutIndex == i)
                                {
                                    //< found
                                    return i;
                                }
                            }
                        }

                    }
                }

                //< Logic for escaping or decreasing
                if (i == 0)
                {
                    // Returns -1 when no index from 0 to 31 is in use; reaching 0 without a match
                    // ends the loop here, so the final return is not reached by this path.
                    return -1;
                }
                i--;
            }

            return i;
        }

        public SettingDevice get_device(short dev_idx)
        {
            SettingDevice retval = null;
            // Matches on the device's own index field rather than the list key, and returns null
            // when nothing matches.
            foreach (SettingDevice dev in listOfDevices.Values)
            {
                if (dev.index == dev_idx)
                {
                    return dev;
                }
            }
            return retval;
        }

        /// <summary>
        /// This method deletes a device and also corrects the indices of all following devices accordingly.
        /// </summary>
        /// <param name="device_idx_to_delete">The index of the device to delete</param>
        public virtual void delete_device(configuration dialog, short device_idx_to_delete)
        {
            //< first check if device already exists
            if (!this.listOfDevices.ContainsKey(device_idx_to_delete))
            {
                // Throws MyErrorException when there is no device with that key, before anything
                // has been changed.
                throw new MyErrorException(Properties.Resources.error27 + device_idx_to_delete.ToString() + Properties.Resources.error28);
            }

            //< now delete
            String device_name = "";
            Int32 unique_device_idx = listOfDevices.IndexOfKey(device_idx_to_delete);
            foreach (SettingDevice_v2 dev in listOfDevices.Values)
            {
                if (dev.index.Equals(device_idx_to_delete))
                {
                    device_name = dev.name;
                    // Removing inside the foreach is followed at once by break, because changing
                    // the SortedList while it is being enumerated would invalidate the enumerator.
                    listOfDevices.Remove(device_idx_to_delete);
                    break;
                }
            }
            //< correct device indizes...
            foreach (SettingDevice dev in listOfDevices.Values)
            {
                if (dev.index > device_idx_to_delete)
                {
                    // Closes the gap left by the deleted device. Example: with devices 0 to 3 and
                    // index 1 deleted, devices 2 and 3 become 1 and 2.
                    dev.index--;
                }
            }

            //< have to update SortedList manually...
            SortedList new_list = new SortedList(64);
            foreach(SettingDevice dev in listOfDevices.Values)
            {
                new_list.Add(dev.index, dev);
            }
            listOfDevices = new_list;

            // The ETS indices are renumbered after the list has been rebuilt, so that the
            // numbering follows the new device order.
            update_realETSindexs(dialog);

            dialog.write_stdout_line(Properties.Resources.device + " \"" + device_name + "\"" + Properties.Resources.text96);
        }

        public SettingChannel get_channel(bool directionKnxToEno, short ch_index)
        {
            // Returns the first channel in device and EEP order whose absolutIndex equals
            // ch_index, using txChannel for the KNX-to-ENO direction and rxChannel otherwise, or
            // null when there is none.
            SettingChannel retval = null;
            foreach (SettingDevice dev in listOfDevices.Values)
            {
                foreach (SettingEEP eep in dev.listOfEEPs.Values)
                {
                    if (directionKnxToEno)
                    {
                        if (eep.txChannel != null)
                        {
                            if (eep.txChannel.absolutIndex == ch_index)
                            {
                                return eep.txChannel;
                            }
                        }
                    }
                    else
                    {
                        if (eep.rxChannel != null)
                        {
                            if (eep.rxChannel.absolutIndex == ch_index)
                            {
                                return eep.rxChannel;
                            }
                        }
                    }

                }
            }
            return retval;
        }

        public virtual short get_used_COs()
        {
            short retval = 0;
            foreach (SettingDevice dev in listOfDevices.Values)
            {
                foreach (SettingEEP eep in dev.listOfEEPs.Values)
                {
                    if (eep.txChannel != null)
                    {
                        // Adds the count from get_usedCOs for both channel directions of every
                        // EEP; get_available_COs subtracts this total from 253.
                        retval += eep.txChannel.get_usedCOs();
                    }
                    if (eep.rxChannel != null)
                    {
                        retval += eep.rxChannel.get_usedCOs();
                    }
                }
            }
            return retval;
        }

        public virtual short get_KNXtoENO_channels()
        {
            // Counts the EEPs that have a txChannel, meaning the KNX-to-ENO direction;
            // get_ENOtoKNX_channels below does the same with rxChannel.
            short retval = 0;
            foreach (SettingDevice dev in listOfDevices.Values)
            {
                foreach (SettingEEP eep in dev.listOfEEPs.Values)
                {
                    if (eep.txChannel != null)
                    {
                        retval++;
                    }
                }
            }
            return retval;
        }

        public virtual short get_ENOtoKNX_channels()
        {
            short retval = 0;
            foreach (SettingDevice dev in listOfDevices.Values)
            {
                foreach (SettingEEP eep in dev.listOfEEPs.Values)
                {
                    if (eep.rxChannel != null)
                    {
                        retval++;
                    }
                }
            }
            return retval;
        }

        public short get_available_COs()
        {
            short used_COs = get_used_COs();
            // 253 is the same limit that update_realETSindexs_auxFunc uses when it disables COs.
            // Example: 40 used COs leave 213.
            return (short)(253 - used_COs);
        }

        //< updates all the indices of the created Communication objects
        public virtual void update_realETSindexs(configuration dialog)
        {    
            // One counter runs across all devices: for each device, every EEP's txChannel is
            // numbered first and then every rxChannel_v2, so the numbering depends on key order.
            short realETSindex = 0;
            bool maxIsReached = false;
            foreach (SettingDevice dev in listOfDevices.Values)
            {
                foreach (SettingEEP eep in dev.listOfEEPs.Values)
                {
                    if (eep.txChannel != null)
                    {
                        realETSindex = update_realETSindexs_auxFunc(dialog, eep.txChannel, maxIsReached, realETSindex);
                    }
                }
                // The second pass casts each EEP to SettingEEP_v2 and reads rxChannel_v2, so every
                // value in the device's EEP list must be of that type.
                foreach (SettingEEP_v2 eep in dev.listOfEEPs.Values) // Anmk. v2 
                {
                    if (eep.rxChannel_v2 != null)
                    {
                        realETSindex = update_realETSindexs_auxFunc(dialog, eep.rxChannel_v2, maxIsReached, realETSindex);
                    }
                }
            }
        }
        /// <summary>
        /// Auxiliry
        /// </summary>
        public short update_realETSindexs_auxFunc(configuration dialog, SettingChannel ch, bool maxIsReached, short realETSindex)
        {
            // Numbers the active COs in list order and skips inactive ones. maxIsReached is a
            // by-value copy, so whether the limit is reached is decided again from realETSindex on
            // every call.
            foreach (SettingComObj co in ch.listOf_comObjs.Values) //< Anmk. v2 cast up
            {
                if (co.isActive())
                {
                    // Once the counter reaches 253, this CO and every later active CO in this
                    // channel is disabled and reported. Example: with the counter at 252 and three
                    // active COs, the first gets 252 and the other two are disabled.
                    if(realETSindex >= 253)
                        maxIsReached = true;

                    if (maxIsReached)
                    {
                        dialog.show_PopUp_msg(Properties.Resources.text97 + "\r\n\r\n\"CO" + co.get_index().ToString() + " " + co.get_name() + "\"" + Properties.Resources.text98);

                        //< disable the CO since it will be truncated when generating symbol file
                        co.disable(dialog);
                    }
                    else
                    {
                        co.set_realETSindex(dialog, realETSindex);
                        realETSindex++;
                    }
                }
            }

            // Returns the counter so that update_realETSindexs can pass it on to the next channel.
            return realETSindex;
        }
        
        public virtual bool deviceNameAlreadyExist(configuration dialog, string candidateName)
        {
            bool retval = false;

            // Reads the device list of Constants.settings, not of this instance, and compares
            // names exactly with string.Equals, which is case-sensitive.
            foreach (SettingDevice dev in Constants.settings.listOfDevices.Values)
            {
                if (dev.name.Equals(candidateName))
                {
                    retval = true;
                    break;
                }
            }

            return retval;
        }

        /// <summary>
        /// To aviod duplicated KNX device names, I add the iteration as a suffix. To make sure the device name does not exceed
        /// its maximum length, a shortcut is added to the beginning of a long name.
        /// Example: "DALIGW 3# Lamp Room (1)" will have 2 candidate names, starting with
        /// 1. "Lamp Room (1)"
        /// 2: "Lamp Room _2"
        /// </summary>
        public string get_candidateCustomName(configuration dialog, string originalFullDeviceName, int iteration)
        {
            //< For each iteration, there will be a addidtional suffic "_2", "_3", ...
            string iteratorSuffix = "";
            // Iteration 1, or any lower value, adds no suffix; 2 and higher add "_" followed by
            // the number.
            if (iteration > 1)
            {
                iteratorSuffix = "_" + iteration.ToString();
            }

            //< originalFullDeviceName is the fullDeviceName localy saved in the lib.db, e.g.
            //< "DALIGW 3# Lamp Room (1)"

            // - Remove the manufacturer from original name
            String cur_dev_original_name = originalFullDeviceName;
            String[] splitArray = cur_dev_original_name.Split(':');
            // Keeps only the text after the last ':'; a name without ':' stays whole.
            cur_dev_original_name = splitArray[splitArray.Length - 1];

            // Some device names carry spaces after the ":", remove them
            bool stopLoop = false;
            while (!stopLoop)
            {
                // Strips leading spaces one at a time; a name that is empty here, or becomes
                // empty, makes the index [0] throw IndexOutOfRangeException.
                if (cur_dev_original_name[0] == ' ')
                    cur_dev_original_name = cur_dev_original_name.Substring(1, cur_dev_original_name.Length - 1);
                else
                    stopLoop = true;
            }

            // - Remove the :Display# information, e.g. " (1)" from "DALIGW 3# Lamp Room (1)"
            char[] splitInd2 = new char[] { '(' };
            splitArray = cur_dev_original_name.Split(splitInd2);
            // Keeps only the text before the first '(', so " (1)" and anything after it is
            // dropped.
            cur_dev_original_name = splitArray[0];

            // Some device names carry spaces to the left of the "(1)", remove them
             stopLoop = false;
            while (!stopLoop)
            {
                // Strips trailing spaces; an empty result, for example from a name that starts
                // with '(', makes this index throw.
                if (cur_dev_original_name[cur_dev_original_name.Length - 1] == ' ')
                    cur_dev_original_name = cur_dev_original_name.Substring(0, cur_dev_original_name.Length - 1);
                else
                    stopLoop = true;
            }

            String retval;
            //< INSERT the iteratorSuffix and remove from "cur_dev_original_name" what is neccesary to set a valid name                
            // "cur_dev_original_name" will be the substring that I can manipulate. I identify the maximum length of it
            if ((iteratorSuffix.Length + cur_dev_original_name.Length) > 15)
            {
                // The name is cut so that name plus suffix is exactly 15 characters. Example:
                // "Kitchen Ceiling Light" (21 characters) at iteration 3 gives "Kitchen Ceili_3",
                // while "Maker: Lamp Room (1)" at iteration 2 gives "Lamp Room_2".
                retval = cur_dev_original_name.Substring(0, 15 - iteratorSuffix.Length);
                retval = retval + iteratorSuffix;
            }
            else
            {
                retval = cur_dev_original_name + iteratorSuffix;
            }
            return retval;
        }

        /// <summary>
        /// Attempts to add a new device. Will return null if not successful.
        /// </summary>
        public SettingDevice addNew_Device(configuration dialog,
                        DeviceNode deviceNode,
                        XmlDocument xDoc)
        {
            // Always returns null, whatever the arguments.
            return null;
        }
       
        /// <summary>
        /// I wrote this function with a route/typical configuration in my mind, however it is almost useless now.
        /// </summary>
        public static byte get_maxChipIDs(SettingDevice dev)
        {
            bool IN_OUT_mixed = false;
            foreach (SettingEEP eep in dev.listOfEEPs.Values)
            {
                // A single EEP that has both rxChannel and txChannel makes the result 1; otherwise
                // the result is 5, including for a device with no EEPs.
                if (eep.rxChannel != null && eep.txChannel != null)
                {
                    IN_OUT_mixed = true;
                    break;
                }
            }
            if (IN_OUT_mixed)
                return 1;
            else
                return 5;
        }

        /// <summary>
        /// Returns the first channel index from which rowSize consecutive channels are available.
        /// </summary>
        public short getFirstAvailableChannelIndex_ofARow(bool directionKNXtoENO, short rowSize)
        {
            short retVal = 0;
            bool stopLoop = false;
            bool rowTestWasSuccessful = false;
            //< add a loop and break condition to protect runtime
            while (!stopLoop)
            {
                // Jumps to the next free index at or after retVal, and the loop below then checks
                // the following rowSize - 1 indices; a rowSize of 1 or less returns this first
                // free index.
                retVal = getFirstAvailableChannelIndex(directionKNXtoENO, retVal);
                //< and test the following n values if they are available as well, return the first succesful index
                rowTestWasSuccessful = true; //<initial
                for (short i = 1; i < rowSize; i++)
                {
                    // An index is free exactly when getFirstAvailableChannelIndex returns it
                    // unchanged.
                    if (getFirstAvailableChannelIndex(directionKNXtoENO, (short)(retVal + i)) != (retVal + i))
                    {
                        rowTestWasSuccessful = false;
                        // Restarts the search at the occupied index, which the next pass moves
                        // past. Example: tx used {0, 1, 3} with rowSize 2: 2 is free but 3 is not,
                        // so the search goes on from 3, finds 4, checks 5 and returns 4.
                        retVal = (short)(retVal + i);
                        break;
                    }
                }
                if (rowTestWasSuccessful)
                    stopLoop = true;
            }
            return retVal;
        }

    }
}
