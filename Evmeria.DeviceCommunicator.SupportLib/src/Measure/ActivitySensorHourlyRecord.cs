/*
 * Holds one hour's activity counts, identified by DayNo, Date and hourNo; DayNo is a public field
 * and the rest are properties.
 */
using System;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    public class ActivitySensorHourlyRecord
    {
        public int DayNo;
        public DateTime Date { get; set; }
        public int hourNo { get; set; }
        public int AreobicActivityTime { get; set; }
        public int TotalActivityTime { get; set; }
        public long StepsWalk { get; set; }
        public long StepsRun { get; set; }
    }
}
