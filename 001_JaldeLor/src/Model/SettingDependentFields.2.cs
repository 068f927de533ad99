/*
 * Serializable bundle of two validity fields and one scaling field; the constructor stores the
 * three references unchanged, so they stay shared with the caller and may be null.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingDependentFields
    {
        /// <summary>
        /// SettingDependentFields constructor
        /// </summary>
        public SettingDependentFields(SettingValidityField validity0, SettingValidityField validity1, SettingScalingField scaling0) {
            this.validity0 = validity0;
            this.validity1 = validity1;
            this.scaling0 = scaling0;
        }

        public SettingValidityField validity0;
        public SettingValidityField validity1;
        public SettingScalingField scaling0;
    }
}
