/*
 * Extends a settings group with a multi-language name and its own list of SettingSubGroup_v2
 * objects keyed by sub-group number, kept apart from the base SubGroups list. It looks up
 * sub-groups by number and disables the members of every sub-group through the dialog.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using JaldeLor;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingGroup_v2 : SettingGroup
    {
        MultiLanguageText name_MLT;
        SortedList<int, SettingSubGroup_v2> subGroups_v2;

        public SortedList<int, SettingSubGroup_v2> SubGroups_v2
        {
            get
            {
                return subGroups_v2;
            }
            set
            {
                subGroups_v2 = value;
            }
        }

        /// <summary>
        /// The base Name is fixed to the translation for Constants.lang at construction; set_name
        /// later changes only the multi-language text.
        /// </summary>
        public SettingGroup_v2(MultiLanguageText name_MLT, int number, SettingEEP_v2 parent)
            : base(name_MLT.get_translationText(Constants.lang), number, parent)
        {
            this.name_MLT = name_MLT;
            subGroups_v2 = new SortedList<int, SettingSubGroup_v2>();
        }

        public string get_name(string lang)
        {
            return name_MLT.get_translationText(lang);
        }

        public void set_name(string text, string lang)
        {
            name_MLT.add_translationText(text, lang);
        }

        public void addSubGroup_v2(SettingSubGroup_v2 subGroup_v2)
        {
            // Keyed by the sub-group's Number, so adding a second sub-group with the same number
            // throws ArgumentException.
            subGroups_v2.Add(subGroup_v2.Number, subGroup_v2);
        }

        public SettingSubGroup_v2 getSubGroup_v2(int number)
        {
            int index;

            index = subGroups_v2.IndexOfKey(number);

            // A missing number makes IndexOfKey return -1, so the method returns null.
            if (index >= subGroups_v2.Count || index < 0) return null;
            else return subGroups_v2.Values[index];
        }

        public void disableAllMembers(configuration dialog)
        {
            foreach (SettingSubGroup_v2 subGroup_v2 in SubGroups_v2.Values)
            {
                subGroup_v2.disableAllMembers(dialog);
            }
        }
    }
}
