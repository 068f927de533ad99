/*
 * Runs the ETS device update as a state machine that advances one step per doFSM call, so a caller
 * can keep calling it and display progress between calls. The sequence refreshes the real ETS
 * indexes, unlinks every association, and applies properties to each active communication object
 * in turn. It then hides every remaining object index up to 252, saves the settings, and records
 * whether the database matches the last flushed tables. The cursor fields persist between calls,
 * so each show step resumes where the previous one stopped. lastCo_idx, fed by the show phase,
 * sets where hiding begins.
 */
using EIBA.Interop.EtecDOM;
using JaldeLor.Model;
using JaldeLor.Tools;

namespace JaldeLor.FSMs
{
    public class UpdateETSdeviceFSM
    {
        #region Vars

        /// <summary>
        /// These four fields form the cursor for the walk over all communication objects.
        /// GetNextComObjectInAnyChannel advances them through its ref parameters.
        /// </summary>
        private SettingDevice_v2  currDev;
        private SettingEEP_v2     currEep;
        private SettingChannel_v2 currCh;
        private SettingComObj_v2  currCo;
        private FSMsteps fsmStep   = FSMsteps.INI;
        /// <summary>
        /// Next object index to hide; it starts one past the highest shown index.
        /// </summary>
        private short    hideIdx;
        /// <summary>
        /// Highest real ETS index applied in the show phase. -1 means none yet, so hiding would
        /// start at 0.
        /// </summary>
        private short    lastCo_idx = -1;
        private bool isOk    = false;
        private bool hasEnded= false;
        /// <summary>
        /// Number of active objects shown so far; it feeds only the progress figure.
        /// </summary>
        private int coCount = 0;
        
        #endregion


        #region Private functions

        /// <summary>
        /// Numeric order matters: the progress code compares steps with &lt; and &gt;= and derives
        /// the next step as step + 1.
        /// </summary>
        private enum FSMsteps
        {
            INI = 0x00,

            UPDATE_REALETSINDEXS = 0x01,
            UNLINK_ALLASSOCIATIONS = 0x02,

            SHOW_COMOBJECTS_INIT = 0x03,
            SHOW_COMOBJECTS_LOOP = 0x04,
            HIDE_COMOBJECTS_INIT = 0x05,
            HIDE_COMOBJECTS_LOOP = 0x06,
            SAVE = 0x07,

            END = 0x08
        }
          

        #endregion

        #region Public functions
        
        public UpdateETSdeviceFSM()
        {
            init();
        }
        
        /// <summary>
        /// Resets only the flags and the step. The cursor and counters are cleared later by
        /// SHOW_COMOBJECTS_INIT.
        /// </summary>
        public void init()
        {
            isOk = false;
            hasEnded = false;
            fsmStep = FSMsteps.INI;
        }
        
        /// <summary>
        /// Performs one step and returns true only once a call lands past END. progressPercent is
        /// rescaled into the current step's band, and isOk_out is copied from isOk, which becomes
        /// true once SAVE has completed.
        /// </summary>
        public bool doFSM(configuration dialog, Settings_v2 settings, out bool isOk_out, out int progressPercent)
        {
            switch (fsmStep)
            {
                case FSMsteps.INI:
                    init();
                    fsmStep = FSMsteps.UPDATE_REALETSINDEXS;
                    break;

                case FSMsteps.UPDATE_REALETSINDEXS:
                    Constants.settings.update_realETSindexs(dialog);
                    fsmStep = FSMsteps.UNLINK_ALLASSOCIATIONS;
                    break;

                case FSMsteps.UNLINK_ALLASSOCIATIONS:
                    CommunicationObjectFunctions.unlink_allAssociations(dialog);
                    fsmStep = FSMsteps.SHOW_COMOBJECTS_INIT;
                    break;

                case FSMsteps.SHOW_COMOBJECTS_INIT:
                    coCount = 0;
                    currDev = null;
                    currEep = null;
                    currCh = null;
                    currCo = null;
                    lastCo_idx = -1;
                    fsmStep = FSMsteps.SHOW_COMOBJECTS_LOOP;
                    break;

                case FSMsteps.SHOW_COMOBJECTS_LOOP:
                    // Each call shows at most one active object. The call that finds the walk
                    // exhausted shows nothing and moves on to hiding.
                    if (nextActiveCo() == true)
                    {
                        showComObject(dialog, currDev, currCh, currCo);
                        coCount++;
                    }
                    else
                    {
                        fsmStep = FSMsteps.HIDE_COMOBJECTS_INIT;
                    }
                    break;

                case FSMsteps.HIDE_COMOBJECTS_INIT:
                    // Example: if the highest shown index was 40, hiding covers indexes 41 to 252,
                    // one per call. With nothing shown, it starts at 0.
                    hideIdx = (short)(lastCo_idx + 1);
                    fsmStep = FSMsteps.HIDE_COMOBJECTS_LOOP;
                    break;

                case FSMsteps.HIDE_COMOBJECTS_LOOP:
                    CommunicationObjectFunctions.hide(dialog, hideIdx);
                    hideIdx++;
                    if (hideIdx >= 253)
                        fsmStep = FSMsteps.SAVE;
                    break;

                case FSMsteps.SAVE:

                    DeviceConfigurationTables.ConfigurationTable[] currentTables;
                    currentTables = DeviceConfigurationTables.generateTables(
                        dialog, Constants.settings, false);

                    // ParametersLoaded is set to 0 both when there is no previous flush and when
                    // the newly generated tables differ from it.
                    if (Constants.settings.lastFlush == null ||
                        !DeviceConfigurationTables.configurationTablesAreEqual(
                            currentTables, Constants.settings.lastFlush))
                        Constants._theDevice.ParametersLoaded = 0; // changes in Database are made not saved
                    else
                        Constants._theDevice.ParametersLoaded = -1; // database is same that physical device

                    dialog.write_stdout_line(Properties.Resources.ResourceManager.GetString("text60"));
                    dialog.save_settings_in_DB(Constants._theDevice, Constants.settings);
                    isOk = true;

                    fsmStep = FSMsteps.END;
                    break;

                // END has no case of its own, so the call after SAVE lands here and sets hasEnded.
                // Every later call keeps returning true.
                default:
                    hasEnded = true;
                    break;
            }
            // The limits are taken for the step just entered, not for the one that ran in this
            // call.
            progressPercent =
               Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep), processInnerStepProgressPercent());

            isOk_out = isOk;
            return hasEnded;
        }

        /// <summary>
        /// Advances the cursor until it reaches an active object (returns true with currCo set) or
        /// runs past the last channel (returns false with currCo null). Inactive objects are
        /// skipped within the same call.
        /// </summary>
        private bool nextActiveCo()
        {
            bool retVal = false;
            bool aux = false;
            while (aux == false)
            {
                currCo = SettingComObj_v2.GetNextComObjectInAnyChannel(
                    currCo, ref currCh, ref currEep, ref currDev, Constants.settings);

                if (currCo == null) // end of list
                {
                    aux = true;
                }
                else
                {
                    if (currCo.isActive())
                    {
                        retVal = true;
                        aux = true;
                    }
                    else
                    {
                        // go to next CO in the current channel
                    }
                }
            }

            return retVal;
        }

        #region processShow(...) functions
        /// <summary>
        /// Applies the object's settings to its ETS counterpart with all five apply flags set. It
        /// also raises lastCo_idx when this object's real index is higher.
        /// </summary>
        private void showComObject(configuration dialog, SettingDevice_v2 dev,
        SettingChannel_v2 ch, SettingComObj_v2 co)
        {
            IDeviceCommunicationObject comObj = CommunicationObjectFunctions.get_comObjectRef_any(dialog, co.get_realETSindex());
            ComObjectProps_v2 apProps = new ComObjectProps_v2(dev, ch, co);
            CommunicationObjectFunctions.apply_properties(dialog, apProps, comObj, true, true, true, true, true); // we want to adjust always the COs (even those which 'were not active')

            if (co.get_realETSindex() > lastCo_idx)
            {
                lastCo_idx = co.get_realETSindex();
            }
        }

        /// <summary>
        /// Integer progress within the show or hide phase, measured against a fixed 253 slots; for
        /// example, 50 objects shown gives 100*50/253 = 19. Any other step contributes 0, and the
        /// result is 100 once the machine has ended.
        /// </summary>
        private int processInnerStepProgressPercent()
        {
            int progress = 0;
            if (fsmStep == FSMsteps.SHOW_COMOBJECTS_INIT || fsmStep == FSMsteps.SHOW_COMOBJECTS_LOOP)
                progress = 100*coCount/253;
            else if (fsmStep == FSMsteps.HIDE_COMOBJECTS_INIT || fsmStep == FSMsteps.HIDE_COMOBJECTS_LOOP)
                progress = 100*hideIdx/253;
            else
                progress = 0;
            
            if (hasEnded)
                progress = 100;

            return progress;
        }

        /// <summary>
        /// All show and hide steps share the lower bound of SHOW_COMOBJECTS_INIT, which is 10%.
        /// </summary>
        private int getStepProgressPercentMin(FSMsteps step)
        {
            FSMsteps newStep = step;
            if(step >= FSMsteps.SHOW_COMOBJECTS_INIT && step <= FSMsteps.HIDE_COMOBJECTS_LOOP)
                newStep = FSMsteps.SHOW_COMOBJECTS_INIT;

            int percent = 0;
            switch (newStep)
            {
                case FSMsteps.INI:
                    percent = 0;
                    break;

                case FSMsteps.UPDATE_REALETSINDEXS:
                    percent = 1;
                    break;

                case FSMsteps.UNLINK_ALLASSOCIATIONS:
                    percent = 2;
                    break;

                case FSMsteps.SHOW_COMOBJECTS_INIT: // throughout this inner step the progress limits are manually adjusted between 10 and 95%
                    percent = 10;
                    break;

                case FSMsteps.SAVE:
                    percent = 95;
                    break;

                case FSMsteps.END:
                    percent = 99;
                    break;  
            }
            return percent;
        }

        /// <summary>
        /// During show and hide the upper bound is SAVE's 95%, so both phases are rescaled into 10
        /// to 95%. Elsewhere the band runs from this step's minimum to the next step's minimum; for
        /// example, UNLINK_ALLASSOCIATIONS gives [2, 10].
        /// </summary>
        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            FSMsteps newStepNext = (FSMsteps)(step + 1);
            if(fsmStep >= FSMsteps.SHOW_COMOBJECTS_INIT && fsmStep <= FSMsteps.HIDE_COMOBJECTS_LOOP)
                newStepNext = FSMsteps.SAVE;

            int min;
            int max;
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
                max = getStepProgressPercentMin(newStepNext);
            }

            int[] percentLimits = {min, max};
            return percentLimits;
        }

        /// <summary>
        /// Does the same work as showComObject for every active object of one channel in a single
        /// call. It returns the updated highest real index and adds to coCount by reference. Its
        /// lastCo_idx parameter shadows the field, which it leaves unchanged.
        /// </summary>
        private short showActiveComObjects_auxFunc(SettingDevice_v2 dev, SettingChannel_v2 ch, short lastCo_idx, ref int coCount, configuration dialog)
        {
            foreach (SettingComObj_v2 setting_comObj in ch.listOf_comObjs_v2.Values)
            {
                if (setting_comObj.isActive())
                {
                    IDeviceCommunicationObject comObj = CommunicationObjectFunctions.get_comObjectRef_any(dialog, setting_comObj.get_realETSindex());
                    ComObjectProps_v2 apProps = new ComObjectProps_v2(dev, ch, setting_comObj);
                    CommunicationObjectFunctions.apply_properties(dialog, apProps, comObj, true, true, true, true, true); // we want to adjust always the COs (even those which 'were not active')

                    if (setting_comObj.get_realETSindex() > lastCo_idx)
                        lastCo_idx = setting_comObj.get_realETSindex();

                    coCount++;
                }
            }
            return lastCo_idx;
        }
        #endregion

        #endregion
    }
}
