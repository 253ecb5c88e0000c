/*
 * Reads the stored blood-pressure records from a USB HID monitor and returns them grouped by
 * memory zone. ReadData first opens the shared port through Initialize and
 * CheckIfDeviceIsConnected, which also subscribe usb_OnDataRecieved. SendData then sends a 5A
 * report followed by repeated FF polls; during this, the handler appends each report's payload
 * bytes to one buffer and counts empty reports. GetGeneratedData then has SeparateMemoryZoneData
 * split that buffer using the header counts and decode the 8-byte records. Every step shares
 * instance fields: connectionStatus gates the next step, and failures store an error code, message
 * and stack trace that are copied into the returned observation.
 */
using Evmeria.DeviceCommunicator.BM70UsbLibrary;
using Evmeria.DeviceCommunicator.SerialSupportLib.Entity;
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;
using Evmeria.DeviceCommunicator.SupportLib.Measure;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;

namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure
{
    using HelperMethods = Evmeria.DeviceCommunicator.SerialSupportLib.Utility.HelperMethods;
    using GeneralDeclaration = Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration;

    /// <summary>
    /// Keeps the state of one transfer in instance fields, so the received bytes, counters and
    /// error details come from whichever calls have run on this instance.
    /// </summary>
    public class BM75 : IBloodPressure
    {
        /// <summary>
        /// Decimal text of every received report, one line per report with each byte padded to
        /// three digits; returned as DecimalMessage.
        /// </summary>
        private string recievedMessage = string.Empty;
        private string errorMessage = string.Empty;
        private string stackTrace = string.Empty;
        /// <summary>
        /// Payload bytes from all reports in arrival order, written at currentIndex by the data
        /// handler; a transfer longer than 5000 bytes throws inside the handler, whose catch
        /// records DataTransferFailure.
        /// </summary>
        private readonly int[] dataOfBothMemoryZone = new int[5000];
        /// <summary>
        /// Decoded records of memory zone 1; SeparateMemoryZoneData fills them and GetGeneratedData
        /// sorts and returns them.
        /// </summary>
        private readonly List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure> ObservationOfMemoryZone1 = new List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure>();
        private readonly List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure> ObservationOfMemoryZone2 = new List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure>();
        private ConnectionStatus connectionStatus = ConnectionStatus.Success;
        /// <summary>
        /// Per-zone slices of the received buffer, 8 ints per record, sized from the header counts
        /// in SeparateMemoryZoneData.
        /// </summary>
        private int[] dataOfMemoryZone1;
        private int[] dataOfMemoryZone2;
        private int noOfRecordsInMemoryZone1;
        private int noOfRecordsInMemoryZone2;
        /// <summary>
        /// Next write position in dataOfBothMemoryZone; the data handler advances it once per
        /// copied payload byte.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Both ids are decimal strings, parsed with Convert.ToInt32 whenever a new UsbHidPort is
        /// configured.
        /// </summary>
        private const string productId = "9001";
        private const string vendorId = "2828";
        /// <summary>
        /// Two 9-byte output reports that differ only in the second byte; 5A is sent before and
        /// after the polling, and FF is sent on each poll.
        /// </summary>
        private readonly byte[] byteSignal5A = { 0x00, 0x5A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private readonly byte[] byteSignalFF = { 0x00, 0xFF, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private ConnectionErrorCode connectionErrorCode;
        /// <summary>
        /// Number of consecutive reports whose length byte is outside 1 to 7; any report that
        /// carries data resets it, and SendData stops polling once it reaches 25.
        /// </summary>
        private int additionalZeroSignals;
        /// <summary>
        /// Runs the full transfer and parse, returning the records keyed by zone together with the
        /// status, error details and decimal dump; if Initialize throws, the exception propagates
        /// and no result is returned.
        /// </summary>
        public Evmeria.DeviceCommunicator.SupportLib.Entity.BloodPressureObservation ReadData()
        {
            Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure>> generatedData = new Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure>>();
            Initialize();
            if (connectionStatus == ConnectionStatus.Success)
            {
                // If the setting is missing, Convert.ToInt32 of a null string gives 0, so there is
                // no delay.
                int sleepIntervalForDevice = Convert.ToInt32(ConfigurationManager.AppSettings["SleepIntervalBeforeStartingForBM75"]);
                Thread.Sleep(sleepIntervalForDevice);
                SendData();
                if (connectionStatus == ConnectionStatus.Success)
                {
                    // Records are parsed only when both opening and sending kept Success;
                    // otherwise AllObservations stays an empty dictionary.
                    generatedData = GetGeneratedData();
                }
            }
            var result = new Evmeria.DeviceCommunicator.SupportLib.Entity.BloodPressureObservation
            {
                AllObservations = generatedData,
                ConnectionStatus = connectionStatus,
                ConnectionErrorCode = connectionErrorCode,
                ErrorMessage = errorMessage,
                StackTrace = stackTrace,
                DecimalMessage = recievedMessage
            };
            HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + connectionStatus.ToString());
            // Logs the error code and the full received dump only on failure, to help diagnose
            // what the device sent.
            if (connectionStatus == ConnectionStatus.Failure)
            {
                HelperMethods.WriteIntoMemoryLog("Error Code : " + connectionErrorCode.ToString());
                HelperMethods.WriteIntoMemoryLog("Received Data : " + recievedMessage);
            }

            return result;
        }
        /// <summary>
        /// Does the same open and FF polling as ReadData but never parses, so AllObservations is
        /// always empty; the data is returned only as the decimal text in DecimalMessage.
        /// </summary>
        public Evmeria.DeviceCommunicator.SupportLib.Entity.BloodPressureObservation ReadDecimalData()
        {
            Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure>> generatedData = new Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure>>();
            Initialize();
            if (connectionStatus == ConnectionStatus.Success)
            {
                SendData();
                if (connectionStatus == ConnectionStatus.Success)
                {
                }
            }
            var result = new Evmeria.DeviceCommunicator.SupportLib.Entity.BloodPressureObservation
            {
                AllObservations = generatedData,
                ConnectionStatus = connectionStatus,
                ConnectionErrorCode = connectionErrorCode,
                ErrorMessage = errorMessage,
                StackTrace = stackTrace,
                DecimalMessage = recievedMessage
            };
            HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + connectionStatus.ToString());
            if (connectionStatus == ConnectionStatus.Failure)
            {
                HelperMethods.WriteIntoMemoryLog("Error Code : " + connectionErrorCode.ToString());
                HelperMethods.WriteIntoMemoryLog("Received Data : " + recievedMessage);
            }

            return result;
        }
        /// <summary>
        /// Creates and connects the shared GeneralDeclaration.usb port when it has no specified
        /// device yet; otherwise it only asks the existing port whether the device is present.
        /// </summary>
        public bool CheckIfDeviceIsConnected()
        {

            bool connectStatus;
            if (GeneralDeclaration.usb.SpecifiedDevice == null)
            {
                GeneralDeclaration.usb = new UsbHidPort();
                GeneralDeclaration.usb.ProductId = Convert.ToInt32(productId);
                GeneralDeclaration.usb.VendorId = Convert.ToInt32(vendorId);
                // The result of ConnectWithDevice decides whether Initialize subscribes to events
                // or reports NoDeviceDetected.
                connectStatus = GeneralDeclaration.usb.ConnectWithDevice();
            }
            else
            {
                connectStatus = GeneralDeclaration.usb.CheckDevicePresent();
            }
            return connectStatus;
        }
        private void usb_OnDeviceArrived(object sender, EventArgs e)
        {
        }
        private void usb_OnDeviceRemoved(object sender, EventArgs e)
        {
        }
        private void usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Replaces the shared port with a new one set to the same ids, so the next connection
        /// check goes through the creation branch of CheckIfDeviceIsConnected.
        /// </summary>
        private void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            GeneralDeclaration.usb = new UsbHidPort();
            GeneralDeclaration.usb.ProductId = Convert.ToInt32(productId);  
            GeneralDeclaration.usb.VendorId = Convert.ToInt32(vendorId);  
        }
        /// <summary>
        /// Runs for each input report: it appends the report to the decimal dump, then treats byte
        /// 1 as the count of payload bytes starting at byte 2.
        /// </summary>
        private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            try
            {
                string strData = ByteArrayToString(args.data);//This is to convert the hex data into a text form
                string temp = string.Empty;
                foreach (byte b in args.data)
                {
                    // Pads each decimal value to three digits, for example 5 becomes "005 ", 42
                    // becomes "042 " and 200 stays "200 ".
                    if (b.ToString().Length == 1)
                    {
                        temp = temp + "00";
                    }
                    if (b.ToString().Length == 2)
                    {
                        temp = temp + "0";
                    }
                    temp = temp + b + " ";
                } //The output is the inrerpreted data. 
                recievedMessage += temp + "\r\n";

                int noOfValidByte = args.data[1];
                // Only counts 1 to 7 are treated as payload; for example a report 0, 3, 91, 10, 2
                // copies 91, 10 and 2 and resets the empty count, while a count of 0 or 8 and
                // above only increments it.
                if (noOfValidByte > 0 && noOfValidByte < 8)
                {
                    additionalZeroSignals = 0;
                    for (int i = 0; i < noOfValidByte; i++, currentIndex++)
                    {
                        dataOfBothMemoryZone[currentIndex] = args.data[i + 2];
                    }
                }
                else
                {
                    additionalZeroSignals++;
                }
            }
            catch (Exception ex)
            {
                // The error code and message are stored here, but connectionStatus is not changed
                // in this handler.
                HelperMethods.WriteIntoMemoryLog("Error occured while reading data");
                HelperMethods.ErrorLog(ex);
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }

        }
        private void usb_OnDataSend(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checks for the device, logs the outcome, and on success attaches the removal and
        /// data-received handlers to the specified device, so replies to SendData's reports reach
        /// the buffer.
        /// </summary>
        public void Initialize()
        {
            try
            {
                HelperMethods.WriteIntoMemoryLog("Data transfer started for BM75");
                bool status = CheckIfDeviceIsConnected();
                if (status)
                {
                    HelperMethods.WriteIntoMemoryLog("Device found and trying to read data");

                    #region Usb Events

                    ((HIDDevice)GeneralDeclaration.usb.SpecifiedDevice).OnDeviceRemoved += new EventHandler(usb_OnSpecifiedDeviceRemoved);
                    // Without this subscription no payload reaches dataOfBothMemoryZone, and the
                    // polling loop has nothing to count.
                    GeneralDeclaration.usb.SpecifiedDevice.DataRecieved += new DataRecievedEventHandler(usb_OnDataRecieved);
                    #endregion
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Device not found");
                    // Setting Failure here makes ReadData and ReadDecimalData skip sending and
                    // parsing.
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Error occured while opening device");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
                // Rethrows after recording the details, so the caller's own status checks are
                // bypassed on this path.
                throw;
            }
        }
        /// <summary>
        /// Drives the exchange: it waits the configured interval, sends 5A, polls with FF until the
        /// handler has seen enough empty reports or a send fails, then waits again and sends a
        /// closing 5A.
        /// </summary>
        private void SendData()
        {
            try
            {
                // A missing setting parses to 0, which removes the waits before the first report
                // and between polls.
                var sleepIntervalForDevice = Convert.ToInt32(ConfigurationManager.AppSettings["SleepIntervalForBM75"]);
                Thread.Sleep(sleepIntervalForDevice);
                HelperMethods.WriteIntoMemoryLog("Sending 5A Signal");
                SendMessage(byteSignal5A);
                HelperMethods.WriteIntoMemoryLog("5A Signal Sent and Sending FF signal till all data received");
                // Keeps sending FF until 25 empty reports arrive in a row. The device is therefore
                // only considered drained after it stops sending payload for that many polls. A
                // send that fails, as on an unplugged device, ends the polling.
                while (additionalZeroSignals < 25 && connectionStatus == ConnectionStatus.Success)
                {
                    // Spins for the configured interval between FF reports while the data handler
                    // keeps updating additionalZeroSignals.
                    DateTime startTime = DateTime.Now;
                    while (startTime.AddMilliseconds(sleepIntervalForDevice) > DateTime.Now)
                    { }
                    SendMessage(byteSignalFF);
                }
                HelperMethods.WriteIntoMemoryLog("All Data is received now sending 5A signal to terminate connection");
                Thread.Sleep(sleepIntervalForDevice);
                // The closing 5A is sent even after a failed poll; a failure here is again
                // recorded by SendMessage.
                SendMessage(byteSignal5A);
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Error occured while Sending 5A Signal");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }
        public void SendMessage(byte[] msgToSend)
        {
            try
            {
                GeneralDeclaration.usb.SpecifiedDevice.SendData(msgToSend);
            }
            catch (Exception ex)
            {
                // The error is recorded but not thrown; the polling loop stops on the failed status.
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }
        /// <summary>
        /// Splits the received buffer into the two zones using a header and decodes each 8-byte
        /// record into a BloodPressure entry; any exception, including an invalid date, ends as
        /// DeviceNeedsToBeDetectedAgain.
        /// </summary>
        private void SeparateMemoryZoneData()
        {
            #region Data in decimal
            /*
            
            Code or value in decimal whenever 1 no data belongs to header
            91 Header
            
            From 1
            no. of records in memory zone 1? 
            e.g. 01 {2 bytes} or 14 or FF
            (hex to decimal conversion is reqd)
            
            From 3           
            no. of records in memory zone 2? 
            e.g. 01 {2 bytes} or 14 or FF
            (hex to decimal conversion is reqd)
            
            Date                10 9 8 7 6 5 4 3     2 1 0 bits   {2 bytes} 
            1st 4 bits = Month  
            2nd & 5 bits = Date
            3rd 7 bits = Year 
            (Booth bytes has to be added and Year is 2000+year 
            (Hex to decimal conversion is reqd))
            
            Time hh (5 bits) mm (6 bits)
            Hour (1 byte)
            Minute (1 byte)

            HSD (option)
            Bit 7 - 6 Bit 5 - 4 Bit 3 - 0
            00 - no movement
            10 - std HSD
            01 - BP <0hg
            11 - currrent observation                      
            
            SYS - Bit 7 - 0 (SINGLE BYTE) - min 80 and max 210 is in decimal

            DIA - Bit 7 - 0 (SINGLE BYTE) - min 40 and max 130 is in decimal

            PULSE  - Bit 7 - 0 (SINGLE BYTE) - min 40 and max 150 is in decimal

            At 95 '0' is required and next data starts from 96

            */
            #endregion
            try
            {
                if (dataOfBothMemoryZone.Length != 0)
                {
                    // The first payload byte must be 91; the code reads one byte each for the zone
                    // 1 and zone 2 record counts at indexes 1 and 2.
                    if (dataOfBothMemoryZone[0] == 91)
                    {
                        noOfRecordsInMemoryZone1 = dataOfBothMemoryZone[1];
                        noOfRecordsInMemoryZone2 = dataOfBothMemoryZone[2];
                        // Each record is 8 bytes, so for example counts 2 and 1 give arrays of 16
                        // and 8.
                        dataOfMemoryZone1 = new int[noOfRecordsInMemoryZone1 * 8];
                        dataOfMemoryZone2 = new int[noOfRecordsInMemoryZone2 * 8];
                        int counterForMemoryZone1 = 0, counterForMemoryZone2 = 0;

                        // Fills zone 1 first and then zone 2 from index 3; with counts 2 and 1,
                        // indexes 3 to 18 go to zone 1, 19 to 26 go to zone 2, and the rest of the
                        // buffer is skipped.
                        for (int i = 3; i < dataOfBothMemoryZone.Length; i++)
                        {
                            if (noOfRecordsInMemoryZone1 > 0 && counterForMemoryZone1 < noOfRecordsInMemoryZone1 * 8)
                            {
                                dataOfMemoryZone1[counterForMemoryZone1] = dataOfBothMemoryZone[i];
                                counterForMemoryZone1++;
                            }
                            else if (noOfRecordsInMemoryZone2 > 0 && counterForMemoryZone2 < noOfRecordsInMemoryZone2 * 8)
                            {
                                dataOfMemoryZone2[counterForMemoryZone2] = dataOfBothMemoryZone[i];
                                counterForMemoryZone2++;
                            }
                        }
                        for (int i = 0; i < dataOfMemoryZone1.Length; i = i + 8)
                        {
                            Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure bloodPressureObservation = new Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure();
                            #region Month & Date

                            // Byte 0 of a record holds the month in its low 4 bits and the low 4
                            // bits of the year offset in its high 4 bits.
                            var monthBits = Convert.ToString(dataOfMemoryZone1[i], 2).PadLeft(8, '0');
                            var month = Convert.ToInt32(monthBits.Substring(4, 4), 2);


                            // Byte 1 holds the day in its low 5 bits and the high 3 bits of the
                            // 7-bit year offset in its top 3 bits.
                            var dayBits = Convert.ToString(dataOfMemoryZone1[i + 1], 2).PadLeft(8, '0');

                            var day = Convert.ToInt32(dayBits.Substring(3, 5), 2);
                            // Worked case: byte 0 = 83 (01010011) gives month 3, and byte 1 = 47
                            // (00101111) gives day 15; the year bits are 001 followed by 0101,
                            // which is 21, so the year is 2000 + 21.
                            var yearBits = dayBits.Substring(0, 3) + monthBits.Substring(0, 4);
                            var year = 2000 + Convert.ToInt32(yearBits, 2);

                            #endregion
                            #region DateTime
                            // Bytes 2 and 3 are used directly as hour and minute; a month or day
                            // outside the calendar throws in the Date constructor and reaches the
                            // outer catch.
                            int hh = dataOfMemoryZone1[i + 2], mm = dataOfMemoryZone1[i + 3];
                            //Time = hh (5 bits) & mm (6 bits)
                            bloodPressureObservation.Date = new DateTime(year, month, day);
                            try
                            {
                                // If the minute is invalid, the time is kept with minute 0; an
                                // invalid hour still throws in the fallback.
                                bloodPressureObservation.Time = new DateTime(year, month, day, hh, mm, 0);
                            }
                            catch (Exception)
                            {
                                bloodPressureObservation.Time = new DateTime(year, month, day, hh, 0, 0);
                            }
                            #endregion
                            #region HSD & Sys

                            // The binary string is most-significant bit first, so string index 0
                            // is bit 7, index 2 is bit 5 and index 7 is bit 0.
                            var first8Bit = Convert.ToString(dataOfMemoryZone1[i + 4], 2).PadLeft(8, '0');
                            // HSDDetacted follows bit 5, and IsRegularHeartbitDetacted is false
                            // only when bit 7 converts to 1.
                            bloodPressureObservation.HSDDetacted = ConversionMethods.ConvertToInt32(first8Bit.ToArray().GetValue(2)) == 1;
                            bloodPressureObservation.IsRegularHeartbitDetacted = ConversionMethods.ConvertToInt32(first8Bit.ToArray().GetValue(0)) != 1;
                            bloodPressureObservation.IsValidSittingPossition = !CheckForHSD(dataOfMemoryZone1[i + 4]);
                            // Negating a nullable bool keeps null, so a bits 5-4 pattern of 10
                            // leaves HSDValue null.
                            bloodPressureObservation.HSDValue = !CheckForHSDHMPro(dataOfMemoryZone1[i + 4]);

                            // Bit 0 of byte 4 becomes the ninth, highest bit of systolic; for
                            // example bit 0 = 1 and byte 5 = 4 give 256 + 4 = 260.
                            var lastBit = first8Bit.ToArray().GetValue(7).ToString();
                            var systolicBits = lastBit + Convert.ToString(dataOfMemoryZone1[i + 5], 2).PadLeft(8, '0');
                            bloodPressureObservation.Systolic = Convert.ToInt32(systolicBits, 2);
                            #endregion
                            // Diastolic and pulse are single bytes used as they are, in record
                            // positions 6 and 7.
                            bloodPressureObservation.Diastolic = dataOfMemoryZone1[i + 6];
                            bloodPressureObservation.Pulse = dataOfMemoryZone1[i + 7];
                            ObservationOfMemoryZone1.Add(bloodPressureObservation);
                        }

                        // Zone 2 records use the same 8-byte layout and decoding as zone 1.
                        for (int i = 0; i < dataOfMemoryZone2.Length; i = i + 8)
                        {
                            Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure bloodPressureObservation = new Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure();
                            #region Month & Date
                            var monthBits = Convert.ToString(dataOfMemoryZone2[i], 2).PadLeft(8, '0');
                            var month = Convert.ToInt32(monthBits.Substring(4, 4), 2);


                            var dayBits = Convert.ToString(dataOfMemoryZone2[i + 1], 2).PadLeft(8, '0');

                            var day = Convert.ToInt32(dayBits.Substring(3, 5), 2);
                            var yearBits = dayBits.Substring(0, 3) + monthBits.Substring(0, 4);
                            var year = 2000 + Convert.ToInt32(yearBits, 2);
                            #endregion
                            #region DateTime
                            int hh = dataOfMemoryZone2[i + 2], mm = dataOfMemoryZone2[i + 3];
                            //Time = hh (5 bits) & mm (6 bits)
                            bloodPressureObservation.Date = new DateTime(year, month, day);
                            try
                            {
                                bloodPressureObservation.Time = new DateTime(year, month, day, hh, mm, 0);
                            }
                            catch (Exception)
                            {
                                bloodPressureObservation.Time = new DateTime(year, month, day, hh, 0, 0);
                            }
                            #endregion
                            #region HSD & Sys
                            var first8Bit = Convert.ToString(dataOfMemoryZone2[i + 4], 2).PadLeft(8, '0');
                            bloodPressureObservation.HSDDetacted = ConversionMethods.ConvertToInt32(first8Bit.ToArray().GetValue(2)) == 1;
                            bloodPressureObservation.IsRegularHeartbitDetacted = ConversionMethods.ConvertToInt32(first8Bit.ToArray().GetValue(0)) != 1;
                            bloodPressureObservation.IsValidSittingPossition = !CheckForHSD(dataOfMemoryZone2[i + 4]);
                            bloodPressureObservation.HSDValue = !CheckForHSDHMPro(dataOfMemoryZone2[i + 4]);
                            var lastBit = first8Bit.ToArray().GetValue(7).ToString();
                            var systolicBits = lastBit + Convert.ToString(dataOfMemoryZone2[i + 5], 2).PadLeft(8, '0');
                            bloodPressureObservation.Systolic = Convert.ToInt32(systolicBits, 2);


                            #endregion
                            bloodPressureObservation.Diastolic = dataOfMemoryZone2[i + 6];
                            bloodPressureObservation.Pulse = dataOfMemoryZone2[i + 7];
                            ObservationOfMemoryZone2.Add(bloodPressureObservation);
                        }
                        // A valid header that declares no records in either zone is reported as
                        // NoDataFound.
                        if (ObservationOfMemoryZone1.Count == 0 && ObservationOfMemoryZone2.Count == 0)
                        {
                            connectionStatus = ConnectionStatus.Failure;
                            connectionErrorCode = ConnectionErrorCode.NoDataFound;
                        }
                    }
                    else
                    {
                        // If the first byte is not 91, including the case where nothing was
                        // received and the buffer is still 0, the device is reported as needing
                        // detection again.
                        connectionStatus = ConnectionStatus.Failure;
                        connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                    }
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Error occured while parsing data");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }
        /// <summary>
        /// Parses the buffer and returns key 1 for zone 1 and key 2 for zone 2, each sorted newest
        /// day first; the parser's own catch sets the status, so this catch only covers errors from
        /// adding or sorting.
        /// </summary>
        private Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure>> GetGeneratedData()
        {
            Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure>> listOfAllRecordsDivided = new Dictionary<int, List<Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure>>();
            try
            {
                SeparateMemoryZoneData();
                // OrderByDescending is stable, and Date has no time part, so records from the same
                // day keep the order the device sent them in.
                listOfAllRecordsDivided.Add(1, ObservationOfMemoryZone1.ToList().OrderByDescending(dt => dt.Date).ToList());
                listOfAllRecordsDivided.Add(2, ObservationOfMemoryZone2.ToList().OrderByDescending(dt => dt.Date).ToList());
            }
            catch (Exception ex)
            {
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.FormateDataError;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
            return listOfAllRecordsDivided;
        }
        /// <summary>
        /// Reads bits 5-4 of the byte; with the pair 11, the single character checked is bit 5,
        /// which is 1, so the result is true exactly when bit 5 is set, for example 32 gives true
        /// and 16 gives false.
        /// </summary>
        public bool CheckForHSD(int data)
        { //all 8 bits , returning value is true for HSD valid and false for not valid

            bool result = false;
            var str = Convert.ToString(data, 2).PadLeft(8, '0');
            string bit1bit2 = str.Substring(2, 2);
            string bit3 = str.Substring(2, 1);
            if (bit1bit2 == "00")
                result = false;
            else if (bit1bit2 == "10")
                result = true;
            else if (bit1bit2 == "01")
                result = false;
            else
            {
                if (bit3 == "0")
                    result = false;
                else
                    result = true;
            }
            return result;
        }
        /// <summary>
        /// Maps bits 5-4 to three values: 00 gives false, 10 gives null, 01 gives true, and 11
        /// gives true because the checked character is the leading 1 of the pair.
        /// </summary>
        public bool? CheckForHSDHMPro(int data)
        {

            bool? result = false;
            var str = Convert.ToString(data, 2).PadLeft(8, '0');

            string bit1bit2 = str.Substring(2, 2);
            string bit3 = str.Substring(2, 1);
            if (bit1bit2 == "00")
                result = false;
            else if (bit1bit2 == "10")
                result = null;
            else if (bit1bit2 == "01")
                result = true;
            else
            {
                if (bit3 == "0")
                    result = false;
                else
                    result = true;
            }
            return result;
        }
        /// <summary>
        /// Writes each byte as two lowercase hex digits followed by a space, for example 0x5A, 0xFF
        /// gives "5a ff ".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2} ", b);
            return hex.ToString();
        }
        /// <summary>
        /// Expands each hex character to four binary digits, for example "A3" gives "10100011"; a
        /// non-hex character makes Convert throw a FormatException.
        /// </summary>
        public static string HexTobinaryString(string hexstring)
        {
            string binaryval = string.Join(String.Empty,
              hexstring.Select(
                c => Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0')
             ));
            return binaryval;
        }
        /// <summary>
        /// Returns false only for 32 (bit 5 set) and 160 (bits 7 and 5 set); every other value
        /// gives true.
        /// </summary>
        private bool CheckforSittingPosition(int value)
        {
            switch (value)
            {
                case 0:
                    return true;
                case 32:
                    return false;
                case 160:
                    return false;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Returns true only for 0 and 32; 160 and every other value give false.
        /// </summary>
        private bool CheckforHeartbit(int value)
        {
            switch (value)
            {
                case 0:
                    return true;
                case 32:
                    return true;
                case 160:
                    return false;
                default:
                    return false;
            }
        }



    }
}
