/*
 * Runs a queued list of bus procedures over the connection object held in `dialog.ba`. Each
 * procedure's code picks one action: connect, check the identity code or disconnect, write a
 * device property, or read a device property. Read results are stored in status or response
 * segments of the image held by `helper`. `interpretProcedures` runs the queue in order and stops
 * at the first failure. It empties the queue only when every procedure has succeeded.
 */
using System;
using EIBA.DownloadImageHelper;

namespace JaldeLor.BusProcesses
{
    class BusProcessesInterpreter
    {
        /// <summary>
        /// Runs one procedure and returns true only when its bus call succeeds. Any procedure code
        /// or property id not handled below returns false without touching the bus.
        /// </summary>
        public static Boolean process(Procedure procedure, configuration dialog, ImageHelper helper)
        {
            Boolean result = false;
            switch (procedure.EibAdm1Code)
            {
                case Procedure.EibAdm1Codes.BUSPROOF:
                    // The result mirrors the connect call, so a failed connect fails the whole
                    // queue.
                    if (!dialog.ba.connect(dialog))
                    { result = false; }
                    else
                    {
                        result = true;
                    }
                    break;
                case Procedure.EibAdm1Codes.IDENT:
                    // Reading `EibAdm1ExtendedCode` may throw. A procedure whose extended code
                    // can't be read goes to the catch block and becomes a disconnect request.
                    try
                    {
                        Procedure.EibAdm1ExtendedCodes dummy = procedure.EibAdm1ExtendedCode; // This line is used to raise exception or not.
                        Procedure.EibAdm1ExtendedCodes extCode = procedure.EibAdm1ExtendedCode;
                        // Only the EZEIT code succeeds. Any other readable extended code returns
                        // false and leaves the connection as it is.
                        if (extCode == Procedure.EibAdm1ExtendedCodes.EZEIT)
                        { result = true; }
                        else
                        { result = false; }
                    }
                    catch
                    {
                        // In the catch path the result is whatever the disconnect call returns.
                        if (!dialog.ba.disconnect(dialog))
                        { result = false; }
                        else
                        { result = true; }
                    }
                    break;
                case Procedure.EibAdm1Codes.WRITE_PROPERTY:
                    // Byte 1 must be 4, or the procedure fails. The property id is read from byte
                    // 2 and the command data from byte 6 onward.
                    if (procedure.ProcedureData[1] == 4)
                    {
                        Byte propertyId;
                        Byte[] payload;
                        propertyId = procedure.ProcedureData[2];
                        switch (propertyId)
                        {
                            case 201: // 0xC9 (DEVICE_SETTINGS)
                                // Only the single byte at index 6 is sent as the command.
                                if (!dialog.ba.write_intObj_command(dialog, procedure.ProcedureData[6]))
                                { result = false; }
                                else
                                {
                                    result = true;
                                }
                                break;
                            case 202: // 0xCA (PARAMETER_VAL)
                                // Copies up to 10 bytes starting at index 6 and stops at the end
                                // of the data. For example, data of 12 bytes fills payload[0..5]
                                // from bytes 6..11, and payload[6..9] stay 0.
                                payload = new byte[10];
                                for (int i = 0; i < payload.Length && 6 + i < procedure.ProcedureData.Length; i++)
                                { payload[i] = procedure.ProcedureData[6 + i]; }
                                if (!dialog.ba.write_intObj_parameters(dialog, payload))
                                { result = false; }
                                else
                                {
                                    result = true;
                                }
                                break;
                            case 203: // 0xCB (DEVICE_START)
                                // The start command carries no data from the procedure.
                                if (!dialog.ba.write_intObj_start(dialog))
                                { result = false; }
                                else
                                {
                                    result = true;
                                }
                                break;
                            default: // Unknow command. Abort the process whit error
                                result = false;
                                break;
                        }
                    }
                    else
                    { result = false; }
                    break; //Procedure.EibAdm1Codes.WRITE_PROPERTY

                case Procedure.EibAdm1Codes.READ_PROPERTY:
                    // Reads check byte 3 for the value 4 and require the READ_PROPERTY extended
                    // code. The property id is then taken from byte 4.
                    if (procedure.ProcedureData[3] == 4)
                    {
                        Procedure.EibAdm1ExtendedCodes extCode = procedure.EibAdm1ExtendedCode;
                        if (extCode == Procedure.EibAdm1ExtendedCodes.READ_PROPERTY)
                        {
                            switch (procedure.ProcedureData[4])
                            {
                                case 204: // 0xCC (DEVICE_STATUS)
                                    Byte status = 0;
                                    // The status byte comes back through the ref parameter. The
                                    // image is written only when the read succeeds.
                                    if (!dialog.ba.read_intObj_status(dialog, ref status))
                                    { result = false; }
                                    else
                                    {
                                        ImageSegment stSeg = null;
                                        // Find-or-create: when no status segment exists, one is
                                        // added, and the second lookup fetches it so `stSeg` is
                                        // not left null.
                                        if (!BusProcesses.StatusSegmentExist(helper, out stSeg))
                                        {
                                            BusProcesses.addStatusSegment(helper);
                                            BusProcesses.StatusSegmentExist(helper, out stSeg);
                                        }
                                        // The status is kept in the segment's first byte only.
                                        stSeg.Data[0] = status;
                                        result = true;
                                    }
                                    break;
                                case 205: // 0xCD (PARAMETER_VAL)
                                    Byte[] payload = new byte[10];
                                    // The 10-byte buffer is passed by ref and filled by the read
                                    // call.
                                    if (!dialog.ba.read_intObj_response(dialog, ref payload))
                                    { result = false; }
                                    else
                                    {
                                        ImageSegment stSeg = null;
                                        if (!BusProcesses.ResponseSegmentExist(helper, out stSeg))
                                        {
                                            BusProcesses.addResponseSegment(helper);
                                            BusProcesses.ResponseSegmentExist(helper, out stSeg);
                                        }
                                        // Copies the smaller of the segment size and the buffer
                                        // length. For example, a segment of 4 bytes receives only
                                        // payload[0..3].
                                        for (int i = 0; i < stSeg.DataSize && i < payload.Length; i++)
                                        { stSeg.Data[i] = payload[i]; }
                                        result = true;
                                    }
                                    break;
                                default: // Unknow command. Abort the process whit error
                                    result = false;
                                    break;
                            }
                        }
                        else
                        { result = false; }
                    }
                    else
                    { result = false; }
                    break; //Procedure.EibAdm1Codes.READ_PROPERTY
                default: // Unknow procedure. Abort the process whit error
                    result = false;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Runs every queued procedure in order and returns false at the first one that fails.
        /// </summary>
        public static Boolean interpretProcedures(configuration dialog, ImageHelper helper)
        {
            foreach (Procedure procedure in helper.Procedures)
            {
                // Procedures that ran before a failure are not removed, so a later call starts
                // again from the first procedure.
                if (!process(procedure, dialog, helper))
                { return false; }
            }
            // The queue is cleared, always at index 0, only after all procedures have succeeded.
            while (helper.Procedures.Count > 0)
            { helper.RemoveProcedureByIndex(0); }
            return true;
        }
    }
}
