/*
 * Extends a setting group with a multi-language name and a second sorted list of v2 sub-groups,
 * keyed by each sub-group's Number. The base constructor receives the name already translated into
 * Constants.lang. Later lookups and edits in other languages go through the stored
 * MultiLanguageText object. disableAllMembers hands the dialog on to every v2 sub-group in key
 * order.
 */
using System;
using System.Collections.Generic;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingGroup_v2 : SettingGroup
    {
        private MultiLanguageText name_MLT;

        private SortedList<int, SettingSubGroup_v2> subGroups_v2;
        public SortedList<int, SettingSubGroup_v2> SubGroups_v2 { get { return subGroups_v2; } set { subGroups_v2 = value; } }

        /// <summary>
        /// name_MLT is dereferenced for the base call, so passing null throws before any field is
        /// set.
        /// </summary>
        public SettingGroup_v2(MultiLanguageText name_MLT, Int32 number, SettingEEP_v2 parent) : base(name_MLT.get_translationText(Constants.lang), number, parent)
        {
            this.name_MLT = name_MLT;
            subGroups_v2 = new SortedList<int, SettingSubGroup_v2>();
        }

        #region TRANSLATED NAME
        public string get_name(string lang)
        {
            return this.name_MLT.get_translationText(lang);
        }
        public void set_name(string text, string lang)
        {
            this.name_MLT.add_translationText(text, lang);
        }
        #endregion

        #region SUB-GROUPS
        public void addSubGroup_v2(SettingSubGroup_v2 subGroup_v2)
        {
            // SortedList.Add throws if a sub-group with the same Number is already stored.
            this.subGroups_v2.Add(subGroup_v2.Number, subGroup_v2);
        }
        public SettingSubGroup_v2 getSubGroup_v2(int number)
        {
            int subGroupPlace = this.subGroups_v2.IndexOfKey(number);
            // IndexOfKey gives -1 for an absent number, so a missing sub-group returns null
            // instead of throwing.
            if (subGroupPlace >= this.subGroups_v2.Count || subGroupPlace < 0) { return null; }
            return this.subGroups_v2.Values[subGroupPlace];
        }
        #endregion

        public void disableAllMembers(configuration dialog)
        {
            foreach (SettingSubGroup_v2 subGr in this.SubGroups_v2.Values)
            {
                subGr.disableAllMembers(dialog);
            }
        }
    }
}
