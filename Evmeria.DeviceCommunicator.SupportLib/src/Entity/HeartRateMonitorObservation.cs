using Evmeria.DeviceCommunicator.SupportLib.Measure;
using System.Collections.Generic;

namespace Evmeria.DeviceCommunicator.SupportLib.Entity
{
    //This is the HeartMonitor observation Class which contains the below attributes
    //ConnectionStatus,ConnectionErrorCode , List of of HeartRateMonitorDailyActivity ,List of HeartRateMonitorHourlyActivity,
    //ErrorMessage , Stacktrace ,DecimalArray and userDetails
    public class HeartRateMonitorObservation
    {
        #region Constructor

        #endregion

        #region Properties
        /// <summary>
        /// ConnectionErrorCode is meaningful only when the status is Failure.
        /// </summary>
        public General.ConnectionStatus ConnectionStatus { get; set; }

        public General.ConnectionErrorCode ConnectionErrorCode { get; set; }

        /// <summary>
        /// These lists start as null. Nothing here creates them.
        /// </summary>
        public List<ActivitySensorDailyRecord> AllDailyObservations { get; set; }
        public List<ActivitySensorHourlyRecord> AllHourlyObservations { get; set; }

        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }

        public string DecimalMessage { get; set; }
        public UserDetailsForHeartRateMonitor userDetails { get; set; }

        #endregion
    }
}
