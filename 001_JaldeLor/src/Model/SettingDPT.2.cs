/*
 * Serializable DPT setting made of a main index, a sub index and a length in bits; Equals treats
 * two settings as equal when all three values match.
 */
using System;


namespace JaldeLor.Model
{
    [Serializable]
    public class SettingDPT
    {
        public short mainIndex;
        public short subIndex;
        public short lengthInBits;

        public SettingDPT(short mainIndex, short subIndex, short lengthInBits)
        {
            this.mainIndex = mainIndex;
            this.subIndex = subIndex;
            this.lengthInBits = lengthInBits;
        }

        /// <summary>
        /// Anything that is not a SettingDPT fails the cast and returns false. A null argument
        /// casts to null and returns false at the null check. Any exception during the comparisons
        /// also gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                SettingDPT internalObj;
                try
                {
                    internalObj = (SettingDPT)obj;
                }
                catch
                {
                    return false;
                }
                if (internalObj == null)
                {
                    return false;
                }
                if (Settings.xorNulls(this, internalObj))
                {
                    return false;
                }
                if (Settings.andNulls(this, internalObj))
                {
                    return true;
                }

                // both this and obj are not null
                
                if (!(this.lengthInBits.Equals(internalObj.lengthInBits)))
                {
                    return false;
                }
                if (!(this.mainIndex.Equals(internalObj.mainIndex)))
                {
                    return false;
                }
                if (!(this.subIndex.Equals(internalObj.subIndex)))
                {
                    return false;
                }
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
