/*
 * Validates the device-profile XML tree level by level and answers questions about the profile
 * types a device uses. check_profiles walks every rorg, check_rorg every func, check_func every
 * type, and check_type its directions and roles. Each check returns false on the first problem
 * after writing a message that names the offending element and a bracketed path built while
 * descending. Each loop collects the numbers already accepted at its level, so a duplicate is
 * caught when it is reached. The isRocker and isBidir overloads classify a device from its EEP
 * implementations, its byte numbers or its type element.
 */
using System; 
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JaldeLor.Model;

namespace JaldeLor
{
	public partial class DeviceCatalogue
	{
        #region getGeneralChildsWithTagName
        /// <summary>
        /// Uses GetElementsByTagName, which matches descendants at any depth, not only direct
        /// children; the getDirectChildsWithTagName calls further down are used where only direct
        /// children should count.
        /// </summary>
        public XmlNodeList getGeneralChildsWithTagName(XmlElement container, string tagName)
		{
			XmlNodeList result=container.GetElementsByTagName(tagName);
            return result;
		} 
		public XmlNodeList getGeneralChildsWithTagName(XmlNode container, string tagName)
		{
			// The cast throws InvalidCastException unless container is actually an element, so
			// callers must not pass a document or text node.
			XmlNodeList result=((XmlElement)container).GetElementsByTagName(tagName);
            return result;
		}
		#endregion
		
		#region check_releaseDate
		/// <summary>
		/// Year, month and day are each required exactly once and checked in that order; the first
		/// missing, repeated or badly formatted one stops the check with its own message.
		/// </summary>
		public bool check_releaseDate(configuration dialog, string in_path, XmlElement releaseDate_xml)
		{
			string path=in_path;
			string tagName="year";
			string year=this.checkAndGet_onlyOneDirectChildWithTagName(ref releaseDate_xml, tagName);
			if(year==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(year , 1, 4,4))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			tagName="month";
			string month=this.checkAndGet_onlyOneDirectChildWithTagName(ref releaseDate_xml, tagName);
			if(month==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(month , 1, 1,2))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			tagName="day";
			string day=this.checkAndGet_onlyOneDirectChildWithTagName(ref releaseDate_xml, tagName);
			if(day==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(day , 1, 1,2))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			return true;
		}
		#endregion
		
		#region check_minFWversion
		/// <summary>
		/// Both parts must pass check_format and also decode to at most 0x0F, so each fits in four
		/// bits.
		/// </summary>
		public bool check_minFWversion(configuration dialog, string in_path, XmlElement minFWversion_xml)
		{
			string path=in_path;
			string tagName="mainNumber";
			string mainNumber=this.checkAndGet_onlyOneDirectChildWithTagName(ref minFWversion_xml, tagName);
			if(mainNumber==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(mainNumber , 2, 1,1))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			else if(this.convert_oneByteText_to_byte(mainNumber)>0x0F)
			{
				dialog.write_stdout_line("\""+tagName+"\" cannot be hihgher than \"0x0F\"!");
				return false;
			}
			
			tagName="subNumber";
			string subNumber=this.checkAndGet_onlyOneDirectChildWithTagName(ref minFWversion_xml, tagName);
			if(subNumber==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(subNumber , 2, 1,1))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			else if(this.convert_oneByteText_to_byte(subNumber)>0x0F)
			{
				dialog.write_stdout_line("\""+tagName+"\" cannot be hihgher than \"0x0F\"!");
				return false;
			}
			return true;
		}
		#endregion
		
		#region check_version
		/// <summary>
		/// Checks main, sub and sub-sub numbers in order, then only requires that exactly one
		/// EEP_URL element exists; its content is not inspected.
		/// </summary>
		public bool check_version(configuration dialog, string in_path, ref XmlElement version_xml)
		{
			string path=in_path;
			string tagName="mainNumber";
			string mainNumber=this.checkAndGet_onlyOneDirectChildWithTagName(ref version_xml, tagName);
			if(mainNumber==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(mainNumber , 2, 1,1))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			tagName="subNumber";
			string subNumber=this.checkAndGet_onlyOneDirectChildWithTagName(ref version_xml, tagName);
			if(subNumber==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(subNumber , 2, 1,1))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			tagName="subSubNumber";
			string subSubNumber=this.checkAndGet_onlyOneDirectChildWithTagName(ref version_xml, tagName);
			if(subSubNumber==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(subSubNumber , 2, 1,1))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			tagName="EEP_URL";
			XmlElement EEP_URL_xml=this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref version_xml, tagName);
			if(EEP_URL_xml==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			return true;
		}
		#endregion
		
		#region check_LUTs_map
		/// <summary>
		/// Validates every direct LUT child and rejects repeated LUT numbers across the map. An
		/// empty map passes, unlike check_profiles, which requires at least one rorg.
		/// </summary>
		public bool check_LUTs_map(configuration dialog, string in_path, XmlElement LUTs_map_xml)
		{
			string path=in_path;
			string tagName="LUT";
			SortedList LUT_xmls=this.getDirectChildsWithTagName(LUTs_map_xml, tagName);
			// Holds the number strings of LUTs already accepted, keyed by a running index, so
			// check_LUT can look for duplicates by value.
			SortedList numbers=new SortedList();
			int i = 0;
            foreach(XmlElement LUT_xml in LUT_xmls.Values)
			{
				// Copied into a local because a foreach iteration variable cannot be passed by ref
				// to checkAndGet_onlyOneDirectChildWithTagName.
				XmlElement LUT_xmlattach=LUT_xml;
				if(!this.check_LUT(dialog, path+"\\"+tagName, LUT_xml, numbers))
				{
					dialog.write_stdout_line("\""+tagName+"\" element is wrong!");
					return false;
				}
				else
				{
					string number=this.checkAndGet_onlyOneDirectChildWithTagName(ref LUT_xmlattach, "number");
					// Added only after check_LUT succeeds, so a LUT is never compared against its
					// own number; numbers are compared as text, not decoded bytes.
					numbers.Add(i++, number);
				}
			}
			return true;
		}
		#endregion

		#region check_profiles
		/// <summary>
		/// Entry point of the profile tree check: at least one rorg is required, and each rorg is
		/// validated against the rorg numbers accepted before it.
		/// </summary>
		public bool check_profiles(configuration dialog, string in_path, XmlElement profiles_xml, XmlDocument xDoc)
		{
			string path=in_path;
			string tagName="rorg";
			SortedList rorgs=this.getDirectChildsWithTagName(profiles_xml, tagName);
			if(rorgs.Count==0)
			{
				dialog.write_stdout_line("There is no \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			SortedList listOf_rorg_numbers=new SortedList();
			int i = 0;
			foreach(XmlElement rorg in rorgs.Values)
			{
				XmlElement rorg_attach=rorg;
				if(!this.check_rorg(dialog, path+"\\"+tagName, ref rorg_attach, listOf_rorg_numbers, xDoc))
				{
					dialog.write_stdout_line("\""+tagName+"\" element is wrong!");
					return false;
				}
				else
				{
					// The rorg number is stored as its raw text, so duplicates in check_rorg are
					// found by string equality.
					listOf_rorg_numbers.Add(i++, this.checkAndGet_onlyOneDirectChildWithTagName(ref rorg_attach, "number"));
				}
			}
			return true;
		}
		#endregion
		
        #region convert and get_activeRows array of bytes method
        /// <summary>
        /// Skips the first two characters (the "0x" prefix that convert_byte_to_oneByteText writes)
        /// and decodes the next two through configuration.getBytes_from_spaceString, returning its
        /// first byte; for example "0x08" gives 8.
        /// </summary>
        public byte convert_oneByteText_to_byte(string byteText)
		{
            return configuration.getBytes_from_spaceString(byteText.Substring(2, 2))[0];
        }
        /// <summary>
        /// Inverse of convert_oneByteText_to_byte: prefixes "0x" to the text the dialog produces
        /// for a one-byte array.
        /// </summary>
        public string convert_byte_to_oneByteText(configuration dialog, byte inByte)
        {
			byte[] temp=new Byte[]{inByte};
			string result="0x";
			result+=dialog.getSpaceString_from_dataBytes(temp);
            return result;
        }
		/// <summary>
		/// activeRows is stored as one-byte text, so this is only the byte decode widened to int.
		/// </summary>
		public int get_activeRows(configuration dialog, string activeRows_xml)
		{
			byte result=convert_oneByteText_to_byte(activeRows_xml);
			return result;
		}
		#endregion
		
        #region check_LUT
        /// <summary>
        /// The path carries "[x]" until the number has been read and accepted, then it is rebuilt
        /// with the real number so later messages point to the exact LUT.
        /// </summary>
        public bool check_LUT(configuration dialog, string in_path, XmlElement LUT_xml, SortedList in_listOfLUTs)
		{
			string path=in_path+"[x]";
			string tagName="number";
			string number=this.checkAndGet_onlyOneDirectChildWithTagName(ref LUT_xml, tagName);
			if(number==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(number, 1, 0,4))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			else if(in_listOfLUTs.ContainsValue(number))
			{
				dialog.write_stdout_line("\"number\" "+number+" is already used by another \"LUT\"!");
				return false;
			}
			
			path=in_path+"["+number+"]";
			tagName="activeRows";
			string activeRows=this.checkAndGet_onlyOneDirectChildWithTagName(ref LUT_xml, tagName);
			if(activeRows==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(activeRows, 2, 4,4))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			// For example "0x03" gives 3, so row0, row1 and row2 must each appear exactly once;
			// any value above 8 is rejected before rows are checked.
			int rowsNr=get_activeRows(dialog, activeRows);
			if(rowsNr>8)
			{
				dialog.write_stdout_line(tagName+ " number is too high! Maximum: "+8);
				return false;
			}
			// Only rows below the active count are required; extra row elements beyond it are not
			// examined here.
			for(int i = 0; i < rowsNr; i++)
			{
				string rowTagName="row"+i;
				XmlElement row=this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref LUT_xml, rowTagName);
				if(row==null)
				{
					dialog.write_stdout_line("There is not only one \""+rowTagName+"\" element in \""+path+"\"!");
					return false;
				}
				else if(!this.check_LUT_row(dialog, path+"\\"+rowTagName, row))
				{
					dialog.write_stdout_line("\""+rowTagName+"\" element is wrong!");
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Each row must hold exactly one column0 and one column1 in the same four-character
		/// format; other children are not examined.
		/// </summary>
		public bool check_LUT_row(configuration dialog, string in_path, XmlElement row_xml)
		{
			string path=in_path;
			for(int i=0; i<2; i++)
			{
				string columnTagName="column"+i;
				string column=this.checkAndGet_onlyOneDirectChildWithTagName(ref row_xml, columnTagName);
				if(column==null)
				{
					dialog.write_stdout_line("There is not only one \""+columnTagName+"\" element in \""+path+"\"!");
					return false;
				}
				else if(!this.check_format(column, 2, 4,4))
				{
					dialog.write_stdout_line("Format of \""+columnTagName+"\" is invalid in \""+path+"\"!");
					return false;
				}
			}
			return true;
		}
		#endregion
		
        #region check_rorg
        /// <summary>
        /// Order matters: the number is read and deduplicated first, so the remaining messages can
        /// show the "[number]" path. Then description, dataSizeInBits and at least one func are
        /// required.
        /// </summary>
        public bool check_rorg(configuration dialog, string in_path, ref XmlElement rorg_xml, SortedList in_listOfRorgNumbers, XmlDocument xDoc)
		{
			string path=in_path;
			string tagName="number";
			string number=this.checkAndGet_onlyOneDirectChildWithTagName(ref rorg_xml, tagName);
			if(number==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(number, 2, 4,4))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			else if(in_listOfRorgNumbers.ContainsValue(number))
			{
				dialog.write_stdout_line("\"number\" "+number+" is already used by another \"rorg\" in "+path+"!");
				return false;
			}
			path=path+"["+number+"]";
			tagName="description";
			// Description only has to exist once; its text is not validated.
			string description=this.checkAndGet_onlyOneDirectChildWithTagName(ref rorg_xml, tagName);
			if(description==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			
			tagName="dataSizeInBits";
			string dataSizeInBits=this.checkAndGet_onlyOneDirectChildWithTagName(ref rorg_xml, tagName);
			if(dataSizeInBits==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(dataSizeInBits, 1, 1,2))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			
			tagName="func";
			SortedList funcs=this.getDirectChildsWithTagName(rorg_xml, tagName);
			if(funcs.Count==0)
			{
				dialog.write_stdout_line("There is no \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			// Unlike the rorg list, funcs are deduplicated by decoded byte value, so numbers are
			// compared as bytes, not as strings.
			SortedList listOf_func_numbers=new SortedList();
			int i = 0;
			foreach(XmlElement func in funcs.Values)
			{
				XmlElement func_attach=func;
				if(!this.check_func(dialog, path+"\\"+tagName, ref func_attach, listOf_func_numbers, xDoc))
				{
					dialog.write_stdout_line("\""+tagName+"\" element is wrong!");
					return false;
				}
				else
				{
					// Safe to decode here because check_func has already passed this number
					// through check_format.
					byte funcNr=convert_oneByteText_to_byte(this.checkAndGet_onlyOneDirectChildWithTagName(ref func_attach, "number"));
					listOf_func_numbers.Add(i++, funcNr);
				}
			}
			return true;
		}
		#endregion
		
		#region check_func
		/// <summary>
		/// A func is valid when its number is well formatted and unused in its rorg, it has a
		/// description, and every direct type child passes check_type.
		/// </summary>
		public bool check_func(configuration dialog, string in_path, ref XmlElement func_xml, SortedList in_listOfFuncNumbers, XmlDocument xDoc)
		{
			string path=in_path;
			string tagName="number";
			string number=this.checkAndGet_onlyOneDirectChildWithTagName(ref func_xml, tagName);
			if(number==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(number, 2, 4,4))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			else if(in_listOfFuncNumbers.ContainsValue(convert_oneByteText_to_byte(number)))
			{
				dialog.write_stdout_line("number "+number+" is already used by another \"func\" in "+path+"!");
				return false;
			}
			path=path+"["+number+"]";
			tagName="description";
			string description=this.checkAndGet_onlyOneDirectChildWithTagName(ref func_xml, tagName);
			if(description==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			tagName="type";
			SortedList types=this.getDirectChildsWithTagName(func_xml, tagName);
			if(types.Count==0)
			{
				dialog.write_stdout_line("There is no \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			// Types are unique by the pair of number and variant, so two types may share a number
			// if their variants differ.
			SortedList<int, TypeVariantPair> listOf_type_var=new SortedList<int, TypeVariantPair>();
			int i = 0;
			foreach(XmlElement type in types.Values)
			{
				XmlElement type_attach=type;
				if(!this.check_type(dialog, path+"\\"+tagName, ref type_attach, listOf_type_var, xDoc))
				{
					dialog.write_stdout_line("\""+tagName+"\" element is wrong!");
					return false;
				}
				else
				{
					string typeNr=this.checkAndGet_onlyOneDirectChildWithTagName(ref type_attach, "number");
					string variant=this.checkAndGet_onlyOneDirectChildWithTagName(ref type_attach, "variant");
					listOf_type_var.Add(i++, new TypeVariantPair(convert_oneByteText_to_byte(typeNr), variant));
				}
			}
			return true;
		}
		#endregion
		
		#region check_type
		/// <summary>
		/// Checks number and variant first, rejects a pair already used in the same func, then
		/// extends the path with both and requires a description, directions, a retriggerTXchan
		/// (for bidirectional types only) and roles.
		/// </summary>
		public bool check_type(configuration dialog, string in_pah, ref XmlElement type_xml, SortedList<int, TypeVariantPair> in_listOfTypeVariantsPairs, XmlDocument xDoc)
		{
			string path=in_pah;
			string tagName="number";
			string number=this.checkAndGet_onlyOneDirectChildWithTagName(ref type_xml, tagName);
			if(number==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_format(number, 2, 4,4))
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"!");
				return false;
			}
			tagName="variant";
			string variant=this.checkAndGet_onlyOneDirectChildWithTagName(ref type_xml, tagName);
			if(variant==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(variant.Length < 1)
			{
				dialog.write_stdout_line("Format of \""+tagName+"\" is invalid in \""+path+"\"! (at least 1 char)");
				return false;
			}
			TypeVariantPair typeVariantPair=new TypeVariantPair(convert_oneByteText_to_byte(number), variant);
			// Whether a pair counts as already used depends on how TypeVariantPair compares its
			// number and variant.
			if(in_listOfTypeVariantsPairs.ContainsValue(typeVariantPair))
			{
				dialog.write_stdout_line("\"number\" '"+number+"' with \"variant\" '"+variant+"' are already used by another \"type\" in "+path+"!");
				return false;
			}
			path=path+"["+number+"]";
			path=path+"[var="+variant+"]";
			tagName="description";
			string description=this.checkAndGet_onlyOneDirectChildWithTagName(ref type_xml, tagName);
			if(description==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			tagName="directions";
			XmlElement directions_xml=this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref type_xml, tagName);
			if(directions_xml==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_directions(dialog, path+"\\"+tagName, ref directions_xml, xDoc))
			{
				dialog.write_stdout_line("\""+tagName+"\" element is wrong!");
				return false;
			}
			
						
			// only bidir (1 & 2)
			tagName="retriggerTXchan";
			// Read before the bidirectional test so the same lookup result serves both the
			// presence and the value checks below.
			string retriggerTXchan=this.checkAndGet_onlyOneDirectChildWithTagName(ref type_xml, tagName);
			// isBidir re-reads the directions element already validated above and needs both
			// direction "1" and "2"; for other types retriggerTXchan may be missing, repeated or
			// any value.
			if(isBidir(dialog, type_xml))
			{
				if(retriggerTXchan==null)
				{
					dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
					return false;
				}
				if(retriggerTXchan!="0" && retriggerTXchan!="1")
				{
					dialog.write_stdout_line("\""+tagName+"\" is neither \"0\" nor \"1\"!");
					return false;
				}
			}
			
			tagName="roles";
			XmlElement roles_xml=this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref type_xml, tagName);
			if(roles_xml==null)
			{
				dialog.write_stdout_line("There is not only one \""+tagName+"\" element in \""+path+"\"!");
				return false;
			}
			else if(!this.check_roles(dialog, path+"\\"+tagName, ref roles_xml, xDoc))
			{
				dialog.write_stdout_line("\""+tagName+"\" element is wrong!");
				return false;
			}
			return true;
		}
		#endregion
		
		#region method for isRocker
		/// <summary>
		/// Looks through every EEP implementation of the device and returns true as soon as one is
		/// a rocker; an empty list gives false.
		/// </summary>
		public bool isRocker(configuration dialog, DeviceNode deviceNode)
		{
			SortedList EEProfilesInDevice=getListOf_DeviceEEPimplementations(dialog, deviceNode.DeviceXml);
			foreach(DeviceEEPimplementation deviceEEPimp in EEProfilesInDevice.Values)
			{
				if(isRocker(dialog, deviceEEPimp))
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// For each EEP implementation, resolves its rorg, func and type/variant elements in the
		/// profiles of Constants.xDoc and returns true on the first bidirectional type; no match or
		/// no implementations gives false.
		/// </summary>
		public bool isBidir(configuration dialog, DeviceNode deviceNode)
		{
			SortedList EEProfilesInDevice=getListOf_DeviceEEPimplementations(dialog, deviceNode.DeviceXml);
			foreach(DeviceEEPimplementation deviceEEPimp in EEProfilesInDevice.Values)
			{
				XmlElement rorg=get_rorg(dialog, get_profiles(dialog, Constants.xDoc), deviceEEPimp.Rorg);
				XmlElement func=get_func(dialog, rorg, deviceEEPimp.Func);
				XmlElement type=get_type(dialog, func, deviceEEPimp.Type, deviceEEPimp.Variant);
				if(isBidir(dialog, type))
					return true;
			}
			return false;
		}
		
		// Rocker Switch (RPS) that must define bidir behavior:
		public bool isRocker(configuration dialog, byte rorg, byte func, byte type)
		{
			// The type argument plays no part in the result; for example rorg 0xF6 with func 2
			// gives true, while rorg 0xF6 with func 4 gives false.
			byte[] rockerRorgs=new byte[]{0xF6};
			byte[] funcs=new byte[]{1, 2, 3};
			for(int i=0; i<rockerRorgs.Length; i++)
			{
				for(int j=0; j<funcs.Length; j++)
				{
					if(rorg==rockerRorgs[i] && func==funcs[j])
						 return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Passes the implementation's rorg, func and type to the byte overload.
		/// </summary>
		public bool isRocker(configuration dialog, DeviceEEPimplementation eepImp)
		{
			return isRocker(dialog, eepImp.Rorg, eepImp.Func, eepImp.Type);
		}
		
		/// <summary>
		/// A type is bidirectional only if it has exactly one directions element that contains both
		/// direction "1" and direction "2"; a missing or repeated directions element gives false.
		/// </summary>
		public bool isBidir(configuration dialog, XmlElement type_xml)
		{
			XmlElement directions_xml=this.checkAndGet_onlyOneDirectChildWithTagNameElement(ref type_xml, "directions");
			if(directions_xml != null)
			{
				XmlElement direction1=get_direction(directions_xml, "1");
				XmlElement direction2=get_direction(directions_xml, "2");
				if(direction1 != null && direction2 != null)
				{
					return true;
				}
				else
					return false;
			}
			else
				return false;
		}
		
		/// <summary>
		/// Climbs three parents, directions to type to func to rorg, so the element must sit at
		/// that depth. Each cast throws InvalidCastException if a parent is not an element, such as
		/// the document itself.
		/// </summary>
		public XmlElement get_currentRorg(XmlElement directions_xml)
		{
			XmlElement type=(XmlElement)directions_xml.ParentNode;
			XmlElement func=(XmlElement)type.ParentNode;
			XmlElement rorg=(XmlElement)func.ParentNode;
			return rorg;
		}
		#endregion
	}
}
