/*
 * Stops the device's diagnosis mode with a small state machine that advances one state per doFSM
 * call: it queues write procedures, then load procedures, then checks the status. A busy status
 * goes back to load, and any other non-ok status goes back to write. The machine ends on success
 * or after the retry limit. The caller keeps calling doFSM until it returns true, then reads
 * isOk_out.
 */
using EIBA.Hawk.Types;
using EIBA.DownloadImageHelper;
using JaldeLor.Model;

namespace JaldeLor.FSMs.BusFSMs
{
    public class StopDiagnosisModeFSM
    {
        private enum FSMsteps
        {
            INI,
            STOPDIAGMODE_WRITE,
            STOPDIAGMODE_LOAD,
            STOPDIAGMODE_CHECK,
            END
        }

        FSMsteps fsmStep = FSMsteps.INI;
        bool isOk = false;
        bool hasEnded = false;
        int attempts = 0;

        public StopDiagnosisModeFSM()
        {
           init();
        }

        private void init()
        {
            fsmStep = FSMsteps.INI;
            isOk = false;
            hasEnded = false;
            attempts = 0;
        }

        public bool doFSM(ImageHelper helper, Settings_v2 settings, out bool isOk_out, out int progressPercent)
        {
            switch (fsmStep)
            {
                case FSMsteps.INI:
                    init();
                    fsmStep = FSMsteps.STOPDIAGMODE_WRITE;
                    break;

                case FSMsteps.STOPDIAGMODE_WRITE:
                    BusProcesses.BusProcesses.DiagnosisMode.Stop.addWriteProcedures(helper);
                    fsmStep = FSMsteps.STOPDIAGMODE_LOAD;
                    break;

                case FSMsteps.STOPDIAGMODE_LOAD:
                    BusProcesses.BusProcesses.DiagnosisMode.Stop.addLoadProcedures(helper);
                    fsmStep = FSMsteps.STOPDIAGMODE_CHECK;
                    break;
                
                // The ok test comes before the retry limit, so even the last check can succeed.
                // Retries start at attempts 0 and stop once attempts exceeds 10, giving at most 12
                // status checks.
                case FSMsteps.STOPDIAGMODE_CHECK:
                    if (BusProcesses.BusProcesses.DiagnosisMode.Stop.checkStatusIsOk(helper))
                    {
                        isOk = true;
                        fsmStep = FSMsteps.END;
                    }
                    else if (attempts > 10)
                    {
                        isOk = false;
                        fsmStep = FSMsteps.END;
                    }
                    else if (BusProcesses.BusProcesses.DiagnosisMode.Stop.checkStatusIsBusy(helper))
                    {
                        attempts++;
                        fsmStep = FSMsteps.STOPDIAGMODE_LOAD;
                    }
                    else
                    {
                        attempts++;
                        fsmStep = FSMsteps.STOPDIAGMODE_WRITE;
                    }

                    break;

                // Reached on the call after END is entered, so true comes one call later. fsmStep
                // stays END, so every later call also returns true, and a new instance is needed
                // to run the sequence again.
                default:
                    hasEnded = true;
                    break;
            }

            // Progress is taken after the transition, with END = 4: WRITE gives 25, LOAD 50, CHECK
            // 75 and END 100.
            progressPercent = 100 * (int)fsmStep / (int)(FSMsteps.END); 
            isOk_out = isOk;
            return hasEnded;
        }
    }
}
