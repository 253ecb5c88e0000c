namespace Evmeria.HMPro.Core.Enums
{
    /// <summary>
    /// Enumerations of the application.
    /// </summary>
    public class Enumeration
    {
        /// <summary>
        /// Connection status of a transfer; numbered as the device library's.
        /// </summary>
        public enum ConnectionStatus
        {
            OK = 1,
            ERROR = 2
        }

        /// <summary>
        /// Connection error codes, in the device library's order and numbers.
        /// </summary>
        public enum ConnectionErrorCode
        {
            NONE = 1,
            NODEVICE = 2,
            NODATA = 3,
            REDETECT = 4,
            TransferFAILURE = 5,
            ResetRequired = 7,
            InstallDriver = 8
        }

        /// <summary>
        /// Device models; the value is sent to the sync service as the device name.
        /// </summary>
        public enum Devices
        {
            BC58 = 11,
            BC80 = 12,
            BC85 = 13,
            BF100 = 24,
            BF105 = 25,
            BF480 = 47,
            BG64 = 62,
            BM55 = 41,
            BM58 = 42,
            BM65 = 43,
            BM70 = 44,
            BM75 = 45,
            BM77 = 46,
            BM85 = 48,
            GL32 = 52,
            GL39 = 53,
            GL40 = 54,
            GL43 = 55,
            GL44 = 56,
            GL48 = 57,
            GL49 = 58,
            GL50 = 59,
            GL50_EVO = 60
        }

        /// <summary>
        /// Device classes.
        /// </summary>
        public enum DeviceClassName
        {
            BloodGlucoseMonitor = 1,
            BloodPressureMonitor = 2,
            DiagnosticScaleMonitor = 3
        }

        /// <summary>
        /// Meal marker of a glucose reading.
        /// </summary>
        public enum GlucoseMealTiming
        {
            FASTING = 1,
            POST_PRANDIAL = 2,
            RANDOM = 3
        }

        /// <summary>
        /// Glucose units.
        /// </summary>
        public enum GlucoseUnit
        {
            mg = 1,
            mmol = 2
        }

        /// <summary>
        /// Result of the Prolific driver version check.
        /// </summary>
        public enum ProlificDriverVersionCheck
        {
            SUPPORT3_3_11_152,
            NOTSUPPORTED
        }

        /// <summary>
        /// Button chosen in a Save / Don't save / Cancel message.
        /// </summary>
        public enum SelectedButton
        {
            Save,
            DontSave,
            Cancel
        }

        /// <summary>
        /// Status of a sign-in.
        /// </summary>
        public enum UserStatus
        {
            Active,
            InvalidUser
        }
    }
}
