namespace Evmeria.HMPro.Core.Entity
{
    using System.Collections.Generic;

    /// <summary>
    /// All Users Blood Presure Transfered Data.
    /// </summary>
    public class AllUsersBloodPresureTransferedData
    {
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
        /// Gets or sets the BPMeasurements.
        /// </summary>
        /// <value>
        /// The BPMeasurements.
        /// </value>
        public List<Measurements> BPMeasurements { get; set; }

        /// <summary>
        /// Gets or sets the BPMeasurementstoupload.
        /// </summary>
        /// <value>
        /// The BPMeasurementstoupload.
        /// </value>
        public List<BPMeasurements> BPMeasurementstoupload { get; set; }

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
