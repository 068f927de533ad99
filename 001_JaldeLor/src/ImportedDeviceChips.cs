/*
 * Holds one imported device's description as plain get/set properties with no validation or
 * cross-checks, so any combination of values can be stored.
 */
using System;

namespace JaldeLor
{
    public class ImportedDeviceChips
    {

        /// <summary>
        /// Both DeviceNum and DeviceId exist as separate integers; nothing here ties one to the
        /// other.
        /// </summary>
        private int deviceNum;
        public int DeviceNum { get { return this.deviceNum; } set { this.deviceNum = value; } }

        private string deviceName;
        public string DeviceName { get { return this.deviceName; } set { this.deviceName = value; } }

        private bool isUnidirectional;
        public bool IsUnidirectional { get { return this.isUnidirectional; } set { this.isUnidirectional = value; } }

        private bool isActive;
        public bool IsActive { get { return this.isActive; } set { this.isActive = value; } }
        private int deviceId;
        public int DeviceId { get { return this.deviceId; } set { this.deviceId = value; } }
        /// <summary>
        /// Five separate chip id strings; nothing in this class relates them to MaxNumChips or
        /// keeps unused slots empty.
        /// </summary>
        private string chipID1;
        public string ChipID_1 { get { return this.chipID1; } set { this.chipID1 = value; } }
        private string chipID2;
        public string ChipID_2 { get { return this.chipID2; } set { this.chipID2 = value; } }
        private string chipID3;
        public string ChipID_3 { get { return this.chipID3; } set { this.chipID3 = value; } }
        private string chipID4;
        public string ChipID_4 { get { return this.chipID4; } set { this.chipID4 = value; } }
        private string chipID5;
        public string ChipID_5 { get { return this.chipID5; } set { this.chipID5 = value; } }
        private int maxNumChips;
        public int MaxNumChips { get { return this.maxNumChips; } set { this.maxNumChips = value; } }
        /// <summary>
        /// Rorg, Func and Type are single bytes, so each is limited to 0 to 255.
        /// </summary>
        private byte rorg;
        public byte Rorg { get { return this.rorg; } set { this.rorg = value; } }
        private byte func;
        public byte Func { get { return this.func; } set { this.func = value; } }
        private byte type;
        public byte Type { get { return this.type; } set { this.type = value; } }
    }
}
