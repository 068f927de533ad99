/*
 * Describes one EEP setting in its v2 form: a name per language, up to one transmit and one
 * receive channel, and a tree of groups. `convertFromSettingEEP` turns an older `SettingEEP` into
 * this form. It converts both channels first, because user controls and group members are then
 * pointed at the com objects of those new channels. Group disable rules are stored as numbers and
 * resolved into object references in a second pass. `addNew_Channel` builds a channel from the
 * device catalogue within the channel count limits. The static helpers walk EEPs across every
 * device in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecHawk;
using System.Xml;
using System.Xml.Serialization;
using JaldeLor.Model;
using EIBA.Hawk.Utils;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingEEP_v2 : SettingEEP
    {
        /// <summary>
        /// Kept alongside the plain name, which the base receives as the default translation.
        /// </summary>
        private MultiLanguageText name_MLT;
#region FIELDS
        public SettingChannel_v2 rxChannel_v2;
        public SettingChannel_v2 txChannel_v2;
        /// <summary>
        /// Groups are keyed 0, 1, 2 and so on, in the order they are added.
        /// </summary>
        public SortedList<int, SettingGroup_v2> groups_v2;
#endregion
#region CONSTRUCTORS
        public SettingEEP_v2(MultiLanguageText name_MLT, short index, byte rorg, byte func, byte type, bool retriggerTXchan)
            : base(name_MLT.get_translationText("default"), index, rorg, func, type, retriggerTXchan)
        {
            this.name_MLT = name_MLT;
            this.groups_v2 = new SortedList<int, SettingGroup_v2>();
        }
#endregion
#region METHODS
        /// <summary>
        /// Two EEPs are equal when func, index, retriggerTXchan, rorg and type match. The name,
        /// channels and groups are not compared.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            try
            {
                SettingEEP_v2 other;
                try
                { other = (SettingEEP_v2)obj; }
                catch { return false; }
                if (other == null)
                { return false; }
                if (Settings.xorNulls(this, other))
                { return false; }
                if (Settings.andNulls(this, other))
                { return true; }
                if (!this.func.Equals(other.func))
                {
                    return false;
                }
                if (!this.index.Equals(other.index))
                {
                    return false;
                }
                if (!this.retriggerTXchan.Equals(other.retriggerTXchan))
                {
                    return false;
                }
                if (!this.rorg.Equals(other.rorg))
                {
                    return false;
                }
                if (!this.type.Equals(other.type))
                {
                    return false;
                }
                return true;
            }
            catch { return false; }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #region CONVERT_FROM
        /// <summary>
        /// The old name is stored as the default translation. Both channels must exist before the
        /// user controls and groups are converted, since both steps look up com objects through
        /// `get_comObj` on the new channels.
        /// </summary>
        public static SettingEEP_v2 convertFromSettingEEP(JaldeLor.configuration dialog, Settings_v2 settings_v2, SettingEEP eep)
        {
            MultiLanguageText newMLText = new MultiLanguageText();
            newMLText.add_translationText(eep.name, MultiLanguageText.DefaultLang_str);
            SettingEEP_v2 newEEP_v2 = new SettingEEP_v2(
                newMLText,
                eep.index,
                eep.rorg,
                eep.func,
                eep.type,
                eep.retriggerTXchan
                );
            newEEP_v2.rxChannel_v2 = SettingChannel_v2.convertFromSettingChannel(dialog, settings_v2, newEEP_v2, eep.rxChannel);
            newEEP_v2.txChannel_v2 = SettingChannel_v2.convertFromSettingChannel(dialog, settings_v2, newEEP_v2, eep.txChannel);
            newEEP_v2.convertAndIncrustUserControls_v2(eep);
            newEEP_v2.convertAndIncrustGroups_v2(eep);
            return newEEP_v2;
        }
        /// <summary>
        /// Transmit channel controls are converted first, then receive channel controls.
        /// </summary>
        private void convertAndIncrustUserControls_v2(SettingEEP origEep)
        {
            this.convertAndIncrustUserControls_v2_byChannel(origEep, true);
            this.convertAndIncrustUserControls_v2_byChannel(origEep, false);
        }
        /// <summary>
        /// true selects the transmit channel and false the receive channel. A side whose old
        /// channel is null is skipped.
        /// </summary>
        private void convertAndIncrustUserControls_v2_byChannel(SettingEEP origEep, Boolean directionKNXtoENO)
        {
            int i;
            SettingChannel origChannel;
            SettingChannel_v2 channel_v2;
            if (directionKNXtoENO)
            {
                origChannel = origEep.txChannel;
                channel_v2 = txChannel_v2;
            }
            else
            {
                origChannel = origEep.rxChannel;
                channel_v2 = rxChannel_v2;
            }
            if (origChannel == null)
            { return; }
            foreach (SettingComObj origCO in origChannel.listOf_comObjs.Values)
            {
                for (i = 0; i < origCO.userControls.Length; i++)
                {
                    SettingFunctionParameterUserControl origUserConCO = origCO.userControls[i];
                    // The v2 com object is found by the old com object's index on the matching new
                    // channel.
                    SettingComObj_v2 thisCo = channel_v2.get_comObj(origCO.get_index());
                    SettingFunctionParameterUserControl_v2.Target_v2 target_v2
                        = new SettingFunctionParameterUserControl_v2.Target_v2(
                            thisCo,
                            origUserConCO.target.bitOffset_along_functionPars
                        );
                    SettingFunctionParameterUserControl_v2.Target_v2[] others_targets_v2 = new SettingFunctionParameterUserControl_v2.Target_v2[origUserConCO.otherTargets.Length];
                    for (int j = 0; j < origUserConCO.otherTargets.Length; j++)
                    {
                        SettingChannel_v2 other_channel;
                        // Each other target is resolved on whichever new channel matches the
                        // direction of its own com object's channel, so a target can sit on the
                        // opposite channel.
                        if (origUserConCO.otherTargets[j].co.get_channel().directionKNXtoENO)
                        { other_channel = txChannel_v2; }
                        else
                        { other_channel = rxChannel_v2; }
                        SettingComObj_v2 otherCo = other_channel.get_comObj(origUserConCO.otherTargets[j].co.get_index());
                        others_targets_v2[j] = new SettingFunctionParameterUserControl_v2.Target_v2(
                                 otherCo,
                                 origUserConCO.otherTargets[j].bitOffset_along_functionPars
                        );
                    }
                    SettingFunctionParameterUserControl_v2 newUserConCo;
                    // Any control that is not a drop-down is cast to `TextBoxUserControl`, so any
                    // other control type throws `InvalidCastException`, which is not caught here.
                    if (origUserConCO is SettingFunctionParameterUserControl.DropDownUserControl)
                    {
                        SettingFunctionParameterUserControl.DropDownUserControl origDropDown = (SettingFunctionParameterUserControl.DropDownUserControl)origUserConCO;
                        MultiLanguageText text_ML = new MultiLanguageText();
                        // Texts from the old control become default-language translations, here
                        // and for each list item below.
                        text_ML.add_translationText(origDropDown.text, MultiLanguageText.DefaultLang_str);
                        SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] items_v2
                            = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[origDropDown.items.Length];
                        for (int k = 0; k < origDropDown.items.Length; k++)
                        {
                            MultiLanguageText text_listItem_ML = new MultiLanguageText();
                            text_listItem_ML.add_translationText(origDropDown.items[k].text, MultiLanguageText.DefaultLang_str);
                            SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2 listitem_v2
                                = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2(origDropDown.items[k].value, text_listItem_ML);
                            items_v2[k] = listitem_v2;
                        }
                        SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 dropDown_v2
                            = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2(
                                thisCo,
                                text_ML,
                                origDropDown.lowDataSizeInBits,
                                origDropDown.lowDataType,
                                target_v2,
                                others_targets_v2,
                                items_v2
                                );
                        newUserConCo = dropDown_v2;
                    }
                    else
                    { // TEXTBOX
                        SettingFunctionParameterUserControl.TextBoxUserControl origTextBox = (SettingFunctionParameterUserControl.TextBoxUserControl)origUserConCO;
                        MultiLanguageText text_ML = new MultiLanguageText();
                        text_ML.add_translationText(origTextBox.text, MultiLanguageText.DefaultLang_str);
                        SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion conv_LowHigh_v2
                            = new SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion(
                                    origTextBox.lowHighLevelConversion.a,
                                    origTextBox.lowHighLevelConversion.b,
                                    origTextBox.lowHighLevelConversion.c,
                                    origTextBox.lowHighLevelConversion.signed,
                                    origTextBox.lowHighLevelConversion.lowDataSizeInBits
                                );
                        SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 textBox_v2
                            = new SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2(
                                    thisCo,
                                    text_ML,
                                    origTextBox.lowDataSizeInBits,
                                    origTextBox.lowDataType,
                                    target_v2,
                                    others_targets_v2,
                                    origTextBox.maxLowVal_inclusive,
                                    origTextBox.minLowVal_inclusive,
                                    conv_LowHigh_v2
                                );
                        newUserConCo = textBox_v2;
                    }
                    // Appends the new control by copying into an array one slot longer. For
                    // example, 2 existing controls give a length of 3 with the new one at index 2.
                    // `userControls_v2` must not be null.
                    SettingFunctionParameterUserControl_v2[] arrayNew_UserControls_v2 = new SettingFunctionParameterUserControl_v2[target_v2.co_v2.userControls_v2.Length + 1];
                    for (int k = 0; k < target_v2.co_v2.userControls_v2.Length; k++)
                    {
                        arrayNew_UserControls_v2[k] = target_v2.co_v2.userControls_v2[k];
                    }
                    arrayNew_UserControls_v2[arrayNew_UserControls_v2.Length - 1] = newUserConCo;
                    target_v2.co_v2.userControls_v2 = arrayNew_UserControls_v2;
                }
            }
        }
        /// <summary>
        /// The group tree is converted once: through the transmit channel if the old EEP has one,
        /// otherwise through the receive channel.
        /// </summary>
        private void convertAndIncrustGroups_v2(SettingEEP origEep)
        {
            if (origEep.txChannel != null)
            { this.convertAndIncrustGroups_v2_byChannel(origEep, true); }
            else
            { this.convertAndIncrustGroups_v2_byChannel(origEep, false); }
        }
        /// <summary>
        /// The direction only decides which old channel must be non-null. Groups come from the EEP
        /// as a whole, and each member is placed by its own com object's channel below.
        /// </summary>
        private void convertAndIncrustGroups_v2_byChannel(SettingEEP origEep, Boolean directionKNXtoENO)
        {
            SettingChannel origChannel;
            SettingChannel_v2 channel_v2;
            if (directionKNXtoENO)
            {
                origChannel = origEep.txChannel;
            }
            else
            {
                origChannel = origEep.rxChannel;
            }
            if (origChannel == null)
            { return; }
            foreach (SettingGroup orig_group in origEep.groups.Values)
            {
                MultiLanguageText name_ML = new MultiLanguageText();
                name_ML.add_translationText(orig_group.Name, MultiLanguageText.DefaultLang_str);
                // Names move into default translations and group numbers are kept, so the number
                // lookups further down still match.
                SettingGroup_v2 new_group_v2 = new SettingGroup_v2(name_ML, orig_group.Number, this);
                foreach (SettingSubGroup orig_sub_group in orig_group.SubGroups.Values)
                {
                    MultiLanguageText name_sub_ML = new MultiLanguageText();
                    name_sub_ML.add_translationText(orig_sub_group.Name, MultiLanguageText.DefaultLang_str);
                    SettingSubGroup_v2 new_sub_group = new SettingSubGroup_v2(name_sub_ML, orig_sub_group.Number, new_group_v2);
                    foreach (SettingSubSubGroup orig_sub_sub_group in orig_sub_group.SubSubGroups.Values)
                    {
                        MultiLanguageText name_sub_sub_ML = new MultiLanguageText();
                        name_sub_sub_ML.add_translationText(orig_sub_sub_group.Name, MultiLanguageText.DefaultLang_str);
                        SettingSubSubGroup_v2 new_sub_sub_group = new SettingSubSubGroup_v2(name_sub_sub_ML, orig_sub_sub_group.Number, new_sub_group);
                        foreach (SettingMember member in orig_sub_sub_group.Members.Values)
                        {
                            // Members are moved to the v2 com object with the same index on the
                            // channel of matching direction.
                            if (member.ComObj.get_channel().directionKNXtoENO)
                            { channel_v2 = txChannel_v2; }
                            else
                            { channel_v2 = rxChannel_v2; }
                            SettingComObj_v2 new_comObj = channel_v2.get_comObj(member.ComObj.get_index());
                            SettingMember new_member = new SettingMember(new_comObj, new_sub_sub_group);
                            new_sub_sub_group.addMember(new_member);
                        }
                        // Disable numbers are copied unchanged and renumbered from 0. They are
                        // resolved into objects only after the whole tree exists.
                        foreach (int origGrDisNum in orig_sub_sub_group.GroupDisablements_numbers.Values)
                        {
                            new_sub_sub_group.GroupDisablements_numbers.
                                Add(new_sub_sub_group.GroupDisablements_numbers.Count, origGrDisNum);
                        }
                        foreach (int origSubGrDisNum in orig_sub_sub_group.SubGroupDisablements_numbers.Values)
                        {
                            new_sub_sub_group.SubGroupDisablements_numbers.
                                Add(new_sub_sub_group.SubGroupDisablements_numbers.Count, origSubGrDisNum);
                        }
                        foreach (int origSubSubGrDisNum in orig_sub_sub_group.SubSubGroupDisablements_numbers.Values)
                        {
                            new_sub_sub_group.SubSubGroupDisablements_numbers.
                                Add(new_sub_sub_group.SubSubGroupDisablements_numbers.Count, origSubSubGrDisNum);
                        }
                        new_sub_group.addSubSubGroup_v2(new_sub_sub_group);
                    }
                    new_group_v2.addSubGroup_v2(new_sub_group);
                }
                // Keys run 0, 1, 2 and so on. getGroup_v2 looks groups up by their Number.
                this.groups_v2.Add(this.groups_v2.Count, new_group_v2);
            }
            // Second pass: every group, subgroup and sub-subgroup now exists, so a number can
            // refer to one converted later in the first pass.
            foreach (SettingGroup_v2 orig_group_v2 in this.groups_v2.Values)
            {
                foreach (SettingSubGroup_v2 orig_sub_group_v2 in orig_group_v2.SubGroups_v2.Values)
                {
                    foreach (SettingSubSubGroup_v2 orig_sub_sub_group_v2 in orig_sub_group_v2.SubSubGroups_v2.Values)
                    {
                        foreach (int ssgDisNumber in orig_sub_sub_group_v2.SubSubGroupDisablements_numbers.Values)
                        {
                            // Sub-subgroup numbers are resolved only within the same subgroup.
                            // Numbers that match nothing are skipped.
                            SettingSubSubGroup_v2 ssgCausesDisable_v2 = orig_sub_group_v2.getSubSubGroup_v2(ssgDisNumber);
                            if (ssgCausesDisable_v2 != null)
                            {
                                orig_sub_sub_group_v2.CausesSubSubGroupDisablements.Add(
                                    orig_sub_sub_group_v2.CausesSubSubGroupDisablements.Count
                                    , (SettingSubSubGroup)ssgCausesDisable_v2
                                );
                            }
                        }
                        foreach (int sgDisNumber in orig_sub_sub_group_v2.SubGroupDisablements_numbers.Values)
                        {
                            // Subgroup numbers are resolved within the same group.
                            SettingSubGroup_v2 sgCausesDisable_v2 = orig_group_v2.getSubGroup_v2(sgDisNumber);
                            if (sgCausesDisable_v2 != null)
                            {
                                orig_sub_sub_group_v2.CausesSubGroupDisablements.Add(
                                    orig_sub_sub_group_v2.CausesSubGroupDisablements.Count
                                    , (SettingSubGroup)sgCausesDisable_v2
                                );
                            }
                        }
                        foreach (int gDisNumber in orig_sub_sub_group_v2.GroupDisablements_numbers.Values)
                        {
                            // Group numbers are resolved across this EEP by `getGroup_v2`.
                            SettingGroup_v2 gCausesDisable_v2 = this.getGroup_v2(gDisNumber);
                            if (gCausesDisable_v2 != null)
                            {
                                orig_sub_sub_group_v2.CausesGroupDisablements.Add(
                                    orig_sub_sub_group_v2.CausesGroupDisablements.Count
                                    , (SettingGroup)gCausesDisable_v2
                                );
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region LIST_GETTERS
        /// <summary>
        /// Looks up an old-form group by key and returns null when the key is absent.
        /// </summary>
        public SettingGroup getGroup(int number)
        {
            int retrievedIndex = groups.IndexOfKey(number);
            if (retrievedIndex >= groups.Count || retrievedIndex < 0)
            { return null; }
            return groups.Values[retrievedIndex];
        }
        /// <summary>
        /// Linear search by group Number that returns the first match, or null.
        /// </summary>
        public SettingGroup_v2 getGroup_v2(int number)
        {
            foreach (SettingGroup_v2 group_v2 in groups_v2.Values)
            {
                if (group_v2.Number == number)
                { return group_v2; }
            }
            return null;
        }
        /// <summary>
        /// Returns the transmit or receive channel, or null if that side is not set.
        /// </summary>
        public SettingChannel_v2 get_channel(bool isTxChannel)
        {
            SettingChannel_v2 retrieved_ch = null;
            if (isTxChannel)
            {
                if (this.txChannel_v2 != null)
                { return this.txChannel_v2; }
            }
            else
            {
                if (this.rxChannel_v2 != null)
                { return this.rxChannel_v2; }
            }
            return retrieved_ch;
        }
        #endregion
        #region INITIALIZERS
        /// <summary>
        /// Builds a channel in the given direction from catalogue data for the device's rorg, func,
        /// type and variant. When the direction's channel count has reached its maximum it shows a
        /// message and returns null before changing anything. Otherwise the new channel replaces
        /// this EEP's channel on that side.
        /// </summary>
        public virtual SettingChannel_v2 addNew_Channel(configuration dialog, DeviceEEPimplementation devEepImp, bool directionKNXtoENO, MultiLanguageText channelName_MLT, short ch_new_absolutIndex, XmlDocument xDoc)
        {
            // A requested index beyond the next free one is pulled back. For example, with the
            // last used transmit index at 3, a request for 7 becomes 4.
            short lastUsedRxChannelIndex = Constants.settings.getLastUsedChannelIndex(false);
            short lastUsedTxChannelIndex = Constants.settings.getLastUsedChannelIndex(true);
            if (directionKNXtoENO)
            {
                if (ch_new_absolutIndex > lastUsedTxChannelIndex + 1)
                { ch_new_absolutIndex = (short)(lastUsedTxChannelIndex + 1); }
            }
            else
            {
                if (ch_new_absolutIndex > lastUsedRxChannelIndex + 1)
                { ch_new_absolutIndex = (short)(lastUsedRxChannelIndex + 1); }
            }
            short numOf_KNXtoENO_channels = Constants.settings.get_KNXtoENO_channels();
            short numOf_ENOtoKNX_channels = Constants.settings.get_ENOtoKNX_channels();
            if (directionKNXtoENO)
            {
                if (numOf_KNXtoENO_channels >= Constants.MAX_KNXtoENO_CHANNELS)
                {
                    dialog.show_PopUp_msg(JaldeLor.Properties.Resources.text89);
                    return null;
                }
            }
            else
            {
                if (numOf_ENOtoKNX_channels >= Constants.MAX_ENOtoKNX_CHANNELS)
                {
                    dialog.show_PopUp_msg(JaldeLor.Properties.Resources.text88);
                    return null;
                }
            }
            SettingChannel_v2 ch = new SettingChannel_v2(Constants.settings, directionKNXtoENO, this, channelName_MLT, ch_new_absolutIndex);
            // The catalogue is asked for external-library data when the device is not
            // EnOcean-active. The same flag is passed in every catalogue call below.
            ch.listOfFields_v2 = Constants.settings.deviceCatalogue.get_listOfFields_v2(
                                        dialog,
                                        devEepImp.Rorg,
                                        devEepImp.Func,
                                        devEepImp.Type,
                                        devEepImp.Variant,
                                        !devEepImp.DeviceIsEnoActive,
                                        directionKNXtoENO,
                                        xDoc
                                    );
            if (directionKNXtoENO)
            {
                byte[] defaultTXData = Constants.settings.deviceCatalogue.get_defaultTXData(
                                            dialog,
                                            devEepImp.Rorg,
                                            devEepImp.Func,
                                            devEepImp.Type,
                                            devEepImp.Variant,
                                            !devEepImp.DeviceIsEnoActive,
                                            xDoc);
                // Transmit data always uses 4 bytes. Longer default data is cut to its first 4
                // bytes and shorter data is padded with zeros.
                byte[] defaultTXData_emb = new byte[4];
                byte[] txData_emb = new byte[4];
                for (int k = 0; k < defaultTXData_emb.Length && k < defaultTXData.Length; k++)
                { defaultTXData_emb[k] = defaultTXData[k]; }
                // A single default byte is moved to the last position. For example, {0x08} becomes
                // {0, 0, 0, 0x08}.
                if (defaultTXData.Length == 1)
                {
                    byte swap = defaultTXData_emb[3];
                    defaultTXData_emb[3] = defaultTXData_emb[0];
                    defaultTXData_emb[0] = swap;
                }
                // The current data starts as a separate copy of the default data, so changing one
                // array leaves the other as it was.
                for (int k = 0; k < defaultTXData_emb.Length; k++)
                { txData_emb[k] = defaultTXData_emb[k]; }
                ch.defaultTXchannelData.data = defaultTXData_emb;
                ch.TXchannelData.data = txData_emb;
            }
            else
            {
                // Receive channels get logic fields from the catalogue instead of transmit data.
                ch.logicFields_v2 = Constants.settings.deviceCatalogue.get_RX_logicFields_v2(
                                        dialog,
                                        devEepImp.Rorg,
                                        devEepImp.Func,
                                        devEepImp.Type,
                                        devEepImp.Variant,
                                        !devEepImp.DeviceIsEnoActive,
                                        xDoc
                                    );
            }
            // The channel is attached to this EEP before its com objects are loaded and the ETS
            // indexes are updated.
            if (directionKNXtoENO)
            { this.txChannel_v2 = ch; }
            else
            { this.rxChannel_v2 = ch; }
            Constants.settings.get_used_COs();
            Boolean useExternalLibrary = (!devEepImp.DeviceIsEnoActive);
            SortedList<int, SettingComObj_v2> comObjects = Constants.settings.deviceCatalogue.getListOfComObjects_v2(
                                         dialog,
                                         ch,
                                         devEepImp.Rorg,
                                         devEepImp.Func,
                                         devEepImp.Type,
                                         devEepImp.Variant,
                                         useExternalLibrary,
                                         directionKNXtoENO,
                                         xDoc);
            ch.add_listOfComObjects_v2(dialog, comObjects);
            Constants.settings.update_realETSindexs(dialog);
            dialog.write_stdout_line(JaldeLor.Properties.Resources.text86 + ch.absolutIndex.ToString() + " \"" + ch.name + "\"" + JaldeLor.Properties.Resources.text87);
            return ch;
        }


        /// <summary>
        /// The transmit channel comes first. For example, with both channels the result is {0: tx,
        /// 1: rx}, and with only a receive channel it is {0: rx}.
        /// </summary>
        public static SortedList<int, SettingChannel_v2> CreateSortedListOf_channels(SettingEEP_v2 eep)
        {
            SortedList<int, SettingChannel_v2> retrieved_ch_s = new SortedList<int, SettingChannel_v2>();
            if (eep.txChannel_v2 != null)
            { retrieved_ch_s.Add(retrieved_ch_s.Count, eep.txChannel_v2); }
            if (eep.rxChannel_v2 != null)
            { retrieved_ch_s.Add(retrieved_ch_s.Count, eep.rxChannel_v2); }

            return retrieved_ch_s;
        }
        #endregion
        #region AUXILIARS
        /// <summary>
        /// Returns the EEP after `_currEep`, moving on to later devices when the current one has no
        /// more. `_currDev` is updated through the ref parameter. When the devices run out, both
        /// the result and `_currDev` end up null.
        /// </summary>
        public static SettingEEP_v2 GetNextEEPInAnyDevice(SettingEEP_v2 _currEep, ref SettingDevice_v2 _currDev, Settings_v2 _currSettings)
        {
            if ((_currEep != null) && (_currDev != null))
            { _currEep = SettingEEP_v2.GetNextEEPInList(_currEep, _currDev.listOfEEPs_v2); }
            // `_currEep` is null here, so `GetNextEEPInList` returns the first EEP of each device
            // tried. Devices without EEPs are passed over.
            if (_currEep == null)
            {
                Boolean exit = false;
                while (!exit)
                {
                    _currDev = SettingDevice_v2.GetNextDevice(_currDev, _currSettings.ListOfDevices_v2);
                    if (_currDev == null)
                    { exit = true; }
                    else
                    {
                        _currEep = SettingEEP_v2.GetNextEEPInList(_currEep, _currDev.listOfEEPs_v2);
                        if (_currEep != null)
                        { exit = true; }
                    }
                }
            }
            return _currEep;
        }

        /// <summary>
        /// Returns the first entry when `_currEEP` is null. Otherwise it returns the entry after
        /// the first one that `Equals` matches, which compares only the identifying fields. For [A,
        /// B, C], B gives C, while C, or a value not in the list, gives null.
        /// </summary>
        public static SettingEEP_v2 GetNextEEPInList(SettingEEP_v2 _currEEP, SortedList<int, SettingEEP_v2> _sortedList)
        {
            SettingEEP_v2 nextEEP = null;
            Boolean found = false;
            foreach (SettingEEP_v2 eep in _sortedList.Values)
            {
                if (_currEEP == null)
                { nextEEP = eep; break; }
                else if (eep.Equals(_currEEP))
                { found = true; }
                else if (found)
                { nextEEP = eep; break; }
            }
            return nextEEP;
        }
        #endregion
#endregion
    }
}
