/*
 * Holds the outcome of a device data transfer: the connection status, an error code, the blood
 * pressure and glucose record lists, and the port used.
 */
using System.Collections.Generic;
using Evmeria.DeviceCommunicator.SerialSupportLib.Enums;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Entity
{
    public class DataTransferDetails
    {
        public Enums.Enums.ConnectionStatus connStatus;
        public Enums.Enums.ConnectionErrorCode connErrorCode;
        public List<recordStreamFormat> allBPRecords;
        public List<GlucoseRecordStreamFormat> allGlucoseRecords;
        public string dataTransferPort;
    }
}
