/*
 * Validates device entries in an XML map document and answers lookups against the profile tree
 * inside it. check_device checks a device's name, its eepImplementation children and its flag
 * elements, and calls check_eepImplementation for each implementation. That method checks formats,
 * rejects duplicates within the same device and confirms through get_role that the profile tree
 * defines the matching role. Profile lookups descend from EEPtoDPTs_map/profiles to a rorg, then a
 * func, then a type matched by number and variant, and from there to roles or directions. The
 * remaining methods list groups, devices, implementations and LUT elements from the same document,
 * count channels and read field definitions. A validation failure writes a line through
 * dialog.write_stdout_line and returns false.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JaldeLor.Model;

namespace JaldeLor
{
    public partial class DeviceCatalogue
    {
        /// <summary>
        /// Checks one device element and returns true only if every check passes. Checks run in
        /// this order: a unique name, at least one eepImplementation, each implementation in turn,
        /// the optional isIntesis and isPrioritary flags, and then deviceIsMainlyEnoActive when
        /// there are several implementations. in_listOfDevices is only read here and is matched on
        /// its values, so the caller must store names as values. This method never adds the name to
        /// that list.
        /// </summary>
        public bool check_device(configuration dialog, string in_path, XmlElement device_xml, SortedList in_listOfDevices, XmlDocument xDoc)
        {
            string path = in_path;
            string tagName = "name";
            // A null result is treated as "not exactly one name element", so both a missing name
            // and a repeated name stop the check here.
            string deviceName = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, tagName);
            if (deviceName == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }

            // Appends the device name to the path used in later messages, so "devices" becomes
            // "devices[Lamp]" for a device named Lamp.
            path = path + "[" + deviceName + "]";
            if (in_listOfDevices.ContainsValue(deviceName))
            {
                dialog.write_stdout_line("\"name\" " + deviceName + " is already used by another \"device\" in \"" + path + "\"!");
                return false;
            }

            tagName = "eepImplementation";
            SortedList eepImplementations_xml = getDirectChildsWithTagName(device_xml, tagName);
            if (eepImplementations_xml.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }

            // Holds only this device's implementations that have passed validation, so the
            // duplicate check inside check_eepImplementation compares each implementation only
            // with the earlier siblings in the same device.
            SortedList listOfEepImplementations = new SortedList();
            int index = 0;
            foreach (XmlElement eepImplementation_xml in eepImplementations_xml.Values)
            {
                // The check runs before the implementation is added to the list. If the order were
                // reversed, every implementation would find itself in the list and be reported as
                // a duplicate.
                if (!check_eepImplementation(dialog, path, eepImplementation_xml, listOfEepImplementations, xDoc))
                {
                    dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                    return false;
                }
                DeviceEEPimplementation eepImplementation = new DeviceEEPimplementation(dialog, eepImplementation_xml);
                // Integer keys 0, 1, 2… keep the implementations in the order they were
                // enumerated, because SortedList orders by key.
                listOfEepImplementations.Add(index++, eepImplementation);
            }

            tagName = "isIntesis";
            // The flag is optional. A null result lets the check pass, and only a present value
            // other than "0" or "1" fails, so "true" or "01" is rejected.
            string isIntesis = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, tagName);
            if (isIntesis != null && isIntesis != "0" && isIntesis != "1")
            {
                dialog.write_stdout_line("\"" + tagName + "\" is neither \"0\" nor \"1\"!");
                return false;
            }

            tagName = "isPrioritary";
            string isPrioritary = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, tagName);
            if (isPrioritary != null && isPrioritary != "0" && isPrioritary != "1")
            {
                dialog.write_stdout_line("\"" + tagName + "\" is neither \"0\" nor \"1\"!");
                return false;
            }

            // deviceIsMainlyEnoActive is required only when the device has two or more
            // implementations. With one implementation, get_knxEnoIsMainlyEnoActive reads that
            // implementation's deviceIsEnoActive instead, so both cases need to be covered here.
            if (eepImplementations_xml.Count > 1)
            {
                tagName = "deviceIsMainlyEnoActive";
                string deviceIsMainlyEnoActive = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, tagName);
                if (deviceIsMainlyEnoActive == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                    return false;
                }
                if (deviceIsMainlyEnoActive != "0" && deviceIsMainlyEnoActive != "1")
                {
                    dialog.write_stdout_line("\"" + tagName + "\" is neither \"0\" nor \"1\"!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates one eepImplementation element against the formats, the implementations already
        /// accepted for the same device, and the profile definitions in xDoc.
        /// DeviceEEPimplementation is built only after every text check has passed, so its parsing
        /// sees validated text. The duplicate test runs before the lookup in the profile tree.
        /// </summary>
        public bool check_eepImplementation(configuration dialog, string in_path, XmlElement curr_eepImplementation, SortedList listOfEepImplementations, XmlDocument xDoc)
        {
            string path = in_path;
            string tagName = "rorg";
            string rorgText = checkAndGet_onlyOneDirectChildWithTagName(ref curr_eepImplementation, tagName);
            if (rorgText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            // Format 2 requires exactly "0x" followed by two hex digits. For example, "0x1F"
            // passes, while "1F", "0X1F" and "0x1FF" fail.
            if (!check_format(rorgText, 2, 4, 4))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            tagName = "func";
            string funcText = checkAndGet_onlyOneDirectChildWithTagName(ref curr_eepImplementation, tagName);
            if (funcText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(funcText, 2, 4, 4))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            tagName = "type";
            XmlElement type_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref curr_eepImplementation, tagName);
            if (type_xml == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(type_xml.InnerText, 2, 4, 4))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            tagName = "variant";
            string variantText = checkAndGet_onlyOneDirectChildWithTagName(ref curr_eepImplementation, tagName);
            if (variantText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            // The variant needs at least one character and has no other format rule. get_type
            // later compares it to the profile's variant text exactly.
            if (variantText.Length < 1)
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"! (at least 1 char)");
                return false;
            }

            tagName = "deviceIsEnoActive";
            string deviceIsEnoActive = checkAndGet_onlyOneDirectChildWithTagName(ref curr_eepImplementation, tagName);
            if (deviceIsEnoActive == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            // Only the exact strings "0" and "1" are accepted, so "true", " 1" and "" all fail.
            if (deviceIsEnoActive != "0" && deviceIsEnoActive != "1")
            {
                dialog.write_stdout_line("\"" + tagName + "\" is neither \"0\" nor \"1\"!");
                return false;
            }

            DeviceEEPimplementation eepImplementation = new DeviceEEPimplementation(dialog, curr_eepImplementation);
            string deviceRole = "";
            string gatewayRole = "";
            // Builds the role wording for error messages. The gateway always takes the opposite
            // role to the device, so a device marked ENO-Active makes the gateway ENO-Passive.
            if (eepImplementation.DeviceIsEnoActive)
            {
                deviceRole = "ENO-Active";
                gatewayRole = "ENO-Passive";
            }
            else
            {
                deviceRole = "ENO-Passive";
                gatewayRole = "ENO-Active";
            }
            // Turns the parsed bytes back into text so the message shows the EEP as
            // rorg-func-type-variant.
            string rorg = convert_byte_to_oneByteText(dialog, eepImplementation.Rorg);
            string func = convert_byte_to_oneByteText(dialog, eepImplementation.Func);
            string type = convert_byte_to_oneByteText(dialog, eepImplementation.Type);
            string variant = eepImplementation.Variant;

            // Rejects a second implementation with the same rorg, func, type, variant and
            // activeness within one device. The same EEP with the opposite deviceIsEnoActive value
            // still passes.
            if (check_eepImplementationAlreadyExist(dialog, eepImplementation, listOfEepImplementations))
            {
                // Chooses which of two product-name resource strings appears in the message, based
                // on the upper-cased text returned by Constants.GetAssemblyCompany.
                string productName = Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO")
                    ? Properties.Resources.ResourceManager.GetString("productNameDRAVEVIO")
                    : Properties.Resources.ResourceManager.GetString("productName");
                dialog.write_stdout_line(string.Concat(new string[]
                {
                    "Device already implements EEP \"", rorg, "-", func, "-", type, "-", variant,
                    "\", where device is ", deviceRole, " (", productName, " is ", gatewayRole,
                    " in ", path, ")!"
                }));
                return false;
            }

            // The profile lookup is keyed on the gateway's side, because
            // check_eepImplementationIsDefined negates DeviceIsEnoActive before calling get_role.
            if (!check_eepImplementationIsDefined(dialog, get_profiles(dialog, xDoc), eepImplementation))
            {
                string productName = Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO")
                    ? Properties.Resources.ResourceManager.GetString("productNameDRAVEVIO")
                    : Properties.Resources.ResourceManager.GetString("productName");
                dialog.write_stdout_line(string.Concat(new string[]
                {
                    "Implementation of EEP \"", rorg, "-", func, "-", type, "-", variant,
                    "\", where device is ", deviceRole, " (", productName, " is ", gatewayRole,
                    "), is not defined in ", path, ")!"
                }));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan that returns true on the first entry matching all five properties. An empty
        /// list returns false, so the first implementation of a device is never reported as a
        /// duplicate.
        /// </summary>
        public bool check_eepImplementationAlreadyExist(configuration dialog, DeviceEEPimplementation curr_eepImplementation, SortedList listOfEepImplementations)
        {
            foreach (DeviceEEPimplementation existing in listOfEepImplementations.Values)
            {
                // Variant is compared with the string == operator, which compares contents and is
                // case-sensitive. "A" and "a" therefore count as different implementations.
                if (existing.Rorg == curr_eepImplementation.Rorg
                    && existing.Func == curr_eepImplementation.Func
                    && existing.Type == curr_eepImplementation.Type
                    && existing.Variant == curr_eepImplementation.Variant
                    && existing.DeviceIsEnoActive == curr_eepImplementation.DeviceIsEnoActive)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up the role from the gateway's point of view. For example, a device with
        /// DeviceIsEnoActive true is defined only if the matching type has a KNXENOisEnoPassive
        /// element under its roles.
        /// </summary>
        public bool check_eepImplementationIsDefined(configuration dialog, XmlElement profiles, DeviceEEPimplementation eepImplementation)
        {
            XmlElement role = get_role(dialog, profiles, eepImplementation.Rorg, eepImplementation.Func, eepImplementation.Type, eepImplementation.Variant, !eepImplementation.DeviceIsEnoActive);
            return role != null;
        }

        /// <summary>
        /// Descends rorg → func → type → roles → role element and returns null as soon as any level
        /// is missing. At rorg and func level, the first child with a matching number wins. The
        /// last step returns KNXENOisEnoActive when knxEnoIsEnoActiveBool is true and
        /// KNXENOisEnoPassive otherwise.
        /// </summary>
        public XmlElement get_role(configuration dialog, XmlElement profiles, byte rorgNumber, byte funcNumber, byte typeNumber, string variant, bool knxEnoIsEnoActiveBool)
        {
            XmlElement rorg = get_rorg(dialog, profiles, rorgNumber);
            if (rorg != null)
            {
                XmlElement func = get_func(dialog, rorg, funcNumber);
                if (func != null)
                {
                    XmlElement type = get_type(dialog, func, typeNumber, variant);
                    if (type != null)
                    {
                        // The role element must sit under exactly one roles child of the matched
                        // type. Otherwise the lookup yields null.
                        XmlElement roles = checkAndGet_onlyOneDirectChildWithTagNameElement(ref type, "roles");
                        if (roles != null)
                        {
                            string roleTagName;
                            if (knxEnoIsEnoActiveBool)
                                roleTagName = "KNXENOisEnoActive";
                            else
                                roleTagName = "KNXENOisEnoPassive";
                            return checkAndGet_onlyOneDirectChildWithTagNameElement(ref roles, roleTagName);
                        }
                    }
                }
            }
            return null;
        }

        public SortedList get_rorgs(XmlElement profiles)
        {
            return getDirectChildsWithTagName(profiles, "rorg");
        }

        /// <summary>
        /// Returns the first rorg child of profiles whose single number child converts to
        /// rorgNumber. A rorg with no number, or with several number children, is skipped and not
        /// treated as an error.
        /// </summary>
        public XmlElement get_rorg(configuration dialog, XmlElement profiles, byte rorgNumber)
        {
            SortedList rorgs = get_rorgs(profiles);
            if (rorgs != null)
            {
                foreach (XmlElement rorg in rorgs.Values)
                {
                    XmlElement current = rorg;
                    string numberText = checkAndGet_onlyOneDirectChildWithTagName(ref current, "number");
                    // The comparison is done on the converted byte rather than on the text, so
                    // different spellings of the same value in the profile tree match the same
                    // rorg.
                    if (numberText != null && convert_oneByteText_to_byte(numberText) == rorgNumber)
                    {
                        return rorg;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match search as get_rorg, one level down, over the func children of the given
        /// rorg element.
        /// </summary>
        public XmlElement get_func(configuration dialog, XmlElement rorg, byte funcNumber)
        {
            SortedList funcs = getDirectChildsWithTagName(rorg, "func");
            if (funcs != null)
            {
                foreach (XmlElement func in funcs.Values)
                {
                    XmlElement current = func;
                    string numberText = checkAndGet_onlyOneDirectChildWithTagName(ref current, "number");
                    if (numberText != null && convert_oneByteText_to_byte(numberText) == funcNumber)
                    {
                        return func;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A type matches only when both its number converts to typeNumber and its single variant
        /// child equals the variant argument exactly. Two types may share a number as long as their
        /// variants differ.
        /// </summary>
        public XmlElement get_type(configuration dialog, XmlElement func, byte typeNumber, string variant)
        {
            SortedList types = getDirectChildsWithTagName(func, "type");
            if (types != null)
            {
                foreach (XmlElement type in types.Values)
                {
                    XmlElement current = type;
                    string numberText = checkAndGet_onlyOneDirectChildWithTagName(ref current, "number");
                    if (numberText != null && convert_oneByteText_to_byte(numberText) == typeNumber)
                    {
                        string variantText = checkAndGet_onlyOneDirectChildWithTagName(ref current, "variant");
                        // A type without exactly one variant child never matches, even if its
                        // number fits.
                        if (variantText != null && variantText.Equals(variant))
                        {
                            return type;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false for any format code other than 1 or 2. Format 1 accepts a decimal digit
        /// string whose length lies in [minDigits, maxDigits]. Format 2 accepts only a
        /// four-character "0x" plus two hex digits.
        /// </summary>
        public bool check_format(string innerText, int format, int minDigits, int maxDigits)
        {
            bool result = false;
            switch (format)
            {
                case 1:
                    // For example, with minDigits 1 and maxDigits 3, "042" passes, while "1234"
                    // and "4a" fail. char.IsDigit also accepts non-ASCII Unicode decimal digits.
                    if (innerText.Length >= minDigits && innerText.Length <= maxDigits)
                    {
                        result = true;
                        for (int i = 0; i < innerText.Length; i++)
                        {
                            if (!char.IsDigit(innerText, i))
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                    break;
                case 2:
                    // The result stays false unless the length is 4 and the prefix is lowercase
                    // "0x". The loop then checks only positions 2 and 3.
                    if (innerText.Length == 4 && innerText[0] == '0' && innerText[1] == 'x')
                    {
                        for (int i = 2; i < 4; i++)
                        {
                            // result is reset to true on each pass, so it ends true only if
                            // neither hex position breaks out with false.
                            result = true;
                            char ch = innerText[i];
                            bool isHexDigit = char.IsDigit(ch)
                                || (ch >= 'a' && ch <= 'f')
                                || (ch >= 'A' && ch <= 'F');
                            if (!isHexDigit)
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds group nodes from deviceToEEPs_map, taking either the toBeIntegrated or the
        /// toBeEmulated branch depending on the flag. Each group's device elements become
        /// DeviceNode children.
        /// </summary>
        public SortedList getListOfDeviceGroupNodes(configuration dialog, bool toBeIntegrated, XmlDocument xDoc)
        {
            XmlElement map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref xDoc, "EEPtoDPTs_map");
            XmlElement deviceMap = checkAndGet_onlyOneDirectChildWithTagNameElement(ref map, "deviceToEEPs_map");
            XmlElement parent;
            if (toBeIntegrated)
                parent = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceMap, "toBeIntegrated");
            else
                parent = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceMap, "toBeEmulated");

            SortedList groups = getDirectChildsWithTagName(parent, "group");
            SortedList listOfGroupNodes = new SortedList();
            foreach (XmlElement group in groups.Values)
            {
                XmlElement currentGroup = group;
                string groupName = checkAndGet_onlyOneDirectChildWithTagName(ref currentGroup, "name");
                SortedList devices = getDirectChildsWithTagName(group, "device");
                SortedList listOfDeviceNodes = new SortedList();
                DeviceGroupNode groupNode = new DeviceGroupNode(parent, groupName, group, listOfDeviceNodes);
                // Groups are keyed by the node's Text, so two groups that yield the same text make
                // SortedList.Add throw an ArgumentException.
                listOfGroupNodes.Add(groupNode.Text, groupNode);
                foreach (XmlElement device in devices.Values)
                {
                    XmlElement currentDevice = device;
                    MultiLanguageText deviceName = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref currentDevice, "name");
                    DeviceNode deviceNode = new DeviceNode(groupNode, deviceName, device, Constants.settings);
                    // Device nodes are keyed by their text in the language given by
                    // Constants.lang. The ordering of the nodes and the duplicate-key rule
                    // therefore depend on that language setting.
                    groupNode.ListOfDeviceNodes.Add(deviceNode.get_text(Constants.lang), deviceNode);
                }
                groupNode.ListOfDeviceNodes = listOfDeviceNodes;
            }
            return listOfGroupNodes;
        }

        /// <summary>
        /// Flattens every device of every toBeIntegrated group into one list with keys 0, 1, 2….
        /// Groups are walked in turn, and devices within each group in enumeration order.
        /// </summary>
        public SortedList getListOfDevicesToBeIntegrated(configuration dialog, XmlDocument xDoc)
        {
            XmlElement map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref xDoc, "EEPtoDPTs_map");
            XmlElement deviceMap = checkAndGet_onlyOneDirectChildWithTagNameElement(ref map, "deviceToEEPs_map");
            XmlElement parent = checkAndGet_onlyOneDirectChildWithTagNameElement(ref deviceMap, "toBeIntegrated");
            SortedList devices = new SortedList();
            int index = 0;
            foreach (XmlElement group in getDirectChildsWithTagName(parent, "group").Values)
            {
                foreach (XmlElement device in getDirectChildsWithTagName(group, "device").Values)
                {
                    devices.Add(index++, device);
                }
            }
            return devices;
        }

        /// <summary>
        /// Keys match those of getListOfDevicesToBeIntegrated, so names[i] belongs to the device at
        /// index i. A device without exactly one name element contributes a null value at its index
        /// instead of being dropped.
        /// </summary>
        public SortedList getListOfDeviceNamesToBeIntegrated(configuration dialog, XmlDocument xDoc)
        {
            SortedList devices = getListOfDevicesToBeIntegrated(dialog, xDoc);
            SortedList names = new SortedList();
            int index = 0;
            foreach (XmlElement device in devices.Values)
            {
                XmlElement current = device;
                string name = checkAndGet_onlyOneDirectChildWithTagName(ref current, "name");
                names.Add(index++, name);
            }
            return names;
        }

        /// <summary>
        /// Wraps each eepImplementation child of the device in a DeviceEEPimplementation, keyed 0,
        /// 1, 2… in enumeration order. No validation is done here, so this relies on check_device
        /// having accepted the device.
        /// </summary>
        public SortedList getListOf_DeviceEEPimplementations(configuration dialog, XmlElement device_xml)
        {
            int index = 0;
            SortedList eepImplementations_xml = getListOf_eepImplementations_xml(dialog, device_xml);
            SortedList eepImplementations = new SortedList();
            foreach (XmlElement eepImplementation_xml in eepImplementations_xml.Values)
            {
                DeviceEEPimplementation eepImplementation = new DeviceEEPimplementation(dialog, eepImplementation_xml);
                eepImplementations.Add(index++, eepImplementation);
            }
            return eepImplementations;
        }

        public SortedList getListOf_eepImplementations_xml(configuration dialog, XmlElement device)
        {
            string tagName = "eepImplementation";
            return getDirectChildsWithTagName(device, tagName);
        }

        /// <summary>
        /// Counts the device's implementations that have a channel in the requested direction.
        /// knxToEno counts txChannel roles, and otherwise rxChannel roles are counted. For example,
        /// three implementations of which two define a txChannel give 2 when knxToEno is true.
        /// </summary>
        public short get_numOfChannels(configuration dialog, XmlElement device_xml, bool knxToEno, XmlDocument xDoc)
        {
            SortedList eepImplementations_xml = getListOf_eepImplementations_xml(dialog, device_xml);
            short numOfChannels = 0;
            foreach (XmlElement eepImplementation_xml in eepImplementations_xml.Values)
            {
                DeviceEEPimplementation eepImplementation = new DeviceEEPimplementation(dialog, eepImplementation_xml);
                if (knxToEno)
                {
                    if (hasTxChannel(dialog, eepImplementation, xDoc))
                        numOfChannels++;
                }
                else
                {
                    if (hasRxChannel(dialog, eepImplementation, xDoc))
                        numOfChannels++;
                }
            }
            return numOfChannels;
        }

        /// <summary>
        /// Returns the gateway's activeness, which is the inverse of the device's. With one
        /// implementation the value comes from that implementation's deviceIsEnoActive, and with
        /// several it comes from the device-level deviceIsMainlyEnoActive. For example, "1" gives
        /// false.
        /// </summary>
        public bool get_knxEnoIsMainlyEnoActive(configuration dialog, XmlElement device_xml)
        {
            SortedList eepImplementations_xml = getListOf_eepImplementations_xml(dialog, device_xml);
            string value;
            string tagName;
            // This branch mirrors check_device, which requires deviceIsMainlyEnoActive only when
            // there is more than one implementation.
            if (eepImplementations_xml.Count == 1)
            {
                tagName = "eepImplementation";
                XmlElement eepImplementation_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref device_xml, tagName);
                tagName = "deviceIsEnoActive";
                value = checkAndGet_onlyOneDirectChildWithTagName(ref eepImplementation_xml, tagName);
            }
            else
            {
                tagName = "deviceIsMainlyEnoActive";
                value = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, tagName);
            }
            bool deviceIsMainlyEnoActive = value.Equals("1");
            return !deviceIsMainlyEnoActive;
        }

        /// <summary>
        /// Returns every LUT element directly under EEPtoDPTs_map/LUTs_map.
        /// </summary>
        public SortedList getListOf_LUTs_xml(configuration dialog, XmlDocument xDoc)
        {
            XmlElement map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref xDoc, "EEPtoDPTs_map");
            XmlElement lutsMap = checkAndGet_onlyOneDirectChildWithTagNameElement(ref map, "LUTs_map");
            return getDirectChildsWithTagName(lutsMap, "LUT");
        }

        /// <summary>
        /// Returns false when isIntesis is absent or not unique. Only the exact text "1" gives
        /// true, matching the optional 0/1 rule in check_device.
        /// </summary>
        public bool get_isIntesis(configuration dialog, XmlElement device_xml)
        {
            string tagName = "isIntesis";
            string value = checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, tagName);
            if (value == null)
                return false;
            return value.Equals("1");
        }

        public XmlElement get_profiles(configuration dialog, XmlDocument xDoc)
        {
            XmlElement map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref xDoc, "EEPtoDPTs_map");
            return checkAndGet_onlyOneDirectChildWithTagNameElement(ref map, "profiles");
        }

        /// <summary>
        /// Negates the device's activeness to select the gateway's role element, then reports
        /// whether that role has exactly one rxChannel child.
        /// </summary>
        public bool hasRxChannel(configuration dialog, DeviceEEPimplementation devEEPimp, XmlDocument xDoc)
        {
            bool knxEnoIsEnoActive = !devEEPimp.DeviceIsEnoActive;
            XmlElement profiles = get_profiles(dialog, xDoc);
            XmlElement role = get_role(dialog, profiles, devEEPimp.Rorg, devEEPimp.Func, devEEPimp.Type, devEEPimp.Variant, knxEnoIsEnoActive);
            string rxChannel = checkAndGet_onlyOneDirectChildWithTagName(ref role, "rxChannel");
            return rxChannel != null;
        }

        /// <summary>
        /// Returns true only when the implementation has both an rx and a tx channel, the device is
        /// ENO-active, and the matched type carries retriggerTXchan equal to "1".
        /// </summary>
        public bool get_retriggerTXchan(configuration dialog, DeviceEEPimplementation devEepImpl, XmlDocument xDoc)
        {
            bool retrigger = false;
            XmlElement profiles = get_profiles(dialog, xDoc);
            XmlElement rorg = get_rorg(dialog, profiles, devEepImpl.Rorg);
            XmlElement func = get_func(dialog, rorg, devEepImpl.Func);
            XmlElement type = get_type(dialog, func, devEepImpl.Type, devEepImpl.Variant);
            string retriggerText = checkAndGet_onlyOneDirectChildWithTagName(ref type, "retriggerTXchan");
            if (hasRxChannel(dialog, devEepImpl, xDoc) && hasTxChannel(dialog, devEepImpl, xDoc))
            {
                // "1".Equals(retriggerText) is false for a null text, so a missing or repeated
                // retriggerTXchan element means no retrigger.
                if (devEepImpl.DeviceIsEnoActive && "1".Equals(retriggerText))
                {
                    retrigger = true;
                }
            }
            return retrigger;
        }

        /// <summary>
        /// Same lookup as hasRxChannel, but tests for exactly one txChannel child of the
        /// gateway-side role.
        /// </summary>
        public bool hasTxChannel(configuration dialog, DeviceEEPimplementation devEEPimp, XmlDocument xDoc)
        {
            bool knxEnoIsEnoActive = !devEEPimp.DeviceIsEnoActive;
            XmlElement profiles = get_profiles(dialog, xDoc);
            XmlElement role = get_role(dialog, profiles, devEEPimp.Rorg, devEEPimp.Func, devEEPimp.Type, devEEPimp.Variant, knxEnoIsEnoActive);
            string txChannel = checkAndGet_onlyOneDirectChildWithTagName(ref role, "txChannel");
            return txChannel != null;
        }

        /// <summary>
        /// Returns the role's rxChannel element itself rather than its text, for callers that need
        /// to read its children.
        /// </summary>
        public XmlElement get_rxChannel(configuration dialog, XmlElement role)
        {
            return checkAndGet_onlyOneDirectChildWithTagNameElement(ref role, "rxChannel");
        }

        public XmlElement get_txChannel(configuration dialog, XmlElement role)
        {
            return checkAndGet_onlyOneDirectChildWithTagNameElement(ref role, "txChannel");
        }

        /// <summary>
        /// Reads default data from the direction that the gateway transmits on. Direction "1" is
        /// used when the gateway is ENO-active and "2" otherwise, which agrees with
        /// get_listOfFields when directionKNXtoENO is true.
        /// </summary>
        public byte[] get_defaultTXData(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
        {
            string directionNumber;
            if (knxEnoIsEnoActive)
                directionNumber = "1";
            else
                directionNumber = "2";
            XmlElement profiles = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions = get_directions(type_xml);
            XmlElement direction = get_direction(directions, directionNumber);
            return get_defaultData(dialog, rorg, direction, xDoc);
        }

        /// <summary>
        /// Selects the direction opposite to get_defaultTXData: "2" when the gateway is ENO-active
        /// and "1" otherwise. This is the receive side, equal to get_listOfFields with
        /// directionKNXtoENO false.
        /// </summary>
        public SettingLogicField[] get_RX_logicFields(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
        {
            string directionNumber;
            if (knxEnoIsEnoActive)
                directionNumber = "2";
            else
                directionNumber = "1";
            XmlElement profiles = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions = get_directions(type_xml);
            XmlElement direction = get_direction(directions, directionNumber);
            return get_listOfLogicFields(dialog, direction);
        }

        /// <summary>
        /// Same direction choice as get_RX_logicFields, but returns the logic fields through the
        /// _v2 reader.
        /// </summary>
        public SettingLogicField_v2[] get_RX_logicFields_v2(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
        {
            string directionNumber;
            if (knxEnoIsEnoActive)
                directionNumber = "2";
            else
                directionNumber = "1";
            XmlElement profiles = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions = get_directions(type_xml);
            XmlElement direction = get_direction(directions, directionNumber);
            return get_listOfLogicFields_v2(dialog, direction);
        }

        /// <summary>
        /// Maps the pair (gateway activeness, KNX→ENO flag) to a direction number. Active with
        /// KNX→ENO gives "1" and active with ENO→KNX gives "2". Passive with KNX→ENO gives "2" and
        /// passive with ENO→KNX gives "1".
        /// </summary>
        public SortedList<int, SettingEEPField_v2> get_listOfFields_v2(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, bool directionKNXtoENO, XmlDocument xDoc)
        {
            string directionNumber;
            if (knxEnoIsEnoActive)
                directionNumber = directionKNXtoENO ? "1" : "2";
            else
                directionNumber = directionKNXtoENO ? "2" : "1";
            XmlElement profiles = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions = get_directions(type_xml);
            XmlElement direction = get_direction(directions, directionNumber);
            return get_listOfFields_v2(dialog, direction);
        }

        /// <summary>
        /// Uses the same direction mapping as the _v2 overload, but produces SettingEEPField
        /// entries through the non-v2 reader.
        /// </summary>
        public SortedList<int, SettingEEPField> get_listOfFields(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, bool directionKNXtoENO, XmlDocument xDoc)
        {
            string directionNumber;
            if (knxEnoIsEnoActive)
                directionNumber = directionKNXtoENO ? "1" : "2";
            else
                directionNumber = directionKNXtoENO ? "2" : "1";
            XmlElement profiles = get_profiles(dialog, xDoc);
            XmlElement rorg_xml = get_rorg(dialog, profiles, rorg);
            XmlElement func_xml = get_func(dialog, rorg_xml, func);
            XmlElement type_xml = get_type(dialog, func_xml, type, variant);
            XmlElement directions = get_directions(type_xml);
            XmlElement direction = get_direction(directions, directionNumber);
            return get_listOfFields(dialog, direction);
        }

        /// <summary>
        /// Reads the field children of one direction element into SettingEEPField_v2 objects, keyed
        /// by each field's index.
        /// </summary>
        public SortedList<int, SettingEEPField_v2> get_listOfFields_v2(configuration dialog, XmlElement direction_xml)
        {
            SortedList<int, SettingEEPField_v2> fields = new SortedList<int, SettingEEPField_v2>();
            SortedList fields_xml = getDirectChildsWithTagName(direction_xml, "field");
            foreach (XmlElement field_xml in fields_xml.Values)
            {
                XmlElement current = field_xml;
                XmlElement number_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref current, "number");
                XmlElement name_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref current, "name");
                XmlElement offset_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref current, "offset");
                XmlElement size_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref current, "size");
                byte number;
                byte offset;
                byte size;
                // byte.TryParse leaves 0 in the output variable when the text is not a whole
                // number from 0 to 255. For example, "300" or "0x10" gives 0 rather than an error.
                byte.TryParse(number_xml.InnerText, out number);
                byte.TryParse(offset_xml.InnerText, out offset);
                byte.TryParse(size_xml.InnerText, out size);
                MultiLanguageText name = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref current, "name");
                SettingEEPField_v2 field = new SettingEEPField_v2(number, offset, size, name);
                // Fields are keyed by field.index, so they come back sorted by that index. Two
                // fields with the same index make SortedList.Add throw an ArgumentException.
                fields.Add((int)field.index, field);
            }
            return fields;
        }
    }
}
