using System;
using System.Collections.Generic;
using System.Linq;
using JaldeLor;
using JaldeLor.FSMs.BusFSMs;
using JaldeLor.Model;
using Xunit;
using Tables = JaldeLor.DeviceConfigurationTables;

namespace Tests.JaldeLor
{
    /// <summary>The gateway's configuration tables made from the settings, as the downloads and the chip ID jobs use them.</summary>
    public class DeviceConfigurationTablesTests : IDisposable
    {
        private const string Contact = "Generic: Window contact (D5-00-01)";

        private readonly GatewaySession _session = new GatewaySession();
        private readonly SettingDevice_v2 _contact;
        private readonly SettingChannel_v2 _rx;

        public DeviceConfigurationTablesTests()
        {
            _contact = _session.AddDevice(Contact);
            _rx = _contact.listOfEEPs_v2.Values.Single().rxChannel_v2;
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        [Fact]
        public void TablesHoldTheAddedDeviceInDownloadOrder()
        {
            Tables.ConfigurationTable[] tables = Tables.generateTables(_session.Dialog, _session.Settings, false);

            Assert.Equal(new[] { typeof(Tables.DeviceInfoTable), typeof(Tables.RXconfigTable), typeof(Tables.chipIDsTable), typeof(Tables.TXchannelTable),
                typeof(Tables.ConfigurationTable), typeof(Tables.periodicKNXactionTable), typeof(Tables.DeviceInfoTable) }, tables.Select(t => t.GetType()));
            byte[] first = tables[0].rows[0].dataBytes, last = tables[6].rows[0].dataBytes;
            Assert.Equal(new byte[] { 1, 1, 1, 0, 0 }, first.Take(5));                 // layout, 1 device, 1 object, content unknown, downloading
            Assert.Equal(0x01, last[4]);                                               // the last one puts the gateway in APP mode
            Assert.Equal(first.Skip(5).Take(8), last.Skip(5).Take(8));                 // one time stamp for the download
            Assert.Equal(1 << _rx.absolutIndex, first[13]);                            // RX channel in use
            Assert.Equal(new byte[] { 0xD5, 0x00, 0x01 }, tables[1].rows[_rx.absolutIndex].dataBytes.Skip(1).Take(3));
            Assert.Equal(5, tables[1].rows[_rx.absolutIndex].dataBytes[7]);           // up to 5 chip IDs
            Assert.All(tables[3].rows, row => Assert.Empty(row.dataBytes));            // no TX channel
            SettingComObj_v2 co = _rx.listOf_comObjs_v2.Values.Single();
            Assert.Equal(new byte[] { (byte)_rx.absolutIndex, 0, 0, 1, 0, 19, 1 },     // RX channel, object 0, DPT 1.019, 1 bit
                tables[4].rows[co.get_realETSindex()].dataBytes.Take(7));
            Assert.Equal(new byte[] { 3, 7, 1 }, tables[4].rows[co.get_realETSindex()].dataBytes.Skip(9).Take(3)); // EEP field "Contact"
        }

        [Fact]
        public void DiffMaskMarksOnlyWhatChangedSinceTheLastDownload()
        {
            Flush();
            _session.AddChipId(_contact, "0180A1B2");

            Tables.ConfigurationTable[] tables = Tables.generateTables(_session.Dialog, _session.Settings, true);
            Tables.ConfigurationTable[] masks = Tables.generateDiffMaskTables(tables, _session.Settings.lastFlush);

            Assert.All(new[] { masks[0], masks[6] }, info => Assert.All(info.rows[0].dataBytes, b => Assert.Equal(0xFF, b)));
            int c = _rx.absolutIndex;
            Assert.Equal(new[] { "1/" + c + "/9", "2/" + c + "/0", "2/" + c + "/1", "2/" + c + "/2", "2/" + c + "/3" },
                MarkedBytes(masks.Skip(1).Take(5)).Select(m => (m.Item1 + 1) + "/" + m.Item2 + "/" + m.Item3));
            Assert.Equal(new byte[] { 0x01, 0x80, 0xA1, 0xB2 }, tables[2].rows[c].dataBytes.Take(4));

            // made for a gateway whose content is unknown: everything is written
            Tables.ConfigurationTable[] unknown = Tables.generateDiffMaskTables(Tables.generateTables(_session.Settings, false), _session.Settings.lastFlush);
            Assert.All(unknown.SelectMany(t => t.rows).SelectMany(r => r.dataBytes), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void ADownloadThatDidNotFinishIsNotTheLastOne()
        {
            // The gateway's DeviceInfo row as the first table of a download leaves it (still downloading).
            Tables.ConfigurationTable[] download = Flush();
            string whyNot;

            Assert.False(Tables.compare_timeStamps(UploadChipIDsFSM.findDeviceInfoTable_lastFlush(_session.Settings), (Tables.DeviceInfoTable)download[0], out whyNot));
            Assert.Contains("did not finish", whyNot);
        }

        /// <summary>A complete download recorded as the FSMs record it.</summary>
        private Tables.ConfigurationTable[] Flush()
        {
            Tables.ConfigurationTable[] tables = Tables.generateTables(_session.Settings, false);
            Tables.updateSettingsAfterFlush(_session.Settings, tables, true);
            return tables;
        }

        /// <summary>(table, row, byte) of every byte a mask marks for writing.</summary>
        private static IEnumerable<Tuple<int, int, int>> MarkedBytes(IEnumerable<Tables.ConfigurationTable> masks)
        {
            return masks.SelectMany((t, i) => t.rows.SelectMany((r, j) => r.dataBytes.Select((b, k) => b == 0xFF ? Tuple.Create(i, j, k) : null)))
                .Where(m => m != null);
        }
    }
}
