using System.Linq;
using JaldeLor;
using Xunit;

namespace Tests.JaldeLor
{
    /// <summary>The settings kept in the gateway device's extended data (J1 open, J12 close, J16 copy).</summary>
    public class SettingsInDeviceTests
    {
        [Fact]
        public void SavedSettingsReadBackFromTheDevice()
        {
            using (GatewaySession session = new GatewaySession())
            {
                Assert.Null(session.Dialog.get_settings_from_DB(session.Device));    // none stored: the dialog makes new ones

                session.AddDevice("Generic: Virtual rocker (F6-02-01)");
                DeviceConfigurationTables.updateSettingsAfterFlush(session.Settings, DeviceConfigurationTables.generateTables(session.Settings, false), true);
                session.Dialog.save_settings_in_DB(session.Device, session.Settings);
                Settings_v2 read = session.Dialog.get_settings_from_DB(session.Device);

                Assert.NotSame(session.Settings, read);
                Assert.Equal("Virtual rocker", read.ListOfDevices_v2.Values.Single().name);
                Assert.True(configuration.deviceIsSync(session.Dialog, read));     // its channels, objects and last download came along
            }
        }
    }
}
