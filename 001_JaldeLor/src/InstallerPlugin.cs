/*
 * Installer component that setup runs through RunInstaller(true); on uninstall it deletes a
 * versioned installer package. It looks in each immediate subfolder of a Baggage folder under
 * Common Files, under both the Program Files and Program Files (x86) paths. A file named from the
 * company and assembly version is removed there if present, and any error is swallowed so the
 * uninstall continues.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Collections; 
using System.Reflection; 
using System.ComponentModel;

namespace JaldeLor
{
    [RunInstaller(true)]
    public class InstallerPlugin : Installer
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent creates the components container that Dispose later releases.
        /// </summary>
        public InstallerPlugin()
            : base()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        
        
        /// <summary>
        /// The two paths are handled in separate try blocks, so a missing first folder, which makes
        /// GetDirectories throw, does not stop the second from being searched. Only files in direct
        /// subfolders are checked, not the Baggage folder itself or deeper levels.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            string version = "";
            string company = "";


            //**************************************************************
            //         CLEAN 'PARAMIFACE INSTALLER FILES'
            //**************************************************************
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                version = Assembly.GetExecutingAssembly().GetName().Version.Major + "_" + Assembly.GetExecutingAssembly().GetName().Version.Minor + "_" + Assembly.GetExecutingAssembly().GetName().Version.Revision;
                company = Constants.GetAssemblyCompany();


                string[] subdirs = System.IO.Directory.GetDirectories("C:\\Program Files\\Common Files\\EIBA sc\\Baggage");   // Baggage folder: maybe the application is deployed
                if (subdirs != null)
                {
                    if (subdirs.Length > 0)
                    {
                        foreach (String dir in subdirs)
                        {
                            // Example: company "X" and version "1_2_4" give a name ending in
                            // "plugin_installer_X_v1_2_4.msi", so only the package for this exact
                            // company and build is deleted.
                            string myLinkPath = dir + "\\IBOXKNXENOA1_plugin_installer_" + company + "_v" + version + ".msi";
                            if (System.IO.File.Exists(myLinkPath))
                            {
                                System.IO.File.Delete(myLinkPath);
                            }
                        }
                    }
                }
            }
            catch
            {
                // no need to care, applications usually are not here
            }


            try
            {
                string[] subdirs = System.IO.Directory.GetDirectories("C:\\Program Files (x86)\\Common Files\\EIBA sc\\Baggage");  // Baggage folder: maybe the application is deployed
                if (subdirs != null)
                {
                    if (subdirs.Length > 0)
                    {
                        foreach (String dir in subdirs)
                        {
                            string myLinkPath = dir + "\\IBOXKNXENOA1_plugin_installer_" + company + "_v" + version + ".msi";
                            if (System.IO.File.Exists(myLinkPath))
                            {
                                System.IO.File.Delete(myLinkPath);
                            }
                        }
                    }
                }
            }
            catch
            {
                // no need to care, applications usually are not here
            }
        }
    }
}
