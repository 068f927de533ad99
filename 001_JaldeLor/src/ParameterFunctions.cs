using System;
using System.Windows.Forms;
using EIBA.Interop.EtecHawk;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecFwk;

namespace JaldeLor
{
    /// <summary>
    /// Lookup helpers over a device's parameters. Each search returns the first match in collection
    /// order, or null when there is none.
    /// </summary>
    class ParameterFunctions
    {
        // ***********************************************************************************
        //                                PUBLIC METHODS   
        // ***********************************************************************************
        /// <summary>
        /// Function: Obtiene los parámetros de un dispositivo en función de su Unique Number.
        /// </summary>
        /// <param name="dev"> Dispositivo al que se accederá. El dispositivo debe tener algún parámetro</param>
        /// <param name="uniqueNum"> uniqueNumber del parámetro al que se quiere acceder</param>
        /// <returns>Devuelve los parámetros de un dispositivo en función de su Unique Number, o null si no se encuentra.
        /// </returns>
        // ##################### Funciones de acceso con Unique Number ########################
        public static IDeviceParameter getParameter_from_DeviceAndUniqueNumber(IDevice dev, int uniqueNum)
        {
            // dev must not be null. With duplicate unique numbers, only the first one is ever
            // returned.
            foreach (IDeviceParameter par in dev.DeviceParameters)
            {
                if (par.Parameter.UniqueNumber.Equals(uniqueNum))
                {
                    return par;
                }
            }
            return null;
        }


        // ##################### Funciones de acceso con nombre interno ########################

        /// <summary>
        /// Function: Obtiene los parámetros asociados a un dispositivo con un nombre interno.
        /// </summary>
        /// <param name="dev"> puntero a dispositivo al que se le quiere acceder</param>
        /// <param name="internalName"> nombre interno, unico, asociado al parámetro en ekd</param>
        /// <returns>Puntero a parámetro</returns>
        public static IDeviceParameter getParameter_from_InternalName(IDevice dev, string internalName)
        {
            foreach (IDeviceParameter par in dev.DeviceParameters)
            {
                // The comparison is exact and case-sensitive.
                if (par.Parameter.Name.Equals(internalName))
                {
                    return par;
                }
            }
            return null;
        }

        // ##################### Funciones de acceso a parámetros ########################

        /// <summary>
        /// Function: Obtiene el valor enumerado de un parámetro en función de su valor real.
        /// </summary>
        /// <param name="parameter"> parámetro del que se quiere obtener el valor</param>
        /// <param name="realValue"> valor real buscado</param>
        /// <returns>Valor enumerado, o null si no se encuentra</returns>
        public static IParameterEnumValue getParameterEnumValue_from_ParameterAndRealValue(IDeviceParameter parameter, int realValue)
        {
            // The parameter must be of an enumerated type. If several entries share a real value,
            // the first one wins.
            foreach (IParameterEnumValue enumVal in parameter.Parameter.ParameterType.ParameterEnumValues)
            {
                if (enumVal.RealValue == realValue)
                {
                    return enumVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Function: Obtiene el valor enumerado de un parámetro en función de su valor mostrado.
        /// </summary>
        /// <param name="parameter"> parámetro del que se quiere obtener el valor</param>
        /// <param name="displayedValue"> valor mostrado buscado</param>
        /// <returns>Valor enumerado, o null si no se encuentra</returns>
        public static IParameterEnumValue getParameterEnumValue_from_ParameterAndDisplayedValue(IDeviceParameter parameter, string displayedValue)
        {
            foreach (IParameterEnumValue enumVal in parameter.Parameter.ParameterType.ParameterEnumValues)
            {
                // The comparison is exact and case-sensitive, so the text must match the shown
                // value character for character.
                if (enumVal.DisplayedValue == displayedValue)
                {
                    return enumVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Function: escribe una cadena en un parámetro de tipo cadena (ripple)
        /// </summary>
        /// <param name="par"> puntero al parámetro.</param>
        /// <param name="str"> cadena a escribir </param>
        public static void write_string_to_Parameter_etecBTstring(IDeviceParameter par, String str)
        {
            // The write is ignored when the parameter is not a string type or when str is null.
            if (par.Parameter.ParameterType.BaseType == EtecBaseType.eBTstring &&
                str != null)
            {
                // Values longer than 14 characters are cut. For example, a 20-character name keeps
                // its first 14.
                par.Value = str.Length > 14 ? str.Substring(0, 14) : str;
            }
        }
    }
}
