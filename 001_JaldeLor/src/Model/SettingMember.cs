/*
 * Pairs a SettingComObj with the SettingSubSubGroup that holds it; only the com object is exposed
 * through a property.
 */
using System;

namespace JaldeLor.Model
{
    [System.Serializable]
    public class SettingMember
    {
        private SettingSubSubGroup parent;
        private SettingComObj co;

        public SettingMember(SettingComObj co, SettingSubSubGroup parent)
        {
            this.parent = parent;
            this.co = co;
        }

        public SettingComObj ComObj
        {
            get { return co; }
        }
    }
}
