using System;
using System.Collections.Generic;
using Evmeria.DeviceCommunicator.SupportLib.Measure;

namespace Evmeria.DeviceCommunicator.SupportLib.Entity
{
    /// <summary>
    /// The readings of a blood pressure monitor by memory, and how the transfer went.
    /// </summary>
    public class BloodPressureObservation
    {
        public Dictionary<int, List<BloodPressure>> AllObservations { get; set; }
        public General.ConnectionStatus ConnectionStatus { get; set; }
        public General.ConnectionErrorCode ConnectionErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
        public string DecimalMessage { get; set; }

        /// <summary>
        /// The serial port that answered, for a monitor read over a serial cable.
        /// </summary>
        public string dataTransferPort { get; set; }
    }

    /// <summary>
    /// The readings of a glucose meter, and how the transfer went.
    /// </summary>
    public class BloodGlucoseObservation
    {
        public Dictionary<int, List<BloodGlucose>> AllObservations { get; set; }
        public General.ConnectionStatus ConnectionStatus { get; set; }
        public General.ConnectionErrorCode ConnectionErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
        public string DecimalMessage { get; set; }
    }

    /// <summary>
    /// The readings of a scale by user, its users and settings, and how the transfer went.
    /// </summary>
    public class DiagnosticScaleObservation
    {
        public Dictionary<int, List<DiagnosticScale>> AllObservations { get; set; }
        public General.ConnectionStatus ConnectionStatus { get; set; }
        public General.ConnectionErrorCode ConnectionErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
        public string DecimalMessage { get; set; }
        public DateTime? SystemDate { get; set; }
        public General.Unit Unit { get; set; }
        public General.Language Language { get; set; }
        public bool GuestMode { get; set; }
        public Dictionary<int, UserDetail> UserDetails { get; set; }
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// The measurements of an ECG recorder, and how the transfer went.
    /// </summary>
    public class ECGObservations
    {
        public List<ECGMeasurement> ECGMeasurements { get; set; }
        public General.ConnectionStatus ConnectionStatus { get; set; }
        public General.ConnectionErrorCode ConnectionErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
    }
}
