using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;


namespace JaldeLor {
    /** Stores the Contents of RFTs of a given device and it's transition possibilities.
    */
    public partial class DeviceCatalogue
    {
        /** Checks if a conversion as given in the "<PhysicalTables><Channel><Role>"
         *  element passed in "<xml_in>" is a valid one. Valid as defined by the XSDs in lib folder.
         *  @param[in] xml_in The conversion as given in the "<PhysicalTables><Channel><Role>" element.
         *  @param[in] in_path A path of the final XML file that will be added to "<xml_in>" to find out possible errors.
         */
        public bool check_conversion(configuration dialog, String in_path,  XmlElement conversion_xml, XmlDocument xDoc) {

            // Checks the four mandatory parts in a fixed order: eepField, preCast, function,
            // postCast. It then checks the optional relatedLUT and stops at the first failure.
            // Each inner check writes its own detailed line first, and this method then adds a
            // one-line summary, so the dialog shows the detail above the summary.
            String path = in_path;
            String element_name = "eepField";
            XmlElement eepField_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, element_name);
            if (eepField_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check eepField
            if (!check_eepField(dialog, path + "\\" + element_name, eepField_xml, false)) {
                dialog.write_stdout_line("\"" + element_name + "\" element is wrong!");
                return false;
            }

            element_name = "preCast";
            XmlElement preCast_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, element_name);
            if (preCast_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check preCast
            if (!check_preCast(dialog, path + "\\" + element_name, preCast_xml)) {
                dialog.write_stdout_line("\"" + element_name + "\" element is wrong!");
                return false;
            }

            element_name = "function";
            XmlElement function_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, element_name);
            if (function_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check function
            if (!check_function(dialog, path + "\\" + element_name, function_xml)) {
                dialog.write_stdout_line("\"" + element_name + "\" element is wrong!");
                return false;
            }

            element_name = "postCast";
            XmlElement postCast_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, element_name);
            if (postCast_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check postCast
            if (!check_postCast(dialog, path + "\\" + element_name, postCast_xml)) {
                dialog.write_stdout_line("\"" + element_name + "\" element is wrong!");
                return false;
            }

            // check if the "relatedLUT" exits in "<LUTs>"
            element_name = "relatedLUT";
            // This is the relatedLUT that is a direct child of the conversion element. If it is
            // absent, nothing is looked up. If it is present, it must equal the "number" of some
            // LUT in the document. The relatedLUT inside "function" only gets a format check in
            // check_function and is never looked up.
            String relatedLUT_xml = checkAndGet_onlyOneDirectChildWithTagName(ref conversion_xml, element_name);
            if (relatedLUT_xml != null) {
                if (!check_realtedLUTexistInLUTs_map(dialog, path, relatedLUT_xml, xDoc)) {
                    dialog.write_stdout_line("LUT defined in \"" + path + "\" does not exist!");
                    return false;
                }
            }
            return true;
        }


        /** Checks if the "<eepField>" passed in "<eepField_xml>" is a valid one. Valid as defined by the XSDs in lib folder.
         *  @param[in] eepField_xml The "<eepField>" element
         *  @param[in] in_path A path of the final XML file that will be added to "<xml_in>" to find out possible errors.
         */
        public bool check_eepField(configuration dialog, String in_path, XmlElement eepField_xml, Boolean isDependentFieldInPostCast) {
            // isDependentFieldInPostCast is false for the conversion's own eepField. It is true
            // for a hasValidityMasterField or hasScalingMasterField element, which is passed here
            // in place of an eepField. In the true case, the direction and field lookup uses the
            // conversion's main eepField for its position in the tree.
            String path = in_path;
            String element_name = "directionNumber";
            String directionNumber_xml = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, element_name);
            if (directionNumber_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check format of "directionNumber"
            if (!check_format(directionNumber_xml, 1, 1, 1)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");                
                return false;
            }
            // The comparison is an exact string comparison, so only the single characters "1" and
            // "2" pass. For example, " 1" or "01" are rejected here unless check_format has
            // already rejected them.
            if (!directionNumber_xml.Equals("1") && !directionNumber_xml.Equals("2")) {
                dialog.write_stdout_line("\"" + element_name + "\" element is neither '1' nor '2' in \"" + path + "\"!");
                return false;
            }
            // check "fieldNumber"
            element_name = "fieldNumber";
            String fieldNumber_xml = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, element_name);
            if (fieldNumber_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check format of "fieldNumber"
            if (!check_format(fieldNumber_xml, 1, 1, 2)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            // From here on, messages carry the field coordinates. For example, in_path
            // "...\eepField" with direction 2 and field 7 becomes "...\eepField[dir=2,field=7]".
            path = in_path + "[dir=" + directionNumber_xml + ",field=" + fieldNumber_xml + "]";
            // check if field exits
            if (!check_eepFieldExistInThisRFT(dialog, path, eepField_xml, isDependentFieldInPostCast)) {
                dialog.write_stdout_line("Field defined in \"" + path + "\" does not exist!");
                return false;
            }
            // check coherence between "directionNumber_xml" and "txChannel" and "KNXENOisEnoActive"
            if (!check_directionCoherence(dialog, path, eepField_xml, isDependentFieldInPostCast)) {
                dialog.write_stdout_line("Direction number in \"" + path + "\" is not coherent!");
                return false;
            }
            return true;
        }


        /** Checks if the "<preCast>" passed in "<preCast_xml>" is a valid one. Valid as defined by the XSDs in lib folder.
         *  @param[in] preCast_xml The "<preCast>" element
         *  @param[in] in_path A path of the final XML file that will be added to "<xml_in>" to find out possible errors.
         */
        public bool check_preCast(configuration dialog, String in_path, XmlElement preCast_xml) {
            // Both byteCode and parameterByte0 are mandatory, and both must pass the same format
            // rule as the byte codes in function and postCast.
            String path = in_path;
            String element_name = "byteCode";
            String byteCode_xml = checkAndGet_onlyOneDirectChildWithTagName(ref preCast_xml, element_name);
            if (byteCode_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");                
                return false;
            }
            // check format of "byteCode"
            if (!check_format(byteCode_xml, 2, 4, 4)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            // check "parameterByte0"
            element_name = "parameterByte0";
            String parameterByte0_xml = checkAndGet_onlyOneDirectChildWithTagName(ref preCast_xml, element_name);
            if (parameterByte0_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check format of "parameterByte0"
            if (!check_format(parameterByte0_xml, 2, 4, 4)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            return true;
        }


        /** Checks if the "<function>" passed in "<function_xml>" is a valid one. Valid as defined by the XSDs in lib folder.
         *  @param[in] function_xml The "<function>" element
         *  @param[in] in_path A path of the final XML file that will be added to "<xml_in>" to find out possible errors.
         */
        public bool check_function(configuration dialog, String in_path, XmlElement function_xml) {
            // relatedLUT is optional. byteCode and parameterByte0 through parameterByte3 are all
            // mandatory and are checked in that order. The first missing or malformed one ends the
            // check.
            String path = in_path;
            // check related LUT
            String element_name = "relatedLUT";
            String relatedLUT_xml = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, element_name);
            if (relatedLUT_xml != null) {
                // check format of "relatedLUT", if it exists
                if (!check_format(relatedLUT_xml, 1, 0, 4)) {                    
                    dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");
                    return false;
                }
            }
            // check "byteCode"
            element_name = "byteCode";
            String byteCode_xml = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, element_name);
            if (byteCode_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");                
                return false;
            }
            // check format of "byteCode"
            if (!check_format(byteCode_xml, 2, 4, 4)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");                
                return false;
            }
            // check "parameterByte0"
            element_name = "parameterByte0";
            String parameterByte0_xml = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, element_name);
            if (parameterByte0_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check format of "parameterByte0"
            if (!check_format(parameterByte0_xml, 2, 4, 4)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");                
                return false;
            }
            // check "parameterByte1"
            element_name = "parameterByte1";
            String parameterByte1_xml = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, element_name);
            if (parameterByte1_xml == null) {                
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check format of "parameterByte1"
            if (!check_format(parameterByte1_xml, 2, 4, 4)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            // check "parameterByte2"
            element_name = "parameterByte2";
            String parameterByte2_xml = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, element_name);
            if (parameterByte2_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");                
                return false;
            }
            // check format of "parameterByte2"
            if (!check_format(parameterByte2_xml, 2, 4, 4)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");                
                return false;
            }
            // check "parameterByte3"
            element_name = "parameterByte3";
            String parameterByte3_xml = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, element_name);
            if (parameterByte3_xml == null) {                
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check format of "parameterByte3"
            if (!check_format(parameterByte3_xml, 2, 4, 4)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");                
                return false;
            }
            return true;
        }


        /** Checks if the "<postCast>" passed in "<postCast_xml>" is a valid one. Valid as defined by the XSDs in lib folder.
         *  @param[in] postCast_xml The "<postCast>" element
         *  @param[in] in_path A path of the final XML file that will be added to "<xml_in>" to find out possible errors.
         */
        public bool check_postCast(configuration dialog, String in_path, XmlElement postCast_xml) {
            // byteCode and parameterByte0 are mandatory. Up to two hasValidityMasterField elements
            // and at most one hasScalingMasterField element are allowed. Each of these is
            // validated as a dependent eepField.
            String path = in_path;
            String element_name = "byteCode";
            String byteCode_xml = checkAndGet_onlyOneDirectChildWithTagName(ref postCast_xml, element_name);
            if (byteCode_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check format of "byteCode"
            if (!check_format(byteCode_xml, 2, 4, 4)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");                
                return false;
            }
            // check "parameterByte0"
            element_name = "parameterByte0";
            String parameterByte0_xml = checkAndGet_onlyOneDirectChildWithTagName(ref postCast_xml, element_name);
            if (parameterByte0_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");                
                return false;
            }
            // check format of "parameterByte0"
            if (!check_format(parameterByte0_xml, 2, 4, 4)) {
                dialog.write_stdout_line("Format of \"" + element_name + "\" is invalid in \"" + path + "\"!");                
                return false;
            }
            // check "hasValidityMasterField"
            element_name = "hasValidityMasterField";
            SortedList hasValidityMasterField_xml = getDirectChildsWithTagName(postCast_xml, element_name);
            // Zero validity fields are allowed. Three or more fail before any of them is looked
            // at.
            if (hasValidityMasterField_xml.Count > 2) {
                dialog.write_stdout_line("Too many \"" + element_name + "\" (max is 2) in \"" + path + "\"!");
                return false;
            }
            if (hasValidityMasterField_xml.Count > 0) {
                // The suffix is the literal text "[x]". Messages for either validity field
                // therefore carry the same path, and that path is also used for the scaling field
                // below.
                path = path + "\\" + element_name + "[x]";
                foreach (XmlElement hasValidityMasterField_xml_element in hasValidityMasterField_xml.Values) {
                    XmlElement hasValidityMasterField_xml_item = hasValidityMasterField_xml_element;
                    // check eepField
                    if (!check_eepField(dialog, path, hasValidityMasterField_xml_element, true)) {
                        dialog.write_stdout_line("Field defined in \"" + path + "\" does not exist!");
                        return false;
                    }
                    // check if "value" exists
                    element_name = "value";
                    String value = checkAndGet_onlyOneDirectChildWithTagName(ref hasValidityMasterField_xml_item, element_name);
                    if (value == null) {
                        dialog.write_stdout_line("There is no \"" + element_name + "\" element in \"" + path + "\"!");
                        return false;
                    }
                    // check format of "value"
                    if (!check_format(value, 2, 3, 3)) {
                        dialog.write_stdout_line("Wrong format of one of \"" + element_name + "\" at " + path + "!");
                        return false;
                    }
                }
            }

            // check "hasScalingMasterField"
            element_name = "hasScalingMasterField";
            // The scaling field is optional. When it is present, all four case0bXX factors are
            // required, not just some of them.
            XmlElement hasScalingMasterField_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref postCast_xml, element_name);
            if (hasScalingMasterField_xml != null) {
                // check eepField
                if (!check_eepField(dialog, path, hasScalingMasterField_xml, true)) {
                    dialog.write_stdout_line("Field defined in \"" + path + "\" does not exist!");
                    return false;
                }
                // get "case0b00_10BaseScalingFactor"
                XmlElement case0b00_10BaseScalingFactor = checkAndGet_onlyOneDirectChildWithTagNameElement(ref hasScalingMasterField_xml, "case0b00_10BaseScalingFactor");
                // get "case0b01_10BaseScalingFactor"
                XmlElement case0b01_10BaseScalingFactor = checkAndGet_onlyOneDirectChildWithTagNameElement(ref hasScalingMasterField_xml, "case0b01_10BaseScalingFactor");
                // get "case0b10_10BaseScalingFactor"
                XmlElement case0b10_10BaseScalingFactor = checkAndGet_onlyOneDirectChildWithTagNameElement(ref hasScalingMasterField_xml, "case0b10_10BaseScalingFactor");
                // get "case0b11_10BaseScalingFactor"
                XmlElement case0b11_10BaseScalingFactor = checkAndGet_onlyOneDirectChildWithTagNameElement(ref hasScalingMasterField_xml, "case0b11_10BaseScalingFactor");
                // test if not all "case0bXX_10BaseScalingFactor" items are return NULL
                if (case0b00_10BaseScalingFactor == null || case0b01_10BaseScalingFactor == null || case0b10_10BaseScalingFactor == null || case0b11_10BaseScalingFactor == null) {
                    dialog.write_stdout_line("Not all 4 \"case0bXX_10BaseScalingFactor\" items are defined in " + path + "! (case0b00, case0b01, case0b10 and case0b11)");
                    return false;
                }
                // Keys 0 to 3 match the cases 0b00 to 0b11, so the factors are checked in case
                // order.
                SortedList<int, XmlElement> case0bXX_10BaseScalingFactors = new SortedList<int, XmlElement>(4);
                case0bXX_10BaseScalingFactors.Add(0, case0b00_10BaseScalingFactor);
                case0bXX_10BaseScalingFactors.Add(1, case0b01_10BaseScalingFactor);
                case0bXX_10BaseScalingFactors.Add(2, case0b10_10BaseScalingFactor);
                case0bXX_10BaseScalingFactors.Add(3, case0b11_10BaseScalingFactor);

                foreach (XmlElement case0bXX_10BaseScalingFactors_element in case0bXX_10BaseScalingFactors.Values) {
                    // check if "case0bXX_10BaseScalingFactors_value" can be parsed to int
                    int case0bXX_10BaseScalingFactors_value;
                    // Int32.TryParse with no style argument accepts surrounding whitespace and a
                    // leading sign. For example, " -3 " parses, while "0x10", "1.5" and an empty
                    // text fail.
                    if (!Int32.TryParse(case0bXX_10BaseScalingFactors_element.InnerText, out case0bXX_10BaseScalingFactors_value)) {
                        dialog.write_stdout_line("Wrong format of one of \"case0bXX_10BaseScalingFactor\" at " + path + "!");
                        return false;
                    }
                    // test is it is within [-128, 127]
                    if (case0bXX_10BaseScalingFactors_value > 127 || case0bXX_10BaseScalingFactors_value < -128) {
                        dialog.write_stdout_line("Wrong format of one of \"case0bXX_10BaseScalingFactor\" at " + path + "! (must be within [-128,127] )");
                        return false;
                    }
                }
            }
            return true;
        }


        /** Checks if the "<relatedLUT>" exist in "<PhysicalTables><LUTs>".
         *  @param[in] relatedLUT_xml The "<relatedLUT>" element
         *  @param[in] xDoc The whole file
         */
        public bool check_realtedLUTexistInLUTs_map(configuration dialog, String in_path, String relatedLUT_xml, XmlDocument xDoc) {

            // The LUT list is read from the whole document on every call, so each conversion that
            // has a relatedLUT triggers a fresh scan.
            SortedList listOf_LUTs = Constants.settings.deviceCatalogue.getListOf_LUTs_xml(dialog, xDoc);
            bool isFound = false;
            String number;
            foreach (XmlElement LUT in listOf_LUTs.Values) {
                XmlElement LUT_item = LUT;
                number = checkAndGet_onlyOneDirectChildWithTagName(ref LUT_item, "number");
                // This is ordinal, case-sensitive string equality, so a relatedLUT of "1" does not
                // match a LUT numbered "01". The first match ends the search.
                if (number != null && number.Equals(relatedLUT_xml)) {
                    isFound = true;
                    break;
                }
            }
            // If the document has no LUTs, this is always false.
            return isFound;
        }


        /** Checks if the field (direction & field number) as defined in a "<eepField>" element exists in the RFT.
         * @param[in] eepField_xml The "eepField" element
         * @param[in] isDependentFieldInPostCast "true" if we are checking a KNX parameter or function that depends of another parameter or function in postCast
                                                 "false" if we are checking a conversion item
         */
        public bool check_eepFieldExistInThisRFT(configuration dialog, String in_path, XmlElement eepField_xml, bool isDependentFieldInPostCast) {
            // Reads the direction and field numbers from the given element. It then looks them up
            // in the "directions" element that belongs to the channel and role enclosing the
            // conversion.
            String path = in_path;
            String element_name = "directionNumber";
            String directionNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, element_name);
            element_name = "fieldNumber";
            String fieldNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, element_name);
            XmlElement currentDirections;
            // For the conversion's own eepField, the ancestors of eepField_xml give the context
            // directly.
            if (!isDependentFieldInPostCast) {
                // get "directions" element
                currentDirections = get_currentDirections(eepField_xml);
            }
            else {
                // get parent till eepField_xml
                XmlElement parent_call0 = (XmlElement)eepField_xml.ParentNode;
                // A dependent element sits under postCast, so two levels up is the conversion
                // element. Its eepField supplies the context. The direction number still comes
                // from the dependent element, so it may name a different direction of the same
                // profile.
                XmlElement parent_call1 = (XmlElement)parent_call0.ParentNode;
                // get eepField_xml
                XmlElement eepField_xml2 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref parent_call1, "eepField");
                // get "directions" element
                currentDirections = get_currentDirections(eepField_xml2);
            }
            // try to get the direction number "directionNumber_innerText"
            element_name = "direction";
            // This is null when no "direction" child carries exactly this number.
            XmlElement direction_xml = get_direction(currentDirections, directionNumber_innerText);
            if (direction_xml == null) {
                dialog.write_stdout_line("\"" + element_name + "\" needed in \"" + path + "\" is not defined in 'profiles'!");
                return false;
            }
            // try to get the field number "fieldNumber_innerText"
            element_name = "field";
            XmlElement field_xml = get_field(ref direction_xml, fieldNumber_innerText);
            if (field_xml == null) {
                dialog.write_stdout_line("\"" + element_name + "\" needed in \"" + path + "\" is not defined in 'profiles'!");
                return false;
            }
            return true;
        }


        /** Get current "<directions>" from the current "<eepField>", the current "<role>" and the current channel.
        */
        public XmlElement get_currentDirections(XmlElement eepField_xml) {
            // go two level up and find all "role" items
            String element_name;
            // Assumes a fixed depth. "directions" must be a direct child of the parent of the
            // roles element. If there is not exactly one, null is returned and passed on to
            // get_direction.
            XmlElement currentRoles = get_currentRoles(eepField_xml);
            XmlElement parentRole = (XmlElement)currentRoles.ParentNode;
            // get "directions"
            element_name = "directions";
            XmlElement currentDirections = checkAndGet_onlyOneDirectChildWithTagNameElement(ref parentRole, element_name);
            return currentDirections;
        }


        /** Get current "roles" from the current "<eepField>" and the current channel.
         */
        public XmlElement get_currentRoles(XmlElement eepField_xml) {
            // get to the first parent of the current "<eepField>"
            XmlElement currentRole = get_currentRole(eepField_xml);
            // go one level up!
            XmlElement currentRoles = (XmlElement)currentRole.ParentNode;
            return currentRoles;
        }


        /** Get current "role" from the current "<eepField>" and the current channel.
         */
        public XmlElement get_currentRole(XmlElement eepField_xml) {
            // get current channel
            XmlElement currentChannel = get_currentChannel(eepField_xml);
            // go one level up
            XmlElement currentRole = (XmlElement)currentChannel.ParentNode;
            // The role is the direct parent of the channel. Its element name is what
            // check_directionCoherence compares against "KNXENOisEnoActive".
            return currentRole;
        }


        /** Get a "direction" using its number
         *  @param[in] directionNumber_innerText The inner text of "<directionNumber>" within the "<eepField>"
         *  @param[in] directions_xml The "<directions>"
         */
        public XmlElement get_direction(XmlElement directions_xml, String directionNumber_innerText) {
            String element_name = "direction";
            // The first direction whose "number" text matches wins. Directions without a usable
            // "number" are skipped, not reported.
            SortedList direction_xmls = getDirectChildsWithTagName(directions_xml, element_name);
            XmlElement returnedDirection = null;
            String inner_directionNumber = null;
            element_name = "number";            
            foreach (XmlElement directionItem in direction_xmls.Values) {
                XmlElement direction_element = directionItem;
                inner_directionNumber = checkAndGet_onlyOneDirectChildWithTagName(ref direction_element, element_name);
                if (inner_directionNumber != null)
                {
                    if (inner_directionNumber.Equals(directionNumber_innerText))
                    {
                        returnedDirection = directionItem;
                        break;
                    }
                }
            }
            return returnedDirection;
        }


        /** Get "field" using its number
         *  @param[in] fieldNumber_innerText The inner text of "<fieldNumber>" within the "<eepField>"
         *  @param[in] direction_xml The "<direction>"
         */
        public XmlElement get_field(ref XmlElement direction_xml, String fieldNumber_innerText) {
            String element_name = "field";
            // Same rule as get_direction: the first matching field wins, and fields without a
            // usable "number" are skipped.
            SortedList field_xmls = getDirectChildsWithTagName(direction_xml, element_name);
            XmlElement returnedField = null;
            String inner_fieldNumber = null;
            element_name = "number";
            foreach (XmlElement fieldItem in field_xmls.Values) {
                XmlElement field_element = fieldItem;
                inner_fieldNumber = checkAndGet_onlyOneDirectChildWithTagName(ref field_element, element_name);
                if (inner_fieldNumber != null) {
                    if (inner_fieldNumber.Equals(fieldNumber_innerText)) {
                        returnedField = fieldItem;
                        break;
                    }
                }
            }
            return returnedField;
        }


        /** Get current "channel" ("txChannel" or "rxChannel") from the current "<eepField>".
        */
        public XmlElement get_currentChannel(XmlElement eepField_xml) {
            // get parent till "<hasValidityMasterField_xml>"
            XmlElement parent_call0 = (XmlElement)eepField_xml.ParentNode;
            // The channel is always exactly three levels above the element passed in. The casts
            // throw InvalidCastException if an ancestor is not an XmlElement, for example the
            // XmlDocument itself. A detached node has a null ParentNode and throws
            // NullReferenceException.
            XmlElement parent_call1 = (XmlElement)parent_call0.ParentNode;
            XmlElement currentChannel = (XmlElement)parent_call1.ParentNode;
            return currentChannel;
        }


        /** Checks the coherence between "<directionNumber>", "txChannel" and "KNXENOisEnoActive"
         */
        public bool check_directionCoherence(configuration dialog, String in_path, XmlElement eepField_xml, bool isDependentFieldInPostCast) {
            // get the "<dirNumber>"
            String path = in_path;
            // The expected direction depends on two facts. The first is whether the enclosing role
            // element is named "KNXENOisEnoActive". The second is whether the enclosing channel is
            // named "txChannel".
            String element_name = "directionNumber";
            String directionNumber_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, element_name);
            Boolean isKNXENOisEnoActive;
            XmlElement currentRole;
            if (!isDependentFieldInPostCast) {
                // get current "role"
                currentRole = get_currentRole(eepField_xml);
            }
            else {
                // get parent till eepField_xml
                XmlElement parent_call0 = (XmlElement)eepField_xml.ParentNode;
                XmlElement parent_call1 = (XmlElement)parent_call0.ParentNode;
                // get eepField_xml
                XmlElement eepField_xml2 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref parent_call1, "eepField");
                // get current "role"
                currentRole = get_currentRole(eepField_xml2);
            }
            // test the role
            element_name = "KNXENOisEnoActive";
            // The element name must match exactly. Any other role name counts as not active.
            if (currentRole.Name.Equals(element_name)) {
                isKNXENOisEnoActive = true;
            }
            else {
                isKNXENOisEnoActive = false;
            }
            Boolean isTxChannel;
            XmlElement currentChannel;
            if (!isDependentFieldInPostCast) {
                 // get current "channel"
                currentChannel = get_currentChannel(eepField_xml);
            }
            else {
                // get parent till eepField_xml
                XmlElement parent_call0 = (XmlElement)eepField_xml.ParentNode;
                XmlElement parent_call1 = (XmlElement)parent_call0.ParentNode;
                // get eepField_xml
                XmlElement eepField_xml2 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref parent_call1, "eepField");
                // get current "channel"
                currentChannel = get_currentChannel(eepField_xml2);
            }
            // test the channel
            element_name = "txChannel";
            // Any channel element not named exactly "txChannel" is treated as the receiving side.
            if (currentChannel.Name.Equals(element_name)) {
                isTxChannel = true;
            }
            else {
                isTxChannel = false;
            }
            // now actually check the "directionCoherence"
            Boolean isCoherent = true;
            // Expected directions are as follows. Active role with txChannel expects "1". Active
            // role with any other channel expects "2". Other role with txChannel expects "2".
            // Other role with any other channel expects "1". So the two settings swap the meaning
            // of the direction numbers.
            if (isKNXENOisEnoActive == true) {
                if (isTxChannel == true) {
                    if (!directionNumber_innerText.Equals("1")) {
                        isCoherent = false;
                    }
                }
                else {
                    if (!directionNumber_innerText.Equals("2")) {
                        isCoherent = false;
                    }
                }
            }
            else {
                if (isTxChannel == true) {
                    if (!directionNumber_innerText.Equals("2")) {
                        isCoherent = false;
                    }
                }
                else {
                    if (!directionNumber_innerText.Equals("1")) {
                        isCoherent = false;
                    }
                }
            }
            // The caller writes its own line as well, so one incoherent field produces two lines
            // in the dialog.
            if (!isCoherent) {
                dialog.write_stdout_line("\"direcion number\" in " + path + " is not as expected!");
            }
            return isCoherent;
        }


        /** Checks if the "<deviceToEEPs_map>" passed in "<deviceToEEPs_map>" is a valid one. Valid as defined by the XSDs in lib folder.
         *  @param[in] deviceToEEPs_map The "<deviceToEEPs_map>" element
         *  @param[in] in_path A path of the final XML file that will be added to "<xml_in>" to find out possible errors.
         */
        public bool check_deviceToEEPs_map(configuration dialog, String in_path, XmlElement deviceToEEPs_map, XmlDocument xDoc) {
            // Both sections are required. toBeIntegrated is checked first, and if it fails,
            // toBeEmulated is not examined.
            String path = in_path;
            String element_name = "toBeIntegrated";
            XmlElement toBeIntegrated = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceToEEPs_map, element_name);
            if (toBeIntegrated == null) {
                dialog.write_stdout_line("There is no \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check "toBeIntegrated"
            if (!check_toBeInegrated_or_toBeEmulated(dialog, path + "\\" + element_name, toBeIntegrated, xDoc)) {
                dialog.write_stdout_line("\"" + element_name + "\" element is wrong!");
                return false;
            }
            element_name = "toBeEmulated";
            XmlElement toBeEmulated = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceToEEPs_map, element_name);
            if (toBeEmulated == null) {
                dialog.write_stdout_line("There is no \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // check "toBeEmulated"
            if (!check_toBeInegrated_or_toBeEmulated(dialog, path + "\\" + element_name, toBeEmulated, xDoc)) {
                dialog.write_stdout_line("\"" + element_name + "\" element is wrong!");
                return false;
            }
            return true;
        }


        /** Checks if the "<toBeInegrated>" or "<toBeEmulated>" passed in "<toBeIntegrated_xml>" is a valid one. Valid as defined by the XSDs in lib folder.
         *  @param[in] toBeIntegrated_xml The "<toBeInegrated>" or "<toBeEmulated>" element
         *  @param[in] in_path A path of the final XML file that will be added to "<xml_in>" to find out possible errors.
         */
        public bool check_toBeInegrated_or_toBeEmulated(configuration dialog, String in_path, XmlElement toBeIntegrated_xml, XmlDocument xDoc) {

            String element_name = "group";
            String path = in_path;
            SortedList list_of_groups = getDirectChildsWithTagName(toBeIntegrated_xml, element_name);
            if (list_of_groups.Count == 0) {
                dialog.write_stdout_line("There is no \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            Int32 n = 0;
            // A fresh list is made for each call, so group names must be unique within
            // toBeIntegrated and within toBeEmulated. The same name may still appear in both.
            SortedList listOfGroups = new SortedList();
            foreach (XmlElement group_xml in list_of_groups.Values) {
                XmlElement group_item = group_xml;
                // check the "group_xml"
                if (!check_group(dialog, path + "\\" + element_name, group_xml, listOfGroups, xDoc)) {

                    // The name is read again only to label the message. If it cannot be read, the
                    // label is left out.
                    String inner_name = checkAndGet_onlyOneDirectChildWithTagName(ref group_item, "name");
                    String info = "";
                    if (inner_name != null) {
                        info = " (named " + inner_name + ")";
                    }
                    dialog.write_stdout_line("\"" + element_name + "\" element" + info + " is wrong!");
                    return false;
                }
                String name = checkAndGet_onlyOneDirectChildWithTagName(ref group_item, "name");
                // A name is added only after its group passes, so of two equal names the second
                // one is reported. The running counter used as the key means SortedList.Add never
                // hits a duplicate key.
                listOfGroups.Add(n++, name);
                
            }
            return true;
        }


        /** Checks if the "<group>" passed in "<group_xml>" is a valid one. Valid as defined by the XSDs in lib folder.
         *  @param[in] group_xml The "<group>" element
         *  @param[in] in_path A path of the final XML file that will be added to "<xml_in>" to find out possible errors.
         */
        public bool check_group(configuration dialog, String in_path, XmlElement group_xml, SortedList in_listOfGroups, XmlDocument xDoc) {
            String element_name = "name";
            String path = in_path;
            String groupName_xml = checkAndGet_onlyOneDirectChildWithTagName(ref group_xml, element_name);
            if (groupName_xml == null) {
                dialog.write_stdout_line("There is not only one \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            path = path + "[" + groupName_xml + "]";
            // This runs before the devices are checked, so a duplicate group name is reported
            // without examining its devices.
            if (in_listOfGroups.ContainsValue(groupName_xml)) {                
                dialog.write_stdout_line("\"name\" " + groupName_xml + " is already used by another \"device\" in \"" + path + "\"!");                
                return false;
            }
            element_name = "device";                        
            SortedList list_of_devices = getDirectChildsWithTagName(group_xml, element_name);
            if (list_of_devices.Count == 0) {
                dialog.write_stdout_line("There is no \"" + element_name + "\" element in \"" + path + "\"!");
                return false;
            }
            // A fresh list is made for each group, so it only collects device names from this
            // group.
            SortedList listOfDevices = new SortedList();
            Int32 n = 0;
            foreach (XmlElement device_xml in list_of_devices.Values) {
                XmlElement device_item = device_xml;
                // check the "device_xml"
                if (!check_device(dialog, path + "\\" + element_name, device_xml, listOfDevices, xDoc)) {
                    String inner_name = checkAndGet_onlyOneDirectChildWithTagName(ref device_item, "name");
                    String info = "";
                    if (inner_name != null) {
                        info = " (named " + inner_name + ")";
                    }
                    dialog.write_stdout_line("\"" + element_name + "\" element" + info + " is wrong!");
                    return false;

                }
                String name = checkAndGet_onlyOneDirectChildWithTagName(ref device_item, "name");
                // As with groups, a device's name is recorded only after check_device accepts it.
                // The counter key keeps Add from throwing on equal names.
                listOfDevices.Add(n++, name);

            }
            return true;
        }
    }
}
