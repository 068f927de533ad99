/*
 * Gathers settings of the running ETS3 instance through its COM interop classes. A static
 * constructor caches three things: the default language ID, whether group addresses are two-level,
 * and a registered window message. Read-only properties expose the first two. The class also
 * converts a communication-object length code to a size in bits, and finds the device parameter
 * tied to a communication object's parent parameter.
 */
using System;
using System.Runtime.InteropServices;

using EIBA.Interop.EtecFwk;
using EIBA.Interop.EtecDOM;

namespace JaldeLor
{
    public class Ets3Helper
    {
        private delegate int GetLifeDeviceConnection(IDevice device, bool localConnection, bool connectionless,
          uint accessKey, ref Guid riid, out IntPtr deviceManagement);
        [DllImport("User32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int SendMessageA(IntPtr hwnd, int message, int wparam, int lparam);
        [DllImport("User32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        static extern UInt32 RegisterWindowMessageA(string messageName);

        /// <summary>
        /// Codes 0 to 7 map to 1 to 8 bits and codes 8 to 14 to the larger sizes 16 through 112.
        /// Any other code, negative values included, gives -1. For example, code 9 gives 24.
        /// </summary>
        public static short ConvertCommunicationLengthToSizeInBits(short communicationObjectLength)
        {
            switch (communicationObjectLength)
            {
                case 0:
                    return 1;
                case 1:
                    return 2;
                case 2:
                    return 3;
                case 3:
                    return 4;
                case 4:
                    return 5;
                case 5:
                    return 6;
                case 6:
                    return 7;
                case 7:
                    return 8;
                case 8:
                    return 16;
                case 9:
                    return 24;
                case 10:
                    return 32;
                case 11:
                    return 48;
                case 12:
                    return 64;
                case 13:
                    return 80;
                case 14:
                    return 112;
                default:
                    return -1;
            }
        }
        public static uint CurrentRunningEts3Language { get { return m_Ets3LCID; } }
        private static uint m_Ets3LCID = 0;
        /// <summary>
        /// Takes the communication object's parent parameter and scans the parameters of the device
        /// that owns the object, matching by reference through the object casts. Returns null if
        /// nothing matches. The owner must be an IDevice, or the cast throws.
        /// </summary>
        public static IDeviceParameter GetVisibilityParameterFor(IDeviceCommunicationObject deviceCommObject)
        {
            IUIParameter parameter = deviceCommObject.CommunicationObject.ParentParameter;
            foreach (IDeviceParameter parameter2 in (IDeviceParameters)((IDevice)deviceCommObject.Parent).DeviceParameters)
            {
                if ((object)parameter2.Parameter == (object)parameter)
                {
                    return parameter2;
                }
            }
            return null;
        }
        public static bool UsesTwoLevelGroupaddresses { get { return m_UsesTwoLevelGroups; } } 
        private static bool m_UsesTwoLevelGroups = false;
        private static uint m_WindowMessageHotParameter;
        /// <summary>
        /// Runs once, before the first use of any static member, so both properties already hold
        /// the ETS3 values when they are read.
        /// </summary>
        static Ets3Helper()
        {
            ReadLCIDfromEts3();
            ReadTwoLevelGroupAddresses();
            m_WindowMessageHotParameter = RegisterWindowMessageA("ETS3:GETAPPPROC");
        }
        private static void ReadLCIDfromEts3()
        {
            ILocalise localiseClass = new LocaliseClass();
            uint lCID = 1033U;
            localiseClass.GetDefaultLCID(out lCID);
            m_Ets3LCID = lCID;
        }
        /// <summary>
        /// Formats the value 1 as a group address and counts the slash-separated parts. A result
        /// such as 0/1 has two parts and sets the flag; a three-part result leaves it false.
        /// </summary>
        private static void ReadTwoLevelGroupAddresses()
        {
            FormatterParserClass formatter = new FormatterParserClass();
            string groupAddr = formatter.Format(1, "eteC.GroupAddress", 0);
            m_UsesTwoLevelGroups = groupAddr.Split('/').Length == 2;
        }
    }
}
