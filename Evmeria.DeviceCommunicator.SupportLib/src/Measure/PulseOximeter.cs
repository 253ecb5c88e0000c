/*
 * Holds one pulse-oximetry reading: date and time as separate DateTime values, plus integer SpO2
 * and pulse readings, all settable.
 */
using System;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    public class PulseOximeter
    {
        public DateTime Date
        {
            get;
            set;
        }
        public DateTime Time
        {
            get;            
            set;
        }
        public int SpO2
        {
            get;
            set;
        }
        public int Pulse
        {
            get; set;
        }
    }
}
