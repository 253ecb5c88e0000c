using System;

namespace Evmeria.DeviceCommunicator.SupportLib.HelperMethods
{
    /// <summary>
    /// Conversions of values read from a device, through their text.
    /// </summary>
    public static class ConversionMethods
    {
        public static string ConvertToString(this object value)
        {
            return Convert.ToString(value);
        }

        /// <summary>
        /// The number a value's text holds: "24" gives 24, the character '1' gives 1.
        /// </summary>
        public static int ConvertToInt32(this object value)
        {
            return Convert.ToInt32(Convert.ToString(value));
        }

        public static decimal ConvertToDecimal(string value)
        {
            return Convert.ToDecimal(value);
        }

        public static decimal RoundDecimalValueForBF105ForDataStore(decimal value, int digits)
        {
            return Math.Round(value, digits);
        }
    }
}
