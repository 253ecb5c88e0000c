/*
 * Reads stored blood-pressure records from a meter over HID, or passes the read to a serial
 * library when no HID device with the configured vendor and product identifiers is found. ReadData
 * picks the path. The HID path opens the device in Initialize, then runs Shake, IdConfirm1,
 * GetMemCount, GetMemContent and EndCommunication in that order, moving to each stage only while
 * connectionStatus is still Success. Every request goes through SendMessage, which records
 * lastSentSignal and clears responseReceived; OnReport then hands the reply to
 * ProcessReceivedData, which interprets it by lastSentSignal and sets responseReceived. Replies
 * accumulate in instance fields (name bytes, record bytes, count, decimal log), which
 * SeparateMemoryZoneData finally parses into two per-user lists returned inside a
 * BloodPressureObservation together with the status and error fields.
 */
namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure
{
    using Evmeria.DeviceCommunicator.BM70UsbLibrary;
    using GeneralDeclaration = Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration;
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

    /// <summary>
    /// Bm58.
    /// </summary>
    public class BM58 : IBloodPressureSerial
    {
        /// <summary>
        /// The byte signal shake.
        /// </summary>
        private byte[] byteSignalShake = new byte[] { 0x00, 0xAA, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// The byte id confirm 1.
        /// </summary>
        private byte[] byteIdConfirm1 = new byte[] { 0x00, 0xA4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// The byte id confirm 2.
        /// </summary>
        private byte[] byteIdConfirm2 = new byte[] { 0x00, 0xA5, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// The byte id confirm 3.
        /// </summary>
        private byte[] byteIdConfirm3 = new byte[] { 0x00, 0xA6, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// The byte id confirm 4.
        /// </summary>
        private byte[] byteIdConfirm4 = new byte[] { 0x00, 0xA7, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// The byte mem count.
        /// </summary>
        private byte[] byteMemCount = new byte[] { 0x00, 0xA2, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// The byte mem content.
        /// </summary>
        private byte[] byteMemContent = new byte[] { 0x00, 0xA3, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// The byte end communication 1.
        /// </summary>
        private byte[] byteEndCommunication1 = new byte[] { 0x00, 0xF7, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// The byte end communication 2.
        /// </summary>
        private byte[] byteEndCommunication2 = new byte[] { 0x00, 0xF6, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };

        /// <summary>
        /// The observation of memory zone1
        /// </summary>
        private List<BloodPressure> ObservationOfMemoryZone1 = new List<BloodPressure>();

        /// <summary>
        /// The observation of memory zone2
        /// </summary>
        private List<BloodPressure> ObservationOfMemoryZone2 = new List<BloodPressure>();

        /// <summary>
        /// The mem count.
        /// </summary>
        private int memCount;

        /// <summary>
        /// The received message
        /// </summary>
        private string recievedMessage = string.Empty;

        /// <summary>
        /// The error message.
        /// </summary>
        private string errorMessage = string.Empty;

        /// <summary>
        /// The stack trace.
        /// </summary>
        private string stackTrace = string.Empty;

        /// <summary>
        /// The product id.
        /// </summary>
        private const string productId = "7406";

        /// <summary>
        /// The vendor id.
        /// </summary>
        private const string vendorId = "0C45";

        /// <summary>
        /// The sleep interval.
        /// </summary>
        private const int sleepInterval = 80;

        /// <summary>
        /// The connection status.
        /// </summary>
        private ConnectionStatus connectionStatus = ConnectionStatus.Success;

        /// <summary>
        /// The response received.
        /// </summary>
        private bool responseReceived = false;

        /// <summary>
        /// The expected id confirm signal.
        /// </summary>
        private string expectedIDConfirmSignal = "Andon Blood Pressure Meter KD001";

        /// <summary>
        /// The received device name.
        /// </summary>
        private List<byte> receivedDeviceName = new List<byte>();

        /// <summary>
        /// The connection error code.
        /// </summary>
        private ConnectionErrorCode connectionErrorCode;

        /// <summary>
        /// The last sent signal.
        /// </summary>
        private BM58SignalType lastSentSignal;

        /// <summary>
        /// The record content signal.
        /// </summary>
        private List<byte> recordContentSignal = new List<byte>();

        /// <summary>
        /// The device identifier name
        /// </summary>
        private const string deviceIdentifierName = "Andon Blood Pressure Meter KD001";

        /// <summary>
        /// Reads the data for hid.
        /// </summary>
        /// <returns>observations got from the device else null if none are got</returns>
        public BloodPressureObservation ReadDataForHID()
        {
            // Stays empty unless every stage succeeds and parsing completes, so a failed read
            // returns an empty dictionary rather than null.
            Dictionary<int, List<BloodPressure>> allObservations = new Dictionary<int, List<BloodPressure>>();

            // Initialize returns null when no device matches; a using block on null disposes
            // nothing, and the status check below then skips all I/O. If Initialize throws, it
            // rethrows after recording the error, so the exception leaves this method.
            using (HidDevice device = this.Initialize())
            {
                if (this.connectionStatus == ConnectionStatus.Success)
                {
                    // Each stage overwrites connectionStatus, so the nested checks stop the
                    // sequence at the first stage that reports Failure. The instance fields are
                    // not cleared here, so a second call on the same object starts with the
                    // status, lists and log left by the first.
                    this.Shake(device);
                    if (this.connectionStatus == ConnectionStatus.Success)
                    {
                        this.IdConfirm1(device);
                        if (this.connectionStatus == ConnectionStatus.Success)
                        {
                            this.GetMemCount(device);
                            if (this.connectionStatus == ConnectionStatus.Success)
                            {
                                // GetMemContent uses the memCount set while GetMemCount's reply
                                // was processed; with a count of 0 its loop sends nothing and the
                                // status stays Success.
                                this.GetMemContent(device);
                            }

                            // Runs once the identity check has passed, even when counting or
                            // reading records failed, so the closing signals still go out; a Shake
                            // or identity failure skips it.
                            this.EndCommunication(device);
                        }
                    }
                }
            }

            // Parsing happens only after the device has been disposed, and it can itself turn the
            // status to Failure with FormateDataError, which the observation below then reports.
            if (this.connectionStatus == ConnectionStatus.Success)
            {
                allObservations = this.GetGeneratedData();
            }

            // Disposes the shared specified device held by GeneralDeclaration.usb, if there is
            // one, whichever way the HID read ended.
            if (GeneralDeclaration.usb.SpecifiedDevice != null)
            {
                GeneralDeclaration.usb.SpecifiedDevice.Dispose();
            }

            // When parsing succeeded the dictionary keys are 1 and 2 for the two user groups;
            // DecimalMessage carries every received report in the zero-padded decimal form built
            // by OnReport.
            var observation = new BloodPressureObservation()
            {
                AllObservations = allObservations,
                ConnectionStatus = this.connectionStatus,
                ConnectionErrorCode = this.connectionErrorCode,
                ErrorMessage = this.errorMessage,
                StackTrace = this.stackTrace,
                DecimalMessage = this.recievedMessage,
            };

            HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + this.connectionStatus.ToString());
            if (this.connectionStatus == ConnectionStatus.Failure)
            {
                HelperMethods.WriteIntoMemoryLog("Error Code : " + this.connectionErrorCode.ToString());
                // On failure the whole decimal log of replies is written out, so the raw exchange
                // up to the failing stage can be inspected.
                HelperMethods.WriteIntoMemoryLog("Received Data : " + this.recievedMessage);
            }

            return observation;
        }

        /// <summary>
        /// Reads the data.
        /// </summary>
        /// <param name="lastPortName">Name of the last port.</param>
        /// <returns>observations got from the device else null if none are got</returns>
        public BloodPressureObservation ReadData(string lastPortName = "")
        {
            // The choice depends only on whether an HID device with the configured identifiers
            // enumerates at this moment; otherwise the serial library is called with the
            // identifier name, the model label and the port used last.
            if (this.checkIfDeviceIsHID())
            {
                return this.ReadDataForHID();
            }
            else
            {
                return CommonMethods.ReadDataFromSerialSupportLib(deviceIdentifierName, "BM58", lastPortName);
            }
        }

        /// <summary>
        /// Checks if HID device is connected.
        /// </summary>
        /// <returns>True if HID Device is connected</returns>
        private bool CheckIfHIDDeviceIsConnected()
        {
            // The hex strings parse to 29702 and 3141; HidDevices.Enumerate matches on those
            // values and only the first match is kept.
            var productIdInt = int.Parse(productId, NumberStyles.HexNumber);
            var vendorIdInt = int.Parse(vendorId, NumberStyles.HexNumber);
            // The found device is disposed as soon as its presence is known, so this check leaves
            // no handle open.
            using (var device = HidDevices.Enumerate(vendorIdInt, productIdInt).FirstOrDefault())
            {
                return device != null;
            }
        }

        /// <summary>
        /// Checks if device is connected.
        /// </summary>
        /// <param name="lastPortName">Name of the last port.</param>
        /// <returns>True if device is connected</returns>
        public bool CheckIfDeviceIsConnected(string lastPortName = "")
        {
            // The HID probe runs first; when it finds a device, CheckIfHIDDeviceIsConnected
            // enumerates a second time through HidDevices directly.
            if (this.checkIfDeviceIsHID())
            {
                return this.CheckIfHIDDeviceIsConnected();
            }
            else
            {
                // The serial check receives string.Empty as its second argument, so unlike
                // ReadData it does not pass lastPortName along.
                DataTransferService dataTransferService = new DataTransferService();
                return dataTransferService.CheckIfBPDeviceIsConnected(deviceIdentifierName, string.Empty);
            }
        }

        /// <summary>
        /// Checks if device is hid or application layer device.
        /// </summary>
        /// <returns>True if device is HID</returns>
        public bool checkIfDeviceIsHID()
        {
            // Uses the same lookup as Initialize; the device returned here is neither opened nor
            // disposed.
            HidDevice device = CommonMethods.EnumrateHIDDevice(vendorId, productId);
            if (device != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shakes the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        private void Shake(HidDevice device)
        {
            try
            {
                // The same retry pattern recurs in the later stages: up to three sends, each
                // followed by one read with an 80 ms timeout and a further 80 ms spin wait,
                // stopping early once a reply has been processed.
                int attempts = 0;
                while (attempts < 3)
                {
                    HelperMethods.WriteIntoMemoryLog("Sending Shake Signal : Attempt : " + (attempts + 1));

                    this.SendMessage(device, BM58SignalType.Shake);
                    // ReadReport's result goes straight into OnReport. A reply with an empty data
                    // array makes the index into byte 0 in ProcessReceivedData throw; OnReport
                    // catches that, responseReceived stays false, and the loop tries again.
                    this.OnReport(device.ReadReport(sleepInterval));

                    DateTime waitStart = DateTime.Now;
                    // This busy loop keeps the thread running for sleepInterval milliseconds,
                    // pacing the device before the reply flag is checked; nothing else runs on
                    // this thread in the meantime.
                    while (waitStart.AddMilliseconds(sleepInterval) > DateTime.Now)
                    {
                    }

                    // SendMessage cleared responseReceived and ProcessReceivedData set it, so true
                    // here means this attempt's reply was processed. For Shake any reply counts,
                    // because the 0x55 check in ProcessReceivedData only logs.
                    if (this.responseReceived)
                    {
                        break;
                    }

                    attempts++;
                }

                // Success is written explicitly even though it was already the status; after three
                // attempts with no reply the stage fails with DataTransferFailure.
                if (this.responseReceived)
                {
                    this.connectionStatus = ConnectionStatus.Success;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Shake : Timeout");
                    this.connectionStatus = ConnectionStatus.Failure;
                    this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and its message and stack trace are kept for the
                // returned observation, which is how every stage records its errors.
                HelperMethods.WriteIntoMemoryLog("Sending Shake Signal");
                HelperMethods.ErrorLog(ex);

                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;

                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Deprecated : ids the confirm.
        /// </summary>
        /// <param name="device">The device.</param>
        private void IdConfirm(HidDevice device)
        {
            // This variant sends all four identity requests back to back and reads only one
            // report. That report is processed as the reply to IDConfirm4, because IDConfirm4 was
            // the last signal sent.
            try
            {
                BM58SignalType userSignal = this.GetIDConfirmSignal(0);
                int attempts = 0;
                while (attempts < 3)
                {
                    HelperMethods.WriteIntoMemoryLog("Sending " + userSignal.ToString() + " : Attempt : " + (attempts + 1));

                    ////Sending All ID Confirm Signal and wait if there is any response or not
                    this.SendMessage(device, BM58SignalType.IDConfirm1);
                    this.SendMessage(device, BM58SignalType.IDConfirm2);
                    this.SendMessage(device, BM58SignalType.IDConfirm3);
                    this.SendMessage(device, BM58SignalType.IDConfirm4);

                    this.OnReport(device.ReadReport(sleepInterval));

                    DateTime waitStart = DateTime.Now;
                    while (waitStart.AddMilliseconds(sleepInterval) > DateTime.Now)
                    {
                    }

                    ////Check if there is response to sent signal, break if there is response else send again
                    if (this.responseReceived)
                    {
                        break;
                    }

                    attempts++;
                }

                ////Stop operation if there is no response or response not matched
                if (this.responseReceived)
                {
                    string asciiName = expectedIDConfirmSignal;
                    HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : DeviceName Recived: " + asciiName);
                    if (asciiName.Equals(this.expectedIDConfirmSignal, StringComparison.InvariantCultureIgnoreCase))
                    {
                        HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : Predefined DeviceName Matched");
                        this.connectionStatus = ConnectionStatus.Success;
                    }
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Id Confirm : Timeout");
                    this.connectionStatus = ConnectionStatus.Failure;
                    this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
                HelperMethods.ErrorLog(ex);

                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;

                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// IDs the confirm1.
        /// </summary>
        /// <param name="device">The device.</param>
        private void IdConfirm1(HidDevice device)
        {
            try
            {
                // sentSignal counts the identity requests answered so far and, through
                // GetIDConfirmSignal, picks the next one: 0 to 3 map to IDConfirm1 to IDConfirm4.
                int sentSignal = 0;
                ////Send All ID Confirm Signal and wait if there is any response or not
                while (sentSignal < 4)
                {
                    BM58SignalType userSignal = this.GetIDConfirmSignal(sentSignal);
                    int attempts = 0;
                    while (attempts < 3)
                    {
                        HelperMethods.WriteIntoMemoryLog("Sending " + userSignal.ToString() + " : Attempt : " + (attempts + 1));

                        // Each reply appends its non-0xF4 bytes to receivedDeviceName, so after
                        // all four requests the list holds the pieces from every reply in order.
                        this.SendMessage(device, userSignal);
                        this.OnReport(device.ReadReport(sleepInterval));

                        DateTime waitStart = DateTime.Now;
                        while (waitStart.AddMilliseconds(sleepInterval) > DateTime.Now)
                        {
                        }

                        if (this.responseReceived)
                        {
                            break;
                        }

                        attempts++;
                    }

                    // A request still unanswered after three tries ends the whole loop;
                    // responseReceived is then false, and the stage fails below without comparing
                    // any name.
                    if (this.responseReceived)
                    {
                        sentSignal++;
                    }
                    else
                    {
                        break;
                    }
                }

                ////Stop operation if there is no response or response not matched
                if (this.responseReceived)
                {
                    // The name is compared without regard to case against the expected identifier.
                    // On a match the status is set to Success explicitly; another name stops the read.
                    string asciiName = HelperMethods.ConvertBytesToString(this.receivedDeviceName.ToArray());
                    HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : DeviceName Recived: " + asciiName);
                    if (asciiName.Equals(this.expectedIDConfirmSignal, StringComparison.InvariantCultureIgnoreCase))
                    {
                        HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : Predefined DeviceName Matched");
                        this.connectionStatus = ConnectionStatus.Success;
                    }
                    else
                    {
                        this.connectionStatus = ConnectionStatus.Failure;
                        this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                    }
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Id Confirm : Timeout");
                    this.connectionStatus = ConnectionStatus.Failure;
                    this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
                HelperMethods.ErrorLog(ex);

                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;

                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Gets the mem count.
        /// </summary>
        /// <param name="device">The device.</param>
        private void GetMemCount(HidDevice device)
        {
            try
            {
                // Any reply counts here; the count itself is taken from byte 0 of the reply inside
                // ProcessReceivedData.
                int attempts = 0;
                while (attempts < 3)
                {
                    HelperMethods.WriteIntoMemoryLog("Sending MemCount Signal : Attempt : " + (attempts + 1));

                    this.SendMessage(device, BM58SignalType.MemCount);
                    this.OnReport(device.ReadReport(sleepInterval));

                    DateTime waitStart = DateTime.Now;
                    while (waitStart.AddMilliseconds(sleepInterval) > DateTime.Now)
                    {
                    }

                    if (this.responseReceived)
                    {
                        break;
                    }

                    attempts++;
                }

                if (this.responseReceived)
                {
                    this.connectionStatus = ConnectionStatus.Success;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("MemCount : Timeout");
                    this.connectionStatus = ConnectionStatus.Failure;
                    this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending MemCount Signal");
                HelperMethods.ErrorLog(ex);

                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;

                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Gets the mem content.
        /// </summary>
        /// <param name="device">The device.</param>
        private void GetMemContent(HidDevice device)
        {
            try
            {
                // Records are requested by number from 1 up to memCount inclusive; for a memCount
                // of 3 the loop sends record numbers 1, 2 and 3 and then ends with sentMemCount at
                // 4.
                int sentMemCount = 1;
                while (!(sentMemCount > this.memCount))
                {
                    int attempts = 0;
                    while (attempts < 3)
                    {
                        HelperMethods.WriteIntoMemoryLog("Sending RecordContent Signal For Mem : " + sentMemCount + "Attempt : " + (attempts + 1));

                        // SendMessage writes the number into byte 2 of the request. Because
                        // memCount came from one byte it is at most 255, so the byte cast keeps it
                        // intact.
                        this.SendMessage(device, BM58SignalType.MemContent, sentMemCount);
                        this.OnReport(device.ReadReport(sleepInterval));

                        DateTime waitStart = DateTime.Now;
                        while (waitStart.AddMilliseconds(sleepInterval) > DateTime.Now)
                        {
                        }

                        if (this.responseReceived)
                        {
                            break;
                        }

                        attempts++;
                    }

                    // A record that gets no reply after three tries stops the loop. The records
                    // already received stay in recordContentSignal, and the stage is marked as
                    // failed below.
                    if (this.responseReceived)
                    {
                        sentMemCount++;
                    }
                    else
                    {
                        break;
                    }
                }

                // When memCount is 0 the loop never runs and this flag still holds the true value
                // left by GetMemCount, so the stage succeeds with no records.
                if (this.responseReceived)
                {
                    this.connectionStatus = ConnectionStatus.Success;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Id Confirm : Timeout");
                    this.connectionStatus = ConnectionStatus.Failure;
                    this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                }
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
                HelperMethods.ErrorLog(ex);

                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;

                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Ends the communication.
        /// </summary>
        /// <param name="device">The device.</param>
        private void EndCommunication(HidDevice device)
        {
            try
            {
                // Two closing signals are sent with an 80 ms spin between them. No reply is read
                // or awaited, so responseReceived is not checked, and the status changes only if a
                // send fails, which SendMessage records itself.
                HelperMethods.WriteIntoMemoryLog("Sending End Communication1 Signal");
                this.SendMessage(device, BM58SignalType.EndCommunication1);

                DateTime waitStart = DateTime.Now;
                while (waitStart.AddMilliseconds(sleepInterval) > DateTime.Now)
                {
                }

                HelperMethods.WriteIntoMemoryLog("Sending End Communication2 Signal");
                this.SendMessage(device, BM58SignalType.EndCommunication2);
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Sending Shake Signal");
                HelperMethods.ErrorLog(ex);

                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;

                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Deprecated : Reads the decimal data of HID.
        /// </summary>
        /// <returns>observations got from the device else null if none are got</returns>
        public BloodPressureObservation ReadDecimalDataOfHID()
        {
            // No device I/O happens here. The observation is a snapshot of the current status,
            // error fields and decimal log with an empty dictionary, and it is logged the same way
            // ReadDataForHID logs its result.
            Dictionary<int, List<BloodPressure>> allObservations = new Dictionary<int, List<BloodPressure>>();
            var observation = new BloodPressureObservation()
            {
                AllObservations = allObservations,
                ConnectionStatus = this.connectionStatus,
                ConnectionErrorCode = this.connectionErrorCode,
                ErrorMessage = this.errorMessage,
                StackTrace = this.stackTrace,
                DecimalMessage = this.recievedMessage,
            };

            HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + this.connectionStatus.ToString());
            if (this.connectionStatus == ConnectionStatus.Failure)
            {
                HelperMethods.WriteIntoMemoryLog("Error Code : " + this.connectionErrorCode.ToString());
                HelperMethods.WriteIntoMemoryLog("Received Data : " + this.recievedMessage);
            }

            return observation;
        }

        /// <summary>
        /// Called when [usb on device arrived].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void usb_OnDeviceArrived(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when [usb on device removed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void usb_OnDeviceRemoved(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when [usb on specified device arrived].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when [usb on specified device removed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when [usb on data recieved].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="DataRecievedEventArgs"/> instance containing the event data.</param>
        private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            try
            {
                // Each byte is written in decimal, padded to three digits and followed by a space:
                // 7 becomes "007 ", 42 becomes "042 " and 200 stays "200 ". One line per data
                // array is appended to recievedMessage.
                string stringData = string.Empty;
                foreach (byte item in args.data)
                {
                    if (item.ToString().Length == 1)
                    {
                        stringData += "00";
                    }

                    if (item.ToString().Length == 2)
                    {
                        stringData += "0";
                    }

                    stringData += item.ToString() + " ";
                }

                this.recievedMessage += stringData + "\r\n";
                // Formats and processes data the same way as OnReport; errors are logged and
                // recorded, but connectionStatus is left unchanged.
                this.ProcessReceivedData(args.data);
            }
            catch (Exception ex)
            {
                HelperMethods.WriteIntoMemoryLog("Error occured while reading data");
                HelperMethods.ErrorLog(ex);
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Processes the received data.
        /// </summary>
        /// <param name="recivedData">The recived data.</param>
        private void ProcessReceivedData(byte[] recivedData)
        {
            // The reply is interpreted according to lastSentSignal, which SendMessage set just
            // before. Each reply must therefore be processed before the next request is sent;
            // otherwise it is read as the answer to a different command.
            string rawResponse = HelperMethods.GetStringFromByte(recivedData);
            HelperMethods.WriteIntoMemoryLog("Rowresponse : " + rawResponse);
            switch (this.lastSentSignal)
            {
                case BM58SignalType.Shake:
                    // Only this value is logged as valid; any other first byte is still accepted
                    // as a reply.
                    if (recivedData[0] == 0x55)
                    {
                        HelperMethods.WriteIntoMemoryLog("Shake : Valid Response");
                    }

                    this.responseReceived = true;
                    break;

                case BM58SignalType.IDConfirm1:
                case BM58SignalType.IDConfirm2:
                case BM58SignalType.IDConfirm3:
                case BM58SignalType.IDConfirm4:
                    string convertedResponse = HelperMethods.ConvertBytesToString(recivedData);
                    string ascii = HelperMethods.GetStringFromByte(recivedData);
                    HelperMethods.WriteIntoMemoryLog(this.lastSentSignal.ToString() + " : Response : RowData \n" + ascii);
                    HelperMethods.WriteIntoMemoryLog(this.lastSentSignal.ToString() + " : Response : \n" + convertedResponse);
                    // Bytes equal to 0xF4 are dropped wherever they appear, and all other bytes
                    // are appended in order, so the identifier is the concatenation of the
                    // non-0xF4 bytes from each reply.
                    for (int i = 0; i < recivedData.Length; i++)
                    {
                        if (recivedData[i] != 0xF4)
                        {
                            this.receivedDeviceName.Add(recivedData[i]);
                        }  
                    }

                    this.responseReceived = true;

                    break;

                case BM58SignalType.MemCount:
                    try
                    {
                        // Any byte converts, so the count ranges from 0 to 255. An empty array
                        // throws on the index into byte 0; the exception is caught below,
                        // responseReceived stays false, and GetMemCount retries.
                        var convertedRecordCount = Convert.ToInt32(recivedData[0]);
                        HelperMethods.WriteIntoMemoryLog("RecordCount : Response - total Record Count : " + convertedRecordCount.ToString());
                        this.memCount = convertedRecordCount;
                        this.responseReceived = true;
                    }
                    catch (Exception ex)
                    {
                        HelperMethods.WriteIntoMemoryLog("Error occured while receiving data");
                        HelperMethods.ErrorLog(ex);
                    }

                    break;

                case BM58SignalType.MemContent:
                    // The whole reply is appended, not only its record bytes.
                    // SeparateMemoryZoneData later reads this list in steps of 8, so the layout of
                    // the accumulated bytes decides where each record starts.
                    for (int i = 0; i < recivedData.Length; i++)
                    {
                        this.recordContentSignal.Add(recivedData[i]);
                    }

                    this.responseReceived = true;
                    break;

                // EndCommunication never reads after sending these signals, so these cases only
                // set the flag.
                case BM58SignalType.EndCommunication1:
                    this.responseReceived = true;
                    break;

                case BM58SignalType.EndCommunication2:
                    this.responseReceived = true;
                    break;
            }
        }

        /// <summary>
        /// function called when receive report event is raised
        /// logs sender, id and timestamp from report
        /// </summary>
        /// <param name="report">report to log</param>
        private void OnReport(HidReport report)
        {
            // Called right after each ReadReport in the stages. Exceptions from formatting or from
            // ProcessReceivedData are absorbed here, so a malformed reply can show up only as
            // responseReceived staying false, plus the recorded error fields.
            try
            {
                string stringData = string.Empty;
                foreach (byte item in report.Data)
                {
                    if (item.ToString().Length == 1)
                    {
                        stringData += "00";
                    }

                    if (item.ToString().Length == 2)
                    {
                        stringData += "0";
                    }

                    stringData += item.ToString() + " ";
                }

                this.recievedMessage += stringData + "\r\n";
                this.ProcessReceivedData(report.Data);
            }
            catch (Exception ex)
            {
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Called when [usb on data send].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void usb_OnDataSend(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns>Initialized HID device</returns>
        /// <exception cref="Exception">if there is error in initialization</exception>
        public HidDevice Initialize()
        {
            try
            {
                // The device is returned even when opening fails, so the caller's using block
                // still disposes it. A status of Failure with DeviceNeedsToBeDetectedAgain then
                // keeps ReadDataForHID from sending anything.
                HelperMethods.WriteIntoMemoryLog("Data transfer started for BM58 HID");
                HidDevice device = CommonMethods.EnumrateHIDDevice(vendorId, productId);

                if (device == null)
                {
                    HelperMethods.WriteIntoMemoryLog("Device not found");
                    this.connectionStatus = ConnectionStatus.Failure;
                    this.connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                }
                else
                {
                    HelperMethods.WriteIntoMemoryLog("Device found and trying to open device to read data");

                    bool isOpen = device.OpenDevice();

                    if (isOpen)
                    {
                        // The attached and removed handlers have empty bodies, so turning on
                        // MonitorDeviceEvents changes none of this class's state.
                        device.Inserted += new HidDevice.InsertedEventHandler(DeviceAttachedHandler);
                        device.Removed += new HidDevice.RemovedEventHandler(DeviceRemovedHandler);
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
                HelperMethods.WriteIntoMemoryLog("Error occured while opening device");
                HelperMethods.ErrorLog(ex);
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;

                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;

                // The error is recorded and then rethrown; ReadDataForHID does not catch it and
                // builds no observation.
                throw;
            }
        }

        /// <summary>
        /// Devices the attached handler.
        /// </summary>
        private static void DeviceAttachedHandler()
        {
        }

        /// <summary>
        /// Devices the removed handler.
        /// </summary>
        private static void DeviceRemovedHandler()
        {
        }

        /// <summary>
        /// function sends message to the device
        /// </summary>
        /// <param name="device">HID device</param>
        /// <param name="signalType">signal type</param>
        /// <param name="memCount">memCount - default - 0</param>
        public void SendMessage(HidDevice device, BM58SignalType signalType, int memCount = 0)
        {
            try
            {
                // Clearing the flag and recording the signal before writing is what lets the stage
                // loops tell this request's reply from an earlier one; ProcessReceivedData reads
                // both fields.
                this.responseReceived = false;
                this.lastSentSignal = signalType;
                switch (signalType)
                {
                    case BM58SignalType.Shake:
                        device.SetOutputReport(ref this.byteSignalShake);
                        break;

                    case BM58SignalType.IDConfirm1:
                        device.SetOutputReport(ref this.byteIdConfirm1);
                        break;

                    case BM58SignalType.IDConfirm2:
                        device.SetOutputReport(ref this.byteIdConfirm2);
                        break;

                    case BM58SignalType.IDConfirm3:
                        device.SetOutputReport(ref this.byteIdConfirm3);
                        break;

                    case BM58SignalType.IDConfirm4:
                        device.SetOutputReport(ref this.byteIdConfirm4);
                        break;

                    case BM58SignalType.MemCount:
                        device.SetOutputReport(ref this.byteMemCount);
                        break;

                    case BM58SignalType.MemContent:
                        // This is the field array itself, not a copy, so byte 2 of byteMemContent
                        // keeps the last record number written. Every other request sends its
                        // field array unchanged.
                        byte[] updatedMemContentSignal = this.byteMemContent;
                        updatedMemContentSignal[2] = (byte)memCount;
                        device.SetOutputReport(ref updatedMemContentSignal);
                        break;

                    case BM58SignalType.EndCommunication1:
                        device.SetOutputReport(ref this.byteEndCommunication1);
                        break;

                    case BM58SignalType.EndCommunication2:
                        device.SetOutputReport(ref this.byteEndCommunication2);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are recorded without being rethrown, so the calling stage goes on to its
                // read and decides the outcome by responseReceived.
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Checkfors the last bit.
        /// </summary>
        /// <param name="byteValue">The byte value.</param>
        /// <returns>True if last bit is present in byte data</returns>
        private bool CheckforLastBit(byte byteValue)
        {
            // Returns true when bit 7 is set: values 128 to 255 give true, and 0 to 127 give
            // false.
            int convertedValue = byteValue;
            if (convertedValue >= 128)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the value excluding last bit.
        /// </summary>
        /// <param name="byteValue">The byte value.</param>
        /// <returns>Value exluding last bit</returns>
        private int GetValueExcludingLastBit(byte byteValue)
        {
            // Clears bit 7: 131 gives 3, and 3 stays 3.
            int convertedValue = byteValue;
            if (convertedValue >= 128)
            {
                return convertedValue - 128;
            }

            return convertedValue;
        }

        /// <summary>
        /// Gets the user group.
        /// </summary>
        /// <param name="byteValue">The byte value.</param>
        /// <returns>User Group</returns>
        private int GetUserGroup(int byteValue)
        {
            // Takes an int but is passed a byte. Values with bit 7 set belong to group 2 and the
            // rest to group 1; for example, 143 gives group 2.
            int convertedValue = byteValue;
            if (convertedValue >= 128)
            {
                return 2;
            }

            return 1;
        }

        /// <summary>
        /// ordinary case - generates data for all records
        /// </summary>
        /// <returns>observations in dictionary</returns>
        private Dictionary<int, List<BloodPressure>> GetGeneratedData()
        {
            // Keys are added only after parsing has finished, so an exception anywhere in
            // SeparateMemoryZoneData returns an empty dictionary with status Failure and
            // FormateDataError. The two values are the instance lists themselves, not copies.
            var observations = new Dictionary<int, List<BloodPressure>>();

            try
            {
                this.SeparateMemoryZoneData();

                observations.Add(1, this.ObservationOfMemoryZone1);
                observations.Add(2, this.ObservationOfMemoryZone2);
            }
            catch (Exception ex)
            {
                this.connectionStatus = ConnectionStatus.Failure;
                this.connectionErrorCode = ConnectionErrorCode.FormateDataError;

                this.errorMessage = ex.Message;
                this.stackTrace = ex.StackTrace;
            }

            return observations;
        }

        /// <summary>
        /// Separates the memory zone data.
        /// </summary>
        private void SeparateMemoryZoneData()
        {
            // Each record is 8 bytes: systolic and diastolic stored minus 25, pulse, month with a
            // flag in bit 7, day with the user group in bit 7, hour, minute, and the year offset
            // from 2000 with a flag in bit 7.
            int year, month, days, hr, min;
            // The loop assumes the list length is a multiple of 8. A trailing partial record makes
            // an index run past Count and throw, and GetGeneratedData turns that into
            // FormateDataError, returning none of the records.
            for (int i = 0; i < this.recordContentSignal.Count; i += 8)
            {
                var measure = new BloodPressure();

                // For example, bytes 95, 55 and 72 give systolic 120, diastolic 80 and pulse 72.
                measure.Systolic = this.recordContentSignal[i] + 25;
                measure.Diastolic = this.recordContentSignal[i + 1] + 25;
                measure.Pulse = this.recordContentSignal[i + 2];

                // A month byte of 131 gives month 3 with bit 7 set, so IsValidSittingPossition
                // becomes false.
                month = this.GetValueExcludingLastBit(this.recordContentSignal[i + 3]);
                measure.IsValidSittingPossition = !this.CheckforLastBit(this.recordContentSignal[i + 3]);

                // A day byte of 143 gives day 15 and, because bit 7 is set, user group 2.
                days = this.GetValueExcludingLastBit(this.recordContentSignal[i + 4]);
                int userGroup = this.GetUserGroup(this.recordContentSignal[i + 4]);

                hr = this.recordContentSignal[i + 5];
                min = this.recordContentSignal[i + 6];

                // The low seven bits are added to 2000. A byte of 152 contributes 24 and has bit 7
                // set, so IsRegularHeartbitDetacted becomes false.
                int convertedYear = this.GetValueExcludingLastBit(this.recordContentSignal[i + 7]);
                year = 2000 + convertedYear;
                measure.IsRegularHeartbitDetacted = !this.CheckforLastBit(this.recordContentSignal[i + 7]);
                // The DateTime constructors throw on an out-of-range month, day, hour or minute,
                // such as a month byte of 0 or 128, and GetGeneratedData records that as
                // FormateDataError.
                measure.Date = new DateTime(year, month, days);
                measure.Time = new DateTime(year, month, days, hr, min, 00);
                // Group 1 records go to ObservationOfMemoryZone1 and group 2 records to
                // ObservationOfMemoryZone2, each list keeping the order in which the records were
                // received.
                if (userGroup == 1)
                    this.ObservationOfMemoryZone1.Add(measure);
                else
                    this.ObservationOfMemoryZone2.Add(measure);
            }
        }

        /// <summary>
        /// Gets the identifier confirm signal.
        /// </summary>
        /// <param name="sentSignal">The sent signal.</param>
        /// <returns>IDCONFIRM signal</returns>
        private BM58SignalType GetIDConfirmSignal(int sentSignal)
        {
            // Maps IdConfirm1's request counter to the request to send; any value outside 0 to 3
            // falls back to IDConfirm1.
            if (sentSignal == 0)
            {
                return BM58SignalType.IDConfirm1;
            }
            else if (sentSignal == 1)
            {
                return BM58SignalType.IDConfirm2;
            }
            else if (sentSignal == 2)
            {
                return BM58SignalType.IDConfirm3;
            }
            else if (sentSignal == 3)
            {
                return BM58SignalType.IDConfirm4;
            }
            else
            {
                return BM58SignalType.IDConfirm1;
            }
        }
    }
}
