/*
 * Downloads the stored readings from a USB HID blood glucose meter and turns them into
 * BloodGlucose records. ReadData and ReadDecimalData both reset shared state, open the meter
 * through Initialize, and run SendData. SendData requests a header and then requests blocks until
 * enough bytes have arrived. Each report is appended to a decimal dump by UpdateRecievedMessage
 * and split into per-byte text in allData by FormateReceivedData, after which ReadData has
 * GetGeneratedData cut that text into eight-byte readings. The steps share instance fields for
 * status, error details, buffer and write index, and every step but Initialize reports trouble by
 * setting connectionStatus instead of throwing, so later steps are skipped.
 */
namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
    using Evmeria.DeviceCommunicator.SupportLib.Entity;
    using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
    using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;
    using Evmeria.DeviceCommunicator.SupportLib.Measure;
    using Evmeria.DeviceCommunicator.UsbSupportLib;

    /// <summary>
    /// Class for Blood Glucose At Home GL 44
    /// </summary>
    public class GL44 : IBloodGlucose
    {
        /// <summary>
        /// The byte signal 0 c 45
        /// </summary>
        private byte[] byteSignal0C45 = new byte[] { 0x0c, 0x45, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// The byte signal 0 c 61
        /// </summary>
        private byte[] byteSignal0C61 = new byte[] { 0x0c, 0x61, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// The new Product Id
        /// </summary>
        private const string newProductId = "ff00";

        /// <summary>
        /// The new Vendor Id
        /// </summary>
        private const string newVendorId = "10c4";

        /// <summary>
        /// The Product Id
        /// </summary>
        private const string productId = "F095";

        /// <summary>
        /// The recieved message
        /// </summary>
        private string recievedMessage = string.Empty;

        /// <summary>
        /// The Vendor Id
        /// </summary>
        private const string vendorId = "04D9";

        /// <summary>
        /// The bytes data
        /// </summary>
        private string[] allData = new string[5000];

        /// <summary>
        /// The total observation count.
        /// </summary>
        private int totalObservationCount;

        /// <summary>
        /// The current data index
        /// </summary>
        private int currentDataIndex;

        /// <summary>
        /// The total data bytes
        /// </summary>
        private int totalDataBytes;

        /// <summary>
        /// The sleep time before header data
        /// </summary>
        private const int sleepTimeBeforeHeaderData = 150;

        /// <summary>
        /// The sleep time between remaining data
        /// </summary>
        private const int sleepTimeBetweenRemainingData = 300;

        /// <summary>
        /// The milliseconds a header or block may take to become ready before the read fails
        /// </summary>
        private const int readyPacketTimeout = 5000;

        /// <summary>
        /// The error message
        /// </summary>
        private string errorMessage = string.Empty;

        /// <summary>
        /// The stack trace
        /// </summary>
        private string stackTrace = string.Empty;

        /// <summary>
        /// The connection status
        /// </summary>
        private ConnectionStatus connectionStatus = ConnectionStatus.Success;

        /// <summary>
        /// The connection error code
        /// </summary>
        private ConnectionErrorCode connectionErrorCode;

        /// <summary>
        /// Reads the data from Blood Glucose At Home GL 44
        /// </summary>
        /// <returns>
        /// The BloodGlucoseObservation
        /// </returns>
        public BloodGlucoseObservation ReadData()
        {
            // Filled only when the transfer succeeds, so a failed read still returns a non-null
            // dictionary with no entries.
            var observations = new Dictionary<int, List<BloodGlucose>>();
            // Must run before Initialize, because the later steps only ever move connectionStatus
            // to Failure; without the reset, an earlier failed read on this instance would block
            // this one.
            this.ResetTransfer();
            // Initialize returns null when no meter is found and rethrows any exception it
            // catches, which ends this method without a result; the using statement accepts the
            // null.
            using (var device = this.Initialize())
            {
                if (this.connectionStatus == ConnectionStatus.Success)
                {
                    this.SendData(device);
                    // SendData reports problems only through connectionStatus, so the status is
                    // checked again before the buffered bytes are parsed.
                    if (this.connectionStatus == ConnectionStatus.Success)
                    {
                        observations = this.GetGeneratedData();
                    }

                    // Reached even when SendData failed, so an opened device is always closed
                    // before the using block disposes it.
                    device.CloseDevice();
                }

                // ResetTransfer does not clear the error code, message or stack trace, so these
                // hold whatever the last failing step wrote, or their initial values on a fresh
                // instance.
                var status = new BloodGlucoseObservation()
                {
                    AllObservations = observations,
                    ConnectionStatus = this.connectionStatus,
                    ConnectionErrorCode = this.connectionErrorCode,
                    ErrorMessage = this.errorMessage,
                    StackTrace = this.stackTrace,
                    DecimalMessage = this.recievedMessage
                };
                HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + this.connectionStatus.ToString());
                if (this.connectionStatus == ConnectionStatus.Failure)
                    HelperMethods.WriteIntoMemoryLog("Error Code : " + this.connectionErrorCode.ToString());
                return status;
            }
        }

        /// <summary>
        /// Reads the decimal data.
        /// </summary>
        /// <returns>
        /// The BloodGlucoseObservation
        /// </returns>
        public BloodGlucoseObservation ReadDecimalData()
        {
            this.ResetTransfer();
            using (var device = this.Initialize())
            {
                if (this.connectionStatus == ConnectionStatus.Success)
                {
                    // Runs the same download as ReadData but never calls GetGeneratedData, so a
                    // header count of zero still ends as Success here instead of NoDataFound.
                    this.SendData(device);
                    device.CloseDevice();
                }

                // AllObservations is left unset; callers of this method get only the status and
                // the decimal dump.
                var status = new BloodGlucoseObservation()
                {
                    ConnectionStatus = this.connectionStatus,
                    ConnectionErrorCode = this.connectionErrorCode,
                    ErrorMessage = this.errorMessage,
                    StackTrace = this.stackTrace,
                    DecimalMessage = this.recievedMessage
                };
                HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + this.connectionStatus.ToString());
                if (this.connectionStatus == ConnectionStatus.Failure)
                    HelperMethods.WriteIntoMemoryLog("Error Code : " + this.connectionErrorCode.ToString());
                return status;
            }
        }

        /// <summary>
        /// Checks if device is connected.
        /// </summary>
        /// <returns>
        /// The status
        /// </returns>
        public bool CheckIfDeviceIsConnected()
        {
            // Each hex string parses to its numeric ID, for example "04D9" becomes 1241.
            var productIdValue = int.Parse(productId, System.Globalization.NumberStyles.HexNumber);
            var vendorIdValue = int.Parse(vendorId, System.Globalization.NumberStyles.HexNumber);
            var newProductIdValue = int.Parse(newProductId, System.Globalization.NumberStyles.HexNumber);
            var newVendorIdValue = int.Parse(newVendorId, System.Globalization.NumberStyles.HexNumber);
            // Both ID pairs are enumerated; FirstOrDefault yields null when nothing matches, and
            // the using statements accept null.
            using (var device = HidDevices.Enumerate(vendorIdValue, new int[] { productIdValue }).FirstOrDefault())
            using (var newDevice = HidDevices.Enumerate(newVendorIdValue, new int[] { newProductIdValue }).FirstOrDefault())
            {
               // True when either pair is attached. The devices found here are only disposed,
               // never opened.
               return device != null || newDevice != null;
            }
        }

        /// <summary>
        /// The device attached handler
        /// </summary>
        private void DeviceAttachedHandler()
        {
        }

        /// <summary>
        /// The device removed handler
        /// </summary>
        private static void DeviceRemovedHandler()
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns>
        /// The device instance
        /// </returns>
        public HidDevice Initialize()
        {
            try
            {
                HelperMethods.WriteIntoMemoryLog("GL44 : Initialization : Start");
                // Both lookups run before either device is opened; when both pairs are attached
                // the first pair wins and the second handle is neither opened nor returned.
                HidDevice device = Evmeria.DeviceCommunicator.SupportLib.HelperMethods.CommonMethods.EnumrateHIDDevice(vendorId, productId);
                HidDevice new_Device = Evmeria.DeviceCommunicator.SupportLib.HelperMethods.CommonMethods.EnumrateHIDDevice(newVendorId, newProductId);
                if (device != null)
                {
                    HelperMethods.WriteIntoMemoryLog("Device found and trying to open device to read data");
                    // When opening fails, the device is still returned along with the Failure
                    // status, so the caller's using block disposes it and skips the transfer.
                    bool result = device.OpenDevice();
                    if (result)
                    {
                        // The handlers are attached and monitoring is enabled only after a
                        // successful open.
                        device.Inserted += this.DeviceAttachedHandler;
                        device.Removed += DeviceRemovedHandler;
                        device.MonitorDeviceEvents = true;
                    }
                    else
                    {
                        this.connectionStatus = ConnectionStatus.Failure;
                        this.connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                    }
                    return device;
                }
              else  if (new_Device != null)
                {
                    HelperMethods.WriteIntoMemoryLog("Device found and trying to open device to read data");
                    bool result = new_Device.OpenDevice();
                    if(result)
                    {
                        new_Device.Inserted += this.DeviceAttachedHandler;
                        new_Device.Removed += DeviceRemovedHandler;
                        new_Device.MonitorDeviceEvents = true;
                    }
                    else
                    {
                        this.connectionStatus = ConnectionStatus.Failure;
                        this.connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                    }
                    return new_Device;
                }
                // Reached only when neither pair was found; the null return is safe in the
                // caller's using statement.
                HelperMethods.WriteIntoMemoryLog("Device not found");
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                return null;
            }
            catch (Exception ex)
            {
                // Unlike the other steps, this records the failure and then rethrows, so callers
                // of ReadData get the exception rather than a status object.
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
                throw;
            }
        }

        /// <summary>
        /// Formates the received data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="isFirstRecord">if set to <c>true</c> [is first record].</param>
        private void FormateReceivedData(byte[] data, bool isFirstRecord)
        {
            try
            {
                // A null report is ignored and leaves all state unchanged.
                if (data != null)
                {
                    int counter;
                    if (isFirstRecord)
                    {
                        HelperMethods.WriteIntoMemoryLog("Header response received");
                        HelperMethods.WriteIntoMemoryLog("High Byte :- " + data[10].ToString());
                        HelperMethods.WriteIntoMemoryLog("Low Byte :- " + data[9].ToString());
                        // The count is built as a 12-bit binary string from the upper four bits of
                        // byte 10 followed by byte 9's text as eight bits. For example, byte 10 =
                        // 0x12 gives "0001"; if byte 9's text is "44", it becomes "00101100", and
                        // "000100101100" parses to 300 readings.
                        string highByteData = this.GetHIghBytes(data[10]);
                        // A one-character text is padded to two characters and then parsed as a
                        // decimal number before being written in binary.
                        string low = ConversionMethods.ConvertToString(data[9]).Length == 1 ? "0" + ConversionMethods.ConvertToString(data[9]) : ConversionMethods.ConvertToString(data[9]);
                        low = Convert.ToString(Convert.ToInt32(low), 2).PadLeft(8, '0');
                        this.totalObservationCount = Convert.ToInt32(highByteData + low, 2);
                        HelperMethods.WriteIntoMemoryLog("Total records found :- " + this.totalObservationCount.ToString());
                        // Sized for eight entries per reading plus 40 spare slots. The header adds
                        // 27 entries and each block adds 32, so the last block can overshoot
                        // totalDataBytes by at most 31.
                        this.allData = new string[(this.totalObservationCount + 5) * 8];
                        // The header's payload starts at byte 13; earlier bytes are not stored.
                        counter = 13;
                        // Eight bytes per reading; SendData keeps requesting blocks until
                        // currentDataIndex reaches this total.
                        this.totalDataBytes = this.totalObservationCount * 8;
                    }
                    else
                    {
                        // Block reports carry payload from byte 8 onward, so each 40-byte block
                        // adds 32 entries.
                        counter = 8;
                    }

                    for (int i = counter; i < data.Length; i++)
                    {
                        // "X" gives uppercase hex without padding, so 0x25 becomes "25" and 0x07
                        // becomes "7".
                        string element = data[i].ToString("X");
                        // Only values whose hex text contains a letter are replaced by
                        // ConversionMethods.ConvertToString's result; hex text made only of digits
                        // is stored as is.
                        if (element.ToLower().Contains('a') || element.ToLower().Contains('b') || element.ToLower().Contains('c')
                            || element.ToLower().Contains('d') || element.ToLower().Contains('e') || element.ToLower().Contains('f'))
                        {
                            element = ConversionMethods.ConvertToString(data[i]);
                        }

                        // currentDataIndex carries over between calls, so header and block bytes
                        // sit back to back in arrival order.
                        this.allData[this.currentDataIndex] = element;
                        this.currentDataIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is recorded as FormateDataError but not rethrown, so the call
                // returns normally and SendData's loop goes on.
                HelperMethods.WriteIntoMemoryLog("Error occured while formatting data");
                HelperMethods.ErrorLog(ex);
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.FormateDataError;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Sends the data.
        /// </summary>
        /// <param name="device">The HID device.</param>
        private void SendData(HidDevice device)
        {
            try
            {
                // Byte 0 carries the report ID, so this buffer asks for input report 0x0A.
                byte[] byteArray = new byte[40];
                byteArray[0] = 0x0A;
                // Each command is preceded by a read of input report 0x0A; the returned bytes are
                // not inspected.
                device.GetInputReport(ref byteArray);
                // The header request is the eight-byte 0x0C 0x45 report; the returned value is not
                // checked.
                var response1 = device.SetOutputReport(ref this.byteSignal0C45);
                // Waits 150 ms before the first poll for the header.
                Thread.Sleep(sleepTimeBeforeHeaderData);
                byte[] headerData = new byte[40];
                // Polls report 0x0B until byte 1 is 0x01, which marks a ready response; a meter
                // that never sets that byte within readyPacketTimeout fails the read.
                DateTime readyDeadline = DateTime.Now.AddMilliseconds(readyPacketTimeout);
                do
                {
                    headerData[0] = 0x0B;
                    device.GetInputReport(ref headerData);
                }
                while (headerData[1] != 0x01 && DateTime.Now < readyDeadline);
                // The polling loop can also end on the deadline; this check turns that case into a
                // TimeoutException, which the catch below handles.
                if (headerData[1] != 0x01) throw new TimeoutException("No ready header from the meter");
                // The dump is written before parsing, so DecimalMessage holds the header even when
                // parsing it fails.
                this.UpdateRecievedMessage(headerData);
                this.FormateReceivedData(headerData, true);
                Thread.Sleep(sleepTimeBetweenRemainingData);
                // One block is requested per round until the buffered count reaches readings × 8.
                // For 10 readings, 80 entries are needed: the header gives 27, one block brings
                // the total to 59, and a second brings it to 91, so two blocks are requested.
                while (this.currentDataIndex < this.totalDataBytes)
                {
                    // Fresh 40-byte buffers are allocated each round, with byte 0 set to the
                    // report ID before each read.
                    byte[] secodData = new byte[40];
                    byteArray = new byte[40];
                    byteArray[0] = 0x0A;
                    device.GetInputReport(ref byteArray);
                    // Every further block is requested with the 0x0C 0x61 report after the same
                    // 0x0A read.
                    var response2 = device.SetOutputReport(ref this.byteSignal0C61);
                    readyDeadline = DateTime.Now.AddMilliseconds(readyPacketTimeout);
                    do
                    {
                        // Unlike the header poll, each block poll first waits 300 ms, so only
                        // about 16 polls fit before the 5000 ms deadline.
                        Thread.Sleep(sleepTimeBetweenRemainingData);
                        secodData[0] = 0x0B;
                        device.GetInputReport(ref secodData);
                    }
                    while (secodData[1] != 0x01 && DateTime.Now < readyDeadline);
                    if (secodData[1] != 0x01) throw new TimeoutException("No ready block from the meter");
                    // A further 300 ms pause follows each ready block before it is logged and
                    // parsed.
                    Thread.Sleep(sleepTimeBetweenRemainingData);
                    this.UpdateRecievedMessage(secodData);
                    this.FormateReceivedData(secodData, false);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the timeouts above, ends the download with
                // DataTransferFailure; entries buffered before it stay in allData and in the dump.
                HelperMethods.WriteIntoMemoryLog("Error occured while Sending data");
                HelperMethods.ErrorLog(ex);
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Starts a transfer afresh, so a read after an earlier one on this instance neither
        /// carries its failure nor appends to its records and dump.
        /// </summary>
        private void ResetTransfer()
        {
            // Only status, write index and dump are reset; totals, error code, message and stack
            // trace keep their values until a later step overwrites them.
            this.connectionStatus = ConnectionStatus.Success;
            this.currentDataIndex = 0;
            this.recievedMessage = string.Empty;
        }

        /// <summary>
        /// Updates the recieved message.
        /// </summary>
        /// <param name="data">The data.</param>
        private void UpdateRecievedMessage(IEnumerable<byte> data)
        {
            string message = string.Empty;
            foreach (var b in data)
            {
                // Each byte is written as a three-digit zero-padded decimal followed by a space,
                // for example 7 as "007 ", 45 as "045 " and 200 as "200 ".
                if (b.ToString().Length == 1)
                {
                    message += "00";
                }

                if (b.ToString().Length == 2)
                {
                    message += "0";
                }

                message += b.ToString() + " ";
            }

            // Adds one CRLF-terminated line per report after the lines from earlier reports of the
            // same transfer.
            this.recievedMessage = this.recievedMessage + message + "\r\n";
        }

        /// <summary>
        /// Gets the Generated Data.
        /// </summary>
        /// <returns>
        /// The Dictionary
        /// </returns>
        private Dictionary<int, List<BloodGlucose>> GetGeneratedData()
        {
            Dictionary<int, List<BloodGlucose>> observations = new Dictionary<int, List<BloodGlucose>>();
            List<BloodGlucose> bloodGlucoseMeasures = new List<BloodGlucose>();
            try
            {
                // A header count of zero is reported as NoDataFound rather than as an empty list.
                if (this.totalDataBytes > 0)
                {                    
                    // Reading i occupies allData[i] to allData[i + 7]; entries beyond
                    // totalDataBytes, left by the last block's overshoot, are never read.
                    for (int i = 0; i < this.totalDataBytes; i += 8)
                    {
                        BloodGlucose measure = new BloodGlucose();
                        // The glucose value is byte 0's text followed by byte 1's text padded to
                        // two characters, so "1" and "5" join as "105" before ConvertToInt32.
                        measure.SugarInmgdL = ConversionMethods.ConvertToInt32(this.allData[i] + (this.allData[i + 1].Length == 1 ? "0" + this.allData[i + 1] : this.allData[i + 1]));
                        // Any value under 20 is stored as 19.
                        if (measure.SugarInmgdL < 20)
                        {
                            measure.SugarInmgdL = 19;
                        }

                        // The mmol/L value is derived from the string form of the clamped mg/dL
                        // value.
                        measure.SugarInmmolL = General.GetSugarInmmolL(ConversionMethods.ConvertToString(measure.SugarInmgdL));
                        var year = ConversionMethods.ConvertToInt32(this.allData[i + 2]);
                        // The year byte is an offset from 2000.
                        var actualYear = 2000 + year;
                        var month = ConversionMethods.ConvertToInt32(this.allData[i + 3]);
                        var date = ConversionMethods.ConvertToInt32(this.allData[i + 4]);
                        // An impossible month or day makes the DateTime constructor throw. The
                        // catch then records FormateDataError, and the dictionary comes back empty
                        // because the Add below is never reached.
                        measure.Date = new DateTime(actualYear, month, date);
                        var hours = ConversionMethods.ConvertToInt32(this.allData[i + 5]);
                        var minutes = ConversionMethods.ConvertToInt32(this.allData[i + 6]);
                        // Time repeats the date with hour and minute added and seconds fixed at 0.
                        measure.Time = new DateTime(actualYear, month, date, hours, minutes, 0);
                        // Unlike the other fields, the eighth byte is parsed as hex before its top
                        // bits are examined.
                        measure.MeasurementType = this.GetMeasurementType(Convert.ToInt32(this.allData[i + 7], 16));
                        bloodGlucoseMeasures.Add(measure);
                    }

                    // All readings are stored under the single key 1.
                    observations.Add(1, bloodGlucoseMeasures);
                }
                else
                {
                    this.connectionStatus = ConnectionStatus.Failure;
                    this.connectionErrorCode = ConnectionErrorCode.NoDataFound;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Error occured while formatting data");
                HelperMethods.ErrorLog(ex);
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.FormateDataError;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }

            return observations;
        }

        /// <summary>
        /// Gets the type of the measurement.
        /// </summary>
        /// <param name="mealFlag">The byte that holds the meal marker.</param>
        /// <returns>
        /// The measurement type
        /// </returns>
        private General.MeasurementType GetMeasurementType(int mealFlag)
        {
            // The value is written as 8-bit binary and only its top two bits decide the type; for
            // example 0x40 gives "01000000", which maps to Pre.
            var data = Convert.ToString(mealFlag, 2).PadLeft(8, '0');
            if (data.Substring(0, 2) == "00")
                return General.MeasurementType.None;
            else if (data.Substring(0, 2) == "01")
                return General.MeasurementType.Pre;
            else if (data.Substring(0, 2) == "10")
                return General.MeasurementType.Post;
            // The remaining prefix, "11", as in 0xC0, falls through to Sports.
            return General.MeasurementType.Sports;
        }

        /// <summary>
        /// Gets the high bytes.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>
        /// The HIGH BYTE
        /// </returns>
        public string GetHIghBytes(byte data)
        {
            // Returns the upper four bits as a four-character binary string rather than a byte;
            // for example 0xA3 gives "10100011", which yields "1010".
            string binaryFormattedData = Convert.ToString(data, 2).PadLeft(8, '0');
            string highBytes = binaryFormattedData.Substring(0, 4);
            return highBytes;
        }
    }
}
