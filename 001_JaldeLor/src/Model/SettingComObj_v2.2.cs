/*
 * Extends SettingComObj with multi-language name, description and long-description texts, a link
 * to its SettingChannel_v2, an array of user controls and a report-only-on-change flag. The
 * constructor hands the "default" translations to the base class and keeps the text objects. The
 * getters and setters then read and write the entry for Constants.lang. convertFromSettingComObj
 * builds one of these from a plain SettingComObj, copying its settings, active state and group
 * addresses. The static GetNext methods walk com objects across the channels, EEPs and devices of
 * a Settings_v2, moving their cursors through ref parameters.
 */
using System;
using System.Collections.Generic;
using EIBA.Interop.EtecDOM;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingComObj_v2 : SettingComObj
    {
        #region Memberarea
        private MultiLanguageText name_MLT = null;
        public MultiLanguageText get_name_MLT()
        {
            return name_MLT;
        }
        private MultiLanguageText description_MLT = null;
        public MultiLanguageText get_description_MLT()
        {
            return description_MLT;
        }
        private MultiLanguageText longDescription_MLT = null;
        public MultiLanguageText get_longDescription_MLT()
        {
            return longDescription_MLT;
        }
        private SettingChannel_v2 ch_v2 = null;
        public SettingFunctionParameterUserControl_v2[] userControls_v2 = null;
        #endregion


        #region Public methods
        /// <summary>
        /// The three text objects are read for their "default" entry while the base call is built,
        /// so passing null for any of them throws before the body runs.
        /// </summary>
        public SettingComObj_v2(Settings_v2 settings, SettingChannel_v2 ch_v2, bool active, bool defaultActive, MultiLanguageText name_MLT, SettingDPT dpt, short index, short realETSindex, MultiLanguageText description_MLT, MultiLanguageText longDescription_MLT, SettingConversion conversion, bool commEna = true, bool readEna = true, bool writeEna = true, bool transEna = true, bool updEna = true, EtecTransmissionPriority transPri = (EtecTransmissionPriority)3)
            : base(settings, ch_v2, active, defaultActive, name_MLT.get_translationText("default"), dpt, index, realETSindex, description_MLT.get_translationText("default"), longDescription_MLT.get_translationText("default"), conversion, commEna, readEna, writeEna, transEna, updEna, transPri)
        {
            this.name_MLT = name_MLT;
            this.description_MLT = description_MLT;
            this.longDescription_MLT = longDescription_MLT;
            this.ch_v2 = ch_v2;
            // An empty array, not null, so loops over userControls_v2 such as the one in
            // get_listOfColleagues run zero times until controls are added.
            this.userControls_v2 = new SettingFunctionParameterUserControl_v2[0];
            this.reportOnlyIfEnoceanValueHasChanged = false;
        }
        public static SettingComObj_v2 convertFromSettingComObj(configuration dialog, Settings_v2 settings_v2, SettingChannel_v2 ch_v2, SettingComObj comObj)
        {
            MultiLanguageText name_MLT = new MultiLanguageText();
            MultiLanguageText description_MLT = new MultiLanguageText();
            MultiLanguageText longDescription_MLT = new MultiLanguageText();
            // Each source text goes under the "default" key, which is the key the constructor
            // reads back for the base class.
            name_MLT.add_translationText(comObj.get_name(), "default");
            description_MLT.add_translationText(comObj.get_description(), "default");
            longDescription_MLT.add_translationText(comObj.get_longDescription(), "default");
            SettingComObj_v2 ret_val = new SettingComObj_v2
                (
                settings_v2,
                ch_v2,
                comObj.isActive(),
                comObj.isDefaultActive(),
                name_MLT,
                comObj.get_dpt(),
                comObj.get_index(),
                comObj.get_realETSindex(),
                description_MLT,
                longDescription_MLT,
                comObj.get_conversion(),
                comObj.get_communicationEnabled(),
                comObj.get_readEnabled(),
                comObj.get_writeEnabled(),
                comObj.get_transmissionEnabled(),
                comObj.get_updateEnabled(),
                comObj.get_transmissionPriority()
                );
            // The active state is applied again through enable or disable with the dialog, after
            // the constructor has already received it as a flag.
            if (comObj.isActive())
                ret_val.enable(dialog);
            else
                ret_val.disable(dialog);
            // Group addresses are cleared first and then added one by one from the source, so the
            // copy's addresses come only from comObj, in the source's order.
            ret_val.clear_groupAddresses(dialog);
            foreach (string groupAddress in comObj.get_groupAddresses())
            {
                ret_val.add_groupAddress(dialog, groupAddress);
            }
            ret_val.set_periodicKNXaction_reloadVal_inSeconds(comObj.get_periodicKNXaction_reloadVal_inSeconds());
            // The flag is not read from comObj; every converted object starts with false.
            ret_val.reportOnlyIfEnoceanValueHasChanged = false;
            
            return ret_val;
        }
        #endregion


        #region Override methods
        public override string get_name()
        {
            return name_MLT.get_translationText(Constants.lang);
        }
        /// <summary>
        /// Writes only the Constants.lang entry of the text object; the name given to the base
        /// constructor is not changed here.
        /// </summary>
        public override void set_name(configuration dialog, string text)
        {
            name_MLT.add_translationText(text, Constants.lang);
        }
        public override string get_description()
        {
            return description_MLT.get_translationText(Constants.lang);
        }
        public override void set_description(configuration dialog, string text)
        {
            description_MLT.add_translationText(text, Constants.lang);
        }
        public override string get_longDescription()
        {
            return longDescription_MLT.get_translationText(Constants.lang);
        }
        public void set_longDescription(configuration dialog, string text)
        {
            longDescription_MLT.add_translationText(text, Constants.lang);
        }
        #endregion


        #region Added methods
        private bool reportOnlyIfEnoceanValueHasChanged = false;
        public bool get_reportOnlyIfEnoceanValueHasChanged()
        {
            return this.reportOnlyIfEnoceanValueHasChanged;
        }
        public void set_reportOnlyIfEnoceanValueHasChanged(bool reportOnlyIfEnoceanValueHasChanged)
        {
            this.reportOnlyIfEnoceanValueHasChanged = reportOnlyIfEnoceanValueHasChanged;
        }
        public SettingChannel_v2 get_channel_v2()
        {
            return this.ch_v2;
        }
        /// <summary>
        /// Collects the com objects named by the otherTargets_v2 of every user control, keyed and
        /// sorted by get_index. An object already in the list is skipped, but a different object
        /// whose index is already a key makes SortedList.Add throw ArgumentException.
        /// </summary>
        private SortedList<short, SettingComObj> get_listOfColleagues()
        {
            SortedList<short, SettingComObj> listOfComObjs = new SortedList<short,SettingComObj>();
            for (int i_FuPaUC = 0; i_FuPaUC < this.userControls_v2.Length; i_FuPaUC++)
            {
                for (int i_co = 0; i_co < this.userControls_v2[i_FuPaUC].otherTargets_v2.Length; i_co++)
                {
                    SettingComObj co = this.userControls_v2[i_FuPaUC].otherTargets_v2[i_co].co_v2;
                    if (!listOfComObjs.ContainsValue(co))
                    {
                        listOfComObjs.Add(co.get_index(), co);
                    }
                }
            }
            return listOfComObjs;
        }

        /// <summary>
        /// Looks first for the object after _currCo in the current channel; with _currCo or _currCh
        /// null, that step is skipped. When nothing is found, it advances channel by channel and
        /// takes the first com object of each new channel, so empty channels are passed over.
        /// GetNextChannelInAnyEEP moves _currEep and _currDev along the way. It returns null, with
        /// _currCh null, once no channels remain.
        /// </summary>
        public static SettingComObj_v2 GetNextComObjectInAnyChannel(SettingComObj_v2 _currCo, ref SettingChannel_v2 _currCh, ref SettingEEP_v2 _currEep, ref SettingDevice_v2 _currDev, Settings_v2 _currSettings)
        {

            if (_currCo != null && _currCh != null) _currCo = GetNextComObjectInList(_currCo, _currCh.listOf_comObjs_v2);
            if (_currCo == null)
            {
                bool gotNext = false;
                while (!gotNext)
                {
                    _currCh = SettingChannel_v2.GetNextChannelInAnyEEP(_currCh, ref _currEep, ref _currDev, _currSettings);
                    if (_currCh == null) gotNext = true;
                    else
                    {
                        // _currCo is always null at this point, so this picks the first object of
                        // the new channel.
                        _currCo = SettingComObj_v2.GetNextComObjectInList(_currCo, _currCh.listOf_comObjs_v2);
                        if (_currCo != null) gotNext = true;
                    }
                }
            }
            return _currCo;
        }
        /// <summary>
        /// Walks the values in key order: a null current object returns the first value, and
        /// otherwise the value right after the one equal to it. With keys 1, 3 and 7, current at 3
        /// gives the object at 7; current at 7, or not in the list, gives null.
        /// </summary>
        public static SettingComObj_v2 GetNextComObjectInList(SettingComObj_v2 _currComObj, SortedList<int, SettingComObj_v2> _sortedList)
        {
            SettingComObj_v2 _nextObj = null;
            bool foundCurrObj = false;
            foreach (SettingComObj_v2 _tempSCO in _sortedList.Values)
            {
                if (_currComObj == null)
                {
                    _nextObj = _tempSCO;
                    break;
                }
                else
                {
                    if (_tempSCO.Equals(_currComObj))
                    {
                        foundCurrObj = true;
                    }
                    else
                    {
                        if (foundCurrObj)
                        {
                            _nextObj = _tempSCO;
                            break;
                        }
                    }
                }
            }
            return _nextObj;
        }
        #endregion
    }
}
