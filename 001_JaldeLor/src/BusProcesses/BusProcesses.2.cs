/*
 * Builds lists of procedures in an ImageHelper that run a command handshake on properties 201 to
 * 205 of object 4, and reads the results back out of the helper's segments. A process writes a
 * command code to 201, a ten-byte parameter block to 202 and the value 1 to 203. Its load steps
 * then make sure a one-byte status segment (204) and, where needed, a ten-byte response segment
 * (205) exist, clear their masks and queue loads of those properties. The check methods decode the
 * status byte, whose top two bits hold a process state and whose low six bits hold a command code,
 * and compare response bytes. The nested process classes share the private helpers and differ only
 * in their command code (0x26, 0x22, 0x23 or 0x27) and in which steps they offer.
 */
using System;
using EIBA.DownloadImageHelper;

namespace JaldeLor.BusProcesses
{
    public class BusProcesses
    {
        #region CommonMethods
        /// <summary>
        /// Queues a verified direct write of the one-byte command code to property 201 of object 4.
        /// The procedure is added to the helper and also returned. Every process class calls the
        /// command, parameters and start helpers in that order.
        /// </summary>
        private static Procedure addPropWriteCommandProcedure(ImageHelper helper, byte command_byteCode)
        {
            byte[] ba_pars = { command_byteCode };
            Procedure p = Procedure.CreatePropWriteVerifyDirectProcedure(
                // Common Configuration Object, Resource COMMAND, Resource Element 1, 
                (byte)4, (byte)201, (ushort)1, ba_pars, (ushort)1);
            helper.AddProcedure(p);
            return p;
        }

        /// <summary>
        /// The parameter property is always written as exactly ten bytes. Shorter input is padded
        /// with zeros and longer input is cut off, so {1,2,3} becomes {1,2,3,0,0,0,0,0,0,0}. A null
        /// array throws at parameters.Length.
        /// </summary>
        private static Procedure addPropWriteParametersProcedure(ImageHelper helper, byte[] parameters)
        {
            byte[] ba_pars = new byte[10];
            for (int i = 0; i < parameters.Length && i < ba_pars.Length; i++)
            {
                ba_pars[i] = parameters[i];
            }
            Procedure p = Procedure.CreatePropWriteVerifyDirectProcedure(
                // Common Configuration Object, Resource PARAMETERS, Resource Element 1,
                (byte)4, (byte)202, (ushort)1, ba_pars, (ushort)1);
            helper.AddProcedure(p);
            return p;
        }

        /// <summary>
        /// Writes the fixed value 1 to property 203. The helpers above write the command and
        /// parameter properties before this one.
        /// </summary>
        private static Procedure addPropWriteStartProcedure(ImageHelper helper)
        {
            byte[] ba_pars = { 1 };
            Procedure p = Procedure.CreatePropWriteVerifyDirectProcedure(
                // Common Configuration Object, CUOHG Resource START, Resource Element 1,
                (byte)4, (byte)203, (ushort)1, ba_pars, (ushort)1);
            helper.AddProcedure(p);
            return p;
        }

        /// <summary>
        /// Reuses the first matching status segment, or adds a new one. It then optionally clears
        /// that segment's mask and queues a load of property 204. Every caller in this class relies
        /// on the default resetMask of true.
        /// </summary>
        private static Procedure addPropLoadStatusProcedure(ImageHelper helper, bool resetMask = true)
        {
            ImageSegment statusSegment = null;
            // Looking up the segment before adding one keeps repeated load steps from registering
            // a second status segment, as long as the existing one passes StatusSegmentExist's
            // size check.
            if (!StatusSegmentExist(helper, out statusSegment))
                statusSegment = addStatusSegment(helper);
            if (resetMask)
                resetSegmentMask(statusSegment);
            Procedure p = Procedure.CreateLoadImagePropertyProcedure(// Common Configuration Object, CUOHG Resource STAT, Resource Element 1,
                (byte)4, (byte)204, (ushort)1, 1);
            helper.AddProcedure(p);
            return p;
        }

        /// <summary>
        /// Works like addPropLoadStatusProcedure, but for the ten-byte response segment at property
        /// 205.
        /// </summary>
        private static Procedure addPropLoadRespProcedure(ImageHelper helper, bool resetMask = true)
        {
            ImageSegment respSegment = null;
            // StatusSegmentExist's counterpart needs at least ten bytes here. A shorter segment at
            // 205 is not found, so another ten-byte segment is added next to it.
            if (!ResponseSegmentExist(helper, out respSegment))
                respSegment = addResponseSegment(helper);
            if (resetMask)
                resetSegmentMask(respSegment);
            Procedure p = Procedure.CreateLoadImagePropertyProcedure(// Common Configuration Object, CUOHG Resource RESP, Resource Element 1,
                (byte)4, (byte)205, (ushort)1, 1);
            helper.AddProcedure(p);
            return p;
        }
        /// <summary>
        /// Registers a new one-byte segment at the Normal address space, object 4, property 204,
        /// and does no duplicate check. Calling it directly when one already exists leaves two, and
        /// the lookup methods return only the first.
        /// </summary>
        public static ImageSegment addStatusSegment(ImageHelper helper)
        {
            byte[] ba_dat = new byte[1];
            ResourceLocation location = new ResourceLocation((EIBA.Interop.EtecHawk.ADDRESS_SPACE)
                EIBA.Interop.EtecHawk.ADDRESS_SPACE.Normal, 4, 204);
            ImageSegment segment = new ImageSegment(location, ba_dat);
            helper.AddImageSegment(segment);
            return segment;
        }
        /// <summary>
        /// Same as addStatusSegment, but with a ten-byte buffer at property 205. That matches the
        /// minimum size that ResponseSegmentExist accepts.
        /// </summary>
        public static ImageSegment addResponseSegment(ImageHelper helper)
        {
            byte[] ba_dat = new byte[10];
            ResourceLocation location = new ResourceLocation((EIBA.Interop.EtecHawk.ADDRESS_SPACE)
                EIBA.Interop.EtecHawk.ADDRESS_SPACE.Normal, 4, 205);
            ImageSegment segment = new ImageSegment(location, ba_dat);
            helper.AddImageSegment(segment);
            return segment;
        }
        /// <summary>
        /// Sets every mask byte to zero. A null segment or a null mask is simply skipped.
        /// </summary>
        private static void resetSegmentMask(ImageSegment segment)
        {
            if (segment != null)
                if (segment.Mask != null)
                    for (int i = 0; i < segment.Mask.Length; i++)
                        segment.Mask[i] = 0;
        }
        /// <summary>
        /// Does a linear scan for the first segment in the Normal address space, object 4, property
        /// 204, with DataSize of at least 1. If none matches, it returns false and the out value is
        /// null.
        /// </summary>
        public static bool StatusSegmentExist(ImageHelper helper, out ImageSegment statusSegment)
        {
            ImageSegment tmp = null;
            bool result = false;
            foreach (ImageSegment segment in helper.Segments)
            {
                if (segment.ResourceLocation.AddressSpace
                    .Equals((EIBA.Interop.EtecHawk.ADDRESS_SPACE)EIBA.Interop.EtecHawk.ADDRESS_SPACE.Normal) &&
                    segment.ResourceLocation.ObjectIndex.Equals(4) &&
                    segment.ResourceLocation.PropertyID.Equals(204) &&
                    segment.DataSize >= 1)
                {
                    tmp = segment;
                    result = true;
                    break;
                }
            }
            statusSegment = tmp;
            return result;
        }
        /// <summary>
        /// Same search as StatusSegmentExist for property 205, but it needs DataSize of at least
        /// 10, the full response size.
        /// </summary>
        public static bool ResponseSegmentExist(ImageHelper helper, out ImageSegment responseSegment)
        {
            ImageSegment tmp = null;
            bool result = false;
            foreach (ImageSegment segment in helper.Segments)
            {
                if (segment.ResourceLocation.AddressSpace
                    .Equals((EIBA.Interop.EtecHawk.ADDRESS_SPACE)EIBA.Interop.EtecHawk.ADDRESS_SPACE.Normal)&&
                    segment.ResourceLocation.ObjectIndex.Equals(4) &&
                    segment.ResourceLocation.PropertyID.Equals(205) &&
                    segment.DataSize >= 10)
                {
                    tmp = segment;
                    result = true;
                    break;
                }
            }
            responseSegment = tmp;
            return result;
        }
        /// <summary>
        /// Reads only Data[0]. The state bits (mask 0xC0) must be 00 and the low six bits (mask
        /// 0x3F) must equal the expected code. For example, 0x22 gives state 0 and code 0x22, which
        /// is OK for WriteResource. A code above 0x3F could never match.
        /// </summary>
        public static bool StatusIsOk(ImageSegment statusSegment, byte command_byteCode)
        {
            byte d = statusSegment.Data[0];
            byte stat = (byte)(d & 0xC0);
            bool statIsOk = false;
            if (stat == 0)
                statIsOk = true;
            byte comcode = (byte)(d & 0x3F);
            bool comIsOk = false;
            if (comcode == command_byteCode)
                comIsOk = true;
            return statIsOk && comIsOk;
        }

        /// <summary>
        /// Busy means the state bits equal 0x40, which is binary 01. For example, 0x62 = 0x40 |
        /// 0x22 is busy for WriteResource. A byte such as 0xA2 has state 0x80, so it counts as
        /// neither OK nor busy for that code.
        /// </summary>
        public static bool StatusIsBusy(ImageSegment statusSegment, byte command_byteCode)
        {
            byte d = statusSegment.Data[0];
            byte stat = (byte)(d & 0xC0);
            bool statIsOk = false;
            if (stat == 64)
                statIsOk = true;
            byte comcode = (byte)(d & 0x3F);
            bool comIsOk = false;
            if (comcode == command_byteCode)
                comIsOk = true;
            return statIsOk && comIsOk;
        }
        #endregion
        #region DR Declaration
        /// <summary>
        /// Declares the five handshake properties on object 4. The fourth argument is 0x0C for 202
        /// and 205, which use ten-byte buffers in this class, and 2 for the rest. The final flag is
        /// true for 201 to 203, which the processes write, and false for 204 and 205, which are
        /// only loaded.
        /// </summary>
        public static void declareProperties(ImageHelper helper)
        {
            //DM Cmd
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure((byte)4, (byte)201, 2, 1, 0, true));
            //DM Params
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure((byte)4, (byte)202, 0x0C, 1, 0, true));
            //DM Start
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure((byte)4, (byte)203, 2, 1, 0, true));
            //DM Stat
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure((byte)4, (byte)204, 2, 1, 0, false));
            //DM RESP
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure((byte)4, (byte)205, 0x0C, 1, 0, false));
        }
        #endregion
        #region BP Sequenz
        #region DiagnosisModeStart
        /// <summary>
        /// Start and Stop share command code 0x26 and differ only in the first parameter byte. So a
        /// status byte alone cannot show whether it came from a start or a stop.
        /// </summary>
        public class DiagnosisMode
        {
            const byte command_byteCode = 0x26;
            #region Start
            /// <summary>
            /// One call to addWriteProcedures queues all three writes in order. The status checks
            /// only give meaningful answers once the status segment holds the loaded data.
            /// </summary>
            public class Start
            {
                /// <summary>
                /// Add procedures to write properties to start DiagnosisMode
                /// </summary>
                /// <param name="helper"></param>
                public static void addWriteProcedures(ImageHelper helper)
                {
                    //DM Cmd
                    BusProcesses.addPropWriteCommandProcedure(helper, command_byteCode);
                    //DM Params
                    byte[] parameters = new byte[10];
                    // Only byte 0 carries the mode. The other nine bytes stay zero.
                    parameters[0] = 0; //Mode = 0 - Start, 1 - Stop
                    BusProcesses.addPropWriteParametersProcedure(helper, parameters);
                    //DM Start
                    BusProcesses.addPropWriteStartProcedure(helper);
                }
                /// <summary>
                /// Add read procedures to check result of the process.
                /// </summary>
                /// <param name="helper"></param>
                public static void addLoadProcedures(ImageHelper helper)
                {
                    // Only status is loaded here, no response, so this class offers no response
                    // check.
                    BusProcesses.addPropLoadStatusProcedure(helper);
                }
                /// <summary>
                /// To check if DiagnosisMode was started successfully
                /// </summary>
                /// <param name="helper"></param>
                /// <returns></returns>
                public static bool checkStatusIsOk(ImageHelper helper)
                {
                    ImageSegment tmp;
                    // Returns false both when no status segment is registered and when the byte
                    // reports another state or command. A caller cannot tell these cases apart.
                    if (BusProcesses.StatusSegmentExist(helper, out tmp))
                    {
                        if (BusProcesses.StatusIsOk(tmp, command_byteCode))
                            return true;
                        else return false;
                    }
                    return false;
                }
                /// <summary>
                /// To check if starting DiagnosisMode is still busy
                /// </summary>
                /// <param name="helper"></param>
                /// <returns></returns>
                public static bool checkStatusIsBusy(ImageHelper helper)
                {
                    ImageSegment tmp;
                    if (BusProcesses.StatusSegmentExist(helper, out tmp))
                    {
                        // Busy also needs the command code 0x26 in the low six bits. A busy status
                        // from a different command gives false.
                        if (BusProcesses.StatusIsBusy(tmp, command_byteCode))
                            return true;
                        else return false;
                    }
                    return false;
                }
            }
            #endregion
            #region Stop
            /// <summary>
            /// Same steps as Start, so the OK and busy checks accept the same status bytes for
            /// both.
            /// </summary>
            public class Stop
            {
                /// <summary>
                /// Add procedures to write properties to stop DiagnosisMode
                /// </summary>
                /// <param name="helper"></param>
                public static void addWriteProcedures(ImageHelper helper)
                {
                    //DM Cmd
                    BusProcesses.addPropWriteCommandProcedure(helper, command_byteCode);
                    //DM Params
                    byte[] parameters = new byte[10];
                    // Mode 1 selects stop. The rest of the block stays zero.
                    parameters[0] = 1; //Mode = 0 - Start, 1 - Stop
                    BusProcesses.addPropWriteParametersProcedure(helper, parameters);
                    //DM Start
                    BusProcesses.addPropWriteStartProcedure(helper);
                }
                /// <summary>
                /// Add read procedures to check result of the process.
                /// </summary>
                /// <param name="helper"></param>
                public static void addLoadProcedures(ImageHelper helper)
                {
                    // Like Start, this loads only the status property.
                    BusProcesses.addPropLoadStatusProcedure(helper);
                }
                /// <summary>
                /// To check if DiagnosisMode was stopped successfully
                /// </summary>
                /// <param name="helper"></param>
                /// <returns></returns>
                public static bool checkStatusIsOk(ImageHelper helper)
                {
                    ImageSegment tmp;
                    if (BusProcesses.StatusSegmentExist(helper, out tmp))
                    {
                        if (BusProcesses.StatusIsOk(tmp, command_byteCode))
                            return true;
                        else return false;
                    }
                    return false;
                }
                /// <summary>
                /// To check if stopping DiagnosisMode is still busy
                /// </summary>
                /// <param name="helper"></param>
                /// <returns></returns>
                public static bool checkStatusIsBusy(ImageHelper helper)
                {
                    ImageSegment tmp;
                    if (BusProcesses.StatusSegmentExist(helper, out tmp))
                    {
                        if (BusProcesses.StatusIsBusy(tmp, command_byteCode))
                            return true;
                        else return false;
                    }
                    return false;
                }
            }
            #endregion
        }

        #endregion
        #region ReadWrite Client - Server
        /// <summary>
        /// The three write steps are exposed one by one, so the caller must queue the command, the
        /// parameters and the start in that order. The shared helpers give no ordering of their
        /// own.
        /// </summary>
        public class WriteResource
        {
            const byte command_byteCode = 0x22;
            /// <summary>
            /// Add procedures to write command property
            /// </summary>
            /// <param name="helper"></param>
            public static void addWriteCommandProcedure(ImageHelper helper)
            {
                BusProcesses.addPropWriteCommandProcedure(helper, command_byteCode);
            }
            /// <summary>
            /// Add procedures to write parameter property
            /// </summary>
            /// <param name="helper"></param>
            /// <param name="ba_pars_in"></param>
            public static void addWriteParametersProcedure(ImageHelper helper, byte[] ba_pars_in)
            {
                // Pads or cuts the caller's bytes to ten, then hands them to
                // addPropWriteParametersProcedure, which copies them again. A null ba_pars_in
                // throws here.
                byte[] ba_pars = new byte[10];
                for (int i = 0; i < ba_pars_in.Length && i < ba_pars.Length; i++)
                    ba_pars[i] = ba_pars_in[i];
                BusProcesses.addPropWriteParametersProcedure(helper, ba_pars);
            }
            /// <summary>
            /// Add procedures to write start property
            /// </summary>
            /// <param name="helper"></param>
            public static void addWriteStartProcedure(ImageHelper helper)
            {
                BusProcesses.addPropWriteStartProcedure(helper);
            }
            /// <summary>
            /// Add procedures to load status and response resources
            /// </summary>
            /// <param name="helper"></param>
            public static void addLoadProcedures(ImageHelper helper)
            {
                // Status is loaded before response. Each load reuses or creates its own segment
                // and clears its mask.
                BusProcesses.addPropLoadStatusProcedure(helper);
                BusProcesses.addPropLoadRespProcedure(helper);
            }
            /// <summary>
            /// To check if Write finished successfully - ProcessStatus 0, CommandCode 0x22
            /// </summary>
            /// <param name="helper"></param>
            /// <returns></returns>
            public static bool checkStatusIsOk(ImageHelper helper)
            {
                ImageSegment tmp;
                if (BusProcesses.StatusSegmentExist(helper, out tmp))
                {
                    if (BusProcesses.StatusIsOk(tmp, command_byteCode))
                        return true;
                    else return false;
                }
                return false;
            }
            /// <summary>
            /// To check if Write is still busy - ProcessStatus 1, CommandCode 0x22
            /// </summary>
            /// <param name="helper"></param>
            /// <returns></returns>
            public static bool checkStatusIsBusy(ImageHelper helper)
            {
                ImageSegment tmp;
                if (BusProcesses.StatusSegmentExist(helper, out tmp))
                {
                    if (BusProcesses.StatusIsBusy(tmp, command_byteCode))
                        return true;
                    else return false;
                }
                return false;
            }
            /// <summary>
            /// To check if response is correct
            /// </summary>
            /// <param name="helper"></param>
            /// <returns></returns>
            public static bool checkResponseIsOk(ImageHelper helper, byte[] byteArrayToCompare)
            {
                // Compares only the first min(DataSize, byteArrayToCompare.Length) bytes. So an
                // empty expected array returns true whenever a response segment exists, and {0x05}
                // matches any response that starts with 0x05. A null array throws.
                ImageSegment tmp;
                if (BusProcesses.ResponseSegmentExist(helper, out tmp))
                {
                    bool result = true;
                    // Stops at the first differing byte. Bytes past the shorter length are never
                    // checked.
                    for (int i = 0; i < tmp.DataSize && i < byteArrayToCompare.Length; i++)
                    {
                        if (!tmp.Data[i].Equals(byteArrayToCompare[i]))
                        {
                            result = false;
                            break;
                        }
                    }
                    return result;
                }
                return false;
            }
        }
        /// <summary>
        /// Same steps and checks as WriteResource, but with command code 0x23, so the status checks
        /// expect 0x23 in the low six bits.
        /// </summary>
        public class ReadResource
        {
            const byte command_byteCode = 0x23;
            /// <summary>
            /// Add procedures to write command property
            /// </summary>
            /// <param name="helper"></param>
            public static void addWriteCommandProcedure(ImageHelper helper)
            {
                BusProcesses.addPropWriteCommandProcedure(helper, command_byteCode);
            }
            /// <summary>
            /// Add procedures to write parameter property
            /// </summary>
            /// <param name="helper"></param>
            /// <param name="ba_pars_in"></param>
            public static void addWriteParametersProcedure(ImageHelper helper, byte[] ba_pars_in)
            {
                byte[] ba_pars = new byte[10];
                // Same ten-byte padding or cutting as in WriteResource before the shared parameter
                // write.
                for (int i = 0; i < ba_pars_in.Length && i < ba_pars.Length; i++)
                    ba_pars[i] = ba_pars_in[i];
                BusProcesses.addPropWriteParametersProcedure(helper, ba_pars);
            }
            /// <summary>
            /// Add procedures to write start property
            /// </summary>
            /// <param name="helper"></param>
            public static void addWriteStartProcedure(ImageHelper helper)
            {
                BusProcesses.addPropWriteStartProcedure(helper);
            }
            /// <summary>
            /// Add procedures to load status and response resources
            /// </summary>
            /// <param name="helper"></param>
            public static void addLoadProcedures(ImageHelper helper)
            {
                BusProcesses.addPropLoadStatusProcedure(helper);
                // Loads both status and response. checkResponseIsOk looks only at the response
                // segment.
                BusProcesses.addPropLoadRespProcedure(helper);
            }
            /// <summary>
            /// To check if Read finished successfully - ProcessStatus 0, CommandCode 0x23
            /// </summary>
            /// <param name="helper"></param>
            /// <returns></returns>
            public static bool checkStatusIsOk(ImageHelper helper)
            {
                ImageSegment tmp;
                if (BusProcesses.StatusSegmentExist(helper, out tmp))
                {
                    if (BusProcesses.StatusIsOk(tmp, command_byteCode))
                        return true;
                    else return false;
                }
                return false;
            }
            /// <summary>
            /// To check if Read is still busy - ProcessStatus 1, CommandCode 0x23
            /// </summary>
            /// <param name="helper"></param>
            /// <returns></returns>
            public static bool checkStatusIsBusy(ImageHelper helper)
            {
                ImageSegment tmp;
                if (BusProcesses.StatusSegmentExist(helper, out tmp))
                {
                    if (BusProcesses.StatusIsBusy(tmp, command_byteCode))
                        return true;
                    else return false;
                }
                return false;
            }
            /// <summary>
            /// To check if response is correct
            /// </summary>
            /// <param name="helper"></param>
            /// <returns></returns>
            public static bool checkResponseIsOk(ImageHelper helper, byte[] byteArrayToCompare)
            {
                ImageSegment tmp;
                if (BusProcesses.ResponseSegmentExist(helper, out tmp))
                {
                    bool result = true;
                    // Uses the same prefix comparison as WriteResource, so a shorter expected
                    // array only checks that many leading bytes.
                    for (int i = 0; i < tmp.DataSize && i < byteArrayToCompare.Length; i++)
                    {
                        if (!tmp.Data[i].Equals(byteArrayToCompare[i]))
                        {
                            result = false;
                            break;
                        }
                    }
                    return result;
                }
                return false;
            }
        }
        /// <summary>
        /// Command code 0x27. No parameter write and no busy check are offered, so a sequence built
        /// from this class queues only the command and start writes before its loads.
        /// </summary>
        public class ReadRuntimeInfo
        {
            const byte command_byteCode = 0x27;
            /// <summary>
            /// Add procedures to write command property
            /// </summary>
            /// <param name="helper"></param>
            public static void addWriteCommandProcedure(ImageHelper helper)
            {
                BusProcesses.addPropWriteCommandProcedure(helper, command_byteCode);
            }
            /// <summary>
            /// Add procedures to write start property
            /// </summary>
            /// <param name="helper"></param>
            public static void addWriteStartProcedure(ImageHelper helper)
            {
                BusProcesses.addPropWriteStartProcedure(helper);
            }
            /// <summary>
            /// Add procedures to load status and response resources
            /// </summary>
            /// <param name="helper"></param>
            public static void addLoadProcedures(ImageHelper helper)
            {
                BusProcesses.addPropLoadStatusProcedure(helper);
                BusProcesses.addPropLoadRespProcedure(helper);
            }
            /// <summary>
            /// To check if Read finished successfully - ProcessStatus 0, CommandCode 0x27
            /// </summary>
            /// <param name="helper"></param>
            /// <returns></returns>
            public static bool checkStatusIsOk(ImageHelper helper)
            {
                ImageSegment tmp;
                if (BusProcesses.StatusSegmentExist(helper, out tmp))
                {
                    // OK needs state bits 00 and code 0x27. For example, 0x27 passes, while 0x67
                    // (busy) and 0x26 (another command) both give false.
                    if (BusProcesses.StatusIsOk(tmp, command_byteCode))
                        return true;
                    else return false;
                }
                return false;
            }
            /// <summary>
            /// To check if response is correct
            /// </summary>
            /// <param name="helper"></param>
            /// <returns></returns>
            public static bool checkResponseIsOk(ImageHelper helper, byte[] byteArrayToCompare)
            {
                // Same prefix comparison against the response segment as the other process
                // classes. False only when no ten-byte response segment exists or a compared byte
                // differs.
                ImageSegment tmp;
                if (BusProcesses.ResponseSegmentExist(helper, out tmp))
                {
                    bool result = true;
                    for (int i = 0; i < tmp.DataSize && i < byteArrayToCompare.Length; i++)
                    {
                        if (!tmp.Data[i].Equals(byteArrayToCompare[i]))
                        {
                            result = false;
                            break;
                        }
                    }
                    return result;
                }
                return false;
            }
        }
        #endregion
        #endregion
    }
}
