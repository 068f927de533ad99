using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeLor.Model {
    /// <summary>
    /// Adds per-language name and description; get_name and get_description return only the text
    /// for Constants.lang.
    /// </summary>
    public class ComObjectProps_v2 : ComObjectProps {
        private MultiLanguageText name_MLT;
        private MultiLanguageText description_MLT;

        // Constructor with communication object passed.
        public ComObjectProps_v2 (EIBA.Interop.EtecDOM.IDeviceCommunicationObject co) : base (co) {
            // Added under the current language without the 50-character cut that set_name applies.
            this.name_MLT.add_translationText(co.Name, Constants.lang);
            this.description_MLT.add_translationText(co.Description, Constants.lang);
        }
        // Constructor with values passed.
        public ComObjectProps_v2(
                                    SettingDevice_v2 dev,
                                    SettingChannel_v2 ch,
                                    SettingComObj_v2 co) : base (dev, ch, co) {
               string aux_str;
               string index_with_0_str = (dev.index+1).ToString();      // ex.: "1"
               if (index_with_0_str.Length == 1) index_with_0_str = "0" + index_with_0_str;     // ex.: "01"

               // Start to build the Name
               aux_str = "N" + index_with_0_str + " ";
               if (ch.directionKNXtoENO) aux_str = aux_str + "Out_ ";
               else aux_str = aux_str + "In_ ";

               SortedList<string, string> translations = co.get_name_MLT().get_allTranslations();
               foreach (string key in translations.Keys) {
                   string translation = translations[key];
                   set_name(aux_str + translation, key);           // This method will add the Name to the MLT
               }

               // Replaces the description the base constructor set through set_description.
               description_MLT = co.get_description_MLT();
        }

        // Getters
        public MultiLanguageText get_name_MLT() {
            return name_MLT;
        }
        public MultiLanguageText get_description_MLT() {
            return description_MLT;
        }

        public override string get_name() {     // Return only current language
            return name_MLT.get_translationText(Constants.lang);
        }

        // Setters
        public override void set_name(string name, string lang) {
            string auxStr = "";
            if (!object.ReferenceEquals(name,null) && name.Length > 0) {
                int order = Math.Min (50,name.Length);
                auxStr = name.Substring(0,order);
            }
            if (this.name_MLT == null) this.name_MLT = new MultiLanguageText();
            this.name_MLT.add_translationText (auxStr, lang);
        }

        public override string get_description() {         // Return only current language
            return description_MLT.get_translationText(Constants.lang);
        }
        /// <summary>
        /// Always writes under Constants.lang, cut to 30 characters.
        /// </summary>
        public override void set_description(string description) {
            string auxStr = "";
            if (!object.ReferenceEquals(description,null) && description.Length > 0) {
                int order = Math.Min (30,description.Length);
                auxStr = description.Substring(0,order);
            }
            if (this.description_MLT == null) this.description_MLT = new MultiLanguageText();
            this.description_MLT.add_translationText (auxStr, Constants.lang);
        }
    }
}
