/*
 * Downloads a fixed set of four configuration tables to a device, one step per call to doFSM,
 * which the caller repeats until it returns true. Each call advances the state kept in fsmStep,
 * queues bus procedures on the ImageHelper, and runs them through the interpreter before
 * returning. The order is: connect, enter diagnosis mode, upload the device's DeviceInfo table,
 * compare its timestamp with the last flush in the settings, build the tables, download them one
 * by one, store them back as the new last flush, leave diagnosis mode and disconnect. Once
 * diagnosis mode has been entered, a failure goes through the stop-diagnosis steps, and the
 * running result reaches the caller through isOk_out together with a progress percentage.
 */
using System;
using System.Resources;
using System.Configuration;
using EIBA.DownloadImageHelper;
using System.Windows.Forms;
using JaldeLor.BusProcesses;
using JaldeLor.Tools;

namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadChipIDsFSM
    {

        //Private class variables
        StartDiagnosisModeFSM startDiagModeFSM;
        /// <summary>
        /// Sub-machine that reads the DeviceInfo table back from the device; it is created fresh in
        /// IMPORT_DEVICEINFO_INIT.
        /// </summary>
        UploadConfigurationTableFSM importDeviceInfoTableFSM;
        /// <summary>
        /// Full-table download machine, rebuilt by prepareDownloadFSMsAndStep for each table that
        /// has no diff mask.
        /// </summary>
        DownloadConfigurationTableFSM downConfTableFSM;
        /// <summary>
        /// Diff download machine, rebuilt by prepareDownloadFSMsAndStep for each table that has a
        /// diff mask.
        /// </summary>
        DownloadConfigurationTableDiffsFSM downConfTableDiffsFSM;
        /// <summary>
        /// Created fresh in STOPDIAGMODE_INIT, so every run gets a new stop sequence.
        /// </summary>
        StopDiagnosisModeFSM stopDiagModeFSM;

        /// <summary>
        /// Starts each run as an empty table passed to the upload machine, then is replaced by the
        /// table it returns.
        /// </summary>
        DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_bin_inDevice; //What DeviceInfo.bin table is inside the device 
        /// <summary>
        /// Found by findDeviceInfoTable_lastFlush in the INI step; null there ends the run before
        /// any connection is made.
        /// </summary>
        DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_lastFlush;    //And what should be (ACCESSIBLE configuration tables of the connected device)

        /// <summary>
        /// After prepareSpecificTables this must hold exactly four non-null entries, which
        /// PREPARE_DOWNCONFTABLES checks before any download starts.
        /// </summary>
        DeviceConfigurationTables.ConfigurationTable[] confTables;              //This will be composed by: the last flush 'DeviceInfo.bin', the last 'RXconfig.bin',
                                                      //the preselected the 'chipIDsConfig.bin', and the table for the backup 'DeviceInfo_backup.bin'.
                                                      //In that particular order
        DeviceConfigurationTables.ConfigurationTable[] diffMaskTables;

        /// <summary>
        /// Declaration order matters: getStepProgressPercentLimits takes step + 1 as the next step,
        /// so adding or reordering members shifts the progress ranges.
        /// </summary>
        private enum FSMsteps
        {
            INI,
            STARTDIAGMODE_INIT,
            STARTDIAGMODE_FSM,
            IMPORT_DEVICEINFO_INIT,
            IMPORT_DEVICEINFO_FSM,
            CHECK_TIMESTAMP,
            PREPARE_DOWNCONFTABLES,
            DOWNCONFTABLE_FSM,
            DOWNCONFTABLE_DIFFS_FSM,
            UPDATE_SETTINGS,
            STOPDIAGMODE_INIT,
            STOPDIAGMODE_FSM,
            END
        };


        /// <summary>
        /// Current state; doFSM runs exactly one case per call.
        /// </summary>
        private FSMsteps fsmStep = FSMsteps.INI;
        /// <summary>
        /// Index into both confTables and diffMaskTables for the table being downloaded; it runs
        /// from 0 up to confTables.Length.
        /// </summary>
        private int currentConfTable = 0;

        /// <summary>
        /// Running result reported through isOk_out; after STOPDIAGMODE_FSM succeeds it still keeps
        /// any earlier false.
        /// </summary>
        private Boolean isOk = false;
        /// <summary>
        /// Becomes true in the default case, in the plug-in path, or when interpreting the queued
        /// procedures fails; doFSM returns it.
        /// </summary>
        private Boolean hasEnded = false;


        //Constructor, to implicitly call init()
        public DownloadChipIDsFSM()
        {
            init();
        }
        //-----





        //INIT - To initialize internal states of FSM
        public void init()
        {
            // Does not reset currentConfTable or the table arrays; PREPARE_DOWNCONFTABLES sets
            // those again before they are used.
            isOk = false;
            hasEnded = false;
            fsmStep = FSMsteps.INI;
        }
        //----





        private DeviceConfigurationTables.DeviceInfoTable findDeviceInfoTable_lastFlush(Settings_v2 settings)
        {
            DeviceConfigurationTables.DeviceInfoTable deviceInfoTable = null;
            // Scans from the newest entry backwards, so the last DeviceInfo table whose first row
            // has byte 4 equal to 1 wins; if none matches, the result is null.
            for (int i = settings.lastFlush.Length - 1 ; i >= 0 ; i--)
            {
                if (settings.lastFlush[i] is DeviceConfigurationTables.DeviceInfoTable)
                {
                    if (settings.lastFlush[i].rows[0].dataBytes[4] == 1)
                    { 
                        deviceInfoTable = (DeviceConfigurationTables.DeviceInfoTable)settings.lastFlush[i];
                        break;
                    }
                }
            }
            return deviceInfoTable;
        }





        /// <summary>
        /// Rebuilds the tables from the settings and reorders them into the slots DeviceInfo,
        /// RXconfig, chipIDs, second DeviceInfo, with diff masks only for slots 1 and 2.
        /// </summary>
        private void prepareSpecificTables (Settings_v2 settings)
        {
            confTables = DeviceConfigurationTables.generateTables(settings,false);
            // The masks are computed against settings.lastFlush, so this must run before
            // PREPARE_DOWNCONFTABLES clears lastFlush.
            diffMaskTables = DeviceConfigurationTables.generateDiffMaskTables(confTables, settings.lastFlush);

            //Then, it has to select apropiate tables: DeviceInfoTable, RXconfigTable, chipIDsTable, Desired DeviceInfoTable
            if (confTables != null && !confTables.Length.Equals(0))
            {
                // If the loop finds no table of some kind, its slot stays null, and the four-slot
                // check in PREPARE_DOWNCONFTABLES then fails.
                DeviceConfigurationTables.ConfigurationTable[] selConfTables = new DeviceConfigurationTables.ConfigurationTable[4];
                DeviceConfigurationTables.ConfigurationTable[] selDiffMaskTables = new DeviceConfigurationTables.ConfigurationTable[4];
                DeviceConfigurationTables.DeviceInfoTable diTable1 = null;
                DeviceConfigurationTables.RXconfigTable rxTable = null;
                DeviceConfigurationTables.chipIDsTable chipIDsTable = null;
                DeviceConfigurationTables.DeviceInfoTable diTable2 = null;
                DeviceConfigurationTables.ConfigurationTable rxTable_diffMask = null;
                DeviceConfigurationTables.ConfigurationTable chipIDsTable_diffMask = null;

                // The mask is read at the same index i, so diffMaskTables must line up with
                // confTables entry by entry.
                for (int i = 0 ; i < confTables.Length; i++)
                {
                    if (confTables[i] is DeviceConfigurationTables.DeviceInfoTable)
                    {
                        // The first DeviceInfo table goes to slot 0; each later one overwrites
                        // diTable2, so with three of them slot 3 gets the third.
                        if (diTable1 == null)
                            diTable1 = confTables[i] as DeviceConfigurationTables.DeviceInfoTable;
                        else
                            diTable2 = confTables[i] as DeviceConfigurationTables.DeviceInfoTable;
                    }
                    else if (confTables[i] is DeviceConfigurationTables.RXconfigTable)
                    {
                        rxTable = confTables[i] as DeviceConfigurationTables.RXconfigTable;
                        // If several RXconfig tables are present, the last one and its mask win;
                        // the same holds for chipIDs below.
                        rxTable_diffMask = diffMaskTables[i];
                    }
                    else if (confTables[i] is DeviceConfigurationTables.chipIDsTable)
                    { 
                        chipIDsTable = confTables[i] as DeviceConfigurationTables.chipIDsTable;
                        chipIDsTable_diffMask = diffMaskTables[i];
                    }
                    
                    
                }
                
                // Tables of any other type are dropped here, so only these four are downloaded.
                selConfTables[0] = diTable1;
                selConfTables[1] = rxTable;
                selConfTables[2] = chipIDsTable;
                selConfTables[3] = diTable2;
                confTables = selConfTables; 

                // Slots 0 and 3 get no mask, so prepareDownloadFSMsAndStep always downloads both
                // DeviceInfo tables in full.
                selDiffMaskTables[1] = rxTable_diffMask;
                selDiffMaskTables[2] = chipIDsTable_diffMask;

                diffMaskTables = selDiffMaskTables;
            }
            

            
        }





        /// <summary>
        /// Builds the new last flush from a complete fresh set of generated tables, then swaps in
        /// the four tables that were actually downloaded, matched by type.
        /// </summary>
        private void saveSpecificTablesIntoLastFlush(Settings_v2 settings)
        {
            // Tables of other types keep their freshly generated contents.
            settings.lastFlush = DeviceConfigurationTables.generateTables(settings, false);

            DeviceConfigurationTables.DeviceInfoTable diTable1_save = confTables[0] as DeviceConfigurationTables.DeviceInfoTable;
            DeviceConfigurationTables.RXconfigTable rxTable_save = confTables[1] as DeviceConfigurationTables.RXconfigTable;
            DeviceConfigurationTables.chipIDsTable chipIDsTable_save = confTables[2] as DeviceConfigurationTables.chipIDsTable;
            DeviceConfigurationTables.DeviceInfoTable diTable2_save = confTables[3] as DeviceConfigurationTables.DeviceInfoTable;

            Boolean has1stDeviceInfoTableBeenSaved = false;
            // Uses the same first-then-later rule as prepareSpecificTables: the first DeviceInfo
            // entry gets confTables[0] and every later one gets confTables[3].
            for (int i = 0 ; i < settings.lastFlush.Length; i++)
            {
                if (settings.lastFlush[i] is DeviceConfigurationTables.DeviceInfoTable)
                {
                    if (!has1stDeviceInfoTableBeenSaved)
                    {
                        settings.lastFlush[i] = diTable1_save;
                        has1stDeviceInfoTableBeenSaved = true;
                    }
                    else
                        settings.lastFlush[i] = diTable2_save;
                }
                else if (settings.lastFlush[i] is DeviceConfigurationTables.RXconfigTable)
                    settings.lastFlush[i] = rxTable_save;
                else if (settings.lastFlush[i] is DeviceConfigurationTables.chipIDsTable)
                    settings.lastFlush[i] = chipIDsTable_save;

            }
        }






        //Do FSM
        public Boolean doFSM(Boolean isCalledByHawkPlugIn, ImageHelper helper, configuration dialog, Settings_v2 settings,
            out Boolean isOk_out, out string errMsg, out int progressPercent)
        {
            // Stays 0 unless a sub-machine sets it; it is later used as the inner progress of the
            // current step.
            int sleepTimeout = 0;
            errMsg = "";

            // Runs on every call, before any procedure is queued.
            BusProcesses.BusProcesses.declareProperties(helper);

            // In this path a connect procedure is queued but not interpreted, the run is marked
            // failed and ended, and true is returned at once.
            if (isCalledByHawkPlugIn)
            {
                //Connect
                helper.AddProcedure(Procedure.CreateConnectProcedure());

                //We mark as fail because this FSM cannot be operated inside the Hawk UI PlugIn
                this.isOk = false;
                hasEnded = true;
                errMsg = "Cannot be called from a Hawk plug-in!";

                isOk_out = this.isOk;
                progressPercent = 0;
                // True means ended, so the caller stops calling.
                return true;
            }
            else
            {
                Boolean stepOk;
                // Each case only queues work and picks the next state; the queued procedures run
                // after the switch in the same call.
                switch (fsmStep)
                {
                    //---------------

                    case FSMsteps.INI:
                        //First of all, check if device has been programmed before
                        if (settings.lastFlush == null)
                        {
                            isOk = false;
                            // Nothing has been queued yet, so the run goes to END without
                            // connecting; the default case then queues the disconnect.
                            errMsg = settings.KNXENOdeviceName + " has never been programmed before!";
                            fsmStep = FSMsteps.END; //Go to final state
                        }
                        else
                        {
                            // Resets isOk, hasEnded and fsmStep; fsmStep is overwritten again just
                            // below.
                            init();

                            //Start with fresh empty table, where imported table from device will be saved
                            deviceInfoTable_bin_inDevice = new DeviceConfigurationTables.DeviceInfoTable();
                            deviceInfoTable_lastFlush = findDeviceInfoTable_lastFlush(settings);
                            if (deviceInfoTable_lastFlush == null)
                            {
                                errMsg = "Last configuration downloaded could not be obtained!";
                                isOk = false;
                                fsmStep = FSMsteps.END; //Go to final state
                            }
                            else
                            {
                                helper.AddProcedure(Procedure.CreateConnectProcedure());
                                // The connect procedure is queued in this call, so it is
                                // interpreted before diagnosis mode starts on the next call.
                                fsmStep = FSMsteps.STARTDIAGMODE_INIT;
                            }
                        }
                        break;
                    //---------------

                    case FSMsteps.STARTDIAGMODE_INIT:
                        startDiagModeFSM = new StartDiagnosisModeFSM();
                        fsmStep = FSMsteps.STARTDIAGMODE_FSM;
                        break;

                    //---------------

                    case FSMsteps.STARTDIAGMODE_FSM:
                        // The sub-machine returns false while it is still working; the state then
                        // stays the same and this case runs again on the next call.
                        if (startDiagModeFSM.doFSM(helper, settings, out stepOk, out sleepTimeout))
                        {
                            if (stepOk)
                            {
                                isOk = true;
                                fsmStep = FSMsteps.IMPORT_DEVICEINFO_INIT;
                            }
                            else
                            {
                                isOk = false;
                                // Diagnosis mode was not entered, so the stop steps are skipped.
                                fsmStep = FSMsteps.END; //Go to final state
                            }
                        }
                        break;
                    //---------------





                    case FSMsteps.IMPORT_DEVICEINFO_INIT:                      
                        // The fresh empty table tells the upload machine which table to read.
                        importDeviceInfoTableFSM = new UploadConfigurationTableFSM(deviceInfoTable_bin_inDevice);
                        fsmStep = FSMsteps.IMPORT_DEVICEINFO_FSM;
                        break;
                    //---------------

                    case FSMsteps.IMPORT_DEVICEINFO_FSM:
                        DeviceConfigurationTables.ConfigurationTable dummyTable = null;
                        if (importDeviceInfoTableFSM.doFSM(helper, out stepOk, out dummyTable, out sleepTimeout))
                        {
                            if (stepOk)
                            {
                                // Only after a successful upload does the field hold the device's
                                // real table; on failure it stays the empty one, whose name goes
                                // into the message below.
                                deviceInfoTable_bin_inDevice = dummyTable as DeviceConfigurationTables.DeviceInfoTable;
                                fsmStep = FSMsteps.CHECK_TIMESTAMP; 
                            }
                            else
                            {
                                isOk = false;
                                errMsg = "'" + deviceInfoTable_bin_inDevice.name + "' table could not be imported!";
                                // Once diagnosis mode has been entered, failures go through
                                // STOPDIAGMODE so the device leaves diagnosis mode. The timestamp
                                // failure takes the same path.
                                fsmStep = FSMsteps.STOPDIAGMODE_INIT; //Go to STOPDIAGMODE
                            }
                        }
                        break;
                    //---------------





                    case FSMsteps.CHECK_TIMESTAMP:
                        //Check timestamp of 'Device.Info.bin' file obtained from (Regular or Accessible)
                        //device and the one stored in last flush.
                        if (DeviceConfigurationTables.compare_timeStamps(deviceInfoTable_lastFlush, deviceInfoTable_bin_inDevice, out errMsg))
                        {
                            fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                        }
                        else
                        {
                            isOk = false;
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT; //Go to STOPDIAGMODE
                        }
                        break;

                    //---------------

                    case FSMsteps.PREPARE_DOWNCONFTABLES:
                        //Get last 'DeviceInfo.bin' and last 'RXconfig.bin'
                        prepareSpecificTables(settings);

                        // Covers a null result, an empty generation left in place by
                        // prepareSpecificTables, and any slot left null by the type selection.
                        if (confTables == null || !(confTables.Length.Equals(4) &&
                            confTables[0] != null &&
                            confTables[1] != null &&
                            confTables[2] != null &&
                            confTables[3] != null))
                        {
                            isOk = false;
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT; //Go to STOPDIAGMODE
                            errMsg = "Configuration tables to be downloaded has not been properly generated!";
                        }
                        else
                        {
                            // Cleared before the first download, so if a table download fails
                            // later, lastFlush stays null and the next run stops at INI with the
                            // never-programmed message; UPDATE_SETTINGS writes it again only after
                            // all four succeed.
                            settings.lastFlush = null;
                            currentConfTable = 0;

                            // Sets up the first sub-machine and moves to DOWNCONFTABLE_FSM or
                            // DOWNCONFTABLE_DIFFS_FSM depending on the mask of slot 0.
                            prepareDownloadFSMsAndStep();
                            
                        }

                        break;

                    //---------------

                    case FSMsteps.DOWNCONFTABLE_FSM:
                        if (downConfTableFSM.doFSM(helper, settings, out stepOk, out sleepTimeout))
                        {
                            if (stepOk)
                            {
                                // isOk is set after each table. A later failure resets it to false
                                // before stop diagnosis, which keeps it false even if stopping
                                // succeeds.
                                isOk = true;
                                currentConfTable++;
                                // With four tables, the fourth success brings currentConfTable to
                                // 4 and moves on to UPDATE_SETTINGS.
                                if (currentConfTable >= confTables.Length)
                                {
                                    fsmStep = FSMsteps.UPDATE_SETTINGS;
                                }
                                else
                                {
                                    // The next table may use the other download state, so control
                                    // can switch between the two states from table to table.
                                    prepareDownloadFSMsAndStep();
                                }
                            }
                            else
                            {
                                isOk = false;
                                fsmStep = FSMsteps.STOPDIAGMODE_INIT; //Go to STOPDIAGMODE
                            }
                        }
                        break;
                    //---------------

                    case FSMsteps.DOWNCONFTABLE_DIFFS_FSM:
                        // Same flow as DOWNCONFTABLE_FSM, but the table is sent with its diff
                        // mask.
                        if (downConfTableDiffsFSM.doFSM(helper, settings, out stepOk, out sleepTimeout))
                        {
                            if (stepOk)
                            {
                                isOk = true;
                                currentConfTable++;
                                if (currentConfTable >= confTables.Length)
                                {
                                    fsmStep = FSMsteps.UPDATE_SETTINGS;
                                }
                                else
                                {
                                    prepareDownloadFSMsAndStep();
                                }
                            }
                            else
                            {
                                isOk = false;
                                fsmStep = FSMsteps.STOPDIAGMODE_INIT; //Go to STOPDIAGMODE
                            }
                        }
                        break;

                    //---------------

                    case FSMsteps.UPDATE_SETTINGS:
                        //Now save the downloaded tables into settings as a "LastFlush",
                        // and update settings after the flush
                        saveSpecificTablesIntoLastFlush(settings);
                        // Gets the reordered four-table array, not the full generated set.
                        DeviceConfigurationTables.updateSettingsAfterFlush(settings, confTables, false);

                        // Stopping diagnosis mode comes after the settings are updated, so they
                        // reflect the download even if the stop then fails.
                        fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        break;

                    //---------------

                    case FSMsteps.STOPDIAGMODE_INIT:
                        stopDiagModeFSM = new StopDiagnosisModeFSM();
                        fsmStep = FSMsteps.STOPDIAGMODE_FSM;
                        break;

                    //---------------

                    case FSMsteps.STOPDIAGMODE_FSM:
                        // A failed stop forces isOk to false even when every table went through.
                        if (stopDiagModeFSM.doFSM(helper, settings, out stepOk, out sleepTimeout))
                        {
                            if (stepOk)
                            {
                                fsmStep = FSMsteps.END; //Go to final state
                            }
                            else
                            {
                                isOk = false;
                                fsmStep = FSMsteps.END; //Go to final state
                            }
                        }
                        break;
                    //---------------

                    default:
                        // END has no case of its own and falls here; each call in that state
                        // queues another disconnect and keeps hasEnded true.
                        helper.AddProcedure(Procedure.CreateDisconnectProcedure());
                        hasEnded = true; //Mark this FSM as end state
                        break;
                }





                if (isCalledByHawkPlugIn)
                    helper.AddProcedure(Procedure.CreateDisconnectProcedure());

                if (!isCalledByHawkPlugIn)
                {
                    // Runs the procedures queued in this call; if interpreting fails, the run ends
                    // at once as failed, whatever the state.
                    if (!BusProcesses.BusProcessesInterpreter.interpretProcedures(dialog, helper))
                    {
                        isOk = false;
                        hasEnded = true;
                    }
                }


            } //END if (!isCalledByHawkPlugIn)


            //We obtain the progression of whole stage with respect an specific step
            progressPercent = Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep),
                processInnerStepProgressPercent(sleepTimeout));



            isOk_out = this.isOk;
            return hasEnded;
            
        }









        //Fragmentation of process of downloading all configuration tables implies that each
        //fragment of the process will have its own limits. This is no more convenient than to
        //manage directly the percentage of progress of each step within the stage of the process
        private int processInnerStepProgressPercent (int innerStepProgressPercent)
        {
            // Maps the progress of a single table download into that table's share of the download
            // stage.
            int subInnerStepProgressPercent;
            // Both download states share one range in the outer scale, so the inner progress is
            // split by table index.
            if (fsmStep == FSMsteps.DOWNCONFTABLE_FSM || fsmStep == FSMsteps.DOWNCONFTABLE_DIFFS_FSM)
            {
                //Get percentage that a single step within this operation represents
                subInnerStepProgressPercent = 100 / confTables.Length;
                //Obtain the minimum and maximum percentages that subInnerStep can take
                int minPercent = currentConfTable * subInnerStepProgressPercent;
                // Example: four tables and currentConfTable 2 give 100 / 4 = 25, hence the range
                // [50, 75]; an inner 50 then falls halfway, and the result is rescaled again into
                // [17, 92] by the caller.
                int maxPercent = minPercent + subInnerStepProgressPercent;
                //Now compute proper progress percentage
                innerStepProgressPercent = Percentage.RescaleWithinLimits(new int[] { minPercent, maxPercent },
                    innerStepProgressPercent);
            }

            // Once the run has ended, the current step shows as complete.
            if (hasEnded)
                innerStepProgressPercent = 100;

            return innerStepProgressPercent;
        }

        //GET STEP PROGRESS PERCENT MIN - To get the minimumstep progress percent for a given step
        private int getStepProgressPercentMin(FSMsteps step)
        {
            // Lower bound of each state on the overall 0–100 scale; both download states start at
            // 17, and any value not listed gives 0.
            int minPercent = 0;
            switch (step)
            {
                case FSMsteps.INI:
                    minPercent = 0;
                    break;

                case FSMsteps.STARTDIAGMODE_INIT:
                    minPercent = 1;
                    break;

                case FSMsteps.STARTDIAGMODE_FSM:
                    minPercent = 2;
                    break;

                case FSMsteps.IMPORT_DEVICEINFO_INIT:
                    minPercent = 5;
                    break;

                case FSMsteps.IMPORT_DEVICEINFO_FSM:
                    minPercent = 6;
                    break;

                case FSMsteps.CHECK_TIMESTAMP:
                    minPercent = 15;
                    break;

                case FSMsteps.PREPARE_DOWNCONFTABLES:
                    minPercent = 16;
                    break;

                case FSMsteps.DOWNCONFTABLE_FSM:
                    minPercent = 17;
                    break;

                case FSMsteps.DOWNCONFTABLE_DIFFS_FSM:
                    minPercent = 17;
                    break;

                case FSMsteps.UPDATE_SETTINGS:
                    minPercent = 92;
                    break;

                case FSMsteps.STOPDIAGMODE_INIT:
                    minPercent = 93;
                    break;

                case FSMsteps.STOPDIAGMODE_FSM:
                    minPercent = 96;
                    break;

                case FSMsteps.END:
                    minPercent = 99;
                    break;
            }
            return minPercent;
        }

        //GET STEP PROGRESS PERCENT LIMITS - To get the percentage limits for displaying in GUI
        //the progression percentage within the entire downloading process
        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            // DOWNCONFTABLE_FSM skips over DOWNCONFTABLE_DIFFS_FSM, so both download states use
            // the range up to UPDATE_SETTINGS.
            FSMsteps nextStep = step + 1;
            if (step == FSMsteps.DOWNCONFTABLE_FSM)
                nextStep = nextStep + 1;


            int minPercent, maxPercent;
            // Out-of-range step values are pinned to 0 or 100 before any lookup.
            if ((int)step < (int)FSMsteps.INI)
            {
                minPercent = 0;
                maxPercent = 0;
            } 
            else if ((int)step > (int)FSMsteps.END)
            {
                minPercent = 100;
                maxPercent = 100;
            }
            else 
            {
                minPercent = getStepProgressPercentMin(step);
                // The upper bound is the lower bound of the next state, e.g. CHECK_TIMESTAMP gives
                // [15, 16].
                maxPercent = getStepProgressPercentMin(nextStep); //Might overflow 'FSMsteps' object limits
            }

            return new int[] {minPercent, maxPercent};

        }




        /// <summary>
        /// Needs confTables and diffMaskTables to have the same length and currentConfTable to be
        /// below it; it only builds the machine and sets the state, and the download starts on the
        /// next doFSM call.
        /// </summary>
        private void prepareDownloadFSMsAndStep()
        {
            //We use 'Diff' mask when:
            // (1) Tables are 'overwritables': DeviceInfo, RXconfig, chipIDsConfig
            // (2) When the mask is not null
            if (diffMaskTables[currentConfTable] != null)
            {
                // The mask is passed with the table, and only the masked parts are sent.
                this.downConfTableDiffsFSM = new DownloadConfigurationTableDiffsFSM(confTables[currentConfTable], diffMaskTables[currentConfTable]);
                this.fsmStep = FSMsteps.DOWNCONFTABLE_DIFFS_FSM;
            }
            else
            {
                // Without a mask the whole table is downloaded; this holds for slots 0 and 3, and
                // for slots 1 and 2 whenever their mask is null.
                this.downConfTableFSM = new DownloadConfigurationTableFSM(confTables[currentConfTable]);
                this.fsmStep = FSMsteps.DOWNCONFTABLE_FSM;
            }
        }




    }
}
