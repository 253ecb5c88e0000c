/*
 * Finds the serial port whose device answers, reads the record count and then each record, and
 * decodes the raw 8-byte answers into blood pressure or glucose records. FindDevice tries
 * candidate ports in turn and keeps the first one that passes a probe. The blood pressure probe is
 * a shake plus the four ID confirm commands; the glucose probe is only a shake. The found port is
 * stored in GeneralDeclaration.SpManager, which ReadRecords reads, so that field must be set
 * before ReadRecords runs. Every command goes through Exchange, and a step that stays silent after
 * its retries ends the transfer with an error code and no partial records.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Evmeria.DeviceCommunicator.SerialSupportLib.Entity;
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;

namespace Evmeria.DeviceCommunicator.SerialSupportLib
{
    /// <summary>
    /// Reads the monitors that are on a serial cable: shake, ID confirm (blood pressure only), record
    /// count, each record, end of communication (blood pressure only). Each step is tried three times.
    /// </summary>
    public class DataTransferService
    {
        /// <summary>
        /// A step fails only after its command has been resent this many times, each send waiting
        /// its own full timeout.
        /// </summary>
        private const int Attempts = 3;
        /// <summary>
        /// Pause in milliseconds between the two end-of-communication commands.
        /// </summary>
        private const int SleepInterval = 80;

        /// <summary>
        /// The port is probed and then disposed straight away, so a later ReadBPData has to find
        /// and probe the device again.
        /// </summary>
        public bool CheckIfBPDeviceIsConnected(string deviceIdentifierName, string portName)
        {
            using (SerialPortManager port = FindBPDevice(deviceIdentifierName, portName))
            {
                return port != null;
            }
        }

        /// <summary>
        /// Reads every record of the monitor whose ID confirm answers the expected name.
        /// </summary>
        public DataTransferDetails ReadBPData(string deviceIdentifierName, Enums.Enums.DeviceName deviceName, string lastPortName)
        {
            // Failure is the default, so each early return reports failure with only the error
            // code set.
            var details = new DataTransferDetails { connStatus = Enums.Enums.ConnectionStatus.Failure, allBPRecords = new List<recordStreamFormat>() };
            GeneralDeclaration.currentDeviceClass = Enums.Enums.DeviceClass.BloodPressure;
            GeneralDeclaration.currentDevice = deviceName;
            GeneralDeclaration.deviceIdentifierName = deviceIdentifierName;
            // Cleared so that records from an earlier transfer are not kept alongside this one.
            GeneralDeclaration.AllRecordContentSignal.Clear();
            HelperMethods.WriteIntoMemoryLog($"Data transfer started for {deviceName} serial");
            // The port goes into the shared field because ReadRecords reads
            // GeneralDeclaration.SpManager rather than taking the port as a parameter.
            using (GeneralDeclaration.SpManager = FindBPDevice(deviceIdentifierName, lastPortName))
            {
                if (GeneralDeclaration.SpManager == null)
                {
                    HelperMethods.WriteIntoMemoryLog("Device not found");
                    details.connErrorCode = Enums.Enums.ConnectionErrorCode.NoDeviceDetected;
                    return details;
                }

                // Saved in finalPort so that the next search without a port name tries this port
                // first.
                details.dataTransferPort = GeneralDeclaration.finalPort = GeneralDeclaration.SpManager.PortName;
                // Record commands are built per number; for example, record 3 sends A3 03 followed
                // by six F4 fillers.
                List<byte[]> records = ReadRecords(GeneralDeclaration.RecordCountSignal.Signal, recordNumber => new recordContentSignal { RecordNumber = recordNumber }.Signal, Enums.Enums.SignalType.MemCount, Enums.Enums.SignalType.MemContent);
                // Sent before the null check, so the monitor is told the session has ended after a
                // failed read as well.
                EndCommunication(GeneralDeclaration.SpManager);
                if (records == null)
                {
                    details.connErrorCode = Enums.Enums.ConnectionErrorCode.DataTransferFailure;
                    return details;
                }

                GeneralDeclaration.totalRecords = records.Count;
                // Record numbers start at 1 in list order, matching the numbers that were sent to
                // the monitor.
                GeneralDeclaration.AllRecordContentSignal.AddRange(records.Select((record, index) => new recordContentSignal { RecordNumber = index + 1, Record = record }));
            }

            // Decoding runs after the port is disposed; one record with an impossible date throws,
            // which turns the whole transfer into FormateDataError and leaves allBPRecords empty.
            try
            {
                details.allBPRecords = GeneralDeclaration.AllRecordContentSignal.Select(content => new recordStreamFormat(content.Record)).ToList();
                details.connStatus = Enums.Enums.ConnectionStatus.Success;
            }
            catch (Exception ex)
            {
                HelperMethods.ErrorLog(ex);
                details.connErrorCode = Enums.Enums.ConnectionErrorCode.FormateDataError;
            }

            return details;
        }

        /// <summary>
        /// Reads every record of the GL32 glucose meter, the device whose shake answers 55.
        /// </summary>
        public DataTransferDetails ReadGlucoseData()
        {
            var details = new DataTransferDetails { connStatus = Enums.Enums.ConnectionStatus.Failure, allGlucoseRecords = new List<GlucoseRecordStreamFormat>() };
            GeneralDeclaration.currentDeviceClass = Enums.Enums.DeviceClass.BloodGlucose;
            GeneralDeclaration.currentDevice = Enums.Enums.DeviceName.GL32;
            GeneralDeclaration.Gl32data = new GL32ActualData();
            HelperMethods.WriteIntoMemoryLog("Data transfer started for GL32 serial");
            // With an empty port name, the search tries the last answering port and then every
            // serial port.
            using (GeneralDeclaration.SpManager = FindDevice(string.Empty, port =>
            {
                GeneralDeclaration.CurrentGlucoseSignal = Enums.Enums.GL32SignalType.Shake;
                byte[] shake = Exchange(port, GeneralDeclaration.Gl32Signal.Shake, GeneralDeclaration.ShakeResponseTimeoutInMilliSeconds, GeneralDeclaration.CurrentGlucoseSignal);
                // Read returns either null or exactly SerialSignal.Length bytes, so shake[0]
                // always exists here.
                return shake != null && shake[0] == ShakeSignal.Response;
            }))
            {
                if (GeneralDeclaration.SpManager == null)
                {
                    HelperMethods.WriteIntoMemoryLog("Device not found");
                    details.connErrorCode = Enums.Enums.ConnectionErrorCode.NoDeviceDetected;
                    return details;
                }

                details.dataTransferPort = GeneralDeclaration.finalPort = GeneralDeclaration.SpManager.PortName;
                // Unlike the blood pressure path, no end-of-communication commands are sent to the
                // GL32.
                List<byte[]> records = ReadRecords(GeneralDeclaration.Gl32Signal.RecordCount, GeneralDeclaration.Gl32Signal.RecordContent, Enums.Enums.GL32SignalType.MemCount, Enums.Enums.GL32SignalType.MemContent);
                if (records == null)
                {
                    details.connErrorCode = Enums.Enums.ConnectionErrorCode.DataTransferFailure;
                    return details;
                }

                GeneralDeclaration.Gl32data.TotalRecords = records.Count;
                GeneralDeclaration.Gl32data.Records = records;
            }

            try
            {
                details.allGlucoseRecords = GeneralDeclaration.Gl32data.Records.Select(record => new GlucoseRecordStreamFormat(record)).ToList();
                details.connStatus = Enums.Enums.ConnectionStatus.Success;
            }
            catch (Exception ex)
            {
                HelperMethods.ErrorLog(ex);
                details.connErrorCode = Enums.Enums.ConnectionErrorCode.FormateDataError;
            }

            return details;
        }

        /// <summary>
        /// The open port whose monitor answers the shake and the expected name.
        /// </summary>
        private static SerialPortManager FindBPDevice(string deviceIdentifierName, string portName)
        {
            return FindDevice(portName, port => IsExpectedDevice(port, deviceIdentifierName));
        }

        /// <summary>
        /// The open port whose device is the expected one: the given port, else the last port that
        /// answered, else each serial port in turn; null when none is.
        /// </summary>
        private static SerialPortManager FindDevice(string portName, Func<SerialPortManager, bool> isExpectedDevice)
        {
            // A given port name is the only candidate; otherwise finalPort, skipped when empty,
            // comes first and is followed by every port the system lists.
            IEnumerable<string> candidates = !string.IsNullOrEmpty(portName) ? new[] { portName }
                : new[] { GeneralDeclaration.finalPort }.Where(port => port != string.Empty).Concat(SerialPort.GetPortNames());
            // Distinct drops the second try of finalPort when the system list contains it as well.
            foreach (string candidate in candidates.Distinct())
            {
                var port = new SerialPortManager(candidate);
                try
                {
                    port.Open();
                    if (isExpectedDevice(port))
                    {
                        return port;
                    }
                }
                catch (Exception ex)
                {
                    // A port that throws while opening or during the probe is logged and skipped,
                    // and the loop moves on to the next candidate.
                    HelperMethods.WriteIntoMemoryLog($"{candidate} : {ex.Message}");
                }

                // Reached after an exception or a failed probe, so only the returned port is left
                // open, and the caller must dispose it.
                port.Dispose();
            }

            return null;
        }

        private static bool IsExpectedDevice(SerialPortManager port, string deviceIdentifierName)
        {
            // The step label advances from Shake through IDConfirm1 to IDConfirm4, which relies on
            // the enum order matching the order of the four ID confirm signals.
            GeneralDeclaration.CurrentBPSignal = Enums.Enums.SignalType.Shake;
            byte[] shake = Exchange(port, GeneralDeclaration.ShakeSignal.Signal, GeneralDeclaration.ShakeResponseTimeoutInMilliSeconds, GeneralDeclaration.CurrentBPSignal);
            if (shake == null || shake[0] != ShakeSignal.Response)
            {
                return false;
            }

            var answers = new List<byte[]>();
            foreach (byte[] signal in GeneralDeclaration.IdConfirmSignal.Signals)
            {
                GeneralDeclaration.CurrentBPSignal++;
                byte[] answer = Exchange(port, signal, GeneralDeclaration.ResponseTimeoutInMilliSeconds, GeneralDeclaration.CurrentBPSignal);
                if (answer == null)
                {
                    return false;
                }

                answers.Add(answer);
            }

            // F4 fillers are dropped and the remaining bytes are joined, so four answers give a
            // name of at most 32 characters.
            string deviceName = IDConfirmSignal.GetDeviceName(answers.ToArray());
            HelperMethods.WriteIntoMemoryLog($"{port.PortName} : IDConfirm : DeviceName Recived: {deviceName}");
            // The comparison ignores case, so a returned name that differs from the expected name
            // only in letter case still matches.
            return deviceName.Equals(deviceIdentifierName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Reads the record count, then records 1 to the count, from the open port; null when a
        /// step got no answer.
        /// </summary>
        private static List<byte[]> ReadRecords(byte[] countSignal, Func<int, byte[]> recordSignal, object countStep, object recordStep)
        {
            // The count is a single byte, so at most 255 records are requested.
            byte[] count = Exchange(GeneralDeclaration.SpManager, countSignal, GeneralDeclaration.ResponseTimeoutInMilliSeconds, countStep);
            if (count == null)
            {
                HelperMethods.WriteIntoMemoryLog($"{countStep} : Timeout");
                return null;
            }

            var records = new List<byte[]>();
            // A count of 0 gives an empty list rather than null, so the transfer itself counts as
            // successful.
            for (int recordNumber = 1; recordNumber <= count[0]; recordNumber++)
            {
                // A record that gets no answer discards all the records read before it, and the
                // method returns null.
                byte[] record = Exchange(GeneralDeclaration.SpManager, recordSignal(recordNumber), GeneralDeclaration.ResponseTimeoutInMilliSeconds, recordStep);
                if (record == null)
                {
                    HelperMethods.WriteIntoMemoryLog($"{recordStep} {recordNumber} : Timeout");
                    return null;
                }

                records.Add(record);
            }

            return records;
        }

        /// <summary>
        /// Sends a command and reads its 8-byte answer, up to three times; null when none came.
        /// </summary>
        private static byte[] Exchange(SerialPortManager port, byte[] signal, int timeoutInMilliSeconds, object step)
        {
            for (int attempt = 1; attempt <= Attempts; attempt++)
            {
                HelperMethods.WriteIntoMemoryLog($"Sending {step} : Attempt : {attempt}");
                port.Send(signal);
                // An answer that is incomplete when the timeout ends is dropped, and the whole
                // command is sent again.
                byte[] answer = port.Read(SerialSignal.Length, timeoutInMilliSeconds);
                if (answer != null)
                {
                    HelperMethods.WriteIntoMemoryLog($"Rowresponse : {HelperMethods.GetStringFromByte(answer)}");
                    return answer;
                }
            }

            return null;
        }

        /// <summary>
        /// Neither command's answer is read; the pause spaces the two sends apart.
        /// </summary>
        private static void EndCommunication(SerialPortManager port)
        {
            var end = new EndCommunicationSignal();
            port.Send(end.Signal1);
            Thread.Sleep(SleepInterval);
            port.Send(end.Signal2);
        }
    }
}
