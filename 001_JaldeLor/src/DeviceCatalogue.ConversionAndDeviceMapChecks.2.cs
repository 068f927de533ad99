/*
 * Validates XML fragments of a device catalogue and reports every problem through
 * dialog.write_stdout_line. check_conversion checks a conversion's eepField, preCast, function and
 * postCast children and an optional LUT reference; check_deviceToEEPs_map walks toBeIntegrated and
 * toBeEmulated down to their groups and devices. Field references are resolved by climbing a fixed
 * number of ParentNode steps to a directions element and matching direction and field numbers as
 * text. Each level stops at its first failure and returns false after writing a message, and its
 * caller then adds its own line, so a single error prints a chain of messages from the innermost
 * element outward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
namespace JaldeLor
{
	public partial class DeviceCatalogue

    {
        /// <summary>
        /// Requires exactly one each of eepField, preCast, function and postCast as direct
        /// children, checked in that order, and returns false at the first one that is missing or
        /// wrong. Each child's path is the parent path plus a backslash and the tag, e.g.
        /// "X\preCast", so nested messages show where the problem sits. The relatedLUT child is
        /// optional; only when it is present must its text equal the number of some LUT in the
        /// catalogue's LUT list.
        /// </summary>
        public bool check_conversion(configuration dialog, string in_path, XmlElement conversion_xml, System.Xml.XmlDocument xDoc)
        {
            string path = in_path;

            string str = "eepField";
            // A null result is reported as the tag not occurring exactly once; the helper takes
            // the parent element by ref.
            XmlElement xmlElement1 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, str);
            if (xmlElement1 == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }
            else if (!this.check_eepField(dialog, path + "\\" + str, xmlElement1, false))
            {
                // The nested checker has already written its detailed message, so this line only
                // names the failing child and the output reads innermost first.
                dialog.write_stdout_line("\"" + str + "\" element is wrong!");
                return false;
            }
            else
            {
                // str is reused so that the tag looked up and the tag named in the messages always
                // match; each branch below repeats the same fetch-then-validate pattern.
                str = "preCast";
                XmlElement xmlElement2 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, str);
                if (xmlElement2 == null)
                {
                    configuration configuration = dialog;
                    string[] strArray = new string[5] { "There is not only one \"", str, "\" element in \"", path, "\"!" };
                    configuration.write_stdout_line(string.Concat(strArray));
                    return false;
                }
                else if (!this.check_preCast(dialog, path + "\\" + str, xmlElement2))
                {
                    dialog.write_stdout_line("\"" + str + "\" element is wrong!");
                    return false;
                }
                else
                {
                    str = "function";
                    XmlElement xmlElement3 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, str);
                    if (xmlElement3 == null)
                    {
                        configuration configuration = dialog;
                        string[] strArray = new string[5] { "There is not only one \"", str, "\" element in \"", path, "\"!" };
                        configuration.write_stdout_line(string.Concat(strArray));
                        return false;
                    }
                    else if (!this.check_function(dialog, path + "\\" + str, xmlElement3))
                    {
                        dialog.write_stdout_line("\"" + str + "\" element is wrong!");
                        return false;
                    }
                    else
                    {
                        str = "postCast";
                        XmlElement xmlElement4 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, str);
                        if (xmlElement4 == null)
                        {
                            configuration configuration = dialog;
                            string[] strArray = new string[5] { "There is not only one \"", str, "\" element in \"", path, "\"!" };
                            configuration.write_stdout_line(string.Concat(strArray));
                            return false;
                        }
                        else if (!this.check_postCast(dialog, path + "\\" + str, xmlElement4))
                        {
                            dialog.write_stdout_line("\"" + str + "\" element is wrong!");
                            return false;
                        }
                        else
                        {
                            str = "relatedLUT";
                            // Unlike the four children above, relatedLUT is read as text, and a
                            // null result counts as absent, so a conversion without it passes.
                            string relatedLUT_xml = checkAndGet_onlyOneDirectChildWithTagName(ref conversion_xml, str);
                            // Because of short-circuit evaluation, the LUT list is only fetched
                            // when relatedLUT is present. The path passed on is the conversion's
                            // own path, without the relatedLUT tag.
                            if (relatedLUT_xml != null && !this.check_realtedLUTexistInLUTs_map(dialog, path, relatedLUT_xml, xDoc))
                            {
                                dialog.write_stdout_line("LUT defined in \"" + path + "\" does not exist!");
                                return false;
                            }
                            else
                                return true;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// returns true if not empty
        /// </summary>
        public bool check_eepField(configuration dialog, string in_path, XmlElement eepField_xml, bool isDependentFieldInPostCast)
        {
            // Requires one directionNumber and one fieldNumber, checks their format, and then
            // checks that the field exists in the profile data and that its direction suits the
            // element's position. With isDependentFieldInPostCast true, the element is a master
            // field inside a postCast, and both follow-up checks anchor on the eepField that is a
            // sibling of that postCast instead of on the element itself. check_postCast is the
            // caller that passes true.
            string path = in_path;

            string directionNumber_str = "directionNumber";
            string directionNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, directionNumber_str);
            if (directionNumber_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", directionNumber_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            // The three numeric arguments to check_format differ per field: (1, 1, 1) here and (1,
            // 1, 2) for fieldNumber below.
            if (!this.check_format(directionNumber_innerText, 1, 1, 1))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", directionNumber_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            // This is an exact ordinal string comparison on top of the format check, so only "1"
            // and "2" pass and text such as "01" fails.
            if (!directionNumber_innerText.Equals("1") && !directionNumber_innerText.Equals("2"))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "\"", directionNumber_str, "\" element is neither '1' nor '2' in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            string fieldNumber_str = "fieldNumber";
            string fieldNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, fieldNumber_str);
            if (fieldNumber_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", fieldNumber_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_format(fieldNumber_innerText, 1, 1, 2))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", fieldNumber_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            // From here on, messages carry the numbers just read. For example, in_path
            // "Conv\eepField" with direction 2 and field 5 becomes "Conv\eepField[dir=2,field=5]".
            path = in_path + "[dir=" + directionNumber_innerText + ",field=" + fieldNumber_innerText + "]";

            // Existence is checked before coherence, so a field missing from the profile is
            // reported without a direction message.
            if (!this.check_eepFieldExistInThisRFT(dialog, path, eepField_xml, isDependentFieldInPostCast))
            {
                dialog.write_stdout_line("Field defined in \"" + path + "\" does not exist!");
                return false;
            }

            // check_directionCoherence writes its own message on failure, so a mismatch prints two
            // lines.
            if (!this.check_directionCoherence(dialog, path, eepField_xml, isDependentFieldInPostCast))
            {
                dialog.write_stdout_line("Direction number in \"" + path + "\" is not coherent!");
                return false;
            }

            return true;
        }


        /// <returns>returns true if not empty</returns>
        public bool check_preCast(configuration dialog, string in_path, XmlElement preCast_xml)
        {
            // Requires exactly one byteCode and one parameterByte0, each passing check_format with
            // (2, 4, 4). No other children are examined, so extra elements under preCast do not
            // affect the result.
            string path = in_path;

            string byteCode_str = "byteCode";
            string byteCode_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref preCast_xml, byteCode_str);
            if (byteCode_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", byteCode_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            // Every byte-like value in the preCast, function and postCast checks uses these same
            // format arguments.
            if (!this.check_format(byteCode_innerText, 2, 4, 4))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", byteCode_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }


            string parameterByte0_str = "parameterByte0";
            string parameterByte0_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref preCast_xml, parameterByte0_str);
            if (parameterByte0_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", parameterByte0_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_format(parameterByte0_innerText, 2, 4, 4))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", parameterByte0_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            return true;
        }


        /// <returns>returns true if not empty</returns>
        public bool check_function(configuration dialog, string in_path, XmlElement function_xml)
        {
            // Follows the pattern of check_preCast but requires four parameter bytes,
            // parameterByte0 to parameterByte3, in addition to byteCode. Each is fetched once,
            // format-checked with (2, 4, 4), and reported by tag name on failure.
            string path = in_path;

            string relatedLUT_str = "relatedLUT";
            string relatedLUT_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, relatedLUT_str);
            // relatedLUT is optional here. When present, its format is checked with (1, 0, 4), but
            // this method does not check whether it exists in the LUT list.
            if (relatedLUT_innerText != null)
            {
                if (!this.check_format(relatedLUT_innerText, 1, 0, 4))
                {
                    configuration configuration = dialog;
                    string[] strArray = new string[5] { "Format of \"", relatedLUT_str, "\" is invalid in \"", path, "\"!" };
                    configuration.write_stdout_line(string.Concat(strArray));
                    return false;
                }
            }

            // byteCode and every parameter byte are mandatory; the first absent or malformed one
            // stops the check.
            string byteCode_str = "byteCode";
            string byteCode_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, byteCode_str);
            if (byteCode_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", byteCode_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_format(byteCode_innerText, 2, 4, 4))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", byteCode_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            string parameterByte0_str = "parameterByte0";
            string parameterByte0_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, parameterByte0_str);
            if (parameterByte0_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", parameterByte0_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_format(parameterByte0_innerText, 2, 4, 4))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", parameterByte0_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }


            string parameterByte1_str = "parameterByte1";
            string parameterByte1_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, parameterByte1_str);
            if (parameterByte1_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", parameterByte1_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_format(parameterByte1_innerText, 2, 4, 4))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", parameterByte1_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }


            string parameterByte2_str = "parameterByte2";
            string parameterByte2_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, parameterByte2_str);
            if (parameterByte2_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", parameterByte2_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_format(parameterByte2_innerText, 2, 4, 4))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", parameterByte2_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }


            string parameterByte3_str = "parameterByte3";
            string parameterByte3_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, parameterByte3_str);
            if (parameterByte3_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", parameterByte3_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_format(parameterByte3_innerText, 2, 4, 4))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", parameterByte3_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            return true;
        }


        /// <returns>returns true if not empty and in valid format</returns>
        public bool check_postCast(configuration dialog, string in_path, XmlElement postCast_xml)
        {
            // Requires byteCode and parameterByte0 as in check_preCast, then allows zero to two
            // hasValidityMasterField elements and an optional hasScalingMasterField. Each master
            // element is itself validated as an eepField with isDependentFieldInPostCast true, so
            // it must contain its own directionNumber and fieldNumber. It is looked up and
            // direction-checked relative to the eepField that is a sibling of this postCast.
            string path = in_path;

            string byteCode_str = "byteCode";
            string byteCode_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref postCast_xml, byteCode_str);
            if (byteCode_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", byteCode_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_format(byteCode_innerText, 2, 4, 4))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", byteCode_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            string parameterByte0_str = "parameterByte0";
            string parameterByte0_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref postCast_xml, parameterByte0_str);
            if (parameterByte0_innerText == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", parameterByte0_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_format(parameterByte0_innerText, 2, 4, 4))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Format of \"", parameterByte0_str, "\" is invalid in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            string hasValidityMasterField_str = "hasValidityMasterField";
            SortedList hasValidityMasterField_xml = getDirectChildsWithTagName(postCast_xml, hasValidityMasterField_str);
            // Zero, one or two occurrences pass; three or more fail before any of them is
            // inspected.
            if (hasValidityMasterField_xml.Count > 2)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "Too many \"", hasValidityMasterField_str, "\" (max is 2) in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }
            if (hasValidityMasterField_xml.Count > 0)
            {
                // The path gets a literal "[x]" rather than an index, so messages for either
                // occurrence read the same. This extended path stays in place for the
                // hasScalingMasterField messages further down.
                path = path + "\\" + hasValidityMasterField_str + "[x]";
                foreach (XmlElement hasValidityMasterField_single_xml in hasValidityMasterField_xml.Values)
                {
                    // A separate variable is needed because the helper takes its element by ref,
                    // and a foreach iteration variable cannot be passed by ref.
                    XmlElement hasValidityMasterfield_temp_xml = hasValidityMasterField_single_xml;

                    // check_eepField writes its own messages, including its own "does not exist"
                    // line, before this one adds another.
                    if (!this.check_eepField(dialog, path, hasValidityMasterField_single_xml, true))
                    {
                        dialog.write_stdout_line("Field defined in \"" + path + "\" does not exist!");
                        return false;
                    }

                    string value_str = "value";
                    string value_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref hasValidityMasterfield_temp_xml, value_str);
                    // Besides the field reference, each validity master must carry one value
                    // child, format-checked with (2, 3, 3) below.
                    if (value_innerText == null)
                    {
                        configuration configuration = dialog;
                        string[] strArray = new string[5] { "There is no \"", value_str, "\" element in \"", path, "\"!" };
                        configuration.write_stdout_line(string.Concat(strArray));
                        return false;
                    }

                    if (!this.check_format(value_innerText, 2, 3, 3))
                    {
                        configuration configuration = dialog;
                        string[] strArray = new string[5] { "Wrong format of one of \"", value_str, "\" at ", path, "!" };
                        configuration.write_stdout_line(string.Concat(strArray));
                        return false;
                    }
                }
            }

            string hasScalingMasterField_str = "hasScalingMasterField";
            XmlElement hasScalingMasterField_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref postCast_xml, hasScalingMasterField_str);

            // A missing scaling master is accepted; a present one needs a valid field reference
            // and all four case children.
            if (hasScalingMasterField_xml != null)
            {
                if (!this.check_eepField(dialog, path, hasScalingMasterField_xml, true))
                {
                    dialog.write_stdout_line("Field defined in \"" + path + "\" does not exist!");
                    return false;
                }

                // All four are fetched before any is tested, so one message covers whichever of
                // them is absent.
                XmlElement case0b00_10BaseScalingFactor_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref hasScalingMasterField_xml, "case0b00_10BaseScalingFactor");
                XmlElement case0b01_10BaseScalingFactor_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref hasScalingMasterField_xml, "case0b01_10BaseScalingFactor");
                XmlElement case0b10_10BaseScalingFactor_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref hasScalingMasterField_xml, "case0b10_10BaseScalingFactor");
                XmlElement case0b11_10BaseScalingFactor_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref hasScalingMasterField_xml, "case0b11_10BaseScalingFactor");
                if (case0b00_10BaseScalingFactor_xml == null || case0b01_10BaseScalingFactor_xml == null || case0b10_10BaseScalingFactor_xml == null || case0b11_10BaseScalingFactor_xml == null)
                {
                    dialog.write_stdout_line("Not all 4 \"case0bXX_10BaseScalingFactor\" items are defined in " + path + "! (case0b00, case0b01, case0b10 and case0b11)");
                    return false;
                }
                // The four cases are gathered so that one loop can range-check them. Keys 0 to 3
                // keep them in case order, so the first failing case stops the loop.
                SortedList allCases = new SortedList(4);
                allCases.Add(0, case0b00_10BaseScalingFactor_xml);
                allCases.Add(1, case0b01_10BaseScalingFactor_xml);
                allCases.Add(2, case0b10_10BaseScalingFactor_xml);
                allCases.Add(3, case0b11_10BaseScalingFactor_xml);
                foreach (XmlElement case_xml in allCases.Values)
                {
                    int value;
                    // int.TryParse uses the integer style of the current culture, allowing
                    // surrounding whitespace and a leading sign. For example, " -3 " passes, while
                    // "0x10" or "1.5" fail here.
                    if (!int.TryParse(case_xml.InnerText, out value))
                    {
                        dialog.write_stdout_line("Wrong format of one of \"case0bXX_10BaseScalingFactor\" at " + path + "!");
                        return false;
                    }
                    // The accepted range is that of a signed byte: -128 and 127 pass, while 128 or
                    // -129 fail with the range message.
                    if (value > 127 || value < -128)
                    {
                        dialog.write_stdout_line("Wrong format of one of \"case0bXX_10BaseScalingFactor\" at " + path + "! (must be within [-128,127] )");
                        return false;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Fetches the LUT list through the shared Constants.settings.deviceCatalogue instance
        /// rather than through this object. It then returns true at the first LUT whose number text
        /// equals relatedLUT_xml. The comparison is ordinal and exact, so "1" does not match "01",
        /// and an empty LUT list gives false.
        /// </summary>
        public bool check_realtedLUTexistInLUTs_map(configuration dialog, string in_path, string relatedLUT_xml, XmlDocument xDoc)
        {
            string path = in_path;
            SortedList LUTs_xml = Constants.settings.deviceCatalogue.getListOf_LUTs_xml(dialog, xDoc);
            bool found = false;
            foreach (XmlElement LUT_xml in LUTs_xml.Values)
            {
                XmlElement LUT_xml_temp = LUT_xml;
                string LUT_number_str = checkAndGet_onlyOneDirectChildWithTagName(ref LUT_xml_temp, "number");

                // LUTs for which the helper yields no number are skipped rather than treated as an
                // error.
                if (LUT_number_str != null && LUT_number_str.Equals(relatedLUT_xml))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Matches the eepField's direction and field numbers against the profile data. It climbs
        /// from the element itself for a top-level eepField, or from the eepField sibling of the
        /// enclosing postCast for a master field. It returns true only if a direction with the same
        /// number exists and, under that direction, a field with the same number; both are compared
        /// as text.
        /// </summary>
        public bool check_eepFieldExistInThisRFT(configuration dialog, string in_path, XmlElement eepField_xml, bool isDependentFieldInPostCast)
        {
            string path = in_path;

            string direction_str = "directionNumber";
            // Both values were already required by check_eepField. If either were null, Equals in
            // the searches below would match nothing, and the method would report the item as
            // undefined.
            string directionNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, direction_str);
            string fieldNumber_str = "fieldNumber";
            string fieldNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, fieldNumber_str);

            XmlElement directions_xml;

            if (!isDependentFieldInPostCast)
                directions_xml = get_currentDirections(eepField_xml);
            else
            {
                // Two ParentNode steps from a postCast master reach the element holding the
                // postCast. That element's single eepField child is the anchor for the profile
                // lookup.
                XmlElement postCast_xml = (XmlElement)eepField_xml.ParentNode;
                XmlElement channel_xml = (XmlElement)postCast_xml.ParentNode;
                XmlElement eepField_xml_new = checkAndGet_onlyOneDirectChildWithTagNameElement(ref channel_xml, "eepField");
                directions_xml = get_currentDirections(eepField_xml_new);
            }


            string direction_xml_str = "direction";
            // A null direction stops the check before any field lookup, so only the first missing
            // level is reported.
            XmlElement direction_xml = get_direction(directions_xml, directionNumber_innerText);
            if (direction_xml == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "\"", direction_xml_str, "\" needed in \"", path, "\" is not defined in 'profiles'!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }
            string field_xml_str = "field";
            // The direction element is passed by ref only because get_field's signature requires
            // it; get_field only reads it.
            XmlElement field_xml = get_field(ref direction_xml, fieldNumber_innerText);
            if (field_xml == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "\"", field_xml_str, "\" needed in \"", path, "\" is not defined in 'profiles'!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns the single directions child of the element six levels above eepField_xml:
        /// get_currentRoles supplies the fifth ancestor, and one more ParentNode step reaches the
        /// sixth. When the helper finds no single directions child, its null result is returned.
        /// </summary>
        public XmlElement get_currentDirections(XmlElement eepField_xml)
        {
            string str;
            XmlElement currentRoles_xml = get_currentRoles(eepField_xml);
            XmlElement currentRFT_xml = (XmlElement)currentRoles_xml.ParentNode;
            str = "directions";
            XmlElement currentDirections_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref currentRFT_xml, str);

            return currentDirections_xml;
        }

        /// <summary>
        /// Five levels above the element: the parent of what get_currentRole returns.
        /// </summary>
        public XmlElement get_currentRoles(XmlElement eepField_xml)
        {
            XmlElement currentRole_xml = get_currentRole(eepField_xml);
            XmlElement currentRoles_xml = (XmlElement)currentRole_xml.ParentNode;

            return currentRoles_xml;
        }

        /// <summary>
        /// Four levels above the element: the parent of what get_currentChannel returns.
        /// check_directionCoherence compares this ancestor's tag name with KNXENOisEnoActive.
        /// </summary>
        public XmlElement get_currentRole(XmlElement eepField_xml)
        {
            XmlElement currentChannel_xml = get_currentChannel(eepField_xml);
            XmlElement currentRole_xml = (XmlElement)currentChannel_xml.ParentNode;

            return currentRole_xml;
        }

        /// <summary>
        /// Searches the direction children of directions_xml in list order and returns the first
        /// whose number text equals the requested number exactly. Directions for which the helper
        /// yields no number are skipped, and null is returned when nothing matches.
        /// </summary>
        public XmlElement get_direction(XmlElement directions_xml, string directionNumber_innerText)
        {
            string str;
            str = "direction";
            SortedList direction_xml_list = getDirectChildsWithTagName(directions_xml, str);
            XmlElement found_direction_xml = null;
            string number_innerText = null;

            str = "number";
            foreach (XmlElement direction_xml_single in direction_xml_list.Values)
            {
                XmlElement direction_xml_single_temp = direction_xml_single;
                number_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref direction_xml_single_temp, str);

                if (number_innerText != null)
                {
                    if (number_innerText.Equals(directionNumber_innerText))
                    {
                        found_direction_xml = direction_xml_single;
                        break;
                    }
                }
            }
            return found_direction_xml;
        }

        /// <summary>
        /// Runs the same search as get_direction over the field children of one direction element,
        /// returning the first whose number text matches, or null.
        /// </summary>
        public XmlElement get_field(ref XmlElement direction_xml, string fieldNumber_innerText)
        {
            string str;
            str = "field";
            SortedList field_xml_list = getDirectChildsWithTagName(direction_xml, str);
            XmlElement found_field_xml = null;
            string number_innerText = null;

            str = "number";
            foreach (XmlElement field_xml_single in field_xml_list.Values)
            {
                XmlElement field_xml_single_temp = field_xml_single;
                number_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml_single_temp, str);

                if (number_innerText != null)
                {
                    if (number_innerText.Equals(fieldNumber_innerText))
                    {
                        found_field_xml = field_xml_single;
                        break;
                    }
                }
            }
            return found_field_xml;
        }

        /// <summary>
        /// Returns the element's great-grandparent, reached by three ParentNode steps, each cast to
        /// XmlElement. check_directionCoherence compares that ancestor's tag name with txChannel,
        /// and get_currentRole builds on it.
        /// </summary>
        public XmlElement get_currentChannel(XmlElement eepField_xml)
        {
            XmlElement currentChannel_xml = (XmlElement)eepField_xml.ParentNode;
            XmlElement currentRole_xml = (XmlElement)currentChannel_xml.ParentNode;
            XmlElement currentRFT_xml = (XmlElement)currentRole_xml.ParentNode;

            return currentRFT_xml;
        }

        /// <summary>
        /// Derives the required direction number from two tag-name tests: whether the fourth
        /// ancestor is KNXENOisEnoActive and whether the third ancestor is txChannel. "1" is
        /// expected when both tests agree (both true or both false), and "2" when exactly one
        /// holds. For example, a txChannel ancestor under a differently named fourth ancestor
        /// requires "2". On a mismatch, the method writes its own message and returns false.
        /// </summary>
        public bool check_directionCoherence(configuration dialog, string in_path, XmlElement eepField_xml, bool isDependentFieldInPostCast)
        {
            string path = in_path;

            string directionNumber_str = "directionNumber";
            string directionNumber_innerText;
            directionNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, directionNumber_str);

            bool hasRepresentedRoleAsvalueReceipient;
            // For postCast masters, both tests use the eepField sibling of the enclosing postCast.
            // A master field is therefore judged by that field's position, not by its own.
            if (!isDependentFieldInPostCast)
                hasRepresentedRoleAsvalueReceipient = get_currentRole(eepField_xml).Name.Equals("KNXENOisEnoActive");
            else
            {
                XmlElement postCast_xml = (XmlElement)eepField_xml.ParentNode;
                XmlElement channel_xml = (XmlElement)postCast_xml.ParentNode;
                XmlElement eepField_xml_new = checkAndGet_onlyOneDirectChildWithTagNameElement(ref channel_xml, "eepField");
                hasRepresentedRoleAsvalueReceipient = get_currentRole(eepField_xml_new).Name.Equals("KNXENOisEnoActive");
            }

            bool hasRepresentedTxChannelAsvalueReceipient;
            if (!isDependentFieldInPostCast)
                hasRepresentedTxChannelAsvalueReceipient = get_currentChannel(eepField_xml).Name.Equals("txChannel");
            else
            {
                XmlElement postCast_xml = (XmlElement)eepField_xml.ParentNode;
                XmlElement channel_xml = (XmlElement)postCast_xml.ParentNode;
                XmlElement eepField_xml_new = checkAndGet_onlyOneDirectChildWithTagNameElement(ref channel_xml, "eepField");
                hasRepresentedTxChannelAsvalueReceipient = get_currentChannel(eepField_xml_new).Name.Equals("txChannel");
            }

            // The flag starts valid and is cleared by whichever of the four branches finds a
            // different text; the comparison is exact string equality.
            bool isDirectionNumberValid = true;
            if (hasRepresentedRoleAsvalueReceipient)
            {
                if (hasRepresentedTxChannelAsvalueReceipient)
                {
                    if (!directionNumber_innerText.Equals("1"))
                        isDirectionNumberValid = false;
                }
                else
                {
                    if (!directionNumber_innerText.Equals("2"))
                        isDirectionNumberValid = false;
                }
            }
            else
            {
                if (hasRepresentedTxChannelAsvalueReceipient)
                {
                    if (!directionNumber_innerText.Equals("2"))
                        isDirectionNumberValid = false;
                }
                else
                {
                    if (!directionNumber_innerText.Equals("1"))
                        isDirectionNumberValid = false;
                }
            }

            if (!isDirectionNumberValid)
            {
                dialog.write_stdout_line("\"direcion number\" in " + path + " is not as expected!");
            }

            return isDirectionNumberValid;
        }

        /// <summary>
        /// Requires one toBeIntegrated and one toBeEmulated child and validates both with the same
        /// routine, toBeIntegrated first. A failure in the first returns before the second is even
        /// fetched.
        /// </summary>
        public bool check_deviceToEEPs_map(configuration dialog, string in_path, XmlElement deviceToEEPs_map, System.Xml.XmlDocument xDoc)
        {
            string path = in_path;

            string toBeIntegrated_str = "toBeIntegrated";
            XmlElement toBeIntegrated_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceToEEPs_map, toBeIntegrated_str);
            if (toBeIntegrated_xml == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is no \"", toBeIntegrated_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            // Each container is checked separately, so group-name uniqueness applies within a
            // container and not across the two.
            if (!this.check_toBeInegrated_or_toBeEmulated(dialog, path + "\\" + toBeIntegrated_str, toBeIntegrated_xml, xDoc))
            {
                dialog.write_stdout_line("\"" + toBeIntegrated_str + "\" element is wrong!");
                return false;
            }

            string toBeEmulated_str = "toBeEmulated";
            XmlElement toBeEmulated_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceToEEPs_map, toBeEmulated_str);
            if (toBeEmulated_xml == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is no \"", toBeEmulated_str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            if (!this.check_toBeInegrated_or_toBeEmulated(dialog, path + "\\" + toBeEmulated_str, toBeEmulated_xml, xDoc))
            {
                dialog.write_stdout_line("\"" + toBeEmulated_str + "\" element is wrong!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires at least one group child and checks each with check_group. It passes the names
        /// of groups that already passed, so a group name must be unique within this container. The
        /// name list is created per call, so the same group name under toBeIntegrated and under
        /// toBeEmulated is not flagged. The routine handles both containers despite its parameter
        /// name.
        /// </summary>
        public bool check_toBeInegrated_or_toBeEmulated(configuration dialog, string in_path, XmlElement toBeIntegrated_xml, System.Xml.XmlDocument xDoc)
        {
            string str;
            string path = in_path;

            str = "group";
            SortedList groups_xml = getDirectChildsWithTagName(toBeIntegrated_xml, str);
            if (groups_xml.Count == 0)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is no \"", str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            int counter = 0;
            // The list is keyed by an increasing counter, so it keeps insertion order, and
            // duplicate detection relies on ContainsValue, a linear scan. For example, after
            // groups A and B the list is {0:A, 1:B}, and a third group named A fails in
            // check_group.
            SortedList atLeast_1_occ_inWholeList_name_sortedList = new SortedList();
            foreach (XmlElement group_xml in groups_xml.Values)
            {
                XmlElement group_xml_temp;
                group_xml_temp = group_xml;
                if (!this.check_group(dialog, path + "\\" + str, group_xml, atLeast_1_occ_inWholeList_name_sortedList, xDoc))
                {
                    // The name is read again only to enrich the message; if the helper yields
                    // none, the text omits the "(named ...)" part.
                    string name_str = checkAndGet_onlyOneDirectChildWithTagName(ref group_xml_temp, "name");
                    string name_for_debug = "";
                    if (name_str != null)
                    {
                        name_for_debug = " (named " + name_str + ")";
                    }
                    configuration configuration = dialog;
                    string[] strArray = new string[5] { "\"", str, "\" element", name_for_debug, " is wrong!" };
                    configuration.write_stdout_line(string.Concat(strArray));
                    return false;
                }
                // A fresh copy of the foreach value is passed by ref. The name is recorded only
                // after check_group succeeds, so a failing group never enters the list; that
                // failure ends the method anyway.
                group_xml_temp = group_xml;
                string name = checkAndGet_onlyOneDirectChildWithTagName(ref group_xml_temp, "name");
                string text3 = name;
                atLeast_1_occ_inWholeList_name_sortedList.Add(counter++, text3);
            }

            return true;
        }

        /// <summary>
        /// Requires exactly one name and rejects a name already present in in_listOfGroups. It then
        /// requires at least one device child and validates each with check_device, sharing a list
        /// of the names of devices already accepted in this group. This method does not add its own
        /// name to in_listOfGroups; the caller does that after a true result.
        /// </summary>
        public bool check_group(configuration dialog, string in_path, XmlElement group_xml, SortedList in_listOfGroups, System.Xml.XmlDocument xDoc)
        {
            string str;
            string path = in_path;

            str = "name";
            string name = checkAndGet_onlyOneDirectChildWithTagName(ref group_xml, str);
            if (name == null)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is not only one \"", str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }
            // The path becomes, for example, "...\group[Lights]", so messages about devices name
            // their group.
            path = path + "[" + name + "]";
            if (in_listOfGroups.ContainsValue(name))
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "\"name\" ", name, " is already used by another \"device\" in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            str = "device";
            SortedList device_xml = getDirectChildsWithTagName(group_xml, str);
            if (device_xml.Count == 0)
            {
                configuration configuration = dialog;
                string[] strArray = new string[5] { "There is no \"", str, "\" element in \"", path, "\"!" };
                configuration.write_stdout_line(string.Concat(strArray));
                return false;
            }

            int counter = 0;
            // The list is new for each group, so names from earlier groups are never in it. What
            // check_device does with the list is decided inside that method.
            SortedList atLeast_1_occ_inWholeList_EEP_sortedList = new SortedList();
            foreach (XmlElement device_xml_single in device_xml.Values)
            {
                XmlElement device_xml_single_temp;
                device_xml_single_temp = device_xml_single;
                if (!this.check_device(dialog, path + "\\" + str, device_xml_single, atLeast_1_occ_inWholeList_EEP_sortedList, xDoc))
                {
                    // As with groups, the name is read only to label the failure message.
                    string name_str = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml_single_temp, "name");
                    string name_for_debug = "";
                    if (name_str != null)
                    {
                        name_for_debug = " (named " + name_str + ")";
                    }
                    configuration configuration = dialog;
                    string[] strArray = new string[5] { "\"", str, "\" element", name_for_debug, " is wrong!" };
                    configuration.write_stdout_line(string.Concat(strArray));
                    return false;
                }
                device_xml_single_temp = device_xml_single;
                // The outer name variable is reused here, so after the first device it no longer
                // holds the group name. The group path was already built from it, so later
                // messages are unaffected.
                name = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml_single_temp, "name");
                string text3 = name;
                // Each accepted device's name is appended, so check_device for the next device
                // sees the names of all earlier ones in this group.
                atLeast_1_occ_inWholeList_EEP_sortedList.Add(counter++, text3);
            }

            return true;
        }
    }
}
