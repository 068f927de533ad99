/*
 * Holds the properties of one communication object: number, size in bits, name, description,
 * enable flags, priority, data type indexes and group addresses. One constructor fills it from an
 * interop `IDeviceCommunicationObject`. The other builds it from a device, channel and com object
 * setting and puts a device and direction prefix in front of the name. The name and description
 * setters are virtual, so derived classes can store text per language. Both constructors call
 * them, so a derived override runs before that class's own constructor body.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections;
using EIBA.Interop.EtecDOM;
using JaldeLor.Model;

namespace JaldeLor
{
    public class ComObjectProps
    {
        public ComObjectProps(IDeviceCommunicationObject co)
        {
            this.set_number(co.CommunicationObjectNumber);
            // The interop data-type length is turned into a size in bits by
            // `CommunicationObjectFunctions`.
            this.set_length(CommunicationObjectFunctions.convert_dataTypeLength_to_sizeInBits(co.CommunicationObjectLength));
            this.set_name(co.Name);
            this.set_description(co.Description);
            this.set_communicationEnabled(co.CommunicationEnabled);
            this.set_readEnabled(co.ReadEnabled);
            this.set_writeEnabled(co.WriteEnabled);
            this.set_transmissionEnabled(co.TransmissionEnabled);
            this.set_updateEnabled(co.UpdateEnabled);
            this.set_transmissionPriority(co.TransmissionPriority);
            // Without a data type or subtype the matching index keeps its default of 0.
            if (co.EibDataType != null)
            { this.set_dataType(co.EibDataType.ID); }
            if (co.EibDataSubtype != null)
            { this.set_dataSubType(co.EibDataSubtype.ID); }
            this.set_groupAddresses(co.Associations);
        }
        /// <summary>
        /// This constructor never sets `number`, so it stays 0.
        /// </summary>
        public ComObjectProps(SettingDevice_v2 dev, SettingChannel_v2 ch, SettingComObj_v2 co)
        {
            this.set_length(co.get_length());
            String idStr, fullIdStr;
            // The device index is shown counting from 1, padded to at least two digits. For
            // example, index 0 gives "N01 " and index 11 gives "N12 ".
            idStr = (dev.index + 1).ToString();
            if (idStr.Length == 1)
            { idStr = "0" + idStr; }
            fullIdStr = "N" + idStr + " ";
            // Channels that go from KNX to EnOcean are labelled "Out_ ", the others "In_ ".
            if (ch.directionKNXtoENO)
            { fullIdStr += "Out_ "; }
            else
            { fullIdStr += "In_ "; }
            this.set_name(fullIdStr + co.get_name());
            this.set_description(co.get_description());
            this.set_communicationEnabled(co.get_communicationEnabled());
            this.set_readEnabled(co.get_readEnabled());
            this.set_writeEnabled(co.get_writeEnabled());
            this.set_transmissionEnabled(co.get_transmissionEnabled());
            this.set_updateEnabled(co.get_updateEnabled());
            this.set_transmissionPriority(co.get_transmissionPriority());
            this.set_dataType(co.get_dpt().mainIndex);
            this.set_dataSubType(co.get_dpt().subIndex);
            this.set_groupAddresses(co.get_groupAddresses());
        }
        private short number;
        public short get_number() { return this.number; }
        private short length;
        public short get_length() { return this.length; }
        private String name;
        public virtual String get_name() { return this.name; }
        private String description;
        public virtual String get_description() { return this.description; }
        private Boolean transmissionEnabled;
        public Boolean get_transmissionEnabled() { return this.transmissionEnabled; }
        private Boolean readEnabled;
        public Boolean get_readEnabled() { return this.readEnabled; }
        private Boolean writeEnabled;
        public Boolean get_writeEnabled() { return this.writeEnabled; }
        private Boolean communicationEnabled;
        public Boolean get_communicationEnabled() { return this.communicationEnabled; }
        private Boolean updateEnabled;
        public Boolean get_updateEnabled() { return this.updateEnabled; }
        private EtecTransmissionPriority transmissionPriority;
        public EtecTransmissionPriority get_transmissionPriority() { return this.transmissionPriority; }
        private short dataTypeMainIndex;
        public short get_dataTypeMainIndex() { return this.dataTypeMainIndex; }
        private short dataTypeSubIndex;
        public short get_dataTypeSubIndex() { return this.dataTypeSubIndex; }
        private SortedList groupAddresses;
        public SortedList get_groupAddresses() { return this.groupAddresses; }
        private void set_number(short number)
        {
            this.number = number;
        }
        private void set_length(short length)
        {
            this.length = length;
        }
        /// <summary>
        /// Names are cut to at most 50 characters and null becomes "". This base version ignores
        /// `lang`; the parameter exists so overrides can store a name per language.
        /// </summary>
        public virtual void set_name(String name, String lang = Model.MultiLanguageText.DefaultLang_str)
        {
            String n;
            if (name != null && name.Length > 0)
            {
                int length = Math.Min(50, name.Length);
                n = name.Substring(0, length);
            }
            else if (name != null && name.Length == 0)
            { n = name; }
            else
            { n = ""; }
            this.name = n;
        }
        /// <summary>
        /// Descriptions are cut to at most 30 characters. Unlike the name, a null description stays
        /// null here.
        /// </summary>
        public virtual void set_description(String description)
        {
            String n;
            if (description != null && description.Length > 0)
            {
                int length = Math.Min(30, description.Length);
                n = description.Substring(0, length);
            }
            else
            { n = description; }
            this.description = n;
        }
        private void set_communicationEnabled(Boolean communicationEnabled)
        {
            this.communicationEnabled = communicationEnabled;
        }
        private void set_readEnabled(Boolean readEnabled)
        {
            this.readEnabled = readEnabled;
        }
        private void set_writeEnabled(Boolean writeEnabled)
        {
            this.writeEnabled = writeEnabled;
        }
        private void set_transmissionEnabled(Boolean transmissionEnabled)
        {
            this.transmissionEnabled = transmissionEnabled;
        }
        private void set_updateEnabled(Boolean updateEnabled)
        {
            this.updateEnabled = updateEnabled;
        }
        private void set_transmissionPriority(EtecTransmissionPriority transmissionPriority)
        {
            this.transmissionPriority = transmissionPriority;
        }
        private void set_dataType(short dataType)
        {
            this.dataTypeMainIndex = dataType;
        }
        private void set_dataSubType(short dataSubtype)
        {
            this.dataTypeSubIndex = dataSubtype;
        }
        /// <summary>
        /// Rebuilds the list from the associations in enumeration order, with keys 0, 1, 2 and so
        /// on. Each address is stored as the text returned by `Format("")`.
        /// </summary>
        private void set_groupAddresses(Associations associations)
        {
            this.groupAddresses = new SortedList();
            this.groupAddresses.Clear();
            int ind_ga = 0;
            foreach (IAssociation association in (IAssociations)associations)
            {
                String ga = association.GroupAddress.Format("");
                this.groupAddresses.Add(ind_ga, ga);
                ind_ga++;
            }
        }
        /// <summary>
        /// Copies the values in the source's key order and renumbers them from 0. For example,
        /// source keys {3: a, 7: b} become {0: a, 1: b}.
        /// </summary>
        private void set_groupAddresses(SortedList groupAddresses)
        {
            this.groupAddresses = new SortedList();
            this.groupAddresses.Clear();
            int ind_ga;
            foreach (String ga in groupAddresses.Values)
            {
                ind_ga = this.groupAddresses.Count;
                this.groupAddresses.Add(ind_ga, ga);
            }
        }

    }
}
