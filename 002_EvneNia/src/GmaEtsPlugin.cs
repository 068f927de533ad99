/*
 * Adds two context-menu commands for a selected device: one imports an alarm panel configuration,
 * the other opens a device configuration converter. The import reads a single .bin file and XORs
 * every byte with 0x01 to get XML text. It then parses an ApplicationSettings node and an objects
 * node into a static array of 551 ProxyObject entries, where switched-off features mark entries
 * KnxNone. Each entry is then written back to the device: communication objects get names, and
 * parameters 1001 to 1551 get 0 or 1. SetObjects must have stored the device before InvokeCommand
 * runs, and all of this state is static, so it is shared by every instance.
 */
using DeviceConfigurationConverterLib;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecFwk;
using EvneNia.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using XmlRpcWrapper;

namespace EvneNia
{
    /// <summary>
    /// The fixed GUID and COM visibility let the host create this class as a COM object and call it
    /// through the two context-menu interfaces.
    /// </summary>
    [Guid("9FA4D60C-CF4D-490E-8E3A-B8F71BB62B06")]
    [ComVisible(true)]
    public class GmaEtsPlugin : IContextMenu, IContextMenuInit
    {
        /// <summary>
        /// Entry i of s_TargetObjects stands for communication object unique number i + 1 and
        /// parameter unique number i + 1001. UpdateCommunicationObjects and UpdateParameters look
        /// them up that way.
        /// </summary>
        private const int ProxyObjectsCount = 551;
        /// <summary>
        /// One past the last number in s_DisableGroupsNr, which ends at 184.
        /// </summary>
        private const int FirstDisableGroupStatusObjId = 185;
        private readonly ILogSource _logOperation = new LogSourceClass();
        /// <summary>
        /// From/To pairs are 1-based inclusive object numbers. ProcessNodeKnxCom loops from From -
        /// 1 up to but excluding To, so 7..11 covers array indices 6..10.
        /// </summary>
        private const int EnExtStgsViaKnxFrom = 7;
        private const int EnExtStgsViaKnxTo = 11;
        private const int EnRstViaKnxFrom = 17;
        private const int EnRstViaKnxTo = 21;
        private const int En14ByteMsgFrom = 142;
        private const int En14ByteMsgTo = 159;
        /// <summary>
        /// Static, so every instance shares it, and each constructor call replaces all 551 entries.
        /// </summary>
        private static readonly ProxyObject[] s_TargetObjects = new ProxyObject[ProxyObjectsCount];
        /// <summary>
        /// Each area array holds 31 one-based object numbers, so callers subtract 1 to index
        /// s_TargetObjects. The last entry of areas 1 to 5 is 160 to 164, the same numbers as in
        /// s_SceneareasNr.
        /// </summary>
        private static readonly int[] s_Area1Nr = { 2, 7, 12, 17, 22, 27, 32, 37, 42, 47, 52, 57, 62, 67, 72, 77, 82, 87, 93, 98, 103, 108, 113, 118, 123, 130, 135, 145, 150, 155, 160 };
        private static readonly int[] s_Area2Nr = { 3, 8, 13, 18, 23, 28, 33, 38, 43, 48, 53, 58, 63, 68, 73, 78, 83, 88, 94, 99, 104, 109, 114, 119, 124, 131, 136, 146, 151, 156, 161 };
        private static readonly int[] s_Area3Nr = { 4, 9, 14, 19, 24, 29, 34, 39, 44, 49, 54, 59, 64, 69, 74, 79, 84, 89, 95, 100, 105, 110, 115, 120, 125, 132, 137, 147, 152, 157, 162 };
        private static readonly int[] s_Area4Nr = { 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55, 60, 65, 70, 75, 80, 85, 90, 96, 101, 106, 111, 116, 121, 126, 133, 138, 148, 153, 158, 163 };
        private static readonly int[] s_Area5Nr = { 6, 11, 16, 21, 26, 31, 36, 41, 46, 51, 56, 61, 66, 71, 76, 81, 86, 91, 97, 102, 107, 112, 117, 122, 127, 134, 139, 149, 154, 159, 164 };
        /// <summary>
        /// Indexed by disable group number minus 1: group 1 gives 165 and group 20 gives 184.
        /// </summary>
        private static readonly int[] s_DisableGroupsNr = { 165, 166, 167, 168, 169, 170, 171, 172, 173, 174, 175, 176, 177, 178, 179, 180, 181, 182, 183, 184 };
        /// <summary>
        /// Indexed by scene area number minus 1: area 1 gives object 160.
        /// </summary>
        private static readonly int[] s_SceneareasNr = { 160, 161, 162, 163, 164 };
        
        /// <summary>
        /// Set only by SetObjects and stays null until that succeeds. Both the converter and the
        /// import pass it on or read from it.
        /// </summary>
        private static IDevice s_Device;
        /// <summary>
        /// Rebuilt from the device on each UpdateParameters call and keyed by parameter unique
        /// number.
        /// </summary>
        private static Dictionary<int, DeviceParameter> s_DeviceParameters;
        /// <summary>
        /// Rebuilt from the device on each UpdateCommunicationObjects call and keyed by
        /// communication object unique number.
        /// </summary>
        private static Dictionary<int, DeviceCommunicationObject> s_DeviceCommunicationObjects;

        /// <summary>
        /// Win32 InsertMenu from user32, used to add the two menu items to the host's menu handle.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InsertMenu(IntPtr hmenu, uint position, uint flags, uint itemId,
            [MarshalAs(UnmanagedType.LPTStr)] string itemText);

        // Initializes all ProxyObjects (static array) and sets the culture as culture for resources to the Culture with LCID which was 
        // used to install ETS application
        public GmaEtsPlugin() 
        {
            // Loop variable for filling the proxy array.
            int i;

            // Fills every slot, so later loops can dereference any entry without null checks. It
            // also drops whatever a previous import left in the static array.
            for (i = 0; i < ProxyObjectsCount; i++)
                s_TargetObjects[i] = new ProxyObject(i + 1, true);

            // The host's localisation object supplies the LCID.
            ILocalise iLocalise = new LocaliseClass();
            uint lcid = 1033; //Default to 1033
            iLocalise.GetDefaultLCID(out lcid);
            // Setting the UI culture makes the Resources strings used in menus and messages
            // resolve for that language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo((int)lcid);
        }

        // Displays context menu in ETS
        public int QueryContextMenu(IntPtr hMenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags)
        {
            // 0x00000001u << 10 is 0x400, the Win32 MF_BYPOSITION flag, so indexMenu is a
            // position. The two items get command ids idCmdFirst and idCmdFirst + 1, which arrive
            // in InvokeCommand as offsets 0 and 1.
            InsertMenu(hMenu, indexMenu, (0x00000001u << 10), idCmdFirst, Resources.GmaEtsPlugin_QueryContextMenu_Import_alarm_panel_configuration);
            // Inserted one position after the import item, with the next command id.
            InsertMenu(hMenu, indexMenu + 1, (0x00000001u << 10), idCmdFirst + 1, Resources.GmaEtsPlugin_QueryContextMenu_Convert_Device_Data);

            return 0;
        }

        // Called on "Import alarm panel configuration" and "Convert Device Data"
        public void InvokeCommand(ref CMINVOKECOMMANDINFO pici)
        {
            // Under the Win32 convention, a verb with any bit set in the high word is a string
            // pointer, not a command offset. Such calls are ignored.
            if ((pici.lpVerb & 0xFFFF0000) != 0)
                return;

            // Offset 1 is the convert item and offset 0 is the import item, matching the order in
            // QueryContextMenu.
            if (pici.lpVerb != 0)
            {
                // The dialog gets the stored device, and its Confirmed flag decides whether the
                // converter runs.
                var confirmDlg = new UserConfirmDialog(s_Device);
                confirmDlg.ShowDialog();

                // Closing the dialog without confirming does nothing.
                if (confirmDlg.Confirmed)
                    CallConverter();
            }
            else
            {
                // Offset 0: the file-based import.
                ImportConfiguration();
            }
        }

        // Displays SourceDeviceSelectionUI of the Device Configuration Converter, if it fails it catches the COM Exception of an EIB Lib...
        private static void CallConverter()
        {
            // Opens the converter's selection UI with the stored device as the conversion target.
            try
            {
                SourceDeviceSelectionUI sourceDeviceSelection = new SourceDeviceSelectionUIClass();

                //Add Always Copy Associations as Filter to the converters selection UI
                sourceDeviceSelection.AlwaysCopyAssociations = true;
                // The three null arguments are passed as they are. The shown code only supplies
                // the target device.
                sourceDeviceSelection.ConvertInto(s_Device, null, null, null);
            }
            catch (COMException e)
            {
                // ignore
                const int cancelHResult = unchecked((int)0x80004004);
                // 0x80004004 is the well-known E_ABORT HRESULT, which the converter raises on
                // cancel, so cancelling is silent. Every other COM error is rethrown to the host.
                if ((e.ErrorCode != cancelHResult))
                {
                    throw;
                }
            }
        }

        // Import files file-Logic
        private void ImportConfiguration()
        {
            // The using block disposes the dialog after the whole import, including the device
            // update.
            using (var openFileDialog = new OpenFileDialog())
            {
                // Multiple selection is allowed so that OpenImportFiles can reject it with its own
                // message, not leave it to the dialog.
                openFileDialog.Multiselect = true;
                openFileDialog.Filter = Resources.FileOpenFilter;
                openFileDialog.FileName = "";

                // Cancelling the dialog leaves the proxy array and the device untouched.
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string xmlFileName;         // contains xml file path
                string xmlFileContent;      // contains content

                // On false, OpenImportFiles has already shown its error, so this returns without
                // another message.
                if (!OpenImportFiles(openFileDialog, out xmlFileName, out xmlFileContent))
                {
                    return ;
                }
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xmlFileContent);
                    // GetElementsByTagName searches the whole document. Exactly one
                    // ApplicationSettings element is required, and zero or several abort the
                    // import before the device is changed.
                    XmlNodeList xmlNode = doc.GetElementsByTagName("ApplicationSettings");
                    if (xmlNode.Count != 1)
                    {
                        MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseProxyobjects_Could_not_load_proxyobjects_xml_));
                        _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, Resources.GmaEtsPlugin_ParseProxyobjects_Could_not_load_proxyobjects_xml_);
                        return;
                    }
                    else
                    {
                        var settingsRoot = xmlNode.Item(0);
                        // Settings are parsed before objects. ParseProxyObjects then replaces
                        // whole entries, so an object element with a matching number takes its
                        // state from the file, not from the KnxNone marks made here.
                        ParseSettings(settingsRoot);
                    }

                    // The objects element must also occur exactly once.
                    xmlNode = doc.GetElementsByTagName("objects");
                    if (xmlNode.Count != 1)
                    {
                        MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseProxyobjects_Could_not_load_proxyobjects_xml_));
                        _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, Resources.GmaEtsPlugin_ParseProxyobjects_Could_not_load_proxyobjects_xml_);
                        return;
                    }
                    else
                    {
                        // Parsing ProxyObjects
                        var objectRoot = xmlNode.Item(0);
                        // Fills or replaces entries of s_TargetObjects from the object elements.
                        ParseProxyObjects(objectRoot);
                    }
                }
                catch (ArgumentNullException ex)
                {
                    // Only ArgumentNullException and XmlException are caught here. Any other
                    // exception from parsing leaves this method, and the device is not updated.
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, Resources.GmaEtsPlugin_InvokeCommand_Error_loading_import_files);
                    Console.WriteLine(ex.ToString());
                    return;
                }
                catch (XmlException ex)
                {
                    // XmlException comes mainly from LoadXml when the XORed content is not
                    // well-formed XML.
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, Resources.GmaEtsPlugin_InvokeCommand_Error_loading_import_files);
                    MessageBox.Show(Resources.GmaEtsPlugin_InvokeCommand_Error_loading_import_files);
                    Console.WriteLine(ex.ToString());
                    return;
                }

                // The update runs only when the file was loaded and both nodes were found.
                using (CustomCursor.WaitCursor)
                {
                    // Writing received values to the COs
                    UpdateCommunicationObjects();
                    // Must run after UpdateCommunicationObjects, which can still mark entries
                    // KnxNone. UpdateParameters turns those marks into parameter values.
                    UpdateParameters();
                }
            }
        }

        /// <summary>
        /// No verb or help text is given for any command: every request gets an empty string.
        /// </summary>
        public void GetCommandString(IntPtr idCmd, uint uType, IntPtr pReserved, out string pszName, uint cchMax)
        {
            pszName = "";
        }

        /// <summary>
        /// The host passes the selected objects here before a command is invoked. Only a single
        /// IDevice is accepted.
        /// </summary>
        public void SetObjects(uint cObjects, ref object ppUnk)
        {
            try
            {
                // Exactly one selected object is required.
                if (cObjects != 1)
                {
                    throw new ArgumentException("cObjects must be exactly 1", "cObjects");
                }
                if (!(ppUnk is IDevice))
                {
                    throw new ArgumentException("the ppUnk object must implement IDevice ", "ppUnk");
                }
                // Stored statically, so the next InvokeCommand uses this device.
                s_Device = (IDevice)ppUnk;
                return;
            }
            catch (Exception e)
            {
                // ignore
                Console.WriteLine(e.ToString());
                // On bad input the exception is only printed, and s_Device keeps its earlier
                // value, which may be null.
                return;
            }
        }

        // Parses the XML Node with the proxy objects of the current configuration.
        public void ParseProxyObjects(XmlNode objectRoot)
        {
           
            // The outer handlers wrap the whole loop, so an exception not caught inside, such as a
            // failed cast in the Data branch, ends parsing of all remaining object elements.
            try
            {
                if(objectRoot == null)
                {
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseProxyObjects_Problem_loading_XML_Node__object_));
                    MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseProxyObjects_Problem_loading_XML_Node__object_));
                    return;
                }
                // An XPath starting with // searches the whole owning document, not only below
                // objectRoot.
                XmlNodeList objects = objectRoot.SelectNodes("//object");

                if (objects == null)
                {
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseProxyObjects_Problem_loading_XML_Node__object_));
                    MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseProxyObjects_Problem_loading_XML_Node__object_));
                    return;
                }

                // Each element is checked for attributes and an ID. Elements without them are
                // skipped, with a warning logged when the ID is missing.
                foreach (XmlElement objectElement in objects)
                {
                    if (objectElement.HasAttributes)
                    {
                        if (!objectElement.HasAttribute("ID"))
                        {
                            _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_WARNING, Resources.GmaEtsPlugin_ParseProxyObjects_Attribut_not__ID_);
                            continue;
                        }

                        // Only IDs starting with "ZN_" are turned into proxy entries. Any other ID
                        // is skipped without a log entry.
                        if (objectElement.GetAttribute("ID").StartsWith("ZN_"))
                        {
                            // IDs shorter than 7 characters are skipped. The Substring(3, 2) below
                            // needs at least 5, for example "ZN_06xx" yields "06".
                            if (objectElement.GetAttribute("ID").Length < 7)
                            {
                                _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_WARNING, string.Format(Resources.GmaEtsPlugin_ParseProxyObjects_Attributwert_too_short));
                                continue;
                            }

                            // A fresh entry. Its object number and flags come from the Data child,
                            // and the constructor values stay in place when no Data child is
                            // present.
                            ProxyObject proxyObject = new ProxyObject(1, false);

                            // Parse ProxyObject
                            foreach (XmlElement child in objectElement.ChildNodes)
                            {
                                // Whitespace around the element text is trimmed before use.
                                var text = child.InnerText.Trim();
                                switch (child.Name)
                                {
                                    // Only Name and Data children are read, and any other child is
                                    // ignored.
                                    case "Name" :
                                        proxyObject.Name = text;
                                        break;
                                    case "Data" :
                                        try
                                        {
                                            // Data holds an XML-RPC array: element 0 is the state,
                                            // 1 is the object number and 2 is the activate flag.
                                            object[] objectData = (object[])Converter.ObjectFromXmlRpcText(text);

                                            // For IDs whose type code at positions 3 and 4 is
                                            // "06", the state in the file is ignored and forced to
                                            // KnxState.
                                            if (objectElement.GetAttribute("ID").Substring(3, 2) != "06")
                                                proxyObject.DisplayAlarmState = (ProxyObject.KnxStateT)objectData[0];
                                            else
                                                proxyObject.DisplayAlarmState = ProxyObject.KnxStateT.KnxState;

                                            // These casts throw InvalidCastException if the
                                            // XML-RPC types differ. That is not caught here, so it
                                            // reaches the outer handler and stops the loop.
                                            proxyObject.KnxObjectNumber = (int)objectData[1];
                                            proxyObject.ActivateInput = (bool)objectData[2];
                                        }
                                        catch (NullReferenceException nullRefEx)
                                        {
                                            // A NullReferenceException is logged, and the
                                            // remaining children of this element are still
                                            // processed.
                                            _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseProxyObjects_, child.Name, objectElement.GetAttribute("ID")));
                                            Console.WriteLine(nullRefEx.ToString());
                                        }
                                        break;
                                }
                            }

                            try
                            {
                                // Object number n goes to slot n - 1, so 1 maps to slot 0. A later
                                // element with the same number overwrites an earlier one.
                                s_TargetObjects[proxyObject.KnxObjectNumber-1] = proxyObject;
                            }
                            catch (Exception ex)
                            {
                                // Numbers outside 1..551 throw an IndexOutOfRangeException. It is
                                // caught here, so only this element is dropped and the loop goes
                                // on.
                                _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseProxyObjects_Invalid_Object_Number, proxyObject.KnxObjectNumber));

                                Console.WriteLine(ex.ToString());
                            }
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // Parse errors are both logged and shown to the user.
                _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseProxyObjects_Error_Parsing_XML_File__, "<FileName>", ex.Message));
                MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseProxyObjects_Error_Parsing_XML_File__, "<FileName>", ex.Message));
            }
            catch (Exception ex)
            {
                // Any other exception is only logged, with no message box.
                _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, ex.Message);
            }
        }

        // Parses the XML Node with relevant settings for the current configuration.
        public void ParseSettings(XmlNode settingsRoot)
        {
            // Each step below is wrapped in one handler, so any exception stops the remaining
            // settings.
            try
            {
                if (settingsRoot == null)
                {
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseSettings_Problem_loading_XML_Node__ApplicationSettings_));
                    MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseSettings_Problem_loading_XML_Node__ApplicationSettings_));
                    return;
                }
                // Also a whole-document search, so it finds the same ApplicationSettings element
                // that ImportConfiguration required to be unique.
                XmlNodeList applicationSettingsNodes = settingsRoot.SelectNodes("//ApplicationSettings");
                if (applicationSettingsNodes == null)
                {
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseSettings_Problem_loading_XML_Node__ApplicationSettings_));
                    MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseSettings_Problem_loading_XML_Node__ApplicationSettings_));
                    return;
                }

                XmlNodeList settings;

                // True means KNX communication is disabled. Every entry is then already KnxNone,
                // and the area, disable-group and scene steps are skipped.
                if (ProcessNodeKnxCom(applicationSettingsNodes, out settings))
                {
                    return;
                }

                // Each child of ApplicationSettings goes through all three processors, and each
                // one checks the name prefix itself, so at most the matching one acts.
                foreach (XmlElement setting in settings)
                {
                    ProcessNodeAreaKnx(setting);
                    ProcessNodeDisableGroup(setting);
                    ProcessNodeSceneArea(setting);
                }

            }
            catch (Exception ex)
            {
                // Errors here, such as an unparsable number in a node name, are shown to the user
                // and logged.
                _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, ex.Message);
                MessageBox.Show(ex.Message);
            }

        }

        // do all processing and setting of values based on the 
        // information contained in the settings root containing "Application Settings"
        public void ProcessNodeSceneArea(XmlElement setting)
        {
            // NodeName contains type information
            if (setting.Name.Length >= "SCENE_AREA_".Length && setting.Name.Substring(0, "SCENE_AREA_".Length) == "SCENE_AREA_")
            {
                // The three characters after the prefix are the area number, for example
                // SCENE_AREA_003 gives 3, object s_SceneareasNr[2] = 162 and slot 161. Non-digits
                // or a number outside 1..5 throw outside the local try, so ParseSettings handles
                // them.
                var node = Convert.ToInt32(setting.Name.Substring("SCENE_AREA_".Length, 3));
                // GetAttribute gives an empty string when the attribute is missing.
                var value = setting.GetAttribute("attrXmlRpc");
                try
                {
                    // The XML-RPC value is nested: outer[0] is a list, its [1] is the inner list,
                    // and inner[0] is the enable flag.
                    var oElements = (object[])Converter.ObjectFromXmlRpcText(value);
                    oElements = (object[])oElements[0];
                    oElements = (object[])oElements[1];

                    // Only a false flag changes anything: the scene area's object becomes KnxNone.
                    // A true flag leaves the entry as it was.
                    if ((bool)oElements[0] == false)
                    {
                        s_TargetObjects[s_SceneareasNr[node - 1] - 1].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                    }
                }
                catch (NullReferenceException nullRefEx)
                {
                    // Logged and shown, and then the next setting is processed.
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "SCENE_AREA_"));
                    MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "SCENE_AREA_"));

                    Console.WriteLine(nullRefEx.ToString());
                }
            }
        }

        // do all processing and setting of values based on the 
        // information contained in the settings root containing "Application Settings"
        public void ProcessNodeDisableGroup(XmlElement setting)
        {
            // NodeName contains type information
            if (setting.Name.Length >= "DISABLE_GROUP_".Length && setting.Name.Substring(0, "DISABLE_GROUP_".Length) == "DISABLE_GROUP_")
            {
                // For example DISABLE_GROUP_012 gives group 12, object s_DisableGroupsNr[11] = 176
                // and slot 175. Groups outside 1..20 throw past this method into ParseSettings.
                var node = Convert.ToInt32(setting.Name.Substring("DISABLE_GROUP_".Length, 3));

                // Raw XML-RPC text, which is edited as a string before it is parsed.
                var value = setting.GetAttribute("attrXmlRpc");
                try
                {

                    //This is a tiny workaround for extracting the Disable Group Description from the Attribute,
                    //since we can not parse these directly
                    var tempString = "";
                    //Extract the displaygroup description from the attribute
                    var fromPos = value.LastIndexOf('{');
                    // LastIndexOf('{') and IndexOf('}') pick the innermost span only when the last
                    // opening brace comes before the first closing one.
                    var toPos = value.IndexOf('}');

                    // With no braces at all, both positions are -1 and Substring throws
                    // ArgumentOutOfRangeException. That is not caught here, so ParseSettings
                    // reports it.
                    tempString = value.Substring(fromPos + 1, toPos - fromPos - 1);

                    //Split the contents between { and } seperated by commas to an array
                    var temp = tempString.Split(',');

                    //Check whether the string array is valid
                    if (temp.Length < 5)
                        tempString = "";
                    else
                    {
                        //Extract the name
                        //The display group name is enclosed with ", thus we trim "
                        tempString = temp[4].Trim('"');

                    }

                    //Replace the description with the ETS display group description formatted like 'DisableGroup<number>'
                    if (tempString.Length > 0)
                        value = value.Replace(tempString, "DisableGroup" + node);
                    
                    // Write xmlrpc stream into array
                    var oElements = (object[])Converter.ObjectFromXmlRpcText(value);

                    // Same nesting as the other settings: outer[0], then [1], then the inner list.
                    oElements = (object[])oElements[0];
                    oElements = (object[])oElements[1];

                    // Unlike the area, scene and KNX_COM settings, the enable flag for a disable
                    // group is at inner index 2.
                    if ((bool)oElements[2] == false)
                    {
                        //circumvent the fact that there are different sized lists ( 165 - 184 ) getting the object numbers
                        s_TargetObjects[s_DisableGroupsNr[node - 1] - 1].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                    }
                }
                catch (NullReferenceException nullRefEx)
                {
                    // Null and cast errors are handled here. Other exceptions go up to
                    // ParseSettings.
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "DISABLE_GROUP_"));
                    MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "DISABLE_GROUP_"));
                    Console.WriteLine(nullRefEx.ToString());
                }
                catch (InvalidCastException invalidCastEx)
                {
                    // A value of an unexpected XML-RPC type, such as a non-boolean flag, ends up
                    // here.
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "DISABLE_GROUP_"));
                    MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "DISABLE_GROUP_"));
                    Console.WriteLine(invalidCastEx.ToString());
                }
            }
        }

        // do all processing and setting of values based on the 
        // information contained in the settings root containing "Application Settings"
        public void ProcessNodeAreaKnx(XmlElement setting)
        {
            // NodeName contains type information
            if (setting.Name.Length >= "AREA_KNX".Length && setting.Name.Substring(0, "AREA_KNX".Length) == "AREA_KNX")
            {
                // No number is read from the name: one AREA_KNX node carries the flags for all
                // five areas.
                var value = setting.GetAttribute("attrXmlRpc");
                try
                {
                    // Same nesting: outer[0], then [1], and the inner list holds one flag per
                    // area.
                    var oElements = (object[])Converter.ObjectFromXmlRpcText(value);
                    oElements = (object[])oElements[0];
                    oElements = (object[])oElements[1];

                    // Inner flags 0 to 4 belong to areas 1 to 5. A false flag marks all 31 of that
                    // area's objects KnxNone, including its scene area object 160 to 164.
                    if ((bool)oElements[0] == false)
                    {
                        for (int i = 0; i < s_Area1Nr.Length; i++)
                        {
                            s_TargetObjects[s_Area1Nr[i] - 1].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                        }
                    }
                    // Area 2 flag.
                    if ((bool)oElements[1] == false)
                    {
                        for (int i = 0; i < s_Area2Nr.Length; i++)
                        {
                            s_TargetObjects[s_Area2Nr[i] - 1].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                        }
                    }
                    // Area 3 flag.
                    if ((bool)oElements[2] == false)
                    {
                        for (int i = 0; i < s_Area3Nr.Length; i++)
                        {
                            s_TargetObjects[s_Area3Nr[i] - 1].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                        }
                    }
                    // Area 4 flag.
                    if ((bool)oElements[3] == false)
                    {
                        for (int i = 0; i < s_Area4Nr.Length; i++)
                        {
                            s_TargetObjects[s_Area4Nr[i] - 1].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                        }
                    }
                    // Area 5 flag.
                    if ((bool)oElements[4] == false)
                    {
                        for (int i = 0; i < s_Area5Nr.Length; i++)
                        {
                            s_TargetObjects[s_Area5Nr[i] - 1].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                        }
                    }
                }
                catch (NullReferenceException nullRefEx)
                {
                    // Logged and shown. The other processors still run on later settings.
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "AREA_KNX"));
                    MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "AREA_KNX"));
                    Console.WriteLine(nullRefEx.ToString());
                }
            }
        }

        // do all processing and setting of values based on the 
        // information contained in the settings root containing "Application Settings"
        public bool ProcessNodeKnxCom(XmlNodeList applicationSettingsNodes, out XmlNodeList appSettings)
        {
            // The first ApplicationSettings node's children are scanned here and also returned to
            // ParseSettings through appSettings for the other processors.
            appSettings = applicationSettingsNodes[0].ChildNodes;

            // Every child is cast to XmlElement, and only those named with the KNX_COM prefix are
            // handled.
            foreach (XmlElement setting in appSettings)
            {

                // NodeName contains type information
                if (setting.Name.Length >= "KNX_COM".Length && setting.Name.Substring(0, "KNX_COM".Length) == "KNX_COM")
                {
                    // Empty string when the attribute is missing.
                    var value = setting.GetAttribute("attrXmlRpc");

                    try
                    {
                        // Write xmlrpc stream into array
                        var oElements = (object[])Converter.ObjectFromXmlRpcText(value);
                       
                        //we receive an outer list of the inner list in there.
                        //e.g. Outerlist[1] = Innerlist[0]
                        //     Outerlist[2] = Innerlist[1]
                        oElements = (object[])oElements[0];
                        // inner is now the flag list read below. Index 0 is the master switch, and
                        // indices 1, 4, 5 and 9 are used.
                        oElements = (object[])oElements[1];
                        
                        // With the master switch off, every one of the 551 entries becomes
                        // KnxNone, and the true result makes ParseSettings skip the remaining
                        // processors.
                        if ((bool)oElements[0] == false)
                        {
                            foreach (var targetObject in s_TargetObjects)
                            {
                                targetObject.DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                            }
                            return true;
                        }

                        // Static on ProxyObject. UpdateCommunicationObjects uses it to clear
                        // write-enabled objects when it is false.
                        ProxyObject.KnxComParam1 = (bool) oElements[1];

                        // Inner flag 4 off clears objects 7 to 11 (slots 6 to 10).
                        if ((bool)oElements[4] == false)
                        {
                            for (var i = EnExtStgsViaKnxFrom - 1; i < EnExtStgsViaKnxTo; i++)
                            {
                                s_TargetObjects[i].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                            }
                        }
                        // Inner flag 5 off clears objects 17 to 21.
                        if ((bool)oElements[5] == false)
                        {
                            for (var i = EnRstViaKnxFrom - 1; i < EnRstViaKnxTo; i++)
                            {
                                s_TargetObjects[i].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                            }
                        }
                        // Inner flag 9 off clears objects 142 to 159, 18 entries in all.
                        if ((bool)oElements[9] == false)
                        {
                            for (var i = En14ByteMsgFrom - 1; i < En14ByteMsgTo; i++)
                            {
                                s_TargetObjects[i].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                            }
                        }
                    }
                    catch (NullReferenceException nullRefEx)
                    {
                        // Logged and shown, and then scanning goes on with the next child.
                        _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "KNX_COM"));
                        MessageBox.Show(string.Format(Resources.GmaEtsPlugin_ParseSettings_Error_in_node___0__, "KNX_COM"));

                        Console.WriteLine(nullRefEx.ToString());
                    }
                }
            }
            // False tells ParseSettings to go on with the area, disable-group and scene
            // processors.
            return false;
        }

        // Opens OpenFileDialog with correct filters to import the relevant files and returns the file content and its filename
        // When errors occur it returns false to make clear nothing sensible came out of all this
        private static bool OpenImportFiles(OpenFileDialog openFileDialog, out string xmlFileName, out string xmlFileContent)
        {
            // Lowercased copies of the selected names without paths, so the .bin check ignores
            // case.
            var list = new List<string>();

            // Both outputs start empty, so every false return leaves them empty or partly filled.
            xmlFileName = "";
            xmlFileContent = "";

            // create a list containing the filenames in lowercase only
            foreach (var safeFilename in openFileDialog.SafeFileNames)
                list.Add(safeFilename.ToLower());

            // we only got one file at max
            if (list.Count == 1 && list[0].Contains(".bin"))
            {
                // Full paths, as opposed to the safe names used for the check.
                var filename = openFileDialog.FileNames;

                // did we open the one file we have to decrypt or nothing?
                if (filename.Length != 1)
                {
                    MessageBox.Show(Resources.GmaEtsPlugin_InvokeCommand_Error_loading_import_files,
                        Resources.GmaEtsPlugin_OpenImportFiles_Error,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                xmlFileName = filename[0];
                FileStream stream = null;
                //decrypt and parse our file
                try
                {
                    // Opened read-only. The finally block closes it on every path.
                    stream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read);
                    // Fixed 255-byte buffer reused for each chunk.
                    var readBytes = new byte[255];
                    long totalBytesRead = 0;
                    var fileContent = "";

                    // read the file byte-wise until eof and xor every byte with 0x01
                    while (totalBytesRead < stream.Length)
                    {
                        var remainingBytes = (int)(stream.Length - totalBytesRead);
                        // Chunk size is the smaller of 255 and what is left, for example a
                        // 600-byte file is read as 255, 255 and 90.
                        var bytesToRead = remainingBytes < 255 ? remainingBytes : 255;
                        stream.Read(readBytes, 0, bytesToRead);

                        for (var i = 0; i < bytesToRead; i++)
                        {
                            var readByte = readBytes[i];
                            // XOR with 0x01 flips the lowest bit of each byte, for example 0x3D
                            // becomes 0x3C, the character '<'.
                            var xoredByte = readByte ^ 0x01;
                            // Each byte becomes exactly one char, so the result is built as
                            // single-byte text without any encoding step.
                            fileContent += ((char)xoredByte);
                        }
                        totalBytesRead += bytesToRead;
                    }
                    // Set only after the whole file is read. An IOException before that leaves it
                    // empty.
                    xmlFileContent = fileContent;
                }
                catch (IOException ex)
                {
                    // After an IOException the method returns false.
                    MessageBox.Show(Resources.GmaEtsPlugin_InvokeCommand_Error_loading_import_files, Resources.GmaEtsPlugin_OpenImportFiles_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // After the message, the exception text goes to the console and the method
                    // returns false.
                    Console.WriteLine(ex.ToString());
                    return false;
                }
                finally
                {
                    // Runs on success and on IOException alike.
                    if (stream != null)
                        stream.Close();
                }
            }
            else if (list.Count > 1) // case we got multiple files selected.
            {
                // More than one selected file is rejected outright, even when one of them is a
                // .bin file.
                MessageBox.Show(Resources.GmaEtsPlugin_OpenImportFiles_Please_select_only_one_file_, Resources.GmaEtsPlugin_OpenImportFiles_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else // simply kick the user if only one file is selected and its not .bin
            {
                // A single file that is not .bin is rejected.
                MessageBox.Show(Resources.GmaEtsPlugin_OpenImportFiles_Chose_files__Settings_xml__and__ProxyObjects_xml, Resources.GmaEtsPlugin_OpenImportFiles_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // Reached only from the .bin branch after a full read.
            return true;
        }

        // this methods updates the CommunicationObjects. This step synchronizes the ProxyObjects with the "real"
        // (Imported Device) one. 
        private void UpdateCommunicationObjects()
        {
            // Reads the stored device, so SetObjects must have run before this.
            DeviceCommunicationObjects communicationObjects = s_Device.DeviceCommunicationObjects;

            // Rebuilt on each import. Add throws if two objects share a unique number.
            s_DeviceCommunicationObjects = new Dictionary<int, DeviceCommunicationObject>();
            foreach (DeviceCommunicationObject deviceCommunicationObject in communicationObjects)
            {
                s_DeviceCommunicationObjects.Add(deviceCommunicationObject.CommunicationObject.UniqueNumber, deviceCommunicationObject);
            }

            // The whole update loop runs inside one BulkOperation scope, which is disposed at the
            // end.
            using (new BulkOperation())
            {
                int missingComObjects = 0;
                // Every one of the 551 entries is matched to a communication object.
                for (int i = 0; i < ProxyObjectsCount; i++)
                {
                    // Entry i pairs with unique number i + 1, for example slot 0 with object 1.
                    var comObj = GetComObjectByUniqueNumber(i + 1);

                    // Objects the device lacks are counted, not reported one by one.
                    if (comObj == null)
                    {
                        ++missingComObjects;
                        continue;
                    }

                    // An entry is cleared when the object is write-enabled while KnxComParam1 is
                    // false, when the input is not activated, or when NotInFile is set on object
                    // number 209 or above (i > 207).
                    if ((comObj.CommunicationObject.WriteEnabled && !ProxyObject.KnxComParam1) || 
                        ((!s_TargetObjects[i].ActivateInput) || (s_TargetObjects[i].NotInFile && (i > 207))))
                    {
                        s_TargetObjects[i].DisplayAlarmState = ProxyObject.KnxStateT.KnxNone;
                    }

                    // only set names that filled, in the other case location default name.
                    if (s_TargetObjects[i].Name.Length > 0)
                    {
                        // Surrounding double quotes from the file are stripped before the name is
                        // assigned.
                        comObj.Name = s_TargetObjects[i].Name.Trim('"');
                    }
                    else
                        comObj.Name = comObj.CommunicationObject.Name;
                }

                // One summary message with the count, for example "3 " followed by the
                // UnhandledObjects text.
                if (missingComObjects > 0)
                {
                    _logOperation.Log(LOGSEVERITY.LOG_SEVERITY_ERROR, missingComObjects + " " + Resources.UnhandledObjects);
                    MessageBox.Show( missingComObjects + " " + Resources.UnhandledObjects, Resources.Warning);
                }
            }
        }

        // This methods updates the parameters for the communication objects.
        private void UpdateParameters()
        {
            // Also reads the stored device, and is rebuilt on each import like the object map.
            var parameters = s_Device.DeviceParameters;
            s_DeviceParameters = new Dictionary<int, DeviceParameter>();
            foreach (DeviceParameter deviceParameter in parameters)
            {
                s_DeviceParameters.Add(deviceParameter.Parameter.UniqueNumber, deviceParameter);
            }

            // All parameter writes run in one BulkOperation scope.
            using (new BulkOperation())
            {
                for (var i = 0; i < ProxyObjectsCount; i++)
                {
                    // Entry i pairs with parameter unique number i + 1001, so slots 0 to 550 cover
                    // 1001 to 1551.
                    var parameter = GetParameterInstanceByUniqueNumber(i + 1 + 1000);

                    // Missing parameters are skipped silently. A present one gets 0 when the entry
                    // is KnxNone and 1 in every other state.
                    if (parameter != null)
                        parameter.Value = s_TargetObjects[i].DisplayAlarmState == ProxyObject.KnxStateT.KnxNone ? 0 : 1;
                }
            }
        }
        
        /// <summary>
        /// Returns null for an unknown number. The map is built by UpdateCommunicationObjects, so
        /// calling this before that throws on the null dictionary.
        /// </summary>
        private DeviceCommunicationObject GetComObjectByUniqueNumber(int uniqueNumber)
        {
            DeviceCommunicationObject value;
            if (s_DeviceCommunicationObjects.TryGetValue(uniqueNumber, out value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Returns null for an unknown number. The map is built by UpdateParameters.
        /// </summary>
        private DeviceParameter GetParameterInstanceByUniqueNumber(int uniqueNumber)
        {
            DeviceParameter value;
            if (s_DeviceParameters.TryGetValue(uniqueNumber, out value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Takes the communication object keyed 0, which throws KeyNotFoundException if the device
        /// has no such object. Through its parent parameter block it finds the parameter instance,
        /// then writes the object's ParentParameterValue and then the block's DefaultValue to each
        /// device parameter whose Parameter is that block.
        /// </summary>
        private void ManipulateManufacturerParameters()
        {
            // hint how to manipulate parameters

            var comObj = s_DeviceCommunicationObjects[0];

            // we do not directly get the ParameterInstance but the ParameterBlock
            var parameterBlock = comObj.CommunicationObject.ParentParameter;

            // now look for the according parameter-instance
            DeviceParameter pi;
            // The result is placed in pi.
            s_DeviceParameters.TryGetValue(parameterBlock.UniqueNumber, out pi);

            // now look for the according parameter-instance-relations
            foreach (var deviceParameter in s_DeviceParameters.Values)
            {
                // Reference comparison: only parameters whose Parameter is that very block are
                // changed.
                if (deviceParameter.Parameter != parameterBlock) continue;
                deviceParameter.Value = comObj.CommunicationObject.ParentParameterValue;
                // Written after ParentParameterValue to the same parameter in each matching pass.
                deviceParameter.Value = comObj.CommunicationObject.ParentParameter.DefaultValue;
            }
        }
    }
}
