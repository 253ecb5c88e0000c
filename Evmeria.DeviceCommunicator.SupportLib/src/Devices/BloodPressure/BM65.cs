namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure
{
    using System.Collections.Generic;
    using System.Linq;
    using Evmeria.DeviceCommunicator.SupportLib.Entity;
    using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;
    using BloodPressure = Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure;

    /// <summary>
    /// Purpose : To read the BM65 blood pressure monitor over its serial cable, through the serial
    /// blood pressure exchange of BC58 and BM58 (the same commands, ID name and 8-byte records). Its
    /// ten memories are chosen on the monitor before a transfer, which then sends that memory: the
    /// readings come under the one key 0.
    /// </summary>
    public class BM65
    {
        private const string deviceIdentifierName = "Andon Blood Pressure Meter KD001";

        public BloodPressureObservation ReadData(string lastPortName)
        {
            BloodPressureObservation observation = CommonMethods.ReadDataFromSerialSupportLib(deviceIdentifierName, "BM65", lastPortName);
            if (observation.AllObservations.Count > 0)
            {
                observation.AllObservations = new Dictionary<int, List<BloodPressure>> { { 0, observation.AllObservations.Values.SelectMany(readings => readings).ToList() } };
            }

            return observation;
        }
    }
}
