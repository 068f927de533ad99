/*
 * Runs the procedures queued in an ImageHelper against dialog.ba and writes read results back into
 * the same helper. interpretProcedures hands each procedure, in list order, to process. process
 * picks an action from EibAdm1Code and, for writes and reads, from bytes of ProcedureData and the
 * extended code. Read results land in a status or response segment of the helper, which process
 * creates when it is missing. The queue is emptied only after every procedure has succeeded, so a
 * failed run leaves the whole list in place.
 */
using EIBA.DownloadImageHelper;

namespace JaldeLor.BusProcesses
{
    class BusProcessesInterpreter
    {
        /// <summary>
        /// Returns true only when the one dialog.ba call chosen for this procedure reports success;
        /// any code, extended code or selector byte not matched below yields false without a call.
        /// </summary>
        public static bool process(Procedure procedure, configuration dialog, ImageHelper helper)
        {
            bool ret = false;
            switch (procedure.EibAdm1Code)
            {
                // Connecting takes no data from the procedure; the result is the connect call's
                // own boolean.
                case Procedure.EibAdm1Codes.ConnectFdt:
                    {
                        /// ConnectFdt: Connect to DRAVEVIO_KNX_ENO_SERVER
                        if (!dialog.ba.connect(dialog)) ret = false; else ret = true;
                        break;
                    }
                case Procedure.EibAdm1Codes.ReadFlashImageInFdtSize:
                    {
                        /// ReadFlashImageInFdtSize: Disconnect from the DRAVEVIO_KNX_ENO_SERVER
                        try
                        {
                            Procedure.EibAdm1ExtendedCodes dummy = procedure.EibAdm1ExtendedCode;
                            switch (procedure.EibAdm1ExtendedCode)
                            {
                                case Procedure.EibAdm1ExtendedCodes.DisconnectFromFdt:
                                    {
                                        ret = true;
                                        break;
                                    }
                                default: { ret = false; break; }
                            }
                        }
                        catch { if (!dialog.ba.disconnect(dialog)) ret = false; else ret = true; break; }
                        break;
                    }
                case Procedure.EibAdm1Codes.WriteFdt:
                    {
                        // Byte 1 must be 4 before byte 2 picks the internal-object action: byte 1
                        // = 4 with byte 2 = 202 sends parameters, while byte 1 = 3 fails whatever
                        // follows. A ProcedureData shorter than three bytes throws here rather
                        // than returning false.
                        if (procedure.ProcedureData[1] == 4)
                        {
                            switch (procedure.ProcedureData[2])
                            {
                                // write command to internal object and format interpretation
                                case 201:
                                    {
                                        // Only the single byte at index 6 is passed as the
                                        // command.
                                        if (!dialog.ba.write_intObj_command(dialog, procedure.ProcedureData[6])) ret = false; else ret = true;
                                        break;
                                    }
                                // write parameters to internal object
                                case 202:
                                    {
                                        /// Assumption: The parameters are the last ten bytes of the procedure data
                                        byte[] parameters = new byte[10];
                                        // Copies from index 6 onward, up to ten bytes, and stops
                                        // at the end of ProcedureData; with 12 bytes of data,
                                        // indices 6 to 11 fill parameters[0..5] and the last four
                                        // stay 0.
                                        for (int i = 0; i < parameters.Length && 6 + i < procedure.ProcedureData.Length; i++)
                                            parameters[i] = procedure.ProcedureData[6 + i];
                                        if (!dialog.ba.write_intObj_parameters(dialog, parameters)) ret = false; else ret = true;
                                        break;
                                    }
                                // start execution of firmware in the internal object
                                case 203:
                                    {
                                        // Starting needs no bytes from the procedure beyond the
                                        // selector.
                                        if (!dialog.ba.write_intObj_start(dialog)) ret = false; else ret = true;
                                        break;
                                    }
                                // anything else is not supported
                                default: { ret = false; break; }
                            }
                        }
                        else
                        {
                            ret = false;
                        }
                        break;
                    }
                case Procedure.EibAdm1Codes.ReadFdt:
                    {
                        // Reads test byte 3 for 4, where writes test byte 1. They then require the
                        // ReadFram extended code before byte 4 chooses status (204) or response
                        // (205).
                        if (procedure.ProcedureData[3] == 4)
                        {
                            switch (procedure.EibAdm1ExtendedCode)
                            {
                                case Procedure.EibAdm1ExtendedCodes.ReadFram:
                                    {
                                        switch (procedure.ProcedureData[4])
                                        {
                                            // read from internal object - status
                                            case 204:
                                                {
                                                    byte status = 0x00;
                                                    if (!dialog.ba.read_intObj_status(dialog, ref status)) ret = false;
                                                    else
                                                    {
                                                        /// get the StatusSegment, if it exists; add one if unavailable
                                                        ImageSegment segment;
                                                        // segment comes from the out parameter; when the
                                                        // status segment is added here, it is looked up
                                                        // again so that it refers to the added segment.
                                                        if (!BusProcesses.StatusSegmentExist(helper, out segment)) { BusProcesses.addStatusSegment(helper); BusProcesses.StatusSegmentExist(helper, out segment); }
                                                        // Only the first data byte is written, since the
                                                        // status read yields one byte; the rest of the
                                                        // segment keeps its contents.
                                                        segment.Data[0] = status;
                                                        ret = true;
                                                    }
                                                    break;
                                                }
                                            // read from internal object - response
                                            case 205:
                                                {
                                                    // The ten-byte buffer goes by ref, so the call can
                                                    // fill it or replace it with another array, and the
                                                    // copy below uses whatever length it ends with.
                                                    byte[] response = new byte[10];
                                                    if (!dialog.ba.read_intObj_response(dialog, ref response)) ret = false;
                                                    else
                                                    {
                                                        /// get the ResponseSegment, if it exists; add one if unavailable
                                                        ImageSegment segment;
                                                        if (!BusProcesses.ResponseSegmentExist(helper, out segment)) { BusProcesses.addResponseSegment(helper); BusProcesses.ResponseSegmentExist(helper, out segment); }
                                                        // Copies the shorter of the segment size and the
                                                        // response length: a 4-byte segment takes
                                                        // response[0..3], while a 16-byte segment takes ten
                                                        // bytes and keeps its last six.
                                                        for (int i = 0; i < segment.DataSize && i < response.Length; i++) segment.Data[i] = response[i];
                                                        ret = true;
                                                    }
                                                    break;
                                                }
                                            // anything else is not supported
                                            default: { ret = false; break; }
                                        }
                                        break;
                                    }
                                default: { ret = false; break; }
                            }
                        }
                        else
                        {
                            ret = false;
                        }
                        break;
                    }
                default:
                    {
                        ret = false;
                        break;
                    }
            }
            return ret;
        }
        /// <summary>
        /// Stops at the first procedure that fails and returns false, leaving every procedure in
        /// helper.Procedures, including those already run; an empty list returns true at once.
        /// </summary>
        public static bool interpretProcedures(configuration dialog, ImageHelper helper)
        {
            foreach (Procedure procedure in helper.Procedures)
            {
                if (!process(procedure, dialog, helper)) { return false; }
            }
            while (helper.Procedures.Count > 0) helper.RemoveProcedureByIndex(0);
            return true;
        }
    }
}
