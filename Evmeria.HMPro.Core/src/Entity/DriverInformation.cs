namespace Evmeria.HMPro.Core.Entity
{
    using System.Collections.Generic;

    /// <summary>
    /// Driver Information
    /// </summary>
    public class DriverInformation
    {
        /// <summary>
        /// Gets or sets the device names.
        /// </summary>
        /// <value>
        /// The device names.
        /// </value>
        public List<string> DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the driverpath.
        /// </summary>
        /// <value>
        /// The driverpath.
        /// </value>
        public string DriverPath { get; set; }

        /// <summary>
        /// Gets or sets the name of the driver.
        /// </summary>
        /// <value>
        /// The name of the driver.
        /// </value>
        public string DriverName { get; set; }
    }
}
