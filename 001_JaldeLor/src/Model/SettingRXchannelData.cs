/*
 * Holds a serializable record of four data bytes, a status byte, three Flags objects and a _new
 * marker, and compares two records member by member. The constructor always sets up those fixed
 * sizes. Equals relies on Settings helpers for the null checks and the byte comparison, and on
 * compareFlagsArray for the flags.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingRXchannelData
    {
        public byte[] data = null;
        public byte status = 0;
        public Flags[] flags = null;

        public bool _new = false;

        //Initialisierung
        public SettingRXchannelData(byte rorg, byte func, byte type)
        {

            // Every new instance starts with _new false, four zero data bytes and three separate
            // Flags objects.
            _new = false;
            //Initialisierung für 4Byte Länge
            data = new byte[4];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = 0x00;
            }

            flags = new Flags[3];
            for (int i = 0; i < flags.Length; i++)
            {
                flags[i] = new Flags();
            }
        }

        public override bool Equals(object obj)
        {
            try
            {
                SettingRXchannelData myTarget;
                try
                {
                    myTarget = (SettingRXchannelData)obj;
                }
                catch
                {
                    return false;
                }

                if (myTarget == null)
                    return false;

                if (Settings.xorNulls(this, myTarget))
                    return false;
                if (Settings.andNulls(this, myTarget))
                    return true;

                // All four members must match; an exception from any comparison, such as a null
                // entry inside flags, is caught below and gives false.
                if (!this._new.Equals(myTarget._new))
                    return false;

                if (!Settings.compareByteArray(this.data, myTarget.data))
                    return false;

                if (!compareFlagsArray(this.flags, myTarget.flags))
                    return false;

                if (!this.status.Equals(myTarget.status))
                    return false;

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
        /// After the null checks, lengths must match and each pair is compared with Equals in
        /// order, stopping at the first difference; called directly, a null element in fa1 throws.
        /// </summary>
        public bool compareFlagsArray(Flags[] fa1, Flags[] fa2)
        {
            if (Settings.xorNulls(fa1, fa2))
                return false;
            if (Settings.andNulls(fa1, fa2))
                return true;
            if (!fa1.Length.Equals(fa2.Length))
                return false;
            for (int i = 0; i < fa1.Length; i++)
            {
                if (!fa1[i].Equals(fa2[i]))
                    return false;
            }
            return true;
        }
    }
}
