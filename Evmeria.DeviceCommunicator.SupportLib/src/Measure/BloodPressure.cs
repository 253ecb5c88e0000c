/*
 * Holds one blood-pressure reading as plain properties: date and time as separate DateTime values,
 * integer readings, and flags, with HSDValue nullable so it can stay unset.
 */
using System;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    public class BloodPressure
    {
        #region Properties
        public DateTime Date { get; set; }
        public DateTime Time { get; set; }
        public int Systolic { get; set; }
        public int Diastolic { get; set; }
        public int Pulse { get; set; }
        public int ReservedField { get; set; }
        public bool IsRegularHeartbitDetacted { get; set; }
        public bool IsValidSittingPossition { get; set; }
        public bool HSDDetacted { get; set; }
        public bool? HSDValue { get; set; }
        #endregion
    }
}
