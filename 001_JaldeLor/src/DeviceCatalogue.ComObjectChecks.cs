/*
 * Validates the XML description of a device (sub-sub-groups and their members, user controls with
 * their targets and properties, and channels of com objects with their dpt and conversion),
 * stopping at the first problem. Each check method reads required children through the shared
 * single-child helpers, tests their count, format and range, and calls into a nested check for
 * sub-elements. On failure the innermost check writes its message through dialog.write_stdout_line
 * and returns false, and every caller adds its own "element is wrong" line, so the output reads
 * from the innermost fault outward. Only check_comObjectSubSubGroup and check_member build model
 * objects, appending them to caller-supplied SortedLists keyed by the list's current count; the
 * other checks only validate. The last rx and tx com object numbers are passed down the chain so
 * member and target numbers can be bounded.
 */
using JaldeLor.Model;
using System;
using System.Xml;
using System.Collections.Generic;
using EIBA.Interop.EtecHawk;
using EIBA.Interop.EtecDOM;
using System.Collections;
namespace JaldeLor
{
    public partial class DeviceCatalogue
    {
        /// <summary>
        /// Checks one sub-sub-group element in a fixed order (name, number, members, then the three
        /// disablement lists), builds a DeviceSubSubGroup from it and appends it to
        /// listOfSubSubGroups, returning false at the first invalid child.
        /// </summary>
        public bool check_comObjectSubSubGroup(configuration dialog, string in_path, XmlElement subSubGroup_xml, int lastRxCoNum, int lastTxCoNum, SortedList<int, DeviceSubSubGroup> listOfSubSubGroups)
        {
            string path = in_path;
            string tagName = "name";
            // The name is read first so that every later message can identify the group by it; a
            // null result is reported as the element not appearing exactly once.
            string _name = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGroup_xml, tagName);
            if (_name == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }

            // From here on, messages locate the group by its name, so an in_path of "X" and a name
            // of "Heating" give "X[Heating]".
            path = in_path + "[" + _name + "]";
            tagName = "number";
            string _number_str = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGroup_xml, tagName);
            if (_number_str == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            int _number;
            // Zero and larger are accepted; text such as "-1" or "abc" is rejected with the same
            // message.
            if (!int.TryParse(_number_str, out _number) || (_number < 0))
            {
                dialog.write_stdout_line("Value of \"" + tagName + "\" is invalid in \"" + path + "\"! (must be positive)");
                return false;
            }
            // Group numbers must be unique across every group already added to the list, checked
            // by a linear scan of its values.
            foreach (DeviceSubSubGroup temp in listOfSubSubGroups.Values)
            {
                if (_number == temp.Number)
                {
                    dialog.write_stdout_line("SubSubGroup number '" + _number + "' in \"" + path + "\" already exists!");
                    return false;
                }
            }
            DeviceSubSubGroup subSubGroup = new DeviceSubSubGroup(_name, _number);
            // Keying by Count makes the SortedList keep insertion order (keys 0, 1, 2, …). The
            // group is added before its members and disablements are checked, so a later false
            // return leaves this partly filled entry in the list.
            listOfSubSubGroups.Add(listOfSubSubGroups.Count, subSubGroup);

            // Messages for members and disablements locate the group by its number instead of its
            // name.
            path = in_path + "[" + _number + "]";
            tagName = "member";
            SortedList temp_members = getDirectChildsWithTagName(subSubGroup_xml, tagName);
            // At least one member is required, whereas each of the disablement lists below may be
            // empty.
            if (temp_members.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            foreach (XmlElement _member in temp_members.Values)
            {
                // check_member appends straight into subSubGroup.Members, so a duplicate member
                // within this group is caught there.
                if (!check_member(dialog, path + "\\" + tagName, _member, lastRxCoNum, lastTxCoNum, subSubGroup.Members))
                {
                    // Written after check_member's own message, so the specific cause is printed
                    // first and this line names the enclosing element.
                    dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                    return false;
                }
            }

            // Each causesGroupDisablement value must parse as an integer of 0 or more and is
            // appended in document order; this method does not check that the number refers to an
            // existing group.
            tagName = "causesGroupDisablement";
            SortedList temp_group_disablements = getDirectChildsWithTagName(subSubGroup_xml, tagName);
            foreach(XmlElement _group_disablement in temp_group_disablements.Values)
            {
                int _group_disablement_num;
                if (!int.TryParse(_group_disablement.InnerText, out _group_disablement_num) || (_group_disablement_num < 0))
                {
                    dialog.write_stdout_line("Value of \"" + tagName + "\" is invalid in \"" + path + "\"! (must be positive)");
                    return false;
                }
                subSubGroup.GroupDisablements.Add(subSubGroup.GroupDisablements.Count, _group_disablement_num);
            }

            // Same rule as the group disablements: each value must be an integer of 0 or more and
            // is appended in document order.
            tagName = "causesSubGroupDisablement";
            SortedList temp_subgroup_disablements = getDirectChildsWithTagName(subSubGroup_xml, tagName);
            foreach (XmlElement _subgroup_disablement in temp_subgroup_disablements.Values)
            {
                int _subgroup_disablement_num;
                if (!int.TryParse(_subgroup_disablement.InnerText, out _subgroup_disablement_num) || (_subgroup_disablement_num < 0))
                {
                    dialog.write_stdout_line("Value of \"" + tagName + "\" is invalid in \"" + path + "\"! (must be positive)");
                    return false;
                }
                subSubGroup.SubGroupDisablements.Add(subSubGroup.SubGroupDisablements.Count, _subgroup_disablement_num);
            }

            // Same rule again for sub-sub-group disablements; an unparsable or negative value
            // fails the whole group.
            tagName = "causesSubSubGroupDisablement";
            SortedList temp_subsubgroup_disablements = getDirectChildsWithTagName(subSubGroup_xml, tagName);
            foreach (XmlElement _subsubgroup_disablement in temp_subsubgroup_disablements.Values)
            {
                int _subsubgroup_disablement_num;
                if (!int.TryParse(_subsubgroup_disablement.InnerText, out _subsubgroup_disablement_num) || (_subsubgroup_disablement_num < 0))
                {
                    dialog.write_stdout_line("Value of \"" + tagName + "\" is invalid in \"" + path + "\"! (must be positive)");
                    return false;
                }
                subSubGroup.SubSubGroupDisablements.Add(subSubGroup.SubSubGroupDisablements.Count, _subsubgroup_disablement_num);
            }
            return true;
        }

        /// <summary>
        /// Validates one member (channelType, then comObjectNumber), builds a DeviceMember from it
        /// and appends it to listOfMembers unless an equal member is already there.
        /// </summary>
        public bool check_member(configuration dialog, string in_path, XmlElement member_xml, int lastRxCoNum, int lastTxCoNum, SortedList<int, DeviceMember> listOfMembers)
        {
            string path = in_path;
            string tagName = "channelType";
            string _channelType = checkAndGet_onlyOneDirectChildWithTagName(ref member_xml, tagName);
            if (_channelType == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            // The comparison is exact and case-sensitive, so "RxChannel" or " rxChannel" are
            // rejected.
            if (!_channelType.Equals("txChannel") && !_channelType.Equals("rxChannel"))
            {
                dialog.write_stdout_line("\"" + tagName + "\" is neither \"txChannel\" nor \"rxChannel\"!");
                return false;
            }

            tagName = "comObjectNumber";
            string _comObjectNumber = checkAndGet_onlyOneDirectChildWithTagName(ref member_xml, tagName);
            if (_comObjectNumber == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(_comObjectNumber, 1, 1, 3))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            int number;
            int.TryParse(_comObjectNumber, out number);
            int upperLimit;
            // The upper bound depends on the channel: rx members are limited by lastRxCoNum and tx
            // members by lastTxCoNum.
            if (_channelType.Equals("rxChannel"))
                upperLimit = lastRxCoNum;
            else
                upperLimit = lastTxCoNum;
            // The range is inclusive at both ends: with lastRxCoNum = 10, an rxChannel member
            // numbered 10 passes and 11 fails.
            if ((number < 0) || (number > upperLimit))
            {
                dialog.write_stdout_line("Value of \"" + tagName + "\" is invalid in \"" + path + "\"! (must be from '0' to '" + upperLimit + "')");
                return false;
            }


            // channelType was already limited to the two strings above, so anything that is not
            // "txChannel" here is "rxChannel".
            DeviceMember.ChannelType channelType;
            if (_channelType.Equals("txChannel"))
                channelType = DeviceMember.ChannelType.txChannel;
            else
                channelType = DeviceMember.ChannelType.rxChannel;
            DeviceMember newMember = new DeviceMember(channelType, number);

            // Duplicates are found with DeviceMember.IsEqual over every member already in the
            // list, so the same channel and number given twice in one group fails.
            foreach (DeviceMember member in listOfMembers.Values)
            {
                if (member.IsEqual(newMember))
                {
                    dialog.write_stdout_line("This member appears more than once in \"" + path + "\"!");
                    return false;
                }
            }
            // Keyed by the current count, so members keep document order.
            listOfMembers.Add(listOfMembers.Count, newMember);
            return true;
        }

        /// <summary>
        /// Validates one user control in a fixed order: text, lowDataSizeInBits, userControlType,
        /// targets, properties. The order matters because the data size bounds each target's bit
        /// offset and the control type decides which property set is checked.
        /// </summary>
        public bool check_userControl(configuration dialog, string in_path, ref XmlElement userControl_xml, int lastRxCoNum, int lastTxCoNum)
        {
            // "[x]" stands in the message path until the control's text is known and replaces it.
            string path = in_path + "[x]";
            string tagName = "text";
            string _text = checkAndGet_onlyOneDirectChildWithTagName(ref userControl_xml, tagName);
            if (_text == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }

            path = in_path + "[" + _text + "]";
            tagName = "lowDataSizeInBits";
            string highDataSizeCheckTag = checkAndGet_onlyOneDirectChildWithTagName(ref userControl_xml, tagName);
            if (highDataSizeCheckTag == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(highDataSizeCheckTag, 1, 1, 3))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            int lowDataSize;
            // The low data size must be from 1 to 32 bits inclusive; "0" or "33" are rejected.
            if (!int.TryParse(highDataSizeCheckTag, out lowDataSize) || (lowDataSize < 1) || (lowDataSize > 32))
            {
                dialog.write_stdout_line("Value of \"" + tagName + "\" is invalid in \"" + path + "\"! (must be from '1' to '32')");
                return false;
            }

            tagName = "userControlType";
            // The element itself is kept, not just its text, because it is passed on to
            // check_properties, which reads its InnerText to choose a branch.
            XmlElement checkTag = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userControl_xml, tagName);
            if (checkTag == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!checkTag.InnerText.Equals("dropDown") && !checkTag.InnerText.Equals("textBox"))
            {
                dialog.write_stdout_line("\"" + tagName + "\" is neither \"dropDown\" nor \"textBox\"!");
                return false;
            }

            tagName = "targets";
            XmlElement checkTag2 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userControl_xml, tagName);
            if (checkTag2 == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            // The data size goes to check_targets so that each target can check that its bit
            // offset plus this size still fits in 32 bits.
            if (!check_targets(dialog, path + "\\" + tagName, ref checkTag2, lastRxCoNum, lastTxCoNum, lowDataSize))
            {
                dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                return false;
            }

            tagName = "properties";
            XmlElement checkTag3 = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userControl_xml, tagName);
            if (checkTag3 == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            // The userControlType element validated above is passed along so the properties are
            // checked against the matching control type.
            if (!check_properties(dialog, path + "\\" + tagName, ref checkTag3, checkTag))
            {
                dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dispatches on the control type's text to the dropDown or textBox property check. Any
        /// other type text returns false without writing a message, although check_userControl has
        /// already limited it to these two values.
        /// </summary>
        private bool check_properties(configuration dialog, string in_path, ref XmlElement properties_xml, XmlElement userControlType_xml)
        {
            string path = in_path;
            switch (userControlType_xml.InnerText)
            {
                case "dropDown":
                    if (!check_dropDown_properties(dialog, path, properties_xml))
                    {
                        dialog.write_stdout_line("\"properties (dropDown)\" element is wrong!");
                        return false;
                    }
                    break;
                case "textBox":
                    if (!check_textBox_properties(dialog, path, properties_xml))
                    {
                        dialog.write_stdout_line("\"properties (dropDown)\" element is wrong!");
                        return false;
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Validates textBox properties: a lowHighLevelConversion block with numbers a, b and c and
        /// a signedness flag, followed by two integer limits that are direct children of
        /// properties. Parsed values are not kept; the method only reports whether the element is
        /// valid.
        /// </summary>
        public bool check_textBox_properties(configuration dialog, string in_path, XmlElement properties_xml)
        {
            string path = in_path;

            string tagName = "lowHighLevelConversion";
            XmlElement lowHighLevelConversion_check = checkAndGet_onlyOneDirectChildWithTagNameElement(ref properties_xml, tagName);
            if (lowHighLevelConversion_check == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }

            // Messages for the children of the conversion block carry this extended path.
            path = path + "//" + tagName;
            tagName = "a";
            string files_a = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_check, tagName);
            if (files_a == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            double value_a;
            // double.TryParse uses the current culture's number format, so whether "1.5" or "1,5"
            // is accepted depends on the machine's culture settings.
            if (!double.TryParse(files_a, out value_a))
            {
                dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                return false;
            }

            tagName = "b";
            string files_b = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_check, tagName);
            if (files_b == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            double value_b;
            if (!double.TryParse(files_b, out value_b))
            {
                dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                return false;
            }

            tagName = "c";
            string files_c = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_check, tagName);
            if (files_c == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            double value_c;
            if (!double.TryParse(files_c, out value_c))
            {
                dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                return false;
            }

            tagName = "lowLevelDataIsSigned";
            string files_signed = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_check, tagName);
            if (files_signed == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            // Only the exact strings "0" and "1" are accepted, so "true" or " 1" fail.
            if (!files_signed.Equals("0") && !files_signed.Equals("1"))
            {
                dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                return false;
            }

            // The path is reset because the two limits are children of properties itself, not of
            // lowHighLevelConversion.
            path = in_path;
            tagName = "maxLowVal_inclusive";
            string min_check = checkAndGet_onlyOneDirectChildWithTagName(ref properties_xml, tagName);
            if (min_check == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            int maxLowVal;
            // Both limits must parse as integers; this method does not check how the two values
            // relate to each other.
            if (!int.TryParse(min_check, out maxLowVal))
            {
                dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                return false;
            }

            tagName = "minLowVal_inclusive";
            string max_check = checkAndGet_onlyOneDirectChildWithTagName(ref properties_xml, tagName);
            if (max_check == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            int minLowVal;
            if (!int.TryParse(max_check, out minLowVal))
            {
                dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates dropDown properties: exactly one list element holding at least one item, and
        /// each item needs a non-empty text and an integer value.
        /// </summary>
        public bool check_dropDown_properties(configuration dialog, string in_path, XmlElement properties_xml)
        {
            string path = in_path;
            string tagName = "list";
            XmlElement list_check = checkAndGet_onlyOneDirectChildWithTagNameElement(ref properties_xml, tagName);
            if (list_check == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }

            tagName = "item";
            path = path + "//list";
            // An empty list fails here, before any item is looked at.
            SortedList item_checks = getDirectChildsWithTagName(list_check, tagName);
            if (item_checks.Count == 0)
            {
                dialog.write_stdout_line("No \"" + tagName + "\" element is implementented in " + path + "!");
                return false;
            }
            foreach(XmlElement item_check in item_checks.Values)
            {
                path = in_path + "//list//item[" + item_check + "]";
                // The foreach variable cannot be passed by ref, so each item is copied into a
                // local that the ref-taking helper can use.
                XmlElement check = item_check;
                tagName = "text";
                string text = checkAndGet_onlyOneDirectChildWithTagName(ref check, tagName);
                if (text == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                    return false;
                }
                // A text element that is present but empty is rejected as well as a missing one.
                if (text.Length == 0)
                {
                    dialog.write_stdout_line("\"" + tagName + "\" element is empty in \"" + path + "\"!");
                    return false;
                }
                tagName = "value";
                string value_str = checkAndGet_onlyOneDirectChildWithTagName(ref check, tagName);
                if (value_str == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                    return false;
                }
                int value;
                // Each value must parse as an integer; repeated texts or values across items are
                // not checked here.
                if (!int.TryParse(value_str, out value))
                {
                    dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires at least one target child and checks each one with check_target, stopping at
        /// the first that fails.
        /// </summary>
        public bool check_targets(configuration dialog, string in_path, ref XmlElement targets_xml, int lastRxCoNum, int lastTxCoNum, int lowDataSizeInBits)
        {
            string path = in_path;
            string tagName = "target";
            SortedList _targets = getDirectChildsWithTagName(targets_xml, tagName);
            if (_targets.Count == 0)
            {
                dialog.write_stdout_line("No \"" + tagName + "\" element is implementented in " + path + "!");
                return false;
            }
            foreach (XmlElement _target in _targets.Values)
            {
                if (!check_target(dialog, path + "\\" + tagName, _target, lastRxCoNum, lastTxCoNum, lowDataSizeInBits))
                {
                    dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates one target: its channel type, a com object number bounded by the rx or tx
        /// limit for that channel, and a bit offset that keeps the control's data within 32 bits.
        /// </summary>
        public bool check_target(configuration dialog, string in_path, XmlElement target_xml, int lastRxCoNum, int lastTxCoNum, int lowDataSizeInBits)
        {
            string path = in_path;
            string tagName = "channelType";
            string _channelType = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, tagName);
            if (_channelType == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!_channelType.Equals("txChannel") && !_channelType.Equals("rxChannel"))
            {
                dialog.write_stdout_line("\"" + tagName + "\" is neither \"txChannel\" nor \"rxChannel\"!");
                return false;
            }

            tagName = "comObjectNumber";
            string _comObjectNumber = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, tagName);
            if (_comObjectNumber == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(_comObjectNumber, 1, 1, 3))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            int number;
            int.TryParse(_comObjectNumber, out number);
            int upperLimit;
            // As in check_member, rx targets are bounded by lastRxCoNum and every other target by
            // lastTxCoNum, inclusive.
            if (_channelType.Equals("rxChannel"))
                upperLimit = lastRxCoNum;
            else
                upperLimit = lastTxCoNum;
            if ((number < 0) || (number > upperLimit))
            {
                dialog.write_stdout_line("Value of \"" + tagName + "\" is invalid in \"" + path + "\"! (must be from '0' to '" + upperLimit + "')");
                return false;
            }

            tagName = "bitOffset";
            string _bitOffset = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, tagName);
            if (_bitOffset == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(_bitOffset, 1, 1, 3))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            int offset;
            int.TryParse(_bitOffset, out offset);
            // With lowDataSizeInBits = 8, an offset of 24 gives 32 and passes, while an offset of
            // 25 gives 33 and fails.
            if ((offset + lowDataSizeInBits) > 32)
            {
                dialog.write_stdout_line("\"" + tagName + "\" makes overflow target data in \"" + path + "\"! (offset + size must be from '1' to '32')");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires at least one comObject child in the channel and hands the whole list to
        /// check_comObjects; xDoc is passed through for the conversion checks.
        /// </summary>
        public bool check_channel(configuration dialog, string path, ref XmlElement channel_xml, XmlDocument xDoc)
        {
            string tagName = "comObject";
            SortedList listOfComObjects_xml = getDirectChildsWithTagName(channel_xml, tagName);
            if (listOfComObjects_xml.Count == 0)
            {
                dialog.write_stdout_line("No \"" + tagName + "\" element is implementented in " + path + "!");
                return false;
            }
            if (!check_comObjects(dialog, path, listOfComObjects_xml, xDoc))
            {
                dialog.write_stdout_line("List of \"" + tagName + "\" elements is wrong!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates every comObject in the channel and then requires their numbers to be exactly 0
        /// to n-1 for n objects, each used once. Each object's number is checked before its other
        /// children, and it is recorded only after all of its checks pass.
        /// </summary>
        public bool check_comObjects(configuration dialog, string in_path, SortedList listOfComObjects_xml, XmlDocument xDoc)
        {
            string comObject_path;
            string tagName;
            string checkTag_number = null;
            string checkTag_activeByDefault = null;
            XmlElement checkTag_dpt = null;
            string checkTag_name = null;
            string checkTag_description = null;
            XmlElement checkTag_conversion = null;
            int counter = 0;
            // Holds the numbers of the com objects accepted so far, keyed by a running counter; it
            // is used both to detect duplicates and for the final completeness check.
            SortedList comObjects_number = new SortedList();
            foreach (XmlElement comObject_xml in listOfComObjects_xml.Values)
            {
                // A local copy is needed because the foreach variable cannot be passed by ref to
                // the helpers.
                XmlElement temp = comObject_xml;

                // "[x]" marks the object in messages until its number has been read.
                comObject_path = in_path + "\\comObject[x]";
                checkTag_number = checkAndGet_onlyOneDirectChildWithTagName(ref temp, "number");
                if (checkTag_number == null)
                {
                    dialog.write_stdout_line("There is not only one \"number\" element in \"" + comObject_path + "\"!");
                    return false;
                }
                tagName = "number";
                if (!check_format(checkTag_number, 1, 1, 2))
                {
                    dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + comObject_path + "\"!");
                    return false;
                }
                comObject_path = in_path;
                // The current number is compared only with numbers already accepted, because it is
                // added to the list only at the end of the iteration.
                foreach (int item in comObjects_number.Values)
                {
                    if (item == System.Convert.ToInt16(checkTag_number))
                    {
                        dialog.write_stdout_line("There are 2 comObjects with same \"number\" in \"" + comObject_path + "\"!");
                        return false;
                    }
                }
                comObject_path = in_path + "comObject[" + checkTag_number + "]";
                
                checkTag_activeByDefault = checkAndGet_onlyOneDirectChildWithTagName(ref temp, "activeByDefault");
                checkTag_dpt = checkAndGet_onlyOneDirectChildWithTagNameElement(ref temp, "dpt");
                checkTag_name = checkAndGet_onlyOneDirectChildWithTagName(ref temp, "name");
                checkTag_description = checkAndGet_onlyOneDirectChildWithTagName(ref temp, "description");
                checkTag_conversion = checkAndGet_onlyOneDirectChildWithTagNameElement(ref temp, "conversion");
                // All five children are fetched first and then tested together, so any one of them
                // being absent or repeated produces the same combined message.
                if ((checkTag_activeByDefault == null) || (checkTag_dpt == null) || (checkTag_name == null)
                    || (checkTag_description == null) || (checkTag_conversion == null))
                {
                    dialog.write_stdout_line("There is not only one \"activeByDefault\", \"dpt\", \"name\", \"description\" or \"conversion\" element in \"" + comObject_path + "\"!");
                    return false;
                }

                tagName = "activeByDefault";
                if (!check_format(checkTag_activeByDefault, 1, 1, 1))
                {
                    dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + comObject_path + "\"!");
                    return false;
                }
                // Only the exact strings "0" and "1" are accepted.
                if (!checkTag_activeByDefault.Equals("0") && !checkTag_activeByDefault.Equals("1"))
                {
                    dialog.write_stdout_line("\"" + tagName + "\" element is neither '0' nor '1' in \"" + comObject_path + "\"!");
                    return false;
                }

                tagName = "dpt";
                if (!check_dpt(dialog, comObject_path + "\\" + tagName, checkTag_dpt))
                {
                    dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                    return false;
                }

                tagName = "conversion";
                // The document is passed through so check_conversion can use it alongside the
                // conversion element.
                if (!check_conversion(dialog, comObject_path + "\\" + tagName, checkTag_conversion, xDoc))
                {
                    dialog.write_stdout_line("\"" + tagName + "\" element is wrong!");
                    return false;
                }

                // Recording the number only here means an object that fails any check never
                // reaches the duplicate list, and the method has already returned false anyway.
                comObjects_number.Add(counter++, (int)System.Convert.ToInt16(checkTag_number));
            }
            // Since duplicates were rejected earlier, n distinct numbers that include every value
            // from 0 to n-1 must be exactly that range. For example, numbers 0, 2, 1 pass, while
            // 0, 2 fail because 1 is not found.
            for (int i = 0; i < comObjects_number.Count; i++)
            {
                bool isIncl = false;
                if(comObjects_number.ContainsValue(i))
                {
                    isIncl = true;
                }
                if (!isIncl)
                {
                    dialog.write_stdout_line("\"comObject\" with number " + i + " was not found!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates a dpt element by requiring exactly one mainNumber, subNumber and sizeInBits
        /// child, each passing check_format with its own last argument (3, 4 and 2). The values are
        /// not parsed or stored.
        /// </summary>
        public bool check_dpt(configuration dialog, string in_path, XmlElement dpt_xml)
        {
            string path = in_path;
            string tagName = "mainNumber";
            string checkTag = checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, tagName);
            if (checkTag == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(checkTag, 1, 1, 3))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            tagName = "subNumber";
            string checkTag2 = checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, tagName);
            if (checkTag2 == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(checkTag2, 1, 1, 4))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }

            tagName = "sizeInBits";
            string checkTag3 = checkAndGet_onlyOneDirectChildWithTagName(ref dpt_xml, tagName);
            if (checkTag3 == null)
            {
                dialog.write_stdout_line("There is not only one \"" + tagName + "\" element in \"" + path + "\"!");
                return false;
            }
            if (!check_format(checkTag3, 1, 1, 2))
            {
                dialog.write_stdout_line("Format of \"" + tagName + "\" is invalid in \"" + path + "\"!");
                return false;
            }
            // Reached only when all three children were found and passed their format checks.
            return true;
        }
    }
}
