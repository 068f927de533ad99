/*
 * Describes one parameter of a setting function as a bit field inside the four parameter bytes of
 * a setting object's conversion function, and reads or writes that field as a raw number. The 32
 * bits are read big-endian with parByte0 most significant, and a Target_v2 places the field by its
 * bit offset from that top bit. A write can also copy the same raw bits into every other target's
 * setting object. The drop-down subclass writes the raw value of a chosen list item, and the
 * text-box subclass maps a number to raw bits through a linear scale, clamps it to a raw range and
 * maps raw values back for display.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Design;

namespace JaldeLor.Model
{
    /// <summary>
    /// The base constructor receives the label already translated into Constants.lang and null for
    /// its last two arguments; the multi-language text is kept here so other languages can still be
    /// read and edited.
    /// </summary>
    [Serializable]
    public class SettingFunctionParameterUserControl_v2 : SettingFunctionParameterUserControl
    {
        public SettingComObj_v2 co_v2;
        private MultiLanguageText text_MLT;
        /// <summary>
        /// Where this parameter's own field sits; otherTargets_v2 lists further fields that receive
        /// the same raw value when a write propagates.
        /// </summary>
        public SettingFunctionParameterUserControl_v2.Target_v2 target_v2;
        public SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets_v2;

        public SettingFunctionParameterUserControl_v2
            (SettingComObj_v2 co_v2, MultiLanguageText text_MLT, int lowDataSizeInBits, DataType lowDataType, SettingFunctionParameterUserControl_v2.Target_v2 target_v2,
            SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets_v2)
            : base(co_v2, text_MLT.get_translationText(Constants.lang), lowDataSizeInBits, lowDataType, null, null)
        {
            this.co_v2 = co_v2;
            this.text_MLT = text_MLT;
            this.target_v2 = target_v2;
            this.otherTargets_v2 = otherTargets_v2;
        }

        public string get_text(string lang)
        {
            return this.text_MLT.get_translationText(lang);
        }

        public void set_text(string text, string lang)
        {
            this.text_MLT.add_translationText(text, lang);
        }

        /// <summary>
        /// Returns the field from this.co as an unsigned raw value, or 0 when offset plus size runs
        /// past 32 bits. Example: offset 8 and size 4 give mask 0x00FFFFFF and a right shift of 32
        /// - 8 - 4 = 20, so the result is the upper nibble of parByte1.
        /// </summary>
        override public int get_target_lowLevelVal()
        {
            int targetVal = 0;
            if (this.lowDataSizeInBits + this.target_v2.bitOffset_along_functionPars <= 32)
            {
                int fullVal = 0;
                // Each byte occupies its own 8 bits, so the additions act as a bitwise OR that
                // builds the big-endian word.
                fullVal += (int)this.co.get_conversion().function.parByte0 << 24;
                fullVal += (int)this.co.get_conversion().function.parByte1 << 16;
                fullVal += (int)this.co.get_conversion().function.parByte2 << 8;
                fullVal += (int)this.co.get_conversion().function.parByte3;

                // Clears the bits above the field; shifting a uint fills the vacated high bits
                // with zeros.
                int andingInt = (int)(0xFFFFFFFFu >> (this.target_v2.bitOffset_along_functionPars));

                fullVal &= andingInt;
                // Shifting as uint keeps the shift logical, so a field that includes bit 31 is not
                // sign-extended.
                targetVal = (int)((uint)fullVal >> (32 - this.target_v2.bitOffset_along_functionPars - this.lowDataSizeInBits));
            }
            return targetVal;
        }

        /// <summary>
        /// Writes the lowest lowDataSizeInBits bits of lowLevelVal into co's parameter bytes at the
        /// given offset and leaves every other bit as it was; nothing is written when offset plus
        /// size exceeds 32. highLevelVal_text is only handed on to the recursive calls here.
        /// </summary>
        override public void set_target_lowLevelVal(SettingComObj co, int bitOffset_along_functionPars, string highLevelVal_text, int lowLevelVal, bool mightApplyTo_otherTargets)
        {
            if (this.lowDataSizeInBits + bitOffset_along_functionPars <= 32)
            {
                int fullVal = 0;
                fullVal += (int)co.get_conversion().function.parByte0 << 24;
                fullVal += (int)co.get_conversion().function.parByte1 << 16;
                fullVal += (int)co.get_conversion().function.parByte2 << 8;
                fullVal += (int)co.get_conversion().function.parByte3;

                // A BitArray built from an int puts the least significant bit at index 0, so index
                // 31 is the top bit of parByte0.
                BitArray fullVal_bitArr = new BitArray(new int[] { fullVal });
                BitArray lowLevelVal_bitArr = new BitArray(new int[] { lowLevelVal });
                // Shortening to the field width drops the higher bits, so -1 in a 4-bit field
                // becomes 1111.
                lowLevelVal_bitArr.Length = this.lowDataSizeInBits;
                for (int i = 0; i < lowLevelVal_bitArr.Length; i++)
                {
                    // Bit i of the value goes to index 32 - size - offset + i, the same position
                    // the reader shifts down from; with size 4 and offset 8 the field fills
                    // indices 20 to 23.
                    fullVal_bitArr[32 - this.lowDataSizeInBits - bitOffset_along_functionPars + i]
                        = lowLevelVal_bitArr[i];
                }

                byte[] fullVal_bytes = new byte[4];
                // CopyTo puts indices 0 to 7 into byte 0, so the bytes come out least significant
                // first and are assigned in reverse.
                fullVal_bitArr.CopyTo(fullVal_bytes, 0);
                co.get_conversion().function.parByte0 = fullVal_bytes[3];
                co.get_conversion().function.parByte1 = fullVal_bytes[2];
                co.get_conversion().function.parByte2 = fullVal_bytes[1];
                co.get_conversion().function.parByte3 = fullVal_bytes[0];

                // Each other target gets the same raw value at its own offset but with this
                // parameter's size; passing false stops those calls from propagating again.
                if (mightApplyTo_otherTargets && this.otherTargets_v2.Length > 0)
                {
                    SettingComObj_v2 tempCO = null;
                    for (int i = 0; i < this.otherTargets_v2.Length; i++)
                    {
                        tempCO = this.otherTargets_v2[i].co_v2;
                        set_target_lowLevelVal(tempCO, this.otherTargets_v2[i].bitOffset_along_functionPars,
                            highLevelVal_text, lowLevelVal, false);
                    }
                }
            }
        }

        /// <summary>
        /// Locates a field: the setting object whose parameter bytes hold it, and its distance in
        /// bits from the most significant bit of parByte0.
        /// </summary>
        [Serializable]
        public class Target_v2
        {
            public SettingComObj_v2 co_v2;
            public int bitOffset_along_functionPars;

            public Target_v2(SettingComObj_v2 co_v2, int bitOffset_along_functionPars)
            {
                this.co_v2 = co_v2;
                this.bitOffset_along_functionPars = bitOffset_along_functionPars;
            }
        }

        /// <summary>
        /// Parameter whose raw value comes from a fixed list; each ListItem_v2 pairs a raw value
        /// with its multi-language label.
        /// </summary>
        [Serializable]
        public class DropDownUserControl_v2 : SettingFunctionParameterUserControl_v2
        {
            public SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] items_v2;

            public DropDownUserControl_v2
                (SettingComObj_v2 co, MultiLanguageText text_MLT, int lowDataSizeInBits, DataType lowDataType,
                SettingFunctionParameterUserControl_v2.Target_v2 target_v2, SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets_v2,
                SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] items_v2)
                : base(co, text_MLT, lowDataSizeInBits, lowDataType, target_v2, otherTargets_v2)
            {
                this.items_v2 = items_v2;
            }

            /// <summary>
            /// Compares only the lowest numUsedBits bits, so 0x1F and 0x0F match for 4 bits but not
            /// for 5. A count above 32 gives false; zero or a negative count compares nothing and
            /// gives true.
            /// </summary>
            public static bool compare_lowLevelVals(int lowLevelVal1, int lowLevelVal2, int numUsedBits)
            {
                if(numUsedBits > 32)
                {
                    return false;
                }
                
                BitArray lowLevelVal1_bitArr = new BitArray(new int[] { lowLevelVal1 });
                BitArray lowLevelVal2_bitArr = new BitArray(new int[] { lowLevelVal2 });
                for (int i = 0; i < numUsedBits; i++)
                {
                    if(lowLevelVal1_bitArr[i] != lowLevelVal2_bitArr[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Does nothing for a null co. selectedIndex must lie within items_v2 or the array
            /// access throws; the item's raw value is written with propagation to the other targets
            /// enabled.
            /// </summary>
            public void set_target_val(SettingComObj_v2 co, int bitOffset_along_functionPars, int selectedIndex)
            {
                if (co == null)
                {
                    return;
                }
                
                int lowLevelVal = this.items_v2[selectedIndex].value;
                base.set_target_lowLevelVal(co, bitOffset_along_functionPars, this.items_v2[selectedIndex].get_text(Constants.lang),
                    lowLevelVal, true);
            }

            [Serializable]
            public class ListItem_v2
            {
                public int value;
                private MultiLanguageText text_MLT;

                public ListItem_v2(int val, MultiLanguageText text_MLT)
                {
                    this.value = val;
                    this.text_MLT = text_MLT;
                }

                public string get_text(string lang)
                {
                    return this.text_MLT.get_translationText(lang);
                }

                public void set_text(string text, string lang)
                {
                    this.text_MLT.add_translationText(text, lang);
                }
            }
        }

        /// <summary>
        /// Parameter edited as a number: raw values from minLowVal_inclusive to maxLowVal_inclusive
        /// are mapped to and from the shown number by lowHighLevelConversion.
        /// </summary>
        [Serializable]
        public class TextBoxUserControl_v2 : SettingFunctionParameterUserControl_v2
        {
            public int maxLowVal_inclusive;
            public int minLowVal_inclusive;
            public LowHighLevelConversion lowHighLevelConversion;

            public TextBoxUserControl_v2
                (SettingComObj_v2 co, MultiLanguageText text_MLT, int lowDataSizeInBits, DataType lowDataType,
                SettingFunctionParameterUserControl_v2.Target_v2 target_v2, SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets_v2,
                int maxLowVal_inclusive, int minLowVal_inclusive, LowHighLevelConversion lowHighLevelConversion)
                : base(co, text_MLT, lowDataSizeInBits, lowDataType, target_v2, otherTargets_v2)
            {
                this.maxLowVal_inclusive = maxLowVal_inclusive;
                this.minLowVal_inclusive = minLowVal_inclusive;
                this.lowHighLevelConversion = lowHighLevelConversion;
            }

            /// <summary>
            /// The cast to int drops any fraction toward zero, so a scaled value of 12.7 is
            /// returned as 12.
            /// </summary>
            public int get_target_highLevelVal()
            {
                int lowLevelVal = get_target_lowLevelVal();
                return (int)this.lowHighLevelConversion.convertToHighLevel(lowLevelVal);
            }

            /// <summary>
            /// Returns without change for a null co. The number is converted to raw, clamped to the
            /// inclusive raw range and written with propagation; the text handed on is the number
            /// as given, not the clamped result.
            /// </summary>
            public void set_target_val(SettingComObj_v2 co, int bitOffset_along_functionPars, double in_highLevelVal)
            {
                if (co == null)
                {
                    return;
                }
                
                int lowLevelVal = this.lowHighLevelConversion.convertToLowLevel(in_highLevelVal);
                if (lowLevelVal < minLowVal_inclusive)
                {
                    lowLevelVal = minLowVal_inclusive;
                }
                else if (lowLevelVal > maxLowVal_inclusive)
                {
                    lowLevelVal = maxLowVal_inclusive;
                }
                base.set_target_lowLevelVal(co, bitOffset_along_functionPars, "" + in_highLevelVal, lowLevelVal, true);
            }

            /// <summary>
            /// Shows the raw limits as numbers, truncated like get_target_highLevelVal; with a
            /// negative factor a the minimum raw value yields the larger number.
            /// </summary>
            public int get_target_min_highLevelVal()
            {
                return (int)this.lowHighLevelConversion.convertToHighLevel(minLowVal_inclusive);
            }

            public int get_target_max_highLevelVal()
            {
                return (int)this.lowHighLevelConversion.convertToHighLevel(maxLowVal_inclusive);
            }

            /// <summary>
            /// Linear scale between raw and shown values: high = raw * a * 10^b + c, where raw is
            /// read as two's complement of lowDataSizeInBits bits when signed is true.
            /// </summary>
            [Serializable]
            public class LowHighLevelConversion
            {
                public double a;
                public double b;
                public double c;
                public bool signed;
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
                /// Example with a = 0.5, b = 1, c = -10 and 8 bits: raw 0xFF gives 255 * 5 - 10 =
                /// 1265 when unsigned, or -1 * 5 - 10 = -15 when signed.
                /// </summary>
                public double convertToHighLevel(int lowLevelVal)
                {
                    double highLevelVal_converted;

                    int lowLevelVal_unSigned = lowLevelVal;
                    int lowLevelVal_signed = get_lowLevelVal_signed(lowLevelVal);
                    if (!signed)
                    {
                        highLevelVal_converted = (double)lowLevelVal_unSigned * this.a * Math.Pow(10, this.b) + this.c;
                    }
                    else
                    {
                        highLevelVal_converted = (double)lowLevelVal_signed * this.a * Math.Pow(10, this.b) + this.c;
                    }

                    return highLevelVal_converted;
                }

                /// <summary>
                /// valStart is the sign bit and valEnd masks the bits below it. For 8 bits, 0xFF
                /// has sign bit 128 set, keeps 127 and returns 127 - 128 = -1, while 0x7F returns
                /// 127.
                /// </summary>
                private int get_lowLevelVal_signed(int lowLevelVal)
                {
                    int valStart = 1 << (this.lowDataSizeInBits - 1);
                    int valEnd = valStart - 1;

                    bool signed = (lowLevelVal & valStart) != 0;
                    int val = lowLevelVal & valEnd;

                    if (signed)
                    {
                        return val - valStart;
                    }
                    else
                    {
                        return val;
                    }
                }

                /// <summary>
                /// Inverts the scale. The quotient is clamped to the int range so the cast cannot
                /// overflow, rounded to 9 decimals so floating error like 2.9999999999 becomes 3,
                /// and then truncated toward zero. With a = 0.5, b = 1, c = -10, the value -15
                /// gives (-15 + 10) / 5 = -1.
                /// </summary>
                public int convertToLowLevel(double highLevelVal)
                {
                    double lowLevelVal_converted = (highLevelVal - this.c) / (this.a * Math.Pow(10, this.b));
                    if (lowLevelVal_converted > 2147483647.0)
                    {
                        lowLevelVal_converted = 2147483647.0;
                    }
                    else if (lowLevelVal_converted < -2147483648.0)
                    {
                        lowLevelVal_converted = -2147483648.0;
                    }

                    return (int)Math.Round(lowLevelVal_converted, 9);
                }
            }
        }
    }
}
