/*
 * Validates pieces of an XML device description and, for sub-sub-groups, turns them into
 * DeviceSubSubGroup and DeviceMember objects. Each check method reads required direct children,
 * parses and range-checks them, and at the first problem writes one line through
 * dialog.write_stdout_line and returns false. Callers then add their own line, so a failure prints
 * a chain from the innermost element outwards. Three call chains run here: sub-sub-group to
 * member; user control to targets/target and properties; channel to comObjects, dpt and
 * conversion. The path string grows at each level only to locate errors, and
 * lastRxCoNum/lastTxCoNum travel down as inclusive upper bounds for comObject numbers.
 */
namespace JaldeLor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;
    using System.Windows.Forms;
    using JaldeLor.Model;

    /// <summary>
    /// Initialize and fill the devicesCatalogue with IBOX 
    /// </summary>
    public partial class DeviceCatalogue
    {
        /// <summary>
        /// Validates one sub-sub-group element and appends a new DeviceSubSubGroup to
        /// listOfSubSubGroups. A name, a number and at least one member are required, and the three
        /// kinds of disablement children are optional. Returns true only when every part passed.
        /// The new entry is listed before its members are checked, so after a false result
        /// listOfSubSubGroups can already hold it.
        /// </summary>
        public bool check_comObjectSubSubGroup(configuration dialog, string in_path, XmlElement subSubGroup_xml, int lastRxCoNum, int lastTxCoNum, SortedList<int, DeviceSubSubGroup> listOfSubSubGroups)
        {
            // path only labels error messages. It starts as the caller's path and is refined once
            // the name and then the number are known.
            string path = in_path;

            string requiredChildListName = "name";
            // A null result is treated as the element being absent or repeated, as the message
            // says.
            string name = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGroup_xml, requiredChildListName);
            if (name == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }

            // From here errors carry the name; for example, in_path "X" with name "Lights" gives
            // "X[Lights]".
            path = in_path + "[" + name + "]";
            requiredChildListName = "number";
            string number_s = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGroup_xml, requiredChildListName);
            if (number_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }

            int number;
            // Zero and up are accepted. Non-numeric text or a negative value such as "-1" fails
            // before the duplicate scan runs.
            if (int.TryParse(number_s, out number) == false || number < 0)
            {
                dialog.write_stdout_line("Value of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"! (must be positive)");
                return false;
            }
            // Linear scan, so numbers must be unique among the sub-sub-groups already collected in
            // this list. Sibling order decides which of two equal numbers gets reported.
            foreach (DeviceSubSubGroup tempSubSubGroup in listOfSubSubGroups.Values)
            {
                if (number == tempSubSubGroup.Number)
                {
                    dialog.write_stdout_line("SubSubGroup number '" + number + "' in \"" + path + "\" already exists!");
                    return false;
                }
            }

            // add subSubGroup
            DeviceSubSubGroup subSubGroup = new DeviceSubSubGroup(name, number);
            // Keys are the running count, so entries get keys 0, 1, 2 in insertion order and
            // iteration returns them in the order they were read. Members and disablements below
            // are written into this same object after it is listed.
            listOfSubSubGroups.Add(listOfSubSubGroups.Count, subSubGroup);

            // Later messages use the number instead of the name, e.g. "X[3]".
            path = in_path + "[" + number + "]";
            requiredChildListName = "member";
            // Members are mandatory: an empty result fails the whole sub-sub-group.
            SortedList listOfMembers_xml = getDirectChildsWithTagName(subSubGroup_xml, requiredChildListName);
            if (listOfMembers_xml.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }

            // check_member appends each member to subSubGroup.Members and rejects repeats within
            // this sub-sub-group. The first failing member stops the loop.
            foreach (XmlElement member_xml in listOfMembers_xml.Values)
            {
                if (check_member(dialog, path + "\\" + requiredChildListName, member_xml, lastRxCoNum, lastTxCoNum, subSubGroup.Members) == false)
                {
                    dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                    return false;
                }
            }

            // causesGroupDisablements (optional)
            requiredChildListName = "causesGroupDisablement";
            // Optional: no matching children leaves GroupDisablements empty and is not an error.
            // Each value present must parse as a non-negative int.
            SortedList listOfCausesGroupDisablements = getDirectChildsWithTagName(subSubGroup_xml, requiredChildListName);
            foreach (XmlElement causesGroupDisablement_xml in listOfCausesGroupDisablements.Values)
            {
                int groupNum;
                if (int.TryParse(causesGroupDisablement_xml.InnerText, out groupNum) == false || groupNum < 0)
                {
                    dialog.write_stdout_line("Value of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"! (must be positive)");
                    return false;
                }
                // The running-count key keeps the group numbers in document order.
                subSubGroup.GroupDisablements.Add(subSubGroup.GroupDisablements.Count, groupNum);
            }
            // causesSubGroupDisablements (optional)
            requiredChildListName = "causesSubGroupDisablement";
            // Same rule as the group disablements, writing into SubGroupDisablements.
            SortedList listOfCausesSubGroupDisablements = getDirectChildsWithTagName(subSubGroup_xml, requiredChildListName);
            foreach (XmlElement causesSubGroupDisablement_xml in listOfCausesSubGroupDisablements.Values)
            {
                int subGroupNum;
                if (int.TryParse(causesSubGroupDisablement_xml.InnerText, out subGroupNum) == false || subGroupNum < 0)
                {
                    dialog.write_stdout_line("Value of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"! (must be positive)");
                    return false;
                }
                subSubGroup.SubGroupDisablements.Add(subSubGroup.SubGroupDisablements.Count, subGroupNum);
            }
            // causesSubSubGroupDisablements (optional)
            requiredChildListName = "causesSubSubGroupDisablement";
            // Same rule again, writing into SubSubGroupDisablements.
            SortedList listOfCausesSubSubGroupDisablements = getDirectChildsWithTagName(subSubGroup_xml, requiredChildListName);
            foreach (XmlElement causesSubSubGroupDisablement_xml in listOfCausesSubSubGroupDisablements.Values)
            {
                int subSubGroupNum;
                if (int.TryParse(causesSubSubGroupDisablement_xml.InnerText, out subSubGroupNum) == false || subSubGroupNum < 0)
                {
                    dialog.write_stdout_line("Value of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"! (must be positive)");
                    return false;
                }
                subSubGroup.SubSubGroupDisablements.Add(subSubGroup.SubSubGroupDisablements.Count, subSubGroupNum);
            }

            return true;
        }

        /// <summary>
        /// Validates one member element and appends it to listOfMembers. It needs exactly one
        /// channelType, either "txChannel" or "rxChannel" (exact, case-sensitive Equals), and one
        /// comObjectNumber within range for that channel. Nothing is added when a check fails.
        /// </summary>
        public bool check_member(configuration dialog, string in_path, XmlElement member_xml, int lastRxCoNum, int lastTxCoNum, SortedList<int, DeviceMember> listOfMembers)
        {
            string path = in_path;

            string requiredChildListName = "channelType";
            string channelType_s = checkAndGet_onlyOneDirectChildWithTagName(ref member_xml, requiredChildListName);
            if (channelType_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (channelType_s.Equals("txChannel") == false && channelType_s.Equals("rxChannel") == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" is neither \"txChannel\" nor \"rxChannel\"!");
                return false;
            }
            requiredChildListName = "comObjectNumber";
            string comObjectNumber_s = checkAndGet_onlyOneDirectChildWithTagName(ref member_xml, requiredChildListName);
            if (comObjectNumber_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_format(comObjectNumber_s, 1, 1, 3) == false)
            {
                dialog.write_stdout_line("Format of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            int comObjectNumber;
            int.TryParse(comObjectNumber_s, out comObjectNumber);
            int comObjectNumber_max;
            // The upper bound depends on the channel: rx members are limited by lastRxCoNum and tx
            // members by lastTxCoNum, both inclusive.
            if (channelType_s.Equals("rxChannel"))
                comObjectNumber_max = lastRxCoNum;
            else
                comObjectNumber_max = lastTxCoNum;
            // Example: with lastRxCoNum = 7, an rxChannel number 7 passes and 8 fails. The same 8
            // can still pass as txChannel when lastTxCoNum is 8 or more.
            if (comObjectNumber < 0 || comObjectNumber > comObjectNumber_max)
            {
                dialog.write_stdout_line("Value of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"! (must be from '0' to '" + comObjectNumber_max + "')");
                return false;
            }
            DeviceMember.ChannelType channelType;
            // channelType_s is already known to be one of the two accepted strings, so the else
            // branch means rxChannel.
            if (channelType_s.Equals("txChannel"))
                channelType = DeviceMember.ChannelType.txChannel;
            else
                channelType = DeviceMember.ChannelType.rxChannel;

            // add member
            DeviceMember member = new DeviceMember(channelType, comObjectNumber);
            // Repeat detection relies on DeviceMember.IsEqual against every member already in this
            // sub-sub-group. The new member is added only when no match is found.
            foreach (DeviceMember tempMember in listOfMembers.Values)
            {
                if (tempMember.IsEqual(member))
                {
                    dialog.write_stdout_line("This member appears more than once in \"" + path + "\"!");
                    return false;
                }
            }
            // The running-count key, as for sub-sub-groups, keeps members in document order.
            listOfMembers.Add(listOfMembers.Count, member);

            return true;
        }

        /// <summary>
        /// Validates one user-control element in this order: text, lowDataSizeInBits (1 to 32),
        /// userControlType ("dropDown" or "textBox"), targets, then properties. It stops at the
        /// first failure. No model object is built; only the result is returned.
        /// </summary>
        public bool check_userControl(configuration dialog, string in_path, ref XmlElement userControl_xml, int lastRxCoNum, int lastTxCoNum)
        {
            // "[x]" marks the element in messages until its text is known.
            string path = in_path + "[x]";

            string requiredChildListName = "text";
            string text = checkAndGet_onlyOneDirectChildWithTagName(ref userControl_xml, requiredChildListName);
            if (text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }

            path = in_path + "[" + text + "]";

            requiredChildListName = "lowDataSizeInBits";
            string lowDataSizeInBits_s = checkAndGet_onlyOneDirectChildWithTagName(ref userControl_xml, requiredChildListName);
            if (lowDataSizeInBits_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_format(lowDataSizeInBits_s, 1, 1, 3) == false)
            {
                dialog.write_stdout_line("Format of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            int lowDataSizeInBits;
            // The size is passed to check_targets so each target can check offset plus size. For
            // example, 8 passes, while 0 and 33 fail here.
            if (int.TryParse(lowDataSizeInBits_s, out lowDataSizeInBits) == false || lowDataSizeInBits < 1 || lowDataSizeInBits > 32)
            {
                dialog.write_stdout_line("Value of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"! (must be from '1' to '32')");
                return false;
            }

            requiredChildListName = "userControlType";
            // The element itself is kept, not just its text, because check_properties switches on
            // its InnerText later.
            XmlElement userControlType_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userControl_xml, requiredChildListName);
            if (userControlType_xml == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            // Rejecting other types here means check_properties is only reached with one of its
            // two cases.
            if (userControlType_xml.InnerText.Equals("dropDown") == false && userControlType_xml.InnerText.Equals("textBox") == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" is neither \"dropDown\" nor \"textBox\"!");
                return false;
            }

            requiredChildListName = "targets";
            XmlElement targets_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userControl_xml, requiredChildListName);
            if (targets_xml == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            // Targets are checked before properties, so a bad target hides any property error.
            if (check_targets(dialog, path + "\\" + requiredChildListName, ref targets_xml, lastRxCoNum, lastTxCoNum, lowDataSizeInBits) == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                return false;
            }

            requiredChildListName = "properties";
            XmlElement properties_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userControl_xml, requiredChildListName);
            if (properties_xml == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_properties(dialog, path + "\\" + requiredChildListName, ref properties_xml, userControlType_xml) == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Dispatches to the property checker for the control type, reading the type again from
        /// userControlType_xml.InnerText.
        /// </summary>
        private bool check_properties(configuration dialog, string in_path, ref XmlElement properties_xml, XmlElement userControlType_xml)
        {

            string path = in_path;

            switch (userControlType_xml.InnerText)
            {
                case "dropDown":
                    if (check_dropDown_properties(dialog, path, properties_xml) == false)
                    {
                        dialog.write_stdout_line("\"properties (dropDown)\" element is wrong!");
                        return false;
                    }
                    return true;
                case "textBox":
                    if (check_textBox_properties(dialog, path, properties_xml))
                        return true;
                    else
                    {
                        dialog.write_stdout_line("\"properties (dropDown)\" element is wrong!");
                        return false;
                    }

            }

            // Reached only for a type other than the two cases, and then without any message.
            // check_userControl rejects such types before calling here.
            return false;
        }

        /// <summary>
        /// Validates a textBox properties element. It needs one lowHighLevelConversion child
        /// holding numeric a, b and c plus a lowLevelDataIsSigned flag, then integer
        /// maxLowVal_inclusive and minLowVal_inclusive directly under properties. The parsed values
        /// are only checked, not returned or stored.
        /// </summary>
        public bool check_textBox_properties(configuration dialog, string in_path, XmlElement properties_xml)
        {
            string path = in_path;

            string requiredChildListName = "lowHighLevelConversion";
            XmlElement lowHighLevelConversion_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref properties_xml, requiredChildListName);
            if (lowHighLevelConversion_xml == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }

            // Error labels for the conversion children get "//lowHighLevelConversion" appended.
            // path is reset to in_path before the min/max values, which sit directly under
            // properties.
            path = path + "//" + requiredChildListName;


            requiredChildListName = "a";

            string a_s = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, requiredChildListName);
            if (a_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }

            double a;
            // double.TryParse without a culture argument follows the current culture, so whether
            // "0.5" or "0,5" parses depends on the machine's settings. The same holds for b and c.
            if (double.TryParse(a_s, out a) == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                return false;
            }



            requiredChildListName = "b";

            string b_s = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, requiredChildListName);
            if (b_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }

            double b;
            if (double.TryParse(b_s, out b) == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                return false;
            }


            requiredChildListName = "c";

            string c_s = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, requiredChildListName);
            if (c_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }

            double c;
            if (double.TryParse(c_s, out c) == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                return false;
            }

            requiredChildListName = "lowLevelDataIsSigned";
            string lowLevelDataIsSigned_s = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, requiredChildListName);
            if (lowLevelDataIsSigned_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            // Only the exact strings "0" and "1" are accepted; "true" or "yes" fail.
            if (lowLevelDataIsSigned_s.Equals("0") == false && lowLevelDataIsSigned_s.Equals("1") == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                return false;
            }


            // The two remaining values are read from properties_xml itself, so the label goes back
            // to the properties path.
            path = in_path;


            requiredChildListName = "maxLowVal_inclusive";

            string maxLowVal_inclusive_s = checkAndGet_onlyOneDirectChildWithTagName(ref properties_xml, requiredChildListName);
            if (maxLowVal_inclusive_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            int maxLowVal_inclusive;
            // Any value int.TryParse accepts passes, negatives included.
            if (int.TryParse(maxLowVal_inclusive_s, out maxLowVal_inclusive) == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                return false;
            }

            requiredChildListName = "minLowVal_inclusive";

            string minLowVal_inclusive_s = checkAndGet_onlyOneDirectChildWithTagName(ref properties_xml, requiredChildListName);
            if (minLowVal_inclusive_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            int minLowVal_inclusive;
            if (int.TryParse(minLowVal_inclusive_s, out minLowVal_inclusive) == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Validates a dropDown properties element. It needs exactly one list child with at least
        /// one item, and each item needs a non-empty text and an int value. The loop stops at the
        /// first bad item.
        /// </summary>
        public bool check_dropDown_properties(configuration dialog, string in_path, XmlElement properties_xml)
        {
            string path = in_path;
            string requiredChildListName = "list";
            XmlElement list_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref properties_xml, requiredChildListName);
            if (list_xml == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }

            requiredChildListName = "item";

            path = path + "//list";
            // At least one item is required; an empty list fails.
            SortedList listOfComObjects_xml = getDirectChildsWithTagName(list_xml, requiredChildListName);
            if (listOfComObjects_xml.Count == 0)
            {
                dialog.write_stdout_line("No \"" + requiredChildListName + "\" element is implementented in " + path + "!");
                return false;
            }

            foreach (XmlElement item_xml in listOfComObjects_xml.Values)
            {
                path = in_path + "//list//item[" + item_xml + "]";

                // A local copy is needed because a foreach variable cannot be passed by ref to the
                // helper.
                XmlElement item = item_xml;
                requiredChildListName = "text";
                string text = checkAndGet_onlyOneDirectChildWithTagName(ref item, requiredChildListName);
                if (text == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                    return false;
                }
                // An empty item text is rejected explicitly, in addition to the one-element check
                // above.
                if (text.Length == 0)
                {
                    dialog.write_stdout_line("\"" + requiredChildListName + "\" element is empty in \"" + path + "\"!");
                    return false;
                }

                requiredChildListName = "value";
                string value_s = checkAndGet_onlyOneDirectChildWithTagName(ref item, requiredChildListName);
                if (value_s == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                    return false;
                }
                int value;
                // The value must parse as an int; the parsed number is not kept.
                if (int.TryParse(value_s, out value) == false)
                {
                    dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires at least one target child and checks each one with check_target. The channel
        /// bounds and data size are passed through unchanged, and the first bad target ends the
        /// loop.
        /// </summary>
        public bool check_targets(configuration dialog, string in_path, ref XmlElement targets_xml, int lastRxCoNum, int lastTxCoNum, int lowDataSizeInBits)
        {
            string path = in_path;

            string requiredChildListName = "target";
            SortedList listOfTargets_xml = getDirectChildsWithTagName(targets_xml, requiredChildListName);
            if (listOfTargets_xml.Count == 0)
            {
                dialog.write_stdout_line("No \"" + requiredChildListName + "\" element is implementented in " + path + "!");
                return false;
            }

            foreach (XmlElement target_xml in listOfTargets_xml.Values)
            {
                if (check_target(dialog, path + "\\" + requiredChildListName, target_xml, lastRxCoNum, lastTxCoNum, lowDataSizeInBits) == false)
                {
                    dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates one target. channelType and comObjectNumber follow the same rules as a member,
        /// and bitOffset must leave room for lowDataSizeInBits within 32 bits.
        /// </summary>
        public bool check_target(configuration dialog, string in_path, XmlElement target_xml, int lastRxCoNum, int lastTxCoNum, int lowDataSizeInBits)
        {
            string path = in_path;

            string requiredChildListName = "channelType";
            string channelType_s = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, requiredChildListName);
            if (channelType_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (channelType_s.Equals("txChannel") == false && channelType_s.Equals("rxChannel") == false)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" is neither \"txChannel\" nor \"rxChannel\"!");
                return false;
            }
            requiredChildListName = "comObjectNumber";
            string comObjectNumber_s = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, requiredChildListName);
            if (comObjectNumber_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_format(comObjectNumber_s, 1, 1, 3) == false)
            {
                dialog.write_stdout_line("Format of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            int comObjectNumber;
            int.TryParse(comObjectNumber_s, out comObjectNumber);
            int comObjectNumber_max;
            // Same inclusive per-channel bound as in check_member.
            if (channelType_s.Equals("rxChannel"))
                comObjectNumber_max = lastRxCoNum;
            else
                comObjectNumber_max = lastTxCoNum;
            if (comObjectNumber < 0 || comObjectNumber > comObjectNumber_max)
            {
                dialog.write_stdout_line("Value of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"! (must be from '0' to '" + comObjectNumber_max + "')");
                return false;
            }

            requiredChildListName = "bitOffset";
            string bitOffset_s = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, requiredChildListName);
            if (bitOffset_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_format(bitOffset_s, 1, 1, 3) == false)
            {
                dialog.write_stdout_line("Format of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            int bitOffset;
            int.TryParse(bitOffset_s, out bitOffset);
            // Offset plus size may not exceed 32. Example: size 8 with offset 24 gives 32 and
            // passes; offset 25 gives 33 and fails. A size of 32 leaves only offset 0.
            if (bitOffset + lowDataSizeInBits > 32)
            {
                dialog.write_stdout_line("\"" + requiredChildListName + "\" makes overflow target data in \"" + path + "\"! (offset + size must be from '1' to '32')");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Requires at least one comObject child under the channel and hands the whole list to
        /// check_comObjects. Because of the else-if, check_comObjects runs only when that list is
        /// non-empty.
        /// </summary>
        public bool check_channel(configuration dialog, string path, ref XmlElement channel_xml, XmlDocument xDoc)
        {
            string requiredChildListName = "comObject";
            SortedList listOfComObjects_xml = getDirectChildsWithTagName(channel_xml, requiredChildListName);
            if (listOfComObjects_xml.Count == 0)
            {
                dialog.write_stdout_line("No \"" + requiredChildListName + "\" element is implementented in " + path + "!");
                return false;
            }
            else if (check_comObjects(dialog, path, listOfComObjects_xml, xDoc) == false)
            {
                dialog.write_stdout_line("List of \"" + requiredChildListName + "\" elements is wrong!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates a channel's comObjects as a set. Each needs exactly one number,
        /// activeByDefault, dpt, name, description and conversion, and numbers may not repeat.
        /// Afterwards the numbers must cover 0 to count-1 without gaps. xDoc is forwarded to
        /// check_conversion, and the variables declared before the loop are reassigned on every
        /// pass.
        /// </summary>
        public bool check_comObjects(configuration dialog, string in_path, SortedList listOfComObjects_xml, XmlDocument xDoc)
        {
            string path;
            string requiredChildListName = null;

            string number_s = null;
            string activeByDefault_s = null;
            XmlElement dpt_xml = null;
            string name = null;
            string desc = null;
            XmlElement conversion_xml = null;

            int i_number = 0;
            // Holds the numbers of comObjects that have passed every check so far, keyed by a
            // running index. It serves both the repeat scan and the final gap check.
            SortedList usedComObjectNumbers = new SortedList();

            foreach (XmlElement comObject_xml in listOfComObjects_xml.Values)
            {
                // A local copy is needed because the foreach variable cannot be passed by ref.
                XmlElement comObject = comObject_xml;

                path = in_path + "\\comObject[x]";
                number_s = checkAndGet_onlyOneDirectChildWithTagName(ref comObject, "number");
                if (number_s == null)
                {
                    dialog.write_stdout_line("There is not only one \"number\" element in \"" + path + "\"!");
                    return false;
                }
                requiredChildListName = "number";
                if (check_format(number_s, 1, 1, 2) == false)
                {
                    dialog.write_stdout_line("Format of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"!");
                    return false;
                }

                path = in_path;
                // Compares the new number with every accepted one, so the cost grows with the
                // number of comObjects.
                foreach (int tempI in usedComObjectNumbers.Values)
                {
                    if (tempI == Convert.ToInt16(number_s))
                    {
                        dialog.write_stdout_line("There are 2 comObjects with same \"number\" in \"" + path + "\"!");
                        return false;
                    }
                }

                path = in_path + "comObject[" + number_s + "]";
                activeByDefault_s = checkAndGet_onlyOneDirectChildWithTagName(ref comObject, "activeByDefault");
                dpt_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject, "dpt");
                name = checkAndGet_onlyOneDirectChildWithTagName(ref comObject, "name");
                desc = checkAndGet_onlyOneDirectChildWithTagName(ref comObject, "description");
                conversion_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject, "conversion");
                // All five lookups run before any is tested, so the message lists all five names
                // and does not say which one failed.
                if (activeByDefault_s == null || dpt_xml == null || name == null || desc == null || conversion_xml == null)
                {
                    dialog.write_stdout_line("There is not only one \"activeByDefault\", \"dpt\", \"name\", \"description\" or \"conversion\" element in \"" + path + "\"!");
                    return false;
                }
                requiredChildListName = "activeByDefault";
                if (check_format(activeByDefault_s, 1, 1, 1) == false)
                {
                    dialog.write_stdout_line("Format of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"!");
                    return false;
                }
                // After the format check, only "0" or "1" remain valid.
                if (activeByDefault_s.Equals("0") == false && activeByDefault_s.Equals("1") == false)
                {
                    dialog.write_stdout_line("\"" + requiredChildListName + "\" element is neither '0' nor '1' in \"" + path + "\"!");
                    return false;
                }

                requiredChildListName = "dpt";
                if (check_dpt(dialog, path + "\\" + requiredChildListName, dpt_xml) == false)
                {
                    dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                    return false;
                }

                requiredChildListName = "conversion";
                if (check_conversion(dialog, path + "\\" + requiredChildListName, conversion_xml, xDoc) == false)
                {
                    dialog.write_stdout_line("\"" + requiredChildListName + "\" element is wrong!");
                    return false;
                }


                int tempNum = Convert.ToInt16(number_s);
                // A number is recorded only after its dpt and conversion have passed. i_number
                // supplies sequential keys.
                usedComObjectNumbers.Add(i_number++, tempNum);
            }

            // Repeats were already rejected, so n distinct numbers that all lie in 0 to n-1 make
            // up exactly that set. Example: 2, 0, 1 pass in any order; 0, 2 fails with "number 1
            // was not found".
            for (int i = 0; i < usedComObjectNumbers.Count; i++)
            {
                bool tempFound = false;
                // ContainsValue compares boxed values with Equals. tempNum is declared int, so the
                // stored boxes are int and match the int i; a boxed short would not equal it.
                if (usedComObjectNumbers.ContainsValue(i))
                    tempFound = true;

                if (tempFound)
                    continue;
                else
                {
                    dialog.write_stdout_line("\"comObject\" with number " + i + " was not found!");
                    return false;
                }


            }
            return true;
        }

        /// <summary>
        /// Checks that dpt has exactly one mainNumber, subNumber and sizeInBits, and that each
        /// passes check_format with its own last argument (3, 4 and 2). The values are not parsed
        /// or range-checked here.
        /// </summary>
        public bool check_dpt(configuration dialog, string in_path, XmlElement dpt_xml)
        {
            string path = in_path;
            string requiredChildListName = "mainNumber";
            string mainNumber_s = checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, requiredChildListName);
            if (mainNumber_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_format(mainNumber_s, 1, 1, 3) == false)
            {
                dialog.write_stdout_line("Format of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            requiredChildListName = "subNumber";
            string subNumber_s = checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, requiredChildListName);
            if (subNumber_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_format(subNumber_s, 1, 1, 4) == false)
            {
                dialog.write_stdout_line("Format of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            requiredChildListName = "sizeInBits";
            string sizeInBits_s = checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, requiredChildListName);
            if (sizeInBits_s == null)
            {
                dialog.write_stdout_line("There is not only one \"" + requiredChildListName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_format(sizeInBits_s, 1, 1, 2) == false)
            {
                dialog.write_stdout_line("Format of \"" + requiredChildListName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            return true;
        }
    } // END DeviceCatalogue
}
