/*
 * Step machine that writes chip-specific configuration tables to a device over the bus, advancing
 * by one state per doFSM call. It checks that an earlier flush exists, connects and starts
 * diagnosis mode, reads the device info table back from the device and compares its timestamps
 * with the stored copy. It then builds four chip-specific tables and downloads each one either
 * whole or as diffs. Finally it writes them into settings.lastFlush, stops diagnosis mode and
 * disconnects. Each sub-machine is created in an *_INIT state and polled in the state that follows
 * it until it reports done.
 */
using System;
using System.Linq;

using MyExceptions;
using JaldeLor.BusProcesses;
using JaldeLor.Tools;


namespace JaldeLor.FSMs.BusFSMs
{
    /// <summary>
    /// The caller must call doFSM repeatedly with the same helper, dialog and settings until it
    /// returns true; the state lives in the fields between calls.
    /// </summary>
    public class DownloadChipIDsFSM
    {
        //FSMs
        StartDiagnosisModeFSM startDiagModeFSM;
        UploadConfigurationTableFSM importDeviceInfoTableFSM;
        DownloadConfigurationTableFSM downConfTableFSM;
        DownloadConfigurationTableDiffsFSM downConfTableDiffsFSM;
        StopDiagnosisModeFSM stopDiagModeFSM;
        /// <summary>
        /// The enum order matters: getStepProgressPercentLimits takes step + 1 as the next step, so
        /// inserting or moving a value changes the progress ranges.
        /// </summary>
        private enum FSMsteps { INI, STARTDIAGMODE_INIT, STARTDIAGMODE_FSM,
            IMPORT_DEVICEINFO_INIT, IMPORT_DEVICEINFO_FSM, CHECK_TIMESTAMP,
            PREPARE_DOWNCONFTABLES, DOWNCONFTABLE_FSM, DOWNCONFTABLE_DIFFS_FSM, UPDATE_SETTINGS,
            STOPDIAGMODE_INIT, STOPDIAGMODE_FSM,
            END };
        FSMsteps fsmStep;


        //internal control values
        //
        DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_bin_inDevice;
        /// <summary>
        /// The stored copy of the device info table, found in settings.lastFlush at INI; it is
        /// compared with the table read from the device.
        /// </summary>
        DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_lastFlush;
        /// <summary>
        /// After prepareSpecificTables both arrays have length 4 with the same layout: 0
        /// active-chip device info, 1 RX config, 2 chip IDs, 3 idle-chip device info.
        /// </summary>
        DeviceConfigurationTables.ConfigurationTable[] confTables, diffMaskTables;
        /// <summary>
        /// Index into confTables and diffMaskTables of the table being downloaded; runs from 0 up
        /// to confTables.Length.
        /// </summary>
        int currentConfTable;
        //
        bool isOk; //true if ok, false if called from comright during downloads+ or an error occurs
        /// <summary>
        /// Set true only in the default (END) branch, on a Hawk plug-in call, or when
        /// interpretProcedures returns false; doFSM returns this value.
        /// </summary>
        bool hasEnded;

        //constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public DownloadChipIDsFSM()
        {
            init();
        }
        /// <summary>
        /// Resets to INI with isOk and hasEnded false. doFSM never leaves END by itself, so a
        /// finished instance needs init() before it can run again.
        /// </summary>
        public void init()
        {
            isOk = false;
            hasEnded = false;
            fsmStep = FSMsteps.INI;
        }

        /// <summary>
        /// Scans from the last entry backwards and returns the first DeviceInfoTable whose first
        /// row has byte 4 equal to 1. For example, if matching tables sit at indices 2 and 7, index
        /// 7 is returned. It returns null when none matches, and it assumes each such table has at
        /// least one row with at least five data bytes.
        /// </summary>
        private DeviceConfigurationTables.DeviceInfoTable
            findDeviceInfoTable_lastFlush(Settings_v2 settings)
        {
            DeviceConfigurationTables.DeviceInfoTable deviceInfoTable = null;

            for (int i = settings.lastFlush.Length-1; i >= 0; i--)
            {
                if (settings.lastFlush[i] is DeviceConfigurationTables.DeviceInfoTable)
                {
                    //may be more than one (when programmed more than once)
                    //if so, pick last (that's the reason for iterating in such a way)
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
        /// Builds the full table set and its diff masks against lastFlush, then keeps only the four
        /// chip-specific tables in fixed slots. The masks for RX config and chip IDs are taken from
        /// the same index i as their tables, so generateDiffMaskTables must return an array aligned
        /// with confTables. Any kind that is not found leaves its slot null, which
        /// PREPARE_DOWNCONFTABLES then rejects.
        /// </summary>
        private void prepareSpecificTables(Settings_v2 settings)
        {
            //prepare tables
            this.confTables = DeviceConfigurationTables.generateTables(
                settings, false); //not TT
            diffMaskTables = DeviceConfigurationTables.generateDiffMaskTables(
                confTables, settings.lastFlush);

            //copy chip-specific tables and undeclared specific ConfTables into this.confTables
            if (!confTables.Equals(null))
            {
                // For an empty table set, the fields keep the arrays returned by the generators,
                // and the four-slot check in PREPARE_DOWNCONFTABLES fails on length.
                if (!confTables.Length.Equals(0))
                {
                    //1. create return array with those numb
                    DeviceConfigurationTables.ConfigurationTable[] ret
                        = new DeviceConfigurationTables.ConfigurationTable[4];
                    DeviceConfigurationTables.ConfigurationTable[] retMask
                        = new DeviceConfigurationTables.ConfigurationTable[4];

                    //2. assign values
                    DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_activeChip = null;
                    DeviceConfigurationTables.RXconfigTable RXconfTable = null;
                    DeviceConfigurationTables.chipIDsTable chipIDsTable = null;

                    DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_idleChip = null;

                    DeviceConfigurationTables.ConfigurationTable maskRXconfigTable = null;
                    DeviceConfigurationTables.ConfigurationTable maskChipIDs = null;
                    for (int i = 0; i < confTables.Length; i++)
                    {
                        //chip specific ConfigurationTables
                        if (confTables[i] is DeviceConfigurationTables.DeviceInfoTable)
                        {
                            // The first DeviceInfoTable goes to the active-chip slot and each
                            // later one overwrites the idle-chip slot. With three device info
                            // tables, the third one ends up in slot 3.
                            if (deviceInfoTable_activeChip == null)
                            {
                                deviceInfoTable_activeChip = confTables[i] as DeviceConfigurationTables.DeviceInfoTable;
                            }
                            else
                            {
                                deviceInfoTable_idleChip = confTables[i] as DeviceConfigurationTables.DeviceInfoTable;
                            }
                        }
                        else if (confTables[i] is DeviceConfigurationTables.RXconfigTable)
                        {
                            RXconfTable = confTables[i] as DeviceConfigurationTables.RXconfigTable; ;
                            maskRXconfigTable = diffMaskTables[i];
                        }
                        else if (confTables[i] is DeviceConfigurationTables.chipIDsTable)
                        {
                            chipIDsTable = confTables[i] as DeviceConfigurationTables.chipIDsTable;
                            maskChipIDs = diffMaskTables[i];
                        }
                    }

                    //3. do assignation
                    ret[0] = deviceInfoTable_activeChip;
                    ret[1] = RXconfTable;
                    ret[2] = chipIDsTable;
                    ret[3] = deviceInfoTable_idleChip;
                    this.confTables = ret;

                    // Slots 0 and 3 of the mask array stay null, so prepareDownloadFSMsAndStep
                    // always downloads both device info tables whole.
                    retMask[1] = maskRXconfigTable;
                    retMask[2] = maskChipIDs;
                    this.diffMaskTables = retMask;
                }
            }
        }

        /// <summary>
        /// Rebuilds lastFlush from the current settings, then replaces each chip-specific entry
        /// with the instance that was just downloaded, matched by type in array order. It relies on
        /// the confTables layout from prepareSpecificTables and runs only after all downloads
        /// succeed, because PREPARE_DOWNCONFTABLES set lastFlush to null.
        /// </summary>
        private void saveSpecificTablesIntoLastFlush
            (
             Settings_v2 settings
            )
        {
            //generate deviceInfo table
            settings.lastFlush = DeviceConfigurationTables.generateTables(settings, false); //not TT
            //copy chip-specific tables into ConfigurationTable
            DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_activeChip
                = confTables[0] as DeviceConfigurationTables.DeviceInfoTable;
            DeviceConfigurationTables.RXconfigTable RXconfTable
                = confTables[1] as DeviceConfigurationTables.RXconfigTable;
            DeviceConfigurationTables.chipIDsTable chipIDsTable
                = confTables[2] as DeviceConfigurationTables.chipIDsTable;
            DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_idleChip
                = confTables[3] as DeviceConfigurationTables.DeviceInfoTable;
            
            //save into temporary settings
            bool isActiveChip = false;
            for (int i = 0; i < settings.lastFlush.Length; i++)
            {
                if (settings.lastFlush[i] is DeviceConfigurationTables.DeviceInfoTable)
                {
                    // The first DeviceInfoTable in lastFlush receives the active-chip table; every
                    // later one receives the idle-chip table, mirroring the order used in
                    // prepareSpecificTables.
                    if (!isActiveChip)
                    {
                        settings.lastFlush[i] = deviceInfoTable_activeChip;
                        isActiveChip = true;
                    }
                    else
                    {
                        settings.lastFlush[i] = deviceInfoTable_idleChip;
                    }
                }
                else if (settings.lastFlush[i] is DeviceConfigurationTables.RXconfigTable)
                {
                    settings.lastFlush[i] = RXconfTable;
                }
                else if (settings.lastFlush[i] is DeviceConfigurationTables.chipIDsTable)
                {
                    settings.lastFlush[i] = chipIDsTable;
                }
            } //for (int i = 0; i < settings.lastFlush.Length; i++)
        }


        /// <summary>
        /// Implements the Finite State Machine of the process 'download chips ID'.
        /// Call this function repeatedly until the process is finished.
        /// And call ImageHelper.DownloadBuffer() for every cycle if it is called from Hawk Plug-In.
        /// [Caution: this function does not finish because it has to wait
        /// for the download process to be finished.]
        /// </summary>
        /// <param name="isCalledByHawkPlugIn">TRUE if this function is called from Hawk Plug-In.</param>
        /// <param name="helper">When this Function is called from Hawk Plug-In, the ImageHelper has to be supplied.</param>
        /// <param name="dialog">When this Function is called from Hawk Plug-In, the dialog must be NULL.</param>
        /// <param name="settings">Has to be supplied.</param>
        /// <param name="isOk_out">if true, everything was well.</param>
        /// <param name="errMsg">has a message in case of error, or should be empty otherwise.</param>
        /// <returns>Returns TRUE when process should finish.</returns>
        public bool doFSM(bool isCalledByHawkPlugIn, EIBA.DownloadImageHelper.ImageHelper helper,
                          configuration dialog, Settings_v2 settings,
                          out bool isOk_out, out string errMsg, out int progressPercent)
        {
            //for download
            int innerStepProgressPercent = 0;

            // errMsg is reset on every call, so a message set in one step is returned only from
            // that call. For example, an import failure is reported once, and the next call
            // (STOPDIAGMODE_INIT) returns an empty string, so callers must capture it when it
            // appears.
            errMsg = "";


            //declare _BusProcess1_inner_... properties
            BusProcesses.BusProcesses.declareProperties(helper);


            // The Hawk plug-in path is refused outright: it queues a connect procedure, marks the
            // process as failed and ended, and returns before fsmStep is read or changed.
            if (isCalledByHawkPlugIn)
            {
                helper.AddProcedure(EIBA.DownloadImageHelper.Procedure.CreateConnectProcedure());
                this.isOk = false;
                this.hasEnded = true;
                errMsg = "Cannot be called from a Hawk plug-in!";

                isOk_out = isOk;
                progressPercent = 0;

                return true;
            } //if(isCalledByHawkPlugIn)


            // Each call runs exactly one case, then hands the procedures queued in that call to
            // the interpreter before computing progress.
            switch (fsmStep)
            {
                case FSMsteps.INI:
                    // With no earlier flush, no bus procedure is queued; the next call reaches the
                    // default branch and ends the process.
                    if (settings.lastFlush == null)
                    {
                        isOk = false;
                        errMsg = settings.KNXENOdeviceName + " has never been programmed before!";
                        this.fsmStep = FSMsteps.END;
                    }
                    else
                    {
                        // init() clears isOk and hasEnded from any earlier run; the fsmStep it
                        // sets is overwritten below.
                        this.init();

                        //prepare DeviceInfo table to import
                        deviceInfoTable_bin_inDevice = new DeviceConfigurationTables.DeviceInfoTable();

                        //find DeviceInfo table in settings.lastFlush
                        deviceInfoTable_lastFlush = findDeviceInfoTable_lastFlush(settings);
                        // Without a stored device info table there is nothing to compare
                        // timestamps against, so the process ends before connecting.
                        if (deviceInfoTable_lastFlush == null)
                        {
                            errMsg = "Last configuration downloaded could not be obtained!";
                            isOk = false;
                            this.fsmStep = FSMsteps.END;
                        }
                        else
                        {
                            //procedure
                            helper.AddProcedure(EIBA.DownloadImageHelper.Procedure.CreateConnectProcedure());

                            this.fsmStep = FSMsteps.STARTDIAGMODE_INIT;
                        }
                    } //if (settings.lastFlush == null)
                    break;

                case FSMsteps.STARTDIAGMODE_INIT:
                    this.startDiagModeFSM = new StartDiagnosisModeFSM();
                    this.fsmStep = FSMsteps.STARTDIAGMODE_FSM;
                    break;
                case FSMsteps.STARTDIAGMODE_FSM:
                    bool startDiagMode_isOk;
                    // While the sub-machine returns false the step stays the same, so this case
                    // runs again on the next call.
                    if (this.startDiagModeFSM.doFSM(
                                                     helper
                                                    , settings
                                                    , out startDiagMode_isOk
                                                    , out innerStepProgressPercent))
                    {
                        if (startDiagMode_isOk)
                        {
                            // isOk first becomes true here; any exit before this point leaves it
                            // false.
                            this.isOk = true;
                            this.fsmStep = FSMsteps.IMPORT_DEVICEINFO_INIT;
                        }
                        else
                        {
                            isOk = false;
                            this.fsmStep = FSMsteps.END;
                        }
                    } //if (this.startDiagModeFSM.doFSM...
                    break;

                case FSMsteps.IMPORT_DEVICEINFO_INIT:
                    this.importDeviceInfoTableFSM
                        = new UploadConfigurationTableFSM(
                             this.deviceInfoTable_bin_inDevice);
                    this.fsmStep = FSMsteps.IMPORT_DEVICEINFO_FSM;
                    break;
                case FSMsteps.IMPORT_DEVICEINFO_FSM:
                    bool import_DeviceInfoTable_isOk;
                    DeviceConfigurationTables.ConfigurationTable dummy_cT = null;
                    if (this.importDeviceInfoTableFSM.doFSM(
                                                     helper
                                                     , out import_DeviceInfoTable_isOk
                                                     , out dummy_cT
                                                     , out innerStepProgressPercent))
                    {
                        if (import_DeviceInfoTable_isOk)
                        {
                            // The placeholder is replaced by the table that was read; if the
                            // upload returned another table type, the cast yields null.
                            this.deviceInfoTable_bin_inDevice = dummy_cT as DeviceConfigurationTables.DeviceInfoTable;
                            this.fsmStep = FSMsteps.CHECK_TIMESTAMP;
                        }
                        else
                        {
                            this.isOk = false;
                            errMsg = "'" + deviceInfoTable_bin_inDevice.name + "' table could not be imported!";
                            // Failures after diagnosis mode has started go through
                            // STOPDIAGMODE_INIT rather than straight to END, so the stop procedure
                            // is still run.
                            this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    } //if (this.importDeviceInfoTableFSM.doFSM...
                    break;

                case FSMsteps.CHECK_TIMESTAMP:
                    // On a mismatch, errMsg is filled by compare_timeStamps and the process goes
                    // through STOPDIAGMODE_INIT.
                    if (DeviceConfigurationTables.compare_timeStamps(
                            this.deviceInfoTable_lastFlush, this.deviceInfoTable_bin_inDevice, out errMsg))
                    {
                        this.fsmStep = FSMsteps.PREPARE_DOWNCONFTABLES;
                    }
                    else
                    {
                        isOk = false;
                        this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    }
                    break;

                case FSMsteps.PREPARE_DOWNCONFTABLES:
                    // prepareSpecificTables overwrites confTables and diffMaskTables; the checks
                    // below need all four slots filled.
                    prepareSpecificTables(settings);
                    if (!confTables.Equals(null))
                    {
                        //tables generated
                        if (confTables.Length.Equals(4)
                         && confTables[0] != null
                         && confTables[1] != null
                         && confTables[2] != null
                         && confTables[3] != null
                           )
                        {
                            //erase last flash so it is ready to receive new info with the possible previous read info
                            settings.lastFlush = null;

                            //assign default values
                            this.currentConfTable = 0;
                            // Starts with slot 0 and picks the whole-table or diff machine for it.
                            this.prepareDownloadFSMsAndStep();
                        }
                        else
                        {
                            //assign fail values

                            this.isOk = false;
                            this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                            errMsg = "Configuration tables to be downloaded has not been properly generated!";
                        }
                    }
                    else
                    {
                        //tables not generated

                        isOk = false;
                        fsmStep = FSMsteps.END;
                        errMsg = "Configuration tables to be downloaded has not been properly generated!";
                    }

                    break;

                case FSMsteps.DOWNCONFTABLE_FSM:
                    bool downConfTable_isOk;
                    if (this.downConfTableFSM.doFSM(
                                              helper
                                            , settings
                                            , out downConfTable_isOk
                                            , out innerStepProgressPercent))
                    {
                        if (downConfTable_isOk)
                        {
                            this.isOk = true;
                            // Moves to the next slot. With four tables, success on index 3 makes
                            // this 4, and UPDATE_SETTINGS follows.
                            this.currentConfTable++;
                            if (this.currentConfTable >= this.confTables.Length)
                            {
                                this.fsmStep = FSMsteps.UPDATE_SETTINGS;
                            }
                            else
                            {
                                this.prepareDownloadFSMsAndStep();
                            }
                        }
                        else
                        {
                            isOk = false;
                            this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    } //if (this.downConfTableFSM.doFSM...

                    break;

                case FSMsteps.DOWNCONFTABLE_DIFFS_FSM:
                    bool downConfTableDiffs_isOk;
                    // Same flow as DOWNCONFTABLE_FSM, but for a table sent together with its diff
                    // mask.
                    if (this.downConfTableDiffsFSM.doFSM(
                                              helper
                                            , settings
                                            , out downConfTableDiffs_isOk
                                            , out innerStepProgressPercent))
                    {
                        if (downConfTableDiffs_isOk)
                        {
                            this.isOk = true;
                            this.currentConfTable++;
                            if (this.currentConfTable >= this.confTables.Length)
                            {
                                this.fsmStep = FSMsteps.UPDATE_SETTINGS;
                            }
                            else
                            {
                                this.prepareDownloadFSMsAndStep();
                            }
                        }
                        else
                        {
                            isOk = false;
                            this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    } //if (this.downConfTableDiffsFSM.doFSM...

                    break;

                case FSMsteps.UPDATE_SETTINGS:
                    // The order matters: lastFlush is rebuilt with the downloaded tables first,
                    // then updateSettingsAfterFlush receives the same confTables.
                    saveSpecificTablesIntoLastFlush(settings);
                    DeviceConfigurationTables.updateSettingsAfterFlush(settings, confTables, false);
                    this.fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    break;

                // Reached on success from UPDATE_SETTINGS and on every failure after diagnosis
                // mode started.
                case FSMsteps.STOPDIAGMODE_INIT:
                    this.stopDiagModeFSM = new StopDiagnosisModeFSM();
                    this.fsmStep = FSMsteps.STOPDIAGMODE_FSM;
                    break;
                case FSMsteps.STOPDIAGMODE_FSM:
                    bool stopDiagMode_isOk;
                    if (this.stopDiagModeFSM.doFSM(
                                                     helper
                                                    , settings
                                                    , out stopDiagMode_isOk
                                                    , out innerStepProgressPercent))
                    {
                        // The stop result can only lower isOk; a successful stop keeps whatever
                        // earlier steps set.
                        if (stopDiagMode_isOk)
                        {
                            this.fsmStep = FSMsteps.END;
                        }
                        else
                        {
                            isOk = false;
                            this.fsmStep = FSMsteps.END;
                        }
                    } //if (this.stopDiagModeFSM.doFSM...
                    break;

                // This branch covers END. Each call made while in END queues another disconnect
                // procedure and returns true.
                default:
                    //wait for finish disconnection and complete disconnection FSM
                    helper.AddProcedure(EIBA.DownloadImageHelper.Procedure.CreateDisconnectProcedure());
                    this.hasEnded = true;
                    break;
            } //switch(fsmStep)


            if (isCalledByHawkPlugIn)
            {
                //wait for finish disconnection and complete disconnection FSM
                helper.AddProcedure(EIBA.DownloadImageHelper.Procedure.CreateDisconnectProcedure());
            }

            //
            //call dialog boxes....if user is trusted from that bus process, go proceesing else close
            //
            if (!isCalledByHawkPlugIn)
            {
                // The interpreter runs this call's queued procedures against the dialog. A false
                // result ends the process with failure at whatever step was reached.
                if (!JaldeLor.BusProcesses.BusProcessesInterpreter
                    .interpretProcedures(dialog, helper))
                {
                    //user rejected -> close and return
                    this.isOk = false;
                    this.hasEnded = true;
                }
            } //if (isCalled...)


            // The progress range for the current step is [its min, next step's min]. Both download
            // states get {17, 92}, because DOWNCONFTABLE_FSM skips the diffs entry and
            // UPDATE_SETTINGS starts at 92. fsmStep here is the value after this call's
            // transition.
            progressPercent = Percentage.RescaleWithinLimits(this.getStepProgressPercentLimits(fsmStep),
                                                             this.processInnerStepProgressPercent (innerStepProgressPercent));

            //return values
            isOk_out = this.isOk;
            return this.hasEnded;
        } //public bool doFSM(...)


        #region progress percent order
        /// <summary>
        /// Only in the two download states does the inner percent get mapped into the slice for the
        /// current table, so progress keeps rising across tables. Once hasEnded is set, the inner
        /// value is forced to 100.
        /// </summary>
        private int processInnerStepProgressPercent(int innerStepProgressPercent)
        {
            if (fsmStep == FSMsteps.DOWNCONFTABLE_FSM || fsmStep == FSMsteps.DOWNCONFTABLE_DIFFS_FSM)
            {
                // Integer division: four tables give slices of 25, so table index 2 gets {50, 75};
                // with three tables the slice is 33 and the last one ends at 99.
                int singleJump = 100 / this.confTables.Length;
                int initEachProg = this.currentConfTable * singleJump;
                int limitEachProg = initEachProg + singleJump;
                int[] lims = { initEachProg, limitEachProg };
                innerStepProgressPercent = Percentage.RescaleWithinLimits(lims, innerStepProgressPercent);
            }
            if (hasEnded)
            {
                innerStepProgressPercent = 100;
            }
            return innerStepProgressPercent;
        } //private int processInnerStepProgressPercent(int innerStepProgressPercent)
        /// <summary>
        /// Lower progress bound of each step. The gap to the next step's bound is that step's
        /// share; for example, IMPORT_DEVICEINFO_FSM runs from 6 to 15.
        /// </summary>
        private int getStepProgressPercentMin(FSMsteps step)
        {
            //prepare active order
            int proportion = 0;

            switch (step)
            {
                case FSMsteps.INI:
                    proportion = 0;
                    break;


                case FSMsteps.STARTDIAGMODE_INIT:
                    proportion = 1;
                    break;
                case FSMsteps.STARTDIAGMODE_FSM:
                    proportion = 2;
                    break;

                case FSMsteps.IMPORT_DEVICEINFO_INIT:
                    proportion = 5;
                    break;
                case FSMsteps.IMPORT_DEVICEINFO_FSM:
                    proportion = 6;
                    break;

                case FSMsteps.CHECK_TIMESTAMP:
                    proportion = 15;
                    break;

                case FSMsteps.PREPARE_DOWNCONFTABLES:
                    proportion = 16;
                    break;

                case FSMsteps.DOWNCONFTABLE_FSM:
                // Both download states share 17 because they alternate per table within one range
                // that ends at 92.
                case FSMsteps.DOWNCONFTABLE_DIFFS_FSM:
                    proportion = 17;
                    break;

                case FSMsteps.UPDATE_SETTINGS:
                    proportion = 92;
                    break;


                case FSMsteps.STOPDIAGMODE_INIT:
                    proportion = 93;
                    break;
                case FSMsteps.STOPDIAGMODE_FSM:
                    proportion = 96;
                    break;


                case FSMsteps.END:
                    proportion = 99;
                    break;

                default:
                    break;
            } //switch (step)

            return proportion;
        }
        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            // The next step's minimum becomes this step's maximum; for example, STARTDIAGMODE_FSM
            // gets {2, 5}.
            FSMsteps nextStep = step + 1;
            if(step.Equals(FSMsteps.DOWNCONFTABLE_FSM))
            {
                nextStep++; //jump over DOWNCONFTABLE_DIFFS_FSM
            }

            int min = 69, max = 99;

            // Values outside the enum range give fixed limits: {0, 0} below INI and {100, 100}
            // past END.
            if ((int)step < 0)
            {
                min = 0; max = 0;
            }
            else if ((int)step > (int)FSMsteps.END)
            {
                min = 100; max = 100;
            }
            else
            {
                min = getStepProgressPercentMin(step);
                max = getStepProgressPercentMin(nextStep);
            }

            int[] ret = { min, max };
            return ret;
        } //private int[] getStepProgressPercentLimits(FSMsteps step)
        #endregion


        /// <summary>
        /// Picks the whole-table machine when the current slot has no mask, and the diff machine
        /// with table and mask otherwise. With the layout from prepareSpecificTables, slots 0 and 3
        /// are always sent whole; slots 1 and 2 are sent as diffs whenever a mask was generated.
        /// </summary>
        private void prepareDownloadFSMsAndStep()
        {
            if (this.diffMaskTables[this.currentConfTable] == null)
            {
                this.downConfTableFSM
                    = new DownloadConfigurationTableFSM(this.confTables[this.currentConfTable]);
                fsmStep = FSMsteps.DOWNCONFTABLE_FSM;
            }
            else
            {
                this.downConfTableDiffsFSM
                    = new DownloadConfigurationTableDiffsFSM(
                        this.confTables[this.currentConfTable],
                            this.diffMaskTables[this.currentConfTable]);
                fsmStep = FSMsteps.DOWNCONFTABLE_DIFFS_FSM;
            }
        }


    } //public class DownloadChipIDsFSM
}
