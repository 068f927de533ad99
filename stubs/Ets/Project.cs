// Stand-in for the host's project database: the devices of a project with their application
// programs, communication objects, parameters and the data plug-ins store in them. A plain managed
// model of what the plug-ins read and write through the EIBA.Interop.EtecDOM interfaces, kept in one
// XML file. Not the host's code or file format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecFwk;

namespace Ets
{
    /// <summary>The devices of a project, kept in one XML file.</summary>
    public class Project
    {
        public readonly List<Device> Devices = new List<Device>();

        /// <summary>Loads the project file; a missing file gives a new project with its devices.</summary>
        public static Project Open(string path)
        {
            if (!File.Exists(path))
                return CreateNew();
            Project project = new Project();
            foreach (XElement device in XDocument.Load(path).Root.Elements("Device"))
                project.Devices.Add(Device.FromXml(device));
            return project;
        }

        public void Save(string path)
        {
            new XDocument(new XElement("Project", Devices.Select(d => d.ToXml()))).Save(path);
        }

        /// <summary>A new project holds one device of each kind the stand-in host simulates.</summary>
        public static Project CreateNew()
        {
            Project project = new Project();
            project.Devices.Add(AlarmPanel.Create());
            project.Devices.Add(GatewayDevice.Create());
            return project;
        }

        internal static string ToText(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The alarm panel device: 551 communication objects and one parameter for each.</summary>
    public static class AlarmPanel
    {
        public const string ProgramName = "Alarm panel";
        public const int ObjectCount = 551;
        /// <summary>Parameter 1000+n decides whether object n is shown and active.</summary>
        public const int ParameterBase = 1000;

        public static Device Create()
        {
            ApplicationProgram program = new ApplicationProgram(ProgramName, 0x0083, 0x2410, 0x12);
            for (int n = 1; n <= ObjectCount; n++)
            {
                ProgramParameter parameter = new ProgramParameter(ParameterBase + n, "Object" + n.ToString("000") + "Active", new ParameterType(EtecBaseType.eBTnumber), 1);
                program.Parameters.Add(parameter);
                string name;
                bool write = false;
                short length = 0;
                if (n >= 7 && n <= 11) { name = "Area " + (n - 6) + ": external settings via KNX"; write = true; }
                else if (n >= 17 && n <= 21) { name = "Area " + (n - 16) + ": reset via KNX"; write = true; }
                else if (n >= 142 && n <= 159) { name = "14-byte message " + (n - 141); length = 14; }
                else if (n >= 160 && n <= 164) name = "Scene area " + (n - 159);
                else if (n >= 165 && n <= 184) { name = "Disable group " + (n - 164); write = true; }
                else if (n >= 185 && n <= 204) name = "Disable group " + (n - 184) + " status";
                else if (n <= 208) name = "Alarm panel object " + n;
                else name = "Zone " + (n - 208);
                program.ComObjects.Add(new ProgramComObject(n, (short)(n - 1), name, "", length, true, true, write, true, false, parameter, 1));
            }
            return new Device("Alarm panel, ground floor", program);
        }
    }

    /// <summary>
    /// The KNX-EnOcean gateway device that the 001 plug-in configures: 253 communication objects
    /// (numbers 0-252), each shown or hidden by its own parameter, and the simulated gateway on the
    /// bus (Gateway.Install).
    /// </summary>
    public static class GatewayDevice
    {
        public const string ProgramName = "KNX-EnOcean gateway";
        public const int ManufacturerId = 0x00C5;
        public const int DeviceType = 0x0001;
        /// <summary>2.8: above the catalogue's minimum firmware (1.0, packed 0x10); from 0x27 on the device info reads its radio's versions too.</summary>
        public const short Version = 0x28;
        public const int ObjectCount = 253;
        /// <summary>Parameter 1000+n+1 shows object n (value 1) or hides it (value 0); the object's UniqueNumber is n+1.</summary>
        public const int ParameterBase = 1000;

        /// <summary>A new gateway: every object hidden and unnamed until the plug-in shows it.</summary>
        public static Device Create()
        {
            ApplicationProgram program = new ApplicationProgram(ProgramName, ManufacturerId, DeviceType, Version);
            ParameterType visibility = new ParameterType(EtecBaseType.eBTnumber, new ParameterEnumValue(0, "hidden"), new ParameterEnumValue(1, "shown"));
            for (int n = 0; n < ObjectCount; n++)
            {
                ProgramParameter parameter = new ProgramParameter(ParameterBase + n + 1, "Object" + n.ToString("000") + "Visible", visibility, 0);
                program.Parameters.Add(parameter);
                program.ComObjects.Add(new ProgramComObject(n + 1, (short)n, "Object " + n, "", 0, true, false, true, true, false, parameter, 1));
            }
            Device device = new Device("KNX-EnOcean gateway", program);
            Gateway.Install(device);
            return device;
        }

        /// <summary>
        /// What the host does when a device is copied: a new device of the same program with the
        /// source's parameter values, object names and flags, no links, no plug-in data, and a
        /// gateway of its own on the bus.
        /// </summary>
        public static Device Copy(Device source, string name)
        {
            XElement x = source.ToXml();
            x.Elements("ExtData").Remove();
            x.Elements("Gateway").Remove();
            x.Descendants("Association").Remove();
            x.SetAttributeValue("Name", name);
            x.SetAttributeValue("ParametersLoaded", 0);
            Device copy = Device.FromXml(x);
            Gateway.Install(copy);
            return copy;
        }
    }

    #region application program

    public class Manufacturer : IManufacturer
    {
        public Manufacturer(int id) { ID = id; }
        public int ID { get; private set; }
    }

    /// <summary>What a device can be: its communication objects and parameters as defined.</summary>
    public class ApplicationProgram : IApplicationProgram
    {
        public ApplicationProgram(string name, int manufacturerId, int deviceType, short version)
        {
            Name = name;
            Manufacturer = new Manufacturer(manufacturerId);
            DeviceType = deviceType;
            Version = version;
        }

        public string Name { get; private set; }
        public IManufacturer Manufacturer { get; private set; }
        public int DeviceType { get; private set; }
        public short Version { get; private set; }
        public readonly List<ProgramComObject> ComObjects = new List<ProgramComObject>();
        public readonly List<ProgramParameter> Parameters = new List<ProgramParameter>();
    }

    public class ProgramParameter : IUIParameter
    {
        public ProgramParameter(int uniqueNumber, string name, ParameterType type, object defaultValue)
        {
            UniqueNumber = uniqueNumber;
            Name = name;
            ParameterType = type;
            DefaultValue = defaultValue;
        }

        public int UniqueNumber { get; private set; }
        public string Name { get; private set; }
        public IParameterType ParameterType { get; private set; }
        public object DefaultValue { get; private set; }
    }

    public class ParameterType : IParameterType
    {
        public ParameterType(EtecBaseType baseType, params ParameterEnumValue[] enumValues)
        {
            BaseType = baseType;
            EnumValues = new List<ParameterEnumValue>(enumValues);
        }

        public EtecBaseType BaseType { get; private set; }
        public readonly List<ParameterEnumValue> EnumValues;
        public IEnumerable ParameterEnumValues { get { return EnumValues; } }

        /// <summary>Reads a value as the type keeps it (the project file holds text).</summary>
        public object Parse(string text)
        {
            return BaseType == EtecBaseType.eBTstring ? (object)text : int.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class ParameterEnumValue : IParameterEnumValue
    {
        public ParameterEnumValue(int realValue, string displayedValue)
        {
            RealValue = realValue;
            DisplayedValue = displayedValue;
        }

        public int RealValue { get; private set; }
        public string DisplayedValue { get; private set; }
    }

    /// <summary>A communication object as the application program defines it.</summary>
    public class ProgramComObject : ICommunicationObject
    {
        public ProgramComObject(int uniqueNumber, short number, string name, string description, short length,
            bool communication, bool read, bool write, bool transmission, bool update,
            ProgramParameter parentParameter, object parentParameterValue)
        {
            UniqueNumber = uniqueNumber;
            Number = number;
            Name = name;
            Description = description;
            Length = length;
            CommunicationEnabled = communication;
            ReadEnabled = read;
            WriteEnabled = write;
            TransmissionEnabled = transmission;
            UpdateEnabled = update;
            ParentParameter = parentParameter;
            ParentParameterValue = parentParameterValue;
        }

        public int UniqueNumber { get; private set; }
        public short Number { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        /// <summary>Length code: 0-7 are 1-8 bits, 8-14 are 2-14 bytes.</summary>
        public short Length { get; private set; }
        public bool CommunicationEnabled { get; private set; }
        public bool ReadEnabled { get; private set; }
        public bool WriteEnabled { get; private set; }
        public bool TransmissionEnabled { get; private set; }
        public bool UpdateEnabled { get; private set; }
        public IUIParameter ParentParameter { get; private set; }
        public object ParentParameterValue { get; private set; }
    }

    #endregion

    #region device

    /// <summary>A device of the project: its name, program, object and parameter values and extended data.</summary>
    public class Device : IDevice, IDeviceExtData, IDomBaseObject
    {
        private readonly DeviceComObjects _comObjects = new DeviceComObjects();
        private readonly DeviceParameters _parameters = new DeviceParameters();
        private readonly Dictionary<string, byte[]> _extData = new Dictionary<string, byte[]>();

        /// <summary>A new device: every object with the program's name, every parameter at its default.</summary>
        public Device(string name, ApplicationProgram program)
        {
            Name = name;
            Program = program;
            foreach (ProgramParameter parameter in program.Parameters)
                _parameters.Add(new DeviceParameterValue(parameter, parameter.DefaultValue));
            foreach (ProgramComObject comObject in program.ComObjects)
                _comObjects.Add(new DeviceComObject(this, comObject));
        }

        public string Name { get; set; }
        public ApplicationProgram Program { get; private set; }
        public IApplicationProgram ApplicationProgram { get { return Program; } }
        public IDeviceParameters DeviceParameters { get { return _parameters; } }
        public DeviceCommunicationObjects DeviceCommunicationObjects { get { return _comObjects; } }
        public short ParametersLoaded { get; set; }

        /// <summary>The objects the device's parameter values show.</summary>
        public object VisibleDeviceCommunicationObjects
        {
            get
            {
                DeviceComObjects visible = new DeviceComObjects();
                foreach (DeviceComObject comObject in _comObjects)
                    if (comObject.Visible)
                        visible.Add(comObject);
                return visible;
            }
        }

        public IEnumerable<DeviceComObject> ComObjects { get { return _comObjects; } }
        public IEnumerable<DeviceParameterValue> Parameters { get { return _parameters; } }

        public DeviceParameterValue FindParameter(IUIParameter parameter)
        {
            return Parameters.FirstOrDefault(p => p.Parameter == parameter);
        }

        public void WriteExtData(string bstrCreator, object data)
        {
            if (data == null)
                _extData.Remove(bstrCreator);
            else
                _extData[bstrCreator] = (byte[])((byte[])data).Clone();
        }

        public object ReadExtData(string bstrCreator)
        {
            byte[] data;
            return _extData.TryGetValue(bstrCreator, out data) ? data.Clone() : null;
        }

        public IEnumerable<string> ExtDataCreators { get { return _extData.Keys; } }

        #region project file

        internal XElement ToXml()
        {
            return new XElement("Device",
                new XAttribute("Name", Name),
                new XAttribute("ParametersLoaded", ParametersLoaded),
                new XElement("ApplicationProgram",
                    new XAttribute("Name", Program.Name),
                    new XAttribute("Manufacturer", Program.Manufacturer.ID),
                    new XAttribute("DeviceType", Program.DeviceType),
                    new XAttribute("Version", Program.Version),
                    Program.Parameters.Select(p => new XElement("Parameter",
                        new XAttribute("UniqueNumber", p.UniqueNumber),
                        new XAttribute("Name", p.Name),
                        new XAttribute("Type", p.ParameterType.BaseType),
                        new XAttribute("Default", Project.ToText(p.DefaultValue)),
                        ((ParameterType)p.ParameterType).EnumValues.Select(v => new XElement("Enum",
                            new XAttribute("Value", v.RealValue), new XAttribute("Text", v.DisplayedValue))))),
                    Program.ComObjects.Select(c => new XElement("ComObject",
                        new XAttribute("UniqueNumber", c.UniqueNumber),
                        new XAttribute("Number", c.Number),
                        new XAttribute("Name", c.Name),
                        new XAttribute("Description", c.Description),
                        new XAttribute("Length", c.Length),
                        new XAttribute("Flags", Flags(c)),
                        c.ParentParameter == null ? null : new XAttribute("ParentParameter", c.ParentParameter.UniqueNumber),
                        c.ParentParameter == null ? null : new XAttribute("ParentParameterValue", Project.ToText(c.ParentParameterValue))))),
                Parameters.Select(p => new XElement("ParameterValue",
                    new XAttribute("UniqueNumber", p.Parameter.UniqueNumber),
                    new XAttribute("Value", Project.ToText(p.Value)))),
                ComObjects.Select(c => new XElement("ComObjectValue",
                    new XAttribute("UniqueNumber", c.CommunicationObject.UniqueNumber),
                    new XAttribute("Name", c.Name),
                    new XAttribute("Description", c.Description),
                    new XAttribute("Length", c.CommunicationObjectLength),
                    new XAttribute("Flags", Flags(c)),
                    new XAttribute("Priority", c.TransmissionPriority),
                    new XAttribute("DataType", c.DataType),
                    new XAttribute("DataSubtype", c.DataSubtype),
                    c.GroupAddresses.Select(g => new XElement("Association", new XAttribute("GroupAddress", g))))),
                _extData.Select(e => new XElement("ExtData", new XAttribute("Creator", e.Key), Convert.ToBase64String(e.Value))),
                Gateway.ToXml(this));
        }

        internal static Device FromXml(XElement x)
        {
            XElement p = x.Element("ApplicationProgram");
            ApplicationProgram program = new ApplicationProgram((string)p.Attribute("Name"), (int)p.Attribute("Manufacturer"),
                (int)p.Attribute("DeviceType"), (short)(int)p.Attribute("Version"));
            foreach (XElement e in p.Elements("Parameter"))
            {
                ParameterType type = new ParameterType((EtecBaseType)Enum.Parse(typeof(EtecBaseType), (string)e.Attribute("Type")),
                    e.Elements("Enum").Select(v => new ParameterEnumValue((int)v.Attribute("Value"), (string)v.Attribute("Text"))).ToArray());
                program.Parameters.Add(new ProgramParameter((int)e.Attribute("UniqueNumber"), (string)e.Attribute("Name"), type,
                    type.Parse((string)e.Attribute("Default"))));
            }
            foreach (XElement e in p.Elements("ComObject"))
            {
                string flags = (string)e.Attribute("Flags");
                ProgramParameter parent = e.Attribute("ParentParameter") == null ? null
                    : program.Parameters.First(q => q.UniqueNumber == (int)e.Attribute("ParentParameter"));
                program.ComObjects.Add(new ProgramComObject((int)e.Attribute("UniqueNumber"), (short)(int)e.Attribute("Number"),
                    (string)e.Attribute("Name"), (string)e.Attribute("Description"), (short)(int)e.Attribute("Length"),
                    flags.Contains('C'), flags.Contains('R'), flags.Contains('W'), flags.Contains('T'), flags.Contains('U'),
                    parent, parent == null ? null : ((ParameterType)parent.ParameterType).Parse((string)e.Attribute("ParentParameterValue"))));
            }

            Device device = new Device((string)x.Attribute("Name"), program);
            device.ParametersLoaded = (short)(int)x.Attribute("ParametersLoaded");
            foreach (XElement e in x.Elements("ParameterValue"))
            {
                DeviceParameterValue value = device.Parameters.First(v => v.Parameter.UniqueNumber == (int)e.Attribute("UniqueNumber"));
                value.Value = ((ParameterType)value.Parameter.ParameterType).Parse((string)e.Attribute("Value"));
            }
            foreach (XElement e in x.Elements("ComObjectValue"))
            {
                DeviceComObject comObject = device.ComObjects.First(c => c.CommunicationObject.UniqueNumber == (int)e.Attribute("UniqueNumber"));
                comObject.Name = (string)e.Attribute("Name");
                comObject.Description = (string)e.Attribute("Description");
                comObject.CommunicationObjectLength = (short)(int)e.Attribute("Length");
                string flags = (string)e.Attribute("Flags");
                comObject.CommunicationEnabled = flags.Contains('C');
                comObject.ReadEnabled = flags.Contains('R');
                comObject.WriteEnabled = flags.Contains('W');
                comObject.TransmissionEnabled = flags.Contains('T');
                comObject.UpdateEnabled = flags.Contains('U');
                comObject.TransmissionPriority = (EtecTransmissionPriority)Enum.Parse(typeof(EtecTransmissionPriority), (string)e.Attribute("Priority"));
                comObject.DataType = (short)(int)e.Attribute("DataType");
                comObject.DataSubtype = (short)(int)e.Attribute("DataSubtype");
                comObject.GroupAddresses.AddRange(e.Elements("Association").Select(a => (int)a.Attribute("GroupAddress")));
            }
            foreach (XElement e in x.Elements("ExtData"))
                device._extData[(string)e.Attribute("Creator")] = Convert.FromBase64String(e.Value);
            Gateway.FromXml(device, x.Element("Gateway"));
            return device;
        }

        private static string Flags(ProgramComObject c)
        {
            return Flags(c.CommunicationEnabled, c.ReadEnabled, c.WriteEnabled, c.TransmissionEnabled, c.UpdateEnabled);
        }

        private static string Flags(IDeviceCommunicationObject c)
        {
            return Flags(c.CommunicationEnabled, c.ReadEnabled, c.WriteEnabled, c.TransmissionEnabled, c.UpdateEnabled);
        }

        private static string Flags(bool communication, bool read, bool write, bool transmission, bool update)
        {
            return (communication ? "C" : "") + (read ? "R" : "") + (write ? "W" : "") + (transmission ? "T" : "") + (update ? "U" : "");
        }

        #endregion
    }

    /// <summary>A device's communication object: the program's definition with the device's own name and links.</summary>
    public class DeviceComObject : DeviceCommunicationObject
    {
        private readonly Device _device;
        private readonly ProgramComObject _definition;

        public DeviceComObject(Device device, ProgramComObject definition)
        {
            _device = device;
            _definition = definition;
            Name = definition.Name;
            Description = definition.Description;
            CommunicationObjectLength = definition.Length;
            CommunicationEnabled = definition.CommunicationEnabled;
            ReadEnabled = definition.ReadEnabled;
            WriteEnabled = definition.WriteEnabled;
            TransmissionEnabled = definition.TransmissionEnabled;
            UpdateEnabled = definition.UpdateEnabled;
            TransmissionPriority = EtecTransmissionPriority.ETS_PRIO_LOW;
        }

        // The device's own values, first those of the program's definition.
        public string Name { get; set; }
        public string Description { get; set; }
        public short CommunicationObjectNumber { get { return _definition.Number; } }
        public short CommunicationObjectLength { get; set; }
        public bool CommunicationEnabled { get; set; }
        public bool ReadEnabled { get; set; }
        public bool WriteEnabled { get; set; }
        public bool TransmissionEnabled { get; set; }
        public bool UpdateEnabled { get; set; }
        public EtecTransmissionPriority TransmissionPriority { get; set; }
        /// <summary>Datapoint type main and sub number; 0 when none is set.</summary>
        public short DataType { get; set; }
        public short DataSubtype { get; set; }
        public IEibDataType EibDataType { get { return DataType == 0 ? null : new DataTypeId(DataType); } }
        public IEibDataSubtype EibDataSubtype { get { return DataType == 0 ? null : new DataTypeId(DataSubtype); } }
        /// <summary>The group addresses (16-bit) the object is linked with.</summary>
        public readonly List<int> GroupAddresses = new List<int>();
        public Associations Associations { get { return new AssociationList(GroupAddresses); } }
        public ICommunicationObject CommunicationObject { get { return _definition; } }
        public object Parent { get { return _device; } }

        /// <summary>Shown when its parent parameter holds the value that shows it (or it has none).</summary>
        public bool Visible
        {
            get
            {
                if (_definition.ParentParameter == null)
                    return true;
                DeviceParameterValue value = _device.FindParameter(_definition.ParentParameter);
                return value != null && Project.ToText(value.Value) == Project.ToText(_definition.ParentParameterValue);
            }
        }
    }

    public class DeviceComObjects : List<DeviceComObject>, DeviceCommunicationObjects
    {
    }

    public class DeviceParameterValue : DeviceParameter
    {
        public DeviceParameterValue(IUIParameter parameter, object value)
        {
            Parameter = parameter;
            Value = value;
        }

        public IUIParameter Parameter { get; private set; }
        public object Value { get; set; }
    }

    public class DeviceParameters : List<DeviceParameterValue>, IDeviceParameters
    {
    }

    public class DataTypeId : IEibDataType, IEibDataSubtype
    {
        public DataTypeId(short id) { ID = id; }
        public short ID { get; private set; }
    }

    /// <summary>The links of one object, over its list of group addresses.</summary>
    public class AssociationList : Associations
    {
        private readonly List<int> _groupAddresses;

        public AssociationList(List<int> groupAddresses)
        {
            _groupAddresses = groupAddresses;
        }

        public IEnumerator GetEnumerator()
        {
            return _groupAddresses.Select(g => (IAssociation)new Association(g)).ToList().GetEnumerator();
        }

        /// <summary>Links a group address written main/middle/sub, as Association.Format gives it.</summary>
        public void Add(string groupAddress)
        {
            int[] parts = groupAddress.Split('/').Select(t => int.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            int address = (parts[0] << 11) | (parts[1] << 8) | parts[2];
            if (!_groupAddresses.Contains(address))
                _groupAddresses.Add(address);
        }

        public void Clear()
        {
            _groupAddresses.Clear();
        }
    }

    public class Association : IAssociation, IGroupAddress
    {
        private readonly int _address;

        public Association(int address) { _address = address; }

        public IGroupAddress GroupAddress { get { return this; } }

        /// <summary>The address as the host shows it (the format text is not used).</summary>
        public string Format(string format)
        {
            return new FormatterParserClass().Format(_address, "eteC.GroupAddress", 0);
        }
    }

    #endregion
}
