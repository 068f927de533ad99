/*
 * Holds one field of an EEP definition, with its direction, number, name, bit offset and bit size,
 * read from an XML element. Its Overlaps method tests whether two fields' bit ranges intersect.
 */
using System;
using System.Xml;

namespace JaldeLor.Model
{
	public class DeviceEEPField
	{
		short directionNumber; // 1 = rx, 2 = tx

		short fieldNumber;
		string fieldName;
		short fieldOffset;
		short fieldSize;

		public DeviceEEPField ( short directionNumber, System.Xml.XmlElement eepField_xml)
		{
			// Any direction other than 1 is stored as 2.
			if (directionNumber == 1)
				this.directionNumber = 1;
			else
				this.directionNumber = 2;

			DeviceCatalogue Cat = new DeviceCatalogue();

			string str_numero = Cat.checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, "number");
			string str_nombre = Cat.checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, "name");
			string str_comienzoBit = Cat.checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, "offset");
			string str_longitudBit = Cat.checkAndGet_onlyOneDirectChildWithTagName(ref eepField_xml, "size");


			// The fields are parsed only when all four child values are present. Otherwise they
			// keep their defaults of 0 and null. Convert.ToInt16 throws on text that is not
			// numeric or is out of range.
			if ((str_numero != null) && (str_nombre != null) && (str_comienzoBit != null) && (str_longitudBit != null))
			{
				fieldNumber = System.Convert.ToInt16(str_numero);
				fieldName = str_nombre;
				fieldOffset = System.Convert.ToInt16(str_comienzoBit);
				fieldSize = System.Convert.ToInt16(str_longitudBit);
			}
		}

		public short DirectionNumber
		{
			get
			{
				return directionNumber;
			}
			set
			{
				directionNumber = value;
			}
		}
		public short FieldNumber
		{
			get
			{
				return fieldNumber;
			}
			set
			{
				fieldNumber = value;
			}
		}
		public string FieldName
		{
			get
			{
				return fieldName;
			}
			set
			{
				fieldName = value;
			}
		}
		public short FieldOffset
		{
			get
			{
				return fieldOffset;
			}
			set
			{
				fieldOffset = value;
			}
		}
		public short FieldSize
		{
			get
			{
				return fieldSize;
			}
			set
			{
				fieldSize = value;
			}
		}

		/// Indica si el campo pasado como parámetro se solapa con el actual.
		public bool Overlaps(DeviceEEPField altreEepField)
		{
			short myOffset = fieldOffset;
			short myLength = fieldSize;
			short otherOffset = altreEepField.fieldOffset;
			short otherLength = altreEepField.fieldSize;
			
			if (otherOffset == myOffset)
				return true;

			if (otherOffset < myOffset)
			{
				if (otherOffset + otherLength - 1 >= myOffset)
					return true;
			}
			else
			{
				if (myOffset + myLength - 1 >= otherOffset)
					return true;
			}

			return false;
		}
	}
}
