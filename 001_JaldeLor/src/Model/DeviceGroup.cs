/*
 * A plain data holder for a named, numbered group, with its sub-groups kept in a list sorted by
 * integer key. It has no logic beyond its constructor and accessors.
 */
using System.Collections.Generic;

namespace JaldeLor.Model
{
    public class DeviceGroup
    {
        private string name;
        private int number;
        /// <summary>
        /// Starts empty in the constructor, and the public setter can replace it with another list
        /// or with null.
        /// </summary>
        private SortedList<int, DeviceSubGroup> subGroups;


        public DeviceGroup(string name, int number)
        {
            this.name = name;
            this.number = number;
            subGroups = new SortedList<int, DeviceSubGroup>();
        }

        #region PROPERTIES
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
        public SortedList<int, DeviceSubGroup> SubGroups
        {
            get { return subGroups; }
            set { subGroups = value; }
        }
        #endregion

    }
}
