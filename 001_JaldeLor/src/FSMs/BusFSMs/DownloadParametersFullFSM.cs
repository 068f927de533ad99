/*
 * Runs a full parameter download to a device as a step machine that the caller polls: each doFSM
 * call runs one step, queues procedures on the ImageHelper, and returns true once the run has
 * ended. A run connects and starts diagnosis mode. If settings hold a last flush with a matching
 * device info table, it reads the device's info table back and compares timestamps, and that
 * result decides how the configuration tables are generated. Each table is then downloaded by its
 * own sub-machine, settings are updated, diagnosis mode is stopped, and the device is
 * disconnected. Progress is mapped to 0–100 from the current step and the sub-machine's own
 * percentage.
 */
using System;
using System.Windows.Forms;
using EIBA.DownloadImageHelper;
using EIBA.Hawk.Utils;
using DeviceConfigurationTables = JaldeLor.DeviceConfigurationTables;
using Percentage = JaldeLor.Tools.Percentage;

namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadParametersFullFSM
    {
        #region State machines

        /// <summary>
        /// Sub-machines are created fresh in their _INIT step and polled in the matching _FSM step
        /// until their doFSM returns true.
        /// </summary>
        private StartDiagnosisModeFSM startDiagModeFSM;
        private UploadConfigurationTableFSM importDeviceInfoTableFSM;
        private DownloadConfigurationTableFSM downConfTableFSM;
        private StopDiagnosisModeFSM stopDiagModeFSM;

        #endregion

        #region Internal variables

        /// <summary>
        /// Advances by at most one step per doFSM call, and stays put while a sub-machine's doFSM
        /// returns false.
        /// </summary>
        private FSMsteps fsmStep;
        /// <summary>
        /// Starts as an empty instance that the upload sub-machine reads into, then holds the table
        /// read back from the device.
        /// </summary>
        private DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_bin_inDevice;
        /// <summary>
        /// Device info table from the last flush recorded in settings; its timestamps are compared
        /// with the device's.
        /// </summary>
        private DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_lastFlush;
        private DeviceConfigurationTables.ConfigurationTable[] confTables;
        /// <summary>
        /// Index into confTables of the table whose download sub-machine is running.
        /// </summary>
        private int currentConfTable;
        /// <summary>
        /// Overall result reported through isOk_out; set by starting diagnosis mode and by each
        /// table download, never by stopping diagnosis mode.
        /// </summary>
        private bool isOk;
        /// <summary>
        /// Passed to generateTables. init does not reset it, but every path into
        /// PREPARE_DOWNCONFTABLES assigns it first.
        /// </summary>
        private bool deviceIsSyncWithLastFlush;
        private bool hasEnded;

        #endregion

        /// <summary>
        /// The numeric order matters: getStepProgressPercentMin gives the first eight steps (INI to
        /// DOWNCONFTABLE_FSM) their index as a percentage and the rest 89 plus their index.
        /// </summary>
        private enum FSMsteps
        {
            INI = 0,
            STARTDIAGMODE_INIT,
            STARTDIAGMODE_FSM,
            IMPORT_DEVICEINFO_INIT,
            IMPORT_DEVICEINFO_FSM,
            CHECK_TIMESTAMP,
            PREPARE_DOWNCONFTABLES,
            DOWNCONFTABLE_FSM,
            UPDATE_SETTINGS,
            STOPDIAGMODE_INIT,
            STOPDIAGMODE_FSM,
            END,
        }

        public DownloadParametersFullFSM()
        {
            init();
        }

        /// <summary>
        /// Called by the constructor and again by the INI step, so a run always starts with isOk
        /// and hasEnded false.
        /// </summary>
        private void init()
        {
            isOk = false;
            hasEnded = false;

            fsmStep = FSMsteps.INI;
        }

        /// <summary>
        /// The caller keeps calling this until it returns true. When isCalledByHawkPlugIn is set,
        /// each call's procedures are bracketed by a connect and a disconnect.
        /// </summary>
        public bool doFSM(
            bool isCalledByHawkPlugIn,
            ImageHelper helper,
            Settings_v2 settings,
            out bool isOk_out,
            out int progressPercent
            )
        {
            int finalStepProgressPercent = 0;

            // Runs on every call, before any procedure is queued.
            BusProcesses.BusProcesses.declareProperties(helper);

            if (isCalledByHawkPlugIn)
            {
                helper.AddProcedure(Procedure.CreateConnectProcedure());
            }

            switch (fsmStep)
            {
                case FSMsteps.INI:
                    init();
                    // This connect is queued once per run, in addition to any per-call connect for
                    // the plug-in.
                    helper.AddProcedure(Procedure.CreateConnectProcedure());
                    fsmStep = FSMsteps.STARTDIAGMODE_INIT;
                    break;

                case FSMsteps.STARTDIAGMODE_INIT:
                    startDiagModeFSM = new StartDiagnosisModeFSM();
                    fsmStep = FSMsteps.STARTDIAGMODE_FSM;
                    break;

                case FSMsteps.STARTDIAGMODE_FSM:
                    bool isOk_startDiagModeFSM;
                    // A false return means the sub-machine has not finished; the step is left
                    // unchanged so the next call polls it again.
                    if (startDiagModeFSM.doFSM(
                        helper,
                        settings,
                        out isOk_startDiagModeFSM,
                        out finalStepProgressPercent))
                    {
                        if (isOk_startDiagModeFSM)
                        {
                            isOk = true;
                            // With no last flush, or no device info table found in it, the
                            // read-back and comparison are skipped and the device counts as not
                            // synced.
                            if (settings.lastFlush == null)
                            {
                                deviceIsSyncWithLastFlush = false;
                                fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                            }
                            else
                            {
                                deviceInfoTable_bin_inDevice = new DeviceConfigurationTables.DeviceInfoTable();
                                deviceInfoTable_lastFlush = UploadChipIDsFSM.findDeviceInfoTable_lastFlush(settings);
                                if (deviceInfoTable_lastFlush == null)
                                {
                                    deviceIsSyncWithLastFlush = false;
                                    fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                                }
                                else
                                {
                                    fsmStep = FSMsteps.IMPORT_DEVICEINFO_INIT;
                                }
                            }
                        }
                        else
                        {
                            isOk = false;
                            fsmStep = FSMsteps.END;
                        }
                    }
                    break;

                case FSMsteps.IMPORT_DEVICEINFO_INIT:
                    importDeviceInfoTableFSM = new UploadConfigurationTableFSM(
                        deviceInfoTable_bin_inDevice);
                    fsmStep = FSMsteps.IMPORT_DEVICEINFO_FSM;
                    break;

                case FSMsteps.IMPORT_DEVICEINFO_FSM:
                    bool isOk_importDeviceInfoTableFSM;
                    DeviceConfigurationTables.ConfigurationTable confTable_inDevice = null;
                    if (importDeviceInfoTableFSM.doFSM(
                        helper,
                        out isOk_importDeviceInfoTableFSM,
                        out confTable_inDevice,
                        out finalStepProgressPercent))
                    {
                        if (isOk_importDeviceInfoTableFSM)
                        {
                            // The as cast gives null if the uploaded table is not a
                            // DeviceInfoTable.
                            deviceInfoTable_bin_inDevice = confTable_inDevice
                                as DeviceConfigurationTables.DeviceInfoTable;
                            fsmStep = FSMsteps.CHECK_TIMESTAMP;
                        }
                        else
                        {
                            // A failed read-back does not end the run; the device is treated as
                            // not synced and the download goes on.
                            deviceIsSyncWithLastFlush = false;
                            fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                        }
                    }
                    break;

                case FSMsteps.CHECK_TIMESTAMP:
                    string comparison_text;
                    // Equal timestamps mark the device as in sync with the last flush; either way
                    // the run continues to table generation.
                    if (DeviceConfigurationTables.compare_timeStamps(
                        deviceInfoTable_lastFlush, 
                        deviceInfoTable_bin_inDevice,
                        out comparison_text))
                    {
                        deviceIsSyncWithLastFlush = true;
                    }
                    else
                    {
                        deviceIsSyncWithLastFlush = false;
                    }
                    fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                    break;

                case FSMsteps.PREPARE_DOWNCONFTABLES:
                    confTables = DeviceConfigurationTables.generateTables(
                        settings,
                        deviceIsSyncWithLastFlush);

                    // A null or empty table set ends the run as failed, after diagnosis mode is stopped.
                    if (confTables == null
                        || confTables.Length.Equals(0))
                    {
                        isOk = false;
                        fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    }
                    else
                    {
                        // As the parameters are flushed, we can mark last flush
                        // equal to null, as no difference can be computed
                        settings.lastFlush = null;

                        currentConfTable = 0;
                        downConfTableFSM = new DownloadConfigurationTableFSM(
                            confTables[currentConfTable]);
                        fsmStep = FSMsteps.DOWNCONFTABLE_FSM;
                    }
                    break;

                case FSMsteps.DOWNCONFTABLE_FSM:
                    bool isOk_DowConfTable;

                    if (downConfTableFSM.doFSM(helper, settings, out isOk_DowConfTable, out finalStepProgressPercent))
                    {
                        if (isOk_DowConfTable)
                        {
                            isOk = true;
                            // Moving to the next table keeps the step at DOWNCONFTABLE_FSM with a
                            // new sub-machine; once the index reaches the table count, settings
                            // are updated.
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
                            // After a failed table the remaining tables are skipped, but diagnosis
                            // mode is still stopped.
                            isOk = false;
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    }
                    break;

                case FSMsteps.UPDATE_SETTINGS:
                    // Reached only after every table downloaded successfully.
                    DeviceConfigurationTables.updateSettingsAfterFlush(
                        settings,
                        confTables,
                        true);
                    fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    break;

                case FSMsteps.STOPDIAGMODE_INIT:
                    stopDiagModeFSM = new StopDiagnosisModeFSM();
                    fsmStep = FSMsteps.STOPDIAGMODE_FSM;
                    break;

                case FSMsteps.STOPDIAGMODE_FSM:
                    bool isOk_stopDiagModeFSM;
                    if (stopDiagModeFSM.doFSM(helper, settings, out isOk_stopDiagModeFSM, out finalStepProgressPercent))
                    {
                        // The stop result does not change isOk; both outcomes go to END.
                        if (isOk_stopDiagModeFSM)
                        {
                            fsmStep = FSMsteps.END;
                        }
                        else
                        {
                            fsmStep = FSMsteps.END;
                        }
                    }
                    break;

                // Handles END: queues a disconnect and sets hasEnded. The step stays at END, so
                // later calls repeat this and keep returning true.
                default:
                    helper.AddProcedure(Procedure.CreateDisconnectProcedure());
                    hasEnded = true;
                    break;
            }

            if (isCalledByHawkPlugIn)
            {
                helper.AddProcedure(Procedure.CreateDisconnectProcedure());
            }

            // The limits come from the step this call moved to, not from the step it ran.
            progressPercent = Percentage.RescaleWithinLimits(
                getStepProgressPercentLimits(fsmStep),
                processInnerStepProgressPercent(finalStepProgressPercent));

            isOk_out = isOk;
            return hasEnded;
        }

        /// <summary>
        /// During table downloads, the sub-machine's percentage is first narrowed to the current
        /// table's share. For example, with 3 tables the share is 100 / 3 = 33, so table index 1
        /// maps into 33..66, and integer division leaves the last table at 66..99.
        /// </summary>
        private int processInnerStepProgressPercent(int innerStepProgressPercent)
        {
            if (fsmStep == FSMsteps.DOWNCONFTABLE_FSM)
            {
                int innerWindow = 100 / confTables.Length;
                int operationStartPercent = currentConfTable * innerWindow;
                int operationEndPercent = operationStartPercent + innerWindow;
                innerStepProgressPercent = Percentage.RescaleWithinLimits(
                    new[] { operationStartPercent, operationEndPercent },
                    innerStepProgressPercent);
            }

            // Once ended, the inner percentage is forced to 100.
            if (hasEnded)
            {
                innerStepProgressPercent = 100;
            }

            return innerStepProgressPercent;
        }

        /// <summary>
        /// Examples: DOWNCONFTABLE_FSM (7) gives 7, UPDATE_SETTINGS (8) gives 90 - 1 + 8 = 97, and
        /// END (11) gives 100.
        /// </summary>
        private int getStepProgressPercentMin(FSMsteps step)
        {
            const int totalSize_before = 8;
            const int totalSize_inner = 90;

            if (step <= (FSMsteps)totalSize_before - 1)
            {
                return (int)step;
            }
            else
            {
                return totalSize_inner - 1 + (int)step;
            }
        }

        /// <summary>
        /// Returns {minimum of this step, minimum of the next step}. For example, DOWNCONFTABLE_FSM
        /// gives {7, 97}, so the table downloads span 90 points, and END gives {100, 101}. The
        /// first two branches cover values outside the declared steps.
        /// </summary>
        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            FSMsteps nextStep = (FSMsteps)((int)step + 1);

            int[] percentageLimits;
            int min, max;

            if (step < FSMsteps.INI)
            {
                min = 0;
                max = 0;
            }
            else if (step > FSMsteps.END)
            {
                min = 100;
                max = 100;
            }
            else
            {
                min = getStepProgressPercentMin(step);
                max = getStepProgressPercentMin(nextStep);
            }
            percentageLimits = new[] { min, max };

            return percentageLimits;
        }
    }
}
