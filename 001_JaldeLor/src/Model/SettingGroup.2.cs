/*
 * Serializable named and numbered group of the settings model. It keeps a reference to its parent
 * and holds its sub-groups in a list sorted by integer key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using EtecDOM = EIBA.Interop.EtecDOM;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingGroup
    {
        SettingEEP parent;
        string name;
        int number;                                             //affect once on init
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

        /// <summary>
        /// The parent arrives as SettingEEP_v2 but is stored in a SettingEEP field, and the
        /// sub-group list starts empty.
        /// </summary>
        public SettingGroup(string name, int number, SettingEEP_v2 parent)            
        {
            this.parent = parent;
            this.name = name;
            this.number = number;
            subGroups = new SortedList<int, SettingSubGroup>();
        }
    }
}
