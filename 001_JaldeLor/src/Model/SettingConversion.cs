/*
 * Groups the pieces of one setting's conversion (lookup table, dependent fields, EEP field,
 * pre-cast, function, default function and post-cast) into one serializable object with public
 * fields. Equals compares relatedLUT through a helper and eepField, function, postCast and preCast
 * through object.Equals, and turns any exception or cast failure into false.
 */
using System;
using System.Xml.Serialization;

namespace JaldeLor.Model
{
    /// <summary>
    /// Used to transfer data between the Setting object and xml format or between the Setting object and UI components.
    /// </summary>
    [Serializable]
    public class SettingConversion
    {
        public byte[][] relatedLUT;

        public SettingDependentFields dependentFields;
        public SettingEEPField eepField;

        public SettingPreCast preCast;

        public SettingFunction function;

        public SettingFunction defaultFunction;

        public SettingPostCast postCast;


        /// <summary>
        /// Stores the given references as they are; the relatedLUT arrays are not copied, so later
        /// changes by the caller show through.
        /// </summary>
        public SettingConversion(byte[][] relatedLUT, SettingDependentFields dependentFields, SettingEEPField eepField, SettingPreCast preCast, SettingFunction function, SettingFunction defaultFunction, SettingPostCast postCast)
        {
            this.relatedLUT = relatedLUT;
            this.dependentFields = dependentFields;
            this.eepField = eepField;
            this.preCast = preCast;
            this.function = function;
            this.defaultFunction = defaultFunction;
            this.postCast = postCast;
        }


        public override bool Equals(object obj)
        {
            try
            {
                SettingConversion castObj = null;
                try
                {
                    // A non-SettingConversion argument makes the cast throw, which is caught and
                    // reported as not equal; a null argument casts to null and is caught by the
                    // next check.
                    castObj = (SettingConversion)obj;
                }
                catch
                {
                    return false;
                }
                if (castObj == null)
                {
                    return false;
                }

                if (Settings.xorNulls(this, castObj))
                {
                    return false;
                }
                if (Settings.andNulls(this, castObj))
                {
                    return true;
                }

                if (!Settings.compareByteArrayOfArrays(this.relatedLUT, castObj.relatedLUT))
                {
                    return false;
                }
                // The static object.Equals treats two nulls as equal and one null as unequal
                // before calling the field's own Equals.
                if (!object.Equals(this.eepField, castObj.eepField))
                {
                    return false;
                }
                if (!object.Equals(this.function, castObj.function))
                {
                    return false;
                }
                if (!object.Equals(this.postCast, castObj.postCast))
                {
                    return false;
                }
                if (!object.Equals(this.preCast, castObj.preCast))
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
        /// <summary>
        /// Returns the object's base hash, which is not derived from the fields that Equals
        /// compares.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
