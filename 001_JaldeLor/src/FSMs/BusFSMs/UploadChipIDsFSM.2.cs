/*
 * Reads chip-ID data back from a device and stores it in the settings, as a state machine that
 * advances at most one step per doFSM call. The run starts diagnosis mode, uploads the device-info
 * table and checks its timestamp against the copy kept from the last flush. It then uploads the RX
 * configuration table, derives a chip-ID table from it, uploads that, copies the used chip IDs
 * into the settings channels and stops diagnosis mode. Each call queues bus procedures on the
 * helper and runs them through the procedure interpreter, and tables and sub-machines live in
 * fields between calls.
 */
using System.Linq;
using System.Windows.Forms;

using JaldeLor;
using JaldeLor.Model;
using JaldeLor.Tools;
using JaldeLor.Properties;
using EIBA.DownloadImageHelper;

namespace JaldeLor.FSMs.BusFSMs
{
    public class UploadChipIDsFSM
    {
        /// <summary>
        /// Steps are listed in run order, and getStepProgressPercentLimits takes step + 1 as the
        /// following step. A new step must therefore be inserted where it runs, with END kept last.
        /// END has no case in doFSM and is handled by the default branch.
        /// </summary>
        enum FSMsteps { INI, STARTDIAGMODE_INIT, STARTDIAGMODE_FSM,
                        IMPORT_DEVICEINFO_INIT, IMPORT_DEVICEINFO_FSM, CHECK_TIMESTAMP, 
                        IMPORT_RXCONFIG_INIT, IMPORT_RXCONFIG_FSM, PROCESS_RXCONFIG,  
                        IMPORT_CHIPIDSTABLE_INIT, IMPORT_CHIPIDSTABLE_FSM,
                        UPDATE_SETTINGS, STOPDIAGMODE_INIT, STOPDIAGMODE_FSM,  END };
        /// <summary>
        /// Survives between doFSM calls; each call executes the case for this value and may move it
        /// on.
        /// </summary>
        private FSMsteps fsmStep = FSMsteps.INI;

        /// <summary>
        /// Each sub-machine is created in its *_INIT step, then driven once per call in the
        /// matching *_FSM step until its own doFSM reports it has ended.
        /// </summary>
        StartDiagnosisModeFSM startDiagModeFSM;

        UploadConfigurationTableFSM importDeviceInfoTableFSM;
        UploadConfigurationTableFSM importRxConfigTableFSM;
        UploadConfigurationTableFSM importChipIDsTableFSM;
     

        StopDiagnosisModeFSM stopDiagModeFSM;

        /// <summary>
        /// Starts as an empty template passed to the upload sub-machine and is replaced by the
        /// table that sub-machine returns.
        /// </summary>
        DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_bin_inDevice;
        /// <summary>
        /// Newest device-info table stored at the last flush; CHECK_TIMESTAMP compares the uploaded
        /// table against it.
        /// </summary>
        DeviceConfigurationTables.DeviceInfoTable deviceInfoTable_lastFlush;

        /// <summary>
        /// Built in IMPORT_RXCONFIG_INIT with empty rows for some channels, then replaced by the
        /// uploaded table, whose rxConfigRows later receive the decoded flags.
        /// </summary>
        DeviceConfigurationTables.RXconfigTable rxConfigTable_bin_inDevice;

        DeviceConfigurationTables.chipIDsTable chipIDsTable_bin_inDevice;

        /// <summary>
        /// isOk is reported through isOk_out and hasEnded is doFSM's return value. isOk turns true
        /// only once diagnosis mode has started, and any later failure clears it.
        /// </summary>
        bool isOk = false;
        bool hasEnded = false;

        public UploadChipIDsFSM() { init(); }

        private void init() 
        {
            isOk = false; hasEnded = false;
            fsmStep = FSMsteps.INI; 
        }
        /// <summary>
        /// Walks lastFlush from the newest entry back and returns the first device-info table whose
        /// first row has byte 4 equal to 1, or null if none does. lastFlush must not be null, and
        /// that row must hold at least five bytes. For entries [A with byte 4 = 1, B with byte 4 =
        /// 0], B is skipped and A is returned.
        /// </summary>
        public static DeviceConfigurationTables.DeviceInfoTable findDeviceInfoTable_lastFlush(Settings_v2 settings) 
        {
            DeviceConfigurationTables.DeviceInfoTable DeviceInfoTable_lastFlush = null; ;
            for (int i = (settings.lastFlush.Length - 1); i >= 0; i--)
            {
                if (settings.lastFlush[i] is DeviceConfigurationTables.DeviceInfoTable)
                {
                    if (settings.lastFlush[i].rows[0].dataBytes[4] == 1)
                    {
                        DeviceInfoTable_lastFlush = (DeviceConfigurationTables.DeviceInfoTable)settings.lastFlush[i];
                        break;
                    }
                }
            }
            return DeviceInfoTable_lastFlush;
        }
        /// <summary>
        /// Builds a new chip-ID table and decodes two bit fields of each RX configuration row into
        /// rxConfigRows[r]; rows under ten bytes get an empty chip-ID row instead. The top five
        /// bits of byte 0 (mask 0xF8) set rpsInvertedFlags, flag 0 from bit 7. The low five bits of
        /// byte 9 (mask 0x1F) set chipIDs[c].Used, chip 0 from bit 4. For byte 9 = 0x05, masks 0x10
        /// and 0x08 miss, 0x04 hits, 0x02 misses and 0x01 hits, so chips 2 and 4 are used. Both
        /// tables share the index r, so their row counts must match.
        /// </summary>
        private void processRxConfigTableAndCreateChipIDsTable()
        {
            chipIDsTable_bin_inDevice = new DeviceConfigurationTables.chipIDsTable();
            byte mask0, mask1;
            for (int r = 0; r < rxConfigTable_bin_inDevice.rows.Length; r++)
            {
                if (rxConfigTable_bin_inDevice.rows[r].dataBytes.Length < 10)
                {                       
                    chipIDsTable_bin_inDevice.rows[r].dataBytes = new byte[0];                              
                }
                else
                  {
                      mask0 = 0x80;
                      byte databyte0 = (byte)(rxConfigTable_bin_inDevice.rows[r].dataBytes[0] & 0xF8);
                      for (int c = 0; c < rxConfigTable_bin_inDevice.rxConfigRows[r].rpsInvertedFlags.Length; c++)
                      {
                          int bit = databyte0 & (mask0 >> c);
                          if (bit > 0) rxConfigTable_bin_inDevice.rxConfigRows[r].rpsInvertedFlags[c] = true;
                          else rxConfigTable_bin_inDevice.rxConfigRows[r].rpsInvertedFlags[c] = false;
                      }

                      mask1 = 0x10;
                      byte databyte1 = (byte)(rxConfigTable_bin_inDevice.rows[r].dataBytes[9] & 0x1F);
                      for (int c = 0; c < rxConfigTable_bin_inDevice.rxConfigRows[r].chipIDs.Length; c++)
                      {
                          int bit = databyte1 & (mask1 >> c);
                          if (bit > 0) rxConfigTable_bin_inDevice.rxConfigRows[r].chipIDs[c].Used = true;
                          else rxConfigTable_bin_inDevice.rxConfigRows[r].chipIDs[c].Used = false;
                      }

                      // With no chip bit set, the chip-ID row is emptied as well.
                      if (databyte1 == 0) chipIDsTable_bin_inDevice.rows[r].dataBytes = new byte[0];
                 }
            }
        }
        /// <summary>
        /// Runs one step and returns true once the run has ended, so the caller keeps calling until
        /// then. errMsg is reset on every call, so a message appears only on the call whose step
        /// sets it. That call comes before the one that returns true, so the caller must keep the
        /// message. progressPercent reports overall progress.
        /// </summary>
        public bool doFSM(bool isCalledByHawkPlugIn,
                ImageHelper helper, configuration dialog,
                Settings_v2 settings,
                out bool isOk_out, out string errMsg, out int progressPercent)
        {
            int stepProgressPercent = 0; errMsg = "";
           
            BusProcesses.BusProcesses.declareProperties(helper);
            
            // A Hawk plug-in caller is refused at once: a connect is queued, the run is reported
            // as ended and failed, and fsmStep is left unchanged.
            if (isCalledByHawkPlugIn)
            {
                helper.AddProcedure(Procedure.CreateConnectProcedure());//avoid not exit after procedure
                isOk = false; hasEnded = true;
                errMsg = "Cannot be called from a Hawk plug-in!";
                isOk_out = isOk; progressPercent = 0;
                return hasEnded;
            }

            switch (fsmStep)
            {
                // Without lastFlush there is nothing to compare against, so the run goes straight
                // to END. Diagnosis mode was never started, so no stop steps are needed, and the
                // next call takes the default branch and ends.
                case FSMsteps.INI:
                    if (settings.lastFlush == null)
                    {
                        isOk = false;
                        errMsg = settings.KNXENOdeviceName + " has never been programmed before!";
                        fsmStep = FSMsteps.END;
                    }
                    else
                    {
                        init();
                        deviceInfoTable_bin_inDevice = new DeviceConfigurationTables.DeviceInfoTable();
                        deviceInfoTable_lastFlush = findDeviceInfoTable_lastFlush(settings);
                        if (deviceInfoTable_lastFlush == null)
                        {
                            errMsg = "Last configuration downloaded could not be obtained!";
                            isOk = false;
                            fsmStep = FSMsteps.END;
                        }
                        else
                        {
                            // This connect pairs with the disconnect queued in the default branch
                            // once END is reached.
                            helper.AddProcedure(Procedure.CreateConnectProcedure());//avoid not exit after procedure
                            fsmStep = FSMsteps.STARTDIAGMODE_INIT;
                        }
                    }

                    
                    break;
                case FSMsteps.STARTDIAGMODE_INIT:
                    startDiagModeFSM = new StartDiagnosisModeFSM();
                    fsmStep = FSMsteps.STARTDIAGMODE_FSM;
                    break;
                // The sub-machine's return value says whether it has ended, and its out flag
                // whether it succeeded; while it returns false, this step repeats on the next
                // call. A failed start goes straight to END, since diagnosis mode was never
                // entered.
                case FSMsteps.STARTDIAGMODE_FSM:
                    bool startDiagModeIsfinished;
                    if (startDiagModeFSM.doFSM(helper, settings, out startDiagModeIsfinished, out stepProgressPercent))
                    {
                        if (startDiagModeIsfinished)
                        {
                            isOk = true;
                            fsmStep = FSMsteps.IMPORT_DEVICEINFO_INIT;
                        }
                        else
                        {
                            isOk = false;
                            fsmStep = FSMsteps.END;
                        }
                    }
                    break;
                case FSMsteps.IMPORT_DEVICEINFO_INIT:
                    importDeviceInfoTableFSM = new UploadConfigurationTableFSM(deviceInfoTable_bin_inDevice);
                    fsmStep = FSMsteps.IMPORT_DEVICEINFO_FSM;
                    break;
                // On success, the template is replaced by the uploaded table through an as cast,
                // which yields null for any other table type. On failure, the run leaves through
                // the stop steps, and the message uses the template's name.
                case FSMsteps.IMPORT_DEVICEINFO_FSM:
                    bool importDeviceInfoTableIsFinished;
                    DeviceConfigurationTables.ConfigurationTable table_inIBOX = null;
                    if (importDeviceInfoTableFSM.doFSM(helper, out importDeviceInfoTableIsFinished, out table_inIBOX, out stepProgressPercent))
                    {
                        if (importDeviceInfoTableIsFinished)
                        {
                            deviceInfoTable_bin_inDevice = table_inIBOX as DeviceConfigurationTables.DeviceInfoTable;
                            fsmStep = FSMsteps.CHECK_TIMESTAMP;
                        }
                        else
                        {
                            isOk = false;
                            errMsg = "'" + deviceInfoTable_bin_inDevice.name + "' table could not be imported!";
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    }
                    break;
                case FSMsteps.CHECK_TIMESTAMP:
                    // A mismatch goes through the stop steps, so diagnosis mode is left before the
                    // run ends; compare_timeStamps fills errMsg.
                    if (DeviceConfigurationTables.compare_timeStamps(deviceInfoTable_lastFlush, deviceInfoTable_bin_inDevice, out errMsg))
                    {
                        fsmStep = FSMsteps.IMPORT_RXCONFIG_INIT;
                    }
                    else
                    {
                        isOk = false;
                        fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    }
                    break;


                // Channels missing from settings, or created after the last flush, get empty rows
                // before the upload starts.
                case FSMsteps.IMPORT_RXCONFIG_INIT:
                    rxConfigTable_bin_inDevice = new DeviceConfigurationTables.RXconfigTable();
                    for (short channelIndex = 0; channelIndex < rxConfigTable_bin_inDevice.rows.Length; channelIndex++)
                    {
                        SettingChannel_v2 channel = settings.get_channel_v2(false, channelIndex);
                        if (channel == null || channel.createdAfterLastFlush)
                            rxConfigTable_bin_inDevice.rows[channelIndex].dataBytes = new byte[0];
                    }
                    importRxConfigTableFSM = new UploadConfigurationTableFSM(rxConfigTable_bin_inDevice);
                    fsmStep = FSMsteps.IMPORT_RXCONFIG_FSM;
                    break;
                case FSMsteps.IMPORT_RXCONFIG_FSM:
                    bool importRxConfigTableIsFinished;
                    DeviceConfigurationTables.ConfigurationTable table_inIBOX2 = null;
                    if (importRxConfigTableFSM.doFSM(helper, out importRxConfigTableIsFinished, out table_inIBOX2, out stepProgressPercent))
                    {
                        if (importRxConfigTableIsFinished)
                        {
                            rxConfigTable_bin_inDevice = table_inIBOX2 as DeviceConfigurationTables.RXconfigTable;
                            fsmStep = FSMsteps.PROCESS_RXCONFIG;
                        }
                        else
                        {
                            isOk = false;
                            errMsg = "'" + rxConfigTable_bin_inDevice.name + "' table could not be imported!";
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    }
                    break;
                // Runs within a single call; decoding only updates the tables in memory and queues
                // no bus procedure.
                case FSMsteps.PROCESS_RXCONFIG:
                    processRxConfigTableAndCreateChipIDsTable();                    

                    fsmStep = FSMsteps.IMPORT_CHIPIDSTABLE_INIT;
                    break;
                case FSMsteps.IMPORT_CHIPIDSTABLE_INIT:
                    // The table built in PROCESS_RXCONFIG is the template, so the rows emptied
                    // there are part of what is passed in.
                    importChipIDsTableFSM = new UploadConfigurationTableFSM(chipIDsTable_bin_inDevice);
                    fsmStep = FSMsteps.IMPORT_CHIPIDSTABLE_FSM;
                    break;
                case FSMsteps.IMPORT_CHIPIDSTABLE_FSM:
                    bool importCHIPIDsTableIsFinished;
                    DeviceConfigurationTables.ConfigurationTable table_inIBOX3 = null;
                    if (importChipIDsTableFSM.doFSM(helper, out importCHIPIDsTableIsFinished, out table_inIBOX3, out stepProgressPercent))
                    {
                        if (importCHIPIDsTableIsFinished)
                        {
                            chipIDsTable_bin_inDevice = table_inIBOX3 as DeviceConfigurationTables.chipIDsTable;
                            fsmStep = FSMsteps.UPDATE_SETTINGS;
                        }
                        else
                        {
                            isOk = false;
                            errMsg = "'" + chipIDsTable_bin_inDevice.name + "' table could not be imported!";
                            fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                        }
                    }
                    break;

                // For each channel present in settings, copies the decoded Used flag of every chip
                // ID and, for a used one, four bytes from its chip-ID row at offset chipIDi *
                // BytesPerChipID. The row must hold the whole slot: with BytesPerChipID = 4, chip
                // 2 reads bytes 8 to 11 and needs twelve bytes. Otherwise the bytes keep their old
                // values while Used is still set. A settings channel must not have more chip IDs
                // than the decoded row.
                case FSMsteps.UPDATE_SETTINGS:
                    SettingChannel_v2 rxChannel;
                    for (int channelIndex = 0; channelIndex < chipIDsTable_bin_inDevice.rows.Length; channelIndex++)
                    {
                        rxChannel = settings.get_channel_v2(false, (short)channelIndex);
                        if (rxChannel == null)
                            continue;
                        for (int chipIDi = 0; chipIDi < rxChannel.chipIDs.Length; chipIDi++)
                        {
                            rxChannel.chipIDs[chipIDi].Used = rxConfigTable_bin_inDevice.rxConfigRows[channelIndex].chipIDs[chipIDi].Used;
                            if (rxChannel.chipIDs[chipIDi].Used)
                            {
                                if (chipIDsTable_bin_inDevice.rows[channelIndex].dataBytes.Length < ((chipIDi * SettingChipID.BytesPerChipID) + SettingChipID.BytesPerChipID))
                                {
                                }
                                else
                                {
                                    rxChannel.chipIDs[chipIDi].Bytes[0] = chipIDsTable_bin_inDevice.rows[channelIndex].dataBytes[(chipIDi * SettingChipID.BytesPerChipID)];
                                    rxChannel.chipIDs[chipIDi].Bytes[1] = chipIDsTable_bin_inDevice.rows[channelIndex].dataBytes[(chipIDi * SettingChipID.BytesPerChipID) + 1];
                                    rxChannel.chipIDs[chipIDi].Bytes[2] = chipIDsTable_bin_inDevice.rows[channelIndex].dataBytes[(chipIDi * SettingChipID.BytesPerChipID) + 2];
                                    rxChannel.chipIDs[chipIDi].Bytes[3] = chipIDsTable_bin_inDevice.rows[channelIndex].dataBytes[(chipIDi * SettingChipID.BytesPerChipID) + 3];
                                   
                                }
                            }
                            // Cleared inside the chip loop, so a channel with no chip IDs keeps
                            // its flag.
                            rxChannel.chipIDsMustBeTransferred = false;
                        }
                    }
                    // A successful run also leaves through the stop steps, so diagnosis mode is
                    // ended.
                    fsmStep = FSMsteps.STOPDIAGMODE_INIT;
                    break;
                case FSMsteps.STOPDIAGMODE_INIT:
                    stopDiagModeFSM = new StopDiagnosisModeFSM();
                    fsmStep = FSMsteps.STOPDIAGMODE_FSM;
                    break;
                // Either outcome goes to END; a failed stop only clears isOk.
                case FSMsteps.STOPDIAGMODE_FSM:
                    bool stopDiagModeFSMisFinished;
                    if (stopDiagModeFSM.doFSM(helper, settings, out stopDiagModeFSMisFinished, out stepProgressPercent))
                    {
                        if (stopDiagModeFSMisFinished) { fsmStep = FSMsteps.END; }
                        else { isOk = false; fsmStep = FSMsteps.END; }
                    }
                    break;
                // Reached with END: queues the disconnect and reports the end.
                default:
                    helper.AddProcedure(Procedure.CreateDisconnectProcedure());
                    hasEnded = true; break;
            }//end switch

            if (isCalledByHawkPlugIn)
                helper.AddProcedure(Procedure.CreateDisconnectProcedure());

            if (!isCalledByHawkPlugIn)//when called by Hawk plugin, the procedure is executed by Hawk
            {
                // If the queued procedures fail to run, the run ends on this call with isOk false,
                // whatever step is pending.
                if (!BusProcesses.BusProcessesInterpreter.interpretProcedures(
                                                                dialog,
                                                                helper))
                {
                    isOk = false; hasEnded = true;
                }
            }

            // Uses fsmStep after this call's transition, so the range belongs to the step that
            // runs next: from its minimum to the next step's minimum, for example 12 to 50 for
            // IMPORT_RXCONFIG_FSM. The sub-machine's percentage is rescaled into that range, or
            // taken as 100 once the run has ended.
            progressPercent = Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep), processInnerStepProgressPercent(stepProgressPercent));
            isOk_out = isOk;

            return hasEnded;
        }
        private int processInnerStepProgressPercent(int innerStepProgressPercent)
        {          
            if (hasEnded) innerStepProgressPercent = 100;
            return innerStepProgressPercent;
        }
        /// <summary>
        /// Fixed start percentages, rising in run order. The RX configuration and chip-ID uploads
        /// get the widest spans, 12 to 50 and 52 to 92.
        /// </summary>
        private int getStepProgressPercentMin(FSMsteps step)
        {
            int ret = 0;
            switch (step)
            {
                case FSMsteps.INI: ret = 0; break;
                case FSMsteps.STARTDIAGMODE_INIT: ret = 1; break;
                case FSMsteps.STARTDIAGMODE_FSM: ret = 2; break;
                case FSMsteps.IMPORT_DEVICEINFO_INIT: ret = 5; break;
                case FSMsteps.IMPORT_DEVICEINFO_FSM: ret = 6; break;
                case FSMsteps.CHECK_TIMESTAMP: ret = 10; break;
                case FSMsteps.IMPORT_RXCONFIG_INIT: ret = 11; break;
                case FSMsteps.IMPORT_RXCONFIG_FSM: ret = 12; break;
                case FSMsteps.PROCESS_RXCONFIG: ret = 50; break;
                case FSMsteps.IMPORT_CHIPIDSTABLE_INIT: ret = 51; break;
                case FSMsteps.IMPORT_CHIPIDSTABLE_FSM: ret = 52; break;
                case FSMsteps.UPDATE_SETTINGS: ret = 92; break;
                case FSMsteps.STOPDIAGMODE_INIT: ret = 93; break;
                case FSMsteps.STOPDIAGMODE_FSM: ret = 96; break;
                case FSMsteps.END: ret = 99; break;
            }
            return ret;
        }
      
        /// <summary>
        /// Returns {min, max} for a step. Values outside the enum give {0, 0} below INI and {100,
        /// 100} above END.
        /// </summary>
        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            FSMsteps nextStep = (FSMsteps)((int)step + 1);
            int pmin, pmax;
            if ((int)step < (int)FSMsteps.INI)
            {
                pmin = 0; pmax = 0;
            }
            else if ((int)step > (int)FSMsteps.END)
            {
                pmin = 100; pmax = 100;
            }
            else
            {
                pmin = getStepProgressPercentMin(step);
                pmax = getStepProgressPercentMin(nextStep);
            }
            return new int[] { pmin, pmax };
        }
    }    
}
