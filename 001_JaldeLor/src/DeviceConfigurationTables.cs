using System;
using System.Windows.Forms;
using EIBA.DownloadImageHelper;
using JaldeLor.Dialogs;
using JaldeLor.FSMs.BusFSMs;
using JaldeLor.Model;

namespace JaldeLor
{
    /// <summary>
    /// The configuration tables of the gateway, made from the settings. Each table is a resource of
    /// the gateway (resourceIndex) made of rows of bytes; the FSMs write them with command 0x22
    /// (resource, row, offset, up to 6 bytes) and read them with 0x23 (up to 9 bytes). Rows are
    /// addressed by a byte, so no table has more than 255 rows and no row more than 255 bytes.
    /// A download writes, in this order:
    ///
    /// 0. DeviceInfoTable, resource 0, "DeviceInfo.bin": 1 row of 21 bytes.
    ///      [0] table layout version (0x01)
    ///      [1] number of devices
    ///      [2] number of KNX communication objects in use, N (rows of the comObjects table)
    ///      [3] 0x01 when the tables were made as an update of a gateway known to hold the last
    ///          download (deviceIsSyncWithLastFlush), 0x00 when its content was unknown
    ///      [4] mode: 0x00 while a download is being written, 0x01 = APP mode (the configuration
    ///          is complete and runs). The first DeviceInfo of a download has 0x00, the last 0x01.
    ///      [5..12] time stamp of the download: DateTime ticks of the local time (100 ns units
    ///          since 0001-01-01), most significant byte first; every generation gets a later one
    ///      [13..16] RX channels in use: bit (c % 8) of byte 13 + c / 8 for RX channel c
    ///      [17..20] TX channels in use, the same way
    /// 1. RXconfigTable, resource 1, "RXconfig.bin": 32 rows, row c = EnOcean-to-KNX channel with
    ///    absolutIndex c; 13 bytes for a channel in use, empty for the others.
    ///      [0] bits 7..3: RPS inverted flag of chip 0..4 (bit 7 = chip 0), from the device
    ///      [1] RORG, [2] FUNC, [3] TYPE of the EEP
    ///      [4] device index, [5] EEP index within the device
    ///      [6] options: bit 0 wait for integrity, bit 1 device mainly EnOcean-active, bit 2
    ///          gateway-known (Jalvirix) device, bit 3 retrigger TX channel
    ///      [7] maximum chip IDs of the channel (1 or 5)
    ///      [8] logic fields 0..2: bit 2i = used, bit 2i+1 = ORed (else ANDed)
    ///      [9] bits 4..0: chip ID 0..4 in use (bit 4 = chip 0)
    ///      [10..12] bit offsets of logic fields 0..2 in the EEP data
    /// 2. chipIDsTable, resource 2, "chipIDsConfig.bin": 32 rows, row c = RX channel c; 20 bytes
    ///    for a channel in use (chip j at bytes 4j..4j+3, zeros when the chip is not in use),
    ///    empty for the others.
    /// 3. TXchannelTable, resource 3, "TXconfig.bin": 32 rows, row c = KNX-to-EnOcean channel with
    ///    absolutIndex c; 13 bytes for a channel in use, empty for the others.
    ///      [0] RORG, [1] FUNC, [2] TYPE, [3] device index, [4] EEP index within the device
    ///      [5] periodic EnOcean sending of the device: reload value in 10 s tics (0 = off)
    ///      [6] periodic EnOcean sending: first countdown (random, left out of comparisons)
    ///      [7] options, as byte 6 of an RX row
    ///      [8..11] default data bytes 0..3 of the channel, [12] default status byte
    /// 4. comObjects (a plain ConfigurationTable), resource 4, "comObjects.bin": N rows, row n =
    ///    KNX communication object n (realETSindex); 53 bytes (empty for a number with no object).
    ///      [0] bit 7: 1 = KNX-to-EnOcean (TX) channel, 0 = EnOcean-to-KNX (RX); bits 4..0 channel
    ///      [1] number of the object within its channel
    ///      [2..3] DPT main number, [4..5] DPT sub number (high byte first), [6] size in bits
    ///      [7] flags: bit 0 communication, 1 read, 2 write, 3 transmit, 4 update, 5 report only
    ///          when the EnOcean value has changed
    ///      [8] transmission priority (0xFF = as the parameter says)
    ///      [9..11] EEP field: index, bit offset, size in bits
    ///      [12..13] pre-cast: byte code, parameter
    ///      [14..18] function: byte code, parameters 0..3
    ///      [19..20] post-cast: byte code, parameter
    ///      [21..24] validity field 0: index, offset, size, target value; [25..28] validity 1
    ///      [29..35] scaling field: index, offset, size, scales 0..3
    ///      [36] rows of the look-up table (0..8); [37..52] its rows: column 0, column 1
    ///    (0 where the object has no such field).
    /// 5. periodicKNXactionTable, resource 5, "periodicKNXactions.bin": rows of 16 objects, row r
    ///    holds objects 16r..16r+15 (up to N), 2 bytes each: [2k] reload value in 10 s tics
    ///    (0 = off), [2k+1] first countdown (random, left out of comparisons).
    /// 6. DeviceInfoTable again, with mode 0x01: the download is complete.
    /// </summary>
    [Serializable]
    public class DeviceConfigurationTables
    {
        #region layout

        private const byte LAYOUT_VERSION = 0x01;

        private const byte DEVICEINFO_RESOURCE = 0;
        private const byte RXCONFIG_RESOURCE = 1;
        private const byte CHIPIDS_RESOURCE = 2;
        private const byte TXCONFIG_RESOURCE = 3;
        private const byte COMOBJECTS_RESOURCE = 4;
        private const byte PERIODICKNXACTIONS_RESOURCE = 5;

        private const int DEVICEINFO_ROW_SIZE = 21;
        private const int RXCONFIG_ROW_SIZE = 13;
        private const int CHIPIDS_ROW_SIZE = Constants.CHIPIDS_PER_RX_CHANNEL * SettingChipID.BytesPerChipID;
        private const int TXCONFIG_ROW_SIZE = 13;
        private const int COMOBJECT_ROW_SIZE = 53;
        private const int PERIODIC_OBJECTS_PER_ROW = 16;

        private const int DI_BASE = 3;
        private const int DI_MODE = 4;
        private const int DI_TIMESTAMP = 5;
        private const int DI_TIMESTAMP_LAST = 12;
        private const int DI_RX_IN_USE = 13;
        private const int DI_TX_IN_USE = 17;

        private const byte MODE_DOWNLOADING = 0x00;
        private const byte MODE_APP = 0x01;

        /// <summary>
        /// Ticks of the last time stamp given, so that two generations never share one.
        /// </summary>
        private static long lastTimeStampTicks = 0;

        #endregion

        #region tables

        [Serializable]
        public class Row
        {
            public byte[] dataBytes;

            public Row(int size)
            {
                dataBytes = new byte[size];
            }
        }

        /// <summary>
        /// One resource of the gateway. The row lengths decide how much is written or read.
        /// </summary>
        [Serializable]
        public class ConfigurationTable
        {
            public byte resourceIndex;
            public string name;
            public Row[] rows;

            public ConfigurationTable(byte resourceIndex, string name, int rowCount, int rowSize)
            {
                this.resourceIndex = resourceIndex;
                this.name = name;
                this.rows = new Row[rowCount];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = new Row(rowSize);
                }
            }
        }

        /// <summary>
        /// New: the single row at full size, ready to be read from the gateway.
        /// </summary>
        [Serializable]
        public class DeviceInfoTable : ConfigurationTable
        {
            public DeviceInfoTable()
                : base(DEVICEINFO_RESOURCE, "DeviceInfo.bin", 1, DEVICEINFO_ROW_SIZE)
            {
            }
        }

        /// <summary>
        /// New: 32 rows at full size, ready to be read. rxConfigRows holds the decoded flags of each
        /// row (RPS inverted flags and chip IDs in use).
        /// </summary>
        [Serializable]
        public class RXconfigTable : ConfigurationTable
        {
            public RxConfigRow[] rxConfigRows;

            public RXconfigTable()
                : base(RXCONFIG_RESOURCE, "RXconfig.bin", Constants.MAX_RX_CHANNELS, RXCONFIG_ROW_SIZE)
            {
                rxConfigRows = new RxConfigRow[rows.Length];
                for (int i = 0; i < rxConfigRows.Length; i++)
                {
                    rxConfigRows[i] = new RxConfigRow();
                }
            }
        }

        [Serializable]
        public class RxConfigRow
        {
            public bool[] rpsInvertedFlags;
            public SettingChipID[] chipIDs;

            public RxConfigRow()
            {
                rpsInvertedFlags = new bool[SettingChannel.totalChipIDs];
                chipIDs = new SettingChipID[SettingChannel.totalChipIDs];
                for (int i = 0; i < chipIDs.Length; i++)
                {
                    chipIDs[i] = new SettingChipID();
                }
            }
        }

        /// <summary>
        /// New: 32 rows of 20 bytes, ready to be read.
        /// </summary>
        [Serializable]
        public class chipIDsTable : ConfigurationTable
        {
            public chipIDsTable()
                : base(CHIPIDS_RESOURCE, "chipIDsConfig.bin", Constants.MAX_RX_CHANNELS, CHIPIDS_ROW_SIZE)
            {
            }
        }

        [Serializable]
        public class TXchannelTable : ConfigurationTable
        {
            public TXchannelTable()
                : base(TXCONFIG_RESOURCE, "TXconfig.bin", Constants.MAX_TX_CHANNELS, TXCONFIG_ROW_SIZE)
            {
            }
        }

        /// <summary>
        /// Rows for the given number of objects (the last row may hold fewer than 16).
        /// </summary>
        [Serializable]
        public class periodicKNXactionTable : ConfigurationTable
        {
            public periodicKNXactionTable(int objects)
                : base(PERIODICKNXACTIONS_RESOURCE, "periodicKNXactions.bin", 0, 0)
            {
                rows = periodicRows(objects);
            }
        }

        #endregion

        #region generation

        public static ConfigurationTable[] generateTables(Settings_v2 settings, bool deviceIsSyncWithLastFlush)
        {
            return generateTables(null, settings, deviceIsSyncWithLastFlush);
        }

        /// <summary>
        /// Makes the tables of a download from the settings, in download order (see the class
        /// summary). dialog, when not null, is told of what cannot be put into the tables.
        /// </summary>
        public static ConfigurationTable[] generateTables(configuration dialog, Settings_v2 settings, bool deviceIsSyncWithLastFlush)
        {
            if (settings == null || settings.ListOfDevices_v2 == null)
            {
                return null;
            }

            RXconfigTable rxTable = new RXconfigTable();
            chipIDsTable chipsTable = new chipIDsTable();
            TXchannelTable txTable = new TXchannelTable();
            emptyRows(rxTable);
            emptyRows(chipsTable);
            emptyRows(txTable);

            byte[] rxInUse = new byte[4];
            byte[] txInUse = new byte[4];
            SettingComObj_v2[] comObjs = new SettingComObj_v2[Constants.CO_AMOUNT];
            int comObjRows = 0;

            foreach (SettingDevice_v2 dev in settings.ListOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    SettingChannel_v2 rx = eep.rxChannel_v2;
                    SettingChannel_v2 tx = eep.txChannel_v2;
                    if (rx != null && channelFits(dialog, rx, rxTable))
                    {
                        int c = rx.absolutIndex;
                        rxTable.rows[c].dataBytes = rxConfigBytes(dev, eep, rx);
                        chipsTable.rows[c].dataBytes = chipIDsBytes(rx);
                        rxInUse[c / 8] |= (byte)(1 << (c % 8));
                    }
                    if (tx != null && channelFits(dialog, tx, txTable))
                    {
                        int c = tx.absolutIndex;
                        txTable.rows[c].dataBytes = txConfigBytes(dev, eep, tx);
                        txInUse[c / 8] |= (byte)(1 << (c % 8));
                    }
                    foreach (SettingChannel_v2 ch in new SettingChannel_v2[] { tx, rx })
                    {
                        if (ch == null)
                        {
                            continue;
                        }
                        foreach (SettingComObj_v2 co in ch.listOf_comObjs_v2.Values)
                        {
                            if (!co.isActive())
                            {
                                continue;
                            }
                            int n = co.get_realETSindex();
                            if (n < 0 || n >= comObjs.Length || comObjs[n] != null)
                            {
                                write_stdout_line(dialog, "Communication object \"" + co.get_name() + "\" (number " + n.ToString() + ") cannot be put into the configuration tables.");
                                continue;
                            }
                            comObjs[n] = co;
                            comObjRows = Math.Max(comObjRows, n + 1);
                        }
                    }
                }
            }

            ConfigurationTable comObjectsTable = new ConfigurationTable(COMOBJECTS_RESOURCE, "comObjects.bin", comObjRows, 0);
            periodicKNXactionTable periodicTable = new periodicKNXactionTable(comObjRows);
            for (int n = 0; n < comObjRows; n++)
            {
                if (comObjs[n] == null)
                {
                    continue;
                }
                comObjectsTable.rows[n].dataBytes = comObjectBytes(comObjs[n]);
                byte[] periodicRow = periodicTable.rows[n / PERIODIC_OBJECTS_PER_ROW].dataBytes;
                periodicRow[2 * (n % PERIODIC_OBJECTS_PER_ROW)] = comObjs[n].get_periodicKNXaction_reloadVal_in10SecondTics();
                periodicRow[2 * (n % PERIODIC_OBJECTS_PER_ROW) + 1] = comObjs[n].get_periodicKNXaction_currVal_in10SecondTics();
            }

            long now = Math.Max(DateTime.Now.Ticks, lastTimeStampTicks + 1);
            lastTimeStampTicks = now;
            DeviceInfoTable firstInfo = deviceInfo(settings, comObjRows, deviceIsSyncWithLastFlush, MODE_DOWNLOADING, now, rxInUse, txInUse);
            DeviceInfoTable lastInfo = deviceInfo(settings, comObjRows, deviceIsSyncWithLastFlush, MODE_APP, now, rxInUse, txInUse);

            return new ConfigurationTable[] { firstInfo, rxTable, chipsTable, txTable, comObjectsTable, periodicTable, lastInfo };
        }

        /// <summary>
        /// One mask per table, at the same position: a mask row has the length of the table row,
        /// 0xFF at each byte to write and 0x00 at each byte the gateway already holds. A byte is
        /// written when the table of the last download with the same type and resource has no such
        /// row, a row of another length or another value there. The DeviceInfo tables are always
        /// written whole, and so is everything when the tables were made for a gateway whose
        /// content is unknown (DeviceInfo byte 3 = 0).
        /// </summary>
        public static ConfigurationTable[] generateDiffMaskTables(ConfigurationTable[] tables, ConfigurationTable[] lastFlush)
        {
            if (tables == null)
            {
                return null;
            }

            bool gatewayHoldsLastFlush = false;
            foreach (ConfigurationTable table in tables)
            {
                if (table is DeviceInfoTable)
                {
                    gatewayHoldsLastFlush = table.rows.Length > 0 && table.rows[0].dataBytes.Length > DI_BASE
                        && table.rows[0].dataBytes[DI_BASE] == 0x01;
                    break;
                }
            }

            ConfigurationTable[] masks = new ConfigurationTable[tables.Length];
            for (int i = 0; i < tables.Length; i++)
            {
                ConfigurationTable table = tables[i];
                if (table == null)
                {
                    continue;
                }
                ConfigurationTable previous = null;
                if (gatewayHoldsLastFlush && !(table is DeviceInfoTable))
                {
                    previous = findTable(lastFlush, table);
                }

                ConfigurationTable mask = new ConfigurationTable(table.resourceIndex, table.name, table.rows.Length, 0);
                for (int r = 0; r < table.rows.Length; r++)
                {
                    byte[] data = table.rows[r].dataBytes;
                    byte[] previousData = (previous != null && r < previous.rows.Length) ? previous.rows[r].dataBytes : null;
                    byte[] maskData = new byte[data.Length];
                    for (int k = 0; k < data.Length; k++)
                    {
                        bool known = previousData != null && previousData.Length == data.Length && previousData[k] == data[k];
                        maskData[k] = known ? (byte)0x00 : (byte)0xFF;
                    }
                    mask.rows[r].dataBytes = maskData;
                }
                masks[i] = mask;
            }
            return masks;
        }

        #endregion

        #region comparison and update

        /// <summary>
        /// True when both DeviceInfo tables have the same time stamp and layout and the gateway's
        /// is in APP mode, i.e. the gateway holds the download the last flush recorded. Otherwise
        /// false, with the reason in whyNot.
        /// </summary>
        public static bool compare_timeStamps(DeviceInfoTable deviceInfoTable_lastFlush, DeviceInfoTable deviceInfoTable_inDevice, out string whyNot)
        {
            whyNot = "";
            if (!hasDeviceInfoRow(deviceInfoTable_lastFlush))
            {
                whyNot = "The last download has no time stamp!";
                return false;
            }
            if (!hasDeviceInfoRow(deviceInfoTable_inDevice))
            {
                whyNot = "The time stamp of the gateway could not be read!";
                return false;
            }
            byte[] lastFlush = deviceInfoTable_lastFlush.rows[0].dataBytes;
            byte[] inDevice = deviceInfoTable_inDevice.rows[0].dataBytes;
            if (inDevice[0] == 0)
            {
                whyNot = "The gateway holds no downloaded configuration!";
                return false;
            }
            if (inDevice[0] != lastFlush[0])
            {
                whyNot = "The gateway holds configuration tables of another layout!";
                return false;
            }
            if (inDevice[DI_MODE] != MODE_APP)
            {
                whyNot = "The last download to the gateway (" + timeStampText(inDevice) + ") did not finish!";
                return false;
            }
            for (int k = DI_TIMESTAMP; k <= DI_TIMESTAMP_LAST; k++)
            {
                if (inDevice[k] != lastFlush[k])
                {
                    whyNot = "The configuration in the gateway (downloaded " + timeStampText(inDevice)
                        + ") is not the last one downloaded from this project (" + timeStampText(lastFlush) + ")!";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Records a successful download in the settings. completeFlush: every table was written,
        /// so the tables become settings.lastFlush and no channel is new any more. The chip IDs
        /// are in the gateway after any download that reaches here.
        /// </summary>
        public static void updateSettingsAfterFlush(Settings_v2 settings, ConfigurationTable[] tables, bool completeFlush)
        {
            if (settings == null)
            {
                return;
            }
            if (completeFlush)
            {
                settings.lastFlush = tables;
            }
            foreach (SettingDevice_v2 dev in settings.ListOfDevices_v2.Values)
            {
                foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                {
                    foreach (SettingChannel_v2 ch in new SettingChannel_v2[] { eep.rxChannel_v2, eep.txChannel_v2 })
                    {
                        if (ch == null)
                        {
                            continue;
                        }
                        ch.chipIDsMustBeTransferred = false;
                        if (completeFlush)
                        {
                            ch.createdAfterLastFlush = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when both hold the same tables (type, resource, rows and bytes) in the same order.
        /// The bytes that change with every generation are left out: the random first countdowns
        /// (Settings.isException1/2) and, in the DeviceInfo tables, the base flag, the mode and
        /// the time stamp.
        /// </summary>
        public static bool configurationTablesAreEqual(ConfigurationTable[] tables1, ConfigurationTable[] tables2)
        {
            if (tables1 == null || tables2 == null)
            {
                return tables1 == tables2;
            }
            if (tables1.Length != tables2.Length)
            {
                return false;
            }
            for (int i = 0; i < tables1.Length; i++)
            {
                ConfigurationTable t1 = tables1[i];
                ConfigurationTable t2 = tables2[i];
                if (t1 == null || t2 == null)
                {
                    if (t1 != t2) return false;
                    continue;
                }
                if (t1.GetType() != t2.GetType() || t1.resourceIndex != t2.resourceIndex || t1.rows.Length != t2.rows.Length)
                {
                    return false;
                }
                for (int r = 0; r < t1.rows.Length; r++)
                {
                    byte[] d1 = t1.rows[r].dataBytes;
                    byte[] d2 = t2.rows[r].dataBytes;
                    if (d1.Length != d2.Length)
                    {
                        return false;
                    }
                    for (int k = 0; k < d1.Length; k++)
                    {
                        if (d1[k] != d2[k] && !changesWithEveryGeneration(t1, k))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        #endregion

        #region download from the dialog

        /// <summary>
        /// Downloads the tables to the gateway over the dialog's bus access (DownloadParametersFSM,
        /// dialog path): only the changes when partialDownload (the FSM falls back to the whole
        /// download when the gateway does not hold the last one), else everything. The progress
        /// goes to dlg. Throws when the download fails; the settings then have no last flush.
        /// </summary>
        public static void flushConfigurationTablesToDevice(configuration dialog, Settings_v2 settings, RunningDialog dlg, bool partialDownload)
        {
            if (dialog.ba == null)
            {
                dialog.ba = new BusAccess(dialog.Handle, dialog);
            }
            dialog.write_stdout_line(partialDownload
                ? "Downloading the changes of the configuration to the gateway..."
                : "Downloading the whole configuration to the gateway...");

            DownloadParametersFSM downloadFSM = new DownloadParametersFSM(partialDownload);
            ImageHelper helper = new ImageHelper();
            bool isOk = false;
            bool hasEnded = false;
            while (!hasEnded)
            {
                int progressPercent;
                hasEnded = downloadFSM.doFSM(false, null, settings, helper, dialog, out isOk, out progressPercent);
                if (dlg != null)
                {
                    dlg.setProgressPercent(progressPercent);
                }
                Application.DoEvents();
            }

            if (!isOk)
            {
                // the RunningDialog keeps it and its caller reports it
                throw new MyExceptions.MyErrorException("The configuration could not be downloaded to the gateway!");
            }
            dialog.write_stdout_line("The configuration has been downloaded to the gateway.");
        }

        #endregion

        #region rows

        private static void emptyRows(ConfigurationTable table)
        {
            foreach (Row row in table.rows)
            {
                row.dataBytes = new byte[0];
            }
        }

        /// <summary>
        /// Rows for the periodic actions of the given number of objects, 2 bytes each.
        /// </summary>
        private static Row[] periodicRows(int objects)
        {
            int rowCount = (objects + PERIODIC_OBJECTS_PER_ROW - 1) / PERIODIC_OBJECTS_PER_ROW;
            Row[] rows = new Row[rowCount];
            for (int r = 0; r < rowCount; r++)
            {
                rows[r] = new Row(2 * Math.Min(PERIODIC_OBJECTS_PER_ROW, objects - r * PERIODIC_OBJECTS_PER_ROW));
            }
            return rows;
        }

        private static bool channelFits(configuration dialog, SettingChannel_v2 ch, ConfigurationTable table)
        {
            if (ch.absolutIndex < 0 || ch.absolutIndex >= table.rows.Length || table.rows[ch.absolutIndex].dataBytes.Length > 0)
            {
                write_stdout_line(dialog, "Channel \"" + ch.name + "\" (#" + ch.absolutIndex.ToString() + ") cannot be put into the '" + table.name + "' table.");
                return false;
            }
            return true;
        }

        private static byte options(SettingDevice_v2 dev, SettingEEP_v2 eep)
        {
            byte ret = 0;
            if (dev.waitForIntegrity) ret |= 0x01;
            if (dev.knxEnoIsMainlyActive) ret |= 0x02;
            if (dev.isJalvirix) ret |= 0x04;
            if (eep.retriggerTXchan) ret |= 0x08;
            return ret;
        }

        private static byte[] rxConfigBytes(SettingDevice_v2 dev, SettingEEP_v2 eep, SettingChannel_v2 rx)
        {
            byte[] data = new byte[RXCONFIG_ROW_SIZE];
            for (int i = 0; dev.rpsInvertedFlags != null && i < dev.rpsInvertedFlags.Length && i < SettingChannel.totalChipIDs; i++)
            {
                if (dev.rpsInvertedFlags[i]) data[0] |= (byte)(0x80 >> i);
            }
            data[1] = eep.rorg;
            data[2] = eep.func;
            data[3] = eep.type;
            data[4] = (byte)dev.index;
            data[5] = (byte)eep.index;
            data[6] = options(dev, eep);
            data[7] = rx.maxChipIDs;
            for (int i = 0; rx.logicFields_v2 != null && i < rx.logicFields_v2.Length && i < SettingChannel.totalLogicFields; i++)
            {
                SettingLogicField_v2 logicField = rx.logicFields_v2[i];
                if (logicField == null || !logicField.active)
                {
                    continue;
                }
                if (logicField.used) data[8] |= (byte)(0x01 << (2 * i));
                if (logicField.ored) data[8] |= (byte)(0x02 << (2 * i));
                data[10 + i] = logicField.offset;
            }
            for (int c = 0; c < rx.chipIDs.Length && c < SettingChannel.totalChipIDs; c++)
            {
                if (rx.chipIDs[c] != null && rx.chipIDs[c].Used) data[9] |= (byte)(0x10 >> c);
            }
            return data;
        }

        private static byte[] chipIDsBytes(SettingChannel_v2 rx)
        {
            byte[] data = new byte[CHIPIDS_ROW_SIZE];
            for (int c = 0; c < rx.chipIDs.Length && c < Constants.CHIPIDS_PER_RX_CHANNEL; c++)
            {
                SettingChipID chip = rx.chipIDs[c];
                if (chip == null || !chip.Used || chip.Bytes == null) continue;
                for (int k = 0; k < SettingChipID.BytesPerChipID && k < chip.Bytes.Length; k++)
                {
                    data[c * SettingChipID.BytesPerChipID + k] = chip.Bytes[k];
                }
            }
            return data;
        }

        private static byte[] txConfigBytes(SettingDevice_v2 dev, SettingEEP_v2 eep, SettingChannel_v2 tx)
        {
            byte[] data = new byte[TXCONFIG_ROW_SIZE];
            data[0] = eep.rorg;
            data[1] = eep.func;
            data[2] = eep.type;
            data[3] = (byte)dev.index;
            data[4] = (byte)eep.index;
            data[5] = dev.get_periodicENOsending_reloadVal_in10secondTics();
            data[6] = dev.get_periodicENOsending_currVal_in10secondTics();
            data[7] = options(dev, eep);
            if (tx.TXchannelData != null)
            {
                for (int k = 0; tx.TXchannelData.data != null && k < tx.TXchannelData.data.Length && k < 4; k++)
                {
                    data[8 + k] = tx.TXchannelData.data[k];
                }
                data[12] = tx.TXchannelData.status;
            }
            return data;
        }

        private static byte[] comObjectBytes(SettingComObj_v2 co)
        {
            byte[] data = new byte[COMOBJECT_ROW_SIZE];
            SettingChannel ch = co.get_channel();
            data[0] = (byte)((ch.directionKNXtoENO ? 0x80 : 0x00) | (ch.absolutIndex & 0x1F));
            data[1] = (byte)co.get_index();
            SettingDPT dpt = co.get_dpt();
            if (dpt != null)
            {
                data[2] = (byte)(dpt.mainIndex >> 8);
                data[3] = (byte)dpt.mainIndex;
                data[4] = (byte)(dpt.subIndex >> 8);
                data[5] = (byte)dpt.subIndex;
                data[6] = (byte)dpt.lengthInBits;
            }
            if (co.get_communicationEnabled()) data[7] |= 0x01;
            if (co.get_readEnabled()) data[7] |= 0x02;
            if (co.get_writeEnabled()) data[7] |= 0x04;
            if (co.get_transmissionEnabled()) data[7] |= 0x08;
            if (co.get_updateEnabled()) data[7] |= 0x10;
            if (co.get_reportOnlyIfEnoceanValueHasChanged()) data[7] |= 0x20;
            data[8] = (byte)(int)co.get_transmissionPriority();

            SettingConversion conversion = co.get_conversion();
            if (conversion == null)
            {
                return data;
            }
            putField(data, 9, conversion.eepField);
            if (conversion.preCast != null)
            {
                data[12] = conversion.preCast.byteCode;
                data[13] = conversion.preCast.parByte0;
            }
            if (conversion.function != null)
            {
                data[14] = conversion.function.byteCode;
                data[15] = conversion.function.parByte0;
                data[16] = conversion.function.parByte1;
                data[17] = conversion.function.parByte2;
                data[18] = conversion.function.parByte3;
            }
            if (conversion.postCast != null)
            {
                data[19] = conversion.postCast.byteCode;
                data[20] = conversion.postCast.parByte0;
            }
            if (conversion.dependentFields != null)
            {
                if (putField(data, 21, conversion.dependentFields.validity0)) data[24] = conversion.dependentFields.validity0.targetValue;
                if (putField(data, 25, conversion.dependentFields.validity1)) data[28] = conversion.dependentFields.validity1.targetValue;
                SettingScalingField scaling = conversion.dependentFields.scaling0;
                if (putField(data, 29, scaling) && scaling.scales != null)
                {
                    for (int k = 0; k < scaling.scales.Length && k < Constants.DEPFIELD_SCALE_VALUES; k++)
                    {
                        data[32 + k] = scaling.scales[k];
                    }
                }
            }
            if (conversion.relatedLUT != null)
            {
                int lutRows = Math.Min(conversion.relatedLUT.Length, Constants.MAX_ROWS_PER_LUT);
                data[36] = (byte)lutRows;
                for (int r = 0; r < lutRows; r++)
                {
                    for (int c = 0; conversion.relatedLUT[r] != null && c < conversion.relatedLUT[r].Length && c < Constants.MAX_COLUMNS_PER_LUT; c++)
                    {
                        data[37 + 2 * r + c] = conversion.relatedLUT[r][c];
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Puts index, offset and size of an EEP field at data[at..at+2]; false for no field.
        /// </summary>
        private static bool putField(byte[] data, int at, SettingEEPField field)
        {
            if (field == null)
            {
                return false;
            }
            data[at] = field.index;
            data[at + 1] = field.offset;
            data[at + 2] = field.size;
            return true;
        }

        private static DeviceInfoTable deviceInfo(Settings_v2 settings, int comObjRows, bool deviceIsSyncWithLastFlush, byte mode, long timeStampTicks, byte[] rxInUse, byte[] txInUse)
        {
            DeviceInfoTable table = new DeviceInfoTable();
            byte[] data = table.rows[0].dataBytes;
            data[0] = LAYOUT_VERSION;
            data[1] = (byte)settings.ListOfDevices_v2.Count;
            data[2] = (byte)comObjRows;
            data[DI_BASE] = (byte)(deviceIsSyncWithLastFlush ? 0x01 : 0x00);
            data[DI_MODE] = mode;
            for (int k = 0; k <= DI_TIMESTAMP_LAST - DI_TIMESTAMP; k++)
            {
                data[DI_TIMESTAMP_LAST - k] = (byte)(timeStampTicks >> (8 * k));
            }
            Array.Copy(rxInUse, 0, data, DI_RX_IN_USE, 4);
            Array.Copy(txInUse, 0, data, DI_TX_IN_USE, 4);
            return table;
        }

        private static bool hasDeviceInfoRow(DeviceInfoTable table)
        {
            return table != null && table.rows != null && table.rows.Length > 0 && table.rows[0] != null
                && table.rows[0].dataBytes != null && table.rows[0].dataBytes.Length > DI_TIMESTAMP_LAST;
        }

        private static string timeStampText(byte[] data)
        {
            long ticks = 0;
            for (int k = DI_TIMESTAMP; k <= DI_TIMESTAMP_LAST; k++)
            {
                ticks = (ticks << 8) | data[k];
            }
            if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
            {
                return "?";
            }
            return new DateTime(ticks).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static bool changesWithEveryGeneration(ConfigurationTable table, int dataByte_idx)
        {
            if (Settings.isException1(table, dataByte_idx) || Settings.isException2(table, dataByte_idx))
            {
                return true;
            }
            return table is DeviceInfoTable && dataByte_idx >= DI_BASE && dataByte_idx <= DI_TIMESTAMP_LAST;
        }

        /// <summary>
        /// The table of the same type and resource in tables, or null.
        /// </summary>
        private static ConfigurationTable findTable(ConfigurationTable[] tables, ConfigurationTable table)
        {
            if (tables == null)
            {
                return null;
            }
            foreach (ConfigurationTable candidate in tables)
            {
                if (candidate != null && candidate.GetType() == table.GetType() && candidate.resourceIndex == table.resourceIndex)
                {
                    return candidate;
                }
            }
            return null;
        }

        private static void write_stdout_line(configuration dialog, string line)
        {
            if (dialog != null)
            {
                dialog.write_stdout_line(line);
            }
        }

        #endregion
    }
}
