using System;
using System.IO;
using System.Linq;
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
    /// The parameter dialog's jobs (J1-J6, J11, J12, J16) on a dialog that is never shown, through the
    /// calls its handlers make, and the error paths the code checks.
    /// </summary>
    public class ParameterDialogTests
    {
        private const string Store = "/usr/share/Jalvirix/IBOX-KNX-ENO/CatalogueStore";
        private const string Rocker = "Generic: Rocker switch (F6-02-01)";
        private const string VirtualContact = "Generic: Virtual contact (D5-00-01)";

        private static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        private static void ShowTree(GatewaySession session)
        {
            CustomTreeNodes.load_imageList(session.Dialog.treeView1);
            CustomTreeNodes.update_treeView(session.Dialog, session.Settings, session.Dialog.treeView1, new CustomTreeNodes.TreeStatus(), false);
        }

        [Fact]
        public void J1_OpenLogsTheCatalogueAndShowsTreeAndPanel()
        {
            using (GatewaySession session = new GatewaySession())
            {
                session.AddDevice(Rocker);
                ShowTree(session);

                Assert.Matches("Catalogue has been loaded\\. Release date: .*\\. Version: 1\\.0\\.0", session.Dialog.stdout.Text);
                TreeNode device = session.Dialog.treeView1.Nodes[0].Nodes[0];
                Assert.Equal("N01 : Rocker switch {F6-02-01}", device.Text);
                Assert.Equal(new[] { "0 : Switch A", "1 : Switch B" }, Texts(device.Nodes[0].Nodes));
                session.Dialog.update_controlsPanels(device, true, true);
                Assert.Equal(new[] { "DeviceHeaderContainer", "DeviceConfigContainer", "ComObjectContainer", "ComObjectContainer" },
                    session.Dialog.userControlsPanel.Controls.Cast<Control>().Select(c => c.GetType().Name));
            }
        }

        [Fact]
        public void J2_AddNewDeviceListHandsOverTheChosenDevice()
        {
            using (GatewaySession session = new GatewaySession())
            using (AddNewDeviceList list = new AddNewDeviceList(session.Dialog, session.Settings, session.Dialog.treeView1, false, 0, 0))
            {
                list.Show();    // its Load lists the emulated devices; the first one is selected
                All(list).OfType<Button>().Single(b => b.Text == "OK").PerformClick();

                Assert.Equal(DialogResult.OK, list.DialogResult);
                SettingDevice_v2 dev = session.Settings.addNew_Device_v2(session.Dialog, list.deviceNode, Constants.xDoc);
                Assert.Equal("Virtual contact", dev.name);
                Assert.Equal("Contact", dev.listOfEEPs_v2.Values.Single().txChannel_v2.listOf_comObjs_v2.Values.Single().get_name());
            }
        }

        [Fact]
        public void J3_DeleteMovesTheNextDeviceDown()
        {
            using (GatewaySession session = new GatewaySession())
            {
                session.AddDevice(Rocker);
                session.AddDevice(VirtualContact);
                ShowTree(session);
                session.Dialog.treeView1.SelectedNode = session.Dialog.treeView1.Nodes[0].Nodes[0];
                session.Settings.delete_device(session.Dialog, 0);
                session.Dialog.update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(), true);

                Assert.Equal(new[] { "N01 : Virtual contact {D5-00-01}" }, Texts(session.Dialog.treeView1.Nodes[0].Nodes));
                Assert.Null(session.Dialog.treeView1.SelectedNode);     // the deleted device's node is gone, its panel too
                Assert.Empty(session.Dialog.userControlsPanel.Controls);
                Assert.Equal(1, session.Settings.get_used_COs());
            }
        }

        [Fact]
        public void J4_RenameTakesANameOfFiveToFifteenCharacters()
        {
            using (GatewaySession session = new GatewaySession())
            using (StringInputDialog input = new StringInputDialog("Rename", Constants.deviceNameLength_min, Constants.deviceNameLength_max, "Rocker switch"))
            {
                SettingDevice_v2 dev = session.AddDevice(Rocker);
                input.Show();
                TextBox text = All(input).OfType<TextBox>().Single();
                Button ok = All(input).OfType<Button>().Single(b => b.Text == "OK");
                text.Text = "Rocker switch in the hall";
                Assert.False(ok.Enabled);
                Assert.Equal("Enter between 5 and 15 characters.", All(input).OfType<StatusStrip>().Single().Items[0].Text);
                text.Text = "Hall rocker";
                ok.PerformClick();

                // what the rename handler does with the name given
                Assert.False(session.Settings.deviceNameAlreadyExist(session.Dialog, input.introducedText));
                dev.name = input.introducedText;
                ShowTree(session);
                Assert.Equal("N01 : Hall rocker {F6-02-01}", session.Dialog.treeView1.Nodes[0].Nodes[0].Text);
            }
        }

        [Fact]
        public void J5_DisableAndEnableAnObject()
        {
            using (GatewaySession session = new GatewaySession())
            {
                session.AddDevice(Rocker);
                ShowTree(session);
                SettingComObj_v2 switchB = ((CustomTreeNodes.ComObjTreeNode)session.Dialog.treeView1.Nodes[0].Nodes[0].Nodes[0].Nodes[1]).co;

                switchB.disable(session.Dialog);
                session.Dialog.update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(session.Dialog.treeView1), true);
                Assert.Equal(new[] { "0 : Switch A", "## : Switch B" }, Texts(session.Dialog.treeView1.Nodes[0].Nodes[0].Nodes[0].Nodes));
                Assert.Equal(1, session.Settings.get_used_COs());

                switchB.enable(session.Dialog);
                session.Dialog.update_ETSdevice_treeView_and_controlsPanel(new CustomTreeNodes.TreeStatus(session.Dialog.treeView1), true);
                Assert.Equal(new[] { "0 : Switch A", "1 : Switch B" }, Texts(session.Dialog.treeView1.Nodes[0].Nodes[0].Nodes[0].Nodes));
            }
        }

        [Fact]
        public void J6_PanelOptionAndInitialDataChangeTheSettings()
        {
            using (GatewaySession session = new GatewaySession())
            {
                SettingDevice_v2 rocker = session.AddDevice(Rocker);
                SettingDevice_v2 contact = session.AddDevice(VirtualContact);
                ShowTree(session);
                session.Dialog.update_controlsPanels(session.Dialog.get_relatedTreeNode(rocker), true, true);
                All(session.Dialog.userControlsPanel).OfType<CheckBox>().First(c => c.GetType().Name == "ReportOnChangeOfValueCheckBox").Checked = true;
                Assert.True(rocker.listOfEEPs_v2.Values.Single().rxChannel_v2.listOf_comObjs_v2.Values.First().get_reportOnlyIfEnoceanValueHasChanged());

                // The contact field (the last one) set as its Leave handler does; the dialog opened again shows it.
                using (TxChannelDefaultData initialData = new TxChannelDefaultData(contact))
                {
                    initialData.Show();
                    All(initialData).OfType<TxChannelDefaultData.FieldsDataContainer.FieldDataTextBox>().Last().setTargetVal(1);
                }
                Assert.Equal(0x01, contact.listOfEEPs_v2.Values.Single().txChannel_v2.TXchannelData.data[0]);
                using (TxChannelDefaultData initialData = new TxChannelDefaultData(contact))
                {
                    initialData.Show();
                    Assert.Equal("1", All(initialData).OfType<TxChannelDefaultData.FieldsDataContainer.FieldDataTextBox>().Last().Text);
                }
            }
        }

        [Fact]
        public void J11_ImportCopiesAGoodCatalogueIntoTheStore()
        {
            string file = Path.Combine(Path.GetTempPath(), "imported-catalogue-test.xml");
            File.Copy(Path.Combine(Store, "catalogue.xml"), file, true);
            try
            {
                using (GatewaySession session = new GatewaySession())
                using (ModalWindows windows = new ModalWindows { FileToOpen = file })
                {
                    Assert.True(session.Settings.deviceCatalogue.import_catalogue(session.Dialog));
                    Assert.Empty(windows.Messages);
                    Assert.True(File.Exists(Path.Combine(Store, "imported-catalogue-test.xml")));
                }
            }
            finally
            {
                File.Delete(Path.Combine(Store, "imported-catalogue-test.xml"));
                File.Delete(file);
            }
        }

        [Fact]
        public void J11_ACatalogueFailingTheCheckIsNotImported()
        {
            string file = Path.Combine(Path.GetTempPath(), "wrong-catalogue-test.xml");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(Store, "catalogue.xml")).Replace("<dataSizeInBits>8</dataSizeInBits>", "<dataSizeInBits>eight</dataSizeInBits>"));
            try
            {
                using (GatewaySession session = new GatewaySession())
                using (ModalWindows windows = new ModalWindows { FileToOpen = file })
                {
                    Assert.False(session.Settings.deviceCatalogue.import_catalogue(session.Dialog));
                    Assert.Equal(new[] { "Wrong catalogue file!" }, windows.Messages);
                    Assert.Contains("Catalogue is not consistent!", session.Dialog.stdout.Text);
                    Assert.False(File.Exists(Path.Combine(Store, "wrong-catalogue-test.xml")));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void J1_AStoreWithoutCatalogueClosesWithoutActions()
        {
            Device gateway = GatewayDevice.Create();
            string catalogue = Path.Combine(Store, "catalogue.xml");
            string aside = Path.Combine(Path.GetTempPath(), "catalogue-aside-test.xml");
            File.Move(catalogue, aside);
            try
            {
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
                Constants.settings = null;
                Constants._theDevice = null;
            }
            Assert.Empty(gateway.ExtDataCreators);
        }

        [Fact]
        public void J12_CloseSavesTheSettingsAndUpdatesTheEtsDevice()
        {
            using (GatewaySession session = new GatewaySession())
            {
                Device gateway = session.Device;
                ((DeviceComObject)gateway.ComObjects.ElementAt(5)).Associations.Add("1/2/3");
                SettingDevice_v2 rocker = session.AddDevice(Rocker);
                session.AddDevice(VirtualContact);
                rocker.listOfEEPs_v2.Values.Single().rxChannel_v2.listOf_comObjs_v2.Values.Last().disable(session.Dialog);

                // what the RunningDialog of the close does
                session.Dialog.save_settings_in_DB(gateway, session.Settings);
                session.Dialog.update_ETSdevice(null);

                DeviceComObject[] objects = gateway.ComObjects.ToArray();
                Assert.Equal("N01 In_ Switch A", objects[0].Name);
                Assert.True(objects[0].Visible && objects[0].CommunicationEnabled && objects[0].TransmissionEnabled);
                Assert.Equal("N02 Out_ Contact", objects[1].Name);
                Assert.True(objects[1].Visible && objects[1].WriteEnabled);
                Assert.All(objects.Skip(2), o => Assert.False(o.Visible));
                Assert.Empty(objects[5].GroupAddresses);
                Assert.Equal(0, gateway.ParametersLoaded);
                Assert.Equal(new[] { "Rocker switch", "Virtual contact" }, session.Dialog.get_settings_from_DB(gateway).ListOfDevices_v2.Values.Select(d => d.name));
            }
        }

        [Fact]
        public void J12_ObjectsBeyond253AreDisabledWithTheMessage()
        {
            using (GatewaySession session = new GatewaySession())
            using (ModalWindows windows = new ModalWindows())
            {
                SettingChannel_v2 channel = session.AddDevice(Rocker).listOfEEPs_v2.Values.Single().rxChannel_v2;
                SettingComObj_v2 first = channel.listOf_comObjs_v2.Values.First();
                for (short i = 2; i < 256; i++)
                    channel.listOf_comObjs_v2.Add(i, new SettingComObj_v2(session.Settings, channel, true, true, first.get_name_MLT(), first.get_dpt(), i, -1,
                        first.get_description_MLT(), first.get_longDescription_MLT(), first.get_conversion()));

                session.Settings.update_realETSindexs(session.Dialog);

                Assert.Equal(253, session.Settings.get_used_COs());
                Assert.Equal(3, windows.Messages.Count);
                Assert.False(channel.listOf_comObjs_v2[253].isActive());
                Assert.Equal(252, channel.listOf_comObjs_v2[252].get_realETSindex());
            }
        }

        [Fact]
        public void J16_CopyGetsTheGatewaysSettings()
        {
            Device gateway;
            using (GatewaySession session = new GatewaySession())
            {
                gateway = session.Device;
                session.AddDevice(Rocker);
                session.Dialog.save_settings_in_DB(gateway, session.Settings);
            }
            Device copy = GatewayDevice.Copy(gateway, "copy");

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
