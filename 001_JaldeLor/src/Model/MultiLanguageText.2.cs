/*
 * Keeps one text per language code in a sorted list, plus a "default" entry used when a language
 * is missing. Adding text updates the default as well: English always overwrites it, and other
 * languages fill it only while it is empty. Lookups try the requested language, then the default,
 * then return an empty string.
 */
using System;
using System.Collections.Generic;

namespace JaldeLor.Model
{
    [Serializable]
    public class MultiLanguageText
    {
        public const string DefaultLang_str = "default"; 

        private System.Collections.Generic.SortedList<string, string> texts;

        public MultiLanguageText()
        {
            texts = new SortedList<string, string>();
            texts.Add(DefaultLang_str, "");
        }

        /// <summary>
        /// A null argument casts fine but then throws on other.texts, and an argument of a
        /// different type throws on the cast; both cases end as false. Entries are compared by key
        /// and by ordinal value.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                MultiLanguageText other;
                try
                {
                    other = (MultiLanguageText)obj;
                }
                catch
                {
                    return false;
                }

                if (this.texts == null && other.texts != null ||
                    this.texts != null && other.texts == null)
                {
                    return false;
                }
                else if (this.texts == null && other.texts == null)
                {
                    return true;
                }

                // SortedList has no value equality, so the entries are compared one by one.
                if (this.texts.Count != other.texts.Count)
                    return false;
                foreach (KeyValuePair<string, string> pair in this.texts)
                {
                    string otherValue;
                    if (!other.texts.TryGetValue(pair.Key, out otherValue) || !string.Equals(pair.Value, otherValue))
                        return false;
                }

                return true;

            }
            catch
            {
	            return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a new list with the same entries, so adding to or removing from the result
        /// leaves this object unchanged.
        /// </summary>
        public SortedList<string, string> get_allTranslations()
        {
            SortedList<string, string> returnList = new SortedList<string, string>();
            string value;
            foreach (string key in texts.Keys)
            {
                value = texts[key];
                returnList.Add(key,value);
            }
            
            return returnList;
        }

        public void add_translationText( string translationText, string lang)
        {
            // Null or empty text is ignored, so an entry can never be cleared through this method.
            if (translationText==null || translationText.Equals("")) return;

            int index;

            // the lang is found?
            index = texts.IndexOfKey(lang);
            if (index == -1)
                texts.Add(lang, translationText);
            else
                texts[lang] = translationText;

            // keep the default language
            index = texts.IndexOfKey(DefaultLang_str);
            // Example on a new object: Hola for es sets es and fills the empty default with Hola.
            // Hello for en then overwrites the default with Hello. Bonjour for fr leaves the
            // default as Hello.
            if (lang.Equals("en"))
            {
                if (index == -1)
                    texts.Add(DefaultLang_str, translationText);
                else
                    texts[DefaultLang_str] = translationText;
            }
            else
            {
                string defaultText = "";
                if (index != -1)
                    defaultText = texts[DefaultLang_str];
                if (defaultText == null || defaultText.Equals(""))
                {
                    // The list indexer adds the default key when it is absent, so this also
                    // recreates a missing default.
                    texts[DefaultLang_str] = translationText;
                }
            }

        }

        public string get_translationText(string lang)
        {
            int index;
            string res = "";

            index = texts.IndexOfKey(lang);
            if (index != -1)
                res = texts[lang];
            else
            {
                index = texts.IndexOfKey(DefaultLang_str);
                if (index != -1)
                    res = texts[DefaultLang_str];
            }

            return res;
        }

        /// <summary>
        /// Matches the values of every language, including the default, with an exact
        /// case-sensitive comparison.
        /// </summary>
        public bool isTextOfAnyTranslation(string text)
        {
            bool founded = false;
            foreach (string key in texts.Values)
            {
                if (key.Equals(text))
                {
                    founded = true;
                    break;
                }
            }

            return founded;
        }

    }
}
