/*
 * Extends the com object properties so the name and description are kept per language in
 * `MultiLanguageText` objects instead of plain strings. The overridden setters and getters
 * redirect all text access to those objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldeLor.Model;
using EIBA.Interop.EtecDOM;

namespace JaldeLor.Model
{
    public class ComObjectProps_v2 : ComObjectProps
    {
        /// <summary>
        /// The base constructor's calls to `set_name` and `set_description` already run the
        /// overrides below, which create both text objects. `set_name` stores the name under the
        /// default key. This body then also stores the raw texts under `Constants.lang`.
        /// </summary>
        public ComObjectProps_v2(IDeviceCommunicationObject co)
            : base(co)
        {
            this.name_MLT.add_translationText(co.Name, Constants.lang);
            this.description_MLT.add_translationText(co.Description, Constants.lang);
        }
        /// <summary>
        /// The base constructor stores the prefixed name under the default key. The loop then adds
        /// the same prefix to every translation of the source name, so each language gets "N01 In_
        /// text" style names.
        /// </summary>
        public ComObjectProps_v2(SettingDevice_v2 dev, SettingChannel_v2 ch, SettingComObj_v2 co)
            : base(dev, ch, co)
        {
            String idStr, fullIdStr;
            idStr = (dev.index + 1).ToString();
            if (idStr.Length == 1)
            { idStr = "0" + idStr; }
            fullIdStr = "N" + idStr + " ";
            if (ch.directionKNXtoENO)
            { fullIdStr += "Out_ "; }
            else
            { fullIdStr += "In_ "; }
            SortedList<String, String> translations = co.get_name_MLT().get_allTranslations();
            foreach (String key in translations.Keys)
            {
                String text = translations[key];
                this.set_name(fullIdStr + text, key);
            }
            this.description_MLT = co.get_description_MLT();
        }
        private MultiLanguageText name_MLT;
        public MultiLanguageText get_name_MLT() { return this.name_MLT; }
        private MultiLanguageText description_MLT;
        public MultiLanguageText get_description_MLT() { return this.description_MLT; }
        public override String get_name() { return this.name_MLT.get_translationText(Constants.lang); }
        /// <summary>
        /// Truncates to 50 characters like the base, but stores the result under `lang`. Null or
        /// empty names become "", which `add_translationText` ignores.
        /// </summary>
        public override void set_name(String name, String lang)
        {
            String n;
            if (name != null && name.Length > 0)
            {
                int length = Math.Min(50, name.Length);
                n = name.Substring(0, length);
            }
            else
            { n = ""; }
            if (this.name_MLT == null)
            { this.name_MLT = new MultiLanguageText(); }
            this.name_MLT.add_translationText(n, lang);
        }
        /// <summary>
        /// Falls back to the default text when no text exists for `Constants.lang`.
        /// </summary>
        public override String get_description() { return this.description_MLT.get_translationText(Constants.lang); }
        /// <summary>
        /// Always stores the text under `Constants.lang`. Null or empty descriptions add nothing.
        /// </summary>
        public override void set_description(String description)
        {
            String n;
            if (description != null && description.Length > 0)
            {
                int length = Math.Min(30, description.Length);
                n = description.Substring(0, length);
            }
            else
            { n = ""; }
            if (this.description_MLT == null)
            { this.description_MLT = new MultiLanguageText(); }
            this.description_MLT.add_translationText(n, Constants.lang);
        }
    }
}
