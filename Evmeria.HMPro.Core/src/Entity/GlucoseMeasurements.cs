namespace Evmeria.HMPro.Core.Entity
{
    /// <summary>
    /// GlucoseMeasurements
    /// </summary>
    public class GlucoseMeasurements
    {
        /// <summary>
        /// Gets or sets the glucose.
        /// </summary>
        /// <value>
        /// The glucose.
        /// </value>
        public double glucose { get; set; }
        /// <summary>
        /// Gets or sets the bolus.
        /// </summary>
        /// <value>
        /// The bolus.
        /// </value>
        public double? bolus { get; set; }
        /// <summary>
        /// Gets or sets the meal marker.
        /// </summary>
        /// <value>
        /// The meal marker.
        /// </value>
        public int? mealMarker { get; set; }
        /// <summary>
        /// Gets or sets the hb a1 c.
        /// </summary>
        /// <value>
        /// The hb a1 c.
        /// </value>
        public double? hbA1c { get; set; }
        /// <summary>
        /// Gets or sets the carbohydrate unit.
        /// </summary>
        /// <value>
        /// The carbohydrate unit.
        /// </value>
        public int? carbohydrateUnit { get; set; }
        /// <summary>
        /// Gets or sets the basal.
        /// </summary>
        /// <value>
        /// The basal.
        /// </value>
        public double? basal { get; set; }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long id { get; set; }
        /// <summary>
        /// Gets or sets the medicines.
        /// </summary>
        /// <value>
        /// The medicines.
        /// </value>
        public Medicines medicines { get; set; }
        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public DeviceDetails device { get; set; }
        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public string comment { get; set; }
        /// <summary>
        /// Gets or sets the sync update.
        /// </summary>
        /// <value>
        /// The sync update.
        /// </value>
        public long syncUpdate { get; set; }
        /// <summary>
        /// Gets or sets the item update.
        /// </summary>
        /// <value>
        /// The item update.
        /// </value>
        public long itemUpdate { get; set; }
    }
}
