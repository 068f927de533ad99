/*
 * Holds the serializable configuration for one device and its list of connected devices, compares
 * two instances field by field, and answers counting and index queries over that list. Data is
 * nested as devices (a SortedList keyed by device index), then EEP entries per device, then
 * optional rx and tx channels, then com objects per channel. Equals walks this tree through the
 * static helpers compareListOfDevices and compareListOfEEPs, using xorNulls and andNulls to settle
 * null pairs first. delete_device removes a device, closes the gap in device indexes, rebuilds the
 * sorted list so keys match the new indexes, and then calls update_realETSindexs to renumber the
 * active com objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using JaldeLor.Model;

namespace JaldeLor
{
    /// <summary>
    /// The attribute lets runtime serializers that honour it write every field, including the
    /// private listOfDevices, so objects reachable from these fields need to be serializable too.
    /// </summary>
    [Serializable]
    public class Settings
    {
        /// <summary>
        /// Compared with string.Equals in Equals without a null check, so a null name on this
        /// instance ends Equals through its catch with false.
        /// </summary>
        public string KNXENOdeviceName;
        /// <summary>
        /// Taken from the local clock in the constructor and compared exactly in Equals, so two
        /// instances built separately normally differ here.
        /// </summary>
        public DateTime dateTime_creation;
        /// <summary>
        /// The constructor starts this at DateTime.MaxValue, and Equals compares it exactly.
        /// </summary>
        public DateTime dateTime_lastTimeStored;
        public string eepURL;
        /// <summary>
        /// Null after construction; when set, Equals compares it byte by byte, table by table and
        /// row by row, with the two tolerated positions given by isException1 and isException2.
        /// </summary>
        public DeviceConfigurationTables.ConfigurationTable[] lastFlush;
        public DeviceCatalogue deviceCatalogue;
        /// <summary>
        /// Device index to device entry; delete_device rebuilds it so each key is again the
        /// dev.index of its value, and the counting and lookup methods below all iterate its values
        /// in key order.
        /// </summary>
        private SortedList listOfDevices;
        /// <summary>
        /// Hands out and replaces the list object itself, so changes made through the getter show
        /// up in this instance.
        /// </summary>
        public SortedList ListOfDevices { get { return listOfDevices; } set { listOfDevices = value; } }
        public bool alwaysUpdateETSdevice;
        public bool hideDisabledKNXobjects;

        /// <summary>
        /// Starts with an empty device list of initial capacity 64 and no flushed tables; eepURL
        /// and hideDisabledKNXobjects keep their default values.
        /// </summary>
        public Settings(configuration dialog, string KNXENOdeviceName)
        {
            this.KNXENOdeviceName = KNXENOdeviceName;
            this.dateTime_creation = DateTime.Now;
            this.dateTime_lastTimeStored = DateTime.MaxValue;
            this.deviceCatalogue = new DeviceCatalogue();
            
            this.listOfDevices = new SortedList(64);
            this.alwaysUpdateETSdevice = false;
            this.lastFlush = null;
        }

        /// <summary>
        /// Returns false at the first differing member, checking in this order: the update flag,
        /// both timestamps, the catalogue, the name, the flushed tables, and finally the device
        /// list. hideDisabledKNXobjects and eepURL take no part in the comparison.
        /// </summary>
        public override bool Equals(object settingsToComp)
        {
            // Any exception from the member comparisons, such as a null field being dereferenced
            // or a device key missing from the other list, is turned into false by the outer
            // catch.
            try
            {
                Settings settings;
                try
                {
                    // A non-Settings argument throws InvalidCastException here and yields false; a
                    // null argument casts without error and is rejected by the check below.
                    settings = (Settings)settingsToComp;
                }
                catch
                {
                    //cast error
                    return false;
                }

                if (settings == null)
                {
                    return false;
                }

                    //always flag
                    if (!this.alwaysUpdateETSdevice.Equals(settings.alwaysUpdateETSdevice))
                    {
                        return false;
                    }

                    //creation thaking
                    if (!this.dateTime_creation.Equals(settings.dateTime_creation))
                    {
                        return false;
                    }
                    
                    //lastStore thaking
                    if (!this.dateTime_lastTimeStored.Equals(settings.dateTime_lastTimeStored))
                    {
                        return false;
                    }

                    //catalogue
                    if (Settings.xorNulls(this.deviceCatalogue, settings.deviceCatalogue))
                    {
                        return false;
                    }
                    // xorNulls above already returned false when exactly one side is null, so when
                    // this check passes both catalogues are non-null and can be compared with
                    // Equals.
                    if (!Settings.andNulls(this.deviceCatalogue, settings.deviceCatalogue))
                    {
                        if (!this.deviceCatalogue.Equals(settings.deviceCatalogue))
                        {
                            return false;
                        }
                    }

                    //name
                    if (!this.KNXENOdeviceName.Equals(settings.KNXENOdeviceName))
                    {
                        return false;
                    }

                    //lastFlush (Configuration tables)
                    if (xorNulls(this.lastFlush, settings.lastFlush))
                    {
                        return false;
                    }
                    if (!Settings.andNulls(this.lastFlush, settings.lastFlush))
                    {
                        // Lengths are checked at each level before indexing, so the loops below
                        // never read past the end of the other side's arrays.
                        if (this.lastFlush.Length != settings.lastFlush.Length)
                        {
                            return false;
                        }
                        for (int i = 0; i < this.lastFlush.Length; i++)
                        {
                            if (this.lastFlush[i].rows.Length != settings.lastFlush[i].rows.Length)
                            {
                                return false;
                            }
                            for (int j = 0; j < this.lastFlush[i].rows.Length; j++)
                            {
                                if (this.lastFlush[i].rows[j].dataBytes.Length != settings.lastFlush[i].rows[j].dataBytes.Length)
                                {
                                    return false;
                                }
                                for (int k = 0; k < this.lastFlush[i].rows[j].dataBytes.Length; k++)
                                {
                                    // A differing byte is forgiven only at the positions chosen by
                                    // the exception tests. For example, in a
                                    // periodicKNXactionTable a difference at byte 3 is accepted,
                                    // but one at byte 2 returns false; in a TXchannelTable only
                                    // byte 6 is accepted. The table type is taken from this
                                    // instance's side.
                                    if (this.lastFlush[i].rows[j].dataBytes[k] != settings.lastFlush[i].rows[j].dataBytes[k])
                                    {
                                        //exceptions
                                        if ((isException1(this.lastFlush[i], k)))
                                        {
                                            //exception accept and continue
                                        }
                                        else if ((isException2(this.lastFlush[i], k)))
                                        {
                                            //exception accept and continue
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }


                    //deviceList
                    if (!Settings.compareListOfDevices(this.listOfDevices, settings.listOfDevices))
                    {
                        return false;
                    }
                    
                return true;


            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Delegates to Object's hash, which depends on the instance and not on the fields that
        /// Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// True for a periodicKNXactionTable at odd byte positions (1, 3, 5, ...), which Equals
        /// then accepts as differing.
        /// </summary>
        public static bool isException1(DeviceConfigurationTables.ConfigurationTable ct, int dataByte_idx)
        {
            if (ct is DeviceConfigurationTables.periodicKNXactionTable && dataByte_idx % 2 == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for byte position 6 of a TXchannelTable.
        /// </summary>
        public static bool isException2(DeviceConfigurationTables.ConfigurationTable ct, int dataByte_idx)
        {
            if (ct is DeviceConfigurationTables.TXchannelTable && dataByte_idx == 6)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when exactly one argument is null. Callers use it with andNulls: exactly one null
        /// means unequal, both null means equal, and otherwise the contents are compared.
        /// </summary>
        public static bool xorNulls(object obj1, object obj2)
        {
            if (obj1 == null && obj2 != null)
            {
                return true;
            }
            if (obj1 != null && obj2 == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the counts first. Then, for each current device, it finds that device's key,
        /// fetches the entry under the same key from the previous list, and compares scalar fields,
        /// EEP lists and the periodic getter values. A key absent from prev_list makes IndexOfKey
        /// return -1, and GetByIndex(-1) then throws ArgumentOutOfRangeException; inside Equals
        /// that becomes false. A null list throws when Count is read.
        /// </summary>
        public static bool compareListOfDevices(SortedList curr_list, SortedList prev_list)
        {
            if (!curr_list.Count.Equals(prev_list.Count))
            {
                return false;
            }

            foreach (SettingDevice listDev_curr in curr_list.Values)
            {
                //Key specifically
                Object objKey = curr_list.GetKey(curr_list.IndexOfValue(listDev_curr));
                // The previous entry is cast to SettingDevice_v2, so a value of another type
                // throws InvalidCastException instead of returning false.
                SettingDevice_v2 listDev_prev = (SettingDevice_v2) prev_list.GetByIndex(prev_list.IndexOfKey(objKey));

                if (listDev_prev == null)
                {
                    return false;
                }

                if (!listDev_curr.index.Equals(listDev_prev.index))
                {
                    return false;
                }

                if (!listDev_curr.isJalvirix.Equals(listDev_prev.isJalvirix))
                {
                    return false;
                }

                if (!listDev_curr.knxEnoIsMainlyActive.Equals(listDev_prev.knxEnoIsMainlyActive))
                {
                    return false;
                }
                
                if (!listDev_curr.name.Equals(listDev_prev.name))
                {
                    return false;
                }
                
                if (!listDev_curr.originalFullName.Equals(listDev_prev.originalFullName))
                {
                    return false;
                }

                if (!listDev_curr.waitForIntegrity.Equals(listDev_prev.waitForIntegrity))
                {
                    return false;
                }

                // Recurses one level down; both EEP lists must be non-null, because
                // compareListOfEEPs reads Count without a null check.
                if (!Settings.compareListOfEEPs(listDev_curr.listOfEEPs, listDev_prev.listOfEEPs))
                {
                    return false;
                }

                if (!listDev_curr.hide_periodicKNXsending_userControl.Equals(listDev_prev.hide_periodicKNXsending_userControl))
                {
                    return false;
                }

                // The periodic values are compared through the getters rather than through fields,
                // so whatever those getters compute is what counts for equality.
                if (!listDev_curr.get_periodicENOsending_currVal_in10secondTics().Equals(listDev_prev.get_periodicENOsending_currVal_in10secondTics()))
                {
                    return false;
                }

                if (!listDev_curr.get_periodicENOsending_reloadVal_in10secondTics().Equals(listDev_prev.get_periodicENOsending_reloadVal_in10secondTics()))
                {
                    return false;
                }

                if (!listDev_curr.rpsInvertedFlags.Equals(listDev_prev.rpsInvertedFlags))
                {
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Uses the same key-matching pattern as compareListOfDevices: counts first, then a lookup
        /// by key, then field comparisons. A key missing from prev_list throws through
        /// GetByIndex(-1).
        /// </summary>
        public static bool compareListOfEEPs(SortedList curr_list, SortedList prev_list)
        {
            if (!curr_list.Count.Equals(prev_list.Count))
            {
                return false;
            }

            foreach (SettingEEP_v2 ch_curr in curr_list.Values)
            {
                //Key specifically
                Object objKey = curr_list.GetKey(curr_list.IndexOfValue(ch_curr));
                SettingEEP_v2 ch_prev = (SettingEEP_v2)prev_list.GetByIndex(prev_list.IndexOfKey(objKey));

                if (ch_prev == null)
                {
                    return false;
                }

                if (!ch_curr.func.Equals(ch_prev.func))
                {
                    return false;
                }

                if (!ch_curr.index.Equals(ch_prev.index))
                {
                    return false;
                }

                if (!ch_curr.name.Equals(ch_prev.name))
                {
                    return false;
                }

                if (!ch_curr.retriggerTXchan.Equals(ch_prev.retriggerTXchan))
                {
                    return false;
                }

                if (!ch_curr.rorg.Equals(ch_prev.rorg))
                {
                    return false;
                }

                // The rx and tx channels are compared only when the current entry has one. When
                // the current channel is null, any value on the previous side passes this step.
                if (ch_curr.rxChannel_v2 != null)
                {
                    if (!ch_curr.rxChannel_v2.Equals(ch_prev.rxChannel_v2))
                    {
                        return false;
                    }
                }

                if (ch_curr.txChannel_v2 != null)
                {
                    if (!ch_curr.txChannel_v2.Equals(ch_prev.txChannel_v2))
                    {
                        return false;
                    }
                } 

                if (!ch_curr.type.Equals(ch_prev.type))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Settles null pairs first (one null gives false, both null gives true), then compares
        /// counts, then matches each com object by key and compares every getter value, including
        /// group addresses through SettingComObj.compareGroupAddresses.
        /// </summary>
        public static bool comparelistOf_comObjs(SortedList curr_list, SortedList prev_list)
        {
            if (xorNulls(curr_list, prev_list))
            {
                return false;
            }
            if (andNulls(curr_list, prev_list))
            {
                return true;
            }
            if (!curr_list.Values.Count.Equals(prev_list.Values.Count))
            {
                return false;
            }

            foreach (SettingComObj curr_so in curr_list.Values)
            {
                //Key specifically
                Object objKey = curr_list.GetKey(curr_list.IndexOfValue(curr_so));
                // The lookup throws ArgumentOutOfRangeException when objKey is absent from
                // prev_list, and this method has no catch of its own.
                SettingComObj prev_so = (SettingComObj)prev_list.GetByIndex(prev_list.IndexOfKey(objKey));

                if (curr_so == null)
                {
                    return false;
                }

                if (!curr_so.isActive().Equals(prev_so.isActive()))
                {
                    return false;
                }

                if (!curr_so.get_name().Equals(prev_so.get_name()))
                {
                    return false;
                }

                if (!curr_so.get_dpt().Equals(prev_so.get_dpt()))
                {
                    return false;
                }

                if (!curr_so.get_description().Equals(prev_so.get_description()))
                {
                    return false;
                }
                
                if (!curr_so.get_communicationEnabled().Equals(prev_so.get_communicationEnabled()))
                {
                    return false;
                }

                if (!curr_so.get_readEnabled().Equals(prev_so.get_readEnabled()))
                {
                    return false;
                }

                if (!curr_so.get_writeEnabled().Equals(prev_so.get_writeEnabled()))
                {
                    return false;
                }

                if (!curr_so.get_periodicKNXaction_reloadVal_in10SecondTics().Equals(prev_so.get_periodicKNXaction_reloadVal_in10SecondTics()))
                {
                    return false;
                }

                if (!curr_so.get_transmissionEnabled().Equals(prev_so.get_transmissionEnabled()))
                {
                    return false;
                }

                if (!curr_so.get_updateEnabled().Equals(prev_so.get_updateEnabled()))
                {
                    return false;
                }
                
                if (!curr_so.get_transmissionPriority().Equals(prev_so.get_transmissionPriority()))
                {
                    return false;
                }
       

                if (!SettingComObj.compareGroupAddresses(curr_so.get_groupAddresses(), prev_so.get_groupAddresses()))
                {
                    return false;
                }

                
                if (!curr_so.get_index().Equals(prev_so.get_index()))
                {
                    return false;
                }

                if (!curr_so.get_realETSindex().Equals(prev_so.get_realETSindex()))
                {
                    return false;
                }

                if (!curr_so.get_conversion().Equals(prev_so.get_conversion()))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both null gives true; null against an empty array gives false; otherwise lengths and
        /// then each element must match. For example, [1,2] against [1,3] fails at i = 1.
        /// </summary>
        public static bool compareByteArray(byte[] ba1, byte[] ba2)
        {
            if (xorNulls(ba1, ba2))
            {
                return false;
            }
            if (andNulls(ba1, ba2))
            {
                return true;
            }
            if (!ba1.Length.Equals(ba2.Length))
            {
                return false;
            }
            for (int i = 0; i < ba1.Length; i++)
            {
                if (!ba1[i].Equals(ba2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies compareByteArray row by row, so each inner row may be null, and it matches only
        /// a null row in the same position.
        /// </summary>
        public static bool compareByteArrayOfArrays(byte[][] baa1, byte[][] baa2)
        {
            if (xorNulls(baa1, baa2))
            {
                return false;
            }
            if (andNulls(baa1, baa2))
            {
                return true;
            }
            if (!baa1.Length.Equals(baa2.Length))
            {
                return false;
            }
            for (int i = 0; i < baa1.Length; i++)
            {
                if (!compareByteArray(baa1[i], baa2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same null, length and element rules as compareByteArray, applied to bool
        /// arrays.
        /// </summary>
        public static bool compareBoolArray(bool[] ba1, bool[] ba2)        
        {
            if (xorNulls(ba1, ba2))
            {
                return false;
            }
            if (andNulls(ba1, ba2))
            {
                return true;
            }
            if (!ba1.Length.Equals(ba2.Length))
            {
                return false;
            }

            for (int i = 0; i < ba1.Length; i++)
            {
                if (!ba1[i].Equals(ba2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only when both arguments are null; a single null gives false and is left for
        /// xorNulls to catch.
        /// </summary>
        public static bool andNulls(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Searches the settings argument, not this instance. For each EEP it tries the rx channel
        /// before the tx channel and returns the first active com object whose realETSindex equals
        /// index. Inactive com objects are skipped even when their index matches, and null is
        /// returned when nothing is found.
        /// </summary>
        public SettingComObj findComObject(Settings settings, short index)
        {
            foreach (SettingDevice dev in settings.listOfDevices.Values)
            {
                foreach (SettingEEP ch in dev.listOfEEPs.Values)
                {
                    if (ch.rxChannel != null)
                    {
                        foreach (SettingComObj co in ch.rxChannel.listOf_comObjs.Values)
                        {
                            if (co.isActive())
                            {
                                if (co.get_realETSindex() == index)
                                {
                                    return co;
                                }
                            }
                        }
                    }
                    if (ch.txChannel != null)
                    {
                        foreach (SettingComObj co in ch.txChannel.listOf_comObjs.Values)
                        {
                            if (co.isActive())
                            {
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

        /// <summary>
        /// Returns the smallest non-negative key not present in the list, probing upward from 0.
        /// For example, keys 0, 1 and 3 give 2, and an empty list gives 0.
        /// </summary>
        public virtual short getFirstAvailableDeviceIndex()
        {
            short firstAvailableIndex = 0;
            Boolean freeSpaceFound = false;

            while (! freeSpaceFound)
            {
                if (listOfDevices.ContainsKey(firstAvailableIndex))
                {
                    firstAvailableIndex++;
                }
                else
                {
                    freeSpaceFound = true;
                }
            }
            return firstAvailableIndex;
        }


		/// <summary>
		/// true counts tx channels and false counts rx channels, reading the _v2 fields. Each EEP
		/// entry is cast to SettingEEP_v2 by the foreach.
		/// </summary>
		public virtual short getUsedChannels(bool directionKNXtoENO)
        {
            short counter = 0;
            foreach (SettingDevice device in this.listOfDevices.Values)
            {
                foreach (SettingEEP_v2 ch in device.listOfEEPs.Values)
                {
                    if (directionKNXtoENO)
                    {
                        if (ch.txChannel_v2 != null)
                        {
                            counter++;
                        }
                    }
                    else
                    {
                        if (ch.rxChannel_v2 != null)
                        {
                            counter++;
                        }
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Takes the larger of the rx count and the tx count per device and sums these over all
        /// devices. For example, a device with 3 rx and 1 tx plus a device with 0 rx and 2 tx gives
        /// 3 + 2 = 5.
        /// </summary>
        public virtual short getUsedComercialChannels()
        {
            short sumUsedChannels = 0;
            foreach (SettingDevice device in this.listOfDevices.Values)
            {
                short productUsedChannelsByEEP = 0;
                short productUsedChannelsByEEP_ENU = 0;
                foreach (SettingEEP ch in device.listOfEEPs.Values)
                {
                    if (ch.rxChannel != null)
                    {
                        productUsedChannelsByEEP++;
                    }
                    if (ch.txChannel != null)
                    {
                        productUsedChannelsByEEP_ENU++;
                    }
                }
                sumUsedChannels += Math.Max(productUsedChannelsByEEP, productUsedChannelsByEEP_ENU);

            }
            return sumUsedChannels;
        }


		/// <summary>
		/// Starts at startIdx and rescans every channel of the chosen direction (tx when true, rx
		/// when false) after each conflict, stepping up by one until no channel's absolutIndex
		/// equals the candidate. With used indexes 0, 1, 2 and 4, a start of 0 gives 3 and a start
		/// of 4 gives 5. There is no upper bound on the result.
		/// </summary>
		public virtual short getFirstAvailableChannelIndex(bool directionKNXtoENO, short startIdx = 0)
        {
            short firstAvailableIndex = startIdx;
            Boolean freeSpaceFound = false;
            Boolean conflict       = false;

            while (! freeSpaceFound)
            {
                foreach (SettingDevice dev in listOfDevices.Values)
                {
                    // The conflict flag carries the inner break out of this loop as well, so the
                    // device scan stops as soon as the candidate is found to be taken.
                    if (conflict)
                    {
                        break;
                    }
                    foreach (SettingEEP ch in dev.listOfEEPs.Values)
                    {
                        if (directionKNXtoENO)
                        {
                            if (ch.txChannel != null)
                            {
                                if (ch.txChannel.absolutIndex.Equals(firstAvailableIndex))
                                {
                                    conflict = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (ch.rxChannel != null)
                            {
                                if (ch.rxChannel.absolutIndex.Equals(firstAvailableIndex))
                                {
                                    conflict = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (conflict)
                {
                    firstAvailableIndex++;
                    // Cleared before the next scan so that the new candidate is judged on its own.
                    conflict = false;
                }
                else
                {
                    freeSpaceFound = true;
                }
            }
            return firstAvailableIndex;
        }


        /// <summary>
        /// Counts down from 31 and returns the highest absolutIndex in the chosen direction that
        /// lies in 0..31, or -1 when none does. For example, used rx indexes 2 and 7 with false
        /// give 7. Indexes above 31 are never found.
        /// </summary>
        public virtual short getLastUsedChannelIndex(bool directionKNXtoENO)
        {
            short lastUsedChannelIndex;
            if (directionKNXtoENO)
            {
                lastUsedChannelIndex = 31;
            }
            else
            {
                lastUsedChannelIndex = 31;
            }
            Boolean usedFound = false;

            while (! usedFound)
            {
                foreach (SettingDevice dev in listOfDevices.Values)
                {
                    foreach (SettingEEP ch in dev.listOfEEPs.Values)
                    {
                        if (directionKNXtoENO)
                        {
                            if (ch.txChannel != null)
                            {
                                if (ch.txChannel.absolutIndex.Equals(lastUsedChannelIndex))
                                {
                                    return lastUsedChannelIndex;
                                }
                            }
                        }
                        else
                        {
                            if (ch.rxChannel != null)
                            {
                                if (ch.rxChannel.absolutIndex.Equals(lastUsedChannelIndex))
                                {
                                    return lastUsedChannelIndex;
                                }
                            }
                        }
                    }
                }
                // Tested before the decrement, so index 0 is still checked and the short counter
                // does not go below 0.
                if (lastUsedChannelIndex == 0)
                {
                    return -1;
                }
                lastUsedChannelIndex--;
            }
            return lastUsedChannelIndex;
        }

        /// <summary>
        /// Matches on the dev.index stored in each entry rather than on the list key, and returns
        /// null when no device matches.
        /// </summary>
        public SettingDevice get_device(short dev_idx)
        {
            SettingDevice ret = null;
            foreach(SettingDevice dev in this.listOfDevices.Values)
            {
                if(dev.index == dev_idx)
                {
                    return dev;
                }
            }
            return ret;
        }

        /// <summary>
        /// Throws with a resource-built message when the key is absent. Otherwise it removes the
        /// device, moves every higher index down by one, rebuilds the list, renumbers the com
        /// objects and reports the removal through the dialog. For example, deleting 1 from devices
        /// 0, 1, 2 and 3 leaves devices 0, 1 and 2, with the old 2 and 3 re-keyed as 1 and 2.
        /// </summary>
        public virtual void delete_device(configuration dialog, short device_idx_to_delete)
        {
            if (!this.listOfDevices.ContainsKey(device_idx_to_delete))
            {
                throw new MyExceptions.MyErrorException(Properties.Resources.ResourceManager.GetString("error27") + device_idx_to_delete + Properties.Resources.ResourceManager.GetString("error28"));
            }

            string deviceName = "";
            int listOfDevices_indexGiven = this.listOfDevices.IndexOfKey(device_idx_to_delete);
            foreach (SettingDevice_v2 dev in listOfDevices.Values)
            {
                if (dev.index.Equals(device_idx_to_delete))
                {
                    deviceName = dev.name;
                    // Breaking right after Remove matters, because moving the enumerator on after
                    // the list has changed throws InvalidOperationException.
                    this.listOfDevices.Remove(device_idx_to_delete);
                    break;
                }
            }
            // This only changes dev.index; the list keys still hold the old values until the
            // rebuild below.
            foreach (SettingDevice dev in this.listOfDevices.Values)
            {
                if (dev.index > device_idx_to_delete)
                {
                    dev.index--;
                }
            }

            //UPDATE SORTED LIST IF NEEDED
            SortedList newSortedlist_devices = new SortedList(64);
            foreach (SettingDevice dev in this.listOfDevices.Values)
            {
                // Add throws ArgumentException on a duplicate key, so this relies on the shifted
                // device indexes being unique.
                newSortedlist_devices.Add(dev.index, dev);
            }
            this.listOfDevices = newSortedlist_devices;
            
            // Renumbering runs after the rebuild, so com objects are numbered in the order of the
            // new device indexes.
            this.update_realETSindexs(dialog);
            dialog.write_stdout_line(Properties.Resources.ResourceManager.GetString("device") + " \"" + deviceName + "\"" + Properties.Resources.ResourceManager.GetString("text96"));
        }

        /// <summary>
        /// Looks at tx channels when directionKnxToEno is true and rx channels otherwise, and
        /// returns the first one whose absolutIndex matches, or null.
        /// </summary>
        public SettingChannel get_channel(bool directionKnxToEno, short ch_index)
        {
            SettingChannel ret = null;

            foreach (SettingDevice dev in this.listOfDevices.Values)
            {
                foreach (SettingEEP ch in dev.listOfEEPs.Values)
                {
                    if (directionKnxToEno)
                    {
                        if (ch.txChannel != null)
                        {
                            if (ch.txChannel.absolutIndex == ch_index)
                            {
                                return ch.txChannel;
                            }
                        }
                    }
                    else
                    {
                        if (ch.rxChannel != null)
                        {
                            if (ch.rxChannel.absolutIndex == ch_index)
                            {
                                return ch.rxChannel;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds get_usedCOs of every tx and rx channel across all devices into a short total.
        /// </summary>
        public virtual short get_used_COs()
        {
            short used = 0;
            foreach (SettingDevice dev in this.listOfDevices.Values)
            {
                foreach (SettingEEP ch in dev.listOfEEPs.Values)
                {
                    if (ch.txChannel != null)
                    {
                        used += ch.txChannel.get_usedCOs();
                    }
                    if(ch.rxChannel != null)
                    {
                        used += ch.rxChannel.get_usedCOs();
                    }
                }
            }
            return used;
        }

        /// <summary>
        /// Counts the EEP entries that have a tx channel, which is the same direction the true flag
        /// selects in the other methods.
        /// </summary>
        public virtual short get_KNXtoENO_channels()
        {
            short used = 0;
            foreach (SettingDevice dev in this.listOfDevices.Values)
            {
                foreach (SettingEEP ch in dev.listOfEEPs.Values)
                {
                    if (ch.txChannel != null)
                    {
                        used++;
                    }
                }
            }
            return used;
        }

        /// <summary>
        /// Counts the EEP entries that have an rx channel.
        /// </summary>
        public virtual short get_ENOtoKNX_channels()
        {
            short used = 0;
            foreach (SettingDevice dev in this.listOfDevices.Values)
            {
                foreach (SettingEEP ch in dev.listOfEEPs.Values)
                {
                    if (ch.rxChannel != null)
                    {
                        used++;
                    }
                }
            }
            return used;
        }

        /// <summary>
        /// The result goes negative when the number of used com objects exceeds
        /// Constants.CO_AMOUNT.
        /// </summary>
        public Int16 get_available_COs()
        {
            Int16 used = this.get_used_COs();
            Int16 availableCOs = (Int16)(Constants.CO_AMOUNT - used);
            return availableCOs;
        }

        /// <summary>
        /// Walks the devices in list order. For each device it first handles the tx channels of all
        /// its EEPs and then the rx (_v2) channels. The running index is threaded through the
        /// return value, so numbering continues across devices. For example, a first device with 2
        /// active tx com objects and 1 active rx com object gets 0, 1 and 2, and the next device
        /// starts at 3.
        /// </summary>
        public virtual void update_realETSindexs(configuration dialog)
        {
            short new_real_index = 0;
            bool max_is_reached = false;
            foreach (SettingDevice device in this.listOfDevices.Values)
            {
                foreach (SettingEEP channel in device.listOfEEPs.Values)
                {
                    if (channel.txChannel != null)
                    {
                        // max_is_reached is passed by value, so each call decides the limit from
                        // realETSindex itself. Once the index reaches CO_AMOUNT it is no longer
                        // incremented, so all later calls disable their com objects too.
                        new_real_index = update_realETSindexs_auxFunc(dialog, channel.txChannel, max_is_reached, new_real_index);
                    }
                }
                foreach (SettingEEP_v2 channel in device.listOfEEPs.Values)
                {
                    if (channel.rxChannel_v2 != null)
                    {
                         new_real_index = update_realETSindexs_auxFunc(dialog, channel.rxChannel_v2, max_is_reached, new_real_index);
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles the active com objects of one channel in list order. Below Constants.CO_AMOUNT
        /// each one gets the current index and the counter moves up; at or above it, a popup names
        /// the com object and it is disabled. For example, with the counter at CO_AMOUNT − 1 and
        /// three active com objects, the first gets CO_AMOUNT − 1 and the other two are disabled.
        /// The return value is the next index to use.
        /// </summary>
        public short update_realETSindexs_auxFunc(configuration dialog, SettingChannel ch, bool maxIsReached, short realETSindex)
        {
            foreach (SettingComObj co in ch.listOf_comObjs.Values)
            {
                if (co.isActive())
                {
                    if (realETSindex >= Constants.CO_AMOUNT)
                    {
                        // Once set, this stays true for the rest of this channel.
                        maxIsReached = true;
                    }

                    if (maxIsReached)
                    {
                        dialog.show_PopUp_msg(Properties.Resources.ResourceManager.GetString("text97") + "\r\n\r\n\"CO" + co.get_index().ToString() + " " + co.get_name() + "\"" + Properties.Resources.ResourceManager.GetString("text98"));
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
        /// Checks the device list of Constants.settings rather than this instance, using an exact,
        /// case-sensitive name comparison.
        /// </summary>
        public virtual bool deviceNameAlreadyExist(configuration dialog, string candidateName)
        {
            bool exit = false;
            foreach (SettingDevice sd in Constants.settings.listOfDevices.Values)
            {
                if (sd.name.Equals(candidateName))
                {
                    exit = true;
                    break;
                }
            }

            return exit;
        }

        /// <summary>
        /// Keeps the text after the last ':', strips leading spaces, cuts at the first '(', strips
        /// trailing spaces, and appends "_n" when iteration is above 1. For example, "Vendor:
        /// Switch A (v2)" with iteration 3 gives "Switch A_3". An empty remainder, as with input
        /// ending in ':' or a '(' right after the spaces, makes the character index throw
        /// IndexOutOfRangeException.
        /// </summary>
        public string get_candidateCustomName(configuration dialog, string originalFullDeviceName, int iteration)
        {
            string sufix = "";
            if(iteration > 1)
            {
                sufix = "_" + iteration.ToString();
            }
            string namePart = originalFullDeviceName;
            char[] delimitator = {':'};
            String[] splitByDoubleDot = namePart.Split(delimitator);
            namePart = splitByDoubleDot[splitByDoubleDot.Length - 1];
            bool welldone = false;
            while (! welldone)
            {
                if (namePart[0] == ' ')
                {
                    namePart = namePart.Substring(1, namePart.Length - 1);
                }
                else
                {
                    welldone = true;
                }
            }
            
            char[] delimitator2 = {'('};  
            String[] splitBy_ = namePart.Split(delimitator2);
            namePart = splitBy_[0];
                welldone = false;
                while (!welldone)
                {
                    if (namePart[namePart.Length - 1] == ' ')
                    {
                        namePart = namePart.Substring(0, namePart.Length - 1);
                    }
                    else
                    {
                        welldone = true;
                    }
                }
            
            String returnString;
            // The name part is shortened so that it plus the suffix fits
            // Constants.deviceNameLength_max, which keeps the suffix intact. For example, with a
            // maximum of 10, "LongDeviceName" with suffix "_2" becomes "LongDevi_2".
            if (sufix.Length + namePart.Length > Constants.deviceNameLength_max)
            {
                returnString = namePart.Substring(0, Constants.deviceNameLength_max - sufix.Length);
                returnString += sufix;
            }
            else
            {
                returnString = namePart + sufix;
            }
            
            return returnString;
        }

        public SettingDevice addNew_Device(configuration dialog, DeviceNode deviceNode, System.Xml.XmlDocument xDoc)
        {
            return null;
        }


        /// <summary>
        /// Returns 1 when any EEP entry of the device has both an rx and a tx channel, and 5
        /// otherwise, including for a device with no EEP entries.
        /// </summary>
        public static byte get_maxChipIDs(SettingDevice dev)
        {
            bool unique = false;
            foreach (SettingEEP ch in dev.listOfEEPs.Values)
            {
                if (ch.rxChannel != null && ch.txChannel != null)
                {
                    unique = true;
                    break;
                }
            }
            if (unique)
            {
                return 1;
            }
            else
            {
                return 5;
            }
        }
        
        
        /// <summary>
        /// Looks for the first run of rowSize consecutive free indexes in one direction. For
        /// example, with used indexes 2 and 5 and a rowSize of 3, the candidate 0 fails at 2, the
        /// candidate 3 fails at 5, and the candidate 6 succeeds because 6, 7 and 8 are free. A
        /// rowSize of 1 or less returns the first free index.
        /// </summary>
        public short getFirstAvailableChannelIndex_ofARow(bool directionKNXtoENO, short rowSize)
        {
            short firstAvailableIndex = 0;
            Boolean freeSpaceFound = false;
            Boolean allFine        = false;
            
            while (! freeSpaceFound)
            {
                firstAvailableIndex = this.getFirstAvailableChannelIndex(directionKNXtoENO, firstAvailableIndex);

                allFine = true;
                for (short j = 1; j < rowSize; j++)
                {
                    // getFirstAvailableChannelIndex returns its start value unchanged only when
                    // that index is free, so a different result means position firstAvailableIndex
                    // + j is taken.
                    if (this.getFirstAvailableChannelIndex(directionKNXtoENO, (short)(firstAvailableIndex + j)) != (firstAvailableIndex + j))
                    {
                        allFine = false;
                        // Restarting the search from the taken position lets the next call move
                        // past it, instead of retesting the indexes just found free.
                        firstAvailableIndex += j;
                        break;
                    }                    
                }
                if (allFine)
                {
                    freeSpaceFound = true;
                }
            }
            return firstAvailableIndex;
        }
    }
}
