using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using EIBA.Hawk.Utils;
using JaldeLor;
using EIBA;

namespace JaldeLor.Model
{
    /// <summary>
    /// Base device record. Its index is taken from the owning settings when it is created, so a new
    /// device gets the lowest free index.
    /// </summary>
    [Serializable]
    public class SettingDevice
    {
        public Settings settings;
        public string name;
        public string originalFullName;
        public short index;
        public bool waitForIntegrity;
        public bool knxEnoIsMainlyActive;
        public bool isIntesis;
        public bool[] rpsInvertedFlags;
        public SortedList listOfEEPs;
        public string familyName; //ENrg, EnOcean, etc. It is just informational
        /// <summary>
        /// Held in 10-second ticks and clamped to 0 through 255. For example, 255 × 10 = 2550 s,
        /// which is 42.5 minutes.
        /// </summary>
        private byte periodicKNXsending_reloadVal = 0;      //255 = Max. ==> 255x10= 2550 seconds ===>   42,5 mins
        private byte periodicENOsending_currVal = 0;        //255 = Max. ==> 255x10= 2550 seconds ===>   42,5 mins
        public bool hide_periodicKNXsending_userControl = false;

        public SettingDevice(Settings settings, string originalFullName, string customName, bool knxEnoIsMainlyActive, bool isIntesis)
        {
            this.settings = settings;
            this.name = customName;
            this.originalFullName = originalFullName;
            this.waitForIntegrity = false;
            this.knxEnoIsMainlyActive = knxEnoIsMainlyActive;
            this.isIntesis = isIntesis;           
            this.index = settings.getFirstAvailableDeviceIndex();
            this.rpsInvertedFlags = new bool[5];
            this.listOfEEPs = new SortedList();
        }

        /// <summary>
        /// The name says ENO, but this reads the same reload field as the KNX sending period. The
        /// result in seconds is ticks × 10.
        /// </summary>
        public int get_periodicENOsending_reloadVal_inSeconds()
        {
            return (periodicKNXsending_reloadVal * 10);
        }

        public byte get_periodicENOsending_reloadVal_in10secondTics()
        {
            return periodicKNXsending_reloadVal;
        }

        public byte get_periodicENOsending_currVal_in10secondTics()
        {
            return periodicENOsending_currVal;
        }

        /// <summary>
        /// Converts seconds to whole ticks by integer division, so 25 s becomes 2 ticks and
        /// anything under 10 s becomes 0. Every call also resets the current countdown to a random
        /// value.
        /// </summary>
        public void set_periodicENOsending_reloadVal_inSeconds(int seconds)
        {
            int reloadVal_in10SecondTics = seconds / 10;
            if (!(reloadVal_in10SecondTics < 255)) this.periodicKNXsending_reloadVal = 255; else if (!(reloadVal_in10SecondTics > 0)) this.periodicKNXsending_reloadVal = 0; else this.periodicKNXsending_reloadVal = (byte)reloadVal_in10SecondTics;
            randomisePeriodicENOsending_currVal();
        }

        //The idea of this randomisation is making more softly de parallelism of events. This way, the burstiness of activity resulting of many periodic actions starting at the same moment is reduced.
        private void randomisePeriodicENOsending_currVal()
        {
            Random rand = new Random();
            // Random.Next(n) returns 0 to n-1, so the countdown lands in 1 to n. For example, a
            // reload of 6 gives 1 to 6 ticks. With a reload of 0, Next(0) returns 0, so the
            // countdown becomes 1.
            int valueToRestToRealVal = rand.Next(this.periodicKNXsending_reloadVal) + 1;
            this.periodicENOsending_currVal = (byte)valueToRestToRealVal;
        }
    }
    /// <summary>
    /// Per-channel RX state: 4 data bytes, a status byte and 3 flag sets. The rorg, func and type
    /// arguments are not stored.
    /// </summary>
    [Serializable]
    public class SettingRXchannelData
    {
        public byte[] data;
        public Byte status;
        public Flags[] flags;
        public bool _new;
        public SettingRXchannelData(byte rorg, byte func, byte type)
        {
            this._new = false;
            this.data = new byte[4];
            for (int i = 0; i < data.Length; i++) data[i] = 0;
            this.flags = new Flags[3]; for (int i = 0; i < flags.Length; i++) flags[i] = new Flags();
        }

        /// <summary>
        /// Compares the new flag, data bytes, flags and status. A null argument, an object of
        /// another type, or any exception gives false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            try
            {
                SettingRXchannelData chData;
                try
                {
                    chData = (SettingRXchannelData)obj;
                }
                catch
                {
                    return false;
                }

                if (chData == null)
                {
                    return false;
                }

                if (Settings.xorNulls(this, chData))
                {
                    return false;
                }

                if (Settings.andNulls(this, chData))
                {
                    return true;
                }

                if (!_new.Equals(chData._new))
                {
                    return false;
                }
                if (!Settings.compareByteArray(data, chData.data))
                {
                    return false;
                }
                if (!compareFlagsArray(flags, chData.flags))
                {
                    return false;
                }
                if (!status.Equals(chData.status))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Two null arrays count as equal and a single null array does not. Otherwise the arrays
        /// must have the same length and equal elements position by position.
        /// </summary>
        public bool compareFlagsArray(Flags[] fa1, Flags[] fa2)
        {
            if (Settings.xorNulls(fa1, fa2))
            {
                return false;
            }
            else if (Settings.andNulls(fa1, fa2))
            {
                return true;
            }
            else
            {
                if (!fa1.Length.Equals(fa2.Length))
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < fa1.Length; i++)
                    {
                        if (!fa1[i].Equals(fa2[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }
    }
    /// <summary>
    /// Base channel. absolutIndex is its slot within its direction, and settings code searches for
    /// it by that value. Every channel is created with 5 chip ID slots, and maxChipIDs controls how
    /// many of them are in use.
    /// </summary>
    [Serializable]
    public class SettingChannel
    {
        public const int totalChipIDs = 5;
        public const int totalLogicFields = 3;
        public Settings settings;
        public bool directionKNXtoENO;
        public SettingEEP eep;
        public String name;
        public short absolutIndex;
        public SettingRXchannelData defaultRXchannelData;
        public SettingTXchannelData defaultTXchannelData;
        public SettingRXchannelData RXchannelData;
        public SettingTXchannelData TXchannelData;
        public SortedList<int, SettingEEPField> listOfFields;              //Settings that modify the standard EnOcean EEPs
        public byte maxChipIDs;                                                    //Indicates the number of ChipIDs are managed. If this is smaller than the max.(5) then devAddress and deviceStatus become functional fields.
        public SettingChipID[] chipIDs;
        public SettingLogicField[] logicFields;
        public SortedList listOf_comObjs;


        public bool createdAfterLastFlush = true;                        //Indicates if the channel has been created (or copied) after the last flush to the freezer
        public bool chipIDsMustBeTransferred = true;

        public SettingChannel(Settings settings, bool directionKNXtoENO, SettingEEP eep, string name, short absolutIndex)
        {
            this.settings = settings;
            this.directionKNXtoENO = directionKNXtoENO;
            this.absolutIndex = absolutIndex;
            this.eep = eep;
            this.name = name;

            // The default and working copies are separate objects, so editing one does not change
            // the other.
            this.defaultRXchannelData = new SettingRXchannelData(eep.rorg, eep.func, eep.type);
            this.defaultTXchannelData = new SettingTXchannelData(eep.rorg, eep.func, eep.type);
            this.RXchannelData = new SettingRXchannelData(eep.rorg, eep.func, eep.type);
            this.TXchannelData = new SettingTXchannelData(eep.rorg, eep.func, eep.type);

            this.listOfFields = new SortedList<int, SettingEEPField>();
            this.chipIDs = new SettingChipID[SettingChannel.totalChipIDs];
            for (int i = 0; i < this.chipIDs.Length; i++)
            {
                this.chipIDs[i] = new SettingChipID();
            }

            this.listOf_comObjs = new SortedList();

            createdAfterLastFlush = true;
            chipIDsMustBeTransferred = true;
        }

        /// <summary>
        /// Only active communication objects are counted.
        /// </summary>
        public virtual short get_usedCOs()
        {
            short counter = 0;
            foreach (SettingComObj co in this.listOf_comObjs.Values)
            {
                if (co.isActive())
                {
                    counter++;
                }
            }
            return counter;
        }
    }
}
