/*
 * Extends an EEP setting field with a multi-language name: the base name is taken once at
 * construction from the translation for Constants.lang, and later lookups and edits go through the
 * stored MultiLanguageText.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingEEPField_v2 : SettingEEPField
    {
        MultiLanguageText name_MLT;

        public SettingEEPField_v2(Byte index, Byte offset, Byte size, MultiLanguageText name_MLT)
            : base(index, offset, size, name_MLT.get_translationText(Constants.lang))
        {
            this.name_MLT = name_MLT;
        }

        /// <summary>
        /// Keeps the old field's index, offset and size, and stores its name as the only
        /// translation, under the key "default".
        /// </summary>
        public static SettingEEPField_v2 convertFromSettingEEPField(SettingEEPField field)
        {
            // create multi language text with only 'default' translation
            MultiLanguageText MLT = new MultiLanguageText();
            MLT.add_translationText(field.name, "default");

            SettingEEPField_v2 settingEEPField_v2 = new SettingEEPField_v2(field.index, field.offset, field.size, MLT);
            return settingEEPField_v2;
        }


        public String get_name(string lang)
        {
            return name_MLT.get_translationText(lang);
        }

        /// <summary>
        /// Updates only the multilingual text; the base name set at construction is not changed.
        /// </summary>
        public void set_name(string text, string lang)
        {
            name_MLT.add_translationText(text, lang);
        }

        public MultiLanguageText get_name_MLT()
        {
            return name_MLT;
        }

    }
}
