/*
 * Packs and unpacks bit fields inside a 32-bit parameter word built from the four parameter bytes
 * of a SettingComObj's conversion function, with parByte0 as the most significant byte. The base
 * class reads a field of lowDataSizeInBits bits at an offset counted from the top of that word,
 * and writes such a field, optionally repeating the write for every other target.
 * DropDownUserControl writes the value of a chosen list item, while TextBoxUserControl converts a
 * scaled number through LowHighLevelConversion and clamps it before writing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace JaldeLor.Model
{
    [Serializable]
    public class SettingFunctionParameterUserControl
    {
        public SettingComObj co = null;
        public string text = "";
        public int lowDataSizeInBits = 0;
        public DataType lowDataType = DataType.signed;
        public Target target = null;
        /// <summary>
        /// Further places that receive the same value when a write is made with
        /// mightApplyTo_otherTargets set.
        /// </summary>
        public Target[] otherTargets = null;

        public SettingFunctionParameterUserControl(SettingComObj co, string text, int lowDataSizeInBits, DataType lowDataType, Target target, Target[] otherTargets)
        {
            this.co = co;
            this.text = text;
            this.lowDataSizeInBits = lowDataSizeInBits;
            this.lowDataType = lowDataType;
            this.target = target;
            this.otherTargets = otherTargets;
        }

        public enum DataType
        {
            signed,
            unsigned
        }

        [Serializable]
        public class Target
        {
            public SettingComObj co = null;
            /// <summary>
            /// Position of the field's first bit, counted from the most significant bit of
            /// parByte0; a field fits only while offset plus size is at most 32.
            /// </summary>
            public int bitOffset_along_functionPars = 0;

            public Target(SettingComObj co, int bitOffset_along_functionPars)
            {
                this.co = co;
                this.bitOffset_along_functionPars = bitOffset_along_functionPars;
            }
        }

        /// <summary>
        /// Reads through the co field and the offset of target, and returns 0 when the field would
        /// run past bit 32. Example: bytes 0x12, 0x34, 0x56, 0x78 give 0x12345678; with offset 8
        /// and size 4 the mask 0x00FFFFFF leaves 0x00345678, and shifting right by 32 - 8 - 4 = 20
        /// returns 3.
        /// </summary>
        public virtual int get_target_lowLevelVal()
        {
            if (lowDataSizeInBits + target.bitOffset_along_functionPars <= 32)
            {
                int ret_val = 0;
                int tmp_par = co.get_conversion().function.parByte0 << 24;
                tmp_par += co.get_conversion().function.parByte1 << 16;
                tmp_par += co.get_conversion().function.parByte2 << 8;
                tmp_par += co.get_conversion().function.parByte3;

                int tmp_eva = (int)(0xffffffff >> (target.bitOffset_along_functionPars));
                tmp_par = tmp_par & tmp_eva;

                // The unsigned shift moves the field down to bit 0 and fills from the top with
                // zeros rather than copying the sign bit.
                ret_val = (int)((uint)tmp_par >> (32 - target.bitOffset_along_functionPars - lowDataSizeInBits));

                return ret_val;
            }
            return 0;
        }

        /// <summary>
        /// Writes into the co given as parameter, not the co field, so the same routine serves the
        /// main target and each other target; nothing is written when offset plus size exceeds 32.
        /// </summary>
        public virtual void set_target_lowLevelVal(SettingComObj co, int bitOffset_along_functionPars, string highLevelVal_text, int lowLevelVal, bool mightApplyTo_otherTargets)
        {
            if (lowDataSizeInBits + bitOffset_along_functionPars <= 32)
            {
                int in_uint = co.get_conversion().function.parByte0 << 24;
                in_uint += co.get_conversion().function.parByte1 << 16;
                in_uint += co.get_conversion().function.parByte2 << 8;
                in_uint += co.get_conversion().function.parByte3;

                // A BitArray built from an int numbers bits from the least significant, so index 0
                // is the lowest bit of parByte3 and index 31 the top bit of parByte0.
                BitArray in_bal = new BitArray(new int[] { in_uint });
                BitArray lowLevelVal_bal = new BitArray(new int[] { lowLevelVal });
                // Truncating keeps only the low lowDataSizeInBits bits, so larger values lose
                // their upper bits and a negative value is stored as its two's-complement pattern,
                // e.g. -1 in 4 bits as 1111.
                lowLevelVal_bal.Length = lowDataSizeInBits;

                for (int i = 0; i < lowLevelVal_bal.Length; i++)
                {
                    // Offset 8 and size 4 fill indices 20 to 23, the same bits
                    // get_target_lowLevelVal extracts for those numbers.
                    in_bal[32 - lowDataSizeInBits - bitOffset_along_functionPars + i] = lowLevelVal_bal[i];
                }

                byte[] func_pars_byte_array = new byte[4];
                // CopyTo puts the lowest eight bits into element 0, hence the reversed assignment
                // that puts element 3 back into parByte0.
                in_bal.CopyTo(func_pars_byte_array, 0);

                co.get_conversion().function.parByte0 = func_pars_byte_array[3];
                co.get_conversion().function.parByte1 = func_pars_byte_array[2];
                co.get_conversion().function.parByte2 = func_pars_byte_array[1];
                co.get_conversion().function.parByte3 = func_pars_byte_array[0];

                if (mightApplyTo_otherTargets && otherTargets.Length > 0)
                {

                    SettingComObj tmp_co = null;
                    for (int i = 0; i < otherTargets.Length; i++)
                    {
                        tmp_co = otherTargets[i].co;
                        // Passing false means each other target is written once and its call does
                        // not loop over the list again.
                        set_target_lowLevelVal(tmp_co, otherTargets[i].bitOffset_along_functionPars, highLevelVal_text, lowLevelVal, false);
                    }
                }

            }
        }

        [Serializable]
        public class DropDownUserControl : SettingFunctionParameterUserControl
        {
            public ListItem[] items;

            public DropDownUserControl(SettingComObj co, string text, int lowDataSizeInBits, DataType lowDataType, Target target, Target[] otherTargets, ListItem[] items)
                : base(co, text, lowDataSizeInBits, lowDataType, target, otherTargets)
            {
                this.items = items;
            }

            /// <summary>
            /// Compares only the lowest numUsedBits bits: 0x13 and 0x03 match for 4 bits but not
            /// for 5. More than 32 bits gives false, and zero or fewer bits gives true because the
            /// loop never runs.
            /// </summary>
            public static bool compare_lowLevelVals(int lowLevelVal1, int lowLevelVal2, int numUsedBits)
            {
                if (numUsedBits > 32)
                {
                    return false;
                }

                BitArray lowLevelVal1_bal = new BitArray(new int[] { lowLevelVal1 });
                BitArray lowLevelVal2_bal = new BitArray(new int[] { lowLevelVal2 });

                for (int i = 0; i < numUsedBits; i++)
                {
                    if (lowLevelVal1_bal[i] != lowLevelVal2_bal[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            public void set_target_val(SettingComObj co, int bitOffset_along_functionPars, int selectedIndex)
            {

                if (co == null)
                {
                    return;
                }
                // selectedIndex must be a valid index into items, otherwise the array access
                // throws; the item's text goes on as the high-level text and its value reaches the
                // other targets too.
                int lowLevelVal = items[selectedIndex].value;

                base.set_target_lowLevelVal(co, bitOffset_along_functionPars, items[selectedIndex].text, lowLevelVal, true);
            }

            [Serializable]
            public class ListItem
            {
                public int value;
                public string text;

                public ListItem(int val, string text)
                {
                    this.value = val;
                    this.text = text;
                }
            }


        }

        [Serializable]
        public class TextBoxUserControl : SettingFunctionParameterUserControl
        {
            public int maxLowVal_inclusive;
            public int minLowVal_inclusive;
            public LowHighLevelConversion lowHighLevelConversion;

            public TextBoxUserControl(SettingComObj co, string text, int lowDataSizeInBits, DataType lowDataType, Target target, Target[] otherTargets, int maxLowVal_inclusive, int minLowVal_inclusive, LowHighLevelConversion lowHighLevelConversion)
                : base(co, text, lowDataSizeInBits, lowDataType, target, otherTargets)
            {
                this.maxLowVal_inclusive = maxLowVal_inclusive;
                this.minLowVal_inclusive = minLowVal_inclusive;
                this.lowHighLevelConversion = lowHighLevelConversion;
            }

            public int get_target_highLevelVal()
            {
                // The converted double is cast to int, which drops any fraction toward zero, e.g.
                // 7.9 becomes 7 and -7.9 becomes -7.
                int tmp_val = get_target_lowLevelVal();
                return (int)lowHighLevelConversion.convertToHighLevel(tmp_val);
            }

            public void set_target_val(SettingComObj co, int bitOffset_along_functionPars, double in_highLevelVal)
            {
                if (co == null)
                {
                    return;
                }

                // The clamp follows the conversion, so the limits apply to the raw value; the
                // clamped value is then cut to lowDataSizeInBits bits by the base write.
                int lowLevelVal = lowHighLevelConversion.convertToLowLevel(in_highLevelVal);
                if (lowLevelVal < minLowVal_inclusive)
                {
                    lowLevelVal = minLowVal_inclusive;
                }
                else if (lowLevelVal > maxLowVal_inclusive)
                {
                    lowLevelVal = maxLowVal_inclusive;
                }

                base.set_target_lowLevelVal(co, bitOffset_along_functionPars, in_highLevelVal + "", lowLevelVal, true);
            }

            [Serializable]
            public class LowHighLevelConversion
            {
                /// <summary>
                /// highLevelVal = lowLevelVal * a * 10^b + c
                /// </summary>
                public double a;

                /// <summary>
                /// highLevelVal = lowLevelVal * a * 10^b + c
                /// </summary>
                public double b;

                /// <summary>
                /// highLevelVal = lowLevelVal * a * 10^b + c
                /// </summary>
                public double c;

                /// <summary>
                /// When set, convertToHighLevel reads the raw value as a two's-complement number of
                /// lowDataSizeInBits bits.
                /// </summary>
                public bool signed;

                /// <summary>
                /// Wird für signed TextBoxes benötigt
                /// </summary>
                public int lowDataSizeInBits;

                public LowHighLevelConversion(double a, double b, double c, bool signed, int lowDataSizeInBits)
                {
                    this.a = a;
                    this.b = b;
                    this.c = c;
                    this.signed = signed;
                    this.lowDataSizeInBits = lowDataSizeInBits;
                }

                /// <summary>
                /// Example: a = 0.5, b = 1, c = -10 and a raw value of 4 give 4 * 0.5 * 10 - 10 =
                /// 10.
                /// </summary>
                public double convertToHighLevel(int lowLevelVal)
                {
                    double ret_val = 0;
                    int lowLevelVal_absolut = lowLevelVal;
                    int lowLevelVal_signed = get_lowLevelVal_signed(lowLevelVal);
                    if (!signed)
                    {
                        ret_val = (lowLevelVal_absolut * a) * System.Math.Pow(10, b) + c;
                    }
                    else
                    {
                        ret_val = (lowLevelVal_signed * a) * System.Math.Pow(10, b) + c;
                    }
                    return ret_val;
                }

                private int get_lowLevelVal_signed(int lowLevelVal)
                {
                    // Bits above the field are ignored by both masks. For 8 bits and 0xF0 the sign
                    // bit 0x80 is set and the remaining bits give 0x70 = 112, so the result is 112
                    // - 128 = -16.
                    int vorzeichenStelle_posNeg = 1 << (lowDataSizeInBits - 1);
                    int vorzeichenStelle_AbsolutWert = vorzeichenStelle_posNeg - 1;
                    bool isNegative = ((lowLevelVal & vorzeichenStelle_posNeg) > 0);
                    int absoluteValue = lowLevelVal & vorzeichenStelle_AbsolutWert;
                    if (isNegative)
                    {
                        return absoluteValue - vorzeichenStelle_posNeg;
                    }
                    else
                    {
                        return absoluteValue;
                    }
                }

                /// <summary>
                /// Inverts convertToHighLevel: with a = 0.5, b = 1, c = -10, the value 12 gives 22
                /// / 5 = 4.4, which the final cast truncates to 4; quotients beyond the int range
                /// become int.MaxValue or int.MinValue.
                /// </summary>
                public int convertToLowLevel(double highLevelVal)
                {
                    double ret_val = (highLevelVal - c) / (a * System.Math.Pow(10, b));
                    if (ret_val > int.MaxValue)
                    {
                        ret_val = int.MaxValue;
                    }
                    else if (ret_val < int.MinValue)
                    {
                        ret_val = int.MinValue;
                    }
                    return (int)ret_val;
                }
            }
        }


    }
}
