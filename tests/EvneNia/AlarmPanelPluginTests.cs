/*
 * Tests drive the alarm panel's context-menu plug-in through ContextMenuHost, on a device that
 * AlarmPanel.Create builds for each test. Each test sets up answers for the modal windows, runs
 * menu entry 0 (import) or 1 (convert), and then checks the windows shown, the console log and the
 * device's object names and parameter values. Import encodes the XML into a temporary file and
 * points the file dialog's answer at it. Invoke redirects Console.Out into _log only while the
 * command runs. Name and Value read results back by object unique number, and by ParameterBase
 * plus the object number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DeviceConfigurationConverterLib;
using Ets;
using EtsHost;
using Tests.Support;
using Xunit;

namespace Tests.EvneNia
{
    /// <summary>The alarm panel's context-menu plug-in, joined to the device as the stand-in host joins it.</summary>
    public class AlarmPanelPluginTests
    {
        /// <summary>
        /// KNX_COM with all ten flags true, for tests whose checks concern the objects or other
        /// settings rather than KNX_COM itself.
        /// </summary>
        private const string KnxComAllOn = "<KNX_COM attrXmlRpc='{{1,{true,true,true,true,true,true,true,true,true,true}}}'/>";

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts from an unchanged
        /// device and an empty log.
        /// </summary>
        private readonly Device _device = AlarmPanel.Create();
        /// <summary>
        /// The console output of the most recent Invoke; each call replaces it.
        /// </summary>
        private string _log;

        [Fact]
        public void ContextMenuHasImportAndConvert()
        {
            // Each entry pairs a command ID, counted from IdCmdFirst, with its text; Invoke's
            // entry argument is the offset from IdCmdFirst.
            List<KeyValuePair<uint, string>> entries = new ContextMenuHost(_device).QueryContextMenu();

            Assert.Equal(new[]
            {
                new KeyValuePair<uint, string>(ContextMenuHost.IdCmdFirst, "Import alarm panel configuration"),
                new KeyValuePair<uint, string>(ContextMenuHost.IdCmdFirst + 1, "Convert Device Data"),
            }, entries);
        }

        [Fact]
        public void ImportSetsObjectNamesAndParameters()
        {
            // The quoted name "Entrance hall" arrives without its quotes. ZN_01003 carries false
            // as its last Data value, so parameter 3 is 0. ZN_06002 carries 0 as its first Data
            // value, yet its parameter is still 1.
            ModalWindows windows = Import(
                "<KNX_COM attrXmlRpc='{{1,{true,true,true,true,true,false,true,true,true,true}}}'/>" +
                "<AREA_KNX attrXmlRpc='{{1,{true,true,false,true,true}}}'/>" +
                "<DISABLE_GROUP_001 attrXmlRpc='{{1,{1,0,false,0,\"Sabotage north\"}}}'/>" +
                "<SCENE_AREA_002 attrXmlRpc='{{1,{false}}}'/>",
                "<object ID=\"ZN_01001\"><Name>\"Entrance hall\"</Name><Data>{2,1,true}</Data></object>" +
                "<object ID=\"ZN_06002\"><Name>Window contact</Name><Data>{0,2,true}</Data></object>" +
                "<object ID=\"ZN_01003\"><Name>Basement</Name><Data>{1,3,false}</Data></object>" +
                "<object ID=\"ZN_01210\"><Name>Garage door</Name><Data>{1,210,true}</Data></object>");

            // Messages stays empty when every node of the file is read.
            Assert.Empty(windows.Messages);
            Assert.Equal("Entrance hall", Name(1));
            Assert.Equal("Window contact", Name(2));
            Assert.Equal("Garage door", Name(210));
            Assert.Equal("Zone 1", Name(209));
            Assert.Equal(1, Value(1));
            Assert.Equal(1, Value(2));   // "06" IDs always show their state
            Assert.Equal(0, Value(3));   // input not activated
            Assert.Equal(0, Value(4));   // area 3 off
            Assert.Equal(1, Value(7));   // write-enabled, kept by KNX_COM flag 1
            Assert.Equal(0, Value(17));  // KNX_COM flag 5: reset via KNX off
            Assert.Equal(0, Value(161)); // scene area 2 off
            Assert.Equal(0, Value(165)); // disable group 1 off
            Assert.Equal(0, Value(209)); // not in the file
            Assert.Equal(1, Value(210));
            // Disabling group 1 also hides its object, object 165, besides setting its parameter
            // to 0.
            Assert.False(_device.ComObjects.First(c => c.CommunicationObject.UniqueNumber == 165).Visible);
        }

        [Fact]
        public void ConvertAfterConfirmRunsTheConverterOnTheDevice()
        {
            // Conversions is static and shared across tests, so only the entries added after this
            // count are checked.
            int before = SourceDeviceSelectionUIClass.Conversions.Count;
            // Entry 1 is the conversion; the confirmation window is answered with yes before the
            // command runs.
            ModalWindows windows = Invoke(1, w => w.ConfirmConversion = true);

            Assert.Equal("Convert device data: Convert device data | The device converter copies the configuration of another device into this device. Its current parameters, communication objects and associations are replaced. Continue? | Device: | Alarm panel, ground floor | Application program: | Alarm panel", windows.Windows.Single());
            Assert.Contains("-> Alarm panel, ground floor (Alarm panel), associations always copied", SourceDeviceSelectionUIClass.Conversions.Skip(before).Single());
        }

        [Fact]
        public void ConvertAbortedRunsNoConverter()
        {
            int before = SourceDeviceSelectionUIClass.Conversions.Count;
            // When the confirmation is declined, its window is still shown once, but no conversion
            // is added.
            ModalWindows windows = Invoke(1, w => w.ConfirmConversion = false);

            Assert.Single(windows.Windows);
            Assert.Equal(before, SourceDeviceSelectionUIClass.Conversions.Count);
        }

        [Fact]
        public void ObjectsWithTooShortIdOrNumberOutOfRangeAreSkipped()
        {
            // "ZN_01" is shorter than the other IDs, so it is skipped with a warning even though
            // its Data names object 4. Object 999 is out of range and logged as an error. Object 5
            // applies, while object 4 keeps the name "Alarm panel object 4".
            Import(KnxComAllOn,
                "<object ID=\"ZN_01\"><Name>Too short</Name><Data>{1,4,true}</Data></object>" +
                "<object ID=\"ZN_01999\"><Name>Nowhere</Name><Data>{1,999,true}</Data></object>" +
                "<object ID=\"ZN_01005\"><Name>Hallway</Name><Data>{1,5,true}</Data></object>");

            Assert.Contains("[log warning] An object ID is too short", _log);
            Assert.Contains("[log error] Invalid object number 999", _log);
            Assert.Equal("Alarm panel object 4", Name(4));
            Assert.Equal("Hallway", Name(5));
            Assert.DoesNotContain(_device.ComObjects, c => c.Name == "Nowhere");
        }

        [Fact]
        public void KnxComOffSwitchesEveryObjectOffButTheFilesObjects()
        {
            // Only KNX_COM's first flag is false. Afterwards every object parameter is 0 except
            // slot 2, which the file's object sets back to 1.
            Import("<KNX_COM attrXmlRpc='{{1,{false,true,true,true,true,true,true,true,true,true}}}'/>",
                "<object ID=\"ZN_01002\"><Name>Hallway</Name><Data>{1,2,true}</Data></object>");

            // The objects are read after the settings and replace their slots.
            Assert.Equal(new[] { 2 }, Enumerable.Range(1, AlarmPanel.ObjectCount).Where(n => Value(n) == 1));
        }

        [Fact]
        public void UnreadableDisableGroupIsReportedAndTheNextSettingsApply()
        {
            // The third value "maybe" of DISABLE_GROUP_002 cannot be read. Parameter 166 keeps 1,
            // and SCENE_AREA_001 after it still sets parameter 160 to 0.
            ModalWindows windows = Import(KnxComAllOn +
                "<DISABLE_GROUP_002 attrXmlRpc='{{1,{1,0,maybe,0,\"Door\"}}}'/>" +
                "<SCENE_AREA_001 attrXmlRpc='{{1,{false}}}'/>", "");

            // The message names the node by its prefix, without the group number.
            Assert.Equal(new[] { "Error in node 'DISABLE_GROUP_'." }, windows.Messages);
            Assert.Equal(1, Value(166));
            Assert.Equal(0, Value(160));
        }

        [Fact]
        public void UnreadableOrIncompleteFileIsReportedAndChangesNothing()
        {
            // Snapshot of every name and parameter value, compared after both failed imports.
            string before = NamesAndValues();

            // The unclosed document fails to load at all. The second document is well formed but
            // has no ApplicationSettings, which is reported with a different message.
            ModalWindows truncated = ImportXml("<AlarmPanelExport><ApplicationSettings>" + KnxComAllOn);
            ModalWindows withoutSettings = ImportXml("<AlarmPanelExport><objects>" +
                "<object ID=\"ZN_01001\"><Name>Hallway</Name><Data>{1,1,true}</Data></object></objects></AlarmPanelExport>");

            Assert.Equal(new[] { "Error loading the import file." }, truncated.Messages);
            Assert.Equal(new[] { "Could not load the objects of the configuration file." }, withoutSettings.Messages);
            Assert.Equal(before, NamesAndValues());
        }

        private string NamesAndValues()
        {
            // Object names followed by parameter values in one string, so a single equality
            // detects any change to either.
            return string.Join("|", _device.ComObjects.Select(c => c.Name).Concat(_device.Parameters.Select(p => p.Value.ToString())));
        }

        private string Name(int uniqueNumber)
        {
            return _device.ComObjects.First(c => c.CommunicationObject.UniqueNumber == uniqueNumber).Name;
        }

        private int Value(int objectNumber)
        {
            // Parameters are matched by unique number ParameterBase + objectNumber, so Value(7)
            // reads parameter ParameterBase + 7.
            return (int)_device.Parameters.First(p => p.Parameter.UniqueNumber == AlarmPanel.ParameterBase + objectNumber).Value;
        }

        /// <summary>Imports a configuration file (XML, every byte XOR 0x01) chosen in the file dialog.</summary>
        private ModalWindows Import(string settings, string objects)
        {
            // Either part may be an empty string, which gives an empty ApplicationSettings or
            // objects element.
            return ImportXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<AlarmPanelExport>\n<ApplicationSettings>" + settings +
                "</ApplicationSettings>\n<objects>" + objects + "</objects>\n</AlarmPanelExport>\n");
        }

        private ModalWindows ImportXml(string xml)
        {
            // A new GUID in the name keeps the files of separate calls apart.
            string file = Path.Combine(Path.GetTempPath(), "alarmpanel-" + Guid.NewGuid().ToString("N") + ".bin");
            // Each ASCII byte is XORed with 0x01; for example '<' (0x3C) is written as 0x3D.
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes(xml).Select(b => (byte)(b ^ 0x01)).ToArray());
            try
            {
                return Invoke(0, w => w.FileToOpen = file);
            }
            finally
            {
                // The file is deleted even when the command throws.
                File.Delete(file);
            }
        }

        /// <summary>Runs menu entry N on the device, the console (the host's log) noted in _log.</summary>
        private ModalWindows Invoke(uint entry, Action<ModalWindows> answers)
        {
            ContextMenuHost host = new ContextMenuHost(_device);
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            using (ModalWindows windows = new ModalWindows())
            {
                // The answers are set before the command, because the windows it opens are
                // answered from them while it runs.
                answers(windows);
                Console.SetOut(log);
                try
                {
                    host.InvokeCommand(ContextMenuHost.IdCmdFirst + entry);
                }
                finally
                {
                    // Console.Out is restored in finally, so a throwing command cannot leave it
                    // redirected; the captured text is kept either way.
                    Console.SetOut(console);
                    _log = log.ToString();
                }
                return windows;
            }
        }
    }
}
