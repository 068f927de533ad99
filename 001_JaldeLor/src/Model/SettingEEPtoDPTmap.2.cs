/*
 * Serializable holder for three sorted lists of devices, EEPs and conversions. They start empty
 * and can be replaced through the setters.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace JaldeLor.Model
{
	[Serializable()]
	public class SettingEEPtoDPTmap
	{
		SortedList listOfDevices;
		SortedList listOfEEPs;
		SortedList listOfConversions;

		public SettingEEPtoDPTmap ()
		{
			listOfDevices = new SortedList();
			listOfEEPs = new SortedList();
			listOfConversions = new SortedList();
		}

		public SortedList ListOf_conversions
		{
			get
			{
				return listOfConversions;
			}
			set
			{
				listOfConversions = value;
			}
		}
		public SortedList ListOf_devices
		{
			get
			{
				return listOfDevices;
			}
			set
			{
				listOfDevices = value;
			}
		}
		public SortedList ListOf_EEPs
		{
			get
			{
				return listOfEEPs;
			}
			set
			{
				listOfEEPs = value;
			}
		}
	}
}
