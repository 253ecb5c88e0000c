namespace Evmeria.HMPro.Core.Entity
{
    using System.Collections.Generic;

    /// <summary>
    /// The ScaleUpload class.
    /// </summary>
    public class ScaleUpload
    {
        /// <summary>
        /// The data.
        /// </summary>
        public List<ScaleMeasurements> data;
    }
}
