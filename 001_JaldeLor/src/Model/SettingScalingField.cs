using System;

namespace JaldeLor.Model
{
    /// <summary>
    /// A field that also carries the scales it may take. Its name is always empty.
    /// </summary>
    [Serializable]
    public class SettingScalingField : SettingEEPField
    {
        
        /// <summary>
        /// list of all possible scales for the new field
        /// </summary>
        public byte[] scales;

        /// <summary>
        /// SettingScalingField constructor
        /// </summary>
        /// <param name="index">index of the configuration table (configtable0...configtable3)</param>
        /// <param name="offset">offset of the field to modify in the configuration table</param>
        /// <param name="size">size of the field to modify in the configuration table</param>
        /// <param name="scales">list of all possible scales for the new field</param>
        public SettingScalingField(byte index, byte offset, byte size, byte[] scales)
            : base(index, offset, size, "") {
            // The scales array is stored as given, not copied.
            this.index = index;
            this.offset = offset;
            this.size = size;
            this.scales = scales;
        }



    }
}
