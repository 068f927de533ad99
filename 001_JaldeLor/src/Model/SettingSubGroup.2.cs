using System;
using System.Collections.Generic;

namespace JaldeLor.Model
{
    /// <summary>
    /// This class is a custom representation for groups objects.
    /// </summary>
    [Serializable]
    public class SettingSubGroup
    {
        //---------------------------------------------------------------------
        /// <summary>
        /// link to parent group
        /// </summary>
        private SettingGroup parent;

        //---------------------------------------------------------------------
        /// <summary>
        /// name of the object
        /// </summary>
        private String name;

        //---------------------------------------------------------------------
        /// <summary>
        /// number of the subGroup
        /// </summary>
        private int number;

        //---------------------------------------------------------------------
        /// <summary>
        /// subSubGroups contained in this object
        /// </summary>
        private SortedList<int, SettingSubSubGroup> subSubGroups;

        //---------------------------------------------------------------------
        /// <summary>
        /// parent property getter/setter
        /// </summary>
        public SettingGroup Parent
        {
            get
            {
                return this.parent;
            }
            set
            {
                this.parent = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// name property getter
        /// </summary>
        public String Name
        {
            get
            {
                return this.name;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// number property getter/setter
        /// </summary>
        public int Number
        {
            get
            {
                return this.number;
            }
            set
            {
                this.number = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// subSubGroups property getter/setter
        /// </summary>
        public SortedList<int, SettingSubSubGroup> SubSubGroups
        {
            get
            {
                return this.subSubGroups;
            }
            set
            {
                this.subSubGroups = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// SettingSubGroup constructor
        /// </summary>
        /// <param name="name">name of the object</param>
        /// <param name="number">number of the object</param>
        /// <param name="parent">link to parent group</param>
        public SettingSubGroup(String name, int number, SettingGroup parent)
        {
            this.parent = parent;
            this.name = name;
            this.number = number;
            this.subSubGroups = new SortedList<int, SettingSubSubGroup>();
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// adds a subSubGroup to this subGroup
        /// </summary>
        /// <param name="subSubGroup">the subSubGroup that is about to be added</param>
        public void addSubSubGroup(SettingSubSubGroup subSubGroup)
        {
            // Keyed by Number, so adding a second subSubGroup with the same number throws
            // ArgumentException.
            subSubGroups.Add(subSubGroup.Number, subSubGroup);
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// returns the subSubGroup if it exists, returns 'null' in all other cases.
        /// </summary>
        /// <param name="number">number of the subSubGroup</param>
        /// <returns></returns>
        public SettingSubSubGroup getSubSubGroup(int number)
        {
            // IndexOfKey gives -1 for an unknown number, which leads to null.
            int index = subSubGroups.IndexOfKey(number);
            if (index >= subSubGroups.Count || index < 0)
                return null;
            return subSubGroups.Values[index];
        }

        /// <summary>
        /// Returns the one subSubGroup whose members are all active while every other subSubGroup
        /// has all members inactive. Otherwise it returns null, including for a subGroup without
        /// subSubGroups.
        /// </summary>
        public SettingSubSubGroup getActiveSubSubGroupGroup()
        {
            SortedList<int, bool> areAllOff = new SortedList<int, bool>();
            SortedList<int, bool> areAllOn = new SortedList<int, bool>();
            foreach (SettingSubSubGroup ssg in subSubGroups.Values)
            {
                bool allOff = true;
                bool allOn = true;
                foreach (SettingMember cob in ssg.Members.Values)
                {
                    // allOff stays true only when every member is active, and allOn only when
                    // every member is inactive. A subSubGroup without members counts as both.
                    if (cob.ComObj.isActive()) allOn = false;
                    else allOff = false;
                }
                areAllOff.Add(ssg.Number, allOff);
                areAllOn.Add(ssg.Number, allOn);
            }

            int numAllOff = 0;
            int numAllOn = 0;
            foreach (bool ao in areAllOff.Values)
            {
                bool allOff = ao;
                if (allOff) numAllOff++;
            }
            foreach (bool ao in areAllOn.Values)
            {
                bool allOn = ao;
                if (allOn) numAllOn++;
            }

            int indexOfTrue = areAllOff.IndexOfValue(true);
            int indexOfFalse = areAllOn.IndexOfValue(false);

            // Example: subSubGroups 0, 1 and 2 where only group 1 is fully active give areAllOff
            // F,T,F and areAllOn T,F,T, so both indexes are 1 and group 1 is returned. A
            // subSubGroup with mixed members fails the count check.
            if (
                numAllOff == 1 &&
                numAllOn == subSubGroups.Count - 1 &&
                indexOfTrue == indexOfFalse
            )
            {
                return subSubGroups.Values[indexOfTrue];
            }
            return null;
        }
    }
}
