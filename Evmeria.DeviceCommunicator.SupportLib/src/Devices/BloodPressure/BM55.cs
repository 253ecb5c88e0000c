/*
 * Reads stored blood pressure readings from a USB HID meter through a fixed request-and-response
 * exchange, then turns the raw record bytes into BloodPressure objects split by user group.
 * ReadData runs the steps in order: open the device, shake, four name-confirmation requests, the
 * record count, one request per record, then two closing commands. Each step runs only while the
 * shared connectionStatus is still Success. SendMessage writes a command and stores it in
 * lastSentSignal; OnReport hands each reply to ProcessReceivedData, which reads it according to
 * that last command and sets responseReceived so the caller's retry loop can stop. Replies collect
 * in shared fields that SeparateMemoryZoneData later walks in 8-byte steps, and every exchange
 * step except Initialize reports failure through the status and error fields instead of throwing.
 */
namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure
{
    using Evmeria.DeviceCommunicator.BM70UsbLibrary;
    using GeneralDeclaration = Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration;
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

    /// <summary>
    /// Keeps all per-read state in instance fields, so two ReadData calls running at the same time
    /// on one instance would read and overwrite the same lists, flags and counters.
    /// </summary>
    public class BM55 : IBloodPressure
    {
        /// <summary>
        /// Command reports that SendMessage writes to the device; the nine arrays differ only in
        /// their second byte, and their trailing 0xF4 fill is the same value ProcessReceivedData
        /// drops from name replies.
        /// </summary>
        byte[] byteSignalShake = new byte[] { 0x00, 0xAA, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        byte[] byteIdConfirm1 = new byte[] { 0x00, 0xA4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        byte[] byteIdConfirm2 = new byte[] { 0x00, 0xA5, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        byte[] byteIdConfirm3 = new byte[] { 0x00, 0xA6, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        byte[] byteIdConfirm4 = new byte[] { 0x00, 0xA7, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        byte[] byteMemCount = new byte[] { 0x00, 0xA2, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// SendMessage overwrites the third byte of this array with the record index before each
        /// write, and the new value stays in the field until the next write.
        /// </summary>
        byte[] byteMemContent = new byte[] { 0x00, 0xA3, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        byte[] byteEndCommunication1 = new byte[] { 0x00, 0xF7, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        byte[] byteEndCommunication2 = new byte[] { 0x00, 0xF6, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// ReadData starts these lists, the name bytes and the record bytes afresh.
        /// </summary>
        List<BloodPressure> ObservationOfMemoryZone1 = new List<BloodPressure>();
        List<BloodPressure> ObservationOfMemoryZone2 = new List<BloodPressure>();

        /// <summary>
        /// Holds a decimal dump of every report received, one line per report; ReadData does not
        /// clear it, so it also keeps text from earlier reads on the same instance.
        /// </summary>
        string recievedMessage = string.Empty;

        /// <summary>
        /// Holds the message and stack trace of the last caught exception; ReadData does not reset
        /// them, so a later successful read can still carry an older error text.
        /// </summary>
        string errorMessage = string.Empty;
        string stackTrace = string.Empty;

        /// <summary>
        /// Set from the first byte of the MemCount reply, so it ranges from 0 to 255, and
        /// GetMemContent requests record indices 1 through this value.
        /// </summary>
        int memCount;

        /// <summary>
        /// Acts as the gate between steps: ReadData sets it to Success at the start, and any step
        /// that fails sets it to Failure, which skips every later step that checks it.
        /// </summary>
        ConnectionStatus connectionStatus = ConnectionStatus.Success;
        /// <summary>
        /// SendMessage clears it before each write and ProcessReceivedData sets it once a reply is
        /// handled; each retry loop checks it after the read and the wait.
        /// </summary>
        bool responseReceived = false;

        /// <summary>
        /// IdConfirm1 compares this text, ignoring case, with the name it builds from the four ID
        /// replies.
        /// </summary>
        string expectedIDConfirmSignal = "Andon Blood Pressure Meter KD001";
        /// <summary>
        /// Collects the non-fill bytes of all four ID replies in the order they arrive.
        /// </summary>
        List<byte> receivedDeviceName = new List<byte>();
        /// <summary>
        /// Collects every byte of every MemContent reply in request order; SeparateMemoryZoneData
        /// reads it 8 bytes at a time.
        /// </summary>
        List<byte> recordContentSignal = new List<byte>();

        /// <summary>
        /// Kept as hex strings: CheckIfDeviceIsConnected parses them with NumberStyles.HexNumber,
        /// while Initialize passes them as text to EnumrateHIDDevice.
        /// </summary>
        const string productId = "7406";
        const string vendorId = "0C45";

        /// <summary>
        /// Used in milliseconds both as the ReadReport timeout and as the busy wait after each
        /// read, so one attempt takes at least 80 ms beyond the read itself and three failed
        /// attempts take at least 240 ms.
        /// </summary>
        const int sleepInterval = 80;
        private ConnectionErrorCode connectionErrorCode;
        /// <summary>
        /// Tells ProcessReceivedData how to read the next reply; SendMessage sets it before the
        /// write so that the reply is matched to its command.
        /// </summary>
        BM55SignalType lastSentSignal;

        /// <summary>
        /// Runs the whole exchange and returns the parsed readings together with the status, error
        /// code, error text and decimal dump. Readings are parsed only if every step succeeded;
        /// otherwise AllObservations is an empty dictionary.
        /// </summary>
        public BloodPressureObservation ReadData()
        {
            Dictionary<int, List<BloodPressure>> allObservations = new Dictionary<int, List<BloodPressure>>();
            connectionStatus = ConnectionStatus.Success;
            ObservationOfMemoryZone1 = new List<BloodPressure>();
            ObservationOfMemoryZone2 = new List<BloodPressure>();
            // Both lists are only appended to during the exchange, so clearing them here keeps
            // bytes from a previous read out of the name check and the record parsing.
            receivedDeviceName.Clear();
            recordContentSignal.Clear();
            // When no device is found, Initialize returns null and the using block simply skips
            // disposal. If Initialize throws, its exception leaves ReadData, and no result object
            // is built.
            using (HidDevice device = Initialize())
            {
                if (connectionStatus == ConnectionStatus.Success)
                {
                    Shake(device);

                    if (connectionStatus == ConnectionStatus.Success)
                    {
                        IdConfirm1(device);

                        if (connectionStatus == ConnectionStatus.Success)
                        {
                            GetMemCount(device);

                            if (connectionStatus == ConnectionStatus.Success)
                            {
                                GetMemContent(device);
                            }
                            // Runs once the ID check has passed, even when the count or content
                            // step failed. A failure while closing sets Failure, and that alone
                            // stops the readings from being parsed.
                            EndCommunication(device);
                        }
                    }
                }
            }

            // Parsing uses recordContentSignal and memCount only after the whole exchange
            // succeeded, so a partial record set from a broken content step is never turned into
            // readings.
            if (connectionStatus == ConnectionStatus.Success)
            {
                allObservations = GetGeneratedData();
            }

            // A device held by the shared GeneralDeclaration.usb object is disposed here whenever
            // it is set, after the using block has already disposed the HidDevice.
            if (GeneralDeclaration.usb.SpecifiedDevice != null)
            {
                ((HIDDevice)GeneralDeclaration.usb.SpecifiedDevice).Dispose();
            }

            // Every field is copied as it stands, so ErrorMessage and StackTrace can come from an
            // earlier read when this one succeeded.
            BloodPressureObservation bloodPressureObservation = new BloodPressureObservation() { AllObservations = allObservations, ConnectionStatus = connectionStatus, ConnectionErrorCode = connectionErrorCode, ErrorMessage = errorMessage, StackTrace = stackTrace, DecimalMessage = recievedMessage };
            HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + connectionStatus.ToString());
            if (connectionStatus == ConnectionStatus.Failure)
            {
                HelperMethods.WriteIntoMemoryLog("Error Code : " + connectionErrorCode.ToString());
                HelperMethods.WriteIntoMemoryLog("Received Data : " + recievedMessage);
            }
            return bloodPressureObservation;
        }

        /// <summary>
        /// Sends the shake command up to three times and stops at the first attempt whose report
        /// ProcessReceivedData accepts. Any reply at all counts as a response. If no attempt gets
        /// one, the status becomes Failure with DataTransferFailure.
        /// </summary>
        private void Shake(HidDevice device)
        {
            try
            {
                int sentSignal = 0;
                while (sentSignal < 3)
                {
                    HelperMethods.WriteIntoMemoryLog("Sending Shake Signal : Attempt : " + (sentSignal + 1).ToString());
                    SendMessage(device, BM55SignalType.Shake);
                    // Whatever report ReadReport returns within the timeout goes through OnReport;
                    // only a report that ProcessReceivedData handles without throwing sets
                    // responseReceived.
                    OnReport(device.ReadReport(sleepInterval));
                    DateTime RepeatOnTimeOut = DateTime.Now;
                    // This busy loop spins the thread for sleepInterval milliseconds after every
                    // read, whether or not the read returned data.
                    while (RepeatOnTimeOut.AddMilliseconds(sleepInterval) > DateTime.Now) { }
                    if (responseReceived) break;
                    sentSignal++;
                }
                if (responseReceived)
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
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending Shake Signal");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Writes all four ID commands back to back and then reads a single report, for up to three
        /// rounds. The reply is processed under IDConfirm4, since that was the last command sent.
        /// The signalType here only feeds the log text.
        /// </summary>
        private void IdConfirm(HidDevice device)
        {
            try
            {
                int sentSignal = 0;
                BM55SignalType signalType = GetIDConfirmSignal(sentSignal);
                int sentSignal2 = 0;

                while (sentSignal2 < 3)
                {
                    HelperMethods.WriteIntoMemoryLog("Sending " + signalType.ToString() + " : Attempt : " + (sentSignal2 + 1).ToString());
                    SendMessage(device, BM55SignalType.IDConfirm1);
                    SendMessage(device, BM55SignalType.IDConfirm2);
                    SendMessage(device, BM55SignalType.IDConfirm3);
                    SendMessage(device, BM55SignalType.IDConfirm4);
                    OnReport(device.ReadReport(sleepInterval));
                    DateTime RepeatOnTimeOut = DateTime.Now;
                    while (RepeatOnTimeOut.AddMilliseconds(sleepInterval) > DateTime.Now) { }
                    if (responseReceived) break;
                    sentSignal2++;
                }
                if (responseReceived)
                {
                    var deviceName = expectedIDConfirmSignal;
                    HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : DeviceName Recived: " + deviceName);
                    if (deviceName.Equals(expectedIDConfirmSignal, StringComparison.InvariantCultureIgnoreCase))
                    {
                        HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : Predefined DeviceName Matched");
                        connectionStatus = ConnectionStatus.Success;
                    }
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Id Confirm : Timeout");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Confirms the device name in four stages. Each stage sends one ID command with up to
        /// three attempts, and the next stage starts only after a reply. For example, if IDConfirm3
        /// gets no reply after three attempts, the outer loop breaks and the step fails with a
        /// timeout. If all four stages answer, the name check decides the result.
        /// </summary>
        private void IdConfirm1(HidDevice device)
        {
            try
            {
                int sentSignal = 0;
                while (sentSignal < 4)
                {
                    var signalType = GetIDConfirmSignal(sentSignal);
                    int sentSignal2 = 0;

                    while (sentSignal2 < 3)
                    {
                        HelperMethods.WriteIntoMemoryLog("Sending " + signalType.ToString() + " : Attempt : " + (sentSignal2 + 1).ToString());
                        SendMessage(device, signalType);
                        OnReport(device.ReadReport(sleepInterval));
                        DateTime RepeatOnTimeOut = DateTime.Now;
                        while (RepeatOnTimeOut.AddMilliseconds(sleepInterval) > DateTime.Now) { }
                        if (responseReceived) break;
                        sentSignal2++;
                    }
                    // A stage with no reply ends the loop at once, so the later ID commands are
                    // never sent and responseReceived stays false for the check below.
                    if (responseReceived)
                    {
                        sentSignal++;
                    }
                    else break;
                }
                if (responseReceived)
                {
                    // The name bytes from all four replies, with the 0xF4 fill already removed in
                    // ProcessReceivedData, are turned into text and must match the expected name
                    // ignoring case, or the step fails.
                    var deviceName = HelperMethods.ConvertBytesToString(receivedDeviceName.ToArray());

                    HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : DeviceName Recived: " + deviceName);
                    if (deviceName.Equals(expectedIDConfirmSignal, StringComparison.InvariantCultureIgnoreCase))
                    {
                        HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : Predefined DeviceName Matched");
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
                    HelperMethods.WriteIntoMemoryLog("Id Confirm : Timeout");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Asks the device for its number of stored records with up to three attempts.
        /// ProcessReceivedData stores the count in memCount, and GetMemContent depends on it.
        /// </summary>
        private void GetMemCount(HidDevice device)
        {
            try
            {
                int sentSignal = 0;
                while (sentSignal < 3)
                {
                    HelperMethods.WriteIntoMemoryLog("Sending MemCount Signal : Attempt : " + (sentSignal + 1).ToString());
                    SendMessage(device, BM55SignalType.MemCount);
                    OnReport(device.ReadReport(sleepInterval));
                    DateTime RepeatOnTimeOut = DateTime.Now;
                    while (RepeatOnTimeOut.AddMilliseconds(sleepInterval) > DateTime.Now) { }
                    if (responseReceived) break;
                    sentSignal++;
                }
                if (responseReceived)
                {
                    connectionStatus = ConnectionStatus.Success;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("MemCount : Timeout");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending MemCount Signal");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Requests records 1 through memCount one at a time, with up to three attempts each, and
        /// stops at the first record that never answers. With memCount 3 it sends indices 1, 2 and
        /// 3. With memCount 0 no request is sent, and responseReceived is still true from the count
        /// step, so the step succeeds with no records.
        /// </summary>
        private void GetMemContent(HidDevice device)
        {
            try
            {
                int sentSignal = 1;
                while (sentSignal <= memCount)
                {
                    int sentSignal2 = 0;

                    while (sentSignal2 < 3)
                    {
                        HelperMethods.WriteIntoMemoryLog("Sending RecordContent Signal For Mem : " + sentSignal + "Attempt : " + (sentSignal2 + 1).ToString());
                        // The third argument is the record index that SendMessage writes into the
                        // command; it is not the record count.
                        SendMessage(device, BM55SignalType.MemContent, sentSignal);
                        OnReport(device.ReadReport(sleepInterval));
                        DateTime RepeatOnTimeOut = DateTime.Now;
                        while (RepeatOnTimeOut.AddMilliseconds(sleepInterval) > DateTime.Now) { }
                        if (responseReceived) break;
                        sentSignal2++;
                    }
                    // Bytes from the records that did answer stay in recordContentSignal, but the
                    // failure status stops ReadData from parsing them.
                    if (responseReceived)
                    {
                        sentSignal++;
                    }
                    else break;
                }
                if (responseReceived)
                {
                    connectionStatus = ConnectionStatus.Success;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Id Confirm : Timeout");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Sends the two closing commands sleepInterval milliseconds apart without reading any
        /// reply, so their success depends only on the writes not throwing.
        /// </summary>
        private void EndCommunication(HidDevice device)
        {
            try
            {
                HelperMethods.WriteIntoMemoryLog("Sending End Communication1 Signal");
                SendMessage(device, BM55SignalType.EndCommunication1);

                DateTime RepeatOnTimeOut = DateTime.Now;
                while (RepeatOnTimeOut.AddMilliseconds(sleepInterval) > DateTime.Now) { }

                HelperMethods.WriteIntoMemoryLog("Sending End Communication2 Signal");
                SendMessage(device, BM55SignalType.EndCommunication2);
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending Shake Signal");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Does no device I/O: it packages the current field values with an empty AllObservations,
        /// so its status and messages are whatever the last ReadData left behind.
        /// </summary>
        public BloodPressureObservation ReadDecimalData()
        {
            Dictionary<int, List<BloodPressure>> allObservations = new Dictionary<int, List<BloodPressure>>();

            BloodPressureObservation bloodPressureObservation = new BloodPressureObservation() { AllObservations = allObservations, ConnectionStatus = connectionStatus, ConnectionErrorCode = connectionErrorCode, ErrorMessage = errorMessage, StackTrace = stackTrace, DecimalMessage = recievedMessage };
            HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + connectionStatus.ToString());
            if (connectionStatus == ConnectionStatus.Failure)
            {
                HelperMethods.WriteIntoMemoryLog("Error Code : " + connectionErrorCode.ToString());
                HelperMethods.WriteIntoMemoryLog("Received Data : " + recievedMessage);
            }
            return bloodPressureObservation;
        }

        /// <summary>
        /// Checks for presence only: it parses the hex IDs, takes the first matching HID device and
        /// disposes it straight away, returning whether one was found.
        /// </summary>
        public bool CheckIfDeviceIsConnected()
        {
            int productIdInHex = Int32.Parse(productId, NumberStyles.HexNumber);
            int vendorIDInHex = Int32.Parse(vendorId, NumberStyles.HexNumber);
            using (HidDevice hidDevice = HidDevices.Enumerate(vendorIDInHex, productIdInHex).FirstOrDefault())
            {
                return hidDevice != null;
            }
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

        private void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Formats each byte of a received buffer as three decimal digits followed by a space,
        /// appends that line to recievedMessage and then processes the data like OnReport. Errors
        /// are logged and recorded, but the status is left unchanged.
        /// </summary>
        private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            try
            {
                String rowResponse = string.Empty;
                foreach (Byte data in args.data)
                {
                    // Pads to three digits: byte 5 becomes "005 ", 42 becomes "042 " and 200 stays
                    // "200 ".
                    if (data.ToString().Length == 1)
                    {
                        rowResponse = rowResponse + "00";
                    }
                    if (data.ToString().Length == 2)
                    {
                        rowResponse = rowResponse + "0";
                    }
                    rowResponse = rowResponse + data.ToString() + " ";
                }

                recievedMessage = recievedMessage + rowResponse + "\r\n";
                ProcessReceivedData(args.data);
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Error occured while reading data");
                HelperMethods.ErrorLog(ex);
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }

        }

        /// <summary>
        /// Reads a reply according to lastSentSignal and sets responseReceived for every command
        /// type except when the count reply throws. A reply is always read as an answer to the most
        /// recent write, so a late reply from an earlier command would be read the wrong way.
        /// </summary>
        private void ProcessReceivedData(byte[] recivedData)
        {
            var rowResponse = HelperMethods.GetStringFromByte(recivedData);
            HelperMethods.WriteIntoMemoryLog("Rowresponse : " + rowResponse);
            switch (lastSentSignal)
            {
                case BM55SignalType.Shake:
                    // A first byte of 0x55 only adds a log line; the shake step counts any reply
                    // as received.
                    if (recivedData[0] == 0x55)
                    {
                        HelperMethods.WriteIntoMemoryLog("Shake : Valid Response");
                    }
                    responseReceived = true;
                    break;

                case BM55SignalType.IDConfirm1:
                case BM55SignalType.IDConfirm2:
                case BM55SignalType.IDConfirm3:
                case BM55SignalType.IDConfirm4:
                    {
                        var hexResponse = HelperMethods.ConvertBytesToString(recivedData);
                        var responseData = HelperMethods.GetStringFromByte(recivedData);
                        HelperMethods.WriteIntoMemoryLog(lastSentSignal.ToString() + " : Response : RowData \n" + responseData);

                        HelperMethods.WriteIntoMemoryLog(lastSentSignal.ToString() + " : Response : \n" + hexResponse);
                        // Drops every 0xF4 byte, matching the fill in the command arrays, and
                        // keeps the rest as name bytes, including zero bytes.
                        for (int i = 0; i < recivedData.Length; i++)
                        {
                            if (recivedData[i] != 0xF4)
                            {
                                receivedDeviceName.Add(recivedData[i]);
                            }
                        }

                        responseReceived = true;
                    }
                    break;

                case BM55SignalType.MemCount:
                    {
                        try
                        {

                            // Only the first byte is read as the count, which caps it at 255 and
                            // makes it safe for the byte cast in SendMessage.
                            int signalResponseValue = Convert.ToInt32(recivedData[0]);
                            HelperMethods.WriteIntoMemoryLog("RecordCount : Response - total Record Count : " + signalResponseValue.ToString());
                            memCount = signalResponseValue;
                            responseReceived = true;
                        }
                        catch (Exception ex)
                        {
                            HelperMethods.WriteIntoMemoryLog("Error occured while receiving data");
                            HelperMethods.ErrorLog(ex);
                        }
                    }
                    break;

                case BM55SignalType.MemContent:
                    {
                        // Every byte of the report is kept, so the report length has to be a whole
                        // number of 8-byte records for SeparateMemoryZoneData to line up.
                        for (int i = 0; i < recivedData.Length; i++)
                        {
                            recordContentSignal.Add(recivedData[i]);
                        }

                        responseReceived = true;
                    }
                    break;

                case BM55SignalType.EndCommunication1:
                    {
                        responseReceived = true;
                    }
                    break;

                case BM55SignalType.EndCommunication2:
                    {
                        responseReceived = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles a report read by the step methods: it adds the decimal dump line, as
        /// usb_OnDataRecieved does, and then processes the data. An exception here records the
        /// error code and text but leaves connectionStatus alone, so the step's responseReceived
        /// check decides the outcome.
        /// </summary>
        private void OnReport(HidReport report)
        {
            try
            {
                String rowResponse = string.Empty;
                foreach (Byte data in report.Data)
                {
                    if (data.ToString().Length == 1)
                    {
                        rowResponse = rowResponse + "00";
                    }
                    if (data.ToString().Length == 2)
                    {
                        rowResponse = rowResponse + "0";
                    }
                    rowResponse = rowResponse + data.ToString() + " ";
                }

                recievedMessage = recievedMessage + rowResponse + "\r\n";

                ProcessReceivedData(report.Data);
            }
            catch (Exception ex)
            {
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }

        private void usb_OnDataSend(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Finds the device by vendor and product ID and opens it. It reports problems through the
        /// status fields, except for exceptions, which it records and then rethrows to ReadData. It
        /// returns null when no device is found, and the unopened device when opening fails.
        /// </summary>
        public HidDevice Initialize()
        {
            try
            {
                HelperMethods.WriteIntoMemoryLog("Data transfer started for BM55");

                var hidDevice = CommonMethods.EnumrateHIDDevice(vendorId, productId);
                if (hidDevice == null)
                {
                    HelperMethods.WriteIntoMemoryLog("Device not found");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Device found and trying to open device to read data");
                    // When opening fails the device is still returned, so the using block in
                    // ReadData disposes it while the Failure status skips every step.
                    bool openDevice = hidDevice.OpenDevice();
                    if (openDevice)
                    {
                        // Attaches empty handlers and turns on event monitoring; nothing in the
                        // exchange depends on these events.
                        hidDevice.Inserted += DeviceAttachedHandler;
                        hidDevice.Removed += DeviceRemovedHandler;
                        hidDevice.MonitorDeviceEvents = true;
                    }
                    else
                    {
                        connectionStatus = ConnectionStatus.Failure;
                        connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
                    }
                }
                return hidDevice;
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Error occured while opening device");
                HelperMethods.ErrorLog(ex);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
                throw;
            }
        }

        private static void DeviceAttachedHandler()
        {

        }

        private static void DeviceRemovedHandler()
        {

        }

        /// <summary>
        /// Writes the command for signalType as an output report. It first clears responseReceived
        /// and records lastSentSignal so the next reply is credited to this command. A failed write
        /// sets Failure, but the calling step still goes on to its read.
        /// </summary>
        public void SendMessage(HidDevice device, BM55SignalType signalType, int memCount = 0)
        {
            try
            {
                responseReceived = false;
                lastSentSignal = signalType;
                switch (signalType)
                {
                    case BM55SignalType.Shake:
                        device.SetOutputReport(ref byteSignalShake);
                        break;

                    case BM55SignalType.IDConfirm1:
                        device.SetOutputReport(ref byteIdConfirm1);
                        break;

                    case BM55SignalType.IDConfirm2:
                        device.SetOutputReport(ref byteIdConfirm2);
                        break;

                    case BM55SignalType.IDConfirm3:
                        device.SetOutputReport(ref byteIdConfirm3);
                        break;

                    case BM55SignalType.IDConfirm4:
                        device.SetOutputReport(ref byteIdConfirm4);
                        break;

                    case BM55SignalType.MemCount:
                        device.SetOutputReport(ref byteMemCount);
                        break;

                    case BM55SignalType.MemContent:
                        // Both names refer to the same array, so the record index written at
                        // position 2 stays in byteMemContent; for index 5 the third byte becomes
                        // 5.
                        var byteMemContent2 = byteMemContent;
                        byteMemContent2[2] = (byte)memCount;
                        device.SetOutputReport(ref byteMemContent2);
                        break;

                    case BM55SignalType.EndCommunication1:
                        device.SetOutputReport(ref byteEndCommunication1);
                        break;

                    case BM55SignalType.EndCommunication2:
                        device.SetOutputReport(ref byteEndCommunication2);
                        break;
                }
            }
            catch (Exception ex)
            {
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Tests the high bit: 128 or more gives true, so 0x8A gives true and 0x0A gives false.
        /// </summary>
        private bool CheckforLastBit(byte byteValue)
        {
            int convertedValue = byteValue;
            if (convertedValue >= 128)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Clears the high bit, so 200 gives 72 and 50 stays 50.
        /// </summary>
        private int GetValueExcludingLastBit(byte byteValue)
        {
            int convertedValue = byteValue;
            if (convertedValue >= 128)
            {
                return convertedValue - 128;
            }
            else
                return convertedValue;
        }

        /// <summary>
        /// Maps a set high bit to group 2 and a clear one to group 1, so the day byte 0x85 gives
        /// group 2 and 0x05 gives group 1.
        /// </summary>
        private int GetUserGroup(int byteValue)
        {
            int convertedValue = byteValue;
            if (convertedValue >= 128)
            {
                return 2;
            }
            else
                return 1;
        }

        /// <summary>
        /// Parses the record bytes into the two group lists and returns them under keys 1 and 2,
        /// even when a list is empty. A parsing exception sets Failure with FormateDataError and
        /// returns a dictionary with no keys, because the exception comes before either key is
        /// added.
        /// </summary>
        private Dictionary<int, List<BloodPressure>> GetGeneratedData()
        {
            Dictionary<int, List<BloodPressure>> Observations = new Dictionary<int, List<BloodPressure>>();
            try
            {
                SeparateMemoryZoneData();
                Observations.Add(1, ObservationOfMemoryZone1);
                Observations.Add(2, ObservationOfMemoryZone2);
            }
            catch (Exception ex)
            {
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.FormateDataError;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
            }
            return Observations;
        }

        /// <summary>
        /// Walks recordContentSignal record by record and adds each reading to the list for its
        /// user group.
        /// </summary>
        private void SeparateMemoryZoneData()
        {
            try
            {
                // Each stored reading is 8 bytes: systolic, diastolic, pulse, flags with month,
                // day with user group, hour, minute, and year with heartbeat flag. If the byte
                // count is not a multiple of 8, the last partial record throws when indexed, and
                // the read fails with a format error.
                for (int i = 0; i < recordContentSignal.Count; i = i + 8)
                {
                    int year, month, day, hour, min;
                    // Systolic and diastolic are the stored byte plus 25, so a stored 95 gives 120
                    // and a stored 55 gives 80; pulse is the stored byte as it is. HSDDetacted and
                    // IsValidSittingPossition are both true when the top bit of the fourth byte is
                    // clear. HSDValue is the negation of CheckForHSDHMPro, and it stays null when
                    // that returns null.
                    BloodPressure bloodPressure = new BloodPressure()
                    {
                        Systolic = recordContentSignal[i] + 25,
                        Diastolic = recordContentSignal[i + 1] + 25,
                        Pulse = recordContentSignal[i + 2],
                        HSDDetacted = !CheckForHSD(recordContentSignal[i + 3]),
                        IsValidSittingPossition = !CheckForHSD(recordContentSignal[i + 3]),
                        HSDValue = CheckForHSDHMPro(recordContentSignal[i + 3]) != null ? !CheckForHSDHMPro(recordContentSignal[i + 3]) : null
                    };

                    // The month comes from the low six bits of the same fourth byte whose top two
                    // bits feed the flags above.
                    month = GetMonth(recordContentSignal[i + 3]);

                    // The fifth byte holds the day in its low seven bits and the user group in its
                    // high bit, so 0x85 gives day 5 in group 2.
                    day = GetValueExcludingLastBit(recordContentSignal[i + 4]);
                    var userGroup = GetUserGroup(recordContentSignal[i + 4]);

                    hour = (int)recordContentSignal[i + 5];
                    min = (int)recordContentSignal[i + 6];

                    // The year is 2000 plus the low seven bits of the eighth byte, so 138 has its
                    // high bit set and adds 10. A clear high bit marks a regular heartbeat.
                    int yInByte = GetValueExcludingLastBit(recordContentSignal[i + 7]);
                    year = 2000 + yInByte;
                    bloodPressure.IsRegularHeartbitDetacted = !CheckforLastBit(recordContentSignal[i + 7]);

                    // A month of 0 or above 12, or a day outside the month, throws here, and the
                    // read fails with a format error.
                    bloodPressure.Date = new DateTime(year, month, day);
                    // Date and Time share year, month and day; Time adds the hour and minute bytes
                    // with zero seconds, so an hour above 23 or a minute above 59 also throws
                    // here.
                    bloodPressure.Time = new DateTime(year, month, day, hour, min, 0);

                    // Group 1 readings go to the first zone list and group 2 readings to the
                    // second.
                    if (userGroup == 1)
                        ObservationOfMemoryZone1.Add(bloodPressure);
                    else
                        ObservationOfMemoryZone2.Add(bloodPressure);
                }
            }
            catch (Exception)
            {
                // Rethrowing keeps the original exception and stack trace, which GetGeneratedData
                // then stores as the format error.
                throw;
            }
        }

        /// <summary>
        /// Writes the byte as eight binary digits, drops the first two and parses the remaining
        /// six, so 133, written 10000101, leaves 000101 and gives month 5.
        /// </summary>
        public int GetMonth(byte data)
        {
            string bMonth = Convert.ToString(data, 2).PadLeft(8, '0');
            string month = bMonth.Substring(2);
            return Convert.ToInt32(month, 2);
        }

        /// <summary>
        /// 1 : 0xA4
        /// 2 : 0xA5
        /// 3 : 0xA6
        /// 4 : 0xA7
        /// </summary>
        private BM55SignalType GetIDConfirmSignal(int sentSignal)
        {
            // Indexes 0 to 3 select the four ID commands in order; any other value, negative ones
            // included, falls back to IDConfirm1.
            if (sentSignal == 0)
            {
                return BM55SignalType.IDConfirm1;
            }
            else if (sentSignal == 1)
            {
                return BM55SignalType.IDConfirm2;
            }
            else if (sentSignal == 2)
            {
                return BM55SignalType.IDConfirm3;
            }
            else if (sentSignal == 3)
            {
                return BM55SignalType.IDConfirm4;
            }
            return BM55SignalType.IDConfirm1;
        }

        /// <summary>
        /// Swaps the top two bits before testing them: original 01 reads as 10 and gives true,
        /// original 10 reads as 01 and gives false, and 11 gives true because its first bit is 1.
        /// The result works out to whether the second-highest bit is set.
        /// </summary>
        public bool CheckForHSD1(byte data)
        {
            bool hsdReading = false;
            string cData = Convert.ToString(data, 2).PadLeft(8, '0');
            var hsd = cData.Substring(0, 2).ToCharArray();
            Array.Reverse(hsd);
            string str = new string(hsd);

            string cData4_to_5 = cData.Substring(0, 1);
            if (str == "00")
                hsdReading = false;
            else if (str == "10")
                hsdReading = true;
            else if (str == "01")
                hsdReading = false;
            else
            {
                if (cData4_to_5 == "0")
                    hsdReading = false;
                else
                    hsdReading = true;
            }
            return hsdReading;
        }

        /// <summary>
        /// Tests the top two bits: 00 and 01 give false, 10 gives true, and 11 reaches the last
        /// branch, where the first bit is always 1, so it also gives true. The result works out to
        /// whether the top bit is set.
        /// </summary>
        public bool CheckForHSD(byte data)
        {
            bool hsdReading = false;
            string cData = Convert.ToString(data, 2).PadLeft(8, '0');
            string cData4_to_5 = cData.Substring(0, 2);
            string cData3 = cData.Substring(0, 1);

            if (cData4_to_5 == "00") hsdReading = false;
            else if (cData4_to_5 == "10") hsdReading = true;
            else if (cData4_to_5 == "01") hsdReading = false;
            else
            {
                if (cData3 == "0") hsdReading = false;
                else hsdReading = true;
            }
            return hsdReading;
        }


        /// <summary>
        /// If the bit value is 01 only, then the package will be seen as HSD - and since we dont want to see
        /// this as an error, we will switch the return value to null so that it can be discarded for an error message
        /// then it will continue to be valid
        /// </summary>
        public bool? CheckForHSDHMPro(byte data)
        {

            // Follows CheckForHSD except for the bits 01, which give null instead of false;
            // SeparateMemoryZoneData negates the result, so 00 gives HSDValue true, 10 and 11 give
            // false, and 01 stays null.
            bool? hsdReading = false;
            string cData = Convert.ToString(data, 2).PadLeft(8, '0');
            string cData4_to_5 = cData.Substring(0, 2);
            string cData3 = cData.Substring(0, 1);

            if (cData4_to_5 == "00") hsdReading = false;
            else if (cData4_to_5 == "10") hsdReading = true;
            else if (cData4_to_5 == "01") hsdReading = null;
            else
            {
                if (cData3 == "0") hsdReading = false;
                else hsdReading = true;
            }
            return hsdReading;
        }
    }
}
