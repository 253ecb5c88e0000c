namespace Evmeria.HMPro.Core.Utility
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Calculations and checks on the values read from a device.
    /// </summary>
    public static class GeneralMethods
    {
        /// <summary>
        /// True when the text holds only letters and digits.
        /// </summary>
        public static bool IsAlphaNumericString(string text)
        {
            return Regex.IsMatch(text, "^[a-zA-Z0-9]*$");
        }

        /// <summary>
        /// Mean arterial pressure: diastolic plus a third of the pulse pressure, rounded.
        /// </summary>
        public static int CalculateMADValue(int systolic, int diastolic)
        {
            return (int)Math.Round((systolic + 2.0 * diastolic) / 3.0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC; a time that is not UTC is taken as local time.
        /// </summary>
        public static long DateTimeToUnix(DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Body mass index from the weight in kg and the height in cm; 0 when the height is not known.
        /// </summary>
        public static decimal CalculateBMIOnMetricMeasurement(decimal weightInKg, decimal heightInCm)
        {
            if (heightInCm <= 0)
            {
                return 0;
            }

            decimal heightInMeter = heightInCm / 100;
            return Math.Round(weightInKg / (heightInMeter * heightInMeter), 1);
        }
    }
}
