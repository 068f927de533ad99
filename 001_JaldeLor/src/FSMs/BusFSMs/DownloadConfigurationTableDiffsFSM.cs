/*
 * Sends to a device the bytes of a configuration table that a parallel mask table marks as
 * changed, working as a state machine driven through an ImageHelper. The caller calls doFSM
 * repeatedly. Each call queues WriteResource procedures on the helper, and the next call reads the
 * resulting status and response before it decides what to queue. nextPoint and nextRowIndex find
 * the next mask byte equal to 0xFF, and prepareParameters packs up to six bytes from there behind
 * a four-byte header. Retry counting and four flags decide which procedures each call queues, and
 * success and progress come back through out parameters.
 */
using EIBA.DownloadImageHelper;
using Hawk_Utils_Net;
using WriteResource = JaldeLor.BusProcesses.BusProcesses.WriteResource;
using DeviceConfigurationTables;
using System;

namespace JaldeLor.FSMs.BusFSMs
{
    public class DownloadConfigurationTableDiffsFSM
    {

        /// <summary>
        /// END has no case of its own: the default branch handles it, reporting completion and
        /// setting the state back to RESET.
        /// </summary>
        private FSMsteps fsmStep;
        private bool isOk;
        private bool hasEnded;
        /// <summary>
        /// Indexed with confTable's row and byte indices, so a mask byte equal to 0xFF marks the
        /// same position in confTable as one to send.
        /// </summary>
        private ConfigurationTable confTable;
        private ConfigurationTable diffMaskTable;
        /// <summary>
        /// Position where the next chunk starts, held as bytes because they go straight into the
        /// one-byte header slots.
        /// </summary>
        private byte currOffset;
        private byte currRow;

        /// <summary>
        /// Counts consecutive failed checks of the current chunk, is cleared on each success, and
        /// once it reaches 10 the next failure ends the run with isOk false.
        /// </summary>
        private byte retriesDone;

        /// <summary>
        /// Header layout is resource index, row, offset, length; the length byte is also the
        /// expected response and the step taken after a successful check.
        /// </summary>
        private Byte[] pars_header = new byte[4];
        private Byte[] pars_data = new byte[6];
        private byte pendingBytes;

        /// <summary>
        /// Counts every byte of confTable, masked or not, while totalWrittenBytes counts the bytes
        /// of acknowledged chunks.
        /// </summary>
        private int totalBytesToWrite;
        private int totalWrittenBytes;


        /// <summary>
        /// Set after a chunk is queued, so the next call reads its status and response before doing
        /// anything else.
        /// </summary>
        private bool checkStatusAndResponse;
        private bool writeCommand;
        private bool writeParamtersAndStart;
        private bool loadStatusAndResponse;




        /// <summary>
        /// The RESET step calls init again, so constructing the object only fixes the tables; a run
        /// starts on the first doFSM call.
        /// </summary>
        public DownloadConfigurationTableDiffsFSM(ConfigurationTable confTable, ConfigurationTable diffMaskTable)
        {
            this.confTable = confTable;
            this.diffMaskTable = diffMaskTable;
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

            checkStatusAndResponse = false;
            writeCommand = false;
            writeParamtersAndStart = false;
            loadStatusAndResponse = false;

            totalWrittenBytes = 0;
            totalBytesToWrite = 0;


            for (int index = 0; index < confTable.rows.Length; index++)
            {
                totalBytesToWrite = totalBytesToWrite + confTable.rows[index].dataBytes.Length;
            }

        }

        /// <summary>
        /// Returns true only when the status is OK and the response matches the chunk length;
        /// isBusy is true whenever the status is busy, whatever the response, so the caller can
        /// poll again without resending.
        /// </summary>
        private bool check_StatusAndResponse(ImageHelper helper, out bool isBusy)
        {
            bool statusOk = false;
            bool statusBusy = false;
            bool responseOk = false;

            if (WriteResource.checkStatusIsOk(helper))
                statusOk = true;
            else if (WriteResource.checkStatusIsBusy(helper))
            {
                statusOk = false;
                statusBusy = true;
            }
            else
            {
                statusOk = false;
                statusBusy = false;
            }

            if (WriteResource.checkResponseIsOk(helper, new byte[] { pars_header[3] }))
                responseOk = true;
            else
                responseOk = false;


            if (statusOk && responseOk)
            {
                isBusy = false;
                return true;
            }
            if (statusBusy)
            {
                isBusy = true;
                return false;
            }


            isBusy = false;
            return false;

        }

        /// <summary>
        /// Moves to the next masked position. Example: a 10-byte row masked at offsets 2 and 9
        /// first gives offset 2; after that 6-byte chunk is acknowledged the offset becomes 8, and
        /// the search finds 9.
        /// </summary>
        private bool nextPoint(bool doStep)
        {
            if (confTable.rows.Length == 0)
                return false;

            if (doStep)
            {
                // Steps past the chunk that was just acknowledged; the bytes it covered count as
                // written even where the mask was not 0xFF.
                currOffset = (byte)(currOffset + pars_header[3]);

                totalWrittenBytes = totalWrittenBytes + pars_header[3];
            }

            bool found = false;
            byte offsetLoop;
            for (offsetLoop = currOffset; offsetLoop < diffMaskTable.rows[currRow].dataBytes.Length; offsetLoop++)
            {
                if (diffMaskTable.rows[currRow].dataBytes[offsetLoop] == 0xFF)
                {
                    found = true;
                    currOffset = offsetLoop;
                    break;
                }
            }

            if (found)
                return true;

            // No masked byte remains in this row, so the search continues from offset 0 of the
            // next row that has one.
            currRow = nextRowIndex();

            currOffset = 0;
            if (currRow >= confTable.rows.Length)
                return false;


            found = false;
            for (offsetLoop = currOffset; offsetLoop < diffMaskTable.rows[currRow].dataBytes.Length; offsetLoop++)
            {
                if (diffMaskTable.rows[currRow].dataBytes[offsetLoop] == 0xFF)
                {
                    found = true;
                    currOffset = offsetLoop;
                    break;
                }
            }

            // nextRowIndex stops only on a row containing a 0xFF mask byte, so this search has set
            // currOffset to a masked position.
            return true;
        }

        /// <summary>
        /// Returns the index of the next row after currRow with non-empty data and at least one
        /// 0xFF mask byte, or confTable.rows.Length when there is none.
        /// </summary>
        private byte nextRowIndex()
        {
            int rowLoop;
            for (rowLoop = currRow + 1; rowLoop < confTable.rows.Length; rowLoop++)
            {
                if (confTable.rows[rowLoop].dataBytes.Length <= 0)
                    continue;

                bool found = false;
                for (int byteLoop = 0; byteLoop < diffMaskTable.rows[rowLoop].dataBytes.Length; byteLoop++)
                {
                    if (diffMaskTable.rows[rowLoop].dataBytes[byteLoop] == 0xFF)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                    break;

            }

            return (byte)rowLoop;
        }

        /// <summary>
        /// Fills the header and data for the chunk at currRow and currOffset. Example: a row of 10
        /// bytes at offset 7 leaves 3 pending, so the length is 3 and the data is those 3 bytes
        /// followed by 3 zeros.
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

                for (int index = 0; index < 6; index++)
                    pars_data[index] = confTable.rows[currRow].dataBytes[index + currOffset];

                return true;
            }


            // Zero pending bytes means the offset is at the end of the row; doFSM treats the false
            // result as a successful end.
            if (pendingBytes == 0)
                return false;




            // Zeroed first, so a short chunk never carries leftover bytes from the previous one.
            for (int index = 0; index < 6; index++)
                pars_data[index] = 0x00;

            pars_header[3] = pendingBytes;
            for (int index = 0; index < pendingBytes; index++)
                pars_data[index] = confTable.rows[currRow].dataBytes[index + currOffset];


            return true;
        }



        /// <summary>
        /// Runs one step per call. The call that moves to END still returns false; the following
        /// call returns true and sets the state back to RESET, so calling again starts a fresh run.
        /// </summary>
        public bool doFSM(ImageHelper helper, Settings_v2 settings, out bool isOk_out, out int progressPercent)
        {

            switch (fsmStep)
            {
                case FSMsteps.RESET:
                    {
                        init();

                        // The write command is queued only once per run, on the first
                        // CHECK_WRITE_LOAD pass.
                        writeCommand = true;
                        bool thereIsMore = nextPoint(false);

                        if (thereIsMore)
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
                    }
                case FSMsteps.CHECK_WRITE_LOAD:
                    {
                        // False on the first pass of a run, because nothing has been sent yet.
                        if (checkStatusAndResponse)
                        {
                            bool ok = check_StatusAndResponse(helper, out bool isBusy);
                            if (ok)
                            {
                                retriesDone = 0;
                                bool thereIsMore = nextPoint(true);
                                if (thereIsMore)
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
                                if (retriesDone < 10)
                                {
                                    retriesDone++;
                                    // When the status is busy, only the status and response are
                                    // loaded again; any other failure resends the same chunk.
                                    if (isBusy)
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


                        if (writeCommand)
                        {
                            WriteResource.addWriteCommandProcedure(helper);
                            writeCommand = false;
                        }

                        if (writeParamtersAndStart)
                        {
                            bool thereIsMore = prepareParameters();


                            if (thereIsMore)
                            {
                                // The ten bytes are the four header bytes followed by the six data
                                // bytes, zero-padded for a short chunk.
                                Byte[] joinedparameter = new Byte[10];

                                pars_header[2] = currOffset;
                                for (int index = 0; index < 4; index++)
                                    joinedparameter[index] = pars_header[index];

                                for (int index = 0; index < 6; index++)
                                    joinedparameter[index + 4] = pars_data[index];

                                WriteResource.addWriteParametersProcedure(helper, joinedparameter);
                                WriteResource.addWriteStartProcedure(helper);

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

                        // Loading is queued after the write and start, so the check at the top of
                        // the next call reads the result of this chunk.
                        if (loadStatusAndResponse)
                            WriteResource.addLoadProcedures(helper);

                        break;
                    }
                default:
                    {
                        hasEnded = true;
                        fsmStep = FSMsteps.RESET;

                        break;
                    }
            }

            // Example: with 40 bytes in the table and 12 acknowledged, progress is 100 * 12 / 40 =
            // 30; it reaches 100 only when every byte of the table has been sent.
            progressPercent = calculateProgressPercent();

            isOk_out = isOk;
            return hasEnded;
        }



        private int calculateProgressPercent()
        {
            // A table with no data bytes reports 0 rather than dividing by zero.
            if (totalBytesToWrite == 0)
                return 0;

            return 100 * totalWrittenBytes / totalBytesToWrite;
        }




        private enum FSMsteps
        {
            RESET,
            CHECK_WRITE_LOAD,
            END
        };


    }
}
