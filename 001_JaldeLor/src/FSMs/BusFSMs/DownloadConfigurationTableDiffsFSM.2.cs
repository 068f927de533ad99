/*
 * Sends to a device, through the ImageHelper's WriteResource procedures, only the parts of a
 * configuration table that a mask table marks with 0xFF, in chunks of at most six bytes. A caller
 * invokes doFSM repeatedly, and each call runs one step. A call first judges the status and
 * response read on an earlier call, then queues the write command, a ten-byte parameters block
 * with start, and load procedures for the next check. nextPoint and nextRowIndex move a row/offset
 * cursor through the mask, and prepareParameters turns the cursor into header and data bytes.
 * check_StatusAndResponse picks between advancing, re-reading on busy, or rewriting, with a retry
 * limit per chunk.
 */
using JaldeLor.FSMs;
using JaldeLor.FSMs.BusFSMs;

using EIBA.DownloadImageHelper;

using System;

using System.Xml.Serialization;

namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadConfigurationTableDiffsFSM
    {
        /// <summary>
        /// confTable holds the bytes to send; diffMaskTable is read with the same row and offset,
        /// and a 0xFF byte there marks an offset where a chunk write starts.
        /// </summary>
        DeviceConfigurationTables.ConfigurationTable confTable;
        DeviceConfigurationTables.ConfigurationTable diffMaskTable;

        /// <summary>
        /// Set by prepareParameters to the row length minus currOffset.
        /// </summary>
        byte pendingBytes;
        /// <summary>
        /// totalBytesToWrite sums every confTable row, marked or not, while totalWrittenBytes grows
        /// only by confirmed chunk sizes; their ratio is the reported progress.
        /// </summary>
        int totalBytesToWrite;
        int totalWrittenBytes;

        enum FSMsteps
        {
            RESET = 0,
            CHECK_WRITE_LOAD,
            END
        }

        /// <summary>
        /// END has no case of its own; the default branch handles it on the call after it is set.
        /// </summary>
        FSMsteps fsmStep = FSMsteps.RESET;
        bool isOk = false;
        bool hasEnded = false;

        /// <summary>
        /// Cursor of the next chunk: row index in confTable and byte offset within that row.
        /// </summary>
        byte currOffset = 0;
        byte currRow = 0;

        /// <summary>
        /// Failed checks for the current chunk; cleared after each confirmed chunk.
        /// </summary>
        byte retriesDone = 0;
        /// <summary>
        /// Header layout is resource index, row, offset, byte count; pars_header[3] is also the
        /// expected response and the step nextPoint advances by.
        /// </summary>
        byte[] pars_header= new byte[4];
        byte[] pars_data = new byte[6];

        /// <summary>
        /// These flags choose what CHECK_WRITE_LOAD does on the current call; all start false, so
        /// the first call in that step skips the check.
        /// </summary>
        bool checkStatusAndResponse = false;
        bool writeCommand = false;
        bool writeParamtersAndStart = false;
        bool loadStatusAndResponse = false;

        public DownloadConfigurationTableDiffsFSM(DeviceConfigurationTables.ConfigurationTable confTable, DeviceConfigurationTables.ConfigurationTable diffMaskTable)
        {
            this.confTable = confTable;
            this.diffMaskTable = diffMaskTable;

            init();
        }

        void init()
        {
            // Runs from the constructor and again at every RESET, so one instance can repeat the
            // whole download after it ends.
            fsmStep = FSMsteps.RESET;
            isOk = false;
            hasEnded = false;

            currRow = 0;
            currOffset = 0;
            retriesDone = 0;

            checkStatusAndResponse = false;
            writeCommand = false;
            writeParamtersAndStart = false;
            loadStatusAndResponse = false;

            totalWrittenBytes = 0;
            totalBytesToWrite = 0;
            // Example: rows of 16, 0 and 8 bytes give totalBytesToWrite 24.
            for (int ii = 0; ii < confTable.rows.Length; ii++)
                totalBytesToWrite += confTable.rows[ii].dataBytes.Length;
        }

        /// <summary>
        /// Returns true only when the status reads ok and the response matches the chunk size; a
        /// busy status sets isBusy so the caller re-reads instead of rewriting, and any other
        /// failure leaves isBusy false.
        /// </summary>
        bool check_StatusAndResponse(ImageHelper helper, out bool isBusy)
        {
            bool isStatusOk = false;
            bool isStatusBusy = false;

            bool isResponseOk = false;

            if (BusProcesses.BusProcesses.WriteResource.checkStatusIsOk(helper))
            {
                isStatusOk = true;
            }
            else if (BusProcesses.BusProcesses.WriteResource.checkStatusIsBusy(helper))
            {
                isStatusOk = false;
                isStatusBusy = true;
            }
            else
            {
                isStatusOk = false;
                isStatusBusy = false;
            }
            { 
                // The response is compared with the byte count of the chunk just sent.
                if (BusProcesses.BusProcesses.WriteResource.checkResponseIsOk(helper, new byte[] { pars_header[3] }))
                {
                    isResponseOk = true;
                }
                else
                {
                    isResponseOk = false;
                }
            }

            if (isStatusOk && isResponseOk)
            {
                isBusy = false;
                return true;
            }
            else if (isStatusBusy)
            {   // la risposta non è corretta perchè è busy --> Busy
                isBusy = true;   
                return false;
            }
            else
            {   // in tutti gli altri casi metto busy false (NB SE RESPONSE_IS_OK == FALSE --> IMPOSSIBILE !!!!)
                isBusy = false;
                return false;
            }
        }

        bool nextPoint(bool doStep)
        {
            if (confTable.rows.Length.Equals(0)) return false;    // fsm end

            // After a confirmed chunk the cursor skips every byte just written, so marks inside
            // that chunk are passed over: marks at offsets 2 and 5 of a ten-byte row give one
            // write of offsets 2 to 7, then the scan resumes at 8.
            if (doStep)
            {
                currOffset += pars_header[3];
                totalWrittenBytes += pars_header[3];
            }

            bool isFind = false;
            for (byte ofs = currOffset; ofs < diffMaskTable.rows[currRow].dataBytes.Length; ofs++)
            {
                if (diffMaskTable.rows[currRow].dataBytes[ofs] == 0xFF)
                {
                    isFind = true;
                    currOffset = ofs;
                    break;
                }
            }
            if (isFind) return true;

            //se non ho trovato il nuovo offset nella riga corrente --> incremento
            currRow = nextRowIndex();
            currOffset = 0;
            if (currRow >= confTable.rows.Length) return false;    // fsm end

            isFind = false;
            // The row chosen by nextRowIndex holds a 0xFF mask byte, so this scan puts currOffset
            // on its first mark.
            for (byte ofs = currOffset; ofs < diffMaskTable.rows[currRow].dataBytes.Length; ofs++)
            {
                if (diffMaskTable.rows[currRow].dataBytes[ofs] == 0xFF)
                {
                    isFind = true;
                    currOffset = ofs;
                    break;
                }
            }
            return true;
        }

        byte nextRowIndex()
        {
            // Searches forward from the row after currRow for one with data in confTable and at
            // least one 0xFF in its mask.
            int nextPossible = currRow + 1;
            for (; nextPossible < confTable.rows.Length; nextPossible++)
            {
                if (confTable.rows[nextPossible].dataBytes.Length > 0)
                {
                    bool isNewRow = false;
                    for (int jj = 0; jj < diffMaskTable.rows[nextPossible].dataBytes.Length; jj++)
                    {
                        if (diffMaskTable.rows[nextPossible].dataBytes[jj] == 0xFF)
                        {
                            isNewRow = true;
                            break;
                        }
                    }
                    if (isNewRow)
                    {
                        break;
                    }
                }
            }
            // If no later row qualifies the loop runs out and rows.Length is returned, which
            // nextPoint treats as the end.
            return (byte) nextPossible;
        }

        bool prepareParameters()
        {
            pars_header[0] = confTable.resourceIndex;
            pars_header[1] = currRow;
            pars_header[2] = currOffset;
            pars_header[3] = 0;

            // Example: a ten-byte row at offset 8 gives pendingBytes 2, so pars_header[3] is 2 and
            // pars_data is the two row bytes followed by four zeros.
            pendingBytes = (byte)((confTable.rows[currRow].dataBytes.Length - currOffset));
            if (pendingBytes >= 6)
            {
                pars_header[3] = 6;
                for (int ii = 0; ii < 6; ii++) pars_data[ii] = confTable.rows[currRow].dataBytes[ii + currOffset];
                return true;
            }
            else if (pendingBytes == 0)
                return false;
            {
                // Zeroing first keeps bytes from an earlier, longer chunk out of the padding.
                for (int ii = 0; ii < 6; ii++) pars_data[ii] = 0x00;
                pars_header[3] = pendingBytes;
                for (int ii=0; ii < pendingBytes; ii++) pars_data[ii] = confTable.rows[currRow].dataBytes[ii + currOffset];
                return true;
            }
        }

        //return true  fsm is ended
        public bool doFSM(ImageHelper helper, Settings_v2 settings, out bool isOk_out, out int progressPercent)
        {
            // Returns whether the run has ended; the call that moves to END still returns false,
            // and the next one reaches default, sets hasEnded and goes back to RESET.
            switch (fsmStep)
            {
                case FSMsteps.RESET:
                    init();
                    // RESET only sets flags; the write command and first chunk are queued on the
                    // next call, inside CHECK_WRITE_LOAD.
                    writeCommand = true;

                    bool hasNext = nextPoint(false);
                    if (hasNext)
                    {
                        writeParamtersAndStart = true;
                        fsmStep = FSMsteps.CHECK_WRITE_LOAD;
                    }
                    else
                    {
                        isOk = true;
                        fsmStep = FSMsteps.END;
                    }
                    break;

                case FSMsteps.CHECK_WRITE_LOAD:
                    // The status and response checked here are the ones read by the load
                    // procedures queued on an earlier call.
                    if (checkStatusAndResponse)
                    {
                        bool check;
                        bool isBusy;
                        check = check_StatusAndResponse(helper, out isBusy);
                        if (check)
                        {
                            retriesDone = 0;
                            hasNext = nextPoint(true);
                        
                            if (hasNext)
                            {
                                writeParamtersAndStart = true;
                                loadStatusAndResponse = true;
                                checkStatusAndResponse = true;
                            }
                            else
                            {
                                isOk = true;
                                fsmStep = FSMsteps.END;
                                break;
                            }
                        }
                        else
                        {
                            // A chunk's check may fail eleven times, the first plus ten retries,
                            // before the run ends with isOk false.
                            if (retriesDone < 10)
                            {
                                retriesDone++;
                                if (isBusy)
                                {
                                    // non rifaccio la scrittura dei parametri, 
                                    // ma inserisco solo un'altra lettura di status e risposta
                                    writeParamtersAndStart = false;
                                    loadStatusAndResponse = true;
                                    checkStatusAndResponse = true;
                                }
                                else
                                {
                                    // Any failure other than busy rewrites the same chunk, since
                                    // the cursor has not moved.
                                    writeParamtersAndStart = true;
                                    loadStatusAndResponse = true;
                                    checkStatusAndResponse = true;
                                }
                            }
                            else
                            {
                                isOk = false;
                                fsmStep = FSMsteps.END;
                                break;
                            }
                        }
                    }

                    // The write command is queued once per run, ahead of the first parameters.
                    if (writeCommand)
                    {
                        BusProcesses.BusProcesses.WriteResource.addWriteCommandProcedure(helper);
                        writeCommand = false;
                    }
                    if (writeParamtersAndStart)
                    {
                        bool prepareIsOk = prepareParameters();
                        if (prepareIsOk)
                        {
                            // Ten bytes: the four header bytes, then the six data bytes,
                            // zero-padded for a short chunk.
                            byte[] bytesToWrite = new byte[10];
                            pars_header[2] = currOffset;
                            for (int ii = 0; ii < 4; ii++) bytesToWrite[ii] = pars_header[ii];
                            for (int ii = 0; ii < 6; ii++) bytesToWrite[ii + 4] = pars_data[ii];
                            BusProcesses.BusProcesses.WriteResource.addWriteParametersProcedure(helper, bytesToWrite);
                            BusProcesses.BusProcesses.WriteResource.addWriteStartProcedure(helper);

                            checkStatusAndResponse = true;
                            loadStatusAndResponse = true;
                        }
                        else
                        {
                            // prepareParameters returns false only when no bytes remain after
                            // currOffset; the run then ends as successful.
                            isOk = true;
                            fsmStep = FSMsteps.END;
                            break;
                        }
                    }
                    // Once set this flag stays true for the rest of the run, so every later call
                    // in this step queues another status and response read.
                    if (loadStatusAndResponse)
                    {
                        BusProcesses.BusProcesses.WriteResource.addLoadProcedures(helper);
                    }

                    break;

                default:
                    hasEnded = true;
                    fsmStep = FSMsteps.RESET;
                    break;
            }
            // Progress and isOk are reported on every call, not only at the end.
            progressPercent = calculateProgressPercent();
            isOk_out = isOk; 
            return hasEnded;
        }

        int calculateProgressPercent()
        {
            // Integer percentage: 12 bytes written of 40 gives 30.
            if (totalBytesToWrite != 0) return 100 * totalWrittenBytes / totalBytesToWrite;
            return 0;
        }
    }
}
