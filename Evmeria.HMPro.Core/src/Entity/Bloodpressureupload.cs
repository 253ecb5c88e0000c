namespace Evmeria.HMPro.Core.Entity
{
    using System.Collections.Generic;

    /// <summary>
    /// Bloodpressureupload
    /// </summary>
    public class Bloodpressureupload
    {
        /// <summary>
        /// The data.
        /// </summary>
        public List<BPMeasurements> data;
    }
}
