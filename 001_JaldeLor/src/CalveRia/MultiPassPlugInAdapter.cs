/*
 * Runs a device download for a multi-pass programming host, one step of a fixed sequence per call
 * to MultiPassCreateImage. The current step is kept in fields between calls, and each pass returns
 * image segments, a procedure stream and a progress percent. The sequence goes from registering
 * progress texts, through building the standard image with StdDeviceCreateImageClass and patching
 * its communication object table, to an optional parameter transfer that DownloadParametersFSM
 * drives over several calls. The end of the run is signalled by throwing COMException results,
 * which the catch block passes on or maps to E_ABORT. A two-pass device info read fills a response
 * segment that FormatDeviceInfo turns into chip ID and base ID range texts, and OnExecutionFailed
 * turns any failure HRESULT into an aborting COMException.
 */
using System;
using System.Text;
using System.Windows.Forms;
using EIBA.Interop.EtecFwk;
using EIBA.Interop.EtecHawk;
using System.Runtime.InteropServices;
using EIBA.DownloadImageHelper;
using EIBA.Interop.EtecDOM;
using EIBA.Hawk.Utils;

using COMException = System.Runtime.InteropServices.COMException;
using JaldeLor;
using JaldeLor.FSMs.BusFSMs;
using BusProcesses = JaldeLor.BusProcesses;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace CalveRia
{
    using HawkError = EIBA.DownloadImageHelper.HawkError;
    using HResults = EIBA.DownloadImageHelper.HResults;

    #region Guid("A5C32AC9-5852-4E89-BDAB-2355ED89178A")

    /// <summary>
    /// Exposed to COM under this fixed class GUID. ClassInterfaceType.None makes clients reach the
    /// object only through the three implemented interfaces, and one instance keeps its step state
    /// across the host's repeated calls.
    /// </summary>
    [GuidAttribute("A5C32AC9-5852-4E89-BDAB-2355ED89178A")]        
    [ClassInterface(ClassInterfaceType.None)]
    public class MultiPassPlugInAdapter : IDeviceMultiPassCreateImage, IDeviceMultiPassErrorHandler, IAdditionalDeviceInfo
    {
        /// <summary>
        /// Passes of the download in the order they run. The integer values 0 to 6 serve both as
        /// progress text IDs for the host callback and as the numerator of the percent formula, so
        /// inserting a step shifts both.
        /// </summary>
        public enum Steps : int
        {
            INIT = 0,
            READ_APP_PROG_VERSION,
            VALIDATE_APP_PROG_VERSION,
            DOWN_STD_NATIVE_ETS,
            DOWN_PARAMETERS_INI,
            DOWN_PARAMETERS_FSM,
            END,
        }

        /// <summary>
        /// Created in DOWN_PARAMETERS_INI and then driven once per call during DOWN_PARAMETERS_FSM
        /// until it reports it has finished.
        /// </summary>
        DownloadParametersFSM downloadParametersFSM;

        /// <summary>
        /// Overall result decided before END: true when parameters are skipped, otherwise the FSM's
        /// success flag. It selects the final HRESULT.
        /// </summary>
        bool isOk;
        /// <summary>
        /// Step to run on the next MultiPassCreateImage call. Because it persists between calls,
        /// each call advances the sequence by one step.
        /// </summary>
        Steps step = Steps.INIT;
        /// <summary>
        /// Progress inside the current step. It is reset at the start of each pass and only the
        /// parameter FSM sets it.
        /// </summary>
        int innerStepPercent = 0;

        /// <summary>
        /// Counts SpecifyNextDeviceInfoRead calls: the value 0 selects the pass that queues the
        /// runtime-info read, and reaching 2 ends the read.
        /// </summary>
        int loopIndex = 0;

        public MultiPassPlugInAdapter()
        {
        }

        #region events

        #region IDeviceCreateImage

        #region Auxiliar routines        

        /// <summary>
        /// Maps each step to the text registered with the host during INIT; a value outside the
        /// enum falls back to a generic text.
        /// </summary>
        string getProcessText(Steps step)
        {
            string text;

            switch (step)
            {
                case Steps.INIT:
                    text = "Initializing...";
                    break;
                case Steps.READ_APP_PROG_VERSION:
                    text = "Reading application program version...";
                    break;
                case Steps.VALIDATE_APP_PROG_VERSION:
                    text = "Validating application program version...";
                    break;
                case Steps.DOWN_STD_NATIVE_ETS:
                    text = "Downloading group adrresses and application...";
                    break;
                case Steps.DOWN_PARAMETERS_INI:
                    text = "Initializing parameters transference...";
                    break;
                case Steps.DOWN_PARAMETERS_FSM:
                    text = "Transferring parameters...";
                    break;
                case Steps.END:
                    text = "Ending...";
                    break;

                default:
                    text = "Programming device...";
                    break;
            }

            return text;
        }

        short getProcessPercent(Steps step, int innerStepPercent)
        {
            short percent;

            bool debug_openDetailedTimeInfoDialogInIntelFlash = false;

            if (debug_openDetailedTimeInfoDialogInIntelFlash == true)
            {
                short total;

                total = 16;

                percent = (short)(((int)step) * 100d / 6d);

                percent += (short)(total * innerStepPercent / 100);
            }
            else
            {
                // Percent from the step number alone, truncated to short: DOWN_STD_NATIVE_ETS (3)
                // gives 50, DOWN_PARAMETERS_FSM (5) gives 83 and END (6) gives 100.
                percent = (short)(((int)step) * 100d / 6d);
            }

            // Clamps the reported value to the range 0..100.
            if (percent < 0) percent = 0;
            else if (percent > 100) percent = 100;

            return percent;
        }

        #endregion

        /// <summary>
        /// creates image on program process, advancing one step on each call
        ///     throws "Finish" once the last step has been reached
        /// </summary>
        /// <param name="pDeviceData"></param>
        /// <param name="pTarget"></param>
        /// <param name="eDeviceAccess"></param>
        /// <param name="pCallback"></param>
        /// <param name="dwOptions"></param>
        /// <param name="pImageIn"></param>
        /// <param name="pImageOut"></param>
        /// <param name="ppProcedureStream"></param>
        /// <param name="pnPercent"></param>
        public void MultiPassCreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget,
                                            DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback,
                                            UInt32 dwOptions, ref IMAGE_SEGMENTS pImageIn,
                                            out IMAGE_SEGMENTS pImageOut, out IStream ppProcedureStream, out short pnPercent)
        {
            // One pass: wrap the incoming image, queue the start and progress-text procedures for
            // the step being run, and advance the step. Then close the procedure list and return
            // the new image and stream.
            try
            {
                ImageHelper helper;

                helper = new ImageHelper();

                helper.Attach(pImageIn, null);

                IHawkUIText textCallback = (IHawkUIText)pCallback;

                helper.AddProcedure(Procedure.CreateStartProcedure());
                // Uses the step value from before the switch advances it.
                helper.AddProcedure(Procedure.CreateProgressTextProcedure((uint)step));
                
                // Reset so that a pass which does not run the parameter FSM reports no inner
                // progress.
                innerStepPercent = 0;

                switch (step)
                {
                    case Steps.INIT:
                        // Registers the texts for every step once, before any SetProgressText call
                        // refers to their IDs.
                        for (Steps sp = Steps.INIT; sp <= Steps.END; sp++) textCallback.DefineText((uint)sp, getProcessText(sp));
                        step = Steps.READ_APP_PROG_VERSION;
                        break;

                    // This step and the next only advance the sequence and report progress in this
                    // method.
                    case Steps.READ_APP_PROG_VERSION:
                        step = Steps.VALIDATE_APP_PROG_VERSION;
                        break;
                    case Steps.VALIDATE_APP_PROG_VERSION:
                        step = Steps.DOWN_STD_NATIVE_ETS;
                        break;
                    case Steps.DOWN_STD_NATIVE_ETS:
                        IDeviceCreateImage interf;

                        // The standard download image comes from StdDeviceCreateImageClass. The
                        // helper is then re-attached to that output, so the edits below and the
                        // final CreateNativeSegments work on it.
                        interf = new StdDeviceCreateImageClass();

                        interf.CreateImage(pDeviceData,
                                            pTarget,
                                            eDeviceAccess,
                                            pCallback,
                                            dwOptions,
                                            out pImageOut,
                                            out ppProcedureStream);

                        helper.Attach(pImageOut, ppProcedureStream);
                        
                        // Set target

                        ImageSegment SegmentTargetDevice;
                        // Looks up the segment at address 0x510 in address space 2; when that
                        // segment is absent, the image stays unchanged.
                        SegmentTargetDevice = helper.FindImageSegment(new ResourceLocation((ADDRESS_SPACE)2,
                                                                                        (uint)0x510));
                        if (SegmentTargetDevice != null)
                        {
                            Object deviceRef;
                            IDevice device;

                            pDeviceData.get_DeviceRef(out deviceRef);
                            device = deviceRef as IDevice;
                            // Count of visible communication objects, read from the device
                            // reference that pDeviceData holds.
                            int totalComObjNum = ((IDeviceCommunicationObjects)device.VisibleDeviceCommunicationObjects).Count;

                            // Stores the count at byte 1040. The byte cast keeps only the low 8
                            // bits, so 260 objects would store 4.
                            SegmentTargetDevice.Data[1040] = (byte)(totalComObjNum);

                            // Entries start at byte 1042 and use 3 bytes per object. Mask bytes
                            // from the end of the used entries up to 1042 + 759 are cleared; with
                            // 10 objects, indices 1072 through 1800 get mask 0x00.
                            int initComObjTableBuffer_0_15 = 1040 + 2;
                            int finalComObjTableBuffer_0_15 = initComObjTableBuffer_0_15 + 3 * totalComObjNum;
                            for (int i = finalComObjTableBuffer_0_15; i < initComObjTableBuffer_0_15 + 759; i++)
                            {
                                SegmentTargetDevice.Mask[i] = 0x00;
                            }
                        }

                        step = Steps.DOWN_PARAMETERS_INI;
                        break;

                    case Steps.DOWN_PARAMETERS_INI:
                        // Bit 0 of dwOptions selects the parameter transfer. Without it, the
                        // download counts as successful and jumps straight to END.
                        if ((dwOptions & 1u) != 0u)
                        {
                            downloadParametersFSM = new DownloadParametersFSM(true);

                            step = Steps.DOWN_PARAMETERS_FSM;
                        }
                        else
                        {
                            isOk = true;                            
                            step = Steps.END;
                        }
                        break;
                    case Steps.DOWN_PARAMETERS_FSM:
                        bool success;
                        bool finished;
                        
                        // Each pass runs one turn of the FSM with this pass's helper and takes
                        // back its inner percent. The step stays here until the FSM reports
                        // finished, and its success flag becomes the overall result.
                        finished = downloadParametersFSM.doFSM(true, pDeviceData, null, helper, null, 
                                                                out success, out innerStepPercent);
                        if (finished)
                        {
                            this.isOk = success;
                            step = Steps.END;
                        }
                        break;

                    // Reached on a call after END: returns empty outputs and throws Finish with
                    // HRESULT 1, which the catch block passes on unchanged.
                    default:
                        pImageOut = new IMAGE_SEGMENTS();
                        ppProcedureStream = null;
                        throw new COMException("Finish", 1);
                }

                // Shows the text of the step that is now current, which is the one that will run
                // on the next call.
                textCallback.SetProgressText((uint)step);

                helper.AddProcedure(Procedure.CreateEndProcedure());

                pnPercent = getProcessPercent(step, innerStepPercent);

                ppProcedureStream = helper.CreateProcedureStream();
                pImageOut = helper.CreateNativeSegments();

                // On the pass that reaches END the outputs are already set. The thrown
                // COMException tells the host whether the run ended well (HAWK_S_EXECUTE_FINAL) or
                // must abort (E_ABORT).
                if (step >= Steps.END)
                {
                    if (isOk) 
                        throw new COMException("Finish", (int)HResults.HAWK_S_EXECUTE_FINAL);
                    else
                        throw new COMException("Unknown error", (int)HResults.E_ABORT);
                }
            }
            catch (Exception ex)
            {
                // Only exceptions whose message is exactly Finish leave unchanged; the
                // HAWK_S_EXECUTE_FINAL result thrown above carries that message.
                if (ex.Message.Equals("Finish")) throw ex;

                string hResultMessage;

                // Every other exception, including the Unknown error thrown above, is mapped by
                // its message to a readable text when the parser knows it. It is always rethrown
                // with E_ABORT.
                if (HResultsParser.getHResultMeaning(ex.Message, out hResultMessage))
                    throw new COMException(hResultMessage, (int)HResults.E_ABORT);
                else
                    throw new COMException("Unknown error", (int)HResults.E_ABORT);
            }
        }

        #endregion

        #region IAdditionalDeviceInfo

        /// <summary>
        /// One pass of the device info read: start, connect, optionally the runtime-info write and
        /// load procedures, disconnect and end, always reporting 100 percent. The first call
        /// (loopIndex 0) queues the read. The second only connects and disconnects, then throws
        /// Finish with HAWK_S_EXECUTE_FINAL after its outputs are set.
        /// </summary>
        public void SpecifyNextDeviceInfoRead(EIBA.Interop.EtecHawk.IDeviceDescriptor pTarget, EIBA.Interop.EtecHawk.DEVICE_ACCESS_TYPE eDeviceAccess, EIBA.Interop.EtecHawk.HawkProgressGear pCallback, ref EIBA.Interop.EtecHawk.IMAGE_SEGMENTS pImageIn, out EIBA.Interop.EtecHawk.IMAGE_SEGMENTS pImageOut, out EIBA.Interop.EtecHawk.IStream ppProcedureStream, out short pnPercent)
        {
            try
            {
                ImageHelper helper;

                helper = new ImageHelper();

                helper.Attach(pImageIn, null);

                helper.AddProcedure(Procedure.CreateStartProcedure());
                helper.AddProcedure(Procedure.CreateConnectProcedure());

                if(this.loopIndex == 0)
                {
                    BusProcesses.BusProcesses.ReadRuntimeInfo.addWriteCommandProcedure(helper);
                    BusProcesses.BusProcesses.ReadRuntimeInfo.addWriteStartProcedure(helper);
                    BusProcesses.BusProcesses.ReadRuntimeInfo.addLoadProcedures(helper);
                }

                helper.AddProcedure(Procedure.CreateDisconnectProcedure());
                helper.AddProcedure(Procedure.CreateEndProcedure());

                pnPercent = 100;
                ppProcedureStream = helper.CreateProcedureStream();
                pImageOut = helper.CreateNativeSegments();

                this.loopIndex++;

                if (this.loopIndex == 2)
                {
                    throw new COMException("Finish", (int)HResults.HAWK_S_EXECUTE_FINAL);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Turns the image returned by the read passes into two item/value pairs for the host. The
        /// response segment is looked up only when the status check succeeds; otherwise both values
        /// stay (not obtained).
        /// </summary>
        public void FormatDeviceInfo(EIBA.Interop.EtecHawk.IDeviceDescriptor pTarget, EIBA.Interop.EtecHawk.DEVICE_ACCESS_TYPE eDeviceAccess, EIBA.Interop.EtecHawk.HawkProgressGear pCallback, ref EIBA.Interop.EtecHawk.IMAGE_SEGMENTS pImage, out uint pcItems, out System.IntPtr ppItems, out System.IntPtr ppValues)
        {
            ImageHelper helper;

            helper = new ImageHelper();

            helper.Attach(pImage, null);

            // retrieve status
            bool statusIsOk;
            statusIsOk = BusProcesses.BusProcesses.ReadRuntimeInfo.checkStatusIsOk(helper);

            ImageSegment ResponseSegment;
            bool segmentExist;
            ResponseSegment = null;
            if (statusIsOk)
            {
                segmentExist = BusProcesses.BusProcesses.ResponseSegmentExist(helper, out ResponseSegment);
            }

            string chipID;
            string baseID;

            chipID = "(not obtained)";
            baseID = "(not obtained)";

            if (ResponseSegment != null)
            {
                chipID = chipID_createParameterInfo(ResponseSegment);
                baseID = baseID_createParameterInfo(ResponseSegment);
            }

            AdditionalDeviceInfoHelper AdditionalDeviceInfo = new AdditionalDeviceInfoHelper();

            AdditionalDeviceInfo.AddItemValuePair("TCM chip ID: ", chipID);
            AdditionalDeviceInfo.AddItemValuePair("TCM base ID range: ", baseID );

            // The count and the two native pointers come from AdditionalDeviceInfoHelper and are
            // handed back to the COM caller.
            pcItems = AdditionalDeviceInfo.Count;
            ppItems = AdditionalDeviceInfo.Items;
            ppValues = AdditionalDeviceInfo.Values;
        }

        /// <summary>
        /// Hex text of response bytes 4 to 7, two uppercase digits each, with bytes beyond DataSize
        /// left as 0. For example, bytes 4..7 of 01 A2 00 FF give 01A200FF.
        /// </summary>
        private string chipID_createParameterInfo(ImageSegment ResponseSegment)
        {
            StringBuilder output = new StringBuilder("");
            byte[] chipIDbyteArray = new byte[4];

            //overwrite 4 bytes beginnig at offset 4 of ResponseSegment.data ()
            for (int i = 0; i + 4 < (long)ResponseSegment.DataSize && i < chipIDbyteArray.Length; i++)
                chipIDbyteArray[i] = ResponseSegment.Data[i + 4];

            for (int i = 0; i < chipIDbyteArray.Length; i++)
            {
                output.AppendFormat("{0}", chipIDbyteArray[i].ToString("X2"));
            }
            
            return output.ToString(); ;
        }

        /// <summary>
        /// Lower bound is the first four response bytes; upper bound is the same bytes with 31
        /// added to the last. For example, 12 34 56 00 gives 12345600 to 1234561F. The addition
        /// wraps in byte arithmetic, so a last byte of 0xF0 becomes 0x0F. A segment shorter than
        /// four bytes prints only its available bytes on each side.
        /// </summary>
        private string baseID_createParameterInfo(ImageSegment ResponseSegment)
        {
            StringBuilder output = new StringBuilder("");
            byte[] lowerAddrByteArray = new byte[4];
            byte[] upperAddrByteArray = new byte[4];
            int baseID_range = 31;

            for (int i = 0; i < (long)ResponseSegment.DataSize && i < lowerAddrByteArray.Length && i < upperAddrByteArray.Length; i++)
            {
                lowerAddrByteArray[i] = ResponseSegment.Data[i];
                upperAddrByteArray[i] = ResponseSegment.Data[i];
            }
            upperAddrByteArray[upperAddrByteArray.Length - 1] += (byte)baseID_range;

            for (int i = 0; i < (long)ResponseSegment.DataSize && i < 4; i++)
            {
                output.AppendFormat("{0}", lowerAddrByteArray[i].ToString("X2"));
            }
            output.Append(" to ");
            for (int i = 0; i < (long)ResponseSegment.DataSize && i < 4; i++)
            {
                output.AppendFormat("{0}", upperAddrByteArray[i].ToString("X2"));
            }
            return output.ToString(); ;
        }

        #endregion

        #region IDeviceMultiPass

        #region Auxiliar routines

        /// <summary>
        /// Adds a zero-filled 5-byte segment at (space 4, 3, 13) first, so that the load-property
        /// procedure between connect and disconnect has a target to fill.
        /// </summary>
        private void ReadApplicationProgramVersion(ImageHelper helper)
        {
            ResourceLocation loc = new ResourceLocation((ADDRESS_SPACE)4, (ushort)3, (ushort)13);            
            byte[] data = new byte[] { 0, 0, 0, 0, 0 };
            ImageSegment segment = new ImageSegment(loc, data);
                        
            helper.AddImageSegment(segment);

            helper.AddProcedure(Procedure.CreateConnectProcedure());
            helper.AddProcedure(Procedure.CreateLoadImagePropertyProcedure(
                                            3, 13, 1, 1));
            helper.AddProcedure(Procedure.CreateDisconnectProcedure());
        }

        /// <summary>
        /// Compares the version byte read into that segment with the application program version
        /// from the device description. The segment must already be in the helper's image.
        /// </summary>
        private void CheckApplicationProgramVersion(ImageHelper helper, IDeviceData deviceData)
        {
            ImageSegment appVerSeg = helper.FindImageSegment(new ResourceLocation((ADDRESS_SPACE)4, (ushort)3, (ushort)13));
            // Byte 4 is the last of the five bytes in the segment.
            byte appProgVersInTcm = appVerSeg.Data[4];

            Object deviceRef;
            IDevice device;

            deviceData.get_DeviceRef(out deviceRef);
            device = (IDevice)deviceRef;
            short appProgVerOnXml = device.ApplicationProgram.Version;

            // Check if main versions are compatible
            // Check if sub versions are compatible
            // else, error: NotSupported Version
            if ((appProgVersInTcm & 0xF0) != (appProgVerOnXml & 0xF0) ||
                ((appProgVersInTcm & 0xF0) == (appProgVerOnXml & 0xF0) && ((appProgVersInTcm & 0x0F) > (appProgVerOnXml & 0x0F))))
            {
                // Throws when the high nibbles differ or the device's low nibble is larger: with
                // 0x13 in the description, 0x12 and 0x13 pass, while 0x14 and 0x23 throw.
                throw new NotSupportedException("Invalid application program version found");
            }
        }

        #endregion

        /// <summary>
        /// Controls device exceptions, nor Addressing errors
        /// </summary>
        /// <param name="hrResult"></param>
        /// <param name="pDeviceData"></param>
        /// <param name="pTarget"></param>
        /// <param name="eDeviceAccess"></param>
        /// <param name="pCallback"></param>
        /// <param name="dwOptions"></param>
        /// <param name="pImage"></param>
        public void OnExecutionFailed(int hrResult, IDeviceData pDeviceData,
                                        IDeviceDescriptor pTarget,
                                        DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback,
                                        UInt32 dwOptions, ref IMAGE_SEGMENTS pImage)
        {
                // Every path ends in a COMException carrying E_ABORT; only the message differs.
                uint uihResult;
                string hResultMessage;

                uihResult = (uint)hrResult;

                // 0x80004004 is the E_ABORT HRESULT itself and is reported as a user cancellation.
                if (uihResult == 0x80004004u) throw new COMException("User cancelled", (int)HResults.E_ABORT);

                // Other codes get the parser's text when it knows them, otherwise Unknown error.
                if (HResultsParser.getHResultMeaning((uint)hrResult, out hResultMessage)) throw new COMException(hResultMessage, (int)HResults.E_ABORT);
                else throw new COMException("Unknown error", (int)HResults.E_ABORT);
        }

        #endregion

        #endregion
    }

    #endregion
}
