/*
 * Plain data holder for one sub group of devices: a name, a number and its sub-sub groups keyed by
 * integer, which the SortedList keeps in ascending key order.
 */
using System.Collections.Generic;
namespace JaldeLor.Model
{
    /// <summary>
    /// Holds data about DeviceSubGroup.
    /// </summary>
    public class DeviceSubGroup
    {
        private string name;
        private int number;
        /// <summary>
        /// Keyed by int; SortedList throws on Add with a duplicate key and enumerates entries by
        /// key order, not by insertion order.
        /// </summary>
        private SortedList<int, DeviceSubSubGroup> subSubGroups;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="number">Number</param>
        public DeviceSubGroup(string name, int number)
        {
            this.name = name;
            this.number = number;
            // Starts empty rather than null so sub-sub groups can be added right after
            // construction; the setter can still replace it.
            subSubGroups = new SortedList<int, DeviceSubSubGroup>();
        }
        /// <summary>
        /// Name of the DeviceSubGroup.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// Number of the DeviceSubGroup.
        /// </summary>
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
        /// <summary>
        /// DeviceSubSubGroups.
        /// </summary>
        public SortedList<int, DeviceSubSubGroup> SubSubGroups
        {
            get
            {
                return subSubGroups;
            }
            set
            {
                subSubGroups = value;
            }
        }
    }
}
