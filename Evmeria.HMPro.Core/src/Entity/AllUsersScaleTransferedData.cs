namespace Evmeria.HMPro.Core.Entity
{
    using System.Collections.Generic;

    /// <summary>
    /// All Users Scale Transfered Data.
    /// </summary>
    public class AllUsersScaleTransferedData
    {
        /// <summary>
        /// The user details.
        /// </summary>
        public UserDetailsFromDevice UserDetails;

        /// <summary>
        /// Gets or sets the PatientId.
        /// </summary>
        /// <value>
        /// The PatientId.
        /// </value>
        public int PatientId { get; set; }

        /// <summary>
        /// Gets or sets the PatientFullName.
        /// </summary>
        /// <value>
        /// The PatientFullName.
        /// </value>
        public string PatientFullName { get; set; }

        /// <summary>
        /// Gets or sets the UserOnDevice.
        /// </summary>
        /// <value>
        /// The UserOnDevice.
        /// </value>
        public int UserOnDevice { get; set; }

        /// <summary>
        /// Gets or sets the ScaleMeasurements.
        /// </summary>
        /// <value>
        /// The ScaleMeasurements.
        /// </value>
        public List<ScaleMeasurements> ScaleMeasurements { get; set; }

        /// <summary>
        /// Gets or sets the TotalMeasurements.
        /// </summary>
        /// <value>
        /// The TotalMeasurements.
        /// </value>
        public int TotalMeasurements { get; set; }

        /// <summary>
        /// Gets or sets the NewMeasurements.
        /// </summary>
        /// <value>
        /// The NewMeasurements.
        /// </value>
        public int NewMeasurements { get; set; }

        /// <summary>
        /// Gets or sets the DuplicateMeasurements.
        /// </summary>
        /// <value>
        /// The DuplicateMeasurements.
        /// </value>
        public int DuplicateMeasurements { get; set; }
    }
}
