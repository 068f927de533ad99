/*
 * Serializable settings record for one profile, identified by the rorg, func and type bytes
 * together with a name and a short index. It also holds optional RX and TX channel slots, a
 * retrigger flag and a sorted list of groups keyed by int. The constructor stores only the
 * identifying values and the flag; the channels start null and the group list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace JaldeLor.Model
{
    [Serializable]
    public class SettingEEP
    {
        //derived data
        public byte rorg;
        public byte func;
        public byte type;
        public string name;
        public short index;

        /// <summary>
        /// Null after construction; code reading either channel must handle null.
        /// </summary>
        public SettingChannel rxChannel;
        public SettingChannel txChannel;

        //configuration data
        public bool retriggerTXchan;
        /// <summary>
        /// SortedList keeps groups in key order; adding a key that already exists throws
        /// ArgumentException.
        /// </summary>
        public SortedList<int, SettingGroup> groups; //GUI independent


        public SettingEEP
                                   (
                                    string name
                                   , short index
                                   , byte rorg, byte func, byte type
                                   , bool retriggerTXchan
                                   )
        {
            //--------------------
            // store values from first paramater constructors
            //--------------------
            this.rorg = rorg;
            this.func = func;
            this.type = type;
            this.name = name;
            this.index = index;
            this.retriggerTXchan = retriggerTXchan;
            //do not store derived data

            //--------------------
            // initialize other parameters
            //--------------------
            this.rxChannel = null;
            this.txChannel = null;
            this.groups = new SortedList<int, SettingGroup>();
        }
    }
}
