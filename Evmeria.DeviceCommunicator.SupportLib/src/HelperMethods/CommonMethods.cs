using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Evmeria.DeviceCommunicator.SerialSupportLib;
using Evmeria.DeviceCommunicator.SerialSupportLib.Entity;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using Evmeria.DeviceCommunicator.UsbSupportLib;
using SerialGeneralDeclaration = Evmeria.DeviceCommunicator.SerialSupportLib.Utility.GeneralDeclaration;
using SerialEnums = Evmeria.DeviceCommunicator.SerialSupportLib.Enums.Enums;

namespace Evmeria.DeviceCommunicator.SupportLib.HelperMethods
{
    /// <summary>
    /// What the device classes share: finding a HID device, the serial path, and the transfer log.
    /// </summary>
    public static class CommonMethods
    {
        /// <summary>
        /// The HID device with these ids, given as hex text; null when it is not plugged in.
        /// </summary>
        public static HidDevice EnumrateHIDDevice(string vendorId, string productId)
        {
            return HidDevices.Enumerate(int.Parse(vendorId, NumberStyles.HexNumber), int.Parse(productId, NumberStyles.HexNumber)).FirstOrDefault();
        }

        /// <summary>
        /// Reads a blood pressure monitor over its serial cable; readings are keyed by memory zone 1 and 2.
        /// </summary>
        public static BloodPressureObservation ReadDataFromSerialSupportLib(string deviceIdentifierName, string deviceName, string lastPortName)
        {
            DataTransferDetails details = new DataTransferService().ReadBPData(deviceIdentifierName, (SerialEnums.DeviceName)Enum.Parse(typeof(SerialEnums.DeviceName), deviceName), lastPortName);
            var observations = new Dictionary<int, List<Measure.BloodPressure>> { { 1, new List<Measure.BloodPressure>() }, { 2, new List<Measure.BloodPressure>() } };
            foreach (recordStreamFormat record in details.allBPRecords)
            {
                observations[record.MemoryZone].Add(new Measure.BloodPressure
                {
                    Date = record.Time.Date,
                    Time = record.Time,
                    Systolic = record.Systolic,
                    Diastolic = record.Diastolic,
                    Pulse = record.Pulse,
                    IsRegularHeartbitDetacted = record.IsRegularHeartbeat,
                    IsValidSittingPossition = record.IsValidSittingPosition
                });
            }

            return new BloodPressureObservation
            {
                AllObservations = details.connStatus == SerialEnums.ConnectionStatus.Success ? observations : new Dictionary<int, List<Measure.BloodPressure>>(),
                ConnectionStatus = (General.ConnectionStatus)details.connStatus,
                ConnectionErrorCode = (General.ConnectionErrorCode)details.connErrorCode,
                dataTransferPort = details.dataTransferPort
            };
        }

        /// <summary>
        /// Appends the memory log of the transfers, under a heading, to the data transfer log file, and empties it.
        /// </summary>
        public static void WriteLog(string heading)
        {
            string path = SerialGeneralDeclaration.applicationBasePath + SerialGeneralDeclaration.DataTransferLogFileName;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, $"===== {heading} : {DateTime.Now:dd/MM/yyyy HH:mm:ss} ====={Environment.NewLine}{SerialGeneralDeclaration.LogContent}");
            SerialGeneralDeclaration.LogContent.Clear();
        }
    }
}
