// Stand-in for the host's download image helper library (namespace EIBA.DownloadImageHelper): a small
// working version of the image segments, resource locations and bus procedures a plug-in builds in
// each pass of a download, written from the plug-in's callers (the Hawk adapter, BusProcesses and its
// interpreter). Segments and procedures go into the pass's IMAGE_SEGMENTS and IStream as copies and
// come back from them through Attach in the next pass.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using EIBA.Interop.EtecHawk;

namespace EIBA.DownloadImageHelper
{
    /// <summary>
    /// A place on the device: a memory address, or a property (object index, property id).
    /// Two locations are equal when address space, address, object index and property id are.
    /// </summary>
    public class ResourceLocation
    {
        public ResourceLocation(ADDRESS_SPACE space, uint address)
            : this(space, address, 0, 0)
        {
        }

        public ResourceLocation(ADDRESS_SPACE space, ushort objectIndex, ushort propertyId)
            : this(space, 0, objectIndex, propertyId)
        {
        }

        private ResourceLocation(ADDRESS_SPACE space, uint address, ushort objectIndex, ushort propertyId)
        {
            AddressSpace = space;
            Address = address;
            ObjectIndex = objectIndex;
            PropertyID = propertyId;
        }

        internal void Write(BinaryWriter w)
        {
            w.Write((int)AddressSpace);
            w.Write(Address);
            w.Write(ObjectIndex);
            w.Write(PropertyID);
        }

        internal static ResourceLocation Read(BinaryReader r)
        {
            return new ResourceLocation((ADDRESS_SPACE)r.ReadInt32(), r.ReadUInt32(), r.ReadUInt16(), r.ReadUInt16());
        }

        public ADDRESS_SPACE AddressSpace { get; private set; }
        public uint Address { get; private set; }
        public ushort ObjectIndex { get; private set; }
        public ushort PropertyID { get; private set; }

        public override bool Equals(object obj)
        {
            ResourceLocation other = obj as ResourceLocation;
            return other != null && other.AddressSpace == AddressSpace && other.Address == Address
                && other.ObjectIndex == ObjectIndex && other.PropertyID == PropertyID;
        }

        public override int GetHashCode()
        {
            return ((int)AddressSpace * 31 + (int)Address) * 31 + (ObjectIndex << 16 | PropertyID);
        }
    }

    /// <summary>
    /// Bytes of the image at a location. A non-zero mask byte marks its data byte to be written to
    /// the device; a new segment is written whole (mask all 0xFF). Load procedures fill segments.
    /// </summary>
    public class ImageSegment
    {
        public ImageSegment(ResourceLocation location, byte[] data)
            : this(location, data, null)
        {
            for (int i = 0; i < Mask.Length; i++) Mask[i] = 0xFF;
        }

        private ImageSegment(ResourceLocation location, byte[] data, byte[] mask)
        {
            ResourceLocation = location;
            Data = data;
            Mask = mask ?? new byte[data.Length];
        }

        public ResourceLocation ResourceLocation { get; private set; }
        public byte[] Data { get; private set; }
        public byte[] Mask { get; private set; }
        public uint DataSize { get { return (uint)Data.Length; } }

        internal void Write(BinaryWriter w)
        {
            ResourceLocation.Write(w);
            w.Write(Data.Length);
            w.Write(Data);
            w.Write(Mask.Length);
            w.Write(Mask);
        }

        internal static ImageSegment Read(BinaryReader r)
        {
            ResourceLocation location = ResourceLocation.Read(r);
            byte[] data = r.ReadBytes(r.ReadInt32());
            byte[] mask = r.ReadBytes(r.ReadInt32());
            return new ImageSegment(location, data, mask);
        }
    }

    /// <summary>
    /// One step the host runs on the bus. ProcedureData[0] is the code; the rest, big-endian:
    /// <list type="bullet">
    /// <item>property write (WRITE_PROPERTY): [1] object, [2] property, [3..4] start, [5] count, [6..] data;</item>
    /// <item>property load (READ_PROPERTY / READ_PROPERTY): [1..2] start, [3] object, [4] property, [5] count;
    /// the host loads the value into the segment at (AS_OBJI, object, property);</item>
    /// <item>property declaration (IDENT / EZEIT): [1] object, [2] property, [3] data type, [4..5] count,
    /// [6..7] start, [8] 1 when written; nothing is sent on the bus;</item>
    /// <item>connect (BUSPROOF), disconnect (IDENT without extended code), start and end: no data;</item>
    /// <item>progress text: [1..4] text id; memory write: [1..4] address of the memory segment to write
    /// (the bytes its mask marks).</item>
    /// </list>
    /// </summary>
    public class Procedure
    {
        public enum EibAdm1Codes
        {
            BUSPROOF = 1,
            IDENT = 2,
            WRITE_PROPERTY = 3,
            READ_PROPERTY = 4,
            START = 5,
            END = 6,
            PROGRESS_TEXT = 7,
            WRITE_MEMORY = 8,
        }

        public enum EibAdm1ExtendedCodes
        {
            EZEIT = 1,
            READ_PROPERTY = 2,
        }

        private readonly EibAdm1Codes code;
        private readonly EibAdm1ExtendedCodes? extendedCode;

        private Procedure(EibAdm1Codes code, EibAdm1ExtendedCodes? extendedCode, byte[] data)
        {
            this.code = code;
            this.extendedCode = extendedCode;
            ProcedureData = data;
        }

        private static Procedure Make(EibAdm1Codes code, EibAdm1ExtendedCodes? extendedCode, params byte[][] parts)
        {
            List<byte> data = new List<byte> { (byte)code };
            foreach (byte[] part in parts) data.AddRange(part);
            return new Procedure(code, extendedCode, data.ToArray());
        }

        public EibAdm1Codes EibAdm1Code { get { return code; } }

        /// <summary>Throws when the procedure has no extended code (connect, disconnect, writes, ...).</summary>
        public EibAdm1ExtendedCodes EibAdm1ExtendedCode
        {
            get
            {
                if (extendedCode == null) throw new InvalidOperationException("Procedure " + code + " has no extended code.");
                return extendedCode.Value;
            }
        }

        public byte[] ProcedureData { get; private set; }

        public static Procedure CreateStartProcedure()
        {
            return Make(EibAdm1Codes.START, null);
        }

        public static Procedure CreateEndProcedure()
        {
            return Make(EibAdm1Codes.END, null);
        }

        public static Procedure CreateProgressTextProcedure(uint textId)
        {
            return Make(EibAdm1Codes.PROGRESS_TEXT, null, BigEndian(textId, 4));
        }

        public static Procedure CreateConnectProcedure()
        {
            return Make(EibAdm1Codes.BUSPROOF, null);
        }

        public static Procedure CreateDisconnectProcedure()
        {
            return Make(EibAdm1Codes.IDENT, null);
        }

        public static Procedure CreateDeclarePropertyProcedure(byte objectIndex, byte propertyId, byte propertyDataType, ushort count, ushort start, bool writable)
        {
            return Make(EibAdm1Codes.IDENT, EibAdm1ExtendedCodes.EZEIT,
                new byte[] { objectIndex, propertyId, propertyDataType }, BigEndian(count, 2), BigEndian(start, 2), new byte[] { (byte)(writable ? 1 : 0) });
        }

        public static Procedure CreatePropWriteVerifyDirectProcedure(byte objectIndex, byte propertyId, ushort start, byte[] data, ushort count)
        {
            return Make(EibAdm1Codes.WRITE_PROPERTY, null,
                new byte[] { objectIndex, propertyId }, BigEndian(start, 2), new byte[] { (byte)count }, data);
        }

        public static Procedure CreateLoadImagePropertyProcedure(byte objectIndex, byte propertyId, ushort start, ushort count)
        {
            return Make(EibAdm1Codes.READ_PROPERTY, EibAdm1ExtendedCodes.READ_PROPERTY,
                BigEndian(start, 2), new byte[] { objectIndex, propertyId, (byte)count });
        }

        public static Procedure CreateWriteMemoryProcedure(uint address)
        {
            return Make(EibAdm1Codes.WRITE_MEMORY, null, BigEndian(address, 4));
        }

        private static byte[] BigEndian(uint value, int length)
        {
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++) b[i] = (byte)(value >> (8 * (length - 1 - i)));
            return b;
        }

        internal void Write(BinaryWriter w)
        {
            w.Write((int)code);
            w.Write(extendedCode.HasValue ? (int)extendedCode.Value : 0);
            w.Write(ProcedureData.Length);
            w.Write(ProcedureData);
        }

        internal static Procedure Read(BinaryReader r)
        {
            EibAdm1Codes code = (EibAdm1Codes)r.ReadInt32();
            int ext = r.ReadInt32();
            byte[] data = r.ReadBytes(r.ReadInt32());
            return new Procedure(code, ext == 0 ? (EibAdm1ExtendedCodes?)null : (EibAdm1ExtendedCodes)ext, data);
        }
    }

    /// <summary>The procedures of a pass as written by ImageHelper.CreateProcedureStream.</summary>
    internal sealed class ProcedureStream : IStream
    {
        internal ProcedureStream(byte[] serialized)
        {
            Serialized = serialized;
        }

        internal byte[] Serialized { get; private set; }
    }

    /// <summary>The image (segments) and the procedure list of one pass.</summary>
    public class ImageHelper
    {
        private readonly List<ImageSegment> segments = new List<ImageSegment>();
        private readonly List<Procedure> procedures = new List<Procedure>();

        /// <summary>Replaces segments and procedures by those in the image and stream (a null stream: none).</summary>
        public void Attach(IMAGE_SEGMENTS segments, IStream procedureStream)
        {
            this.segments.Clear();
            this.procedures.Clear();
            if (segments.Serialized != null)
                Read(segments.Serialized, r => this.segments.Add(ImageSegment.Read(r)));
            if (procedureStream != null)
                Read(((ProcedureStream)procedureStream).Serialized, r => this.procedures.Add(Procedure.Read(r)));
        }

        public void AddProcedure(Procedure procedure)
        {
            procedures.Add(procedure);
        }

        public void AddImageSegment(ImageSegment segment)
        {
            segments.Add(segment);
        }

        /// <summary>The first segment at the location, or null.</summary>
        public ImageSegment FindImageSegment(ResourceLocation location)
        {
            return segments.Find(s => s.ResourceLocation.Equals(location));
        }

        public IEnumerable<ImageSegment> Segments { get { return segments.AsReadOnly(); } }

        /// <summary>The procedures in order; a live view (its Count follows additions and removals).</summary>
        public IList<Procedure> Procedures { get { return procedures.AsReadOnly(); } }

        public void RemoveProcedureByIndex(int index)
        {
            procedures.RemoveAt(index);
        }

        public IStream CreateProcedureStream()
        {
            return new ProcedureStream(Write(procedures.Count, w => procedures.ForEach(p => p.Write(w))));
        }

        public IMAGE_SEGMENTS CreateNativeSegments()
        {
            IMAGE_SEGMENTS image = new IMAGE_SEGMENTS();
            image.Serialized = Write(segments.Count, w => segments.ForEach(s => s.Write(w)));
            return image;
        }

        private static byte[] Write(int count, Action<BinaryWriter> items)
        {
            using (MemoryStream m = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(m))
            {
                w.Write(count);
                items(w);
                w.Flush();
                return m.ToArray();
            }
        }

        private static void Read(byte[] serialized, Action<BinaryReader> item)
        {
            using (BinaryReader r = new BinaryReader(new MemoryStream(serialized)))
            {
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++) item(r);
            }
        }
    }

    /// <summary>HRESULTs a plug-in reports to the download engine.</summary>
    public static class HResults
    {
        /// <summary>The run failed or was cancelled.</summary>
        public const int E_ABORT = unchecked((int)0x80004004);
        /// <summary>Success code that ends a multi-pass run after its last pass.</summary>
        public const int HAWK_S_EXECUTE_FINAL = 0x00040001;
    }

    /// <summary>
    /// The name/value rows of the additional device info, handed over as two native arrays of BSTRs
    /// (Count entries each); the receiver frees the strings and the arrays.
    /// </summary>
    public class AdditionalDeviceInfoHelper
    {
        private readonly List<string> items = new List<string>();
        private readonly List<string> values = new List<string>();

        public void AddItemValuePair(string item, string value)
        {
            items.Add(item);
            values.Add(value);
        }

        public uint Count { get { return (uint)items.Count; } }
        public IntPtr Items { get { return ToBstrArray(items); } }
        public IntPtr Values { get { return ToBstrArray(values); } }

        private static IntPtr ToBstrArray(List<string> strings)
        {
            IntPtr array = Marshal.AllocCoTaskMem(IntPtr.Size * Math.Max(1, strings.Count));
            for (int i = 0; i < strings.Count; i++)
                Marshal.WriteIntPtr(array, i * IntPtr.Size, Marshal.StringToBSTR(strings[i]));
            return array;
        }
    }
}
