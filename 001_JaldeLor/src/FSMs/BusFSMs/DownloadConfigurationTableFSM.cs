/*
 * Downloads one configuration table to a device as a sequence of bus procedures, driven by
 * repeated calls to doFSM that each perform one step. Each row's data bytes are sent in chunks of
 * at most six, framed by a four-byte header of resource index, row, offset and chunk length. Each
 * chunk is followed by a load, and its status and response are checked on the next call. A
 * confirmed chunk advances the row and offset cursor and the written-byte count that drives the
 * progress percentage. A failed check resends or reloads the chunk up to ten times before the run
 * ends with failure.
 */
using System;
using EtecDOM;
using EtecHawk;
using EtecInterop;
using System.Xml.Serialization;
using JaldeLor.BusProcesses;
using EIBA.DownloadImageHelper;
using EIBA.Hawk.Utils;
using JaldeLor.Model;
using EIBA.Hawk.Utils;
using JaldeLor.BusProcesses;


namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadConfigurationTableFSM
    {


        /// <summary>
        /// Steps of doFSM: RESET prepares a run, CHECK_WRITE_LOAD repeats once per call over
        /// checking, writing and loading chunks, and END reports completion and returns to RESET.
        /// </summary>
        private enum FSMsteps
        {
            RESET,
            CHECK_WRITE_LOAD,
            END
        }
        /// <summary>
        /// Current step; it starts at RESET and is set back to RESET by END, so the same instance
        /// can run again.
        /// </summary>
        private FSMsteps fsmStep;

        private bool isOk;                        // final status       -> result of the complete procedure
        private bool hasEnded;                    // final state        -> finish the FSM: no more procedures to handle
        private DeviceConfigurationTables.ConfigurationTable confTable;

        /// <summary>
        /// Cursor into the table: currRow is the row being sent and currOffset the first byte in it
        /// not yet confirmed; both are bytes, so they only hold 0 to 255.
        /// </summary>
        private byte currOffset;
        private byte currRow;
        /// <summary>
        /// Consecutive failed checks for the current chunk; reset to zero each time a chunk is
        /// confirmed.
        /// </summary>
        private byte retriesDone;
        /// <summary>
        /// Bytes of the current row from currOffset to its end, recomputed by nextPoint and
        /// prepareParameters.
        /// </summary>
        private byte pendingBytes;
        /// <summary>
        /// Header of the chunk being sent: resource index, row, offset and number of data bytes;
        /// element 3 also tells nextPoint how far to advance and tells check_StatusAndResponse
        /// which response to expect.
        /// </summary>
        private byte[] pars_header = new byte[4];
        /// <summary>
        /// Payload of the chunk, always six bytes, zero-padded past the chunk length.
        /// </summary>
        private byte[] pars_data = new byte[6];

        /// <summary>
        /// Sum of all rows' data lengths and the bytes confirmed so far, used only for the progress
        /// percentage.
        /// </summary>
        private int totalBytesToWrite;
        private int totalWrittenBytes;


        /// <summary>
        /// Work queued for the next CHECK_WRITE_LOAD call, handled in this order: check the last
        /// load, send the write command, send the chunk and start, then load.
        /// </summary>
        private bool checkStatusAndResponse;      // flag
        private bool writeCommand;                // flag
        private bool writeParamtersAndStart;      // flag        -> multiple write service
        private bool loadStatusAndResponse;       // flag        -> multiple downl

        public DownloadConfigurationTableFSM(DeviceConfigurationTables.ConfigurationTable confTable)
        {
            this.confTable = confTable;
            this.init();
        }

        /// <summary>
        /// Returns the run to row 0, offset 0, with no chunk pending, and recomputes the total;
        /// RESET calls it so each run starts clean. Zeroing pars_header[3] makes the first
        /// nextPoint(true) advance by nothing.
        /// </summary>
        private void init()
        {
            this.fsmStep = FSMsteps.RESET;
            isOk = false;
            hasEnded = false;
            currRow = 0;
            currOffset = 0;
            retriesDone = 0;
            pars_header[3] = 0;

            checkStatusAndResponse = false;
            writeCommand = false;
            writeParamtersAndStart = false;                     // flag        -> multiple write service
            loadStatusAndResponse = false;                      // flag        -> multiple download

            totalWrittenBytes = 0;

            totalBytesToWrite = 0;
            for (int idx = 0; idx < confTable.rows.Length; idx++)
            {
                totalBytesToWrite += confTable.rows[idx].dataBytes.Length;
            }

        }

        /// <summary>
        /// Returns true only when the status is OK and the response matches the last chunk length.
        /// Otherwise it returns false and sets isBusy when the status is busy, so the caller can
        /// tell a busy device from any other failure.
        /// </summary>
        private bool check_StatusAndResponse(ImageHelper helper, out bool isBusy)
        {
            bool isOkStatus = false;
            bool isBusyStatus = false;
            bool isOkResponse = false;

            if (BusProcesses.BusProcesses.WriteResource.checkStatusIsOk(helper))        // Check STATUS ( OK; BUSY )
            {
                isOkStatus = true;
            }
            else if (BusProcesses.BusProcesses.WriteResource.checkStatusIsBusy(helper))
            {
                isOkStatus = false;
                isBusyStatus = true;
            }
            else  // other error cases
            {
                isOkStatus = false;
                isBusyStatus = false;
            }

            if (BusProcesses.BusProcesses.WriteResource.checkResponseIsOk( helper, new byte[] { pars_header[3] } ))   // Check RESPONSE IS OK
            {
                isOkResponse = true;
            }
            else
            {
                isOkResponse = false;
            }

            if (isOkStatus && isOkResponse)
            {
                isBusy = false;
                return true;
            }
            else
                if (isBusyStatus)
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
        /// Moves the cursor past a confirmed chunk when doStep is set, then reports whether
        /// anything remains; it returns false for a table with no rows or when no later row has
        /// data. For example, with a 10-byte row 0 and a confirmed 6-byte chunk at offset 0, the
        /// offset becomes 6, 4 bytes remain and it returns true. After the next 4-byte chunk, the
        /// offset reaches 10 and the cursor moves to the next non-empty row at offset 0.
        /// </summary>
        private bool nextPoint(bool doStep)
        {
            if (confTable.rows.Length.Equals(0))
            {
                return false;
            }
            if (doStep)
            {
                currOffset += pars_header[3];
                totalWrittenBytes += pars_header[3];
            }
            pendingBytes = (byte)(confTable.rows[currRow].dataBytes.Length - currOffset);
            // pendingBytes is unsigned, so this branch is reached only when the row is fully sent
            // or empty.
            if (pendingBytes <= 0)
            {
                currRow = nextRowIndex();
                currOffset = 0;
                if (currRow >= confTable.rows.Length)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Returns the index of the first row after currRow whose data is not empty, or rows.Length
        /// when there is none, which nextPoint reads as the end of the table.
        /// </summary>
        private byte nextRowIndex()
        {
            int nextIdx = currRow + 1;
            while (nextIdx < confTable.rows.Length)
            {
                if (confTable.rows[nextIdx].dataBytes.Length > 0)
                {
                    break;
                }
                else
                {
                    nextIdx++;
                }
            }
            return (byte)nextIdx;

        }

        /// <summary>
        /// Fills the header and payload for the chunk at the cursor and returns false only when the
        /// row has no bytes left. A full chunk takes six bytes; a shorter tail, such as the last 4
        /// bytes of a 10-byte row, sets the length to 4 and leaves payload bytes 4 and 5 at zero.
        /// </summary>
        private bool prepareParameters()
        {
            // prepare the parameters for the possible operations
            pars_header[0] = this.confTable.resourceIndex;
            pars_header[1] = currRow;
            pars_header[2] = currOffset;
            pars_header[3] = 0;
            pendingBytes = (byte)(confTable.rows[currRow].dataBytes.Length - currOffset);

            if (pendingBytes >= 6)
            {
                pars_header[3] = 6;
                for (int i = 0; i < 6; i++)
                {
                    pars_data[i] = confTable.rows[currRow].dataBytes[i + currOffset];
                }
                return true;
            }
            else if (pendingBytes == 0)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < 6; i++)
                {
                    pars_data[i] = 0;
                }
                pars_header[3] = pendingBytes;
                for (int i = 0; i < pendingBytes; i++)
                {
                    pars_data[i] = confTable.rows[currRow].dataBytes[i + currOffset];
                }
                return true;
            }
        }

        /// <summary>
        /// Performs one step per call and returns true only on the call that handles END, with
        /// isOk_out giving the result and progressPercent the share of bytes confirmed so far.
        /// Procedures queued on helper in one call are checked through helper on the following
        /// call.
        /// </summary>
        public bool doFSM(ImageHelper helper, Settings_v2 settings, out bool isOk_out, out int progressPercent)
        {
            bool ok;
            bool busy;

            switch (fsmStep)
            {
                // The first nextPoint advances by zero and only checks that some row has data; a
                // table with no rows, or none with data, ends at once with success.
                case FSMsteps.RESET:
                    init();
                    // The write command is queued once per run and sent with the first chunk.
                    writeCommand = true;
                    if (nextPoint(true))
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


                    // Skipped on the first pass of a run, since nothing has been loaded yet.
                    if (checkStatusAndResponse)
                    {
                        ok = check_StatusAndResponse(helper, out busy);
                        if (ok)
                        {
                            retriesDone = 0;
                            // Only a confirmed chunk moves the cursor, so a failed chunk is resent
                            // from the same row and offset.
                            if (nextPoint(true))
                            {
                                writeParamtersAndStart = true;
                                loadStatusAndResponse = true;
                                checkStatusAndResponse = true; // after write, check again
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
                            // Ten retries are allowed per chunk; the eleventh consecutive failure
                            // ends the run with isOk false.
                            if (retriesDone < 10)
                            {
                                retriesDone++;
                                if (busy)    // device is busy: write STATUS again
                                {
                                    writeParamtersAndStart = false; // employ the same parameters in next step
                                    loadStatusAndResponse = true;
                                    checkStatusAndResponse = true;  // after write, check again
                                }
                                else         // No response: repeat write data + repeat STATUS + LOAD
                                {
                                    writeParamtersAndStart = true;
                                    loadStatusAndResponse = true;
                                    checkStatusAndResponse = true;  // after write, check again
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

                    if (writeCommand)
                    {
                        BusProcesses.BusProcesses.WriteResource.addWriteCommandProcedure(helper);
                        writeCommand = false;
                    }
                    if (writeParamtersAndStart)
                    {
                        if (prepareParameters())
                        {
                            // Ten bytes are sent: the four header bytes followed by the six
                            // payload bytes.
                            byte[] pars = new byte[pars_header.Length + 6];
                            pars_header[2] = currOffset;
                            for (int i = 0; i < pars_header.Length; i++)
                            {
                                pars[i] = pars_header[i];
                            }
                            for (int i = 0; i < pars_data.Length; i++)
                            {
                                pars[i + pars_header.Length] = pars_data[i];
                            }
                            BusProcesses.BusProcesses.WriteResource.addWriteParametersProcedure(helper, pars);           // Command  + address + data
                            BusProcesses.BusProcesses.WriteResource.addWriteStartProcedure(helper);                      // Command : Start dlownload
                            checkStatusAndResponse = true;  // after write, check again
                            loadStatusAndResponse = true;   // after load, check again
                        }
                        else
                        {
                            // Reached when no bytes remain at the cursor, which counts as a
                            // finished download.
                            isOk = true;
                            fsmStep = FSMsteps.END;
                            break;
                        }

                    }
                    // Load is queued on every pass through this step, whether a new chunk was
                    // written or a busy device is only being polled again.
                    if (loadStatusAndResponse)
                    {
                        BusProcesses.BusProcesses.WriteResource.addLoadProcedures(helper);

                    }
                    break;
                // hasEnded is set here and returned by this same call, while the step goes back to
                // RESET so a further call starts a new run through init.
                case FSMsteps.END:
                    hasEnded = true;
                    fsmStep = FSMsteps.RESET;
                    break;
                default:
                    hasEnded = true;
                    fsmStep = FSMsteps.RESET;
                    break;
            }

            // Calculate percent of progress
            progressPercent = calculateProgressPercent();

            isOk_out = isOk;
            return hasEnded;
        }

        /// <summary>
        /// Integer percentage of bytes confirmed; for rows of 10 and 4 bytes, after the first
        /// 6-byte chunk it is 600 / 14 = 42. An empty table gives 0.
        /// </summary>
        private int calculateProgressPercent()
        {
            if (totalBytesToWrite != 0)
            {
                return (int)((100 * totalWrittenBytes) / totalBytesToWrite);
            }
            return 0;
        }







    }
}
