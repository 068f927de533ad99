// Stand-in for the host's download-engine interop assembly (namespace EIBA.Interop.EtecHawk): the
// multi-pass download and device-info interfaces, the image and procedure-stream types passed between
// the passes, and the host's standard image creator. Written from the plug-in's callers; no COM import.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using EIBA.DownloadImageHelper;
using EIBA.Interop.EtecDOM;
using Ets;

namespace EIBA.Interop.EtecHawk
{
    /// <summary>The device a download is made for.</summary>
    public interface IDeviceData
    {
        /// <summary>The project's device (an IDevice that is also IDeviceExtData).</summary>
        void get_DeviceRef(out object ppDevice);
    }

    /// <summary>The bus target of a download; passed through by the plug-in.</summary>
    public interface IDeviceDescriptor
    {
    }

    /// <summary>How the device is reached; passed through by the plug-in.</summary>
    public enum DEVICE_ACCESS_TYPE
    {
    }

    /// <summary>The host's progress display; the object handed to a plug-in is also an IHawkUIText.</summary>
    public interface HawkProgressGear
    {
    }

    /// <summary>Progress texts: defined once by id, then shown by id.</summary>
    public interface IHawkUIText
    {
        void DefineText(uint id, string text);
        void SetProgressText(uint id);
    }

    /// <summary>
    /// The image segments of a pass as they travel between plug-in and host: a copy of the segments
    /// (location, data, mask), written by ImageHelper.CreateNativeSegments and read by ImageHelper.Attach.
    /// The default value holds no segment.
    /// </summary>
    public struct IMAGE_SEGMENTS
    {
        internal byte[] Serialized;
    }

    /// <summary>
    /// The procedure stream of a pass, written by ImageHelper.CreateProcedureStream and read by
    /// ImageHelper.Attach.
    /// </summary>
    public interface IStream
    {
    }

    /// <summary>Where an image segment lives on the device.</summary>
    public enum ADDRESS_SPACE
    {
        /// <summary>The device's own memory, addressed by a memory address.</summary>
        ADDRESS_SPACE_MEMORY_SELF = 2,
        /// <summary>A property of an interface object, addressed by object index and property id.</summary>
        ADDRESS_SPACE_PROPERTY_INSTANCE = 4,
        AS_OBJI = ADDRESS_SPACE_PROPERTY_INSTANCE,
    }

    /// <summary>Makes a device's download image in one call.</summary>
    public interface IDeviceCreateImage
    {
        void CreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, uint dwOptions, out IMAGE_SEGMENTS pImageOut, out IStream ppProcedureStream);
    }

    /// <summary>
    /// The host's standard image of a device: its memory from 0x510 with the communication object
    /// table, and the procedures that load it (start loading, write the memory and the application
    /// program id, loaded).
    /// </summary>
    public class StdDeviceCreateImageClass : IDeviceCreateImage
    {
        /// <summary>Start of the standard memory segment.</summary>
        public const uint MemoryStart = 0x510;
        /// <summary>Offset in the segment of the communication object count; the 3-byte entries follow it.</summary>
        public const int ComObjectTableOffset = 0x410;
        /// <summary>Entries of the communication object table (3 bytes each).</summary>
        public const int ComObjectTableEntries = 253;
        /// <summary>Length of the segment: up to the end of the last table entry.</summary>
        public const int MemoryLength = ComObjectTableOffset + 2 + ComObjectTableEntries * 3;
        /// <summary>Load state values written to object 3, property 5 while loading and when done.</summary>
        public const byte LoadStateLoaded = 0x01, LoadStateLoading = 0x02;

        public void CreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, uint dwOptions, out IMAGE_SEGMENTS pImageOut, out IStream ppProcedureStream)
        {
            object deviceRef;
            pDeviceData.get_DeviceRef(out deviceRef);
            IDevice device = deviceRef as IDevice;
            if (device == null) throw HResultCodes.Exception(HResultCodes.ETECDOM_E_NO_DEVICE, "The download names no device of the project.");

            // Communication object table: count, then per visible object its number, its flags and its length code.
            byte[] memory = new byte[MemoryLength];
            int n = 0;
            foreach (IDeviceCommunicationObject co in (IEnumerable)device.VisibleDeviceCommunicationObjects)
            {
                if (n == ComObjectTableEntries) break;
                int entry = ComObjectTableOffset + 2 + n * 3;
                memory[entry] = (byte)co.CommunicationObjectNumber;
                memory[entry + 1] = (byte)((co.CommunicationEnabled ? 0x04 : 0) | (co.ReadEnabled ? 0x08 : 0) | (co.WriteEnabled ? 0x10 : 0)
                                         | (co.TransmissionEnabled ? 0x40 : 0) | (co.UpdateEnabled ? 0x80 : 0) | ((int)co.TransmissionPriority & 0x03));
                memory[entry + 2] = (byte)co.CommunicationObjectLength;
                n++;
            }
            memory[ComObjectTableOffset] = (byte)n;

            ImageHelper helper = new ImageHelper();
            helper.AddImageSegment(new ImageSegment(new ResourceLocation(ADDRESS_SPACE.ADDRESS_SPACE_MEMORY_SELF, MemoryStart), memory));
            helper.AddProcedure(Procedure.CreateStartProcedure());
            helper.AddProcedure(Procedure.CreateConnectProcedure());
            helper.AddProcedure(Procedure.CreatePropWriteVerifyDirectProcedure(3, 5, 1, new byte[] { LoadStateLoading }, 1));
            helper.AddProcedure(Procedure.CreateWriteMemoryProcedure(MemoryStart));
            helper.AddProcedure(Procedure.CreatePropWriteVerifyDirectProcedure(3, 13, 1, ProgramId(device.ApplicationProgram), 1));
            helper.AddProcedure(Procedure.CreatePropWriteVerifyDirectProcedure(3, 5, 1, new byte[] { LoadStateLoaded }, 1));
            helper.AddProcedure(Procedure.CreateDisconnectProcedure());
            pImageOut = helper.CreateNativeSegments();
            ppProcedureStream = helper.CreateProcedureStream();
        }

        /// <summary>Application program id: manufacturer, device type, version (as the device reports it in object 3, property 13).</summary>
        internal static byte[] ProgramId(IApplicationProgram ap)
        {
            return new byte[] { (byte)(ap.Manufacturer.ID >> 8), (byte)ap.Manufacturer.ID, (byte)(ap.DeviceType >> 8), (byte)ap.DeviceType, (byte)ap.Version };
        }
    }

    #region interfaces the plug-ins implement

    public interface IDeviceMultiPassCreateImage
    {
        void MultiPassCreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, uint dwOptions, ref IMAGE_SEGMENTS pImageIn, out IMAGE_SEGMENTS pImageOut, out IStream ppProcedureStream, out short pnPercent);
    }

    public interface IDeviceMultiPassErrorHandler
    {
        void OnExecutionFailed(int hrResult, IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, uint dwOptions, ref IMAGE_SEGMENTS pImage);
    }

    public interface IAdditionalDeviceInfo
    {
        void SpecifyNextDeviceInfoRead(IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, ref IMAGE_SEGMENTS pImageIn, out IMAGE_SEGMENTS pImageOut, out IStream ppProcedureStream, out short pnPercent);
        void FormatDeviceInfo(IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, HawkProgressGear pCallback, ref IMAGE_SEGMENTS pImage, out uint pcItems, out IntPtr ppItems, out IntPtr ppValues);
    }

    #endregion
}
