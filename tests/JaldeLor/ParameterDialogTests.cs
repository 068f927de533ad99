/*
 * Drives the plug-in's configuration dialog through a GatewaySession, which opens it on a gateway
 * device and gives a ModalWindows instance to answer the windows that clicks open. Each test sets
 * its answers first, such as Yes, FileToOpen or an entry in Answers keyed by dialog type name. It
 * then clicks a button or a tree menu item and checks the tree texts, the settings object, the log
 * box and the messages noted. Tests that move, write or copy files in the catalogue store undo
 * this in finally blocks. Tests that open the dialog without a session clear Constants.settings
 * and Constants._theDevice, static fields that would otherwise carry over into the next test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EIBA.Interop.EtecDOM;
using Ets;
using JaldeLor;
using JaldeLor.Dialogs;
using JaldeLor.Model;
using Tests.Support;
using Xunit;
using static Tests.JaldeLor.GatewaySession;

namespace Tests.JaldeLor
{
    /// <summary>
    /// The parameter dialog's jobs on the session's dialog shown modeless: its buttons and tree menus
    /// clicked, the windows they open answered; and the error paths the code checks.
    /// </summary>
    public class ParameterDialogTests
    {
        /// <summary>
        /// Folder the dialog loads catalogues from; tests copy catalogue.xml out of it, put test
        /// files into it, and check whether imports land there under their own file names.
        /// </summary>
        private const string Store = "/usr/share/Jalvirix/IBOX-KNX-ENO/CatalogueStore";
        /// <summary>
        /// Names passed to session.AddDevice; the rocker brings two receive objects (Switch A,
        /// Switch B) and the virtual contact one transmit object (Contact), as the tests below rely
        /// on.
        /// </summary>
        private const string Rocker = "Generic: Rocker switch (F6-02-01)";
        private const string VirtualContact = "Generic: Virtual contact (D5-00-01)";

        /// <summary>
        /// Flattens one tree level to its node texts, so a whole level is compared with an expected
        /// array in one assertion.
        /// </summary>
        private static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void OpenLogsTheCatalogueAndShowsAnEmptyTree()
        {
            using (GatewaySession session = new GatewaySession())
            {
                // A new session's device holds no stored settings, so a new configuration is
                // logged; the catalogue pattern pins only the version, since the release date is
                // matched by .*.
                Assert.Contains("No settings are stored in this device: a new configuration has been created.", session.Dialog.stdout.Text);
                Assert.Matches("Catalogue has been loaded\\. Release date: .*\\. Version: 1\\.0\\.0", session.Dialog.stdout.Text);
                Assert.Empty(session.DeviceNodes);
                Assert.Empty(session.Dialog.userControlsPanel.Controls);
            }
        }

        [Fact]
        public void AddDeviceShowsTheChosenDeviceSelectedWithItsPanel()
        {
            using (GatewaySession session = new GatewaySession())
            {
                SettingDevice_v2 dev = session.AddDevice(VirtualContact);

                Assert.Equal("Virtual contact", dev.name);
                // The contact's single EEP has a single transmit object, named from the catalogue.
                Assert.Equal("Contact", dev.listOfEEPs_v2.Values.Single().txChannel_v2.listOf_comObjs_v2.Values.Single().get_name());
                // Node text is the device number, its name and its EEP in braces; N01 is the first
                // device.
                Assert.Equal(new[] { "N01 : Virtual contact {D5-00-01}" }, Texts(session.DeviceNodes));
                Assert.Same(session.DeviceNodes[0], session.Dialog.treeView1.SelectedNode);
                // Selecting a device fills the panel with exactly these three containers, in this
                // order.
                Assert.Equal(new[] { "DeviceHeaderContainer", "DeviceConfigContainer", "ComObjectContainer" },
                    session.Dialog.userControlsPanel.Controls.Cast<Control>().Select(c => c.GetType().Name));
            }
        }

        [Fact]
        public void DeleteAsksThenMovesTheNextDeviceDown()
        {
            using (GatewaySession session = new GatewaySession())
            {
                session.AddDevice(Rocker);
                session.AddDevice(VirtualContact);
                // Selecting the first node makes Delete act on the rocker; Yes answers the
                // confirmation question.
                session.Dialog.treeView1.SelectedNode = session.DeviceNodes[0];
                session.Windows.Yes = true;

                session.Click("Delete device");

                // The question starts with the node's number and name, without the EEP part.
                Assert.StartsWith("N01 : Rocker switch\r\n\r\nDelete this device", session.Windows.Messages.Single());
                // The contact, N02 before the delete, is renumbered N01.
                Assert.Equal(new[] { "N01 : Virtual contact {D5-00-01}" }, Texts(session.DeviceNodes));
                Assert.Equal(new[] { "Virtual contact" }, session.Settings.ListOfDevices_v2.Values.Select(d => d.name));
                Assert.Null(session.Dialog.treeView1.SelectedNode);     // the deleted device's node is gone, its panel too
                Assert.Empty(session.Dialog.userControlsPanel.Controls);
                // Only the contact's one object is still counted once the rocker's two are gone.
                Assert.Equal(1, session.Settings.get_used_COs());
            }
        }

        [Fact]
        public void RenameTakesANameOfFiveToFifteenCharacters()
        {
            using (GatewaySession session = new GatewaySession())
            {
                SettingDevice_v2 dev = session.AddDevice(Rocker);
                bool okForALongName = true;
                string hint = null;
                // Runs while the rename dialog is open: a 25-character name is typed to read the
                // OK state and the status hint, then the 11-character "Hall rocker" is typed and
                // OK pressed.
                session.Windows.Answers["StringInputDialog"] = input =>
                {
                    TextBox text = All(input).OfType<TextBox>().Single();
                    Button ok = All(input).OfType<Button>().Single(b => b.Text == "OK");
                    text.Text = "Rocker switch in the hall";
                    okForALongName = ok.Enabled;
                    hint = All(input).OfType<StatusStrip>().Single().Items[0].Text;
                    text.Text = "Hall rocker";
                    ok.PerformClick();
                };

                // The statically imported Click opens the node's menu and picks Rename, which
                // shows the dialog the answer above handles.
                Click(session.DeviceNodes[0], "Rename");

                // The values captured inside the answer are checked only after Click returns,
                // since the answer ran while the dialog was open.
                Assert.False(okForALongName);
                Assert.Equal("Enter between 5 and 15 characters.", hint);
                Assert.Equal("Hall rocker", dev.name);
                Assert.Equal(new[] { "N01 : Hall rocker {F6-02-01}" }, Texts(session.DeviceNodes));
                Assert.Contains("The device has been renamed: \"Hall rocker\"", session.Dialog.stdout.Text);
            }
        }

        [Fact]
        public void DisableAndEnableAnObject()
        {
            using (GatewaySession session = new GatewaySession())
            {
                session.AddDevice(Rocker);

                // The rocker's first child node holds its objects; index 1 is Switch B.
                Click(session.DeviceNodes[0].Nodes[0].Nodes[1], "Disable");
                // A disabled object loses its index, shown as ##, and drops out of the used count.
                Assert.Equal(new[] { "0 : Switch A", "## : Switch B" }, Texts(session.DeviceNodes[0].Nodes[0].Nodes));
                Assert.Equal(1, session.Settings.get_used_COs());

                // Enabling gives Switch B index 1 again and brings the count back to 2.
                Click(session.DeviceNodes[0].Nodes[0].Nodes[1], "Enable");
                Assert.Equal(new[] { "0 : Switch A", "1 : Switch B" }, Texts(session.DeviceNodes[0].Nodes[0].Nodes));
                Assert.Equal(2, session.Settings.get_used_COs());
            }
        }

        [Fact]
        public void PanelOptionAndInitialDataChangeTheSettings()
        {
            using (GatewaySession session = new GatewaySession())
            {
                SettingDevice_v2 rocker = session.AddDevice(Rocker);
                SettingDevice_v2 contact = session.AddDevice(VirtualContact);
                session.Dialog.treeView1.SelectedNode = session.DeviceNodes[0];
                // The check box is picked by its type name among the panel's check boxes; setting
                // Checked writes through to the rocker's first receive object at once.
                All(session.Dialog.userControlsPanel).OfType<CheckBox>().First(c => c.GetType().Name == "ReportOnChangeOfValueCheckBox").Checked = true;
                Assert.True(rocker.listOfEEPs_v2.Values.Single().rxChannel_v2.listOf_comObjs_v2.Values.First().get_reportOnlyIfEnoceanValueHasChanged());

                // The contact field (the last one) typed in, then the window closed; opened again it shows the value.
                session.Dialog.treeView1.SelectedNode = session.DeviceNodes[1];
                string shown = null;
                // Reads the last field before typing, so the first opening shows the stored 0; it
                // then focuses the field, types 1 and closes the window, and the second opening
                // shows whether 1 was kept.
                session.Windows.Answers["TxChannelDefaultData"] = initialData =>
                {
                    TextBox field = All(initialData).OfType<TxChannelDefaultData.FieldsDataContainer.FieldDataTextBox>().Last();
                    shown = field.Text;
                    field.Focus();
                    field.Text = "1";
                    initialData.Close();
                };
                EditInitialData(session);
                Assert.Equal("0", shown);
                // The typed 1 lands in the first data byte of the contact's transmit channel.
                Assert.Equal(0x01, contact.listOfEEPs_v2.Values.Single().txChannel_v2.TXchannelData.data[0]);
                EditInitialData(session);
                Assert.Equal("1", shown);
            }
        }

        /// <summary>A click on the panel's "edit initial data" link (a label: its Click raised as a click does).</summary>
        private static void EditInitialData(GatewaySession session)
        {
            // Control.OnClick is protected, so it is called through reflection to raise the
            // label's Click handlers without a mouse event.
            Label link = All(session.Dialog.userControlsPanel).OfType<Label>().Single(l => l.GetType().Name == "DeviceDataIntegrityLabel");
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void ImportCopiesAGoodCatalogueIntoTheStore()
        {
            // A copy of the good catalogue outside the store is imported; finding a file of that
            // name in the store afterwards shows the import passed.
            string file = Path.Combine(Path.GetTempPath(), "imported-catalogue-test.xml");
            File.Copy(Path.Combine(Store, "catalogue.xml"), file, true);
            try
            {
                using (GatewaySession session = new GatewaySession())
                {
                    session.Windows.FileToOpen = file;
                    session.Click("Import catalogue...");
                    // An empty message list means no error box was shown during the import.
                    Assert.Empty(session.Windows.Messages);
                    Assert.True(File.Exists(Path.Combine(Store, "imported-catalogue-test.xml")));
                }
            }
            finally
            {
                // Both the imported copy and the temp file are removed, even when an assertion
                // fails.
                File.Delete(Path.Combine(Store, "imported-catalogue-test.xml"));
                File.Delete(file);
            }
        }

        [Fact]
        public void ACatalogueFailingTheCheckIsNotImported()
        {
            string file = Path.Combine(Path.GetTempPath(), "wrong-catalogue-test.xml");
            // One size value is swapped for a word, so the file fails the catalogue check.
            File.WriteAllText(file, File.ReadAllText(Path.Combine(Store, "catalogue.xml")).Replace("<dataSizeInBits>8</dataSizeInBits>", "<dataSizeInBits>eight</dataSizeInBits>"));
            try
            {
                using (GatewaySession session = new GatewaySession())
                {
                    session.Windows.FileToOpen = file;
                    session.Click("Import catalogue...");
                    Assert.Equal(new[] { "Wrong catalogue file!" }, session.Windows.Messages);
                    Assert.Contains("Catalogue is not consistent!", session.Dialog.stdout.Text);
                    // A failed check leaves no copy in the store.
                    Assert.False(File.Exists(Path.Combine(Store, "wrong-catalogue-test.xml")));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AStoreWithoutCatalogueClosesWithoutActions()
        {
            // Created outside GatewaySession, since this test opens the configuration dialog
            // itself.
            Device gateway = GatewayDevice.Create();
            string catalogue = Path.Combine(Store, "catalogue.xml");
            string aside = Path.Combine(Path.GetTempPath(), "catalogue-aside-test.xml");
            // Moving catalogue.xml out leaves the store without a catalogue; it is moved back in
            // finally.
            File.Move(catalogue, aside);
            try
            {
                // FileToOpen stays null, which makes ModalWindows press Cancel on the offered
                // import.
                using (configuration dialog = new configuration())
                using (ModalWindows windows = new ModalWindows())
                {
                    // No .xml in the store: its message, then the import is offered (cancelled), then the close.
                    Assert.Equal(DialogResult.Abort, dialog.StartForThisDevice(gateway));
                    Assert.Equal(2, windows.Messages.Count);
                    Assert.StartsWith("No catalogue file was found in the folder", windows.Messages[0]);
                    Assert.Equal("No valid device catalogue could be loaded. The plug-in will close.", windows.Messages[1]);
                    Assert.False(dialog.Visible);
                    Assert.Contains("No settings are stored in this device: a new configuration has been created.", dialog.stdout.Text);
                }
            }
            finally
            {
                File.Move(aside, catalogue);
                // The dialog set these statics; clearing them keeps later tests from starting with
                // this device and settings.
                Constants.settings = null;
                Constants._theDevice = null;
            }
            // After the aborted start, the device's ExtDataCreators is still empty.
            Assert.Empty(gateway.ExtDataCreators);
        }

        [Fact]
        public void AnUnreadableFileInTheStoreIsPassedOver()
        {
            string broken = Path.Combine(Store, "unreadable-test.xml");
            // An unreadable file sits beside the good catalogue, and the good one still loads.
            File.WriteAllText(broken, "not a catalogue");
            try
            {
                using (GatewaySession session = new GatewaySession())
                    Assert.Matches("Catalogue has been loaded\\. Release date: .*\\. Version: 1\\.0\\.0", session.Dialog.stdout.Text);
            }
            finally
            {
                File.Delete(broken);
            }
        }

        [Fact]
        public void WhenNoStoredCatalogueIsValidTheImportedOneIsLoaded()
        {
            string catalogue = Path.Combine(Store, "catalogue.xml");
            string good = File.ReadAllText(catalogue);
            string file = Path.Combine(Path.GetTempPath(), "newer-catalogue-test.xml");
            // The temp file differs only in subSubNumber, so a loaded version of 1.0.1 instead of
            // 1.0.0 shows which catalogue was used; the stored one is then broken the same way as
            // above.
            File.WriteAllText(file, good.Replace("<subSubNumber>0x00</subSubNumber>", "<subSubNumber>0x01</subSubNumber>"));
            File.WriteAllText(catalogue, good.Replace("<dataSizeInBits>8</dataSizeInBits>", "<dataSizeInBits>eight</dataSizeInBits>"));
            try
            {
                using (configuration dialog = new configuration())
                using (ModalWindows windows = new ModalWindows())
                {
                    windows.FileToOpen = file;
                    // With no valid stored catalogue the import is offered and answered with the
                    // temp file; OpenSession returns true once that loads.
                    Assert.True(dialog.OpenSession(GatewayDevice.Create()));
                    Assert.Matches("Catalogue has been loaded\\. Release date: .*\\. Version: 1\\.0\\.1", dialog.stdout.Text);
                }
            }
            finally
            {
                File.WriteAllText(catalogue, good);
                // The import also copied the temp file into the store under its own name.
                File.Delete(Path.Combine(Store, "newer-catalogue-test.xml"));
                File.Delete(file);
                Constants.settings = null;
                Constants._theDevice = null;
            }
        }

        [Fact]
        public void DoneSavesTheSettingsAndUpdatesTheEtsDevice()
        {
            Device gateway = GatewayDevice.Create();
            ((DeviceComObject)gateway.ComObjects.ElementAt(5)).Associations.Add("1/2/3");
            using (GatewaySession session = new GatewaySession(gateway))
            {
                session.AddDevice(Rocker);
                session.AddDevice(VirtualContact);
                // Disabling Switch B leaves the rocker's Switch A and the contact's Contact as the
                // used objects.
                Click(session.DeviceNodes[0].Nodes[0].Nodes[1], "Disable");

                session.Click("Done");

                Assert.False(session.Dialog.Visible);
                Assert.Empty(session.Windows.Messages);
            }
            DeviceComObject[] objects = gateway.ComObjects.ToArray();
            // Names join device number, direction and object name: In_ for the rocker's receive
            // object, Out_ for the contact's transmit one, each with its own enabled flags.
            Assert.Equal("N01 In_ Switch A", objects[0].Name);
            Assert.True(objects[0].Visible && objects[0].CommunicationEnabled && objects[0].TransmissionEnabled);
            Assert.Equal("N02 Out_ Contact", objects[1].Name);
            Assert.True(objects[1].Visible && objects[1].WriteEnabled);
            // Every object past the two in use is hidden.
            Assert.All(objects.Skip(2), o => Assert.False(o.Visible));
            Assert.Empty(objects[5].GroupAddresses);
            Assert.Equal(0, gateway.ParametersLoaded);

            // Opened on a device that holds settings: the dialog opens with them.
            using (GatewaySession session = new GatewaySession(gateway))
            {
                // The second session reads the settings that Done saved into the device, so no new
                // configuration is logged.
                Assert.DoesNotContain("a new configuration has been created", session.Dialog.stdout.Text);
                Assert.Equal(new[] { "N01 : Rocker switch {F6-02-01}", "N02 : Virtual contact {D5-00-01}" }, Texts(session.DeviceNodes));
            }
        }

        [Fact]
        public void ObjectsBeyond253AreDisabledWithTheMessage()
        {
            using (GatewaySession session = new GatewaySession())
            {
                ModalWindows windows = session.Windows;
                SettingChannel_v2 channel = session.AddDevice(Rocker).listOfEEPs_v2.Values.Single().rxChannel_v2;
                SettingComObj_v2 first = channel.listOf_comObjs_v2.Values.First();
                // Adds keys 2 to 255 as copies of the first object beside the rocker's two, 256
                // objects in all, more than the used count can hold.
                for (short i = 2; i < 256; i++)
                    channel.listOf_comObjs_v2.Add(i, new SettingComObj_v2(session.Settings, channel, true, true, first.get_name_MLT(), first.get_dpt(), i, -1,
                        first.get_description_MLT(), first.get_longDescription_MLT(), first.get_conversion()));

                // Recomputing the indexes with the dialog as owner is what shows the messages
                // counted below; the used count stops at Constants.CO_AMOUNT.
                session.Settings.update_realETSindexs(session.Dialog);

                Assert.Equal(Constants.CO_AMOUNT, session.Settings.get_used_COs());
                Assert.Equal(3, windows.Messages.Count);
                // Object 253 is switched off while object 252 keeps an index equal to its key.
                Assert.False(channel.listOf_comObjs_v2[253].isActive());
                Assert.Equal(252, channel.listOf_comObjs_v2[252].get_realETSindex());
            }
        }

        [Fact]
        public void CopyGetsTheGatewaysSettings()
        {
            Device gateway;
            using (GatewaySession session = new GatewaySession())
            {
                gateway = session.Device;
                session.AddDevice(Rocker);
                // Saving puts the rocker's settings into the gateway before the copy is taken from
                // it.
                session.Dialog.save_settings_in_DB(gateway, session.Settings);
            }
            Device copy = GatewayDevice.Copy(gateway, "copy");

            // Given the copy and the gateway it came from; the settings read back from the copy
            // must hold the rocker, and the copy must not count as having its parameters
            // downloaded.
            new UiPlugInAdapter().OnAddDevice(copy, gateway);

            Settings_v2 copied = new UiPlugInAdapter().getSettingsFromDatabase(copy, copy);
            Assert.Equal("Rocker switch", copied.ListOfDevices_v2.Values.Single().name);
            Assert.Equal(2, copied.get_used_COs());
            Assert.False(new UiPlugInAdapter().areParametersDownloaded(copy, copy));
            Constants.settings = null;
            Constants._theDevice = null;
        }
    }
}
