namespace Evmeria.HMPro.Core.Entity
{
    /// <summary>
    /// ScaleMeasurements.
    /// </summary>
    public class ScaleMeasurements
    {
        /// <summary>
        /// Gets or sets the weight.
        /// </summary>
        /// <value>
        /// The weight.
        /// </value>
        public double? weight { get; set; }

        /// <summary>
        /// Gets or sets the amr.
        /// </summary>
        /// <value>
        /// The amr.
        /// </value>
        public double? amr { get; set; }

        /// <summary>
        /// Gets or sets the bmr.
        /// </summary>
        /// <value>
        /// The bmr.
        /// </value>
        public double? bmr { get; set; }

        /// <summary>
        /// Gets or sets the bone weight.
        /// </summary>
        /// <value>
        /// The bone weight.
        /// </value>
        public double? boneWeight { get; set; }
        /// <summary>
        /// Gets or sets the body fat.
        /// </summary>
        /// <value>
        /// The body fat.
        /// </value>
        public double? bodyFat { get; set; }

        /// <summary>
        /// Gets or sets the body water.
        /// </summary>
        /// <value>
        /// The body water.
        /// </value>
        public double? bodyWater { get; set; }

        /// <summary>
        /// Gets or sets the muscle percentage.
        /// </summary>
        /// <value>
        /// The muscle percentage.
        /// </value>
        public double? musclePercentage { get; set; }

        /// <summary>
        /// Gets or sets the bmi.
        /// </summary>
        /// <value>
        /// The bmi.
        /// </value>
        public double? bmi { get; set; }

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

        /// <summary>
        /// Gets or sets the userMode.
        /// </summary>
        /// <value>
        /// The userMode.
        /// </value>
        public int userMode { get; set; }

        /// <summary>
        /// Gets or sets the type1BodyAnalysis.
        /// </summary>
        /// <value>
        /// The type1BodyAnalysis.
        /// </value>
        public Type1BodyAnalysis type1BodyAnalysis { get; set; }

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public DeviceDetails Device { get; set; }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public long id { get; set; }
        /// <summary>
        /// Gets or sets the itemUpdate.
        /// </summary>
        /// <value>
        /// The itemUpdate.
        /// </value>
        public long itemUpdate { get; set; }
    }
}
