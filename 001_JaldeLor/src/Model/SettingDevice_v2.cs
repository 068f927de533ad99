/*
 * Holds one device's configuration: names, an index taken from the owning settings when
 * constructed, role flags, five RPS inversion flags, a sorted EEP list and a periodic-sending
 * timer counted in 10-second tics. The reload value is set in seconds and clamped to a byte. Every
 * set also draws a random starting count for the countdown.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using EIBA.Hawk.Utils;
using JaldeLor;
using EIBA;

namespace JaldeLor.Model
{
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
        /// <summary>
        /// Alias for isIntesis: both names read and write the same field.
        /// </summary>
        public bool isJalvirix { get { return isIntesis; } set { isIntesis = value; } }
        public bool[] rpsInvertedFlags;
        public SortedList listOfEEPs;
        public string familyName; //ENrg, EnOcean, etc. It is just informational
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
            // Asks the owning settings for its lowest free device index, so settings cannot be
            // null here.
            this.index = settings.getFirstAvailableDeviceIndex();
            // One flag per RPS slot, five slots, all false at creation.
            this.rpsInvertedFlags = new bool[5];
            this.listOfEEPs = new SortedList();
        }

        public int get_periodicENOsending_reloadVal_inSeconds()
        {
            // Tics times ten: the maximum of 255 gives 2550 seconds.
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

        public void set_periodicENOsending_reloadVal_inSeconds(int seconds)
        {
            int reloadVal_in10SecondTics = seconds / 10;
            // Keeps whole tics clamped to 0..255: 300 s gives 30, 5000 s gives 500 and is stored
            // as 255, and 5 s or any negative value gives 0.
            if (!(reloadVal_in10SecondTics < 255)) this.periodicKNXsending_reloadVal = 255; else if (!(reloadVal_in10SecondTics > 0)) this.periodicKNXsending_reloadVal = 0; else this.periodicKNXsending_reloadVal = (byte)reloadVal_in10SecondTics;
            randomisePeriodicENOsending_currVal();
        }

        //The idea of this randomisation is making more softly de parallelism of events. This way, the burstiness of activity resulting of many periodic actions starting at the same moment is reduced.
        private void randomisePeriodicENOsending_currVal()
        {
            Random rand = new Random();
            // Next(n) yields 0 to n-1, so the start lands in 1..reload; a reload of 30 gives 1 to
            // 30, and a reload of 0 gives 1.
            int valueToRestToRealVal = rand.Next(this.periodicKNXsending_reloadVal) + 1;
            this.periodicENOsending_currVal = (byte)valueToRestToRealVal;
        }
    }
}
