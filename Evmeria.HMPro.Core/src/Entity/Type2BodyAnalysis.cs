namespace Evmeria.HMPro.Core.Entity
{
    /// <summary>
    /// Type2BodyAnalysis
    /// </summary>
    public class Type2BodyAnalysis
    {
        /// <summary>
        /// Gets or sets the left arm fat.
        /// </summary>
        /// <value>
        /// The left arm fat.
        /// </value>
        public double leftArmFat { get; set; }
        /// <summary>
        /// Gets or sets the left arm muscle.
        /// </summary>
        /// <value>
        /// The left arm muscle.
        /// </value>
        public double leftArmMuscle { get; set; }
        /// <summary>
        /// Gets or sets the right arm fat.
        /// </summary>
        /// <value>
        /// The right arm fat.
        /// </value>
        public double rightArmFat { get; set; }
        /// <summary>
        /// Gets or sets the right arm muscle.
        /// </summary>
        /// <value>
        /// The right arm muscle.
        /// </value>
        public double rightArmMuscle { get; set; }
        /// <summary>
        /// Gets or sets the left leg fat.
        /// </summary>
        /// <value>
        /// The left leg fat.
        /// </value>
        public double leftLegFat { get; set; }
        /// <summary>
        /// Gets or sets the left leg muscle.
        /// </summary>
        /// <value>
        /// The left leg muscle.
        /// </value>
        public double leftLegMuscle { get; set; }
        /// <summary>
        /// Gets or sets the right leg fat.
        /// </summary>
        /// <value>
        /// The right leg fat.
        /// </value>
        public double rightLegFat { get; set; }

        /// <summary>
        /// Gets or sets the right leg muscle.
        /// </summary>
        /// <value>
        /// The right leg muscle.
        /// </value>
        public double rightLegMuscle { get; set; }

        /// <summary>
        /// Gets or sets the torso fat.
        /// </summary>
        /// <value>
        /// The torso fat.
        /// </value>
        public double torsoFat { get; set; }

        /// <summary>
        /// Gets or sets the torso muscle.
        /// </summary>
        /// <value>
        /// The torso muscle.
        /// </value>
        public double torsoMuscle { get; set; }

        /// <summary>
        /// Gets or sets the visceral.
        /// </summary>
        /// <value>
        /// The visceral.
        /// </value>
        public double visceral { get; set; }
    }
}
