/*
 * Validates and reads a device catalogue held as XML, whose EEPtoDPTs_map root holds a
 * deviceToEEPs_map of device groups, a profiles tree of rorg, func and type elements, and a
 * LUTs_map. check_device validates one device element and calls check_eepImplementation for each
 * of its eepImplementation children. check_eepImplementation checks field formats, rejects
 * duplicates among siblings and looks the EEP up in the profiles tree through get_role. Lookups go
 * down rorg, func and type (plus variant) by converting each child's number text to a byte and
 * comparing it with the requested value, and any step that finds nothing gives null. The other
 * getters build lists of groups, devices, implementations and fields from the same document,
 * picking direction "1" or "2" of a type according to which side is ENO-active.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using JaldeLor.Model;

namespace JaldeLor
{
    public partial class DeviceCatalogue
    {
        /// <summary>
        /// Checks one device element and reports the first problem found through
        /// dialog.write_stdout_line, returning false. It returns true only when the element has
        /// exactly one name not yet in in_listOfDevices, at least one valid eepImplementation,
        /// optional isJalvirix and isPrioritary flags that read "0" or "1", and a
        /// deviceIsMainlyEnoActive flag when there is more than one implementation. The method only
        /// reads in_listOfDevices and never adds to it, so the caller must add each accepted name
        /// for the duplicate check to work.
        /// </summary>
        public bool check_device(configuration dialog, string in_path, System.Xml.XmlElement device_xml, System.Collections.SortedList in_listOfDevices, XmlDocument xDoc)
        {
            string path = in_path;
            string type = "name";
            // A null result means the helper did not find exactly one name child, and the message
            // says so.
            string id = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, type);
            if (id == null)
            {
                dialog.write_stdout_line("There is not only one \"" + type + "\" element in \"" + path + "\"!");
                return false;
            }
            // The device name is appended to the path so later messages locate the element; for
            // example "devices" with name "Dimmer" becomes "devices[Dimmer]".
            path = path + "[" + id + "]";
            // ContainsValue does a linear search of the values, so names already accepted must be
            // stored as values of the caller's list, not as keys.
            if (in_listOfDevices.ContainsValue(id) == true)
            {
                dialog.write_stdout_line("\"name\" " + id + " is already used by another \"device\" in \"" + path + "\"!");
                return false;
            }

            type = "eepImplementation";
            SortedList listOfTypes = getDirectChildsWithTagName(device_xml, type);
            if (listOfTypes.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + type + "\" element in \"" + path + "\"!");
                return false;
            }

            // Holds the implementations accepted so far for this device only, so
            // check_eepImplementation can compare each new one with its earlier siblings.
            SortedList listOfEEPimplementations = new SortedList();
            int i = 0;
            // The first implementation that fails stops the whole device check, so later siblings
            // are not checked or reported.
            foreach (System.Xml.XmlElement currType in listOfTypes.Values)
            {
                if (check_eepImplementation(dialog, path, currType, listOfEEPimplementations, xDoc) == false)
                {
                    dialog.write_stdout_line("\"" + type + "\" element is wrong!");
                    return false;
                }
                DeviceEEPimplementation eepImplementation = new DeviceEEPimplementation(dialog, currType);
                // The implementation is added only after it passes, so it is never compared with
                // itself, and the int keys 0, 1, 2… keep the document order.
                listOfEEPimplementations.Add(i++, eepImplementation);
            }

            // isJalvirix is optional: a null result, whether the element is missing or repeated,
            // passes, and get_isJalvirix then reads it as false.
            type = "isJalvirix";
            string isJalvirix = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, type);
            if (isJalvirix != null)
            {
                if ((isJalvirix != "0") && (isJalvirix != "1"))
                {
                    dialog.write_stdout_line("\"" + type + "\" is neither \"0\" nor \"1\"!");
                    return false;
                }
            }

            type = "isPrioritary";
            string isPrioritary = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, type);
            if (isPrioritary != null)
            {
                if ((isPrioritary != "0") && (isPrioritary != "1"))
                {
                    dialog.write_stdout_line("\"" + type + "\" is neither \"0\" nor \"1\"!");
                    return false;
                }
            }


            // With a single implementation its own deviceIsEnoActive decides the device's role, as
            // get_knxEnoIsMainlyEnoActive does, so deviceIsMainlyEnoActive is required only when
            // there are two or more.
            if (listOfTypes.Count > 1)
            {
                type = "deviceIsMainlyEnoActive";
                string deviceIsMainlyEnoActive = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, type);
                if (deviceIsMainlyEnoActive == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + type + "\" element in \"" + path + "\"!");
                    return false;
                }
                if ((deviceIsMainlyEnoActive != "0") && (deviceIsMainlyEnoActive != "1"))
                {
                    dialog.write_stdout_line("\"" + type + "\" is neither \"0\" nor \"1\"!");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks one eepImplementation element: rorg and func must be "0x" plus two hex digits,
        /// type and variant must exist, variant must not be empty, and deviceIsEnoActive must be
        /// "0" or "1". It then rejects an implementation equal to one in listOfEepImplementations
        /// and one with no matching role in the profiles tree of xDoc. On any failure it writes a
        /// message through dialog and returns false.
        /// </summary>
        public bool check_eepImplementation(configuration dialog, string in_path, System.Xml.XmlElement curr_eepImplementation, SortedList listOfEepImplementations, XmlDocument xDoc)
        {
            string path = in_path;
            string type = "rorg";
            string rorg = checkAndGet_onlyOneDirectChildWithTagName(ref curr_eepImplementation, type);
            if (rorg == null)
            {
                dialog.write_stdout_line("There is not only one \"" + type + "\" element in \"" + path + "\"!");
                return false;
            }

            // Format 2 is the hex form in check_format, so minDigits and maxDigits are passed but
            // not used; "0xA5" passes, while "A5" and "0xA" fail.
            if (check_format(rorg, 2, 4, 4) == false)
            {
                dialog.write_stdout_line("Format of \"" + type + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            type = "func";
            string func = checkAndGet_onlyOneDirectChildWithTagName(ref curr_eepImplementation, type);
            if (func == null)
            {
                dialog.write_stdout_line("There is not only one \"" + type + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_format(func, 2, 4, 4) == false)
            {
                dialog.write_stdout_line("Format of \"" + type + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            type = "type";
            System.Xml.XmlElement type_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref curr_eepImplementation, type);
            if (type_xml == null)
            {
                dialog.write_stdout_line("There is not only one \"" + type + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_format(rorg, 2, 4, 4) == false)
            {
                dialog.write_stdout_line("Format of \"" + type + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            type = "variant";
            string variant = checkAndGet_onlyOneDirectChildWithTagName(ref curr_eepImplementation, type);
            if (variant == null)
            {
                dialog.write_stdout_line("There is not only one \"" + type + "\" element in \"" + path + "\"!");
                return false;
            }
            // An empty variant element passes the presence check above but fails here, because
            // variant is later compared as a string in get_type.
            if (variant.Length < 1)
            {
                dialog.write_stdout_line("Format of \"" + type + "\" is invalid in \"" + path + "\"! (at least 1 char)");
                return false;
            }

            type = "deviceIsEnoActive";
            string deviceIsEnoActive = checkAndGet_onlyOneDirectChildWithTagName(ref curr_eepImplementation, type);
            if (deviceIsEnoActive == null)
            {
                dialog.write_stdout_line("There is not only one \"" + type + "\" element in \"" + path + "\"!");
                return false;
            }
            if ((deviceIsEnoActive != "0") && (deviceIsEnoActive != "1"))
            {
                dialog.write_stdout_line("\"" + type + "\" is neither \"0\" nor \"1\"!");
                return false;
            }

            // Built only after the element checks pass, so the properties read below come from an
            // element with all required children present.
            DeviceEEPimplementation currEEPimplementation = new DeviceEEPimplementation(dialog, curr_eepImplementation);

            string colorKnxActive = "";
            string colorKnxPassive = "";
            // The two labels only feed the messages below: they name the device's role and the
            // opposite role taken by this product.
            if (currEEPimplementation.DeviceIsEnoActive == true)
            {
                colorKnxActive = "ENO-Active";
                colorKnxPassive = "ENO-Passive";
            }
            else
            {
                colorKnxActive = "ENO-Passive";
                colorKnxPassive = "ENO-Active";
            }

            string rorgText = convert_byte_to_oneByteText(dialog, currEEPimplementation.Rorg);
            string funcText = convert_byte_to_oneByteText(dialog, currEEPimplementation.Func);
            string typeText = convert_byte_to_oneByteText(dialog, currEEPimplementation.Type);
            string variantText = currEEPimplementation.Variant;

            // Two implementations count as equal only when rorg, func, type, variant and the
            // ENO-active flag all match, so the same EEP may appear twice if the flag differs.
            if (check_eepImplementationAlreadyExist(dialog, currEEPimplementation, listOfEepImplementations) == true)
            {
                // The product name comes from one of two resource strings, chosen by whether the
                // assembly company text contains the brand name in upper case.
                dialog.write_stdout_line("Device already implements EEP \"" + rorgText + "-" + funcText + "-" + typeText + "-" + variantText + "\", where device is "
                    + colorKnxActive + " (" + (Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO") ? Properties.Resources.ResourceManager.GetString("productNameDRAVEVIO") : Properties.Resources.ResourceManager.GetString("productName")) + " is " + colorKnxPassive + " in " + path + ")!");
                return false;
            }

            // get_profiles walks from the document root again for each implementation checked, and
            // the role looked up is the one opposite to the device's.
            if (check_eepImplementationIsDefined(dialog, get_profiles(dialog, xDoc), currEEPimplementation) == false)
            {
                dialog.write_stdout_line("Implementation of EEP \"" + rorgText + "-" + funcText + "-" + typeText + "-" + variantText + "\", where device is "
                    + colorKnxActive + " (" + (Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO") ? Properties.Resources.ResourceManager.GetString("productNameDRAVEVIO") : Properties.Resources.ResourceManager.GetString("productName")) + " is " + colorKnxPassive + "), is not defined in " + path + ")!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Linear scan over the already accepted siblings; returns true on the first one equal in
        /// all five fields and false for an empty list.
        /// </summary>
        public bool check_eepImplementationAlreadyExist(configuration dialog, DeviceEEPimplementation curr_eepImplementation, SortedList listOfEepImplementations)
        {
            foreach (DeviceEEPimplementation eepImpl in listOfEepImplementations.Values)
            {
                if ((eepImpl.Rorg == curr_eepImplementation.Rorg)
                    && (eepImpl.Func == curr_eepImplementation.Func)
                    && (eepImpl.Type == curr_eepImplementation.Type)
                    && (eepImpl.Variant == curr_eepImplementation.Variant)
                    && (eepImpl.DeviceIsEnoActive == curr_eepImplementation.DeviceIsEnoActive))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Passes the negation of DeviceIsEnoActive, so a device that is ENO-active must find a
        /// KNXENOisEnoPassive role and the other way round.
        /// </summary>
        public bool check_eepImplementationIsDefined(configuration dialog, System.Xml.XmlElement profiles, DeviceEEPimplementation eepImplementation)
        {
            XmlElement curr_role = null;

            curr_role = get_role(dialog, profiles, eepImplementation.Rorg, eepImplementation.Func, eepImplementation.Type, eepImplementation.Variant, !(eepImplementation.DeviceIsEnoActive));
            if (curr_role != null)
                return true;

            return false;
        }

        /// <summary>
        /// Walks profiles to rorg, func, type (matched on number and variant), roles and finally
        /// the role element named by knxEnoIsEnoActiveBool, returning null as soon as any step
        /// finds nothing or the helper does not find exactly one roles or role child.
        /// </summary>
        public XmlElement get_role(configuration dialog, System.Xml.XmlElement profiles, byte rorgNumber, byte funcNumber, byte typeNumber, string variant, bool knxEnoIsEnoActiveBool)
        {
            XmlElement role = null;

            XmlElement rorg_xml = get_rorg(dialog, profiles, rorgNumber);
            if (rorg_xml == null)
                return null;

            XmlElement func_xml = get_func(dialog, rorg_xml, funcNumber);
            if (func_xml == null)
                return null;

            XmlElement type_xml = get_type(dialog, func_xml, typeNumber, variant);
            if (type_xml == null)
                return null;

            XmlElement set_roles = checkAndGet_onlyOneDirectChildWithTagNameElement(ref type_xml, "roles");
            if (set_roles == null)
                return null;

            string knxRole_string;
            if (knxEnoIsEnoActiveBool == true)
                knxRole_string = "KNXENOisEnoActive";
            else
                knxRole_string = "KNXENOisEnoPassive";
            role = checkAndGet_onlyOneDirectChildWithTagNameElement(ref set_roles, knxRole_string);
            return role;
        }

        public SortedList get_rorgs(XmlElement profiles)
        {
            return getDirectChildsWithTagName(profiles, "rorg");
        }

        /// <summary>
        /// Returns the first rorg child whose single number child converts to rorgNumber. Rorg
        /// elements without exactly one number child are skipped, and null is returned when none
        /// matches.
        /// </summary>
        public System.Xml.XmlElement get_rorg(configuration dialog, System.Xml.XmlElement profiles, byte rorgNumber)
        {
            XmlElement foundItem = null;
            SortedList rorgs = get_rorgs(profiles);
            if (rorgs != null)
            {
                foreach (XmlElement rorg_xml in rorgs.Values)
                {
                    // A copy of the loop variable is needed because the helper takes its element
                    // by ref, and a foreach variable cannot be passed by ref.
                    XmlElement number_xml = rorg_xml;
                    string rorg_s = checkAndGet_onlyOneDirectChildWithTagName(ref number_xml, "number");
                    if (rorg_s != null)
                    {
                        byte foundNumber = convert_oneByteText_to_byte(rorg_s);
                        if (foundNumber == rorgNumber)
                        {
                            return rorg_xml;
                        }
                    }
                }
            }

            return foundItem;
        }

        /// <summary>
        /// Same search as get_rorg, one level down: the first func child of rorg whose number
        /// converts to funcNumber, else null.
        /// </summary>
        public System.Xml.XmlElement get_func(configuration dialog, System.Xml.XmlElement rorg, byte funcNumber)
        {
            XmlElement foundItem = null;
            SortedList funcs = getDirectChildsWithTagName(rorg, "func");
            if (funcs != null)
            {
                foreach (XmlElement func_xml in funcs.Values)
                {
                    XmlElement number_xml = func_xml;
                    string func_s = checkAndGet_onlyOneDirectChildWithTagName(ref number_xml, "number");
                    if (func_s != null)
                    {
                        byte foundNumber = convert_oneByteText_to_byte(func_s);
                        if (foundNumber == funcNumber)
                        {
                            return func_xml;
                        }
                    }
                }
            }

            return foundItem;
        }

        /// <summary>
        /// A type matches only if both its number converts to typeNumber and its single variant
        /// child equals variant exactly (ordinal, case-sensitive). A type with the right number but
        /// another variant is skipped and the search goes on, so several types may share a number.
        /// </summary>
        public System.Xml.XmlElement get_type(configuration dialog, System.Xml.XmlElement func, byte typeNumber, string variant)
        {
            XmlElement foundItem = null;
            SortedList types = getDirectChildsWithTagName(func, "type");
            if (types != null)
            {
                foreach (XmlElement type_xml in types.Values)
                {
                    XmlElement type_xml2 = type_xml;
                    string type_numberText = checkAndGet_onlyOneDirectChildWithTagName(ref type_xml2, "number");
                    if (type_numberText != null)
                    {
                        byte foundNumber = convert_oneByteText_to_byte(type_numberText);
                        if (foundNumber == typeNumber)
                        {
                            string foundVariant = checkAndGet_onlyOneDirectChildWithTagName(ref type_xml2, "variant");
                            if ((foundVariant != null) && (foundVariant.Equals(variant) == true))
                            {
                                return type_xml;
                            }
                        }
                    }
                }
            }

            return foundItem;
        }

        /// <summary>
        /// Format 1 accepts only digit characters with a length between minDigits and maxDigits, so
        /// "" passes when minDigits is 0 and "12a" always fails. Format 2 accepts exactly four
        /// characters, "0x" then two hex digits of either case. Any other format returns false.
        /// </summary>
        public bool check_format(string innerText, int format, int minDigits, int maxDigits)
        {
            bool retValue = false;

            switch (format)
            {
                case 1: // numbers
                    {
                        if ((innerText.Length >= minDigits) && (innerText.Length <= maxDigits))
                        {
                            retValue = true;
                            for (int i = 0; i < innerText.Length; i++)
                            {
                                if (Char.IsDigit(innerText, i) == false)
                                {
                                    retValue = false;
                                    break;
                                }
                            }
                        }
                        break;
                    }
                case 2: // hex
                    {
                        // The prefix is checked in lower case only, so "0X1F" fails while "0x1f"
                        // and "0x1F" pass.
                        if ((innerText.Length == 4) && (innerText[0] == '0') && (innerText[1] == 'x'))
                        {
                            for (int i = 2; i < 4; i++)
                            {
                                // retValue is set true at each step and reset to false on the
                                // first non-hex character; for "0x1G" it is true at index 2 and
                                // false at index 3.
                                retValue = true;
                                Char innerChar = innerText[i];
                                if ((Char.IsDigit(innerChar) == false)
                                    && ((innerChar < 'a') || (innerChar > 'f'))
                                    && ((innerChar < 'A') || (innerChar > 'F')))
                                {
                                    retValue = false;
                                    break;
                                }
                            }
                        }
                        break;
                    }
                default:
                    {
                        retValue = false;
                        break;
                    }
            }
            return retValue;
        }

        /// <summary>
        /// Builds the device groups for either the toBeIntegrated or the toBeEmulated branch of
        /// deviceToEEPs_map. It returns a SortedList of DeviceGroupNode keyed by group text, each
        /// group holding its DeviceNodes keyed by their name text in Constants.lang. A non-generic
        /// SortedList throws on a duplicate key, so two groups with the same name, or two devices
        /// in one group with the same text in the current language, make this method throw.
        /// </summary>
        public SortedList getListOfDeviceGroupNodes(configuration dialog, bool toBeIntegrated, XmlDocument xDoc)
        {
            XmlElement EEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref xDoc, "EEPtoDPTs_map");
            XmlElement deviceToEEPs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, "deviceToEEPs_map");
            XmlElement how_to_xml = null;
            if (toBeIntegrated == true)
                how_to_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceToEEPs_map, "toBeIntegrated");
            else
                how_to_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceToEEPs_map, "toBeEmulated");

            SortedList groups_xml = getDirectChildsWithTagName(how_to_xml, "group");
            SortedList listOfDeviceGroups = new SortedList();

            // Group names are used as they stand, while device names below are read as
            // MultiLanguageText and shown in Constants.lang.
            foreach (XmlElement group_xml in groups_xml.Values)
            {
                // first extract group information
                XmlElement group_xml2 = group_xml;
                string name = checkAndGet_onlyOneDirectChildWithTagName(ref group_xml2, "name");
                string nameText = name; // groups are not translated...
                SortedList listOfDevices = getDirectChildsWithTagName(group_xml, "device");

                SortedList listOfDeviceNodes = new SortedList();

                // second create group
                DeviceGroupNode deviceGroupNode = new DeviceGroupNode(how_to_xml, nameText, group_xml, listOfDeviceNodes);

                // add group to SortedList
                listOfDeviceGroups.Add(deviceGroupNode.Text, deviceGroupNode);

                foreach (XmlElement device_xml in listOfDevices.Values)
                {
                    XmlElement device_xml2 = device_xml;
                    MultiLanguageText deviceText = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref device_xml2, "name");

                    DeviceNode deviceNode = new DeviceNode(deviceGroupNode, deviceText, device_xml, Constants.settings);
                    deviceGroupNode.ListOfDeviceNodes.Add(deviceNode.get_text(Constants.lang), deviceNode);
                }

                deviceGroupNode.ListOfDeviceNodes = listOfDeviceNodes;
            }

            return listOfDeviceGroups;
        }

        /// <summary>
        /// Flattens every device element of every group under toBeIntegrated into one list keyed 0,
        /// 1, 2… in document order, so group boundaries are lost.
        /// </summary>
        public System.Collections.SortedList getListOfDevicesToBeIntegrated(configuration dialog, XmlDocument xDoc)
        {
            SortedList listOfDevices_xml = new SortedList();

            XmlElement EEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref xDoc, "EEPtoDPTs_map");
            XmlElement deviceToEEPs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, "deviceToEEPs_map");

            XmlElement toBeIntegrated_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceToEEPs_map, "toBeIntegrated");
            int i = 0;
            foreach (XmlElement group_xml in getDirectChildsWithTagName(toBeIntegrated_xml, "group").Values)
            {
                foreach (XmlElement device_xml in getDirectChildsWithTagName(group_xml, "device").Values)
                { listOfDevices_xml.Add(i++, device_xml); }
            }

            return listOfDevices_xml;
        }

        /// <summary>
        /// Uses the same counting as getListOfDevicesToBeIntegrated, so key i here names the same
        /// device as key i there. A device without exactly one name child is stored with a null
        /// value.
        /// </summary>
        public System.Collections.SortedList getListOfDeviceNamesToBeIntegrated(configuration dialog, XmlDocument xDoc)
        {
            SortedList listOfDevices_xml = getListOfDevicesToBeIntegrated(dialog, xDoc);
            SortedList listOfDevices_s = new SortedList();

            int i = 0;
            foreach (XmlElement device_xml in listOfDevices_xml.Values)
            {
                XmlElement device_xml2 = device_xml;
                string name = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml2, "name");

                listOfDevices_s.Add(i++, name);
            }

            return listOfDevices_s;
        }

        /// <summary>
        /// Wraps each eepImplementation child of device_xml in a DeviceEEPimplementation, keyed 0,
        /// 1, 2… in the order the helper's list gives them.
        /// </summary>
        public SortedList getListOf_DeviceEEPimplementations(configuration dialog, System.Xml.XmlElement device_xml)
        {
            int i = 0;

            SortedList listOf_eepImplementations_xml = getListOf_eepImplementations_xml(dialog, device_xml);
            SortedList listOf_DeviceEEPimplementations = new SortedList();
            DeviceEEPimplementation eepImpl = null;
            foreach (XmlElement eepImpl_xml in listOf_eepImplementations_xml.Values)
            {
                eepImpl = new DeviceEEPimplementation(dialog, eepImpl_xml);
                listOf_DeviceEEPimplementations.Add(i++, eepImpl);
            }

            return listOf_DeviceEEPimplementations;
        }

        public SortedList getListOf_eepImplementations_xml(configuration dialog, System.Xml.XmlElement device)
        {
            string type = "eepImplementation";
            return getDirectChildsWithTagName(device, type);
        }

        /// <summary>
        /// Counts the device's implementations that have a txChannel in their role when knxToEno is
        /// true, or an rxChannel otherwise, so each implementation adds at most one and the result
        /// is between 0 and the implementation count.
        /// </summary>
        public short get_numOfChannels(configuration dialog, System.Xml.XmlElement device_xml, bool knxToEno, XmlDocument xDoc)
        {
            SortedList listOfEepImplementations = getListOf_eepImplementations_xml(dialog, device_xml);
            short numOfChannels = 0;
            DeviceEEPimplementation currEepImplementation = null;
            foreach (XmlElement eepImpl_xml in listOfEepImplementations.Values)
            {
                currEepImplementation = new DeviceEEPimplementation(dialog, eepImpl_xml);

                if (knxToEno == true)
                {
                    if (hasTxChannel(dialog, currEepImplementation, xDoc) == true)
                    {
                        numOfChannels++;
                    }
                }
                else
                {
                    if (hasRxChannel(dialog, currEepImplementation, xDoc) == true)
                    {
                        numOfChannels++;
                    }
                }
            }

            return numOfChannels;
        }

        /// <summary>
        /// Reads the ENO-active flag from the single eepImplementation when there is exactly one,
        /// or from deviceIsMainlyEnoActive otherwise, matching what check_device requires. The
        /// result is inverted: it is true when the flag is anything other than "1", which is the
        /// role of the KNX ENO side.
        /// </summary>
        public bool get_knxEnoIsMainlyEnoActive(configuration dialog, System.Xml.XmlElement device_xml)
        {
            bool knxEnoIsMainlyEnoActiveBool;
            SortedList listOfEepImplementations = getListOf_eepImplementations_xml(dialog, device_xml);
            string knxEnoIsMainlyEnoActive;
            if (listOfEepImplementations.Count == 1)
            {
                string type = "eepImplementation";
                System.Xml.XmlElement eepImplementation_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref device_xml, type);
                type = "deviceIsEnoActive";
                knxEnoIsMainlyEnoActive = checkAndGet_onlyOneDirectChildWithTagName(ref eepImplementation_xml, type);
            }
            else
            {
                string type = "deviceIsMainlyEnoActive";
                knxEnoIsMainlyEnoActive = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, type);
            }
            if (knxEnoIsMainlyEnoActive.Equals("1") == true)
                knxEnoIsMainlyEnoActiveBool = true;
            else
                knxEnoIsMainlyEnoActiveBool = false;

            return !knxEnoIsMainlyEnoActiveBool;
        }

        /// <summary>
        /// Returns the LUT children of LUTs_map in the form getDirectChildsWithTagName gives them;
        /// the empty list built first is replaced.
        /// </summary>
        public SortedList getListOf_LUTs_xml(configuration dialog, XmlDocument xDoc)
        {
            SortedList LUTs_xml = new SortedList();

            XmlElement EEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref xDoc, "EEPtoDPTs_map");
            XmlElement LUTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, "LUTs_map");

            LUTs_xml = getDirectChildsWithTagName(LUTs_map, "LUT");

            return LUTs_xml;
        }

        /// <summary>
        /// Only the exact text "1" gives true; a missing, repeated or "0" element gives false.
        /// </summary>
        public bool get_isJalvirix(configuration dialog, System.Xml.XmlElement device_xml)
        {
            bool isJalvirix = false;

            string type = "isJalvirix";
            string isJalvirix_s = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, type);
            if (isJalvirix_s == null)
                isJalvirix = false;
            else if (isJalvirix_s.Equals("1") == true)
                isJalvirix = true;
            else
                isJalvirix = false;

            return isJalvirix;
        }

        public System.Xml.XmlElement get_profiles(configuration dialog, XmlDocument xDoc)
        {
            XmlElement EEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref xDoc, "EEPtoDPTs_map");
            XmlElement profiles_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, "profiles");

            return profiles_map;
        }

        /// <summary>
        /// Looks up the role opposite to the device's, as check_eepImplementationIsDefined does,
        /// and reports whether it has exactly one rxChannel child.
        /// </summary>
        public bool hasRxChannel(configuration dialog, DeviceEEPimplementation devEEPimp, XmlDocument xDoc)
        {
            bool knxEnoIsEnoPassive = !devEEPimp.DeviceIsEnoActive;
            XmlElement profiles_map = get_profiles(dialog, xDoc);
            XmlElement role_xml = get_role(dialog, profiles_map, devEEPimp.Rorg, devEEPimp.Func, devEEPimp.Type, devEEPimp.Variant, knxEnoIsEnoPassive);
            string rxChannel_stxt = checkAndGet_onlyOneDirectChildWithTagName(ref role_xml, "rxChannel");
            if (rxChannel_stxt != null)
                return true;

            return false;
        }


        /// <summary>
        /// True only when the implementation's role has both an rx and a tx channel, the device is
        /// ENO-active and its type element has retriggerTXchan "1". "1".Equals(null) is false, so a
        /// missing element means no retrigger.
        /// </summary>
        public bool get_retriggerTXchan(configuration dialog, DeviceEEPimplementation devEepImpl, XmlDocument xDoc)
        {
            bool retriggerTXchan = false;

            XmlElement profiles_map = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles_map, devEepImpl.Rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, devEepImpl.Func);
            XmlElement type_xml = get_type(dialog, func_xml, devEepImpl.Type, devEepImpl.Variant);

            string retriggerTXchanText = checkAndGet_onlyOneDirectChildWithTagName(ref type_xml, "retriggerTXchan");

            if (hasRxChannel(dialog, devEepImpl, xDoc)
                        && hasTxChannel(dialog, devEepImpl, xDoc)
                        && (devEepImpl.DeviceIsEnoActive == true)
                        && ("1".Equals(retriggerTXchanText)))
                retriggerTXchan = true;

            return retriggerTXchan;
        }

        /// <summary>
        /// Same lookup as hasRxChannel but for exactly one txChannel child; get_numOfChannels uses
        /// it to count channels in the KNX-to-ENO direction.
        /// </summary>
        public bool hasTxChannel(configuration dialog, DeviceEEPimplementation devEEPimp, XmlDocument xDoc)
        {
            bool knxEnoIsEnoPassive = !devEEPimp.DeviceIsEnoActive;
            XmlElement profiles_map = get_profiles(dialog, xDoc);
            XmlElement role_xml = get_role(dialog, profiles_map, devEEPimp.Rorg, devEEPimp.Func, devEEPimp.Type, devEEPimp.Variant, knxEnoIsEnoPassive);
            string txChannel_stxt = checkAndGet_onlyOneDirectChildWithTagName(ref role_xml, "txChannel");
            if (txChannel_stxt != null)
                return true;

            return false;
        }

        public XmlElement get_rxChannel(configuration dialog, System.Xml.XmlElement role)
        {
            XmlElement rxChannel_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role, "rxChannel");

            return rxChannel_xml;
        }

        public XmlElement get_txChannel(configuration dialog, System.Xml.XmlElement role)
        {
            XmlElement txChannel_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref role, "txChannel");

            return txChannel_xml;
        }

        /// <summary>
        /// The transmit side uses direction "1" when the KNX ENO side is ENO-active and "2"
        /// otherwise, the opposite of get_RX_logicFields.
        /// </summary>
        public byte[] get_defaultTXData(configuration dialog, System.Byte rorg, System.Byte func, System.Byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
        {
            string txDirectionNumberText;
            if (knxEnoIsEnoActive == true)
                txDirectionNumberText = "1";
            else
                txDirectionNumberText = "2";

            XmlElement profiles_map = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles_map, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions_xml = get_directions(type_xml);
            XmlElement txDirection = get_direction(directions_xml, txDirectionNumberText);

            byte[] defaultTXData = get_defaultData(dialog, rorg, txDirection, xDoc);

            return defaultTXData;
        }

        /// <summary>
        /// Receive side is the reverse of get_defaultTXData: direction "2" when the KNX ENO side is
        /// ENO-active, "1" otherwise, so TX and RX never read the same direction.
        /// </summary>
        public SettingLogicField[] get_RX_logicFields(configuration dialog, System.Byte rorg, System.Byte func, System.Byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
        {
            string rxDirectionNumberText;
            if (knxEnoIsEnoActive == true)
                rxDirectionNumberText = "2";
            else
                rxDirectionNumberText = "1";

            XmlElement profiles_map = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles_map, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions_xml = get_directions(type_xml);
            XmlElement rxDirection = get_direction(directions_xml, rxDirectionNumberText);

            SettingLogicField[] rx_logicFields = get_listOfLogicFields(dialog, rxDirection);

            return rx_logicFields;
        }
        /// <summary>
        /// Same direction choice and profile walk as get_RX_logicFields, but returns the logic
        /// fields read by get_listOfLogicFields_v2.
        /// </summary>
        public SettingLogicField_v2[] get_RX_logicFields_v2(configuration dialog, System.Byte rorg, System.Byte func, System.Byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
        {
            string rxDirectionNumberText;
            if (knxEnoIsEnoActive == true)
                rxDirectionNumberText = "2";
            else
                rxDirectionNumberText = "1";

            XmlElement profiles_map = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles_map, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions_xml = get_directions(type_xml);
            XmlElement rxDirection = get_direction(directions_xml, rxDirectionNumberText);

            SettingLogicField_v2[] rx_logicFields = get_listOfLogicFields_v2(dialog, rxDirection);

            return rx_logicFields;
        }

        /// <summary>
        /// Direction "1" is chosen exactly when knxEnoIsEnoActive equals directionKNXtoENO: active
        /// and KNX-to-ENO gives "1", passive and ENO-to-KNX gives "1", and both mixed cases give
        /// "2". The fields of that direction are then read by the element overload below.
        /// </summary>
        public SortedList<int, SettingEEPField_v2> get_listOfFields_v2(configuration dialog, System.Byte rorg, System.Byte func, System.Byte type, string variant, bool knxEnoIsEnoActive, bool directionKNXtoENO, XmlDocument xDoc)
        {
            string txDirectionNumberText;
            if (knxEnoIsEnoActive == true)
            {
                if (directionKNXtoENO == true)
                    txDirectionNumberText = "1";
                else
                    txDirectionNumberText = "2";
            }
            else
            {
                if (directionKNXtoENO == true)
                    txDirectionNumberText = "2";
                else
                    txDirectionNumberText = "1";
            }

            XmlElement profiles_map = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles_map, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions_xml = get_directions(type_xml);
            XmlElement txDirection = get_direction(directions_xml, txDirectionNumberText);

            SortedList<int, SettingEEPField_v2> fields_v2 = get_listOfFields_v2(dialog, txDirection);

            return fields_v2;
        }

        /// <summary>
        /// Same direction rule as get_listOfFields_v2 above (direction "1" when both flags are
        /// equal), but returns SettingEEPField items from the element overload of get_listOfFields.
        /// </summary>
        public SortedList<int, SettingEEPField> get_listOfFields(configuration dialog, System.Byte rorg, System.Byte func, System.Byte type, string variant, bool knxEnoIsEnoActive, bool directionKNXtoENO,  XmlDocument xDoc)
        {
            string txDirectionNumberText;
            if (knxEnoIsEnoActive == true)
            {
                if (directionKNXtoENO == true)
                    txDirectionNumberText = "1";
                else
                    txDirectionNumberText = "2";
            }
            else
            {
                if (directionKNXtoENO == true)
                    txDirectionNumberText = "2";
                else
                    txDirectionNumberText = "1";
            }

            XmlElement profiles_map = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles_map, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions_xml = get_directions(type_xml);
            XmlElement txDirection = get_direction(directions_xml, txDirectionNumberText);

            SortedList<int, SettingEEPField> fields = get_listOfFields(dialog, txDirection);

            return fields;
        }

        /// <summary>
        /// Reads each field child of a direction element into a SettingEEPField_v2 keyed by its
        /// number. The number, offset and size texts are parsed as bytes, and a text that does not
        /// parse, or lies outside 0–255, becomes 0. Because the key is the parsed number, two
        /// fields with the same number, or two that both fail to parse, make SortedList.Add throw.
        /// </summary>
        public SortedList<int, SettingEEPField_v2> get_listOfFields_v2(configuration dialog, System.Xml.XmlElement direction_xml)
        {
            SortedList<int, SettingEEPField_v2> fields = new SortedList<int, SettingEEPField_v2>();

            SortedList fields_xml = getDirectChildsWithTagName(direction_xml, "field");
            foreach (XmlElement curr_field_xml in fields_xml.Values)
            {
                XmlElement curr_field_xml2 = curr_field_xml;
                XmlElement indexText_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref curr_field_xml2, "number");
                checkAndGet_onlyOneDirectChildWithTagNameElement(ref curr_field_xml2, "name");
                XmlElement byteOffset_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref curr_field_xml2, "offset");
                XmlElement byteSize_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref curr_field_xml2, "size");

                byte index = 0;
                byte byteOffset = 0;
                byte byteSize = 0;
                byte.TryParse(indexText_xml.InnerText, out index);
                byte.TryParse(byteOffset_xml.InnerText, out byteOffset);
                byte.TryParse(byteSize_xml.InnerText, out byteSize);
                // The name is read again as translations; the plain lookup above only gets the
                // element and does not keep it.
                MultiLanguageText nameText = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref curr_field_xml2, "name");

                SettingEEPField_v2 eepField = new SettingEEPField_v2(index, byteOffset, byteSize, nameText);
                fields.Add(eepField.index, eepField);
            }

            return fields;
        }
    }
}
