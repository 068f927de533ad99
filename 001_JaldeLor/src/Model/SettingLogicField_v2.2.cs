/*
 * Extends SettingLogicField so its name and the two weak-value names carry one text per language.
 * The base class receives plain strings taken in Constants.lang at construction. The per-language
 * getters and setters work only on the MultiLanguageText objects, so later set calls do not change
 * those base strings. convertFromSettingLogicField turns a plain field into this form.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingLogicField_v2 : SettingLogicField
    {
        public MultiLanguageText name_MLT;   
        public MultiLanguageText weakValName_whenORed_MLT;
        public MultiLanguageText weakValName_whenANDed_MLT;

        /// <summary>
        /// The three texts are resolved before the body runs, so a null MultiLanguageText throws
        /// here. The objects are stored by reference, not copied.
        /// </summary>
        public SettingLogicField_v2(bool active, byte offset, MultiLanguageText name_MLT, MultiLanguageText weakValName_whenORed_MLT, MultiLanguageText weakValName_whenANDed_MLT)
            : base(active, offset, name_MLT.get_translationText(Constants.lang), 
                                   weakValName_whenORed_MLT.get_translationText(Constants.lang), 
                                   weakValName_whenANDed_MLT.get_translationText(Constants.lang))
        {
            this.name_MLT = name_MLT;
            this.weakValName_whenORed_MLT = weakValName_whenORed_MLT;
            this.weakValName_whenANDed_MLT = weakValName_whenANDed_MLT;
        }

        /// <summary>
        /// The plain strings are stored under the default key only, so every language lookup falls
        /// back to them; a null or empty string leaves that default empty. used and ored are copied
        /// after construction because the constructor does not take them.
        /// </summary>
        public static SettingLogicField_v2 convertFromSettingLogicField(SettingLogicField logicField)
        {
            MultiLanguageText name_MLT = new MultiLanguageText();
            MultiLanguageText weakValName_whenORed_MLT = new MultiLanguageText();
            MultiLanguageText weakValName_whenANDed_MLT = new MultiLanguageText();

            name_MLT.add_translationText(logicField.name, "default");
            weakValName_whenORed_MLT.add_translationText(logicField.weakValName_whenORed, "default");
            weakValName_whenANDed_MLT.add_translationText(logicField.weakValName_whenANDed, "default");

            SettingLogicField_v2 settingLogicField_v2 = new SettingLogicField_v2(logicField.active,logicField.offset,name_MLT,weakValName_whenORed_MLT,weakValName_whenANDed_MLT);
            settingLogicField_v2.used = logicField.used;
            settingLogicField_v2.ored = logicField.ored;
            return settingLogicField_v2;

        }


        #region nameMLT methods
        public String get_name(String lang)
        {
            return name_MLT.get_translationText(lang);
        }

        public void set_name(String text, String lang)
        {
            name_MLT.add_translationText(text, lang);
        }

        /// <summary>
        /// Returns the live object, so changes made through it show up in get_name.
        /// </summary>
        public MultiLanguageText get_name_MLT()
        {
            return this.name_MLT;
        }
        #endregion nameMLT methods


        #region whenORed
        public string get_weakValName_whenORed(String lang)
        {
            return weakValName_whenORed_MLT.get_translationText(lang);
        }

        public void set_weakValName_whenORed(string text, String lang)
        {
            weakValName_whenORed_MLT.add_translationText(text, lang);
        }

        public MultiLanguageText get_weakValName_whenORed_MLT()
        {
            return this.weakValName_whenORed_MLT;
        }
        #endregion whenORed

        #region whenANDed

        public string get_weakValName_whenANDed(String lang)
        {
            return weakValName_whenANDed_MLT.get_translationText(lang);
        }

        public void set_weakValName_whenANDed(string text, String lang)
        {
            weakValName_whenANDed_MLT.add_translationText(text, lang);
        }

        public MultiLanguageText get_weakValName_whenANDed_MLT()
        {
            return this.weakValName_whenANDed_MLT;
        }

        #endregion whenANDed
    }
}
