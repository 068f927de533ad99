/*
 * Holds one device entry from the catalogue XML with its translatable label and owning group node.
 * The constructor reads the isJalvirix and isPrioritary flags from direct child elements through
 * the catalogue in settings; the other members only get or replace stored values.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using JaldeLor;
using JaldeLor.Tools;
using JaldeLor.Resources;

namespace JaldeLor.Model
{
    public class DeviceNode
    {
        private XmlElement deviceXml;
        private MultiLanguageText text_MLT;
        private DeviceGroupNode parent;
        private bool isJalvirix;
        private bool isPrioritary;

        /// <summary>
        /// A flag is true only when the catalogue returns exactly "1"; null or any other text gives
        /// false.
        /// </summary>
        public DeviceNode(DeviceGroupNode parent, MultiLanguageText text_MLT, XmlElement device_xml, Settings_v2 settings)
        {
            this.parent = parent;
            // deviceXml is stored before device_xml is passed by ref to the catalogue, so a
            // reassignment there does not change the stored element.
            deviceXml = device_xml;
            this.text_MLT = text_MLT;
            bool _isJalvirix = false;
            bool _isPrioritary = false;
            //nodes with invalid "isJalvirix" values are automatically considered to be eep nodes
            string auxIsJalvirix = settings.deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, "isJalvirix");
            if (auxIsJalvirix != null && auxIsJalvirix.Equals("1"))
                _isJalvirix = true;
            isJalvirix = _isJalvirix;
            string auxIsEepPrioritary = settings.deviceCatalogue.checkAndGet_onlyOneDirectChildWithTagName(ref device_xml, "isPrioritary");
            if (auxIsEepPrioritary != null && auxIsEepPrioritary.Equals("1"))
                _isPrioritary = true;
            isPrioritary = _isPrioritary;
        }

        /// <summary>
        /// Replacing the XML does not re-read IsJalvirix or IsEepPrioritary; they keep the values
        /// parsed in the constructor.
        /// </summary>
        public XmlElement DeviceXml
        {
            get { return deviceXml; }
            set { deviceXml = value; }
        }

        public string get_text(string lang)
        {
            return text_MLT.get_translationText(lang);
        }

        public void set_text(string text, string lang)
        {
            text_MLT.add_translationText(text, lang);
        }

        public MultiLanguageText get_text_MLT()
        {
            return text_MLT;
        }

        /// <summary>
        /// Later get_text and set_text calls go to the replacement object.
        /// </summary>
        public void set_text_MLT(MultiLanguageText text_MLT)
        {
            this.text_MLT = text_MLT;
        }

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
        /// The setter overrides the value parsed in the constructor without touching the XML.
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
        /// The setter overrides the parsed isPrioritary value and leaves the XML unchanged.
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
