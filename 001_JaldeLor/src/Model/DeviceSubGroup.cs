/*
 * Holds a device sub-group's name and number along with its sub-sub-groups, which sit in a
 * SortedList keyed by integer so they enumerate in ascending key order.
 */
using System.Collections.Generic;

namespace JaldeLor.Model
{
    public class DeviceSubGroup
    {
        private string name;
        private int number;
        /// <summary>
        /// Created empty by the constructor; the setter swaps in a whole new list, so any caller
        /// still holding the old reference keeps the old list.
        /// </summary>
        private SortedList<int, DeviceSubSubGroup> subSubGroups;

        public DeviceSubGroup(string name, int number)
        {
            this.name = name;
            this.number = number;
            subSubGroups = new SortedList<int, DeviceSubSubGroup>();
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        public SortedList<int, DeviceSubSubGroup> SubSubGroups
        {
            get { return subSubGroups; }
            set { subSubGroups = value; }
        }
    }
}
