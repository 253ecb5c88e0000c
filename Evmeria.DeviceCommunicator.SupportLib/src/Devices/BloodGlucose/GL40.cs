/*
 * Reads stored blood glucose records from a meter over USB HID, found by vendor 0x1267 and product
 * 0x30FF. A read runs Initialize to find and open the device, then SendData to request and poll
 * reports. FormateReceivedData turns each report's payload bytes into strings in allData, and, for
 * ReadData only, GetGeneratedData parses groups of eight strings into readings. The steps share
 * results through instance fields: connectionStatus gates each later step, and failures are
 * recorded in the status, code, message and stack-trace fields rather than thrown, except from
 * Initialize. No method here resets these fields, currentDataIndex or recievedMessage, so they
 * carry over between reads on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmeria.DeviceCommunicator.SupportLib.Measure;
using Evmeria.DeviceCommunicator.UsbSupportLib;
using System.Globalization;
using System.Threading;
using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;

namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose
{
    using HelperMethods = Evmeria.DeviceCommunicator.SerialSupportLib.Utility.HelperMethods;

    public class GL40 : IBloodGlucose
    {
        private const string productId = "30FF";
        private const string vendorId = "1267";
        /// <summary>
        /// Number of records the header report states; each record takes eight entries of allData.
        /// </summary>
        private int totalObservationCount;
        /// <summary>
        /// Next free slot in allData; FormateReceivedData advances it once per payload byte, and
        /// SendData keeps polling until it reaches totalDataBytes.
        /// </summary>
        private int currentDataIndex;
        /// <summary>
        /// Record count times eight, set from the header; it stays 0 until a header arrives, and
        /// GetGeneratedData treats 0 as no data.
        /// </summary>
        private int totalDataBytes;
        /// <summary>
        /// Output report written once after the 0x0A input report; it is passed by ref to
        /// SetOutputReport.
        /// </summary>
        private byte[] byteSignal0C45 = { 0x0C, 0x45, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Every received report as space-separated three-digit decimals, one line per report,
        /// returned as DecimalMessage.
        /// </summary>
        private string recievedMessage = string.Empty;
        /// <summary>
        /// Replaced by a buffer of (count + 5) * 8 entries when the header arrives.
        /// </summary>
        private string[] allData = new string[5000];
        /// <summary>
        /// Milliseconds slept after each input report poll.
        /// </summary>
        private const int sleepTimeBetweenRemainingData = 30;
        /// <summary>
        /// Milliseconds a packet may take to become ready before the read fails.
        /// </summary>
        private const int readyPacketTimeout = 5000;
        private string errorMessage = string.Empty;
        private string stackTrace = string.Empty;
        private ConnectionErrorCode connectionErrorCode;
        /// <summary>
        /// Starts as Success; every step here only ever sets Failure, and each caller checks it
        /// before going on.
        /// </summary>
        private ConnectionStatus connectionStatus = ConnectionStatus.Success;

        /// <summary>
        /// Runs the full read and returns parsed readings with the status and raw decimal log.
        /// Parsing runs only if both opening and transfer succeeded; otherwise AllObservations is
        /// the empty dictionary. When no device is found, Initialize returns null, which the using
        /// statement accepts, and the status check keeps it from being used.
        /// </summary>
        public Evmeria.DeviceCommunicator.SupportLib.Entity.BloodGlucoseObservation ReadData()
        {
            Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodGlucose>> generatedData = new Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodGlucose>>();
            using (var device = this.Initialize())
            {
                if (this.connectionStatus == ConnectionStatus.Success)
                {
                    this.SendData(device);
                    if (this.connectionStatus == ConnectionStatus.Success)
                    {
                        generatedData = this.GetGeneratedData();
                        device.CloseDevice();
                    }
                }

                Evmeria.DeviceCommunicator.SupportLib.Entity.BloodGlucoseObservation dataResult = new Evmeria.DeviceCommunicator.SupportLib.Entity.BloodGlucoseObservation
                {
                    AllObservations = generatedData,
                    ConnectionStatus = this.connectionStatus,
                    ConnectionErrorCode = this.connectionErrorCode,
                    ErrorMessage = this.errorMessage,
                    StackTrace = this.stackTrace,
                    DecimalMessage = this.recievedMessage
                };
                HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + this.connectionStatus.ToString());
                if (this.connectionStatus == ConnectionStatus.Failure)
                    HelperMethods.WriteIntoMemoryLog("Error Code : " + this.connectionErrorCode.ToString());
                return dataResult;
            }
        }

        /// <summary>
        /// Same transfer as ReadData but without parsing, so only the raw decimal log and status
        /// come back; the null-conditional close covers a device that was not found.
        /// </summary>
        public Evmeria.DeviceCommunicator.SupportLib.Entity.BloodGlucoseObservation ReadDecimalData()
        {
            using (var device = this.Initialize())
            {
                if (this.connectionStatus == ConnectionStatus.Success)
                {
                    this.SendData(device);
                }

                device?.CloseDevice();
                Evmeria.DeviceCommunicator.SupportLib.Entity.BloodGlucoseObservation dataResult = new Evmeria.DeviceCommunicator.SupportLib.Entity.BloodGlucoseObservation
                {
                    ConnectionStatus = this.connectionStatus,
                    ConnectionErrorCode = this.connectionErrorCode,
                    ErrorMessage = this.errorMessage,
                    StackTrace = this.stackTrace,
                    DecimalMessage = this.recievedMessage
                };
                return dataResult;
            }
        }

        /// <summary>
        /// Parses the hex ID constants (0x30FF is 12543, 0x1267 is 4711) and reports whether a
        /// matching HID device enumerates; the found device is disposed without being opened.
        /// </summary>
        public bool CheckIfDeviceIsConnected()
        {
            int pid = int.Parse(productId, NumberStyles.HexNumber);
            int vid = int.Parse(vendorId, NumberStyles.HexNumber);
            using (var device = HidDevices.Enumerate(vid, new[] { pid }).FirstOrDefault())
            {
                return device != null;
            }
        }

        /// <summary>
        /// Subscribed to Inserted and Removed in Initialize; both handlers do nothing.
        /// </summary>
        private void DeviceAttachedHandler()
        {

        }

        private static void DeviceRemovedHandler()
        {

        }

        /// <summary>
        /// Finds the meter by vendor and product ID and opens it. A missing device returns null
        /// with NoDeviceDetected; a device that fails to open is still returned, with
        /// DeviceNeedsToBeDetectedAgain. Unlike the other steps, an exception here is recorded and
        /// then rethrown, so it leaves ReadData and ReadDecimalData.
        /// </summary>
        public HidDevice Initialize()
        {
            try
            {
                HelperMethods.WriteIntoMemoryLog("GL40 : Initialization : Start");
                var device = SupportLib.HelperMethods.CommonMethods.EnumrateHIDDevice(vendorId, productId);
                if (device == null)
                {
                    HelperMethods.WriteIntoMemoryLog("Device not found");
                    this.connectionStatus = ConnectionStatus.Failure;
                    this.connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Device found and trying to open device to read data");
                    bool deviceOpenStatus = device.OpenDevice();
                    if (deviceOpenStatus)
                    {
                        // Event monitoring is switched on only after a successful open.
                        device.Inserted += DeviceAttachedHandler;
                        device.Removed += DeviceRemovedHandler;
                        device.MonitorDeviceEvents = true;
                    }
                    else
                    {
                        this.connectionStatus = ConnectionStatus.Failure;
                        this.connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                    }
                }

                return device;
            }
            catch (Exception ex)
            {
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
                throw;
            }
        }

        /// <summary>
        /// Appends a report's payload bytes to allData as strings. For the header it first reads
        /// the record count from bytes 9 and 10, sizes allData and totalDataBytes, and starts at
        /// byte 13; later reports start at byte 8. Errors set FormateDataError but are not
        /// rethrown, so SendData's loop goes on.
        /// </summary>
        private void FormateReceivedData(byte[] data, bool isFirstRecord)
        {
            try
            {
                if (data != null)
                {
                    int start;
                    if (isFirstRecord)
                    {
                        HelperMethods.WriteIntoMemoryLog("Header response received");
                        // Count digits: from byte 10's string form only the first character is
                        // kept, or "0" if it is one character long, and byte 9's form is padded to
                        // two characters. If byte 10 gives "12" and byte 9 gives "5", the text is
                        // "1" + "05", so the count is 105.
                        string numOfRecords = data[10].ConvertToString().Length == 1 ? "0" : data[10].ConvertToString().Substring(0, 1);
                        string numOfRecords1 = data[9].ConvertToString().Length == 1 ? "0" + data[9].ConvertToString() : data[9].ConvertToString();
                        this.totalObservationCount = (numOfRecords + numOfRecords1).ConvertToInt32();
                        // Room for five records beyond the stated count: for 10 records, 120
                        // entries, of which totalDataBytes marks 80.
                        this.allData = new string[(this.totalObservationCount + 5) * 8];
                        start = 13;
                        this.totalDataBytes = this.totalObservationCount * 8;
                    }
                    else
                    {
                        start = 8;
                    }

                    for (int i = start; i < data.Length; i++)
                    {
                        // Bytes whose hex form has only digits 0-9 are stored as those hex digits,
                        // so 0x25 becomes "25"; a byte with any hex letter is stored via
                        // ConvertToString instead.
                        var byteString = data[i].ToString("X");
                        if (byteString.ToLower().Contains('a') || byteString.ToLower().Contains('b') || byteString.ToLower().Contains('c') || byteString.ToLower().Contains('d') || byteString.ToLower().Contains('e') || byteString.ToLower().Contains('f'))
                        {
                            byteString = data[i].ConvertToString();
                        }

                        // Indexing continues from currentDataIndex across reports, which joins
                        // their payloads into one sequence.
                        this.allData[this.currentDataIndex] = byteString;
                        this.currentDataIndex++;
                    }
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
        }

        /// <summary>
        /// Reads an input report with ID 0x0A, writes byteSignal0C45, then polls for the header
        /// report and for as many further reports as allData still needs. Any exception, including
        /// a timeout, is caught and recorded as DataTransferFailure, leaving partial data in
        /// allData.
        /// </summary>
        private void SendData(HidDevice device)
        {
            try
            {
                HelperMethods.WriteIntoMemoryLog("Sending 5A Signal");
                byte[] myDataMain = new byte[40];
                // The buffer's first byte selects the report ID to read.
                myDataMain[0] = 0x0A;
                device.GetInputReport(ref myDataMain);
                device.SetOutputReport(ref this.byteSignal0C45);
                HelperMethods.WriteIntoMemoryLog("Sending Header Signal");
                var myData1 = new byte[40];

                // Polls with report ID 0x0B until byte 1 is 0x01, which the loop treats as a ready
                // packet. A meter that sends none within readyPacketTimeout fails the read.
                DateTime readyDeadline = DateTime.Now.AddMilliseconds(readyPacketTimeout);
                do
                {
                    myData1[0] = 0x0B;
                    device.GetInputReport(ref myData1);
                    Thread.Sleep(sleepTimeBetweenRemainingData);
                }
                while (myData1[1] != 0x01 && DateTime.Now < readyDeadline);
                if (myData1[1] != 0x01) throw new TimeoutException("No ready packet from the meter");
                this.UpdateRecievedMessage(myData1);
                this.FormateReceivedData(myData1, true);
                // With 40-byte reports the header yields 27 entries and each later report 32. For
                // 10 records (80 entries), starting from index 0, the index goes 27, 59, 91, so
                // two more reports are read and 91 fits in the 120-entry buffer.
                while (this.currentDataIndex < this.totalDataBytes)
                {
                    // A new zeroed buffer for each report, so byte 1 starts at 0 before every
                    // poll.
                    var myData = new byte[40];

                    readyDeadline = DateTime.Now.AddMilliseconds(readyPacketTimeout);
                    do
                    {
                        myData[0] = 0x0B;
                        device.GetInputReport(ref myData);
                        Thread.Sleep(sleepTimeBetweenRemainingData);
                    }
                    while (myData[1] != 0x01 && DateTime.Now < readyDeadline);
                    if (myData[1] != 0x01) throw new TimeoutException("No ready packet from the meter");
                    this.UpdateRecievedMessage(myData);
                    this.FormateReceivedData(myData, false);
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Error occured while Sending data");
                HelperMethods.ErrorLog(ex);
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Writes each byte as a zero-padded three-digit decimal followed by a space and appends
        /// the line with CRLF; bytes 1, 45 and 200 give "001 045 200 ". The report ID byte at index
        /// 0 is included.
        /// </summary>
        private void UpdateRecievedMessage(IEnumerable<byte> data)
        {
            string byteMessage = string.Empty;
            foreach (byte singleByte in data)
            {
                if (singleByte.ToString().Length == 1)
                {
                    byteMessage = byteMessage + "00";
                }

                if (singleByte.ToString().Length == 2)
                {
                    byteMessage = byteMessage + "0";
                }

                byteMessage = byteMessage + singleByte + " ";
            }

            this.recievedMessage = this.recievedMessage + byteMessage + "\r\n";
        }

        /// <summary>
        /// Parses allData in groups of eight entries: 0 and 1 glucose, 2 year after 2000, 3 month,
        /// 4 day, 5 hour, 6 minute; entry 7 is not read. All readings go under key 1, and a zero
        /// totalDataBytes sets NoDataFound instead.
        /// </summary>
        private Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodGlucose>> GetGeneratedData()
        {
            var totalData = new Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodGlucose>>();
            var lst = new List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodGlucose>();
            try
            {
                if (this.totalDataBytes > 0)
                {
                    for (int i = 0; i < this.totalDataBytes; i = i + 8)
                    {
                        var currentData = new Evmeria.DeviceCommunicator.SupportLib.Measure.BloodGlucose();
                        // The second entry is padded to two characters before joining, so "1" and
                        // "5" give 105 mg/dL, while "1" and "15" give 115.
                        currentData.SugarInmgdL = (this.allData[i] + (this.allData[i + 1].Length == 1 ? "0" + this.allData[i + 1] : this.allData[i + 1])).ConvertToInt32();
                        // Readings under 20 are raised to 20 before the mmol/L value is derived
                        // from them.
                        if (currentData.SugarInmgdL < 20)
                        {
                            currentData.SugarInmgdL = 20;
                        }

                        currentData.SugarInmmolL = Entity.General.GetSugarInmmolL(currentData.SugarInmgdL.ConvertToString());
                        var year = this.allData[i + 2].ConvertToInt32();
                        var calculatedYear = 2000 + year;
                        var month = this.allData[i + 3].ConvertToInt32();
                        var date = this.allData[i + 4].ConvertToInt32();
                        // An invalid date or time throws here; the catch then returns the
                        // dictionary without key 1, dropping every reading, and sets
                        // FormateDataError.
                        currentData.Date = new DateTime(calculatedYear, month, date);
                        var hour = this.allData[i + 5].ConvertToInt32();
                        var minutes = this.allData[i + 6].ConvertToInt32();
                        currentData.Time = new DateTime(calculatedYear, month, date, hour, minutes, 0);
                        lst.Add(currentData);
                    }

                    totalData.Add(1, lst);
                }
                else
                {
                    this.connectionStatus = ConnectionStatus.Failure;
                    this.connectionErrorCode = ConnectionErrorCode.NoDataFound;
                }
            }
            catch (Exception ex)
            {
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.FormateDataError;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }

            return totalData;
        }
    }
}
