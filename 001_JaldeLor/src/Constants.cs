/*
 * Holds the tool's shared numbers and strings: function return codes, communication-object length
 * codes, channel and device limits, and the interface-object property protocol. That protocol
 * covers property indices, data types, writeable flags, command codes and response byte layouts,
 * and the class also carries the tag names used to read the XML fact sheet. Alongside these
 * constants sit static fields that act as process-wide state: the loaded XML document, the current
 * device, the settings object, the display language, and the admin and device-kind flags. Every
 * reader sees and can change the same values, and nothing here synchronizes them. The branding
 * helpers derive the form icon, logo and window title from the executing assembly's company
 * attribute.
 */
using System;
using System.Text;
using EIBA.Interop.EtecFwk;
using EIBA.Interop.EtecDOM;
using System.Drawing;
using System.Xml;
using System.Reflection;
using EIBA.Hawk.Types;


namespace JaldeLor
{
    /// <summary>
    /// Shared protocol limits, command codes and fact-sheet tag names, plus process-wide static
    /// state (xDoc, _theDevice, settings, lang, IsAdmin, IsJalvirixDevice) that every user of this
    /// class sees and can change.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Shared XML document; as an uninitialized static it is null until some code assigns it,
        /// so readers must not assume it is loaded.
        /// </summary>
        public static XmlDocument xDoc;

        #region FUNCTION RETURN VALUES
            /// <summary>
            /// Status codes for methods that report success as an int: 0 means no error, -1 means
            /// error.
            /// </summary>
            public const int FuncRetVal_error = -1;
            public const int FuncRetVal_noError = 0;
        #endregion

        #region COMMON DESCRIPTORS
            /// <summary>
            /// A single dash marks an unused description or name slot; both constants hold the same
            /// text, so the two can't be told apart by value.
            /// </summary>
            public const string COdesc_unused = "-";
            public const string COname_unused = "-";
        #endregion

        #region COMOBJ
            // byte lengths (in case of CO length taking a whole number of bytes):
            public const short	CO_length_1bit  = 0;
            /// <summary>
            /// Sub-byte lengths are coded as bit count minus one, e.g. 3 bits gives 2 and 7 bits
            /// gives 6. Byte lengths continue the sequence from 7, so the codes are ordinals, not
            /// sizes: 4 bytes is 10, but 6 bytes is 11 and 14 bytes is 14.
            /// </summary>
            public const short	CO_length_2bits = 1;
            public const short	CO_length_3bits = 2;
            public const short	CO_length_4bits = 3;
            public const short	CO_length_5bits = 4;
            public const short	CO_length_6bits = 5;
            public const short	CO_length_7bits = 6;  
            public const short	CO_length_1byte   = 7;
            public const short	CO_length_2bytes  = 8;
            public const short	CO_length_3bytes  = 9;
            public const short	CO_length_4bytes  = 10;
            public const short	CO_length_6bytes  = 11;
            public const short	CO_length_8bytes  = 12;
            public const short	CO_length_10bytes  = 13;
            public const short	CO_length_14bytes  = 14;
            /// <summary>
            /// The last code, 15, stands for variable-length data, so every length code fits in
            /// four bits.
            /// </summary>
            public const short	CO_length_varData  = 15;    
            // amount of ComObjs:
            public const short CO_AMOUNT = 253;
        #endregion

        #region DEVICE

            /// <summary>
            /// Each channel direction and the commercial channel list allow 32 entries, while the
            /// device list below allows 64.
            /// </summary>
            public const short MAX_ENOtoKNX_CHANNELS = 32;

            public const short MAX_RX_CHANNELS = 32;

            public const short MAX_KNXtoENO_CHANNELS = 32;

            public const short MAX_TX_CHANNELS = 32;

            public const short MAX_COMERCIAL_CHANNELS = 32;

            public const short MAX_DEVICES = 64;

            /// <summary>
            /// The device object shared across the process; nothing here sets it, so it is null
            /// until assigned.
            /// </summary>
            public static IDevice _theDevice;

            public const int MAX_FIELDS_PER_EEP = 15;

            /// <summary>
            /// Five chip IDs per rx channel at SettingChipID.BytesPerChipID = 4 bytes each gives 20
            /// bytes of ID data per channel.
            /// </summary>
            public const int CHIPIDS_PER_RX_CHANNEL = 5;

            /// <summary>
            /// Together with MAX_COLUMNS_PER_LUT, a lookup table spans at most 8 rows by 2 columns,
            /// i.e. 16 cells.
            /// </summary>
            public const int MAX_ROWS_PER_LUT = 8;

            public const int MAX_COLUMNS_PER_LUT = 2;

            /// <summary>
            /// Four scale values, the same count as the four case0b00 to case0b11 scaling-factor
            /// tags further down.
            /// </summary>
            public const int DEPFIELD_SCALE_VALUES = 4;

            /// <summary>
            /// Shared settings object, null until assigned.
            /// </summary>
            public static Settings_v2 settings;

            /// <summary>
            /// Static bool, so it starts false until some code sets it.
            /// </summary>
            public static bool IsJalvirixDevice;

        #endregion

        #region BOOLEANS IN XML
            /// <summary>
            /// Booleans are stored in the XML as the integers 0 and 1.
            /// </summary>
            public const int  t_boolean_False = 0;
            public const int  t_boolean_True = 1;       
        #endregion

        #region ERROR MESSAGES
            public const string error_msg_CO_not_found = "No s'ha trobat el CO!";
        #endregion

        #region NAMES FOR CONTEXT MENUS
            public const string	ChannelContextMenu_name = "ChannelContextMenu";
            public const string	DeviceContextMenu_name = "DeviceContextMenu";
            public const string	ComObjectContextMenu_name = "ComObjectContextMenu";
        #endregion

        #region BSTRTEXT
            public const string bstrText_for_settings = "IBOXKNXENOA1_settings";
        #endregion



        #region CHANNEL/DEVICE/COMOBJECT NAME SIZE LIMITS
            /// <summary>
            /// Channel and communication-object names share the bounds 5 and 20, while device names
            /// have a lower upper bound of 15.
            /// </summary>
            public const int channelNameLength_min = 5;
            public const int channelNameLength_max = 20;

            public const int comObjNameLength_min = 5;
            public const int comObjNameLength_max = 20;

			public const int deviceNameLength_min = 5;
			public const int deviceNameLength_max = 15;
        #endregion

        #region OTHERS
            public const bool	comObjectFlagDefault = true;
        #endregion



		#region ETS CUSTOM PROPERTIES SET-UP
			
			/// <summary>
			/// An interface object is capped at 10 bytes and sits at object index 4.
			/// MaxRetriesPerDataBlock caps the retries for one data block at 10.
			/// </summary>
			public const int INTERFACEOBJECT_MAX_BYTES = 10;
			public const byte InterfaceObjectIndex = 4;

			public const int MaxRetriesPerDataBlock = 10;

			#region PROPERTIES DATA DIMENSIONS

				public const EibPropertyDataTypes CommandDataType = EibPropertyDataTypes.t_ShortString; // 2 first bytes: DataByte length; 3rd byte: command code.
				public const EibPropertyDataTypes ParametersDataType = EibPropertyDataTypes.t_Memory; // 2 first bytes: DataByte length; next bytes: parameters.
				public const EibPropertyDataTypes StartDataType = EibPropertyDataTypes.t_ShortString; // 2 first bytes: DataByte length; 3rd byte: command code (unlock).
				public const EibPropertyDataTypes StatusDataType = EibPropertyDataTypes.t_ShortString; // 2 first bytes: DataByte length; 3rd byte: responser status code.
				public const EibPropertyDataTypes ResponseDataType = EibPropertyDataTypes.t_Memory; // 2 first bytes: DataByte length; next bytes: response data.

			#endregion
			#region PROPERTIES INDEX

				/// <summary>
				/// The indices run consecutively from 201 in the same order as the data types above
				/// and the writeable flags below, so the three tables line up property by property.
				/// </summary>
				public const byte CommandPropertyIndex   = 201;
				public const byte ParametersPropertyIndex= 202;
				public const byte StartPropertyIndex     = 203;
				public const byte StatusPropertyIndex    = 204;
				public const byte ResponsePropertyIndex  = 205;

			#endregion
			#region PROPERTIES MAX. SIZES

				/// <summary>
				/// The response payload holds at most 10 data bytes. The largest layout below,
				/// ReadRuntimeInfo2, fills exactly that: 4 + 4 + 1 + 1 bytes, ending at index 9.
				/// </summary>
				public const int   ResponsePropertyDataBytes = 10;

			#endregion
			#region PROPERTIES IS_WRITEABLE FLAGS

				/// <summary>
				/// Only command, parameters and start are writeable; status and response are
				/// read-only.
				/// </summary>
				public const bool CommandIsWriteable    = true;
				public const bool ParametersIsWriteable = true;
				public const bool StartIsWriteable      = true;
				public const bool StatusIsWriteable     = false;
				public const bool ResponseIsWriteable   = false;

			#endregion
			#region DEVICE COMMANDS

				/// <summary>
				/// Command codes lie between 32 and 40. Each _pars_MaxDataBytes or
				/// _resp_MaxDataBytes value caps the data bytes one call carries, e.g. a flash
				/// write moves at most 7 bytes per block.
				/// </summary>
				public const byte StartStopDiagnosisMode_cmd = 38; //  (start / stop device)
				public const byte WriteFlashData_cmd = 32; // (loads flash block)
				public const byte WriteFlashData_cmd_pars_MaxDataBytes = 7;
				public const byte WriteResourceItem_cmd = 34;
				public const byte WriteResourceItem_cmd_pars_MaxDataBytes = 6;
				public const byte ReadResourceItem_cmd = 35;
				/// <summary>
				/// The request limit of 4 bytes is separate from the response limit of 9 data
				/// bytes, which fits within the 10-byte response property.
				/// </summary>
				public const byte ReadResourceItem_cmd_MaxBytes = 4;
				public const byte ReadResourceItem_cmd_resp_MaxDataBytes = 9;
				public const byte WriteTeachIn_cmd = 37;
				public const byte LearnGateway_cmd = 36;
				public const byte ReadRuntimeInfo_cmd = 39;
				/// <summary>
				/// ReadRuntimeInfo response: base ID in bytes 0-3 and chip ID in bytes 4-7, each 4
				/// bytes long, the same size as a SettingChipID.
				/// </summary>
				public const byte ReadRuntimeInfo_cmd_resp_chipID_idx = 4;
				public const byte ReadRuntimeInfo_cmd_resp_chipID_size = 4;
				public const byte ReadRuntimeInfo_cmd_resp_baseID_idx = 0;
				public const byte ReadRuntimeInfo_cmd_resp_baseID_size = 4;
				public const byte ReadRuntimeInfo2_cmd = 40;
				/// <summary>
				/// ReadRuntimeInfo2 response: application version in bytes 0-3, API version in 4-7,
				/// step code in byte 8 and frequency in byte 9. Each index equals the previous
				/// index plus its size.
				/// </summary>
				public const byte ReadRuntimeInfo2_cmd_resp_appVersion_idx = 0;
				public const byte ReadRuntimeInfo2_cmd_resp_appVersion_size = 4;
				public const byte ReadRuntimeInfo2_cmd_resp_APIversion_idx = 4;
				public const byte ReadRuntimeInfo2_cmd_resp_APIversion_size = 4;
				public const byte ReadRuntimeInfo2_cmd_resp_stepCode_idx = 8;
				public const byte ReadRuntimeInfo2_cmd_resp_stepCode_size = 1;
				public const byte ReadRuntimeInfo2_cmd_resp_frequency_idx = 9;
				public const byte ReadRuntimeInfo2_cmd_resp_frequency_size = 1;
				public const byte MODE_0x01 = 0x01;
				public const byte RPS = 0xF6;
				public const byte ONE_BS = 0xD5;
				public const byte FOUR_BS = 0xA5;
				
				#endregion
			#region LNK FILE / FACT SHEETS

				public const string LNKFileName = "catalogueStore.lnk";
				/// <summary>
				/// Display language used wherever text is resolved by language; for example,
				/// SettingSubSubGroup_v2 reads it for its base name and in ToString. It defaults to
				/// "en", and since it is static, a change affects every later lookup.
				/// </summary>
				public static string lang = "en";

			#endregion
			#region ID's USED IN XML FACT SHEET

				#region EEPtoDPTs_map
                /// <summary>
                /// Literal element names looked up when reading the XML fact sheet.
                /// </summary>
                public const string XML_EEPtoDPTs_map_TagName = "EEPtoDPTs_map";
                #endregion
                #region EEP (related)
				    #region releaseDate
					/// <summary>
					/// A release date is split into separate year, month and day elements.
					/// </summary>
					public const string XML_releaseDate_TagName = "releaseDate";
					public const string XML_year_TagName = "year";
					public const string XML_month_TagName = "month";
					public const string XML_day_TagName = "day";
					#endregion

					#region version
					/// <summary>
					/// Versions are three-part: main, sub and sub-sub number elements.
					/// </summary>
					public const string XML_version_TagName = "version";
					public const string XML_mainNumber_TagName = "mainNumber";
					public const string XML_subNumber_TagName = "subNumber";
					public const string XML_subSubNumber_TagName = "subSubNumber";
					#endregion

					public const string XML_EEP_URL_TagName = "EEP_URL";
					
					public const string XML_minFWversion_TagName = "minFWversion";
					
					public const string XML_profiles_TagName = "profiles";
					public const string XML_rorg_TagName = "rorg";
					public const string XML_dataSizeInBits_TagName = "dataSizeInBits";
					public const string XML_func_TagName = "func";
					public const string XML_type_TagName = "type";

					public const string XML_number_TagName = "number";
					public const string XML_description_TagName = "description";

					public const string XML_retriggerTXchan_TagName = "retriggerTXchan";

					public const string XML_variant_TagName = "variant";

					#region directions
					public const string XML_directions_TagName = "directions";
					public const string XML_direction_TagName = "direction";
					public const string XML_field_TagName = "field";
					/// <summary>
					/// XML_name_TagName and XML_name_map_TagName both hold "name", so a lookup by
					/// tag name alone matches either one; they can only be told apart by their
					/// surrounding elements.
					/// </summary>
					public const string XML_name_TagName = "name";
					public const string XML_offset_TagName = "offset";
					public const string XML_size_TagName = "size";
					
					public const string XML_isLogicField_TagName = "isLogicField";
					public const string XML_weakVal_whenORed_TagName = "weakVal_whenORed";
					public const string XML_weakVal_whenANDed_TagName = "weakVal_whenANDed";

					public const string XML_defaultData_TagName = "defaultData";
					/// <summary>
					/// Default data is given as four separate byte elements, byte0 to byte3.
					/// </summary>
					public const string XML_byte0_TagName = "byte0";
					public const string XML_byte1_TagName = "byte1";
					public const string XML_byte2_TagName = "byte2";
					public const string XML_byte3_TagName = "byte3";
					#endregion
				#endregion

                #region device to EEPs mappings
                public const string XML_deviceToEEPs_map_TagName = "deviceToEEPs_map";

                    #region groups
                    /// <summary>
                    /// Device groups appear under either a toBeIntegrated or a toBeEmulated
                    /// element.
                    /// </summary>
                    public const string XML_toBeIntegrated_TagName = "toBeIntegrated";
                    public const string XML_toBeEmulated_TagName = "toBeEmulated";
                    public const string XML_group_TagName = "group";
                    #endregion
                public const string XML_device_TagName = "device";
                public const string XML_name_map_TagName = "name";
                public const string XML_isJalvirix_TagName = "isJalvirix";
                public const string XML_isPrioritary_TagName = "isPrioritary";
                public const string XML_deviceIsMainlyEnoActive_TagName = "deviceIsMainlyEnoActive";
                public const string XML_eepImplementation_TagName = "eepImplementation";
                public const string XML_deviceIsEnoActive_TagName = "deviceIsEnoActive";
                    public const string XML_roles_TagName = "roles";
                        public const string XML_KNXENOisEnoActive_TagName = "KNXENOisEnoActive";
                        public const string XML_KNXENOisEnoPassive_TagName = "KNXENOisEnoPassive";
                    public const string XML_txChannel_TagName = "txChannel";
                    public const string XML_rxChannel_TagName = "rxChannel";
                        public const string XML_comObject_TagName = "comObject"; 
                    #endregion
                #endregion

                public const string XML_activeByDefault_TagName = "activeByDefault";
			    public const string XML_dpt_TagName = "dpt";
			    public const string XML_sizeInBits_TagName = "sizeInBits";
                #region COnversions
                    #region EEP-devices
			            public const string XML_conversion_TagName = "conversion";
                           public const string XML_eepField_TagName = "eepField";
                           public const string XML_directionNumber_TagName = "directionNumber";
                           public const string XML_fieldNumber_TagName = "fieldNumber";
                            #region INPUT CONVERSION
                                public const string XML_preCast_TagName = "preCast";
                                    public const string XML_function_TagName = "function";
                                        public const string XML_relatedLUT_TagName = "relatedLUT";
                                    public const string XML_dependentFields_TagName = "dependentFields";
                                    public const string XML_function_byteCode_TagName = "byteCode";
                                    /// <summary>
                                    /// Next to its byteCode, a conversion function takes up to four
                                    /// parameter bytes, parameterByte0 to parameterByte3.
                                    /// </summary>
                                    public const string XML_parameterByte0_TagName = "parameterByte0";
                                    public const string XML_parameterByte1_TagName = "parameterByte1";
                                    public const string XML_parameterByte2_TagName = "parameterByte2";
                                    public const string XML_parameterByte3_TagName = "parameterByte3";
                            #endregion
                            #region OUTPUT CONVERSION
                                public const string XML_postCast_TagName = "postCast";
                                    #region function
				                        public const string XML_hasValidityMasterField_TagName = "hasValidityMasterField";
				                        public const string XML_hasScalingMasterField_TagName = "hasScalingMasterField";
					                        #region Scaling tables
						                        /// <summary>
						                        /// One factor per two-bit case from 0b00 to 0b11,
						                        /// four in all, matching DEPFIELD_SCALE_VALUES.
						                        /// </summary>
						                        public const string XML_case0b00_10BaseScalingFactor_TagName = "case0b00_10BaseScalingFactor";
						                        public const string XML_case0b01_10BaseScalingFactor_TagName = "case0b01_10BaseScalingFactor";
						                        public const string XML_case0b10_10BaseScalingFactor_TagName = "case0b10_10BaseScalingFactor";
						                        public const string XML_case0b11_10BaseScalingFactor_TagName = "case0b11_10BaseScalingFactor";
					                        #endregion
				                        public const string XML_userControls_TagName = "userControls";
				                        public const string XML_userControl_TagName = "userControl";
                                        public const string XML_text_TagName = "text";
                                        public const string XML_lowDataSizeInBits_TagName = "lowDataSizeInBits";
                                        public const string XML_userControlType_TagName = "userControlType";
                                            public const string XML_dropDown_TagName = "dropDown";
                                            public const string XML_textBox_TagName = "textBox";
                                        public const string XML_properties_TagName = "properties";
                                            /// <summary>
                                            /// The low/high-level conversion has three
                                            /// coefficients, a, b and c, each a separate element.
                                            /// The low-level value range is given by the min and
                                            /// max elements below, whose names mark both as
                                            /// inclusive.
                                            /// </summary>
                                            public const string XML_lowHighLevelConversion_TagName = "lowHighLevelConversion";
                                                public const string XML_a_TagName = "a";
                                                public const string XML_b_TagName = "b";
                                                public const string XML_c_TagName = "c";
                                            public const string XML_lowLevelDataIsSigned_TagName = "lowLevelDataIsSigned";
                                            public const string XML_minLowVal_inclusive_TagName = "minLowVal_inclusive";
                                            public const string XML_maxLowVal_inclusive_TagName = "maxLowVal_inclusive";
                                    #endregion
                                    #region list
				                        public const string XML_list_TagName = "list";
                                        public const string XML_item_TagName = "item";
                                            public const string XML_value_TagName = "value";
				                        public const string XML_targets_TagName = "targets";
				                        public const string XML_target_TagName = "target";
				                        public const string XML_channelType_TagName = "channelType";
				                        public const string XML_comObjectNumber_TagName = "comObjectNumber";
				                        public const string XML_bitOffset_TagName = "bitOffset";
                                    #endregion
                            #endregion
                    #endregion
                    #region LUTs
                        public const string XML_LUTs_map_TagName = "LUTs_map";       
                        public const string XML_LUT_TagName = "LUT";
                        public const string XML_activeRows_TagName = "activeRows";
                        public const string XML_row_TagName = "row";
                        public const string XML_column_TagName = "column";
                    #endregion

                #endregion
                #region sub (groups)
				/// <summary>
				/// The three causes...Disablement tags correspond by name to the three disablement
				/// collections that SettingSubSubGroup_v2.select walks through.
				/// </summary>
				public const string XML_comObjectGroups_TagName = "comObjectGroups";
				public const string XML_subGroup_TagName = "subGroup";
				public const string XML_subSubGroup_TagName = "subSubGroup";
				public const string XML_member_TagName = "member";
				public const string XML_causesSubSubGroupDisablement_TagName = "causesSubSubGroupDisablement";
				public const string XML_causesSubGroupDisablement_TagName = "causesSubGroupDisablement";
				public const string XML_causesGroupDisablement_TagName = "causesGroupDisablement";
				#endregion





			/// <summary>
			/// Static admin flag, false until set.
			/// </summary>
			public static bool IsAdmin;

			#region ICO
				/// <summary>
				/// Reduces the executing assembly's company attribute to one of three tags by an
				/// upper-cased substring match. The first vendor check wins if both names appear,
				/// and any other company yields "OEM".
				/// </summary>
				public static string GetAssemblyCompany()
				{
					AssemblyCompanyAttribute customattr = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCompanyAttribute), false);
					if (customattr.Company.ToUpper().Contains("DRAVEVIO")) return "DRAVEVIO";
					if (customattr.Company.ToUpper().Contains("JALVIRIX")) return "JALVIRIX";
					else return "OEM";
				}
				/// <summary>
				/// Returns null for the "OEM" tag and whenever anything inside the try throws,
				/// including the GetAssemblyCompany call, because the empty catch swallows the
				/// exception.
				/// </summary>
				public static Icon GetFormIco()
				{
					try
					{
						if (GetAssemblyCompany().ToUpper().Contains("DRAVEVIO")) return JaldeLor.Properties.Resources.DRAVEVIO_Logo;
						// This resource is wrapped in a new Bitmap and turned into an icon through
						// the bitmap's native icon handle; the first branch's resource is returned
						// as an Icon directly.
						if (GetAssemblyCompany().ToUpper().Contains("JALVIRIX")) return Icon.FromHandle(new Bitmap(JaldeLor.Properties.Resources.Jalvirix).GetHicon());
					}
					catch { }
					return null;
				}
            #endregion
			#region LOGO
				/// <summary>
				/// Branches the same way as GetFormIco: a new Bitmap copy of the matching logo
				/// resource, or null for "OEM" or on any exception.
				/// </summary>
				public static Image GetLogo()
                {
                    try
                    {
                        if (GetAssemblyCompany().ToUpper().Contains("DRAVEVIO")) return new Bitmap(JaldeLor.Properties.Resources.DRAVEVIO1_cmyk_158x62pixel);
                        if (GetAssemblyCompany().ToUpper().Contains("JALVIRIX")) return new Bitmap(JaldeLor.Properties.Resources.LOGOJALVIRIX_v2);
                    }
                    catch { }
                    return null;
                }
			#endregion
			#region TITLE
			/// <summary>
			/// The first vendor tag uses its own resource key; every other case, "OEM" included,
			/// uses the "title" key. ResourceManager.GetString gives null for a missing key, and
			/// exceptions also end in null.
			/// </summary>
			public static string getTitle()
            {
                try
                {
					if (GetAssemblyCompany().ToUpper().Contains("DRAVEVIO")) return JaldeLor.Properties.Resources.ResourceManager.GetString("titleDRAVEVIO");
					if (GetAssemblyCompany().ToUpper().Contains("JALVIRIX")) return JaldeLor.Properties.Resources.ResourceManager.GetString("title");
					else return JaldeLor.Properties.Resources.ResourceManager.GetString("title");
				}
				catch
				{

				}
				return null;
            }
            #endregion





		#endregion
	}
}
