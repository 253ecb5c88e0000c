namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure
{
    using Evmeria.DeviceCommunicator.SupportLib.Entity;
    using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;

    /// <summary>
    /// Purpose : To read the BC80 blood pressure monitor over its serial cable, through the serial
    /// blood pressure exchange of BC58 and BM58 (the same commands, ID name and 8-byte records); its
    /// two memories are keys 1 and 2.
    /// </summary>
    public class BC80
    {
        private const string deviceIdentifierName = "Andon Blood Pressure Meter KD001";

        public BloodPressureObservation ReadData(string lastPortName)
        {
            return CommonMethods.ReadDataFromSerialSupportLib(deviceIdentifierName, "BC80", lastPortName);
        }
    }
}
