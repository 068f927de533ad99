/*
 * Reads a device configuration table into confTable in chunks of at most nine bytes per row, by
 * queuing bus procedures on an ImageHelper, one doFSM call per step. RESET positions the cursor at
 * the first row with data and requests a write command. CHECK_WRITE_LOAD queues write-parameter,
 * write-start and load procedures, and on the next call checks status and response, copies the
 * returned bytes and advances the row and offset. A failed check is retried up to ten times before
 * the read ends unsuccessfully. The flags, pars_header and the row/offset cursor persist between
 * calls, so the same object must be driven until doFSM returns true.
 */
using EIBA.DownloadImageHelper;
using JaldeLor.BusProcesses;
using System;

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

        private FSMsteps fsmStep;
        private bool isOk;
        private bool hasEnded;

        private DeviceConfigurationTables.ConfigurationTable confTable;
        /// <summary>
        /// Cursor into confTable: currRow selects the row and currOffset the next unread byte
        /// within that row's dataBytes.
        /// </summary>
        private byte currOffset;
        private byte currRow;
        private byte retriesDone;

        /// <summary>
        /// Request header: resource index, row, offset and chunk length. Element 3 is also the step
        /// that nextPoint(true) advances by and the value the response is checked against.
        /// </summary>
        private byte[] pars_header = new byte[4];
        private byte[] pars_data = new byte[6];
        private byte pendingBytes;

        /// <summary>
        /// Progress counters: the sum of all row lengths, and the bytes confirmed so far.
        /// </summary>
        private int totalBytesToRead;
        private int totalReadBytes;

        /// <summary>
        /// These flags decide what the next CHECK_WRITE_LOAD call checks and queues. They carry the
        /// plan from one call to the next.
        /// </summary>
        private bool checkStatusAndResponse;
        private bool writeCommand;
        private bool writeParamtersAndStart;
        private bool loadStatusAndResponse;

        public UploadConfigurationTableFSM(DeviceConfigurationTables.ConfigurationTable confTable)
        {
            this.confTable = confTable;
            init();
        }

        private void init()
        {
            fsmStep = FSMsteps.RESET;
            isOk = false;
            hasEnded = false;
            currRow = 0;
            currOffset = 0;
            retriesDone = 0;
            // Zeroing the chunk length makes the nextPoint(true) in RESET advance by nothing, so
            // reading starts at row 0, offset 0.
            pars_header[3] = 0x00;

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
        /// Succeeds only when the status is OK and the response matches the requested chunk length.
        /// isBusy is true only for a busy status, which the caller treats as a cue to re-poll
        /// rather than resend.
        /// </summary>
        private bool check_StatusAndResponse(ImageHelper helper, out bool isBusy)
        {
            bool isOk_workflow = false;
            bool isBusy_workflow = false;
            if (BusProcesses.BusProcesses.ReadResource.checkStatusIsOk(helper))
            {
                isOk_workflow = true;
            }
            else
            {
                if (BusProcesses.BusProcesses.ReadResource.checkStatusIsBusy(helper))
                {
                    isOk_workflow = false;
                    isBusy_workflow = true;
                }
                else
                {
                    isOk_workflow = false;
                    isBusy_workflow = false;
                }
            }

            bool isOk_response = false;
            if (BusProcesses.BusProcesses.ReadResource.checkResponseIsOk(helper, new byte[] { pars_header[3] }))
            {
                isOk_response = true;
            }
            else
            {
                isOk_response = false;
            }

            if (isOk_workflow && isOk_response)
            {
                isBusy = false;
                return true;
            }
            else
            {
                if (isBusy_workflow)
                {
                    isBusy = true;
                    return false;
                }
            }

            isBusy = false;
            return false;
        }

        /// <summary>
        /// Advances the cursor by the last chunk length when doStep is set. When the current row is
        /// used up, it moves to the next non-empty row at offset 0. Returns false when the table is
        /// empty or no rows remain.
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
                totalReadBytes += pars_header[3];
            }

            pendingBytes = (byte)(confTable.rows[currRow].dataBytes.Length - currOffset);
            // pendingBytes is a byte, so this branch is taken only when it is exactly zero,
            // meaning the row is fully read.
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
        /// Skips rows with empty dataBytes. Returns confTable.rows.Length when no later row has
        /// data, which nextPoint treats as the end.
        /// </summary>
        private byte nextRowIndex()
        {
            int nextRow = currRow + 1;
            for (; nextRow < confTable.rows.Length; nextRow++)
            {
                if (confTable.rows[nextRow].dataBytes.Length > 0)
                {
                    break;
                }
            }
            return (byte)nextRow;
        }

        /// <summary>
        /// Fills the header for the next request, capping the chunk at nine bytes. For a 20-byte
        /// row the chunks are 9 at offset 0, 9 at offset 9 and 2 at offset 18. Returns false if the
        /// row has nothing left.
        /// </summary>
        private bool prepareParameters()
        {
            pars_header[0] = confTable.resourceIndex;
            pars_header[1] = currRow;
            pars_header[2] = currOffset;
            pars_header[3] = 0x00;

            pendingBytes = (byte)(confTable.rows[currRow].dataBytes.Length - currOffset);
            if (pendingBytes >= 9)
            {
                pars_header[3] = 9;
                return true;
            }
            if (pendingBytes <= 0)
            {
                return false;
            }
            pars_header[3] = pendingBytes;
            return true;
        }

        /// <summary>
        /// The response's first byte is its byte count, and the data follows from index 1. Bytes
        /// that would fall beyond the row's length are dropped.
        /// </summary>
        private void copyResponse(ImageHelper helper)
        {
            ImageSegment response = null;
            bool existResponse = BusProcesses.BusProcesses.ResponseSegmentExist(helper, out response);
            if (existResponse)
            {
                byte copyBytes = response.Data[0];
                for (int i = 0; i < copyBytes; i++)
                {
                    if ((i + currOffset) < confTable.rows[currRow].dataBytes.Length)
                    {
                        confTable.rows[currRow].dataBytes[(currOffset + i)] = response.Data[1 + i];
                    }
                }
            }
        }

        /// <summary>
        /// Runs one step per call and reports the progress, the success flag and the table. Returns
        /// true on exactly one call after the read finishes; the call after that starts a fresh
        /// read.
        /// </summary>
        public bool doFSM(ImageHelper helper, out bool isOk_out, out DeviceConfigurationTables.ConfigurationTable configurationTable, out int progressPercent)
        {
            switch (fsmStep)
            {
                case FSMsteps.RESET:
                    init();
                    writeCommand = true;
                    // An empty table, or one whose rows are all empty, ends at once with isOk
                    // true.
                    bool writeNext = nextPoint(true);
                    if (writeNext)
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
                    {
                        // This is false on the first pass after RESET, so that pass only queues
                        // requests.
                        if (checkStatusAndResponse)
                        {
                            bool isDone_check;
                            bool isBusy_check;
                            isDone_check = check_StatusAndResponse(helper, out isBusy_check);
                            if (isDone_check)
                            {
                                copyResponse(helper);
                                retriesDone = 0;

                                // After a confirmed chunk, the cursor advances. The code below
                                // then queues the request for the next chunk within this same
                                // call.
                                bool retNext = nextPoint(true);
                                if (retNext)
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
                                // Up to ten consecutive failed checks are tolerated. retriesDone
                                // is cleared on each success, so the limit applies per chunk.
                                if (retriesDone < 10)
                                {
                                    retriesDone++;
                                    if (isBusy_check)
                                    {
                                        // While the device is busy, only the load procedures are
                                        // queued again, so the status is polled without resending
                                        // the parameters.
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
                                    isOk = false;
                                    fsmStep = FSMsteps.END;
                                    break;
                                }
                            }
                        }

                        if (this.writeCommand)
                        {
                            BusProcesses.BusProcesses.ReadResource.addWriteCommandProcedure(helper);
                            this.writeCommand = false;
                        }

                        if (this.writeParamtersAndStart)
                        {
                            bool isprepared_par = prepareParameters();
                            if (isprepared_par)
                            {
                                // The command is ten bytes: the four header bytes followed by the
                                // six bytes of pars_data.
                                byte[] commandData = new byte[10];
                                pars_header[2] = currOffset;
                                for (int i = 0; i < 4; i++)
                                {
                                    commandData[i] = pars_header[i];
                                }
                                for (int i = 0; i < 6; i++)
                                {
                                    commandData[4 + i] = pars_data[i];
                                }
                                BusProcesses.BusProcesses.ReadResource.addWriteParametersProcedure(helper, commandData);
                                BusProcesses.BusProcesses.ReadResource.addWriteStartProcedure(helper);

                                this.checkStatusAndResponse = true;
                                this.loadStatusAndResponse = true;
                            }
                            else
                            {
                                isOk = true;
                                fsmStep = FSMsteps.END;
                                break;
                            }
                        }

                        // The load procedures are queued after every write or retry so the next
                        // call has a status and response to check.
                        if (this.loadStatusAndResponse)
                        {
                            BusProcesses.BusProcesses.ReadResource.addLoadProcedures(helper);
                        }
                    }
                    break;

                // Reached on the call after END was set. It flags the end once and rearms RESET,
                // whose init clears hasEnded again.
                default:
                    hasEnded = true;
                    fsmStep = FSMsteps.RESET;
                    break;
            }

            progressPercent = calculateProgressPercent();
            isOk_out = isOk;
            configurationTable = confTable;
            return hasEnded;
        }

        private int calculateProgressPercent()
        {
            // Prevents division by zero when every row is empty.
            if (totalBytesToRead == 0)
            {
                return 0;
            }

            // Integer percentage. With rows of 20 and 5 bytes, after the first 9-byte chunk this
            // gives 100*9/25 = 36.
            return ((100 * totalReadBytes) / totalBytesToRead);
        }
    }
}
