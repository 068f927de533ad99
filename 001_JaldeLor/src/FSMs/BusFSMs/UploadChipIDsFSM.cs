/*
 * Reads chip ID settings back from a device over the bus and stores them in the settings'
 * channels. The caller invokes doFSM repeatedly, and each call runs one step of the state machine.
 * A step may queue bus procedures on the helper, which are then run through
 * BusProcessesInterpreter in that same call. The steps are: connect, enter diagnosis mode, import
 * the device info table and check its timestamp against the last flush, import the RX config
 * table, derive a chip ID table from it, import that table, copy the results into settings, then
 * leave diagnosis mode and disconnect. Failures before diagnosis mode starts go straight to END.
 * Failures after it starts go through STOPDIAGMODE_INIT, so the device still leaves diagnosis
 * mode.
 */
using System.Linq;
using System.Windows.Forms;

using JaldeLor.BusProcesses;
using JaldeLor.Model;
using EIBA.DownloadImageHelper;

namespace JaldeLor.FSMs.BusFSMs
{
    public class UploadChipIDsFSM
    {
        /// <summary>
        /// The order of these values matters. getStepProgressPercentLimits takes the value plus one
        /// as the next step, so inserting or reordering entries shifts the progress ranges.
        /// getStepProgressPercentMin needs a matching case for every entry.
        /// </summary>
        enum FSMsteps
        {
            INI,
            STARTDIAGMODE_INIT,          // Set application in diagnostic mode
            STARTDIAGMODE_FSM,
            IMPORT_DEVICEINFO_INIT,
            IMPORT_DEVICEINFO_FSM,
            CHECK_TIMESTAMP,
            IMPORT_RXCONFIG_INIT,
            IMPORT_RXCONFIG_FSM,
            PROCESS_RXCONFIG,
            IMPORT_CHIPIDSTABLE_INIT,
            IMPORT_CHIPIDSTABLE_FSM,
            UPDATE_SETTINGS,
            STOPDIAGMODE_INIT,          // Close the application's diagnostic mode
            STOPDIAGMODE_FSM,
            END
        }

        private StartDiagnosisModeFSM startDiagModeFSM;
        private UploadConfigurationTableFSM importDeviceInfoTableFSM;
        private UploadConfigurationTableFSM importRxConfigTableFSM;
        private UploadConfigurationTableFSM importChipIDsTableFSM;
        private StopDiagnosisModeFSM stopDiagModeFSM;

        /// <summary>
        /// Persists between doFSM calls and is the only record of which step runs on the next call.
        /// </summary>
        private FSMsteps fsmStep = FSMsteps.INI;

        /// <summary>
        /// Starts as an empty template handed to the import FSM. It is then replaced by the table
        /// actually read from the device.
        /// </summary>
        private DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_bin_inDevice;

        /// <summary>
        /// The newest APP-mode device info table from settings.lastFlush. CHECK_TIMESTAMP compares
        /// it against the table read from the device.
        /// </summary>
        private DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_lastFlush
            = null;

        /// <summary>
        /// RX config template whose rows are blanked for channels not yet flushed. After import it
        /// holds the device's rows, which PROCESS_RXCONFIG decodes.
        /// </summary>
        private DeviceConfigurationTables.RXconfigTable rxConfigTable_bin_inDevice;
        /// <summary>
        /// Built in processRxConfigTableAndCreateChipIDsTable. Rows with no enabled chip IDs get
        /// empty data before it is imported.
        /// </summary>
        private DeviceConfigurationTables.chipIDsTable chipIDsTable_bin_inDevice;

        /// <summary>
        /// Becomes true only once diagnosis mode has started, and any later failure clears it. Its
        /// value is reported through isOk_out on every call.
        /// </summary>
        private bool isOk = false;
        private bool hasEnded = false;

        // *************** CONSTRUCTOR ********************
        public UploadChipIDsFSM()
        {
            init();
        }

        /// <summary>
        /// Called by the constructor and again in INI, so a reused instance restarts cleanly. INI
        /// then overwrites fsmStep right away.
        /// </summary>
        private void init()
        {
            this.isOk = false;
            this.hasEnded = false;
            this.fsmStep = FSMsteps.INI;
        }

        /// <summary>
        /// Walks settings.lastFlush from the last entry to the first and returns the first
        /// DeviceInfoTable whose row 0 has byte 4 equal to 0x01, or null if there is none. For
        /// example, with [DeviceInfo(byte4=0x01), RX table, DeviceInfo(byte4=0x00)], index 2 fails
        /// the byte test and index 1 is the wrong type, so index 0 is returned. Row 0 must have at
        /// least five bytes.
        /// </summary>
        public static DeviceConfigurationTables.DeviceInfoTable findDeviceInfoTable_lastFlush(Settings_v2 settings)
        {
            DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_out = null;
            for (int i = settings.lastFlush.Length-1; i >= 0; i--)
            {
                if (settings.lastFlush[i] is DeviceConfigurationTables.DeviceInfoTable &&
                    settings.lastFlush[i].rows[0].dataBytes[4] == 0x01 // Device in APP mode
                    )
                {
                    deviceInfoTable_out = (DeviceConfigurationTables.DeviceInfoTable)settings.lastFlush[i];
                    break;
                }
            }
            return deviceInfoTable_out;
        }

        /// <summary>
        /// Runs in a single call with no bus traffic. For each imported RX row it decodes the RPS
        /// inversion flags and chip ID enable bits into rxConfigRows. It also empties the matching
        /// chip ID row when the RX row is shorter than 10 bytes or has no chip IDs enabled, using
        /// the same empty-data marking that IMPORT_RXCONFIG_INIT uses for RX rows.
        /// </summary>
        private void processRxConfigTableAndCreateChipIDsTable()
        {
            chipIDsTable_bin_inDevice = new DeviceConfigurationTables.chipIDsTable();
            for (int ii = 0; ii < rxConfigTable_bin_inDevice.rows.Length; ii++)
            {
                if (rxConfigTable_bin_inDevice.rows[ii].dataBytes.Length < 10)
                {
                    chipIDsTable_bin_inDevice.rows[ii].dataBytes = new byte[0];
                    continue;
                }
                // Byte 0 masked with 0xF8 keeps its top five bits. Flag j tests bit 0x80>>j, so
                // j=0 is bit 7 and j=4 is bit 3. For example, byte 0 = 0xA3 gives 0xA0, so flag 0
                // is true, flag 1 is false and flag 2 is true. Any index from 5 upward tests a
                // masked-out bit and reads false.
                const byte maskInversion = 0x80;
                const byte maskFactsEnabled = 0xF8;
                byte tmpByte0 = (byte)(rxConfigTable_bin_inDevice.rows[ii].dataBytes[0] &
                                                              maskFactsEnabled);
                for (int j = 0; j < rxConfigTable_bin_inDevice.rxConfigRows[ii].rpsInvertedFlags.Length; j++)
                {
                    int factEnabled = tmpByte0 & (maskInversion >> j);
                    if (factEnabled != 0)
                    {
                        rxConfigTable_bin_inDevice.rxConfigRows[ii].rpsInvertedFlags[j] = true;
                    }
                    else
                    {
                        rxConfigTable_bin_inDevice.rxConfigRows[ii].rpsInvertedFlags[j] = false;
                    }
                }
                // Byte 9 masked with 0x1F keeps five bits, one per chip ID slot. Chip j tests bit
                // 0x10>>j, so chip 0 is bit 4 and chip 4 is bit 0. For example, byte 9 = 0x12
                // marks chips 0 and 3 as used and the rest as unused.
                const byte maskChipID   = 0x10;
                const byte maskUsedBits = 0x1F;
                byte tmpByte2 = (byte)(rxConfigTable_bin_inDevice.rows[ii].dataBytes[9] &
                                                        maskUsedBits);
                for (int j = 0; j < rxConfigTable_bin_inDevice.rxConfigRows[ii].chipIDs.Length; j++)
                {
                    int chipIDEnabled = tmpByte2 & (maskChipID >> j);
                    if (chipIDEnabled != 0)
                    {
                        rxConfigTable_bin_inDevice.rxConfigRows[ii].chipIDs[j].Used = true;
                    }
                    else
                    {
                        rxConfigTable_bin_inDevice.rxConfigRows[ii].chipIDs[j].Used = false;
                    }
                }
                // With no chip bit set, the chip ID row is emptied, just like a short RX row.
                if (tmpByte2 == 0) // no chip IDs enabled
                {
                    chipIDsTable_bin_inDevice.rows[ii].dataBytes = new byte[0];
                }
            }
        }

        // ***************** PUBLIC FUNCTION **************
        // returns true, when ended
        public bool doFSM(bool isCalledByHawkPlugIn, ImageHelper helper, configuration dialog,
                          Settings_v2 settings, out bool isOk_out, out string errMsg, out int progressPercent)
        {
            // Filled by whichever sub-FSM runs in this call. It stays 0 for steps that have no
            // sub-FSM.
            int	innerStepProgressPercent= 0;

            errMsg = "";

            // Declare needed KNX properties
            BusProcesses.BusProcesses.declareProperties(helper);
            // A Hawk plug-in caller gets an immediate failure. The call queues a connect procedure
            // and returns true without running any step or interpreting any procedures.
            if (isCalledByHawkPlugIn)
            {
                // Peaceful behaviour (something is going wrong)
                helper.AddProcedure(Procedure.CreateConnectProcedure());
                this.isOk = false;
                this.hasEnded = true;
                errMsg = "Cannot be called from a Hawk plug-in!";
                isOk_out = this.isOk;
                progressPercent = 0;
                return true;
            }
            // Exactly one case runs per call. Progress is computed afterwards from whatever
            // fsmStep the case left behind.
            switch (fsmStep)
            {
                case FSMsteps.INI:
                    // With no flush record, nothing is connected and the run goes straight to END.
                    // The default case then disconnects on the next call.
                    if (settings.lastFlush == null)
                    {
                        this.isOk = false;
                        errMsg = settings.KNXENOdeviceName + " has never been programmed before!";
                        fsmStep = FSMsteps.END;
                    }
                    else
                    {
                        init();
                        deviceInfoTable_bin_inDevice
                            = new DeviceConfigurationTables.DeviceInfoTable();

                        deviceInfoTable_lastFlush
                            = findDeviceInfoTable_lastFlush(settings);

                        if (deviceInfoTable_lastFlush == null)
                        {
                            errMsg = "Last configuration downloaded could not be obtained!";
                            this.isOk = false;
                            fsmStep = FSMsteps.END;
                        }
                        else
                        {
                            // The connect procedure is queued only once a reference device info
                            // table exists, so every failure path before this point avoids the
                            // bus.
                            helper.AddProcedure(Procedure.CreateConnectProcedure());
                            fsmStep = FSMsteps.STARTDIAGMODE_INIT;
                        }
                    }
                    break;
                case FSMsteps.STARTDIAGMODE_INIT:
                    // A new sub-FSM is created on each pass so no state carries over from an
                    // earlier run.
                    startDiagModeFSM = new StartDiagnosisModeFSM();
                    fsmStep = FSMsteps.STARTDIAGMODE_FSM;
                    break;
                case FSMsteps.STARTDIAGMODE_FSM:
                    // The sub-FSM returns true only when it has finished. Until then this step
                    // repeats on every call, and the inner percent moves progress within its
                    // range.
                    if (startDiagModeFSM.doFSM(helper, settings, out bool startDiagModeIsOK_out, out innerStepProgressPercent))
                    {
                        if (startDiagModeIsOK_out)
                        {
                            // The only place where isOk becomes true. Later steps can only clear
                            // it.
                            this.isOk = true;
                            fsmStep = FSMsteps.IMPORT_DEVICEINFO_INIT;
                        }
                        else
                        {
                            this.isOk = false;
                            fsmStep = FSMsteps.END;
                        }
                    }
                    break;
                case FSMsteps.IMPORT_DEVICEINFO_INIT:
                    importDeviceInfoTableFSM = new UploadConfigurationTableFSM(deviceInfoTable_bin_inDevice);
                    fsmStep = FSMsteps.IMPORT_DEVICEINFO_FSM;
                    break;
                case FSMsteps.IMPORT_DEVICEINFO_FSM:
                    if (importDeviceInfoTableFSM.doFSM(helper, out bool diTableIsOK_out,
                                            out DeviceConfigurationTables.ConfigurationTable importedDeviceInfoTable_temp, out innerStepProgressPercent))
                    {
                        if (!diTableIsOK_out)
                        {
                            this.isOk = false;
                            errMsg = "'" + deviceInfoTable_bin_inDevice.name + "' table could not be imported!";
                            // Diagnosis mode is already active here, so the failure route passes
                            // through STOPDIAGMODE_INIT before END.
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                        else
                        {
                            // The 'as' cast yields null if the imported table is not a
                            // DeviceInfoTable.
                            deviceInfoTable_bin_inDevice = importedDeviceInfoTable_temp as DeviceConfigurationTables.DeviceInfoTable;
                            fsmStep = FSMsteps.CHECK_TIMESTAMP;
                        }
                    }
                    break;
                case FSMsteps.CHECK_TIMESTAMP:
                    // compare_timeStamps fills errMsg itself. A false result stops the read-back
                    // but still leaves diagnosis mode.
                    if (DeviceConfigurationTables.compare_timeStamps(deviceInfoTable_lastFlush, deviceInfoTable_bin_inDevice, out errMsg))
                    {
                        fsmStep = FSMsteps.IMPORT_RXCONFIG_INIT;
                    }
                    else
                    {
                        this.isOk = false;
                        fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    }
                    break;
                case FSMsteps.IMPORT_RXCONFIG_INIT:
                    rxConfigTable_bin_inDevice = new DeviceConfigurationTables.RXconfigTable();
                    // Row ii belongs to the channel with absolute index ii, looked up with
                    // direction false. Rows for missing channels, or channels created after the
                    // last flush, are emptied before the import.
                    for (short ii = 0; ii < rxConfigTable_bin_inDevice.rows.Length; ii++)
                    {
                        var settingsChannel = settings.get_channel_v2(false, (short)ii);
                        if (settingsChannel == null || settingsChannel.createdAfterLastFlush)
                        {
                            rxConfigTable_bin_inDevice.rows[ii].dataBytes = new byte[0];
                        }
                    }
                    importRxConfigTableFSM = new UploadConfigurationTableFSM(rxConfigTable_bin_inDevice);
                    fsmStep = FSMsteps.IMPORT_RXCONFIG_FSM;
                    break;
                case FSMsteps.IMPORT_RXCONFIG_FSM:
                    if (importRxConfigTableFSM.doFSM(helper, out bool rxConfigTableIsOK_out,
                                           out DeviceConfigurationTables.ConfigurationTable importedRxConfigTable_temp, out innerStepProgressPercent))
                    {
                        if (!rxConfigTableIsOK_out)
                        {
                            this.isOk = false;
                            errMsg = "'" + rxConfigTable_bin_inDevice.name + "' table could not be imported!";
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                        else
                        {
                            // The imported table replaces the template. PROCESS_RXCONFIG decodes
                            // this replacement, not the blanked template.
                            rxConfigTable_bin_inDevice = importedRxConfigTable_temp as DeviceConfigurationTables.RXconfigTable;
                            fsmStep = FSMsteps.PROCESS_RXCONFIG;
                        }
                    }
                    break;
                case FSMsteps.PROCESS_RXCONFIG:
                    processRxConfigTableAndCreateChipIDsTable();
                    fsmStep = FSMsteps.IMPORT_CHIPIDSTABLE_INIT;
                    break;
                case FSMsteps.IMPORT_CHIPIDSTABLE_INIT:
                    // The chip ID table derived in PROCESS_RXCONFIG, with its emptied rows, serves
                    // as the import template.
                    importChipIDsTableFSM = new UploadConfigurationTableFSM(chipIDsTable_bin_inDevice);
                    fsmStep = FSMsteps.IMPORT_CHIPIDSTABLE_FSM;
                    break;
                case FSMsteps.IMPORT_CHIPIDSTABLE_FSM:
                    if (importChipIDsTableFSM.doFSM(helper, out bool chipIDsTableIsOK_out,
                                           out DeviceConfigurationTables.ConfigurationTable importedChipIDsTable_temp, out innerStepProgressPercent))
                    {
                        if (!chipIDsTableIsOK_out)
                        {
                            this.isOk = false;
                            errMsg = "'" + chipIDsTable_bin_inDevice.name + "' table could not be imported!";
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                        else
                        {
                            chipIDsTable_bin_inDevice = importedChipIDsTable_temp as DeviceConfigurationTables.chipIDsTable;
                            fsmStep = FSMsteps.UPDATE_SETTINGS;
                        }
                    }
                    break;
                case FSMsteps.UPDATE_SETTINGS:
                    // For each channel present in settings, every chip slot's Used flag comes from
                    // the decoded RX row. When a slot is used and the row has data, chip j takes
                    // bytes 4j to 4j+3; for example, chip 2 reads indexes 8 to 11. Unused slots
                    // keep their stored bytes. chipIDsMustBeTransferred is cleared for each
                    // channel that has at least one chip slot.
                    for (int ii = 0; ii < chipIDsTable_bin_inDevice.rows.Length; ii++)
                    {
                        SettingChannel_v2 settingsChannel_tmp = settings.get_channel_v2(false, (short)ii);
                        if (settingsChannel_tmp != null)
                        {
                            for (int j = 0; j < settingsChannel_tmp.chipIDs.Length; j++)
                            {
                                settingsChannel_tmp.chipIDs[j].Used                = rxConfigTable_bin_inDevice.rxConfigRows[ii].chipIDs[j].Used;
                                if (settingsChannel_tmp.chipIDs[j].Used &&
                                    chipIDsTable_bin_inDevice.rows[ii].dataBytes.Length >= (j * 4) + 3
                                    )
                                {
                                    settingsChannel_tmp.chipIDs[j].Bytes[0] = chipIDsTable_bin_inDevice.rows[ii].dataBytes[(j * 4) + 0];
                                    settingsChannel_tmp.chipIDs[j].Bytes[1] = chipIDsTable_bin_inDevice.rows[ii].dataBytes[(j * 4) + 1];
                                    settingsChannel_tmp.chipIDs[j].Bytes[2] = chipIDsTable_bin_inDevice.rows[ii].dataBytes[(j * 4) + 2];
                                    settingsChannel_tmp.chipIDs[j].Bytes[3] = chipIDsTable_bin_inDevice.rows[ii].dataBytes[(j * 4) + 3];
                                }

                                settingsChannel_tmp.chipIDsMustBeTransferred       = false;
                            }
                        }
                    }
                    // The success path also goes through STOPDIAGMODE_INIT so diagnosis mode is
                    // closed.
                    fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    break;
                case FSMsteps.STOPDIAGMODE_INIT:
                    stopDiagModeFSM = new StopDiagnosisModeFSM();
                    fsmStep = FSMsteps.STOPDIAGMODE_FSM;
                    break;
                case FSMsteps.STOPDIAGMODE_FSM:
                    // A failed stop clears isOk, but END is reached either way, and the default
                    // case disconnects on the next call.
                    if (stopDiagModeFSM.doFSM(helper, settings, out bool stopDiagModeIsOK_out, out innerStepProgressPercent))
                    {
                        if (stopDiagModeIsOK_out)
                        {
                            fsmStep = FSMsteps.END;
                        }
                        else
                        {
                            isOk = false;
                            fsmStep = FSMsteps.END;
                        }
                    }
                    break;
                // END has no case of its own and lands here. It takes one more call after reaching
                // END before doFSM returns true.
                default:
                    helper.AddProcedure(Procedure.CreateDisconnectProcedure());
                    this.hasEnded = true;
                    break;
            }

            if (isCalledByHawkPlugIn)
            {
                helper.AddProcedure(Procedure.CreateDisconnectProcedure());
            }

            // Interpret procedures for this state
            if (!isCalledByHawkPlugIn && !BusProcessesInterpreter.interpretProcedures(dialog, helper))
            {
                this.isOk = false;
                this.hasEnded = true;
            }

            // Linearly interpolate inner step progress percentage
            progressPercent = Tools.Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep),
                                                                   processInnerStepProgressPercent(innerStepProgressPercent));

            isOk_out = this.isOk;
            return this.hasEnded;
        }

        /// <summary>
        /// Once the run has ended, the inner percent is forced to 100 so that progress reaches the
        /// top of the current step's range.
        /// </summary>
        int processInnerStepProgressPercent(int innerStepProgressPercent)
        {
            if (this.hasEnded)
            {
                innerStepProgressPercent = 100;
            }
            return innerStepProgressPercent;
        }

        // ***************** PROGRESS FUNCTIONS **************
        private int getStepProgressPercentMin(FSMsteps step)
        {
            // Each step's starting percent; the next step's start is this step's upper bound. The
            // two table-import steps get the widest ranges, 12 to 50 and 52 to 92. A value with no
            // case returns 0.
            int stepProgressPercentMin = 0;
            switch (step)
            {
                case FSMsteps.INI:                    stepProgressPercentMin =  0; break;
                case FSMsteps.STARTDIAGMODE_INIT:     stepProgressPercentMin =  1; break;
                case FSMsteps.STARTDIAGMODE_FSM:      stepProgressPercentMin =  2; break;
                case FSMsteps.IMPORT_DEVICEINFO_INIT: stepProgressPercentMin =  5; break;
                case FSMsteps.IMPORT_DEVICEINFO_FSM:  stepProgressPercentMin =  6; break;
                case FSMsteps.CHECK_TIMESTAMP:        stepProgressPercentMin = 10; break;
                case FSMsteps.IMPORT_RXCONFIG_INIT:   stepProgressPercentMin = 11; break;
                case FSMsteps.IMPORT_RXCONFIG_FSM:    stepProgressPercentMin = 12; break;
                case FSMsteps.PROCESS_RXCONFIG:          stepProgressPercentMin = 50; break;
                case FSMsteps.IMPORT_CHIPIDSTABLE_INIT:  stepProgressPercentMin = 51; break;
                case FSMsteps.IMPORT_CHIPIDSTABLE_FSM:   stepProgressPercentMin = 52; break;
                case FSMsteps.UPDATE_SETTINGS:          stepProgressPercentMin = 92; break;
                case FSMsteps.STOPDIAGMODE_INIT:      stepProgressPercentMin = 93; break;
                case FSMsteps.STOPDIAGMODE_FSM:       stepProgressPercentMin = 96; break;
                case FSMsteps.END:                    stepProgressPercentMin = 99; break;
            }

            return stepProgressPercentMin;
        }

        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            int stepProgressPercentMin, stepProgressPercentMax;

            // Limits are [start of step, start of step+1], so CHECK_TIMESTAMP gives [10, 11].
            // Negative values give [0, 0] and values past END give [100, 100].
            FSMsteps nextStep = (FSMsteps)(step + 1);
            if ((int)step < 0)
            {
                stepProgressPercentMin = 0;
                stepProgressPercentMax = 0;
            }
            else if ((int)step > (int)FSMsteps.END)
            {
                stepProgressPercentMin = 100;
                stepProgressPercentMax = 100;
            }
            else
            {
                stepProgressPercentMin = getStepProgressPercentMin(step);
                stepProgressPercentMax = getStepProgressPercentMin(nextStep);
            }

            return new int[] { stepProgressPercentMin, stepProgressPercentMax };
        }
    }
}
