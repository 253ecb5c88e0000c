namespace Evmeria.HMPro.Core.Entity
{
    using Evmeria.HMPro.Core.Enums;

    /// <summary>
    /// DeviceConnInfo class.
    /// </summary>
    public class DeviceConnInfo
    {
        /// <summary>
        /// The connection status.
        /// </summary>
        public Enumeration.ConnectionStatus connStatus;
    }
}
