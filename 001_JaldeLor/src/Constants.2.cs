/*
 * Central holder for the plug-in's fixed values and a few process-wide statics. The constants
 * cover status codes, length codes and limits for COs, channels, devices and names, the property
 * indexes, data types and command bytes of the bus exchange, and the element names used to read
 * the EEP-to-DPT, device-to-EEP and LUT maps. The static fields hold state shared by the whole
 * plug-in: the loaded XML document, the selected device, the settings, two flags and the current
 * language. The branding helpers all start from GetAssemblyCompany, which reduces the assembly's
 * company attribute to one key, and pick the icon, logo or title from that key, falling back to
 * null.
 */
using System;
using System.Linq;
using System.Text;


using System.Windows.Forms;
using System.Drawing;
using System.IO;  // for StreanReader class

using EIBA.Interop.EtecDOM; // DOM adapters for using in the plug-in
using EIBA.Interop.EtecFwk; // Types4PlugIn

using System.Reflection; // for Icon extraction

using JaldeLor.Model;
using System.Xml;
using EIBA.Hawk.Types;


namespace JaldeLor
{
    public class Constants
    {
        #region CONSTANTS

        /// <summary>
        /// Integer status pair for functions that report their outcome by return value; only these
        /// two values are defined, so nothing here tells kinds of error apart.
        /// </summary>
        public const int FuncRetVal_error = -1;  
        public const int FuncRetVal_noError = 0;

        /// <summary>
        /// Placeholder used both as the description and the name of a CO that is not in use; both
        /// are the same single dash, so they cannot be told apart by value.
        /// </summary>
        public const string COdesc_unused = "-";
        public const string COname_unused = "-";
        /// <summary>
        /// Length codes run from 0 to 15 without gaps. Codes 0 to 6 mean 1 to 7 bits and code 7
        /// means one byte, but above that the byte sizes skip values: code 11 means 6 bytes and
        /// code 14 means 14 bytes. The size therefore cannot be computed from the code and needs a
        /// lookup. Code 15 marks variable-length data.
        /// </summary>
        public const short CO_length_1bit = 0;             // code for the CO length (COcode)
        public const short CO_length_2bits = 1;
        public const short CO_length_3bits = 2;
        public const short CO_length_4bits = 3;
        public const short CO_length_5bits = 4;
        public const short CO_length_6bits = 5;
        public const short CO_length_7bits = 6;
        public const short CO_length_1byte = 7;
        public const short CO_length_2bytes = 8;
        public const short CO_length_3bytes = 9;
        public const short CO_length_4bytes = 10;
        public const short CO_length_6bytes = 11;
        public const short CO_length_8bytes = 12;
        public const short CO_length_10bytes = 13;
        public const short CO_length_14bytes = 14;
        public const short CO_length_varData = 15;
        public const short CO_AMOUNT = 253;                 // amount of existing communication objects; a communication object is just a single ON/OFF field in the EEP

        public const short MAX_ENOtoKNX_CHANNELS = 32;      // total amount of channels: one Com.Object for each channel
        /// <summary>
        /// Alias of the ENOtoKNX limit, so both values always change together.
        /// </summary>
        public const short MAX_RX_CHANNELS = MAX_ENOtoKNX_CHANNELS;
        public const short MAX_KNXtoENO_CHANNELS = 32;      // total amount of channels: one Com.Object for each channel
        public const short MAX_TX_CHANNELS = MAX_ENOtoKNX_CHANNELS; 

        public const short MAX_COMERCIAL_CHANNELS = 32;        // the plug-in interface will show us the minimum, but it must to configure up to 64 channels

        public const short MAX_DEVICES = 64;  						// amount of integrated devices
        public const int MAX_FIELDS_PER_EEP = 15;				// Fields in an EEP, except bidirection and times;o it is the number of related Net.Vars in a device group. Up to 15 Net.vars per device V-o
        public const int CHIPIDS_PER_RX_CHANNEL = 5;
        /// <summary>
        /// A LUT holds at most 8 rows by 2 columns, so at most 16 cells.
        /// </summary>
        public const int MAX_ROWS_PER_LUT = 8;
        public const int MAX_COLUMNS_PER_LUT = 2;
        /// <summary>
        /// Four scale values, the same count as the case0b00 to case0b11 scaling-factor tags
        /// further down.
        /// </summary>
        public const int DEPFIELD_SCALE_VALUES = 4;

        /// <summary>
        /// Integer encoding of booleans, for places that carry a flag as a number rather than a
        /// bool.
        /// </summary>
        public const int t_boolean_False = 0;
        public const int t_boolean_True = 1;


        // message text for errors
        public const String error_msg_CO_not_found = "No s'ha trobat el CO!";

        public const string ChannelContextMenu_name = "ChannelContextMenu";
        public const string DeviceContextMenu_name = "DeviceContextMenu";
        public const string ComObjectContextMenu_name = "ComObjectContextMenu";

        public const string bstrText_for_settings = "IBOXKNXENOA1_settings";

        /// <summary>
        /// Channel and com-object names share the range 5 to 20 characters, while device names stop
        /// at 15. A 16-character text is therefore inside the channel range but above the device
        /// maximum.
        /// </summary>
        public const int channelNameLength_min = 5;
        public const int channelNameLength_max = 20;                // restricció FORTÍSSIMA

        public const int comObjNameLength_min = 5;                  // restricció FORTÍSSIMA; és el nom del comobject
        public const int comObjNameLength_max = 20;                 // restricció FORTÍSSIMA

        public const int deviceNameLength_min = 5;
        public const int deviceNameLength_max = 15;                 // restricció FORTÍSSIMA; és el nom del device (no el del channel)

        public const bool comObjectFlagDefault = true;              // Points to the Default console flag

        #endregion CONSTANTS

        #region BUS PROCESSES CONSTANTS


        /// <summary>
        /// Interface object index and its byte limit for the bus exchange; the index is a single
        /// byte.
        /// </summary>
        public const int INTERFACEOBJECT_MAX_BYTES = 10;
        public const byte InterfaceObjectIndex = 0x04;

        public const int MaxRetriesPerDataBlock = 10;
        /// <summary>
        /// Five consecutive properties, indexes 201 to 205, form the exchange. Command, start and
        /// status are single unsigned chars, while parameters and response are character blocks.
        /// The first three are writeable and status and response are read-only, so results come
        /// back only by reading those two.
        /// </summary>
        public const EibPropertyDataTypes CommandDataType = EibPropertyDataTypes.PDT_UNSIGNED_CHAR;
        public const EibPropertyDataTypes ParametersDataType = EibPropertyDataTypes.PDT_CHAR_BLOCK;
        public const EibPropertyDataTypes StartDataType = EibPropertyDataTypes.PDT_UNSIGNED_CHAR;
        public const EibPropertyDataTypes StatusDataType = EibPropertyDataTypes.PDT_UNSIGNED_CHAR;
        public const EibPropertyDataTypes ResponseDataType = EibPropertyDataTypes.PDT_CHAR_BLOCK;
        public const byte CommandPropertyIndex = 201;
        public const byte ParametersPropertyIndex = 202;
        public const byte StartPropertyIndex = 203;
        public const byte StatusPropertyIndex = 204;
        public const byte ResponsePropertyIndex = 205;
        public const bool CommandIsWriteable = true;
        public const bool ParametersIsWriteable = true;
        public const bool StartIsWriteable = true;
        public const bool StatusIsWriteable = false;
        public const bool ResponseIsWriteable = false;
        /// <summary>
        /// Command bytes fill the contiguous range 0x22 to 0x27: write resource 0x22, read resource
        /// 0x23, learn gateway 0x24, write teach-in 0x25, diagnosis mode 0x26 and read runtime info
        /// 0x27. One code serves both starting and stopping diagnosis mode.
        /// </summary>
        public const byte StartStopDiagnosisMode_cmd = 0x26;
        public const byte WriteResourceItem_cmd = 0x22;
        /// <summary>
        /// At most 6 data bytes may follow a write-resource command in the parameters block.
        /// </summary>
        public const byte WriteResourceItem_cmd_pars_MaxDataBytes = 6;
        public const byte ReadResourceItem_cmd = 0x23;
        public const byte ReadResourceItem_cmd_MaxBytes = 4;                // ResourceId (1 byte) + ChipPos (1 byte) + Offet i Size (1 byte)
        public const byte ReadResourceItem_cmd_resp_MaxDataBytes = 9;       // Data Length (1 byte) + Data (max. 8 bytes)
        public const byte WriteTeachIn_cmd = 0x25;
        public const byte LearnGateway_cmd = 0x24;
        public const byte ReadRuntimeInfo_cmd = 0x27;
        /// <summary>
        /// Runtime-info response layout: the base ID sits at bytes 0 to 3 and the chip ID starts at
        /// byte 4. The chip size is derived as base index plus base size, 0 + 4 = 4, so the chip ID
        /// fills bytes 4 to 7. C# allows a constant to use constants declared after it.
        /// </summary>
        public const byte ReadRuntimeInfo_cmd_resp_chipID_idx = 0x04;
        public const byte ReadRuntimeInfo_cmd_resp_chipID_size =(ReadRuntimeInfo_cmd_resp_baseID_idx + ReadRuntimeInfo_cmd_resp_baseID_size);
        public const byte ReadRuntimeInfo_cmd_resp_baseID_idx = 0x00;
        public const byte ReadRuntimeInfo_cmd_resp_baseID_size = 0x04;



        #endregion BUS PROCESSES CONSTANTS


        #region ADMINISTRATIVE ATTRIBUTES
        public const string LNKFileName = "catalogueStore.lnk";  // fitxer .lnk enllaç del catàleg de ETS4
        #endregion ADMINISTRATIVE ATTRIBUTES

        #region XML EEPto DPT TAG NAMES CONSTANTS

        /// <summary>
        /// Element names of the EEP-to-DPT map. XML names are case-sensitive, so each value must
        /// match the spelling in the map file exactly, while the C# constant names can change
        /// freely.
        /// </summary>
        public const string XML_EEPtoDPTs_map_TagName = "EEPtoDPTs_map";
        public const string XML_releaseDate_TagName = "releaseDate";
        public const string XML_year_TagName = "year";
        public const string XML_month_TagName = "month";
        public const string XML_day_TagName = "day";
        public const string XML_version_TagName = "version";
        public const string XML_mainNumber_TagName = "mainNumber";
        public const string XML_subNumber_TagName = "subNumber";
        public const string XML_subSubNumber_TagName = "subSubNumber";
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
        public const string XML_directions_TagName = "directions";
        public const string XML_direction_TagName = "direction";
        public const string XML_field_TagName = "field";
        public const string XML_name_TagName = "name";
        public const string XML_offset_TagName = "offset";
        public const string XML_size_TagName = "size";
        public const string XML_isLogicField_TagName = "isLogicField";
        public const string XML_weakVal_whenORed_TagName = "weakVal_whenORed";
        public const string XML_weakVal_whenANDed_TagName = "weakVal_whenANDed";
        public const string XML_defaultData_TagName = "defaultData";
        public const string XML_byte0_TagName = "byte0";
        public const string XML_byte1_TagName = "byte1";
        public const string XML_byte2_TagName = "byte2";
        public const string XML_byte3_TagName = "byte3";
        public const string XML_roles_TagName = "roles";
        public const string XML_KNXENOisEnoActive_TagName = "KNXENOisEnoActive";
        public const string XML_KNXENOisEnoPassive_TagName = "KNXENOisEnoPassive";
        public const string XML_txChannel_TagName = "txChannel";
        public const string XML_rxChannel_TagName = "rxChannel";
        public const string XML_comObject_TagName = "comObject";
        public const string XML_activeByDefault_TagName = "activeByDefault";
        public const string XML_dpt_TagName = "dpt";
        public const string XML_sizeInBits_TagName = "sizeInBits";
        public const string XML_conversion_TagName = "conversion";
        public const string XML_eepField_TagName = "eepField";
        public const string XML_directionNumber_TagName = "directionNumber";
        public const string XML_fieldNumber_TagName = "fieldNumber";
        public const string XML_preCast_TagName = "preCast";
        public const string XML_function_TagName = "function";
        public const string XML_relatedLUT_TagName = "relatedLUT";
        public const string XML_dependentFields_TagName = "dependentFields";
        public const string XML_function_byteCode_TagName = "byteCode";
        public const string XML_parameterByte0_TagName = "parameterByte0";
        public const string XML_parameterByte1_TagName = "parameterByte1";
        public const string XML_parameterByte2_TagName = "parameterByte2";
        public const string XML_parameterByte3_TagName = "parameterByte3";
        public const string XML_postCast_TagName = "postCast";
        public const string XML_hasValidityMasterField_TagName = "hasValidityMasterField";
        public const string XML_hasScalingMasterField_TagName = "hasScalingMasterField";
        /// <summary>
        /// One scaling-factor tag per two-bit case, 0b00 to 0b11, matching the four
        /// DEPFIELD_SCALE_VALUES.
        /// </summary>
        public const string XML_case0b00_10BaseScalingFactor_TagName= "case0b00_10BaseScalingFactor";
        public const string XML_case0b01_10BaseScalingFactor_TagName= "case0b01_10BaseScalingFactor";
        public const string XML_case0b10_10BaseScalingFactor_TagName= "case0b10_10BaseScalingFactor";
        public const string XML_case0b11_10BaseScalingFactor_TagName= "case0b11_10BaseScalingFactor";
        public const string XML_userControls_TagName = "userControls";
        public const string XML_userControl_TagName = "userControl";
        public const string XML_text_TagName = "text";
        public const string XML_lowDataSizeInBits_TagName = "lowDataSizeInBits";
        public const string XML_userControlType_TagName = "userControlType";
        public const string XML_dropDown_TagName = "dropDown";
        public const string XML_textBox_TagName = "textBox";
        public const string XML_properties_TagName = "properties";
        public const string XML_lowHighLevelConversion_TagName = "lowHighLevelConversion";
        public const string XML_a_TagName = "a";
        public const string XML_b_TagName = "b";
        public const string XML_c_TagName = "c";
        public const string XML_lowLevelDataIsSigned_TagName = "lowLevelDataIsSigned";
        public const string XML_minLowVal_inclusive_TagName = "minLowVal_inclusive";
        public const string XML_maxLowVal_inclusive_TagName = "maxLowVal_inclusive";
        public const string XML_list_TagName = "list";
        public const string XML_item_TagName = "item";
        public const string XML_value_TagName = "value";
        public const string XML_targets_TagName = "targets";
        public const string XML_target_TagName = "target";
        public const string XML_channelType_TagName = "channelType";
        public const string XML_comObjectNumber_TagName = "comObjectNumber";
        public const string XML_bitOffset_TagName = "bitOffset";
        public const string XML_comObjectGroups_TagName = "comObjectGroups";
        public const string XML_subGroup_TagName = "subGroup";
        public const string XML_subSubGroup_TagName = "subSubGroup";
        public const string XML_member_TagName = "member";
        public const string XML_causesSubSubGroupDisablement_TagName = "causesSubSubGroupDisablement";
        public const string XML_causesSubGroupDisablement_TagName = "causesSubGroupDisablement";
        public const string XML_causesGroupDisablement_TagName = "causesGroupDisablement";

        #endregion XML EEPto DPT TAG NAMES CONSTANTS

        #region XML deviceTo EEPs TAG NAMES CONSTANTS

        /// <summary>
        /// Element names of the device-to-EEP map.
        /// </summary>
        public const string XML_deviceToEEPs_map_TagName = "deviceToEEPs_map";
        public const string XML_toBeIntegrated_TagName = "toBeIntegrated"; 
        public const string XML_toBeEmulated_TagName = "toBeEmulated";
        public const string XML_group_TagName = "group";
        public const string XML_device_TagName = "device";
        /// <summary>
        /// Same value as XML_name_TagName, so both constants select the same element name, yet
        /// changing one does not change the other.
        /// </summary>
        public const string XML_name_map_TagName = "name";
        public const string XML_isJalvirix_TagName = "isJalvirix";
        public const string XML_isPrioritary_TagName = "isPrioritary";
        public const string XML_deviceIsMainlyEnoActive_TagName = "deviceIsMainlyEnoActive";
        public const string XML_eepImplementation_TagName = "eepImplementation";
        public const string XML_deviceIsEnoActive_TagName = "deviceIsEnoActive";

        /// <summary>
        /// Element names of the LUT map.
        /// </summary>
        public const string XML_LUTs_map_TagName = "LUTs_map";
        public const string XML_LUT_TagName = "LUT";
        public const string XML_activeRows_TagName = "activeRows";
        public const string XML_row_TagName = "row";
        public const string XML_column_TagName = "column";
        #endregion XML deviceTo EEPs TAG NAMES CONSTANTS


        #region SHARED ATTRIBUTES
        /// <summary>
        /// Mutable statics shared by the whole plug-in within one AppDomain. Reference fields stay
        /// null until other code assigns them, so readers must not assume they are set.
        /// </summary>
        public static XmlDocument xDoc;
        // reference of the selected device
        public static IDevice _theDevice;
        // settings
        public static Settings_v2 settings;

        /// <summary>
        /// Both flags start false; nothing in this class changes them.
        /// </summary>
        public static bool IsJalvirixDevice = false;
        public static bool IsAdmin = false;

        /// <summary>
        /// Reduces the assembly company attribute to one of three branding keys, matched
        /// case-insensitively. DRAVEVIO is checked before JALVIRIX, so a company containing both
        /// yields DRAVEVIO.
        /// </summary>
        public static string GetAssemblyCompany()
        {
            // GetCustomAttribute returns null when the assembly has no company attribute, and
            // reading .Company then throws. This method does not catch that, but the icon, logo
            // and title helpers do and return null. An empty company string yields the third key.
            String s=((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(
                         Assembly.GetExecutingAssembly(),typeof(AssemblyCompanyAttribute))).Company;

            if (s.ToUpper().Contains("DRAVEVIO"))
                return "DRAVEVIO";
            else if (s.ToUpper().Contains("JALVIRIX"))
                return "JALVIRIX";
            else
                return "OEM";
        }

        /// <summary>
        /// Builds the form icon from the branding key. The first key returns its icon resource
        /// directly, the second converts a bitmap resource, and any other key or any exception
        /// gives null.
        /// </summary>
        public static Icon GetFormIco()
        {
            try
            {
                // GetAssemblyCompany already returns an upper-case key and no key contains
                // another, so ToUpper and Contains act as an equality test here.
                // GetAssemblyCompany is called again when the first test fails.
                if (GetAssemblyCompany().ToUpper().Contains("DRAVEVIO"))
                {
                    return JaldeLor.Properties.Resources.DRAVEVIO_Logo;
                }
                else if (GetAssemblyCompany().ToUpper().Contains("JALVIRIX"))
                {
                    // The JALVIRIX resource is turned into an icon through a bitmap handle.
                    return System.Drawing.Icon.FromHandle(
                            new Bitmap(JaldeLor.Properties.Resources.Jalvirix).GetHicon()
                            );
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // Catches everything, including the missing-attribute case from GetAssemblyCompany
                // and resource loading errors, and reports it as no icon.
                return null ;
            }

        }


        /// <summary>
        /// Each call returns a fresh Bitmap copied from the resource, so the caller owns it and can
        /// dispose it without affecting later calls. An unknown key or any exception gives null.
        /// </summary>
        public static Image GetLogo()
        {
            try
            {
                if (GetAssemblyCompany().ToUpper().Contains("DRAVEVIO"))
                {
                  return new Bitmap( JaldeLor.Properties.Resources.DRAVEVIO1_cmyk_158x62pixel ) ;
                }
                else if (GetAssemblyCompany().ToUpper().Contains("JALVIRIX"))
                {
                    return new Bitmap(JaldeLor.Properties.Resources.LOGOJALVIRIX_v2 );
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// JALVIRIX and OEM share the generic "title" resource. Only DRAVEVIO has its own title
        /// key.
        /// </summary>
        public static string getTitle()
        {
            // ResourceManager.GetString returns null for a missing key, so a missing title
            // resource and an exception both reach the caller as null.
            try
            {
                if (GetAssemblyCompany().ToUpper().Contains("DRAVEVIO"))
                {
                   return JaldeLor.Properties.Resources.ResourceManager.GetString("titleDRAVEVIO");
                }
                else if (GetAssemblyCompany().ToUpper().Contains("JALVIRIX"))
                {
                    return JaldeLor.Properties.Resources.ResourceManager.GetString("title");
                }
                else
                {
                    return JaldeLor.Properties.Resources.ResourceManager.GetString("title");
                }
            }
            catch
            {
                return null;
            }

        }
        #endregion SHARED ATTRIBUTES
        
        

        #region language text
        /// <summary>
        /// Current language code, "en" until changed. SettingLogicField_v2 reads it when built to
        /// choose the texts passed to its base. "en" is also the one language that
        /// MultiLanguageText always copies into its default entry.
        /// </summary>
        public static string lang="en";
        #endregion language text
    }
}
