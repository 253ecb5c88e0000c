namespace Evmeria.HMPro.Core.Entity
{
    using System.Collections.Generic;
    using Evmeria.HMPro.Core.Enums;

    /// <summary>
    /// DataTransferDetails
    /// </summary>
    public class DataTransferDetails
    {
        /// <summary>
        /// The connection status
        /// </summary>
        public Enumeration.ConnectionStatus connStatus;

        /// <summary>
        /// The connection error code
        /// </summary>
        public Enumeration.ConnectionErrorCode connErrorCode;

        /// <summary>
        /// The bloodpressure transfered data
        /// </summary>
        public List<AllUsersBloodPresureTransferedData> BPTransferedDataForAllUsers;

        /// <summary>
        /// The device class name
        /// </summary>
        public Enumeration.DeviceClassName deviceClassName;

        /// <summary>
        /// The glucose measurement list
        /// </summary>
        public List<GlucoseMeasurements> glucoseMeasurementList;

        /// <summary>
        /// All scale transfer data
        /// </summary>
        public List<AllUsersScaleTransferedData> ScaleTransferedDataForAllUsers;

        /// <summary>
        /// The refresh token
        /// </summary>
        public string RefreshToken;

        /// <summary>
        /// The scale device name.
        /// </summary>
        public string ScaleDeviceName;
    }
}
