/*
 * Settings model of one communication channel. SettingChannel holds its direction, EEP, default
 * and current RX/TX data, five chip ID slots, fields and communication objects. SettingChannel_v2
 * adds a multilingual name plus v2 fields, logic fields and communication objects.
 * convertFromSettingChannel builds a v2 channel from a v1 one. Equals compares channels member by
 * member, and that comparison drives GetNextChannelInList and GetNextChannelInAnyEEP as they walk
 * channels across EEPs and devices. createdAfterLastFlush and chipIDsMustBeTransferred start true;
 * the chip ID upload reads both flags and clears the second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingChannel
    {
        /// <summary>
        /// Sizes the chipIDs array. The five chip-enable bits decoded from RX config byte 9 map
        /// onto these slots by index.
        /// </summary>
        public const int               totalChipIDs = 5;
        public const int               totalLogicFields = 3;

        public Settings                settings;

        public bool	                       directionKNXtoENO;  // true: from KNX Bus to SYVAVIO-KNX-ENO, false: from SYVAVIO-KNX-ENO to KNX Bus
        public SettingEEP	               eep;				   // link to current EEP
        public string                      name;	           // Communciation object name

        /// <summary>
        /// UploadChipIDsFSM blanks the RX rows of channels where this is still true, so they are
        /// not matched against device data.
        /// </summary>
        public bool createdAfterLastFlush = true;

        public short                    absolutIndex;           // number of communication object (0..999)
        public SettingRXchannelData     defaultRXchannelData;   // default reception channel data (use only for comparision)
        public SettingTXchannelData     defaultTXchannelData;   // default transmission channel data (use only for comparision)
        public SettingRXchannelData     RXchannelData;	        // reception channel (by own physical contact) data
        public SettingTXchannelData     TXchannelData;	        // transmission channel (by own radio channel) data

        public SortedList<int, SettingEEPField>     listOfFields;
        public byte maxChipIDs;
        public SettingChipID[]          chipIDs;
        public SettingLogicField[]      logicFields;

        /// <summary>
        /// Cleared by UploadChipIDsFSM once chip IDs have been read back from the device.
        /// </summary>
        public bool chipIDsMustBeTransferred = true;

        public SortedList               listOf_comObjs;
        /// <summary>
        /// Dereferences eep for rorg, func and type, and builds both the default and current RX/TX
        /// data from that same triple. maxChipIDs and logicFields keep their defaults of 0 and
        /// null.
        /// </summary>
        public SettingChannel           (Settings settings, bool directionKNXtoENO, SettingEEP eep, string name,
                                                                                       short absolutIndex)
        {
            this.settings = settings;
            this.directionKNXtoENO = directionKNXtoENO;
            this.absolutIndex = absolutIndex;
            this.eep = eep;
            this.name = name;
            this.defaultRXchannelData = new SettingRXchannelData(eep.rorg, eep.func, eep.type);
            this.defaultTXchannelData = new SettingTXchannelData(eep.rorg, eep.func, eep.type);
            this.RXchannelData = new SettingRXchannelData(eep.rorg, eep.func, eep.type);
            this.TXchannelData = new SettingTXchannelData(eep.rorg, eep.func, eep.type);
            this.listOfFields = new SortedList<int, SettingEEPField>();
            this.chipIDs = new SettingChipID[totalChipIDs];
            for (int i = 0; i < chipIDs.Length; i++)
            {
                chipIDs[i] = new SettingChipID();
            }
            this.listOf_comObjs = new SortedList();

            this.createdAfterLastFlush = true;
            this.chipIDsMustBeTransferred = true;
        }

        /// <summary>
        /// Counts only the active objects in the v1 listOf_comObjs. The v2 override counts
        /// listOf_comObjs_v2 instead.
        /// </summary>
        public virtual short get_usedCOs()
        {
            short usedCO = 0;
            foreach (SettingComObj co in listOf_comObjs.Values)
            {
                if (co.isActive())
                {
                    usedCO++;
                }
            }
            return usedCO;
        }
    }

    [Serializable]
    public class SettingChannel_v2 : SettingChannel
    {
        private MultiLanguageText name_MLT;

        public SortedList<int, SettingEEPField_v2> listOfFields_v2;
        public SettingLogicField_v2[] logicFields_v2 = null;

        public SortedList<int, SettingComObj_v2> listOf_comObjs_v2;

        public SettingChannel_v2(Settings_v2 settings, bool directionKNXtoENO, SettingEEP_v2 eep, MultiLanguageText name_MLT,
                                                                                       short absolutIndex): 
            base(settings, directionKNXtoENO, eep, name_MLT.get_translationText("default"), absolutIndex)
        {
            this.name_MLT = name_MLT;
            this.listOfFields_v2 = new SortedList<int, SettingEEPField_v2>();
            this.listOf_comObjs_v2 = new SortedList<int, SettingComObj_v2>();
        }

        /// <summary>
        /// An invalid cast or a null argument returns false, and so does any exception thrown
        /// during comparison. Comparison covers the index, default and current RX/TX data,
        /// direction, EEP, v2 communication objects, plain name and every chip slot. Chip slots are
        /// walked up to this instance's lengths, so a shorter array on the other side throws and
        /// yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                SettingChannel_v2 au;
                try
                {
                    au = (SettingChannel_v2)obj;
                }
                catch
                {
                    return false;
                }
                if (au == null)
                {
                    return false;
                }
                if (Settings.xorNulls(this, au))
                {
                    return false;
                }
                if (Settings.andNulls(this, au))
                {
                    return true;
                }

                if (!absolutIndex.Equals(au.absolutIndex))
                    return false;
                if (!defaultRXchannelData.Equals(au.defaultRXchannelData))
                    return false;
                if (!defaultTXchannelData.Equals(au.defaultTXchannelData))
                    return false;
                if (!TXchannelData.Equals(au.TXchannelData))
                    return false;
                if (!RXchannelData.Equals(au.RXchannelData))
                    return false;
                if (!directionKNXtoENO.Equals(au.directionKNXtoENO))
                    return false;
                if (!eep.Equals(au.eep))
                    return false;
                if (!Settings_v2.comparelistOf_comObjs(listOf_comObjs_v2, au.listOf_comObjs_v2))
                    return false;
                if (!name.Equals(au.name))
                    return false;
                for (int ii = 0; ii < chipIDs.Length; ii++)
                {
                    if (!chipIDs[ii].Used.Equals(au.chipIDs[ii].Used))
                        return false;
                    for (int j = 0; j < chipIDs[ii].Bytes.Length; j++)
                    {
                        if (!chipIDs[ii].Bytes[j].Equals(au.chipIDs[ii].Bytes[j]))
                            return false;
                    }
                }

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
        /// A null v1 channel gives null. The v1 name becomes the "default" translation, and the v1
        /// chipIDs array object is shared rather than rebuilt.
        /// </summary>
        public static SettingChannel_v2 convertFromSettingChannel(configuration dialog, Settings_v2 settings_v2, 
                                                    SettingEEP_v2 eep_v2, SettingChannel channel)
        {
            if (channel == null) return null; // v2 Settings may contain NULL channel

            var name_MLT = new MultiLanguageText();
            name_MLT.add_translationText(channel.name, "default");

            var channel_v2 = new SettingChannel_v2(settings_v2, channel.directionKNXtoENO,
                                                   eep_v2, name_MLT, channel.absolutIndex);

            channel_v2.defaultRXchannelData = channel.defaultRXchannelData;
            channel_v2.defaultTXchannelData = channel.defaultTXchannelData;
            channel_v2.RXchannelData = channel.RXchannelData;
            channel_v2.TXchannelData = channel.TXchannelData;

            channel_v2.maxChipIDs			 = channel.maxChipIDs;
            channel_v2.chipIDs = channel.chipIDs;

            channel_v2.createdAfterLastFlush      = channel.createdAfterLastFlush;

            channel_v2.chipIDsMustBeTransferred      = channel.chipIDsMustBeTransferred;

            // v2 fields are keyed by their own index, and SortedList.Add throws if two fields
            // share one.
            foreach (SettingEEPField field in channel.listOfFields.Values)
            {
                var newField = SettingEEPField_v2.convertFromSettingEEPField(field);
                channel_v2.listOfFields_v2.Add(newField.index, newField);
            }

            // Converts each v1 logic field slot by slot. If there are none, it creates
            // totalLogicFields fresh entries, each with false, 7 and empty texts.
            if (channel.logicFields != null)
            {
                channel_v2.logicFields_v2 = new SettingLogicField_v2[channel.logicFields.Length];
                for (int i = 0; i < channel.logicFields.Length; i++)
                {
                    var olf = channel.logicFields[i];
                    var nlf = SettingLogicField_v2.convertFromSettingLogicField(olf);
                    channel_v2.logicFields_v2[i] = nlf;
                }
            }
            else
            {
                channel_v2.logicFields_v2 = new SettingLogicField_v2[totalLogicFields];
                for (int i = 0; i < channel_v2.logicFields_v2.Length; i++)
                {
                    channel_v2.logicFields_v2[i] =
                        new SettingLogicField_v2(false, 7, new MultiLanguageText(),
                                                 new MultiLanguageText(), new MultiLanguageText());
                }
            }

            // Communication objects are keyed by get_index(), and a duplicate key makes Add throw.
            foreach (SettingComObj comObj in channel.listOf_comObjs.Values)
            {
                var newCo = SettingComObj_v2.convertFromSettingComObj(dialog, settings_v2, channel_v2, comObj);
                channel_v2.listOf_comObjs_v2.Add(newCo.get_index(), newCo);
            }

            return channel_v2;
        }

        /// <summary>
        /// Prefixes the message with the channel type and absolute index. For example, absolutIndex
        /// 3 with directionKNXtoENO true gives "(txCh #3) msg".
        /// </summary>
        public void write_stdout_line(configuration dialog, string msg)
        {
            string chType;
            if (directionKNXtoENO)
            {
                chType = "txCh";
            }
            else
            {
                chType = "rxCh";
            }
            dialog.write_stdout_line("("+ chType + " #"+ absolutIndex.ToString() +") " + msg);
        }

        /// <summary>
        /// A missing index makes IndexOfKey return -1, and the Values lookup then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public SettingComObj_v2 get_comObj(short co_index)
        {
            int co_indexOfList = listOf_comObjs_v2.IndexOfKey(co_index);
            return listOf_comObjs_v2.Values[co_indexOfList];
        }

        public override short get_usedCOs()
        {
            short usedCO = 0;
            foreach (SettingComObj_v2 co in listOf_comObjs_v2.Values)
            {
                if (co.isActive())
                {
                    usedCO++;
                }
            }
            return usedCO;
        }

        /// <summary>
        /// Names longer than 20 characters trigger a popup and leave the name unchanged; exactly 20
        /// is accepted. Only the plain name changes, not name_MLT.
        /// </summary>
        public void set_name(configuration dialog, string name)
        {
            if (name.Length > 20)
            {
                dialog.show_PopUp_msg("Name is too long (max: " + 20.ToString() + "characters)");
                return;
            }

            this.name = name;
            write_stdout_line(dialog, "It has been renamed to \"" + this.name + "\".");
        }

        /// <summary>
        /// Each added object is keyed by the current Count, so keys continue 0, 1, 2 and so on,
        /// regardless of the source keys. If existing keys are not contiguous from 0, Add can hit a
        /// duplicate and throw.
        /// </summary>
        public void add_listOfComObjects_v2(configuration dialog, SortedList<int, SettingComObj_v2> inlistOfComObjects)
        {
            foreach (SettingComObj_v2 eepComObjFromFile in inlistOfComObjects.Values)
            {
                this.listOf_comObjs_v2.Add(listOf_comObjs_v2.Count, eepComObjFromFile);
                write_stdout_line(dialog, "\"" + eepComObjFromFile.get_name() + "\" communication object has been added.");
            }
        }

        /// <summary>
        /// When both a channel and an EEP are given, it first tries the next channel in that EEP's
        /// sorted list. If there is none, or no channel was given, it advances through EEPs with
        /// GetNextEEPInAnyDevice and takes the first channel of the first EEP that has any. It
        /// returns null when EEPs run out. The EEP and device references are updated along the way.
        /// </summary>
        public static SettingChannel_v2 GetNextChannelInAnyEEP(SettingChannel_v2 _currCh, ref SettingEEP_v2 _currEep, 
                                             ref SettingDevice_v2 _currDev, Settings_v2 _currSettings)
        {
            bool end;
            SortedList<int, SettingChannel_v2>    sortedChannels;

            if (_currCh != null && _currEep != null)
            {
                sortedChannels = SettingEEP_v2.CreateSortedListOf_channels(_currEep);
                _currCh = GetNextChannelInList(_currCh, sortedChannels);
            }

            if (_currCh == null)
            {
                end = false;
                while (!end)
                {
                    _currEep = SettingEEP_v2.GetNextEEPInAnyDevice(_currEep, ref _currDev, _currSettings);
                    if (_currEep == null)
                    {
                        end = true;
                        break;
                    }

                    sortedChannels = SettingEEP_v2.CreateSortedListOf_channels(_currEep);
                    _currCh = GetNextChannelInList(_currCh, sortedChannels);
                    if (_currCh != null)
                    {
                        end = true;
                    }
                }
            }
            return _currCh;
        }

        /// <summary>
        /// A null current channel returns the first entry. Otherwise it returns the entry after the
        /// first one that Equals the current channel. For example, with A, B, C and current B the
        /// result is C, while current C or a channel not in the list gives null.
        /// </summary>
        public static SettingChannel_v2 GetNextChannelInList(SettingChannel_v2 _currChannel, 
                                                             SortedList<int, SettingChannel_v2>  _sortedList)
        {
            SettingChannel_v2 nextCh = null;
            bool found = false;

            foreach (SettingChannel_v2 ch in _sortedList.Values)
            {
                if (_currChannel == null)
                {
                    nextCh = ch;
                    break;
                }

                if (ch.Equals(_currChannel))
                {
                    found = true;
                }
                else if (found)
                {
                    nextCh = ch;
                    break;
                }
            }
            return nextCh;
        }
    }
}
