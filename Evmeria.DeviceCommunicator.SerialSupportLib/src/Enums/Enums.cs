namespace Evmeria.DeviceCommunicator.SerialSupportLib.Enums
{
    public class Enums
    {
        /// <summary>
        /// The steps of a blood pressure transfer, in the order they are sent.
        /// </summary>
        public enum SignalType
        {
            Shake,
            IDConfirm1,
            IDConfirm2,
            IDConfirm3,
            IDConfirm4,
            MemCount,
            MemContent,
            EndCommunication1,
            EndCommunication2
        }

        /// <summary>
        /// The steps of a GL32 transfer.
        /// </summary>
        public enum GL32SignalType
        {
            Shake,
            MemCount,
            MemContent
        }

        public enum DeviceClass
        {
            BloodPressure,
            BloodGlucose
        }

        public enum DeviceName
        {
            BC58,
            BM58,
            BM65,
            BC80,
            GL32
        }

        /// <summary>
        /// Numbered as the device library's ConnectionStatus.
        /// </summary>
        public enum ConnectionStatus
        {
            Success = 1,
            Failure = 2
        }

        /// <summary>
        /// Numbered as the device library's ConnectionErrorCode.
        /// </summary>
        public enum ConnectionErrorCode
        {
            NoDeviceDriverDetected = 1,
            NoDeviceDetected = 2,
            NoDataFound = 3,
            DeviceNeedsToBeDetectedAgain = 4,
            DataTransferFailure = 5,
            FormateDataError = 6,
            DeviceNeedsToReset = 7
        }
    }
}
