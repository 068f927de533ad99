/*
 * A setting field positioned by index, offset and size that also carries a target byte; its base
 * receives an empty string.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingValidityField : SettingEEPField
    {
        public byte targetValue;

        public SettingValidityField(byte index, byte offset, byte size,
            byte targetValue) : base(index, offset, size, "")
        {
            this.index = index;
            this.offset = offset;
            this.size = size;
            this.targetValue = targetValue;
        }
    }
}
