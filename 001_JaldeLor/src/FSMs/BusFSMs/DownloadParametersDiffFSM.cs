/*
 * Downloads a device's configuration tables as a step machine that advances by at most one step
 * per doFSM call, so the caller keeps calling until doFSM returns true. Each run starts diagnosis
 * mode, then picks between the diff path and the full path. The diff path is taken whenever a last
 * flush exists, unless the device info table read back from the device has a different timestamp.
 * Only a confirmed timestamp match marks the device as in sync. The settings are then updated,
 * diagnosis mode is stopped and a disconnect is queued. Each sub-task is an inner machine created
 * in an _INIT step and polled in the following _FSM step.
 */
#region Using Directives

using System;
using System.Windows.Forms;

using EIBA.Hawk.Utils;
using EIBA.DownloadImageHelper;

#endregion Using Directives

namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadParametersDiffFSM
    {
        #region fields

        /// <summary>
        /// Progress ranges are computed from the numeric values of these steps (INI 0 to END 13),
        /// so reordering or inserting steps changes the reported percentages.
        /// </summary>
        private enum FSMsteps { INI, STARTDIAGMODE_INIT, STARTDIAGMODE_FSM, IMPORT_DEVICEINFO_INIT, IMPORT_DEVICEINFO_FSM, CHECK_TIMESTAMP, PREPARE_DOWNCONFTABLES_AND_DIFFS, DOWNCONFTABLE_DIFFS_FSM, PREPARE_DOWNCONFTABLES, DOWNCONFTABLE_FSM, UPDATE_SETTINGS, STOPDIAGMODE_INIT, STOPDIAGMODE_FSM, END }
        
        /// <summary>
        /// Inner machines; each is repeated until its doFSM returns true.
        /// </summary>
        StartDiagnosisModeFSM startDiagModeFSM;
        UploadConfigurationTableFSM importDeviceInfoTableFSM;
        DownloadConfigurationTableDiffsFSM downConfTableDiffsFSM;
        DownloadConfigurationTableFSM downConfTableFSM;
        StopDiagnosisModeFSM stopDiagModeFSM;

        private FSMsteps fsmStep = FSMsteps.INI;

        /// <summary>
        /// Starts as an empty instance handed to the upload machine and is replaced by the table
        /// read from the device.
        /// </summary>
        private DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_bin_inDevice;
        private DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_lastFlush;

        private DeviceConfigurationTables.ConfigurationTable[] confTables;
        private DeviceConfigurationTables.ConfigurationTable[] diffMaskTables;

        /// <summary>
        /// Index of the table being sent; on the diff path it also indexes diffMaskTables at the
        /// same positions.
        /// </summary>
        private int currentConfTable;

        /// <summary>
        /// Reported through isOk_out: set true after diagnosis mode starts and after each table,
        /// false on a failure; stopping diagnosis mode leaves it unchanged.
        /// </summary>
        private bool isOk;
        private bool deviceIsSyncWithLastFlush;
        private bool hasEnded;

        #endregion fields

        public DownloadParametersDiffFSM()
        {
            init();
        }

        private void init()
        {
            this.isOk = false;
            this.hasEnded = false;
            fsmStep = FSMsteps.INI;
        }

        /// <summary>
        /// Runs one step and returns true once END has been processed; isOk_out and progressPercent
        /// reflect the step just moved to. With isCalledByHawkPlugIn, every call is also wrapped in
        /// its own connect and disconnect procedure.
        /// </summary>
        public bool doFSM(bool isCalledByHawkPlugIn, EIBA.DownloadImageHelper.ImageHelper helper, Settings_v2 settings, out bool isOk_out, out int progressPercent)
        {
            int innerStepProgressPercent = 0;

            BusProcesses.BusProcesses.declareProperties(helper);

            if (isCalledByHawkPlugIn)
            {
                helper.AddProcedure(Procedure.CreateConnectProcedure());
            }

            switch (this.fsmStep)
            {
                case (FSMsteps.INI):
                    // fsmStep is set to INI only through init, which runs from the constructor and
                    // here, so after END further calls keep taking the default branch.
                    init();
                    helper.AddProcedure(EIBA.DownloadImageHelper.Procedure.CreateConnectProcedure());
                    this.fsmStep = FSMsteps.STARTDIAGMODE_INIT;
                    break;

                case (FSMsteps.STARTDIAGMODE_INIT):
                    this.startDiagModeFSM = new StartDiagnosisModeFSM();
                    this.fsmStep = FSMsteps.STARTDIAGMODE_FSM;
                    break;

                case (FSMsteps.STARTDIAGMODE_FSM):
                    bool isOkStartInnerFsm;
                    if (this.startDiagModeFSM.doFSM(helper, settings, out isOkStartInnerFsm, out innerStepProgressPercent))
                    {
                        if (isOkStartInnerFsm)
                        {
                            this.isOk = true;

                            // Without a last flush there is nothing to diff against, so the device
                            // info read is skipped and all tables are sent in full.
                            if (settings.lastFlush == null)
                            {
                                this.deviceIsSyncWithLastFlush = false;
                                this.fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                            }
                            else
                            {
                                this.deviceInfoTable_bin_inDevice = new DeviceConfigurationTables.DeviceInfoTable();
                                this.deviceInfoTable_lastFlush = UploadChipIDsFSM.findDeviceInfoTable_lastFlush(settings);
                                // A last flush without a device info table still takes the diff
                                // path, but as not in sync, a flag that generateTables receives.
                                if (deviceInfoTable_lastFlush == null)
                                {
                                    this.deviceIsSyncWithLastFlush = false;
                                    this.fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS;
                                }
                                else
                                {
                                    this.fsmStep = FSMsteps.IMPORT_DEVICEINFO_INIT;
                                }
                            }
                        }
                        else
                        {
                            this.isOk = false;
                            this.fsmStep = FSMsteps.END;
                        }
                    }
                    break;

                case (FSMsteps.IMPORT_DEVICEINFO_INIT):
                    this.importDeviceInfoTableFSM = new UploadConfigurationTableFSM(this.deviceInfoTable_bin_inDevice);
                    this.fsmStep = FSMsteps.IMPORT_DEVICEINFO_FSM;
                    break;

                case (FSMsteps.IMPORT_DEVICEINFO_FSM):
                    bool isOkImportInnerFsm;
                    DeviceConfigurationTables.ConfigurationTable confTable_inDevice = null;
                    if (this.importDeviceInfoTableFSM.doFSM(helper, out isOkImportInnerFsm, out confTable_inDevice, out innerStepProgressPercent))
                    {
                        if (isOkImportInnerFsm)
                        {
                            // as yields null when the uploaded table is not a DeviceInfoTable.
                            this.deviceInfoTable_bin_inDevice = confTable_inDevice as DeviceConfigurationTables.DeviceInfoTable;
                            this.fsmStep = FSMsteps.CHECK_TIMESTAMP;
                        }
                        else
                        {
                            this.deviceIsSyncWithLastFlush = false;
                            this.fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS;
                        }
                    }
                    break;

                case (FSMsteps.CHECK_TIMESTAMP):
                    String whyNOTsameTimestamp;
                    if (DeviceConfigurationTables.compare_timeStamps(deviceInfoTable_lastFlush, deviceInfoTable_bin_inDevice, out whyNOTsameTimestamp))
                    {
                        this.deviceIsSyncWithLastFlush = true;
                        this.fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS;
                    }
                    else
                    {
                        this.deviceIsSyncWithLastFlush = false;
                        this.fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                    }
                    break;

                case (FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS):
                    this.confTables = DeviceConfigurationTables.generateTables(settings, deviceIsSyncWithLastFlush);
                    // The masks are built from settings.lastFlush before it is cleared below.
                    this.diffMaskTables = DeviceConfigurationTables.generateDiffMaskTables(this.confTables, settings.lastFlush);

                    if ((this.confTables == null) || (this.confTables.Length == 0) || (this.diffMaskTables == null) || (this.diffMaskTables.Length == 0))
                    {
                        this.isOk = false;
                        this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    }
                    else
                    {
                        // lastFlush is cleared before any table is sent, so if a download then
                        // fails it stays null and the next run takes the full path. The full path
                        // clears it the same way.
                        settings.lastFlush = null;
                        this.currentConfTable = 0;
                        this.downConfTableDiffsFSM = new DownloadConfigurationTableDiffsFSM(confTables[currentConfTable], diffMaskTables[currentConfTable]);
                        this.fsmStep = FSMsteps.DOWNCONFTABLE_DIFFS_FSM;
                    }
                    break;

                case (FSMsteps.DOWNCONFTABLE_DIFFS_FSM):
                    bool isOkDiffsInnerFsm;
                    if (this.downConfTableDiffsFSM.doFSM(helper, settings, out isOkDiffsInnerFsm, out innerStepProgressPercent))
                    {
                        if (isOkDiffsInnerFsm)
                        {
                            this.isOk = true;
                            // Moves to the next table with a fresh inner machine. After the last
                            // one, for example index 3 with 3 tables, the settings update follows.
                            this.currentConfTable++;
                            if (currentConfTable >= confTables.Length)
                            {
                                this.fsmStep = FSMsteps.UPDATE_SETTINGS;
                            }
                            else
                            {
                                this.downConfTableDiffsFSM = new DownloadConfigurationTableDiffsFSM(confTables[currentConfTable], diffMaskTables[currentConfTable]);                                
                                this.fsmStep = FSMsteps.DOWNCONFTABLE_DIFFS_FSM;
                            }
                        }
                        else
                        {
                            this.isOk = false;
                            this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    }
                    break;
                
                case (FSMsteps.PREPARE_DOWNCONFTABLES):
                    this.confTables = DeviceConfigurationTables.generateTables(settings, deviceIsSyncWithLastFlush);

                    if ((this.confTables == null) || (this.confTables.Length == 0))
                    {
                        this.isOk = false;
                        this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        break;
                    }
                    else
                    {
                        settings.lastFlush = null;
                        this.currentConfTable = 0;
                        this.downConfTableFSM = new DownloadConfigurationTableFSM(this.confTables[currentConfTable]);
                        this.fsmStep = FSMsteps.DOWNCONFTABLE_FSM;
                    }
                    break;

                case (FSMsteps.DOWNCONFTABLE_FSM):
                    bool isOkDownInnerFsm;
                    if (this.downConfTableFSM.doFSM(helper, settings, out isOkDownInnerFsm, out innerStepProgressPercent))
                    {
                        if (isOkDownInnerFsm)
                        {
                            this.isOk = true;
                            this.currentConfTable++;
                            if (currentConfTable >= confTables.Length)
                            {
                                this.fsmStep = FSMsteps.UPDATE_SETTINGS;
                            }
                            else
                            {
                                this.downConfTableFSM = new DownloadConfigurationTableFSM(confTables[currentConfTable]);
                                this.fsmStep = FSMsteps.DOWNCONFTABLE_FSM;
                            }
                        }
                        else
                        {
                            this.isOk = false;
                            this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    }
                    break;

                case (FSMsteps.UPDATE_SETTINGS):
                    // Reached only after every table was sent successfully; failures go straight
                    // to stopping diagnosis mode.
                    DeviceConfigurationTables.updateSettingsAfterFlush(settings, confTables, true);
                    this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    break;

                case (FSMsteps.STOPDIAGMODE_INIT):
                    this.stopDiagModeFSM = new StopDiagnosisModeFSM();
                    this.fsmStep = FSMsteps.STOPDIAGMODE_FSM;
                    break;

                case (FSMsteps.STOPDIAGMODE_FSM):
                    bool isOkStopInnerFsm;
                    // Both outcomes end the run; a failure to stop diagnosis mode does not change
                    // isOk.
                    if (this.stopDiagModeFSM.doFSM(helper, settings, out isOkStopInnerFsm, out innerStepProgressPercent))
                    {
                        if (isOkStopInnerFsm)
                        {
                            this.fsmStep = FSMsteps.END;
                        }
                        else
                        {
                            this.fsmStep = FSMsteps.END;
                        }
                    }
                    break;

                // END is handled only here, one call after the machine reaches it: the disconnect
                // is queued and hasEnded is set.
                default:  // ALL STEPS COMPLETED
                    helper.AddProcedure(EIBA.DownloadImageHelper.Procedure.CreateDisconnectProcedure());
                    hasEnded = true;
                    break;
            }

            if (isCalledByHawkPlugIn)
            {
                helper.AddProcedure(EIBA.DownloadImageHelper.Procedure.CreateDisconnectProcedure());
            }

            progressPercent = JaldeLor.Tools.Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep), processInnerStepProgressPercent(innerStepProgressPercent));
            isOk_out = this.isOk;
            return hasEnded;
        }

        /// <summary>
        /// During the download steps, narrows the inner percentage to the current table's slice,
        /// each of n tables getting 100/n by integer division. With 3 tables the slices are [0,33],
        /// [33,66] and [66,99] for indexes 0, 1 and 2. Once hasEnded is set, 100 is returned.
        /// </summary>
        private int processInnerStepProgressPercent(int innerStepProgressPercent)
        {
            if (fsmStep == FSMsteps.DOWNCONFTABLE_FSM || fsmStep == FSMsteps.DOWNCONFTABLE_DIFFS_FSM)
            {
                // Reached only with confTables holding at least one entry, because both prepare
                // steps skip the downloads on an empty array.
                int stepProgressRanges = 100 / confTables.Length;
                int currConfTableMinPercentage = currentConfTable * stepProgressRanges;
                int currConfTableMaxPercentage = currConfTableMinPercentage + stepProgressRanges;
                innerStepProgressPercent = JaldeLor.Tools.Percentage.RescaleWithinLimits(new int[2] { currConfTableMinPercentage, currConfTableMaxPercentage }, innerStepProgressPercent);
            }

            if (hasEnded)
            {
                innerStepProgressPercent = 100;
            }
            return innerStepProgressPercent;
        }

        /// <summary>
        /// Lower bound of a step's range. INI to CHECK_TIMESTAMP use their values 0 to 5, both
        /// prepare steps 6, and both download steps 7. Later steps use 87 plus their value, so
        /// UPDATE_SETTINGS is 97, STOPDIAGMODE_FSM 99 and END 100.
        /// </summary>
        private int getStepProgressPercentMin(FSMsteps step)
        {
            if (step == FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS || step == FSMsteps.PREPARE_DOWNCONFTABLES)
            {
                return 6;
            }
            else if (step == FSMsteps.DOWNCONFTABLE_DIFFS_FSM || step == FSMsteps.DOWNCONFTABLE_FSM)
            {
                return 7;
            }
            else if ((int)step < (int)FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS)
            {
                return (int)step;
            }
            else
            {
                return 87 + (int)step;
            }
        }

        /// <summary>
        /// Returns [min, max], where max is the minimum of the step that normally follows, so the
        /// table downloads take up most of the scale.
        /// </summary>
        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            //GET CURRENT PROGRESS RANGE
            FSMsteps nextStep = (FSMsteps)((int)step + 1);

            // The diff-path steps skip two values so their ranges match the full path.
            // PREPARE_DOWNCONFTABLES_AND_DIFFS (6) looks at DOWNCONFTABLE_FSM (9) and gets [6,7].
            // DOWNCONFTABLE_DIFFS_FSM (7) looks at UPDATE_SETTINGS (10) and gets [7,97]; without
            // the skip it would look at PREPARE_DOWNCONFTABLES and get [7,6].
            if (step == FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS)
            {
                nextStep = (FSMsteps)((int)nextStep + 2);
            }
            if (step == FSMsteps.DOWNCONFTABLE_DIFFS_FSM)
            {
                nextStep = (FSMsteps)((int)nextStep + 2);
            }

            int min;
            int max;

            if ((int)step < (int)FSMsteps.INI)
            {
                min = 0;
                max = 0;
            }
            else if ((int)step > (int)FSMsteps.END)
            {
                min = 100;
                max = 100;
            }
            else
            {
                min = getStepProgressPercentMin(step);
                max = getStepProgressPercentMin(nextStep);
            }

            return new int[2] { min, max };
        }
    }
}
