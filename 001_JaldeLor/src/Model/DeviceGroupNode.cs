/*
 * Plain holder pairing a group's XML element with its parent element, display text and a
 * non-generic SortedList of device nodes; it has no logic, and every property reads or replaces
 * its field directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace JaldeLor.Model
{
    public class DeviceGroupNode
    {
        XmlElement groupXml;

        string text;

        XmlElement parent;

        SortedList listOfDeviceNodes;

        /// <summary>
        /// Stores the references as given, so the XML elements and the list stay shared with the
        /// caller and later changes to them show through.
        /// </summary>
        public DeviceGroupNode(XmlElement parent, string text, XmlElement group_xml, SortedList listOfDeviceNodes)
        {
            this.parent = parent;
            this.text = text;
            this.groupXml = group_xml;
            this.listOfDeviceNodes = listOfDeviceNodes;
        }

        public XmlElement Group_xml
        {
            get
            {
                return this.groupXml;
            }
            set
            {
                this.groupXml = value;
            }
        }

        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }

        public XmlElement Parent
        {
            get
            {
                return this.parent;
            }
            set
            {
                this.parent = value;
            }
        }

        public SortedList ListOfDeviceNodes
        {
            get
            {
                return this.listOfDeviceNodes;
            }
            set
            {
                this.listOfDeviceNodes = value;
            }
        }

    }
}
