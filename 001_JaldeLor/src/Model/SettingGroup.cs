/*
 * Holds a named, numbered group of subgroups kept in a SortedList by integer key, along with the
 * object passed as parent; the name is fixed after construction while the number can change.
 */
using System;
using System.Collections.Generic;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingGroup
    {
        SettingEEP parent;
        string name;
        int number;
        /// <summary>
        /// SubGroups returns this same list, so callers add and remove subgroups through it;
        /// SortedList keeps keys ascending and rejects a duplicate key on Add.
        /// </summary>
        SortedList<int, SettingSubGroup> subGroups;

        public string Name
        {
            get
            {
                return name;
            }
        }



        public int Number
        {
            get
            {
                return number;
            }
            set
            {
                number = value;
            }
        }

        public SortedList<int, SettingSubGroup> SubGroups
        {
            get
            {
                return subGroups;
            }
        }

        public SettingGroup(string name, int number, SettingEEP_v2 parent)
        {
            this.parent = parent;
            this.name = name;
            this.number = number;
            subGroups = new SortedList<int, SettingSubGroup>();
        }
    }
}
