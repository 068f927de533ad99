/*
 * Extends a channel setting with a per-language name, sorted lists of EEP fields and communication
 * objects, and an array of logic fields. A static converter builds one from a base SettingChannel
 * by copying its scalar state and converting each field, logic field and communication object. The
 * new channel is created before its communication objects are converted, because each conversion
 * receives it. Static helpers walk channels in sorted order across EEPs and devices, and find the
 * current channel through the value-based Equals.
 */
using System;
using System.Collections.Generic;
using JaldeLor.Model;
using EIBA.Hawk.ENO;
using EIBA.Hawk.Utils;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingChannel_v2 : SettingChannel
    {
        /// <summary>
        /// Keyed by each field's index, as filled by convertFromSettingEEPField results during
        /// conversion.
        /// </summary>
        public SortedList<int, SettingEEPField_v2> listOfFields_v2;
        public SettingLogicField_v2[] logicFields_v2;
        public SortedList<int, SettingComObj_v2> listOf_comObjs_v2;
        /// <summary>
        /// Holds all translations, while the base class only receives the "default" text as its
        /// plain name.
        /// </summary>
        private MultiLanguageText name_MLT;

        /// <summary>
        /// Both lists start empty and logicFields_v2 stays null until a caller such as
        /// convertFromSettingChannel assigns it.
        /// </summary>
        public SettingChannel_v2(Settings_v2 settings, bool directionKNXtoENO, SettingEEP_v2 eep,MultiLanguageText name_MLT, Int16 absolutIndex)
            : base(settings, directionKNXtoENO, eep, name_MLT.get_translationText("default"), absolutIndex)
        {
            this.name_MLT = name_MLT;
            this.listOfFields_v2 = new SortedList<int, SettingEEPField_v2>(); ;
            this.listOf_comObjs_v2 = new SortedList<int, SettingComObj_v2>(); ;
        }

        #region EQUALS
        /// <summary>
        /// Compares by value and never throws: a failed cast, or any exception raised while
        /// comparing (for example from chip-ID arrays of different lengths), yields false. Field
        /// lists and logic fields are not part of the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                SettingChannel_v2 aChannel;
                try
                {
                    aChannel = (SettingChannel_v2)obj;
                }
                catch
                {
                    return false;
                }
                // Casting a null obj succeeds, so null is rejected here rather than in the catch.
                if (aChannel == null) return false;
                if (Settings.xorNulls(this, aChannel)) return false;
                if (Settings.andNulls(this, aChannel)) return true;
                if (!this.absolutIndex.Equals(aChannel.absolutIndex)) return false;
                if (!this.defaultRXchannelData.Equals(aChannel.defaultRXchannelData)) return false;
                if (!this.defaultTXchannelData.Equals(aChannel.defaultTXchannelData)) return false;
                if (!this.TXchannelData.Equals(aChannel.TXchannelData)) return false;
                if (!this.RXchannelData.Equals(aChannel.RXchannelData)) return false;

                if (!this.directionKNXtoENO.Equals(aChannel.directionKNXtoENO)) return false;
                if (!this.eep.Equals(aChannel.eep)) return false;
                if (!Settings_v2.comparelistOf_comObjs(this.listOf_comObjs_v2, aChannel.listOf_comObjs_v2)) return false;
                if (!this.name.Equals(aChannel.name)) return false;
                // Walks this channel's chip IDs and indexes the other channel's arrays with the
                // same positions, checking the used flag and then every byte.
                for (int i = 0; i < chipIDs.Length; i++)
                {
                    if (!chipIDs[i].Used.Equals(aChannel.chipIDs[i].Used)) return false;
                    for (int j = 0; j < chipIDs[i].Bytes.Length; j++)
                    {
                        if (!chipIDs[i].Bytes[j].Equals(aChannel.chipIDs[i].Bytes[j])) return false;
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
        #endregion
        #region convert
        /// <summary>
        /// Returns null for a null source channel; otherwise the source's plain name becomes the
        /// "default" translation of the new multilingual name.
        /// </summary>
        public static SettingChannel_v2 convertFromSettingChannel(configuration dialog, Settings_v2 settings_v2,
            SettingEEP_v2 eep_v2, SettingChannel channel)
        {
            if (channel == null) return null;
            MultiLanguageText name_MLT = new MultiLanguageText();
            name_MLT.add_translationText(channel.name, "default");
            SettingChannel_v2 channel_v2 = new SettingChannel_v2(settings_v2, channel.directionKNXtoENO, eep_v2, name_MLT, channel.absolutIndex);
            channel_v2.defaultRXchannelData = channel.defaultRXchannelData;
            channel_v2.defaultTXchannelData = channel.defaultTXchannelData;
            channel_v2.RXchannelData = channel.RXchannelData;
            channel_v2.TXchannelData = channel.TXchannelData;
            channel_v2.maxChipIDs = channel.maxChipIDs;
            // The chip-ID array is assigned by reference, so the source and the converted channel
            // share it.
            channel_v2.chipIDs = channel.chipIDs;
            channel_v2.createdAfterLastFlush = channel.createdAfterLastFlush;
            channel_v2.chipIDsMustBeTransferred = channel.chipIDsMustBeTransferred;
            SettingEEPField_v2 aField_v2;
            foreach (SettingEEPField aField in channel.listOfFields.Values)
            {
                aField_v2 = SettingEEPField_v2.convertFromSettingEEPField(aField);
                // SortedList.Add throws on a duplicate key, so two source fields with the same
                // index abort the conversion.
                channel_v2.listOfFields_v2.Add((int)aField_v2.index, aField_v2);
            }
            if (channel.logicFields != null)
            {
                channel_v2.logicFields_v2 = new SettingLogicField_v2[channel.logicFields.Length];
                for (int index = 0; index < channel.logicFields.Length; index++)
                {
                    SettingLogicField alogicField = channel.logicFields[index];
                    SettingLogicField_v2 alogicField_v2 = SettingLogicField_v2.convertFromSettingLogicField(alogicField);
                    channel_v2.logicFields_v2[index] = alogicField_v2;
                }
            }
            else
            {
                // A source without logic fields gets three freshly built default logic fields
                // instead of a null array.
                channel_v2.logicFields_v2 = new SettingLogicField_v2[3];
                for(int index=0;index<channel_v2.logicFields_v2.Length;index++) channel_v2.logicFields_v2[index] = 
                    new SettingLogicField_v2(false, 7, new MultiLanguageText(), new MultiLanguageText(), new MultiLanguageText());
            }
            SettingComObj_v2 aComObj_v2;
            foreach (SettingComObj aComObj in channel.listOf_comObjs.Values)
            {
                // Each communication object is converted with channel_v2 already constructed, and
                // a duplicate index makes Add throw.
                aComObj_v2 = SettingComObj_v2.convertFromSettingComObj(dialog,settings_v2, channel_v2, aComObj);
                channel_v2.listOf_comObjs_v2.Add((int)aComObj_v2.get_index(), aComObj_v2);
            }
            return channel_v2;
        }
        #endregion


        #region Methoden

        /// <summary>
        /// Prefixes the message with direction and index, e.g. a KNX-to-ENO channel with
        /// absolutIndex 3 writes "(txCh #3) msg".
        /// </summary>
        public void write_stdout_line(configuration dialog, string msg)
        {
            string prefix;
            if (this.directionKNXtoENO)
            {
                prefix = "txCh";
            }
            else
            {
                prefix = "rxCh";
            }
            dialog.write_stdout_line("(" + prefix + " #" + this.absolutIndex + ") " + msg);
        }

        public SettingComObj_v2 get_comObj(Int16 co_index)
        {
            // IndexOfKey returns -1 for a missing key, and Values[-1] then throws
            // ArgumentOutOfRangeException rather than returning null.
            int index = this.listOf_comObjs_v2.IndexOfKey((int)co_index);
            return this.listOf_comObjs_v2.Values[index];
        }

        /// <summary>
        /// Counts only communication objects whose isActive() is true, not all entries in the list.
        /// </summary>
        public override Int16 get_usedCOs()
        {
            Int16 count = 0;

            foreach (SettingComObj_v2 comObj in listOf_comObjs_v2.Values)
            {
                if (comObj.isActive())
                {
                    count++;
                }
            }
            return count;
        }

        public void set_name(configuration dialog, string name)
        {
            string oldname;
            // Names longer than 20 characters are refused with a popup and the name stays
            // unchanged; exactly 20 characters is accepted and logged.
            if (name.Length > 20)
            {
                dialog.show_PopUp_msg("Name is too long (max: " + 20.ToString() + "characters)");
                return;
            }
            else
            {
                oldname = this.name;
                this.name = name;
            }
            write_stdout_line(dialog, "It has been renamed to \"" + this.name + "\".");
        }

        public void add_listOfComObjects_v2(configuration dialog, SortedList<int, SettingComObj_v2> inlistOfComObjects)
        {
            foreach (SettingComObj_v2 aComObj in inlistOfComObjects.Values)
            {
                // Uses the current count as key, so a list keyed 0 and 1 gives the next object key
                // 2; if that count is already a key, Add throws partway through the loop.
                listOf_comObjs_v2.Add(listOf_comObjs_v2.Count, aComObj);
                write_stdout_line(dialog, "\"" + aComObj.get_name() + "\" communication object has been added.");
            }
        }
        #endregion

        #region static functions
        /// <summary>
        /// Finds the channel after _currCh, first inside _currEep and then in following EEPs and
        /// devices; the ref parameters end up pointing at the EEP and device of the returned
        /// channel, or _currEep is null when none remain.
        /// </summary>
        public static SettingChannel_v2 GetNextChannelInAnyEEP(SettingChannel_v2 _currCh, ref SettingEEP_v2 _currEep, ref SettingDevice_v2 _currDev, Settings_v2 _currSettings)
        {
            if ((_currCh != null) && (_currEep != null))
            {
                SortedList<int, SettingChannel_v2> _currChannelList;                
                // The sorted channel list is rebuilt from the EEP on every call.
                _currChannelList = SettingEEP_v2.CreateSortedListOf_channels(_currEep); 
                _currCh = GetNextChannelInList(_currCh, _currChannelList);
            }
            //if _currCh changed (null) in "If-Part" or was null intially,we search next channel list 
            if (_currCh == null)
            {
                SortedList<int, SettingChannel_v2> _currChannelList;
                bool cont = false;
                while (!cont)
                {
                    // Each pass moves to the next EEP; since _currCh is null here,
                    // GetNextChannelInList returns that EEP's first channel, and EEPs without
                    // channels are skipped until one yields a channel or no EEP is left.
                    _currEep = SettingEEP_v2.GetNextEEPInAnyDevice(_currEep, ref _currDev, _currSettings);
                    if (_currEep == null) cont = true;
                    else
                    {
                        _currChannelList = SettingEEP_v2.CreateSortedListOf_channels(_currEep);
                        _currCh = GetNextChannelInList(_currCh, _currChannelList);
                        if (_currCh != null) cont = true;
                    }

                }
            }

            return _currCh;
        }
        /// <summary>
        /// At the moment we look or the next channel just in a given sortedlist.
        /// </summary>
        /// <param name="_currChannel"></param>
        /// <param name="_sortedList"></param>
        /// <returns>Returns the next SettingChannel, if we reach the last one,null will be returned</returns>
        public static SettingChannel_v2 GetNextChannelInList(SettingChannel_v2 _currChannel, SortedList<int, SettingChannel_v2> _sortedList)
        {
            // With a null current channel the first list entry is returned; otherwise the entry
            // after the first one equal to it, or null when it is last or absent.
            SettingChannel_v2 nextCh = null;
            bool found = false;
            foreach (SettingChannel_v2 channel in _sortedList.Values)
            {
                if (_currChannel == null)
                {
                    nextCh = channel;
                    break;
                }
                if (channel.Equals(_currChannel))
                {
                    found = true;
                }
                else if (found)
                {
                    nextCh = channel;
                    break;
                }
            }
            return nextCh;
        }
        #endregion

    }
}
