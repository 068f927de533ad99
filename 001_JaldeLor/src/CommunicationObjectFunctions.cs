using System;
using System.Collections;
using System.Globalization;
using EIBA.Interop.EtecDOM;

namespace JaldeLor
{
    /// <summary>
    /// Acts on the communication objects of the ETS device (Constants._theDevice) so that they
    /// mirror the settings: objects are found by their number (the realETSindex of the settings),
    /// shown or hidden through their visibility parameter (Ets3Helper.GetVisibilityParameterFor),
    /// and get name, description, flags, data type and group addresses from a ComObjectProps.
    /// </summary>
    public class CommunicationObjectFunctions
    {
        /// <summary>
        /// Removes every group address link of every communication object of the device.
        /// </summary>
        public static void unlink_allAssociations(configuration dialog)
        {
            foreach (IDeviceCommunicationObject co in Constants._theDevice.DeviceCommunicationObjects)
            {
                co.Associations.Clear();
            }
            write_stdout_line(dialog, "The group addresses of all communication objects have been removed.");
        }

        /// <summary>
        /// Hides the communication object with this number: its visibility parameter gets a value
        /// other than the one that shows it.
        /// </summary>
        public static void hide(configuration dialog, short comObjNumber)
        {
            IDeviceCommunicationObject co = get_comObjectRef_any(dialog, comObjNumber);
            if (co == null)
            {
                return;
            }
            if (!set_visibility(co, false))
            {
                write_stdout_line(dialog, "Communication object " + comObjNumber.ToString() + " has no visibility parameter: it cannot be hidden.");
            }
        }

        /// <summary>
        /// Returns the communication object of the ETS device with this number, visible or not, or
        /// null (with a log line) when the device has none.
        /// </summary>
        public static IDeviceCommunicationObject get_comObjectRef_any(configuration dialog, short comObjNumber)
        {
            if (Constants._theDevice != null)
            {
                foreach (IDeviceCommunicationObject co in Constants._theDevice.DeviceCommunicationObjects)
                {
                    if (co.CommunicationObjectNumber == comObjNumber)
                    {
                        return co;
                    }
                }
            }
            write_stdout_line(dialog, "Communication object " + comObjNumber.ToString() + " was not found in the ETS device.");
            return null;
        }

        /// <summary>
        /// Writes the properties into the ETS communication object. show makes it visible; the
        /// other flags choose what is written: name and description, the five flags and the
        /// priority, the size and datapoint type, and the group addresses (which then are exactly
        /// those of props).
        /// </summary>
        public static void apply_properties(configuration dialog, ComObjectProps props, IDeviceCommunicationObject co,
            bool show, bool applyTexts, bool applyFlags, bool applyDataType, bool applyGroupAddresses)
        {
            if (props == null || co == null)
            {
                return;
            }
            DeviceCommunicationObject dco = co as DeviceCommunicationObject;
            if (dco == null)
            {
                write_stdout_line(dialog, "Communication object " + co.CommunicationObjectNumber.ToString() + " cannot be modified.");
                return;
            }

            if (show)
            {
                // An object without visibility parameter is always shown.
                set_visibility(co, true);
            }
            if (applyTexts)
            {
                dco.Name = props.get_name() == null ? "" : props.get_name();
                dco.Description = props.get_description() == null ? "" : props.get_description();
            }
            if (applyFlags)
            {
                dco.CommunicationEnabled = props.get_communicationEnabled();
                dco.ReadEnabled = props.get_readEnabled();
                dco.WriteEnabled = props.get_writeEnabled();
                dco.TransmissionEnabled = props.get_transmissionEnabled();
                dco.UpdateEnabled = props.get_updateEnabled();
                dco.TransmissionPriority = props.get_transmissionPriority();
            }
            if (applyDataType)
            {
                short lengthCode = convert_sizeInBits_to_dataTypeLength(props.get_length());
                if (lengthCode >= 0)
                {
                    dco.CommunicationObjectLength = lengthCode;
                }
                dco.DataType = props.get_dataTypeMainIndex();
                dco.DataSubtype = props.get_dataTypeSubIndex();
            }
            if (applyGroupAddresses)
            {
                Associations associations = co.Associations;
                associations.Clear();
                SortedList groupAddresses = props.get_groupAddresses();
                if (groupAddresses != null)
                {
                    foreach (string groupAddress in groupAddresses.Values)
                    {
                        associations.Add(groupAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Size in bits of an ETS communication object length code (Constants.CO_length_*): 0..6
        /// give 1..7 bits, 7 gives 8, 8..14 give 16, 24, 32, 48, 64, 80 and 112 bits; other codes
        /// give -1.
        /// </summary>
        public static short convert_dataTypeLength_to_sizeInBits(short dataTypeLength)
        {
            return Ets3Helper.ConvertCommunicationLengthToSizeInBits(dataTypeLength);
        }

        /// <summary>
        /// Inverse of convert_dataTypeLength_to_sizeInBits; -1 for a size that has no code.
        /// </summary>
        private static short convert_sizeInBits_to_dataTypeLength(short sizeInBits)
        {
            for (short code = Constants.CO_length_1bit; code <= Constants.CO_length_14bytes; code++)
            {
                if (convert_dataTypeLength_to_sizeInBits(code) == sizeInBits)
                {
                    return code;
                }
            }
            return -1;
        }

        /// <summary>
        /// Sets the object's visibility parameter: to the value that shows the object, or to
        /// another value of the parameter to hide it. False when the object has no such parameter.
        /// </summary>
        private static bool set_visibility(IDeviceCommunicationObject co, bool visible)
        {
            if (co.CommunicationObject == null || co.CommunicationObject.ParentParameter == null)
            {
                return false;
            }
            IDeviceParameter parameter = Ets3Helper.GetVisibilityParameterFor(co);
            if (parameter == null)
            {
                return false;
            }
            object showingValue = co.CommunicationObject.ParentParameterValue;
            if (visible)
            {
                parameter.Value = showingValue;
                return true;
            }

            string showingText = Convert.ToString(showingValue, CultureInfo.InvariantCulture);
            // An enumerated parameter gets the first of its values that does not show the object;
            // any other parameter gets 0, or 1 when 0 is the showing value.
            foreach (IParameterEnumValue enumValue in parameter.Parameter.ParameterType.ParameterEnumValues)
            {
                if (enumValue.RealValue.ToString(CultureInfo.InvariantCulture) != showingText)
                {
                    parameter.Value = enumValue.RealValue;
                    return true;
                }
            }
            parameter.Value = showingText == "0" ? 1 : 0;
            return true;
        }

        private static void write_stdout_line(configuration dialog, string line)
        {
            if (dialog != null)
            {
                dialog.write_stdout_line(line);
            }
        }
    }
}
