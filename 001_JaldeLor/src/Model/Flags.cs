/*
 * Serializable set of five boolean flags, all false when created, whose equality is decided by
 * comparing the flag arrays.
 */
using System;

namespace JaldeLor.Model
{
    [Serializable]
    public class Flags
    {

        bool[] values;

        public Flags()
        {
            values = new bool[5];

            for (int i = 0; i < values.Length; i++)
            {
                values[i] = false;
            }
        }

        /// <summary>
        /// Exposes the array itself, so callers can change flags in place or replace the array with
        /// one of any length.
        /// </summary>
        public bool[] Values
        {
            get
            {
                return values;
            }
            set
            {
                values = value;
            }
        }


        /// <summary>
        /// Returns false for anything that is not a Flags instance, for null, or when
        /// Settings.compareBoolArray reports a difference. Any exception thrown during the
        /// comparison also yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                Flags item;

                try
                {
                    item = (Flags)obj;
                }
                catch
                {
                    return false;
                }

                if (item == null)
                {
                    return false;
                }

                if (Settings.xorNulls(this, item))
                {
                    return false;
                }

                if (Settings.andNulls(this, item))
                {
                    return true;
                }

                if (!Settings.compareBoolArray(values, item.values))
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
    }
}
