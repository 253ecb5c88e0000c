namespace Evmeria.HMPro.Core.Entity
{
    using System.Collections.Generic;

    /// <summary>
    /// Blood Glucose Upload
    /// </summary>
    public class BloodGlucoseUpload
    {
        /// <summary>
        /// The data.
        /// </summary>
        public List<GlucoseMeasurements> data;
    }
}
