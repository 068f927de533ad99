/*
 * Stores a serializable triple of main index, sub index and bit length as three shorts, and
 * compares two instances by those values.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingDPT
    {
        public short mainIndex = 0;
        public short subIndex = 0;
        public short lengthInBits = 0;

        public SettingDPT(short mainIndex, short subIndex, short lengthInBits)
        {
            this.mainIndex = mainIndex;
            this.subIndex = subIndex;
            this.lengthInBits = lengthInBits;
        }

        public override bool Equals(object obj)
        {
            try
            {
                SettingDPT myTarget;
                try
                {
                    // A null obj casts to a null reference and is rejected by the check below,
                    // while an object of another type throws InvalidCastException here and yields
                    // false.
                    myTarget = (SettingDPT)obj;
                }
                catch
                {
                    return false;
                }

                if (myTarget == null)
                    return false;

                if (Settings.xorNulls(this, myTarget))
                    return false;
                if (Settings.andNulls(this, myTarget))
                    return true;


                // Instances are equal only when all three shorts match; any exception in these
                // steps is caught by the outer handler and also yields false.
                if (!this.lengthInBits.Equals(myTarget.lengthInBits))
                    return false;
                if (!this.mainIndex.Equals(myTarget.mainIndex))
                    return false;
                if (!this.subIndex.Equals(myTarget.subIndex))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
