/*
 * Builds the in-memory settings model of a device profile from an XML catalogue document. The
 * field, logic-field and default-data readers take a direction element and turn its children into
 * SettingEEPField and SettingLogicField objects and byte arrays. Com objects are found by walking
 * from the profiles element to the role matching rorg, func, type, variant and the EnoActive flag,
 * then to its tx or rx channel, and each comObject element becomes a SettingComObj or
 * SettingComObj_v2. incrustGroups and incrustUserControls then attach group trees and user
 * controls to an existing SettingEEP_v2, looking up targets by number in its channels' com-object
 * lists, so those lists must be filled first. Numeric text is mostly parsed with TryParse, so
 * absent or bad numbers become zero.
 */
using System;
using System.Xml;
using EIBA.Interop.EtecDOM;
using System.Collections;
using JaldeLor.Model;
using System.Collections.Generic;

namespace JaldeLor
{
    public partial class DeviceCatalogue
    {
        /// <summary>
        /// Reads every direct "field" child of direction_xml into a list keyed by field number.
        /// Each field needs number, name, offset and size children, because their InnerText is read
        /// without a null check. Two fields with the same number make SortedList.Add throw
        /// ArgumentException. Two fields whose numbers both fail to parse collide the same way,
        /// since both get key 0. Example: number "2", offset "8", size "4" gives the entry 2 →
        /// field(2, 8, 4, name).
        /// </summary>
        public SortedList<int,SettingEEPField> get_listOfFields(configuration dialog, XmlElement direction_xml)
        {
            SortedList<int,SettingEEPField> main_listOfFields = new SortedList<int,SettingEEPField>();
                                    XmlElement field_xml;
                                    string name_xml;
                                    byte index;
                                    byte offsetByte;
                                    byte dataSizeByte;
            SortedList fields_xml = getDirectChildsWithTagName(direction_xml,"field");
            foreach(XmlElement field_xml0 in fields_xml.Values)
            {
                                    field_xml = field_xml0;
                                    XmlElement number_xml_Element = checkAndGet_onlyOneDirectChildWithTagNameElement(ref field_xml, "number");
                                    XmlElement name_xml_theElement = checkAndGet_onlyOneDirectChildWithTagNameElement(ref field_xml, "name");
                                    XmlElement offset_xml_theElement = checkAndGet_onlyOneDirectChildWithTagNameElement(ref field_xml, "offset");
                                    XmlElement size_xml_theElement = checkAndGet_onlyOneDirectChildWithTagNameElement(ref field_xml, "size");
                                    // byte.TryParse leaves 0 when the text is not a number from 0
                                    // to 255, so "256" or "abc" gives 0 here and for offset and
                                    // size.
                                    byte.TryParse(number_xml_Element.InnerText,out index);
                                    byte.TryParse(offset_xml_theElement.InnerText,out offsetByte);
                                    byte.TryParse(size_xml_theElement.InnerText,out dataSizeByte);
                                    name_xml = name_xml_theElement.InnerText;
                                    SettingEEPField field = new SettingEEPField(index, offsetByte, dataSizeByte, name_xml);
                                    main_listOfFields.Add((int)field.index,field);
            }
            return main_listOfFields;
        }
        /// <summary>
        /// Always returns exactly three logic-field slots. Each slot starts as a placeholder with
        /// the first flag false, offset 7 and fixed placeholder names. Each field that has an
        /// isLogicField child then overwrites the next slot with flag true, its offset and name,
        /// and the two weak-value names read from inside isLogicField. With one logic field, slot 0
        /// is real and slots 1 and 2 stay placeholders. A fourth logic field would index past the
        /// array and throw IndexOutOfRangeException.
        /// </summary>
        public SettingLogicField[] get_listOfLogicFields(configuration dialog, XmlElement direction_xml)
        {
                                    SettingLogicField[] main_listOfLogicFields = new SettingLogicField[3];
                                    int i;
                                    // Filling every slot first means callers never see a null
                                    // entry; unused slots are recognisable by their false flag.
                                    for(i=0; i<main_listOfLogicFields.Length; i++) main_listOfLogicFields[i] = new SettingLogicField(false,7,"myLogicFieldName","myWeakValName_whenORed","myWeakValName_whenANDed");
                                    int p = 0;
                                    SortedList fields_xml = getDirectChildsWithTagName(direction_xml, "field");
            foreach(XmlElement field_xml0 in fields_xml.Values)
            {
                                    XmlElement field_xml = field_xml0;
                                    XmlElement isLogicField_xml_Element = checkAndGet_onlyOneDirectChildWithTagNameElement(ref field_xml, "isLogicField");
                                    // A field counts as a logic field only when this child is
                                    // present; all other fields are skipped and do not advance p.
                                    if(isLogicField_xml_Element != null)
                                    {
                                    string weakVal_whenORed_xml = checkAndGet_onlyOneDirectChildWithTagName(ref isLogicField_xml_Element, "weakVal_whenORed");
                                    string weakVal_whenANDed_xml = checkAndGet_onlyOneDirectChildWithTagName(ref isLogicField_xml_Element, "weakVal_whenANDed");
                                    string weakVal_whenORed_xml_theElement = weakVal_whenORed_xml;
                                    string weakVal_whenANDed_xml_theElement = weakVal_whenANDed_xml;
                                    string offset_xml = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "offset");
                                    byte offsetByte;
                                    // The offset is read as a string here, so an absent or
                                    // unparsable offset gives 0.
                                    byte.TryParse(offset_xml,out offsetByte);
                                    string name_xml = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "name");
                                    string name_xml_theElement = name_xml;
                                    // Slot p follows the count of logic fields seen so far, not
                                    // the field's number or its position among all fields.
                                    main_listOfLogicFields[p] = new SettingLogicField(true, offsetByte, name_xml_theElement, weakVal_whenORed_xml_theElement, weakVal_whenANDed_xml_theElement);
                                    p++;
                                    }
            }
            return main_listOfLogicFields;
        }
        /// <summary>
        /// Same three-slot scheme as get_listOfLogicFields, but the name and weak values are read
        /// as MultiLanguageText translations. Placeholder slots hold freshly constructed
        /// MultiLanguageText objects, with flag false and offset 7.
        /// </summary>
        public SettingLogicField_v2[] get_listOfLogicFields_v2(configuration dialog, XmlElement direction_xml)
        {
                                    SettingLogicField_v2[] main_listOfLogicFields = new SettingLogicField_v2[3];
                                    int i;
                                    for(i=0; i<main_listOfLogicFields.Length; i++) main_listOfLogicFields[i] = new SettingLogicField_v2(false,7,new MultiLanguageText(),new MultiLanguageText(),new MultiLanguageText());
                                    int p = 0;
                                    SortedList fields_xml = getDirectChildsWithTagName(direction_xml, "field");
            foreach(XmlElement field_xml0 in fields_xml.Values)
            {
                                    XmlElement field_xml = field_xml0;
                                    XmlElement isLogicField_xml_Element = checkAndGet_onlyOneDirectChildWithTagNameElement(ref field_xml, "isLogicField");
                                    if(isLogicField_xml_Element != null)
                                    {
                                    MultiLanguageText weakVal_whenORed = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref isLogicField_xml_Element, "weakVal_whenORed");
                                    MultiLanguageText weakVal_whenANDed = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref isLogicField_xml_Element, "weakVal_whenANDed");
                                    string offset_xml = checkAndGet_onlyOneDirectChildWithTagName(ref field_xml, "offset");
                                    byte offsetByte;
                                    byte.TryParse(offset_xml,out offsetByte);
                                    MultiLanguageText name = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref field_xml, "name");
                                    main_listOfLogicFields[p] = new SettingLogicField_v2(true, offsetByte, name, weakVal_whenORed, weakVal_whenANDed);
                                    p++;
                                    }
            }
            return main_listOfLogicFields;
        }
        /// <summary>
        /// Returns the single "directions" child of a type element, exactly as
        /// checkAndGet_onlyOneDirectChildWithTagNameElement yields it.
        /// </summary>
        public XmlElement get_directions(XmlElement type_xml)
        {
                                    XmlElement directions_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref type_xml,"directions");
                                    return directions_xml;
        }
        /// <summary>
        /// Reads the default data bytes of a direction. The width comes from get_dataSizeInBits,
        /// called with dialog, rorg and xDoc. More than 8 bits gives four bytes read from
        /// byte0..byte3 in that order; otherwise a single byte is read from byte0. Example: 16 bits
        /// → 4 bytes; exactly 8 bits → 1 byte. Every needed byteN element must exist under
        /// defaultData, since its InnerText is read without a check.
        /// </summary>
        public byte[] get_defaultData(configuration dialog, byte rorg, XmlElement direction_xml, XmlDocument xDoc)
        {
                                    byte[] main_defaultData;
                                    XmlElement[] defaultDataElements;
                                    string byteTag;
                                    XmlElement defaultData_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref direction_xml, "defaultData");
                                    int dataSizeInBits = get_dataSizeInBits(dialog, rorg, xDoc);
                                    bool DataSizeExceedsOneByte;
                                    if(dataSizeInBits > 8) DataSizeExceedsOneByte = true;
                                    else                   DataSizeExceedsOneByte = false;
                                    if(DataSizeExceedsOneByte)
                                    {
                                    main_defaultData = new byte[4];
                                    defaultDataElements = new XmlElement [4];
                                    }
                                    else
                                    {
                                    main_defaultData = new byte[1];
                                    defaultDataElements = new XmlElement [1];
                                    }
                                    // The switch maps the loop index to its tag; the default case
                                    // stands for i = 3, the only value above 2 that the four-byte
                                    // array reaches.
                                    for(int i = 0; i<main_defaultData.Length; i++)
                                    {
                                    switch(i)
                                    {
                                    case 0:
                                            byteTag = "byte0";
                                            break;
                                    case 1:
                                            byteTag = "byte1";
                                            break;
                                    case 2:
                                            byteTag = "byte2";
                                            break;
                                    default:
                                            byteTag = "byte3";
                                            break;
                                    }
                                    defaultDataElements[i] = checkAndGet_onlyOneDirectChildWithTagNameElement(ref defaultData_xml, byteTag);
                                    }
                                    // Each element's text is turned into a byte by
                                    // convert_oneByteText_to_byte only after all elements have
                                    // been looked up.
                                    for(int j=0; j<main_defaultData.Length; j++) main_defaultData[j] = convert_oneByteText_to_byte(defaultDataElements[j].InnerText);
                                    return main_defaultData;
        }
        /// <summary>
        /// Builds a SettingComObj for every comObject element of the chosen role and channel, keyed
        /// by each object's get_index(). directionIsKnxToEno picks the tx channel when true and the
        /// rx channel when false (see getListOfComObjects_xml). A repeated com-object number makes
        /// SortedList.Add throw ArgumentException.
        /// </summary>
        public SortedList getListOfComObjects(configuration dialog, SettingChannel_v2 channel, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, bool directionIsKnxToEno, XmlDocument xDoc)
        {
            SortedList main_listOfComObjects = new SortedList();
            SortedList	listOfComObjects_xml=	getListOfComObjects_xml(dialog, rorg, func, type, variant, knxEnoIsEnoActive, directionIsKnxToEno, xDoc);
                     SettingComObj comObject = null;
            foreach(XmlElement comObject_xml in listOfComObjects_xml.Values)
            {
                // create_ComObject reads channel.directionKNXtoENO, so every object's receive
                // flags follow the channel passed in here, not directionIsKnxToEno.
                comObject = create_ComObject(dialog, channel, comObject_xml);
                main_listOfComObjects.Add(comObject.get_index(),comObject);
            }
                    return main_listOfComObjects;
        }
        /// <summary>
        /// Generic counterpart of getListOfComObjects that produces SettingComObj_v2 objects keyed
        /// by their index cast to int. It uses the same XML lookup and the same duplicate rule.
        /// </summary>
        public SortedList<int, SettingComObj_v2> getListOfComObjects_v2(configuration dialog, SettingChannel_v2 channel, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, bool directionIsKnxToEno, XmlDocument xDoc)
        {
            SortedList<int, SettingComObj_v2> main_listOfComObjects = new SortedList<int,SettingComObj_v2>();
            SortedList	listOfComObjects_xml=	getListOfComObjects_xml(dialog, rorg, func, type, variant, knxEnoIsEnoActive, directionIsKnxToEno, xDoc);
                     SettingComObj_v2 comObject = null;
            foreach(XmlElement comObject_xml in listOfComObjects_xml.Values)
            {
                comObject = create_ComObject_v2(dialog, channel, comObject_xml);
                main_listOfComObjects.Add((int)comObject.get_index(),comObject);
            }
                    return main_listOfComObjects;
        }
        /// <summary>
        /// Builds the group tree of one profile onto eep. Each "group" element becomes a
        /// SettingGroup_v2, its "subGroup" children SettingSubGroup_v2, their "subSubGroup"
        /// children SettingSubSubGroup_v2, and each sub-sub-group's "member" children SettingMember
        /// objects pointing at com objects already in eep's channels. Disablement references are
        /// first stored as plain numbers. They are resolved to objects only in a second pass, once
        /// every group exists, so a sub-sub-group can name groups that appear later in the XML.
        /// </summary>
        public void incrustGroups(configuration dialog, DeviceEEPimplementation devEepImpl, SettingEEP_v2 eep, XmlDocument xDoc)
        {
                                    // The flag handed to the role lookup is the negation of
                                    // devEepImpl.DeviceIsEnoActive, the same value
                                    // incrustUserControls passes, so both read from the same role.
                                    SortedList listOfMainGroups_xml = getListOfComObjectGroups_xml(dialog, devEepImpl.Rorg, devEepImpl.Func, devEepImpl.Type, devEepImpl.Variant, !devEepImpl.DeviceIsEnoActive, xDoc);
                                    string number_xml;
                                    string number_xml_2;
                                    string number_xml_3;
            foreach(XmlElement group_xml in listOfMainGroups_xml.Values)
            {
                                    XmlElement group_xml_theElement = group_xml;
                                    number_xml = checkAndGet_onlyOneDirectChildWithTagName(ref group_xml_theElement, "number");
                                    int nr;
                                    MultiLanguageText name = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref group_xml_theElement, "name");
                                    // A missing or unparsable group number becomes 0, and the same
                                    // holds for the sub and sub-sub numbers below.
                                    int.TryParse(number_xml,out nr);
                                    // Each model object is constructed with its parent and added
                                    // to that parent only after its own children have been built.
                                    SettingGroup_v2 mainGroup = new SettingGroup_v2(name, nr, eep);
                                    SortedList listOfSubGroups_xml = getDirectChildsWithTagName(group_xml,"subGroup");
                                    foreach(XmlElement subGroup_xml in listOfSubGroups_xml.Values)
                                    {
                                    XmlElement subGroup_xml_theElement = subGroup_xml;
                                    number_xml_2 = checkAndGet_onlyOneDirectChildWithTagName(ref subGroup_xml_theElement, "number");
                                    MultiLanguageText name_2 = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref subGroup_xml_theElement, "name");
                                        int nr_2;
                                        int.TryParse(number_xml_2,out nr_2);
                                    SettingSubGroup_v2 subGroup = new SettingSubGroup_v2(name_2, nr_2, mainGroup);
                                    SortedList listOfSubSubGroups_xml = getDirectChildsWithTagName(subGroup_xml,"subSubGroup");
                                    foreach(XmlElement subSubGroup_xml in listOfSubSubGroups_xml.Values)
                                    {
                                    XmlElement subSubGroup_xml_theElement = subSubGroup_xml;
                                    number_xml_3 = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGroup_xml_theElement, "number");
                                    string name_xml = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGroup_xml_theElement, "name");
                                    MultiLanguageText name_3 = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref subSubGroup_xml_theElement, "name");
                                    int nr_3;
                                    int.TryParse(number_xml_3,out nr_3);
                                    SettingSubSubGroup_v2 subSubGroup = new SettingSubSubGroup_v2(name_3,nr_3,subGroup);
                                    SortedList listOfSubSubGroupMembers_xml = getDirectChildsWithTagName(subSubGroup_xml,"member");
                                    foreach(XmlElement subSubGrMember_xml in listOfSubSubGroupMembers_xml.Values)
                                    {
                                    XmlElement subSubGrMember_xml_theElement = subSubGrMember_xml;
                                    string channelType_xml = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGrMember_xml_theElement, "channelType");
                                    string coNr_xml = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGrMember_xml_theElement, "comObjectNumber");
                                    short coNr;
                                    short.TryParse(coNr_xml,out coNr);
                                    // The member's com object is found from its own channelType
                                    // and comObjectNumber children through get_target_comObject,
                                    // so that number must already be a key in the channel's
                                    // com-object list.
                                    SettingMember member = new SettingMember(get_target_comObject(subSubGrMember_xml,eep), subSubGroup);
                                    subSubGroup.addMember(member);
                                    }
                                    // Disablement numbers are kept in document order, keyed by the
                                    // running count 0, 1, 2…; unparsable text becomes 0.
                                    SortedList listOfSubSubGroupSubSubGrDis_numbers_xml = getDirectChildsWithTagName(subSubGroup_xml,"causesSubSubGroupDisablement");
                                    foreach(XmlElement ssgDis_xml in listOfSubSubGroupSubSubGrDis_numbers_xml.Values)
                                    {
                                        int ssgDis_number;
                                        int.TryParse(ssgDis_xml.InnerText,out ssgDis_number);
                                        subSubGroup.SubSubGroupDisablements_numbers.Add(subSubGroup.SubSubGroupDisablements_numbers.Count, ssgDis_number);
                                    }
                                    SortedList listOfSubSubGroupSubGrDis_numbers_xml = getDirectChildsWithTagName(subSubGroup_xml,"causesSubGroupDisablement");
                                    foreach(XmlElement sgDis_xml in listOfSubSubGroupSubGrDis_numbers_xml.Values)
                                    {
                                        int sgDis_number;
                                        int.TryParse(sgDis_xml.InnerText,out sgDis_number);
                                        subSubGroup.SubGroupDisablements_numbers.Add(subSubGroup.SubGroupDisablements_numbers.Count, sgDis_number);
                                    }
                                    SortedList listOfSubSubGroupGrDis_numbers_xml = getDirectChildsWithTagName(subSubGroup_xml,"causesGroupDisablement");
                                    foreach(XmlElement gDis_xml in listOfSubSubGroupGrDis_numbers_xml.Values)
                                    {
                                        int gDis_number;
                                        int.TryParse(gDis_xml.InnerText,out gDis_number);
                                        subSubGroup.GroupDisablements_numbers.Add(subSubGroup.GroupDisablements_numbers.Count, gDis_number);
                                    }
                                    subGroup.addSubSubGroup_v2(subSubGroup);
                                    }
                                    mainGroup.addSubGroup_v2(subGroup);
                                    }
                                    // Main groups are keyed by eep.groups_v2.Count at insertion,
                                    // so they are ordered as added rather than by XML number;
                                    // lookup by number goes through eep.getGroup_v2 below.
                                    eep.groups_v2.Add(eep.groups_v2.Count, mainGroup);
            }
            // The second pass resolves numbers within fixed scopes: a sub-sub-group number is
            // searched only in the same sub group, a sub group number only in the same main group,
            // and a group number across the whole eep. Numbers that resolve to null are dropped
            // without notice. Example: causesSubGroupDisablement "2" appends
            // mainGroup.getSubGroup_v2(2) if that sub group exists.
            foreach(SettingGroup_v2 mainGroup in eep.groups_v2.Values)
            {
                foreach(SettingSubGroup_v2 subGroup in mainGroup.SubGroups_v2.Values)
                {
                    foreach(SettingSubSubGroup_v2 subSubGroup in subGroup.SubSubGroups_v2.Values)
                    {
                        foreach(int ssgDisNr in subSubGroup.SubSubGroupDisablements_numbers.Values)
                        {
                            SettingSubSubGroup_v2 disabledSubSubGroup = subGroup.getSubSubGroup_v2(ssgDisNr);
                            // Resolved objects are cast to the SettingSubSubGroup, SettingSubGroup
                            // and SettingGroup types held by the Causes… lists.
                            if(disabledSubSubGroup != null) subSubGroup.CausesSubSubGroupDisablements.Add(subSubGroup.CausesSubSubGroupDisablements.Count, (SettingSubSubGroup)disabledSubSubGroup);
                        }
                        foreach(int sgDisNr in subSubGroup.SubGroupDisablements_numbers.Values)
                        {
                            SettingSubGroup_v2 disabledSubGroup = mainGroup.getSubGroup_v2(sgDisNr);
                            if(disabledSubGroup != null) subSubGroup.CausesSubGroupDisablements.Add(subSubGroup.CausesSubGroupDisablements.Count, (SettingSubGroup)disabledSubGroup);
                        }
                        foreach(int gDisNr in subSubGroup.GroupDisablements_numbers.Values)
                        {
                            SettingGroup_v2 disabledGroup = eep.getGroup_v2(gDisNr);
                            if(disabledGroup != null) subSubGroup.CausesGroupDisablements.Add(subSubGroup.CausesGroupDisablements.Count, (SettingGroup)disabledGroup);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates user controls for one profile and attaches them to com objects of eep. Each
        /// userControl element gives a type, a label text, a lowDataSizeInBits width, a properties
        /// element and a list of targets. For every target, a separate control is built and
        /// appended to that target's com object, carrying that target and the others. Example:
        /// targets A, B and C yield three controls: on A with others [B, C], on B with [A, C], on C
        /// with [A, B]. The com objects must already be in eep's channels.
        /// </summary>
        public void incrustUserControls(configuration dialog, DeviceEEPimplementation devEepImpl, SettingEEP_v2 eep, XmlDocument xDoc)
        {
                                    SortedList listOfUserControls_xml = getListOfUserControls_xml(dialog, devEepImpl.Rorg, devEepImpl.Func, devEepImpl.Type, devEepImpl.Variant, !devEepImpl.DeviceIsEnoActive, xDoc);
                                    string userControlType;
                                    string userControlTypeDataSizeMaxInBits;
            foreach(XmlElement userControl_xml in listOfUserControls_xml.Values)
            {
                                    XmlElement userControl_xml_theElement = userControl_xml;
                                    MultiLanguageText lableText = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref userControl_xml_theElement, "text");
                                    userControlType = checkAndGet_onlyOneDirectChildWithTagName(ref userControl_xml_theElement, "userControlType");
                                    // The width comes from lowDataSizeInBits. A missing or bad
                                    // value gives 0, which is passed both to the control and to
                                    // the text-box conversion.
                                    userControlTypeDataSizeMaxInBits = checkAndGet_onlyOneDirectChildWithTagName(ref userControl_xml_theElement, "lowDataSizeInBits");
                                    XmlElement properties = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userControl_xml_theElement, "properties");
                                    XmlElement targets = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userControl_xml_theElement, "targets");
                                    int   userControlTypeDataSizeMaxInBits_int;
                                    int.TryParse(userControlTypeDataSizeMaxInBits,out userControlTypeDataSizeMaxInBits_int);
                                    SortedList targets_xml = getDirectChildsWithTagName(targets, "target");
                                    SortedList targetComObjects = new SortedList();
                                    SortedList targetBitOffsets = new SortedList();
                                    int iii = 0;
                                                  SettingFunctionParameterUserControl_v2.Target_v2 target;
                                                  SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets;
                                                  int iiii, jjj;
                                    // Two parallel lists keyed 0..n-1 hold each target's com
                                    // object and bit offset, so index i refers to the same target
                                    // in both.
                                    foreach(XmlElement target_xml in targets_xml.Values)
                                    {
                                        targetComObjects.Add(iii,get_target_comObject(target_xml, eep));
                                        targetBitOffsets.Add(iii,get_target_bitOffset(target_xml));
                                        iii++;
                                    }
                                    iii = 0;
                                    for(; iii<targetComObjects.Count; iii++)
                                    {
                                        target = new SettingFunctionParameterUserControl_v2.Target_v2((SettingComObj_v2)targetComObjects.GetByIndex(iii), (int)targetBitOffsets.GetByIndex(iii));
                                        // otherTargets has one slot fewer than the number of
                                        // targets. With zero targets this loop never runs and no
                                        // control is created.
                                        otherTargets = new SettingFunctionParameterUserControl_v2.Target_v2[targetComObjects.Count-1];
                                        iiii = 0;
                                        for(jjj=0; jjj<targetComObjects.Count; jjj++)
                                        {
                                            SettingComObj_v2 currentTargetCoObj = (SettingComObj_v2)targetComObjects.GetByIndex(jjj);
                                            // Targets are left out by com-object equality, not by
                                            // position. If two targets point at the same com
                                            // object, each of them excludes both, and the last
                                            // slot of otherTargets stays null.
                                            if(!currentTargetCoObj.Equals(target.co_v2))
                                            {
                                                otherTargets[iiii] = new SettingFunctionParameterUserControl_v2.Target_v2((SettingComObj_v2)targetComObjects.GetByIndex(jjj), (int)targetBitOffsets.GetByIndex(jjj));
                                                iiii ++;
                                            }
                                        }
                                        SettingFunctionParameterUserControl_v2 userControl = null;
                                        // Only the exact, case-sensitive text "dropDown" builds a
                                        // drop-down; any other type builds a text box. Both kinds
                                        // are created with DataType.signed whatever the XML says,
                                        // and userControlType must be non-null since Equals is
                                        // called on it.
                                        if(userControlType.Equals("dropDown"))
                                        {
                                            SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] itemsList = get_dropDown_itemsList(properties);
                                            userControl = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2(target.co_v2, lableText, userControlTypeDataSizeMaxInBits_int, SettingFunctionParameterUserControl.DataType.signed, target, otherTargets, itemsList);
                                        }else
                                        {
                                            SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion lowHighLevelConversion = get_textBox_lowHighLevelConversion(properties, userControlTypeDataSizeMaxInBits_int);
                                            int textBox_maxLowVal_inclusive = get_textBox_maxLowVal_Inclusive(properties);
                                            int textBox_minLowVal_inclusive = get_textBox_minLowVal_Inclusive(properties);
                                            userControl = new SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2(target.co_v2, lableText, userControlTypeDataSizeMaxInBits_int, SettingFunctionParameterUserControl.DataType.signed, target, otherTargets, textBox_maxLowVal_inclusive, textBox_minLowVal_inclusive, lowHighLevelConversion);
                                        }
                                        // userControls_v2 is an array, so appending means copying
                                        // it into a new array one element longer and replacing the
                                        // reference. The com object's existing array must be
                                        // non-null, as its Length is read.
                                        SettingFunctionParameterUserControl_v2[] newUserControlsArray = new SettingFunctionParameterUserControl_v2[target.co_v2.userControls_v2.Length+1];
                                        for(int jj=0; jj<target.co_v2.userControls_v2.Length; jj++) newUserControlsArray[jj] = target.co_v2.userControls_v2[jj];
                                        newUserControlsArray[newUserControlsArray.Length-1] = userControl;
                                        target.co_v2.userControls_v2 = newUserControlsArray;
                                    }
            }
        }
        /// <summary>
        /// Reads a, b and c from lowHighLevelConversion as doubles, plus whether the low-level data
        /// is signed, and combines them with the bit width into a LowHighLevelConversion.
        /// double.TryParse follows the current culture's number format, and missing or unparsable
        /// parameters become 0. lowLevelDataIsSigned is true only for the exact text "1"; other
        /// text or an absent element gives false.
        /// </summary>
        private SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion get_textBox_lowHighLevelConversion(XmlElement textBoxProperties_xml, int lowDataSizeInBits)
        {
                                    XmlElement lowHighLevelConversion_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref textBoxProperties_xml, "lowHighLevelConversion");
                                    string param_a_xml = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, "a");
                                    string param_b_xml = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, "b");
                                    string param_c_xml = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, "c");
                                    string lowLevelDataIsSigned_xml = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, "lowLevelDataIsSigned");
                                    double param_a; double.TryParse(param_a_xml,out param_a);
                                    double param_b; double.TryParse(param_b_xml,out param_b);
                                    double param_c; double.TryParse(param_c_xml,out param_c);
                                    bool lowLevelDataIsSigned;
                                    if(lowLevelDataIsSigned_xml != null) lowLevelDataIsSigned = lowLevelDataIsSigned_xml.Equals("1") ? true : false;
                                    else                                 lowLevelDataIsSigned = false;
            SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion conv = new SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion(param_a, param_b, param_c, lowLevelDataIsSigned, lowDataSizeInBits);
                                        return conv;
        }
        /// <summary>
        /// Reads maxLowVal_inclusive from the text-box properties as an int; missing or unparsable
        /// text gives 0.
        /// </summary>
        private int get_textBox_maxLowVal_Inclusive(XmlElement textBoxProperties_xml)
        {
                                     string textBox_maxLowVal_Inclusive_xml = checkAndGet_onlyOneDirectChildWithTagName(ref textBoxProperties_xml, "maxLowVal_inclusive");
                                     int i;
                                     int.TryParse(textBox_maxLowVal_Inclusive_xml,out i);
                                        return i;
        }
        /// <summary>
        /// Reads minLowVal_inclusive the same way, with the same fallback to 0.
        /// </summary>
        private int get_textBox_minLowVal_Inclusive(XmlElement textBoxProperties_xml)
        {
                                     string textBox_minLowVal_Inclusive_xml = checkAndGet_onlyOneDirectChildWithTagName(ref textBoxProperties_xml, "minLowVal_inclusive");
                                     int i;
                                     int.TryParse(textBox_minLowVal_Inclusive_xml,out i);
                                        return i;
        }
        /// <summary>
        /// Builds the drop-down items from the item children of properties/list, keeping that
        /// list's order. The array is sized to the item count up front, so each item fills exactly
        /// one slot. Each value is parsed as int, with 0 on failure, and each text is read as
        /// translations.
        /// </summary>
        private SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] get_dropDown_itemsList(XmlElement dropDownProperties_xml)
        {
                                     XmlElement itemsList_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref dropDownProperties_xml, "list");
                                     SortedList items_xml = getDirectChildsWithTagName(itemsList_xml,"item");
                                     SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] items = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[items_xml.Count];
                                     int i = 0; XmlElement item_xml_theElement; string item_val; MultiLanguageText item_text; int val;
            foreach(XmlElement item_xml in items_xml.Values)
            {
                                     item_xml_theElement = item_xml;
                                     item_val = checkAndGet_onlyOneDirectChildWithTagName(ref item_xml_theElement, "value");
                                     item_text = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref item_xml_theElement, "text");
                                     int.TryParse(item_val,out val);
                                     items[i] = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2(val, item_text);
                                     i ++;
            }
                                        return items;
        }
        /// <summary>
        /// Resolves a target element to a com object of eep. channelType "txChannel" selects the tx
        /// channel, and any other text selects the rx channel. comObjectNumber is parsed as int (0
        /// on failure) and looked up as a key of that channel's listOf_comObjs_v2. The number has
        /// to be present, because IndexOfKey's result is used directly as a position. channelType
        /// must be present, since Equals is called on it.
        /// </summary>
        private SettingComObj_v2 get_target_comObject(XmlElement target_xml, SettingEEP_v2 eep)
        {
                                     string channelType_xml = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, "channelType");
                                     string coNr_xml = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, "comObjectNumber");
                                     SettingChannel_v2 channel; if(channelType_xml.Equals("txChannel")) channel = eep.txChannel_v2; else channel = eep.rxChannel_v2;
                                     int coNr; int.TryParse(coNr_xml,out coNr);
                                     SettingComObj_v2 target = channel.listOf_comObjs_v2.Values[channel.listOf_comObjs_v2.IndexOfKey(coNr)];
                                        return target;
        }
        /// <summary>
        /// Reads bitOffset as an int; absent or bad text gives 0.
        /// </summary>
        private int get_target_bitOffset(XmlElement target_xml)
        {
                                     string bitOffset_xml = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, "bitOffset");
                                     int offsetInBits; int.TryParse(bitOffset_xml,out offsetInBits);
                                        return offsetInBits;
        }
        /// <summary>
        /// Builds a SettingComObj from one comObject element. The receive flags depend only on the
        /// channel's direction: for KNX-to-ENO, allowed is false, possible true and write-back
        /// false; otherwise all three are reversed. accepted is always true, the
        /// auto-mapping-origin flag always false, and the priority is always USE_PARAM_SETTING.
        /// </summary>
        public SettingComObj create_ComObject(configuration dialog, SettingChannel_v2 channel, XmlElement comObject_xml )
        {
                                    string activeByDefault_xml;
                                    bool active, defaultActive;
                                    string index_xml;
                                    short index;
                                    XmlElement dpt_xml;
                                    SettingDPT dpt=null;
                                    string name_xml;
                                    string name;
                                    string description_xml;
                                    string description;
                                    string defaultValues_xml = "";
                                    XmlElement conversion_xml;
                                    SettingConversion conversion = null;
                                    bool receiveValueFromENOaccepted = true;
                                    bool receiveValueFromENOallowed,
                                         receiveValueFromEnoIsPossible,
                                         receiveValueFromENOwillCauseWriteBackToEno;
                                    bool receiveValueFromENO_autoMappingOrigin = false;
                                    if(channel.directionKNXtoENO)
                                    {
                                    receiveValueFromENOallowed = false;
                                    receiveValueFromEnoIsPossible = true;
                                    receiveValueFromENOwillCauseWriteBackToEno = false;
                                    }
                                    else
                                    {
                                    receiveValueFromENOallowed = true;
                                    receiveValueFromEnoIsPossible = false;
                                    receiveValueFromENOwillCauseWriteBackToEno = true;
                                    }
                                    activeByDefault_xml = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "activeByDefault");
                                    // Active state and default come from the same element: exactly
                                    // "1" makes both true, anything else makes both false. The
                                    // element must be present, since Equals is called on its text.
                                    if(activeByDefault_xml.Equals("1")){ active= true; defaultActive = true;} else { active = false; defaultActive = false;}
                                    index_xml = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "number");
                                    // Unlike most numbers in this class, the number goes through
                                    // Convert.ToInt16. Non-numeric text throws FormatException,
                                    // values outside -32768..32767 throw OverflowException, and a
                                    // null string gives 0.
                                    index = Convert.ToInt16(index_xml);
                                    dpt_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "dpt");
                                    dpt = create_DPT(dpt_xml);
                                    name_xml = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml,"name");
                                    name = name_xml;
                                    description_xml = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml,"description");
                                    description = description_xml;
                                    conversion_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "conversion");
                                    conversion = create_Conversion(dialog, conversion_xml);
            // name and description are the raw text of their elements, with no translation lookup.
            SettingComObj create_comObject = new SettingComObj(Constants.settings, channel, active, defaultActive, name, dpt, index, 0, description, defaultValues_xml, conversion, receiveValueFromENOaccepted, receiveValueFromENOallowed, receiveValueFromEnoIsPossible, receiveValueFromENOwillCauseWriteBackToEno, receiveValueFromENO_autoMappingOrigin, EtecTransmissionPriority.USE_PARAM_SETTING);
                                        return create_comObject;
        }
        /// <summary>
        /// Same construction as create_ComObject, but for SettingComObj_v2. Name and description
        /// are read as MultiLanguageText translations, and the default values are a newly
        /// constructed MultiLanguageText rather than anything from the XML.
        /// </summary>
        public SettingComObj_v2 create_ComObject_v2(configuration dialog, SettingChannel_v2 channel, XmlElement comObject_xml )
        {
                                    string activeByDefault_xml;
                                    bool active, defaultActive;
                                    string index_xml;
                                    short index;
                                    XmlElement dpt_xml;
                                    SettingDPT dpt=null;
                                    MultiLanguageText name;
                                    MultiLanguageText description;
                                    MultiLanguageText defaultValues;
                                    XmlElement conversion_xml;
                                    SettingConversion conversion = null;
                                    bool receiveValueFromENOaccepted = true;
                                    bool receiveValueFromENOallowed, receiveValueFromEnoIsPossible, receiveValueFromENOwillCauseWriteBackToEno;
                                    bool receiveValueFromENO_autoMappingOrigin = false;
                                    if(channel.directionKNXtoENO)
                                    {
                                    receiveValueFromENOallowed = false;
                                    receiveValueFromEnoIsPossible = true;
                                    receiveValueFromENOwillCauseWriteBackToEno = false;
                                    }
                                    else
                                    {
                                    receiveValueFromENOallowed = true;
                                    receiveValueFromEnoIsPossible = false;
                                    receiveValueFromENOwillCauseWriteBackToEno = true;
                                    }
                                    activeByDefault_xml = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "activeByDefault");
                                    if(activeByDefault_xml.Equals("1")){ active= true; defaultActive = true;} else { active = false; defaultActive = false;}
                                    index_xml = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "number");
                                    index = Convert.ToInt16(index_xml);
                                    dpt_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "dpt");
                                    dpt = create_DPT(dpt_xml);
                                    name = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref comObject_xml,"name");
                                    description = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref comObject_xml,"description");
                                    defaultValues = new MultiLanguageText();
                                    conversion_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "conversion");
                                    conversion = create_Conversion(dialog, conversion_xml);
            SettingComObj_v2 create_comObject = new SettingComObj_v2(Constants.settings, channel, active, defaultActive, name, dpt, index, 0, description, defaultValues, conversion, receiveValueFromENOaccepted, receiveValueFromENOallowed, receiveValueFromEnoIsPossible, receiveValueFromENOwillCauseWriteBackToEno, receiveValueFromENO_autoMappingOrigin, EtecTransmissionPriority.USE_PARAM_SETTING);
                                        return create_comObject;
        }
        /// <summary>
        /// Finds the comObject elements for one profile. It goes from the profiles element to the
        /// role matching rorg, func, type, variant and the EnoActive flag, then to that role's
        /// txChannel when directionIsKnxToEno is true or its rxChannel otherwise.
        /// </summary>
        public SortedList getListOfComObjects_xml(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, bool directionIsKnxToEno, XmlDocument xDoc)
        {
                                    XmlElement profiles_xml = get_profiles(dialog, xDoc);
                                    XmlElement role_xml = get_role(dialog, profiles_xml, rorg, func, type, variant, knxEnoIsEnoActive);
                                    XmlElement channel_xml;
                                    if(directionIsKnxToEno)
                                    channel_xml = get_txChannel(dialog, role_xml);
                                    else
                                    channel_xml = get_rxChannel(dialog, role_xml);
            SortedList listOfComObjects_xml = getDirectChildsWithTagName(channel_xml, "comObject");
                                    return listOfComObjects_xml;
        }
        /// <summary>
        /// Finds the role in the same way and returns the userControl children of its userControls
        /// element. When that lookup returns null, the result is a new empty SortedList, so
        /// incrustUserControls then creates nothing.
        /// </summary>
        public SortedList getListOfUserControls_xml(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
        {
                                    XmlElement profiles_xml = get_profiles(dialog, xDoc);
                                    XmlElement role_xml = get_role(dialog, profiles_xml, rorg, func, type, variant, knxEnoIsEnoActive);
                                    XmlElement userControls_xml_theElement = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, "userControls");
                                    SortedList listOfUserControls_xml = new SortedList();
                                    if(userControls_xml_theElement != null)
                                    {
                                        listOfUserControls_xml = getDirectChildsWithTagName(userControls_xml_theElement, "userControl");
                                    }
                                        return listOfUserControls_xml;
        }
    }//END
}//ENDNAMESPACE
