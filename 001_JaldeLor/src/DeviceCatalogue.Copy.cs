/*
 * Finds, validates and loads the device catalogue, an XML document with an EEPtoDPTs_map root, and
 * imports new catalogue files into the catalogue store folder. load_catalogue drives a small state
 * machine: it lists the store, uses pre_check_catalogue and
 * check_minFWversion_VS_currentETSFWversion to filter candidates, ranks them by version, confirms
 * them with check_catalogue, and publishes the winner to Constants.xDoc and Constants.settings.
 * Constants.IsAdmin, set by checkIfIsAdmin, decides whether plain *.xml files or encrypted *.ike
 * files are used. The file lookups, loading and checks all depend on that flag. The checkAndGet_*
 * and getDirectChild* helpers resolve elements that must occur exactly once as direct children,
 * with optional language-specific variants.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;

using JaldeLor.Model;
using System.Collections.Generic;

namespace JaldeLor{
    [Serializable]
    public partial class DeviceCatalogue{
        public const int ELEMENTFORMAT_DECIMAL = 1;
        public const int ELEMENTFORMAT_HEXADECIMALBYTE = 2;

        /// <summary>
        /// Version triple of the catalogue, compared in Equals; load_catalogue writes the loaded
        /// values to Constants.settings.deviceCatalogue, not to the instance it runs on.
        /// </summary>
        public int version;
        public int subVersion;
        public int subSubVersion;
        public DateTime releaseDate;

        /// <summary>
        /// Folder the catalogue files are listed from and imported into; load_catalogue overwrites
        /// it with a fixed path under the common application data folder.
        /// </summary>
        public string catalogueStoreFolder;
        /// <summary>
        /// Path of the chosen catalogue file, set only after a successful load_catalogue.
        /// </summary>
        public string fileName;

        /// <summary>
        /// Both strings start empty rather than null, so Equals can call Equals on them without a
        /// null check on this side.
        /// </summary>
        public DeviceCatalogue(){
            catalogueStoreFolder = "";
            fileName = "";
        }

        /// <summary>
        /// Two catalogues are equal when folder, file name, release date and all three version
        /// parts match; a cast failure, a null argument or any exception gives false rather than
        /// throwing.
        /// </summary>
        public override bool Equals(Object deviceCatalogueToComp){
            try{
                DeviceCatalogue compare;
                // The cast throws InvalidCastException for a non-catalogue argument, which is
                // turned into false here.
                try{compare = (DeviceCatalogue) deviceCatalogueToComp;}
                catch{return false;}
            
                if(compare == null)return false;
                if(!catalogueStoreFolder.Equals(compare.catalogueStoreFolder))return false;
                if(!fileName.Equals(compare.fileName))return false;
                if(!releaseDate.Equals(compare.releaseDate))return false;
                if(!version.Equals(compare.version))return false;
                if(!subVersion.Equals(compare.subVersion))return false;
                if(!subSubVersion.Equals(compare.subSubVersion))return false;
                return true;
            }
            catch{return false;}
        }

        public override int GetHashCode(){
            // Uses the object's default hash, not the fields compared in Equals.
            return base.GetHashCode();
        }

        /// <summary>
        /// Resolves the store folder from a shortcut file named catalogueStore.lnk placed next to
        /// the running assembly, and returns the shortcut's target path. Every failure returns
        /// string.Empty, and most failures also show a pop-up through the dialog.
        /// </summary>
        public string obtain_catalogueStoreFolder(configuration dialog){
            //returns string.Empty in case of problem
            //Path to catalogueStore folder will be searched relative to execution assembly.
            string initialPath,containingFolder;
            string[] links;
            try{
                Assembly assemblyInfo = System.Reflection.Assembly.GetExecutingAssembly();
                initialPath = assemblyInfo.Location;
                // The assembly's containing folder is the only place searched; subfolders are not
                // scanned.
                containingFolder = Directory.GetParent(initialPath).FullName;
                // Any IO or security exception while locating the assembly or listing shortcuts
                // ends in error20 and an empty result.
                links=Directory.GetFiles(containingFolder,"*.lnk");            
            }
            catch{
                dialog.show_PopUp_msg(Properties.Resources.error20);
                return string.Empty;
            }


            if(links.Length == 0){
                dialog.show_PopUp_msg(Properties.Resources.error21);
                return string.Empty;
            }
            else{
                bool croFolderSearchSuccess = false;
                string folderShortcutPath = "";
                string fileName;
                foreach(string link in links){
                    fileName = Path.GetFileName(link);
                    // The match is an exact, case-sensitive comparison on the file name, so
                    // "CatalogueStore.lnk" would not be found.
                    if(fileName.Equals("catalogueStore.lnk")){
                        croFolderSearchSuccess = true;
                        folderShortcutPath = link;
                        break;
                    }
                }
                if(!croFolderSearchSuccess){
                    dialog.show_PopUp_msg(Properties.Resources.error21 + "\r\n\r\n\"catalogueStore.lnk\" file could not be found (at \""
                                            + containingFolder + "\").");
                    return string.Empty;
                }

                // Found catalogueStore.lnk file. Now extract path to catalogueStore folder:
                try{
                    // The shortcut is read through the Windows Script Host COM objects;
                    // CreateShortcut on an existing .lnk opens it so its TargetPath can be read.
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(folderShortcutPath);
                    return shortcut.TargetPath;
                }
                catch{
                    // A COM failure returns an empty path silently, unlike the earlier failure
                    // paths, which show a message.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Sets the global Constants.IsAdmin to true only when an admin.txt file exists in
        /// catalogueStoreFolder. It looks in the field, not in the folder argument, and leaves the
        /// flag false when the folder is missing or unreadable. The flag then selects the .xml or
        /// .ike mode used by every load and check in this class.
        /// </summary>
        private void checkIfIsAdmin(string folder, configuration dialog){
            try
            {
                string[] txt = Directory.GetFiles(catalogueStoreFolder, "admin.txt");
                if (txt.Length > 0)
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
        /// Loops between two states until a catalogue is chosen or the user gives up. On failure it
        /// shows an error and closes the dialog through closeWithoutActions. On success it records
        /// the file, puts the parsed document in Constants.xDoc and copies the release date,
        /// version and EEP URL into the settings.
        /// </summary>
        public void load_catalogue(configuration dialog){
            bool result = false;
            string errorMsg = "";
            string title;
            string finalChosenCatalogueFN = null; //needed a temp variable because of reassignments
            bool exitLoop = false;

            // The state machine starts by fixing the store folder, then stays in CHOOSE_CATALOGUE,
            // re-listing the store after each successful import.
            FSM_loadCatalogue state = FSM_loadCatalogue.OBTAIN_CATALOGUE_STORE;
            XmlDocument originalXmlDocument_chosenCatalogue = null; //needed to get all the reference catalogue items

            try{
                while(!exitLoop){
                    switch(state){
                        case FSM_loadCatalogue.OBTAIN_CATALOGUE_STORE:
                            // The store folder is fixed here; obtain_catalogueStoreFolder is not
                            // used by this method.
                            catalogueStoreFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Intesis\SYVAVIO-KNX-ENO\CatalogueStore";
                            
                            if(catalogueStoreFolder == string.Empty) {
                                MessageBox.Show(dialog, catalogueStoreFolder + "\n" + Properties.Resources.text19, Properties.Resources.text20, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                errorMsg = Properties.Resources.error22;
                                exitLoop = true;
                                result = false;
                            }
                            else
                                state = FSM_loadCatalogue.CHOOSE_CATALOGUE;
                            break;

                        case FSM_loadCatalogue.CHOOSE_CATALOGUE:
                            // Admin mode is re-evaluated on every pass, so adding or removing
                            // admin.txt between imports changes which extension is listed.
                            checkIfIsAdmin(catalogueStoreFolder, dialog);
                            string[] fileEntries = null;

                            if (Constants.IsAdmin)
                            {
                                fileEntries = Directory.GetFiles(catalogueStoreFolder, "*.xml");
                            }
                            else
                            {
                                fileEntries = Directory.GetFiles(catalogueStoreFolder, "*.ike");
                            }

                            // An empty store offers an import; if the user imports a file, the
                            // next pass lists the store again and includes it.
                            if(fileEntries.Length == 0){
                                MessageBox.Show(dialog,
                                                Properties.Resources.error23 + "\n"
                                                        + catalogueStoreFolder + "\"!",
                                                    Properties.Resources.text20,
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Error);
                                bool importCatResult = import_catalogue(dialog);
                                if(!importCatResult){
                                    result = false;
                                    errorMsg = Properties.Resources.error22;
                                    exitLoop = true;
                                }
                                else
                                    state = FSM_loadCatalogue.CHOOSE_CATALOGUE;
                            }
                            else
                            {
                                // SortedList keys are ascending, so the version ranking in the key
                                // makes the newest catalogue come first.
                                SortedList<int, string> candidate_catalogue_filenames = new SortedList<int, string>();
                                for(int i=0; i<fileEntries.Length; i++){
                                    // The document is reset for each file; after the loop it holds
                                    // only the last loaded candidate, which is why the chosen file
                                    // is loaded again on success.
                                    originalXmlDocument_chosenCatalogue = new XmlDocument();
                                    // The document is loaded only after pre_check_catalogue accepts
                                    // the file, so a file that cannot be loaded is skipped.
                                    if (pre_check_catalogue(dialog,fileEntries[i])){
                                    // pre_check_catalogue has already loaded this file once; it is
                                    // loaded again here to read the firmware requirement and the
                                    // version.
                                    originalXmlDocument_chosenCatalogue = loadIKEFile(fileEntries[i]);
                                      if(check_minFWversion_VS_currentETSFWversion(dialog, originalXmlDocument_chosenCatalogue))
                                    {
                                        XmlElement EEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref originalXmlDocument_chosenCatalogue, "EEPtoDPTs_map");
                                        XmlElement version = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, "version");
                                        XmlElement mainNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref version, "mainNumber");
                                        XmlElement subNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref version, "subNumber");
                                        XmlElement subSubNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref version, "subSubNumber");
                                        byte mainNum = convert_oneByteText_to_byte(mainNumber.InnerText);
                                        byte subNum = convert_oneByteText_to_byte(subNumber.InnerText);
                                        byte subSubNum = convert_oneByteText_to_byte(subSubNumber.InnerText);
                                        // Each version part is subtracted from 255 before packing,
                                        // and subtraction binds tighter than the shift, so higher
                                        // versions give smaller keys. For example, 2.1.0 gives
                                        // (253<<16)+(254<<8)+255 = 16645887 and 1.5.3 gives
                                        // (254<<16)+(250<<8)+252 = 16710396, so 2.1.0 is tried
                                        // first.
                                        int id = (255-mainNum<<16)+(255-subNum<<8)+(255-subSubNum);
                                        // When two files carry the same version, only the first
                                        // one listed is kept.
                                        if (!candidate_catalogue_filenames.ContainsKey(id)){
                                            candidate_catalogue_filenames.Add(id, fileEntries[i]);
                                        }
                                    }
                                    else{
                                        // Files that pass the pre-check but require newer device
                                        // firmware are logged and skipped.
                                        dialog.write_stdout_line(Properties.Resources.text21 + " \"" + fileEntries[i] + "\"" + Properties.Resources.error24);
                                    }
                                    }
                                  else { 
                                        // Files failing the pre-check, including unreadable or
                                        // undecryptable ones, are logged and skipped.
                                        dialog.write_stdout_line(Properties.Resources.text21 + " \"" + fileEntries[i] + "\"" + Properties.Resources.error25);
                                    }
                                }
                                
                                // Candidates are tried newest first, and the first one that passes
                                // the full check wins; in non-admin mode check_catalogue always
                                // returns true, so the newest candidate wins.
                                foreach(string fileName in candidate_catalogue_filenames.Values){
                                    if(check_catalogue(dialog,fileName)){
                                        finalChosenCatalogueFN = fileName;
                                        break;
                                    }
                                }
                                if(finalChosenCatalogueFN == null){
                                    // The message shown is chosen by searching the accumulated log
                                    // text for either phrase, so it depends on the wording of
                                    // earlier log lines and on the UI language.
                                    if (dialog.stdout.Text.Contains("newer firmware") || dialog.stdout.Text.Contains("firmware actualizado"))
                                    {
                                        //The catalogue is newer than this application
                                        MessageBox.Show(Properties.Resources.text21 +" "+ Properties.Resources.error24, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                    else
                                    {
                                        //The catalogue file may be wrong for some reason
                                        MessageBox.Show(Properties.Resources.error26 + "\n"+catalogueStoreFolder+"\n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                    // Whether or not the import succeeds, the user is asked to
                                    // import before the method gives up.
                                    if(!import_catalogue(dialog)){
                                        result = false;
                                        exitLoop = true;
                                        errorMsg = Properties.Resources.error22;
                                    }
                                    else{
                                        // The store is listed again so that the imported file
                                        // goes through the same checks and gets loaded.
                                        state = FSM_loadCatalogue.CHOOSE_CATALOGUE;
                                    }
                                }
                                else
                                {
                                    dialog.write_stdout_line("After check_catalogue a candidate is found: " + finalChosenCatalogueFN);
                                    // The winning file is reloaded so that the document kept
                                    // matches finalChosenCatalogueFN rather than the last
                                    // candidate parsed in the loop.
                                    originalXmlDocument_chosenCatalogue = loadIKEFile(finalChosenCatalogueFN);
                                    result = true;
                                    exitLoop = true;
                                }
                            }
                            break;
                        default:
                            state = FSM_loadCatalogue.OBTAIN_CATALOGUE_STORE;
                            break;
                    }
                }
            }
            catch{
                // Any exception in either state, such as a missing store folder in
                // Directory.GetFiles, ends the load with the generic error22 message.
                result = false;
                errorMsg = Properties.Resources.error22;
                exitLoop = true;
            }

            if(!result){
                title = Properties.Resources.text20;
                MessageBox.Show(dialog, errorMsg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                dialog.closeWithoutActions();
            }
            else{
                // From here on the code runs outside the try block, so a missing element or an
                // invalid date in the chosen document raises an exception to the caller.
                fileName = finalChosenCatalogueFN;
                Constants.xDoc = new XmlDocument();
                // Constants.xDoc is the shared document that other code reads; the fresh
                // XmlDocument on the line above is replaced at once.
                Constants.xDoc = originalXmlDocument_chosenCatalogue;

                XmlElement EEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref Constants.xDoc, "EEPtoDPTs_map");
                XmlElement releaseDate = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, "releaseDate");
                XmlElement year = checkAndGet_onlyOneDirectChildWithTagNameElement(ref releaseDate, "year");
                XmlElement month = checkAndGet_onlyOneDirectChildWithTagNameElement(ref releaseDate, "month");
                XmlElement day = checkAndGet_onlyOneDirectChildWithTagNameElement(ref releaseDate, "day");
                XmlElement version = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, "version");
                XmlElement mainNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref version, "mainNumber");
                XmlElement subNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref version, "subNumber");
                XmlElement subSubNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref version, "subSubNumber");
                // EEP_URL is looked up inside the version element, not directly under
                // EEPtoDPTs_map.
                XmlElement EEP_URL = checkAndGet_onlyOneDirectChildWithTagNameElement(ref version, "EEP_URL");
                byte mainNum = convert_oneByteText_to_byte(mainNumber.InnerText);
                byte subNum = convert_oneByteText_to_byte(subNumber.InnerText);
                byte subSubNum = convert_oneByteText_to_byte(subSubNumber.InnerText);

                // Values are stored on Constants.settings.deviceCatalogue, not on the instance
                // this method was called on.
                Constants.settings.deviceCatalogue.version = mainNum;
                Constants.settings.deviceCatalogue.subVersion = subNum;
                Constants.settings.deviceCatalogue.subSubVersion = subSubNum;
                Constants.settings.eepURL = EEP_URL.InnerText;

                short yr = Convert.ToInt16(year.InnerText);
                short mth = Convert.ToInt16(month.InnerText);
                short day_v = Convert.ToInt16(day.InnerText);
                // DateTime throws for values such as month 13 or day 0; check_releaseDate is
                // applied to this element only by the pre-check and the full check that selected
                // the file.
                DateTime relDate = new DateTime(yr,mth,day_v);
                string vers = mainNum.ToString() + "." + subNum.ToString() + "." + subSubNum.ToString();
                dialog.write_stdout_line("Catalogue has been loaded. Release date: " + relDate.ToShortDateString() + ". Version: " + vers);
                dialog.update_labels();
            }
        }

        /// <summary>
        /// Returns the parsed catalogue for either mode: admins read plain XML, others read the
        /// file as UTF-8 text, decrypt it with Crypto.Decrypt and parse the result. Load errors and
        /// decryption errors are not caught here; callers handle them.
        /// </summary>
        private XmlDocument loadIKEFile(string fileIn)
        {
            XmlDocument xDocLocal = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xDocLocal.XmlResolver = null;
            if (Constants.IsAdmin)
            {
                xDocLocal.Load(fileIn);
            } else
            {
                byte[] fileBytes = File.ReadAllBytes(fileIn);    //encrypted file
                string encryptedString = System.Text.Encoding.UTF8.GetString(fileBytes);
                xDocLocal.LoadXml(Crypto.Decrypt(encryptedString, true));
            }
            return xDocLocal;
        }

        /// <summary>
        /// Lets the user pick one catalogue file and copies it into the store under a name that
        /// does not clash with an existing entry. Returns true only when the file passes
        /// check_catalogue and the firmware check and is copied. A cancelled dialog or a failed
        /// firmware check returns false with no pop-up.
        /// </summary>
        public bool import_catalogue(configuration dialog){
            bool importCatResult = false;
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
            // The dialog is shown without an owner window and blocks until the user closes it.
            DialogResult result = openFileDialog.ShowDialog(); //pops out!!!
            if (result == DialogResult.OK){
                // In non-admin mode check_catalogue returns true without reading the file, so an
                // .ike file is first validated by the loadIKEFile and firmware check that follow.
                if (check_catalogue(dialog,openFileDialog.FileName)){
                    // Check that the device version and the catalog are compatible
                    XmlDocument xDocLocal = new XmlDocument();
                    xDocLocal = loadIKEFile(openFileDialog.FileName);

                    // Check the min FW version
                    if(check_minFWversion_VS_currentETSFWversion(dialog,xDocLocal)){
                        // We proceed
                        string localFileName = Path.GetFileName(openFileDialog.FileName);
                        string localFileNameWithoutExt = Path.GetFileNameWithoutExtension(localFileName);
                        // The target folder comes from Constants.settings.deviceCatalogue, while
                        // the existing names are listed from this instance's catalogueStoreFolder;
                        // the duplicate test compares full path strings exactly.
                        string destinationPath = Path.Combine(Constants.settings.deviceCatalogue.catalogueStoreFolder, localFileName);

                        string[] fileEntries = null;
                        if (Constants.IsAdmin)
                        {
                            fileEntries = Directory.GetFiles(catalogueStoreFolder, "*.xml");
                        }
                        else
                        {

                            fileEntries = Directory.GetFiles(catalogueStoreFolder, "*.ike");
                        }
                        // Tries name.ext, then "name (1).ext", "name (2).ext" and so on until no
                        // listed file has that exact path; for example, with a.ike and a (1).ike
                        // present, the copy becomes a (2).ike.
                        bool nameFound = false;
                        int appendNumber = 0;
                        while (!nameFound){
                            if(appendNumber == 0){
                                destinationPath = Path.Combine(Constants.settings.deviceCatalogue.catalogueStoreFolder, localFileName);
                            }else{
                                if (Constants.IsAdmin)
                                {
                                    destinationPath = Path.Combine(
                                                         Constants.settings.deviceCatalogue.catalogueStoreFolder,
                                                        localFileNameWithoutExt + " (" + appendNumber + ").xml");
                                }
                                else
                                {
                                    destinationPath = Path.Combine(
                                                         Constants.settings.deviceCatalogue.catalogueStoreFolder,
                                                        localFileNameWithoutExt + " (" + appendNumber + ").ike");
                                }
                            }
                            nameFound = true;
                            foreach (string fe in fileEntries)
                            {
                                if(fe.Equals(destinationPath))nameFound = false;
                            }
                            // The counter is advanced even after a free name is found, which does
                            // not matter because the loop then exits.
                            appendNumber++;
                        }

                        // File.Copy without overwrite throws if the target exists anyway, for
                        // example when the two folder strings differ only in form.
                        File.Copy(openFileDialog.FileName,destinationPath);
                        dialog.write_stdout_line("Catalogue has been imported: " + destinationPath);
                        importCatResult = true;
                    }
                }
                else{
                    // Only a failed check_catalogue gets this pop-up.
                    dialog.show_PopUp_msg("Wrong catalogue file!");
                }
            }

        return importCatResult;
        }//End of import_catalogue

        /// <summary>
        /// Returns true when the connected device's application program version is at least the
        /// minimum firmware version in the catalogue. The minimum is packed as mainNumber in the
        /// high nibble plus subNumber, for example 3 and 2 give (3&lt;&lt;4)+2 = 50. It needs
        /// Constants._theDevice to be set.
        /// </summary>
        public bool check_minFWversion_VS_currentETSFWversion(configuration dialog, XmlDocument xDoc){
            bool result = false;
            // The logged name is the fileName field, which is the previously loaded catalogue
            // rather than the document being tested.
            dialog.write_stdout_line("Checking minimum FW version required by catalogue (" + fileName + ")...");

            XmlNode rootNode = xDoc;
            XmlElement EEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref rootNode, "EEPtoDPTs_map");
            XmlElement minFWversion = checkAndGet_onlyOneDirectChildWithTagNameElement(ref  EEPtoDPTs_map, "minFWversion");
            XmlElement mainNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref minFWversion, "mainNumber");
            XmlElement subNumber = checkAndGet_onlyOneDirectChildWithTagNameElement(ref minFWversion, "subNumber");
            byte mainNum = convert_oneByteText_to_byte(mainNumber.InnerText);
            byte subNum = convert_oneByteText_to_byte(subNumber.InnerText);
            // Packing assumes subNumber fits in four bits; a larger subNumber carries into the
            // main part of the sum.
            short minVers = (short) (mainNum<<4);
            minVers+=subNum;

            short curVers = Constants._theDevice.ApplicationProgram.Version;
            if(!(curVers < minVers)){
                result = true;
                // The current FW version is newer or equal than the FW required by the catalogue
            }

            return result;
        }//End of method check_minFWversion_VS_currentETSFWversion


        /// <summary>
        /// Full structural check of an admin XML catalogue. It verifies each required section under
        /// EEPtoDPTs_map in turn, logs every problem to the dialog instead of stopping at the first
        /// one, and returns false if any check failed or any exception occurred. In non-admin mode
        /// it returns true at once.
        /// </summary>
        public bool check_catalogue(configuration dialog, string fileName){
            bool result = true;
            if (!Constants.IsAdmin)
            {
                return result;
            }
            string catName;
            string currentName;
            XmlDocument xDoc;
            XmlNode rootNode;

            XmlElement EEPtoDPTs_map;
            XmlElement releaseDate;
            XmlElement version;
            XmlElement minFWversion;
            XmlElement LUTs_map;
            XmlElement profiles;
            XmlElement deviceToEEPs_map;
            string checkResultMsg;

            try{
                dialog.write_stdout_line("Checking catalogue consistency (" + fileName + ")...");

                //1.Check file extension
                result = fileName.EndsWith(".xml") || fileName.EndsWith(".XML");
                // Only the exact suffixes ".xml" and ".XML" pass; mixed case such as ".Xml" is
                // rejected.
                if(!result){
                    dialog.write_stdout_line("Catalogue file is neither \".xml\" nor \".XML\"!");
                    result = false;
                }
                else{
                    //2. Load catalogue file as an XML document
                    xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    // The file is loaded directly as plain XML, unlike pre_check_catalogue, which
                    // goes through loadIKEFile.
                    xDoc.Load(fileName);

                    //3.Check that are only one EEPtoDPTs_map
                    catName = "catalogue";
                    currentName = "EEPtoDPTs_map";
                    rootNode = xDoc;
                    EEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref rootNode, currentName);
                    if(EEPtoDPTs_map == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    // catName builds a path such as catalogue\EEPtoDPTs_map\version so that log
                    // messages show where in the document a problem was found.
                    catName = catName + "\\" + currentName;

                    //5.Check that are only one releaseDate
                    currentName = "releaseDate";
                    releaseDate = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, currentName);
                    if(releaseDate == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    else{
                        //7.Check that releaseDate is well formatted
                        if(!check_releaseDate(dialog, catName + "\\" + currentName, releaseDate)){
                            dialog.write_stdout_line("\"" + currentName + "\" element is wrong!");
                            result = false;
                        }
                    }

                    //8.Check that are only one version
                    currentName = "version";
                    version = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, currentName);
                    if(version == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    else{
                        //10.Check that are only version is well formatted
                        if(!check_version(dialog, catName + "\\" + currentName, ref version)){
                            dialog.write_stdout_line("\"" + currentName + "\" element is wrong!");
                            result = false;
                        }
                    }

                    //11.Check that are only one minFWversion
                    currentName = "minFWversion";
                    minFWversion = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, currentName);
                    if(minFWversion == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    else{
                        //13.Check that are only one minFWversion is well formatted
                        if(!check_minFWversion(dialog, catName + "\\" + currentName, minFWversion)){
                            dialog.write_stdout_line("\"" + currentName + "\" element is wrong!");
                            result = false;
                        }
                    }

                    //14.Check that are only one LUTs_map
                    currentName = "LUTs_map";
                    LUTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, currentName);
                    if(LUTs_map == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    else{
                        //15.Check that are only LUTs_map is well formatted
                        if(!check_LUTs_map(dialog, catName + "\\" + currentName, LUTs_map)){
                            dialog.write_stdout_line("\"" + currentName + "\" element is wrong!");
                            result = false;
                        }
                    }

                    //17.Check that are only one profiles
                    currentName = "profiles";
                    profiles = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, currentName);
                    if(profiles == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    else{
                        //18.Check that are only profiles is well formatted
                        if(!check_profiles(dialog, catName + "\\" + currentName, profiles, xDoc)){
                            dialog.write_stdout_line("\"" + currentName + "\" element is wrong!");
                            result = false;
                        }
                    }

                    //19.Check that are only one deviceToEEPs_map. MANDATORY
                    currentName = "deviceToEEPs_map";
                    deviceToEEPs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, currentName);
                    if(deviceToEEPs_map == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    else{
                        //20.Check that are only deviceToEEPs_map is well formatted
                        if(!check_deviceToEEPs_map(dialog, catName + "\\" + currentName, deviceToEEPs_map, xDoc)){
                            dialog.write_stdout_line("\"" + currentName + "\" element is wrong!");
                            result = false;
                        }
                    }
                }
            }
            catch{
                // Any exception, including one caused by a missing EEPtoDPTs_map being passed on
                // to later lookups, is reported with this single line and makes the result false.
                dialog.write_stdout_line("There was an expection parsing catalogue!");
                result = false;
            }

            if(result){
                checkResultMsg = "Catalogue is consistent.";
            }
            else{
                checkResultMsg = "Catalogue is not consistent!";
            }
            dialog.write_stdout_line("Finished checking catalogue... " + checkResultMsg);
            return result;

        }//End of method check_catalogue

        /// <summary>
        /// Lighter check used while ranking candidates in load_catalogue: it accepts the extension
        /// for the current mode, loads the file through loadIKEFile so encrypted files work, and
        /// validates only releaseDate, version and minFWversion. Like the full check, it logs each
        /// problem and keeps going, and returns false on any failure or exception.
        /// </summary>
        public bool pre_check_catalogue(configuration dialog, string fileName){
            bool result = true;
            string catName;
            string currentName;
            XmlDocument xDoc;
            XmlNode rootNode;

            XmlElement EEPtoDPTs_map;
            XmlElement releaseDate;
            XmlElement version;
            XmlElement minFWversion;
            string checkResultMsg;

            try{
                dialog.write_stdout_line("Pre-checking catalogue consistency (" + fileName + ")...");

                //1.Check file extension
                result = fileName.EndsWith(".ike") || fileName.EndsWith(".IKE");
                // Admin mode replaces the .ike result, so in admin mode only .xml or .XML files
                // pass.
                if(Constants.IsAdmin){
                    result = fileName.EndsWith(".xml") || fileName.EndsWith(".XML");
                }
                if(!result){
                    if(Constants.IsAdmin){
                        dialog.write_stdout_line("Catalogue file is neither \".xml\" nor \".XML\"");
                    }
                    else{
                        dialog.write_stdout_line("Catalogue file is neither \".ike\" nor \".IKE\"");
                    }
                    result = false;
                }
                else{
                    //2. Load catalogue file as an XML document
                    catName = "catalogue";
                    currentName = "EEPtoDPTs_map";
                    // Decryption and parse errors raise an exception, which the catch below
                    // reports as a parse problem.
                    xDoc = loadIKEFile(fileName);

                    //3.Check that are only one EEPtoDPTs_map
                    rootNode = xDoc;
                    EEPtoDPTs_map = checkAndGet_onlyOneDirectChildWithTagNameElement(ref rootNode, currentName);
                    if(EEPtoDPTs_map == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    catName = catName + "\\" + currentName;

                    //4.Check that are only one releaseDate
                    currentName = "releaseDate";
                    releaseDate = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, currentName);
                    if(releaseDate == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    else{
                        if(!check_releaseDate(dialog, catName + "\\" + currentName, releaseDate)){
                            dialog.write_stdout_line("\"" + currentName + "\" element is wrong!");
                            result = false;
                        }
                    }

                    //5.Check that are only one version
                    currentName = "version";
                    version = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, currentName);
                    if(version == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    else{
                        if(!check_version(dialog, catName + "\\" + currentName, ref version)){
                            dialog.write_stdout_line("\"" + currentName + "\" element is wrong!");
                            result = false;
                        }
                    }

                    //6.Check that are only one minFWversion
                    currentName = "minFWversion";
                    minFWversion = checkAndGet_onlyOneDirectChildWithTagNameElement(ref EEPtoDPTs_map, currentName);
                    if(minFWversion == null){
                        dialog.write_stdout_line("There is not only one \"" + currentName + "\" element in " + catName + "!");
                        result = false;
                    }
                    else{
                        if(!check_minFWversion(dialog, catName + "\\" + currentName, minFWversion)){
                            dialog.write_stdout_line("\"" + currentName + "\" element is wrong!");
                            result = false;
                        }
                    }
                }
            }
            catch{
                dialog.write_stdout_line("There was an expection parsing catalogue!");
                result = false;
            }

            if(result){
                checkResultMsg = "Catalogue is consistent.";
            }
            else{
                checkResultMsg = "Catalogue is not consistent!";
            }
            dialog.write_stdout_line("Finished pre-checking catalogue... " + checkResultMsg);
            return result;
        }//End of method pre_check_catalogue

        /// <summary>
        /// Returns the inner text of the child only when exactly one direct child has this tag;
        /// zero or several matches give null.
        /// </summary>
        public string checkAndGet_onlyOneDirectChildWithTagName(ref XmlNode container, string tagName){
            string result = null;
            SortedList children = getDirectChildsWithTagName(container, tagName);
            if(children.Count == 1){
                result = ((XmlElement) children.GetByIndex(0)).InnerText;
            }
            children.Clear();
            return result;
        }

        /// <summary>
        /// For the translatable tags name, weakVal_whenORed, weakVal_whenANDed, description and
        /// text, it first looks for tag_lang, for example name_es when Constants.lang is "es". It
        /// falls back to the plain tag when no such child exists or the first one is empty. Like
        /// the node overload, it returns text only for exactly one match.
        /// </summary>
        public string checkAndGet_onlyOneDirectChildWithTagName(ref XmlElement container, string tagName){
            string result = null;
            SortedList children;
            //Translatable elements are first looked up in the current language
            if(tagName.Equals("name") || tagName.Equals("weakVal_whenORed") || tagName.Equals("weakVal_whenANDed")
                || tagName.Equals("description") || tagName.Equals("text")){
                children = getDirectChildsWithTagName(container, tagName + "_" + Constants.lang);
                if(children.Count == 0 || ((XmlElement) children.GetByIndex(0)).InnerXml.Equals(string.Empty)){
                    children = getDirectChildsWithTagName(container, tagName);
                }
            }
            else{
                children = getDirectChildsWithTagName(container, tagName);
            }
            if(children.Count == 1){
                result = ((XmlElement) children.GetByIndex(0)).InnerText;
            }
            children.Clear();
            return result;
        }

        /// <summary>
        /// Collects a text in several languages. The plain tag, resolved with the language rules of
        /// the string overload, is stored under "default", and each child whose name contains
        /// tagName_ is added under a language code taken from the name. If the container has no
        /// children or its first child is empty, the result has no entries.
        /// </summary>
        public MultiLanguageText checkAndGet_onlyOneDirectChildWithTagNameTranslations(ref XmlElement container, string tagName){
            MultiLanguageText translations = new MultiLanguageText();
            SortedList children = getDirectChilds(container);
            if(!(children.Count == 0 || ((XmlElement) children.GetByIndex(0)).InnerXml.Equals(string.Empty))){
                string defaultText = "";
                defaultText = checkAndGet_onlyOneDirectChildWithTagName(ref container, tagName);
                if(defaultText != null) translations.add_translationText(defaultText, "default");

                string[] nameParts;
                string text;
                foreach(XmlElement child in children.Values){
                    // Contains, not StartsWith, is used, so any element whose name includes
                    // tagName_ anywhere is treated as a translation.
                    if(child.Name.Contains(tagName + "_")){
                        nameParts = child.Name.Split(new char[]{'_'});
                        text = child.InnerText;
                        // The language code is the second part for two-part names, for example
                        // name_en gives "en", and the third part for longer names, for example
                        // weakVal_whenORed_de gives "de".
                        if(nameParts.Length == 2) translations.add_translationText(text, nameParts[1]);
                        else if(nameParts.Length >= 3) translations.add_translationText(text, nameParts[2]);
                    }
                }
            }
            return translations;
        }

        /// <summary>
        /// Element lookup that applies the language fallback only to the tag "name"; every other
        /// tag is matched literally. It returns the element only when exactly one direct child
        /// matches, and null otherwise.
        /// </summary>
        public XmlElement checkAndGet_onlyOneDirectChildWithTagNameElement(ref XmlElement container, string tagName){
            XmlElement result = null;
            SortedList children;
            if(tagName.Equals("name")){
                children = getDirectChildsWithTagName(container, tagName + "_" + Constants.lang);
                if(children.Count == 0 || ((XmlElement) children.GetByIndex(0)).InnerXml.Equals(string.Empty)){
                    children = getDirectChildsWithTagName(container, tagName);
                }
            }
            else{
                children = getDirectChildsWithTagName(container, tagName);
            }
            if(children.Count == 1){
                result = (XmlElement) children.GetByIndex(0);
            }
            children.Clear();
            return result;
        }

        /// <summary>
        /// Plain element lookup from any node, with no language fallback; null unless exactly one
        /// direct child matches.
        /// </summary>
        public XmlElement checkAndGet_onlyOneDirectChildWithTagNameElement(ref XmlNode container, string tagName){
            XmlElement result = null;
            SortedList children = getDirectChildsWithTagName(container, tagName);
            if(children.Count == 1){
                result = (XmlElement) children.GetByIndex(0);
            }
            children.Clear();
            return result;
        }

        /// <summary>
        /// Same as the node overload; a document's only direct element child is its root, so at
        /// most the root can match here.
        /// </summary>
        public XmlElement checkAndGet_onlyOneDirectChildWithTagNameElement(ref XmlDocument container, string tagName){
            XmlElement result = null;
            SortedList children = getDirectChildsWithTagName(container, tagName);
            if(children.Count == 1){
                result = (XmlElement) children.GetByIndex(0);
            }
            children.Clear();
            return result;
        }

        /// <summary>
        /// GetElementsByTagName returns matches at any depth, so only those whose parent is the
        /// container itself are kept. The short keys count up from 0 in document order, so the
        /// SortedList keeps that order and GetByIndex(0) is the first match.
        /// </summary>
        public SortedList getDirectChildsWithTagName(XmlNode container, string tagName){
            XmlNodeList generalChilds;
            // A document is cast so the XmlDocument overload of getGeneralChildsWithTagName is
            // used.
            if(container is XmlDocument){
                generalChilds = getGeneralChildsWithTagName((XmlDocument) container, tagName);
            }
            else{
                generalChilds = getGeneralChildsWithTagName(container, tagName);
            }
            SortedList directChilds = new SortedList();
            short index = 0;
            foreach(XmlElement child in generalChilds){
                if(child.ParentNode == container){
                    directChilds.Add(index++, child);
                }
            }
            return directChilds;
        }

        /// <summary>
        /// Returns all child nodes of the container keyed 0, 1, 2... in document order; the foreach
        /// casts each node to XmlElement, so a text or comment child causes an
        /// InvalidCastException.
        /// </summary>
        public SortedList getDirectChilds(XmlNode container){
            SortedList directChilds = new SortedList();
            XmlNodeList childNodes = container.ChildNodes;
            short index = 0;
            foreach(XmlElement child in childNodes){
                if(child.ParentNode == container){
                    directChilds.Add(index++, child);
                }
            }
            return directChilds;
        }

        /// <summary>
        /// Returns every element in the document with this name at any depth, in document order.
        /// </summary>
        public XmlNodeList getGeneralChildsWithTagName(XmlDocument container, string tagName){
            XmlNodeList generalChilds = container.GetElementsByTagName(tagName);
            return generalChilds;
        }

    }//End of class
}//End of namespace
