/*
 * Runs a configuration-table download to a device as a step machine that the caller polls: each
 * doFSM call runs one step and returns true only after the END step has been handled. It enters
 * diagnosis mode first. When the settings hold a last flush with a findable device info table, it
 * reads that table back from the device and compares timestamps. That comparison chooses between
 * writing differences guided by diff mask tables and writing whole tables. Each table is written
 * by a new child machine that is polled until it finishes, then the settings are updated and
 * diagnosis mode is left. Progress is derived from the numeric order of the steps.
 */
using EIBA.DownloadImageHelper;
using JaldeLor;
using JaldeLor.Tools;
using JaldeLor.FSMs.FW_FSMs;
using JaldeLor.DeviceConfigurationTables;

namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadParametersDiffFSM
    {
        /// <summary>
        /// The numeric order of these values drives getStepProgressPercentMin and
        /// getStepProgressPercentLimits, so inserting or reordering members shifts every reported
        /// percentage.
        /// </summary>
        private enum FSMsteps { INI, STARTDIAGMODE_INIT, STARTDIAGMODE_FSM, IMPORT_DEVICEINFO_INIT, IMPORT_DEVICEINFO_FSM, CHECK_TIMESTAMP,
            PREPARE_DOWNCONFTABLES_AND_DIFFS, DOWNCONFTABLE_DIFFS_FSM, PREPARE_DOWNCONFTABLES, DOWNCONFTABLE_FSM, UPDATE_SETTINGS,
            STOPDIAGMODE_INIT, STOPDIAGMODE_FSM, END }
        private FSMsteps fsmStep = FSMsteps.INI;
        /// <summary>
        /// Index of the table being written, into confTables and, on the diff path, diffMaskTables;
        /// it also selects the progress slice.
        /// </summary>
        private int currentConfTable = 0;
        /// <summary>
        /// Reported through isOk_out; holds the outcome of the table writing, and the
        /// stop-diagnosis result never changes it.
        /// </summary>
        private bool isOk = false;
        /// <summary>
        /// True only after CHECK_TIMESTAMP finds matching timestamps; every path sets it before
        /// generateTables reads it.
        /// </summary>
        private bool deviceIsSyncWithLastFlush = false;

        private StartDiagnosisModeFSM startDiagModeFSM;
        private UploadConfigurationTableFSM importDeviceInfoTableFSM;
        private DownloadConfigurationTableDiffsFSM downConfTableDiffsFSM;
        private DownloadConfigurationTableFSM downConfTableFSM;
        private StopDiagnosisModeFSM stopDiagModeFSM;

        private DeviceInfoTable deviceInfoTable_bin_inDevice;
        private DeviceInfoTable deviceInfoTable_lastFlush;
        private ConfigurationTable[] confTables;
        private ConfigurationTable[] diffMaskTables;
        private bool hasEnded;

        public DownloadParametersDiffFSM()
        {
            init();
        }

        /// <summary>
        /// Runs at construction and in the INI step; currentConfTable, the sync flag and the table
        /// arrays are left alone because each path sets them before use.
        /// </summary>
        private void init()
        {
            isOk = false;
            hasEnded = false;
            fsmStep = FSMsteps.INI;
        }

        /// <summary>
        /// Call repeatedly with the same helper and settings. Most cases only pick the next step,
        /// so a child machine is created in one call and first polled in the next. isOk_out and
        /// progressPercent are refreshed on every call.
        /// </summary>
        public bool doFSM(bool isCalledByHawkPlugIn, ImageHelper helper, Settings_v2 settings, out bool isOk_out, out int progressPercent)
        {
            int innerStepProgressPercent = 0;//For use in "progressPercent" calculations

            BusProcesses.BusProcesses.declareProperties(helper);
            if (isCalledByHawkPlugIn) //avoid trying to instantiate "Procedure" in non EIB plug-in (e.g., ETEC)
                helper.AddProcedure(Procedure.CreateConnectProcedure());

            switch (fsmStep)
            {
                case FSMsteps.INI:
                    init();
                    // This connect procedure is added on the first call whatever
                    // isCalledByHawkPlugIn is.
                    helper.AddProcedure(Procedure.CreateConnectProcedure());
                    fsmStep = FSMsteps.STARTDIAGMODE_INIT;
                    break;

                case FSMsteps.STARTDIAGMODE_INIT:
                    startDiagModeFSM = new StartDiagnosisModeFSM();
                    fsmStep = FSMsteps.STARTDIAGMODE_FSM;
                    break;

                case FSMsteps.STARTDIAGMODE_FSM:
                    bool startDiagMode_ok;
                    // The child returns true only once it has finished; until then this step
                    // repeats on later calls and only the progress changes.
                    if (startDiagModeFSM.doFSM(helper, settings, out startDiagMode_ok, out innerStepProgressPercent))
                    {
                        isOk = startDiagMode_ok;
                        if (startDiagMode_ok == true)
                        {
                            // With no previous flush there is nothing to compare against, so every
                            // table is written whole.
                            if (settings.lastFlush == null)
                            {
                                deviceIsSyncWithLastFlush = false;
                                fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                            }
                            else
                            {
                                deviceInfoTable_bin_inDevice = new DeviceInfoTable();
                                deviceInfoTable_lastFlush = UploadChipIDsFSM.findDeviceInfoTable_lastFlush(settings);
                                // A last flush exists but has no device info table: the diff path
                                // is still taken, with the sync flag false.
                                if (deviceInfoTable_lastFlush == null)
                                {
                                    deviceIsSyncWithLastFlush = false;
                                    fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS;
                                }
                                else
                                {
                                    fsmStep = FSMsteps.IMPORT_DEVICEINFO_INIT;
                                }
                            }
                        }
                        else
                        {
                            // Failing to enter diagnosis mode goes straight to END, so the
                            // stop-diagnosis steps are skipped on this path.
                            isOk = false;
                            fsmStep = FSMsteps.END;
                        }
                    }
                    break;

                case FSMsteps.IMPORT_DEVICEINFO_INIT:
                    importDeviceInfoTableFSM = new UploadConfigurationTableFSM(deviceInfoTable_bin_inDevice);
                    fsmStep = FSMsteps.IMPORT_DEVICEINFO_FSM;
                    break;

                case FSMsteps.IMPORT_DEVICEINFO_FSM:
                    bool importDeviceInfoTable_ok; ConfigurationTable confTable = null;
                    if (importDeviceInfoTableFSM.doFSM(helper, out importDeviceInfoTable_ok, out confTable, out innerStepProgressPercent))
                    {
                        if (importDeviceInfoTable_ok == true)
                        {
                            // The 'as' cast gives null if the child hands back a table that is not
                            // a DeviceInfoTable.
                            deviceInfoTable_bin_inDevice = confTable as DeviceInfoTable;
                            fsmStep = FSMsteps.CHECK_TIMESTAMP;
                        }
                        else
                        {
                            // An unreadable device info table still leads to the diff path, just
                            // without sync.
                            deviceIsSyncWithLastFlush = false;
                            fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS;
                        }
                    }
                    break;

                case FSMsteps.CHECK_TIMESTAMP:
                    string errorMsg;
                    // Matching timestamps mean the device still holds the last flush, so
                    // differences against it are written; a mismatch falls back to whole tables.
                    if (DeviceConfigurationTables.compare_timeStamps(deviceInfoTable_lastFlush, deviceInfoTable_bin_inDevice, out errorMsg))
                    {
                        deviceIsSyncWithLastFlush = true;
                        fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS;
                    }
                    else
                    {
                        deviceIsSyncWithLastFlush = false;
                        fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                    }
                    break;

                case FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS:
                    confTables = DeviceConfigurationTables.generateTables(settings, deviceIsSyncWithLastFlush);
                    // The masks are indexed in step with confTables during the loop below.
                    diffMaskTables = DeviceConfigurationTables.generateDiffMaskTables(confTables, settings.lastFlush);
                    // Missing or empty tables end the run with isOk false, and diagnosis mode is
                    // not stopped on this path.
                    if (confTables == null || confTables.Length == 0 || diffMaskTables == null || diffMaskTables.Length == 0)
                    {
                        isOk = false;
                        fsmStep = FSMsteps.END;
                    }
                    else
                    {
                        // If the run stops before UPDATE_SETTINGS, lastFlush stays null, so a
                        // later run takes the whole-table path at STARTDIAGMODE_FSM.
                        settings.lastFlush = null;
                        currentConfTable = 0;
                        downConfTableDiffsFSM = new DownloadConfigurationTableDiffsFSM(confTables[currentConfTable], diffMaskTables[currentConfTable]);
                        fsmStep = FSMsteps.DOWNCONFTABLE_DIFFS_FSM;
                    }
                    break;

                case FSMsteps.DOWNCONFTABLE_DIFFS_FSM:
                    bool downConfTable_ok;
                    // Each finished table advances currentConfTable and gets a new child; once the
                    // index reaches Length the run moves to UPDATE_SETTINGS. A failed table stops
                    // the loop but still passes through the stop-diagnosis steps.
                    if (downConfTableDiffsFSM.doFSM(helper, settings, out downConfTable_ok, out innerStepProgressPercent))
                    {
                        if (downConfTable_ok == true)
                        {
                            isOk = true;
                            currentConfTable++;
                            if (currentConfTable >= confTables.Length)
                            {
                                fsmStep = FSMsteps.UPDATE_SETTINGS;
                            }
                            else
                            {
                                downConfTableDiffsFSM = new DownloadConfigurationTableDiffsFSM(confTables[currentConfTable], diffMaskTables[currentConfTable]);
                                fsmStep = FSMsteps.DOWNCONFTABLE_DIFFS_FSM;
                            }
                        }
                        else
                        {
                            isOk = false;
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    }
                    break;

                case FSMsteps.PREPARE_DOWNCONFTABLES:
                    confTables = DeviceConfigurationTables.generateTables(settings, deviceIsSyncWithLastFlush);
                    if (confTables == null || confTables.Length == 0)
                    {
                        isOk = false;
                        fsmStep = FSMsteps.END;
                    }
                    else
                    {
                        settings.lastFlush = null;
                        currentConfTable = 0;
                        downConfTableFSM = new DownloadConfigurationTableFSM(confTables[currentConfTable]);
                        fsmStep = FSMsteps.DOWNCONFTABLE_FSM;
                    }
                    break;

                case FSMsteps.DOWNCONFTABLE_FSM:
                    // This is the same loop as the diff path, but it writes whole tables with no
                    // mask.
                    if (downConfTableFSM.doFSM(helper, settings, out downConfTable_ok, out innerStepProgressPercent))
                    {
                        if (downConfTable_ok == true)
                        {
                            isOk = true;
                            currentConfTable++;
                            if (currentConfTable >= confTables.Length)
                            {
                                fsmStep = FSMsteps.UPDATE_SETTINGS;
                            }
                            else
                            {
                                downConfTableFSM = new DownloadConfigurationTableFSM(confTables[currentConfTable]);
                                fsmStep = FSMsteps.DOWNCONFTABLE_FSM;
                            }
                        }
                        else
                        {
                            isOk = false;
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    }
                    break;

                case FSMsteps.UPDATE_SETTINGS:
                    // Reached only after every table was written successfully.
                    DeviceConfigurationTables.updateSettingsAfterFlush(settings, confTables, true);
                    fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    break;

                case FSMsteps.STOPDIAGMODE_INIT:
                    stopDiagModeFSM = new StopDiagnosisModeFSM();
                    fsmStep = FSMsteps.STOPDIAGMODE_FSM;
                    break;

                case FSMsteps.STOPDIAGMODE_FSM:
                    bool stopDiagMode_ok;
                    // Both outcomes lead to END.
                    if (stopDiagModeFSM.doFSM(helper, settings, out stopDiagMode_ok, out innerStepProgressPercent))
                    {
                        if (stopDiagMode_ok == true)
                        {
                            fsmStep = FSMsteps.END;
                        }
                        else
                        {
                            fsmStep = FSMsteps.END;
                        }
                    }
                    break;

                // END has no case of its own, so it and any value beyond it land here. This adds
                // the disconnect procedure and sets hasEnded, and later calls repeat it.
                default:
                    helper.AddProcedure(Procedure.CreateDisconnectProcedure());
                    hasEnded = true;
                    break;
            }

            if (isCalledByHawkPlugIn) //avoid trying to instantiate "Procedure" in non EIB plug-in (e.g., ETEC)
                helper.AddProcedure(Procedure.CreateDisconnectProcedure());

            // fsmStep here is the step chosen by the switch. The child's percent, first narrowed
            // to the current table's slice, is placed within that step's limits.
            progressPercent = Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep), processInnerStepProgressPercent(innerStepProgressPercent));

            isOk_out = isOk;
            return hasEnded;
        }

        /// <summary>
        /// During the table-writing steps the child's percent is mapped into the slice owned by the
        /// current table. confTables is non-empty here because both prepare steps reject an empty
        /// array. Example: 4 tables give an interval of 25, so index 2 owns {50, 75}. With 3
        /// tables, integer division gives 33 and the last slice ends at 99.
        /// </summary>
        private int processInnerStepProgressPercent(int innerStepProgressPercent)
        {
            if (fsmStep == FSMsteps.DOWNCONFTABLE_FSM || fsmStep == FSMsteps.DOWNCONFTABLE_DIFFS_FSM)
            {
                int stepPercentInterval = 100 / confTables.Length;
                int rangeMin = currentConfTable * stepPercentInterval;
                int rangeMax = rangeMin + stepPercentInterval;
                int[] stepProgressPercentLimits = { rangeMin, rangeMax };
                innerStepProgressPercent = Percentage.RescaleWithinLimits(stepProgressPercentLimits, innerStepProgressPercent);
            }
            // Once ended, the result is fixed at 100 whatever the child reported.
            if(hasEnded == true)
                innerStepProgressPercent = 100;
            return innerStepProgressPercent;
        }

        /// <summary>
        /// Gives the overall percent at which a step starts. Steps before the prepare steps use
        /// their enum value (0–5). Both prepare steps share 6 and both download steps share 7.
        /// Later steps use value + 100 − END: UPDATE_SETTINGS 97, STOPDIAGMODE_INIT 98,
        /// STOPDIAGMODE_FSM 99 and END 100. Table writing therefore spans 7 to 97.
        /// </summary>
        private int getStepProgressPercentMin(FSMsteps step)
        {
            //SKIPED STEPS
            if (step == FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS || step == FSMsteps.PREPARE_DOWNCONFTABLES)
                return (int)FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS;
            if (step == FSMsteps.DOWNCONFTABLE_DIFFS_FSM || step == FSMsteps.DOWNCONFTABLE_FSM)
                return (int)FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS + 1;
            //OTHER STEPS
            if (step < FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS)
                return (int)step;
            else
                return (int)step + 100 - (int)FSMsteps.END;
        }

        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            // The upper limit is the start of the next step on the same branch, and the +2 jumps
            // over the neighbouring branch. PREPARE_DOWNCONFTABLES_AND_DIFFS (6) ends at
            // DOWNCONFTABLE_FSM's start (7), and DOWNCONFTABLE_DIFFS_FSM (7) ends at
            // UPDATE_SETTINGS (97). These match the whole-table branch's limits.
            FSMsteps nextStep = step + 1; // get the next after the current step
            if (step == FSMsteps.PREPARE_DOWNCONFTABLES_AND_DIFFS)
                nextStep = (FSMsteps)((int)nextStep + 2);
            if (step == FSMsteps.DOWNCONFTABLE_DIFFS_FSM)
                nextStep = (FSMsteps)((int)nextStep + 2);

            int stepProgressPercent_min = 0, stepProgressPercent_max = 0;
            if(step < 0)
            {
                stepProgressPercent_min = 0;
                stepProgressPercent_max = 0;
            }
            else if(step > FSMsteps.END)
            {
                stepProgressPercent_min = 100;
                stepProgressPercent_max = 100;
            }
            else
            {
                // END takes this branch: its next value (14) maps to 14 + 100 − 13 = 101, giving
                // limits {100, 101}.
                stepProgressPercent_min = getStepProgressPercentMin(step);
                stepProgressPercent_max = getStepProgressPercentMin(nextStep);
            }
            int[] stepProgressPercentLimits = { stepProgressPercent_min, stepProgressPercent_max };
            return stepProgressPercentLimits;
        }
    }
}
