/*
 * Reads a fixed sequence of data packets from a device through a USB bridge (the MwBridge handle
 * and the BridgeMini calls), then turns part of the result into user details and appends a raw
 * byte dump to a log file. The whole exchange happens inside Initialize, which alternates reads of
 * fixed lengths with five-byte replies and fills personalDataPacket, fitnessDataPacket and
 * HR_Records. ReadData calls Initialize, then SendData, then GetGeneratedData, which only reads
 * what Initialize stored, so Initialize must run first on the same instance. Every step reports
 * problems through the shared fields connectionStatus, connectionErrorCode, errorMessage and
 * stackTrace, which the public read methods copy into a HeartRateMonitorObservation.
 */
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;
using Evmeria.DeviceCommunicator.UsbSupportLib;
using static Evmeria.DeviceCommunicator.UsbSupportLib.BridgeMini;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Timer = System.Timers.Timer;

namespace Evmeria.DeviceCommunicator.SupportLib.Devices.HeartRateMonitor
{
    public class PM90 : IHeartRateMonitor
    {
        /// <summary>
        /// Static, so a single value is shared by every PM90 instance; ReadData and ReadDecimalData
        /// both return it as DecimalMessage.
        /// </summary>
        public static string recievedMessage = string.Empty;
        /// <summary>
        /// Parsed as hexadecimal in both CheckIfDeviceIsConnected and Initialize: "0103" gives 259
        /// and "0E6A" gives 3690.
        /// </summary>
        private const string productId = "0103";
        private const string vendorId = "0E6A";
        private readonly byte[] byteSignal5A = { 0X00, 0x5A, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00 };
        private string errorMessage = string.Empty;
        private string stackTrace = string.Empty;
        /// <summary>
        /// Set together with connectionStatus whenever a step fails, and reported only alongside
        /// it.
        /// </summary>
        private ConnectionErrorCode connectionErrorCode;
        /// <summary>
        /// Starts as Success, and the shown code only ever sets it to Failure. Once a step fails,
        /// later calls on the same instance still report Failure.
        /// </summary>
        private ConnectionStatus connectionStatus = ConnectionStatus.Success;
        private int currentDataIndex = 0;
        private readonly byte[,] receivedData = new byte[350, 10];
        private readonly byte[] singleRecord = new byte[10];
        private int totalDataBytes;
        private int[] headerRecord = new int[9];
        private int innerCount = 0;
        /// <summary>
        /// Holds 11 bytes, matching the 0x0B length requested for it in Initialize. Bytes 0 and 4
        /// to 8 are read back in GetGeneratedData.
        /// </summary>
        private byte[] personalDataPacket = new byte[11];
        /// <summary>
        /// Holds 15 bytes, matching the 0x0F read length. It is only dumped to the log, never
        /// parsed.
        /// </summary>
        private byte[] fitnessDataPacket = new byte[15];
        /// <summary>
        /// Byte counts from the most recent read of each variable-length packet, used as loop
        /// bounds for the log dump. Each pass of the record loop overwrites them.
        /// </summary>
        private uint noOfBytesForHeartRateReadingPacket = 0;
        private uint noOfBytesForSpeedReadingPacket = 0;
        private uint noOfBytesForAltitudeReadingPacket = 0;
        private uint noOfBytesForTrainingPacket = 0;
        private List<List<byte>> receivedRecords;
        private DateTime transferredDate;
        /// <summary>
        /// Created in Initialize with two entries; GetGeneratedData reads only entry 0.
        /// </summary>
        private HeartRateRecordStructure[] HR_Records;

        /// <summary>
        /// Builds the observation from the instance fields after the transfer. user keeps its
        /// default values unless Initialize and SendData both leave the status at Success.
        /// </summary>
        public HeartRateMonitorObservation ReadData()
        {
            var user = new UserDetailsForHeartRateMonitor();
            // Initialize performs the entire bridge transfer before the body runs. If it throws,
            // the exception leaves ReadData and no observation is built.
            using (var device = Initialize())
            {
                if (connectionStatus == ConnectionStatus.Success)
                {
                    SendData(device);
                    if (connectionStatus == ConnectionStatus.Success)
                    {
                        // Parses packets that Initialize filled in, so this call depends on the
                        // earlier transfer on this instance.
                        user = GetGeneratedData();
                        device.CloseDevice();
                    }
                }

                var heartRateMonitorData = new HeartRateMonitorObservation()
                {
                    ConnectionStatus = connectionStatus,
                    ConnectionErrorCode = connectionErrorCode,
                    ErrorMessage = errorMessage,
                    StackTrace = stackTrace,
                    DecimalMessage = recievedMessage,
                    userDetails = user
                };
                SerialSupportLib.Utility.HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + connectionStatus.ToString());
                // The error code is logged only on failure, because on success it still holds its
                // default value.
                if (connectionStatus == ConnectionStatus.Failure)
                    SerialSupportLib.Utility.HelperMethods.WriteIntoMemoryLog("Error Code : " + connectionErrorCode.ToString());
                return heartRateMonitorData;
            }
        }

        /// <summary>
        ///     Reads the decimal data recieved from the device.
        /// </summary>
        public HeartRateMonitorObservation ReadDecimalData()
        {
            // Same transfer as ReadData, but without parsing: the observation carries no
            // userDetails.
            using (var device = Initialize())
            {
                if (connectionStatus == ConnectionStatus.Success)
                {
                    SendData(device);
                }

                // The device is closed regardless of connection status, unlike in ReadData; with no
                // device there is nothing to close.
                device?.CloseDevice();

                var heartRateMonitorData = new HeartRateMonitorObservation()
                {
                    ConnectionStatus = connectionStatus,
                    ConnectionErrorCode = connectionErrorCode,
                    ErrorMessage = errorMessage,
                    StackTrace = stackTrace,
                    DecimalMessage = recievedMessage
                };
                return heartRateMonitorData;
            }
        }

        /// <summary>
        /// Enumerates HID devices with the parsed vendor id and product id and reports whether any
        /// exists. FirstOrDefault yields null when none match, and a using statement skips disposal
        /// for null.
        /// </summary>
        public bool CheckIfDeviceIsConnected()
        {
            var product = int.Parse(productId, NumberStyles.HexNumber);
            var vendor = int.Parse(vendorId, NumberStyles.HexNumber);

            using (var hidDevice = HidDevices.Enumerate(vendor, new[] { product }).FirstOrDefault())
            {
                return hidDevice != null;
            }
        }

        private void DeviceAttachedHandler()
        {
        }

        private static void DeviceRemovedHandler()
        {
        }
        /// <summary>
        ///     Initializes this instance.
        /// </summary>
        public HidDevice Initialize()
        {
            // One bridge handle serves every call below. Each path through the method disconnects
            // it before the HID enumeration or the rethrow.
            var mw = new MwBridge();
            try
            {
                SerialSupportLib.Utility.HelperMethods.WriteIntoMemoryLog("PM62 : Initialization : Start");


                UInt16 lVID = Convert.ToUInt16(vendorId, 16);
                UInt16 lPID = Convert.ToUInt16(productId, 16);

                mw.VID = lVID;
                mw.PID = lPID;
                // The connect result is replaced by the port-status result, so only the port
                // status decides the branch below.
                uint resultLink = BridgeMini.MA101_ConnectBridge(mw, 1);
                var lpPortStatus = new byte[5];
                resultLink = BridgeMini.MA101_GetPortStatus(mw, lpPortStatus);


                HidDevice HidDevice;
                // The bridge calls are treated as successful when they return 0; this rule is used
                // for every status check in the method.
                if (resultLink == 0)
                {
                    //USBMODE
                    var byteResponsestate = new byte[8];
                    // The mode read result is not checked. SetMode is then sent a four-byte buffer
                    // with a length of 0x04.
                    var result = BridgeMini.MA101_GetMode(mw, byteResponsestate);
                    var byteResponse = new byte[4] { 0x01, 0x01, 0x00, 0x01 };
                    BridgeMini.MA101_SetMode(mw, byteResponse, 0x04);
                    //StartCommandPacket - Start Command CANFuSE
                    var byteResponse5 = new byte[5] { 0x91, 0x01, 0x00, 0x01, 0x93 };
                    uint WriteStatus = 0;
                    uint BytesofDataWritten = 0;
                    // The length argument 0x05 matches the five-byte command. Every write in the
                    // method follows this pattern, and only this first write status is checked.
                    WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, byteResponse5, 0x05, ref BytesofDataWritten);
                    if (WriteStatus == 0)
                    {
                        //Personal Data Packet
                        uint readStatus = 0;
                        uint noOfBytesOfDataRead = 0;
                        bool commandFailure = false;
                        // Reads 11 bytes of personal data. On success the next command is sent
                        // after a 10 ms pause. On failure the status becomes NoDeviceDetected, but
                        // the sequence still continues with the fitness read.
                        readStatus = BridgeMini.MA101_ReadData(mw, personalDataPacket, 0x0B, ref noOfBytesOfDataRead);
                        if (readStatus == 0)
                        {
                            byte[] byteResponse6 = new byte[5] { 0xA3, 0x01, 0x00, 0x01, 0xA5 };
                            WriteStatus = 0;
                            BytesofDataWritten = 0;
                            Thread.Sleep(10);
                            WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, byteResponse6, 0x05,
                                ref BytesofDataWritten);
                        }
                        else
                        {
                            connectionStatus = ConnectionStatus.Failure;
                            connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                        }

                        // Reads 15 bytes. The following reply is sent only when this read returns
                        // 0.
                        readStatus = BridgeMini.MA101_ReadData(mw, fitnessDataPacket, 0x0F, ref noOfBytesOfDataRead);
                        if (readStatus == 0)
                        {
                            byte[] byteResponse6 = new byte[5] { 0xA1, 0x01, 0x00, 0x03, 0xA5 };
                            WriteStatus = 0;
                            BytesofDataWritten = 0;
                            Thread.Sleep(10);
                            WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, byteResponse6, 0x05,
                                ref BytesofDataWritten);
                        }

                        int i = 0;
                        // The record count is fixed at 2, so the loop always runs twice, whatever
                        // the device holds. Each pass reads 29 (0x1D), 2042, 4073, 4073, 431 and
                        // 70 bytes into a new HeartRateRecordStructure.
                        int totalNumberOfRecords = 0x02;
                        HR_Records = new HeartRateRecordStructure[totalNumberOfRecords];
                        while (i < totalNumberOfRecords)
                        {
                            HR_Records[i] = new HeartRateRecordStructure();
                            //Heart Rate Result Packet
                            readStatus = BridgeMini.MA101_ReadData(mw, HR_Records[i].HeartRateResultPacket, 0x1D,
                                ref noOfBytesOfDataRead);
                            // This accepts either a zero status or any bytes read. When it holds,
                            // commandFailure becomes true and gates the next four replies. Nothing
                            // resets it, so in the second pass those replies go out even if this
                            // read fails.
                            if (readStatus == 0 || noOfBytesOfDataRead > 0)
                            {
                                byte[] byteResponse6 = new byte[5] { 0xA1, 0x01, 0x00, 0x02, 0xA4 };
                                WriteStatus = 0;
                                BytesofDataWritten = 0;
                                // Each gated reply waits 3000 ms, and the weight reply waits 60
                                // ms. One pass can take 5 × 3000 + 60 = 15060 ms, so two passes
                                // plus the 10, 10 and 1500 ms pauses can take about 31.6 s.
                                Thread.Sleep(3000);
                                WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, byteResponse6, 0x05,
                                    ref BytesofDataWritten);
                                commandFailure = true;
                            }

                            //Heart Rate Reading Packet
                            readStatus = BridgeMini.MA101_ReadData(mw, HR_Records[i].HeartRateReadingPacket,
                                2042, ref noOfBytesOfDataRead);
                            // The second pass overwrites this count, so the log dump is bounded by
                            // the second record's length.
                            noOfBytesForHeartRateReadingPacket = noOfBytesOfDataRead;
                            if (commandFailure)
                            {
                                byte[] byteResponse6 = new byte[5] { 0xA1, 0x01, 0x00, 0x04, 0xA6 };
                                WriteStatus = 0;
                                BytesofDataWritten = 0;
                                Thread.Sleep(3000);
                                WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, byteResponse6, 0x05,
                                    ref BytesofDataWritten);
                            }

                            //Speed Reading Packet
                            readStatus = BridgeMini.MA101_ReadData(mw, HR_Records[i].SpeedReadingPacket, 4073,
                                ref noOfBytesOfDataRead);
                            noOfBytesForSpeedReadingPacket = noOfBytesOfDataRead;
                            if (commandFailure)
                            {
                                byte[] byteResponse6 = new byte[5] { 0xA1, 0x01, 0x00, 0x05, 0xA7 };
                                WriteStatus = 0;
                                BytesofDataWritten = 0;
                                Thread.Sleep(3000);
                                WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, byteResponse6, 0x05,
                                    ref BytesofDataWritten);
                            }

                            //Altitude Reading Packet
                            readStatus = BridgeMini.MA101_ReadData(mw, HR_Records[i].altitudeReadingPacket, 4073,
                                ref noOfBytesOfDataRead);
                            noOfBytesForAltitudeReadingPacket = noOfBytesOfDataRead;
                            if (commandFailure)
                            {
                                byte[] byteResponse6 = new byte[5] { 0xA1, 0x01, 0x00, 0x08, 0xAA };
                                WriteStatus = 0;
                                BytesofDataWritten = 0;
                                Thread.Sleep(3000);
                                WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, byteResponse6, 0x05,
                                    ref BytesofDataWritten);
                            }

                            //Training Lap Result Reading
                            readStatus = BridgeMini.MA101_ReadData(mw,
                                HR_Records[i].trainingLapResultReadingPacket, 431,
                                ref noOfBytesOfDataRead);
                            noOfBytesForTrainingPacket = noOfBytesOfDataRead;
                            if (commandFailure)
                            {
                                byte[] byteResponse6 = new byte[5] { 0xA1, 0x01, 0x00, 0x06, 0xA8 };
                                WriteStatus = 0;
                                BytesofDataWritten = 0;
                                Thread.Sleep(3000);
                                WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, byteResponse6, 0x05,
                                    ref BytesofDataWritten);
                            }

                            // Unlike the four reads before it, the weight reply depends on this
                            // read's own status rather than on commandFailure.
                            readStatus = BridgeMini.MA101_ReadData(mw,
                                HR_Records[i].weightRecordResultPacket, 70,
                                ref noOfBytesOfDataRead);
                            if (readStatus == 0)
                            {
                                byte[] byteResponse6 = new byte[5] { 0xA1, 0x01, 0x00, 0x07, 0xA9 };
                                WriteStatus = 0;
                                BytesofDataWritten = 0;
                                Thread.Sleep(60);
                                WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, byteResponse6, 0x05,
                                    ref BytesofDataWritten);
                            }

                            i++;
                        }
                        //Command Transfer Done
                        var lpBuffer7 = new byte[5] { 0xA1, 0x01, 0x00, 0x00, 0xA2 };

                        WriteStatus = 0;
                        BytesofDataWritten = 0;
                        Thread.Sleep(1500);
                        WriteStatus = (uint)BridgeMini.MA101_WriteData(mw, lpBuffer7, 0x05, ref BytesofDataWritten);

                        lpPortStatus = new byte[5];
                        resultLink = BridgeMini.MA101_GetPortStatus(mw, lpPortStatus);
                        var res = BridgeMini.MA101_DisconnectBridge(mw);


                    }
                    else
                    {
                        // The start command did not reach the watch: nothing was read.
                        BridgeMini.MA101_DisconnectBridge(mw);
                        connectionStatus = ConnectionStatus.Failure;
                        connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                    }
                }
                else
                {
                    // Port status was nonzero, so no command was sent and no packet buffer was
                    // filled.
                    BridgeMini.MA101_DisconnectBridge(mw);
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                }

                //Enumerating the HID device
                HidDevice = CommonMethods.EnumrateHIDDevice(vendorId, productId);
                return HidDevice;
            }
            catch (Exception ex)
            {
                // Records the failure in the instance fields and rethrows, so callers see the
                // exception rather than an observation.
                BridgeMini.MA101_DisconnectBridge(mw);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
                throw;
            }
        }

        /// <summary>
        ///     Sends the data.
        /// </summary>
        /// <param name="device">The device.</param>
        private void SendData(HidDevice device)
        {
            try
            {
            }
            catch (Exception ex)
            {
                SerialSupportLib.Utility.HelperMethods.WriteIntoMemoryLog("Error occured while Sending data");
                SerialSupportLib.Utility.HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }

        private void UpdateRecievedMessage(byte[] data, bool isFirstRecord)
        {
        }

        private void FormatRecievedMessage(byte[] data)
        {
            var displayMessage = string.Empty;
            for (int i = 0; i < 9; i++)
            {
                headerRecord[i] = data[i + 4];
                if (data[i].ToString().Length == 1)
                {
                    displayMessage += "00";
                }

                if (data[i].ToString().Length == 2)
                {
                    displayMessage += "0";
                }

                displayMessage = displayMessage + data[i] + " ";
            }

            recievedMessage += displayMessage + "\r\n";
        }

        /// <summary>
        /// Maps personal-packet bytes to user fields. Byte 0 goes through General.GetGenderAndAct,
        /// and bytes 4 to 8 become weight, height, HiLimit, LoLimit and HRMax.
        /// </summary>
        private UserDetailsForHeartRateMonitor GetGeneratedData()
        {
            var user = new UserDetailsForHeartRateMonitor();
            try
            {
                Gender myGender = new Gender();
                int myAct = 0;
                General.GetGenderAndAct(personalDataPacket[0], ref myGender, ref myAct);
                user.Gender = myGender;
                // Converting a byte through its decimal string keeps its value in 0 to 255: a byte
                // 0x46 becomes "70" and then 70.
                user.weight = Convert.ToInt32(personalDataPacket[4].ToString());
                user.height = Convert.ToInt32(personalDataPacket[5].ToString());
                user.HiLimit = Convert.ToInt32(personalDataPacket[6].ToString());
                user.LoLimit = Convert.ToInt32(personalDataPacket[7].ToString());
                user.HRMax = Convert.ToInt32(personalDataPacket[8].ToString());

                // Builds a dump of each buffer as space-separated decimal bytes. The heart rate
                // result uses a fixed 29 bytes, matching the 0x1D read length, and the other loops
                // use the stored counts.
                string msg = "";
                msg = "\n----------------------------PM90-----------------------------------\n";
                msg += "Personal Data Packet ";
                for (int i = 0; i < personalDataPacket.Length; i++)
                    msg += " " + personalDataPacket[i].ToString();
                msg += "\n Fitness Packet";
                for (int i = 0; i < fitnessDataPacket.Length; i++)
                    msg += " " + fitnessDataPacket[i].ToString();
                msg += "\n Heart Rate result Packet ";
                for (int i = 0; i < 29; i++)
                    msg += " " + HR_Records[0].HeartRateResultPacket[i].ToString();
                msg += "\n Heart Rate Reading Packet ";
                for (int i = 0; i < noOfBytesForHeartRateReadingPacket; i++)
                    msg += " " + HR_Records[0].HeartRateReadingPacket[i].ToString();
                msg += "\n Altitude Reading Packet ";
                for (int i = 0; i < noOfBytesForAltitudeReadingPacket; i++)
                    msg += " " + HR_Records[0].altitudeReadingPacket[i].ToString();
                msg += "\n Training Lap reading Packet ";
                for (int i = 0; i < noOfBytesForTrainingPacket; i++)
                    msg += " " + HR_Records[0].trainingLapResultReadingPacket[i].ToString();
                msg += "\n";
                // AppendAllText creates the file but not its folder.
                new System.IO.FileInfo(@"C:\Log\Log.txt").Directory.Create();
                // Appends to the file, so dumps from repeated transfers accumulate.
                System.IO.File.AppendAllText(@"C:\Log\Log.txt", msg);
                return user;
            }
            catch (Exception ex)
            {
                // Any exception while parsing or logging marks the transfer as a format failure.
                // The returned user keeps the fields already assigned, so a failure while writing
                // the log still returns fully filled details.
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.FormateDataError;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
                return user;
            }
        }
    }
}
