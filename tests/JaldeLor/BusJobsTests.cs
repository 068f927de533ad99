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
    /// host's --telegrams does, run on the session's dialog without showing it.
    /// </summary>
    public abstract class GatewayRadioTests : IDisposable
    {
        public const string Thermometer = "Generic: Thermometer (A5-02-05)", Contact = "Generic: Window contact (D5-00-01)",
            VirtualRocker = "Generic: Virtual rocker (F6-02-01)", RoomSensor = "Own make: Room sensor";

        public readonly GatewaySession Session = new GatewaySession();
        public readonly Gateway Gateway;
        public readonly ModalWindows Windows = new ModalWindows();
        /// <summary>Set by Learn: the learn is stopped, as the Stop button does, once the radio is silent.</summary>
        private bool _stopWhenSilent;
        /// <summary>Stops a learn or discover loop that has not ended after 30 s, so that a fault fails the test instead of hanging it.</summary>
        private readonly Timer _stop = new Timer { Interval = 100 };
        private int _ticks;

        protected GatewayRadioTests()
        {
            Gateway = Gateway.Of(Session.Device);
            _stop.Tick += (sender, e) => { if (_stopWhenSilent && Gateway.Radio.Waiting == 0 || ++_ticks == 300) LearnTeach.Learning = false; };
            _stop.Start();
        }

        public void Dispose()
        {
            _stop.Dispose();
            Windows.Dispose();
            Session.Dispose();
        }

        /// <summary>The gateway's radio receives the telegrams of a file with these lines.</summary>
        public void Telegrams(params string[] lines)
        {
            string file = Path.Combine(Path.GetTempPath(), "telegrams-test.txt");
            File.WriteAllLines(file, lines);
            Gateway.Radio = EnOceanRadio.FromFile(file);
        }

        /// <summary>The learn of the chips grid's button for the device, stopped as the Stop button does once the radio is silent.</summary>
        public SortedList Learn(SettingDevice_v2 dev, bool stopWhenSilent)
        {
            SettingEEP_v2 eep = dev.listOfEEPs_v2.Values.Last(e => e.rxChannel_v2 != null);
            byte[] response = new byte[10];
            _stopWhenSilent = stopWhenSilent;
            return LearnTeach.LearnDeviceChipsId(Session.Dialog, eep, dev, dev.index, false, Session.Settings, ref response, new Panel(), null);
        }

        public static string[] Chips(SettingChannel_v2 rx)
        {
            return rx.chipIDs.Where(c => c.Used).Select(c => string.Concat(c.Bytes.Select(b => b.ToString("X2")))).ToArray();
        }
    }

    /// <summary>J2 discover, J7-J10.</summary>
    public class BusJobsTests : GatewayRadioTests
    {
        [Fact]
        public void J2_DiscoverFindsTheCatalogueDeviceOfTheTelegramAndItsChipId()
        {
            Telegrams("A5 08 28 0D 80 01 82 D3 10 00   # thermometer A5-02-05 teaches in");
            Windows.Dispose();  // it would answer the list, which is shown without waiting for it
            using (AddNewDeviceList list = new AddNewDeviceList(Session.Dialog, Session.Settings, Session.Dialog.treeView1, true, 0, 0))
            {
                list.Show();
                All(list).OfType<Button>().Single(b => b.Text == "Discover").PerformClick();
                All(list).OfType<Button>().Single(b => b.Text == "OK").PerformClick();

                Assert.Equal(Thermometer, list.deviceNode.get_text(Constants.lang));
                Assert.True(list.ReadChipId);
                SettingDevice_v2 dev = Session.Settings.addNew_Device_v2(Session.Dialog, list.deviceNode, Constants.xDoc);
                SettingEEP_v2 eep = dev.listOfEEPs_v2.Values.Single();
                Assert.Equal(1, LearnTeach.LearnChipsId(list.Response, eep, dev));
                Assert.Equal(new[] { "0182D310" }, Chips(eep.rxChannel_v2));
            }
            Assert.False(Gateway.DiagnosisMode);
        }

        [Fact]
        public void J7_LearnStoresTheChipIdsOfTheTelegramsUntilTheUserStops()
        {
            SettingDevice_v2 contact = Session.AddDevice(Contact);
            Session.Dialog.RefreshChipsGrid(-1, false);
            Telegrams("D5 00 01 93 77 05 00", "F6 30 01 8A 4C 21 30   # a rocker: another RORG", "D5 09 01 93 77 05 00   # the first again", "D5 00 01 93 88 12 00");

            Assert.NotNull(Learn(contact, true));

            SettingChannel_v2 rx = contact.listOfEEPs_v2.Values.Single().rxChannel_v2;
            Assert.Equal(new[] { "01937705", "01938812" }, Chips(rx));
            Assert.True(rx.chipIDsMustBeTransferred);
            DataGridView grid = All(Session.Dialog).OfType<DataGridView>().Single();
            Assert.Equal(new object[] { "01937705", "01938812", "" }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Skip(1).Take(3).Select(c => c.Value));
            Assert.Empty(Windows.Messages);
            Assert.False(Gateway.DiagnosisMode);
            Assert.Null(Gateway.Connection);
        }

        [Fact]
        public void J8_TeachInSendsTheTeachInTelegramOfTheTxChannel()
        {
            SettingDevice_v2 rocker = Session.AddDevice(VirtualRocker);
            SettingEEP_v2 eep = rocker.listOfEEPs_v2.Values.Single();

            Assert.True(LearnTeach.TeachDevice(Session.Dialog, eep, rocker, true, false, 2));

            string sent = "F6 10 FF 9B 4D " + eep.txChannel_v2.absolutIndex.ToString("X2") + " 30";
            Assert.Equal(new[] { sent, sent }, Gateway.Radio.Sent.Select(EnOceanRadio.Format));
            Assert.Null(Gateway.Connection);
        }

        [Fact]
        public void J8_GatewayLearnsItsOwnDeviceForEachOfItsChannels()
        {
            SettingDevice_v2 sensor = Session.AddDevice(RoomSensor);
            Telegrams("A5 08 28 0D 80 01 82 D3 30 00   # another make", "A5 08 28 19 80 05 1A 2B 40 00   # its own make");

            Assert.True(LearnTeach.LearnDeviceJalvirixChipsId(Session.Dialog, LearnTeach.GetDeviceEEPsArray(sensor.index, Session.Settings), new Panel()));

            Assert.Equal(new[] { "051A2B40", "051A2B41" }, sensor.listOfEEPs_v2.Values.SelectMany(e => Chips(e.rxChannel_v2)));
            Assert.Empty(Windows.Messages);
            Assert.False(Gateway.DiagnosisMode);
        }

        [Fact]
        public void J9_ChipIdsAreWrittenToTheGatewayAndReadBack()
        {
            SettingChannel_v2 rx = Session.AddDevice(Contact).listOfEEPs_v2.Values.Single().rxChannel_v2;
            Tables.flushConfigurationTablesToDevice(Session.Dialog, Session.Settings, null, false);
            rx.chipIDs[0].Bytes = new byte[] { 0x01, 0x93, 0x77, 0x05 };
            rx.chipIDs[0].Used = true;
            rx.chipIDsMustBeTransferred = true;

            Session.Dialog.offer_export_chipIDs(null);
            Assert.Equal(new byte[] { 0x01, 0x93, 0x77, 0x05 }, Gateway.ReadResource(2, (byte)rx.absolutIndex).Take(4));

            rx.chipIDs[0].Used = false;
            Session.Dialog.offer_import_chipIDs(null);
            Assert.Equal(new[] { "01937705" }, Chips(rx));
            Assert.False(rx.chipIDsMustBeTransferred);
            Assert.True(configuration.deviceIsSync(Session.Dialog, Session.Settings));
        }

        [Fact]
        public void J10_DialogDownloadsTheWholeConfigurationThenTheChanges()
        {
            SettingDevice_v2 contact = Session.AddDevice(Contact);

            Tables.flushConfigurationTablesToDevice(Session.Dialog, Session.Settings, null, false);
            Assert.Equal(0x00, Gateway.ReadResource(0, 0)[3]);
            Assert.True(GatewaySession.GatewayHolds(Gateway, Session.Settings));

            contact.waitForIntegrity ^= true;
            Tables.flushConfigurationTablesToDevice(Session.Dialog, Session.Settings, null, true);
            Assert.Equal(0x01, Gateway.ReadResource(0, 0)[3]);
            Assert.True(GatewaySession.GatewayHolds(Gateway, Session.Settings));
            Assert.True(configuration.deviceIsSync(Session.Dialog, Session.Settings));
            Assert.False(Gateway.DiagnosisMode);
            Assert.Null(Gateway.Connection);
        }
    }
}
