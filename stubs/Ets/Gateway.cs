// Stand-in for the gateway device on the bus (the KNX-EnOcean gateway the plug-in configures): its
// interface object properties, the command interface on object 4, its configuration tables and memory,
// kept with the project, and the one bus connection to it. Written from what the plug-in reads and
// writes (DeviceManagement, and the download procedures the host runs); not the device's firmware.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecHawk;

namespace Ets
{
    /// <summary>
    /// A simulated gateway: properties by (object index, property id), each a byte array of whole
    /// elements. A project device reaches its gateway through Attach/Of.
    /// <para>
    /// The command interface (object 4): the host writes the command code to property 201, its ten
    /// parameter bytes to 202 and 0x01 to 203 (start); the gateway runs the command at once and
    /// puts the status into 204 and ten response bytes into 205. The status holds the state in bits
    /// 7-6 (00 done, 01 busy, 10 error) and the command code in bits 5-0, e.g. 0x22 = write resource
    /// done, 0xA2 = write resource failed. The commands:
    /// </para>
    /// <list type="bullet">
    /// <item>0x22 write resource, parameters [resource, row, offset, n (1..6), n data bytes]: keeps the
    /// bytes; response [0] = n. Only in diagnosis mode.</item>
    /// <item>0x23 read resource, parameters [resource, row, offset, n (1..9)]: response [0] = n,
    /// [1..n] the bytes; an error when they were never written. Only in diagnosis mode.</item>
    /// <item>0x24 learn the gateway's own devices, parameters [0x01, RX channel] enter, [0x00, RX
    /// channel] leave: busy until a 4BS teach-in telegram of its own make (manufacturer ID low byte
    /// OwnManufacturerIdLow, as the plug-in's discover looks for) reaches its radio (telegrams of other
    /// makes are passed over); then response [0] 0x01, [1..3] the first three bytes of the sender ID,
    /// [4..9] its last byte for the device's first, second, ... channel (its own devices send under
    /// consecutive IDs). [0] 0x00 when the radio falls silent first (it learned nothing), 0xFF for an
    /// RX channel the gateway does not have (learning failed).</item>
    /// <item>0x25 teach-in, parameters [0x01, TX channel, RORG, FUNC, TYPE, bidirectional (0/1)]: the
    /// gateway sends the teach-in telegram of that profile from its base ID + TX channel (EnOceanRadio.Sent)
    /// once each time it is started (the same telegram whether bidirectional or not).</item>
    /// <item>0x26 diagnosis mode, parameter [0] 0x00 enter, 0x01 leave (the runtime stops while the
    /// tables are written).</item>
    /// <item>0x27 runtime info: response [0..3] base ID, [4..7] chip ID of its radio module.</item>
    /// <item>0x28 runtime info 2: response [0..3] APP version, [4..7] API version, [8] step code,
    /// [9] frequency code.</item>
    /// </list>
    /// Any other command ends with the error status.
    /// <para>
    /// Spontaneous telegrams (206-208): in diagnosis or learn mode the gateway listens and reports the
    /// telegrams its radio receives (Radio) one by one: when the host reads the status (207) and none is
    /// pending, the next telegram goes into 206 (zero-padded to 10 bytes) and 207 becomes 0x01; the
    /// host acknowledges it by writing 0x01 to 208, which sets 207 back to 0x00.
    /// </para>
    /// </summary>
    public class Gateway
    {
        private static readonly ConditionalWeakTable<object, Gateway> attached = new ConditionalWeakTable<object, Gateway>();

        /// <summary>Size of the memory the host's standard download writes to.</summary>
        public const int MemorySize = 0x10000;

        public const byte StatusDone = 0x00, StatusBusy = 0x40, StatusError = 0x80;
        public const byte WriteResourceCommand = 0x22, ReadResourceCommand = 0x23, LearnCommand = 0x24, TeachInCommand = 0x25,
            DiagnosisModeCommand = 0x26, RuntimeInfoCommand = 0x27, RuntimeInfo2Command = 0x28;
        /// <summary>RX (EnOcean to KNX) and TX (KNX to EnOcean) channels; TX channel n sends from base ID + n.</summary>
        public const int RxChannels = 32, TxChannels = 32;
        /// <summary>Low byte of the EnOcean manufacturer ID (0x019) that the gateway and its own devices send in a 4BS teach-in telegram (DB1).</summary>
        public const byte OwnManufacturerIdLow = 25;

        private readonly Dictionary<int, byte[]> properties = new Dictionary<int, byte[]>();
        /// <summary>The configuration tables: the rows written, by (resource, row).</summary>
        private readonly SortedDictionary<int, byte[]> resources = new SortedDictionary<int, byte[]>();
        /// <summary>The bytes of memory written, by address.</summary>
        private readonly SortedDictionary<int, byte> memory = new SortedDictionary<int, byte>();

        /// <summary>Who holds the open bus connection to the device, or null when none is open.</summary>
        public object Connection { get; set; }

        /// <summary>While in diagnosis mode the runtime stops and the tables can be written and read.</summary>
        public bool DiagnosisMode { get; set; }

        // What the gateway tells of its radio module (commands 0x27 and 0x28); kept in the project file.
        public uint ChipId { get; set; }
        public uint BaseId { get; set; }
        public byte[] AppVersion { get; set; }
        public byte[] ApiVersion { get; set; }
        public byte StepCode { get; set; }
        /// <summary>0 = 315 MHz, 1 = 868.3 MHz, 2 = 902.875 MHz, 3 = 925 MHz, 4 = 928 MHz, 0x20 = 2.4 GHz.</summary>
        public byte Frequency { get; set; }

        /// <summary>The EnOcean telegrams its radio receives and sends (none are kept in the project file).</summary>
        public EnOceanRadio Radio { get; set; } = new EnOceanRadio();

        /// <summary>The RX channel it learns its own devices for (command 0x24), or -1.</summary>
        private int learnChannel = -1;

        /// <summary>How the gateway is told to fail (tests and trial runs), or null.</summary>
        public GatewayFailure Failure { get; set; }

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
            DefineProperty(4, 206, new byte[EnOceanRadio.MaxTelegramLength]); // spontaneous telegram
            DefineProperty(4, 207, new byte[1]);  // spontaneous telegram status
            DefineProperty(4, 208, new byte[1]);  // spontaneous telegram acknowledge
            ChipId = 0x01A3F2C7;
            BaseId = 0xFF9B4D00;
            AppVersion = new byte[] { 2, 6, 3, 0 };
            ApiVersion = new byte[] { 2, 6, 1, 0 };
            StepCode = 0xDA;
            Frequency = 1;
        }

        /// <summary>
        /// A gateway as it comes for a project device: its application program (manufacturer, device
        /// type and version of the device's program) loaded, no configuration tables.
        /// </summary>
        public static Gateway Install(IDevice device)
        {
            Gateway gateway = new Gateway(device.ApplicationProgram.Manufacturer.ID);
            gateway.DefineProperty(3, 5, new byte[] { StdDeviceCreateImageClass.LoadStateLoaded });
            gateway.DefineProperty(3, 13, StdDeviceCreateImageClass.ProgramId(device.ApplicationProgram));
            Attach(device, gateway);
            return gateway;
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
            if (objectIndex == 4 && propertyId == 207)
                ReportTelegram();
            if (objectIndex == 4 && propertyId == 204 && learnChannel >= 0 && (Value(4, 204)[0] & 0xC0) == StatusBusy)
                Learn();
            byte[] value = Value(objectIndex, propertyId);
            int offset = CheckRange(value, objectIndex, propertyId, start, count, elementSize);
            byte[] result = new byte[count * elementSize];
            Array.Copy(value, offset, result, 0, result.Length);
            if (objectIndex == 4 && propertyId == 204 && Failure != null && Failure.Applies(GatewayFailure.Kind.Busy, Value(4, 201)[0]))
                result[0] = (byte)(StatusBusy | (result[0] & 0x3F));
            return result;
        }

        /// <summary>
        /// Writes the data bytes into elements start..; only the bits set in the mask change. The
        /// outputs of the command interface (204-207) cannot be written. Writing 0x01 to the start
        /// (object 4, property 203) runs the command.
        /// </summary>
        public void WriteProperty(byte objectIndex, byte propertyId, ushort start, ushort count, int elementSize, byte[] data, byte[] mask)
        {
            byte[] value = Value(objectIndex, propertyId);
            int offset = CheckRange(value, objectIndex, propertyId, start, count, elementSize);
            if (data.Length != count * elementSize)
                throw new ArgumentException("Data of " + data.Length + " bytes for " + count + " elements of " + elementSize + " bytes.", "data");
            if (objectIndex == 4 && propertyId >= 204 && propertyId <= 207)
                throw new ArgumentException("Property " + propertyId + " of object 4 cannot be written.", "propertyId");
            bool isStart = objectIndex == 4 && propertyId == 203;
            if (isStart && Failure != null && Failure.Applies(GatewayFailure.Kind.Refuse, Value(4, 201)[0]))
                throw HResultCodes.Exception(HResultCodes.FALCON_E_ACCESS_REFUSED, "The device refused the start of command 0x" + Value(4, 201)[0].ToString("X2") + ".");
            for (int i = 0; i < data.Length; i++)
            {
                byte m = mask != null && i < mask.Length ? mask[i] : (byte)0xFF;
                value[offset + i] = (byte)((value[offset + i] & ~m) | (data[i] & m));
            }
            if (isStart && value[0] == 0x01)
                RunCommand();
            if (objectIndex == 4 && propertyId == 208 && value[0] == 0x01)
                DefineProperty(4, 207, new byte[1]); // acknowledged
        }

        private static int CheckRange(byte[] value, byte objectIndex, byte propertyId, ushort start, ushort count, int elementSize)
        {
            int offset = (start - 1) * elementSize;
            if (start < 1 || elementSize < 1 || offset + count * elementSize > value.Length)
                throw new ArgumentOutOfRangeException("start", "Elements " + start + ".." + (start + count - 1) + " of " + elementSize
                    + " bytes are outside property " + propertyId + " of object " + objectIndex + " (" + value.Length + " bytes).");
            return offset;
        }

        #region command interface

        /// <summary>Runs the command in 201 with the parameters in 202; sets status (204) and response (205).</summary>
        private void RunCommand()
        {
            bool listening = DiagnosisMode || learnChannel >= 0;
            byte command = Value(4, 201)[0];
            byte[] parameters = Value(4, 202);
            byte[] response = new byte[10];
            byte state = StatusDone;
            bool done = Failure == null || !Failure.Applies(GatewayFailure.Kind.Error, command);
            if (done)
            {
                switch (command)
                {
                    case WriteResourceCommand:
                        done = DiagnosisMode && WriteResource(parameters[0], parameters[1], parameters[2], parameters[3], parameters, 4, response);
                        break;
                    case ReadResourceCommand:
                        done = DiagnosisMode && ReadResource(parameters[0], parameters[1], parameters[2], parameters[3], response);
                        break;
                    case LearnCommand:
                        done = parameters[0] <= 0x01;
                        if (done && parameters[0] == 0x01)
                        {
                            if (parameters[1] < RxChannels)
                            {
                                learnChannel = parameters[1];
                                state = StatusBusy;
                            }
                            else response[0] = 0xFF;
                        }
                        else if (done) learnChannel = -1;
                        break;
                    case TeachInCommand:
                        done = parameters[0] == 0x01 && parameters[1] < TxChannels && SendTeachIn(parameters[1], parameters[2], parameters[3], parameters[4]);
                        break;
                    case DiagnosisModeCommand:
                        done = parameters[0] <= 0x01;
                        if (done) DiagnosisMode = parameters[0] == 0x00;
                        break;
                    case RuntimeInfoCommand:
                        PutBigEndian(response, 0, BaseId);
                        PutBigEndian(response, 4, ChipId);
                        break;
                    case RuntimeInfo2Command:
                        Array.Copy(AppVersion, 0, response, 0, 4);
                        Array.Copy(ApiVersion, 0, response, 4, 4);
                        response[8] = StepCode;
                        response[9] = Frequency;
                        break;
                    default:
                        done = false;
                        break;
                }
            }
            DefineProperty(4, 204, new byte[] { (byte)((done ? state : StatusError) | (command & 0x3F)) });
            DefineProperty(4, 205, done ? response : new byte[10]);
            if (listening && !DiagnosisMode && learnChannel < 0)
                Radio.StopListening();
        }

        /// <summary>The next telegram the radio received goes to 206/207 when none is pending (diagnosis or learn mode only).</summary>
        private void ReportTelegram()
        {
            if ((!DiagnosisMode && learnChannel < 0) || Value(4, 207)[0] != 0x00)
                return;
            byte[] telegram = Radio.Receive();
            if (telegram == null)
                return;
            byte[] data = new byte[EnOceanRadio.MaxTelegramLength];
            Array.Copy(telegram, data, telegram.Length);
            DefineProperty(4, 206, data);
            DefineProperty(4, 207, new byte[] { 0x01 });
            DefineProperty(4, 208, new byte[1]);
        }

        /// <summary>
        /// Learn mode (0x24): the telegrams received until one of its own devices teaches in; done
        /// with its IDs, or with nothing learned when the radio falls silent.
        /// </summary>
        private void Learn()
        {
            byte[] response = new byte[10];
            byte[] telegram;
            while ((telegram = Radio.Receive()) != null)
            {
                bool ownTeachIn = telegram.Length == 10 && telegram[0] == 0xA5 && (telegram[4] & 0x08) == 0 && telegram[3] == OwnManufacturerIdLow;
                if (!ownTeachIn)
                    continue;
                response[0] = 0x01;
                Array.Copy(telegram, 5, response, 1, 3);
                for (int k = 0; k < 6; k++) response[4 + k] = (byte)(telegram[8] + k);
                break;
            }
            DefineProperty(4, 204, new byte[] { (byte)(StatusDone | LearnCommand) });
            DefineProperty(4, 205, response);
        }

        /// <summary>
        /// Sends the teach-in telegram of the profile from base ID + channel: 4BS with the profile
        /// and the manufacturer ID (LRN bit clear), 1BS with its LRN bit clear, RPS as rocker A
        /// pressed (a rocker is taught in by pressing it). False for another RORG.
        /// </summary>
        private bool SendTeachIn(byte channel, byte rorg, byte func, byte type)
        {
            byte[] data;
            byte status = 0x00;
            switch (rorg)
            {
                case 0xA5:
                    data = new byte[] { (byte)(func << 2 | type >> 5), (byte)((type & 0x1F) << 3), OwnManufacturerIdLow, 0x80 };
                    break;
                case 0xD5:
                    data = new byte[] { 0x00 };
                    break;
                case 0xF6:
                    data = new byte[] { 0x10 };
                    status = 0x30;
                    break;
                default:
                    return false;
            }
            byte[] sender = new byte[4];
            PutBigEndian(sender, 0, BaseId + channel);
            Radio.Send(new[] { rorg }.Concat(data).Concat(sender).Concat(new[] { status }).ToArray());
            return true;
        }

        private static void PutBigEndian(byte[] data, int at, uint value)
        {
            for (int i = 0; i < 4; i++) data[at + i] = (byte)(value >> (8 * (3 - i)));
        }

        private static int ResourceKey(byte resource, byte row)
        {
            return resource << 8 | row;
        }

        private bool WriteResource(byte resource, byte row, byte offset, byte length, byte[] source, int sourceOffset, byte[] response)
        {
            if (length < 1 || length > 6)
                return false;
            byte[] bytes;
            resources.TryGetValue(ResourceKey(resource, row), out bytes);
            if (bytes == null || bytes.Length < offset + length)
            {
                byte[] longer = new byte[offset + length];
                if (bytes != null) Array.Copy(bytes, longer, bytes.Length);
                bytes = longer;
            }
            Array.Copy(source, sourceOffset, bytes, offset, length);
            resources[ResourceKey(resource, row)] = bytes;
            response[0] = length;
            return true;
        }

        private bool ReadResource(byte resource, byte row, byte offset, byte length, byte[] response)
        {
            byte[] bytes = ReadResource(resource, row);
            if (length < 1 || length > 9 || bytes.Length < offset + length)
                return false;
            response[0] = length;
            Array.Copy(bytes, offset, response, 1, length);
            return true;
        }

        /// <summary>The bytes of a table row as written so far (none when never written).</summary>
        public byte[] ReadResource(byte resource, byte row)
        {
            byte[] bytes;
            return resources.TryGetValue(ResourceKey(resource, row), out bytes) ? (byte[])bytes.Clone() : new byte[0];
        }

        #endregion

        #region memory

        /// <summary>Writes the bytes the mask marks (non-zero mask byte; all when there is no mask) from address on.</summary>
        public void WriteMemory(uint address, byte[] data, byte[] mask)
        {
            if (address + (long)data.Length > MemorySize)
                throw new ArgumentOutOfRangeException("address", "Memory 0x" + address.ToString("X4") + "..0x" + (address + data.Length - 1).ToString("X4") + " is outside the device's memory.");
            for (int i = 0; i < data.Length; i++)
                if (mask == null || (i < mask.Length && mask[i] != 0))
                    memory[(int)address + i] = data[i];
        }

        /// <summary>The memory from address on; bytes never written are 0.</summary>
        public byte[] ReadMemory(uint address, int length)
        {
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                byte b;
                if (memory.TryGetValue((int)address + i, out b)) data[i] = b;
            }
            return data;
        }

        #endregion

        #region project file

        /// <summary>The gateway of a project device as it is kept in the project file, or null when it has none.</summary>
        public static XElement ToXml(object device)
        {
            Gateway g = Of(device);
            if (g == null)
                return null;
            return new XElement("Gateway",
                new XAttribute("DiagnosisMode", g.DiagnosisMode),
                new XAttribute("ChipId", g.ChipId.ToString("X8")), new XAttribute("BaseId", g.BaseId.ToString("X8")),
                new XAttribute("AppVersion", string.Join(".", g.AppVersion)), new XAttribute("ApiVersion", string.Join(".", g.ApiVersion)),
                new XAttribute("StepCode", g.StepCode.ToString("X2")), new XAttribute("Frequency", g.Frequency.ToString("X2")),
                g.properties.Select(p => new XElement("Property", new XAttribute("Object", p.Key >> 8), new XAttribute("Id", p.Key & 0xFF), Hex(p.Value))),
                g.resources.Select(r => new XElement("Row", new XAttribute("Resource", r.Key >> 8), new XAttribute("Index", r.Key & 0xFF), Hex(r.Value))),
                Runs(g.memory).Select(m => new XElement("Memory", new XAttribute("Address", m.Key.ToString("X4")), Hex(m.Value))),
                g.Failure == null || g.Failure.Times == 0 ? null : new XElement("Fail", new XAttribute("Command", "0x" + g.Failure.Command.ToString("X2")),
                    new XAttribute("Answer", g.Failure.Answer), g.Failure.Times < 0 ? null : new XAttribute("Times", g.Failure.Times)));
        }

        /// <summary>Attaches the gateway kept in the project file to its device; nothing when x is null.</summary>
        public static void FromXml(object device, XElement x)
        {
            if (x == null)
                return;
            Gateway g = new Gateway(0);
            g.DiagnosisMode = (bool)x.Attribute("DiagnosisMode");
            g.ChipId = uint.Parse((string)x.Attribute("ChipId"), NumberStyles.HexNumber);
            g.BaseId = uint.Parse((string)x.Attribute("BaseId"), NumberStyles.HexNumber);
            g.AppVersion = ((string)x.Attribute("AppVersion")).Split('.').Select(byte.Parse).ToArray();
            g.ApiVersion = ((string)x.Attribute("ApiVersion")).Split('.').Select(byte.Parse).ToArray();
            g.StepCode = byte.Parse((string)x.Attribute("StepCode"), NumberStyles.HexNumber);
            g.Frequency = byte.Parse((string)x.Attribute("Frequency"), NumberStyles.HexNumber);
            foreach (XElement p in x.Elements("Property"))
                g.DefineProperty((byte)(int)p.Attribute("Object"), (byte)(int)p.Attribute("Id"), Bytes(p.Value));
            foreach (XElement r in x.Elements("Row"))
                g.resources[ResourceKey((byte)(int)r.Attribute("Resource"), (byte)(int)r.Attribute("Index"))] = Bytes(r.Value);
            foreach (XElement m in x.Elements("Memory"))
                g.WriteMemory(uint.Parse((string)m.Attribute("Address"), NumberStyles.HexNumber), Bytes(m.Value), null);
            XElement fail = x.Element("Fail");
            if (fail != null)
                g.Failure = new GatewayFailure(Convert.ToByte((string)fail.Attribute("Command"), 16),
                    (GatewayFailure.Kind)Enum.Parse(typeof(GatewayFailure.Kind), (string)fail.Attribute("Answer"), true),
                    fail.Attribute("Times") == null ? -1 : (int)fail.Attribute("Times"));
            Attach(device, g);
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        internal static byte[] Bytes(string hex)
        {
            hex = hex.Trim();
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        /// <summary>The written memory as runs of consecutive addresses.</summary>
        private static IEnumerable<KeyValuePair<int, byte[]>> Runs(SortedDictionary<int, byte> memory)
        {
            List<byte> run = new List<byte>();
            int start = 0;
            foreach (KeyValuePair<int, byte> b in memory)
            {
                if (run.Count > 0 && b.Key != start + run.Count)
                {
                    yield return new KeyValuePair<int, byte[]>(start, run.ToArray());
                    run.Clear();
                }
                if (run.Count == 0) start = b.Key;
                run.Add(b.Value);
            }
            if (run.Count > 0)
                yield return new KeyValuePair<int, byte[]>(start, run.ToArray());
        }

        #endregion
    }

    /// <summary>
    /// Tells a gateway to fail one command, for tests and trial runs (kept in the project file as
    /// &lt;Fail Command="0x22" Answer="Busy" Times="3"/&gt; in the gateway's element):
    /// Busy: its status reads answer busy; Error: it ends with the error status; Refuse: the device
    /// refuses the write that starts it (property 203), so the host's procedure fails. Times counts
    /// the failures left (each busy status read, each failed run or refused start); -1 = always.
    /// </summary>
    public class GatewayFailure
    {
        public enum Kind { Busy, Error, Refuse }

        public GatewayFailure(byte command, Kind answer, int times)
        {
            Command = command;
            Answer = answer;
            Times = times;
        }

        public byte Command { get; private set; }
        public Kind Answer { get; private set; }
        public int Times { get; private set; }

        /// <summary>True (and one failure less) when this failure applies to the command now.</summary>
        internal bool Applies(Kind answer, byte command)
        {
            if (answer != Answer || command != Command || Times == 0)
                return false;
            if (Times > 0) Times--;
            return true;
        }
    }
}
