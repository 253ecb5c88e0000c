namespace Evmeria.HMPro.Core.Entity
{
    using System;

    /// <summary>
    /// The user details.
    /// </summary>
    public class UserDetailsFromDevice
    {
        /// <summary>
        /// Gets or sets the UserID.
        /// </summary>
        /// <value>
        /// The UserID.
        /// </value>
        public int UserID { get; set; }

        /// <summary>
        /// Gets or sets the UserInitials.
        /// </summary>
        /// <value>
        /// The UserInitials.
        /// </value>
        public string UserInitials { get; set; }

        /// <summary>
        /// Gets or sets the Birthday.
        /// </summary>
        /// <value>
        /// The Birthday.
        /// </value>
        public DateTime? Birthday { get; set; }

        /// <summary>
        /// Gets or sets the Gender.
        /// </summary>
        /// <value>
        /// The Gender.
        /// </value>
        public int Gender { get; set; }

        /// <summary>
        /// Gets or sets the Height.
        /// </summary>
        /// <value>
        /// The Height.
        /// </value>
        public decimal Height { get; set; }

        /// <summary>
        /// Gets or sets the ActivityLevel.
        /// </summary>
        /// <value>
        /// The ActivityLevel.
        /// </value>
        public int ActivityLevel { get; set; }

        /// <summary>
        /// Gets or sets the TargetWeight.
        /// </summary>
        /// <value>
        /// The TargetWeight.
        /// </value>
        public decimal TargetWeight { get; set; }

        /// <summary>
        /// Gets or sets the NoOfObservations.
        /// </summary>
        /// <value>
        /// The NoOfObservations.
        /// </value>
        public int NoOfObservations { get; set; }

        /// <summary>
        /// Gets or sets the RemainingObservations.
        /// </summary>
        /// <value>
        /// The RemainingObservations.
        /// </value>
        public int RemainingObservations { get; set; }

        /// <summary>
        /// Gets or sets the ScaleDeviceProfileInfoId.
        /// </summary>
        /// <value>
        /// The ScaleDeviceProfileInfoId.
        /// </value>
        public int ScaleDeviceProfileInfoId { get; set; }

        /// <summary>
        /// Gets or sets the CreatedDate.
        /// </summary>
        /// <value>
        /// The CreatedDate.
        /// </value>
        public DateTime? CreatedDate { get; set; }
    }
}
