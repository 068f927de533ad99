/*
 * Bundles a byte lookup table with the parts of a setting conversion into one serializable value,
 * and gives it field-wise equality.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingConversion
    {
        public byte[][] relatedLUT = null;// { 00,01,02,03,...,FF }
        public SettingDependentFields dependentFields = null;
        public SettingEEPField eepField = null;
        public SettingPreCast preCast = null;
        public SettingFunction function = null;
        public SettingFunction defaultFunction = null;
        public SettingPostCast postCast = null;

        /// <summary>
        /// Stores each argument reference as given, nulls included.
        /// </summary>
        public SettingConversion(byte[][] relatedLUT, SettingDependentFields dependentFields, SettingEEPField eepField,
            SettingPreCast preCast, SettingFunction function, SettingFunction defaultFunction, SettingPostCast postCast)
        {
            this.relatedLUT = relatedLUT;
            this.dependentFields = dependentFields;
            this.eepField = eepField;
            this.preCast = preCast;
            this.function = function;
            this.defaultFunction = defaultFunction;
            this.postCast = postCast;
        }
        /// <summary>
        /// Any cast failure or other exception makes this return false rather than
        /// throw; dependentFields and defaultFunction are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                SettingConversion otherObj;
                // A non-null object of another type throws on the cast, and the method returns
                // false. A null argument casts to null and returns false on the next check.
                try
                {
                    otherObj = ((SettingConversion)obj);
                }
                catch { return false; }
                if (otherObj == null) return false;

                if (Settings.xorNulls(this, otherObj)) return false;
                if (Settings.andNulls(this, otherObj)) return true;

                // Lookup tables are compared by Settings.compareByteArrayOfArrays. The other four
                // parts go through object.Equals, which treats two nulls as equal and otherwise
                // calls the part's own Equals.
                if (!Settings.compareByteArrayOfArrays(this.relatedLUT, otherObj.relatedLUT)) return false;
                if (!object.Equals(this.eepField, otherObj.eepField)) return false;
                if (!object.Equals(this.function, otherObj.function)) return false;
                if (!object.Equals(this.postCast, otherObj.postCast)) return false;
                if (!object.Equals(this.preCast, otherObj.preCast)) return false;

                return true;
            }
            catch { return false; }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
