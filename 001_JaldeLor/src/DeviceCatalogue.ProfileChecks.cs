/*
 * Validates the profile-related parts of a device catalogue XML tree and classifies the EEP
 * implementations of devices. The check_ methods walk down the tree from rorg to func to type to
 * directions and roles. At each level they require certain child elements to occur exactly once
 * and validate their text with check_format. On the first problem they write a message to the
 * configuration dialog and return false. Each parent collects the numbers of children already
 * accepted in a SortedList keyed by position and passes that list to the next child's check, so
 * repeated numbers are rejected. The isRocker and isBidir helpers answer questions about a
 * device's profiles from their rorg and func values or from the directions a type defines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EIBA.Interop.EtecHawk;
using System.Xml;
using JaldeLor.Model;


namespace JaldeLor
{
    /// <summary>
    /// Class for the device catalogue.
    /// </summary>
    public partial class DeviceCatalogue
    {
        /// <summary>
        /// Requires exactly one year, month and day child and checks each with check_format (year
        /// with 1,4,4, month and day with 1,1,2). Checking stops at the first failure, so later
        /// elements are not reported. The three values are not checked together as a calendar date.
        /// </summary>
        public bool check_releaseDate(configuration dialog, string in_path, XmlElement releaseDate_xml)
        {
            string path = in_path;
            string tag, text;

            // check year
            tag = "year";
            // A null result is reported as the element not occurring exactly once, whether it is
            // missing or repeated.
            text = checkAndGet_onlyOneDirectChildWithTagName(ref releaseDate_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 1, 4, 4))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            // check month
            tag = "month";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref releaseDate_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 1, 1, 2))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            // check day
            tag = "day";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref releaseDate_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 1, 1, 2))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same mainNumber and subNumber checks as check_version and then limits both
        /// values to at most 0x0F. There is no subSubNumber or EEP_URL here.
        /// </summary>
        public bool check_minFWversion(configuration dialog, string in_path, XmlElement minFWversion_xml)
        {
            string path = in_path;
            string tag, text;

            // check main number
            tag = "mainNumber";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref minFWversion_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 2, 1, 1))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            // The limit is checked only after check_format has passed, because
            // convert_oneByteText_to_byte reads the two characters after a two-character prefix.
            // Example: "0x10" converts to 16, which is above 0x0F and rejected; "0x0F" passes.
            if (convert_oneByteText_to_byte(text) > 0x0F)
            {
                dialog.write_stdout_line("\"" + tag + "\" cannot be hihgher than \"0x0F\"!");
                return false;
            }

            // check sub number
            tag = "subNumber";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref minFWversion_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 2, 1, 1))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            if (convert_oneByteText_to_byte(text) > 0x0F)
            {
                dialog.write_stdout_line("\"" + tag + "\" cannot be hihgher than \"0x0F\"!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// version_xml is taken by ref only so it can be passed on to the ref-taking helpers. The
        /// three number parts use the same format as the firmware version but have no 0x0F limit.
        /// </summary>
        public bool check_version(configuration dialog, string in_path, ref XmlElement version_xml)
        {
            string path = in_path;
            string tag, text;
            XmlElement el;

            // check main number
            tag = "mainNumber";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref version_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 2, 1, 1))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            // check sub number
            tag = "subNumber";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref version_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 2, 1, 1))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            // check sub sub number
            tag = "subSubNumber";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref version_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 2, 1, 1))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            // check EEP URL
            tag = "EEP_URL";
            // The element lookup is used because only the presence of exactly one EEP_URL matters;
            // its content is not checked.
            el = checkAndGet_onlyOneDirectChildWithTagNameElement(ref version_xml, tag);
            if (el == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// A LUTs map with no LUT children is accepted and returns true, unlike check_profiles,
        /// which demands at least one rorg.
        /// </summary>
        public bool check_LUTs_map(configuration dialog, string in_path, XmlElement LUTs_map_xml)
        {
            string path = in_path;
            string tag = "LUT";
            SortedList childs = getDirectChildsWithTagName(LUTs_map_xml, tag);
            SortedList uniqueLUTnumbers = new SortedList();
            int pos = 0;
            foreach (XmlElement child in childs.Values)
            {
                // A copy is needed because a foreach iteration variable cannot be passed by ref to
                // checkAndGet_onlyOneDirectChildWithTagName.
                XmlElement childEl = child;
                if (!check_LUT(dialog, path + @"\" + tag, child, uniqueLUTnumbers))
                {
                    dialog.write_stdout_line("\"" + tag + "\" element is wrong!");
                    return false;
                }
                // The number is recorded only after check_LUT has accepted the child, so each LUT
                // is compared only with the LUTs before it. Keys from pos++ keep document order.
                // Numbers are stored and compared as exact strings.
                string number = checkAndGet_onlyOneDirectChildWithTagName(ref childEl, "number");
                uniqueLUTnumbers.Add(pos++, number);
            }
            return true;
        }

        /// <summary>
        /// Entry point for validating the profiles tree. It requires at least one rorg child and
        /// validates each rorg in turn through check_rorg, which descends into funcs and types.
        /// xDoc is passed down unchanged to the lower-level checks.
        /// </summary>
        public bool check_profiles(configuration dialog, string in_path, XmlElement profiles_xml, XmlDocument xDoc)
        {
            string path = in_path;
            string tag = "rorg";
            SortedList childs = getDirectChildsWithTagName(profiles_xml, tag);
            if (childs.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            SortedList uniqueRorgNumbers = new SortedList();
            int pos = 0;
            foreach (XmlElement child in childs.Values)
            {
                // The copy lets the element be passed by ref, which the foreach variable cannot
                // be.
                XmlElement childEl = child;
                if (!check_rorg(dialog, path + @"\" + tag, ref childEl, uniqueRorgNumbers, xDoc))
                {
                    dialog.write_stdout_line("\"" + tag + "\" element is wrong!");
                    return false;
                }
                // The rorg number is read again after validation and stored as text, so check_rorg
                // compares rorg numbers as strings.
                string number = checkAndGet_onlyOneDirectChildWithTagName(ref childEl, "number");
                uniqueRorgNumbers.Add(pos++, number);

            }
            return true;
        }

        /// <summary>
        /// Converts a one byte text to a byte.
        /// </summary>
        /// <param name="byteText">Text in format "0xNN", representing ones byte.</param>
        /// <returns>The byte.</returns>
        public byte convert_oneByteText_to_byte(string byteText)
        {
            // Example: "0x0F" gives "0F", which is handed to
            // configuration.getBytes_from_spaceString, and only the first element of the result is
            // returned. Text shorter than four characters makes Substring throw
            // ArgumentOutOfRangeException, so callers run check_format first.
            string numberValText = byteText.Substring(2, 2);
            byte[] number = configuration.getBytes_from_spaceString(numberValText);
            return (number[0]);
        }

        /// <summary>
        /// Converts a byte to an one byte text.
        /// </summary>
        /// <param name="inByte">The byte.</param>
        /// <returns>Text in format "0xNN", representing ones byte.</returns>
        public string convert_byte_to_oneByteText(configuration dialog, byte inByte)
        {
            // The byte is wrapped in an array because the dialog helper works on byte arrays. The
            // "0x" prefix gives the same shape that convert_oneByteText_to_byte reads back.
            byte[] inAsArray = { inByte };
            string number = "0x";
            number += (dialog.getSpaceString_from_dataBytes(inAsArray));
            return number;
        }

        /// <summary>
        /// Validates one LUT: a number that is unique among the earlier LUTs, an activeRows count
        /// of at most 8, and that many row elements named row0 upward. in_listOfLUTs holds the
        /// numbers that check_LUTs_map has already accepted.
        /// </summary>
        public bool check_LUT(configuration dialog, string in_path, XmlElement LUT_xml, SortedList in_listOfLUTs)
        {
            string path = in_path;
            // "[x]" marks the LUT in messages until its number has been read and validated; after
            // that the path is rebuilt with the real number in the brackets.
            path = path + @"[x]";
            string tag, text;

            // get Lut number
            tag = "number";
            string sLutNumber = checkAndGet_onlyOneDirectChildWithTagName(ref LUT_xml, tag);
            if (sLutNumber == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(sLutNumber, 1, 0, 4))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            // The duplicate test is on exact text, matching how check_LUTs_map stores the numbers.
            if (in_listOfLUTs.ContainsValue(sLutNumber))
            {
                dialog.write_stdout_line("\"number\" " + sLutNumber + " is already used by another \"LUT\"!");
                return false;
            }

            // check active rows
            path = in_path + @"[" + sLutNumber + @"]";
            tag = "activeRows";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref LUT_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 2, 4, 4))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            // Example: activeRows "0x03" converts to 3, so row0, row1 and row2 must each occur
            // exactly once; "0x09" converts to 9 and is rejected. Row elements at or beyond the
            // active count are not examined.
            int iActiveRows = get_activeRows(dialog, text);
            if (iActiveRows > 8)
            {
                dialog.write_stdout_line(tag + " number is too high! Maximum: " + 8);
                return false;
            }

            // check rows
            for (int rowCount = 0; rowCount < iActiveRows; rowCount++)
            {
                // Tag names are built from the loop index, so rows must be named row0, row1 and so
                // on without gaps.
                tag = "row" + rowCount;
                XmlElement row_el = checkAndGet_onlyOneDirectChildWithTagNameElement(ref LUT_xml, tag);
                if (row_el == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                    return false;
                }
                if (!check_LUT_row(dialog, path + @"\" + tag, row_el))
                {
                    dialog.write_stdout_line("\"" + tag + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }

            /// <summary>
            /// Returns the byte value of "0xNN" text as an int without validating it, so callers
            /// must have checked the format first, as check_LUT does.
            /// </summary>
            public int get_activeRows(configuration dialog, string activeRows_xml)
        {
            
                return convert_oneByteText_to_byte(activeRows_xml); // convert to decimal value
        }

        /// <summary>
        /// Each row must contain exactly one column0 and one column1, both in the same format as
        /// activeRows; any other children are not checked.
        /// </summary>
        public bool check_LUT_row(configuration dialog, string in_path, XmlElement row_xml)
        {
            string path = in_path;
            // get columns
            for (int colCount = 0; colCount < 2; colCount++)
            {
                string tag = "column" + colCount;
                string text = checkAndGet_onlyOneDirectChildWithTagName(ref row_xml, tag);
                if (text == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                    return false;
                }
                if (!check_format(text, 2, 4, 4))
                {
                    dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates one rorg: a number not used by an earlier rorg, a description that only has to
        /// be present, a dataSizeInBits in format 1,1,2, and at least one func. Each func is
        /// validated by check_func with its own uniqueness list, so func numbers only have to be
        /// unique within one rorg.
        /// </summary>
        public bool check_rorg(configuration dialog, string in_path, ref XmlElement rorg_xml, SortedList in_listOfRorgNumbers, XmlDocument xDoc)
        {
            string path = in_path;
            string tag, text;

            // check number
            tag = "number";
            string sRorgNumber = checkAndGet_onlyOneDirectChildWithTagName(ref rorg_xml, tag);
            if (sRorgNumber == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(sRorgNumber, 2, 4, 4))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            // Earlier rorg numbers are compared as exact strings, as stored by check_profiles.
            if (in_listOfRorgNumbers.ContainsValue(sRorgNumber))
            {
                dialog.write_stdout_line("\"number\" " + sRorgNumber + " is already used by another \"rorg\" in " + path + "!");
                return false;
            }

            // check description
            path = path + @"[" + sRorgNumber + @"]";
            tag = "description";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref rorg_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }

            // check dataSizeInBits
            tag = "dataSizeInBits";
            // Only the format of dataSizeInBits is checked; it is not compared with anything else
            // in the profile.
            text = checkAndGet_onlyOneDirectChildWithTagName(ref rorg_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(text, 1, 1, 2))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            // check funcs
            tag = "func";
            // A rorg with no func child is rejected before any func is examined.
            SortedList funcs = getDirectChildsWithTagName(rorg_xml, tag);
            if (funcs.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            SortedList uniqueFuncNumbers = new SortedList();
            int pos = 0;
            foreach (XmlElement func in funcs.Values)
            {
                // Copied so it can be passed by ref to check_func and the lookup helper.
                XmlElement funcEl = func;
                if (!check_func(dialog, path + @"\" + tag, ref funcEl, uniqueFuncNumbers, xDoc))
                {
                    dialog.write_stdout_line("\"" + tag + "\" element is wrong!");
                    return false;
                }
                // Func numbers are stored as converted bytes rather than text, which matches the
                // byte comparison in check_func. The conversion is safe to call here only because
                // check_func has already format-checked the number.
                byte number = convert_oneByteText_to_byte(checkAndGet_onlyOneDirectChildWithTagName(ref funcEl, "number"));
                uniqueFuncNumbers.Add(pos++, number);
            }
            return true;
        }

        /// <summary>
        /// Validates one func: a number unique within its rorg, a description that only has to be
        /// present, and at least one type. Each type is validated by check_type, where uniqueness
        /// applies to the pair of number and variant.
        /// </summary>
        public bool check_func(configuration dialog, string in_path, ref XmlElement func_xml, SortedList in_listOfFuncNumbers, XmlDocument xDoc)
        {
            string path = in_path;
            string tag, text;

            // check number
            tag = "number";
            string sFuncNumber = checkAndGet_onlyOneDirectChildWithTagName(ref func_xml, tag);
            if (sFuncNumber == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(sFuncNumber, 2, 4, 4))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            // The candidate is converted to a byte before the lookup because check_rorg stores
            // func numbers as bytes.
            if (in_listOfFuncNumbers.ContainsValue(convert_oneByteText_to_byte(sFuncNumber)))
            {
                dialog.write_stdout_line("number " + sFuncNumber + " is already used by another \"func\" in " + path + "!");
                return false;
            }

            // check description
            path = path + @"[" + sFuncNumber + @"]";
            tag = "description";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref func_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }

            // check types:
            tag = "type";
            SortedList types = getDirectChildsWithTagName(func_xml, tag);
            if (types.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            // A typed list is used because the stored values are TypeVariantPair objects. The same
            // type number may appear more than once as long as its variant differs.
            SortedList<int, TypeVariantPair> uniqueTypeVariantPairs = new SortedList<int, TypeVariantPair>();
            int pos = 0;
            foreach (XmlElement type in types.Values)
            {
                XmlElement typeEl = type;
                if (!check_type(dialog, path + @"\" + tag, ref typeEl, uniqueTypeVariantPairs, xDoc))
                {
                    dialog.write_stdout_line("\"" + tag + "\" element is wrong!");
                    return false;
                }
                // Number and variant are read again only after check_type has passed, so the byte
                // conversion gets text that has already been checked.
                byte number = convert_oneByteText_to_byte(checkAndGet_onlyOneDirectChildWithTagName(ref typeEl, "number"));
                String variant = checkAndGet_onlyOneDirectChildWithTagName(ref typeEl, "variant");
                uniqueTypeVariantPairs.Add(pos++, new TypeVariantPair(number, variant));
            }
            return true;
        }

        /// <summary>
        /// Validates one type: its number and a non-empty variant, uniqueness of that pair within
        /// the func, a description, a directions element checked by check_directions, a
        /// retriggerTXchan for bidirectional types, and a roles element checked by check_roles. The
        /// path gains both the number and the variant, so messages can tell variants of one type
        /// apart.
        /// </summary>
        public bool check_type(configuration dialog, string in_pah, ref XmlElement type_xml, SortedList<int, TypeVariantPair> in_listOfTypeVariantsPairs, XmlDocument xDoc)
        {
            string path = in_pah;
            string tag, text;

            // check number
            tag = "number";
            string sTypeNumber = checkAndGet_onlyOneDirectChildWithTagName(ref type_xml, tag);
            if (sTypeNumber == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(sTypeNumber, 2, 4, 4))
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            // check variant
            tag = "variant";
            string sTypeVariant = checkAndGet_onlyOneDirectChildWithTagName(ref type_xml, tag);
            if (sTypeVariant == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            // A variant that exists but has no text is rejected; any non-empty string is allowed.
            if (sTypeVariant.Length < 1)
            {
                dialog.write_stdout_line("Format of \"" + tag + "\" is invalid in \"" + path + "\"! (at least 1 char)");
                return false;
            }
            // A new pair is built only for the comparison, so the lookup depends on how
            // TypeVariantPair defines equality rather than on object identity.
            if (in_listOfTypeVariantsPairs.ContainsValue(new TypeVariantPair(convert_oneByteText_to_byte(sTypeNumber), sTypeVariant)))
            {
                dialog.write_stdout_line("\"number\" '" + sTypeNumber + "' with \"variant\" '" + sTypeVariant + "' are already used by another \"type\" in " + path + "!");
                return false;
            }

            // check description
            path = path + @"[" + sTypeNumber + @"]";
            path = path + @"[var=" + sTypeVariant + @"]";
            tag = "description";
            text = checkAndGet_onlyOneDirectChildWithTagName(ref type_xml, tag);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }

            // check directions
            tag = "directions";
            XmlElement directions_el = checkAndGet_onlyOneDirectChildWithTagNameElement(ref type_xml, tag);
            if (directions_el == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                return false;
            }
            // Directions are validated before isBidir reads them below, so the bidirectional test
            // relies on already-checked direction elements.
            if (!check_directions(dialog, path + @"\" + tag, ref directions_el, xDoc))
            {
                dialog.write_stdout_line("\"" + tag + "\" element is wrong!");
                return false;
            }

                // check retrigger tx (in case of bidirectional EEP)
                tag = "retriggerTXchan";
                // The value is read for every type but only checked when the type is
                // bidirectional. For other types the element may be missing or hold any text.
                string retriggerTX = checkAndGet_onlyOneDirectChildWithTagName(ref type_xml, tag);
                if (isBidir(dialog, type_xml))
                {
                    if (retriggerTX == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                        return false;
                    }
                    // Only the exact strings "0" and "1" are accepted; for example, "01" or " 1"
                    // fails.
                    if (retriggerTX != "0" && retriggerTX != "1")
                    {
                        dialog.write_stdout_line("\"" + tag + "\" is neither \"0\" nor \"1\"!");
                        return false;
                    }
                }

                // check roles
                tag = "roles";
                // Roles are required for every type, whether it is bidirectional or not.
                XmlElement roles_el = checkAndGet_onlyOneDirectChildWithTagNameElement(ref type_xml, tag);
                if (roles_el == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + tag + "\" element in \"" + path + "\"!");
                    return false;
                }
                if (!check_roles(dialog, path + @"\" + tag, ref roles_el, xDoc))
                {
                    dialog.write_stdout_line("\"" + tag + "\" element is wrong!");
                    return false;
                }

            return true;
        }
        
        /// <summary>
        /// Returns true as soon as any of the device's EEP implementations is a rocker; a device
        /// with no implementations returns false.
        /// </summary>
        public bool isRocker(configuration dialog, DeviceNode deviceNode)
        {
            SortedList eepImplementations = getListOf_DeviceEEPimplementations(dialog, deviceNode.DeviceXml);
            foreach (DeviceEEPimplementation eepImpl in eepImplementations.Values)
            {
                if (isRocker(dialog, eepImpl))
                    return true;
            }
            return false;
        }

        public bool isBidir(configuration dialog, DeviceNode deviceNode)
        {
            // Returns true as soon as any implementation resolves to a bidirectional type in the
            // catalogue.
            SortedList eepImplementations = getListOf_DeviceEEPimplementations(dialog, deviceNode.DeviceXml);
            foreach (DeviceEEPimplementation eepImpl in eepImplementations.Values)
            {
                // Each implementation's type element is found in the catalogue held by
                // Constants.xDoc by going through its rorg, func, type and variant in turn, and
                // that element is then tested by the XmlElement overload of isBidir.
                XmlElement rorg_el = get_rorg(dialog, get_profiles(dialog, Constants.xDoc), eepImpl.Rorg);
                XmlElement func_el = get_func(dialog, rorg_el, eepImpl.Func);
                XmlElement type = get_type(dialog, func_el, eepImpl.Type, eepImpl.Variant);
                if (isBidir(dialog, type))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The type argument plays no part in the result: only rorg equal to Constants.RPS together
        /// with func 0x01, 0x02 or 0x03 counts as a rocker. Example: RPS with func 0x02 gives true;
        /// RPS with func 0x04, or any other rorg, gives false.
        /// </summary>
        public bool isRocker(configuration dialog, byte rorg, byte func, byte type)
        {
            byte[] rorgs = { Constants.RPS };
            byte[] funcs = { 0x01, 0x02, 0x03 };

            for (int r = 0; r < rorgs.Length; r++)
            {
                for (int f = 0; f < funcs.Length; f++)
                {
                    if (rorg == rorgs[r] && func == funcs[f])
                        return true;
                }
            }
            return false;
        }

        public bool isRocker(configuration dialog, DeviceEEPimplementation eepImp) {
            return isRocker(dialog, eepImp.Rorg, eepImp.Func, eepImp.Type);
        }

        /// <summary>
        /// Finds out if a type is a bidirectional EEP, by counting the number of
        /// directions it has.
        /// </summary>
        /// <param name="type_xml">The type's XML node in device catalogue.</param>
        /// <returns>True if it has 2 directions, false otherwise.</returns>
        public bool isBidir(configuration dialog, XmlElement type_xml)
        {
            // A type without exactly one directions child is treated as not bidirectional rather
            // than as an error.
            XmlElement directions_el = checkAndGet_onlyOneDirectChildWithTagNameElement(ref type_xml, "directions");
            if (directions_el != null)
            {
                XmlElement dir1 = get_direction(directions_el, "1");
                XmlElement dir2 = get_direction(directions_el, "2");

                if (dir1 != null && dir2 != null)
                    return true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Goes up three ParentNode steps, from directions to type to func to rorg, so it assumes
        /// the directions element sits at that depth in the catalogue. Each parent is cast to
        /// XmlElement, and the cast throws if a parent is not an element.
        /// </summary>
        public XmlElement get_currentRorg(XmlElement directions_xml)
        {
            XmlElement type_el = (XmlElement)directions_xml.ParentNode;
            XmlElement func_el = (XmlElement)type_el.ParentNode;
            XmlElement rorg_el = (XmlElement)func_el.ParentNode;
            return rorg_el;
        }
    }
}
