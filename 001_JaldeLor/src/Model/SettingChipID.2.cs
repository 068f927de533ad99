/*
 * Serializable setting holding one four-byte chip ID and whether it is in use; a new instance is
 * unused and all four bytes are zero.
 */
using System;


namespace JaldeLor.Model
{
    [Serializable]
    public class SettingChipID
    {
        private bool used;
        private byte[] bytes;

        public const int BytesPerChipID = 4;

        public SettingChipID()
        {
            used = false;
            bytes = new byte[BytesPerChipID];
            for(int i=0;i<bytes.Length;i++)
            {
                bytes[i] = 0x00;
            }
        }

        public bool Used
        {
            get { return used; }
            set { used = value; }
        }

        /// <summary>
        /// Returns the stored array itself, so writing into it changes this setting.
        /// </summary>
        public byte[] Bytes
        {
            get { return bytes; }
            set { bytes = value; }
        }

    }
}
