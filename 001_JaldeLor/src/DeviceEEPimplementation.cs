/*
 * Holds one equipment-profile entry: the rorg, func and type bytes, a variant text and the
 * deviceIsEnoActive flag. It can be built from a catalogue XML element or directly from values.
 * The XML constructor reads five direct child elements through DeviceCatalogue helpers, converts
 * three of them to bytes and keeps variant as raw text. All five values are exposed through plain
 * read/write properties that do no checking.
 */
using System;
using System.Linq;
using System.Xml;


namespace JaldeLor
{
    public class DeviceEEPimplementation
    {
        private byte rorg;
        private byte func;
        private byte type;
        private string variant;
        private bool deviceIsEnoActive;


        //constructor from catalogue xml element
        public DeviceEEPimplementation(configuration dialog, XmlElement eepImpl)
        {
            // A new DeviceCatalogue is created only so its reading and conversion helpers can be
            // used; the dialog parameter is not used by this constructor.
            DeviceCatalogue catalogue = new DeviceCatalogue();

            //read texts
            string rorgText = catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "rorg");
            string funcText = catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "func");
            string typeText = catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "type");
            string variantText = catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "variant");
            string enoActiveText = catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "deviceIsEnoActive");

            //convert texts
            byte rorgValue = catalogue.convert_oneByteText_to_byte(rorgText);
            byte funcValue = catalogue.convert_oneByteText_to_byte(funcText);
            byte typeValue = catalogue.convert_oneByteText_to_byte(typeText);
            // Variant is kept exactly as read, with no conversion or trimming.
            string variantValue = variantText;
            bool enoActiveValue;
            // Only the exact text "1" gives true; "true", "01", " 1" or any other text gives
            // false, because string.Equals is ordinal and exact.
            if (enoActiveText.Equals("1"))
            {
                enoActiveValue = true;
            }
            else
            {
                enoActiveValue = false;
            }

            //store values
            this.rorg = rorgValue;
            this.func = funcValue;
            this.type = typeValue;
            this.variant = variantValue;
            this.deviceIsEnoActive = enoActiveValue;
        }


        //constructor from values
        public DeviceEEPimplementation(byte rorg, byte func, byte type, string variant, bool deviceIsEnoActive)
        {
            // No range or null checks are made here; a null variant is stored as it is.
            this.rorg = rorg;
            this.func = func;
            this.type = type;
            this.variant = variant;
            this.deviceIsEnoActive = deviceIsEnoActive;
        }


        public string Variant
        {
            get { return variant; }
            set { variant = value; }
        }


        public byte Rorg
        {
            get { return rorg; }
            set { rorg = value; }
        }


        public byte Func
        {
            get { return func; }
            set { func = value; }
        }


        public byte Type
        {
            get { return type; }
            set { type = value; }
        }


        public bool DeviceIsEnoActive
        {
            get { return deviceIsEnoActive; }
            set { deviceIsEnoActive = value; }
        }
    }
}
