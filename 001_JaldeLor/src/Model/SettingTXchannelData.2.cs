using System;

namespace JaldeLor.Model
{
    /// <summary>
    /// Serializable settings of one transmit channel: four data bytes and one status byte.
    /// </summary>
    [Serializable]
    public class SettingTXchannelData
    {
        public byte[] data;
        public byte status;

        /// <summary>
        /// data is always four zero bytes; status is 32 only for the F6-10-00 profile and stays 0
        /// for any other.
        /// </summary>
        public SettingTXchannelData(byte rorg, byte func, byte type)
        {
            this.data = new byte[4];
            for (int i = 0; i < this.data.Length; i++)
                this.data[i] = 0;
            if (rorg.Equals((byte)0xF6) && func.Equals((byte)0x10) && type.Equals((byte)0x00))
            {
                this.status = 32;
            }
        }
        /// <summary>
        /// Equal when data bytes and status match; a failed cast, null or any exception gives
        /// false.
        /// </summary>
        public override bool Equals(object obj) {
            try {
                SettingTXchannelData o;
                try {
                    o = (SettingTXchannelData)obj;
                } catch {return false;}         // Error casting obj, note it could be E_NOINTERFACE

                if (object.ReferenceEquals(o, null)) {
                    return false;
                }

                else if (Settings.xorNulls(this, o)) {
                    return false;
                }

                else if (Settings.andNulls(this, o)) {
                    return true;
                }

                if (!(Settings.compareByteArray(this.data, o.data))) return false;
                if (!(this.status.Equals(o.status))) return false;

                return true;
            }
            catch {return false;}
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
