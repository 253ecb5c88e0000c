namespace Evmeria.HMPro.Core.Entity
{
    /// <summary>
    /// A blood pressure reading as read from the device.
    /// </summary>
    public class Measurements
    {
        public int? Systolic { get; set; }
        public int? Diastolic { get; set; }
        public int? MAD { get; set; }
        public int? Pulse { get; set; }
        public bool? HeartRhythmDisturbance { get; set; }
        public bool? RestIndicator { get; set; }
        public DeviceDetails Device { get; set; }
        public long id { get; set; }
        public long itemUpdate { get; set; }
    }
}
