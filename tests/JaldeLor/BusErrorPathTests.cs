/*
 * Tests cover the failure paths of the parameter dialog's bus jobs on the simulated gateway: a
 * gateway with another program version, a learn that receives a foreign EEP or fills a channel,
 * and chip ID import and export. Chip ID jobs are refused when the gateway holds another download,
 * and they fail when reading its tables fails. Each test first sets the gateway's properties,
 * queued telegrams or failure, then runs the job. It then checks the messages shown, the chip IDs
 * learned, the telegrams left waiting and that diagnosis mode was left.
 */
using System;
using System.Linq;
using Ets;
using JaldeLor;
using JaldeLor.Model;
using Xunit;
using Tables = JaldeLor.DeviceConfigurationTables;

namespace Tests.JaldeLor
{
    /// <summary>What the dialog's bus jobs check: the gateway they connect to, the telegrams they learn from, the last download.</summary>
    public class BusErrorPathTests : GatewayRadioTests
    {
        [Fact]
        public void GatewayWithAnotherProgramVersionIsRefusedAtEachConnect()
        {
            // The version byte is one below GatewayDevice.Version, so the gateway's program no
            // longer matches the project's.
            Gateway.DefineProperty(3, 13, new byte[] { 0x00, 0xC5, 0x00, 0x01, GatewayDevice.Version - 1 });
            // A new BusAccess, so the connects start without an earlier connection.
            Session.Dialog.ba = new BusAccess(Session.Dialog.Handle, Session.Dialog);

            // Connecting twice shows that every connect is refused again, each time with its own
            // message.
            Assert.False(Session.Dialog.ba.connect(Session.Dialog));
            Assert.False(Session.Dialog.ba.connect(Session.Dialog));

            string mismatch = "The connected device does not match the device of the ETS project (manufacturer, hardware or application program version).\n"
                + "Download the application program into the device and try again.";
            Assert.Equal(new[] { mismatch, mismatch }, Windows.Messages);
            // No connection stays open after the refusal.
            Assert.Null(Gateway.Connection);
        }

        [Fact]
        public void TelegramOfAnotherEepEndsTheLearnWithItsMessage()
        {
            SettingDevice_v2 thermometer = Session.AddDevice(Thermometer);
            // The first telegram is a teach-in of another profile. The second telegram stays
            // queued, so Waiting is 1 because the learn stopped at the first.
            Telegrams("A5 08 08 0D 80 01 82 D3 20 00   # teach-in of A5-02-01", "A5 08 28 0D 80 01 82 D3 21 00");

            Learn(thermometer);

            Assert.Empty(Chips(thermometer.listOfEEPs_v2.Values.Single().rxChannel_v2));
            Assert.Equal("The received telegram does not match the EEP of this channel.\nExpected EEP: 0xA5-0x02-0x05\nReceived:  0xA5-0x02-0x01", Windows.Messages.Single());
            Assert.Equal(1, Gateway.Radio.Waiting);
            Assert.False(Gateway.DiagnosisMode);
        }

        [Fact]
        public void LearnEndsWhenTheChannelHoldsItsLastChipId()
        {
            SettingDevice_v2 contact = Session.AddDevice(Contact);
            // Six telegrams with chip IDs ending 01 to 06. The channel takes the first five, and
            // the sixth is left waiting.
            Telegrams(Enumerable.Range(1, 6).Select(n => "D5 00 01 93 77 0" + n + " 00").ToArray());

            Learn(contact);

            Assert.Equal(new[] { "01937701", "01937702", "01937703", "01937704", "01937705" }, Chips(contact.listOfEEPs_v2.Values.Single().rxChannel_v2));
            Assert.Equal(1, Gateway.Radio.Waiting);
            Assert.Empty(Windows.Messages);
        }

        [Fact]
        public void ChipIdsAreNeitherReadFromNorWrittenToAGatewayThatHoldsAnotherDownload()
        {
            SettingChannel_v2 rx = Session.AddDevice(Contact).listOfEEPs_v2.Values.Single().rxChannel_v2;
            // Two downloads are made, then the first one's record is put back, so the gateway's
            // time stamp is that of the second.
            Tables.flushConfigurationTablesToDevice(Session.Dialog, Session.Settings, null, false);
            Tables.ConfigurationTable[] firstDownload = Session.Settings.lastFlush;
            Tables.flushConfigurationTablesToDevice(Session.Dialog, Session.Settings, null, false);
            Session.Settings.lastFlush = firstDownload;

            Exception refused = Assert.ThrowsAny<Exception>(() => Session.Dialog.offer_import_chipIDs(null));

            Assert.StartsWith("The chip IDs could not be read from the gateway: The configuration in the gateway (downloaded ", refused.Message);
            Assert.False(Gateway.DiagnosisMode);
            refused = Assert.ThrowsAny<Exception>(() => Session.Dialog.offer_export_chipIDs(null));
            Assert.StartsWith("The chip IDs could not be written to the gateway: The configuration in the gateway (downloaded ", refused.Message);
            Assert.False(Gateway.DiagnosisMode);
            // The refused jobs leave the recorded last download as it was.
            Assert.Same(firstDownload, Session.Settings.lastFlush);
        }

        [Fact]
        public void AFailedReadOfTheGatewaysTablesFailsTheChipIdJobs()
        {
            Session.AddDevice(Contact);
            Tables.flushConfigurationTablesToDevice(Session.Dialog, Session.Settings, null, false);
            // Every read of a gateway resource now fails with an error status; both jobs fail and
            // diagnosis mode is left.
            Gateway.Failure = new GatewayFailure(Gateway.ReadResourceCommand, GatewayFailure.Kind.Error, -1);

            Assert.StartsWith("The chip IDs could not be read from the gateway:", Assert.ThrowsAny<Exception>(() => Session.Dialog.offer_import_chipIDs(null)).Message);
            Assert.StartsWith("The chip IDs could not be written to the gateway:", Assert.ThrowsAny<Exception>(() => Session.Dialog.offer_export_chipIDs(null)).Message);
            Assert.False(Gateway.DiagnosisMode);
        }
    }
}
