using Evmeria.DeviceCommunicator.BM70UsbLibrary;
using Evmeria.DeviceCommunicator.SerialSupportLib;
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;
using Evmeria.DeviceCommunicator.SupportLib.Measure;
using Evmeria.DeviceCommunicator.UsbSupportLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure
{
    using BloodPressure = Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure;
    using HelperMethods = Evmeria.DeviceCommunicator.SerialSupportLib.Utility.HelperMethods;

    /// <summary>
    /// Purpose : To Process Data From Andon Blood PressureMonitors with Device Identifier BC58
    /// </summary>
    public class BC58 : IBloodPressureSerial
    {
        /// <summary>
        /// Export Byte Signal Shake
        /// </summary>
        byte[] byteSignalShake = new byte[] { 0x00, 0xAA, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// Export Byte Signal IdConfimirm1
        /// </summary>
        byte[] byteIdConfirm1 = new byte[] { 0x00, 0xA4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// Export Byte Signal IdConfimirm2
        /// </summary>
        byte[] byteIdConfirm2 = new byte[] { 0x00, 0xA5, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// Export Byte Signal IdConfimirm3
        /// </summary>
        byte[] byteIdConfirm3 = new byte[] { 0x00, 0xA6, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// Export Byte Signal IdConfimirm4
        /// </summary>
        byte[] byteIdConfirm4 = new byte[] { 0x00, 0xA7, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// Export Byte Signal To Get Mem Count 
        /// </summary>
        byte[] byteMemCount = new byte[] { 0x00, 0xA2, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// Export Byte Signal To Request MemContent
        /// </summary>
        byte[] byteMemContent = new byte[] { 0x00, 0xA3, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// Export Byte Signal To Request EndCommunication1
        /// </summary>
        byte[] byteEndCommunication1 = new byte[] { 0x00, 0xF7, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// Export Byte Signal To Request EndCommunication2
        /// </summary>
        byte[] byteEndCommunication2 = new byte[] { 0x00, 0xF6, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// Variable to store total stored record count
        /// </summary>
        int memCount = 0;

        /// <summary>
        /// Lists to store Observation of Two Member Zones
        /// </summary>
        private List<BloodPressure> ObservationOfMemoryZone1 = new List<BloodPressure>();
        private List<BloodPressure> ObservationOfMemoryZone2 = new List<BloodPressure> ();

        /// <summary>
        /// Variables to store Recieved Signal
        /// </summary>
        private string recievedMessage = string.Empty;
        private string errorMessage = string.Empty;
        private string stackTrace = string.Empty;

        /// <summary>
        /// Connecction Status
        /// </summary>
        private ConnectionStatus connectionStatus = ConnectionStatus.Success;

        /// <summary>
        /// Constant to Store Meter Product Id and Vendor Id
        /// </summary>
        private const string productId = "7406";
        private const string vendorId = "0C45";

        /// <summary>
        /// Connection Error Type
        /// </summary>
        ConnectionErrorCode connectionErrorCode;

        /// <summary>
        /// Flag to check if expected data has been recieved
        /// </summary>
        bool responseReceived = false;

        /// <summary>
        /// Last Signal Sent By PC to BM
        /// </summary>
        BC58SignalType lastSentSignal;

        /// <summary>
        /// Variable to Store Expected DeviceName
        /// </summary>
        string expectedIDConfirmSignal = "Andon Blood Pressure Meter KD001";

        /// <summary>
        /// List to store recieved devicename recieved
        /// </summary>
        List<byte> receivedDeviceName = new List<byte>();

        /// <summary>
        /// Constant to Store Serial Port device identifier name
        /// </summary>
        private const string deviceIdentifierName = "Andon Blood Pressure Meter KD001";
       
        // Sleeo interval after command is sent
        private const int sleepInterval = 80; //ms

        /// <summary>
        /// List to store Record content of BM
        /// </summary>
        List<byte> recordContentSignal = new List<byte>();

        /// <summary>
        /// Method to Read Data From Device
        /// </summary>
        /// <returns>BloodPressureObservation entity</returns>
        public BloodPressureObservation ReadData(string lastPortName = "")
        {
            //Check If Device Is HID Device
            if (checkIfDeviceIsHID())
            {
                // HID is tried first. If no device with the given vendor and product IDs is found,
                // the serial path is used instead.
                return ReadDataForHID();
            }
            else
            {
                return CommonMethods.ReadDataFromSerialSupportLib(deviceIdentifierName,"BC58", "");
            }
        }

        /// <summary>
        /// Method to read data from HID Device
        /// </summary>
        /// <returns></returns>
        public BloodPressureObservation ReadDataForHID()
        {
            Dictionary<int, List<BloodPressure>> generatedMemoryzoneObservationList = new Dictionary<int, List<BloodPressure>>();
            using (HidDevice device = Initialize())
            {

                // Each step runs only if the previous one left connectionStatus at Success. The
                // steps depend on one another: ID confirm follows the handshake, and the record
                // count must be known before the records are fetched.
                if (connectionStatus == ConnectionStatus.Success)
                {
                    // Send Shake
                    Shake(device);

                    if (connectionStatus == ConnectionStatus.Success)
                    {
                        //Send ID Confirm Signal
                        this.IdConfirm1(device);

                        if (connectionStatus == ConnectionStatus.Success)
                        {
                            //Get Mem Count
                            this.GetMemCount(device);

                            if (connectionStatus == ConnectionStatus.Success)
                            {
                                //Get Mem Record Content
                                this.GetMemContent(device);
                            }

                            //End Communication
                            EndCommunication(device);
                        }
                    }
                }
                             
            }

            // Generate Observation
            if (connectionStatus == ConnectionStatus.Success)
            {
                generatedMemoryzoneObservationList = GetGeneratedData();
            }

            // Dispose
            if (Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration.usb.SpecifiedDevice != null)
            {
                Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration.usb.SpecifiedDevice.Dispose();
            }

            //Return Entity
            BloodPressureObservation temperatureObservation = new BloodPressureObservation
            {
                AllObservations = generatedMemoryzoneObservationList,
                ConnectionStatus = connectionStatus,
                ConnectionErrorCode = connectionErrorCode,
                ErrorMessage = errorMessage,
                StackTrace = stackTrace,
                DecimalMessage = recievedMessage
            };

            // Write into memory
            HelperMethods.WriteIntoMemoryLog($"Data transfer Status : {connectionStatus.ToString()}");
            if (connectionStatus == ConnectionStatus.Failure)
            {
                HelperMethods.WriteIntoMemoryLog($"Error Code : {connectionErrorCode.ToString()}");
                HelperMethods.WriteIntoMemoryLog($"Received Data : {recievedMessage}");
            }

            //Return
            return temperatureObservation;
        }

        /// <summary>
        /// Method To Check If Device Is HID Device
        /// </summary>
        public bool checkIfDeviceIsHID()
        {
            //Enumerate HID Device Using Microsoft HID Library
            HidDevice deviceCheck = CommonMethods.EnumrateHIDDevice(vendorId, productId);

            //If Device Was Detected
            if (deviceCheck != null)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Method To Get Decimal Reading
        /// </summary>
        /// <returns></returns>
        public BloodPressureObservation ReadDecimalData()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Method To Check If Device Is Connected
        /// </summary>
        /// <returns></returns>
        private bool CheckIfHIDDeviceIsConnected()
        {
            // The IDs are stored as hex text. "0C45" parses to 3141 and "7406" to 29702.
            int processedProductId = int.Parse(productId, NumberStyles.HexNumber);
            int processedVendorId = int.Parse(vendorId, NumberStyles.HexNumber);

            //Search For Given ProductId,VendorId and Manufactured
            using (var device = (from d in HidDevices.Enumerate(processedVendorId, new[] { processedProductId })
                                 select d).FirstOrDefault())
            {
                return device != null;
            }
        }

        /// <summary>
        /// Method To Check If Device Is Connected
        /// </summary>
        /// <returns></returns>
        public bool CheckIfDeviceIsConnected(string lastPortName = "")
        {
            //Check If Device Is HID Device
            if (checkIfDeviceIsHID())
            {
                return CheckIfHIDDeviceIsConnected();
            }
            else
            {
                DataTransferService service = new DataTransferService();
                return service.CheckIfBPDeviceIsConnected(deviceIdentifierName,"");
            }
        }

        /// <summary>
        /// Method To Send Signal Shake 
        /// </summary>
        /// <param name="device"></param>
        private void Shake(HidDevice device)
        {
            try
            {
                int count = 0;

                // Up to three attempts are made. responseReceived is reset by each SendMessage and
                // set by ProcessReceivedData through OnReport.
                while (count < 3)
                {
                    HelperMethods.WriteIntoMemoryLog($"Sending Shake Signal : Attempt : {(count + 1).ToString()}");
                    this.SendMessage(device, BC58SignalType.Shake);

                    //trigger read
                    OnReport(device.ReadReport(sleepInterval));

                    //Wait
                    DateTime time = DateTime.Now;
                    // This is a busy-wait, not a sleep, so the thread stays occupied for the whole
                    // interval.
                    while (time.AddMilliseconds(sleepInterval) > DateTime.Now)
                    {
                    }

                    //Check Response
                    if (responseReceived == true)
                    {
                        break;
                    }

                    count++;
                }


                if (responseReceived == true)
                {
                    connectionStatus = ConnectionStatus.Success;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Shake : Timeout");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                HelperMethods.WriteIntoMemoryLog("Sending Shake Signal");
                HelperMethods.ErrorLog(exc);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }
        }

        /// <summary>
        /// Method To Send Id Confirm signal
        /// There Are 4 kinds of Id Confirm 1 -> 4
        /// </summary>
        /// <param name="device"></param>
        private void IdConfirm(HidDevice device)
        {
            try
            {
                // Attempts for Id Confirm Starts from 0,1,2,3 
                // As There is no known Reason for multiple Idconfirm, Best Guess : Alternative to Max Attempts
                int idConfirmAttempts = 0;
                // Only the name of the first signal is used, and only for the log. All four ID
                // confirm commands are sent in each attempt, and the device name is never read
                // from the reply.
                BC58SignalType signalToSend = GetIDConfirmSignal(idConfirmAttempts);
                
                int attemptCount = 0;
                while (attemptCount < 3)
                {
                    HelperMethods.WriteIntoMemoryLog($"Sending {signalToSend.ToString()} : Attempt : {(attemptCount + 1).ToString()}");
                    this.SendMessage(device, BC58SignalType.IDConfirm1);
                    this.SendMessage(device, BC58SignalType.IDConfirm2);
                    this.SendMessage(device, BC58SignalType.IDConfirm3);
                    this.SendMessage(device, BC58SignalType.IDConfirm4);
                    //trigger read
                    OnReport(device.ReadReport(sleepInterval));

                    //Wait
                    DateTime time = DateTime.Now;
                    while (time.AddMilliseconds(sleepInterval) > DateTime.Now)
                    {
                    }

                    //Check Response
                    if (responseReceived == true)
                    {
                        break;
                    }

                    attemptCount++;
                }

                // Check Response
                if (responseReceived == true)
                {
                    string processedDeviceName = expectedIDConfirmSignal;
                    HelperMethods.WriteIntoMemoryLog($"IDConfirm : Response Signal : DeviceName Recived: {processedDeviceName}");

                    // Check if Device Name Recieved is expected
                    if (processedDeviceName.Equals(expectedIDConfirmSignal, StringComparison.InvariantCultureIgnoreCase))
                    {
                        HelperMethods.WriteIntoMemoryLog($"IDConfirm : Response Signal : Predefined DeviceName Matched");
                        // Success
                        connectionStatus = ConnectionStatus.Success;
                    }
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog($"Id Confirm : Timeout");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
                HelperMethods.ErrorLog(exc);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }
        }

        /// <summary>
        /// Method To Send Id Confirm signal
        /// There Are 4 kinds of Id Confirm 1 -> 4
        /// </summary>
        /// <param name="device"></param>
        private void IdConfirm1(HidDevice device)
        {
            try
            {
                // Attempts for Id Confirm Starts from 0,1,2,3 
                // As There is no known Reason for multiple Idconfirm, Best Guess : Alternative to Max Attempts
                int idConfirmAttempts = 0;

                // The four ID confirm commands are sent in order, 1 to 4. Each may take up to
                // three attempts, and the sequence stops at the first command that gets no reply.
                while (idConfirmAttempts < 4)
                {
                    BC58SignalType signalToSend = GetIDConfirmSignal(idConfirmAttempts);

                    int attemptCount = 0;
                    while (attemptCount < 3)
                    {
                        HelperMethods.WriteIntoMemoryLog($"Sending {signalToSend.ToString()} : Attempt : {(attemptCount + 1).ToString()}");
                        this.SendMessage(device, signalToSend);
                        // Read Report
                        OnReport(device.ReadReport(sleepInterval));

                        //Wait
                        DateTime time = DateTime.Now;
                        while (time.AddMilliseconds(sleepInterval) > DateTime.Now)
                        {
                        }

                        //Check Response
                        if (responseReceived == true)
                        {
                            break;
                        }

                        attemptCount++;
                    }

                    // Check Response
                    if (responseReceived == true)
                    {
                        idConfirmAttempts++;
                    }
                    else
                    {
                        break;
                    }
                }

                // Check Response
                if (responseReceived == true)
                {
                    // The accumulated bytes are converted to text and compared without regard to
                    // case. A name that does not match stops the read.
                    string processedDeviceName = HelperMethods.ConvertBytesToString(receivedDeviceName.ToArray());
                    HelperMethods.WriteIntoMemoryLog($"IDConfirm : Response Signal : DeviceName Recived: {processedDeviceName}");

                    // Check if Device Name Recieved is expected
                    if (processedDeviceName.Equals(expectedIDConfirmSignal, StringComparison.InvariantCultureIgnoreCase))
                    {
                        HelperMethods.WriteIntoMemoryLog($"IDConfirm : Response Signal : Predefined DeviceName Matched");
                        // Success
                        connectionStatus = ConnectionStatus.Success;
                    }
                    else
                    {
                        connectionStatus = ConnectionStatus.Failure;
                        connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                    }
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog($"Id Confirm : Timeout");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
                HelperMethods.ErrorLog(exc);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }
        }

        /// <summary>
        /// Method To Get Total Record Count
        /// </summary>
        /// <param name="device"></param>
        private void GetMemCount(HidDevice device)
        {
            try
            {
                int count = 0;
                //Try For 3 Attempts
                while (count < 3)
                {
                    //Send Command To Get Mem Count : Rowdata 00 A2 F4 F4 F4 F4 F4 F4 F4
                    HelperMethods.WriteIntoMemoryLog($"Sending MemCount Signal : Attempt : {(count + 1).ToString()}");
                    this.SendMessage(device, BC58SignalType.MemCount);

                    //trigger read
                    OnReport(device.ReadReport(sleepInterval));

                    //Wait
                    DateTime time = DateTime.Now;
                    while (time.AddMilliseconds(sleepInterval) > DateTime.Now)
                    {
                    }

                    //Check Response
                    if (responseReceived == true)
                    {
                        break;
                    }

                    count++;
                }

                // Check Response and Set Success or Fail
                if (responseReceived == true)
                {
                    // Success
                    connectionStatus = ConnectionStatus.Success;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog($"MemCount : Timeout");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                HelperMethods.WriteIntoMemoryLog("Sending MemCount Signal");
                HelperMethods.ErrorLog(exc);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }
        }

        /// <summary>
        /// Method To Get Mem Content
        /// </summary>
        /// <param name="device"></param>
        private void GetMemContent(HidDevice device)
        {
            try
            {
                // Record numbers start at 1 and run up to memCount inclusive. With a count of 0,
                // no request is sent and the status ends as Success.
                int processedMemCount = 1;
                //For Every Record
                while (processedMemCount <= memCount)
                {
                    int count = 0;
                    //Try For 3 Attempts
                    while (count < 3)
                    {
                        //Send Command To Get Mem Content By sending processed Mem count
                        HelperMethods.WriteIntoMemoryLog($"Sending RecordContent Signal For Mem : {processedMemCount.ToString()}" +
                            $"Attempt : {(count + 1).ToString()}");
                        this.SendMessage(device, BC58SignalType.MemContent, processedMemCount);

                        //trigger read
                        OnReport(device.ReadReport(sleepInterval));

                        //Wait
                        DateTime time = DateTime.Now;
                        while (time.AddMilliseconds(sleepInterval) > DateTime.Now)
                        {
                        }

                        //Check Response
                        if (responseReceived == true)
                        {
                            break;
                        }

                        count++;
                    }


                    // The first record that fails three times stops the loop. Bytes already
                    // collected remain in recordContentSignal.
                    if (responseReceived == true)
                    {
                        processedMemCount++;
                    }
                    else
                    {
                        break;
                    }
                }

                // Check Response and Set Success or Fail
                if (responseReceived == true)
                {
                    // Success
                    connectionStatus = ConnectionStatus.Success;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog($"Id Confirm : Timeout");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
                HelperMethods.ErrorLog(exc);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }
        }

        /// <summary>
        /// Method To Send End Communication Signal
        /// </summary>
        /// <param name="device"></param>
        private void EndCommunication(HidDevice device)
        {
            try
            {
                //Send Command To End Communication
                HelperMethods.WriteIntoMemoryLog($"Sending End Communication1 Signal");
                // No reply is read for either end signal. Only the fixed delay separates them.
                this.SendMessage(device, BC58SignalType.EndCommunication1);

                DateTime time = DateTime.Now;
                while (time.AddMilliseconds(sleepInterval) > DateTime.Now)
                {
                    //Wait
                }
                //Send Command To End Communication a Second Time
                HelperMethods.WriteIntoMemoryLog($"Sending End Communication2 Signal");
                this.SendMessage(device, BC58SignalType.EndCommunication2);
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                HelperMethods.WriteIntoMemoryLog("Sending Shake Signal");
                HelperMethods.ErrorLog(exc);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }
        }


        /// <summary>
        /// Method to return the current transfer state without reading any record
        /// </summary>
        /// <returns></returns>
        public BloodPressureObservation ReadDecimalDataOfHID()
        {
            // No device access happens here. The result is an empty observation set plus whatever
            // status, error and raw text the instance already holds.
            Dictionary<int, List<BloodPressure>> generatedMemoryzoneObservationList = new Dictionary<int, List<BloodPressure>>();
            //Return Entity
            BloodPressureObservation temperatureObservation = new BloodPressureObservation
            {
                AllObservations = generatedMemoryzoneObservationList,
                ConnectionStatus = connectionStatus,
                ConnectionErrorCode = connectionErrorCode,
                ErrorMessage = errorMessage,
                StackTrace = stackTrace,
                DecimalMessage = recievedMessage
            };

            // Write into memory
            HelperMethods.WriteIntoMemoryLog($"Data transfer Status : {connectionStatus.ToString()}");
            if (connectionStatus == ConnectionStatus.Failure)
            {
                HelperMethods.WriteIntoMemoryLog($"Error Code : {connectionErrorCode.ToString()}");
                HelperMethods.WriteIntoMemoryLog($"Received Data : {recievedMessage}");
            }

            //Return
            return temperatureObservation;
        }

        /// <summary>
        /// Method to capture device arrived
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void usb_OnDeviceArrived(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Method to capture device removed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void usb_OnDeviceRemoved(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Method to capture specified device arrived
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Method to capture specified device removed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Method to capture received data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            try
            {
                string dataString = string.Empty;

                // Each byte is written as three decimal digits followed by a space. For example, 5
                // becomes "005 " and 85 becomes "085 ". Lines accumulate in recievedMessage, which
                // becomes DecimalMessage.
                foreach (Byte singleByte in args.data)
                {
                    // Pad Decimal Value To Three Digits
                    if (singleByte.ToString().Length == 1)
                    {
                        dataString += "00";
                    }
                    if (singleByte.ToString().Length == 2)
                    {
                        dataString += "0";
                    }
                    dataString += singleByte.ToString() + " ";
                }

                recievedMessage += dataString + "\r\n";
                ProcessReceivedData(args.data);
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                HelperMethods.WriteIntoMemoryLog("Error occured while reading data");
                HelperMethods.ErrorLog(exc);
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }
        }

        /// <summary>
        /// Method to process received data
        /// </summary>
        /// <param name="recivedData"></param>
        private void ProcessReceivedData(byte[] recivedData)
        {
            string decimalConverted = HelperMethods.GetStringFromByte(recivedData);
            HelperMethods.WriteIntoMemoryLog($"Rowresponse : {decimalConverted}");

            // A response is only interpreted by the last signal sent, since the report itself
            // carries no type. Reading a report after sending a different command would be
            // misread.
            switch (lastSentSignal)
            {
                case BC58SignalType.Shake:
                    {
                        // Any reply counts as success for Shake. The 0x55 check only affects the
                        // log message.
                        if (recivedData[0] == 0x55)
                        {
                            HelperMethods.WriteIntoMemoryLog("Shake : Valid Response");
                        }

                        responseReceived = true;
                        break;
                    }
                case BC58SignalType.IDConfirm1:
                case BC58SignalType.IDConfirm2:
                case BC58SignalType.IDConfirm3:
                case BC58SignalType.IDConfirm4:
                    {
                        string hexConverted = HelperMethods.ConvertBytesToString(recivedData);
                        string deviceName = HelperMethods.GetStringFromByte(recivedData);
                        HelperMethods.WriteIntoMemoryLog($"{ lastSentSignal.ToString()} : Response : RowData \n{deviceName}");
                        HelperMethods.WriteIntoMemoryLog($"{ lastSentSignal.ToString()} : Response : \n{hexConverted}");                            

                        //Write Into Recieved Array
                        for (int i = 0; i < recivedData.Length; i++)
                        {
                            // Skip Bytes with Incorrect Value which are unnecessary
                            if (recivedData[i] == 0xf4)
                            {
                                continue;
                            }
                            receivedDeviceName.Add(recivedData[i]);
                        }

                        responseReceived = true;
                        break;
                    }
                case BC58SignalType.MemCount:
                    {
                        try
                        {
                            // The record count is a single byte, so at most 255 records can be
                            // fetched.
                            int totalRecordCount = Convert.ToInt32(recivedData[0]);
                            HelperMethods.WriteIntoMemoryLog($"RecordCount : Response - total Record Count : {totalRecordCount.ToString()}");
                            memCount = totalRecordCount;
                            responseReceived = true;
                        }
                        catch(Exception ex)
                        {
                            HelperMethods.WriteIntoMemoryLog($"Error occured while receiving data");
                            HelperMethods.ErrorLog(ex);
                        }
                        break;
                    }

                case BC58SignalType.MemContent:
                    {
                        // Every byte of the report is kept, so the record layout in
                        // SeparateMemoryZoneData depends on each report's length being a multiple
                        // of 8.
                        for (int i = 0; i < recivedData.Length; i++)
                        {
                            recordContentSignal.Add(recivedData[i]);
                        }

                        responseReceived = true;
                        break;
                    }

                case BC58SignalType.EndCommunication1:
                    {
                        // The end signals are sent without a following read, so these cases only
                        // run if a report happens to arrive.
                        responseReceived = true;
                        break;
                    }

                case BC58SignalType.EndCommunication2:
                    {
                        responseReceived = true;
                        break;
                    }

            }
        }

        /// <summary>
        /// Method to capture on report data
        /// </summary>
        /// <param name="report"></param>
        private void OnReport(HidReport report)
        {
            try
            {
                string dataString = string.Empty;
                
                // OnReport is the path used by the HID read loops. The same raw-text and dispatch
                // logic is repeated here.
                foreach (Byte singleByte in report.Data)
                {
                    // Pad Decimal Value To Three Digits
                    if (singleByte.ToString().Length == 1)
                    {
                        dataString += "00";
                    }
                    if (singleByte.ToString().Length == 2)
                    {
                        dataString += "0";
                    }
                    dataString += singleByte.ToString() + " ";
                }

                recievedMessage += dataString + "\r\n";
                ProcessReceivedData(report.Data);
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions

                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }
        }

        /// <summary>
        /// Method to capture if data sent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void usb_OnDataSend(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Method to Initialize Device
        /// </summary>
        public HidDevice Initialize()
        {
            try
            {
                HelperMethods.WriteIntoMemoryLog("Data transfer started for BC58 HID");
                HidDevice device = CommonMethods.EnumrateHIDDevice(vendorId, productId);

                // When the device is null, it is still returned. The using block in ReadDataForHID
                // accepts null, and the status check skips all communication.
                if (device == null)
                {
                    HelperMethods.WriteIntoMemoryLog("Device not found");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Device found and trying to open device to read data");
                    //Open Device
                    bool isOpenned = device.OpenDevice();
                    // If the device cannot be opened, this is reported as a need to detect the
                    // device again, not as a transfer failure.
                    if (isOpenned)
                    {
                        //Subscribe Device Events
                        device.Inserted += DeviceAttachedHandler;
                        device.Removed += DeviceRemovedHandler;
                        device.MonitorDeviceEvents = true;
                    }
                    else
                    {
                        connectionStatus = ConnectionStatus.Failure;
                        connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                    }
                }

                return device;
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                HelperMethods.WriteIntoMemoryLog("Error occured while opening device");
                HelperMethods.ErrorLog(exc);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
                //Throw Exception, Let Client Handle Exception
                throw;
            }
        }

        /// <summary>
        /// Method to subscribe device attached
        /// </summary>
        private static void DeviceAttachedHandler()
        {
            //Device Attached
        }

        /// <summary>
        /// Method to subscribe device removed
        /// </summary>
        private static void DeviceRemovedHandler()
        {
            //Device Removed
        }

        /// <summary>
        /// Method to send message
        /// </summary>
        /// <param name="device"></param>
        /// <param name="signalType"></param>
        /// <param name="memCount"></param>
        public void SendMessage(HidDevice device, BC58SignalType signalType, int memCount = 0)
        {
            try
            {
                // The flag is cleared and the signal type is recorded before the report is
                // written. ProcessReceivedData uses lastSentSignal to decide how to interpret the
                // next report, so these two assignments must happen before any read.
                responseReceived = false;
                lastSentSignal = signalType;

                switch (signalType)
                {
                    case BC58SignalType.Shake:
                        {
                            // Every command is a 9-byte output report. Byte 0 is 0x00, byte 1 is
                            // the command code, and the rest are 0xF4 filler.
                            device.SetOutputReport(ref byteSignalShake);
                            break;
                        }
                    case BC58SignalType.IDConfirm1:
                        {
                            device.SetOutputReport(ref byteIdConfirm1);
                            break;
                        }
                    case BC58SignalType.IDConfirm2:
                        {
                            device.SetOutputReport(ref byteIdConfirm2);
                            break;
                        }
                    case BC58SignalType.IDConfirm3:
                        {
                            device.SetOutputReport(ref byteIdConfirm3);
                            break;
                        }
                    case BC58SignalType.IDConfirm4:
                        {
                            device.SetOutputReport(ref byteIdConfirm4);
                            break;
                        }
                    case BC58SignalType.MemCount:
                        {
                            device.SetOutputReport(ref byteMemCount);
                            break;
                        }
                    case BC58SignalType.MemContent:
                        {
                            // This is not a copy. It writes the record number into the shared
                            // byteMemContent array, so the field keeps the last number sent.
                            // Record numbers above 255 wrap around because of the byte cast.
                            byte[] readyToSend = byteMemContent;
                            // Byte 0 is left at 0x00 and byte 1 holds the command code 0xA3. The
                            // record number goes in byte 2, in place of the first 0xF4 filler.
                            readyToSend[2] = (byte)memCount;
                            device.SetOutputReport(ref readyToSend);
                            break;
                        }
                    case BC58SignalType.EndCommunication1:
                        {
                            device.SetOutputReport(ref byteEndCommunication1);
                            break;
                        }
                    case BC58SignalType.EndCommunication2:
                        {
                            device.SetOutputReport(ref byteEndCommunication2);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }
        }

        /// <summary>
        /// Method To check Last Bit
        /// </summary>
        /// <param name="byteValue"></param>
        /// <returns></returns>
        bool CheckforLastBit(byte byteValue)
        {
            int processedValue = byteValue;
            // This tests bit 7, the flag bit used in the record bytes.
            return processedValue >= 128;
        }

        /// <summary>
        /// Method To Get Value Excluding Last Bit
        /// </summary>
        /// <param name="byteValue"></param>
        /// <returns></returns>
        int GetValueExcludingLastBit(byte byteValue)
        {
            int processedValue = byteValue;
            // This clears bit 7. For example, 200 becomes 72.
            return processedValue >= 128 ? processedValue - 128 : processedValue;
        }

        /// <summary>
        /// Method To Get User Group
        /// </summary>
        /// <param name="byteValue"></param>
        /// <returns></returns>
        int GetUserGroup(int byteValue)
        {
            int processedValue = byteValue;
            // A set bit 7 means user memory 2, and a clear bit 7 means user memory 1.
            return processedValue >= 128 ? 2 : 1;
        }

        /// <summary>
        /// Method to Get Generated Observation
        /// Memory Zone 1 and 2 Observations
        /// </summary>
        /// <returns></returns>
        Dictionary<int, List<BloodPressure>> GetGeneratedData()
        {
            //Local Variable
            Dictionary<int, List<BloodPressure>> processedObservationDictionary = new Dictionary<int, List<BloodPressure>>();
            try
            {
                //Get Separated By Memory Zone Data
                SeparateMemoryZoneData();

                //Store In Dictionary
                processedObservationDictionary.Add(1, ObservationOfMemoryZone1);
                processedObservationDictionary.Add(2, ObservationOfMemoryZone2);
            }
            catch (Exception exc)
            {
                //Code To Log Exceptions
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.FormateDataError;
                errorMessage = exc.Message;
                stackTrace = exc.StackTrace;
            }

            //Return 
            return processedObservationDictionary;
        }

        /// <summary>
        /// Method to Seperate Data Of Memory Zone
        /// </summary>
        /// <returns></returns>
        void SeparateMemoryZoneData()
        {
            int processedHour, processedMinutue, processedDay, processedMonth, processedYear;
            processedMinutue = processedHour = processedDay = processedMonth = processedYear = 0;

            // Records are fixed 8-byte blocks appended by ProcessReceivedData in arrival order. A
            // trailing partial block makes the index reads below run past the list end, and the
            // exception is caught in GetGeneratedData as a format error.
            for (int i = 0; i < recordContentSignal.Count; i = i + 8)
            {
                BloodPressure processedObservation = new BloodPressure();

                // Systolic and diastolic are stored with an offset of 25. A raw byte of 95 gives
                // 120, so both values range from 25 to 280.
                processedObservation.Systolic = recordContentSignal[i]+25;

                processedObservation.Diastolic = recordContentSignal[i + 1]+25;

                processedObservation.Pulse = recordContentSignal[i + 2];

                // Bit 7 of the month byte holds the sitting-position flag. For example, 0x85 gives
                // month 5 with the flag set, so IsValidSittingPossition becomes false.
                processedMonth = this.GetValueExcludingLastBit(recordContentSignal[i + 3]);

                processedObservation.IsValidSittingPossition = !this.CheckforLastBit(recordContentSignal[i + 3]);

                processedDay = this.GetValueExcludingLastBit(recordContentSignal[i + 4]);

                // The user memory is taken from bit 7 of the day byte. For example, 0x8C gives day
                // 12 in memory 2, while 0x0C gives day 12 in memory 1.
                int userGroup = this.GetUserGroup(recordContentSignal[i + 4]);

                processedHour = recordContentSignal[i + 5];

                processedMinutue = recordContentSignal[i + 6];

                // Bit 7 of the year byte holds the heartbeat flag, and the lower seven bits count
                // years from 2000. For example, 0x97 gives 2023 with the flag set, so
                // IsRegularHeartbitDetacted becomes false.
                processedYear = this.GetValueExcludingLastBit(recordContentSignal[i + 7]); //2000 + xx

                processedYear = 2000 + processedYear;

                processedObservation.IsRegularHeartbitDetacted = !this.CheckforLastBit(recordContentSignal[i + 7]);

                // A month or day of 0, or any out-of-range value, makes the DateTime constructor
                // throw. That aborts the rest of the loop, but records already added stay in the
                // zone lists.
                processedObservation.Date = new DateTime(processedYear, processedMonth, processedDay);

                processedObservation.Time = new DateTime(processedYear, processedMonth, processedDay, processedHour, processedMinutue, 0); //Seconds Is Not Saved In The BM

                // Records are appended to instance lists that are never cleared, so reusing the
                // same instance for a second read returns the earlier records again.
                if (userGroup == 1)
                    ObservationOfMemoryZone1.Add(processedObservation);
                else
                    ObservationOfMemoryZone2.Add(processedObservation);
            }
        }

        /// <summary>
        /// Method to convert Sent Signal to Response IdConfirm
        /// </summary>
        /// <param name="sentSignal"></param>
        /// <returns></returns>
        private BC58SignalType GetIDConfirmSignal(int sentSignal)
        {
            // Indexes 0 to 3 map to ID confirm 1 to 4. Any other value falls back to ID confirm 1.
            if (sentSignal == 0)
            {
                return BC58SignalType.IDConfirm1;
            }
            else if (sentSignal == 1)
            {
                return BC58SignalType.IDConfirm2;
            }
            else if (sentSignal == 2)
            {
                return BC58SignalType.IDConfirm3;
            }
            else if (sentSignal == 3)
            {
                return BC58SignalType.IDConfirm4;
            }
            else return BC58SignalType.IDConfirm1;
        }
    }
}
