// Stand-in for the gateway device on the bus (the KNX-EnOcean gateway the plug-in configures): its
// interface object properties, kept in memory, and the one bus connection to it. Written from what the plug-in reads and writes through DeviceManagement.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Ets
{
    /// <summary>
    /// A simulated gateway: properties by (object index, property id), each a byte array of whole
    /// elements. A project device reaches its gateway through Attach/Of.
    /// </summary>
    public class Gateway
    {
        private static readonly ConditionalWeakTable<object, Gateway> attached = new ConditionalWeakTable<object, Gateway>();

        private readonly Dictionary<int, byte[]> properties = new Dictionary<int, byte[]>();

        /// <summary>Who holds the open bus connection to the device, or null when none is open.</summary>
        public object Connection { get; set; }

        /// <summary>
        /// A gateway of the given manufacturer, not loaded yet: object 0 property 12 holds the
        /// manufacturer id, object 3 the load state (property 5) and the application program id
        /// (property 13, 5 bytes), object 4 the command interface (properties 201-208).
        /// </summary>
        public Gateway(int manufacturerId)
        {
            DefineProperty(0, 12, new byte[] { (byte)(manufacturerId >> 8), (byte)manufacturerId });
            DefineProperty(3, 5, new byte[1]);
            DefineProperty(3, 13, new byte[5]);
            DefineProperty(4, 201, new byte[1]);  // command
            DefineProperty(4, 202, new byte[10]); // parameters
            DefineProperty(4, 203, new byte[1]);  // start
            DefineProperty(4, 204, new byte[1]);  // status
            DefineProperty(4, 205, new byte[10]); // response
            DefineProperty(4, 206, new byte[10]); // spontaneous telegram
            DefineProperty(4, 207, new byte[1]);  // spontaneous telegram status
            DefineProperty(4, 208, new byte[1]);  // spontaneous telegram acknowledge
        }

        /// <summary>Makes the gateway the device that answers for a project device.</summary>
        public static void Attach(object device, Gateway gateway)
        {
            attached.Remove(device);
            attached.Add(device, gateway);
        }

        /// <summary>The gateway of a project device, or null when no device answers for it.</summary>
        public static Gateway Of(object device)
        {
            Gateway gateway;
            return device != null && attached.TryGetValue(device, out gateway) ? gateway : null;
        }

        private static int Key(byte objectIndex, byte propertyId)
        {
            return objectIndex << 8 | propertyId;
        }

        /// <summary>Creates a property (or replaces its value) with the given bytes.</summary>
        public void DefineProperty(byte objectIndex, byte propertyId, byte[] value)
        {
            properties[Key(objectIndex, propertyId)] = (byte[])value.Clone();
        }

        private byte[] Value(byte objectIndex, byte propertyId)
        {
            byte[] value;
            if (!properties.TryGetValue(Key(objectIndex, propertyId), out value))
                throw new KeyNotFoundException("The device has no property " + propertyId + " in object " + objectIndex + ".");
            return value;
        }

        /// <summary>Elements start..start+count-1 (counted from 1) of elementSize bytes each.</summary>
        public byte[] ReadProperty(byte objectIndex, byte propertyId, ushort start, ushort count, int elementSize)
        {
            byte[] value = Value(objectIndex, propertyId);
            int offset = CheckRange(value, objectIndex, propertyId, start, count, elementSize);
            byte[] result = new byte[count * elementSize];
            Array.Copy(value, offset, result, 0, result.Length);
            return result;
        }

        /// <summary>Writes the data bytes into elements start..; only the bits set in the mask change.</summary>
        public void WriteProperty(byte objectIndex, byte propertyId, ushort start, ushort count, int elementSize, byte[] data, byte[] mask)
        {
            byte[] value = Value(objectIndex, propertyId);
            int offset = CheckRange(value, objectIndex, propertyId, start, count, elementSize);
            if (data.Length != count * elementSize)
                throw new ArgumentException("Data of " + data.Length + " bytes for " + count + " elements of " + elementSize + " bytes.", "data");
            for (int i = 0; i < data.Length; i++)
            {
                byte m = mask != null && i < mask.Length ? mask[i] : (byte)0xFF;
                value[offset + i] = (byte)((value[offset + i] & ~m) | (data[i] & m));
            }
        }

        private static int CheckRange(byte[] value, byte objectIndex, byte propertyId, ushort start, ushort count, int elementSize)
        {
            int offset = (start - 1) * elementSize;
            if (start < 1 || elementSize < 1 || offset + count * elementSize > value.Length)
                throw new ArgumentOutOfRangeException("start", "Elements " + start + ".." + (start + count - 1) + " of " + elementSize
                    + " bytes are outside property " + propertyId + " of object " + objectIndex + " (" + value.Length + " bytes).");
            return offset;
        }
    }
}
