/*
 * Tests drive the configuration dialog's bus jobs against a simulated gateway whose radio replays
 * telegrams written to a temporary file. The abstract base builds a GatewaySession, takes its
 * Gateway and modal-window recorder, and starts a 100 ms timer that can press Stop once the radio
 * is silent and cuts off a learn that runs too long. Each test adds devices through the session,
 * feeds telegrams, answers modal dialogs through Windows.Answers callbacks keyed by dialog name,
 * and clicks the dialog's buttons. It then checks the settings, the chips grid cells, the
 * telegrams the radio sent and the gateway's resources. Dispose stops the timer before disposing
 * the session.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ets;
using JaldeLor;
using JaldeLor.Model;
using Tests.Support;
using Xunit;
using static Tests.JaldeLor.GatewaySession;
using Tables = JaldeLor.DeviceConfigurationTables;

namespace Tests.JaldeLor
{
    /// <summary>
    /// The dialog's bus jobs on the simulated gateway, its radio fed from a telegram file as the
    /// host's --telegrams does, on the session's dialog shown modeless.
    /// </summary>
    public abstract class GatewayRadioTests : IDisposable
    {
        /// <summary>
        /// Device names handed to Session.AddDevice, which picks the device type by this exact
        /// text.
        /// </summary>
        public const string Thermometer = "Generic: Thermometer (A5-02-05)", Contact = "Generic: Window contact (D5-00-01)",
            VirtualRocker = "Generic: Virtual rocker (F6-02-01)", RoomSensor = "Own make: Room sensor";

        /// <summary>
        /// Created at field initialisation, before the constructor body runs, so the constructor
        /// can already read Session.Device and Session.Dialog.
        /// </summary>
        public readonly GatewaySession Session = new GatewaySession();
        public readonly Gateway Gateway;
        public readonly ModalWindows Windows;
        /// <summary>A learn is stopped with the Stop button, as the user does, once the radio is silent.</summary>
        public bool StopWhenSilent;
        /// <summary>Stops a learn or discover loop that has not ended after 30 s, noted in Windows.Messages, so that a fault fails the test instead of hanging it.</summary>
        private readonly Timer _stop = new Timer { Interval = 100 };
        /// <summary>
        /// Counts timer ticks from construction and is never reset, so the 30 s limit runs from the
        /// start of the test, not from the start of the learn.
        /// </summary>
        private int _ticks;

        protected GatewayRadioTests()
        {
            Gateway = Gateway.Of(Session.Device);
            Windows = Session.Windows;
            // Looked up once; Single throws if the dialog has no button, or more than one button,
            // with this text.
            Button stopButton = All(Session.Dialog).OfType<Button>().Single(b => b.Text == "Stop");
            _stop.Tick += (sender, e) =>
            {
                // Waiting reaching zero means every telegram from the file has been taken, so Stop
                // is pressed only after all of them were offered to the learn.
                if (StopWhenSilent && Gateway.Radio.Waiting == 0) stopButton.PerformClick();
                // The equality test fires once, on the 300th tick of 100 ms, and only while a
                // learn is still running.
                if (++_ticks == 300 && LearnTeach.Learning)
                {
                    Windows.Messages.Add("The learn did not end within 30 s.");
                    // Clearing the static flag ends the loop; tests that assert Windows.Messages
                    // is empty then fail on the note added above.
                    LearnTeach.Learning = false;
                }
            };
            _stop.Start();
        }

        public void Dispose()
        {
            // The timer goes first so that no Tick can click the Stop button of a dialog the
            // session has already disposed.
            _stop.Dispose();
            Session.Dispose();
        }

        /// <summary>The gateway's radio receives the telegrams of a file with these lines.</summary>
        public void Telegrams(params string[] lines)
        {
            // Every call writes the same file in the temp folder, overwriting the lines of any
            // earlier call.
            string file = Path.Combine(Path.GetTempPath(), "telegrams-test.txt");
            File.WriteAllLines(file, lines);
            Gateway.Radio = EnOceanRadio.FromFile(file);
        }

        /// <summary>The learn of the device's chip IDs, run as the chips grid's learn does, until it ends by itself.</summary>
        public SortedList Learn(SettingDevice_v2 dev)
        {
            // Last throws if no EEP has an rx channel; a device with several gets its last rx
            // channel learned.
            SettingEEP_v2 eep = dev.listOfEEPs_v2.Values.Last(e => e.rxChannel_v2 != null);
            // A 10-byte buffer passed by ref for the response; a fresh, unattached Panel and null
            // fill the remaining arguments.
            byte[] response = new byte[10];
            return LearnTeach.LearnDeviceChipsId(Session.Dialog, eep, dev, dev.index, false, Session.Settings, ref response, new Panel(), null);
        }

        public static string[] Chips(SettingChannel_v2 rx)
        {
            // Only used slots count; each ID's bytes become two uppercase hex digits, so bytes 01
            // 93 77 05 give "01937705".
            return rx.chipIDs.Where(c => c.Used).Select(c => string.Concat(c.Bytes.Select(b => b.ToString("X2")))).ToArray();
        }

        /// <summary>The chip ID cells of the chips grid's row.</summary>
        public static object[] ChipCells(DataGridView grid, int row)
        {
            // Skip(1) passes over the row's first cell and Take(5) keeps the five chip ID cells,
            // which hold "" when a slot is empty.
            return grid.Rows[row].Cells.Cast<DataGridViewCell>().Skip(1).Take(5).Select(c => c.Value).ToArray();
        }
    }

    /// <summary>The dialog's bus jobs: discover, chip IDs, teach-in, the downloads.</summary>
    public class BusJobsTests : GatewayRadioTests
    {
        [Fact]
        public void DiscoverFindsTheCatalogueDeviceOfTheTelegramAndItsChipId()
        {
            // The four bytes after 80, that is 01 82 D3 10, are what the test expects back as the
            // chip ID "0182D310".
            Telegrams("A5 08 28 0D 80 01 82 D3 10 00   # thermometer A5-02-05 teaches in");
            // Runs when the AddNewDeviceList dialog opens modally: Discover listens to the radio,
            // then OK closes the list with the found device.
            Windows.Answers["AddNewDeviceList"] = list =>
            {
                All(list).OfType<Button>().Single(b => b.Text == "Discover").PerformClick();
                All(list).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            };

            Session.Click("Add device...");

            SettingDevice_v2 dev = Session.Settings.ListOfDevices_v2.Values.Single();
            Assert.Equal("N01 : Thermometer {A5-02-05}", Session.DeviceNodes[0].Text);
            Assert.Equal(new[] { "0182D310" }, Chips(dev.listOfEEPs_v2.Values.Single().rxChannel_v2));
            Assert.Contains("The chip ID of the discovered telegram has been stored.", Session.Dialog.stdout.Text);
            // Diagnosis mode must be off again once the job ends.
            Assert.False(Gateway.DiagnosisMode);
        }

        [Fact]
        public void LearnStoresTheChipIdsOfTheTelegramsUntilTheUserStops()
        {
            SettingDevice_v2 contact = Session.AddDevice(Contact);
            DataGridView grid = Session.SelectChipsRow(contact);
            // The rocker has another RORG and is not stored, and the repeat of 93 77 05 is not
            // stored twice, which leaves 01937705 and 01938812 in that order.
            Telegrams("D5 00 01 93 77 05 00", "F6 30 01 8A 4C 21 30   # a rocker: another RORG", "D5 09 01 93 77 05 00   # the first again", "D5 00 01 93 88 12 00");
            StopWhenSilent = true;

            Session.Click("Learn chip IDs");

            SettingChannel_v2 rx = contact.listOfEEPs_v2.Values.Single().rxChannel_v2;
            Assert.Equal(new[] { "01937705", "01938812" }, Chips(rx));
            // Learned IDs live only in the configuration until written, so the channel is flagged
            // for transfer.
            Assert.True(rx.chipIDsMustBeTransferred);
            Assert.Equal(new object[] { "01937705", "01938812", "", "", "" }, ChipCells(grid, 0));
            Assert.Empty(Windows.Messages);
            Assert.False(Gateway.DiagnosisMode);
            // The job must leave no gateway connection open.
            Assert.Null(Gateway.Connection);
        }

        [Fact]
        public void TeachInSendsTheChosenNumberOfTeachInTelegramsOfTheTxChannelAndNoneWhenCancelled()
        {
            SettingDevice_v2 rocker = Session.AddDevice(VirtualRocker);
            Session.SelectChipsRow(rocker);
            // The first answer picks 2 and then cancels, and the assertion below proves that
            // cancelling sends nothing.
            Windows.Answers["TeachInProcedureDialog"] = teachIn =>
            {
                All(teachIn).OfType<ComboBox>().Single().SelectedItem = "2";
                teachIn.CancelButton.PerformClick();
            };
            Session.Click("Teach-in...");
            Assert.Empty(Gateway.Radio.Sent);

            Windows.Answers["TeachInProcedureDialog"] = teachIn =>
            {
                All(teachIn).OfType<ComboBox>().Single().SelectedItem = "2";
                All(teachIn).OfType<Button>().Single(b => b.Text == "Send teach-in").PerformClick();
            };

            Session.Click("Teach-in...");

            // Built from the tx channel's absolutIndex as two hex digits; an index of 3 gives "F6
            // 10 FF 9B 4D 03 30", sent twice because 2 was chosen.
            string sent = "F6 10 FF 9B 4D " + rocker.listOfEEPs_v2.Values.Single().txChannel_v2.absolutIndex.ToString("X2") + " 30";
            Assert.Equal(new[] { sent, sent }, Gateway.Radio.Sent.Select(EnOceanRadio.Format));
            Assert.Contains("Teach-in has been sent to the device.", Session.Dialog.stdout.Text);
            Assert.Null(Gateway.Connection);
        }

        [Fact]
        public void GatewayLearnsItsOwnDeviceForEachOfItsChannels()
        {
            SettingDevice_v2 sensor = Session.AddDevice(RoomSensor);
            DataGridView grid = Session.SelectChipsRow(sensor);
            // Only the second telegram is the sensor's own make; from it the test expects 051A2B40
            // and 051A2B41, one ID per channel.
            Telegrams("A5 08 28 0D 80 01 82 D3 30 00   # another make", "A5 08 28 19 80 05 1A 2B 40 00   # its own make");

            Session.Click("Learn chip IDs");

            Assert.Equal(new[] { "051A2B40", "051A2B41" }, sensor.listOfEEPs_v2.Values.SelectMany(e => Chips(e.rxChannel_v2)));
            Assert.Equal("051A2B41", ChipCells(grid, 0)[0]);
            Assert.Empty(Windows.Messages);
            Assert.False(Gateway.DiagnosisMode);
        }

        /// <summary>Chip IDs added by hand and deleted, written and read, after a download of the whole configuration.</summary>
        [Fact]
        public void ChipIdAddedByHandIsWrittenToTheGatewayDeletedAndReadBack()
        {
            SettingDevice_v2 contact = Session.AddDevice(Contact);
            SettingChannel_v2 rx = contact.listOfEEPs_v2.Values.Single().rxChannel_v2;
            // The whole configuration is downloaded first, so the gateway already has the channel
            // that the later chip ID write targets.
            Session.Click("Download configuration");
            DataGridView grid = Session.AddChipId(contact, "01937705");
            Assert.Equal(new object[] { "01937705", "", "", "", "" }, ChipCells(grid, 0));
            Assert.True(rx.chipIDsMustBeTransferred);

            // Every confirmation box is answered Yes; its text is still recorded in
            // Windows.Messages, checked at the end.
            Windows.Yes = true;
            Session.Click("Write chip IDs to the gateway");
            // Resource 2 at the rx channel's absolute index must start with the four bytes of the
            // chip ID just written.
            Assert.Equal(new byte[] { 0x01, 0x93, 0x77, 0x05 }, Gateway.ReadResource(2, (byte)rx.absolutIndex).Take(4));

            Session.SelectChipsRow(contact);
            Windows.Answers["DeleteChipDialog"] = delete =>
            {
                TextBox chip = All(delete).OfType<TextBox>().Single(t => t.Text == "01937705");
                // Picks the Clear button on the same row as the chip's text box, meaning its Top
                // lies within one text box height of the text box's Top.
                All(delete).OfType<Button>().Single(b => b.Text == "Clear" && Math.Abs(b.Top - chip.Top) < chip.Height).PerformClick();
                All(delete).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            };
            Session.Click("Delete chip IDs...");
            Assert.Empty(Chips(rx));
            Assert.Equal(new object[] { "", "", "", "", "" }, ChipCells(grid, 0));

            // Reading replaces the configuration's IDs with the gateway's, so the transfer flag is
            // cleared again below.
            Session.Click("Read chip IDs from the gateway");
            Assert.Equal(new[] { "01937705" }, Chips(rx));
            Assert.Equal(new object[] { "01937705", "", "", "", "" }, ChipCells(grid, 0));
            Assert.False(rx.chipIDsMustBeTransferred);
            Assert.Equal(new[] { "Write the chip IDs of this configuration into the gateway?",
                "Read the chip IDs stored in the gateway? They replace the chip IDs of this configuration." }, Windows.Messages);
            Assert.Contains("The chip IDs have been read from the gateway.", Session.Dialog.stdout.Text);
        }

        [Fact]
        public void DialogDownloadsTheWholeConfigurationThenTheChanges()
        {
            Session.AddDevice(Contact);

            Session.Click("Download configuration");
            // Byte 3 of resource 0 at index 0 is expected to be 0x00 after the whole download and
            // 0x01 after the changes download.
            Assert.Equal(0x00, Gateway.ReadResource(0, 0)[3]);
            Assert.True(GatewaySession.GatewayHolds(Gateway, Session.Settings));

            Session.AddDevice(VirtualRocker);
            // Adding the rocker makes the configuration differ from the gateway until the changes
            // are downloaded.
            Assert.False(GatewaySession.GatewayHolds(Gateway, Session.Settings));
            Session.Click("Download changes");
            Assert.Equal(0x01, Gateway.ReadResource(0, 0)[3]);
            Assert.True(GatewaySession.GatewayHolds(Gateway, Session.Settings));
            Assert.Equal("The gateway holds this configuration.", All(Session.Dialog).OfType<Label>().Single(l => l.Name == "lblSyncState").Text);
            Assert.Empty(Windows.Messages);
            Assert.False(Gateway.DiagnosisMode);
            Assert.Null(Gateway.Connection);
        }
    }
}
