/*
 * Data holder for one sub-sub-group of device members: a name, a number, members keyed by int, and
 * three int-to-int lists for group, sub-group and sub-sub-group disablements. The constructor
 * creates all four lists empty, and the properties hand out the live lists, so callers fill and
 * read them in place. SortedList keeps keys in ascending order and throws on a duplicate key in
 * Add.
 */
using System.Collections.Generic;

namespace JaldeLor.Model
{
    /// <summary>
    /// This class is a custom representation for groups objects.
    /// </summary>
    public class DeviceSubSubGroup
    {
        //---------------------------------------------------------------------
        /// <summary>
        /// name of the object
        /// </summary>
        private string name;

        //---------------------------------------------------------------------
        /// <summary>
        /// number of the subSubGroup
        /// </summary>
        private int number;

        //---------------------------------------------------------------------
        /// <summary>
        /// members contained in this object
        /// </summary>
        private SortedList<int, DeviceMember> members;

        //---------------------------------------------------------------------
        private SortedList<int, int> groupDisablements;

        //---------------------------------------------------------------------
        private SortedList<int, int> subGroupDisablements;

        //---------------------------------------------------------------------
        private SortedList<int, int> subSubGroupDisablements;

        //---------------------------------------------------------------------
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">name of the object</param>
        /// <param name="number">number of the object</param>
        public DeviceSubSubGroup(string name, int number)
        {
            // Name and number are stored unchecked; the number is only kept here and is not used
            // as a key by this class.
            this.name = name;
            this.number = number;
            // Created here so no list is null right after construction; only a property setter can
            // later replace one, including with null.
            this.members = new SortedList<int, DeviceMember>();
            this.groupDisablements = new SortedList<int, int>();
            this.subGroupDisablements = new SortedList<int, int>();
            this.subSubGroupDisablements = new SortedList<int, int>();
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// name getter/setter
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// number getter/setter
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
        /// members property getter/setter
        /// </summary>
        public SortedList<int, DeviceMember> Members
        {
            // Returns the list itself, not a copy, so changes made through it alter this object's
            // members.
            get
            {
                return this.members;
            }
            // Replaces the whole list; the old list is no longer referenced by this object, and a
            // null value makes the getter return null.
            set
            {
                this.members = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// groupDisablements property getter/setter
        /// </summary>
        public SortedList<int, int> GroupDisablements
        {
            // Like Members, the disablement properties expose and replace the live lists; their
            // int keys and values are stored as given with no checks here.
            get
            {
                return this.groupDisablements;
            }
            set
            {
                this.groupDisablements = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// subGroupDisablements property getter/setter
        /// </summary>
        public SortedList<int, int> SubGroupDisablements
        {
            get
            {
                return this.subGroupDisablements;
            }
            set
            {
                this.subGroupDisablements = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// subSubGroupDisablements property getter/setter
        /// </summary>
        public SortedList<int, int> SubSubGroupDisablements
        {
            get
            {
                return this.subSubGroupDisablements;
            }
            set
            {
                this.subSubGroupDisablements = value;
            }
        }
    }
}
