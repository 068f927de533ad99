/*
 * Finds, checks, imports and loads a device catalogue file. load_catalogue runs a small state
 * loop. It fixes the store folder and sets the shared Constants.IsAdmin flag from an admin.txt
 * marker. It then scans the store for .xml files in admin mode or .ike files otherwise, filters
 * them with pre_check_catalogue and the firmware check, ranks them by version and keeps the first
 * that passes check_catalogue. The chosen file is parsed into Constants.xDoc, and its version and
 * URL go into Constants.settings. Constants.IsAdmin must be set before loadIKEFile, both checks or
 * import_catalogue run, because each branches on it. The helper region does every element lookup
 * and accepts only exactly one matching direct child.
 */
using JaldeLor.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace JaldeLor
{
    [Serializable]
    public partial class DeviceCatalogue
    {
        #region constants
        public const Int32 ELEMENTFORMAT_DECIMAL = 1;
        public const Int32 ELEMENTFORMAT_HEXADECIMALBYTE = 2;
        #endregion

        #region properties
        /// <summary>
        /// Version parts compared by Equals. load_catalogue writes the parsed numbers to
        /// Constants.settings.deviceCatalogue.
        /// </summary>
        public Int32 version;
        public Int32 subVersion;
        public Int32 subSubVersion;
        public DateTime releaseDate;
        /// <summary>
        /// load_catalogue sets this to a fixed path. checkIfIsAdmin, the store scans and
        /// import_catalogue's name-clash test read it.
        /// </summary>
        public String catalogueStoreFolder;
        /// <summary>
        /// While load_catalogue scans, this holds the current candidate so the firmware check can
        /// name it in its log. After a successful load it holds the selected path.
        /// </summary>
        public String fileName;
        #endregion

        #region constructor
        /// <summary>
        /// Starts both strings empty so Equals can call Equals on them without a null check. The
        /// numbers stay zero and releaseDate keeps DateTime's default.
        /// </summary>
        public DeviceCatalogue()
        {
            catalogueStoreFolder = "";
            fileName = "";
        }
        #endregion
        /// <summary>
        /// Value equality over six fields: folder, file name, release date and the three version
        /// numbers. An argument of another type fails the cast and returns false, and any other
        /// exception also yields false.
        /// </summary>
        public override bool Equals(object deviceCatalogueToComp)
        {
            try
            {
                DeviceCatalogue castedDeviceCatalogueToComp;
                try
                {
                    castedDeviceCatalogueToComp = (DeviceCatalogue)deviceCatalogueToComp;
                }
                catch
                {
                    return false;
                }

                // A null argument survives the cast as null, so it is rejected here instead.
                if (castedDeviceCatalogueToComp == null)
                    return false;
                if (!this.catalogueStoreFolder.Equals(castedDeviceCatalogueToComp.catalogueStoreFolder))
                    return false;
                if (!this.fileName.Equals(castedDeviceCatalogueToComp.fileName))
                    return false;
                if (!this.releaseDate.Equals(castedDeviceCatalogueToComp.releaseDate))
                    return false;
                if (!this.version.Equals(castedDeviceCatalogueToComp.version))
                    return false;
                if (!this.subVersion.Equals(castedDeviceCatalogueToComp.subVersion))
                    return false;
                if (!this.subSubVersion.Equals(castedDeviceCatalogueToComp.subSubVersion))
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Sets the shared Constants.IsAdmin flag to true exactly when a file named admin.txt is in
        /// the directory held by the catalogueStoreFolder field. The folder and dialog arguments
        /// are not read. If that directory is missing or unreadable, GetFiles throws and the flag
        /// is cleared, so the store is treated as non-admin.
        /// </summary>
        private void checkIfIsAdmin(string folder, configuration dialog)
        {
            try
            {
                if (Directory.GetFiles(catalogueStoreFolder, "admin.txt").Length > 0)
                {
                    Constants.IsAdmin = true;
                }
                else
                {
                    Constants.IsAdmin = false;
                }
            }
            catch (Exception)
            {
                Constants.IsAdmin = false;
            }
        }


        /// <summary>
        /// Selects and loads the catalogue for the session, or closes the dialog on failure. The
        /// loop keeps its state in FSM_currentState until done is set. Each failure path sets
        /// catalogueOK to false and picks an error message, which is shown once after the loop. On
        /// success the chosen file is parsed one final time into Constants.xDoc, and its header
        /// values are published to Constants.settings and the dialog labels.
        /// </summary>
        public void load_catalogue(configuration dialog)
        {
            
            bool catalogueOK = false;
            String ErrorMsgToPop = "";
            String PopUpCaption;
            
            String selectedCatalogueFileName = null;
            bool done = false;
            // Starting state. The default case also returns here for any other value.
            FSM_loadCatalogue FSM_currentState = FSM_loadCatalogue.OBTAIN_CATALOGUE_STORE;

            XmlDocument xDoc = null;

            try
            {
                while (!done)
                {
                    switch (FSM_currentState)
                    {
                        case FSM_loadCatalogue.OBTAIN_CATALOGUE_STORE:
                            // Fixed store path under the machine-wide application data folder.
                            // Every later scan and the admin.txt test use this field.
                            catalogueStoreFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Jalvirix\\IBOX-KNX-ENO\\CatalogueStore";
                            if (catalogueStoreFolder == String.Empty)
                            {
                                MessageBox.Show(dialog, catalogueStoreFolder + "\n" + Properties.Resources.text19, Properties.Resources.text20, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ErrorMsgToPop = Properties.Resources.error22;
                                done = true;
                                catalogueOK = false;
                            }
                            else
                            {
                                FSM_currentState = FSM_loadCatalogue.CHOOSE_CATALOGUE;
                            }
                            break;
                        case FSM_loadCatalogue.CHOOSE_CATALOGUE:
                            
                            // Must run before the scan, because the admin flag chooses the file
                            // extension here and also the decoding in loadIKEFile and the checks
                            // below.
                            checkIfIsAdmin(catalogueStoreFolder, dialog);
                            string[] catalogueFileNames = null;
                            if (Constants.IsAdmin)
                            {
                                // Admin mode lists plain .xml files and other modes list .ike
                                // files. import_catalogue and pre_check_catalogue make the same
                                // split.
                                catalogueFileNames = Directory.GetFiles(catalogueStoreFolder, "*.xml");
                            }
                            else
                            {
                                catalogueFileNames = Directory.GetFiles(catalogueStoreFolder, "*.ike");
                            }
                            int totalNumberOfCatalogues = catalogueFileNames.Length;
                            // An empty store prompts the user to import a file. After a successful
                            // import the state stays CHOOSE_CATALOGUE, so the next pass rescans
                            // and finds the copy. A cancelled or rejected import ends loading with
                            // error22.
                            if (totalNumberOfCatalogues == 0)
                            {
                                MessageBox.Show(dialog, Properties.Resources.error23 + "\n" + catalogueStoreFolder + "\"!", Properties.Resources.text20, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bool importedOk = import_catalogue(dialog);
                                if (!importedOk)
                                {
                                    catalogueOK = false;
                                    ErrorMsgToPop = Properties.Resources.error22;
                                    done = true;
                                }
                                else
                                {
                                    FSM_currentState = FSM_loadCatalogue.CHOOSE_CATALOGUE;
                                }
                            }
                            else
                            {
                                // Keyed by an inverted version number, so ascending key order
                                // visits the newest catalogue first.
                                SortedList<int, string> versionAndPathCatalogues = new SortedList<int, string>();
                                for (int catalogueCount = 0; catalogueCount < totalNumberOfCatalogues; catalogueCount++)
                                {
                                    xDoc = new XmlDocument();
                                    // Each file must pass the structural pre-check and then the
                                    // firmware requirement. A file that fails either is logged and
                                    // skipped, and only the rest are ranked.
                                    if (pre_check_catalogue(dialog, catalogueFileNames[catalogueCount]))
                                    {
                                        xDoc = loadIKEFile(catalogueFileNames[catalogueCount]);
                                        // Set before the firmware check because that method names
                                        // fileName in its log line, so the log shows this
                                        // candidate.
                                        fileName = catalogueFileNames[catalogueCount];
                                        if (check_minFWversion_VS_currentETSFWversion(dialog, xDoc))
                                        {
                                            XmlElement tmpEEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref xDoc, "EEPtoDPTs_map");
                                            XmlElement tmpCandidateVersion = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpEEPtoDPTs_map, "version");
                                            XmlElement tmpCandidateMainNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpCandidateVersion, "mainNumber");
                                            XmlElement tmpCandidateSubNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpCandidateVersion, "subNumber");
                                            XmlElement tmpCandidateSubSubNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpCandidateVersion, "subSubNumber");
                                            Byte tmpVersionMainNumber = convert_oneByteText_to_byte(tmpCandidateMainNumber.InnerText);
                                            Byte tmpVersionSubNumber = convert_oneByteText_to_byte(tmpCandidateSubNumber.InnerText);
                                            Byte tmpVersionSubSubNumber = convert_oneByteText_to_byte(tmpCandidateSubSubNumber.InnerText);

                                            // Each part is subtracted from 255 and packed into its
                                            // own byte, so a higher version gives a smaller key.
                                            // For example, 2.1.0 gives (253<<16)+(254<<8)+255 =
                                            // 16645887 and 1.5.3 gives (254<<16)+(250<<8)+252 =
                                            // 16710396, so 2.1.0 is tried first. Each part is a
                                            // Byte, so no part can spill into its neighbour.
                                            Int32 versionKey = ((255 - tmpVersionMainNumber) << 16) + ((255 - tmpVersionSubNumber) << 8) + (255 - tmpVersionSubSubNumber);
                                            // Files with the same version share a key. Only the
                                            // first one scanned is kept and the others are
                                            // silently dropped.
                                            if (!versionAndPathCatalogues.ContainsKey(versionKey))
                                            {
                                                versionAndPathCatalogues.Add(versionKey, catalogueFileNames[catalogueCount]);
                                            }
                                        }
                                        else
                                        {
                                            dialog.write_stdout_line(Properties.Resources.text21 + " \"" + catalogueFileNames[catalogueCount] + "\"" + Properties.Resources.error24);
                                        }
                                    }
                                    else
                                    {
                                        dialog.write_stdout_line(Properties.Resources.text21 + " \"" + catalogueFileNames[catalogueCount] + "\"" +Properties.Resources.error25);
                                    }
                                }
                                // Walks the candidates newest first and stops at the first that
                                // passes the full check. Outside admin mode check_catalogue
                                // returns true at once, so the newest surviving candidate is
                                // taken.
                                foreach (string candidateCataloguePath in versionAndPathCatalogues.Values)
                                {
                                    if (check_catalogue(dialog, candidateCataloguePath))
                                    {
                                        selectedCatalogueFileName = candidateCataloguePath;
                                        break;
                                    }
                                }
                                if (selectedCatalogueFileName == null)
                                {
                                    // No candidate survived. The message is chosen by searching
                                    // the dialog log for two fixed phrases. If either is present,
                                    // it shows text21 with error24, the pair also logged for a
                                    // firmware rejection; otherwise it shows error26 with the
                                    // folder. The user is then offered an import, as in the
                                    // empty-store case.
                                    if (dialog.stdout.Text.Contains("newer firmware") || dialog.stdout.Text.Contains("firmware actualizado"))
                                    {
                                        MessageBox.Show(Properties.Resources.text21 + " " + Properties.Resources.error24, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                    else
                                    {
                                        MessageBox.Show(Properties.Resources.error26 + "\n" + catalogueStoreFolder + "\n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                    bool importedOk = import_catalogue(dialog);
                                    if (!importedOk)
                                    {
                                        catalogueOK = false;
                                        done = true;
                                        ErrorMsgToPop = Properties.Resources.error22;
                                    }
                                    else
                                    {
                                        // import_catalogue has already checked the imported file's
                                        // firmware requirement; rescan the store to select it.
                                        FSM_currentState = FSM_loadCatalogue.CHOOSE_CATALOGUE;
                                    }
                                }
                                else
                                {
                                    // Leaving the loop with catalogueOK true is the only route to
                                    // the loading steps below.
                                    dialog.write_stdout_line("After check_catalogue a candidate is found: " + selectedCatalogueFileName);
                                    catalogueOK = true;
                                    done = true;
                                }
                            }
                            break;

                        default:
                            // Recovers from any unexpected state value by restarting at the store
                            // lookup.
                            FSM_currentState = FSM_loadCatalogue.OBTAIN_CATALOGUE_STORE;
                            break;
                    }
                }
            }
            catch(Exception)
            {
                // Any exception inside the loop ends loading with error22. Examples are an
                // unreadable store, a file that cannot be decoded or parsed, or a failed copy
                // during import.
                catalogueOK = false;
                ErrorMsgToPop = Properties.Resources.error22;
                done = true;
            }
            // Failure path: shows the single collected message, closes the configuration dialog
            // and returns before Constants.xDoc is touched.
            if (!catalogueOK)
            {
                PopUpCaption = Properties.Resources.text20;
                MessageBox.Show(dialog, ErrorMsgToPop, PopUpCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                dialog.closeWithoutActions();
                return;
            }
            //catalogue has been selected and it is not wrong: it can be imported as default.

            fileName = selectedCatalogueFileName;
            //Constants.xDoc contains catalogue.
            Constants.xDoc = loadIKEFile(fileName);

            // The selected file passed the pre-check, so each lookup should find one element. This
            // part is outside the try, so an exception here reaches the caller, for example from
            // an impossible date in the DateTime constructor.
            XmlElement tmpCatalogue = checkAndGet_onlyOneDirectChildWithTagNameElement(ref Constants.xDoc, "EEPtoDPTs_map");
            XmlElement tmpReleaseDate = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpCatalogue, "releaseDate");
            XmlElement tmpReleaseDateYear = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpReleaseDate, "year");
            XmlElement tmpReleaseDateMonth = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpReleaseDate, "month");
            XmlElement tmpReleaseDateDay = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpReleaseDate, "day");

            XmlElement tmpVersion = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpCatalogue, "version");
            XmlElement tmpMainNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpVersion, "mainNumber");
            XmlElement tmpSubNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpVersion, "subNumber");
            XmlElement tmpSubSubNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpVersion, "subSubNumber");
            XmlElement tmpEEPUrl = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpVersion, "EEP_URL");

            Byte verMain = convert_oneByteText_to_byte(tmpMainNumber.InnerText);
            Byte verSub = convert_oneByteText_to_byte(tmpSubNumber.InnerText);
            Byte verSubSub = convert_oneByteText_to_byte(tmpSubSubNumber.InnerText);

            //global settings attributes of catalogue
            Constants.settings.deviceCatalogue.version = verMain;
            Constants.settings.deviceCatalogue.subVersion = verSub;
            Constants.settings.deviceCatalogue.subSubVersion = verSubSub;
            // The EEP_URL text is stored in the shared settings as written in the file.
            Constants.settings.eepURL = tmpEEPUrl.InnerText;

            // Year, month and day are parsed as 16-bit integers. Non-numeric text throws here.
            Int16 releaseYear = Convert.ToInt16(tmpReleaseDateYear.InnerText);
            Int16 releaseMonth = Convert.ToInt16(tmpReleaseDateMonth.InnerText);
            Int16 releaseDay = Convert.ToInt16(tmpReleaseDateDay.InnerText);

            // This local hides the releaseDate field, which is left unchanged. The value is used
            // only for the log line below.
            DateTime releaseDate = new DateTime(releaseYear, releaseMonth, releaseDay);
            // For example, parts 2, 1 and 0 print as 2.1.0.
            String catalogueVersion = verMain.ToString() +"."+ verSub.ToString() + "." + verSubSub.ToString();
            dialog.write_stdout_line("Catalogue has been loaded. Release date: " + releaseDate.ToShortDateString() + ". Version: "+catalogueVersion);
            // Called last, once the shared settings already hold the new version and URL.
            dialog.update_labels();
        }

        /// <summary>
        /// Parses a catalogue file into a new XmlDocument. In admin mode the file is read as plain
        /// XML. Otherwise its bytes are decoded as UTF-8 text, passed to Crypto.Decrypt, and the
        /// result is parsed with LoadXml. Constants.IsAdmin must match the file type, or parsing
        /// throws to the caller.
        /// </summary>
        private XmlDocument loadIKEFile(String fileIn)
        {
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities that the file
            // refers to.
            xDoc.XmlResolver = null;

            if (Constants.IsAdmin)
            {
                //text
                xDoc.Load(fileIn);
            }
            else
            {
                //encrypted
                String filetext;
                byte[] bytesFile = File.ReadAllBytes(fileIn);
                filetext = Encoding.UTF8.GetString(bytesFile);
                
                String uncryptFiletext = Crypto.Decrypt(filetext, true);
                xDoc.LoadXml(uncryptFiletext);
            }
            return xDoc;
        }

        /// <summary>
        /// Lets the user pick a catalogue and copies it into the store, returning true only after a
        /// copy. Cancelling the picker, failing check_catalogue (which shows a popup) or failing
        /// the firmware check (logged by that method) returns false. The picker filter and the
        /// store scan both follow Constants.IsAdmin, so an import matches the file type
        /// load_catalogue scans for.
        /// </summary>
        public bool import_catalogue(configuration dialog)
        {
            bool imported = false;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;
            if (Constants.IsAdmin)
            {
                openFileDialog.DefaultExt = "xml";
                openFileDialog.Filter = "XML files (*.xml)|*.xml";
            }
            else
            {
                openFileDialog.DefaultExt = "ike";
                openFileDialog.Filter = "IKE files (*.ike)|*.ike";
            }

            DialogResult result = openFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // does file pass check?
                if (check_catalogue(dialog, openFileDialog.FileName))
                {
                    // does file pass minimumFW version?
                    XmlDocument xDoc = new XmlDocument();
                    // Outside admin mode check_catalogue passes every file, so within this method
                    // this decoded load and the firmware check are the only tests an .ike file
                    // gets. A file that cannot be decoded or parsed throws out of this method.
                    xDoc = loadIKEFile(openFileDialog.FileName);
                    if (check_minFWversion_VS_currentETSFWversion(dialog, xDoc))
                    {
                        string catalogueFileNameToImport = Path.GetFileName(openFileDialog.FileName);
                        string catalogueFileNameToImportWithoutExtension = Path.GetFileNameWithoutExtension(catalogueFileNameToImport);
                        // The destination folder comes from Constants.settings.deviceCatalogue,
                        // while the existing-file scan uses this instance's catalogueStoreFolder.
                        // The clash test below compares paths, so both must hold the same folder
                        // string.
                        string catalogueFetchedPath = Constants.settings.deviceCatalogue.catalogueStoreFolder;
                        string catalogueAbsolutePathToWrite = Path.Combine(catalogueFetchedPath, catalogueFileNameToImport);
                        string[] localCataloguesAbsolutePath;
                        if (Constants.IsAdmin)
                        {
                            localCataloguesAbsolutePath = Directory.GetFiles(catalogueStoreFolder, "*.xml");
                        }
                        else
                        {
                            localCataloguesAbsolutePath = Directory.GetFiles(catalogueStoreFolder, "*.ike");
                        }

                            
                        // Finds a free destination name. Pass 0 tries the picked name, and later
                        // passes append " (n)" before a lowercase extension. For example, if
                        // cat.ike and cat (1).ike exist, passes 0 and 1 clash and cat (2).ike is
                        // used. The test is an exact, case-sensitive string match against the
                        // scanned paths.
                        bool sameNameFile = false;
                        int appendingIndex = 0;
                        while (!sameNameFile)
                        {
                            if (appendingIndex == 0)
                            {
                                catalogueAbsolutePathToWrite = Path.Combine(catalogueFetchedPath, catalogueFileNameToImport);
                            }
                            else
                            {
                                if (Constants.IsAdmin)
                                {
                                    catalogueAbsolutePathToWrite = Path.Combine(catalogueFetchedPath, catalogueFileNameToImportWithoutExtension + " (" + appendingIndex + ").xml");
                                }
                                else
                                {
                                    catalogueAbsolutePathToWrite = Path.Combine(catalogueFetchedPath, catalogueFileNameToImportWithoutExtension + " (" + appendingIndex + ").ike");
                                }
                            }
                            // Assume the name is free until a scanned path matches it.
                            sameNameFile = true;
                            foreach (String cataloguePath in localCataloguesAbsolutePath)
                            {
                                if (cataloguePath.Equals(catalogueAbsolutePathToWrite))
                                {
                                    sameNameFile = false;
                                }
                            }
                            appendingIndex++;
                        }
                        // Copies without overwriting. An existing target or an I/O error throws to
                        // the caller; inside load_catalogue that is caught by its try.
                        File.Copy(openFileDialog.FileName, catalogueAbsolutePathToWrite);
                        dialog.write_stdout_line("Catalogue has been imported: " + catalogueAbsolutePathToWrite);
                        imported = true;
                    }
                }
                else
                {
                    dialog.show_PopUp_msg("Wrong catalogue file!");
                }
            }
            
            return imported;

        }

        /// <summary>
        /// Returns true when the connected device's application program version is at least the
        /// catalogue's minFWversion. The main number is shifted four bits left and the sub number
        /// is added. For example, main 3 and sub 2 give 3&lt;&lt;4 + 2 = 50, so a device version of
        /// 50 passes and 49 fails. A missing element leaves a null that makes the next lookup or
        /// InnerText throw, instead of returning false.
        /// </summary>
        public bool check_minFWversion_VS_currentETSFWversion(configuration dialog, XmlDocument xDoc)
        {
            bool check_OK = false;
            // The log names the fileName field. load_catalogue sets that field to the candidate
            // before calling, so the line matches the file being checked.
            dialog.write_stdout_line("Checking minimum FW version required by catalogue (" + fileName + ")...");

            // Copied into an XmlNode variable because a ref argument must match the parameter type
            // exactly, which selects the XmlNode overload.
            XmlNode file = xDoc;
            XmlElement tmpEEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref file, "EEPtoDPTs_map");
            XmlElement tmpMinFWversion = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpEEPtoDPTs_map, "minFWversion");
            XmlElement tmpMainNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpMinFWversion, "mainNumber");
            XmlElement tmpSubNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref tmpMinFWversion, "subNumber");
            Byte verMain = convert_oneByteText_to_byte(tmpMainNumber.InnerText);
            Byte verSub = convert_oneByteText_to_byte(tmpSubNumber.InnerText);

            Int16 catMinFWVer = (Int16)(verMain << 4);
             catMinFWVer += verSub ;
            // The device value comes from the shared Constants._theDevice and is compared as a
            // signed 16-bit number.
            Int16 etsFwVersion = Constants._theDevice.ApplicationProgram.Version;

            if (etsFwVersion >= catMinFWVer)
            {
                check_OK = true;
            }
            return check_OK;
        }

        /// <summary>
        /// Full structural check, which reads the file only in admin mode; outside admin mode it
        /// returns true at once. Each section is looked up as a single direct child and passed to
        /// its own check method: root, releaseDate, version, minFWversion, LUTs_map, profiles and
        /// deviceToEEPs_map. A failure is logged and clears check_OK, but checking continues, so
        /// one run reports every bad section. Exceptions are logged and count as failure.
        /// </summary>
        public bool check_catalogue(configuration dialog, String fileName)
        {
            bool check_OK = true;
            if (!Constants.IsAdmin)
            {
                return true;
            }

            try
            {
                dialog.write_stdout_line("Checking catalogue consistency (" + fileName + ")...");
                // Only an all-lowercase or all-uppercase .xml extension passes.
                check_OK = fileName.EndsWith(".xml") || fileName.EndsWith(".XML");
                if (!check_OK)
                {
                    dialog.write_stdout_line("Catalogue file is neither \".xml\" nor \".XML\"!");
                    check_OK = false;
                }
                else
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    // Loads with XmlDocument.Load directly rather than through loadIKEFile, since
                    // only plain XML reaches this point.
                    xDoc.Load(fileName);

                    String currentFunctionPath = "catalogue";
                    const String OnlyOneCatalogueTag = "EEPtoDPTs_map";
                    XmlNode aux = xDoc;
                    // A missing root does not return early. The next lookup on the null element
                    // throws, and the catch below records the failure.
                    XmlElement catalogue_ = checkAndGet_onlyOneDirectChildWithTagNameElement(ref aux, OnlyOneCatalogueTag);
                    if (catalogue_ == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + OnlyOneCatalogueTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    // currentFunctionPath builds a backslash path for log messages, such as
                    // catalogue\EEPtoDPTs_map\version.
                    currentFunctionPath += ("\\" + OnlyOneCatalogueTag);

                    String CatalogueReleaseDateTag = "releaseDate";
                    XmlElement releaseDate = checkAndGet_onlyOneDirectChildWithTagNameElement(ref catalogue_, CatalogueReleaseDateTag);
                    if (releaseDate == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + CatalogueReleaseDateTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    else if (!check_releaseDate(dialog, currentFunctionPath + "\\" + CatalogueReleaseDateTag, releaseDate))
                    {
                        dialog.write_stdout_line("\"" + CatalogueReleaseDateTag + "\" element is wrong!");
                        check_OK = false;
                    }

                    const String CatalogueVersionTag = "version";
                    XmlElement version = checkAndGet_onlyOneDirectChildWithTagNameElement(ref catalogue_, CatalogueVersionTag);
                    if (version == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + CatalogueVersionTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    else if (!check_version(dialog, currentFunctionPath + "\\" + CatalogueVersionTag, ref version))
                    {
                        dialog.write_stdout_line("\"" + CatalogueVersionTag + "\" element is wrong!");
                        check_OK = false;
                    }

                    const String CatalogueMinFWversionTag = "minFWversion";
                    XmlElement minFWversion = checkAndGet_onlyOneDirectChildWithTagNameElement(ref catalogue_, CatalogueMinFWversionTag);
                    if (minFWversion == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + CatalogueMinFWversionTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    else if (!check_minFWversion(dialog, currentFunctionPath + "\\" + CatalogueMinFWversionTag, minFWversion))
                    {
                        dialog.write_stdout_line("\"" + CatalogueMinFWversionTag + "\" element is wrong!");
                        check_OK = false;
                    }

                    const String CatalogueLUTsMapTag = "LUTs_map";
                    XmlElement LUTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref catalogue_, CatalogueLUTsMapTag);
                    if (LUTs_map == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + CatalogueLUTsMapTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    else if (!check_LUTs_map(dialog, currentFunctionPath + "\\" + CatalogueLUTsMapTag, LUTs_map))
                    {
                        dialog.write_stdout_line("\"" + CatalogueLUTsMapTag + "\" element is wrong!");
                        check_OK = false;
                    }

                    const String CatalogueProfilesTag = "profiles";
                    XmlElement profiles = checkAndGet_onlyOneDirectChildWithTagNameElement(ref catalogue_, CatalogueProfilesTag);
                    if (profiles == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + CatalogueProfilesTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    else if (!check_profiles(dialog, currentFunctionPath + "\\" + CatalogueProfilesTag, profiles, xDoc))
                    {
                        dialog.write_stdout_line("\"" + CatalogueProfilesTag + "\" element is wrong!");
                        check_OK = false;
                    }

                    const String CatalogueDeviceToEEPs_mapTag = "deviceToEEPs_map";
                    XmlElement deviceToEEPs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref catalogue_, CatalogueDeviceToEEPs_mapTag);
                    if (deviceToEEPs_map == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + CatalogueDeviceToEEPs_mapTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    else if (!check_deviceToEEPs_map(dialog, currentFunctionPath + "\\" + CatalogueDeviceToEEPs_mapTag, deviceToEEPs_map, xDoc))
                    {
                        dialog.write_stdout_line("\"" + CatalogueDeviceToEEPs_mapTag + "\" element is wrong!");
                        check_OK = false;
                    }
                }
            }
            catch
            {
                dialog.write_stdout_line("There was an expection parsing catalogue!");
                check_OK = false;
            }
            // The summary line is written on every path, including after a caught exception.
            String theResult;
            if (check_OK)
            {
                theResult = "Catalogue is consistent.";
            }
            else
            {
                theResult = "Catalogue is not consistent!";
            }
            dialog.write_stdout_line("Finished checking catalogue... " + theResult);
            return check_OK;
        }

        /// <summary>
        /// Lighter check used while scanning the store. It checks the extension for the current
        /// mode (.xml in admin mode, .ike otherwise, all lowercase or all uppercase). It parses the
        /// file through loadIKEFile, so .ike files are decoded first, and checks only the root,
        /// releaseDate, version and minFWversion. Failures are logged and return false, and any
        /// exception, including a failed decode, is caught.
        /// </summary>
        public bool pre_check_catalogue(configuration dialog, String fileName)
        {
            bool check_OK = true;
            try
            {
                dialog.write_stdout_line("Pre-checking catalogue consistency (" + fileName + ")...");
                // The admin branch below overwrites this result, so only one extension rule
                // applies in each mode.
                check_OK = fileName.EndsWith(".ike") || fileName.EndsWith(".IKE");
                if (Constants.IsAdmin)
                {
                    check_OK = fileName.EndsWith(".xml") || fileName.EndsWith(".XML");
                }
                if (!check_OK)
                {
                    if (Constants.IsAdmin)
                    {
                        dialog.write_stdout_line("Catalogue file is neither \".xml\" nor \".XML\"");
                    }
                    else
                    {
                        dialog.write_stdout_line("Catalogue file is neither \".ike\" nor \".IKE\"");
                    }
                    check_OK = false;
                }
                else
                {
                    String currentFunctionPath = "catalogue";
                    const String OnlyOneCatalogueTag = "EEPtoDPTs_map";

                    XmlDocument xDoc = loadIKEFile(fileName);

                    XmlNode aux = xDoc;
                    XmlElement catalogue_ = checkAndGet_onlyOneDirectChildWithTagNameElement(ref aux, OnlyOneCatalogueTag);
                    if (catalogue_ == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + OnlyOneCatalogueTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    currentFunctionPath += ("\\" + OnlyOneCatalogueTag);


                    String CatalogueReleaseDateTag = "releaseDate";
                    XmlElement releaseDate = checkAndGet_onlyOneDirectChildWithTagNameElement(ref catalogue_, CatalogueReleaseDateTag);
                    if (releaseDate == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + CatalogueReleaseDateTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    else if (!check_releaseDate(dialog, currentFunctionPath + "\\" + CatalogueReleaseDateTag, releaseDate))
                    {
                        dialog.write_stdout_line("\"" + CatalogueReleaseDateTag + "\" element is wrong!");
                        check_OK = false;
                    }

                    const String CatalogueVersionTag = "version";
                    XmlElement version = checkAndGet_onlyOneDirectChildWithTagNameElement(ref catalogue_, CatalogueVersionTag);
                    if (version == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + CatalogueVersionTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    else if (!check_version(dialog, currentFunctionPath + "\\" + CatalogueVersionTag, ref version))
                    {
                        dialog.write_stdout_line("\"" + CatalogueVersionTag + "\" element is wrong!");
                        check_OK = false;
                    }

                    const String CatalogueMinFWversionTag = "minFWversion";
                    XmlElement minFWversion = checkAndGet_onlyOneDirectChildWithTagNameElement(ref catalogue_, CatalogueMinFWversionTag);
                    if (minFWversion == null)
                    {
                        dialog.write_stdout_line("There is not only one \"" + CatalogueMinFWversionTag + "\" element in " + currentFunctionPath + "!");
                        check_OK = false;
                    }
                    else if (!check_minFWversion(dialog, currentFunctionPath + "\\" + CatalogueMinFWversionTag, minFWversion))
                    {
                        dialog.write_stdout_line("\"" + CatalogueMinFWversionTag + "\" element is wrong!");
                        check_OK = false;
                    }

                }
            }
            catch
            {
                dialog.write_stdout_line("There was an expection parsing catalogue!");
                check_OK = false;
            }

            String theResult;
            if (check_OK)
            {
                theResult = "Catalogue is consistent.";
            }
            else
            {
                theResult = "Catalogue is not consistent!";
            }
            dialog.write_stdout_line("Finished pre-checking catalogue... " + theResult);
            return check_OK;
        }



        #region helpers
        /// <summary>
        /// Returns the inner text of the single direct child named tagName, or null when there is
        /// none or more than one. This XmlNode overload does no language lookup.
        /// </summary>
        public String checkAndGet_onlyOneDirectChildWithTagName(ref XmlNode container, String tagName)
        {
            String text = null;
            SortedList aux = getDirectChildsWithTagName(container, tagName);
            if (aux.Count == 1)
            {
                XmlElement directChild = (XmlElement)aux.GetByIndex(0);
                text = directChild.InnerText;
            }
            aux.Clear();
            return text;
        }

        /// <summary>
        /// Same rule for an element container, with a language step for the tags name,
        /// weakVal_whenORed, weakVal_whenANDed, description and text. It first looks for the tag
        /// plus "_" plus Constants.lang, then falls back to the plain tag if there is no such child
        /// or the first one is empty. With lang es, name_es is used if present and non-empty,
        /// otherwise name. Two name_es children give a count of 2 and a null result, with no
        /// fallback.
        /// </summary>
        public String checkAndGet_onlyOneDirectChildWithTagName(ref XmlElement container, String tagName)
        {
            String text = null;
            SortedList aux;

            if (tagName.Equals("name") || tagName.Equals("weakVal_whenORed") || tagName.Equals("weakVal_whenANDed") || tagName.Equals("description") || tagName.Equals("text"))
            {
                aux = getDirectChildsWithTagName(container, (tagName + "_" + Constants.lang));
                //If no name is found that language, default is taken
                if (aux.Count == 0 || ((XmlElement)aux.GetByIndex(0)).InnerXml.Equals(string.Empty))
                {
                    aux = getDirectChildsWithTagName(container, tagName);
                }
            }
            else
            {
                aux = getDirectChildsWithTagName(container, tagName);
            }

            if (aux.Count == 1)
            {
                XmlElement directChild = (XmlElement)aux.GetByIndex(0);
                text = directChild.InnerText;
            }
            aux.Clear();
            return text;
        }
        /// <summary>
        /// Collects a tag's texts in every language into a MultiLanguageText. Nothing is added
        /// unless the container has children and its first child has content. The "default" entry
        /// is whatever the language-aware lookup returns, so for localized tags it can already be
        /// the current language's text.
        /// </summary>
        public MultiLanguageText checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref XmlElement container, String tagName)
        {
            MultiLanguageText text = new MultiLanguageText();
            SortedList aux_parent = getDirectChilds(container);


            if (aux_parent.Count != 0 && !((XmlElement)aux_parent.GetByIndex(0)).InnerXml.Equals(string.Empty))
            {
                String defaultLabel = "";
                defaultLabel = checkAndGet_onlyOneDirectChildWithTagName(ref container, tagName);
                if (defaultLabel != null)
                {
                    text.add_translationText(defaultLabel, "default");
                }
                // Each direct child whose name contains the tag plus an underscore adds its text
                // under a code taken from its name. The test uses Contains, not a prefix match.
                foreach (XmlElement item in aux_parent.Values)
                {
                    if (item.Name.Contains(tagName + "_"))
                    {
                        Char[] delimiters = { '_' };
                        // For example, name_en splits into two parts and is stored under en.
                        // DPT1_Heat_es splits into three parts and is stored under es, the third
                        // part, which is also used when there are more parts.
                        string[] words = item.Name.Split(delimiters);
                        string itemText = item.InnerText;
                        if (words.Length == 2)
                        {
                            text.add_translationText(itemText, words[1]);
                        }
                        else if (words.Length >= 3)
                        {
                            //DPT1_Heat instead of DPT1_Heat_0_1 (text for 0=Heat, 1 = Cool)
                            text.add_translationText(itemText, words[2]);
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Returns the single direct child element named tagName, or null for zero or several
        /// matches. Only the tag name gets the language step: name_ plus Constants.lang first, with
        /// plain name as the fallback. Every other tag is looked up as written, and a null
        /// container throws.
        /// </summary>
        public XmlElement checkAndGet_onlyOneDirectChildWithTagNameElement(ref XmlElement container, String tagName)
        {
            XmlElement directChild = null;

            SortedList aux;
            if (tagName.Equals("name"))
            {
                aux = getDirectChildsWithTagName(container, tagName+"_" +Constants.lang);
                //If no name is found that language, default is taken
                if (aux.Count == 0 || ((XmlElement)aux.GetByIndex(0)).InnerXml.Equals(string.Empty))
                {
                    aux = getDirectChildsWithTagName(container, tagName);
                }
            }
            else
            {
                aux = getDirectChildsWithTagName(container, tagName);
            }

            if (aux.Count == 1)
            {
                directChild = (XmlElement)aux.GetByIndex(0);
            }
            aux.Clear();
            return directChild;
        }

        /// <summary>
        /// XmlNode overload with no language step. It is used where the caller holds an XmlNode
        /// variable, since a ref argument must match the parameter type.
        /// </summary>
        public XmlElement checkAndGet_onlyOneDirectChildWithTagNameElement(ref XmlNode container, String tagName)
        {
            XmlElement directChild = null;

            SortedList aux = getDirectChildsWithTagName(container, tagName);
            if (aux.Count == 1)
            {
                directChild = (XmlElement)aux.GetByIndex(0);
            }
            aux.Clear();
            return directChild;
        }

        /// <summary>
        /// XmlDocument overload. A document's only direct child element is its root, so this
        /// returns the root when its name is tagName and null otherwise.
        /// </summary>
        public XmlElement checkAndGet_onlyOneDirectChildWithTagNameElement(ref XmlDocument container, String tagName)
        {
            XmlElement directChild = null;

            SortedList aux = getDirectChildsWithTagName(container, tagName);
            if (aux.Count == 1)
            {
                directChild = (XmlElement)aux.GetByIndex(0);
            }
            aux.Clear();
            return directChild;
        }

        /// <summary>
        /// Returns the matches for tagName whose parent is the container itself, keyed 0, 1, 2 in
        /// document order. GetElementsByTagName searches all descendants, so the parent test drops
        /// deeper matches. In
        /// &lt;version&gt;&lt;mainNumber/&gt;&lt;x&gt;&lt;mainNumber/&gt;&lt;/x&gt;&lt;/version&gt;,
        /// only the first mainNumber counts.
        /// </summary>
        public SortedList getDirectChildsWithTagName(XmlNode container, String tagName)
        {
            XmlNodeList generalChildList;
            // A document is routed to its own overload because the XmlNode overload casts to
            // XmlElement, which a document is not.
            if (container is XmlDocument)
            {
                generalChildList = getGeneralChildsWithTagName((XmlDocument)container, tagName);
            }
            else
            {
                generalChildList = getGeneralChildsWithTagName(container, tagName);
            }

            SortedList directChildList = new SortedList();
            short index = 0;
            foreach (XmlElement generalChild in generalChildList)
            {
                // Reference comparison against the container node, which keeps only its own
                // children.
                if (generalChild.ParentNode == container)
                {
                    directChildList.Add(index++, generalChild);
                }
            }
            return directChildList;
        }

        /// <summary>
        /// Lists every child node, keyed 0, 1, 2 in order. Each child must be an element, because
        /// the foreach casts every node to XmlElement and throws on a text or comment node.
        /// </summary>
        public SortedList getDirectChilds(XmlNode container)
        {
            SortedList directChildList = new SortedList();
            XmlNodeList generalChildList = container.ChildNodes;
            short index = 0;
            foreach (XmlElement generalChild in generalChildList)
            {
                if (generalChild.ParentNode == container)
                {
                    directChildList.Add(index++, generalChild);
                }
            }
            return directChildList;
        }
        public XmlNodeList getGeneralChildsWithTagName(XmlDocument container, String tagName)
        {
            return container.GetElementsByTagName(tagName);
        }

        public XmlNodeList getGeneralChildsWithTagName(XmlElement container, String tagName)
        {
            return container.GetElementsByTagName(tagName);
        }
        /// <summary>
        /// Callers must pass an element here because the cast throws for any other node kind. This
        /// is why getDirectChildsWithTagName sends documents to the XmlDocument overload.
        /// </summary>
        public XmlNodeList getGeneralChildsWithTagName(XmlNode container, String tagName)
        {
            return ((XmlElement)container).GetElementsByTagName(tagName);
        }
        #endregion

    }
}
