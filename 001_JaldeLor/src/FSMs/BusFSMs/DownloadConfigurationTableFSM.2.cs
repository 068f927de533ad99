/*
 * Downloads one configuration table to the device in steps, queuing bus procedures on an
 * ImageHelper on each doFSM call. The table goes out row by row in chunks of at most six data
 * bytes, each preceded by a four-byte header of resource index, row, offset and chunk length.
 * Those ten bytes are sent as the parameter block of a write command followed by a start. On the
 * next doFSM call the loaded status and response are checked: success moves to the next chunk, a
 * busy status only reloads them, and any other failure resends the same chunk, up to ten retries
 * per chunk. The caller keeps calling doFSM until it returns true, reading the result and a
 * percentage of bytes written from its out parameters.
 */
using System;
using System.Windows.Forms;

using JaldeLor.BusProcesses;

using EIBA.DownloadImageHelper;

using System.Configuration.Install;

namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadConfigurationTableFSM
    {
            /// <summary>
            /// RESET prepares the first chunk without queuing anything, and CHECK_WRITE_LOAD does
            /// all bus work. END is handled by the default branch, which reports completion and
            /// returns to RESET.
            /// </summary>
            private enum FSMsteps { RESET = 0, CHECK_WRITE_LOAD = 1, END = 2 };
            private FSMsteps fsmStep = FSMsteps.RESET;

            private bool isOk = false;
            private bool hasEnded = false;

            /// <summary>
            /// Position of the next chunk. Both are bytes, so row indices and offsets within a row
            /// range from 0 to 255.
            /// </summary>
            private byte currRow = 0;
            private byte currOffset = 0;
            private DeviceConfigurationTables.ConfigurationTable confTable;
            private byte pendingBytes;
            /// <summary>
            /// Header layout: [0] resource index, [1] row, [2] offset, [3] chunk length. [3] is
            /// also the step nextPoint adds after a confirmed chunk and the response value
            /// check_StatusAndResponse expects.
            /// </summary>
            private byte[] pars_header = new byte[4];
            /// <summary>
            /// Chunk payload; a short chunk is zero-filled past its length.
            /// </summary>
            private byte[] pars_data = new byte[6];

            /// <summary>
            /// Retries for the current chunk. It is reset on every confirmed chunk, so the limit of
            /// ten applies per chunk.
            /// </summary>
            private byte retriesDone = 0;

            /// <summary>
            /// These flags tell the current doFSM call which check to run and which procedures to
            /// queue; they carry over from one call to the next.
            /// </summary>
            private bool checkStatusAndResponse = false;
            private bool writeCommand = false;
            private bool writeParamtersAndStart = false;
            private bool loadStatusAndResponse = false;

            /// <summary>
            /// The sum of all row lengths, counted by init, and the bytes confirmed so far;
            /// together they give the progress percentage.
            /// </summary>
            private int totalBytesToWrite;
            private int totalWrittenBytes;

            public DownloadConfigurationTableFSM(DeviceConfigurationTables.ConfigurationTable confTable)
            {
                this.confTable = confTable;
                init();
            }

            /// <summary>
            /// Clears all progress so the table can be sent again from the start. Setting
            /// pars_header[3] to 0 makes the first nextPoint(true) step by nothing.
            /// </summary>
            private void init()
            {
                fsmStep = FSMsteps.RESET;

                isOk = false;
                hasEnded = false;

                currRow = 0;
                currOffset = 0;
                retriesDone = 0;
                pars_header[3] = 0;

                checkStatusAndResponse = false;
                writeCommand = false;
                writeParamtersAndStart = false;
                loadStatusAndResponse = false;

                totalWrittenBytes = 0;
                totalBytesToWrite = 0;
                for (int i = 0; i < confTable.rows.Length; i++) totalBytesToWrite += confTable.rows[i].dataBytes.Length;
            }

            /// <summary>
            /// Returns true only when the status is ok and the response matches the chunk length in
            /// pars_header[3]. isBusy is true only for a busy status, whatever the response. An ok
            /// status with a wrong response, or any other status, gives false with isBusy false,
            /// which makes doFSM resend the chunk.
            /// </summary>
            private bool check_StatusAndResponse(ImageHelper helper, out bool isBusy)
            {
                bool statusIsOk = false;
                bool statusIsBusy = false;
                bool responseIsOk = false;

                if (BusProcesses.BusProcesses.WriteResource.checkStatusIsOk(helper))
                {
                    statusIsOk = true;
                }
                else if (BusProcesses.BusProcesses.WriteResource.checkStatusIsBusy(helper))
                {
                    statusIsOk = false;
                    statusIsBusy = true;
                }
                else
                {
                    statusIsOk = false;
                    statusIsBusy = false;
                }

                if (BusProcesses.BusProcesses.WriteResource.checkResponseIsOk(helper, new byte[] { pars_header[3] }))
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
                else
                {
                    if (statusIsBusy)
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
            }

            /// <summary>
            /// With doStep it first moves past the chunk just confirmed, then finds where the next
            /// chunk starts; it returns false when the table is empty or every row is done. With
            /// rows of 8, 0 and 3 bytes, the chunks are row 0 offset 0 (6 bytes), row 0 offset 6 (2
            /// bytes), then row 1 is skipped and row 2 offset 0 (3 bytes); after that the row index
            /// reaches 3 and the method returns false.
            /// </summary>
            private bool nextPoint(bool doStep)
            {
                if (confTable.rows.Length.Equals(0))
                {
                    return false;
                }
                else
                {
                    
                    if (doStep)
                    {
                        currOffset += pars_header[3];
                        totalWrittenBytes += pars_header[3];
                    }

                    pendingBytes = (byte)(confTable.rows[currRow].dataBytes.Length - currOffset);

                    if (pendingBytes > 0)
                    {
                        return true;
                    }
                    else
                    {
                        // The row is finished, so move to the next row with data and reset the
                        // offset to 0. nextRowIndex returns rows.Length when no row is left, which
                        // ends the download.
                        currRow = nextRowIndex();
                        currOffset = 0;
                        if (currRow < confTable.rows.Length)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }


            /// <summary>
            /// Scans forward from the row after currRow and stops at the first row with data bytes,
            /// or at rows.Length if there is none.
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
            /// Fills header and payload for the chunk at currRow and currOffset: six bytes when at
            /// least six remain, otherwise all that remain. E.g. two pending bytes b6 and b7 give
            /// length 2 and payload {b6, b7, 0, 0, 0, 0}. Returns false when nothing is pending,
            /// which doFSM treats as the end of the table.
            /// </summary>
            private bool prepareParameters()
            {
                pars_header[0] = confTable.resourceIndex;
                pars_header[1] = currRow;
                pars_header[2] = currOffset;
                pars_header[3] = 0;

                pendingBytes = (byte)(confTable.rows[currRow].dataBytes.Length - currOffset);
                if (pendingBytes >= 6)
                {
                    pars_header[3] = 6;
                    for (int i = 0; i < 6; i++) pars_data[i] = confTable.rows[currRow].dataBytes[i + currOffset];
                    return true;
                }
                else
                {
                    if (pendingBytes == 0) return false;

                    for (int i = 0; i < 6; i++) pars_data[i] = 0;
                    pars_header[3] = pendingBytes;
                    for (int i = 0; i < pendingBytes; i++) pars_data[i] = confTable.rows[currRow].dataBytes[i + currOffset];
                    return true;
                }
            }



            /// <summary>
            /// Performs one step and returns true only on the call that finds the machine in END;
            /// isOk_out then tells whether every chunk was confirmed. That call also resets the
            /// machine to RESET, so a further call starts the whole download again.
            /// </summary>
            public bool doFSM(ImageHelper helper, Settings_v2 settings, out bool isOk_out, out int progressPercent)
            {

                switch (fsmStep)
                {
                    case FSMsteps.RESET:
                        init();
                        writeCommand = true;
                        // No chunk has been written yet, so stepping by pars_header[3] (0 after
                        // init) only settles the first row with data. An empty table ends at once
                        // as a success.
                        bool ok = nextPoint(true);
                        if (ok)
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
                        if (checkStatusAndResponse)
                        {
                            bool isOk_1, isBusy_1;
                            // Checks the status and response loaded by the procedures queued on
                            // the previous call.
                            isOk_1 = check_StatusAndResponse(helper, out isBusy_1);
                            if (isOk_1)
                            {
                                retriesDone = 0;
                                bool anotherPoint = nextPoint(true);
                                if (anotherPoint)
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
                                // Ten retries are allowed after the first failed check; after that
                                // the download ends as failed.
                                if (retriesDone < 10)
                                {
                                    retriesDone++;
                                    // While the status is busy the chunk is not resent; only
                                    // status and response are loaded again for the next check.
                                    if (isBusy_1)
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
                                    isOk = false;
                                    fsmStep = FSMsteps.END;
                                    break;
                                }
                            }
                        }

                        // The write command is queued only on the first CHECK_WRITE_LOAD call of a
                        // download, before the first parameter block.
                        if (writeCommand)
                        {
                            BusProcesses.BusProcesses.WriteResource.addWriteCommandProcedure(helper);
                            writeCommand = false;
                        }

                        if (writeParamtersAndStart)
                        {
                            bool getPars = prepareParameters();
                            if (getPars)
                            {
                                // Ten-byte parameter block: the four header bytes followed by the
                                // six payload bytes.
                                byte[] pars_ts = new byte[10];

                                pars_header[2] = currOffset;

                                for (int i = 0; i < 4; i++) pars_ts[i] = pars_header[i];
                                for (int i = 0; i < 6; i++) pars_ts[i + 4] = pars_data[i];
                                BusProcesses.BusProcesses.WriteResource.addWriteParametersProcedure(helper, pars_ts);
                                BusProcesses.BusProcesses.WriteResource.addWriteStartProcedure(helper);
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

                        // Status and response loads are queued after the writes, so the next
                        // call's check sees the outcome of this chunk.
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
                progressPercent = calculateProgressPercent();
                isOk_out = isOk;
                return hasEnded;
            }

            /// <summary>
            /// Integer percentage of confirmed bytes, e.g. 6 of 11 bytes gives 600/11 = 54. A table
            /// with no bytes reports 0.
            /// </summary>
            private int calculateProgressPercent()
            {
                if (totalBytesToWrite != 0) return 100 * totalWrittenBytes/totalBytesToWrite;
                else return 0;
            }

    }
}
