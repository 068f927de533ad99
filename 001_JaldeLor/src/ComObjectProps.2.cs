using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using EIBA.Interop.EtecDOM;
using JaldeLor.Model;
using JaldeLor;

namespace JaldeLor
{
    /// <summary>
    /// Snapshot of one communication object's properties, built from the ETS object or from stored
    /// channel settings.
    /// </summary>
    public class ComObjectProps {
        private short number;
        private short length;
        private string name;
        private string description;
        private bool communicationEnabled;
        private bool readEnabled;
        private bool writeEnabled;
        private bool transmissionEnabled;
        private bool updateEnabled;
        private EtecTransmissionPriority transmissionPriority;
        private short dataTypeMainIndex;
        private short dataTypeSubIndex;
        private SortedList groupAddresses;

        // Constructor with communication object passed.
        public ComObjectProps(IDeviceCommunicationObject co) {
               set_number (co.CommunicationObjectNumber);
               // Stores the value converted by convert_dataTypeLength_to_sizeInBits, not the raw
               // CommunicationObjectLength.
               set_length(
                   CommunicationObjectFunctions.convert_dataTypeLength_to_sizeInBits(co.CommunicationObjectLength)
               );
               set_name(co.Name);
               set_description(co.Description);
               set_communicationEnabled(co.CommunicationEnabled);
               set_readEnabled(co.ReadEnabled);
               set_writeEnabled(co.WriteEnabled);
               set_transmissionEnabled(co.TransmissionEnabled);
               set_updateEnabled(co.UpdateEnabled);
               set_transmissionPriority(co.TransmissionPriority);
               // Data type and subtype are optional; when null, the index fields keep 0.
               if (!object.ReferenceEquals(co.EibDataType, null)) {
                    set_dataType(((EIBA.Interop.EtecDOM.IEibDataType)co.EibDataType).ID);
               }
               if (!object.ReferenceEquals(co.EibDataSubtype, null)) {
                   set_dataSubType(((EIBA.Interop.EtecDOM.IEibDataSubtype)co.EibDataSubtype).ID);
               }
               set_groupAddresses(co.Associations);
        }
        // Constructor with values passed.
        public ComObjectProps(
                                    SettingDevice_v2 dev,
                                    SettingChannel_v2 ch,
                                    SettingComObj_v2 co) {
               set_length(co.get_length());

               string aux_str;
               // The device index is zero-based and is shown one-based, padded to two digits:
               // index 0 gives "N01 ", 9 gives "N10 ", 99 gives "N100 ".
               string index_with_0_str = (dev.index+1).ToString();      // ex.: "1"
               if (index_with_0_str.Length == 1) index_with_0_str = "0" + index_with_0_str;     // ex.: "01"

               // Start to build the Name
               aux_str = "N" + index_with_0_str + " ";
               // KNX-to-EnOcean channels get "Out_ ", the rest "In_ ", so a name reads like "N01
               // Out_ Switch" before the 50-character cut.
               if (ch.directionKNXtoENO)
               {
                   aux_str = aux_str + "Out_ ";
               }
               else
               {
                   aux_str = aux_str + "In_ ";
               }

               set_name ( aux_str + co.get_name() );
               set_description(co.get_description());
               set_communicationEnabled(co.get_communicationEnabled());
               set_readEnabled(co.get_readEnabled());
               set_writeEnabled(co.get_writeEnabled());
               set_transmissionEnabled(co.get_transmissionEnabled());
               set_updateEnabled(co.get_updateEnabled());
               set_transmissionPriority(co.get_transmissionPriority());
               set_dataType(co.get_dpt().mainIndex);
               set_dataSubType(co.get_dpt().subIndex);
               set_groupAddresses(co.get_groupAddresses());
        }

        // Getters
        public short get_number() {
            return number;
        }
        public short get_length() {
            return length;
        }
        public virtual string get_name() {
            return name;
        }
        public virtual string get_description() {
            return description;
        }
        public bool get_transmissionEnabled() {
            return transmissionEnabled;
        }
        public bool get_readEnabled () {
            return readEnabled;
        }
        public bool get_writeEnabled() {
            return writeEnabled;
        }
        public bool get_communicationEnabled() {
            return communicationEnabled;
        }
        public bool get_updateEnabled() {
            return updateEnabled;
        }
        public EtecTransmissionPriority get_transmissionPriority() {
            return transmissionPriority;
        }
        public short get_dataTypeMainIndex() {
            return dataTypeMainIndex;
        }
        public short get_dataTypeSubIndex() {
            return dataTypeSubIndex;
        }
        public SortedList get_groupAddresses() {
            return groupAddresses;
        }
        // Setters
        private void set_number(short number)
        {
            this.number = number;
        }
        private void set_length(short length) {
            this.length = length;
        }
        /// <summary>
        /// Null or empty becomes ""; longer names keep their first 50 characters. lang is ignored
        /// here and used by overrides.
        /// </summary>
        public virtual void set_name(string name, string lang = "default") {
            string auxStr = "";
            if ( object.ReferenceEquals(name,null) || name.Length == 0) { 
                auxStr = "";
            } else {
                int order = Math.Min (50,name.Length);
                auxStr = name.Substring(0,order);
            }
            this.name = auxStr;
        }
        /// <summary>
        /// Cut to 30 characters; null and empty are stored as given, so null stays null.
        /// </summary>
        public virtual void set_description(string description) {
            string auxStr = "";
            if (!object.ReferenceEquals(description,null) && description.Length > 0) {
                int order = Math.Min (30,description.Length);
                auxStr = description.Substring(0,order);
            } else {
                auxStr = description;
            }
            this.description = auxStr;
        }
        private void set_communicationEnabled(bool communicationEnabled) {
            this.communicationEnabled = communicationEnabled;
        }
        private void set_readEnabled(bool readEnabled) {
            this.readEnabled = readEnabled;
        }
        private void set_writeEnabled(bool writeEnabled) {
            this.writeEnabled = writeEnabled;
        }
        private void set_transmissionEnabled(bool transmissionEnabled) {
            this.transmissionEnabled = transmissionEnabled;
        }
        private void set_updateEnabled(bool updateEnabled) {
            this.updateEnabled = updateEnabled;
        }
        private void set_transmissionPriority(EtecTransmissionPriority transmissionPriority) {
            this.transmissionPriority = transmissionPriority;
        }
        private void set_dataType(short dataType) {
            this.dataTypeMainIndex = dataType;
        }
        private void set_dataSubType(short dataSubtype) {
            this.dataTypeSubIndex = dataSubtype;
        }
        /// <summary>
        /// Keys are 0, 1, 2 and on, in the enumeration order of the associations; values are
        /// addresses formatted with Format("").
        /// </summary>
        private void set_groupAddresses(Associations associations) {
            this.groupAddresses = new SortedList ();
            this.groupAddresses.Clear();
            int number_aux = 0;
            IAssociation o;
            string str_aux;
            foreach (IAssociation IAssociation_object in associations) {
                    o = IAssociation_object;
                    str_aux = o.GroupAddress.Format("");
                    this.groupAddresses.Add(number_aux,str_aux);
                    number_aux++;
            }
        }
        /// <summary>
        /// Builds a new list with keys renumbered 0..n-1 in the source's key order, so gaps in the
        /// source keys are closed. Any non-string value throws InvalidCastException.
        /// </summary>
        private void set_groupAddresses(SortedList groupAddresses) {
            this.groupAddresses = new SortedList();
            this.groupAddresses.Clear();
            int number_aux_int;
            foreach (string groupAddress_str in groupAddresses.Values) {
                number_aux_int = this.groupAddresses.Count;
                this.groupAddresses.Add(number_aux_int, groupAddress_str);
            }
        }
    }
}
