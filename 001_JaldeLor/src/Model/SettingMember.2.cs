/*
 * Links one communication object to the sub-sub-group holding it. Only the object is exposed; the
 * parent is stored but not read here.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using EtecDOM = EIBA.Interop.EtecDOM;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingMember
    {
        SettingSubSubGroup parent;
        SettingComObj co;

        public SettingMember(SettingComObj co, SettingSubSubGroup parent)
        {
            this.parent = parent;
            this.co = co;
        }

        public SettingComObj ComObj
        {
            get
            {
                return co;
            }
        }
    }
}
