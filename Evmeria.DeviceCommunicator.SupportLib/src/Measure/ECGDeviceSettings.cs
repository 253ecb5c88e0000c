/*
 * Holds device settings as three settable values: a clock time and two beep switches.
 */
using System;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    public class ECGDeviceSettings
    {
        public DateTime DeviceTime { get; set; }
        public bool BtnBeep { get; set; }
        public bool HeartbeatBeep { get; set; }
    }
}
