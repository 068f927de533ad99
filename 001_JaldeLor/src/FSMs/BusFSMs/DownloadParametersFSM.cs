/*
 * Runs a parameter download as a step machine that the caller drives by calling doFSM repeatedly
 * until it returns true; each call performs exactly one step and reports progress and the current
 * success flag. A run goes INI, GET_SETTINGS, then either the differential or the full download
 * sub-machine (chosen once in the constructor), SAVE_SETTINGS and END. The sub-machine is itself
 * polled once per call and the step only advances when it reports it has ended. Settings are read
 * from and written back to the database only when called by the plug-in; otherwise the caller's
 * settings object is used directly.
 */
using EIBA.DownloadImageHelper;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecHawk;
using JaldeLor.BusProcesses;
using JaldeLor.Tools;
using System;
using System.Linq;
using System.Windows.Forms;

namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadParametersFSM
    {
        #region Members

        /// <summary>
        /// Only the sub-machine matching tryDiffDownload is created, in GET_SETTINGS; the other
        /// stays null and is never polled.
        /// </summary>
        private DownloadParametersFullFSM fullDownloadFSM;
        private DownloadParametersDiffFSM diffDownloadFSM;

        private FSMsteps fsmStep;

        /// <summary>
        /// Fixed for the life of the instance, so every run of this machine takes the same download
        /// branch.
        /// </summary>
        private bool tryDiffDownload;

        /// <summary>
        /// Set only in END or by a failed procedure interpretation, and reset by init() at the
        /// start of the next run; doFSM returns it.
        /// </summary>
        private bool hasEnded;
        private bool isOk;

        /// <summary>
        /// Filled in GET_SETTINGS and handed to the sub-machine and then to the database save, so
        /// it must survive across calls.
        /// </summary>
        private Settings_v2 settings;

        #endregion Members

        #region Constructors

        public DownloadParametersFSM(bool tryDiffDownload)
        {
            this.tryDiffDownload = tryDiffDownload;

            this.init();
        }

        #endregion Constructors

        #region Methods

        #region Private Methods

        /// <summary>
        /// Clears the per-run flags so a machine reused after END starts a new run as not ended and
        /// not OK.
        /// </summary>
        private void init()
        {
            this.isOk = false;
            this.hasEnded = false;

            this.fsmStep = FSMsteps.INI;
        }

        /// <summary>
        /// Once the run has ended the inner percentage is forced to 100, so the reported value
        /// reaches the top of the current step's range.
        /// </summary>
        private int processInnerStepProgressPercent(int innerStepProgressPercent)
        {
            if (this.hasEnded)
            {
                innerStepProgressPercent = 100;
            }

            return innerStepProgressPercent;
        }

        /// <summary>
        /// Gives the lower bound of each step's share of the overall 0 to 100 range; the download
        /// steps span 2 to 98, so the sub-machine's progress dominates the bar.
        /// </summary>
        private int getStepProgressPercentMin(FSMsteps step)
        {
            int progressMin = 0;
            switch (step)
            {
                case FSMsteps.INI:
                    progressMin = 0;
                    break;
                case FSMsteps.GET_SETTINGS:
                    progressMin = 1;
                    break;
                case FSMsteps.DOWN_FULL_CONF:
                    progressMin = 2;
                    break;
                case FSMsteps.TRY_DOWN_DIFF_CONF:
                    progressMin = 2;
                    break;
                case FSMsteps.SAVE_SETTINGS:
                    progressMin = 98;
                    break;
                case FSMsteps.END:
                    progressMin = 99;
                    break;
            }

            return progressMin;
        }

        /// <summary>
        /// Builds the [min, max] range for a step from its own lower bound and the next step's;
        /// DOWN_FULL_CONF skips one extra enum value because TRY_DOWN_DIFF_CONF follows it in the
        /// enum but never follows it at run time. Example: DOWN_FULL_CONF gives nextStep
        /// SAVE_SETTINGS, so the range is [2, 98], the same as TRY_DOWN_DIFF_CONF.
        /// </summary>
        private int[] getStepProgressPercentLimits(FSMsteps step)
        {

            FSMsteps nextStep = (FSMsteps)((int)step + 1);
            if (step == FSMsteps.DOWN_FULL_CONF)
            {
                nextStep = (FSMsteps)((int)nextStep + 1);
            }

            int progressMin, progressMax;
            // Casts outside the declared enum range are clamped to 0 or 100 instead of being
            // looked up.
            if (step < FSMsteps.INI)
            {
                progressMin = 0;
                progressMax = 0;
            }
            else if (step > FSMsteps.END)
            {
                progressMin = 100;
                progressMax = 100;
            }
            else
            {
                progressMin = this.getStepProgressPercentMin(step);
                progressMax = this.getStepProgressPercentMin(nextStep);
            }
            return new int[] { progressMin, progressMax };
        }
        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Returns true when the run is finished; isOk_out carries the result. Missing arguments
        /// end the call immediately with failure and 0 percent without touching the step, and the
        /// required set depends on the caller: the plug-in needs pDeviceData and helper, the dialog
        /// path needs settings_in, dialog and helper.
        /// </summary>
        public bool doFSM(bool isCalledByHawkPlugIn, IDeviceData pDeviceData, Settings_v2 settings_in, ImageHelper helper, configuration dialog, out bool isOk_out, out int progressPercent)
        {

            int innerStepProgressPercent = 0;

            if (isCalledByHawkPlugIn)
            {
                if (pDeviceData == null || helper == null)
                {
                    progressPercent = 0;
                    isOk_out = false;
                    return true;
                }
            }
            else
            {
                if (settings_in == null || dialog == null || helper == null)
                {
                    progressPercent = 0;
                    isOk_out = false;
                    return true;
                }

            }


            switch (this.fsmStep)
            {
                case FSMsteps.INI:

                    // init() runs here as well as in the constructor so that a machine that went
                    // through END back to INI starts clean.
                    this.init();
                    fsmStep = FSMsteps.GET_SETTINGS;
                    break;

                case FSMsteps.GET_SETTINGS:

                    if (isCalledByHawkPlugIn)
                    {
                        //If we are going to run any of the FSMs, we first need to get the settings from the database
                        IDevice device = null;
                        object pDeviceRef = null;
                        pDeviceData.get_DeviceRef(out pDeviceRef);
                        device = pDeviceRef as IDevice;

                        IDeviceExtData deviceExtData = pDeviceData as IDeviceExtData;
                        deviceExtData = pDeviceRef as IDeviceExtData;
                        UiPlugInAdapter adapter = new UiPlugInAdapter();
                        // With no stored settings there is nothing to download, so the run skips
                        // to END and still reports success.
                        settings = adapter.getSettingsFromDatabase(device, deviceExtData);
                        if (settings == null)
                        {
                            this.isOk = true;
                            fsmStep = FSMsteps.END;
                            break;
                        }
                    }
                    else
                    {
                        this.settings = settings_in;
                    }

                    if (tryDiffDownload)
                    {
                        this.diffDownloadFSM = new DownloadParametersDiffFSM();
                        this.fsmStep = FSMsteps.TRY_DOWN_DIFF_CONF;
                    }
                    else
                    {
                        this.fullDownloadFSM = new DownloadParametersFullFSM();
                        this.fsmStep = FSMsteps.DOWN_FULL_CONF;
                    }
                    break;

                case FSMsteps.DOWN_FULL_CONF:

                    bool _isOk;
                    // The full download sub-machine is polled once per call; until it returns true
                    // the step stays here and only its inner percentage is reported.
                    if (this.fullDownloadFSM.doFSM(isCalledByHawkPlugIn, helper, this.settings, out _isOk, out innerStepProgressPercent))
                    {
                        if (_isOk)
                        {
                            this.isOk = true;
                            this.fsmStep = FSMsteps.SAVE_SETTINGS;
                        }
                        else
                        {
                            this.isOk = false;
                            // A failed download still goes to SAVE_SETTINGS, so settings are
                            // written back either way; the failure is kept in isOk.
                            this.fsmStep = FSMsteps.SAVE_SETTINGS;
                        }
                    }
                    break;

                case FSMsteps.TRY_DOWN_DIFF_CONF:

                    bool _isOk2;
                    if (this.diffDownloadFSM.doFSM(isCalledByHawkPlugIn, helper, this.settings, out _isOk2, out innerStepProgressPercent))
                    {
                        if (_isOk2)
                        {
                            this.isOk = true;
                            this.fsmStep = FSMsteps.SAVE_SETTINGS;
                        }
                        else
                        {
                            this.isOk = false;
                            this.fsmStep = FSMsteps.SAVE_SETTINGS;
                        }
                    }
                    break;

                case FSMsteps.SAVE_SETTINGS:

                    if (isCalledByHawkPlugIn)
                    {
                        //We must save the settings to the database
                        IDevice device = null;
                        object pDeviceRef = null;
                        pDeviceData.get_DeviceRef(out pDeviceRef);
                        device = pDeviceRef as IDevice;
                        UiPlugInAdapter adapter = new UiPlugInAdapter();
                        // A failed database save shows a warning and marks the run failed; the
                        // product name in the message depends on the assembly company string.
                        if (!adapter.saveSettingsToDatabase(device, this.settings))
                        {
                            String text = String.Empty;
                            if (Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO"))
                            {
                                text = Properties.Resources.productNameDRAVEVIO + " configuration could not be saved to database.";
                            }
                            else
                            {
                                text = Properties.Resources.productName + " configuration could not be saved to database.";
                            }
                            String text_Title = "Ending parameters transference...";
                            MessageBox.Show(text, text_Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            this.isOk = false;
                            this.fsmStep = FSMsteps.END;
                        }
                        adapter = null;
                    }
                    else
                    {
                        settings_in = settings;
                    }

                    this.fsmStep = FSMsteps.END;
                    break;

                case FSMsteps.END:

                    // Ending returns the step to INI, so the next call on the same instance begins
                    // a new run.
                    this.hasEnded = true;
                    this.fsmStep = FSMsteps.INI;
                    break;

                default:
                    this.isOk = false;
                    this.fsmStep = FSMsteps.END;
                    break;
            }

            // On the dialog path procedures queued on the helper are interpreted after every step;
            // if interpretation fails the run ends at once as failed, whatever step was reached.
            if (!isCalledByHawkPlugIn)
            {
                //Parse procedures
                if (!BusProcessesInterpreter.interpretProcedures(dialog, helper))
                {
                    this.isOk = false;
                    this.hasEnded = true;
                }

            }


            //Sets this step's progress percentage
            progressPercent = Tools.Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep), processInnerStepProgressPercent(innerStepProgressPercent));
            // Progress is computed from the step just entered, so after GET_SETTINGS moves to
            // DOWN_FULL_CONF the inner percent is mapped into [2, 98].
            isOk_out = this.isOk;

            return this.hasEnded;
        }

        #endregion Public Methods

        #endregion Methods

        #region Structures

        /// <summary>
        /// The numeric order matters: the progress limits are found by adding 1 (or 2) to a step's
        /// value.
        /// </summary>
        private enum FSMsteps
        {
            INI,
            GET_SETTINGS,//Retrieves settings from database
            DOWN_FULL_CONF,//Downloads full configuration image
            TRY_DOWN_DIFF_CONF,//Tries to download differential configuration image
            SAVE_SETTINGS,//Saves settings to database
            END
        }

        #endregion Private Structures
    }
}
