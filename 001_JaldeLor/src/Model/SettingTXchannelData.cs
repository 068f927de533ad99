/*
 * Serializable transmit-channel data made of a four-byte data array and a status byte. The
 * constructor zeroes the data and sets status to 0x20 only for RPS with func 0x10 and type 0x00;
 * for every other profile, status keeps the default 0. Equals compares the data bytes and the
 * status through Settings helpers.
 */
using System;


namespace JaldeLor.Model
{
    [Serializable]
    public class SettingTXchannelData
    {
        public byte[] data;
        public byte status;

        public SettingTXchannelData(byte rorg, byte func, byte type)
        {
            data = new byte[4];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = 0;
            }

            // All three bytes must match; for example, RPS with func 0x10 and type 0x01 leaves
            // status at 0.
            if (rorg.Equals(Constants.RPS) && func.Equals(0x10) && type.Equals(0x00))
            {
                status = 0x20;
            } //if (rorg.Equals(Constants.RPS) && func.Equals(0x10) && type.Equals(0x00))
        } //public SettingTXchannelData(byte rorg, byte func, byte type)

        public override bool Equals(Object obj)
        {
            try
            {
                SettingTXchannelData sett;
                try
                {
                    // A cast to an unrelated type throws InvalidCastException, which is turned
                    // into false.
                    sett = (SettingTXchannelData)obj;
                }
                catch
                {
                    return false;
                }
                
                if (sett == null)
                {
                    return false;
                }
                if (Settings.xorNulls(this, sett)) { return false; }//one is null other is not
                if (Settings.andNulls(this, sett)) { return true; }//both are null
                
                // Data arrays are compared byte by byte through Settings.compareByteArray before
                // the status byte is checked.
                if (!Settings.compareByteArray(data, sett.data)) { return false; }
                if (!status.Equals(sett.status)) { return false; }
                
                return true;
            }
            catch
            {
                return false;
            }
        } //public override bool Equals(Object obj)


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
