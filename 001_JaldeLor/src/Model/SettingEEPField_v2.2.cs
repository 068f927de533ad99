using JaldeLor.Model;
using System;

namespace JaldeLor.Model
{
    /// <summary>
    /// V2 of the Setting EEP field objects. Handles multilanguage names.
    /// </summary>
    [Serializable]
    public class SettingEEPField_v2 : SettingEEPField
    {
        /// <summary>
        /// Multilanguage name for the field.
        /// </summary>
        private MultiLanguageText name_MLT;

        /// <summary>
        /// V2 constructor of the SettingEEPField object.
        /// Is called by the "convertFromSettingEEPField" function.
        /// </summary>
        /// <param name="index">Index of EEP field akin to index in the teach-in EEP byte array.</param>
        /// <param name="offset">Offset of where field begins in its byte.</param>
        /// <param name="size">Bit size of the field.</param>
        /// <param name="name_MLT">Object of multilanguage that defines the lang-based name of field.</param>
        public SettingEEPField_v2(byte index, byte offset, byte size, MultiLanguageText name_MLT):
            base(index, offset, size, name_MLT.get_translationText(Constants.lang))
        {
            // The base name is a plain string looked up in Constants.lang when constructed.
            // set_name later changes only name_MLT.
            this.name_MLT = name_MLT;
        }

        /// <summary>
        /// Converts a Setting EEP Field (v1) object to a Setting EEP Field (v2) object.
        /// </summary>
        /// <param name="field">Setting field (v1) to convert.</param>
        /// <returns>Setting field (v2) object equivalent.</returns>
        public static SettingEEPField_v2 convertFromSettingEEPField(SettingEEPField field)
        {
            MultiLanguageText name_MLT = new MultiLanguageText();
            // The v1 name is kept only under the "default" key. The base name the constructor
            // takes from Constants.lang is whatever that lookup yields for an object holding only
            // this entry.
            name_MLT.add_translationText(field.name, "default");

            // Index, offset and size carry over unchanged. A new MultiLanguageText is built, so
            // the v1 field itself is not modified.
            SettingEEPField_v2 res = new SettingEEPField_v2(field.index, field.offset, field.size, name_MLT);

            return res;
        }

        /// <summary>
        /// Provides the translation for the given language code.
        /// </summary>
        /// <param name="lang">Code of language (2 letters).</param>
        /// <returns>The translation of name. Null if language not set.</returns>
        public string get_name(string lang)
        {
            return name_MLT.get_translationText(lang);
        }

        /// <summary>
        /// Sets a translation text for the given language code.
        /// </summary>
        /// <param name="text">Name to set in the given language. Null value resets the language translation.</param>
        /// <param name="lang">Code of language (2 letters).</param>
        public void set_name(string text, string lang)
        {
            name_MLT.add_translationText(text, lang);
        }

        /// <summary>
        /// Provides the Multilanguage name object for this EEP Field object.
        /// </summary>
        /// <returns>The attribute "name_MLT" of this EEP Field setting object.</returns>
        public MultiLanguageText get_name_MLT()
        {
            return name_MLT;
        }


    }
}
