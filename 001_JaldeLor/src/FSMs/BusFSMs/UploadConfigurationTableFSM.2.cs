/*
 * Reads a configuration table from a device into confTable's row byte arrays, in requests of at
 * most nine bytes each. Each doFSM call queues bus procedures on the helper and advances one step,
 * and the next call checks the status and response those procedures produced through the same
 * helper. The first request queues the write command, then parameters and start, then load
 * procedures. Later steps copy each response into the current row, move the row/offset cursor, and
 * retry failures up to ten times. doFSM returns true only on the call after the END step is
 * reached, and the call after that starts over from RESET.
 */
using System;
using JaldeLor.BusProcesses;

namespace JaldeLor.FSMs.BusFSMs
{
    public class UploadConfigurationTableFSM
    {
        private enum FSMsteps
        {
            RESET,
            CHECK_WRITE_LOAD,
            END
        }

        private FSMsteps fsmStep = FSMsteps.RESET;

        private DeviceConfigurationTables.ConfigurationTable confTable;
        
        private bool isOk = false;
        private bool hasEnded = false;

        private byte currOffset = 0;
        private byte currRow = 0;

        /// <summary>
        /// Request header: resource index, row, offset within the row, and byte count (1..9);
        /// pars_header[3] is also the amount the cursor advances after a successful read.
        /// </summary>
        private byte[] pars_header = new byte[4];
        private byte[] pars_data = new byte[6];
        private byte pendingBytes;
        
        /// <summary>
        /// Consecutive failed checks for the current chunk; reset to zero after every success.
        /// </summary>
        private byte retriesDone = 0;
        /// <summary>
        /// Flags set in one doFSM pass that decide what the CHECK_WRITE_LOAD branch checks and
        /// queues on the next pass.
        /// </summary>
        private bool checkStatusAndResponse = false;
        private bool writeCommand = false;
        private bool writeParamtersAndStart = false;
        
        private bool loadStatusAndResponse = false;

        /// <summary>
        /// Sum of all row lengths, computed in init; totalReadBytes grows by each chunk length
        /// after a successful read and drives the progress percent.
        /// </summary>
        private int totalBytesToRead;
        private int totalReadBytes;

        public UploadConfigurationTableFSM(DeviceConfigurationTables.ConfigurationTable confTable)
        {
            this.confTable = confTable;
            init();
        }

        /// <summary>
        /// Clears the cursor, flags and counters and recomputes the total, so the table can be read
        /// again after a previous run finished.
        /// </summary>
        private void init()
        {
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

            totalReadBytes = 0;
            totalBytesToRead = 0;
            for (int i = 0; i < confTable.rows.Length; i++)
            {
                totalBytesToRead += confTable.rows[i].dataBytes.Length;
            }
        }
        
        /// <summary>
        /// Returns true only when status reports success and the response check, given the
        /// requested chunk length from pars_header[3], passes. isBusy is true only when status is
        /// not OK but reports busy, which makes the caller poll again without resending the
        /// request.
        /// </summary>
        private bool check_StatusAndResponse(EIBA.DownloadImageHelper.ImageHelper helper, out bool isBusy)
        {
            bool statusIsOk = false;
            bool statusIsBusy = false;
            bool responseIsOk = false;
            if (BusProcesses.BusProcesses.ReadResource.checkStatusIsOk(helper))
            {
                statusIsOk = true;
            }
            else if (BusProcesses.BusProcesses.ReadResource.checkStatusIsBusy(helper))
            {
                statusIsOk = false;
                statusIsBusy = true;
            }
            else
            {
                statusIsOk = false;
                statusIsBusy = false;
            }
            if (BusProcesses.BusProcesses.ReadResource.checkResponseIsOk(helper, new byte[]{ pars_header[3] }))
            {
                responseIsOk = true;
            }
            else
            {
                responseIsOk = false;
            }

            if (statusIsOk && responseIsOk)
            {
                isBusy = false;
                return true;
            }
            else if (statusIsBusy)
            {
                isBusy = true;
                return false;
            }
            else
            {
                isBusy = false;
                return false;
            }
        }
        
        /// <summary>
        /// Moves the cursor to the next chunk. With doStep it first advances by the chunk just
        /// read; when the current row has no bytes left it jumps to the next non-empty row at
        /// offset 0, returning false once past the last row. Example: a 20-byte row is read at
        /// offsets 0, 9 and 18 with counts 9, 9 and 2, then the offset reaches 20 and the cursor
        /// moves on.
        /// </summary>
        private bool nextPoint(bool doStep)
        {
            // An empty table has nothing to read, so RESET goes straight to END with isOk true.
            if (confTable.rows.Length.Equals(0))
            {
                return false;
            }

            if (doStep)
            {
                currOffset = (byte)(currOffset + pars_header[3]);
                totalReadBytes += pars_header[3];
            }
            
            pendingBytes = (byte)(confTable.rows[currRow].dataBytes.Length - currOffset);
            if (pendingBytes <= 0)
            {
                currRow = nextRowIndex();
                currOffset = 0;
                if (currRow >= confTable.rows.Length)
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Skips rows whose data array is empty; the result can equal rows.Length, which nextPoint
        /// treats as the end.
        /// </summary>
        private byte nextRowIndex()
        {
            int rowsIndex = currRow + 1;
            while (rowsIndex < confTable.rows.Length)
            {
                if (confTable.rows[rowsIndex].dataBytes.Length > 0)
                {
                    break;
                }
                rowsIndex++;
            }
            return (byte)rowsIndex;
        }

        /// <summary>
        /// Fills the header for the chunk at the cursor, capping the count at nine; returns false
        /// when the current row has no bytes left.
        /// </summary>
        private bool prepareParameters()
        {
            pars_header[0] = confTable.resourceIndex;
            pars_header[1] = currRow;
            pars_header[2] = currOffset;

            pendingBytes = (byte)(confTable.rows[currRow].dataBytes.Length - currOffset);
            if (pendingBytes >= 9)
            {
                pars_header[3] = 9;
                return true;
            }
            else if (pendingBytes > 0)
            {
                pars_header[3] = pendingBytes;
                return true;
            }
            else
            {
                pars_header[3] = 0;
                return false;
            }
        }

        /// <summary>
        /// The response segment's first byte is the returned length and the data follows it. Bytes
        /// that would fall beyond the row's end are dropped, and nothing is copied if no response
        /// segment exists.
        /// </summary>
        private void copyResponse(EIBA.DownloadImageHelper.ImageHelper helper)
        {
            EIBA.DownloadImageHelper.ImageSegment result = null;
            if (BusProcesses.BusProcesses.ResponseSegmentExist(helper, out result))
            {
                byte respLen = result.Data[0];
                for (int i = 0; i < respLen; i++)
                {
                    if (i + currOffset < confTable.rows[currRow].dataBytes.Length)
                        confTable.rows[currRow].dataBytes[currOffset + i] = result.Data[i + 1];
                }
            }
        }

        /// <summary>
        /// Outputs are refreshed on every call: the progress percent, the current success flag and
        /// the table being filled, which is the same object passed to the constructor.
        /// </summary>
        public bool doFSM(EIBA.DownloadImageHelper.ImageHelper helper, out bool isOk_out, out DeviceConfigurationTables.ConfigurationTable configurationTable, out int progressPercent)
        {
            switch (fsmStep)
            {
                //-----------------------------------------------------
                case FSMsteps.RESET:
                    init();
                    // The write command is queued only once, on the first CHECK_WRITE_LOAD pass.
                    writeCommand = true;
                    if (nextPoint(false))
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

                //-----------------------------------------------------
                case FSMsteps.CHECK_WRITE_LOAD:
                    // False on the first pass after RESET, so that pass only queues the initial
                    // request without checking any status.
                    if (checkStatusAndResponse)
                    {
                        bool statusOk, busy;
                        statusOk = check_StatusAndResponse(helper, out busy);
                        if (statusOk)
                        {
                            copyResponse(helper);
                            retriesDone=0;
                            if (nextPoint(true))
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
                            // Up to ten retries per chunk: a busy device is only polled again by
                            // reloading status, while any other failure resends parameters and
                            // start for the same chunk.
                            if (retriesDone < 10)
                            {
                                retriesDone++;
                                if (busy)
                                {
                                    writeParamtersAndStart = false;
                                    loadStatusAndResponse = true;
                                    checkStatusAndResponse = true;
                                }
                                else
                                {
                                    writeParamtersAndStart = true;
                                    loadStatusAndResponse = true;
                                    checkStatusAndResponse = true;
                                }
                            }
                            else
                            {
                                // The eleventh consecutive failure for one chunk gives up with
                                // isOk false.
                                isOk = false;
                                fsmStep = FSMsteps.END;
                                break;
                            }
                        }
                    }
                    if (writeCommand)
                    {
                        BusProcesses.BusProcesses.ReadResource.addWriteCommandProcedure(helper);
                        writeCommand = false;
                    }
                    if (writeParamtersAndStart)
                    {
                        if (prepareParameters())
                        {
                            // Ten-byte parameter block: the four header bytes followed by the six
                            // pars_data bytes.
                            byte[] buff = new byte[10];
                            pars_header[2] = currOffset;
                            for (int i = 0; i < 4; i++)
                                buff[i] = pars_header[i];
                            for (int i = 0; i < 6; i++)
                                buff[i + 4] = pars_data[i];
                            BusProcesses.BusProcesses.ReadResource.addWriteParametersProcedure(helper, buff);
                            BusProcesses.BusProcesses.ReadResource.addWriteStartProcedure(helper);
                            checkStatusAndResponse = true;
                            loadStatusAndResponse = true;
                        }
                        else
                        {
                            isOk = true;
                            fsmStep = FSMsteps.END;
                            break;
                        }
                    }
                    if (loadStatusAndResponse)
                    {
                        BusProcesses.BusProcesses.ReadResource.addLoadProcedures(helper);
                    }
                    break;

                //-----------------------------------------------------
                default:
                    // END step: reports completion and rewinds to RESET, so the following call
                    // reads the table again from the start.
                    hasEnded = true;
                    fsmStep = FSMsteps.RESET;
                    break;
            }

            progressPercent = calculateProgressPercent();
            isOk_out = isOk;
            configurationTable = confTable;
            return hasEnded;
        }

        /// <summary>
        /// Integer percentage of bytes read; for example 9 of 20 bytes gives 45, and a table with
        /// no bytes reports 0 rather than dividing by zero.
        /// </summary>
        private int calculateProgressPercent()
        {
            if (totalBytesToRead == 0) return 0;
            return (100 * totalReadBytes / totalBytesToRead);
        }
    }
}
