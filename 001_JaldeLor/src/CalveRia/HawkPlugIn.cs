/*
 * Acts as a COM plug-in that the host drives through repeated calls, each returning an image of
 * segments, a procedure stream and a progress percent. MultiPassCreateImage advances one stage of
 * the Steps enum per call. Along the way it runs the standard image creation, patches one memory
 * segment and, if asked, runs a parameter download machine. It ends the run by throwing a
 * COMException carrying HAWK_S_EXECUTE_FINAL. SpecifyNextDeviceInfoRead uses loopStep in the same
 * way to queue four rounds of bus reads and keeps the raw replies in fields, which
 * FormatDeviceInfo later turns into item/value text. Failures on either path become E_ABORT
 * COMExceptions with readable text.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EIBA.DownloadImageHelper;
using EIBA.Hawk.Utils;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecFwk;
using EIBA.Interop.EtecHawk;
using JaldeLor;
using JaldeLor.BusProcesses;
using JaldeLor.FSMs.BusFSMs;

namespace CalveRia
{
   /// <summary>
   /// ClassInterfaceType.None exposes the class to COM only through the interfaces it implements,
   /// and the fixed Guid gives it a stable class id for registration.
   /// </summary>
   [ClassInterface(ClassInterfaceType.None)]
   [Guid("A5C32AC9-5852-4E89-BDAB-2355ED89178A")]
   public class MultiPassPlugInAdapter : IDeviceMultiPassCreateImage, IDeviceMultiPassErrorHandler, IAdditionalDeviceInfo
   {
      /// <summary>
      /// Stages run in declared order, and their integer values do double duty: they are the text
      /// ids given to the host and the numerator of the progress percent, so inserting a member
      /// shifts both.
      /// </summary>
      public enum Steps : int { INIT = 0, READ_APP_PROG_VERSION, VALIDATE_APP_PROG_VERSION, DOWN_STD_NATIVE_ETS, DOWN_PARAMETERS_INI, DOWN_PARAMETERS_FSM, END }
      /// <summary>
      /// Current stage; it persists between calls on the same instance, only moves forward and
      /// starts as INIT, the enum's zero value.
      /// </summary>
      private Steps step;
      private int innerStepPercent;
      private DownloadParametersFSM downloadParametersFSM;
      /// <summary>
      /// Result reported at END: set to true when parameters are skipped, or to the parameter
      /// machine's own result once it finishes.
      /// </summary>
      private bool isOk;
      /// <summary>
      /// Round counter of SpecifyNextDeviceInfoRead; reaching 4 ends the read sequence.
      /// </summary>
      private int loopStep;
      /// <summary>
      /// First five bytes of the application program segment, copied in round 1; byte 4 decides
      /// whether the second runtime read is queued.
      /// </summary>
      private byte[] applicationProgram;
      /// <summary>
      /// Raw reply of the first runtime read: bytes 0..3 feed the base ID range and bytes 4..7 the
      /// chip ID, as decoded below.
      /// </summary>
      private byte[] runtimeInfo_resp;
      /// <summary>
      /// Raw reply of the second runtime read: bytes 0..3 app version, 4..7 API version, byte 8
      /// step code, byte 9 frequency code.
      /// </summary>
      private byte[] runtimeInfo2_resp;
      public MultiPassPlugInAdapter() { }

      /// <summary>
      /// Gives the progress text for each stage; during INIT, MultiPassCreateImage registers these
      /// with the host under each stage's integer id.
      /// </summary>
      private string getProcessText(Steps step)
      {
         string ret = null;
         switch (step)
         {
            case Steps.INIT: ret = "Initializing..."; break;
            case Steps.READ_APP_PROG_VERSION: ret = "Reading application program version..."; break;
            case Steps.VALIDATE_APP_PROG_VERSION: ret = "Validating application program version..."; break;
            case Steps.DOWN_STD_NATIVE_ETS: ret = "Downloading group adrresses and application..."; break;
            case Steps.DOWN_PARAMETERS_INI: ret = "Initializing parameters transference..."; break;
            case Steps.DOWN_PARAMETERS_FSM: ret = "Transferring parameters..."; break;
            case Steps.END: ret = "Ending..."; break;
            default: ret = "Programming device..."; break;
         }
         return ret;
      }
      /// <summary>
      /// Maps a stage to a whole percent as step*100/END, truncated by the cast to short. With END
      /// = 6, DOWN_PARAMETERS_INI (4) gives 66 and END gives 100. The result is clamped to 0..100.
      /// </summary>
      private short getProcessPercent(Steps step, int innerStepPercent)
      {
         short ret = (short)0;
         bool isInnerDescendent = false;
         short innerDescendentMaxVal=(short)(100.0/(Double)(int)Steps.END);
         ret=(short)((Double)(int)step*100.0/(Double)(int)Steps.END);
         if (isInnerDescendent)
         {
            ret += (short)((innerDescendentMaxVal * innerStepPercent) / 100);
         }
         if (ret < (short)0) ret = (short)0;
         else if (ret > (short)100) ret = (short)100;
         return ret;
      }

      /// <summary>
      /// Runs one stage per call and advances step, and the host keeps calling until the
      /// COMException thrown at END. Each call starts from pImageIn and brackets its procedures
      /// between a start and an end procedure.
      /// </summary>
      public void MultiPassCreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, uint dwOptions, ref IMAGE_SEGMENTS pImageIn, out IMAGE_SEGMENTS pImageOut, out IStream ppProcedureStream, out short pnPercent)
      {
         try
         {
            ImageHelper helper = new ImageHelper();
            helper.Attach(pImageIn, null);

            // The cast assumes the host's progress callback also implements IHawkUIText; if it
            // does not, the cast throws and the call ends in the E_ABORT path of the catch.
            IHawkUIText textSink = (IHawkUIText)(object)pCallback;

            helper.AddProcedure(Procedure.CreateStartProcedure());
            // The progress text queued in the stream is the stage on entry, while SetProgressText
            // after the switch selects the stage reached after advancing.
            helper.AddProcedure(Procedure.CreateProgressTextProcedure((uint)step));

            // Reset on each call; only the parameter stage sets it, as an out value of doFSM.
            innerStepPercent = 0;
            switch (step)
            {
               case Steps.INIT:
                  // Registers every stage text, END included, so later calls can select texts by
                  // id alone.
                  for (Steps st = Steps.INIT; st <= Steps.END; st++) textSink.DefineText((uint)st, getProcessText(st));
                  step = Steps.READ_APP_PROG_VERSION;
                  break;
               // In this stage and the next, only step advances; no device procedures are added
               // beyond start, progress text and end.
               case Steps.READ_APP_PROG_VERSION:
                  step = Steps.VALIDATE_APP_PROG_VERSION;
                  break;
               case Steps.VALIDATE_APP_PROG_VERSION:
                  step = Steps.DOWN_STD_NATIVE_ETS;
                  break;
               case Steps.DOWN_STD_NATIVE_ETS:
                  IDeviceCreateImage stdDeviceCreateImage = new StdDeviceCreateImageClass() as IDeviceCreateImage;
                  // The standard image builder fills the output image and procedure stream.
                  // Re-attaching the helper to them makes the end procedure and the final stream
                  // build on that output rather than on pImageIn.
                  stdDeviceCreateImage.CreateImage(pDeviceData, pTarget, eDeviceAccess, pCallback, dwOptions, out pImageOut, out ppProcedureStream);
                  helper.Attach(pImageOut, ppProcedureStream);
                  // Looks up the segment at address 0x510 of the device's own memory; if it is
                  // absent, the patch is skipped.
                  ImageSegment rtiSegment = helper.FindImageSegment(new ResourceLocation(ADDRESS_SPACE.ADDRESS_SPACE_MEMORY_SELF, 0x510));
                  if (rtiSegment != null)
                  {
                     IDevice device = null;
                     object ldevice = null; pDeviceData.get_DeviceRef(out ldevice);
                     device = ldevice as IDevice;
                     int visibleCommObjsCount = ((IDeviceCommunicationObjects)device.VisibleDeviceCommunicationObjects).Count;
                     // Offset 0x410 inside the segment receives the visible object count. The byte
                     // cast keeps only the low 8 bits, so 300 objects would store 44.
                     rtiSegment.Data[0x410] = (byte)visibleCommObjsCount;
                     // A table of 3 bytes per object starts at 0x412 and spans 759 bytes, and the
                     // mask bytes after the used entries are cleared up to the end of that span.
                     // For 10 objects, endPos is 0x412+30 = 0x430 and lastPos is 0x708, so indexes
                     // 0x430..0x708 inclusive are cleared.
                     int initPos=0x412;
                     int endPos = initPos + visibleCommObjsCount * 3;
                     int lastPos = initPos + 759 - 1;
                     for (int i = endPos; i < lastPos + 1; i++) rtiSegment.Mask[i] = 0;
                  }
                  step = Steps.DOWN_PARAMETERS_INI;
                  break;
               case Steps.DOWN_PARAMETERS_INI:
                  // Bit 0 of dwOptions selects whether parameters are downloaded; without it the
                  // run goes straight to END as a success.
                  if ((dwOptions & 1) > 0)
                  {
                     // A new machine is created here, so each run's parameter download starts from
                     // its own state.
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
                  bool fsmOk;
                  // doFSM returns true once the machine has finished. Until then step stays put
                  // and the next call runs the machine again on the new image; when it finishes,
                  // fsmOk becomes the final result.
                  if (downloadParametersFSM.doFSM(true, pDeviceData, null, helper, null, out fsmOk, out innerStepPercent))
                  {
                     this.isOk = fsmOk;
                     step = Steps.END;
                  }
                  break;
               // END also lands here, because step is never reset in this class, so any call after
               // a finished run arrives at this branch. The message "Finish" makes the catch
               // rethrow the exception unchanged, with HRESULT 1.
               default:
                  //THIS NEVER SHOULD HAPPEN
                  //UNKNOWN STEP
                  pImageOut = new IMAGE_SEGMENTS();
                  ppProcedureStream = null;
                  throw new COMException("Finish", 1);
            }

            textSink.SetProgressText((uint)step);

            helper.AddProcedure(Procedure.CreateEndProcedure());
            pnPercent = getProcessPercent(step, innerStepPercent);
            ppProcedureStream = helper.CreateProcedureStream();
            pImageOut = helper.CreateNativeSegments();

            // Runs after the outputs are assigned: reaching END ends the run by exception, with
            // HAWK_S_EXECUTE_FINAL on success and E_ABORT otherwise.
            if (step >= Steps.END)
            {
               if (this.isOk) throw new COMException("Finish", (int)HResults.HAWK_S_EXECUTE_FINAL);
               else throw new COMException("Unknown error", (int)HResults.E_ABORT);
            }

         }
         catch (Exception ex)
         {
            // Process exception
            if (ex.Message.Equals("Finish")) throw ex;

            // Any other exception is rethrown as E_ABORT. Its text comes from HResultsParser when
            // it recognizes ex.Message, and is "Unknown error" otherwise; the failure thrown at
            // END also passes through here.
            string errorText;
            //if it is any known COMException, parse it
            if (HResultsParser.getHResultMeaning(ex.Message, out errorText)) throw new COMException(errorText, (int)HResults.E_ABORT);
            else throw new COMException("Unknown error", (int)HResults.E_ABORT);
         }
      }

      /// <summary>
      /// Queues one round of bus reads per call, between connect and disconnect, reading earlier
      /// replies from pImageIn. Round 0 loads the application program. Round 1 keeps its first
      /// bytes and starts the first runtime read. Round 2 keeps that reply and may start the second
      /// read, and round 3 keeps the second reply.
      /// </summary>
      public void SpecifyNextDeviceInfoRead(IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, ref IMAGE_SEGMENTS pImageIn, out IMAGE_SEGMENTS pImageOut, out IStream ppProcedureStream, out short pnPercent)
      {
         try
         {
            ImageHelper helper = new ImageHelper();
            helper.Attach(pImageIn, null);

            helper.AddProcedure(Procedure.CreateStartProcedure());
            helper.AddProcedure(Procedure.CreateConnectProcedure());

            switch (loopStep)
            {
               case 0:
                  BusProcesses.addPropLoadAppProgramProcedure(helper, true);
                  break;
               case 1:
                  ImageSegment appProgramSegment = null;

                  if (BusProcesses.ApplicationProgramSegmentExist(helper, out appProgramSegment))
                  {
                     // Copies up to five bytes, and a shorter segment leaves the rest zero. The
                     // array is allocated only when the segment exists; otherwise the field keeps
                     // its earlier value, which is null on a new instance.
                     applicationProgram = new byte[5];
                     for (int i = 0; (i < appProgramSegment.DataSize) && (i < applicationProgram.Length); i++)
                     {
                        applicationProgram[i] = appProgramSegment.Data[i];
                     }
                  }

                  BusProcesses.ReadRuntimeInfo.addWriteCommandProcedure(helper);
                  BusProcesses.ReadRuntimeInfo.addWriteStartProcedure(helper);
                  BusProcesses.ReadRuntimeInfo.addLoadProcedures(helper);
                  break;
               case 2:
                  if (BusProcesses.ReadRuntimeInfo.checkStatusIsOk(helper))
                  {
                     ImageSegment resp = null;

                     if (BusProcesses.ResponseSegmentExist(helper, out resp))
                     {
                        // The reply is kept only when the status check passes and a response
                        // segment exists. Reply bytes beyond ResponsePropertyDataBytes are
                        // dropped, and missing ones stay zero.
                        runtimeInfo_resp = new byte[Constants.ResponsePropertyDataBytes];

                        for (int i = 0; (i < resp.DataSize) && (i < runtimeInfo_resp.Length); i++)
                        {
                           runtimeInfo_resp[i] = resp.Data[i];
                        }
                     }
                  }

                  // The second runtime read is queued only when byte 4 of the program data is 0x27
                  // or more. Otherwise loopStep is bumped here as well as at the end, going from 2
                  // to 4, so this round finishes the sequence and round 3 never runs.
                  if (applicationProgram != null && applicationProgram[4] >= 0x27)
                  {
                     BusProcesses.ReadRuntimeInfo2.addWriteCommandProcedure(helper);
                     BusProcesses.ReadRuntimeInfo2.addWriteStartProcedure(helper);
                     BusProcesses.ReadRuntimeInfo2.addLoadProcedures(helper);
                  }
                  else
                  {
                     loopStep++;
                  }
                  break;
               case 3:
                  if (BusProcesses.ReadRuntimeInfo2.checkStatusIsOk(helper))
                  {
                     ImageSegment resp = null;

                     if (BusProcesses.ResponseSegmentExist(helper, out resp))
                     {
                        runtimeInfo2_resp = new byte[Constants.ResponsePropertyDataBytes];

                        for (int i = 0; (i < resp.DataSize) && (i < runtimeInfo2_resp.Length); i++)
                        {
                           runtimeInfo2_resp[i] = resp.Data[i];
                        }
                     }
                  }
                  break;
            }

            helper.AddProcedure(Procedure.CreateDisconnectProcedure());
            helper.AddProcedure(Procedure.CreateEndProcedure());

            // Every round reports 100 percent.
            pnPercent = 100;
            ppProcedureStream = helper.CreateProcedureStream();
            pImageOut = helper.CreateNativeSegments();

            loopStep++;

            // The COMException with HAWK_S_EXECUTE_FINAL tells the host the read sequence is done;
            // it is thrown only after this round's outputs are assigned.
            if (loopStep == 4)
            {
               throw new COMException("Finish", (int)HResults.HAWK_S_EXECUTE_FINAL);
            }
         }
         catch (Exception ex)
         {
            throw ex;
         }
      }

      public void FormatDeviceInfo(IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, ref IMAGE_SEGMENTS pImage, out uint pcItems, out nint ppItems, out nint ppValues)
      {
         ImageHelper helper = new ImageHelper();
         helper.Attach(pImage, null);

         string chipID = "(not obtained)";
         string baseID = "(not obtained)";
         string appVersion = "(not obtained)";
         string APIversion = "(not obtained)";
         string stepCode = "(not obtained)";
         string frequency = "(not obtained)";
         bool runtimeInfo_ok = false;
         bool runtimeInfo2_ok = false;
         bool stepCode_ok = false;
         bool frequency_ok = false;

         if (runtimeInfo_resp != null && runtimeInfo_resp.Length >= Constants.ResponsePropertyDataBytes)
         {
            chipID = chipID_createParameterInfo();
            baseID = baseID_createParameterInfo();
         }

         // runtimeInfo_ok is set here, alongside the second reply, so the app version row depends
         // on the second read and not on the first.
         if (runtimeInfo2_resp != null && runtimeInfo2_resp.Length >= Constants.ResponsePropertyDataBytes)
         {
            runtimeInfo_ok = true;
            runtimeInfo2_ok = true;
            appVersion = appVersion_createParameterInfo(out stepCode_ok, out frequency_ok);
            APIversion = APIversion_createParameterInfo();

            if (stepCode_ok)
            {
               stepCode = stepCode_createParameterInfo();
            }

            if (frequency_ok)
            {
               frequency = frequency_createParameterInfo();
            }
         }

         AdditionalDeviceInfoHelper adih = new AdditionalDeviceInfoHelper();
         adih.AddItemValuePair("TCM chip ID ", chipID);
         adih.AddItemValuePair("TCM base ID range ", baseID);
         if (runtimeInfo_ok) adih.AddItemValuePair("TCM APP version ", appVersion);
         if (runtimeInfo2_ok) adih.AddItemValuePair("TCM API version ", APIversion);
         if (stepCode_ok) adih.AddItemValuePair("TCM StepCode ", stepCode);
         if (frequency_ok) adih.AddItemValuePair("TCM frequency ", frequency);
         pcItems = adih.Count;
         ppItems = adih.Items;
         ppValues = adih.Values;
      }

      /// <summary>
      /// Formats bytes 4..7 of the first reply as eight hex digits; for example, bytes 01 A2 00 FF
      /// give "01A200FF".
      /// </summary>
      private string chipID_createParameterInfo()
      {
         var chipID = "";
         byte[] chipIDbytes = new byte[4];
         Buffer.BlockCopy(runtimeInfo_resp, 4, chipIDbytes, 0, chipIDbytes.Length);

         for (int i = 0; i < chipIDbytes.Length; i++)
         {
            chipID += chipIDbytes[i].ToString("X2"); //Hexadecimal with two digits
         }

         return chipID;
      }

      /// <summary>
      /// Both ends of the range start from bytes 0..3, and the end adds 31 to the last byte only,
      /// giving a span of 32 IDs. For example, FF 80 00 80 yields "FF800080 to FF80009F". The byte
      /// addition wraps without carrying into the byte before it.
      /// </summary>
      private string baseID_createParameterInfo()
      {
         var baseID = "";
         byte[] iniBaseIDbytes = new byte[4];
         byte[] endBaseIDbytes = new byte[4];
         Buffer.BlockCopy(runtimeInfo_resp, 0, iniBaseIDbytes, 0, iniBaseIDbytes.Length);
         Buffer.BlockCopy(runtimeInfo_resp, 0, endBaseIDbytes, 0, endBaseIDbytes.Length);
         endBaseIDbytes[endBaseIDbytes.Length - 1] += 32 - 1;

         for (int i = 0; i < iniBaseIDbytes.Length; i++)
         {
            baseID += iniBaseIDbytes[i].ToString("X2"); //Hexadecimal with two digits
         }

         baseID += " to ";
         for (int i = 0; i < endBaseIDbytes.Length; i++)
         {
            baseID += endBaseIDbytes[i].ToString("X2"); //Hexadecimal with two digits
         }

         return baseID;
      }

      private string appVersion_createParameterInfo(out bool stepCodeIsValid, out bool frequencyIsValid)
      {
         var appVersion = "";
         byte[] appVersionBytes = new byte[4];
         Buffer.BlockCopy(runtimeInfo2_resp, 0, appVersionBytes, 0, appVersionBytes.Length);

         for (int i = 0; i < appVersionBytes.Length; i++)
         {
            appVersion += appVersionBytes[i].ToString(); //without X2
            if (i < appVersionBytes.Length - 1) appVersion += "."; //v.r.minor.build
         }

         stepCodeIsValid = false;
         frequencyIsValid = false;
         int appVersion_val = (appVersionBytes[0] << 24) | (appVersionBytes[1] << 16) | (appVersionBytes[2] << 8) | appVersionBytes[3];
         if (appVersion_val >= 0x10003)
         {
            stepCodeIsValid = true;
            frequencyIsValid = true;
         }

         return appVersion;
      }

      /// <summary>
      /// Uses the same dotted decimal format as the app version, taken from bytes 4..7 of the
      /// second reply.
      /// </summary>
      private string APIversion_createParameterInfo()
      {
         var APIversion = "";
         byte[] APIversionBytes = new byte[4];
         Buffer.BlockCopy(runtimeInfo2_resp, 4, APIversionBytes, 0, APIversionBytes.Length);

         for (int i = 0; i < APIversionBytes.Length; i++)
         {
            APIversion += APIversionBytes[i].ToString(); //without X2
            if (i < APIversionBytes.Length - 1) APIversion += "."; //v.r.minor.build
         }

         return APIversion;
      }

      /// <summary>
      /// Formats byte 8 of the second reply as two hex digits.
      /// </summary>
      private string stepCode_createParameterInfo()
      {
         var stepCode = "";
         byte stepCode_byte = runtimeInfo2_resp[8];
         stepCode = stepCode_byte.ToString("X2"); //Hexadecimal with two digits

         return stepCode;
      }

      /// <summary>
      /// Byte 9 of the second reply selects a band name; unlisted codes are shown as two hex
      /// digits.
      /// </summary>
      private string frequency_createParameterInfo()
      {
         var frequency = "";
         byte frequency_byte = runtimeInfo2_resp[9];

         switch (frequency_byte)
         {
            case 0: frequency = "315 Mhz"; break;
            case 1: frequency = "868.3 Mhz"; break;
            case 2: frequency = "902.875 Mhz"; break;
            case 3: frequency = "925 Mhz"; break;
            case 4: frequency = "928 Mhz"; break;
            case 0x20: frequency = "2.4 Ghz"; break;
            default: frequency = frequency_byte.ToString("X2"); break;
         }

         return frequency;
      }

      /// <summary>
      /// Adds a new 5-byte segment at object 3, property 0xD and queues a property load for that
      /// location between connect and disconnect.
      /// </summary>
      private void ReadApplicationProgramVersion(ImageHelper helper)
      {
         ResourceLocation rl = new ResourceLocation(ADDRESS_SPACE.ADDRESS_SPACE_PROPERTY_INSTANCE, 3, 0xD);
         byte[] appProgVersionInfoData = new byte[5];
         ImageSegment appProgVersionInfoSegment = new ImageSegment(rl, appProgVersionInfoData);
         helper.AddImageSegment(appProgVersionInfoSegment);

         helper.AddProcedure(Procedure.CreateConnectProcedure());
         helper.AddProcedure(Procedure.CreateLoadImagePropertyProcedure(3, 0xD, 1, 1));
         helper.AddProcedure(Procedure.CreateDisconnectProcedure());
      }

      /// <summary>
      /// Compares byte 4 of that segment with the model's application program version and throws
      /// NotSupportedException when their high nibbles differ. For example, 0x27 read against model
      /// 0x25 passes, while 0x31 against 0x25 throws.
      /// </summary>
      private void CheckApplicationProgramVersion(ImageHelper helper, IDeviceData deviceData)
      {
         ImageSegment appProgVersionInfoSegment = helper.FindImageSegment(new ResourceLocation(ADDRESS_SPACE.ADDRESS_SPACE_PROPERTY_INSTANCE, 3, 0xD));
         byte appProgVersionRead = appProgVersionInfoSegment.Data[4];

         object deviceOb;
         deviceData.get_DeviceRef(out deviceOb);
         IDevice device = (IDevice)deviceOb;
         short appProgVersionModel = device.ApplicationProgram.Version;
         if ((appProgVersionRead & 0xF0) != (appProgVersionModel & 0xF0) ||
             ((appProgVersionRead & 0xF0) != (appProgVersionModel & 0xF0) && (appProgVersionRead & 0xF) > (appProgVersionModel & 0xF)))
         {
            throw new NotSupportedException("Invalid application program version found");
         }
      }

      /// <summary>
      /// Always throws with E_ABORT. The host's failure HRESULT gives the text: "User cancelled"
      /// for 0x80004004 (E_ABORT itself), parsed text for codes HResultsParser knows, and "Unknown
      /// error" otherwise.
      /// </summary>
      public void OnExecutionFailed(int hrResult, IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, uint dwOptions, ref IMAGE_SEGMENTS pImage)
      {
         string errorText;
         uint uhrResult = (uint)hrResult;

         if (uhrResult == 0x80004004u) throw new COMException("User cancelled", (int)HResults.E_ABORT);
         //if it is any known COMException, parse it
         else if (HResultsParser.getHResultMeaning((uint)hrResult, out errorText)) throw new COMException(errorText, (int)HResults.E_ABORT);
         else throw new COMException("Unknown error", (int)HResults.E_ABORT);
      }
   }

   internal class NamespaceDoc
   {
      public NamespaceDoc() { }
   }
}
