// Stand-in for the host's bus utility library (namespaces EIBA.Hawk.Utils and EIBA.Hawk.Types): the
// direct device management a plug-in uses to connect to its device and read, write and compare the
// properties of its interface objects, and the property data types. Written from the plug-in's callers
// (BusAccess); the device it talks to is the simulated gateway attached to the project device (Gateway.cs).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EIBA.Hawk.Types;
using EIBA.Interop.EtecDOM;
using Ets;

namespace EIBA.Hawk.Types
{
    /// <summary>Data types of interface object properties (the KNX property data type codes).</summary>
    public enum EibPropertyDataTypes
    {
        /// <summary>1 byte.</summary>
        Control = 0x00,
        /// <summary>1 byte.</summary>
        t_ShortString = 0x02,
        /// <summary>2 bytes.</summary>
        UnsignedInt16 = 0x04,
        /// <summary>10 bytes.</summary>
        t_Memory = 0x0C,
        /// <summary>5 bytes.</summary>
        Generic05 = 0x15,
    }

    /// <summary>How a property is written.</summary>
    public enum WRITE_OPTIONS
    {
        WriteEnable = 0x01,
    }
}

namespace EIBA.Hawk.Utils
{
    public static class PropertyDescription
    {
        /// <summary>Bytes of one element of the data type.</summary>
        public static uint GetByteCountOfPropertyDataType(EibPropertyDataTypes type)
        {
            switch (type)
            {
                case EibPropertyDataTypes.Control: return 1;
                case EibPropertyDataTypes.t_ShortString: return 1;
                case EibPropertyDataTypes.UnsignedInt16: return 2;
                case EibPropertyDataTypes.t_Memory: return 10;
                case EibPropertyDataTypes.Generic05: return 5;
                default: throw new ArgumentOutOfRangeException("type", type, "Unknown property data type.");
            }
        }
    }

    /// <summary>
    /// A bus connection to a project device and access to its interface object properties. Errors
    /// are thrown as COMExceptions. The device has one connection: a second Connect while one is
    /// open throws AlreadyConnectedMessage; the open connection serves every DeviceManagement of
    /// the device until it is disconnected.
    /// </summary>
    public class DeviceManagement : IDisposable
    {
        public const string AlreadyConnectedMessage = "The device is already connected.";
        public const string NoDeviceMessage = "No device answers on the bus.";
        public const string NotConnectedMessage = "The device is not connected.";
        public const int E_FAIL = unchecked((int)0x80004005);

        private readonly IDevice device;

        public DeviceManagement(IntPtr hwndParent, IDevice device, bool reserved1, bool reserved2, uint accessKey)
        {
            this.device = device;
        }

        public void Connect()
        {
            Gateway gateway = Gateway.Of(device);
            if (gateway == null) throw new COMException(NoDeviceMessage, E_FAIL);
            if (gateway.Connection != null) throw new COMException(AlreadyConnectedMessage, E_FAIL);
            gateway.Connection = this;
        }

        /// <summary>Closes the device's connection; nothing happens when none is open.</summary>
        public void Disconnect()
        {
            Gateway gateway = Gateway.Of(device);
            if (gateway != null) gateway.Connection = null;
        }

        /// <summary>Releases the connection, as Disconnect does.</summary>
        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Throws HAWK_E_COMPARE_FAILED (the message ends with the code) when a bit the mask selects
        /// differs from the expected value.
        /// </summary>
        public void CompareProperty(byte objectIndex, byte propertyId, EibPropertyDataTypes type, ushort start, ushort count, byte[] expected, byte[] mask)
        {
            byte[] actual = ReadProperty(objectIndex, propertyId, type, start, count, PropertyDescription.GetByteCountOfPropertyDataType(type));
            for (int i = 0; i < actual.Length; i++)
            {
                if (((actual[i] ^ expected[i]) & mask[i]) != 0)
                    throw HResultCodes.Exception(HResultCodes.HAWK_E_COMPARE_FAILED, "Property " + propertyId + " of object " + objectIndex + " differs from the expected value.");
            }
        }

        public byte[] ReadProperty(byte objectIndex, byte propertyId, EibPropertyDataTypes type, ushort start, ushort count, uint byteCount)
        {
            Gateway gateway = Connected();
            try
            {
                return gateway.ReadProperty(objectIndex, propertyId, start, count, (int)byteCount);
            }
            catch (Exception e) when (e is KeyNotFoundException || e is ArgumentException)
            {
                throw new COMException(e.Message, E_FAIL);
            }
        }

        public void WriteProperty(byte objectIndex, byte propertyId, EibPropertyDataTypes type, ushort start, ushort count, byte[] data, byte[] mask, WRITE_OPTIONS options)
        {
            Gateway gateway = Connected();
            try
            {
                gateway.WriteProperty(objectIndex, propertyId, start, count, (int)PropertyDescription.GetByteCountOfPropertyDataType(type), data, mask);
            }
            catch (Exception e) when (e is KeyNotFoundException || e is ArgumentException)
            {
                throw new COMException(e.Message, E_FAIL);
            }
        }

        private Gateway Connected()
        {
            Gateway gateway = Gateway.Of(device);
            if (gateway == null || gateway.Connection == null) throw new COMException(NotConnectedMessage, E_FAIL);
            return gateway;
        }
    }
}
