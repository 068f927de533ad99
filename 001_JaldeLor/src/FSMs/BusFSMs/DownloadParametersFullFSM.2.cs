/*
 * Runs a complete parameter download as a step machine polled by repeated doFSM calls. Each call
 * either advances one step or polls one sub-machine. It queues a connect and starts diagnosis
 * mode. When the settings hold a last flush with a DeviceInfoTable, it reads the device's
 * DeviceInfoTable and compares timestamps to learn whether the device still matches that flush,
 * and that flag selects the tables generateTables produces. These are downloaded one after
 * another, each by a fresh DownloadConfigurationTableFSM; after all succeed the settings are
 * updated from them, diagnosis mode is stopped, and the default branch queues a disconnect and
 * marks the run ended.
 */
using System;
using System.Windows.Forms;
using EIBA.Interop.EtecDOM;

using EIBA.Interop.EtecHawk;
using System.IO.Ports;
using JaldeLor.BusProcesses;
using JaldeLor.BusLayer;
using JaldeLor.Tools;
using EIBA.DownloadImageHelper;

namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadParametersFullFSM
    {
        //finite state machine
        private FSMsteps fsmStep = FSMsteps.INI;
        /// <summary>
        /// END has no case of its own in doFSM and is handled by the default branch.
        /// </summary>
        enum FSMsteps
        {
            INI = 0,
            STARTDIAGMODE_INIT = 1,
            STARTDIAGMODE_FSM = 2,
            IMPORT_DEVICEINFO_INIT = 3,
            IMPORT_DEVICEINFO_FSM = 4,
            CHECK_TIMESTAMP = 5,
            PREPARE_DOWNCONFTABLES = 6,
            DOWNCONFTABLE_FSM = 7,
            UPDATE_SETTINGS = 8,
            STOPDIAGMODE_INIT = 9,
            STOPDIAGMODE_FSM = 10,
            END = 11
        }
        /// <summary>
        /// Sub-machines, each created in its *_INIT step (table downloads when a table starts) and
        /// polled on the following calls.
        /// </summary>
        private StartDiagnosisModeFSM startDiagModeFSM = null;
        private UploadConfigurationTableFSM importDeviceInfoTableFSM = null;
        private DownloadConfigurationTableFSM downConfTableFSM = null;
        private StopDiagnosisModeFSM stopDiagModeFSM = null;
        /// <summary>
        /// Index into confTables of the table being sent; also used to place that table's share of
        /// progress.
        /// </summary>
        private int currentConfTable = 0;
        private bool isOk = false;
        /// <summary>
        /// True only when the device's DeviceInfoTable timestamp matched the last flush; every
        /// other path leaves it false, and generateTables receives it.
        /// </summary>
        private bool deviceIsSyncWithLastFlush = false;

        /// <summary>
        /// Created empty first so the import sub-machine has a table to fill, then replaced by the
        /// table it returns.
        /// </summary>
        private DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_bin_inDevice = null;
        private DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_lastFlush = null;
        /// <summary>
        /// Tables to download, in order; never empty while DOWNCONFTABLE_FSM is active.
        /// </summary>
        private DeviceConfigurationTables.ConfigurationTable[] confTables = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public DownloadParametersFullFSM()
        {
            //FSM initialization
            init();
        }

        private void init()
        {
            isOk = false;
            hasEnded = false;
            fsmStep = FSMsteps.INI;
        }

        /// <summary>
        /// Set only by the default branch once END is reached; reset by init.
        /// </summary>
        private bool hasEnded = false;

        /// <summary>
        /// Returns true once the run has ended, with isOk_out holding the result. settings is also
        /// changed: lastFlush is cleared before tables are sent, and updateSettingsAfterFlush is
        /// given it after all are sent.
        /// </summary>
        public bool doFSM(bool isCalledByHawkPlugIn, ImageHelper helper, Settings_v2 settings,
                          out bool isOk_out, out int progressPercent)
        {
            int innerStepProgressPercent = 0;

            BusProcesses.BusProcesses.declareProperties(helper);

            // For plug-in callers every call adds a connect here and a disconnect after the step,
            // around whatever the step itself queues.
            if (isCalledByHawkPlugIn) helper.AddProcedure(Procedure.CreateConnectProcedure());
            //finite state machine
            switch (fsmStep)
            {
                case FSMsteps.INI:
                    {
                        //FSM initialization
                        init();

                        // Connect queued once at the start of the run; for plug-in callers it
                        // follows the per-call connect added above.
                        helper.AddProcedure(Procedure.CreateConnectProcedure());
                        fsmStep = FSMsteps.STARTDIAGMODE_INIT;
                    }
                    break;
                case FSMsteps.STARTDIAGMODE_INIT:
                    {
                        //start diagnosis mode
                        startDiagModeFSM = new StartDiagnosisModeFSM();
                        fsmStep = FSMsteps.STARTDIAGMODE_FSM;
                    }
                    break;
                case FSMsteps.STARTDIAGMODE_FSM:
                    {
                        bool isOkStartDiag;
                        // A failure to enter diagnosis mode ends the run at once with isOk false,
                        // without going through the stop steps.
                        bool hasEnd = startDiagModeFSM.doFSM(helper, settings, out isOkStartDiag, out innerStepProgressPercent);
                        if (hasEnd)
                        {
                            if (isOkStartDiag)
                            {
                                isOk = true;

                                //If a "last flush" is present in the settings, get the DeviceInfoTable of the last flush
                                //and compare its timeStamp to the one of the DeviceInfoTable of the device
                                //and update the tables to download accordingly.
                                if (settings.lastFlush == null)
                                {
                                    // Without a last flush there is nothing to compare, so tables
                                    // are generated as for a device that does not match.
                                    deviceIsSyncWithLastFlush = false;
                                    fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                                }
                                else
                                {
                                    deviceInfoTable_bin_inDevice = new DeviceConfigurationTables.DeviceInfoTable();

                                    // Looked up from the settings; a null result again means no
                                    // comparison is made.
                                    deviceInfoTable_lastFlush = UploadChipIDsFSM.findDeviceInfoTable_lastFlush(settings);

                                    if (deviceInfoTable_lastFlush == null)
                                    {
                                        deviceIsSyncWithLastFlush = false;
                                        fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                                    }
                                    else fsmStep = FSMsteps.IMPORT_DEVICEINFO_INIT;
                                }
                            }
                            else
                            {
                                isOk = false;
                                fsmStep = FSMsteps.END;
                            }
                        }
                    }
                    break;
                case FSMsteps.IMPORT_DEVICEINFO_INIT:
                    {
                        //import DeviceInfoTable from device
                        importDeviceInfoTableFSM = new UploadConfigurationTableFSM(deviceInfoTable_bin_inDevice);
                        fsmStep = FSMsteps.IMPORT_DEVICEINFO_FSM;
                    }
                    break;
                case FSMsteps.IMPORT_DEVICEINFO_FSM:
                    {
                        bool isOk_deviceimport;
                        DeviceConfigurationTables.ConfigurationTable confTable_out = null;
                        // A failed read is not fatal: the run goes on as if the device did not
                        // match the last flush.
                        bool hasEnd = importDeviceInfoTableFSM.doFSM(helper, out isOk_deviceimport, out confTable_out, out innerStepProgressPercent);
                        if (hasEnd)
                        {
                            if (isOk_deviceimport)
                            {
                                deviceInfoTable_bin_inDevice = confTable_out as DeviceConfigurationTables.DeviceInfoTable;
                                fsmStep = FSMsteps.CHECK_TIMESTAMP;
                            }
                            else
                            {
                                deviceIsSyncWithLastFlush = false;
                                fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                            }
                        }
                    }
                    break;
                case FSMsteps.CHECK_TIMESTAMP:
                    {
                        string errorString;
                        // errorString is not used; only the true or false outcome is kept.
                        if (DeviceConfigurationTables.compare_timeStamps(deviceInfoTable_lastFlush, deviceInfoTable_bin_inDevice, out errorString)) deviceIsSyncWithLastFlush = true;
                        else deviceIsSyncWithLastFlush = false;
                        fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                    }
                    break;
                case FSMsteps.PREPARE_DOWNCONFTABLES:
                    {
                        // Which tables are produced depends on whether the device matched the last
                        // flush.
                        confTables = DeviceConfigurationTables.generateTables(settings, deviceIsSyncWithLastFlush);
                        if ((confTables.Equals(null)) || (confTables.Length.Equals(0)))
                        {
                            // An empty table set ends the run as failed; this path goes to END
                            // directly.
                            isOk = false;
                            fsmStep = FSMsteps.END;
                        }
                        else
                        {
                            // Cleared before any table is sent; a later table failure goes to
                            // stopping diagnosis mode and skips UPDATE_SETTINGS, so the settings
                            // are left with no last flush.
                            settings.lastFlush = null;    //not valid anymore

                            //Download selected conf tables
                            currentConfTable = 0;
                            // Downloads start with index 0, and each table gets its own
                            // sub-machine.
                            downConfTableFSM = new DownloadConfigurationTableFSM(confTables[currentConfTable]);
                            fsmStep = FSMsteps.DOWNCONFTABLE_FSM;
                        }
                    }
                    break;
                case FSMsteps.DOWNCONFTABLE_FSM:
                    {
                        bool isOk_download;
                        bool hasEnd = downConfTableFSM.doFSM(helper, settings, out isOk_download, out innerStepProgressPercent);
                        if (hasEnd)
                        {
                            if (isOk_download)
                            {
                                isOk = true;
                                // Tables are sent strictly in array order; the first failure stops
                                // the sequence, and the remaining tables are not sent.
                                currentConfTable++;
                                if (currentConfTable >= confTables.Length) fsmStep = FSMsteps.UPDATE_SETTINGS;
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
                    }
                    break;
                 case FSMsteps.UPDATE_SETTINGS:
                    {
                        // Reached only after every table has been downloaded successfully.
                        DeviceConfigurationTables.updateSettingsAfterFlush(settings, confTables, true);
                        fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    }
                    break;
                case FSMsteps.STOPDIAGMODE_INIT:
                    {
                        //stop diagnosis mode
                        stopDiagModeFSM = new StopDiagnosisModeFSM();
                        fsmStep = FSMsteps.STOPDIAGMODE_FSM;
                    }
                    break;
                case FSMsteps.STOPDIAGMODE_FSM:
                    {
                        bool isOk_stop;
                        bool hasEnd = stopDiagModeFSM.doFSM(helper, settings, out isOk_stop, out innerStepProgressPercent);
                        if (hasEnd)
                        {
                            // The stop result does not change isOk; both outcomes go to END.
                            if (isOk_stop) fsmStep = FSMsteps.END;
                            else fsmStep = FSMsteps.END;
                        }
                    }
                    break;
                default:
                    {
                        // Reached once END is set: it queues the disconnect and reports
                        // completion; fsmStep stays at END.
                        helper.AddProcedure(Procedure.CreateDisconnectProcedure());
                        hasEnded = true;
                    }
                    break;
            }

            if (isCalledByHawkPlugIn) helper.AddProcedure(Procedure.CreateDisconnectProcedure());

            //Progress percent
            progressPercent = Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep), processInnerStepProgressPercent(innerStepProgressPercent));

            isOk_out = isOk;
            return hasEnded;
        }

        //****************************************************************
        //FSM progress percent:
        //****************************************************************

        private int processInnerStepProgressPercent(int innerStepProgressPercent)
        {
            // During table downloads the inner percent is first narrowed to the current table's
            // slice. Example: 4 tables give a width of 25, so table 2 maps its 0 to 100 onto 50 to
            // 75, which is then scaled into the step's band. Length is non-zero here because
            // PREPARE_DOWNCONFTABLES turns away an empty array.
            if (fsmStep.Equals(FSMsteps.DOWNCONFTABLE_FSM))
            {
                int stepWidth = 100 / confTables.Length;
                int stepPercent_init = currentConfTable * stepWidth;
                int stepPercent_end = stepPercent_init + stepWidth;
                innerStepProgressPercent = Percentage.RescaleWithinLimits(new int[] { stepPercent_init, stepPercent_end }, innerStepProgressPercent);
            }

            if (hasEnded) innerStepProgressPercent = 100;

            return innerStepProgressPercent;
        }

        private int getStepProgressPercentMin(FSMsteps step)
        {
            int percent = 0;
            // Steps 0 to 7 use their own value as lower edge, and later steps use 89 plus their
            // value: UPDATE_SETTINGS 97, STOPDIAGMODE_INIT 98, STOPDIAGMODE_FSM 99, END 100. So
            // DOWNCONFTABLE_FSM spans 7 to 97, most of the bar.
            if ((int)step <= 7) percent = (int)step;
            else percent = 89 + (int)step;
            return percent;
        }

        /// <summary>
        /// Called with the step just entered after each call; the upper edge is the next value's
        /// lower edge, which for END is 101.
        /// </summary>
        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            FSMsteps nextStep = (FSMsteps)((int)step + 1);
            int limit1_percent;
            int limit2_percent;
            if ((int)step < 0)
            {
                limit1_percent = 0;
                limit2_percent = 0;
            }
            else if ((int)step > (int)FSMsteps.END)
            {
                limit1_percent = 100;
                limit2_percent = 100;
            }
            else
            {
                limit1_percent = getStepProgressPercentMin(step);
                limit2_percent = getStepProgressPercentMin(nextStep);
            }
            return new int[] { limit1_percent, limit2_percent };
        }
    }
}
