/*
 * Drives a start-diagnosis-mode request as a step machine polled one step per doFSM call: queue
 * write procedures, queue load procedures, then check the device status. A busy status loops back
 * to loading, any other non-OK status loops back to writing, and an OK status or too many retries
 * ends the run. Progress is the step's position in the enum scaled to 0 to 100.
 */
using EIBA.DownloadImageHelper;
using JaldeLor.BusProcesses;

namespace JaldeLor.FSMs.BusFSMs
{
    public class StartDiagnosisModeFSM
    {
        #region Members

        private FSMsteps fsmStep;

        private bool isOk;
        private bool hasEnded;
        /// <summary>
        /// Counts non-OK status checks in the current run; it is compared before being increased,
        /// so the check made when it is 11 ends the run as failed.
        /// </summary>
        private int attempts;

        #endregion Members

        #region Constructors

        public StartDiagnosisModeFSM()
        {
            init();
        }

        #endregion

        #region Methods

        private void init()
        {
            this.fsmStep = FSMsteps.INI;

            this.isOk = false;
            this.hasEnded = false;
            this.attempts = 0;
        }

        /// <summary>
        /// Returns true only after the call that finds the machine already in END; the call that
        /// moves into END still returns false. The step never goes back to INI, so after ending
        /// every further call just returns true again.
        /// </summary>
        public bool doFSM(ImageHelper helper, Settings_v2 settings, out bool isOk_out, out int progressPercent)
        {
            switch (fsmStep)
            {
                case FSMsteps.INI:

                    init();
                    fsmStep = FSMsteps.STARTDIAGMODE_WRITE;
                    break;

                case FSMsteps.STARTDIAGMODE_WRITE:

                    //Writing procedures in table
                    BusProcesses.BusProcesses.DiagnosisMode.Start.addWriteProcedures(helper);

                    fsmStep = FSMsteps.STARTDIAGMODE_LOAD;
                    break;

                case FSMsteps.STARTDIAGMODE_LOAD:

                    //Load procedures
                    BusProcesses.BusProcesses.DiagnosisMode.Start.addLoadProcedures(helper);

                    fsmStep = FSMsteps.STARTDIAGMODE_CHECK;
                    break;

                case FSMsteps.STARTDIAGMODE_CHECK:

                    //Check status
                    if (BusProcesses.BusProcesses.DiagnosisMode.Start.checkStatusIsOk(helper))
                    {
                        //Status is OK - procedure has finished.
                        isOk = true;
                        fsmStep = FSMsteps.END;
                    }
                    else if (this.attempts > 10)
                    {
                        //Status is NOT OK after 10 attempts - procedure has failed.
                        isOk = false;
                        fsmStep = FSMsteps.END;
                    }
                    else if (BusProcesses.BusProcesses.DiagnosisMode.Start.checkStatusIsBusy(helper))
                    {
                        //Status is BUSY - next iteration will check the status.
                        attempts++;
                        fsmStep = FSMsteps.STARTDIAGMODE_LOAD;
                    }
                    else
                    {
                        //Status is NOT OK -> process has failed, new iteration will try again the whole procedure.
                        attempts++;
                        fsmStep = FSMsteps.STARTDIAGMODE_WRITE;
                    }
                    break;

                default:

                    hasEnded = true;
                    break;
            }

            // With END equal to 4 this gives 0, 25, 50, 75 and 100 for the five steps, using
            // integer division.
            progressPercent = 100 * (int)fsmStep / (int)FSMsteps.END;
            isOk_out = isOk;
            return hasEnded;
        }

        #endregion

        #region Structures

        private enum FSMsteps
        {
            INI,
            STARTDIAGMODE_WRITE,
            STARTDIAGMODE_LOAD,
            STARTDIAGMODE_CHECK,
            END
        }

        #endregion Private Structures
    }
}
