/*
 * Reads a body-composition scale over USB HID and turns its memory dump into per-user lists of
 * measurements. ReadData opens the device through Initialize, then SendData sends one feature
 * report and pulls 1024 input reports. OnReport renders each report as a line of zero-padded
 * decimals, and FormateReceivedData parses those lines into a 1024 by 8 grid while copying the
 * user-profile rows into their own table. GetGeneratedData then reads the settings rows and each
 * user profile, and GetCurrentUserData decodes that user's 96-row block into observations.
 * Failures are reported through the shared connectionStatus, connectionErrorCode, errorMessage and
 * stackTrace fields rather than thrown, except in Initialize, and none of these fields is cleared
 * between reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.PerformanceData;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;
using Evmeria.DeviceCommunicator.SupportLib.Measure;
using Evmeria.DeviceCommunicator.UsbSupportLib;
using static Evmeria.DeviceCommunicator.SerialSupportLib.Utility.HelperMethods;
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
using static Evmeria.DeviceCommunicator.UsbSupportLib.HidDevice;

namespace Evmeria.DeviceCommunicator.SupportLib.Devices.DiagnosticScale
{
    /// <summary>
    /// Keeps all read state in instance fields. Each step reads what the step before it left there,
    /// so the methods depend on being called in the order ReadData uses.
    /// </summary>
    public class BF105 : IDiagnosticScale
    {

        #region Private variable declaration.

        private string recievedMessage = string.Empty;
        private string errorMessage = string.Empty;
        private string stackTrace = string.Empty;
        /// <summary>
        /// Holds the rows copied out of dataOfAllMemoryZoneTemp, 96 rows per user, filled one user
        /// at a time by SkipEmptyRowsForUser. GetCurrentUserData reads it from there.
        /// </summary>
        private readonly int[,] dataOfAllMemoryZone = new int[1024, 8];
        private readonly int[,] userDetails = new int[10, 16];
        /// <summary>
        /// Every received line, parsed to integers, stored at its line number with one column per
        /// value. It has 8 columns, so a line with more values throws inside FormateReceivedData.
        /// </summary>
        private readonly int[,] dataOfAllMemoryZoneTemp = new int[1024, 8];
        /// <summary>
        /// The next row of dataOfAllMemoryZoneTemp to write. It advances once per parsed line.
        /// </summary>
        private int currentDataIndexTemp = 0;
        /// <summary>
        /// The number of complete 16-value user blocks gathered so far. GetGeneratedData uses it as
        /// the user count.
        /// </summary>
        private int currentUserDetailsIndex = 0;
        private int currentDataIndex = 0;

        /// <summary>
        /// The first row of the current user's block in dataOfAllMemoryZone. It is moved to the end
        /// index after each user, so user n starts at row 96 * n.
        /// </summary>
        private int currentUserDataStartIndex = 0;
        /// <summary>
        /// The end of the current user's block, exclusive. SkipEmptyRowsForUser advances it by 96
        /// before each user is decoded.
        /// </summary>
        private int currentUserDataEndIndex = 0;
        /// <summary>
        /// The row in dataOfAllMemoryZoneTemp where the next user's 96-row copy begins.
        /// </summary>
        private int dataOfAllMemoryZoneTempIndex = 0;
        /// <summary>
        /// The number of values on one memory line. It matches the 8 columns of both memory grids.
        /// </summary>
        private const int totalSignalCountForOneItem = 8;
        private ConnectionStatus connectionStatus = ConnectionStatus.Success;
        private ConnectionErrorCode connectionErrorCode;
        private string deviceName = string.Empty;
        private DateTime? systemDate = null;
        private Unit unit;
        private Language language;
        private TimeMode timeMode;
        private bool guestMode = false;

        /// <summary>
        /// User profiles keyed by user number starting at 1. They are returned as UserDetails.
        /// </summary>
        private readonly Dictionary<int, UserDetail> allUserDetails = new Dictionary<int, UserDetail>();
        /// <summary>
        /// Formatted report lines keyed by read position 0 to 1023. Because Add throws on a
        /// duplicate key, a second read on the same instance fails at the first report.
        /// </summary>
        private Dictionary<int, string> allData = new Dictionary<int, string>();
        public int[] propertySize = { 7, 15, 23, 31, 39, 47, 63, 71, 79, 87, 95 };
        public int userWiseRowCount = 0;
        public int userCount = 1;
        /// <summary>
        /// Set once any user reports at least one stored observation. If it stays false after all
        /// users, GetGeneratedData marks the read as NoDataFound.
        /// </summary>
        private bool IsDataAvailableOnDevice = false;
        /// <summary>
        /// The position within the current user's 16-value block while profile lines are parsed. It
        /// is shared across lines, so one user spans two 8-value lines.
        /// </summary>
        public int indexcount = 0;
        #endregion
        /// <summary>
        /// USB product and vendor ids as hex text. They are parsed with NumberStyles.HexNumber in
        /// CheckIfDeviceIsConnected.
        /// </summary>
        private const string productId = "8010"; //BF105 : 8010
        private const string vendorId = "04D9";

        /// <summary>
        /// Runs the full sequence: open, send and read, parse, decode, close. It returns whatever
        /// was gathered together with the final status. If Initialize throws, the exception passes
        /// to the caller and no observation is built.
        /// </summary>
        public DiagnosticScaleObservation ReadData()
        {
            var entities = new Dictionary<int, List<Measure.DiagnosticScale>>();
            using (var device = Initialize())
            {
                // Initialize returns null or an unopened device when it fails. The status check
                // here keeps SendData and CloseDevice from running on those.
                if (connectionStatus == ConnectionStatus.Success)
                {
                    SendData(device);
                    // SendData records its own failure, so decoding is skipped when any report
                    // line was missing or could not be parsed.
                    if (connectionStatus == ConnectionStatus.Success)
                    {
                        try
                        {
                            // GetGeneratedData catches its own errors. This outer catch only sees
                            // an exception that escapes that handling.
                            entities = GetGeneratedData();
                        }
                        catch (Exception ex)
                        {
                            WriteIntoMemoryLog("Error occured in data transfer, Error : " + ex.Message);
                            WriteIntoMemoryLog("Error Stack : " + ex.StackTrace);
                            connectionStatus = ConnectionStatus.Failure;
                            connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                            errorMessage = ex.Message;
                            stackTrace = ex.StackTrace;
                        }

                    }
                    else
                    {
                        //Error status and Error code already set in SendData method		
                    }
                    // A failure while closing overwrites the status. A read that parsed correctly
                    // can therefore still come back as Failure.
                    CloseDevice(device);
                }
                // Built on both success and failure paths. On failure, the collections hold only
                // what was filled before the failing step.
                DiagnosticScaleObservation entity = new DiagnosticScaleObservation()
                {
                    AllObservations = entities,
                    ConnectionStatus = connectionStatus,
                    ConnectionErrorCode = connectionErrorCode,
                    ErrorMessage = errorMessage,
                    StackTrace = stackTrace,
                    DecimalMessage = recievedMessage,
                    SystemDate = systemDate,
                    Unit = unit,
                    Language = language,
                    GuestMode = guestMode,
                    UserDetails = allUserDetails,
                    DeviceName = deviceName
                };
                WriteIntoMemoryLog("Data transfer Status : " + connectionStatus.ToString());
                if (connectionStatus == ConnectionStatus.Failure)
                    WriteIntoMemoryLog("Error Code : " + connectionErrorCode.ToString());
                return entity;
            }

        }
        /// <summary>
        /// Reads and parses the raw lines but never calls GetGeneratedData. DecimalMessage holds
        /// the received text, while the date, unit, language and user details keep whatever values
        /// the fields already held.
        /// </summary>
        public DiagnosticScaleObservation ReadDecimalData()
        {

            using (var device = Initialize())
            {
                if (connectionStatus == ConnectionStatus.Success)
                {
                    SendData(device);
                    CloseDevice(device);
                }
                DiagnosticScaleObservation entity = new DiagnosticScaleObservation()
                {
                    ConnectionStatus = connectionStatus,
                    ConnectionErrorCode = connectionErrorCode,
                    ErrorMessage = errorMessage,
                    StackTrace = stackTrace,
                    DecimalMessage = recievedMessage,
                    SystemDate = systemDate,
                    Unit = unit,
                    Language = language,
                    GuestMode = guestMode,
                    UserDetails = allUserDetails
                };
                return entity;
            }

        }
        /// <summary>
        /// Only checks that a device with the scale's vendor and product ids is present. It opens
        /// nothing and touches no read state.
        /// </summary>
        public bool CheckIfDeviceIsConnected()
        {

            int productId =
                int.Parse(DiagnosticScale.BF105.productId, NumberStyles.HexNumber);

            int vendorId =
                int.Parse(DiagnosticScale.BF105.vendorId, NumberStyles.HexNumber);

            // The first match is disposed right away, and only its presence is returned.
            using (var foundDevice = HidDevices.Enumerate(vendorId, productId).FirstOrDefault())
            {
                return foundDevice != null;
            }
        }
        /// <summary>
        /// Turns one input report into a line of three-digit decimal values separated by spaces.
        /// For example, bytes 5, 42 and 200 become "005 042 200". The line is stored at the given
        /// index and added to recievedMessage.
        /// </summary>
        private void OnReport(HidReport report, int index)
        {
            try
            {
                string temp = string.Empty;
                // Pads each byte to three digits by checking the length of its decimal text, so
                // every value takes the same width in the log and in recievedMessage.
                foreach (byte data in report.Data)
                {
                    if (data.ToString().Length == 1)
                    {
                        temp = temp + "00";
                    }
                    if (data.ToString().Length == 2)
                    {
                        temp = temp + "0";
                    }
                    temp = temp + data.ToString() + " ";
                }
                WriteIntoMemoryLog("Received Data : " + temp);
                // A failure here does not change connectionStatus. Instead, the line is missing
                // from allData, and the count check in SendData then turns that into a failure.
                allData.Add(index, temp.Trim());

                recievedMessage = recievedMessage + temp + "\r\n";
            }
            catch (Exception ex)
            {
                WriteIntoMemoryLog("Error occured in receiving data , Error : " + ex.Message);
                WriteIntoMemoryLog("Error Stack : " + ex.StackTrace);
                connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }

        }
        private void DeviceAttachedHandler()
        {

        }

        private static void DeviceRemovedHandler()
        {
        }
        /// <summary>
        /// Finds and opens the scale. It returns null when none is found, or the unopened device
        /// when opening fails; both cases set a Failure status. Any exception is recorded in the
        /// shared fields and then rethrown.
        /// </summary>
        public HidDevice Initialize()
        {
            try
            {
                WriteIntoMemoryLog("Data transfer started for BF100");
                var readonlyPollingDevice = CommonMethods.EnumrateHIDDevice(vendorId, productId);
                // A null result means no matching device, and ReadData then skips every later step
                // because of the status.
                if (readonlyPollingDevice == null)
                {
                    WriteIntoMemoryLog("Device not found");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                }
                else
                {
                    WriteIntoMemoryLog("Device found and trying to open device to read data");
                    // Plug and play monitoring and the attach and removal handlers are set up only
                    // after a successful open.
                    bool HIDopenStatus = readonlyPollingDevice.OpenDevice();
                    if (HIDopenStatus)
                    {
                        //add all event handlers.
                        readonlyPollingDevice.Inserted +=
                            DeviceAttachedHandler;

                        readonlyPollingDevice.Removed +=
                            DeviceRemovedHandler;

                        // Start monitoring for plug and play
                        // device changes (attach and removal).
                        readonlyPollingDevice.MonitorDeviceEvents = true;
                    }
                    else
                    {
                        connectionStatus = ConnectionStatus.Failure;
                        connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                    }
                }

                // The device is returned on every non-throwing path, so the caller's using block
                // disposes it.
                return readonlyPollingDevice;
            }
            catch (Exception ex)
            {
                WriteIntoMemoryLog("Error occured while opening device");
                ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
                throw;
            }
        }
        /// <summary>
        /// Requests the memory dump, collects exactly 1024 report lines, and parses each into the
        /// memory grids. Any exception, including a wrong line count, becomes a
        /// DeviceNeedsToBeDetectedAgain failure.
        /// </summary>
        private void SendData(HidDevice device)
        {
            try
            {
                // A 9-byte feature report whose second byte is the 0x10 command. The remaining
                // bytes are zero.
                byte[] reportData = {
                                    0X00,0X10,0X00,0X00,0X00,0X00,0X00,0X00,0X00
                                };
                WriteIntoMemoryLog("Sending 0X10 Signal");
                device.SetFeature(ref reportData);
                WriteIntoMemoryLog("0X10 Signal Sent and now waiting for data");
                // Makes one blocking read call per expected memory line. The loop counter becomes
                // the line's key in allData, so lines keep the order they were read.
                for (int i = 0; i < 1024; i++)
                {
                    OnReport(device.ReadReport(0), i);
                }
                // Catches any line that OnReport dropped because of an error before parsing
                // starts.
                if (allData.Count != 1024)
                {
                    throw new Exception("Number of lines received from device is wrong,current line count is:" + allData.Count);
                }
                // The lines are parsed in the order allData yields its values. Row numbers in the
                // grids come from this order, not from the keys.
                foreach (var item in allData.Values)
                {
                    FormateReceivedData(item);
                }
            }
            catch (Exception ex)
            {
                WriteIntoMemoryLog("Error occured while Sending 5A Signal");
                ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }
        /// <summary>
        /// Closes the device. A failure here is recorded in the shared status fields rather than
        /// thrown.
        /// </summary>
        public void CloseDevice(HidDevice device)
        {
            try
            {
                device.CloseDevice();
            }
            catch (Exception ex)
            {
                WriteIntoMemoryLog("Error occured in closing device , Error : " + ex.Message);
                WriteIntoMemoryLog("Error Stack : " + ex.StackTrace);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }

        }

        /// <summary>
        /// Parses one space-separated line into the next row of dataOfAllMemoryZoneTemp. If the
        /// line falls between memory rows 992 and 1011, its values are also appended to the current
        /// user's profile row in userDetails.
        /// </summary>
        private void FormateReceivedData(string decimalString)
        {
            try
            {

                if (decimalString != null)
                {
                    var splittedDecimalString = decimalString.Split(' ');
                    if (splittedDecimalString.Length != 0)
                    {

                        for (int i = 0; i < splittedDecimalString.Length; i++)
                        {
                            // Writes at column i, so a line with more than 8 values throws here
                            // and the exception is caught below.
                            dataOfAllMemoryZoneTemp[currentDataIndexTemp, i] = ConversionMethods.ConvertToInt32(splittedDecimalString[i]);
                            // Rows 992 to 1011 are the 20 profile lines. The check uses the row
                            // number before it is advanced below.
                            if (currentDataIndexTemp >= 992 && currentDataIndexTemp <= 1011)
                            {
                                userDetails[currentUserDetailsIndex, indexcount] = ConversionMethods.ConvertToInt32(splittedDecimalString[i]);
                                indexcount++;
                            }

                        }
                        currentDataIndexTemp++;
                        // After every 16 profile values, the next user's row is started. With 8
                        // values per line, this happens after every second profile line.
                        if (indexcount == 16)
                        {
                            indexcount = 0;
                            currentUserDetailsIndex++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteIntoMemoryLog("Error occured while Formatting Data");
                ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }

        }

        /// <summary>
        /// Copies the next 96 rows from dataOfAllMemoryZoneTemp into dataOfAllMemoryZone at the
        /// same row numbers, then advances the copy index and the user's end index by 96. For
        /// example, the third call copies rows 192 to 287.
        /// </summary>
        private void SkipEmptyRowsForUser()
        {
            for (int currentDataTempIndex = dataOfAllMemoryZoneTempIndex; currentDataTempIndex < (dataOfAllMemoryZoneTempIndex + 96); currentDataTempIndex++)
            {
                for (int i = 0; i < totalSignalCountForOneItem; i++)
                {
                    dataOfAllMemoryZone[currentDataTempIndex, i] = dataOfAllMemoryZoneTemp[currentDataTempIndex, i];
                }
                currentDataIndex = currentDataIndex + 1;
            }
            dataOfAllMemoryZoneTempIndex = dataOfAllMemoryZoneTempIndex + 96;
            currentUserDataEndIndex = currentUserDataEndIndex + 96;
        }

        /// <summary>
        /// Decodes device settings and every user, each with their observations. Decoding problems
        /// are logged, and the result keys users from 1 upward. Only an exception outside the
        /// settings block and outside the per-user value reads marks the read as failed.
        /// </summary>
        private Dictionary<int, List<Measure.DiagnosticScale>> GetGeneratedData()
        {
            Dictionary<int, List<Measure.DiagnosticScale>> allDataList = new Dictionary<int, List<Measure.DiagnosticScale>>();
            try
            {

                try
                {
                    // Line 1020 holds year after 2000, month, day, hour and minute in bytes 0 to 4, with
                    // language, unit and time mode in bytes 5 to 7. Line 1021 byte 0 is guest
                    // mode, and line 1022 bytes 0 to 4 are the device name characters.
                    systemDate = new DateTime(2000 + dataOfAllMemoryZoneTemp[1020, 0], dataOfAllMemoryZoneTemp[1020, 1], dataOfAllMemoryZoneTemp[1020, 2], dataOfAllMemoryZoneTemp[1020, 3], dataOfAllMemoryZoneTemp[1020, 4], 0);
                    language = General.GetLanguageForBF105(dataOfAllMemoryZoneTemp[1020, 5]);
                    unit = General.GetUnitForBF105(dataOfAllMemoryZoneTemp[1020, 6]);
                    timeMode = General.GetTimeModeForBF105(dataOfAllMemoryZoneTemp[1020, 7]);
                    guestMode = General.GetGuestModeForBF105(dataOfAllMemoryZoneTemp[1021, 0]);
                    deviceName = Convert.ToChar(dataOfAllMemoryZoneTemp[1022, 0]).ToString() + Convert.ToChar(dataOfAllMemoryZoneTemp[1022, 1]).ToString() + Convert.ToChar(dataOfAllMemoryZoneTemp[1022, 2]).ToString() + Convert.ToChar(dataOfAllMemoryZoneTemp[1022, 3]).ToString() + Convert.ToChar(dataOfAllMemoryZoneTemp[1022, 4]).ToString();


                }
                catch (Exception ex)
                {
                    // Used when the settings rows cannot be decoded, for example when a date part
                    // is out of range. A date already set earlier is kept; otherwise today's date
                    // is used, and the other settings get fixed values.
                    systemDate = systemDate == null ? DateTime.Now.Date : systemDate;
                    language = Language.German;
                    unit = Unit.Kg;
                    timeMode = TimeMode.TimeMode12;
                    guestMode = false;
                    deviceName = "BF105";
                    WriteIntoMemoryLog("Error occured in getting user info , Error : " + ex.Message);
                    WriteIntoMemoryLog("Error Stack : " + ex.StackTrace);
                }
                // userDetails is created with 10 by 16 slots and is never null. The user count
                // therefore always comes from the number of complete 16-value blocks found while
                // parsing.
                var totalUser = 0;

                if (userDetails != null && userDetails.Length > 0)
                {
                    totalUser = currentUserDetailsIndex;
                }
                Entity.General.Gender gender = default(Entity.General.Gender);
                int actLvl = 0;
                // Each user reads one profile row. User i gets the memory block starting at row 96
                // * i, as long as every earlier user reached GetCurrentUserData.
                for (int i = 0; i < totalUser; i++)
                {
                    UserDetail user = new UserDetail();
                    if (userDetails != null)
                    {
                        user.UserId = userDetails[i, 0];
                        user.UserInitials = General.GetUserInitialForBF105(userDetails[i, 1], userDetails[i, 2], userDetails[i, 3]);
                        user.Birthday = General.CalculateDateForBF105(userDetails[i, 4], userDetails[i, 5], userDetails[i, 6], userDetails[i, 7]);
                        user.Height = userDetails[i, 8];
                        // Fills gender and activity level through ref parameters. Both variables
                        // live outside the loop and are copied into each user afterwards.
                        General.GetGenderAndActForBF105(userDetails[i, 9], ref gender, ref actLvl);

                    };
                    user.Gender = gender;
                    user.ActivityLevel = actLvl;
                    try
                    {
                        user.NoOfObservations = userDetails[i, 10];
                        // A count above 30, or a user id above 10, is replaced by 0, so that user
                        // gets no observations.
                        if (user.NoOfObservations > 30 || user.UserId > 10) user.NoOfObservations = 0;
                        user.RemainingObservations = userDetails[i, 11];
                        user.TargetWeight = userDetails[i, 12];
                    }
                    catch
                    {
                        user.NoOfObservations = 0;
                        user.RemainingObservations = 0;
                        user.TargetWeight = 63;
                        continue;
                    }
                    // These checks only log the first problem found and record it in errorMessage.
                    // The user is decoded and added below in every case.
                    if (user.UserId < 1 || user.UserId > 10)
                    {
                        errorMessage = "User Id is wrong,current Id:" + user.UserId.ToString();
                        WriteIntoMemoryLog(errorMessage);
                    }

                    else if (user.UserInitials.Length != 0 && !IsValidUserInitials(user.UserInitials))
                    {
                        errorMessage = "User Initial is wrong,current Initials:" + user.UserInitials;
                        WriteIntoMemoryLog(errorMessage);
                    }
                    else if (user.NoOfObservations > 30)
                    {
                        errorMessage = "Number of observations are more than 30 for a user,currently observations are: " + user.NoOfObservations.ToString();
                        WriteIntoMemoryLog(errorMessage);
                    }
                    else if (user.Height < 100 || user.Height > 250)
                    {
                        errorMessage = "User Height is not between (100-250 cm),currently Height is:" + user.Height.ToString();
                        WriteIntoMemoryLog(errorMessage);
                    }
                    else if (user.ActivityLevel < 1 || user.ActivityLevel > 5)
                    {
                        errorMessage = "User Activity Level is not between (1-5),currently Activity Level  is:" + user.ActivityLevel.ToString();
                        WriteIntoMemoryLog(errorMessage);
                    }
                    else if (user.TargetWeight < 5 || user.TargetWeight > 150)
                    {
                        errorMessage = "User Target Weight is wrong,current Target Weight is:" + user.TargetWeight.ToString();
                        WriteIntoMemoryLog(errorMessage);
                    }

                        // Takes this user's 96-row block and decodes it. The start index is then
                        // moved to where this block ended, ready for the next user.
                        List<Measure.DiagnosticScale> data = GetCurrentUserData(user);
                        currentUserDataStartIndex = currentUserDataEndIndex;
                        allDataList.Add(i + 1, data);
                        allUserDetails.Add(i + 1, user);
                        if (user.NoOfObservations > 0)
                            IsDataAvailableOnDevice = true;                    
                }
                // Set only when every user reported zero observations, or when there were no users
                // at all.
                if (!IsDataAvailableOnDevice)
                {
                            connectionStatus = ConnectionStatus.Failure;
                            connectionErrorCode = ConnectionErrorCode.NoDataFound;
                }
            }

    
            catch (Exception ex)
            {
                WriteIntoMemoryLog("Error occured in parsing data , Error : " + ex.Message);
                WriteIntoMemoryLog("Error Stack : " + ex.StackTrace);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }

            return allDataList;

        }


        /// <summary>
        /// Checks only the first character, which must be an uppercase letter or a digit. For
        /// example, "A?" passes and "ab" fails.
        /// </summary>
        public static bool IsValidUserInitials(string userInitials)
        {
            Regex regex = new Regex("^[A-Z0-9]");
            return regex.IsMatch(userInitials);
        }
        /// <summary>
        /// Decodes one user's 96-row block into at most 30 observations. Each property has its own
        /// group of 8 rows holding 32 values, four per row. Dates are the exception: they take 16
        /// rows holding two values each.
        /// </summary>
        private List<Measure.DiagnosticScale> GetCurrentUserData(UserDetail userDetail)
        {
            List<Measure.DiagnosticScale> allObnservations = new List<Measure.DiagnosticScale>();
            // Copies this user's rows first, which also sets currentUserDataEndIndex. The loop
            // below depends on that end index.
            SkipEmptyRowsForUser();
            // Holds one decoded row per memory row of the block. The date rows use only the first
            // two columns.
            int[,] allUserData = new int[96, 4];
            int allUserDataIndex = 0;

            for (int index = currentUserDataStartIndex; index < currentUserDataEndIndex; index++)
            {
                // Rows 48 to 63 of the block hold dates in two 4-byte groups. Every other row
                // holds four 2-byte values.
                if (index >= currentUserDataStartIndex + 48 && index <= currentUserDataStartIndex + 63)
                {
                    var dataIndex = 0;
                    for (int i = 0; i < 2; i++)
                    {
                        allUserData[allUserDataIndex, i] = General.GetDateTicksForBF105(dataOfAllMemoryZone[index, dataIndex], dataOfAllMemoryZone[index, dataIndex + 1], dataOfAllMemoryZone[index, dataIndex + 2], dataOfAllMemoryZone[index, dataIndex + 3]);
                        dataIndex = dataIndex + 4;
                    }
                }
                else
                {
                    // Each value is built from two adjacent bytes. For example, columns 2 and 3
                    // become the value at column 1.
                    var dataIndex = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        allUserData[allUserDataIndex, i] = General.GetDataForBF105(dataOfAllMemoryZone[index, dataIndex], dataOfAllMemoryZone[index, dataIndex + 1]);
                        dataIndex = dataIndex + 2;
                    }
                }
                allUserDataIndex++;
            }
            int arrayIndex = 0;
            int userWiseObservationCount = 0;
            // Observation i is at row i / 4 and column i % 4 within each property's group. For
            // example, observation 5 reads weight from row 1 column 1 and body fat from row 9
            // column 1.
            for (int i = 0; i < userDetail.NoOfObservations; i++)
            {
                Measure.DiagnosticScale diagnosticScale = new Measure.DiagnosticScale();
                // Sets arrayIndex to i / 4 at every multiple of 4, so between multiples it keeps
                // the value of i / 4 anyway.
                if (i != 0 && i % 4 == 0)
                {
                    arrayIndex = i / 4;
                }
                userWiseObservationCount = i % 4;

                // Weight is stored in hundredths of a kilogram: a raw 7250 gives 72.50 before
                // rounding to one decimal place. Pounds are derived from the rounded kilograms,
                // and stones from the pounds.
                diagnosticScale.WeightInKG = ConversionMethods.RoundDecimalValueForBF105ForDataStore((decimal)allUserData[arrayIndex, userWiseObservationCount] / 100, 1);
                diagnosticScale.WeightInLb = ConversionMethods.RoundDecimalValueForBF105ForDataStore(diagnosticScale.WeightInKG * 2.20462M, 1);
                diagnosticScale.WeightInSt = diagnosticScale.WeightInLb / 14;
                // Body composition values are stored in tenths: a raw 253 gives 25.3. Bone mass
                // also gets pound and stone forms, using the same factors as weight.
                diagnosticScale.BodyFat = (decimal)allUserData[arrayIndex + 8, userWiseObservationCount] / 10;
                diagnosticScale.Water = (decimal)allUserData[arrayIndex + 16, userWiseObservationCount] / 10;
                diagnosticScale.Muscles = (decimal)allUserData[arrayIndex + 24, userWiseObservationCount] / 10;
                diagnosticScale.BonesInKG = (decimal)allUserData[arrayIndex + 32, userWiseObservationCount] / 10;
                diagnosticScale.BonesInLb = diagnosticScale.BonesInKG * 2.20462M;
                diagnosticScale.BonesInSt = diagnosticScale.BonesInLb / 14;
                diagnosticScale.UpperBodyFat = (decimal)allUserData[arrayIndex + 40, userWiseObservationCount] / 10;
                // Dates are packed two per row starting at block row 48. For example, observation
                // 5 reads row 50, column 1.
                diagnosticScale.Date = General.GetDateBF105(allUserData[48 + i / 2, i % 2]);
                diagnosticScale.LowerBodyFat = (decimal)allUserData[arrayIndex + 64, userWiseObservationCount] / 10;
                diagnosticScale.UpperBodyMuscles = (decimal)allUserData[arrayIndex + 72, userWiseObservationCount] / 10;
                diagnosticScale.LowerBodyMuscles = (decimal)allUserData[arrayIndex + 80, userWiseObservationCount] / 10;
                // BMR is used as stored, with no scaling. AMR is then derived from it together
                // with the user's gender and activity level.
                diagnosticScale.BMR = allUserData[arrayIndex + 88, userWiseObservationCount];
                diagnosticScale.AMR = General.GetUserAMRForBF105(diagnosticScale.BMR, userDetail.Gender, userDetail.ActivityLevel);
                diagnosticScale.UserId = userDetail.UserId;

                // The range checks below only log values that look wrong. The observation is still
                // added unchanged.
                if (diagnosticScale.WeightInKG < 5 || diagnosticScale.WeightInKG > 150)
                {
                    WriteIntoMemoryLog("Error occured in parsing WeightInKG , Wrong value : " + diagnosticScale.WeightInKG.ToString());
                }
                if (diagnosticScale.BodyFat < 0 || diagnosticScale.BodyFat > 100)
                {
                    WriteIntoMemoryLog("Error occured in parsing BodyFat , Wrong value : " + diagnosticScale.BodyFat.ToString());
                }
                if (diagnosticScale.Water < 0 || diagnosticScale.Water > 100)
                {
                    WriteIntoMemoryLog("Error occured in parsing Water , Wrong value : " + diagnosticScale.Water.ToString());
                }
                if (diagnosticScale.Muscles < 0 || diagnosticScale.Muscles > 100)
                {
                    WriteIntoMemoryLog("Error occured in parsing Muscles , Wrong value : " + diagnosticScale.Muscles.ToString());
                }
                if (diagnosticScale.UpperBodyFat < 0 || diagnosticScale.UpperBodyFat > 100)
                {
                    WriteIntoMemoryLog("Error occured in parsing UpperBodyFat , Wrong value : " + diagnosticScale.UpperBodyFat.ToString());
                }
                if (diagnosticScale.LowerBodyFat < 0 || diagnosticScale.LowerBodyFat > 100)
                {
                    WriteIntoMemoryLog("Error occured in parsing LowerBodyFat , Wrong value : " + diagnosticScale.LowerBodyFat.ToString());
                }
                if (diagnosticScale.UpperBodyMuscles < 0 || diagnosticScale.UpperBodyMuscles > 100)
                {
                    WriteIntoMemoryLog("Error occured in parsing UpperBodyMuscles , Wrong value : " + diagnosticScale.UpperBodyMuscles.ToString());
                }
                if (diagnosticScale.LowerBodyMuscles < 0 || diagnosticScale.LowerBodyMuscles > 100)
                {
                    WriteIntoMemoryLog("Error occured in parsing LowerBodyMuscles , Wrong value : " + diagnosticScale.LowerBodyMuscles.ToString());
                }
                if (diagnosticScale.BMR < 1)
                {
                    WriteIntoMemoryLog("Error occured in parsing BMR , Wrong value : " + diagnosticScale.BMR.ToString());
                }
                allObnservations.Add(diagnosticScale);
            }
            return allObnservations;
        }
    }
}
