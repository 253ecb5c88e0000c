namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Evmeria.DeviceCommunicator.SerialSupportLib;
    using Evmeria.DeviceCommunicator.SerialSupportLib.Entity;
    using Evmeria.DeviceCommunicator.SupportLib.Entity;
    using Evmeria.DeviceCommunicator.SupportLib.Measure;
    using SerialEnums = Evmeria.DeviceCommunicator.SerialSupportLib.Enums.Enums;

    /// <summary>
    /// Purpose : To read the GL32 glucose meter over its serial cable through the serial library's
    /// GL32 exchange (shake, record count, each 8-byte record in the glucose meters' BCD layout);
    /// its readings come under the one key 0, and an empty memory is a failure with NoDataFound.
    /// </summary>
    public class GL32
    {
        public BloodGlucoseObservation ReadData()
        {
            DataTransferDetails details = new DataTransferService().ReadGlucoseData();
            var observations = new Dictionary<int, List<BloodGlucose>>();
            if (details.connStatus == SerialEnums.ConnectionStatus.Success && details.allGlucoseRecords.Count == 0)
            {
                details.connStatus = SerialEnums.ConnectionStatus.Failure;
                details.connErrorCode = SerialEnums.ConnectionErrorCode.NoDataFound;
            }
            if (details.connStatus == SerialEnums.ConnectionStatus.Success)
            {
                observations.Add(0, details.allGlucoseRecords.Select(record => new BloodGlucose
                {
                    Date = record.Time.Date,
                    Time = record.Time,
                    SugarInmgdL = record.SugarInmgdL,
                    SugarInmmolL = General.GetSugarInmmolL(record.SugarInmgdL.ToString()),
                    MeasurementType = (General.MeasurementType)record.MealMarker
                }).ToList());
            }

            return new BloodGlucoseObservation
            {
                AllObservations = observations,
                ConnectionStatus = (General.ConnectionStatus)details.connStatus,
                ConnectionErrorCode = (General.ConnectionErrorCode)details.connErrorCode
            };
        }
    }
}
