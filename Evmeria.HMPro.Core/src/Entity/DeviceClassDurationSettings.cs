namespace Evmeria.HMPro.Core.Entity
{
    using System;

    /// <summary>
    /// Device Class Duration Settings
    /// </summary>
    public class DeviceClassDurationSettings
    {
        /// <summary>
        /// Gets or sets the device class duration setting identifier.
        /// </summary>
        /// <value>
        /// The device class duration setting identifier.
        /// </value>
        public int DeviceClassDurationSettingID { get; set; }

        /// <summary>
        /// Gets or sets the patient identifier.
        /// </summary>
        /// <value>
        /// The patient identifier.
        /// </value>
        public int PatientId { get; set; }

        /// <summary>
        /// Gets or sets the device class identifier.
        /// </summary>
        /// <value>
        /// The device class identifier.
        /// </value>
        public int DeviceClassId { get; set; }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public string Duration { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>
        /// The end time.
        /// </value>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Gets or sets the created date.
        /// </summary>
        /// <value>
        /// The created date.
        /// </value>
        public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the updated date.
        /// </summary>
        /// <value>
        /// The updated date.
        /// </value>
        public DateTime? UpdatedDate { get; set; }

        /// <summary>
        /// Gets or sets the revision.
        /// </summary>
        /// <value>
        /// The revision.
        /// </value>
        public int Revision { get; set; }

        /// <summary>
        /// Gets or sets the deleted date.
        /// </summary>
        /// <value>
        /// The deleted date.
        /// </value>
        public DateTime? DeletedDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        public bool? IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the global time.
        /// </summary>
        /// <value>
        /// The global time.
        /// </value>
        public DateTime? GlobalTime { get; set; }

        /// <summary>
        /// Gets or sets the revision count.
        /// </summary>
        /// <value>
        /// The revision count.
        /// </value>
        public int RevisionCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is new record.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is new record; otherwise, <c>false</c>.
        /// </value>
        public bool IsNewRecord { get; set; }

        /// <summary>
        /// Gets or sets the old record identifier.
        /// </summary>
        /// <value>
        /// The old record identifier.
        /// </value>
        public Guid OldRecordIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the name of the updated source.
        /// </summary>
        /// <value>
        /// The name of the updated source.
        /// </value>
        public string UpdatedSource { get; set; }
    }
}
