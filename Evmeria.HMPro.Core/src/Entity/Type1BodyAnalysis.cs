namespace Evmeria.HMPro.Core.Entity
{
    /// <summary>
    /// The Type1BodyAnalysis class.
    /// </summary>
    public class Type1BodyAnalysis
    {
        /// <summary>
        /// Gets or sets the upper body fat.
        /// </summary>
        /// <value>
        /// The upper body fat.
        /// </value>
        public double upperBodyFat { get; set; }

        /// <summary>
        /// Gets or sets the lower body fat.
        /// </summary>
        /// <value>
        /// The lower body fat.
        /// </value>
        public double lowerBodyFat { get; set; }

        /// <summary>
        /// Gets or sets the upper body muscle.
        /// </summary>
        /// <value>
        /// The upper body muscle.
        /// </value>
        public double upperBodyMuscle { get; set; }

        /// <summary>
        /// Gets or sets the lower body muscle.
        /// </summary>
        /// <value>
        /// The lower body muscle.
        /// </value>
        public double lowerBodyMuscle { get; set; }
    }
}
