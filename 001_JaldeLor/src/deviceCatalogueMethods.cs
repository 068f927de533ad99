/*
 * Reads an XML device catalogue and builds the in-memory settings model for one device profile:
 * EEP fields, logic fields, default data bytes, communication objects, groups and user controls.
 * The getList…_xml methods find the profile's role element through get_profiles and get_role, then
 * return its direct children of one tag name. The create_ and incrust methods turn those elements
 * into setting objects. incrustGroups and incrustUserControls look up communication objects
 * through the channels of the SettingEEP_v2 they are given, so those channels must already hold
 * their com objects. Each child lookup goes through the checkAndGet_/getDirectChilds helpers of
 * the class.
 */
using System;
using System.Windows.Forms; // for MessageBox
using System.Xml; // for XmlDocument, XmlNode, XmlElement, XmlNodeList
using System.Reflection; // for GetExecutingAssembly()
using System.Xml.XPath;
using System.IO; // for textReader
using System.Collections; // for sortedLists
using System.Collections.Generic;
using EIBA.Interop.EtecDOM;
using System.Linq; // for FirstOrDefault()
using JaldeLor.Model;

namespace JaldeLor
{
	public partial class DeviceCatalogue
	{
		/// <summary>
		/// Builds one SettingEEPField per "field" child of the direction element, keyed by its
		/// parsed "number". SortedList.Add throws ArgumentException on a duplicate key, so two
		/// fields with the same number stop the build.
		/// </summary>
		public SortedList<int, SettingEEPField> get_listOfFields(configuration dialog, XmlElement direction_xml)
		{
			SortedList<int, SettingEEPField> listOfFields = new SortedList<int, SettingEEPField>();

			SortedList sl_fields = getDirectChildsWithTagName(direction_xml, "field");
			foreach (XmlElement field_xml in sl_fields.Values)
			{
				// A foreach iteration variable is read-only in C# and cannot be passed by ref, so
				// each loop copies it into a local first.
				XmlElement e_local_xml = field_xml;
				XmlElement index_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref e_local_xml, "number");
				XmlElement name_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref e_local_xml, "name");
				XmlElement offset_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref e_local_xml, "offset");
				XmlElement size_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref e_local_xml, "size");

				byte index;
				// TryParse leaves 0 when the text is not a whole number from 0 to 255, so a bad
				// index, offset or size becomes 0 rather than throwing.
				Byte.TryParse(index_xml.InnerText, out index);
				byte offset;
				Byte.TryParse(offset_xml.InnerText, out offset);
				byte size;
				Byte.TryParse(size_xml.InnerText, out size);
				string name = name_xml.InnerText;
				SettingEEPField settingField = new SettingEEPField(index, offset, size, name);
				// The list is sorted by index, not by document order. Fields numbered 3, 1, 2 come
				// out as 1, 2, 3.
				listOfFields.Add((int)settingField.index, settingField);
			}


			return listOfFields;
		}


		/// <summary>
		/// Returns a fixed three-slot array. Slots that no logic field fills keep the placeholder
		/// built below, whose first argument is false.
		/// </summary>
		public SettingLogicField[] get_listOfLogicFields(configuration dialog, XmlElement direction_xml)
		{
			SettingLogicField[] listOfLogicFields = new SettingLogicField[3];

			for (int i = 0; i < listOfLogicFields.Length; i++)
			{
				// Placeholder entries are flagged false with position 7 and fixed dummy texts.
				// Callers can tell unused slots from real ones by the first flag, which real
				// entries set to true.
				listOfLogicFields[i] = new SettingLogicField(false, 7, "myLogicFieldName", "myWeakValName_whenORed", "myWeakValName_whenANDed");
			}



			// Counts the logic fields found so far and picks the next slot. The array has room for
			// three, so a fourth field with isLogicField would index past the end.
			int indexOflogicFields = 0;
			SortedList sl_fields = getDirectChildsWithTagName(direction_xml, "field");
			foreach (XmlElement field_xml in sl_fields.Values)
			{
				XmlElement e_local_xml = field_xml;
				XmlElement isLogicField_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref e_local_xml, "isLogicField");
				// Only fields with an isLogicField child, as far as the lookup yields a non-null
				// element, become logic fields. The others are skipped and use no slot.
				if (isLogicField_xml != null)
				{
					string weakVal_whenORed = checkAndGet_onlyOneDirectChildWithTagName(ref isLogicField_xml, "weakVal_whenORed");
					string weakVal_whenANDed = checkAndGet_onlyOneDirectChildWithTagName(ref isLogicField_xml, "weakVal_whenANDed");

					string weakVal_whenORed_TEMP = weakVal_whenORed;
					string weakVal_whenANDed_TEMP = weakVal_whenANDed;


					// The logic field's position comes from the field's "offset" text, not from
					// its "number". A failed byte parse gives 0.
					string offset = checkAndGet_onlyOneDirectChildWithTagName(ref e_local_xml, "offset");
					byte index;
					byte.TryParse(offset, out index);
					string name = checkAndGet_onlyOneDirectChildWithTagName(ref e_local_xml, "name");
					string name_TEMP = name;


					listOfLogicFields[indexOflogicFields] = new SettingLogicField(true, index, name_TEMP, weakVal_whenORed_TEMP, weakVal_whenANDed_TEMP);
					indexOflogicFields++;
				}

			}
			return listOfLogicFields;
		}

		/// <summary>
		/// Same slot-filling scheme as get_listOfLogicFields, but the name and the two weak-value
		/// texts are read as MultiLanguageText translations instead of plain strings.
		/// </summary>
		public SettingLogicField_v2[] get_listOfLogicFields_v2(configuration dialog, XmlElement direction_xml)
		{
			SettingLogicField_v2[] listOfLogicFields = new SettingLogicField_v2[3];

			for (int i = 0; i < listOfLogicFields.Length; i++)
			{
				// Placeholders use empty MultiLanguageText objects in place of the dummy strings
				// of the first version.
				listOfLogicFields[i] = new SettingLogicField_v2(false, 7, new MultiLanguageText(), new MultiLanguageText(), new MultiLanguageText());
			}



			int indexOflogicFields = 0;
			SortedList sl_fields = getDirectChildsWithTagName(direction_xml, "field");
			foreach (XmlElement field_xml in sl_fields.Values)
			{
				XmlElement e_local_xml = field_xml;
				XmlElement isLogicField_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref e_local_xml, "isLogicField");
				if (isLogicField_xml != null)
				{
					MultiLanguageText weakVal_whenORed = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref isLogicField_xml, "weakVal_whenORed");
					MultiLanguageText weakVal_whenANDed = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref isLogicField_xml, "weakVal_whenANDed");

					MultiLanguageText weakVal_whenORed_TEMP = weakVal_whenORed;
					MultiLanguageText weakVal_whenANDed_TEMP = weakVal_whenANDed;


					string offset = checkAndGet_onlyOneDirectChildWithTagName(ref e_local_xml, "offset");
					byte index;
					byte.TryParse(offset, out index);
					MultiLanguageText name = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref e_local_xml, "name");

					listOfLogicFields[indexOflogicFields] = new SettingLogicField_v2(true, index, name, weakVal_whenORed_TEMP, weakVal_whenANDed_TEMP);
					indexOflogicFields++;
				}
			}
			return listOfLogicFields;
		}


		/// <summary>
		/// Returns the single "directions" child of a type element. Its children are the direction
		/// elements the other methods here take as direction_xml.
		/// </summary>
		public XmlElement get_directions(XmlElement type_xml)
		{
			return checkAndGet_onlyOneDirectChildWithTagNameElement(ref type_xml, "directions");
		}

		/// <summary>
		/// Reads the default data bytes of a direction from its "defaultData" child. There are four
		/// bytes (byte0 to byte3) when the profile's data size is above 8 bits, otherwise only
		/// byte0.
		/// </summary>
		public byte[] get_defaultData(configuration dialog, byte rorg, XmlElement direction_xml, XmlDocument xDoc)
		{
			byte[] bytes;
			XmlElement[] byte_xml;

			XmlElement defaultData_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref direction_xml, "defaultData");

			// The size comes from the profile as a whole, found through rorg in the document, not
			// from the direction element.
			int bits_total = get_dataSizeInBits(dialog, rorg, xDoc);

			bool size_greater_than_8bits;
			// Exactly 8 bits still counts as small. For example, 8 gives one byte and 9 or 16 give
			// four.
			if (bits_total > 8) size_greater_than_8bits = true;
			else size_greater_than_8bits = false;

			if (size_greater_than_8bits)
			{
				bytes = new byte[4];
				byte_xml = new XmlElement[4];
			}
			else
			{
				bytes = new byte[1];
				byte_xml = new XmlElement[1];
			}

			string tagName;
			for (int i = 0; i < bytes.Length; i++)
			{
				// Maps position i to its tag name. The default branch only ever sees i == 3,
				// because the array has at most four entries.
				switch (i)
				{
					case 0:
						{
							tagName = "byte0";
							break;
						}
					case 1:
						{
							tagName = "byte1";
							break;
						}
					case 2:
						{
							tagName = "byte2";
							break;
						}
					default:
						{
							tagName = "byte3";
							break;
						}
				}

				// defaultData_xml is passed by ref on every call, so the helper works on the same
				// element for all four lookups.
				byte_xml[i] = checkAndGet_onlyOneDirectChildWithTagNameElement(ref defaultData_xml, tagName);
			}

			// Conversion runs only after every tag has been looked up. Each byte's text goes
			// through convert_oneByteText_to_byte, and its result lands in the same position.
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = convert_oneByteText_to_byte(byte_xml[i].InnerText);

			return bytes;
		}

		/// <summary>
		/// Builds SettingComObj objects for every comObject element of the chosen role and channel,
		/// keyed by each object's own index. Two objects reporting the same index make
		/// SortedList.Add throw.
		/// </summary>
		public SortedList getListOfComObjects(configuration dialog, SettingChannel_v2 channel, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, bool directionIsKnxToEno, XmlDocument xDoc)
		{
			SortedList listOf_SettingsComObj = new SortedList();

			SortedList listOfXmlElements = getListOfComObjects_xml(dialog, rorg, func, type, variant, knxEnoIsEnoActive, directionIsKnxToEno, xDoc);

			SettingComObj comObjectToAdd = null;

			foreach (XmlElement XmlElement in listOfXmlElements.Values)
			{
				// The same local is reused across iterations. Each pass stores a newly created
				// object, so entries never share one instance.
				comObjectToAdd = create_ComObject(dialog, channel, XmlElement);
				listOf_SettingsComObj.Add(comObjectToAdd.get_index(), comObjectToAdd);
			}

			return listOf_SettingsComObj;
		}

		/// <summary>
		/// Generic twin of getListOfComObjects that builds SettingComObj_v2 objects with
		/// multi-language texts. The duplicate-key rule is the same.
		/// </summary>
		public SortedList<int, SettingComObj_v2> getListOfComObjects_v2(configuration dialog, SettingChannel_v2 channel, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, bool directionIsKnxToEno, XmlDocument xDoc)
		{
			SortedList<int, SettingComObj_v2> listOf_SettingsComObj = new SortedList<int, SettingComObj_v2>();

			SortedList listOfXmlElements = getListOfComObjects_xml(dialog, rorg, func, type, variant, knxEnoIsEnoActive, directionIsKnxToEno, xDoc);

			SettingComObj_v2 comObjectToAdd = null;

			foreach (XmlElement XmlElement in listOfXmlElements.Values)
			{
				comObjectToAdd = create_ComObject_v2(dialog, channel, XmlElement);
				listOf_SettingsComObj.Add(comObjectToAdd.get_index(), comObjectToAdd);
			}

			return listOf_SettingsComObj;
		}


		/// <summary>
		/// Builds the group, sub-group and sub-sub-group tree of a profile and appends each group
		/// to eep.groups_v2. A second pass then turns the disablement numbers stored on each
		/// sub-sub-group into object links. The pass runs after the whole tree exists, so a number
		/// may refer to a group defined later in the XML.
		/// </summary>
		public void incrustGroups(configuration dialog, DeviceEEPimplementation devEepImpl, SettingEEP_v2 eep, XmlDocument xDoc)
		{
			// The flag is inverted here: the role lookup gets true when the device is not
			// EnOcean-active.
			SortedList xmlGroups = getListOfComObjectGroups_xml(dialog, devEepImpl.Rorg, devEepImpl.Func, devEepImpl.Type, devEepImpl.Variant, !devEepImpl.DeviceIsEnoActive, xDoc);

			foreach (XmlElement xmlGroup in xmlGroups.Values)
			{
				XmlElement groupInProcess = xmlGroup;
				// LEVEL 1.0 GROUP -------------------------
				string number = checkAndGet_onlyOneDirectChildWithTagName(ref groupInProcess, "number");
				MultiLanguageText name = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref groupInProcess, "name");
				// A missing or non-numeric group number becomes 0, and lookups by number then
				// match 0.
				int number_int; int.TryParse(number, out number_int);
				SettingGroup_v2 settingGroup = new SettingGroup_v2(name, number_int, eep);

				// LEVEL 1.1 SUBGROUPS -------------------------
				SortedList xmlSubGroups = getDirectChildsWithTagName(xmlGroup, "subGroup");

				foreach (XmlElement xmlSubGroup in xmlSubGroups.Values)
				{
					XmlElement subGroupInProcess = xmlSubGroup;
					number = checkAndGet_onlyOneDirectChildWithTagName(ref subGroupInProcess, "number");
					name = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref subGroupInProcess, "name");
					int number_int_1; int.TryParse(number, out number_int_1);
					SettingSubGroup_v2 settingSubGroup = new SettingSubGroup_v2(name, number_int_1, settingGroup);

					// LEVEL 1.2 SUB-SUB-GROUP -------------------------
					SortedList xmlSubSubGroups = getDirectChildsWithTagName(xmlSubGroup, "subSubGroup");

					foreach (XmlElement xmlSubSubGroup in xmlSubSubGroups.Values)
					{
						XmlElement subSubGroupInProcess = xmlSubSubGroup;
						string number_string = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGroupInProcess, "number");
						string name_string = checkAndGet_onlyOneDirectChildWithTagName(ref subSubGroupInProcess, "name");
						MultiLanguageText name_translations = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref subSubGroupInProcess, "name");
						int number_int_2; int.TryParse(number_string, out number_int_2);
						SettingSubSubGroup_v2 settingSubSubGroup = new SettingSubSubGroup_v2(name_translations, number_int_2, settingSubGroup);

						// LEVEL 1.2 MEMBERS
						SortedList xmlMembers = getDirectChildsWithTagName(xmlSubSubGroup, "member");

						foreach (XmlElement xmlMember in xmlMembers.Values)
						{
							XmlElement memberInProcess = xmlMember;
							string channelType = checkAndGet_onlyOneDirectChildWithTagName(ref memberInProcess, "channelType");
							string comObjectNumber = checkAndGet_onlyOneDirectChildWithTagName(ref memberInProcess, "comObjectNumber");
							short comObjectNumber_short; short.TryParse(comObjectNumber, out comObjectNumber_short);

							// The member's com object is resolved from the same member element by
							// get_target_comObject. That lookup reads channelType and
							// comObjectNumber again and needs the com object to exist already in
							// eep's channel.
							SettingMember member = new SettingMember(get_target_comObject(xmlMember, eep), settingSubSubGroup);
							settingSubSubGroup.addMember(member);
						}

						// LEVEL 1.2 CAUSES GROUP DISABLEMENTS (sub-sub-group disablement)
						SortedList causeSubSubGroupDisablements = getDirectChildsWithTagName(xmlSubSubGroup, "causesSubSubGroupDisablement");
						foreach (XmlElement causesSubSubGroupDisablement_xml in causeSubSubGroupDisablements.Values)
						{
							int number_int_3; int.TryParse(causesSubSubGroupDisablement_xml.InnerText, out number_int_3);
							// Keys come from the current Count, so the lists stay in document
							// order with keys 0, 1, 2…. Each number is kept as raw text-parsed
							// data until the linking pass.
							settingSubSubGroup.SubSubGroupDisablements_numbers.Add(settingSubSubGroup.SubSubGroupDisablements_numbers.Count, number_int_3);
						}

						// LEVEL 1.2 CAUSES GROUP DISABLEMENTS (sub-group disablement)
						SortedList causeSubGroupDisablements = getDirectChildsWithTagName(xmlSubSubGroup, "causesSubGroupDisablement");
						foreach (XmlElement causesSubGroupDisablement_xml in causeSubGroupDisablements.Values)
						{
							int number_int_3; int.TryParse(causesSubGroupDisablement_xml.InnerText, out number_int_3);
							settingSubSubGroup.SubGroupDisablements_numbers.Add(settingSubSubGroup.SubGroupDisablements_numbers.Count, number_int_3);
						}

						// LEVEL 1.2 CAUSES GROUP DISABLEMENTS (group disablement)
						SortedList causeGroupDisablements = getDirectChildsWithTagName(xmlSubSubGroup, "causesGroupDisablement");
						foreach (XmlElement causesGroupDisablement_xml in causeGroupDisablements.Values)
						{
							int number_int_3; int.TryParse(causesGroupDisablement_xml.InnerText, out number_int_3);
							settingSubSubGroup.GroupDisablements_numbers.Add(settingSubSubGroup.GroupDisablements_numbers.Count, number_int_3);
						}


						// A sub-sub-group is attached only after its members and disablement
						// numbers are filled in, and the sub-group below only after all its
						// sub-sub-groups.
						settingSubGroup.addSubSubGroup_v2(settingSubSubGroup);
					}
					settingGroup.addSubGroup_v2(settingSubGroup);
				}
				// Groups are keyed by insertion position, not by their parsed number. Lookups by
				// number go through eep.getGroup_v2.
				eep.groups_v2.Add(eep.groups_v2.Count, settingGroup);
			}

			int causes_whichSubSubGroup;
			// Link disablement between sub-sub-groups
			foreach (SettingGroup_v2 settingGroup in eep.groups_v2.Values)
				foreach (SettingSubGroup_v2 settingSubGroup in settingGroup.SubGroups_v2.Values)
					foreach (SettingSubSubGroup_v2 settingSubSubGroup in settingSubGroup.SubSubGroups_v2.Values)
					{
						// A sub-sub-group number resolves only among the sub-sub-groups of the
						// same sub-group. A number with no match there gives null and is skipped
						// silently.
						foreach (int member in settingSubSubGroup.SubSubGroupDisablements_numbers.Values)
						{
							causes_whichSubSubGroup = member;
							SettingSubSubGroup_v2 subSubGrToDisable = settingSubGroup.getSubSubGroup_v2(causes_whichSubSubGroup);
							if (subSubGrToDisable != null)
							{
								settingSubSubGroup.CausesSubSubGroupDisablements.Add(settingSubSubGroup.CausesSubSubGroupDisablements.Count, subSubGrToDisable);
							}
						}
						// Link disablement sub-sub-group to subgroup
						foreach (int member in settingSubSubGroup.SubGroupDisablements_numbers.Values)
						{
							causes_whichSubSubGroup = member;
							// Sub-group numbers resolve only inside the enclosing group, which
							// limits a sub-sub-group to disabling sub-groups of its own group.
							SettingSubGroup_v2 subGrToDisable = settingGroup.getSubGroup_v2(causes_whichSubSubGroup);
							if (subGrToDisable != null)
							{
								settingSubSubGroup.CausesSubGroupDisablements.Add(settingSubSubGroup.CausesSubGroupDisablements.Count, subGrToDisable);
							}
						}
						// Link disablement sub-sub-group to group
						foreach (int member in settingSubSubGroup.GroupDisablements_numbers.Values)
						{
							causes_whichSubSubGroup = member;
							// Group numbers resolve across the whole eep, so any group may be the
							// target. The cast assumes getGroup_v2 returns a SettingGroup_v2.
							SettingGroup_v2 grToDisable = (SettingGroup_v2)eep.getGroup_v2(causes_whichSubSubGroup);
							if (grToDisable != null)
							{
								settingSubSubGroup.CausesGroupDisablements.Add(settingSubSubGroup.CausesGroupDisablements.Count, grToDisable);
							}
						}
					}

		}



		/// <summary>
		/// For each userControl of the role, builds one control per listed target and appends it to
		/// that target's com object. A control with targets A, B and C becomes three objects: A
		/// waits on B and C, B on A and C, and C on A and B.
		/// </summary>
		public void incrustUserControls(configuration dialog, DeviceEEPimplementation devEepImpl, SettingEEP_v2 eep, XmlDocument xDoc)
		{
			SortedList xmlUserControls = getListOfUserControls_xml(dialog, devEepImpl.Rorg, devEepImpl.Func, devEepImpl.Type, devEepImpl.Variant, !devEepImpl.DeviceIsEnoActive, xDoc);

			foreach (XmlElement xmlUserCtrl in xmlUserControls.Values)
			{
				XmlElement userCtrlInProcess = xmlUserCtrl;
				MultiLanguageText text = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref userCtrlInProcess, "text");
				string controlType = checkAndGet_onlyOneDirectChildWithTagName(ref userCtrlInProcess, "userControlType");
				string lowDataSizeInBits = checkAndGet_onlyOneDirectChildWithTagName(ref userCtrlInProcess, "lowDataSizeInBits");
				XmlElement controlProperties = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userCtrlInProcess, "properties");

				XmlElement targets = checkAndGet_onlyOneDirectChildWithTagNameElement(ref userCtrlInProcess, "targets");
				int lowDataSizeInBits_int;
				int.TryParse(lowDataSizeInBits, out lowDataSizeInBits_int);
				SortedList xmlTargets = getDirectChildsWithTagName(targets, "target");
				// The two lists are filled in step with the same keys 0..n-1, so position i in
				// both describes the same XML target.
				SortedList targets_comObjects = new SortedList();
				SortedList targets_connDividers = new SortedList();
				int i = 0;
				foreach (XmlElement xmlTarget in xmlTargets.Values)
				{
					targets_comObjects.Add(i, get_target_comObject(xmlTarget, eep));
					// The bit offset travels with the target. It is kept as the second value of
					// every Target_v2 built below.
					targets_connDividers.Add(i, get_target_bitOffset(xmlTarget));
					i++;
				}


				for (i = 0; i < targets_comObjects.Count; i++)
				{
					// NOTE: i iterates from 0 to (number of xml targets - 1)
					SettingFunctionParameterUserControl_v2.Target_v2 target_i = new SettingFunctionParameterUserControl_v2.Target_v2((SettingComObj_v2)targets_comObjects.GetByIndex(i), (int)targets_connDividers.GetByIndex(i));
					// Sized one less than the target count to hold every other target. It is
					// filled only with targets whose com object differs from target i's, using
					// Equals as the test.
					SettingFunctionParameterUserControl_v2.Target_v2[] waitedTargets = new SettingFunctionParameterUserControl_v2.Target_v2[targets_comObjects.Count - 1];

					int j = 0;
					for (int k = 0; k < targets_comObjects.Count; k++)
					{
						// NOTE: k iterates from 0 to (number of xml targets - 1)
						SettingComObj_v2 comObjOfXmlTarget_k = (SettingComObj_v2)targets_comObjects.GetByIndex(k);
						// Targets are compared by com object, not by position. Another target
						// pointing at the same com object as i is therefore left out of the waited
						// list.
						if (!comObjOfXmlTarget_k.Equals(target_i.co_v2)) // i target is not the same that k target
						{
							waitedTargets[j] = new SettingFunctionParameterUserControl_v2.Target_v2((SettingComObj_v2)targets_comObjects.GetByIndex(k), (int)targets_connDividers.GetByIndex(k));
							j++;
						}
					}
					if (target_i == null) target_i = null;


					SettingFunctionParameterUserControl_v2 userControl = null;
					// Only the exact text "dropDown" selects a drop-down. Any other control type
					// builds a text box.
					if (controlType.Equals("dropDown"))
					{
						SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] itemsList = get_dropDown_itemsList(controlProperties);

						// Both control kinds are created with DataType.signed. For text boxes,
						// signedness of the raw value comes separately from the conversion's
						// lowLevelDataIsSigned.
						userControl = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2(target_i.co_v2, text, lowDataSizeInBits_int, SettingFunctionParameterUserControl.DataType.signed, target_i, waitedTargets, itemsList);
					}
					else // equal "textBox"
					{
						SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion lowHighLevelConversion = get_textBox_lowHighLevelConversion(controlProperties, lowDataSizeInBits_int);
						// Missing or non-numeric bounds parse to 0, so an absent range gives min =
						// max = 0.
						int maxLowVal_inclusive = get_textBox_maxLowVal_Inclusive(controlProperties);
						int minLowVal_inclusive = get_textBox_minLowVal_Inclusive(controlProperties);

						userControl = new SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2(target_i.co_v2, text, lowDataSizeInBits_int, SettingFunctionParameterUserControl.DataType.signed, target_i, waitedTargets, maxLowVal_inclusive, minLowVal_inclusive, lowHighLevelConversion);
					}


					// ADD : target_i.co_v2.userControls_v2[] +1
					SettingFunctionParameterUserControl_v2[] userControlsForTarget = new SettingFunctionParameterUserControl_v2[target_i.co_v2.userControls_v2.Length + 1];
					// userControls_v2 is an array, so appending means copying the existing entries
					// into an array one longer and putting the new control last. The com object's
					// array is then replaced.
					for (int x = 0; x < target_i.co_v2.userControls_v2.Length; x++)
						userControlsForTarget[x] = target_i.co_v2.userControls_v2[x];

					userControlsForTarget[userControlsForTarget.Length - 1] = userControl;

					target_i.co_v2.userControls_v2 = userControlsForTarget;

				}


			}
		}

		/// <summary>
		/// Reads the coefficients a, b and c and the signed flag of a text box's low/high level
		/// conversion from its "lowHighLevelConversion" child.
		/// </summary>
		private SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion get_textBox_lowHighLevelConversion(XmlElement textBoxProperties_xml, int lowDataSizeInBits)
		{
			XmlElement lowHighLevelConversion_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref textBoxProperties_xml, "lowHighLevelConversion");

			string a_s = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, "a");
			string b_s = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, "b");
			string c_s = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, "c");
			string signed = checkAndGet_onlyOneDirectChildWithTagName(ref lowHighLevelConversion_xml, "lowLevelDataIsSigned");


			// double.TryParse uses the current culture, so the decimal separator accepted depends
			// on the machine's locale. Unparsable text gives 0.
			double a; double.TryParse(a_s, out a);
			double b; double.TryParse(b_s, out b);
			double c; double.TryParse(c_s, out c);
			bool dataIsSigned;
			// Only the exact text "1" means signed. An absent element or any other text, such as
			// "true", means unsigned.
			if (signed != null) dataIsSigned = signed.Equals("1");
			else dataIsSigned = false;

			SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion lowHighLevelConversion = new SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion(a, b, c, dataIsSigned, lowDataSizeInBits);
			return lowHighLevelConversion;
		}


		/// <summary>
		/// Returns the inclusive upper bound of the raw value, or 0 when the element is absent or
		/// not a whole number.
		/// </summary>
		private int get_textBox_maxLowVal_Inclusive(XmlElement textBoxProperties_xml)
		{
			string s = checkAndGet_onlyOneDirectChildWithTagName(ref textBoxProperties_xml, "maxLowVal_inclusive");
			int maxLowVal_inclusive; Int32.TryParse(s, out maxLowVal_inclusive);
			return maxLowVal_inclusive;
		}

		/// <summary>
		/// Returns the inclusive lower bound of the raw value, with the same 0 fallback as the
		/// maximum.
		/// </summary>
		private int get_textBox_minLowVal_Inclusive(XmlElement textBoxProperties_xml)
		{
			string s = checkAndGet_onlyOneDirectChildWithTagName(ref textBoxProperties_xml, "minLowVal_inclusive");
			int minLowVal_inclusive; Int32.TryParse(s, out minLowVal_inclusive);
			return minLowVal_inclusive;
		}



		/// <summary>
		/// Builds the drop-down entries from "list/item" children in the order
		/// getDirectChildsWithTagName returns them. Each entry pairs a parsed integer value with
		/// its translated text.
		/// </summary>
		private SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] get_dropDown_itemsList(XmlElement dropDownProperties_xml)
		{
			XmlElement list_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref dropDownProperties_xml, "list");

			SortedList items_xml = getDirectChildsWithTagName(list_xml, "item");

			SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] itemsList = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[items_xml.Count];
			int i = 0;
			foreach (XmlElement item_xml in items_xml.Values)
			{
				XmlElement item_xml_temp = item_xml;
				string value = checkAndGet_onlyOneDirectChildWithTagName(ref item_xml_temp, "value");
				MultiLanguageText text = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref item_xml_temp, "text");
				// An item whose value text does not parse still gets an entry, with value 0.
				int value_int; int.TryParse(value, out value_int);
				itemsList[i] = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2(value_int, text);
				i++;
			}
			return itemsList;
		}



		/// <summary>
		/// Finds a target's com object in eep: "txChannel" picks the tx channel and any other
		/// channel type picks the rx channel. The com object is then looked up by its parsed number
		/// among that channel's objects.
		/// </summary>
		private SettingComObj_v2 get_target_comObject(XmlElement target_xml, SettingEEP_v2 eep)
		{
			string channelType = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, "channelType");
			string comObjectNumber = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, "comObjectNumber");

			SettingChannel_v2 channel;
			if (channelType.Equals("txChannel")) channel = eep.txChannel_v2;
			else channel = eep.rxChannel_v2;

			int co_number; int.TryParse(comObjectNumber, out co_number);
			// IndexOfKey returns -1 for a number not in the channel, and Values[-1] then throws
			// ArgumentOutOfRangeException. The referenced com object must already be loaded.
			SettingComObj_v2 co = channel.listOf_comObjs_v2.Values[channel.listOf_comObjs_v2.IndexOfKey(co_number)];

			return co;
		}

		/// <summary>
		/// Returns the target's "bitOffset" as an int, or 0 when it is absent or not a whole
		/// number.
		/// </summary>
		private int get_target_bitOffset(XmlElement target_xml)
		{
			string bitOffset = checkAndGet_onlyOneDirectChildWithTagName(ref target_xml, "bitOffset");
			int bitOffset_int; Int32.TryParse(bitOffset, out bitOffset_int);
			return bitOffset_int;
		}

		/// <summary>
		/// Builds a single-language SettingComObj from a comObject element. Transmit, receive and
		/// hidden flags come from the channel direction, and the other values from child elements.
		/// </summary>
		public SettingComObj create_ComObject(configuration dialog, SettingChannel_v2 channel, XmlElement comObject_xml)
		{
			string activeByDefault;
			bool activeByDefault_bool;
			bool comObject_active;
			string sNumber;
			short comObject_number;
			XmlElement dpt_xml;
			SettingDPT dpt = null;
			string nam;
			string comObject_name;
			string description;
			string comObject_description;
			string help;
			XmlElement conversion_xml;
			SettingConversion conversion = null;
			bool comObject_isTransitive = true;
			bool comObject_canTransmit, comObject_canReceive, comObject_isHidden;
			bool canBeConnectedToApplication = false;

			// A KNX-to-EnOcean channel object only receives and is shown. Any other direction
			// gives an object that only transmits and is hidden.
			if (channel.directionKNXtoENO)
			{
				comObject_canTransmit = false; comObject_canReceive = true; comObject_isHidden = false;
			}
			else
			{
				comObject_canTransmit = true; comObject_canReceive = false; comObject_isHidden = true;
			}

			activeByDefault = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "activeByDefault");
			// Only "1" marks the object active. The same value fills both the active state and the
			// active-by-default flag.
			if (activeByDefault.Equals("1"))
			{
				comObject_active = true;
				activeByDefault_bool = true;
			}
			else
			{
				comObject_active = false;
				activeByDefault_bool = false;
			}


			sNumber = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "number");
			// Convert.ToInt16 throws FormatException on non-numeric text and OverflowException
			// outside -32768..32767, unlike the TryParse calls elsewhere that fall back to 0.
			comObject_number = Convert.ToInt16(sNumber);


			dpt_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "dpt");
			dpt = create_DPT(dpt_xml);


			nam = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "name");
			comObject_name = nam;

			description = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "description");
			comObject_description = description;



			// Help text is not read from the catalogue. It is always empty here.
			help = "";

			conversion_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "conversion");
			conversion = create_Conversion(dialog, conversion_xml);





			// Transitivity stays true, connection to an application stays false, and transmission
			// priority is always low. None of these is read from the XML.
			SettingComObj retSettingComObj = new SettingComObj(
																													Constants.settings,
																													channel,
																													comObject_active,
																													activeByDefault_bool,
																													comObject_name,
																													dpt,
																													comObject_number,
																													0,
																													comObject_description,
																													help,
																													conversion,
																													comObject_isTransitive,
																													comObject_canTransmit,
																													comObject_canReceive,
																													comObject_isHidden,
																													canBeConnectedToApplication,
																													EtecTransmissionPriority.etecTransmissionPriorityLow);
			return retSettingComObj;
		}


		/// <summary>
		/// Multi-language twin of create_ComObject with the same direction, active and number
		/// rules. The name and description come from translations, and help is an empty
		/// MultiLanguageText.
		/// </summary>
		public SettingComObj_v2 create_ComObject_v2(configuration dialog, SettingChannel_v2 channel, XmlElement comObject_xml)
		{
			string activeByDefault;
			bool activeByDefault_bool;
			bool comObject_active;
			string sNumber;
			short comObject_number;
			XmlElement dpt_xml;
			SettingDPT dpt = null;
			MultiLanguageText comObject_name;
			MultiLanguageText comObject_description;
			MultiLanguageText help;

			XmlElement conversion_xml;
			SettingConversion conversion = null;

			bool comObject_isTransitive = true;
			bool comObject_canTransmit, comObject_canReceive, comObject_isHidden;
			bool canBeConnectedToApplication = false;

			if (channel.directionKNXtoENO)
			{
				comObject_canTransmit = false; comObject_canReceive = true; comObject_isHidden = false;
			}
			else
			{
				comObject_canTransmit = true; comObject_canReceive = false; comObject_isHidden = true;
			}

			activeByDefault = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "activeByDefault");
			if (activeByDefault.Equals("1"))
			{
				comObject_active = true;
				activeByDefault_bool = true;
			}
			else
			{
				comObject_active = false;
				activeByDefault_bool = false;
			}


			sNumber = checkAndGet_onlyOneDirectChildWithTagName(ref comObject_xml, "number");
			// Same Convert.ToInt16 rules as the single-language version: bad or out-of-range
			// numbers throw instead of defaulting.
			comObject_number = Convert.ToInt16(sNumber);


			dpt_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "dpt");
			dpt = create_DPT(dpt_xml);

			comObject_name = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref comObject_xml, "name");
			comObject_description = checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref comObject_xml, "description");


			help = new MultiLanguageText();


			conversion_xml = checkAndGet_onlyOneDirectChildWithTagNameElement(ref comObject_xml, "conversion");
			conversion = create_Conversion(dialog, conversion_xml);




			SettingComObj_v2 retSettingComObj_v2 = new SettingComObj_v2(
																																	Constants.settings,
																																	channel,
																																	comObject_active,
																																	activeByDefault_bool,
																																	comObject_name,
																																	dpt,
																																	comObject_number,
																																	0,
																																	comObject_description,
																																	help,
																																	conversion,
																																	comObject_isTransitive,
																																	comObject_canTransmit,
																																	comObject_canReceive,
																																	comObject_isHidden,
																																	canBeConnectedToApplication,
																																	EtecTransmissionPriority.etecTransmissionPriorityLow);

			return retSettingComObj_v2;
		}



		/// <summary>
		/// Walks from the profiles element to the role matching rorg, func, type, variant and the
		/// EnOcean-active flag. It then returns the comObject children of that role's tx channel
		/// when directionIsKnxToEno is true, otherwise of its rx channel.
		/// </summary>
		public SortedList getListOfComObjects_xml(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, bool directionIsKnxToEno, XmlDocument xDoc)
		{
			XmlElement profilesNode = get_profiles(dialog, xDoc);
			XmlElement roleNode = get_role(dialog, profilesNode, rorg, func, type, variant, knxEnoIsEnoActive);

			XmlElement channelNode;
			if (directionIsKnxToEno)
			{
				channelNode = get_txChannel(dialog, roleNode);
			}
			else
			{
				channelNode = get_rxChannel(dialog, roleNode);
			}

			SortedList listOf_comObjects = getDirectChildsWithTagName(channelNode, "comObject");

			return listOf_comObjects;
		}

		/// <summary>
		/// Returns the userControl children of the matched role. When the role has no userControls
		/// element, it returns an empty list, so callers simply loop zero times.
		/// </summary>
		public SortedList getListOfUserControls_xml(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
		{
			XmlElement profilesNode = get_profiles(dialog, xDoc);
			XmlElement roleNode = get_role(dialog, profilesNode, rorg, func, type, variant, knxEnoIsEnoActive);

			XmlElement userControlsNode = checkAndGet_onlyOneDirectChildWithTagNameElement(ref roleNode, "userControls");
			SortedList listOf_userControls = new SortedList();
			if (userControlsNode != null) listOf_userControls = getDirectChildsWithTagName(userControlsNode, "userControl");
			return listOf_userControls;
		}

		/// <summary>
		/// Returns the group children of the role's comObjectGroups element. When that element is
		/// absent, it returns an empty list, so incrustGroups adds nothing.
		/// </summary>
		public SortedList getListOfComObjectGroups_xml(configuration dialog, byte rorg, byte func, byte type, string variant, bool knxEnoIsEnoActive, XmlDocument xDoc)
		{
			XmlElement profilesNode = get_profiles(dialog, xDoc);
			XmlElement roleNode = get_role(dialog, profilesNode, rorg, func, type, variant, knxEnoIsEnoActive);

			XmlElement groupsNode = checkAndGet_onlyOneDirectChildWithTagNameElement(ref roleNode, "comObjectGroups");
			SortedList listOf_comObjGroups = new SortedList();
			if (groupsNode != null) listOf_comObjGroups = getDirectChildsWithTagName(groupsNode, "group");
			return listOf_comObjGroups;
		}

	}
}
