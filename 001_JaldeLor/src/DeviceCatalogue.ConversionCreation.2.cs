/*
 * Builds a SettingConversion and its parts from a catalogue XML tree. create_Conversion takes the
 * relatedLUT, eepField, preCast, function and postCast children of one conversion element and
 * passes each to its own builder. It then finds the EEP direction named by the eepField, which is
 * used to resolve the validity and scaling master fields. Several helpers find their context by
 * climbing a fixed number of ParentNode levels, so they depend on the element sitting at a known
 * depth in the catalogue layout. Number texts are compared with each other by exact string
 * equality, and values are parsed through convert_oneByteText_to_byte, byte/short TryParse
 * (failures leave 0) or Convert.ToInt16 (failures throw).
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecHawk;

using JaldeLor.Model;
using EIBA.Hawk.Utils;
using EIBA.Interop.EtecFwk;


namespace JaldeLor
{
    public partial class DeviceCatalogue
    {
        #region create_Conversion(...)

        /// <summary>
        /// Each part is built from its own child element. The direction used for the dependent
        /// fields comes from the directionNumber text inside eepField, not from the
        /// SettingEEPField_v2 object built from it.
        /// </summary>
        public SettingConversion create_Conversion(configuration dialog, XmlElement conversion_xml)
        {
            XmlElement relatedLUT_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "relatedLUT");
            byte[][] lut = create_relatedLUT(relatedLUT_xml);

            XmlElement eepField_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "eepField");
            SettingEEPField_v2 eepField = create_EEPfield(eepField_xml);

            XmlElement preCast_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "preCast");
            SettingPreCast preCast = create_PreCast(preCast_xml);

            XmlElement function_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "function");
            SettingFunction function = create_Function(function_xml);
            // Calling create_Function twice on the same element gives two separate SettingFunction
            // instances with identical byte values, passed as the two function arguments.
            SettingFunction function2 = create_Function(function_xml);

            XmlElement postCast_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref conversion_xml, "postCast");
            SettingPostCast postCast = create_PostCast(postCast_xml);

            // The directions element is found relative to eepField_xml. get_direction then picks
            // the entry matching the eepField's directionNumber text.
            XmlElement currDirections_xml = this.get_currentDirections(eepField_xml);
            string dirTag = "directionNumber";
            string currDirNum = this.checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, dirTag);
            string directionNumber = currDirNum;
            XmlElement direction_xml = get_direction(currDirections_xml, directionNumber);

            // Validity and scaling master fields are declared under postCast, but their number,
            // offset and size are read from the selected direction's field list.
            SettingDependentFields dependencyFields = this.create_dependentFields(postCast_xml, direction_xml);

            SettingConversion setConversion = new SettingConversion(lut, dependencyFields, eepField, preCast, function, function2, postCast);
            return setConversion;
        }

        /// <summary>
        /// Returns null when relatedLUT_xml is null, or when no LUT in LUTs_map has a number text
        /// equal to relatedLUT_xml's inner text. The comparison is string-exact, so "1" and "01" do
        /// not match.
        /// </summary>
        public byte[][] create_relatedLUT(XmlElement relatedLUT_xml)
        {
            byte[][] lut = null;

            if (relatedLUT_xml == null)
                return null;

            SortedList listOfLUTs_xml = this.getListOf_LUTs_xml(relatedLUT_xml);

            // The loop does not stop on a match, so if two LUT entries share the number, the table
            // built from the later one in list order is returned.
            foreach (XmlElement aLUTxml in listOfLUTs_xml.Values)
            {
                XmlElement currLUT_xml = aLUTxml;
            
                string number          = this.checkAndGet_onlyOneDirectChildWithTagName(ref currLUT_xml, "number");
                if (number.Equals(relatedLUT_xml.InnerText))
                {
                    string numActiveRows = this.checkAndGet_onlyOneDirectChildWithTagName(ref currLUT_xml, "activeRows");
                    byte numActiveRows_OK = this.convert_oneByteText_to_byte(numActiveRows);

                    // activeRows sets the row count. For example, activeRows 3 reads row0, row1
                    // and row2, each with column0 and column1, giving a 3×2 table; a value of 0
                    // gives an empty, non-null array.
                    lut = new byte[numActiveRows_OK][];
                    // Rows are looked up as direct children of the LUT element itself.
                    XmlElement rows_xml = aLUTxml;

                    for (int i = 0; i < lut.Length; i++)
                    {
                        string currRowTag = "row" + i;
                        XmlElement currRow_xml = this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref rows_xml, currRowTag);

                        lut[i] = new byte[2];
                        for (int j = 0; j < 2; j++)
                        {
                            string currColumnTag = "column" + j;
                            string currColumnValue = this.checkAndGet_onlyOneDirectChildWithTagName(ref currRow_xml, currColumnTag);

                            lut[i][j] = this.convert_oneByteText_to_byte(currColumnValue);
                        }
                    }
                }
            }

            return lut;
        }

        /// <summary>
        /// Climbs ten ancestor levels from relatedLUT_xml to the element that owns LUTs_map and
        /// returns its LUT children as getDirectChildsWithTagName lists them. The element must sit
        /// at exactly that depth; otherwise a null parent is dereferenced or the XmlElement cast
        /// fails on the document node.
        /// </summary>
        public SortedList getListOf_LUTs_xml(XmlElement relatedLUT_xml)
        {
            XmlElement rowXML = (XmlElement)relatedLUT_xml.ParentNode;
            XmlElement columnXML = (XmlElement)rowXML.ParentNode;
            XmlElement lutXML_only = (XmlElement)columnXML.ParentNode;
            XmlElement lutsMap = (XmlElement)lutXML_only.ParentNode;
            XmlElement directionXML = (XmlElement)lutsMap.ParentNode;
            XmlElement fieldXML = (XmlElement)directionXML.ParentNode;
            XmlElement fieldsXML = (XmlElement)fieldXML.ParentNode;
            XmlElement directionsXML = (XmlElement)fieldsXML.ParentNode;
            XmlElement eepXML = (XmlElement)directionsXML.ParentNode;
            XmlElement tt = (XmlElement)eepXML.ParentNode;
            XmlElement LUTs_map = this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref tt, "LUTs_map");

            SortedList LUTs_xml = this.getDirectChildsWithTagName(LUTs_map, "LUT");
            return LUTs_xml;
        }

        /// <summary>
        /// Zero validity master fields leave both slots null, one fills only the first slot, and
        /// two fill both. The scaling field stays null when postCast has no hasScalingMasterField
        /// or its fieldNumber matches no field.
        /// </summary>
        public SettingDependentFields create_dependentFields(XmlElement postCast_xml, XmlElement direction_xml)
        {
            SettingValidityField validityField1 = null;
            SettingValidityField validityField2 = null;
            SettingScalingField scalingMasterField_Out = null;

            SortedList<int, SettingValidityField> listOfValidityMasterFields = this.get_listOfValidityMasterFields(postCast_xml, direction_xml);

            // Keys are the insertion positions 0 and 1, so [0] and [1] here are key lookups.
            if (listOfValidityMasterFields.Count.Equals(1))
                validityField1 = listOfValidityMasterFields[0];
            else if (listOfValidityMasterFields.Count.Equals(2))
            {
                validityField1 = listOfValidityMasterFields[0];
                validityField2 = listOfValidityMasterFields[1];
            }
            else { /* No valitity field */ }

            scalingMasterField_Out = this.get_scalingMasterField(postCast_xml, direction_xml);

            SettingDependentFields dependentFields = new SettingDependentFields(validityField1, validityField2, scalingMasterField_Out);
            return dependentFields;
        }

        /// <summary>
        /// For each hasValidityMasterField under postCast, scans every field of the direction and
        /// builds a SettingValidityField for each field whose number text equals the requested
        /// fieldNumber. Offset and size come from that field, and value comes from the
        /// hasValidityMasterField.
        /// </summary>
        private SortedList<int, SettingValidityField> get_listOfValidityMasterFields(XmlElement postCast_xml, XmlElement direction_xml)
        {
            // The initial capacity of 2 also serves as the upper bound checked after each Add.
            SortedList<int, SettingValidityField> list_toReturn = new SortedList<int, SettingValidityField>(2);

            SortedList hasValidityMasterFields_xml = this.getDirectChildsWithTagName(postCast_xml, "hasValidityMasterField");
            if (hasValidityMasterFields_xml.Count == 0)
                return list_toReturn;
                
            foreach (XmlElement aHasValidityMasterField_x in hasValidityMasterFields_xml.Values)
            {
                XmlElement hasValidityMasterField_xml = aHasValidityMasterField_x;
                string fieldNumber_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref hasValidityMasterField_xml, "fieldNumber");
                string fieldNumber = fieldNumber_str;

                SortedList fields_xml = this.getDirectChildsWithTagName(direction_xml, "field");
                foreach (XmlElement aField_x in fields_xml.Values)
                {
                    XmlElement field_xml = aField_x;
                    string number_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "number");

                    if (number_str.Equals(fieldNumber))
                    {
                        string number_field_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "number");
                        string offset_field_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "offset");
                        string size_field_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "size");

                        string value_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref hasValidityMasterField_xml, "value");

                        byte number, offset, size;
                        // A TryParse failure, including any value above 255, leaves the byte at 0
                        // rather than throwing.
                        byte.TryParse(number_field_str, out number);
                        byte.TryParse(offset_field_str, out offset);
                        byte.TryParse(size_field_str, out size);
                        byte value = this.convert_oneByteText_to_byte(value_str);

                        SettingValidityField validityMasterField = new SettingValidityField(number, offset, size, value);
                        // Keys are 0 and 1 in the order found, which is how create_dependentFields
                        // reads them back.
                        list_toReturn.Add(list_toReturn.Count, validityMasterField);

                        // Once two entries exist, Count reaches Capacity and the method returns,
                        // so any later matches or later hasValidityMasterField elements are
                        // ignored.
                        if (!(list_toReturn.Count < list_toReturn.Capacity))
                            return list_toReturn;
                    }
                }
            }

            return list_toReturn;
        }


        /// <summary>
        /// Returns null when postCast has no hasScalingMasterField (a null from the helper counts
        /// as absent) or when no direction field has the requested number. Otherwise it returns on
        /// the first match.
        /// </summary>
        private SettingScalingField get_scalingMasterField(XmlElement postCast_xml, XmlElement direction_xml)
        {
            XmlElement hasScalingMasterField_xml = this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref postCast_xml, "hasScalingMasterField");
            if (hasScalingMasterField_xml == null)
                return null;

            SettingScalingField scalingMasterField_toReturn = null;
            string fieldNumber_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "fieldNumber");
            string fieldNumber = fieldNumber_str;

            SortedList fields_xml = this.getDirectChildsWithTagName(direction_xml, "field");
            foreach (XmlElement aField_x in fields_xml.Values)
            {
                XmlElement field_xml = aField_x;
                string number_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "number");

                if (number_str.Equals(fieldNumber))
                {
                    string number_field_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "number");
                    string offset_field_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "offset");
                    string size_field_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "size");

                    // The four exponents are read from hasScalingMasterField, while number, offset
                    // and size come from the matched direction field.
                    string pow_0b00_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "case0b00_10BaseScalingFactor");
                    string pow_0b01_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "case0b01_10BaseScalingFactor");
                    string pow_0b10_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "case0b10_10BaseScalingFactor");
                    string pow_0b11_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref hasScalingMasterField_xml, "case0b11_10BaseScalingFactor");

                    byte number, offset, size;
                    byte.TryParse(number_field_str, out number);
                    byte.TryParse(offset_field_str, out offset);
                    byte.TryParse(size_field_str, out size);

                    short pow_0b00_short, pow_0b01_short, pow_0b10_short, pow_0b11_short;
                    short.TryParse(pow_0b00_str, out pow_0b00_short);
                    short.TryParse(pow_0b01_str, out pow_0b01_short);
                    short.TryParse(pow_0b10_str, out pow_0b10_short);
                    short.TryParse(pow_0b11_str, out pow_0b11_short);

                    // Masking keeps the low eight bits of the parsed short, so a negative exponent
                    // is stored in two's complement. For example, -3 parses to 0xFFFD and becomes
                    // 0xFD (253); unparsable text becomes 0.
                    byte pow_0b00_byte = (byte)(0xff & pow_0b00_short);
                    byte pow_0b01_byte = (byte)(0xff & pow_0b01_short);
                    byte pow_0b10_byte = (byte)(0xff & pow_0b10_short);
                    byte pow_0b11_byte = (byte)(0xff & pow_0b11_short);
                    // Array position follows the tag order: case0b00 at index 0 through case0b11
                    // at index 3.
                    byte[] cases = { pow_0b00_byte, pow_0b01_byte, pow_0b10_byte, pow_0b11_byte };

                    scalingMasterField_toReturn = new SettingScalingField(number, offset, size, cases);
                    return scalingMasterField_toReturn;
                }
            }
            return scalingMasterField_toReturn;
        }

        /// <summary>
        /// The field number comes from the eepField element itself. Offset and size in bits come
        /// from the matching field of the EEP direction, found by
        /// get_directionEepField_xml_from_RoleEepField_xml. The setting carries an empty
        /// MultiLanguageText.
        /// </summary>
        public SettingEEPField_v2 create_EEPfield(XmlElement eepField_xml)
        {
            byte directionNumber;
            string directionNumber_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, "directionNumber");
            // Convert.ToInt16 throws FormatException on non-numeric text and OverflowException
            // outside the short range. In the default unchecked context the byte cast keeps the
            // low 8 bits, so 300 becomes 44.
            directionNumber = (byte)Convert.ToInt16(directionNumber_str);

            byte fieldNumber;
            string fieldNumber_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, "fieldNumber");
            fieldNumber = (byte)Convert.ToInt16(fieldNumber_str);

            byte offset_inBits, size_inBits;
            XmlElement directionEepField_xml = this.get_directionEepField_xml_from_RoleEepField_xml(eepField_xml);

            string offset_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref directionEepField_xml, "offset");
            offset_inBits = (byte)Convert.ToInt16(offset_str);

            string size_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref directionEepField_xml, "size");
            size_inBits = (byte)Convert.ToInt16(size_str);

            MultiLanguageText txt = new MultiLanguageText();
            SettingEEPField_v2 setting = new SettingEEPField_v2(fieldNumber, offset_inBits, size_inBits, txt);
            return setting;
        }

        /// <summary>
        /// Reads byteCode and parameterByte0 as one byte each. create_PostCast reads the same two
        /// tags, while create_Function adds parameterByte1 to parameterByte3.
        /// </summary>
        public SettingPreCast create_PreCast(XmlElement preCast_xml)
        {
            string byteCode_str  = this.checkAndGet_onlyOneDirectChildWithTagName(ref preCast_xml, "byteCode");
            string parByte0_str  = this.checkAndGet_onlyOneDirectChildWithTagName(ref preCast_xml, "parameterByte0");

            SettingPreCast precast = new SettingPreCast();
            precast.byteCode = this.convert_oneByteText_to_byte(byteCode_str);
            precast.parByte0 = this.convert_oneByteText_to_byte(parByte0_str);
            return precast;
        }

        /// <summary>
        /// Reads five one-byte values, byteCode plus parameterByte0 to parameterByte3, each through
        /// convert_oneByteText_to_byte. Each call creates a new SettingFunction.
        /// </summary>
        public SettingFunction create_Function(XmlElement function_xml)
        {
            string byteCode_str   = this.checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, "byteCode");
            string parByte0_str   = this.checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, "parameterByte0");
            string parByte1_str   = this.checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, "parameterByte1");
            string parByte2_str   = this.checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, "parameterByte2");
            string parByte3_str   = this.checkAndGet_onlyOneDirectChildWithTagName(ref function_xml, "parameterByte3");

            SettingFunction function = new SettingFunction();
            function.byteCode = this.convert_oneByteText_to_byte(byteCode_str);
            function.parByte0 = this.convert_oneByteText_to_byte(parByte0_str);
            function.parByte1 = this.convert_oneByteText_to_byte(parByte1_str);
            function.parByte2 = this.convert_oneByteText_to_byte(parByte2_str);
            function.parByte3 = this.convert_oneByteText_to_byte(parByte3_str);
            return function;
        }

        public SettingPostCast create_PostCast(XmlElement postCast_xml)
        {
            string byteCode_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref postCast_xml, "byteCode");
            string parByte0_str = this.checkAndGet_onlyOneDirectChildWithTagName(ref postCast_xml, "parameterByte0");

            SettingPostCast postcast = new SettingPostCast();
            postcast.byteCode = this.convert_oneByteText_to_byte(byteCode_str);
            postcast.parByte0 = this.convert_oneByteText_to_byte(parByte0_str);
            return postcast;
        }

       

        #endregion


        #region Auxiliary functions

        /// <summary>
        /// Maps an eepField's directionNumber and fieldNumber to the matching field element in the
        /// EEP's directions list. Matches are exact string comparisons and the first hit wins.
        /// Returns null when no field of the chosen direction has that number.
        /// </summary>
        public XmlElement get_directionEepField_xml_from_RoleEepField_xml(XmlElement currEepField_xml)
        {
            // field id where we want to retrieve offset and size
            string directionNumber = this.checkAndGet_onlyOneDirectChildWithTagName(ref currEepField_xml, "directionNumber");
            string fieldNumber = this.checkAndGet_onlyOneDirectChildWithTagName(ref currEepField_xml, "fieldNumber");

            // Obtain related direction with directionNumber
            XmlElement eep = (XmlElement)currEepField_xml.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode;
            // eep is the sixth ancestor of the eepField element, and directions must be its single
            // direct child with that tag.
            XmlElement directions = this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref eep, "directions");
            SortedList specDirections = this.getDirectChildsWithTagName(directions, "direction");

            XmlElement direction_toConsider = null;
            string currentDirection = null;

            foreach (XmlElement _currDirection in specDirections.Values)
            {
                XmlElement aDirection = _currDirection;
                currentDirection = this.checkAndGet_onlyOneDirectChildWithTagName(ref aDirection, "number");
                if (currentDirection.Equals(directionNumber))
                {
                    direction_toConsider = _currDirection;
                    break;
                }
            }

            SortedList fields = this.getDirectChildsWithTagName(direction_toConsider, "field");
            XmlElement field_toConsider = null;
            string currentField = null;

            foreach (XmlElement _currField in fields.Values)
            {
                XmlElement aField = _currField;
                currentField = this.checkAndGet_onlyOneDirectChildWithTagName(ref aField, "number");
                if (currentField.Equals(fieldNumber))
                {
                    field_toConsider = _currField;
                    break;
                }
            }
            return field_toConsider;
        }



        /// <summary>
        /// Reads mainNumber, subNumber and sizeInBits as shorts. Convert.ToInt16 throws on
        /// non-numeric or out-of-range text instead of defaulting.
        /// </summary>
        public SettingDPT create_DPT(XmlElement dpt_xml)
        {
            string mainNumber = this.checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, "mainNumber");
            string subNumber = this.checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, "subNumber");
            string size = this.checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, "sizeInBits");

            short mainNum = Convert.ToInt16(mainNumber);
            short subNum = Convert.ToInt16(subNumber);
            short sizeInBits = Convert.ToInt16(size);

            SettingDPT dpt = new SettingDPT(mainNum, subNum, sizeInBits);
            return dpt;
        }

        public XmlElement get_conversion_xml(XmlElement comObject_xml)
        {
            XmlElement settingConversion_xml = this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "conversion");
            return settingConversion_xml;
        }

        #endregion

        private enum FSM_loadCatalogue
        {
            RESET                   = 0x00,
            OBTAIN_CATALOGUE_STORE  = 0x01,
            CHOOSE_CATALOGUE        = 0x02,
        }

    }
}
