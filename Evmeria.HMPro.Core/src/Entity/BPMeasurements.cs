namespace Evmeria.HMPro.Core.Entity
{
    /// <summary>
    /// BPMeasurements.
    /// </summary>
    public class BPMeasurements
    {
        /// <summary>
        /// Gets or sets the systole.
        /// </summary>
        /// <value>
        /// The systole.
        /// </value>
        public int? systole { get; set; }

        /// <summary>
        /// Gets or sets the diastole.
        /// </summary>
        /// <value>
        /// The diastole.
        /// </value>
        public int? diastole { get; set; }

        /// <summary>
        /// Gets or sets the mean arterial pressure.
        /// </summary>
        /// <value>
        /// The mean arterial pressure.
        /// </value>
        public int? meanArterialPressure { get; set; }

        /// <summary>
        /// Gets or sets the pulse.
        /// </summary>
        /// <value>
        /// The pulse.
        /// </value>
        public int? pulse { get; set; }

        /// <summary>
        /// Gets or sets the ihb.
        /// </summary>
        /// <value>
        /// The ihb.
        /// </value>
        public bool? ihb { get; set; }

        /// <summary>
        /// Gets or sets the hsd.
        /// </summary>
        /// <value>
        /// The hsd.
        /// </value>
        public bool? hsd { get; set; }

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public DeviceDetails Device { get; set; }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public long id { get; set; }

        /// <summary>
        /// Gets or sets the itemUpdate.
        /// </summary>
        /// <value>
        /// The itemUpdate.
        /// </value>
        public long itemUpdate { get; set; }
    }
}
