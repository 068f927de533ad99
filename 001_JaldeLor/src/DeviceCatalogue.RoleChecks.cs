/*
 * Validates the directions and roles sections of a device description held in XML. For the first
 * problem it finds, it writes a message through the configuration object's write_stdout_line and
 * returns false; otherwise it returns true. check_directions reads the RORG number, gets that
 * RORG's bit width from the profiles document through get_dataSizeInBits, and checks each
 * direction's field list and default bytes against that width. check_roles walks from the role
 * elements down to channels, user controls and nested com-object groups, and builds Model group
 * objects along the way so that disablement references can be cross-checked once every group has
 * been read. Each caller adds its own line to the message chain as a false result travels back up.
 */
using System;
using System.Collections;
using System.Collections.Generic ;
using System.Xml;

namespace JaldeLor
{
    public partial class DeviceCatalogue
    {

        /// <summary>
        /// Accepts one or two direction children whose numbers are exactly "1" and "2" by string
        /// comparison, so text such as "01" is rejected. Direction 1 is required and always
        /// checked; direction 2 is checked only when two direction elements exist. Both are
        /// measured against the same data width, taken from the RORG under the current rorg
        /// element. Example: directions numbered 2 then 1 in document order land in direction_xml2
        /// and direction_xml1, because the slot is chosen by number, not by position.
        /// </summary>
        public Boolean check_directions(configuration dialog, string in_path, ref XmlElement directions_xml, XmlDocument xDoc)
        {
            /* Specific things to syntax */
            const string c_nameOfTag_direction = "direction";

            /* Generic things to syntax */
            const string c_nameOfTag_number = "number";
            const string c_nameOfTag_field = "field";
            const string c_nameOfTag_defaultData = "defaultData";

            string path = in_path;
            string nameOfTag;

            // The RORG number text is turned into a byte once here; that byte is the key
            // get_dataSizeInBits uses to find the data width in the profiles section.
            XmlElement currentRorg_xml = get_currentRorg(directions_xml);
            string rorgNumber = checkAndGet_onlyOneDirectChildWithTagName(ref currentRorg_xml, c_nameOfTag_number);
            byte rorg_int = convert_oneByteText_to_byte(rorgNumber);

            XmlElement direction_xml1 = null;
            XmlElement direction_xml2 = null;
            nameOfTag = c_nameOfTag_direction;
            SortedList direction_xmls = getDirectChildsWithTagName(directions_xml, nameOfTag);
            path = in_path;
            // Zero directions, or three or more, fail before any field is looked at.
            if (direction_xmls.Count != 1 && direction_xmls.Count != 2)
            {
                dialog.write_stdout_line("There are neither 1 nor 2 \"" + nameOfTag + "\" elements in \"" + path + "\"!");
                return false;
            }
            nameOfTag = c_nameOfTag_number;
            path = path + "\\" + c_nameOfTag_direction + "[x]";
            foreach (XmlElement direction_xml in direction_xmls.Values)
            {
                // A foreach iteration variable is read-only and cannot be passed by ref, so it is
                // copied into a local first.
                XmlElement direction_xml_tmp = direction_xml;
                string directionNumber_innerText_tmp = checkAndGet_onlyOneDirectChildWithTagName(ref direction_xml_tmp, nameOfTag);
                // A null result is reported as the number element being absent or repeated.
                if (directionNumber_innerText_tmp == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                    return false;
                }
                // A number fills its slot only while that slot is still empty, so a second "1" or
                // "2" falls into the error branch as a duplicate.
                if (directionNumber_innerText_tmp.Equals("1") && direction_xml1 == null)
                {
                    direction_xml1 = direction_xml;
                }
                else if (directionNumber_innerText_tmp.Equals("2") && direction_xml2 == null)
                {
                    direction_xml2 = direction_xml;
                }
                else
                {
                    dialog.write_stdout_line("Either one \"" + nameOfTag + "\" element is neither '1' nor '2', or this \"" + nameOfTag + "\" is already used in \"" + path + "\"!");
                    return false;
                }
            }
            path = in_path;
            // Reached only after every direction passed the number check, so a lone direction
            // numbered "2" fails here.
            if (direction_xml1 == null)
            {
                dialog.write_stdout_line("Direction with number '1' could not be found in \"" + path + "\"!");
                return false;
            }
            nameOfTag = c_nameOfTag_field;
            path = path + "\\" + c_nameOfTag_direction + "[1]";
            SortedList field_xmls1 = getDirectChildsWithTagName(direction_xml1, nameOfTag);
            if (field_xmls1.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            // The data width is looked up again on each call rather than kept in a variable, so
            // each call walks the profiles section anew.
            if (!check_fields(dialog, path, field_xmls1, 1, get_dataSizeInBits(dialog, rorg_int, xDoc)))
            {
                dialog.write_stdout_line("List of \"" + nameOfTag + "\" elements is wrong!");
                return false;
            }
            nameOfTag = c_nameOfTag_defaultData;
            // Each direction needs exactly one defaultData element; a null result means it is
            // absent or repeated.
            XmlElement defaultData_xml1 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref direction_xml1, nameOfTag);
            if (defaultData_xml1 == null)
            {
                dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_defaultData(dialog, path, defaultData_xml1, get_dataSizeInBits(dialog, rorg_int, xDoc)))
            {
                dialog.write_stdout_line("\"" + nameOfTag + "\" element is wrong!");
                return false;
            }
            // Direction 2 is validated by the same steps as direction 1: a non-empty field list,
            // then one defaultData element.
            if (direction_xmls.Count == 2)
            {
                if (direction_xml2 == null)
                {
                    dialog.write_stdout_line("Direction with number '2' could not be found in \"" + path + "\"!");
                    return false;
                }
                nameOfTag = c_nameOfTag_field;
                path = path + "\\" + c_nameOfTag_direction + "[2]";
                SortedList field_xmls2 = getDirectChildsWithTagName(direction_xml2, nameOfTag);
                if (field_xmls2.Count == 0)
                {
                    dialog.write_stdout_line("There is no \"" + nameOfTag + "\" element in \"" + path + "\"!");
                    return false;
                }
                if (!check_fields(dialog, path, field_xmls2, 2, get_dataSizeInBits(dialog, rorg_int, xDoc)))
                {
                    dialog.write_stdout_line("\"" + nameOfTag + "\" element is wrong!");
                    return false;
                }
                nameOfTag = c_nameOfTag_defaultData;
                XmlElement defaultData_xml2 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref direction_xml2, nameOfTag);
                if (defaultData_xml2 == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                    return false;
                }
                if (!check_defaultData(dialog, path, defaultData_xml2, get_dataSizeInBits(dialog, rorg_int, xDoc)))
                {
                    dialog.write_stdout_line("\"" + nameOfTag + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks from the document's profiles section to the rorg entry for the given byte and
        /// reads that entry's single dataSizeInBits child. Convert.ToInt16 throws on text that is
        /// not a number or does not fit in a short, so bad size text surfaces as an exception
        /// rather than a false result. A null text converts to 0.
        /// </summary>
        public short get_dataSizeInBits(configuration dialog, byte rorg, XmlDocument xDoc)
        {
            /* Generic things to syntax */
            const string c_nameOfTag_dataSizeInBits = "dataSizeInBits";

            XmlElement profiles_xml = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles_xml, rorg);
            string dataSizeInBitsInnerText = checkAndGet_onlyOneDirectChildWithTagName(ref rorg_xml, c_nameOfTag_dataSizeInBits);
            return Convert.ToInt16(dataSizeInBitsInnerText);
        }

        /// <summary>
        /// Requires the four default bytes byte0 to byte3 when the data width exceeds 8 bits, and
        /// only byte0 otherwise; any further byte elements are not looked at. Example: a 32-bit
        /// RORG needs byte0 to byte3, while a 1-bit or 8-bit RORG needs byte0 alone. Each byte text
        /// must pass check_format with the limits 2, 3 and 3 given by the constants.
        /// </summary>
        public Boolean check_defaultData(configuration dialog, string in_path, XmlElement defaultData_xml, short dataSizeInBits)
        {
            /* Generic things to syntax */
            const Byte c_minimumCountOfFormatItems = 2;
            const Byte c_maximumCountOfFormatItems = 3;
            const Byte c_defaultCountOfFormatItems = 3;
            const String c_nameOfTag_byte0 = "byte0";
            const String c_nameOfTag_byte1 = "byte1";
            const String c_nameOfTag_byte2 = "byte2";
            const String c_nameOfTag_byte3 = "byte3";

            String path = in_path;
            String nameOfTag;
            String[] defaultData_xml_innerText;
            // Exactly 8 bits still counts as one byte; only widths of 9 bits and up need four.
            if (dataSizeInBits > 8)
            {
                defaultData_xml_innerText = new String[4];
            }
            else
            {
                defaultData_xml_innerText = new String[1];
            }
            // All texts are collected first and checked in the second loop, in index order, so the
            // first problem reported is always the lowest-numbered byte.
            for (int defaultData_xml_innerText_index = 0;
            defaultData_xml_innerText_index < defaultData_xml_innerText.Length;
            defaultData_xml_innerText_index++)
            {
                switch (defaultData_xml_innerText_index)
                {
                    case (0): nameOfTag = c_nameOfTag_byte0; break;
                    case (1): nameOfTag = c_nameOfTag_byte1; break;
                    case (2): nameOfTag = c_nameOfTag_byte2; break;
                    // Only index 3 reaches the default branch, since the array holds at most four
                    // slots.
                    default: nameOfTag = c_nameOfTag_byte3; break;
                }
                // A null entry here is what the second loop reports as a missing or repeated byte
                // element.
                defaultData_xml_innerText[defaultData_xml_innerText_index] = checkAndGet_onlyOneDirectChildWithTagName(ref defaultData_xml, nameOfTag);
            }

            for (int defaultData_xml_innerText_index = 0;
            defaultData_xml_innerText_index < defaultData_xml_innerText.Length;
            defaultData_xml_innerText_index++)
            {
                switch (defaultData_xml_innerText_index)
                {
                    case (0): nameOfTag = c_nameOfTag_byte0; break;
                    case (1): nameOfTag = c_nameOfTag_byte1; break;
                    case (2): nameOfTag = c_nameOfTag_byte2; break;
                    default: nameOfTag = c_nameOfTag_byte3; break;
                }
                if (defaultData_xml_innerText[defaultData_xml_innerText_index] == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                    return false;
                }
                if (!check_format(defaultData_xml_innerText[defaultData_xml_innerText_index], c_minimumCountOfFormatItems, c_maximumCountOfFormatItems, c_defaultCountOfFormatItems))
                {
                    // The path is extended with the byte name only for the format message; the
                    // missing-element message above uses the plain incoming path.
                    path = in_path + "\\" + nameOfTag;
                    dialog.write_stdout_line("Format of \"" + nameOfTag + "\" is invalid in \"" + path + "\"!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks a direction's field list against the data width. Each field needs exactly one
        /// number, name, offset and size. The three numeric texts must pass check_format, field
        /// numbers must be unique, each field must lie inside the data and not overlap an earlier
        /// field, and the sizes together must equal the data width. Accepted fields are kept as
        /// Model.DeviceEEPField objects in fields_list under an increasing counter, so each new
        /// field is compared only with fields already accepted and each pair is tested once. The
        /// name only has to exist; its text is not checked further.
        /// </summary>
        public Boolean check_fields(configuration dialog, string in_path, SortedList listOfFields_xml, Int16 directionNumber, short dataSizeInBits)
        {
            /* Generic things to syntax */
            const String c_nameOfTag_number = "number";
            const String c_nameOfTag_name = "name";
            const String c_nameOfTag_offset = "offset";
            const String c_nameOfTag_size = "size";
            const String c_nameOfTag_field = "field";
            const String c_nameOfTag_isLogicField = "isLogicField";

            string path;
            string nameOfTag;
            string fieldNumber_innerText = null;
            string fieldName_innerText = null;
            string fieldOffset_innerText = null;
            string fieldSize_innerText = null;
            int fields_index = 0;
            SortedList fields_list = new SortedList();
            foreach (XmlElement field_xml in listOfFields_xml.Values)
            {
                XmlElement field_xml_tmp = field_xml;
                // The path carries the placeholder "[x]" until the field's number has been read
                // and format-checked.
                path = in_path + "\\" + c_nameOfTag_field + "[x]";
                fieldNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml_tmp, c_nameOfTag_number);
                fieldName_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml_tmp, c_nameOfTag_name);
                fieldOffset_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml_tmp, c_nameOfTag_offset);
                fieldSize_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml_tmp, c_nameOfTag_size);
                if ((fieldNumber_innerText == null)
                || (fieldName_innerText == null)
                || (fieldOffset_innerText == null)
                || (fieldSize_innerText == null))
                {
                    dialog.write_stdout_line("There is not only one \"" + c_nameOfTag_number + "\", \"" + c_nameOfTag_name + "\", \"" + c_nameOfTag_offset + "\" or \"" + c_nameOfTag_size + "\" element in \"" + path + "\"!");
                    return false;
                }
                nameOfTag = c_nameOfTag_number;
                // Number, offset and size texts all go through check_format with the same limits
                // 1, 1 and 2.
                if (!check_format(fieldNumber_innerText, 1, 1, 2))
                {
                    dialog.write_stdout_line("Format of \"" + nameOfTag + "\" is invalid in \"" + path + "\"!");
                    return false;
                }
                // From here the path shows the raw number text; after the model object is built it
                // switches to the parsed FieldNumber.
                path = in_path + "\\" + c_nameOfTag_field + "[" + fieldNumber_innerText + "]";
                nameOfTag = c_nameOfTag_offset;
                if (!check_format(fieldOffset_innerText, 1, 1, 2))
                {
                    dialog.write_stdout_line("Format of \"" + nameOfTag + "\" is invalid in \"" + path + "\"!");
                    return false;
                }
                nameOfTag = c_nameOfTag_size;
                if (!check_format(fieldSize_innerText, 1, 1, 2))
                {
                    dialog.write_stdout_line("Format of \"" + nameOfTag + "\" is invalid in \"" + path + "\"!");
                    return false;
                }
                // The model object is built from the original element and the direction number;
                // its FieldNumber, FieldOffset and FieldSize drive every check below.
                Model.DeviceEEPField newField = new Model.DeviceEEPField(directionNumber, field_xml);
                // Duplicate numbers are caught before the range checks, so a duplicate is reported
                // even if it also lies out of range.
                foreach (Model.DeviceEEPField field in fields_list.Values)
                {
                    if (field.FieldNumber == newField.FieldNumber)
                    {
                        dialog.write_stdout_line("There are 2 fields with same \"" + c_nameOfTag_number + "\" in \"" + path + "\"!");
                        return false;
                    }
                }
                path = in_path + "\\" + c_nameOfTag_field + "[" + newField.FieldNumber + "]";
                // Offsets count from 0, so with 8-bit data the highest valid offset is 7 and an
                // offset of 8 fails here.
                if (!(newField.FieldOffset < dataSizeInBits))
                {
                    dialog.write_stdout_line("Field " + c_nameOfTag_offset + " is higher than \"data size - 1\" in \"" + path + "\"!");
                    return false;
                }
                if (!(newField.FieldSize > 0))
                {
                    dialog.write_stdout_line("Field \"" + c_nameOfTag_size + "\" is '0' in \"" + path + "\"!");
                    return false;
                }
                // Example with 8-bit data: offset 6 and size 4 give 10, which exceeds 8 and fails;
                // offset 4 and size 4 give exactly 8 and pass.
                if (newField.FieldOffset + newField.FieldSize > dataSizeInBits)
                {
                    dialog.write_stdout_line("Field \"" + c_nameOfTag_offset + " + " + c_nameOfTag_size + "\" is higher than data size in \"" + path + "\"!");
                    return false;
                }
                foreach (Model.DeviceEEPField field in fields_list.Values)
                {
                    short newField_number = newField.FieldNumber;
                    short field_number = field.FieldNumber;
                    // Each new field is tested against every field accepted so far; the first
                    // overlap found ends the check and names both field numbers.
                    if (newField.Overlaps(field) == true)
                    {
                        dialog.write_stdout_line("\"" + c_nameOfTag_field + "[" + newField_number + "]\" overlaps \""
                            + c_nameOfTag_field + "[" + field_number + "]\", in \"" + path + "\"!");
                        return false;
                    }
                }
                /* --- Check for optional \\field\isLogicField --- */
                nameOfTag = c_nameOfTag_isLogicField;
                // isLogicField is optional. When exactly one is present, its children are checked;
                // a null result skips the check.
                XmlElement isLogicField_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref field_xml_tmp, nameOfTag);
                if (isLogicField_xml != null)
                {
                    if (!(check_logicField(dialog, path + "\\" + nameOfTag, isLogicField_xml)))
                    {
                        dialog.write_stdout_line("\"" + nameOfTag + "\" element is wrong!");
                        return false;
                    }
                }
                /* --- End of checking --- */
                fields_list.Add(fields_index++, newField);
            }
            // Every accepted field lies inside the data and none overlap, so sizes that sum to the
            // data width mean every bit is covered. Example with 8-bit data: fields of 4 and 3
            // bits sum to 7 and fail, leaving one bit unassigned.
            int fields_totalBitSize = 0;
            foreach (object field_object in fields_list.Values)
            {
                Model.DeviceEEPField field = (Model.DeviceEEPField)field_object;
                fields_totalBitSize += field.FieldSize;
            }
            if (!(fields_totalBitSize == dataSizeInBits))
            {
                path = in_path;
                dialog.write_stdout_line("Fields in \"" + path + "\" do not ocupy all data space!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires exactly one weakVal_whenORed and exactly one weakVal_whenANDed child; only
        /// their presence is checked, and their text is not parsed here. The ORed value is checked
        /// first, so when both are missing only the ORed one is reported.
        /// </summary>
        public Boolean check_logicField(configuration dialog, string in_path, XmlElement isLogicField_xml)
        {
            /* Specific things to syntax */
            const string c_nameOfTag_weakVal_whenORed = "weakVal_whenORed";
            const string c_nameOfTag_weakVal_whenANDed = "weakVal_whenANDed";

            string path = in_path;
            string nameOfTag;

            nameOfTag = c_nameOfTag_weakVal_whenORed;
            string weakVal_whenORed_xml_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref isLogicField_xml, nameOfTag);
            if (weakVal_whenORed_xml_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            nameOfTag = c_nameOfTag_weakVal_whenANDed;
            string weakVal_whenANDed_xml_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref isLogicField_xml, nameOfTag);
            if (weakVal_whenANDed_xml_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the field whose number matches the given text through get_field in the given
        /// direction. When none is found, it reports that the field needed at the given path is not
        /// defined in the profiles and returns false. The message quotes the raw number text, so it
        /// shows exactly what the caller passed.
        /// </summary>
        public Boolean check_eepFieldExistInThisDirection(configuration dialog, string in_path, string eepFieldNumber_innerText, ref  XmlElement direction_xml)
        {
            string path = in_path;
            String error_title = "Field number '" + eepFieldNumber_innerText + "'";

            XmlElement field_xml = get_field(ref direction_xml, eepFieldNumber_innerText);

            if (field_xml == null)
            {
                dialog.write_stdout_line(error_title + " needed in \"" + path + "\" is not defined in 'profiles'!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// At least one of the two role elements must be found, and each one found is validated
        /// with check_role under a path extended by its tag name. The active role is checked before
        /// the passive one, so when both are wrong only the active role's failure is reported.
        /// </summary>
        public Boolean check_roles(configuration dialog, string in_path, ref XmlElement roles_xml, XmlDocument xDoc)
        {
            const String c_nameOfTag_KNXENOisEnoActive = "KNXENOisEnoActive";
            const String c_nameOfTag_KNXENOisEnoPassive = "KNXENOisEnoPassive";

            string path = in_path;
            string nameOfTag1 = c_nameOfTag_KNXENOisEnoActive;
            string nameOfTag2 = c_nameOfTag_KNXENOisEnoPassive;
            XmlElement enoActive_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref roles_xml, nameOfTag1);
            XmlElement enoPassive_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref roles_xml, nameOfTag2);
            if (enoActive_xml == null && enoPassive_xml == null)
            {
                dialog.write_stdout_line("Neither " + nameOfTag1 + " nor " + nameOfTag2 + " \"roles\" are defined in \"" + path + "\"!");
                return false;
            }
            if (enoActive_xml != null)
            {
                if (!(check_role(dialog, path + "\\" + nameOfTag1, ref enoActive_xml, xDoc)))
                {
                    dialog.write_stdout_line("\"" + nameOfTag1 + "\" role is wrong!");
                    return false;
                }
            }
            if (enoPassive_xml != null)
            {
                if (!(check_role(dialog, path + "\\" + nameOfTag2, ref enoPassive_xml, xDoc)))
                {
                    dialog.write_stdout_line("\"" + nameOfTag2 + "\" role is wrong!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates one role. At least one of rxChannel and txChannel must be present, and each
        /// present channel must pass check_channel. Then every userControl and every com-object
        /// group is checked against the channels' comObject counts. Once all groups are read into
        /// Model objects, each subSubGroup's disablement references are checked: none may point to
        /// its own group, subgroup or subSubGroup, and each must name an existing entry in its
        /// scope.
        /// </summary>
        public Boolean check_role(configuration dialog, string in_path, ref XmlElement role_xml, XmlDocument xDoc)
        {
            const String c_nameOfTag_rxChannel = "rxChannel";
            const String c_nameOfTag_txChannel = "txChannel";
            const String c_nameOfTag_userControls = "userControls";
            const String c_nameOfTag_userControl = "userControl";
            const String c_nameOfTag_comObjectGroups = "comObjectGroups";
            const String c_nameOfTag_group = "group";
            const String c_nameOfTag_subGroup = "subGroup";
            const String c_nameOfTag_subSubGroup = "subSubGroup";
            const String c_nameOfTag_subSubNumber = "subSubNumber";
            const String c_nameOfTag_comObject = "comObject";
            const String c_nameOfTag_causesGroupDisablement = "causesGroupDisablement";
            const String c_nameOfTag_causesSubGroupDisablement = "causesSubGroupDisablement";
            const String c_nameOfTag_causesSubSubGroupDisablement = "causesSubSubGroupDisablement";

            string path = in_path;
            string nameOfTag1 = c_nameOfTag_rxChannel;
            string nameOfTag2 = c_nameOfTag_txChannel;
            XmlElement rxChannel_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, nameOfTag1);
            XmlElement txChannel_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, nameOfTag2);
            if (rxChannel_xml == null && txChannel_xml == null)
            {
                dialog.write_stdout_line("Neither \"" + nameOfTag1 + "\" nor \"" + nameOfTag2 + "\" are implemented in " + path + "!");
                return false;
            }
            if (rxChannel_xml != null)
            {
                if (!(check_channel(dialog, path + "\\" + nameOfTag1, ref rxChannel_xml, xDoc)))
                {
                    dialog.write_stdout_line("\"" + nameOfTag1 + "\" channel is wrong!");
                    return false;
                }
            }
            if (txChannel_xml != null)
            {
                if (!(check_channel(dialog, path + "\\" + nameOfTag2, ref txChannel_xml, xDoc)))
                {
                    dialog.write_stdout_line("\"" + nameOfTag2 + "\" channel is wrong!");
                    return false;
                }
            }
            // Empty lists are used when a channel is absent, so the counts below come out as zero.
            SortedList rxChannel_comObjects = new SortedList();
            SortedList txChannel_comObjects = new SortedList();
            if (rxChannel_xml != null) rxChannel_comObjects = getDirectChildsWithTagName(rxChannel_xml, c_nameOfTag_comObject);
            if (txChannel_xml != null) txChannel_comObjects = getDirectChildsWithTagName(txChannel_xml, c_nameOfTag_comObject);
            // The highest zero-based comObject index per channel, or -1 when the channel is absent
            // or has no comObject children. Example: three rxChannel comObjects give lastRxCoNum
            // 2. Both bounds go to the user-control and group checks.
            int lastRxCoNum = rxChannel_comObjects.Count - 1;
            int lastTxCoNum = txChannel_comObjects.Count - 1;
            // userControls is optional, and unlike comObjectGroups it may be present with no
            // userControl children.
            XmlElement userControls_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, c_nameOfTag_userControls);
            if (userControls_xml != null)
            {
                String nameOfTag = c_nameOfTag_userControl;
                SortedList userControl_xmls = getDirectChildsWithTagName(userControls_xml, nameOfTag);
                foreach (XmlElement userControl_xml in userControl_xmls.Values)
                {
                    XmlElement userControl_xml_tmp = userControl_xml;
                    if (!(check_userControl(dialog, path + "\\" + nameOfTag, ref userControl_xml_tmp, lastRxCoNum, lastTxCoNum)))
                    {
                        dialog.write_stdout_line("\"" + nameOfTag + "\" element is wrong!");
                        return false;
                    }
                }
            }
            XmlElement comObjectGroups_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, c_nameOfTag_comObjectGroups);
            if (comObjectGroups_xml != null)
            {
                String nameOfTag = c_nameOfTag_group;
                SortedList group_xmls = getDirectChildsWithTagName(comObjectGroups_xml, nameOfTag);
                // Filled by check_comObjectGroup with one Model.DeviceGroup per group element,
                // each carrying its subgroups; the cross-checks below read only this model.
                SortedList<Int32, Model.DeviceGroup> groups = new SortedList<Int32, Model.DeviceGroup>();
                // A comObjectGroups element that is present must hold at least one group.
                if (group_xmls.Count == 0)
                {
                    dialog.write_stdout_line("There is no \"" + nameOfTag + "\" element in \"" + path + "\"!");
                    return false;
                }
                foreach (XmlElement group_xml in group_xmls.Values)
                {
                    XmlElement group_xml_tmp = group_xml;
                    if (!(check_comObjectGroup(dialog, path + "\\" + nameOfTag, ref group_xml_tmp, lastRxCoNum, lastTxCoNum, groups)))
                    {
                        dialog.write_stdout_line("\"" + nameOfTag + "\" element is wrong!");
                        return false;
                    }
                }
                path = in_path;
                // Disablement references are checked only after every group has been read, so a
                // reference may point to a group that appears later in the document.
                foreach (Model.DeviceGroup group in groups.Values)
                {
                    path = in_path + "\\" + c_nameOfTag_comObjectGroups + "\\" + c_nameOfTag_group + "[" + group.Number + "]";
                    foreach (Model.DeviceSubGroup subGroup in group.SubGroups.Values)
                    {
                        path = path + "\\" + c_nameOfTag_subGroup + "[" + subGroup.Number + "]";
                        foreach (Model.DeviceSubSubGroup subSubGroup in subGroup.SubSubGroups.Values)
                        {
                            path = path + "\\" + c_nameOfTag_subSubNumber + "[" + subSubGroup.Number + "]";
                            foreach (int groupDisablement in subSubGroup.GroupDisablements.Values)
                            {
                                // A group disablement may not name the group that owns the
                                // subSubGroup.
                                if (groupDisablement == group.Number)
                                {
                                    dialog.write_stdout_line("\"" + c_nameOfTag_causesGroupDisablement + "\" element points to its own \""
                                        + c_nameOfTag_group + "\" (" + groupDisablement + ") in " + path + "!");
                                    return false;
                                }
                                Boolean groupFound = false;
                                // The target may be any group in this role.
                                foreach (Model.DeviceGroup group_tmp in groups.Values)
                                {
                                    if (group_tmp.Number == groupDisablement)
                                    {
                                        groupFound = true;
                                        break;
                                    }
                                }
                                if (!(groupFound == true))
                                {
                                    dialog.write_stdout_line("\"" + c_nameOfTag_causesGroupDisablement + "\" element points to a non-existant \""
                                        + c_nameOfTag_group + "\" (" + groupDisablement + ") in " + path + "!");
                                    return false;
                                }
                            }
                            // Subgroup disablements are scoped to the owning group: the target
                            // must be another subgroup of that same group.
                            foreach (int subGroupDisablement in subSubGroup.SubGroupDisablements.Values)
                            {
                                if (subGroupDisablement == subGroup.Number)
                                {
                                    dialog.write_stdout_line("\"" + c_nameOfTag_causesSubGroupDisablement + "\" element points to its own \""
                                        + c_nameOfTag_subGroup + "\" (" + subGroupDisablement + ") in " + path + "!");
                                    return false;
                                }
                                Boolean subGroupFound = false;
                                foreach (Model.DeviceSubGroup subGroup_tmp in group.SubGroups.Values)
                                {
                                    if (subGroup_tmp.Number == subGroupDisablement)
                                    {
                                        subGroupFound = true;
                                        break;
                                    }
                                }
                                if (!(subGroupFound == true))
                                {
                                    dialog.write_stdout_line("\"" + c_nameOfTag_causesSubGroupDisablement + "\" element points to a non-existant \""
                                        + c_nameOfTag_subGroup + "\" (" + subGroupDisablement + ") in " + path + "!");
                                    return false;
                                }
                            }
                            // SubSubGroup disablements are scoped to the owning subgroup: the
                            // target must be another subSubGroup of that same subgroup.
                            foreach (int subSubGroupDisablement in subSubGroup.SubSubGroupDisablements.Values)
                            {
                                if (subSubGroupDisablement == subSubGroup.Number)
                                {
                                    dialog.write_stdout_line("\"" + c_nameOfTag_causesSubSubGroupDisablement + "\" element points to its own \""
                                        + c_nameOfTag_subSubGroup + "\" (" + subSubGroupDisablement + ") in " + path + "!");
                                    return false;
                                }
                                Boolean subSubGroupFound = false;
                                foreach (Model.DeviceSubSubGroup subSubGroup_tmp in subGroup.SubSubGroups.Values)
                                {
                                    if (subSubGroup_tmp.Number == subSubGroupDisablement)
                                    {
                                        subSubGroupFound = true;
                                        break;
                                    }
                                }
                                if (!(subSubGroupFound == true))
                                {
                                    dialog.write_stdout_line("\"" + c_nameOfTag_causesSubSubGroupDisablement + "\" element points to a non-existant \""
                                        + c_nameOfTag_subSubGroup + "\" (" + subSubGroupDisablement + ") in " + path + "!");
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a group's single name and number, requires the number to parse as an Int32 of zero
        /// or more and to be unique among the groups already in listOfGroups, and then adds the new
        /// Model.DeviceGroup to that list. The group must hold at least one subGroup, and each
        /// subGroup is checked and recorded into the new group's SubGroups. The path shows "[x]",
        /// then the group name, then the group number, as each becomes known.
        /// </summary>
        public Boolean check_comObjectGroup(configuration dialog, string in_path, ref XmlElement group_xml, int lastRxCoNum, int lastTxCoNum, SortedList<Int32, Model.DeviceGroup> listOfGroups)
        {
            const String c_nameOfTag_name = "name";
            const String c_nameOfTag_number = "number";
            const String c_nameOfTag_subGroup = "subGroup";

            string path = in_path;
            path = in_path + "[x]";
            string nameOfTag = c_nameOfTag_name;
            string groupName_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref group_xml, nameOfTag);
            if (groupName_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            path = in_path + "[" + groupName_innerText + "]";
            nameOfTag = c_nameOfTag_number;
            string groupNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref group_xml, nameOfTag);
            if (groupNumber_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            Int32 groupNumber;
            // TryParse rejects non-numeric text and values beyond Int32; zero passes the ">= 0"
            // test.
            if (!(Int32.TryParse(groupNumber_innerText, out groupNumber) && groupNumber >= 0))
            {
                dialog.write_stdout_line("Value of \"" + nameOfTag + "\" is invalid in \"" + path + "\"! (must be positive)");
                return false;
            }
            // Uniqueness is checked with a linear scan over the groups read so far in this role.
            foreach (Model.DeviceGroup group in listOfGroups.Values)
            {
                if (groupNumber == group.Number)
                {
                    dialog.write_stdout_line("Group number '" + groupNumber + "' in \"" + path + "\" already exists!");
                    return false;
                }
            }
            Model.DeviceGroup newGroup = new Model.DeviceGroup(groupName_innerText, groupNumber);
            // The key is the current count, so groups keep document order. The group is registered
            // before its subgroups are checked, and the caller stops at any later failure.
            listOfGroups.Add(listOfGroups.Count, newGroup);
            path = in_path + "[" + groupNumber + "]";
            nameOfTag = c_nameOfTag_subGroup;
            SortedList subGroup_xmls = getDirectChildsWithTagName(group_xml, nameOfTag);
            if (subGroup_xmls.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            foreach (XmlElement subGroup_xml in subGroup_xmls.Values)
            {
                XmlElement subGroup_xml_tmp = subGroup_xml;
                // newGroup.SubGroups is passed so that the subgroup check records each subgroup
                // inside the group it belongs to.
                if (!(check_comObjectSubGroup(dialog, path + "\\" + nameOfTag, ref subGroup_xml_tmp, lastRxCoNum, lastTxCoNum, newGroup.SubGroups)))
                {
                    dialog.write_stdout_line("\"" + nameOfTag + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a subgroup's single name and number, requires the number to parse as an Int32 of
        /// zero or more, and requires it to be unique within listOfSubGroups. That list is the
        /// owning group's SubGroups, so the same subgroup number may appear under different groups.
        /// The new Model.DeviceSubGroup is added to the list before its subSubGroups are read, and
        /// it must hold at least one subSubGroup.
        /// </summary>
        public Boolean check_comObjectSubGroup(configuration dialog, string in_path, ref XmlElement subGroup_xml, int lastRxCoNum, int lastTxCoNum, SortedList<Int32, Model.DeviceSubGroup> listOfSubGroups)
        {
            const String c_nameOfTag_name = "name";
            const String c_nameOfTag_number = "number";
            const String c_nameOfTag_subSubGroup = "subSubGroup";
            string path = in_path;
            string nameOfTag = c_nameOfTag_name;
            string subGroupName_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref subGroup_xml, nameOfTag);
            if (subGroupName_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            path = in_path + "[" + subGroupName_innerText + "]";
            nameOfTag = c_nameOfTag_number;
            string subGroupNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref subGroup_xml, nameOfTag);
            if (subGroupNumber_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            Int32 subGroupNumber;
            // As for groups, non-numeric or out-of-range text fails, and zero is accepted.
            if (!(Int32.TryParse(subGroupNumber_innerText, out subGroupNumber) && subGroupNumber >= 0))
            {
                dialog.write_stdout_line("Value of \"" + nameOfTag + "\" is invalid in \"" + path + "\"! (must be positive)");
                return false;
            }
            foreach (Model.DeviceSubGroup subGroup in listOfSubGroups.Values)
            {
                if (subGroupNumber == subGroup.Number)
                {
                    dialog.write_stdout_line("SubGroup number '" + subGroupNumber + "' in \"" + path + "\" already exists!");
                    return false;
                }
            }
            Model.DeviceSubGroup newSubGroup = new Model.DeviceSubGroup(subGroupName_innerText, subGroupNumber);
            // The key is the current count, so subgroups keep document order inside their group.
            listOfSubGroups.Add(listOfSubGroups.Count, newSubGroup);
            path = in_path + "[" + subGroupNumber + "]";
            nameOfTag = c_nameOfTag_subSubGroup;
            SortedList subSubGroup_xmls = getDirectChildsWithTagName(subGroup_xml, nameOfTag);
            if (subSubGroup_xmls.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + nameOfTag + "\" element in \"" + path + "\"!");
                return false;
            }
            foreach (XmlElement subSubGroup_xml in subSubGroup_xmls.Values)
            {
                // Each subSubGroup is checked against the channel bounds and recorded into
                // newSubGroup.SubSubGroups, which is where check_role later finds its disablement
                // lists.
                if (!(check_comObjectSubSubGroup(dialog, path + "\\" + nameOfTag, subSubGroup_xml, lastRxCoNum, lastTxCoNum, newSubGroup.SubSubGroups)))
                {
                    dialog.write_stdout_line("\"" + nameOfTag + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }
    }
}
