using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeLor.Model
{
    /// <summary>
    /// This class is a custom representation for groups objects.
    /// </summary>
    [Serializable]
    public class SettingSubSubGroup
    {
        //---------------------------------------------------------------------
        /// <summary>
        /// link to parent group
        /// </summary>
        private SettingSubGroup parent;

        //---------------------------------------------------------------------
        /// <summary>
        /// name of the object
        /// </summary>
        private String name;

        //---------------------------------------------------------------------
        /// <summary>
        /// number of the subSubGroup
        /// </summary>
        private int number;

        //---------------------------------------------------------------------
        /// <summary>
        /// members contained in this object
        /// </summary>
        private SortedList<int, SettingMember> members;

        //---------------------------------------------------------------------
        /// <summary>
        /// numbers of all subSubGroups that will be disabled when this
        /// subSubGroup is enabled.
        /// </summary>
        private SortedList<int, int> subSubGroupDisablements_numbers;

        /// <summary>
        /// list of all subSubGroups that will be disabled when this
        /// subSubGroup is enabled.
        /// </summary>
        private SortedList<int, SettingSubSubGroup> causesSubSubGroupDisablements;

        //---------------------------------------------------------------------
        /// <summary>
        /// numbers of all subGroups that will be disabled when this
        /// subSubGroup is enabled.
        /// </summary>
        private SortedList<int, int> subGroupDisablements_numbers;

        /// <summary>
        /// list of all subGroups that will be disabled when this
        /// subSubGroup is enabled.
        /// </summary>
        private SortedList<int, SettingSubGroup> causesSubGroupDisablements;

        //---------------------------------------------------------------------
        /// <summary>
        /// numbers of all groups that will be disabled when this
        /// subSubGroup is enabled.
        /// </summary>
        private SortedList<int, int> groupDisablements_numbers;

        /// <summary>
        /// list of all groups that will be disabled when this
        /// subSubGroup is enabled.
        /// </summary>
        private SortedList<int, SettingGroup> causesGroupDisablements;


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
        /// number property getter
        /// </summary>
        public int Number
        {
            get
            {
                return this.number;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// SubSubGroupDisablements_numbers property getter
        /// </summary>
        public SortedList<int, int> SubSubGroupDisablements_numbers 
        { 
            get
            {
                return this.subSubGroupDisablements_numbers;
            }
        }

        /// <summary>
        /// Holds object references, while SubSubGroupDisablements_numbers holds plain numbers.
        /// Nothing in this class keeps the two in step.
        /// </summary>
        public SortedList<int, SettingSubSubGroup> CausesSubSubGroupDisablements
        {
            get
            {
                return this.causesSubSubGroupDisablements;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// SubGroupDisablements_numbers property getter
        /// </summary>
        public SortedList<int, int> SubGroupDisablements_numbers
        {
            get
            {
                return this.subGroupDisablements_numbers;
            }
        }

        public SortedList<int, SettingSubGroup> CausesSubGroupDisablements
        {
            get
            {
                return this.causesSubGroupDisablements;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// GroupDisablements_numbers property getter
        /// </summary>
        public SortedList<int, int> GroupDisablements_numbers
        {
            get
            {
                return this.groupDisablements_numbers;
            }
        }

        public SortedList<int, SettingGroup> CausesGroupDisablements
        {
            get
            {
                return this.causesGroupDisablements;
            }
        }

    
        //---------------------------------------------------------------------
        /// <summary>
        /// Object's toString override
        /// </summary>
        /// <returns>name of this object</returns>
        public override string ToString()
        {
            // Returns the name fixed at construction. The _v2 subclass overrides this to follow
            // the current language.
            return this.Name;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Members property getter
        /// </summary>
        public SortedList<int, SettingMember> Members
        {
            get
            {
                return this.members;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// SettingSubSubGroup constructor
        /// </summary>
        /// <param name="name">name of the object</param>
        /// <param name="number">number of the object</param>
        /// <param name="parent">link to parent group</param>
        public SettingSubSubGroup(string name, int number, SettingSubGroup parent)
        {
            this.parent = parent;
            // Name and number are fixed after construction. SettingSubGroup keys this object by
            // Number, so the number must not change once it has been added.
            this.name = name;
            this.number = number;
            this.members = new SortedList<int, SettingMember>();
            this.causesSubSubGroupDisablements = new SortedList<int, SettingSubSubGroup>();
            this.causesSubGroupDisablements = new SortedList<int, SettingSubGroup>();
            this.causesGroupDisablements = new SortedList<int, SettingGroup>();
            // The _numbers lists start empty and their getters return the live lists, so changes
            // made through a getter land here.
            this.subSubGroupDisablements_numbers = new SortedList<int, int>();
            this.subGroupDisablements_numbers = new SortedList<int, int>();
            this.groupDisablements_numbers = new SortedList<int, int>();
        }


        /// <summary>
        /// Keys are the count at insertion, so members keep insertion order under keys 0..n-1.
        /// Removing an entry would let a later Add reuse an existing key, and SortedList throws on
        /// a duplicate key. The member's back link is pointed at this group, so a member added to
        /// two groups links to the last one.
        /// </summary>
        public void addMember(SettingMember member)
        {
            members.Add(members.Count, member);
            member.ComObj.subSubGroup = this;
        }

        /// <summary>
        /// Keyed the same way as addMember. Adding the same group twice stores it twice.
        /// </summary>
        public void addSubSubGroupDisablement(SettingSubSubGroup subSubGroupToBeDisabled)
        {
            this.causesSubSubGroupDisablements.Add(causesSubSubGroupDisablements.Count, subSubGroupToBeDisabled);
        }

        //---------------------------------------------------------------------
        public void addSubGroupDisablement(SettingSubGroup subGroupToBeDisabled)
        {
            this.causesSubGroupDisablements.Add(causesSubGroupDisablements.Count, subGroupToBeDisabled);
        }
        
        //---------------------------------------------------------------------
        public void addGroupDisablement(SettingGroup groupToBeDisabled)
        {
            this.causesGroupDisablements.Add(causesGroupDisablements.Count, groupToBeDisabled);
        }
    }
}
