using JaldeLor.Model;
using System;
using System.Collections.Generic;

namespace JaldeLor.Model
{
    /// <summary>
    /// Version 2 of settings for a sub group page. Contains SubSubGroups of the v2 type.
    /// </summary>
    [Serializable]
    public class SettingSubGroup_v2 : SettingSubGroup
    {
        /// <summary>
        /// Multilanguage name of this subgroup settings.
        /// </summary>
        private MultiLanguageText name_MLT;

        /// <summary>
        /// The list of SubSubGroup setting objects pertaining to this subgroup setting.
        /// </summary>
        private SortedList<int, SettingSubSubGroup_v2> subSubGroups_v2;

        /// <summary>
        /// Gets or sets the list of SubSubGroup setting objects.
        /// </summary>
        public SortedList<int, SettingSubSubGroup_v2> SubSubGroups_v2 {
            get { return subSubGroups_v2; }
            set { subSubGroups_v2 = value; }
        }

        /// <summary>
        /// Constructor of the subgroup setting object.
        /// </summary>
        /// <param name="name_MLT">The object of multilanguage name for this subgroup setting object.</param>
        /// <param name="number">The unique number that groups and subgroups have.</param>
        /// <param name="parent">The group of which this subgroup setting object is a part of.</param>
        public SettingSubGroup_v2(MultiLanguageText name_MLT, int number, SettingGroup_v2 parent)
            : base(name_MLT.get_translationText(Constants.lang), number, parent)
        {
            // The base name is a plain string taken in Constants.lang at construction. set_name
            // later changes only name_MLT, not that string.
            this.name_MLT = name_MLT;
            this.subSubGroups_v2 = new SortedList<int, SettingSubSubGroup_v2>();
        }

        /// <summary>
        /// Gets the subgroup name from the given language.
        /// </summary>
        /// <param name="lang">Language code to get name from.</param>
        /// <returns>Returns name of object in the desired language.</returns>
        public string get_name(string lang)
        {
            return name_MLT.get_translationText(lang);
        }

        /// <summary>
        /// Adds a translation of the name to the multilanguage name attribute.
        /// </summary>
        /// <param name="lang">Language code to set (2 letters).</param>
        /// <param name="text">Text to use.</param>
        public void set_name(string text, string lang)
        {
            name_MLT.add_translationText(text, lang);
        }

        /// <summary>
        /// Adds a SubSubGroup in the list of subgroups of this setting subgroup object.
        /// </summary>
        /// <param name="subSubGroup_v2">SubSubGroup to add to subgroup</param>
        public void addSubSubGroup_v2(SettingSubSubGroup_v2 subSubGroup_v2)
        {
            // The list is keyed by Number, so it stays sorted by it. Adding a second subsubgroup
            // with a Number already present throws ArgumentException.
            subSubGroups_v2.Add(subSubGroup_v2.Number, subSubGroup_v2);
        }

        /// <summary>
        /// Gets a list of Setting Objects which are in a SubSubGroup.
        /// </summary>
        /// <param name="number">Number of the SubSubGroup to retrieve.</param>
        /// <returns>List of Setting Objects. Null if not found.</returns>
        public SettingSubSubGroup_v2 getSubSubGroup_v2(int number)
        {
            int index = subSubGroups_v2.IndexOfKey(number);

            // IndexOfKey yields -1 for an absent Number, so this returns null.
            if (index >= subSubGroups_v2.Count || index < 0)
                return null;

            return subSubGroups_v2.Values[index];
        }

        /// <summary>
        /// Determines which subsubgroup has only active members.
        /// Verifies all members from all subsubgroups and records, for each subsubgroup,
        /// whether all of its members are active and whether all of them are not active.
        /// 
        /// Afterwards, if exactly one subsubgroup has only active members and all the
        /// others have only non-active members, the function returns that subsubgroup.
        /// Null otherwise.
        /// </summary>
        /// <returns>The unique subsubgroup having only active members. Null otherwise.</returns>
        public SettingSubSubGroup_v2 getActiveSubSubGroup_v2()
        {

            SortedList<int, bool> resList = new SortedList<int, bool>();
            SortedList<int, bool> resListNotActive = new SortedList<int, bool>();

            foreach (SettingSubSubGroup_v2 subsub in subSubGroups_v2.Values)
            {
                // Both flags start true, so a subsubgroup without members counts as all active and
                // all inactive at once.
                bool hasActiveMember = true;
                bool hasNotActiveMem = true;

                foreach (SettingMember sett in subsub.Members.Values)
                {
                    if (sett.ComObj.isActive())
                        hasNotActiveMem = false;
                    else
                        hasActiveMember = false;
                }

                // Both result lists use the same Number keys as subSubGroups_v2. An index in any
                // of the three therefore points at the same subsubgroup.
                resList.Add(subsub.Number, hasActiveMember);
                resListNotActive.Add(subsub.Number, hasNotActiveMem);
            }

            int countActSubSub = 0;
            int countInactSubSub = 0;

            foreach (bool isActive in resList.Values)
            {
                if (isActive)
                    countActSubSub++;
            }
            foreach (bool isInactive in resListNotActive.Values)
            {
                if (isInactive)
                    countInactSubSub++;
            }

            int index_act = resList.IndexOfValue(true);
            // This finds the first subsubgroup that is not all inactive. With the counts below,
            // exactly one such subsubgroup exists, and it must also be the all-active one.
            // Example: members [on,on], [off], [off,off] give index_act 0 and index_inact 0, with
            // counts 1 and 2 of 3, so the first one is returned.
            int index_inact = resListNotActive.IndexOfValue(false);
            // With no subsubgroups the active count is zero, so the result is null.
            if (countActSubSub == 1 && countInactSubSub == (subSubGroups_v2.Count - 1) && index_act == index_inact)
            {
                return subSubGroups_v2.Values[index_act];

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Passes the dialog on to each subsubgroup in Number order.
        /// </summary>
        public void disableAllMembers(configuration dialog)
        {
            foreach (SettingSubSubGroup_v2 mySubSub in subSubGroups_v2.Values)
            {
                mySubSub.disableMembers(dialog);
            }
        }
    }
}
