/*
 * Holds the editable configuration of one communication object in a channel: name, data point
 * type, descriptions, flags, priority, group addresses, its fixed index, its ETS index and a
 * periodic action timer. Most setters take the configuration dialog, change the field only when
 * the value differs, and log through write_stdout_line, which prefixes the channel direction and
 * indices. Enabling or disabling asks the owning Settings to recompute the ETS indices, and
 * disabling also drops the group addresses. copy_properties_from transfers the user-editable
 * values of a SettingComObj_v2 through the same logging setters.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using EtecDOM = EIBA.Interop.EtecDOM;
using System.Collections.Generic;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingComObj
    {
        //enhanced
        Settings settings;
        // memory
        SettingChannel ch;
        /// <summary>
        /// Changed only through enable and disable, so that the ETS indices get recomputed.
        /// </summary>
        bool active;
        bool defaultActive;
        string name;
        SettingDPT dpt;
        string description;
        string longDescripion;
        bool communicationEnabled;
        bool readEnabled;
        bool writeEnabled;
        bool transmissionEnabled;
        bool updateEnabled;
        EtecDOM.EtecTransmissionPriority transmissionPriority;
        /// <summary>
        /// Group address texts keyed by their insertion position 0, 1, 2 and so on, as assigned in
        /// add_groupAddress.
        /// </summary>
        SortedList groupAddresses;
        // static
        short index;                        //affect once on init
        short realETSindex;                 //is replaced, by only modifying the param-block
        SettingConversion conversion;
        //enhanced
        byte periodicKNXaction_reloadVal = 0;
        /// <summary>
        /// Current value in 10-second ticks, restarted at random between 1 and the reload value
        /// whenever the period is set.
        /// </summary>
        byte periodicKNXaction_currVal = 0;

        //enhanced
        public SettingFunctionParameterUserControl[] userControls;
        /// <summary>
        /// Null until other code assigns it; the constructor leaves it unset.
        /// </summary>
        public SettingSubSubGroup subSubGroup;

        public SettingComObj(Settings settings, SettingChannel ch, bool active, bool defaultActive, string name, SettingDPT dpt, short index, short realETSindex,
                                string description, string longDescription, SettingConversion conversion,
                                bool commEna = true, bool readEna = true, bool writeEna = true, bool transEna = true, bool updEna = true,
                                EtecDOM.EtecTransmissionPriority transPri = EtecDOM.EtecTransmissionPriority.ETS_PRIO_LOW)
        {
            this.settings = settings;
            this.ch = ch;
            this.active = active;
            this.defaultActive = defaultActive;
            this.name = name;
            this.dpt = dpt;
            this.index = index;
            this.realETSindex = realETSindex;
            this.description = description;
            this.longDescripion = longDescription;
            communicationEnabled = commEna;
            readEnabled = readEna;
            writeEnabled = writeEna;
            transmissionEnabled = transEna;
            updateEnabled = updEna;
            transmissionPriority = transPri;
            groupAddresses = new SortedList();
            this.conversion = conversion;

            // Starts as an empty array rather than null.
            userControls = new SettingFunctionParameterUserControl[0];
            subSubGroup = null;
        }

        /// <summary>
        /// Both null means equal. Otherwise the counts must match and each value of the current
        /// list must sit under the same key in the previous one. The key is taken from the first
        /// occurrence of the value, and GetByIndex throws when the previous list lacks that key.
        /// </summary>
        public static bool compareGroupAddresses(SortedList curr_list, SortedList prev_list)
        {
            object curr_key;
            string prev_value;

            if (Settings.xorNulls(curr_list, prev_list))
            {
                return false;
            }
            else if (Settings.andNulls(curr_list, prev_list))
            {
                return true;
            }
            else
            {
                if (!curr_list.Values.Count.Equals(prev_list.Values.Count)) return false;

                foreach (string curr_value in curr_list.Values)
                {
                    curr_key = curr_list.GetKey(curr_list.IndexOfValue(curr_value));
                    prev_value = (string)prev_list.GetByIndex(prev_list.IndexOfKey(curr_key));

                    if (curr_value == null) return false;
                    if (!curr_value.Equals(prev_value)) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Prefixes each log line with txCh (KNX to ENO) or rxCh, the channel index and the object
        /// index, for example (txCh #2, co #5) It has been enabled.
        /// </summary>
        public void write_stdout_line(configuration dialog, string msg)
        {
            string dir;

            if (ch.directionKNXtoENO) dir = "txCh";
            else dir = "rxCh";

            dialog.write_stdout_line("(" + dir + " #" + ch.absolutIndex + ", co #" + index.ToString() + ") " + msg);
        }

        /// <summary>
        /// Activation goes through enable or disable so that the ETS index recomputation still
        /// runs. The data point type and the conversion are not copied.
        /// </summary>
        public void copy_properties_from(configuration dialog, SettingComObj_v2 co_ori)
        {
            if (co_ori.isActive()) enable(dialog);
            else disable(dialog);
            set_name(dialog, co_ori.get_name());
            // data type defined by adapter, it's not modifiable
            set_description(dialog, co_ori.get_description());
            set_communicationEnabled(dialog, co_ori.get_communicationEnabled());
            set_readEnabled(dialog, co_ori.get_readEnabled());
            set_writeEnabled(dialog, co_ori.get_writeEnabled());
            set_transmissionEnabled(dialog, co_ori.get_transmissionEnabled());
            set_transmissionPriority(dialog, co_ori.get_transmissionPriority());
            set_updateEnabled(dialog, co_ori.get_updateEnabled());
        }

        public virtual void set_name(configuration dialog, string name)
        {
            // Names of up to 20 characters are accepted; longer ones throw before anything
            // changes.
            if (name.Length > 20)
            {
                throw new Exception("Name is too long (max: " + 20.ToString() + "characters)");
            }

            this.name = name;

            write_stdout_line(dialog, "It has been renamed to \"" + this.name + "\".");
        }

        public void enable(configuration dialog)
        {
            // Returning when already active avoids a log line and a full ETS index recomputation.
            if (this.active) return;                            //saves iterations

            this.active = true;

            write_stdout_line(dialog, "It has been enabled.");

            settings.update_realETSindexs(dialog);
        }

        public void disable(configuration dialog)
        {
            if (!this.active) return;                           //saves iterations

            this.active = false;

            write_stdout_line(dialog, "It has been disabled.");

            // The group addresses are removed silently before the recomputation, since
            // clear_groupAddresses does not log.
            this.clear_groupAddresses(dialog);

            settings.update_realETSindexs(dialog);
        }

        public bool isActive()
        {
            return active;
        }

        public bool isDefaultActive()
        {
            return defaultActive;
        }

        public virtual string get_name()
        {
            return name;
        }

        /// <summary>
        /// Builds a tooltip such as [DPT_9.001 - 16bits] followed by the description. The sub index
        /// is padded to three digits, and bit is used only for a length of 1.
        /// </summary>
        public string get_tooltip_Dpt()
        {
            string main = this.get_dpt().mainIndex.ToString();
            string sub = this.get_dpt().subIndex.ToString();
            string length = this.get_dpt().lengthInBits.ToString();
            while (sub.Length < 3)
            {
                sub = "0" + sub;
            }
            if (this.get_dpt().lengthInBits == 1)
                length += "bit";
            else
                length += "bits";
            return " [DPT_" + main + "." + sub + " - " + length + "] " + this.get_description();
        }

        public virtual string get_description()
        {
            return description;
        }

        public virtual string get_longDescription()
        {
            // A null long description reads as an empty string.
            if (longDescripion == null) return "";
            else return longDescripion;
        }

        public virtual void set_description(configuration dialog, string description)
        {
            this.description = description;

            write_stdout_line(dialog, "Its description has been modified to \"" + description + "\".");
        }

        public short get_length()
        {
            return dpt.lengthInBits;
        }

        public SettingDPT get_dpt()
        {
            return dpt;
        }

        public SettingChannel get_channel()
        {
            return ch;
        }

        public SettingConversion get_conversion()
        {
            return conversion;
        }

        public void set_conversion(SettingConversion conversion)
        {
            this.conversion = conversion;
        }

        public short get_index()
        {
            return index;
        }

        public short get_realETSindex()
        {
            return realETSindex;
        }

        /// <summary>
        /// Logs only when the index really changes.
        /// </summary>
        public void set_realETSindex(configuration dialog, short realETSindex)
        {
            if (this.realETSindex != realETSindex)
            {
                this.realETSindex = realETSindex;

                write_stdout_line(dialog, "Its index (for ETS) has been modified to \"" + realETSindex + "\".");
            }
        }

        public EtecDOM.EtecTransmissionPriority get_transmissionPriority()
        {
            return transmissionPriority;
        }

        public void set_transmissionPriority(configuration dialog, EtecDOM.EtecTransmissionPriority transmissionPriority)
        {
            if (this.transmissionPriority != transmissionPriority)
            {
                this.transmissionPriority = transmissionPriority;

                write_stdout_line(dialog, "Transmission priority has been set to " + transmissionPriority.ToString() + ".");
            }
        }

        public bool get_communicationEnabled()
        {
            return this.communicationEnabled;
        }

        public void set_communicationEnabled(configuration dialog, bool communicationEnabled)
        {
            if (this.communicationEnabled != communicationEnabled)
            {
                this.communicationEnabled = communicationEnabled;

                write_stdout_line(dialog, "Communication flag has ben set to " + communicationEnabled.ToString() + ".");
            }
        }

        public bool get_readEnabled()
        {
            return this.readEnabled;
        }

        public void set_readEnabled(configuration dialog, bool readEnabled)
        {
            if (this.readEnabled != readEnabled)
            {
                this.readEnabled = readEnabled;

                write_stdout_line(dialog, "Read flag has ben set to " + readEnabled.ToString() + ".");
            }
        }

        public bool get_writeEnabled()
        {
            return this.writeEnabled;
        }

        public void set_writeEnabled(configuration dialog, bool writeEnabled)
        {
            if (this.writeEnabled != writeEnabled)
            {
                this.writeEnabled = writeEnabled;

                write_stdout_line(dialog, "Write flag has ben set to " + writeEnabled.ToString() + ".");
            }
        }

        public bool get_transmissionEnabled()
        {
            return transmissionEnabled;
        }

        public void set_transmissionEnabled(configuration dialog, bool transmissionEnabled)
        {
            if (this.transmissionEnabled != transmissionEnabled)
            {
                this.transmissionEnabled = transmissionEnabled;

                write_stdout_line(dialog, "Transmission flag has ben set to " + transmissionEnabled.ToString() + ".");
            }
        }

        /// <summary>
        /// Overload without a dialog that changes the flag without logging, as the periodic setter
        /// needs.
        /// </summary>
        public void set_transmissionEnabled(bool transmissionEnabled)
        {
            if (this.transmissionEnabled != transmissionEnabled)
            {
                this.transmissionEnabled = transmissionEnabled;
            }
        }

        public bool get_updateEnabled()
        {
            return updateEnabled;
        }

        public void set_updateEnabled(configuration dialog, bool updateEnabled)
        {
            if (this.updateEnabled != updateEnabled)
            {
                this.updateEnabled = updateEnabled;

                write_stdout_line(dialog, "Update flag has ben set to " + updateEnabled.ToString() + ".");
            }
        }

        /// <summary>
        /// Silent counterpart of the logging update setter, also used by the periodic setter.
        /// </summary>
        public void set_updateEnabled(bool updateEnabled)
        {
            if (this.updateEnabled != updateEnabled)
            {
                this.updateEnabled = updateEnabled;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller bypass the logging in
        /// add_groupAddress.
        /// </summary>
        public SortedList get_groupAddresses()
        {
            return groupAddresses;
        }

        /// <summary>
        /// Keeps only the text before the first space, so 1/2/3 Kitchen light is stored as 1/2/3.
        /// The key is the current count, giving keys 0..n-1 while entries are only added or
        /// cleared. The same address can be added twice.
        /// </summary>
        public void add_groupAddress(configuration dialog, string groupAddress)
        {
            string stripedGroupAddress = groupAddress;
            int groupNameIndex = groupAddress.IndexOf(' ');

            if (groupNameIndex >= 0)
                stripedGroupAddress = groupAddress.Substring(0, groupNameIndex);

            int key = groupAddresses.Count;

            groupAddresses.Add(key, stripedGroupAddress);

            write_stdout_line(dialog, "Group address \"" + stripedGroupAddress + "\" has been added.");
        }

        public void clear_groupAddresses(configuration dialog)
        {
            groupAddresses.Clear();
        }

        /// <summary>
        /// Converts ticks to seconds: 12 ticks give 120.
        /// </summary>
        public int get_periodicKNXaction_reloadVal_inSeconds()
        {
            return (this.periodicKNXaction_reloadVal * 10);
        }

        public byte get_periodicKNXaction_reloadVal_in10SecondTics()
        {
            return (this.periodicKNXaction_reloadVal);
        }

        public byte get_periodicKNXaction_currVal_in10SecondTics()
        {
            return (this.periodicKNXaction_currVal);
        }

        /// <summary>
        /// Stores the period in 10-second ticks, truncating and clamping to one byte: 125 s gives
        /// 12, 5000 s gives 255 (2550 s), and negative values give 0. On KNX-to-ENO channels,
        /// transmission and update are switched on exactly when the period is nonzero, without
        /// logging. The current value is then restarted.
        /// </summary>
        public void set_periodicKNXaction_reloadVal_inSeconds(int periodicKNXactionInSeconds)
        {
            int periodicKNXactionIn10SecondIntervals = periodicKNXactionInSeconds / 10;

            if (periodicKNXactionIn10SecondIntervals >= 0xFF)
            {
                periodicKNXaction_reloadVal = 0xFF;
            }
            else if (periodicKNXactionIn10SecondIntervals <= 0x0)
            {
                periodicKNXaction_reloadVal = 0x00;
            }
            else
            {
                periodicKNXaction_reloadVal = (byte)periodicKNXactionIn10SecondIntervals;
            }

            if (get_channel().directionKNXtoENO == true)
            {
                bool val = false;

                if (get_periodicKNXaction_reloadVal_inSeconds() != 0)
                {
                    val = true; ;
                }

                set_transmissionEnabled(val);
                set_updateEnabled(val);
            }

            randomize_periodicKNXaction_currVal();
        }

        /// <summary>
        /// Random.Next(n) returns 0..n-1, so a reload of 12 gives 1..12, and a reload of 0 gives
        /// Next(0) = 0 and thus 1.
        /// </summary>
        private void randomize_periodicKNXaction_currVal()
        {
            Random rnd = new Random();
            int intVal = rnd.Next(this.periodicKNXaction_reloadVal) + 1;
            this.periodicKNXaction_currVal = (byte)intVal;
        }
    }
}
