/*
 * Drives a parameter download to a device as a step machine that the caller invokes again and
 * again until it returns true. Each call advances by at most one step. It gets settings from the
 * Hawk device database for plug-in calls, or from the caller otherwise. It then delegates to
 * either DownloadParametersDiffFSM or DownloadParametersFullFSM, polling that inner machine on
 * each call with the same helper and settings, and in the plug-in case writes the settings back to
 * the database. Outside the plug-in, procedures queued on the helper are interpreted after every
 * call, and a failure there ends the run.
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
    public class DownloadParametersFSM
    {
        //finite state machine
        private FSMsteps fsmStep = FSMsteps.INI;
        /// <summary>
        /// Only one of these two is created per run, chosen in GET_SETTINGS by tryDiffDownload; the
        /// other stays null and its step is not entered.
        /// </summary>
        private DownloadParametersFullFSM fullDownloadFSM = null;
        private DownloadParametersDiffFSM diffDownloadFSM = null;
        /// <summary>
        /// Set in END, or when interpreting procedures fails, and returned by doFSM; cleared again
        /// by init when the next run passes through INI.
        /// </summary>
        private bool hasEnded = false;
        /// <summary>
        /// Result passed out through isOk_out; it is only meaningful once doFSM has returned true.
        /// </summary>
        private bool isOk = false;
        private bool tryDiffDownload;

        /// <summary>
        /// Settings used for the whole run: filled in GET_SETTINGS, passed to the inner machine on
        /// every poll, and written back in SAVE_SETTINGS for plug-in calls.
        /// </summary>
        private Settings_v2 settings;

        /// <summary>
        /// The numeric values matter: getStepProgressPercentLimits finds the following step as
        /// value + 1.
        /// </summary>
        enum FSMsteps
        {
            INI = 0,
            GET_SETTINGS = 1,
            DOWN_FULL_CONF = 2,
            TRY_DOWN_DIFF_CONF = 3,
            SAVE_SETTINGS = 4,
            END = 5
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DownloadParametersFSM(bool tryDiffDownload)
        {
            this.tryDiffDownload = tryDiffDownload;
            //FSM initialization
            init();
        }


        /// <summary>
        /// Returns true when the run has finished, with isOk_out giving the result. Plug-in callers
        /// must pass pDeviceData and helper, others settings_in, dialog and helper; if one is null
        /// the call returns true with isOk_out false and 0 percent, and the current step is left as
        /// it was.
        /// </summary>
        public bool doFSM(bool isCalledByHawkPlugIn, IDeviceData pDeviceData, Settings_v2 settings_in, ImageHelper helper,
                          configuration dialog, out bool isOk_out, out int progressPercent)
        {
            // Stays 0 except in the two download steps, where the inner machine reports its own
            // progress.
            int innerStepProgressPercent = 0;

            if(isCalledByHawkPlugIn) {if ((pDeviceData == null) || (helper == null)) { isOk_out = false; progressPercent = 0; return true; }}
            else {if ((settings_in == null) || (dialog == null) || (helper == null)) { isOk_out = false; progressPercent = 0; return true; }}

            //finite state machine
            switch (fsmStep)
            {
                // INI and GET_SETTINGS each take a call of their own, so the inner machine is
                // first polled on the third call.
                case FSMsteps.INI:
                    {
                        //FSM initialization
                        init();
                        
                        //process
                        fsmStep = FSMsteps.GET_SETTINGS;
                    }
                    break;
                case FSMsteps.GET_SETTINGS:
                    {
                        //if call comes from Hawk plug-in
                        if(isCalledByHawkPlugIn) {

                        //Read the setting configuration from Hawk's database.
                        IDevice device = null;
                        object device_doc;
                        // The device comes back as a plain object and is then cast; a failed cast
                        // leaves device null.
                        pDeviceData.get_DeviceRef(out device_doc);
                        device = device_doc as IDevice;
                        IDeviceExtData deviceExtData = pDeviceData as IDeviceExtData;
                        deviceExtData = device_doc as IDeviceExtData;
                        
                        UiPlugInAdapter uipAdapter = new UiPlugInAdapter();
                        settings = uipAdapter.getSettingsFromDatabase(device, deviceExtData);
                        
                        if (settings == null)
                        {
                            //Ending parameters transference...
                            isOk = true;	//don't stop the Hawk parameter download process is not entered yet into group addresses
                            fsmStep = FSMsteps.END;
                            break;
                        }
                        }
                        else settings = settings_in;

                        // The choice made here fixes which inner machine and which download step
                        // the rest of the run uses.
                        if (tryDiffDownload)
                        {
                            //Create DownloadParametersDiffFSM
                            diffDownloadFSM = new DownloadParametersDiffFSM();
                            fsmStep = FSMsteps.TRY_DOWN_DIFF_CONF;
                        }
                        else
                        {
                            //Create DownloadParametersFullFSM
                            fullDownloadFSM = new DownloadParametersFullFSM();
                            fsmStep = FSMsteps.DOWN_FULL_CONF;
                        }
                    }
                    break;
                case FSMsteps.DOWN_FULL_CONF:
                    {
                        bool isOk_down;
                        // The inner machine advances one of its own steps per call, so this step
                        // repeats until it reports an end. Success and failure both lead to
                        // SAVE_SETTINGS, so settings are stored even after a failed download.
                        bool hasEnd = fullDownloadFSM.doFSM(isCalledByHawkPlugIn, helper, settings, out isOk_down, out innerStepProgressPercent);
                        if (hasEnd)
                        {
                            if (isOk_down)
                            {
                                isOk = true;
                                fsmStep = FSMsteps.SAVE_SETTINGS;
                            }
                            else
                            {
                                isOk = false;
                                fsmStep = FSMsteps.SAVE_SETTINGS;
                            }
                        }
                    }
                    break;
                case FSMsteps.TRY_DOWN_DIFF_CONF:
                    {
                        bool isOk_down;
                        // Handled the same way as the full download, only with the diff machine.
                        bool hasEnd = diffDownloadFSM.doFSM(isCalledByHawkPlugIn, helper, settings, out isOk_down, out innerStepProgressPercent);
                        if (hasEnd)
                        {
                            if (isOk_down)
                            {
                                isOk = true;
                                fsmStep = FSMsteps.SAVE_SETTINGS;
                            }
                            else
                            {
                                isOk = false;
                                fsmStep = FSMsteps.SAVE_SETTINGS;
                            }
                        }
                    }
                    break;
                case FSMsteps.SAVE_SETTINGS:
                    {
                        //if calls comes from Hawk plug-in
                        if (isCalledByHawkPlugIn)
                        {

                        //Save the settings object to Hawk database
                        IDevice device = null;
                        object device_doc;
                        pDeviceData.get_DeviceRef(out device_doc);
                        device = device_doc as IDevice;
                        IDeviceExtData deviceExtData = pDeviceData as IDeviceExtData;
                        deviceExtData = device_doc as IDeviceExtData;

                        UiPlugInAdapter uipAdapter = new UiPlugInAdapter();
                        // On a failed save a warning box is shown and isOk is cleared, so the run
                        // reports failure even when the download itself succeeded.
                        if (!uipAdapter.saveSettingsToDatabase(device, settings))
                        {
                            // The message starts with one of two product-name resources, picked by
                            // whether the assembly's company string contains a given word.
                            string text = (Constants.GetAssemblyCompany().ToUpper().Contains("DRAVEVIO") ? Properties.Resources.productNameDRAVEVIO : Properties.Resources.productName) + " configuration could not be saved to database.";
                            string title = "Ending parameters transference...";
                            MessageBox.Show(text, title,
                                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            isOk = false;
                            fsmStep = FSMsteps.END;
                        }
                        uipAdapter = null;
                        }
                        else settings_in = settings;

                        // Both branches reach END here; a failed save changes only isOk.
                        fsmStep = FSMsteps.END;
                    }
                    break;
                // END takes a call of its own: it marks the run finished and resets the step to
                // INI, so the next doFSM call starts a new run through init.
                case FSMsteps.END:
                    {
                        hasEnded = true;
                        //FSM initialization
                        fsmStep = FSMsteps.INI;
                    }
                    break;
                // Not reachable with the defined steps; it routes any other value to END as a
                // failure.
                default:
                    {
                        isOk = false;
                        //End with error. Go to END step to execute finishing code
                        fsmStep = FSMsteps.END;
                    }
                    break;
            }

            // Only outside the plug-in: procedures queued on the helper during this call are run
            // now. If that fails the run is reported as finished and failed at once, while fsmStep
            // stays where it is.
            if (!isCalledByHawkPlugIn)
                if (!BusProcessesInterpreter.interpretProcedures(dialog, helper))
            {
                isOk = false;
                hasEnded = true;
            }

            //Progress percent
            progressPercent = Percentage.RescaleWithinLimits(getStepProgressPercentLimits(fsmStep), processInnerStepProgressPercent(innerStepProgressPercent));

            isOk_out = isOk;
            return hasEnded;
        }

        /// <summary>
        /// Initialization
        /// </summary>
        private void init()
        {
            // Called by the constructor and by the INI step, so an instance used again starts with
            // cleared flags.
            isOk = false;
            hasEnded = false;
            fsmStep = FSMsteps.INI;
        }


        //****************************************************************
        //FSM progress percent:
        //****************************************************************

        private int processInnerStepProgressPercent(int innerStepProgressPercent)
        {
            // Once the run is over the inner part is forced to 100, so the top of the current band
            // is reported.
            if (hasEnded) innerStepProgressPercent = 100;

            return innerStepProgressPercent;
        }

        /// <summary>
        /// Lower edge of each step's band; both download steps start at 2, so the long transfer
        /// covers most of the bar.
        /// </summary>
        private int getStepProgressPercentMin(FSMsteps step)
        {
            int percent = 0;
            switch (step)
            {
                case FSMsteps.INI:
                    percent = 0;
                    break;
                case FSMsteps.GET_SETTINGS:
                    percent = 1;
                    break;
                case FSMsteps.DOWN_FULL_CONF:
                    percent = 2;
                    break;
                case FSMsteps.TRY_DOWN_DIFF_CONF:
                    percent = 2;
                    break;
                case FSMsteps.SAVE_SETTINGS:
                    percent = 98;
                    break;
                case FSMsteps.END:
                    percent = 99;
                    break;
            }
            return percent;
        }

        private int[] getStepProgressPercentLimits(FSMsteps step)
        {
            // Progress uses the step just entered, because fsmStep is read after the switch; the
            // upper edge of its band is the next step's lower edge. DOWN_FULL_CONF skips over
            // TRY_DOWN_DIFF_CONF, whose value comes next, so both download steps get the band 2 to
            // 98 rather than 2 to 2, and the inner percent is scaled into it.
            FSMsteps nextStep = (FSMsteps)((int)step + 1);
            if (step == FSMsteps.DOWN_FULL_CONF) nextStep = (FSMsteps)((int)nextStep + 1);
            int limit1_percent;
            int limit2_percent;
            // Values outside the enum range get a fixed band of 0 or 100.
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
