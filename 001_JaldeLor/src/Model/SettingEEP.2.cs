/*
 * Defines the settings model for EEP profiles, plus the v1 user controls that read and write a bit
 * field packed into a com object's four function-parameter bytes. Each control can convert between
 * a raw field value and a displayed value. It can also copy the same raw value into the fields of
 * other targets. SettingEEP_v2 extends the v1 profile with v2 channels and groups.
 * `convertFromSettingEEP` builds a v2 profile from a v1 one: channels first, then user controls,
 * then the group hierarchy, because the later steps look up v2 com objects on the new channels. It
 * also adds new channels and steps through profiles across devices.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Collections;

using EIBA.DownloadImageHelper;
using EIBA.Hawk.Utils;
using JaldeLor.Properties;

namespace JaldeLor.Model
{
	// *******************************************************************
	// *******************************************************************
	// ****			Preconditions class
	// *******************************************************************
	// *******************************************************************
	[Serializable]
	public class SettingPreCast
	{
		public byte byteCode;
		public byte parByte0;

		/// <summary>
		/// Two instances are equal when byteCode and parByte0 match. An argument of another type
		/// fails the cast and yields false. Any exception raised during the comparison also yields
		/// false.
		/// </summary>
		public override bool Equals(object obj)
		{
			try
			{
				SettingPreCast cast;
				try
				{
					cast = (SettingPreCast)obj;
				}
				catch
				{
					return false;
				}

				if (cast == null) return false;
				// `Settings.xorNulls` and `Settings.andNulls` are checked before the field
				// comparison, so their result decides the answer first.
				if (Settings.xorNulls(this, cast)) return false;
				if (Settings.andNulls(this, cast)) return true;

				if (!this.byteCode.Equals(cast.byteCode)) return false;
				if (!this.parByte0.Equals(cast.parByte0)) return false;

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

	// *******************************************************************
	// *******************************************************************
	// ****			User controls and targets class
	// *******************************************************************
	// *******************************************************************

	[Serializable]
	public class SettingFunctionParameterUserControl
	{
		public SettingComObj			co;
		public string					text;
		/// <summary>
		/// Width of the field this control edits, in bits; a field plus its bit offset must fit in
		/// 32 bits, otherwise reads return 0 and writes do nothing.
		/// </summary>
		public int						lowDataSizeInBits;
		public DataType					lowDataType;
		public Target					target;
		/// <summary>
		/// Further targets that receive the same raw value whenever a write is made with fan-out
		/// enabled.
		/// </summary>
		public Target[]					otherTargets;


		public SettingFunctionParameterUserControl(SettingComObj co, string text, int lowDataSizeInBits, DataType lowDataType, Target target, Target[] otherTargets)
		{
			this.co = co;
			this.text = text;
			this.lowDataSizeInBits = lowDataSizeInBits;
			this.lowDataType = lowDataType;
			this.target = target;
			this.otherTargets = otherTargets;
		}


		/// <summary>
		/// Reads this control's field from its own com object and target. The four parameter bytes
		/// form one 32-bit word with parByte0 as the most significant byte, and the bit offset is
		/// counted from that top bit. The word is masked to drop the bits above the field, then
		/// shifted right so the field lands in the low bits. Example: bytes 12 34 56 78 (hex),
		/// offset 4, size 8: word 0x12345678, mask 0x0FFFFFFF gives 0x02345678, and a shift of
		/// 32-4-8=20 returns 0x23.
		/// </summary>
		public virtual int get_target_lowLevelVal()
		{
			int lowLevelValue = 0;
			// Out-of-range layouts return 0, which cannot be told apart from a stored zero.
			if (this.lowDataSizeInBits + this.target.bitOffset_along_functionPars > 32) return 0;
			int functionPars = this.co.conversion.function.parByte0 << 24;
			functionPars += this.co.conversion.function.parByte1 << 16;
			functionPars += this.co.conversion.function.parByte2 << 8;
			functionPars += this.co.conversion.function.parByte3;

			// Shifting the all-ones value as unsigned fills the vacated top bits with zeros, so
			// the mask clears exactly the bitOffset bits above the field; a signed shift would
			// copy the sign bit back in.
			Int32 mask = -1;
			mask = (int)((uint)mask >> this.target.bitOffset_along_functionPars);

			functionPars = functionPars & mask;
			
			// The unsigned cast keeps the shift logical, so the top bits of the result stay zero
			// even when parByte0 is 0x80 or above.
			lowLevelValue = (int)((uint)functionPars >> (32 - this.target.bitOffset_along_functionPars - this.lowDataSizeInBits));
			
			return lowLevelValue;
		}

		/// <summary>
		/// Writes the low lowDataSizeInBits bits of lowLevelVal into the given com object's
		/// parameter bytes, at the given offset from the top bit, leaving all other bits as they
		/// were. The field lies where get_target_lowLevelVal reads it. Example: word 0x12345678,
		/// offset 4, size 8, value 0xAB: bit indexes 20 to 27 are replaced, giving 0x1AB45678. The
		/// field width always comes from this control, even for the other targets.
		/// </summary>
		public virtual void set_target_lowLevelVal(SettingComObj co, int bitOffset_along_functionPars, string highLevelVal_text, int lowLevelVal, bool mightApplyTo_otherTargets)
		{
			if (this.lowDataSizeInBits + bitOffset_along_functionPars > 32) return;

			int functionPars = co.conversion.function.parByte0 << 24;
			functionPars += co.conversion.function.parByte1 << 16;
			functionPars += co.conversion.function.parByte2 << 8;
			functionPars += co.conversion.function.parByte3;

			// A BitArray built from an int holds bit 0 as the least significant bit, so the index
			// 32-size-offset+i addresses bit i of the field counted from its low end.
			BitArray orig = new BitArray(new int[] { functionPars });
			BitArray newValue = new BitArray(new int[] { lowLevelVal });
			// Truncating to the field width keeps only the low bits. A negative value such as -16
			// (0xFFFFFFF0) in an 8-bit field is therefore stored as its two's-complement pattern
			// 0xF0.
			newValue.Length = this.lowDataSizeInBits;
			
			for (int i = 0; i < newValue.Length; i++)
				orig[32 - this.lowDataSizeInBits - bitOffset_along_functionPars + i] = newValue[i];

			// `CopyTo` fills the byte array least significant byte first. bytes[0] therefore holds
			// bits 0 to 7 and goes back into parByte3, reversing the packing order used above.
			byte[] bytes = new byte[4];
			orig.CopyTo(bytes, 0);

			co.conversion.function.parByte0 = bytes[3];
			co.conversion.function.parByte1 = bytes[2];
			co.conversion.function.parByte2 = bytes[1];
			co.conversion.function.parByte3 = bytes[0];

			// Each other target is written with fan-out turned off, so a target that lists further
			// targets does not cause a second round or a loop.
			if (mightApplyTo_otherTargets && otherTargets.Length > 0)
			{
				SettingComObj co2 = null;
				for (int i = 0; i < otherTargets.Length; i++)
				{
					co2 = otherTargets[i].co;
					this.set_target_lowLevelVal(co2, (int)otherTargets[i].bitOffset_along_functionPars, highLevelVal_text, lowLevelVal, false);
				}
			}
		}

		/// <summary>
		/// Locates one field: the com object whose parameter bytes hold it, and the field's offset
		/// in bits from the most significant bit of those four bytes.
		/// </summary>
		[Serializable]
		public class Target
		{
			public SettingComObj	co;
			public int				bitOffset_along_functionPars;

			public Target(SettingComObj co, int bitOffset_along_functionPars)
			{
				this.co = co;
				this.bitOffset_along_functionPars = bitOffset_along_functionPars;
			}
		}

		// ******************************************************************************
		// DropDownUserControl
		// ******************************************************************************

		[Serializable]
		public class DropDownUserControl : SettingFunctionParameterUserControl
		{
			/// <summary>
			/// Choices offered by the drop-down; a selection writes the chosen item's value as the
			/// raw field value.
			/// </summary>
			public ListItem[] items;

			public DropDownUserControl(SettingComObj co, string text, int lowDataSizeInBits, DataType lowDataType, Target target, Target[] otherTargets, ListItem[] items)
				:
			base(co, text, lowDataSizeInBits, lowDataType, target, otherTargets)
			{
				this.items = items;
			}

			/// <summary>
			/// Compares only the lowest numUsedBits bits of the two values. For example, 0x1F5 and
			/// 0x0F5 match over 8 bits. A count above 32 returns false, and a count of zero or less
			/// returns true because nothing is compared.
			/// </summary>
			public static bool compare_lowLevelVals(int lowLevelVal1, int lowLevelVal2, int numUsedBits)
			{
				if (numUsedBits > 32) return false;

				BitArray lowLevelVal1_bit_array = new BitArray(new int[] { lowLevelVal1 });
				BitArray lowLevelVal2_bit_array = new BitArray(new int[] { lowLevelVal2 });

				for (int i = 0; i < numUsedBits; i++)
				{
					if (lowLevelVal1_bit_array[i] != lowLevelVal2_bit_array[i]) return false;
				}

				return true;
			}

			/// <summary>
			/// A null com object makes this a no-op. Otherwise the selected item's value is written
			/// with fan-out to the other targets. An index outside items throws.
			/// </summary>
			public void set_target_val(SettingComObj co, int bitOffset_along_functionPars, int selectedIndex)
			{
				if (co == null) return;

				int lowLevelVal = this.items[selectedIndex].value;
				this.set_target_lowLevelVal(co, bitOffset_along_functionPars, this.items[selectedIndex].text, lowLevelVal, true);
			}

			[Serializable]
			public class ListItem
			{
				public int		value;
				public string	text;

				public ListItem(int val, string text)
				{
					this.value = val;
					this.text = text;
				}
			}
		}



		// *******************************************************************
		// *******************************************************************
		// ****			TextBoxUserControl Class
		// *******************************************************************
		// *******************************************************************

		[Serializable]
		public class TextBoxUserControl : SettingFunctionParameterUserControl
		{
			/// <summary>
			/// Maps raw field values to displayed values and back for this text box.
			/// </summary>
			public LowHighLevelConversion lowHighLevelConversion;
			/// <summary>
			/// The inclusive bounds are raw values: any entered value is clamped to them after
			/// conversion, before it is written.
			/// </summary>
			public int maxLowVal_inclusive;
			public int minLowVal_inclusive;

			public TextBoxUserControl(SettingComObj co, string text, int lowDataSizeInBits, DataType lowDataType, Target target, Target[] otherTargets,
				
				int maxLowVal_inclusive, int minLowVal_inclusive, LowHighLevelConversion lowHighLevelConversion)

				:
				base(co, text, lowDataSizeInBits, lowDataType, target, otherTargets)
			{
				this.maxLowVal_inclusive = maxLowVal_inclusive;
				this.minLowVal_inclusive = minLowVal_inclusive;

				this.lowHighLevelConversion = lowHighLevelConversion;
			}

			/// <summary>
			/// Reads the raw field and converts it. The cast to int truncates toward zero, so a
			/// converted 20.7 is returned as 20.
			/// </summary>
			public int get_target_highLevelVal()
			{
				int lowLevelVal = this.get_target_lowLevelVal();

				return (int)this.lowHighLevelConversion.convertToHighLevel(lowLevelVal);
			}

			/// <summary>
			/// Converts the entered value to a raw value, clamps it to the inclusive bounds, and
			/// writes it with fan-out. Example: with a=0.5, b=1, c=-40, entering 20 gives (20+40)/5
			/// = 12. A result below minLowVal_inclusive becomes the minimum, and one above
			/// maxLowVal_inclusive becomes the maximum.
			/// </summary>
			public void set_target_val(SettingComObj co, int bitOffset_along_functionPars, double in_highLevelVal)
			{
				if (co == null) return;

				int lowLevelVal = this.lowHighLevelConversion.convertToLowLevel(in_highLevelVal);

				if (lowLevelVal < minLowVal_inclusive)
					lowLevelVal = minLowVal_inclusive;

				else if (lowLevelVal > maxLowVal_inclusive)
					lowLevelVal = maxLowVal_inclusive;

				// The entered value is passed on as text by concatenating it with an empty string.
				this.set_target_lowLevelVal(co, bitOffset_along_functionPars, in_highLevelVal + "", lowLevelVal, true);
			}

			[Serializable]
			public class LowHighLevelConversion
			{
				/// <summary>
				/// Linear scale: displayed value = raw * a * 10^b + c. The signed flag and
				/// lowDataSizeInBits decide whether the raw value is read as two's complement of
				/// that width first.
				/// </summary>
				public double	a;
				public double	b;
				public double	c;
				public bool		signed;
				public int		lowDataSizeInBits;

				public LowHighLevelConversion(double a, double b, double c, bool signed, int lowDataSizeInBits)
				{
					this.a = a;
					this.b = b;
					this.c = c;
					this.signed = signed;
					this.lowDataSizeInBits = lowDataSizeInBits;
				}

				/// <summary>
				/// Example unsigned: a=0.5, b=1, c=-40, raw 12 gives 12*0.5*10-40 = 20. Example
				/// signed, 8 bits: raw 240 is read as -16, giving -16*0.5*10-40 = -120.
				/// </summary>
				public double convertToHighLevel(int lowLevelVal)
				{
					double highLevel = 0;

					int bitValue = lowLevelVal;

					int lowLevelVal_signed = this.get_lowLevelVal_signed(lowLevelVal);
					if (!this.signed)
					{
						highLevel = (((double)bitValue) * this.a) * Math.Pow(10, this.b) + this.c;
					}
					else
					{
						highLevel = (((double)lowLevelVal_signed) * this.a) * Math.Pow(10, this.b) + this.c;
					}

					return highLevel;
				}

				/// <summary>
				/// Reads the low lowDataSizeInBits bits as a two's-complement number. The top bit
				/// of the field counts as minus its own weight, and the bits below it count as
				/// plain magnitude. Bits above the field are ignored by the masks.
				/// </summary>
				private int get_lowLevelVal_signed(int lowLevelVal)
				{
					// For an 8-bit field this is 128, so subMask is 127.
					int firstBitReference = 1 << (this.lowDataSizeInBits - 1);

					int subMask = firstBitReference - 1;

					// Mask for the sign bit
					bool isTheNagativeBitON = ((lowLevelVal & firstBitReference) > 0);

					// Mask for the value without the sign bit
					int rawValue = (lowLevelVal & subMask);

					// Example, 8 bits, value 240: the sign bit is set, rawValue is 240 & 127 =
					// 112, and the result is 112-128 = -16.
					if (isTheNagativeBitON)
					{
						int negSignIsSubstractedByThis = firstBitReference;
						return rawValue - negSignIsSubstractedByThis;
					}
					else
					{
						return rawValue;
					}
				}

				/// <summary>
				/// Inverts the linear scale: raw = (displayed - c) / (a * 10^b). The result is
				/// clamped to the int range, and the final cast truncates toward zero, so 12.9
				/// becomes 12.
				/// </summary>
				public int convertToLowLevel(double highLevelVal)
				{
					double lowLevelVal = (highLevelVal - c) / (a * Math.Pow(10, b));

					// The clamp keeps the cast to int within range for results beyond int bounds.
					if (lowLevelVal > Int32.MaxValue) lowLevelVal = Int32.MaxValue;
					else if (lowLevelVal < Int32.MinValue) lowLevelVal = Int32.MinValue;

					return (int)lowLevelVal;
				}
			}
		}

		public enum DataType { signed, unsigned };
	}


	// *******************************************************************
	// *******************************************************************
	// ****			EEP class - Used to represent an EEP in memory
	// *******************************************************************
	// *******************************************************************

	[Serializable]
	public class SettingEEP
	{
		/// <summary>
		/// Profile identity bytes; SettingEEP_v2.Equals compares these together with index and
		/// retriggerTXchan.
		/// </summary>
		public byte rorg;
		public byte func;
		public byte type;
		public string name;

		// This index is the index of the EEP in EEP catalogue (which is generated afterwards)
		public short index;

		public SettingChannel rxChannel;
		public SettingChannel txChannel;

		public bool retriggerTXchan;

		/// <summary>
		/// Groups of this profile keyed by an int. getGroup looks a group up by that key.
		/// </summary>
		public SortedList<int, SettingGroup> groups;

		public SettingEEP(string name, short index, byte rorg, byte func, byte type, bool retriggerTXchan)
		{
			this.rorg = rorg;
			this.func = func;
			this.type = type;
			this.name = name;
			this.index = index;
			this.retriggerTXchan = retriggerTXchan;

			this.rxChannel = null;
			this.txChannel = null;

			this.groups = new SortedList<int, SettingGroup>();
		}
	}

	[Serializable]
	public class SettingEEP_v2 : SettingEEP
	{
		/// <summary>
		/// The multi-language name. The base class name field holds its "default" translation,
		/// taken once at construction.
		/// </summary>
		private MultiLanguageText name_MLT;

		public SettingChannel_v2 rxChannel_v2;
		public SettingChannel_v2 txChannel_v2;

		public SortedList<int, SettingGroup_v2> groups_v2;

		/// <summary>
		/// The v2 channels are not set here and stay null until they are assigned directly or added
		/// through addNew_Channel.
		/// </summary>
		public SettingEEP_v2(MultiLanguageText name_MLT, short index, byte rorg, byte func, byte type, bool retriggerTXchan)
			:
		base(name_MLT.get_translationText("default"), index, rorg, func, type, retriggerTXchan)
		{
			this.name_MLT = name_MLT;
			this.groups_v2 = new SortedList<int,SettingGroup_v2>();
		}

		/// <summary>
		/// Equality ignores the names, channels and groups. Two profiles match when func, index,
		/// retriggerTXchan, rorg and type are all equal. Objects of another type fail the cast and
		/// yield false. GetNextEEPInList relies on this method to find its current position.
		/// </summary>
		public override bool Equals(object obj)
		{
			try
			{
				SettingEEP_v2 eep;
				try
				{
					eep = (SettingEEP_v2)obj;
				}
				catch
				{
					return false;
				}

				if (eep == null)
				{
					return false;
				}
				if (Settings.xorNulls(this, eep))
				{
					return false;
				}
				if (Settings.andNulls(this, eep))
				{
					return true;
				}

				if (!this.func.Equals(eep.func))
				{
					return false;
				}
				if (!this.index.Equals(eep.index))
				{
					return false;
				}
				if (!this.retriggerTXchan.Equals(eep.retriggerTXchan))
				{
					return false;
				}
				if (!this.rorg.Equals(eep.rorg))
				{
					return false;
				}
				if (!this.type.Equals(eep.type))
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

		/// <summary>
		/// Builds the v2 profile from a v1 one. Each plain text is wrapped as the "default"
		/// translation of a new MultiLanguageText. The channels are converted before the user
		/// controls and the groups, because both later steps find their v2 com objects through
		/// txChannel_v2 and rxChannel_v2 by com object index.
		/// </summary>
		public static SettingEEP_v2 convertFromSettingEEP(configuration dialog, Settings_v2 settings_v2, SettingEEP eep)
		{
			MultiLanguageText name_MLT = new MultiLanguageText();
			name_MLT.add_translationText(eep.name, "default");

			SettingEEP_v2 eep_v2 = new SettingEEP_v2(name_MLT, eep.index, eep.rorg, eep.func, eep.type, eep.retriggerTXchan);
			// The v2 profile being built is passed in, so each converted channel gets a reference
			// back to it.
			eep_v2.rxChannel_v2	= SettingChannel_v2.convertFromSettingChannel(dialog, settings_v2, eep_v2, eep.rxChannel);
			eep_v2.txChannel_v2	= SettingChannel_v2.convertFromSettingChannel(dialog, settings_v2, eep_v2, eep.txChannel);

			eep_v2.convertAndIncrustUserControls_v2(eep);
			eep_v2.convertAndIncrustGroups_v2(eep);

			return eep_v2;
		}

		/// <summary>
		/// The transmit channel is converted first, then the receive channel. Controls end up on
		/// their com objects in that order.
		/// </summary>
		private void convertAndIncrustUserControls_v2(SettingEEP origEep)
		{
			convertAndIncrustUserControls_v2_byChannel(origEep, true);
			convertAndIncrustUserControls_v2_byChannel(origEep, false);
		}

		/// <summary>
		/// A true direction selects the transmit channels, and false selects the receive channels.
		/// A missing v1 channel in the chosen direction makes this pass a no-op. Each v1 user
		/// control is rebuilt as a v2 control pointing at the v2 com object with the same index. It
		/// keeps the same bit offsets, field size, data type, texts and conversion values.
		/// </summary>
		private void convertAndIncrustUserControls_v2_byChannel(SettingEEP origEep, bool directionKNXtoENO)
		{
			SettingChannel oldChan = null;
			SettingChannel_v2 newChan = null;

			if (directionKNXtoENO)
			{
				oldChan = origEep.txChannel;
				newChan = this.txChannel_v2;
			}
			else
			{
				oldChan = origEep.rxChannel;
				newChan = this.rxChannel_v2;
			}

			if (oldChan == null) return;

			foreach (SettingComObj co in oldChan.listOf_comObjs.Values)
			{
				for (int i = 0; i < co.userControls.Length; i++)
				{
					SettingFunctionParameterUserControl userControl = co.userControls[i];

					// The v2 com object is found by the v1 com object's index within the matching
					// v2 channel.
					SettingComObj_v2 comObject_v2 = newChan.get_comObj(co.index);
					
					SettingFunctionParameterUserControl_v2.Target_v2 target_v2 = new SettingFunctionParameterUserControl_v2.Target_v2(
								comObject_v2,
								userControl.target.bitOffset_along_functionPars);

					SettingFunctionParameterUserControl_v2.Target_v2[] otherTargets_v2 = new SettingFunctionParameterUserControl_v2.Target_v2[userControl.otherTargets.Length];
					for (int j = 0; j < userControl.otherTargets.Length; j++)
					{
						SettingChannel_v2 chan;
						// Each other target may belong to either channel. Its v1 com object's
						// direction decides whether the lookup uses the transmit or the receive v2
						// channel.
						if (userControl.otherTargets[j].co.channel.directionKNXtoENO)
						{
							chan = this.txChannel_v2;
						}
						else
						{
							chan = this.rxChannel_v2;
						}

						SettingComObj_v2 comObject = chan.get_comObj(userControl.otherTargets[j].co.index);

						otherTargets_v2[j] = new SettingFunctionParameterUserControl_v2.Target_v2(
							comObject,
							userControl.otherTargets[j].bitOffset_along_functionPars);
					}


					SettingFunctionParameterUserControl_v2 userControl_v2 = null;
					// Drop-downs are copied item by item, with each item text becoming its own
					// "default" translation. Every other control is cast to the text box type, so
					// any third subtype would throw InvalidCastException here.
					if (userControl is SettingFunctionParameterUserControl.DropDownUserControl)
					{
						SettingFunctionParameterUserControl.DropDownUserControl oldDropDown = (SettingFunctionParameterUserControl.DropDownUserControl)userControl;

						MultiLanguageText text_MLT = new MultiLanguageText();
						text_MLT.add_translationText(oldDropDown.text, "default");

						// Items de l'usercontrol
						SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[] listItems_v2 =
							new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2[oldDropDown.items.Length];

						for (int j = 0; j < oldDropDown.items.Length; j++)
						{
							MultiLanguageText text_MLT1 = new MultiLanguageText();
							text_MLT1.add_translationText(oldDropDown.items[j].text, "default");

							SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2 listItem_v2 =
								new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2.ListItem_v2(oldDropDown.items[j].value, text_MLT1);

							listItems_v2[j] = listItem_v2;
						}

						SettingFunctionParameterUserControl_v2.DropDownUserControl_v2 dropDown_v2 = new SettingFunctionParameterUserControl_v2.DropDownUserControl_v2(
							comObject_v2, text_MLT, 
							oldDropDown.lowDataSizeInBits, oldDropDown.lowDataType, target_v2, otherTargets_v2, listItems_v2);

						userControl_v2 = dropDown_v2;
					}
					else
					{
						SettingFunctionParameterUserControl.TextBoxUserControl oldTextBox = (SettingFunctionParameterUserControl.TextBoxUserControl)userControl;

						MultiLanguageText text_MLT = new MultiLanguageText();
						text_MLT.add_translationText(oldTextBox.text, "default");

						SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion lowHighLevelConversion_v2 = 
							new SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2.LowHighLevelConversion(
							oldTextBox.lowHighLevelConversion.a,
							oldTextBox.lowHighLevelConversion.b,
							oldTextBox.lowHighLevelConversion.c,
							oldTextBox.lowHighLevelConversion.signed,
							oldTextBox.lowHighLevelConversion.lowDataSizeInBits);

						SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2 textBox_v2 = new SettingFunctionParameterUserControl_v2.TextBoxUserControl_v2(
							comObject_v2, text_MLT, oldTextBox.lowDataSizeInBits, oldTextBox.lowDataType, target_v2, otherTargets_v2,
							oldTextBox.maxLowVal_inclusive, oldTextBox.minLowVal_inclusive, lowHighLevelConversion_v2);

						userControl_v2 = textBox_v2;
					}

					// The com object's control array is replaced by a copy one element longer.
					// Existing controls keep their positions, and the new one is appended at the
					// end.
					SettingFunctionParameterUserControl_v2[] listOfUserControls_v2 = new SettingFunctionParameterUserControl_v2[target_v2.co_v2.userControls_v2.Length + 1];
					for (int j = 0; j < target_v2.co_v2.userControls_v2.Length; j++) listOfUserControls_v2[j] = target_v2.co_v2.userControls_v2[j];
					listOfUserControls_v2[listOfUserControls_v2.Length - 1] = userControl_v2;

					target_v2.co_v2.userControls_v2 = listOfUserControls_v2;
				}
			}
		}


		/// <summary>
		/// Groups belong to the profile, not to a channel, so one pass converts all of them. When a
		/// transmit channel exists, the first pass does the work. Running the receive pass as well
		/// would add the same group numbers again, and SortedList.Add throws on a duplicate key.
		/// The receive pass therefore runs only when no transmit channel exists.
		/// </summary>
		private void convertAndIncrustGroups_v2(SettingEEP origEep)
		{
			convertAndIncrustGroups_v2_byChannel(origEep, true);
			if (origEep.txChannel == null) convertAndIncrustGroups_v2_byChannel(origEep, false);
		}

		/// <summary>
		/// Copies the group, subgroup, subsubgroup and member hierarchy. It then resolves every
		/// stored disablement number into a reference to the group object it names. The pass does
		/// nothing if the v1 channel for the chosen direction is null.
		/// </summary>
		private void convertAndIncrustGroups_v2_byChannel(SettingEEP origEep, bool directionKNXtoENO)
		{
			SettingChannel oldChan = null;
			SettingChannel_v2 newChan = null;

			if (directionKNXtoENO)
			{
				oldChan = origEep.txChannel;
				newChan = this.txChannel_v2;
			}
			else
			{
				oldChan = origEep.rxChannel;
				newChan = this.rxChannel_v2;
			}

			if (oldChan == null) return;

			// New groups are keyed by their group number.
			foreach (SettingGroup group in origEep.groups.Values)
			{
				// Each name is carried over as the "default" translation, and each level is linked
				// to its v2 parent through its constructor.
				MultiLanguageText name_MLT = new MultiLanguageText();
				name_MLT.add_translationText(group.Name, "default");

				SettingGroup_v2 group_v2 = new SettingGroup_v2(name_MLT, group.Number, this);

				foreach (SettingSubGroup subGroup in group.SubGroups.Values)
				{
					MultiLanguageText name_MLT1 = new MultiLanguageText();
					name_MLT1.add_translationText(subGroup.Name, "default");

					SettingSubGroup_v2 subGroup_v2 = new SettingSubGroup_v2(name_MLT1, subGroup.Number, group_v2);

					foreach (SettingSubSubGroup subSubGroup in subGroup.SubSubGroups.Values)
					{
						MultiLanguageText name_MLT2 = new MultiLanguageText();
						name_MLT2.add_translationText(subSubGroup.Name, "default");

						SettingSubSubGroup_v2 subSubGroup_v2 = new SettingSubSubGroup_v2(name_MLT2, subSubGroup.Number, subGroup_v2);

						foreach (SettingMember member in subSubGroup.Members.Values)
						{
							SettingChannel_v2 channel;
							if (member.ComObj.channel.directionKNXtoENO)
							{
								channel = this.txChannel_v2;
							}
							else
							{
								channel = this.rxChannel_v2;
							}

							SettingComObj_v2 comObj_v2 = channel.get_comObj(member.ComObj.index);

							SettingMember member_v2 = new SettingMember(comObj_v2, subSubGroup_v2);
							subSubGroup_v2.addMember(member_v2);
						}

						// The disablement numbers are copied under new keys 0, 1, 2 and so on,
						// which renumbers them in enumeration order. Keys such as 3 and 7 in the
						// source become 0 and 1.
						foreach (int number in subSubGroup.GroupDisablements_numbers.Values) subSubGroup_v2.GroupDisablements_numbers.Add(subSubGroup_v2.GroupDisablements_numbers.Count, number);
						foreach (int number in subSubGroup.SubGroupDisablements_numbers.Values) subSubGroup_v2.SubGroupDisablements_numbers.Add(subSubGroup_v2.SubGroupDisablements_numbers.Count, number);
						foreach (int number in subSubGroup.SubSubGroupDisablements_numbers.Values) subSubGroup_v2.SubSubGroupDisablements_numbers.Add(subSubGroup_v2.SubSubGroupDisablements_numbers.Count, number);

						subGroup_v2.addSubSubGroup_v2(subSubGroup_v2);
					}

					group_v2.addSubGroup_v2(subGroup_v2);
				}
				// Adding a group whose Number is already a key throws.
				this.groups_v2.Add(group.Number, group_v2);
			}


			// Runs only after every group is added, so a number that points to a group converted
			// later in the loop still resolves.
			foreach (SettingGroup_v2 group in this.groups_v2.Values)
			{
				foreach (SettingSubGroup_v2 subGroup in group.SubGroups_v2.Values)
				{
					foreach (SettingSubSubGroup_v2 subSubGroup in subGroup.SubSubGroups_v2.Values)
					{
						foreach (int number in subSubGroup.SubSubGroupDisablements_numbers.Values)
						{
							// A subsubgroup number is looked up only within the same subgroup, and
							// a subgroup number only within the same group. A group number is
							// looked up across the whole profile. Numbers that match nothing are
							// skipped and leave no reference.
							SettingSubSubGroup_v2 causedDisabledSubSubGroup = subGroup.getSubSubGroup_v2(number);

							if (causedDisabledSubSubGroup != null)
							{
								subSubGroup.CausesSubSubGroupDisablements.Add(subSubGroup.CausesSubSubGroupDisablements.Count, causedDisabledSubSubGroup);
							}
						}

						foreach (int number in subSubGroup.SubGroupDisablements_numbers.Values)
						{
							SettingSubGroup_v2 causedDisabledSubGroup = group.getSubGroup_v2(number);

							if (causedDisabledSubGroup != null)
							{
								subSubGroup.CausesSubGroupDisablements.Add(subSubGroup.CausesSubGroupDisablements.Count, causedDisabledSubGroup);
							}
						}

						foreach (int number in subSubGroup.GroupDisablements_numbers.Values)
						{
							SettingGroup_v2 causedDisabledGroup = this.getGroup_v2(number);

							if (causedDisabledGroup != null)
							{
								subSubGroup.CausesGroupDisablements.Add(subSubGroup.CausesGroupDisablements.Count, causedDisabledGroup);
							}
						}
					}
				}
			}
		}



		public SettingGroup getGroup(int number)
		{
			// IndexOfKey returns -1 for a missing key, so an unknown number yields null instead of
			// throwing.
			int index = this.groups.IndexOfKey(number);
			if (index >= this.groups.Count || index < 0) return null;
			return this.groups.Values[index];
		}

		public SettingGroup_v2 getGroup_v2(int number)
		{
			int index = this.groups_v2.IndexOfKey(number);
			if (index >= this.groups_v2.Count || index < 0) return null;
			return this.groups_v2.Values[index];
		}


		/// <summary>
		/// Returns the transmit or the receive v2 channel, or null when that direction has no
		/// channel yet.
		/// </summary>
		public SettingChannel_v2 get_channel(bool isTxChannel)
		{
			SettingChannel_v2 chan = null;
			if (isTxChannel)
			{
				if (this.txChannel_v2 != null)
				{
					return this.txChannel_v2;
				}
			}
			else
			{
				if (this.rxChannel_v2 != null)
				{
					return this.rxChannel_v2;
				}
			}

			return chan;
		}

		/// <summary>
		/// Creates a channel in one direction for this profile and replaces any channel already
		/// held for that direction. It uses the shared Constants.settings for indexes, counts and
		/// the device catalogue. At 32 channels in that direction, it shows a message and returns
		/// null before creating anything. Otherwise it fills fields, default data and com objects
		/// from the catalogue, refreshes the ETS indexes and logs the new channel.
		/// </summary>
		public virtual SettingChannel_v2 addNew_Channel(configuration dialog, DeviceEEPimplementation devEepImp,
			bool directionKNXtoENO, MultiLanguageText channelName_MLT, short ch_new_absolutIndex, System.Xml.XmlDocument xDoc)
		{
			// Channel absolut index of the last added RX or TX channel
			short lastUsedRXChannelIndex = Constants.settings.getLastUsedChannelIndex(false);
			// Example: if the last transmit index is 5 and 9 is requested, the index becomes 6. A
			// requested 3 is kept, because only indexes past the next free one are pulled back.
			short lastUsedTXChannelIndex = Constants.settings.getLastUsedChannelIndex(true);

			// Let's proceed in a 'sequencial' way, this is: let's add the new channel index as the previous TX or RX independently
			// is anywhere placed (thus, in the case the TX is added and the last one was an RX then it is added as it were the first TX)
			if (directionKNXtoENO)
			{
				if (ch_new_absolutIndex > lastUsedTXChannelIndex + 1) ch_new_absolutIndex = (short)(lastUsedTXChannelIndex + 1);
			}
			else
			{
				if (ch_new_absolutIndex > lastUsedRXChannelIndex + 1) ch_new_absolutIndex = (short)(lastUsedRXChannelIndex + 1);
			}

			// Both counts are read here, but only the one for the requested direction is checked
			// below.
			short num_KNXtoENO_channels = Constants.settings.get_KNXtoENO_channels();
			short num_ENOtoKNX_channels = Constants.settings.get_ENOtoKNX_channels();

			if (directionKNXtoENO)
			{
				if (!(num_KNXtoENO_channels < 32))
				{
					// 32 TX channels
					dialog.show_PopUp_msg(Resources.ResourceManager.GetString("text89"));
					return null;
				}
			}
			else
			{
				if (!(num_ENOtoKNX_channels < 32))
				{
					// 32 RX channels
					dialog.show_PopUp_msg(Resources.ResourceManager.GetString("text88"));
					return null;
				}
			}

			// The channel is built with the clamped absolute index.
			SettingChannel_v2 newChannel = new SettingChannel_v2(Constants.settings, directionKNXtoENO, this, channelName_MLT, (short)ch_new_absolutIndex);
			newChannel.listOfFields_v2 = Constants.settings.deviceCatalogue.get_listOfFields_v2(dialog, devEepImp.Rorg, devEepImp.Func, devEepImp.Type, devEepImp.Variant, !devEepImp.DeviceIsEnoActive, directionKNXtoENO, xDoc);

			if (directionKNXtoENO)
			{
				// Default transmit data is normalised to exactly four bytes. Bytes past four are
				// dropped, and missing bytes stay zero.
				byte[] defaultDATA_buff = Constants.settings.deviceCatalogue.get_defaultTXData(dialog, devEepImp.Rorg, devEepImp.Func, devEepImp.Type, devEepImp.Variant, !devEepImp.DeviceIsEnoActive, xDoc);
				byte[] defaultDATA = new byte[4];
				byte[] txDATA = new byte[4];

				for (int i = 0; i < defaultDATA.Length && i < defaultDATA_buff.Length; i++) defaultDATA[i] = defaultDATA_buff[i];
				// This extra lines are intended to decode properly the 1 byte, or more is not decoded properly
				// specially with rocker switches and separate buttons
				if (defaultDATA_buff.Length == 1)
				{
					// Example: a one-byte default of 0x30 first lands at index 0 and is then
					// swapped into index 3, giving 00 00 00 30.
					byte bufftest = defaultDATA[3];
					defaultDATA[3] = defaultDATA[0];
					defaultDATA[0] = bufftest;
				}

				// The transmit data is a separate array with the same contents, so later edits to
				// it leave the default bytes unchanged.
				for (int i = 0; i < defaultDATA.Length; i++) txDATA[i] = defaultDATA[i];

				newChannel.defaultTXchannelData.data = defaultDATA;
				newChannel.TXchannelData.data = txDATA;
			}
			else
			{
				newChannel.logicFields_v2 = Constants.settings.deviceCatalogue.get_RX_logicFields_v2(dialog, devEepImp.Rorg, devEepImp.Func, devEepImp.Type, devEepImp.Variant, !devEepImp.DeviceIsEnoActive, xDoc);
			}

			// The channel is attached to this profile before its com objects are added and before
			// the ETS indexes are refreshed.
			if (directionKNXtoENO)
			{
				this.txChannel_v2 = newChannel;
			}
			else
			{
				this.rxChannel_v2 = newChannel;
			}

			short next_COo_index = Constants.settings.get_used_COs();
			bool addMandatoryComObjects = !devEepImp.DeviceIsEnoActive;
			// Mandatory com objects are requested only when the device is not marked as
			// Eno-active.
			SortedList<int, SettingComObj_v2> comObjs = Constants.settings.deviceCatalogue.getListOfComObjects_v2(dialog, newChannel, devEepImp.Rorg, devEepImp.Func, devEepImp.Type, devEepImp.Variant, addMandatoryComObjects, directionKNXtoENO, xDoc);
			newChannel.add_listOfComObjects_v2(dialog, comObjs);

			Constants.settings.update_realETSindexs(dialog);
			dialog.write_stdout_line(Resources.ResourceManager.GetString("text86") + newChannel.absolutIndex + " \"" + newChannel.name + "\"" + Resources.ResourceManager.GetString("text87"));

			return newChannel;
		}

		/// <summary>
		/// Lists the channels present under keys 0, 1 and so on, transmit first. With only a
		/// receive channel, it sits under key 0, and with no channels the list is empty.
		/// </summary>
		public static SortedList<int, SettingChannel_v2> CreateSortedListOf_channels(SettingEEP_v2 eep)
		{
			SortedList<int, SettingChannel_v2> sortedListOf_channels = new SortedList<int, SettingChannel_v2>();

			if (eep.txChannel_v2 != null) sortedListOf_channels.Add(sortedListOf_channels.Count, eep.txChannel_v2);
			if (eep.rxChannel_v2 != null) sortedListOf_channels.Add(sortedListOf_channels.Count, eep.rxChannel_v2);

			return sortedListOf_channels;
		}

		/// <summary>
		/// Returns the profile after _currEep, moving on to the following devices when the current
		/// device has no further profile. _currDev is updated by reference to the device that holds
		/// the returned profile. Once the devices run out, _currDev ends as null and the method
		/// returns null.
		/// </summary>
		public static SettingEEP_v2 GetNextEEPInAnyDevice(SettingEEP_v2 _currEep, ref SettingDevice_v2 _currDev, Settings_v2 _currSettings)
		{
			// The search continues inside the current device only when both the profile and its
			// device are given.
			if (_currEep != null && _currDev != null) _currEep = SettingEEP_v2.GetNextEEPInList(_currEep, _currDev.listOfEEPs_v2);

			if (_currEep == null)
			{
				bool stop = false;

				// Each device reached here is searched with a null current profile, so its first
				// profile is taken. Devices with no profiles are passed over until one yields a
				// profile or GetNextDevice returns null.
				while (!stop)
				{
					_currDev = SettingDevice_v2.GetNextDevice(_currDev, _currSettings.ListOfDevices_v2);

					if (_currDev == null) stop = true;

					else
					{
						_currEep = SettingEEP_v2.GetNextEEPInList(_currEep, _currDev.listOfEEPs_v2);

						if (_currEep != null) stop = true;
					}
				}

			}

			return _currEep;
		}

		/// <summary>
		/// With a null current profile, this returns the first entry, or null for an empty list.
		/// Otherwise it returns the first entry after one that Equals the current profile. It
		/// returns null when the current profile is the last entry or is not found.
		/// </summary>
		public static SettingEEP_v2 GetNextEEPInList(SettingEEP_v2 _currEEP, SortedList<int, SettingEEP_v2> _sortedList)
		{
			SettingEEP_v2 _nextEep = null;

			bool next = false;
			foreach (SettingEEP_v2 eep in _sortedList.Values)
			{
				if (_currEEP == null)
				{
					_nextEep = eep;
					break;
				}
				else if (eep.Equals(_currEEP))
				{
					// Entries equal to the current one set this flag again instead of being
					// returned, so equal duplicates right after it are skipped.
					next = true;
				}
				else if (next)
				{
					_nextEep = eep;
					break;
				}
			}

			return _nextEep;
		}
	}
}
