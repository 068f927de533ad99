/*
 * Builds download-image procedures that run a command handshake over properties 201–205 of object
 * 4, then reads the results back. A command byte goes to 201, ten parameter bytes to 202, and 0x01
 * to 203. Load procedures for 204 and 205 are then queued, and each first makes sure a matching
 * image segment exists in the helper and clears its mask. Later, the check methods find those
 * segments again in helper.Segments and either decode the status byte or compare the response
 * bytes. Each nested class fixes one command code from Constants and wraps the shared private
 * helpers; declareProperties adds declarations for the five properties.
 */
using EIBA.Interop.EtecHawk;
using EIBA.DownloadImageHelper;
using System;

namespace JaldeLor.BusProcesses
{
    /// <summary>
    /// Holds only static members and nested command classes; all state lives in the ImageHelper
    /// that callers pass in, so the same helper must be used for queuing and for checking.
    /// </summary>
    public class BusProcesses
    {
        /// <summary>
        /// Queues a CreatePropWriteVerifyDirectProcedure write of the single command byte to the
        /// 4/201 pair declared in declareProperties. The returned procedure has already been added
        /// to the helper, so callers need not add it again.
        /// </summary>
        static Procedure addPropWriteCommandProcedure(ImageHelper helper, byte command_byteCode)
        {
            // Prop-write the command-code
            byte[] commandVal = new byte[] { command_byteCode };
            Procedure writeCommand = Procedure.CreatePropWriteVerifyDirectProcedure(
                4, 201, 1, commandVal, 1);
            helper.AddProcedure(writeCommand);
            return writeCommand;
        }

        static Procedure addPropWriteParametersProcedure(ImageHelper helper, byte[] parameters)
        {
            // Always writes exactly ten bytes: shorter input is zero-padded and longer input is
            // cut at ten. For example, {0x01} becomes 0x01 followed by nine zeros. A null array
            // throws at parameters.Length.
            byte[] adapted_parameters = new byte[10];
            for (int i = 0; i < parameters.Length && i < adapted_parameters.Length; i++)
            {
                adapted_parameters[i] = parameters[i];
            }
            // Prop-write the parameters
            Procedure writeParameters = Procedure.CreatePropWriteVerifyDirectProcedure(
                4, 202, 1, adapted_parameters, 1);
            helper.AddProcedure(writeParameters);
            return writeParameters;
        }

        /// <summary>
        /// Writes the fixed byte 0x01 to 4/203; every caller in this file adds it after the command
        /// write and, where there is one, the parameter write.
        /// </summary>
        static Procedure addPropWriteStartProcedure(ImageHelper helper)
        {
            // Prop-write the Start code
            byte[] startVal = new byte[] { 0x01 };
            Procedure writeStart = Procedure.CreatePropWriteVerifyDirectProcedure(
                4, 203, 1, startVal, 1);
            helper.AddProcedure(writeStart);
            return writeStart;
        }

        /// <summary>
        /// Makes sure a status segment for 4/204 of at least one byte is present before the load is
        /// queued, creating one when StatusSegmentExist finds none; the check methods later look up
        /// that same segment.
        /// </summary>
        static Procedure addPropLoadStatusProcedure(ImageHelper helper, bool resetMask = true)
        {
            // Procedure to prop-load the status field
            ImageSegment statusSegment = null;
            if (!StatusSegmentExist(helper, out statusSegment))
            {
                statusSegment = addStatusSegment(helper);
            }
            // Every caller in this file passes true, so the mask bytes of the found or newly
            // created segment are zeroed before the load is added.
            if (resetMask)
                resetSegmentMask(statusSegment);
            Procedure load = Procedure.CreateLoadImagePropertyProcedure(4, 204, 1, 1);
            helper.AddProcedure(load);
            return load;
        }

        /// <summary>
        /// Same pattern as addPropLoadStatusProcedure, but for 4/205 with a segment of at least ten
        /// bytes; a shorter 4/205 segment counts as absent, so a new one is added.
        /// </summary>
        static Procedure addPropLoadRespProcedure(ImageHelper helper, bool resetMask = true)
        {
            // Procedure to prop-load the response field
            ImageSegment responseSegment = null;
            if (!ResponseSegmentExist(helper, out responseSegment))
            {
                responseSegment = addResponseSegment(helper);
            }
            if (resetMask)
                resetSegmentMask(responseSegment);

            Procedure load = Procedure.CreateLoadImagePropertyProcedure(4, 205, 1, 1);
            helper.AddProcedure(load);
            return load;
        }

        /// <summary>
        /// Registers a one-byte, zero-filled buffer for 4/204 in the AS_OBJI space; its length
        /// equals the minimum that StatusSegmentExist accepts.
        /// </summary>
        public static ImageSegment addStatusSegment(ImageHelper helper)
        {
            byte[] statusData = new byte[1];
            ResourceLocation statusProp = new ResourceLocation(ADDRESS_SPACE.AS_OBJI, 4, 204);
            ImageSegment statusSegment = new ImageSegment(statusProp, statusData);
            helper.AddImageSegment(statusSegment);
            return statusSegment;
        }

        /// <summary>
        /// Registers a ten-byte, zero-filled buffer for 4/205, matching the DataSize &gt;= 10 test
        /// in ResponseSegmentExist and the ten-byte parameter writes.
        /// </summary>
        public static ImageSegment addResponseSegment(ImageHelper helper)
        {
            byte[] responseData = new byte[10];
            ResourceLocation responseProp = new ResourceLocation(ADDRESS_SPACE.AS_OBJI, 4, 205);
            ImageSegment responseSegment = new ImageSegment(responseProp, responseData);
            helper.AddImageSegment(responseSegment);
            return responseSegment;
        }

        /// <summary>
        /// Same pattern for object 3, property 13: reuses or creates a five-byte segment,
        /// optionally zeroes its mask, then queues the load.
        /// </summary>
        public static Procedure addPropLoadAppProgramProcedure(ImageHelper helper, bool resetMask = true)
        {
            // Procedure to prop-load the application program field
            ImageSegment appProgramSegment = null;
            if (!ApplicationProgramSegmentExist(helper, out appProgramSegment))
            {
                appProgramSegment = addApplicationProgramSegment(helper);
            }
            if (resetMask)
                resetSegmentMask(appProgramSegment);
            Procedure load = Procedure.CreateLoadImagePropertyProcedure(3, 13, 1, 1);
            helper.AddProcedure(load);
            return load;
        }

        public static ImageSegment addApplicationProgramSegment(ImageHelper helper)
        {
            // Five zero bytes, the smallest size ApplicationProgramSegmentExist accepts.
            byte[] dummy = new byte[5];
            ResourceLocation appProgramProp = new ResourceLocation(ADDRESS_SPACE.AS_OBJI, 3, 13);
            ImageSegment appProgramSegment = new ImageSegment(appProgramProp, dummy);
            helper.AddImageSegment(appProgramSegment);
            return appProgramSegment;
        }

        /// <summary>
        /// Zeroes every mask byte in place; a null segment, or a segment without a mask, is left as
        /// it is.
        /// </summary>
        static void resetSegmentMask(ImageSegment segment)
        {
            if (segment != null)
            {
                if (segment.Mask != null)
                {
                    for (int i = 0; i < segment.Mask.Length; i++)
                    {
                        segment.Mask[i] = 0x00;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first segment in helper.Segments with AS_OBJI, object index 4, property 204
        /// and at least one data byte. If nothing matches, the out value is null and the result is
        /// false; a 4/204 segment with no data is skipped.
        /// </summary>
        public static bool StatusSegmentExist(ImageHelper helper, out ImageSegment statusSegment)
        {
            ImageSegment s = null;
            bool found = false;
            foreach (ImageSegment seg in helper.Segments)
            {
                // check the address-space
                if (seg.ResourceLocation.AddressSpace.Equals(ADDRESS_SPACE.AS_OBJI))
                {
                    // check the Object Index
                    if (seg.ResourceLocation.ObjectIndex.Equals(4))
                    {
                        // check the Property ID
                        if (seg.ResourceLocation.PropertyID.Equals(204)
                            && seg.DataSize >= 1)
                        {
                            found = true;
                            s = seg;
                            break;
                        }
                    }
                }
            }
            statusSegment = s;
            return found;
        }

        /// <summary>
        /// Same search as StatusSegmentExist, but for property 205 and at least ten data bytes; the
        /// first match wins.
        /// </summary>
        public static bool ResponseSegmentExist(ImageHelper helper, out ImageSegment responseSegment)
        {
            ImageSegment s = null;
            bool found = false;
            foreach (ImageSegment seg in helper.Segments)
            {
                // check the address-space
                if (seg.ResourceLocation.AddressSpace.Equals(ADDRESS_SPACE.AS_OBJI))
                {
                    // check the Object Index
                    if (seg.ResourceLocation.ObjectIndex.Equals(4))
                    {
                        // check the Property ID
                        if (seg.ResourceLocation.PropertyID.Equals(205)
                            && seg.DataSize >= 10)
                        {
                            found = true;
                            s = seg;
                            break;
                        }
                    }
                }
            }
            responseSegment = s;
            return found;
        }

        /// <summary>
        /// Same search for object index 3, property 13, with at least five data bytes.
        /// </summary>
        public static bool ApplicationProgramSegmentExist(ImageHelper helper, out ImageSegment applicationProgramSegment)
        {
            ImageSegment s = null;
            bool found = false;
            foreach (ImageSegment seg in helper.Segments)
            {
                // check the address-space
                if (seg.ResourceLocation.AddressSpace.Equals(ADDRESS_SPACE.AS_OBJI))
                {
                    // check the Object Index
                    if (seg.ResourceLocation.ObjectIndex.Equals(3))
                    {
                        // check the Property ID
                        if (seg.ResourceLocation.PropertyID.Equals(13)
                            && seg.DataSize >= 5)
                        {
                            found = true;
                            s = seg;
                            break;
                        }
                    }
                }
            }
            applicationProgramSegment = s;
            return found;
        }

        /// <summary>
        /// Splits the status byte: bits 7–6 must be 00 and bits 5–0 must equal the command code.
        /// For command 0x05, a status of 0x05 is OK; 0x45 has top bits 01 and so is not OK; 0x06
        /// fails on the code. Data[0] is read directly, so the segment must hold at least one byte.
        /// </summary>
        public static bool StatusIsOk(ImageSegment statusSegment, byte command_byteCode)
        {
            byte status = statusSegment.Data[0];
            byte bit7_6 = (byte)(status & (byte)0xC0);
            bool statusIsOk = false;
            if (bit7_6 == 0x00)
            {
                statusIsOk = true;
            }
            byte bit5_0 = (byte)(status & (byte)0x3F);
            bool commandValueMatches = false;
            if (bit5_0 == command_byteCode)
            {
                commandValueMatches = true;
            }
            return statusIsOk && commandValueMatches;
        }

        /// <summary>
        /// Busy means bits 7–6 are 01 (0x40) and bits 5–0 equal the command code; for command 0x05,
        /// a status of 0x45 is busy. Top bits 10 or 11 make both this method and StatusIsOk return
        /// false.
        /// </summary>
        public static bool StatusIsBusy(ImageSegment statusSegment, byte command_byteCode)
        {
            byte status = statusSegment.Data[0];

            byte bit7_6 = (byte)(status & (byte)0xC0);
            bool statusIsBusy = false;
            if (bit7_6 == 0x40)
            {
                statusIsBusy = true;
            }
            byte bit5_0 = (byte)(status & (byte)0x3F);
            bool commandValueMatches = false;
            if (bit5_0 == command_byteCode)
            {
                commandValueMatches = true;
            }
            return statusIsBusy && commandValueMatches;
        }

        /// <summary>
        /// Queues declarations for 4/201 through 4/205. The boolean is true for the three
        /// properties written above (201–203) and false for the two loaded back (204, 205). The two
        /// properties that carry ten-byte values in this class, 202 and 205, are declared with
        /// 0x0C; the one-byte ones use 0x02.
        /// </summary>
        public static void declareProperties(ImageHelper helper)
        {
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure(4, 201, 0x02, 1, 0, true));
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure(4, 202, 0x0C, 1, 0, true));
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure(4, 203, 0x02, 1, 0, true));
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure(4, 204, 0x02, 1, 0, false));
            helper.AddProcedure(Procedure.CreateDeclarePropertyProcedure(4, 205, 0x0C, 1, 0, false));
        }



        /// <summary>
        /// Start and Stop share one command code and differ only in the first parameter byte: 0x00
        /// for Start and 0x01 for Stop.
        /// </summary>
        public class DiagnosisMode
        {
            const byte command_byteCode = Constants.StartStopDiagnosisMode_cmd;

            public class Start
            {
                /// <summary>
                /// Adds the command, parameter and start writes in that order. Only the first
                /// parameter byte is set; the remaining nine are zero after padding.
                /// </summary>
                public static void addWriteProcedures(ImageHelper helper)
                {
                    addPropWriteCommandProcedure(helper, command_byteCode);

                    // Prop-write the parameters
                    byte[] parameters = new byte[] { 0x00 };
                    addPropWriteParametersProcedure(helper, parameters);

                    addPropWriteStartProcedure(helper);
                }

                /// <summary>
                /// Loads only the status field; this command has no response check.
                /// </summary>
                public static void addLoadProcedures(ImageHelper helper)
                {
                    addPropLoadStatusProcedure(helper, true);
                }

                /// <summary>
                /// Returns false when no status segment of at least one byte exists, for example
                /// before addLoadProcedures has been called; otherwise decodes the segment with
                /// StatusIsOk against this class's command code.
                /// </summary>
                public static bool checkStatusIsOk(ImageHelper helper)
                {
                    ImageSegment statusSegment = null;
                    if (StatusSegmentExist(helper, out statusSegment))
                    {
                        return StatusIsOk(statusSegment, command_byteCode);
                    }
                    return false;
                }

                /// <summary>
                /// Same lookup, decoded with StatusIsBusy; a missing segment reads as not busy.
                /// </summary>
                public static bool checkStatusIsBusy(ImageHelper helper)
                {
                    ImageSegment statusSegment = null;
                    if (StatusSegmentExist(helper, out statusSegment))
                    {
                        return StatusIsBusy(statusSegment, command_byteCode);
                    }
                    return false;
                }
            }

            public class Stop
            {
                /// <summary>
                /// Same sequence as Start, except that the first parameter byte is 0x01.
                /// </summary>
                public static void addWriteProcedures(ImageHelper helper)
                {
                    addPropWriteCommandProcedure(helper, command_byteCode);

                    // Prop-write the parameters
                    byte[] parameters = new byte[] { 0x01 };
                    addPropWriteParametersProcedure(helper, parameters);

                    addPropWriteStartProcedure(helper);
                }

                public static void addLoadProcedures(ImageHelper helper)
                {
                    addPropLoadStatusProcedure(helper, true);
                }

                /// <summary>
                /// Uses the same DiagnosisMode code as Start, so a status that passes Start's check
                /// also passes this one; the status byte alone does not tell start and stop apart.
                /// </summary>
                public static bool checkStatusIsOk(ImageHelper helper)
                {
                    ImageSegment statusSegment = null;
                    if (StatusSegmentExist(helper, out statusSegment))
                    {
                        return StatusIsOk(statusSegment, command_byteCode);
                    }
                    return false;
                }

                public static bool checkStatusIsBusy(ImageHelper helper)
                {
                    ImageSegment statusSegment = null;
                    if (StatusSegmentExist(helper, out statusSegment))
                    {
                        return StatusIsBusy(statusSegment, command_byteCode);
                    }
                    return false;
                }
            }
        }



        /// <summary>
        /// Unlike DiagnosisMode, this class offers the command, parameter and start writes as
        /// separate calls, leaving their order and the parameter bytes to the caller.
        /// </summary>
        public class WriteResource
        {
            const byte command_byteCode = Constants.WriteResourceItem_cmd;

            public static void addWriteCommandProcedure(ImageHelper helper)
            {
                addPropWriteCommandProcedure(helper, command_byteCode);
            }

            /// <summary>
            /// Copies at most ten bytes of ba_pars_in into a zero-filled buffer before handing it
            /// on; a null array throws at ba_pars_in.Length.
            /// </summary>
            public static void addWriteParametersProcedure(ImageHelper helper, byte[] ba_pars_in)
            {
                byte[] parameters = new byte[10];
                for (int i = 0; i < ba_pars_in.Length && i < parameters.Length; i++)
                {
                    parameters[i] = ba_pars_in[i];
                }
                addPropWriteParametersProcedure(helper, parameters);
            }

            public static void addWriteStartProcedure(ImageHelper helper)
            {
                addPropWriteStartProcedure(helper);
            }

            /// <summary>
            /// Queues the status load and then the response load; each ensures its segment exists
            /// and zeroes that segment's mask first.
            /// </summary>
            public static void addLoadProcedures(ImageHelper helper)
            {
                addPropLoadStatusProcedure(helper, true);
                addPropLoadRespProcedure(helper, true);
            }

            public static bool checkStatusIsOk(ImageHelper helper)
            {
                ImageSegment statusSegment = null;
                if (StatusSegmentExist(helper, out statusSegment))
                {
                    return StatusIsOk(statusSegment, command_byteCode);
                }
                return false;
            }

            public static bool checkStatusIsBusy(ImageHelper helper)
            {
                ImageSegment statusSegment = null;
                if (StatusSegmentExist(helper, out statusSegment))
                {
                    return StatusIsBusy(statusSegment, command_byteCode);
                }
                return false;
            }

            /// <summary>
            /// Compares only the overlap of the response data and byteArrayToCompare, so the
            /// expected bytes act as a prefix. With a response of {0x10,0x20,0,...}, {0x10,0x20}
            /// passes and {0x10,0x21} fails at index 1; an empty array passes whenever the segment
            /// exists. Returns false if no 4/205 segment of at least ten bytes is found.
            /// </summary>
            public static bool checkResponseIsOk(ImageHelper helper, byte[] byteArrayToCompare)
            {
                ImageSegment responseSegment = null;
                if (ResponseSegmentExist(helper, out responseSegment))
                {
                    bool success = true;
                    for (int i = 0; i < responseSegment.DataSize && i < byteArrayToCompare.Length; i++)
                    {
                        if (!responseSegment.Data[i].Equals(byteArrayToCompare[i]))
                        {
                            success = false;
                            break;
                        }
                    }
                    return success;
                }
                return false;
            }
        }



        /// <summary>
        /// Same shape as WriteResource, using the read command code.
        /// </summary>
        public class ReadResource
        {
            const byte command_byteCode = Constants.ReadResourceItem_cmd;

            public static void addWriteCommandProcedure(ImageHelper helper)
            {
                addPropWriteCommandProcedure(helper, command_byteCode);
            }

            /// <summary>
            /// Pads or truncates the caller's bytes to ten, exactly as WriteResource does.
            /// </summary>
            public static void addWriteParametersProcedure(ImageHelper helper, byte[] ba_pars_in)
            {
                byte[] parameters = new byte[10];
                for (int i = 0; i < ba_pars_in.Length && i < parameters.Length; i++)
                {
                    parameters[i] = ba_pars_in[i];
                }
                addPropWriteParametersProcedure(helper, parameters);
            }

            public static void addWriteStartProcedure(ImageHelper helper)
            {
                addPropWriteStartProcedure(helper);
            }

            /// <summary>
            /// Loads status and then response, so both can be checked afterwards.
            /// </summary>
            public static void addLoadProcedures(ImageHelper helper)
            {
                addPropLoadStatusProcedure(helper, true);
                addPropLoadRespProcedure(helper, true);
            }

            public static bool checkStatusIsOk(ImageHelper helper)
            {
                ImageSegment statusSegment = null;
                if (StatusSegmentExist(helper, out statusSegment))
                {
                    return StatusIsOk(statusSegment, command_byteCode);
                }
                return false;
            }

            public static bool checkStatusIsBusy(ImageHelper helper)
            {
                ImageSegment statusSegment = null;
                if (StatusSegmentExist(helper, out statusSegment))
                {
                    return StatusIsBusy(statusSegment, command_byteCode);
                }
                return false;
            }

            /// <summary>
            /// Same prefix comparison as WriteResource.checkResponseIsOk.
            /// </summary>
            public static bool checkResponseIsOk(ImageHelper helper, byte[] byteArrayToCompare)
            {
                ImageSegment responseSegment = null;
                if (ResponseSegmentExist(helper, out responseSegment))
                {
                    bool success = true;
                    for (int i = 0; i < responseSegment.DataSize && i < byteArrayToCompare.Length; i++)
                    {
                        if (!responseSegment.Data[i].Equals(byteArrayToCompare[i]))
                        {
                            success = false;
                            break;
                        }
                    }
                    return success;
                }
                return false;
            }
        }



        /// <summary>
        /// Sends no parameters: it offers only the command and start writes, and status checking
        /// here covers OK but not busy.
        /// </summary>
        public class ReadRuntimeInfo
        {
            const byte command_byteCode = Constants.ReadRuntimeInfo_cmd;

            public static void addWriteCommandProcedure(ImageHelper helper)
            {
                addPropWriteCommandProcedure(helper, command_byteCode);
            }

            public static void addWriteStartProcedure(ImageHelper helper)
            {
                addPropWriteStartProcedure(helper);
            }

            /// <summary>
            /// Queues both loads so that the status and the runtime data in 4/205 can be read back.
            /// </summary>
            public static void addLoadProcedures(ImageHelper helper)
            {
                addPropLoadStatusProcedure(helper, true);
                addPropLoadRespProcedure(helper, true);
            }

            public static bool checkStatusIsOk(ImageHelper helper)
            {
                ImageSegment statusSegment = null;
                if (StatusSegmentExist(helper, out statusSegment))
                {
                    return StatusIsOk(statusSegment, command_byteCode);
                }
                return false;
            }

            /// <summary>
            /// Same prefix comparison as WriteResource.checkResponseIsOk, against this command's
            /// response.
            /// </summary>
            public static bool checkResponseIsOk(ImageHelper helper, byte[] byteArrayToCompare)
            {
                ImageSegment responseSegment = null;
                if (ResponseSegmentExist(helper, out responseSegment))
                {
                    bool success = true;
                    for (int i = 0; i < responseSegment.DataSize && i < byteArrayToCompare.Length; i++)
                    {
                        if (!responseSegment.Data[i].Equals(byteArrayToCompare[i]))
                        {
                            success = false;
                            break;
                        }
                    }
                    return success;
                }
                return false;
            }
        }



        /// <summary>
        /// Same as ReadRuntimeInfo, with its own command code.
        /// </summary>
        public class ReadRuntimeInfo2
        {
            const byte command_byteCode = Constants.ReadRuntimeInfo2_cmd;

            public static void addWriteCommandProcedure(ImageHelper helper)
            {
                addPropWriteCommandProcedure(helper, command_byteCode);
            }

            public static void addWriteStartProcedure(ImageHelper helper)
            {
                addPropWriteStartProcedure(helper);
            }

            /// <summary>
            /// Queues the status and response loads in the same order as the other commands.
            /// </summary>
            public static void addLoadProcedures(ImageHelper helper)
            {
                addPropLoadStatusProcedure(helper, true);
                addPropLoadRespProcedure(helper, true);
            }

            public static bool checkStatusIsOk(ImageHelper helper)
            {
                ImageSegment statusSegment = null;
                if (StatusSegmentExist(helper, out statusSegment))
                {
                    return StatusIsOk(statusSegment, command_byteCode);
                }
                return false;
            }

            /// <summary>
            /// Same prefix comparison as WriteResource.checkResponseIsOk.
            /// </summary>
            public static bool checkResponseIsOk(ImageHelper helper, byte[] byteArrayToCompare)
            {
                ImageSegment responseSegment = null;
                if (ResponseSegmentExist(helper, out responseSegment))
                {
                    bool success = true;
                    for (int i = 0; i < responseSegment.DataSize && i < byteArrayToCompare.Length; i++)
                    {
                        if (!responseSegment.Data[i].Equals(byteArrayToCompare[i]))
                        {
                            success = false;
                            break;
                        }
                    }
                    return success;
                }
                return false;
            }
        }
    }
}
