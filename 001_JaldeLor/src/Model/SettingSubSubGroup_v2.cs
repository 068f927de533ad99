/*
 * A sub-sub-group of communication-object settings with a multi-language name. Selecting it
 * enables its own members and then disables the members of every sub-sub-group, sub-group and
 * group listed in its three disablement collections. Finally it refreshes the dialog's device tree
 * and controls panel.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingSubSubGroup_v2 : SettingSubSubGroup
    {
        private MultiLanguageText name_MLT;
        /// <summary>
        /// The base name is fixed from Constants.lang at construction. set_name later changes only
        /// name_MLT, while get_name and ToString read from it at call time.
        /// </summary>
        public SettingSubSubGroup_v2(MultiLanguageText name_MLT, int number, SettingSubGroup_v2 parent)
            : base(name_MLT.get_translationText(Constants.lang), number, parent)
        {
            this.name_MLT = name_MLT;
        }
        public string get_name(string lang)
        {
            return name_MLT.get_translationText(lang);
        }
        public void set_name(string text, string lang)
        {
            this.name_MLT.add_translationText(text, lang);
        }
        public void select(configuration dialog)
        {
            // Enabling comes first, so a member that also belongs to a group disabled below ends
            // up disabled.
            this.enableMembers(dialog);
            foreach (SettingSubSubGroup_v2 subsubGr in this.CausesSubSubGroupDisablements.Values)
            {
                subsubGr.disableMembers(dialog);
            }
            foreach (SettingSubGroup_v2 subGr in this.CausesSubGroupDisablements.Values)
            {
                subGr.disableAllMembers(dialog);
            }
            foreach (SettingGroup_v2 gr in this.CausesGroupDisablements.Values)
            {
                gr.disableAllMembers(dialog);
            }
            dialog.update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(dialog.treeView1), true);
        }
        public void disableMembers(configuration dialog)
        {
            foreach (SettingMember member in this.Members.Values)
            {
                member.ComObj.disable(dialog);
            }
        }
        public void enableMembers(configuration dialog)
        {
            foreach (SettingMember member in this.Members.Values)
            {
                member.ComObj.enable(dialog);
            }
        }
        public override string ToString()
        {
            return (name_MLT.get_translationText(Constants.lang));
        }
    }
}
