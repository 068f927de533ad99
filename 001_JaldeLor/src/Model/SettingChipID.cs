/*
 * Serializable record for one chip ID: a used flag plus a byte array BytesPerChipID long, starting
 * unused and all zero.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingChipID
    {
        public const int BytesPerChipID = 4;
        private bool used;
        private Byte[] bytes;

        public SettingChipID()
        {
            used = false;
            bytes = new Byte[BytesPerChipID];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = 0;
            }
        }
        public bool Used
        {
            get { return used; }
            set { used = value; }
        }
        /// <summary>
        /// The setter stores whatever array it is given; nothing here checks its length.
        /// </summary>
        public Byte[] Bytes
        {
            get { return bytes; }
            set { bytes = value; }
        }
    }
}
