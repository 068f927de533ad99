/*
 * Parses the XmlRpc++ text form of a value with a small recursive-descent reader.
 * ObjectFromXmlRpcText starts a shared cursor at 0, and TryReadValue chooses an array, a quoted
 * string or a scalar from the next non-blank character. TryReadArray calls TryReadValue again for
 * each element. Every reader moves the same ref int pos past what it consumed, so the caller
 * resumes right after it. Any failure returns false up the chain, and the public method turns that
 * into null.
 */
namespace XmlRpcWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Converts .NET objects to/from XmlRPC values
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// Converts a value written in the XmlRpc++ text notation ({a,b,...} arrays, "..." strings,
        /// true/false, integers and doubles) into the managed types Utils.XmlRpcValueToObject gives:
        /// object[], string, bool, int and double. Empty or unreadable text gives null.
        /// </summary>
        public static object ObjectFromXmlRpcText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            int pos = 0;
            object result;
            if (!TryReadValue(text, ref pos, out result))
                return null;

            // Text after a complete value, such as the x in "{1} x", leaves pos short of Length,
            // so the whole input gives null.
            SkipWhiteSpace(text, ref pos);
            return pos == text.Length ? result : null;
        }

        private static bool TryReadValue(string text, ref int pos, out object value)
        {
            value = null;
            SkipWhiteSpace(text, ref pos);
            if (pos >= text.Length)
                return false;

            if (text[pos] == '{')
                return TryReadArray(text, ref pos, out value);

            if (text[pos] == '"')
            {
                // Strings have no escape handling: the first following quote ends them, so string
                // content can never contain a quote.
                int end = text.IndexOf('"', pos + 1);
                if (end < 0)
                    return false;
                value = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return true;
            }

            // A scalar runs up to the next separator of the enclosing array.
            int start = pos;
            // Stopping at '{' means that "{1 {2}}" yields the token "1", and TryReadArray then
            // rejects the '{' where it needs a comma.
            while (pos < text.Length && text[pos] != ',' && text[pos] != '}' && text[pos] != '{')
                pos++;
            string token = text.Substring(start, pos - start).Trim();

            if (token == "true" || token == "false")
            {
                value = token == "true";
                return true;
            }

            int intValue;
            // Integers are tried before doubles, so "3000000000" overflows int and falls through
            // to become the double 3E9. A leading '+' or '-' is accepted because the token is
            // already trimmed.
            if (int.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out intValue))
            {
                value = intValue;
                return true;
            }

            double doubleValue;
            // An empty token, like the gap in "{1,}", fails both parses and rejects the input.
            if (token.Length > 0 && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
            {
                value = doubleValue;
                return true;
            }

            return false;
        }

        private static bool TryReadArray(string text, ref int pos, out object value)
        {
            value = null;
            List<object> items = new List<object>();
            pos++; // '{'

            SkipWhiteSpace(text, ref pos);
            // Checked before the loop so that "{}" gives an empty array, while a trailing comma
            // still fails on its empty element.
            if (pos < text.Length && text[pos] == '}')
            {
                pos++;
                value = items.ToArray();
                return true;
            }

            while (true)
            {
                object item;
                if (!TryReadValue(text, ref pos, out item))
                    return false;
                items.Add(item);

                SkipWhiteSpace(text, ref pos);
                if (pos >= text.Length)
                    return false;
                if (text[pos] == '}')
                {
                    pos++;
                    value = items.ToArray();
                    return true;
                }
                // Anything other than ',' or '}' after an element rejects the array.
                if (text[pos] != ',')
                    return false;
                pos++;
            }
        }

        private static void SkipWhiteSpace(string text, ref int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }
    }
}
