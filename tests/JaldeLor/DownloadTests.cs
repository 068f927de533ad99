/*
 * Tests run the plug-in's download through DownloadHost on a gateway device and its simulated
 * gateway, both built fresh for each test. StoreSettings saves settings with one rocker switch
 * into the device; Stored reads them back in the way the download reads them. The tests check the
 * returned HRESULT, the bytes the gateway's resources hold and whether the settings count as
 * downloaded. They also check the recorded last download. Gateway.Failure makes one gateway
 * command refuse, stay busy a given number of times, or report an error.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EIBA.DownloadImageHelper;
using Ets;
using EtsHost;
using JaldeLor;
using Xunit;

namespace Tests.JaldeLor
{
    /// <summary>
    /// The download through the host, the device info and the download error handler: the plug-in's
    /// MultiPassPlugInAdapter called pass by pass by the stand-in host's DownloadHost, each pass run on
    /// the simulated gateway.
    /// </summary>
    public class DownloadTests
    {
        private readonly Device _device;
        private readonly Gateway _gateway;

        public DownloadTests()
        {
            _device = GatewayDevice.Create();
            _gateway = Gateway.Of(_device);
        }

        [Fact]
        public void DownloadWritesTheStandardPartThenAllTablesThenTheChanges()
        {
            // Without parameters the tables are not written.
            Assert.Equal(HResults.HAWK_S_EXECUTE_FINAL, Download(false));
            // An empty DeviceInfo row shows that the download without parameters left the tables
            // untouched.
            Assert.Empty(_gateway.ReadResource(0, 0));

            // No last download yet: every table is written, made for a gateway of unknown content.
            StoreSettings();
            Assert.Equal(HResults.HAWK_S_EXECUTE_FINAL, Download(true));
            Settings_v2 stored = Stored();
            // Byte 3 of the DeviceInfo row is 0x00 for tables made for a gateway of unknown
            // content, and 0x01 for an update of the last download.
            Assert.Equal(0x00, _gateway.ReadResource(0, 0)[3]);
            Assert.True(GatewaySession.GatewayHolds(_gateway, stored));
            Assert.True(new UiPlugInAdapter().areParametersDownloaded(_device, _device));

            // One change: the tables are made as an update of the gateway's last download.
            stored.ListOfDevices_v2.Values[0].waitForIntegrity ^= true;
            new UiPlugInAdapter().saveSettingsToDatabase(_device, stored);
            Assert.False(new UiPlugInAdapter().areParametersDownloaded(_device, _device));
            Assert.Equal(HResults.HAWK_S_EXECUTE_FINAL, Download(true));
            Assert.Equal(0x01, _gateway.ReadResource(0, 0)[3]);
            Assert.True(GatewaySession.GatewayHolds(_gateway, Stored()));
            Assert.True(new UiPlugInAdapter().areParametersDownloaded(_device, _device));
        }

        [Fact]
        public void DeviceInfoShowsWhatTheGatewayHolds()
        {
            _gateway.ChipId = 0x0194C3A1;
            _gateway.BaseId = 0xFF8C2E80;
            _gateway.AppVersion = new byte[] { 2, 11, 1, 0 };
            _gateway.ApiVersion = new byte[] { 2, 9, 0, 4 };
            _gateway.StepCode = 0xCA;
            // The expected base ID range spans 32 IDs: 0xFF8C2E80 + 0x1F = 0xFF8C2E9F.
            _gateway.Frequency = 0x20;

            // TextWriter.Null discards the host's output.
            List<KeyValuePair<string, string>> info = new DownloadHost(_device, TextWriter.Null).ReadDeviceInfo();

            Assert.Equal(new[]
            {
                "TCM chip ID =0194C3A1", "TCM base ID range =FF8C2E80 to FF8C2E9F", "TCM APP version =2.11.1.0",
                "TCM API version =2.9.0.4", "TCM StepCode =CA", "TCM frequency =2.4 Ghz",
            }, info.Select(row => row.Key + "=" + row.Value));
        }

        [Fact]
        public void FailedPassGivesTheTextOfItsCodeAndAborts()
        {
            StoreSettings();
            // The gateway refuses the diagnosis mode command on every attempt.
            _gateway.Failure = new GatewayFailure(Gateway.DiagnosisModeCommand, GatewayFailure.Kind.Refuse, -1);
            DownloadHost host = new DownloadHost(_device, TextWriter.Null);

            // The host returns E_ABORT and keeps the text for the refusal in Message.
            Assert.Equal(HResults.E_ABORT, host.Download(true));
            Assert.Equal("The device refused the access: the property or memory does not exist in the device, cannot be\r\n"
                + "written, or the device cannot carry out the request now.", host.Message);
        }

        [Fact]
        public void BusyStatusIsReadAgainUntilDone()
        {
            StoreSettings();
            // The write command answers busy three times before it succeeds.
            _gateway.Failure = new GatewayFailure(Gateway.WriteResourceCommand, GatewayFailure.Kind.Busy, 3);

            Assert.Equal(HResults.HAWK_S_EXECUTE_FINAL, Download(true));
            // Times reaches 0, so all three busy answers were consumed by repeated status reads.
            Assert.Equal(0, _gateway.Failure.Times);
            Assert.True(GatewaySession.GatewayHolds(_gateway, Stored()));
        }

        [Fact]
        public void ErrorStatusEndsTheDownloadWithoutLastFlush()
        {
            StoreSettings();
            _gateway.Failure = new GatewayFailure(Gateway.WriteResourceCommand, GatewayFailure.Kind.Error, -1);

            Assert.Equal(HResults.E_ABORT, Download(true));
            // A download that ends in an error records no last download and leaves diagnosis mode.
            Assert.Null(Stored().lastFlush);
            Assert.False(_gateway.DiagnosisMode);
        }

        [Fact]
        public void OtherTimeStampInTheGatewaySendsEverything()
        {
            StoreSettings();
            Assert.Equal(HResults.HAWK_S_EXECUTE_FINAL, Download(true));
            Settings_v2 firstDownloaded = Stored();
            Assert.Equal(HResults.HAWK_S_EXECUTE_FINAL, Download(true));
            Assert.Equal(0x01, _gateway.ReadResource(0, 0)[3]);

            // The project is back at the first download, the gateway holds the second.
            new UiPlugInAdapter().saveSettingsToDatabase(_device, firstDownloaded);
            Assert.Equal(HResults.HAWK_S_EXECUTE_FINAL, Download(true));
            Assert.Equal(0x00, _gateway.ReadResource(0, 0)[3]);
            Assert.True(GatewaySession.GatewayHolds(_gateway, Stored()));
        }

        private int Download(bool parameters)
        {
            return new DownloadHost(_device, TextWriter.Null).Download(parameters);
        }

        /// <summary>The settings stored in the device, read as the download reads them.</summary>
        private Settings_v2 Stored()
        {
            // The device is passed as both arguments.
            return new UiPlugInAdapter().getSettingsFromDatabase(_device, _device);
        }

        private void StoreSettings()
        {
            // Disposing the session also clears Constants.settings, so the download can only read
            // the settings saved in the device.
            using (GatewaySession session = new GatewaySession())
            {
                session.AddDevice("Generic: Rocker switch (F6-02-01)");
                session.Dialog.save_settings_in_DB(_device, session.Settings);
            }
        }
    }
}
