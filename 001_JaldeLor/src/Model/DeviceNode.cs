using System;
using System.Windows.Forms;
using System.Xml;

namespace JaldeLor.Model
{
    /// <summary>
    /// Node class, contains the properties of each device which can be programmed
    /// </summary>
    public class DeviceNode
    {
        /// <summary>
        /// Kept as passed to the constructor. The lookups below take device_xml by ref, but the
        /// field was already assigned.
        /// </summary>
        private XmlElement deviceXml;               // contains group (non-jalvirix) or devicesInGroup (jalvirix) XML element

        private MultiLanguageText text_MLT;         // text

        private DeviceGroupNode parent;             // group node

        private bool isJalvirix;                     // indicates if the device is Jalvirix
        private bool isPrioritary;                  // indicates if its EEPs are prioritary

        // Constructor
        public DeviceNode(DeviceGroupNode parent, MultiLanguageText text_MLT, XmlElement device_xml, Settings_v2 settings)
        {
            this.parent = parent;
            this.deviceXml = device_xml;
            this.text_MLT = text_MLT;

            bool isJalvirix = false;
            bool isPrioritary = false;

            // Only a text of exactly "1" sets the flag. A missing element or any other text leaves
            // it false.
            string isJalvirixValue = settings.deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref device_xml,
                                                                                     "isJalvirix");
            if (isJalvirixValue != null)
            {
                if (isJalvirixValue.Equals("1"))
                {
                    isJalvirix = true;
                }
            }
            this.isJalvirix = isJalvirix;

            // Parsed by the same rule as isJalvirix: only "1" counts as true.
            string isPrioritaryValue = settings.deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref device_xml,
                                                                                     "isPrioritary");
            if (isPrioritaryValue != null)
            {
                if (isPrioritaryValue.Equals("1"))
                {
                    isPrioritary = true;
                }
            }
            this.isPrioritary = isPrioritary;
        }

        /// <summary>
        /// Method to get deviceXml property
        /// </summary>
        public XmlElement DeviceXml
        {
            get
            {
                return deviceXml;
            }
            set
            {
                deviceXml = value;
            }
        }

        /// <summary>
        /// Method to get text in language specified
        /// </summary>
        public string get_text(string lang)
        {
            return text_MLT.get_translationText(lang);
        }

        /// <summary>
        /// Method to set text in language specified
        /// </summary>
        public void set_text(string text, string lang)
        {
            // Writes into the shared text_MLT instance, so callers holding it through get_text_MLT
            // see the change.
            text_MLT.add_translationText(text, lang);
        }

        /// <summary>
        /// Method to get text_MLT property
        /// </summary>
        public MultiLanguageText get_text_MLT()
        {
            // Returns the instance itself, not a copy.
            return text_MLT;
        }

        /// <summary>
        /// Method to set text_MLT property
        /// </summary>
        public void set_text_MLT(MultiLanguageText text_MLT)
        {
            // Replaces the reference. Objects obtained earlier from get_text_MLT keep the old
            // texts.
            this.text_MLT = text_MLT;
        }

        /// <summary>
        /// Method to get parent node
        /// </summary>
        public DeviceGroupNode Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        /// <summary>
        /// Method to get if it is Jalvirix device
        /// </summary>
        public bool IsJalvirix
        {
            get
            {
                return isJalvirix;
            }
            set
            {
                isJalvirix = value;
            }
        }

        /// <summary>
        /// Method to get if EEPs are prioritary
        /// </summary>
        public bool IsEepPrioritary
        {
            get
            {
                return isPrioritary;
            }
            set
            {
                isPrioritary = value;
            }
        }
    }
}
