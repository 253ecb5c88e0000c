/*
 * Holds one day's activity summary as settable values; DayNo is a public field while every other
 * value is a property.
 */
using System;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    public class ActivitySensorDailyRecord
    {
        public int DayNo;
        public DateTime Date { get; set; }
        public long DailyKKcal { get; set; }
        public int WalkStride { get; set; }
        public int RunStride { get; set; }
        public int FatBurnt { get; set; }
        public int SmileLevel { get; set; }
    }
}
