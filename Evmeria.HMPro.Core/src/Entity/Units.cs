namespace Evmeria.HMPro.Core.Entity
{
    /// <summary>
    /// Units.
    /// </summary>
    public class Units
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int id { get; set; }
        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public string unit { get; set; }
    }
}
