/*
 * Finds EtecDOM device parameters and their enum values by linear scan, and writes strings into
 * string-typed parameters. Each lookup returns the first match in enumeration order, or null when
 * none matches.
 */
using System;

using EIBA.Interop.EtecDOM;

namespace JaldeLor
{
    class ParameterFunctions
    {
        public static IDeviceParameter getParameter_from_DeviceAndUniqueNumber(IDevice dev, int uniqueNum)
        {
            foreach (IDeviceParameter par in dev.DeviceParameters)
            {
                if (par.Parameter.UniqueNumber.Equals(uniqueNum)) { return par; }
            }
            return null;
        }
        public static IDeviceParameter getParameter_from_InternalName(IDevice dev, string internalName)
        {
            foreach (IDeviceParameter par in dev.DeviceParameters)
            {
                if (par.Parameter.Name.Equals(internalName)) { return par; }
            }
            return null;
        }
        /// <summary>
        /// Matches on RealValue, while the next method matches on DisplayedValue, so an enum entry
        /// can be found from either side of the pair.
        /// </summary>
        public static IParameterEnumValue getParameterEnumValue_from_ParameterAndRealValue(IDeviceParameter parameter, int realValue)
        {
            foreach (IParameterEnumValue parEnumVal in parameter.Parameter.ParameterType.ParameterEnumValues)
            {
                if (parEnumVal.RealValue == realValue) { return parEnumVal; }
            }
            return null;
        }
        public static IParameterEnumValue getParameterEnumValue_from_ParameterAndDisplayedValue(IDeviceParameter parameter, string displayedValue)
        {
            foreach (IParameterEnumValue parEnumVal in parameter.Parameter.ParameterType.ParameterEnumValues)
            {
                if (parEnumVal.DisplayedValue == displayedValue) { return parEnumVal; }
            }
            return null;
        }

        public static void write_string_to_Parameter_etecBTstring(IDeviceParameter par, string str)
        {
            if (par.Parameter.ParameterType.BaseType == EtecBaseType.ebtEtecBTString && str != null)
            {
                // Strings over 14 characters are cut to their first 14, so a 20-character text
                // stores characters 0 to 13; a null string or a non-string parameter leaves Value
                // untouched.
                par.Value = str.Length > 14 ? str.Substring(0, 14) : str;
            }
        }
    }
}
