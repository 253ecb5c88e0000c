/*
 * Holds device details attached to each blood pressure, glucose and scale measurement.
 */
namespace Evmeria.HMPro.Core.Entity
{
    public class DeviceDetails
    {
        public int name { get; set; }
        public string id { get; set; }
        public string sourceOS { get; set; }
    }
}
