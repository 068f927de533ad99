/*
 * Extends SettingLogicField with multi-language texts for the name and for the weak-value names
 * used when ORed or ANDed. The constructor gives the base class each text translated for
 * Constants.lang at that moment. The get_ and set_ methods then work only on the multi-language
 * objects, with an explicit language. convertFromSettingLogicField upgrades a plain
 * SettingLogicField by putting its three strings under the "default" key and copying active,
 * offset, used and ored.
 */
using System;

using JaldeLor.Model;


namespace JaldeLor.Model
{
    [Serializable]
    public class SettingLogicField_v2 : SettingLogicField
    {
        //configuration data
        public MultiLanguageText name_MLT;
        public MultiLanguageText weakValName_whenORed_MLT;
        public MultiLanguageText weakValName_whenANDed_MLT;

        //constructor
        public SettingLogicField_v2(
            bool active,  byte offset
          , MultiLanguageText name_MLT
          , MultiLanguageText weakValName_whenORed_MLT
          , MultiLanguageText weakValName_whenANDed_MLT)
            : base(active, offset
                   , name_MLT.get_translationText(Constants.lang)
                   , weakValName_whenORed_MLT.get_translationText(Constants.lang)
                   , weakValName_whenANDed_MLT.get_translationText(Constants.lang))
        {
            //--------------------
            // multi language text
            //--------------------
            this.name_MLT = name_MLT;
            this.weakValName_whenORed_MLT = weakValName_whenORed_MLT;
            this.weakValName_whenANDed_MLT = weakValName_whenANDed_MLT;
        }


        /// <summary>
        /// The three old strings are stored under the "default" language key. The new object's base
        /// texts come from looking those objects up for Constants.lang.
        /// </summary>
        public static SettingLogicField_v2 convertFromSettingLogicField(SettingLogicField logicField)
        {
            //create multi language text
            MultiLanguageText name_MLT = new MultiLanguageText();
            MultiLanguageText weakValName_whenORed_MLT = new MultiLanguageText();
            MultiLanguageText weakValName_whenANDed_MLT = new MultiLanguageText();
            //add existing texts, assigning to expected language key "default"
            name_MLT.add_translationText(logicField.name, "default");
            weakValName_whenORed_MLT.add_translationText(logicField.weakValName_whenORed, "default");
            weakValName_whenANDed_MLT.add_translationText(logicField.weakValName_whenANDed, "default");
            //create logic field
            SettingLogicField_v2 SLField = new SettingLogicField_v2(logicField.active, logicField.offset,
                name_MLT, weakValName_whenORed_MLT, weakValName_whenANDed_MLT);
            // used and ored are not constructor parameters, so they are copied after construction.
            SLField.used = logicField.used;
            SLField.ored = logicField.ored;
            //return
            return SLField;
        }


        /// <summary>
        /// Reads from the multi-language object, not from the text given to the base class at
        /// construction.
        /// </summary>
        public string get_name(string lang)
        {
            return this.name_MLT.get_translationText(lang);
        }


        /// <summary>
        /// Adds or updates the text only in the multi-language object; the base-class name passed
        /// at construction is not changed.
        /// </summary>
        public void set_name(string text, string lang)
        {
            this.name_MLT.add_translationText(text, lang);
        }


        public MultiLanguageText get_name_MLT()
        {
            return this.name_MLT;
        }


        public string get_weakValName_whenORed(string lang)
        {
            return this.weakValName_whenORed_MLT.get_translationText(lang);
        }


        /// <summary>
        /// Works like set_name, but for the weak-value name used when ORed.
        /// </summary>
        public void set_weakValName_whenORed(string text, string lang)
        {
            this.weakValName_whenORed_MLT.add_translationText(text, lang);
        }


        public MultiLanguageText get_weakValName_whenORed_MLT()
        {
            return this.weakValName_whenORed_MLT;
        }


        public string get_weakValName_whenANDed(string lang)
        {
            return this.weakValName_whenANDed_MLT.get_translationText(lang);
        }


        /// <summary>
        /// Works like set_name, but for the weak-value name used when ANDed.
        /// </summary>
        public void set_weakValName_whenANDed(string text, string lang)
        {
            this.weakValName_whenANDed_MLT.add_translationText(text, lang);
        }


        public MultiLanguageText get_weakValName_whenANDed_MLT()
        {
            return this.weakValName_whenANDed_MLT;
        }
    }
}
