/*
 * Runs the update of the ETS device as a step machine that does one step per doFSM call, so the
 * caller can poll it and show progress. It updates the real ETS indexes, unlinks all associations,
 * shows every active communication object, and hides every index above the highest one shown. Then
 * it saves the settings and the device. The walk over active objects keeps its cursor in the
 * currDev, currEep, currCh and currCo fields between calls. progressPercent maps each step's inner
 * progress into a fixed percentage band for that step.
 */
using JaldeLor.Properties;
using JaldeLor.Model;
using JaldeLor.Tools;

namespace JaldeLor.FSMs
{
    public class UpdateETSdeviceFSM
    {
        #region Private fields

        /// <summary>
        /// Current step, advanced by doFSM; the progress helpers compare it by the enum's numeric
        /// order.
        /// </summary>
        private FSMsteps fsmStep;

        /// <summary>
        /// Set only by the SAVE step and reported through doFSM's isOk_out.
        /// </summary>
        private bool isOk;
        /// <summary>
        /// Set only in the default case, which runs on the call after SAVE has moved the step to
        /// END.
        /// </summary>
        private bool hasEnded;

        /// <summary>
        /// Cursor for the object walk, passed by ref to GetNextComObjectInAnyChannel so each call
        /// resumes after the last object returned.
        /// </summary>
        private SettingDevice_v2 currDev;
        private SettingEEP_v2 currEep;
        private SettingChannel_v2 currCh;
        private SettingComObj_v2 currCo;

        /// <summary>
        /// Number of active objects shown so far, which drives the inner progress of the show
        /// phase.
        /// </summary>
        private int coCount;

        /// <summary>
        /// Next index to hide; a short, like the real ETS index it is derived from.
        /// </summary>
        private short hideIdx;
        /// <summary>
        /// Highest real ETS index shown in this run, or -1 if none has been shown yet.
        /// </summary>
        private short lastCo_idx = -1;

        #endregion

        #region Constructors

        public UpdateETSdeviceFSM()
        {
            init();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Resets the result flags and rewinds to INI; the INI step calls it again, so doFSM
        /// restarts from scratch after this.
        /// </summary>
        public void init()
        {
            isOk = false;
            hasEnded = false;
            fsmStep = FSMsteps.INI;
        }

        /// <summary>
        /// Call repeatedly until it returns true. Each call runs one step and reports isOk (true
        /// only once SAVE has run) and a percentage computed for the step just entered.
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
                    // Clears the walk cursor so nextActiveCo begins a fresh walk and counters from
                    // earlier runs don't carry over.
                    coCount = 0;
                    currDev = null;
                    currEep = null;
                    currCh = null;
                    currCo = null;
                    lastCo_idx = -1;
                    fsmStep = FSMsteps.SHOW_COMOBJECTS_LOOP;
                    break;

                case FSMsteps.SHOW_COMOBJECTS_LOOP:
                    // Shows one object per call so progress updates between objects; the phase
                    // ends when no active object remains.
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

                    // Hiding starts one past the highest index shown. If the highest shown index
                    // is 40, indexes 41 to 252 are hidden. lastCo_idx is reset when the show phase
                    // starts, so a reused instance starts from this run's maximum.
                    hideIdx = (short)(lastCo_idx + 1);

                    fsmStep = FSMsteps.HIDE_COMOBJECTS_LOOP;
                    break;

                case FSMsteps.HIDE_COMOBJECTS_LOOP:
                    // Hides one index per call, then advances until CO_AMOUNT is reached.
                    CommunicationObjectFunctions.hide(dialog, hideIdx);
                    hideIdx++;
                    if (hideIdx >= Constants.CO_AMOUNT)
                    {
                        fsmStep = FSMsteps.SAVE;
                    }
                    break;

                case FSMsteps.SAVE:
                    // Tables are generated for the current state and compared with the last
                    // flushed ones; ParametersLoaded becomes 0 if none were flushed or they
                    // differ, and -1 if they match.
                    DeviceConfigurationTables.ConfigurationTable[] currentTables = DeviceConfigurationTables.generateTables(dialog, Constants.settings, false);

                    if ((Constants.settings.lastFlush == null) ||
                      (DeviceConfigurationTables.configurationTablesAreEqual(currentTables, Constants.settings.lastFlush) == false))
                    {
                        Constants._theDevice.ParametersLoaded = (short)0;
                    }
                    else
                    {
                        Constants._theDevice.ParametersLoaded = (short)-1;
                    }

                    dialog.write_stdout_line(Resources.text60);
                    dialog.save_settings_in_DB(Constants._theDevice, Constants.settings);
                    isOk = true;

                    fsmStep = FSMsteps.END;
                    break;

                default:
                    hasEnded = true;
                    break;
            }

            // Uses the step already advanced above, so the value reflects the step that runs next.
            progressPercent = Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep), processInnerStepProgressPercent());
            isOk_out = isOk;
            return hasEnded;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Steps the cursor past inactive objects until an active one is found, returning true, or
        /// the walk ends with a null object, returning false.
        /// </summary>
        private bool nextActiveCo()
        {
            bool ret = false;
            bool finish = false;

            while (finish != true)
            {
                currCo = SettingComObj_v2.GetNextComObjectInAnyChannel(currCo, ref currCh, ref currEep, ref currDev, Constants.settings);

                if (currCo == null)
                {
                    finish = true;
                }
                else
                {
                    if (currCo.isActive() == true)
                    {
                        ret = true;
                        finish = true;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Looks up the object reference by its real ETS index, applies all properties of the
        /// device/channel/object combination, and raises lastCo_idx if this index is higher.
        /// </summary>
        private void showComObject(configuration dialog, SettingDevice_v2 dev, SettingChannel_v2 ch, SettingComObj_v2 co)
        {
            var etecCoRef = CommunicationObjectFunctions.get_comObjectRef_any(dialog, co.get_realETSindex());
            ComObjectProps_v2 objProp = new ComObjectProps_v2(dev, ch, co);

            CommunicationObjectFunctions.apply_properties(dialog, objProp, etecCoRef, true, true, true, true, true);

            if (co.get_realETSindex() > lastCo_idx)
            {
                lastCo_idx = co.get_realETSindex();
            }
        }

        /// <summary>
        /// Inner progress for the show and hide loops, as a share of CO_AMOUNT. For example, if
        /// CO_AMOUNT were 200 and hideIdx 50, it gives 25. Other steps give 0, and once the machine
        /// has ended it gives 100.
        /// </summary>
        private int processInnerStepProgressPercent()
        {
            int ret = 0;

            if ((fsmStep == FSMsteps.SHOW_COMOBJECTS_INIT) || (fsmStep == FSMsteps.SHOW_COMOBJECTS_LOOP))
            {
                ret = (100 * coCount) / Constants.CO_AMOUNT;
            }
            else if ((fsmStep == FSMsteps.HIDE_COMOBJECTS_INIT) || (fsmStep == FSMsteps.HIDE_COMOBJECTS_LOOP))
            {
                ret = (100 * hideIdx) / Constants.CO_AMOUNT;
            }
            else
            {
                ret = 0;
            }

            if (hasEnded == true)
            {
                ret = 100;
            }

            return ret;
        }

        /// <summary>
        /// Lower bound of each step's band. All show and hide substeps share the band that starts
        /// at 10, so their inner progress spans 10 to 95.
        /// </summary>
        private int getStepProgressPercentMin(FSMsteps step)
        {
            FSMsteps effStep = step;
            if ((step >= FSMsteps.SHOW_COMOBJECTS_INIT) && (step <= FSMsteps.HIDE_COMOBJECTS_LOOP))
            {
                // Substeps of SHOW_COMOBJECTS_...
                effStep = FSMsteps.SHOW_COMOBJECTS_INIT;
            }

            int ret = 0;

            switch (effStep)
            {
                case FSMsteps.INI:
                    ret = 0;
                    break;
                case FSMsteps.UPDATE_REALETSINDEXS:
                    ret = 1;
                    break;
                case FSMsteps.UNLINK_ALLASSOCIATIONS:
                    ret = 2;
                    break;
                case FSMsteps.SHOW_COMOBJECTS_INIT:
                    ret = 10;
                    break;
                case FSMsteps.SAVE:
                    ret = 95;
                    break;
                case FSMsteps.END:
                    ret = 99;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Returns a band of [min of step, min of the next step]. For example, UPDATE_REALETSINDEXS
        /// gives [1, 2] and SAVE gives [95, 99]. During the show and hide substeps the upper bound
        /// is taken from SAVE instead.
        /// </summary>
        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            FSMsteps effFsmStep = step + 1;
            if ((fsmStep >= FSMsteps.SHOW_COMOBJECTS_INIT) && (fsmStep <= FSMsteps.HIDE_COMOBJECTS_LOOP))
            {
                // Substeps of SHOW_COMOBJECTS_...
                effFsmStep = FSMsteps.SAVE;
            }

            int min;
            int max;

            // Clamps out-of-range steps to [0, 0] below the enum and [100, 100] above it.
            if (step < 0)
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
                max = getStepProgressPercentMin(effFsmStep);
            }
            return (new int[2] { min, max });
        }

        /// <summary>
        /// Shows every active object of one channel in a single pass, adds them to coCount, and
        /// returns the highest real ETS index seen, starting from the lastCo_idx passed in.
        /// </summary>
        private short showActiveComObjects_auxFunc(SettingDevice_v2 dev, SettingChannel_v2 ch, short lastCo_idx, ref int coCount, configuration dialog)
        {
            foreach (SettingComObj_v2 co in ch.listOf_comObjs_v2.Values)
            {
                if (co.isActive() == true)
                {
                    var etecCoRef = CommunicationObjectFunctions.get_comObjectRef_any(dialog, co.get_realETSindex());
                	ComObjectProps_v2 objProp = new ComObjectProps_v2(dev, ch, co);
                    CommunicationObjectFunctions.apply_properties(dialog, objProp, etecCoRef, true, true, true, true, true);

                    if (co.get_realETSindex() > lastCo_idx)
                    {
                        lastCo_idx = co.get_realETSindex();
                    }

                    coCount++;
                }
            }

            return lastCo_idx;
        }


        #endregion

        #region Private enums

        /// <summary>
        /// Declared in execution order; the range checks in the progress helpers depend on this
        /// order.
        /// </summary>
        private enum FSMsteps : int
        {
            INI = 0,
            UPDATE_REALETSINDEXS,
            UNLINK_ALLASSOCIATIONS,
            SHOW_COMOBJECTS_INIT,
            SHOW_COMOBJECTS_LOOP,
            HIDE_COMOBJECTS_INIT,
            HIDE_COMOBJECTS_LOOP,
            SAVE,
            END
        }

        #endregion
    }
}
