/*
 * Declares what each kind of device reader offers: a ReadData call that returns an observation,
 * plus a check that the device is connected. Each observation carries the readings together with
 * the connection status and error code of the transfer, so a caller looks there to learn whether
 * the read worked.
 */
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using Evmeria.DeviceCommunicator.SupportLib.Measure;

namespace Evmeria.DeviceCommunicator.SupportLib.Devices
{
    /// <summary>
    /// A blood pressure monitor on USB.
    /// </summary>
    public interface IBloodPressure
    {
        BloodPressureObservation ReadData();
        bool CheckIfDeviceIsConnected();
    }

    /// <summary>
    /// A blood pressure monitor on USB HID, or else on a serial cable.
    /// </summary>
    public interface IBloodPressureSerial
    {
        /// <summary>
        /// The serial form takes an optional port name, empty by default;
        /// BloodPressureObservation.dataTransferPort holds the port that answered a read.
        /// </summary>
        BloodPressureObservation ReadData(string lastPortName = "");
        bool CheckIfDeviceIsConnected(string lastPortName = "");
        bool checkIfDeviceIsHID();
    }

    public interface IBloodGlucose
    {
        BloodGlucoseObservation ReadData();
        bool CheckIfDeviceIsConnected();
    }

    public interface IDiagnosticScale
    {
        DiagnosticScaleObservation ReadData();
        bool CheckIfDeviceIsConnected();
    }

    public interface IHeartRateMonitor
    {
        HeartRateMonitorObservation ReadData();
        bool CheckIfDeviceIsConnected();
    }

    public interface IECG
    {
        /// <summary>
        /// The ECG contract downloads, configures and clears the device in separate calls, and
        /// ECGObservations keeps a flat list rather than readings keyed by number.
        /// </summary>
        ECGObservations Download();
        ECGConfigData DownLoadConfigurationSettings();
        void ChangeDeviceSettings(ECGDeviceSettings deviceSettings);
        void DeleteMeasurementsFromDevice();
        bool CheckIfDeviceIsConnected();
    }
}
