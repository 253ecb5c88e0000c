namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose
{
    using System;
    using System.Collections.Generic;
    using Evmeria.DeviceCommunicator.SCSISupportLib;
    using Evmeria.DeviceCommunicator.SupportLib.Entity;
    using Evmeria.DeviceCommunicator.SupportLib.Measure;

    /// <summary>
    /// Purpose : To read the GL50 glucose meter over SCSI. SCSIMethods returns the meter's memory
    /// as values, 8 a reading in the glucose meters' layout: mg/dL hundreds, mg/dL tens and units,
    /// year - 2000, month, day, hour, minute, meal marker (0 none, 1 before, 2 after a meal, 3
    /// sports); 255 ends the memory. The readings, with the meter's serial number, come under the
    /// one key 0.
    /// </summary>
    public class GL50
    {
        public BloodGlucoseObservation ReadData()
        {
            var scsi = new SCSIMethods();
            var observation = new BloodGlucoseObservation { AllObservations = new Dictionary<int, List<BloodGlucose>>(), ConnectionStatus = General.ConnectionStatus.Failure };
            if (!scsi.CheckIfDeviceConnected())
            {
                observation.ConnectionErrorCode = General.ConnectionErrorCode.NoDeviceDetected;
                return observation;
            }

            int[] values = Transfer(scsi);
            string serialNumber = scsi.ReadSerialNo();
            var readings = new List<BloodGlucose>();
            try
            {
                for (int i = 0; i + 8 <= values.Length && values[i] != 255; i += 8)
                {
                    var time = new DateTime(2000 + values[i + 2], values[i + 3], values[i + 4], values[i + 5], values[i + 6], 0);
                    int sugarInmgdL = values[i] * 100 + values[i + 1];
                    readings.Add(new BloodGlucose
                    {
                        Date = time.Date,
                        Time = time,
                        SugarInmgdL = sugarInmgdL,
                        SugarInmmolL = General.GetSugarInmmolL(sugarInmgdL.ToString()),
                        MeasurementType = (General.MeasurementType)values[i + 7],
                        SerialNumber = serialNumber
                    });
                }
            }
            catch (Exception ex)
            {
                observation.ConnectionErrorCode = General.ConnectionErrorCode.FormateDataError;
                observation.ErrorMessage = ex.Message;
                return observation;
            }

            if (readings.Count == 0)
            {
                observation.ConnectionErrorCode = General.ConnectionErrorCode.NoDataFound;
                return observation;
            }

            observation.AllObservations.Add(0, readings);
            observation.ConnectionStatus = General.ConnectionStatus.Success;
            return observation;
        }

        protected virtual int[] Transfer(SCSIMethods scsi)
        {
            return scsi.GL50DataTransfer();
        }
    }
}
