/*
 * Validates catalogue XML for device profiles and roles, walking down from a directions or roles
 * element through fields, default data, channels, user controls and comObject groups. Each check
 * reads the direct children it needs and stops at the first problem: it writes one line through
 * the configuration dialog and returns false. Callers then add their own line and return false
 * too, so a failure prints a chain of messages from the innermost element outward. Bit widths come
 * from the profiles section of the same XmlDocument, looked up by the rorg number of the
 * directions being checked. The group checks fill shared SortedList collections of DeviceGroup,
 * DeviceSubGroup and DeviceSubSubGroup objects, which check_role reads once every group is
 * collected to cross-check disablement references.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Windows.Forms;

using Welrotro.Hawk.Utils.UidParser;
using JaldeLor.Model;
using GalraDor.EtecFwk.Utilities;
using GalraDor.EtecDOM.Utilities;
using System.Runtime.InteropServices;
using WELROTRO.IBoxDatapointTypeAdapter.Model;
using WELROTRO.Eib.Utils.Hawk.UserControl.EnumAlternatives;
using WELROTRO.Eib.Utils.Hawk.UserControl.DomainFields;
using WELROTRO.Eib.Utils.Etec.UserControl.SubDataTypes;
using WELROTRO.Eib.Utils.Etec.UserControl;

namespace JaldeLor
{
    /// <summary>
    /// IBOX_KNX catalogue access
    /// </summary>
    public partial class DeviceCatalogue
    {
// eno catalog files -START-

        public bool check_directions(configuration dialog, string in_path, ref XmlElement directions_xml, XmlDocument xDoc)
        {
            // path and name only build the text of diagnostic messages; path is reset to in_path
            // before each new branch so labels such as direction[1] do not pile up.
            string path, name;
            // The rorg element is found from directions_xml itself, and its single number child is
            // turned into a byte; that byte is the key get_dataSizeInBits later uses to find the
            // data width in the profiles section.
            XmlElement rorg_xml = DeviceCatalogue.get_currentRorg(directions_xml);
            string rorgOfProfile_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref rorg_xml, "number");
            byte rorg = DeviceCatalogue.convert_oneByteText_to_byte(rorgOfProfile_innerText);

            name = "direction";
            SortedList directionSL = DeviceCatalogue.getDirectChildsWithTagName(directions_xml, name);
            path = in_path;
            // Only one or two direction children are allowed; zero, or three and more, fail before
            // any direction is inspected.
            if( (directionSL.Count != 1) && (directionSL.Count != 2) )
            {
                dialog.write_stdout_line("There are neither 1 nor 2 \"" + name + "\" elements in \"" + path + "\"!");
                return false;
            }
            
            name = "number";
            path += "\\" + "direction[x]";
            XmlElement dir1_xml = null, dir2_xml = null;
            // Each direction must carry exactly one number child whose text is "1" or "2". The
            // first match fills dir1_xml or dir2_xml; a second "1", a second "2", or other text
            // such as "01" is rejected, because the comparison is exact string equality.
            foreach(XmlElement direction_xml in directionSL.Values)
            {
                // A foreach iteration variable cannot be passed by ref, so tmp holds a copy of the
                // reference for the helper.
                XmlElement tmp = direction_xml;
                string number_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref tmp, name);
                if( number_innerText == null )
                {
                    dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                    return false;
                }
                if( (number_innerText.Equals("1")) && (dir1_xml == null) )
                {
                     dir1_xml = direction_xml;
                }
                else if( (number_innerText.Equals("2")) && (dir2_xml == null) )
                {
                     dir2_xml = direction_xml;
                }
                else
                {
                    dialog.write_stdout_line("Either one \"" + name + "\" element is neither '1' nor '2', or this \"" + name + "\" is already used in \"" + path + "\"!");
                    return false;
                }
            }

            path = in_path;
            // Direction 1 is mandatory: a single direction numbered "2" passes the loop above but
            // fails here.
            if ( dir1_xml == null )
            {
                dialog.write_stdout_line("Direction with number '1' could not be found in \"" + path + "\"!");
                return false;
            }
                        
            name = "field";
            path += "\\" + "direction[1]";
            SortedList fieldsDir1_SL = DeviceCatalogue.getDirectChildsWithTagName(dir1_xml, name);
            if (fieldsDir1_SL.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }
            // The field list of direction 1 is checked against the bit width of this rorg, which
            // is read again from xDoc on each call.
            if( check_fields( dialog, path, fieldsDir1_SL, 1, get_dataSizeInBits(dialog, rorg, xDoc) ) == false )
            {
                dialog.write_stdout_line("List of \"" + name + "\" elements is wrong!");
                return false;
            }

            name = "defaultData";
            // Exactly one defaultData child must exist. Its byte count also depends on the rorg's
            // bit width.
            XmlElement dir1_defaultData_xml = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagNameElement(ref dir1_xml, name);
            if ( dir1_defaultData_xml == null )
            {
                dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }
            if (check_defaultData(dialog, path, dir1_defaultData_xml, get_dataSizeInBits(dialog, rorg, xDoc)) == false)
            {
                dialog.write_stdout_line("\"" + name + "\" element is wrong!");
                return false;
            }

            // Direction 2 is checked only when two direction elements were found. It goes through
            // the same steps as direction 1, and its fields get direction number 2.
            if (directionSL.Count == 2)
            {
                path = in_path;
                if ( dir2_xml == null )
                {
                    dialog.write_stdout_line("Direction with number '2' could not be found in \"" + path + "\"!");
                    return false;
                }
                        
                name = "field";
                path += "\\" + "direction[2]";
                SortedList fieldsDir2_SL = DeviceCatalogue.getDirectChildsWithTagName(dir2_xml, name);
                if (fieldsDir2_SL.Count == 0)
                {
                    dialog.write_stdout_line("There is no \"" + name + "\" element in \"" + path + "\"!");
                    return false;
                }
                if( check_fields( dialog, path, fieldsDir2_SL, 2, get_dataSizeInBits(dialog, rorg, xDoc) ) == false )
                {
                    dialog.write_stdout_line("\"" + name + "\" element is wrong!");
                    return false;
                }

                name = "defaultData";
                XmlElement dir2_defaultData_xml = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagNameElement(ref dir2_xml, name);
                if ( dir2_defaultData_xml == null )
                {
                    dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                    return false;
                }
                if (check_defaultData(dialog, path, dir2_defaultData_xml, get_dataSizeInBits(dialog, rorg, xDoc)) == false)
                {
                    dialog.write_stdout_line("\"" + name + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the profiles element, then the rorg entry matching the given byte, and converts
        /// its single dataSizeInBits child with Convert.ToInt16. Non-numeric text throws
        /// FormatException and values outside the short range throw OverflowException, instead of a
        /// false result being reported.
        /// </summary>
        public short get_dataSizeInBits(configuration dialog, byte rorg, XmlDocument xDoc)
        {
        	XmlElement profiles_xml = DeviceCatalogue.get_profiles(dialog, xDoc);
        	XmlElement rorg_xml = DeviceCatalogue.get_rorg(dialog, profiles_xml, rorg );

            string dataSizeInBits = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref rorg_xml, "dataSizeInBits");
            return Convert.ToInt16(dataSizeInBits);
        }
        
        public bool check_defaultData(configuration dialog, string in_path, XmlElement defaultData_xml, short dataSizeInBits)
        {
            string path = in_path;
            
            string name;
            // Default data is one byte when the width is 8 bits or fewer, and four bytes
            // otherwise. For example, a width of 8 gives only byte0, while a width of 9 or 32
            // gives byte0 to byte3.
            string[] defaultDataByte = new string[(dataSizeInBits > 8) ? 4 : 1];

            for (int i = 0; i < defaultDataByte.Length; i++)
            {
                // The default branch covers index 0 and maps it to byte0; indexes 1 to 3 map to
                // byte1 to byte3.
                switch (i)
                {
                    default:
                        name = "byte0";
                        break;
                    case 1:
                        name = "byte1";
                        break;
                    case 2:
                        name = "byte2";
                        break;
                    case 3:
                        name = "byte3";
                        break;
                }
                // All byte texts are gathered first; a null entry marks a byteN child that is
                // missing or not unique.
                defaultDataByte[i] = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref defaultData_xml, name);
            }

            // The second pass validates from byte0 upward and reports the first missing or badly
            // formatted byte by name.
            for (int i = 0; i < defaultDataByte.Length; i++)
            {
                switch (i)
                {
                    default:
                        name = "byte0";
                        break;
                    case 1:
                        name = "byte1";
                        break;
                    case 2:
                        name = "byte2";
                        break;
                    case 3:
                        name = "byte3";
                        break;
                }
                if (defaultDataByte[i] == null)
                {
                    dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                    return false;
                }
                // Each byte text must pass check_format with the arguments 2, 3, 3; only on this
                // failure is the byte name appended to the reported path.
                if (check_format(defaultDataByte[i], 2, 3, 3) == false)
                {
                    path = in_path + "\\" + name;
                    dialog.write_stdout_line("Format of \"" + name + "\" is invalid in \"" + path + "\"!");
                    return false;
                }
            }
            return true;

        }
        
        /// <summary>
        /// Validates every field of one direction, then checks that together the fields fill the
        /// data width exactly. Each field is parsed into a DeviceEEPField and compared only with
        /// fields already accepted. So duplicate numbers and overlaps are reported on the later
        /// field, in the order of listOfFields_xml.
        /// </summary>
        public bool check_fields(configuration dialog, string in_path, SortedList listOfFields_xml, short directionNumber, short dataSizeInBits)
        {
            string path;
            string name;

            string number_innerText = null;
            string name_innerText = null;
            string offset_innerText = null;
            string size_innerText = null;

            int j = 0;
            // Accepted fields are keyed by the running counter j, so the list keeps acceptance
            // order and is not sorted by field number.
            SortedList listOfFields = new SortedList();

            foreach (XmlElement field_xml in listOfFields_xml.Values)
            {
                XmlElement tmp = field_xml;

                // The label field[x] is used until the number text is known to be well formatted;
                // after that, the number appears in the path.
                path = in_path + "\\" + "field[x]";
                number_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref tmp, "number");
                name_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref tmp, "name");
                offset_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref tmp, "offset");
                size_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref tmp, "size");

                // All four children must be unique. A single message covers whichever of them is
                // missing or repeated.
                if (number_innerText == null || name_innerText == null || offset_innerText == null || size_innerText == null)
                {
                    dialog.write_stdout_line("There is not only one \"number\", \"name\", \"offset\" or \"size\" element in \"" + path + "\"!");
                    return false;
                }

                name = "number";
                // number, offset and size are each checked with check_format arguments 1, 1, 2
                // before a DeviceEEPField is built from the same XML.
                if (check_format(number_innerText, 1, 1, 2) == false)
                {
                    dialog.write_stdout_line("Format of \"" + name + "\" is invalid in \"" + path + "\"!");
                    return false;
                }

                path = in_path + "\\" + "field[" + number_innerText + "]";

                name = "offset";
                if (check_format(offset_innerText, 1, 1, 2) == false)
                {
                    dialog.write_stdout_line("Format of \"" + name + "\" is invalid in \"" + path + "\"!");
                    return false;
                }
                
                name = "size";
                if (check_format(size_innerText, 1, 1, 2) == false)
                {
                    dialog.write_stdout_line("Format of \"" + name + "\" is invalid in \"" + path + "\"!");
                    return false;
                }

                // The DeviceEEPField gets directionNumber and field_xml; its FieldNumber,
                // FieldOffset and FieldSize are the values compared below.
                DeviceEEPField virtualField = new DeviceEEPField(directionNumber, field_xml);

                foreach (DeviceEEPField eepField in listOfFields.Values)
                {
                    if (eepField.FieldNumber == virtualField.FieldNumber)
                    {
                        dialog.write_stdout_line("There are 2 fields with same \"number\" in \"" + path + "\"!");
                        return false;
                    }
                }

                path = in_path + "\\" + "field[" + virtualField.FieldNumber + "]";
                // Range rules in bits: the offset must be below the width, the size must be at
                // least 1, and offset plus size must not exceed the width. With width 8, offset 4
                // and size 4 end at 8 and pass, while offset 6 and size 4 reach 10 and fail.
                if (virtualField.FieldOffset >= dataSizeInBits)
                {
                    dialog.write_stdout_line("Field offset is higher than \"data size - 1\" in \"" + path + "\"!");
                    return false;
                }
                if (virtualField.FieldSize <= 0)
                {
                    dialog.write_stdout_line("Field \"size\" is '0' in \"" + path + "\"!");
                    return false;
                }
                if ((virtualField.FieldOffset + virtualField.FieldSize) > dataSizeInBits)
                {
                    dialog.write_stdout_line("Field \"offset + size\" is higher than data size in \"" + path + "\"!");
                    return false;
                }

                // Overlaps decides the conflict with each accepted field; the first conflict found
                // is reported with both field numbers.
                foreach (DeviceEEPField eepField in listOfFields.Values)
                {
                    short virtualFieldNumber = virtualField.FieldNumber;
                    short eepFieldNumber = eepField.FieldNumber;
                    if (virtualField.Overlaps(eepField) == true)
                    {
                        dialog.write_stdout_line("\"field[" + virtualFieldNumber + "]\" overlaps \"field[" + eepFieldNumber + "]\", in \"" + path + "\"!");
                        return false;
                    }
                }

                name = "isLogicField";
                // isLogicField is optional; when present, it must pass check_logicField. tmp still
                // refers to field_xml here.
                XmlElement isLogicField_xml = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmp, name);
                if (isLogicField_xml != null)
                {
                    if (check_logicField(dialog, path + "\\" + name, isLogicField_xml) == false)
                    {
                        dialog.write_stdout_line("\"" + name + "\" element is wrong!");
                        return false;
                    }
                }

                // A field is added only after all its checks pass, so a rejected field never takes
                // part in later comparisons.
                listOfFields.Add(j++, virtualField);
            }

            // The sizes must add up to the width. Since every field is in range and no two
            // overlap, this means the fields cover every bit. For example, width 8 with fields of
            // 3 and 4 bits sums to 7 and fails.
            int sizeSum = 0;
            foreach (DeviceEEPField eepField in listOfFields.Values)
            {
                sizeSum += eepField.FieldSize;
            }
            if (sizeSum != dataSizeInBits)
            {
                path = in_path;
                dialog.write_stdout_line("Fields in \"" + path + "\" do not ocupy all data space!");
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Requires exactly one weakVal_whenORed child and exactly one weakVal_whenANDed child;
        /// only their presence is checked, not their text.
        /// </summary>
        public bool check_logicField(configuration dialog, string in_path, XmlElement isLogicField_xml)
        {
            string path = in_path;
            string name = "weakVal_whenORed";

            // isLogicField_xml is a by-value parameter, so passing it by ref can only change this
            // method's own copy.
            string weakVal_whenORed_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref isLogicField_xml, name);
            if (weakVal_whenORed_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }

            name = "weakVal_whenANDed";

            string weakVal_whenANDed_innerText = checkAndGet_onlyOneDirectChildWithTagName(ref isLogicField_xml, name);
            if (weakVal_whenANDed_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up a field with the given number text in direction_xml through get_field; a null
        /// result is reported as a field not defined in profiles. path only labels the message.
        /// </summary>
        public bool check_eepFieldExistInThisDirection(configuration dialog, string in_path, string eepFieldNumber_innerText, ref XmlElement direction_xml)
        {
            string path = in_path;
            string name = "Field number '" + eepFieldNumber_innerText + "'";

            XmlElement field_xml = DeviceCatalogue.get_field(ref direction_xml, eepFieldNumber_innerText);
            if (field_xml == null)
            {
                dialog.write_stdout_line(name + " needed in \"" + path + "\" is not defined in 'profiles'!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The roles element must contain at least one of the two role children. Each role that is
        /// present is validated by check_role, the active one first, and the first failure stops
        /// the check.
        /// </summary>
        public bool check_roles(configuration dialog, string in_path, ref XmlElement roles_xml, XmlDocument xDoc)
        {
            string path = in_path;
            string isEnoActive_innerText = "KNXENOisEnoActive";
            string isEnoPassive_innerText = "KNXENOisEnoPassive";

            // A null result from the helper is read here as that role not being defined.
            XmlElement activeEnoRole_xml = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagNameElement(ref roles_xml, isEnoActive_innerText);
            XmlElement passiveEnoRole_xml = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagNameElement(ref roles_xml, isEnoPassive_innerText);
            if ((activeEnoRole_xml == null) && (passiveEnoRole_xml == null))
            {
                dialog.write_stdout_line("Neither " + isEnoActive_innerText + " nor " + isEnoPassive_innerText + " \"roles\" are defined in \"" + path + "\"!");
                return false;
            }
            if ((activeEnoRole_xml != null) && (check_role(dialog, path + "\\" + isEnoActive_innerText, ref activeEnoRole_xml, xDoc) == false))
            {
                dialog.write_stdout_line("\"" + isEnoActive_innerText + "\" role is wrong!");
                return false;
            }
            if ((passiveEnoRole_xml != null) && (check_role(dialog, path + "\\" + isEnoPassive_innerText, ref passiveEnoRole_xml, xDoc) == false))
            {
                dialog.write_stdout_line("\"" + isEnoPassive_innerText + "\" role is wrong!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// A role needs an rx or a tx channel element. Each channel that is present is checked by
        /// check_channel, rx first. Only when both pass does the else branch go on to userControls
        /// and comObjectGroups.
        /// </summary>
        public bool check_role(configuration dialog, string in_path, ref XmlElement role_xml, XmlDocument xDoc)
        {
            string path = in_path;
            string rx_innerText = "rxChannel";
            string tx_innerText = "txChannel";

            XmlElement rxChannel_xml = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, rx_innerText);
            XmlElement txChannel_xml = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, tx_innerText);
            if ((rxChannel_xml == null) && (txChannel_xml == null))
            {
                dialog.write_stdout_line("Neither \"" + rx_innerText + "\" nor \"" + tx_innerText + "\" are implemented in " + path + "!");
                return false;
            }
            else if ((rxChannel_xml != null) && (check_channel(dialog, path + "\\" + rx_innerText, ref rxChannel_xml, xDoc) == false))
            {
                dialog.write_stdout_line("\"" + rx_innerText + "\" channel is wrong!");
                return false;
            }
            else if ((txChannel_xml != null) && (check_channel(dialog, path + "\\" + tx_innerText, ref txChannel_xml, xDoc) == false))
            {
                dialog.write_stdout_line("\"" + tx_innerText + "\" channel is wrong!");
                return false;
            }
            else
            {
                // Empty lists stand in for an absent channel, so its count below is zero.
                SortedList rxComObject_SL = new SortedList();
                SortedList txComObject_SL = new SortedList();

                if (rxChannel_xml != null)
                {
                    rxComObject_SL = DeviceCatalogue.getDirectChildsWithTagName(rxChannel_xml, "comObject");
                }
                if (txChannel_xml != null)
                {
                    txComObject_SL = DeviceCatalogue.getDirectChildsWithTagName(txChannel_xml, "comObject");
                }

                // These are the highest comObject indexes in each channel. For example, three rx
                // comObjects give 2, and a missing tx channel gives -1. Both bounds are passed to
                // the userControl and group checks.
                int lastRxComNumber = rxComObject_SL.Count - 1;
                int lastTxComNumber = txComObject_SL.Count - 1;

                // Check userControls, if exist...
                XmlElement userControls_xml = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, "userControls");
                // userControls is optional; each userControl child is checked against the two
                // comObject bounds.
                if (userControls_xml != null)
                {
                    string name = "userControl";
                    SortedList listOfUserControl = DeviceCatalogue.getDirectChildsWithTagName(userControls_xml, name);
                    foreach (XmlElement userControl_xml in listOfUserControl.Values)
                    {
                        // A copy is needed because the foreach variable cannot be passed by ref.
                        XmlElement tmp = userControl_xml;
                        if (check_userControl(dialog, path + "\\" + name, ref tmp, lastRxComNumber, lastTxComNumber) == false)
                        {
                            dialog.write_stdout_line("\"" + name + "\" element is wrong!");
                            return false;
                        }
                    }
                }

                // Check comObjectGroups

                XmlElement comGroup_xml = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagNameElement(ref role_xml, "comObjectGroups");
                // comObjectGroups is optional, but when it is present it needs at least one group.
                if (comGroup_xml != null)
                {
                    string name = "group";
                    SortedList listOfComObjectGroup = DeviceCatalogue.getDirectChildsWithTagName(comGroup_xml, name);
                    // check_comObjectGroup adds each group, with its nested subgroups, to
                    // listOfGroups. The cross-check below runs only after all groups are read, so
                    // a reference to a group that appears later still resolves.
                    SortedList<int, DeviceGroup> listOfGroups = new SortedList<int, DeviceGroup>();
                    if (listOfComObjectGroup.Count == 0)
                    {
                        dialog.write_stdout_line("There is no \"" + name + "\" element in \"" + path + "\"!");
                        return false;
                    }
                    foreach (XmlElement comObjGroup_xml in listOfComObjectGroup.Values)
                    {
                        XmlElement tmp = comObjGroup_xml;
                        if (check_comObjectGroup(dialog, path + "\\" + name, ref tmp, lastRxComNumber, lastTxComNumber, listOfGroups) == false)
                        {
                            dialog.write_stdout_line("\"" + name + "\" element is wrong!");
                            return false;
                        }
                    }

                    // check of inter group dependencies
                    path = in_path;
                    // For every subSubGroup, three disablement lists are checked. A group entry
                    // must name another group anywhere in listOfGroups. A subGroup entry must name
                    // another subGroup of the same group. A subSubGroup entry must name another
                    // subSubGroup of the same subGroup. For example, with groups 1 and 2, a listed
                    // group 1 inside group 1 fails as a self-reference, and a listed group 5 fails
                    // as non-existent.
                    foreach(DeviceGroup group in listOfGroups.Values)
                    {
                        path = in_path + "\\comObjectGroups\\group[" + group.Number + "]";
                        bool exists;
                        foreach (DeviceSubGroup subGroup in group.SubGroups.Values)
                        {
                            path = path + "\\subGroup[" + subGroup.Number + "]";
                            foreach (DeviceSubSubGroup subSubGroup in subGroup.SubSubGroups.Values)
                            {
                                path = path + "\\subSubNumber[" + subSubGroup.Number + "]";
                                foreach (int number in subSubGroup.GroupDisablements.Values)
                                {
                                    if (number == group.Number)
                                    {
                                        dialog.write_stdout_line("\"causesGroupDisablement\" element points to its own \"group\" (" + number + ") in " + path + "!");
                                        return false;
                                    }

                                    // This is a linear search, because listOfGroups is keyed by
                                    // insertion index and not by group number.
                                    exists = false;
                                    foreach (DeviceGroup groupActive in listOfGroups.Values)
                                    {
                                        if (groupActive.Number == number)
                                        {
                                            exists = true;
                                            break;
                                        }
                                    }
                                    if (exists == false)
                                    {
                                        dialog.write_stdout_line("\"causesGroupDisablement\" element points to a non-existant \"group\" (" + number + ") in " + path + "!");
                                        return false;
                                    }
                                }
                                foreach (int number in subSubGroup.SubGroupDisablements.Values)
                                {
                                    if (number == subGroup.Number)
                                    {
                                        dialog.write_stdout_line("\"causesSubGroupDisablement\" element points to its own \"subGroup\" (" + number + ") in " + path + "!");
                                        return false;
                                    }

                                    exists = false;
                                    // Only the subgroups of the same group are searched, so a
                                    // subGroup number used in another group does not count.
                                    foreach (DeviceSubGroup subGroupActive in group.SubGroups.Values)
                                    {
                                        if (subGroupActive.Number == number)
                                        {
                                            exists = true;
                                            break;
                                        }
                                    }
                                    if (exists == false)
                                    {
                                        dialog.write_stdout_line("\"causesSubGroupDisablement\" element points to a non-existant \"subGroup\" (" + number + ") in " + path + "!");
                                        return false;
                                    }
                                }
                                foreach (int number in subSubGroup.SubSubGroupDisablements.Values)
                                {
                                    if (number == subSubGroup.Number)
                                    {
                                        dialog.write_stdout_line("\"causesSubSubGroupDisablement\" element points to its own \"subSubGroup\" (" + number + ") in " + path + "!");
                                        return false;
                                    }

                                    exists = false;
                                    // Only sibling subSubGroups in the same subGroup are searched.
                                    foreach (DeviceSubSubGroup subSubGroupActive in subGroup.SubSubGroups.Values)
                                    {
                                        if (subSubGroupActive.Number == number)
                                        {
                                            exists = true;
                                            break;
                                        }
                                    }
                                    if (exists == false)
                                    {
                                        dialog.write_stdout_line("\"causesSubSubGroupDisablement\" element points to a non-existant \"subSubGroup\" (" + number + ") in " + path + "!");
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Reads one group, which needs a unique name child and a unique number child. The number
        /// must parse as an int of zero or more and must not match any group read so far. The group
        /// is registered in listOfGroups before its subgroups are checked. It then needs at least
        /// one subGroup, and each subGroup is validated into the group's own SubGroups list.
        /// </summary>
        public bool check_comObjectGroup(configuration dialog, string in_path, ref XmlElement group_xml, int lastRxCoNum, int lastTxCoNum, SortedList<int, DeviceGroup> listOfGroups)
        {
            string path = in_path;

            // The label goes from [x], to the name once it is known, to the number once it is
            // parsed.
            path = in_path + "[x]";
            string name = "name";
            string group_innerText = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref group_xml, name);
            if (group_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }

            path = in_path + "[" + group_innerText + "]";
            name = "number";
            string groupNumber_innerText = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref group_xml, name);
            if (groupNumber_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }
            int groupNumber;
            // TryParse rejects non-integer and out-of-range text; negative values are rejected
            // next, while zero is accepted.
            if ((int.TryParse(groupNumber_innerText, out groupNumber) == false) || (groupNumber < 0))
            {
                dialog.write_stdout_line("Value of \"" + name + "\" is invalid in \"" + path + "\"! (must be positive)");
                return false;
            }

            foreach (DeviceGroup deviceGroup in listOfGroups.Values)
            {
                if (groupNumber == deviceGroup.Number)
                {
                    dialog.write_stdout_line("Group number '" + groupNumber + "' in \"" + path + "\" already exists!");
                    return false;
                }
            }

            DeviceGroup dvcGroup = new DeviceGroup(group_innerText, groupNumber);
            // The key is the current count, so groups get keys 0, 1, 2 in read order. A group
            // stays registered even if its subgroups later fail, but the false result stops
            // check_role.
            listOfGroups.Add(listOfGroups.Count, dvcGroup);
            path = in_path + "[" + groupNumber + "]";
                    
            name = "subGroup";
            SortedList listOfSubGroup = DeviceCatalogue.getDirectChildsWithTagName(group_xml, name);
            if (listOfSubGroup.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }
            foreach (XmlElement subGroup_xml in listOfSubGroup.Values)
            {
                XmlElement tmp = subGroup_xml;
                // dvcGroup.SubGroups is passed down, so subGroup numbers only have to be unique
                // within this group, not across groups.
                if (check_comObjectSubGroup(dialog, path + "\\" + name, ref tmp, lastRxCoNum, lastTxCoNum, dvcGroup.SubGroups) == false)
                {
                    dialog.write_stdout_line("\"" + name + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the group pattern one level down: a unique name, a unique number that parses as
        /// an int of zero or more and is not already in listOfSubGroups, then at least one
        /// subSubGroup child.
        /// </summary>
        public bool check_comObjectSubGroup(configuration dialog, string in_path, ref XmlElement subGroup_xml, int lastRxCoNum, int lastTxCoNum, SortedList<int, DeviceSubGroup> listOfSubGroups)
        {
            string path = in_path;

            string name = "name";
            string subGroup_innerText = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref subGroup_xml, name);
            if (subGroup_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }

            path = in_path + "[" + subGroup_innerText + "]";
            name = "number";
            string subGroupNumber_innerText = DeviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref subGroup_xml, name);
            if (subGroupNumber_innerText == null)
            {
                dialog.write_stdout_line("There is not only one \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }
            int subGroupNumber;
            if ((int.TryParse(subGroupNumber_innerText, out subGroupNumber) == false) || (subGroupNumber < 0))
            {
                dialog.write_stdout_line("Value of \"" + name + "\" is invalid in \"" + path + "\"! (must be positive)");
                return false;
            }

            foreach (DeviceSubGroup deviceSubGroup in listOfSubGroups.Values)
            {
                if (subGroupNumber == deviceSubGroup.Number)
                {
                    dialog.write_stdout_line("SubGroup number '" + subGroupNumber + "' in \"" + path + "\" already exists!");
                    return false;
                }
            }

            DeviceSubGroup dvcSubGroup = new DeviceSubGroup(subGroup_innerText, subGroupNumber);
            // As with groups, the key is the insertion count, and the subgroup is registered
            // before its subSubGroups are checked.
            listOfSubGroups.Add(listOfSubGroups.Count, dvcSubGroup);

            path = in_path + "[" + subGroupNumber + "]";
                    
            name = "subSubGroup";
            SortedList listOfSubSubGroup = DeviceCatalogue.getDirectChildsWithTagName(subGroup_xml, name);
            if (listOfSubSubGroup.Count == 0)
            {
                dialog.write_stdout_line("There is no \"" + name + "\" element in \"" + path + "\"!");
                return false;
            }
            foreach (XmlElement subSubGroup_xml in listOfSubSubGroup.Values)
            {
                // Each subSubGroup element is passed directly, without a ref copy, together with
                // this subgroup's SubSubGroups list, which check_role later reads for the
                // disablement cross-check.
                if (check_comObjectSubSubGroup(dialog, path + "\\" + name, subSubGroup_xml, lastRxCoNum, lastTxCoNum, dvcSubGroup.SubSubGroups) == false)
                {
                    dialog.write_stdout_line("\"" + name + "\" element is wrong!");
                    return false;
                }
            }
            return true;
        }
// eno catalog files -END-
    }
}
