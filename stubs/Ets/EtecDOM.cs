// Stand-in for the host's document-object-model interop assembly (namespace EIBA.Interop.EtecDOM).
// Plain managed interfaces, enums and structs with only the members the plug-ins use, written from
// their callers; no COM import. The simulated project that implements them is in Project.cs.
using System;
using System.Collections;

namespace EIBA.Interop.EtecDOM
{
    /// <summary>Any object of the project the host hands to a plug-in event.</summary>
    public interface IDomBaseObject
    {
    }

    /// <summary>A device of the project.</summary>
    public interface IDevice
    {
        string Name { get; }
        IApplicationProgram ApplicationProgram { get; }
        IDeviceParameters DeviceParameters { get; }
        DeviceCommunicationObjects DeviceCommunicationObjects { get; }
        /// <summary>The device's visible communication objects, an IDeviceCommunicationObjects.</summary>
        object VisibleDeviceCommunicationObjects { get; }
        /// <summary>-1 when the device's parameters are loaded into it, 0 when not.</summary>
        short ParametersLoaded { get; set; }
    }

    /// <summary>Data that a plug-in stores in a device under its creator name.</summary>
    public interface IDeviceExtData
    {
        void WriteExtData(string bstrCreator, object data);
        /// <summary>The data written under the creator name, or null when there is none.</summary>
        object ReadExtData(string bstrCreator);
    }

    public interface IApplicationProgram
    {
        string Name { get; }
        IManufacturer Manufacturer { get; }
        int DeviceType { get; }
        short Version { get; }
    }

    public interface IManufacturer
    {
        int ID { get; }
    }

    #region communication objects

    /// <summary>A communication object of a device.</summary>
    public interface IDeviceCommunicationObject
    {
        string Name { get; }
        string Description { get; }
        short CommunicationObjectNumber { get; }
        short CommunicationObjectLength { get; }
        bool CommunicationEnabled { get; }
        bool ReadEnabled { get; }
        bool WriteEnabled { get; }
        bool TransmissionEnabled { get; }
        bool UpdateEnabled { get; }
        EtecTransmissionPriority TransmissionPriority { get; }
        IEibDataType EibDataType { get; }
        IEibDataSubtype EibDataSubtype { get; }
        Associations Associations { get; }
        /// <summary>The application program's definition of this object.</summary>
        ICommunicationObject CommunicationObject { get; }
        /// <summary>The device (IDevice) the object belongs to.</summary>
        object Parent { get; }
    }

    public interface DeviceCommunicationObject : IDeviceCommunicationObject
    {
        new string Name { get; set; }
        // The setters below are what JaldeLor's CommunicationObjectFunctions.apply_properties writes.
        new string Description { get; set; }
        new short CommunicationObjectLength { get; set; }
        new bool CommunicationEnabled { get; set; }
        new bool ReadEnabled { get; set; }
        new bool WriteEnabled { get; set; }
        new bool TransmissionEnabled { get; set; }
        new bool UpdateEnabled { get; set; }
        new EtecTransmissionPriority TransmissionPriority { get; set; }
        /// <summary>Datapoint type main number (EibDataType.ID); 0 when none is set.</summary>
        short DataType { get; set; }
        /// <summary>Datapoint type sub number (EibDataSubtype.ID).</summary>
        short DataSubtype { get; set; }
    }

    public interface IDeviceCommunicationObjects : IEnumerable
    {
        int Count { get; }
    }

    /// <summary>Enumerates DeviceCommunicationObject items.</summary>
    public interface DeviceCommunicationObjects : IDeviceCommunicationObjects
    {
    }

    /// <summary>A communication object as the application program defines it.</summary>
    public interface ICommunicationObject
    {
        int UniqueNumber { get; }
        string Name { get; }
        bool WriteEnabled { get; }
        /// <summary>The parameter that decides whether the object is visible.</summary>
        IUIParameter ParentParameter { get; }
        /// <summary>The value of ParentParameter under which the object is visible.</summary>
        object ParentParameterValue { get; }
    }

    public interface IEibDataType
    {
        short ID { get; }
    }

    public interface IEibDataSubtype
    {
        short ID { get; }
    }

    /// <summary>Enumerates IAssociation items.</summary>
    public interface IAssociations : IEnumerable
    {
    }

    public interface Associations : IAssociations
    {
        /// <summary>Links the object with a group address given as text in the project's group address style (e.g. "1/2/3").</summary>
        void Add(string groupAddress);
        /// <summary>Removes every link of the object.</summary>
        void Clear();
    }

    /// <summary>The link of a communication object with a group address.</summary>
    public interface IAssociation
    {
        IGroupAddress GroupAddress { get; }
    }

    public interface IGroupAddress
    {
        /// <summary>The address as text, in the project's group address style.</summary>
        string Format(string format);
    }

    public enum EtecTransmissionPriority
    {
        USE_PARAM_SETTING = -1,
        ETS_PRIO_LOW = 3,
    }

    #endregion

    #region parameters

    /// <summary>Enumerates IDeviceParameter (and DeviceParameter) items.</summary>
    public interface IDeviceParameters : IEnumerable
    {
    }

    /// <summary>The value a device holds for a parameter.</summary>
    public interface IDeviceParameter
    {
        IUIParameter Parameter { get; }
        object Value { get; set; }
    }

    public interface DeviceParameter : IDeviceParameter
    {
    }

    /// <summary>A parameter as the application program defines it.</summary>
    public interface IUIParameter
    {
        int UniqueNumber { get; }
        string Name { get; }
        IParameterType ParameterType { get; }
        object DefaultValue { get; }
    }

    public interface IParameterType
    {
        EtecBaseType BaseType { get; }
        /// <summary>Enumerates IParameterEnumValue items (empty unless the type is an enumeration).</summary>
        IEnumerable ParameterEnumValues { get; }
    }

    public interface IParameterEnumValue
    {
        int RealValue { get; }
        string DisplayedValue { get; }
    }

    public enum EtecBaseType
    {
        eBTnumber = 0,
        eBTstring = 2,
    }

    #endregion

    /// <summary>Starts and ends the host's bulk update of the project view.</summary>
    public interface IDomBulkOperationUIHint
    {
        void StartBulkOperation();
        void EndBulkOperation();
    }

    #region interfaces the plug-ins implement

    /// <summary>A device's parameter dialog.</summary>
    public interface IDeviceParameterDialog
    {
        void SetObjects(uint cObjects, ref object theDevice);
        void ShowModal(ref _RemotableHandle hWndOwner);
        void GetPages(out tagCAUUID pPages);
    }

    /// <summary>Told when a device is added to or deleted from the project.</summary>
    public interface IDataPluginDeviceEvent
    {
        void OnAddDevice(IDomBaseObject Device, IDomBaseObject CreatedFrom);
        void OnDeleteDevice(IDomBaseObject Device);
    }

    /// <summary>Told when a device is exported from or imported into the project.</summary>
    public interface IDataPluginDeviceImportExportEvent
    {
        void OnExportDevice(IDomBaseObject Device, string FileType, string BaseDir, out Array AdditionalFiles, out Array Temporary);
        void OnImportDevice(IDomBaseObject Device, string FileType, string BaseDir);
    }

    #endregion

    /// <summary>A counted array of GUIDs (property page ids); the plug-ins only count them.</summary>
    public struct tagCAUUID
    {
        public uint cElems;
    }

    /// <summary>A window handle as the host passes it (the plug-ins do not read it).</summary>
    public struct _RemotableHandle
    {
    }
}

namespace EIBA.Interop.EtecDOM.KNX
{
    // The namespace is imported by a plug-in file; nothing in it is used.
    internal class NamespaceHolder
    {
    }
}
