/*
 * A setting field that pairs an index, offset and size with a target byte, and gives the base
 * class an empty name.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingValidityField : SettingEEPField
    {
        public Byte targetValue;

        public SettingValidityField(Byte index, Byte offset, Byte size, Byte targetValue)
            : base(index, offset, size, "")
        {
            // Sets again the three fields already passed to the base constructor.
            this.index = index;
            this.offset = offset;
            this.size = size;
            this.targetValue = targetValue;
        }
    }
}
