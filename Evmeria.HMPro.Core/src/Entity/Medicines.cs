namespace Evmeria.HMPro.Core.Entity
{
    /// <summary>
    /// Medicines
    /// </summary>
    public class Medicines
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string name { get; set; }
        /// <summary>
        /// Gets or sets the strength.
        /// </summary>
        /// <value>
        /// The strength.
        /// </value>
        public double strength { get; set; }
        /// <summary>
        /// Gets or sets the strength unit.
        /// </summary>
        /// <value>
        /// The strength unit.
        /// </value>
        public int strengthUnit { get; set; }
        /// <summary>
        /// Gets or sets the dose.
        /// </summary>
        /// <value>
        /// The dose.
        /// </value>
        public double dose { get; set; }
        /// <summary>
        /// Gets or sets the dose unit.
        /// </summary>
        /// <value>
        /// The dose unit.
        /// </value>
        public int doseUnit { get; set; }
        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        /// <value>
        /// The frequency.
        /// </value>
        public string frequency { get; set; }
        /// <summary>
        /// Gets or sets the intake.
        /// </summary>
        /// <value>
        /// The intake.
        /// </value>
        public int intake { get; set; }
        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        /// <value>
        /// The reason.
        /// </value>
        public string reason { get; set; }
    }
}
