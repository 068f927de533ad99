/*
 * Groups two validity fields and one scaling field into one object marked serializable; the
 * constructor sets them, and they stay public fields.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingDependentFields
    {
        public SettingValidityField validity0;
        public SettingValidityField validity1;
        public SettingScalingField scaling0;


        public SettingDependentFields(SettingValidityField validity0, SettingValidityField validity1, SettingScalingField scaling0)
        {
            this.validity0 = validity0;
            this.validity1 = validity1;
            this.scaling0 = scaling0;
        }
    }
}
