using System;

namespace JaldeLor.Model
{
    /// <summary>
    /// Describes one configuration table entry by offset only, without the index and size that
    /// SettingEEPField carries.
    /// </summary>
    [Serializable]
    public class SettingLogicField
    {
        
        public bool active;

        public bool used;

        public bool ored;

        /// <summary>
        /// offset of the field to modify in the configuration table
        /// </summary>
        public byte offset;

        /// <summary>
        /// label of the setting
        /// </summary>
        public string name;

        public string weakValName_whenORed;

        public string weakValName_whenANDed;

        //---------------------------------------------------------------------
        /// <summary>
        /// SettingLogicField constructor
        /// </summary>
        /// <param name="offset">offset of the field to modify in the configuration table</param>
        /// <param name="name">label of the setting</param>
        public SettingLogicField(bool active, byte offset, string name, string weakValName_whenORed, string weakValName_whenANDed)
        {
            // Only active comes from the caller. used and ored always start false.
            this.active = active;
            this.used = false;
            this.ored = false;
            this.offset = offset;
            this.name = name;
            this.weakValName_whenORed = weakValName_whenORed;
            this.weakValName_whenANDed = weakValName_whenANDed;
        }
    }
}
