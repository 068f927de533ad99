/*
 * A state machine that starts diagnosis mode one step per call. It queues write procedures, then
 * load procedures, then checks the status. A busy status repeats only the load, and any other
 * failure goes back to the write. The caller keeps calling doFSM until it returns true, then reads
 * the success flag.
 */
using System;
using System.Windows.Forms;
using EIBA.DownloadImageHelper;
using JaldeLor.BusProcesses;

namespace JaldeLor.FSMs.BusFSMs
{
    public class StartDiagnosisModeFSM
    {
        public StartDiagnosisModeFSM()
        {
            this.init();
        }
        private void init()
        {
            this.fsmStep = FSMsteps.INI;
            this.isOk = false;
            this.hasEnded = false;
            this.attempts = 0;
        }
        FSMsteps fsmStep = FSMsteps.INI;
        /// <summary>
        /// Progress is computed from these ordinals, so END must stay last: STARTDIAGMODE_LOAD (2)
        /// gives 100*2/4 = 50.
        /// </summary>
        enum FSMsteps
        {
            INI,
            STARTDIAGMODE_WRITE,
            STARTDIAGMODE_LOAD,
            STARTDIAGMODE_CHECK,
            END
        }

        bool isOk = false;
        bool hasEnded = false;
        int attempts = 0;

        /// <summary>
        /// Reaching END does not return true yet. The following call hits the default branch and
        /// sets hasEnded, so one extra call is needed.
        /// </summary>
        public bool doFSM(ImageHelper helper, Settings_v2 settings, out bool isOk_out, out Int32 progressPercent)
        {
            switch (this.fsmStep)
            {
                        case FSMsteps.INI:
                            this.init();

                            this.fsmStep = FSMsteps.STARTDIAGMODE_WRITE;
                            break;
                        case FSMsteps.STARTDIAGMODE_WRITE:
                            BusProcesses.BusProcesses.DiagnosisMode.Start.addWriteProcedures(helper);
                            this.fsmStep = FSMsteps.STARTDIAGMODE_LOAD;
                            break;
                        case FSMsteps.STARTDIAGMODE_LOAD:
                            BusProcesses.BusProcesses.DiagnosisMode.Start.addLoadProcedures(helper);
                            this.fsmStep = FSMsteps.STARTDIAGMODE_CHECK;
                            break;
                        case FSMsteps.STARTDIAGMODE_CHECK:
                            if (BusProcesses.BusProcesses.DiagnosisMode.Start.checkStatusIsOk(helper))
                            {
                                this.isOk = true;
                                this.fsmStep = FSMsteps.END;
                            }
                            else if (this.attempts > 10)
                            {
                                this.isOk = false;
                                this.fsmStep = FSMsteps.END;
                            }
                            else if (BusProcesses.BusProcesses.DiagnosisMode.Start.checkStatusIsBusy(helper))
                            {
                                this.attempts++;
                                this.fsmStep = FSMsteps.STARTDIAGMODE_LOAD;
                            }
                            else
                            {
                                this.attempts++;
                                this.fsmStep = FSMsteps.STARTDIAGMODE_WRITE;
                            }
                            break;
                        default:
                            this.hasEnded = true;
                            break;
                }
            // Progress reaches 100 once the step is END.
            progressPercent = (100 * (int)this.fsmStep) / ((int)FSMsteps.END);
            isOk_out = this.isOk;
            return this.hasEnded;
        }
    }
}
