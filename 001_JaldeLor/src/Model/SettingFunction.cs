/*
 * Holds one function entry as a code byte and four parameter bytes, marked serializable, with
 * value equality over all five bytes.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingFunction
    {
        public byte byteCode;
        public byte parByte0;
        public byte parByte1;
        public byte parByte2;
        public byte parByte3;

        /// <summary>
        /// Anything that is not a SettingFunction, including null, compares unequal; two instances
        /// are equal only when all five bytes match.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                SettingFunction settingFunction_obj;

                // A failed cast throws InvalidCastException, caught here to return false.
                try
                {
                    settingFunction_obj = (SettingFunction)obj;
                }
                catch
                {
                    return false;
                }

                if (settingFunction_obj == null)
                {
                    return false;
                }

                if (Settings.xorNulls(this, settingFunction_obj))
                {
                    return false;
                }

                if (Settings.andNulls(this, settingFunction_obj))
                {
                    return true;
                }

                // Bytes are compared in declaration order, and the first difference returns false.
                if (!this.byteCode.Equals(settingFunction_obj.byteCode))
                {
                    return false;
                }
                if (!this.parByte0.Equals(settingFunction_obj.parByte0))
                {
                    return false;
                }
                if (!this.parByte1.Equals(settingFunction_obj.parByte1))
                {
                    return false;
                }
                if (!this.parByte2.Equals(settingFunction_obj.parByte2))
                {
                    return false;
                }
                if (!this.parByte3.Equals(settingFunction_obj.parByte3))
                {
                    return false;
                }

                return true;
            }
            catch
            {
                // Any exception during the comparison also gives false.
                return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
