/*
 * Reads and writes one bit field inside the 32-bit function parameter word of a setting object.
 * The word is assembled from parByte0 (most significant) to parByte3, and a target's bit offset
 * counts from its most significant bit. Drop-down and text-box variants turn a list choice or a
 * scaled number into the raw field value, then write it. Each write can also be repeated into
 * other targets, each with its own object and offset.
 */
using System;
using JaldeLor.Model;
namespace JaldeLor.Model
{
	[Serializable()]
	public class SettingFunctionParameterUserControl_v2 : SettingFunctionParameterUserControl
	{		
		public SettingComObj_v2 co_v2;
		private MultiLanguageText text_MLT;
		
		public SettingFunctionParameterUserControl_v2.Target_v2 target_v2;
		public SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets_v2;
		/// <summary>
		/// The base constructor gets the text already resolved for Constants.lang, while text_MLT
		/// is kept so get_text and set_text can serve other languages.
		/// </summary>
		public SettingFunctionParameterUserControl_v2(SettingComObj_v2 co_v2, MultiLanguageText text_MLT, int lowDataSizeInBits, DataType lowDataType, SettingFunctionParameterUserControl_v2.Target_v2 target_v2, SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets_v2) : base(co_v2, text_MLT.get_translationText(Constants.lang), lowDataSizeInBits, lowDataType, null, null)
		{
			this.co_v2 = co_v2;
			this.text_MLT = text_MLT;
			this.target_v2 = target_v2;
			this.otherTargets_v2 = otherTargets_v2;
		}
		
		public string get_text(string lang)
		{
			return text_MLT.get_translationText(lang);
		}
		
		public void set_text(string text, string lang)
		{
			text_MLT.add_translationText(text, lang);
		}
		
		public override int get_target_lowLevelVal()
		{
			// The field must fit in the word. For example, offset 28 with size 8 gives 36 bits, so
			// 0 is returned instead of a value.
			if((this.lowDataSizeInBits+this.target_v2.bitOffset_along_functionPars)<=32)
			{
				int lowLevelVal = 0;
				// Packs the four parameter bytes big-endian. This read uses the base field co, not
				// a passed-in object.
				int par = (int)co.get_conversion().function.parByte0 << 24;
				par = par + ((int)co.get_conversion().function.parByte1 << 16);
				par = par + ((int)co.get_conversion().function.parByte2 << 8);
				par = par + (int)co.get_conversion().function.parByte3;
				// Clears the bits above the field. For offset 4 the mask is 0x0FFFFFFF.
				int par_andMask = (int)(0xFFFFFFFFu >> target_v2.bitOffset_along_functionPars);
				par = par & par_andMask;
				// The unsigned shift drops the bits below the field. For offset 4 and size 8, the
				// shift is 32-4-8 = 20, leaving bits 27..20: the low nibble of parByte0 and the
				// high nibble of parByte1.
				lowLevelVal = (int)((uint)par >> (32-target_v2.bitOffset_along_functionPars-lowDataSizeInBits));
				return lowLevelVal;
			}
			else
				return 0;
		}
		
		/// <summary>
		/// Writes the field into the given object's word, not into this instance's own co, using
		/// this instance's lowDataSizeInBits for every target.
		/// </summary>
		public override void set_target_lowLevelVal(SettingComObj co, int bitOffset_along_functionPars, string highLevelVal_text, int lowLevelVal, bool mightApplyTo_otherTargets)
		{
			if((this.lowDataSizeInBits+bitOffset_along_functionPars) <= 32)
			{
				int par = (int)co.get_conversion().function.parByte0 << 24;
				par = par + ((int)co.get_conversion().function.parByte1 << 16);
				par = par + ((int)co.get_conversion().function.parByte2 << 8);
				par = par + (int)co.get_conversion().function.parByte3;
				System.Collections.BitArray parBitArray, val_bitArray;
				parBitArray = new System.Collections.BitArray(new int[]{par});
				val_bitArray = new System.Collections.BitArray(new int[]{lowLevelVal});
				// Truncates the value to its low lowDataSizeInBits bits, so any higher bits are
				// dropped.
				val_bitArray.Length = lowDataSizeInBits;
				for(int i=0; i<val_bitArray.Length; i++)
				   parBitArray[32-lowDataSizeInBits-bitOffset_along_functionPars+i] = val_bitArray[i];
				byte[] bytes = new byte[4];
				parBitArray.CopyTo(bytes, 0);
				// CopyTo puts the lowest eight bits in bytes[0], so the bytes are stored in
				// reverse to keep parByte0 most significant.
				co.get_conversion().function.parByte0 = bytes[3];
				co.get_conversion().function.parByte1 = bytes[2];
				co.get_conversion().function.parByte2 = bytes[1];
				co.get_conversion().function.parByte3 = bytes[0];
				
				if(mightApplyTo_otherTargets && this.otherTargets_v2.Length>0)
				{
					SettingComObj co_i = null;
					for(int i=0; i<this.otherTargets_v2.Length; i++)
					{
						co_i = otherTargets_v2[i].co_v2;
						// Passing false stops the fan-out after one level, so the other targets do
						// not spread the value again.
						set_target_lowLevelVal(co_i, otherTargets_v2[i].bitOffset_along_functionPars, highLevelVal_text, lowLevelVal, false);
					}
				}
			}
		}
				
		/// <summary>
		/// Pairs a setting object with the offset of its field, counted from the most significant
		/// bit of that object's parameter word.
		/// </summary>
		[Serializable()]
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
		
		[Serializable()]
		public class DropDownUserControl_v2 : SettingFunctionParameterUserControl_v2
		{
			public ListItem_v2[] items_v2;
			public DropDownUserControl_v2(SettingComObj_v2 co, MultiLanguageText text_MLT, int lowDataSizeInBits, SettingFunctionParameterUserControl.DataType lowDataType, SettingFunctionParameterUserControl_v2.Target_v2 target_v2, SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets_v2, ListItem_v2[] items_v2) : base(co, text_MLT, lowDataSizeInBits, lowDataType, target_v2, otherTargets_v2)
			{
				this.items_v2 = items_v2;
			}
			
			/// <summary>
			/// Compares only the lowest numUsedBits bits. For 8 bits, 0x1F3 and 0x0F3 count as
			/// equal. A width over 32 returns false.
			/// </summary>
			public static bool compare_lowLevelVals(int lowLevelVal1, int lowLevelVal2, int numUsedBits)
			{
				if(numUsedBits>32) return false;
				
				System.Collections.BitArray bitArray_lowLevelVal1 = new System.Collections.BitArray(new int[]{lowLevelVal1});
				System.Collections.BitArray bitArray_lowLevelVal2 = new System.Collections.BitArray(new int[]{lowLevelVal2});
				for(int i=0; i<numUsedBits; i++)
				{
					if(bitArray_lowLevelVal1[i]!=bitArray_lowLevelVal2[i])
						return false;
				}
				return true;
			}
			
			public void set_target_val(SettingComObj_v2 co, int bitOffset_along_functionPars, int selectedIndex)
			{
				if(co==null) return;
				// selectedIndex indexes items_v2 directly, so an index outside the array throws.
				int lowLevelVal = this.items_v2[selectedIndex].value;
				base.set_target_lowLevelVal(co, bitOffset_along_functionPars, this.items_v2[selectedIndex].get_text(Constants.lang), lowLevelVal, true);
			}
			
			[Serializable()]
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
					return text_MLT.get_translationText(lang);
				}
				
				public void set_text(string text, string lang)
				{
					this.text_MLT.add_translationText(text, lang);
				}
			}
		}
	
		[Serializable()]
		public class TextBoxUserControl_v2 : SettingFunctionParameterUserControl_v2
		{
			/// <summary>
			/// Bounds are on the raw field value, not on the scaled value shown to the user.
			/// </summary>
			public int maxLowVal_inclusive;
			public int minLowVal_inclusive;
			public SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion lowHighLevelConversion;
			public TextBoxUserControl_v2(SettingComObj_v2 co, MultiLanguageText text_MLT, int lowDataSizeInBits, SettingFunctionParameterUserControl.DataType lowDataType, SettingFunctionParameterUserControl_v2.Target_v2 target_v2, SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets_v2, int maxLowVal_inclusive, int minLowVal_inclusive, SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion lowHighLevelConversion) : base(co, text_MLT, lowDataSizeInBits, lowDataType, target_v2, otherTargets_v2)
			{
				this.maxLowVal_inclusive = maxLowVal_inclusive;
				this.minLowVal_inclusive = minLowVal_inclusive;
				this.lowHighLevelConversion = lowHighLevelConversion;
			}
			
			public int get_target_highLevelVal()
			{
				int lowLevelVal = get_target_lowLevelVal();
                // The cast truncates toward zero. A scaled 12.9 is returned as 12.
                int a = (int)this.lowHighLevelConversion.convertToHighLevel(lowLevelVal);
				return a;
			}
			
			public void set_target_val(SettingComObj_v2 co, int bitOffset_along_functionPars, double in_highLevelVal)
			{
				if(co==null) return;
				int lowLevelVal = this.lowHighLevelConversion.convertToLowLevel(in_highLevelVal);
				// Clamps to the raw bounds before writing, so an out-of-range entry is stored as
				// the nearest bound.
				if(lowLevelVal < minLowVal_inclusive)
					lowLevelVal = minLowVal_inclusive;
				else if(lowLevelVal > maxLowVal_inclusive)
					lowLevelVal = maxLowVal_inclusive;
				base.set_target_lowLevelVal(co, bitOffset_along_functionPars, in_highLevelVal.ToString(), lowLevelVal, true);	
			}
			
			public int get_target_min_highLevelVal()
			{
                int a = (int)this.lowHighLevelConversion.convertToHighLevel(minLowVal_inclusive);
                return a;
			}
			
			public int get_target_max_highLevelVal()
			{
                int a = (int)this.lowHighLevelConversion.convertToHighLevel(maxLowVal_inclusive);
                return a;			
            }
			
			/// <summary>
			/// Linear scaling: high = low * a * 10^b + c, with an optional two's-complement reading
			/// of the raw field.
			/// </summary>
			[Serializable()]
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
				
				public double convertToHighLevel(int lowLevelVal)
				{
                    double highLevelVal;
					int tmp_lowLevelVal = lowLevelVal;
					int signed_lowLevelVal = get_lowLevelVal_signed(lowLevelVal);
					if(!signed)
					{
						// Example: a=0.5, b=1, c=-40 turns a raw 100 into 100*0.5*10-40 = 460.
						highLevelVal=((tmp_lowLevelVal)*a)*Math.Pow(10, b)+c;
					}
					else
					{
						highLevelVal=(((signed_lowLevelVal)*a)*Math.Pow(10, b))+c;
					}
					return highLevelVal;
				}
				
				/// <summary>
				/// Reads the low lowDataSizeInBits bits as two's complement. For 8 bits, 254 gives
				/// sign bit 128, magnitude 254 &amp; 127 = 126, and the result is 126-128 = -2.
				/// </summary>
				private int get_lowLevelVal_signed(int lowLevelVal)
				{
					int firstAndOnlyBitOn = 1 << (lowDataSizeInBits-1);
					int possibleLowLevelValues = firstAndOnlyBitOn - 1;
					bool negativeLowLevelVal = (lowLevelVal & firstAndOnlyBitOn) != 0;
					int positiveLowLevelValue = lowLevelVal & possibleLowLevelValues;
					if(negativeLowLevelVal)
					{
						// Subtracting the sign-bit weight gives the negative value of the field.
						int negativeLowLevelValue = positiveLowLevelValue-firstAndOnlyBitOn;
						return negativeLowLevelValue;
					}
					else
						return positiveLowLevelValue;
				}
				
				/// <summary>
				/// Inverse of convertToHighLevel. With a=0.5, b=1, c=-40, the value 460 maps back
				/// to (460+40)/5 = 100.
				/// </summary>
				public int convertToLowLevel(double highLevelVal)
				{
					double lowLevelVal = (highLevelVal-c)/(a*Math.Pow(10, b));
					//limit lowLevelVal to actual size of int
					const double max = (double)int.MaxValue;
					const double min = (double)int.MinValue;
					if(lowLevelVal>max)
						lowLevelVal = max;
					else if(lowLevelVal<min)
						lowLevelVal = min;
					
					// Rounding to 9 decimals first absorbs floating error, so 99.9999999999
					// becomes 100. The cast then truncates, so 99.6 gives 99.
					return (int)Math.Round(lowLevelVal, 9);
				}
			}
		}
			
	}
}
