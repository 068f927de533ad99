using System;

namespace JaldeLor.Model
{
    /// <summary>
    /// Identifies a field by configuration table index, offset and size.
    /// </summary>
    [Serializable]
    public class SettingEEPField
    {
        //---------------------------------------------------------------------
        /// <summary>
        /// index of the configuration table (configtable0...configtable3)
        /// </summary>
        public byte index;

        /// <summary>
        /// offset of the field to modify in the configuration table
        /// </summary>
        public byte offset;

        /// <summary>
        /// size of the field to modify in the configuration table
        /// </summary>
        public byte size;

        /// <summary>
        /// label of the setting
        /// </summary>
        public string name;

        //---------------------------------------------------------------------
        /// <summary>
        /// EepField constructor
        /// </summary>
        /// <param name="index">index of the configuration table (configtable0...configtable3)</param>
        /// <param name="offset">offset of the field to modify in the configuration table</param>
        /// <param name="size">size of the field to modify in the configuration table</param>
        /// <param name="name">label of the setting</param>
        public SettingEEPField(byte index, byte offset, byte size, string name)
        {
            this.index = index;
            this.offset = offset;
            this.size = size;
            this.name = name;
        }

        /// <summary>
        /// Two fields are equal when index, offset and size match, and the name is ignored. A null
        /// argument, an argument of another type or any exception gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                SettingEEPField otherObj;
                try
                {
                    otherObj = (SettingEEPField)obj;
                }
                catch
                {
                    return false;
                }
                if (otherObj == null)
                {
                    return false;
                }
                if (Settings.xorNulls(this, otherObj))
                {
                    return false;
                }
                else if (Settings.andNulls(this, otherObj))
                {
                    return true;
                }
                if (!this.index.Equals(otherObj.index)) { return false; }
                if (!this.offset.Equals(otherObj.offset)) { return false; }
                if (!this.size.Equals(otherObj.size)) { return false; }
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The hash comes from object identity, not from the fields compared in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
