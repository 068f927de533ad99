/*
 * Builds in-memory setting objects from a device-catalogue XML tree: the com-object groups of a
 * role, and, for one conversion element, its lookup table, EEP field, pre-cast, function,
 * post-cast and the validity and scaling master fields it depends on. create_Conversion drives the
 * process, calling the create_ and get_ helpers on child elements of the conversion node. Several
 * helpers are not given the role directly; they climb a fixed number of ParentNode levels from the
 * element they receive, so they depend on the exact nesting of the catalogue. Elements are matched
 * by comparing number texts as strings, not parsed values, so "01" and "1" do not match.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.Xml;

#endregion

using JaldeLor.Model;

namespace JaldeLor
{
    public partial class DeviceCatalogue
    {

        #region GET COM OBJECTS for Role (identified by rorg, func, type, variant) from XML (v2)



        /// <summary>
        /// Resolves the role for the given rorg, func, type and variant through get_profiles and
        /// get_role. It then returns the direct group children of the role's single comObjectGroups
        /// element.
        /// </summary>
        public System.Collections.SortedList getListOfComObjectGroups_xml(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
        {
            XmlElement profiles_xml = get_profiles(dialog, xDoc);
            XmlElement role_xml = get_role(dialog, profiles_xml, rorg, func, type, variant, knxEnoIsEnoActive);

            XmlElement comObjectGroups_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, "comObjectGroups");
            System.Collections.SortedList list_xml_entries = new System.Collections.SortedList();
            // A role without a comObjectGroups element yields an empty list rather than null, so
            // callers can iterate the result without a null check.
            if (comObjectGroups_xml != null)
            {
                list_xml_entries = getDirectChildsWithTagName(comObjectGroups_xml, "group");
            }
            return list_xml_entries;
        }

        /// <summary>
        /// Reads the relatedLUT, eepField, preCast, function and postCast children of a conversion
        /// element. It combines them with the dependent fields found in the eepField's direction
        /// into one SettingConversion.
        /// </summary>
        public SettingConversion create_Conversion(configuration dialog, XmlElement conversion_xml)
        {
            // LUT
            XmlElement relatedLUT_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "relatedLUT");
            byte[][] relatedLUT = create_relatedLUT(relatedLUT_xml);

            // find direction
            XmlElement eepField_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "eepField");
            SettingEEPField_v2 eepField = create_EEPfield(eepField_xml);
            
            // get preCast
            XmlElement preCast_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "preCast");
            SettingPreCast preCast = create_PreCast(preCast_xml);

            // get function
            XmlElement function_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "function");
            SettingFunction forwardFunction = create_Function(function_xml);
            // Forward and backward functions are two distinct instances built from the same
            // function element, so they start with identical byte codes and parameters.
            SettingFunction backwardFunction = create_Function(function_xml);

            // get postCast
            XmlElement postCast_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "postCast");
            SettingPostCast postCast = create_PostCast(postCast_xml);


            

            // The direction is chosen by the eepField's directionNumber. The validity and scaling
            // master fields below are searched for among that direction's field children.
            XmlElement directions_xml = get_currentDirections(eepField_xml);
            String directionNumberTag = "directionNumber";
            String directionNumberStr = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, directionNumberTag);
            String dirStr = directionNumberStr;
            XmlElement direction_xml = get_direction(directions_xml, dirStr);


            // DependentFields
            SettingDependentFields dependentFields = create_dependentFields(postCast_xml, direction_xml);

            // create conversion
            SettingConversion newConversion = new SettingConversion(relatedLUT, dependentFields, eepField, preCast, forwardFunction, backwardFunction, postCast);
            return newConversion;
        }

        /// <summary>
        /// Returns null when there is no relatedLUT element, or when no LUT in the role's LUTs_map
        /// has a number text equal to the relatedLUT text. When several LUTs share that number, the
        /// last one in the list wins, because each match overwrites relatedLUT.
        /// </summary>
        public byte[][] create_relatedLUT(XmlElement relatedLUT_xml)
        {
            byte[][] relatedLUT = null;

            if (relatedLUT_xml == null)
            {
                return null;
            }
            System.Collections.SortedList LUT_list = this.getListOf_LUTs_xml(relatedLUT_xml);
            string LUTnumberTxt;
            XmlElement LUT_xml;
            foreach (XmlElement listEntry_xml in LUT_list.Values)
            {
                LUT_xml = listEntry_xml;
                LUTnumberTxt = checkAndGet_onlyOneDirectChildWithTagName(ref LUT_xml, "number");
                if (LUTnumberTxt.Equals(relatedLUT_xml.InnerText))
                {
                    
                    string activeRowsTxt = checkAndGet_onlyOneDirectChildWithTagName(ref LUT_xml, "activeRows");
                    byte activeRows = convert_oneByteText_to_byte(activeRowsTxt);

                    // Example: activeRows 3 reads row0, row1 and row2, each with column0 and
                    // column1, giving a 3x2 byte table. An activeRows of 0 gives an empty array,
                    // not null.
                    relatedLUT = new byte[activeRows][];

                    
                    XmlElement rootNode_xml = listEntry_xml;

                    for (int row = 0; row < relatedLUT.Length; row++)
                    {
                        string rowTxt = "row" + row;
                        // Row and column elements are looked up by constructed tag names, so they
                        // must be numbered consecutively from row0 and column0.
                        XmlElement rowNode_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref rootNode_xml, rowTxt);
                        relatedLUT[row] = new byte[2];

                        for (int col = 0; col < 2; col++)
                        {
                            string colTxt = "column" + col;
                            string columnTxt = checkAndGet_onlyOneDirectChildWithTagName(ref rowNode_xml, colTxt);
                            relatedLUT[row][col] = convert_oneByteText_to_byte(columnTxt);
                        }

                    }
                }
                
            }

            return relatedLUT;
        }

        /// <summary>
        /// Climbs ten ParentNode levels from the relatedLUT element to the element it treats as the
        /// role, then returns the LUT children of that element's LUTs_map. Any change in nesting
        /// depth makes it land on a different ancestor.
        /// </summary>
        public System.Collections.SortedList getListOf_LUTs_xml(XmlElement relatedLUT_xml)
        {
            XmlElement conversion_xml = (XmlElement)relatedLUT_xml.ParentNode;
            XmlElement LUTs_supportedPIDs_xml = (XmlElement)conversion_xml.ParentNode;
            XmlElement settings_xml = (XmlElement)LUTs_supportedPIDs_xml.ParentNode;
            XmlElement comObject_xml = (XmlElement)settings_xml.ParentNode;
            XmlElement comObjectTable_xml = (XmlElement)comObject_xml.ParentNode;
            XmlElement comObjectTables_xml = (XmlElement)comObjectTable_xml.ParentNode;
            XmlElement settingsForLTs_xml = (XmlElement)comObjectTables_xml.ParentNode;
            XmlElement group_xml = (XmlElement)settingsForLTs_xml.ParentNode;
            XmlElement comObjectGrous_xml = (XmlElement)group_xml.ParentNode;
            XmlElement role_xml = (XmlElement)comObjectGrous_xml.ParentNode;
            XmlElement LUTsMap_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, "LUTs_map");

            return getDirectChildsWithTagName(LUTsMap_xml, "LUT");
        }

        /// <summary>
        /// Collects up to two validity master fields and at most one scaling master field. With no
        /// validity masters, both validity slots stay null.
        /// </summary>
        public SettingDependentFields create_dependentFields(XmlElement postCast_xml, XmlElement direction_xml)
        {
            SettingValidityField vField1 = null;
            SettingValidityField vField2 = null;
            SettingScalingField sField = null;

            System.Collections.Generic.SortedList<int, SettingValidityField> validityMasterFields = get_listOfValidityMasterFields(postCast_xml, direction_xml);
            // Keys are insertion order 0 and 1, so key 0 holds the first match found.
            if (validityMasterFields.Count == 1)
            {
                vField1 = validityMasterFields[0];
            }
            else if (validityMasterFields.Count == 2)
            {
                vField1 = validityMasterFields[0];
                vField2 = validityMasterFields[1];
            }

            sField = get_scalingMasterField(postCast_xml, direction_xml);

            SettingDependentFields dependentFields = new SettingDependentFields(vField1, vField2, sField);
            return dependentFields;
        }

        /// <summary>
        /// For each hasValidityMasterField child of postCast, finds every direction field whose
        /// number text equals the master's fieldNumber. It records that field's number, offset and
        /// size together with the value given in the master. The capacity of 2 acts as the limit:
        /// the method returns as soon as two fields are collected and ignores further masters.
        /// </summary>
        private System.Collections.Generic.SortedList<int, SettingValidityField> get_listOfValidityMasterFields(XmlElement postCast_xml, XmlElement direction_xml)
        {
            System.Collections.Generic.SortedList<int, SettingValidityField> vfList = new System.Collections.Generic.SortedList<int, SettingValidityField>(2);

            System.Collections.SortedList hasVfMasterList = getDirectChildsWithTagName(postCast_xml, "hasValidityMasterField");
            if (hasVfMasterList.Count == 0)
            {
                return vfList;
            }

            XmlElement hasVfMaster_xml, vfMasterField_xml;
            string vfMasterField_number_txt;
            foreach (XmlElement listEntry_xml in hasVfMasterList.Values)
            {
                hasVfMaster_xml = listEntry_xml;

                vfMasterField_xml = hasVfMaster_xml;
                vfMasterField_number_txt = checkAndGet_onlyOneDirectChildWithTagName(ref vfMasterField_xml, "fieldNumber");


                string vfNumber = vfMasterField_number_txt;

                System.Collections.SortedList eepFieldList = getDirectChildsWithTagName(direction_xml, "field");

                XmlElement field_xml;
                string fieldNumber_txt, fieldOffset_txt, fieldSize_txt, fieldValueInMaster_txt;
                foreach (XmlElement listEntry_field_xml in eepFieldList.Values)
                {
                    field_xml = listEntry_field_xml;
                    fieldNumber_txt = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "number");

                    if (fieldNumber_txt.Equals(vfNumber))
                    {
                        fieldNumber_txt = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "number");
                        fieldOffset_txt = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "offset");
                        fieldSize_txt = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "size");
                        // value comes from the master element, while number, offset and size come
                        // from the matched direction field.
                        fieldValueInMaster_txt = checkAndGet_onlyOneDirectChildWithTagName(ref vfMasterField_xml, "value");

                        byte number, offset, size, value;
                        // TryParse results are ignored, so a missing, non-numeric or out-of-range
                        // text (such as 300) becomes 0 instead of failing.
                        byte.TryParse(fieldNumber_txt, out number);
                        byte.TryParse(fieldOffset_txt, out offset);
                        byte.TryParse(fieldSize_txt, out size);
                        value = convert_oneByteText_to_byte(fieldValueInMaster_txt);


                        
                        SettingValidityField newVField = new SettingValidityField(number, offset, size, value);
                        // The key is the current count, giving 0 and then 1. After the second Add,
                        // Count 2 reaches the capacity 2 and the list is returned at once.
                        vfList.Add(vfList.Count, newVField);
                        if (vfList.Count >= vfList.Capacity)
                        {
                            return vfList;
                        }
                        
                    }
                }
            }
         
            return vfList;
        }

        /// <summary>
        /// Pairs the single hasScalingMasterField of postCast with the first direction field whose
        /// number text equals its fieldNumber. It builds a SettingScalingField from that field's
        /// number, offset and size plus four scaling factors. Returns null when the element is
        /// missing or no field matches.
        /// </summary>
        private SettingScalingField get_scalingMasterField(XmlElement postCast_xml, XmlElement direction_xml)
        {
            XmlElement hasScalingMasterField_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref postCast_xml, "hasScalingMasterField");
            if (hasScalingMasterField_xml == null)
            {
                return null;
            }

            SettingScalingField sField = null;

            string sFieldNumber_txt = checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "fieldNumber");
            string sNumber = sFieldNumber_txt;

            System.Collections.SortedList eepFieldList = getDirectChildsWithTagName(direction_xml, "field");

            XmlElement field_xml;
            string fieldNumber_txt;
            string fieldOffset_txt, fieldSize_txt, scalingFactor_0b00_txt, scalingFactor_0b01_txt, scalingFactor_0b10_txt, scalingFactor_0b11_txt;
            byte fieldNumberByte, offsetByte, sizeByte;
            short parsedScaling_0b00, parsedScaling_0b01, parsedScaling_0b10, parsedScaling_0b11;
            byte scalingFactor_0b00, scalingFactor_0b01, scalingFactor_0b10, scalingFactor_0b11;
            byte[] scalingFactor;
            foreach (XmlElement listEntry_field_xml in eepFieldList.Values)
            {
                field_xml = listEntry_field_xml;
                
                fieldNumber_txt = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "number");

                if (fieldNumber_txt.Equals(sNumber))
                {
                    fieldNumber_txt = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "number");
                    fieldOffset_txt = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "offset");
                    fieldSize_txt = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "size");
                    scalingFactor_0b00_txt = checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "case0b00_10BaseScalingFactor");
                    scalingFactor_0b01_txt = checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "case0b01_10BaseScalingFactor");
                    scalingFactor_0b10_txt = checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "case0b10_10BaseScalingFactor");
                    scalingFactor_0b11_txt = checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "case0b11_10BaseScalingFactor");

                    byte.TryParse(fieldNumber_txt, out fieldNumberByte);
                    byte.TryParse(fieldOffset_txt, out offsetByte);
                    byte.TryParse(fieldSize_txt, out sizeByte);

                    // Factors are parsed as signed shorts so negative values are accepted;
                    // unparsable or missing text leaves 0.
                    short.TryParse(scalingFactor_0b00_txt, out parsedScaling_0b00);
                    short.TryParse(scalingFactor_0b01_txt, out parsedScaling_0b01);
                    short.TryParse(scalingFactor_0b10_txt, out parsedScaling_0b10);
                    short.TryParse(scalingFactor_0b11_txt, out parsedScaling_0b11);

                    // Only the low eight bits are kept, as two's-complement bytes: -1 becomes 255,
                    // -3 becomes 253, and 300 wraps to 44.
                    scalingFactor_0b00 = (byte)((byte.MaxValue) & parsedScaling_0b00);
                    scalingFactor_0b01 = (byte)((byte.MaxValue) & parsedScaling_0b01);
                    scalingFactor_0b10 = (byte)((byte.MaxValue) & parsedScaling_0b10);
                    scalingFactor_0b11 = (byte)((byte.MaxValue) & parsedScaling_0b11);

                    // Index 0 to 3 holds the factors for case0b00 to case0b11, in that order.
                    scalingFactor = new byte[4] { scalingFactor_0b00, scalingFactor_0b01, scalingFactor_0b10, scalingFactor_0b11 };

                    sField = new SettingScalingField(fieldNumberByte, offsetByte, sizeByte, scalingFactor);
                    return sField;
                }
            }
            return sField;
        }

        /// <summary>
        /// Takes the field number from the role's eepField element but the offset and size from the
        /// matching field in the role's direction. The related text is an empty MultiLanguageText.
        /// </summary>
        public SettingEEPField_v2 create_EEPfield(XmlElement eepField_xml)
        {
            // direction Number
            String directionNumberTag = "directionNumber";
            String directionNumberStr = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, directionNumberTag);
            Convert.ToInt16(directionNumberStr);

            // field Number
            String fieldNumberTag = "fieldNumber";
            String fieldNumberStr = checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, fieldNumberTag);
            // Parsed as a 16-bit number and then cast to byte. Text outside the short range throws
            // OverflowException, while values from 256 up wrap silently, for example 260 becomes
            // 4.
            byte fieldNumber = (byte)Convert.ToInt16(fieldNumberStr);

            // offset Number
            // size Number
            byte offset = 0;
            byte size = 0;
            // This is null if the direction holds no field with this field number.
            XmlElement fieldProperties_node = get_directionEepField_xml_from_RoleEepField_xml(eepField_xml); 
            String offsetStr = checkAndGet_onlyOneDirectChildWithTagName(ref fieldProperties_node, "offset");
            offset = (byte)Convert.ToInt16(offsetStr);
        
            String sizeStr = checkAndGet_onlyOneDirectChildWithTagName(ref fieldProperties_node, "size");
            size = (byte)Convert.ToInt16(sizeStr);

            MultiLanguageText relatedText = new MultiLanguageText();
            SettingEEPField_v2 newField = new SettingEEPField_v2(fieldNumber, offset, size, relatedText);
            return newField;
        }

        /// <summary>
        /// Converts the byteCode and parameterByte0 texts with convert_oneByteText_to_byte;
        /// create_PostCast follows the same pattern for postCast.
        /// </summary>
        public SettingPreCast create_PreCast(XmlElement preCast_xml)
        {
            String byteCodeTag = "byteCode";
            String byteCodeStr = checkAndGet_onlyOneDirectChildWithTagName(ref preCast_xml, byteCodeTag);

            String par0Tag = "parameterByte0";
            String par0Str = checkAndGet_onlyOneDirectChildWithTagName(ref preCast_xml, par0Tag);

            SettingPreCast preCast = new SettingPreCast();
            preCast.byteCode = convert_oneByteText_to_byte(byteCodeStr);
            preCast.parByte0 = convert_oneByteText_to_byte(par0Str);

            return preCast;
        }

        /// <summary>
        /// Same pattern as create_PreCast, but with four parameter bytes, parameterByte0 to
        /// parameterByte3.
        /// </summary>
        public SettingFunction create_Function(XmlElement function_xml)
        {
            String byteCodeTag = "byteCode";
            String byteCodeStr = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, byteCodeTag);

            String par0Tag = "parameterByte0";
            String par0Str = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, par0Tag);

            String par1Tag = "parameterByte1";
            String par1Str = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, par1Tag);

            String par2Tag = "parameterByte2";
            String par2Str = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, par2Tag);

            String par3Tag = "parameterByte3";
            String par3Str = checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, par3Tag);


            SettingFunction function = new SettingFunction();
            function.byteCode = convert_oneByteText_to_byte(byteCodeStr);
            function.parByte0 = convert_oneByteText_to_byte(par0Str);
            function.parByte1 = convert_oneByteText_to_byte(par1Str);
            function.parByte2 = convert_oneByteText_to_byte(par2Str);
            function.parByte3 = convert_oneByteText_to_byte(par3Str);

            return function;
        }

        public SettingPostCast create_PostCast(XmlElement postCast_xml)
        {
            String byteCodeTag = "byteCode";
            String byteCodeStr = checkAndGet_onlyOneDirectChildWithTagName(ref postCast_xml, byteCodeTag);

            String par0Tag = "parameterByte0";
            String par0Str = checkAndGet_onlyOneDirectChildWithTagName(ref postCast_xml, par0Tag);

            SettingPostCast postCast = new SettingPostCast();
            postCast.byteCode = convert_oneByteText_to_byte(byteCodeStr);
            postCast.parByte0 = convert_oneByteText_to_byte(par0Str);

            return postCast;
        }
       

        /// <summary>
        /// Maps an eepField element in the role's profile section to the field element in the
        /// role's directions section with the same directionNumber and fieldNumber. It climbs six
        /// ParentNode levels to the role, takes the first direction whose number text matches, then
        /// the first field in it whose number matches. It returns null when no field matches.
        /// </summary>
        public XmlElement get_directionEepField_xml_from_RoleEepField_xml(XmlElement currEepField_xml)
        {
            string directionNumberTag = "directionNumber";
            string fieldNumberTag = "fieldNumber";
            string directionNumberStr = checkAndGet_onlyOneDirectChildWithTagName(ref currEepField_xml, directionNumberTag);
            string fieldNumberStr = checkAndGet_onlyOneDirectChildWithTagName(ref currEepField_xml, fieldNumberTag);
            

            XmlElement eepFieldUsage_xml = (XmlElement)currEepField_xml.ParentNode;
            XmlElement eepFieldUsages_xml = (XmlElement)eepFieldUsage_xml.ParentNode;
            XmlElement eepFieldSettings_xml = (XmlElement)eepFieldUsages_xml.ParentNode;
            XmlElement eepProfile_xml = (XmlElement)eepFieldSettings_xml.ParentNode;
            XmlElement profiles_xml = (XmlElement)eepProfile_xml.ParentNode;
            XmlElement role_xml = (XmlElement)profiles_xml.ParentNode;

            XmlElement directions_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, "directions");
            System.Collections.SortedList list_directions = getDirectChildsWithTagName(directions_xml, "direction");

            XmlElement currDirection_xml = null;
            String dirNumberStr = null;
            XmlElement direction_xml;
            // The break keeps the first matching direction if direction numbers repeat.
            foreach (XmlElement listEntry_Role in list_directions.Values) 
            {
                direction_xml = listEntry_Role;
                dirNumberStr = checkAndGet_onlyOneDirectChildWithTagName(ref direction_xml, "number");

                if (dirNumberStr.Equals(directionNumberStr))
                {
                    currDirection_xml = listEntry_Role;
                    break;
                }

            }

            XmlElement field_xml_fromDirection = null;
            XmlElement field_xml;
            String fieldNumberStr_fromDirection;

            System.Collections.SortedList list_fields = getDirectChildsWithTagName(currDirection_xml, "field");
            foreach (XmlElement listEntry_Field in list_fields.Values)
            {
                field_xml = listEntry_Field;
                fieldNumberStr_fromDirection = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "number");

                if (fieldNumberStr_fromDirection.Equals(fieldNumberStr))
                {
                    field_xml_fromDirection = listEntry_Field;
                    break;
                }
            }

            return field_xml_fromDirection;
        }


        #endregion
        #region GET DPT (identified by mcb + t1) from XML (v2)

        /// <summary>
        /// Convert.ToInt16 throws FormatException on non-numeric text and OverflowException outside
        /// -32768 to 32767.
        /// </summary>
        public SettingDPT create_DPT(XmlElement dpt_xml)
        {
            String mainNrStr = checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, "mainNumber");
            String subNrStr = checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, "subNumber");
                String sizeInBitsStr = checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, "sizeInBits");
               short mainNr = Convert.ToInt16(mainNrStr);
               short subNr = Convert.ToInt16(subNrStr);
               short sizeInBits = Convert.ToInt16(sizeInBitsStr);
           
               return new SettingDPT(mainNr, subNr, sizeInBits);
        }

        /// <summary>
        /// Returns the comObject's single conversion child, the element shape create_Conversion
        /// reads.
        /// </summary>
        public XmlElement get_conversion_xml(XmlElement comObject_xml)
        {
           return checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "conversion");   
        }

        private enum FSM_loadCatalogue { RESET, OBTAIN_CATALOGUE_STORE, CHOOSE_CATALOGUE };

        

        #endregion
    }
}
