/*
 * Holds one EEP implementation entry of a device, either read from an XML element or given
 * directly: rorg, func and type as bytes, a variant string and an on/off flag. The XML constructor
 * fetches each value from a single direct child element through DeviceCatalogue helpers and
 * converts the three codes from text to bytes.
 */
using System;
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

        public DeviceEEPimplementation(configuration dialog, XmlElement eepImpl)
        {
            DeviceCatalogue deviceCatalogue = new DeviceCatalogue();
            string rorgString = deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "rorg");
            string funcString = deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "func");
            string typeString = deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "type");
            string variantString = deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "variant");
            string deviceIsEnoActiveString = deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepImpl, "deviceIsEnoActive");
           
            // The parsed values sit in locals until they are copied to the fields at the end, so a
            // conversion that throws leaves no half-filled object behind.
            byte rorg = deviceCatalogue.convert_oneByteText_to_byte(rorgString);
            byte func = deviceCatalogue.convert_oneByteText_to_byte(funcString);
            byte type = deviceCatalogue.convert_oneByteText_to_byte(typeString);
            string variant = variantString;
            bool deviceIsEnoActive;
            // Only the exact text "1" sets the flag; "0", "true", " 1" or any other text gives
            // false.
            if (deviceIsEnoActiveString.Equals("1")) deviceIsEnoActive = true; else deviceIsEnoActive = false;

            this.rorg = rorg;
            this.func = func;
            this.type = type;
            this.variant = variant;
            this.deviceIsEnoActive = deviceIsEnoActive;
        }        
        

        /// <summary>
        /// Builds an entry from values that are already parsed, with no checking.
        /// </summary>
        public DeviceEEPimplementation(byte rorg, byte func, byte type,
                                 string variant, bool deviceIsEnoActive)
        {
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
