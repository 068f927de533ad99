using System;
using System.Windows.Forms;

namespace JaldeLor.Model
{
    /// <summary>
    /// This class is a custom representation for groups objects.
    /// </summary>
    [Serializable()]
    public class SettingSubSubGroup_v2 : SettingSubSubGroup
    {
        //---------------------------------------------------------------------
        /// <summary>
        /// name of the object
        /// </summary>
        private MultiLanguageText name_MLT;

        //---------------------------------------------------------------------
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name_MLT">name of the object</param>
        /// <param name="number">number of the object</param>
        /// <param name="parent">link to parent group</param>
        public SettingSubSubGroup_v2(MultiLanguageText name_MLT, int number, SettingSubGroup_v2 parent)
            : base(name_MLT.get_translationText(Constants.lang), number, parent)
        {
            // The base Name is taken once, in the language current at construction, and does not
            // follow later set_name calls or language changes. get_name and ToString read the
            // translations each time. name_MLT must not be null, because the base call already
            // reads it.
            this.name_MLT = name_MLT;
        }

        public string get_name(string lang)
        {
            return name_MLT.get_translationText(lang);
        }

        public void set_name(string text, string lang)
        {
            name_MLT.add_translationText(text, lang);
        }

        #region methods
        //---------------------------------------------------------------------
        public void select(configuration dialog)
        {
            //enable all members
            this.enableMembers(dialog);

            //disable all the sub sub groups which must be disabled
            foreach (SettingSubSubGroup_v2 subSubGroup in this.CausesSubSubGroupDisablements.Values)
            {
                // The cause lists must hold _v2 objects, because each foreach casts its entries
                // and throws InvalidCastException otherwise. Disabling runs after this group's own
                // members are enabled, so a member reached through both ends up disabled.
                subSubGroup.disableMembers(dialog);
            }

            //disable all the sub groups which must be disabled
            foreach (SettingSubGroup_v2 subGroup in this.CausesSubGroupDisablements.Values)
            {
                subGroup.disableAllMembers(dialog);
            }

            //disable all the groups which must be disabled
            foreach (SettingGroup_v2 group in this.CausesGroupDisablements.Values)
            {
                group.disableAllMembers(dialog);
            }

            // Tree and controls panel are refreshed once, after all enables and disables.
            dialog.update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(dialog.treeView1), true);
        }

        //---------------------------------------------------------------------
        public void disableMembers(configuration dialog)
        {
            foreach (SettingMember member in this.Members.Values)
            {
                member.ComObj.disable(dialog);
            }
        }

        //---------------------------------------------------------------------
        public void enableMembers(configuration dialog)
        {
            foreach (SettingMember member in this.Members.Values)
            {
                member.ComObj.enable(dialog);
            }
        }
        #endregion

        public override string ToString()
        {
            return name_MLT.get_translationText(Constants.lang);
        }
    }
}
