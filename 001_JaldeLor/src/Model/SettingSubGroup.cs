/*
 * Stores setting sub-sub-groups in SortedLists keyed by Number and picks out the single
 * sub-sub-group whose members' com objects are all active while every other one is wholly
 * inactive. SettingSubGroup_v2 adds a multi-language name and its own separate list of v2
 * sub-sub-groups, with matching add, lookup and active search, plus a pass that disables members
 * in each entry. Flags wraps five booleans compared by value through helpers on Settings.
 */
using System;
using System.Collections.Generic;

namespace JaldeLor.Model
{
    [System.Serializable]
    public class SettingSubGroup
    {
        private SettingGroup parent;
        private String name;
        private int number;
        /// <summary>
        /// The list stays sorted by key, so Values and the index-based lookups below follow
        /// ascending Number order.
        /// </summary>
        private SortedList<int, SettingSubSubGroup> subSubGroups;

        public SettingGroup Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public String Name
        {
            get { return name; }
        }
        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        public SortedList<int, SettingSubSubGroup> SubSubGroups
        {
            get { return subSubGroups; }
            set { subSubGroups = value; }
        }

        public SettingSubGroup(String name, int number, SettingGroup parent)
        {
            this.parent = parent;
            this.name = name;
            this.number = number;
            subSubGroups = new SortedList<int, SettingSubSubGroup>();
        }

        /// <summary>
        /// SortedList.Add throws ArgumentException if another sub-sub-group already uses the same
        /// Number.
        /// </summary>
        public void addSubSubGroup(SettingSubSubGroup subSubGroup)
        {
            subSubGroups.Add(subSubGroup.Number, subSubGroup);
        }
        public SettingSubSubGroup getSubSubGroup(int number)
        {
            // IndexOfKey gives -1 for a missing number, and the check turns that into a null
            // return.
            int index = subSubGroups.IndexOfKey(number);
            if ((index >= subSubGroups.Count) || (index < 0))
                return null;
            return subSubGroups.Values[index];
        }

        /// <summary>
        /// Returns a sub-sub-group only when exactly one is fully active (every member's com object
        /// active) and all the others are fully inactive; any mixed sub-sub-group, or an empty
        /// list, gives null.
        /// </summary>
        public SettingSubSubGroup getActiveSubSubGroupGroup()
        {
            // check for active com objs in sub sub groups
            SortedList<int, bool> activeSubSubGroups = new SortedList<int, bool>();
            SortedList<int, bool> inactiveSubSubGroups = new SortedList<int, bool>();
            bool fullyActive, fullyInactive;
            foreach (SettingSubSubGroup subSubGroup in subSubGroups.Values)
            {
                // Both flags start true, so a sub-sub-group with no members counts as fully active
                // and fully inactive at once; a lone empty one gives counts 1 and 1 against
                // Count-1 = 0 and returns null.
                fullyActive = true;
                fullyInactive = true;
                foreach (SettingMember member in subSubGroup.Members.Values)
                {
                    if (member.ComObj.isActive())
                        fullyInactive = false;
                    else
                        fullyActive = false;
                }
                // Both lists are keyed by each entry's Number, the same key addSubSubGroup uses,
                // so an index in either lines up with an index into subSubGroups.Values.
                activeSubSubGroups.Add(subSubGroup.Number, fullyActive);
                inactiveSubSubGroups.Add(subSubGroup.Number, fullyInactive);
            }

            int activatedGroups = 0;
            int nonselectedGroups = 0;
            foreach (bool val in activeSubSubGroups.Values)
                if (val)
                    activatedGroups++;
            foreach (bool val in inactiveSubSubGroups.Values)
                if (val)
                    nonselectedGroups++;
            // These are the first fully active position and the first position that is not fully
            // inactive; for a valid result they must be the same entry.
            int activeSubSubGroupIndex = activeSubSubGroups.IndexOfValue(true);
            int inactiveSubSubGroupIndex = inactiveSubSubGroups.IndexOfValue(false);
            // Example: sub-sub-groups 1, 2, 3 where only group 2's members are active give active
            // flags F,T,F (one) and inactive flags T,F,T (two = 3-1); both indexes are 1, so group
            // 2 is returned.
            if ((activatedGroups == 1) &&
                (nonselectedGroups == subSubGroups.Count - 1) &&
                (activeSubSubGroupIndex == inactiveSubSubGroupIndex))
            {
                return subSubGroups.Values[activeSubSubGroupIndex];
            }
            else
                return null;
        }
    }

    [System.Serializable]
    public class SettingSubGroup_v2 : SettingSubGroup
    {
        private MultiLanguageText name_MLT;
        private SortedList<int, SettingSubSubGroup_v2> subSubGroups_v2;

        public SortedList<int, SettingSubSubGroup_v2> SubSubGroups_v2
        {
            get { return subSubGroups_v2; }
            set { subSubGroups_v2 = value; }
        }

        /// <summary>
        /// The base name is the Constants.lang translation, read once here, so Name does not follow
        /// later set_name calls; the base subSubGroups list stays separate from subSubGroups_v2.
        /// </summary>
        public SettingSubGroup_v2(MultiLanguageText name_MLT, int number, SettingGroup_v2 parent)
            :
            base(name_MLT.get_translationText(Constants.lang), number, parent)
        {
            this.name_MLT = name_MLT;
            subSubGroups_v2 = new SortedList<int, SettingSubSubGroup_v2>();
        }

        public String get_name(string lang)
        {
            return name_MLT.get_translationText(lang);
        }

        public void set_name(string text, string lang)
        {
            // Hands the text and language to the stored MultiLanguageText; how an existing
            // translation is treated is up to add_translationText.
            name_MLT.add_translationText(text, lang);
        }

        public void addSubSubGroup_v2(SettingSubSubGroup_v2 subSubGroup_v2)
        {
            subSubGroups_v2.Add(subSubGroup_v2.Number, subSubGroup_v2);
        }
        public SettingSubSubGroup_v2 getSubSubGroup_v2(int number)
        {
            int index = subSubGroups_v2.IndexOfKey(number);
            if ((index >= subSubGroups_v2.Count) || (index < 0))
                return null;
            return subSubGroups_v2.Values[index];
        }

        /// <summary>
        /// Uses the same selection rule as getActiveSubSubGroupGroup, including how member-less
        /// entries are counted, but applied to subSubGroups_v2.
        /// </summary>
        public SettingSubSubGroup_v2 getActiveSubSubGroup_v2()
        {
            // check for active com objs in sub sub groups
            SortedList<int, bool> activeSubSubGroups = new SortedList<int, bool>();
            SortedList<int, bool> inactiveSubSubGroups = new SortedList<int, bool>();
            bool fullyActive, fullyInactive;
            foreach (SettingSubSubGroup_v2 subSubGroup in subSubGroups_v2.Values)
            {
                fullyActive = true;
                fullyInactive = true;
                foreach (SettingMember member in subSubGroup.Members.Values)
                {
                    if (member.ComObj.isActive())
                        fullyInactive = false;
                    else
                        fullyActive = false;
                }
                activeSubSubGroups.Add(subSubGroup.Number, fullyActive);
                inactiveSubSubGroups.Add(subSubGroup.Number, fullyInactive);
            }

            int activatedGroups = 0;
            int nonselectedGroups = 0;
            foreach (bool val in activeSubSubGroups.Values)
                if (val)
                    activatedGroups++;
            foreach (bool val in inactiveSubSubGroups.Values)
                if (val)
                    nonselectedGroups++;
            int activeSubSubGroupIndex = activeSubSubGroups.IndexOfValue(true);
            int inactiveSubSubGroupIndex = inactiveSubSubGroups.IndexOfValue(false);
            if ((activatedGroups == 1) &&
                (nonselectedGroups == subSubGroups_v2.Count - 1) &&
                (activeSubSubGroupIndex == inactiveSubSubGroupIndex))
            {
                return subSubGroups_v2.Values[activeSubSubGroupIndex];
            }
            else
                return null;
        }

        public void disableAllMembers(configuration dialog)
        {
            // Visits entries in ascending Number order and passes the same dialog to each one's
            // disableMembers.
            foreach (SettingSubSubGroup_v2 subSubGroup_v2 in subSubGroups_v2.Values)
            {
                subSubGroup_v2.disableMembers(dialog);
            }
        }
    }

    [System.Serializable]
    public class Flags
    {
        /// <summary>
        /// Five flags, all false after construction; Equals compares them through
        /// Settings.compareBoolArray.
        /// </summary>
        private bool[] values;

        public Flags()
        {
            values = new bool[5];
            for (int i = 0; i < values.Length; i++)
                values[i] = false;
        }

        public bool[] Values
        {
            get { return values; }
            set { values = value; }
        }

        public override bool Equals(object obj)
        {
            // Any exception thrown inside, including one from the Settings helpers, reaches the
            // outer handler and gives false.
            try
            {
                Flags flag;
                try
                {
                    // A non-Flags argument makes the cast throw and returns false; a null argument
                    // casts to null and is caught by the next check.
                    flag = (Flags)obj;
                }
                catch
                {
                    return false;
                }
                if (flag == null)
                    return false;
                if (Settings.xorNulls(this, flag))
                    return false;
                if (Settings.andNulls(this, flag))
                    return true;
                if (!Settings.compareBoolArray(values, flag.values))
                    return false;

                //everything checks out, the two objects are equal, return true.
                return true;
            }
            catch
            {
                return false; //these two objects can not be compared. I will make the assumtion that they are not equal.  
            }

        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
