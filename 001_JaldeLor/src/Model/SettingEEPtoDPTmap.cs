/*
 * Holds three sorted lists of devices, EEPs and conversions behind read-write properties, plus a
 * value pair of a type byte and a variant string that compares by content. The lists start empty
 * and are serialized with the class, and each setter replaces a whole list.
 */
using System;
using System.Collections.Generic;
using JaldeLor.FSMs.Utils;
using EIBA.Hawk.Utils;
using System.Collections;

namespace JaldeLor.Model
{
    public class TypeVariantPair
    {
        private byte type;
        private string variant;


        public TypeVariantPair(byte type, string variant)
        {
            this.type=type;
            this.variant=variant;
        }

        /// <summary>
        /// Two pairs are equal when both the type and the variant string match, using ordinal
        /// string comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if ( !(obj is TypeVariantPair) )
            {
                return false;
            }
            TypeVariantPair pair= obj as TypeVariantPair;
            if (type.Equals( pair.type) && variant.Equals(pair.variant))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Combines both parts so that equal pairs give equal hashes, which lets a pair serve as a
        /// hash key; a null variant adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            return type.GetHashCode() ^ (variant != null ? variant.GetHashCode() : 0);
        }

    }


    [Serializable]
    public class SettingEEPtoDPTmap
    {
        private SortedList listOfDevices;
        private SortedList listOfEEPs;
        private SortedList listOfConversions;

        public SettingEEPtoDPTmap()
        {
            listOfDevices = new SortedList();
            listOfEEPs = new SortedList();
            listOfConversions = new SortedList();
        }





        public SortedList ListOf_conversions
        {
            get { return listOfConversions; }
            set { listOfConversions = value; }
        }

        public SortedList ListOf_devices
        {
            get { return listOfDevices; }
            set { listOfDevices = value; }
        }
       public SortedList ListOf_EEPs
        {
            get { return listOfEEPs; }
            set { listOfEEPs = value; }
        }


    }
}
