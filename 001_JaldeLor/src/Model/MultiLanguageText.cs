/*
 * Stores one text per language code and keeps a "default" entry as a fallback. Adding text updates
 * the default by a fixed rule: English always replaces it, and other languages fill it only while
 * it is empty. Lookups try the requested language, then the default, then return "".
 */
using System;
using System.Collections.Generic;

namespace JaldeLor.Model
{
    [Serializable]
    public class MultiLanguageText
    {
        public const string DefaultLang_str = "default";

        /// <summary>
        /// Keys are language codes. The list is sorted, so translations enumerate in key order.
        /// </summary>
        private SortedList<string, string> texts; //  <lang, text>
        public MultiLanguageText()
        {
            this.texts = new SortedList<string, string>();
            // Every new instance starts with an empty default entry.
            this.texts.Add(MultiLanguageText.DefaultLang_str, "");
        }
        /// <summary>
        /// Equal means the same set of language keys with the same texts, compared by exact string
        /// value. An object that is not a `MultiLanguageText` gives false.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            try
            {
                MultiLanguageText other;
                try
                { other = (MultiLanguageText)obj; }
                catch { return false; }
                if (this.texts == null && other.texts != null ||
                    (this.texts != null && other.texts == null))
                { return false; }
                else if (this.texts == null && other.texts == null)
                { return true; }
                else
                {
                    if (this.texts.Count != other.texts.Count)
                    { return false; }
                    foreach (KeyValuePair<string, string> pair in this.texts)
                    {
                        string otherText;
                        if (!other.texts.TryGetValue(pair.Key, out otherText) || !String.Equals(pair.Value, otherText))
                        { return false; }
                    }
                }
                return true;
            }
            catch { return false; }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #region METHODS
        #region GETTERS
        /// <summary>
        /// Returns a new list, so callers can change it without touching the stored texts.
        /// </summary>
        public SortedList<String, String> get_allTranslations()
        {
            SortedList<String, String> clone = new SortedList<string, string>();
            foreach (String key in this.texts.Keys)
            {
                String val = this.texts[key];
                clone.Add(key, val);
            }
            return clone;
        }
        #endregion
        #region ADDS
        /// <summary>
        /// Null or empty text is ignored, so a translation can't be cleared this way. An existing
        /// entry for the language is overwritten.
        /// </summary>
        public void add_translationText(String translationText, String lang)
        {
            if (translationText == null || translationText.Equals(""))
            { return; }
            int index = this.texts.IndexOfKey(lang);
            if (index == -1)
            { this.texts.Add(lang, translationText); }
            else
            { this.texts[lang] = translationText; }
            int indexDefalt = this.texts.IndexOfKey(MultiLanguageText.DefaultLang_str);
            // Example: add "Hola" for "es" and the default becomes "Hola". Add "Hello" for "en"
            // and the default becomes "Hello". Then add "Bonjour" for "fr" and the default stays
            // "Hello".
            if (lang.Equals("en"))
            {
                if (indexDefalt == -1)
                { this.texts.Add(MultiLanguageText.DefaultLang_str, translationText); }
                else
                { this.texts[MultiLanguageText.DefaultLang_str] = translationText; }
            }
            else
            {
                String currDefaultTransText = "";
                if (indexDefalt != -1)
                {
                    currDefaultTransText = this.texts[MultiLanguageText.DefaultLang_str];
                }
                // A default that is missing or empty is filled by the first non-English text
                // added.
                if ((currDefaultTransText == null || currDefaultTransText.Equals("")))
                {
                    this.texts[MultiLanguageText.DefaultLang_str] = translationText;
                }
            }
        }
        /// <summary>
        /// Returns the text for `lang` if present, else the default text, else "".
        /// </summary>
        public string get_translationText(String lang)
        {
            String retrieved_text;
            int index;
            retrieved_text = "";
            index = this.texts.IndexOfKey(lang);
            if (index != -1)
            {
                retrieved_text = this.texts[lang];
            }
            else
            {
                int indexDefault = this.texts.IndexOfKey(MultiLanguageText.DefaultLang_str);
                if (indexDefault != -1)
                { retrieved_text = this.texts[MultiLanguageText.DefaultLang_str]; }
            }
            return retrieved_text;
        }
        #endregion
        #region EXISTS
        /// <summary>
        /// Compares the text against every stored value, the default included.
        /// </summary>
        public Boolean isTextOfAnyTranslation(String text)
        {
            Boolean found = false;
            foreach (String currText in this.texts.Values)
            {
                if (currText.Equals(text))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }
        #endregion
        #endregion
    }
}
