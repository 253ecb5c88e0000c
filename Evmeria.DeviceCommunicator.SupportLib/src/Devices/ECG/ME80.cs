/*
 * Talks to an ECG device through a USB HID-to-UART bridge, using native HidUart calls on a device
 * found by vendor and product id. It configures the UART and exchanges 64-byte command packets to
 * read the device configuration, download recordings checked by checksum, change clock and beep
 * settings, or delete stored measurements. Each public operation starts with InitializeConnection
 * and then closes the handle itself, setting devicePointer back to zero. Outcome and error details
 * are kept in shared fields (resultStatus, connectionStatus, connectionErrorCode, errorMessage,
 * stackTrace) rather than returned. Download copies those fields into the ECGObservations it
 * returns.
 */
using static Evmeria.DeviceCommunicator.SerialSupportLib.Enums.Structures;
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using Evmeria.DeviceCommunicator.SupportLib;
using Evmeria.DeviceCommunicator.SupportLib.Devices.ECG;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
using Evmeria.DeviceCommunicator.SupportLib.Measure;
using Evmeria.DeviceCommunicator.UsbSupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Evmeria.DeviceCommunicator.SupportLib.Devices.ECG
{
    using HelperMethods = Evmeria.DeviceCommunicator.SerialSupportLib.Utility.HelperMethods;

    /// <summary>
    /// ECG Mode of ME80 Device
    /// </summary>
    public class ME80 : IECG
    {

        #region Private Declaration

        /// <summary>
        /// Used to store the status of the operation
        /// </summary>
        private int resultStatus;

        /// <summary>
        /// Both ids are parsed as hexadecimal from the string constants below. The same strings are
        /// parsed again in CheckIfDeviceIsConnected for the managed HID enumeration.
        /// </summary>
        private ushort vId = Convert.ToUInt16(vendorId, 16);
        private const string productId = "EA80";
        private const string vendorId = "10C4";
        private ushort pId = Convert.ToUInt16(productId, 16);
        private string errorMessage = string.Empty;
        private string stackTrace = string.Empty;
        /// <summary>
        /// Requested UART settings. SetUARTConfiguration reads the configuration back into the out_
        /// fields and compares each one with these values, so any change here must be a value the
        /// bridge reports back unchanged.
        /// </summary>
        private uint baudrate = 230400;
        private byte data_Bits = 3;
        private byte parity = 0;
        private byte stop_Bits = 0;
        private byte flow_Control = 0;
        /// <summary>
        /// Byte count passed to every write. Each buffer built in this class is 64 bytes long.
        /// </summary>
        private uint writeLength = 64;
        /// <summary>
        /// Used to Set the Response Timeout
        /// </summary>
        private uint deviceTimeOut = 2000;
        /// <summary>
        /// Used to set the time used to Perform Read Operation from the device
        /// </summary>
        private uint deviceReadTimeOut = 2000;
        /// <summary>
        /// Used to set the time used to Perform Write Operation from the device
        /// </summary>
        private uint deviceWriteTimeOut = 2000;
        /// <summary>
        /// Used to store the status of the device connection
        /// </summary>
        private ConnectionStatus connectionStatus;
        /// <summary>
        /// Used to store the errorcode of the connection
        /// </summary>
        private ConnectionErrorCode connectionErrorCode;
        /// <summary>
        /// Used to store the Handle of the connected device; zero once it is closed
        /// </summary>
        private IntPtr devicePointer;
        /// <summary>
        /// These fields receive the read-back UART configuration. They are used only for the
        /// comparison in SetUARTConfiguration.
        /// </summary>
        private uint outbaudrate;
        private byte out_data_Bits;
        private byte out_parity;
        private byte out_stop_Bits;
        private byte out_flow_Control;
        /// <summary>
        /// Shared request structure. Some methods create it fresh and others change it in place, so
        /// fields set by an earlier call can remain.
        /// </summary>
        private RequestData usbRequest;
        /// <summary>
        /// Filled by the configuration read. Its TotalSize and SamplingRate size the download, and
        /// its DeviceID is copied into the settings packet.
        /// </summary>
        private ECGConfigData ecgConfigurationData;
        /// <summary>
        /// Used to store the data downloaded from device
        /// </summary>
        private List<ECGMeasurement> ecgMeasurements = new List<ECGMeasurement>();
        #endregion
        #region Public Methods

        /// <summary>
        /// Used to download the measurements from device ECG Mode
        /// </summary>
        /// <returns></returns>
        public ECGObservations Download()
        {
            // A new list per call keeps one download's results out of the next. errorMessage and
            // stackTrace are not reset here, so they can still hold text from an earlier call on
            // this instance.
            ecgMeasurements = new List<ECGMeasurement>();
            InitializeConnection();

            if (connectionStatus == ConnectionStatus.Success)
            {
                // The configuration must be read before the data download, because
                // DownLoadDataFromDevice divides its TotalSize to get the number of blocks.
                ecgConfigurationData = DownLoadConfigurationDataFromDevice();
                DownLoadDataFromDevice();
                // StopDownload also closes the handle, so the device stays open only for this
                // block.
                StopDownload();
            }

            // The status is read after the download, so failures found during block reads or
            // checksum checks show up here even though the open succeeded.
            ECGObservations installers = new ECGObservations
            {
                ECGMeasurements = ecgMeasurements,
                ConnectionStatus = connectionStatus,
                ConnectionErrorCode = connectionErrorCode,
                ErrorMessage = errorMessage,
                StackTrace = stackTrace
            };

            HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + connectionStatus.ToString());
            if (connectionStatus == ConnectionStatus.Failure)
                HelperMethods.WriteIntoMemoryLog("Error Code : " + connectionErrorCode.ToString());

            return installers;
        }

        /// <summary>
        /// Used to Download Configuration Settings From Device
        /// </summary>
        /// <returns></returns>
        public ECGConfigData DownLoadConfigurationSettings()
        {
            InitializeConnection();

            ECGConfigData deviceSettings = DownLoadConfigurationDataFromDevice();

            // The handle is closed even if the open failed. The handle is then zero, and setting
            // it to zero again keeps the next InitializeConnection enumerating.
            HIDUARTNativeMethods.HidUart_Close(devicePointer);
            devicePointer = IntPtr.Zero;

            return deviceSettings;
        }

        /// <summary>
        /// Used to Check whether the device is connected
        /// </summary>
        /// <returns></returns>
        public bool CheckIfDeviceIsConnected()
        {
            // Parses the same hex constants for the managed enumeration. No UART handle is opened,
            // and the enumerated device is disposed by the using block.
            int _productId = int.Parse(productId, System.Globalization.NumberStyles.HexNumber);
            int _vendorId = int.Parse(vendorId, System.Globalization.NumberStyles.HexNumber);
            using (HidDevice hidDevice = Evmeria.DeviceCommunicator.UsbSupportLib.HidDevices.Enumerate(_vendorId, new[] { _productId }).FirstOrDefault())
            {
                return hidDevice != null;
            }
        }

        /// <summary>
        /// Used to change the settings of the ECG Device
        /// </summary>
        /// <param name="deviceSettings"></param>
        /// <returns></returns>
        public void ChangeDeviceSettings(ECGDeviceSettings deviceSettings)
        {
            InitializeConnection();

            // The fresh configuration supplies the DeviceID bytes written at offsets 15 to 18 of
            // the settings packet.
            ecgConfigurationData = DownLoadConfigurationDataFromDevice();

            if (connectionStatus == ConnectionStatus.Success)
            {
                usbRequest.PacketSize = 22;
                usbRequest.CommandCode = 33;
                usbRequest.CommandZero = 0;
                usbRequest.ReadWriteCmd = 87;

                byte[] sendBuffer = new byte[64];
                // ConvertRequestToBytes replaces the empty array. The copy below assumes its
                // result holds at least 64 bytes.
                sendBuffer = HelperMethods.ConvertRequestToBytes(usbRequest);

                byte[] databuffer = new byte[64];
                Array.Copy(sendBuffer, databuffer, 64);
                // Header bytes from offset 4 onward are overwritten with fixed values after the
                // request bytes are copied, so they take the place of whatever the request
                // produced there.
                databuffer[4] = 0x64;
                databuffer[5] = 0x3C;
                databuffer[6] = 0x02;
                databuffer[7] = 0x01;
                databuffer[8] = 00;

                // The year goes into one byte as its offset from 2000, and the other date fields
                // go in as they are.
                databuffer[9] = (byte)(deviceSettings.DeviceTime.Year % 2000);//year
                databuffer[10] = (byte)deviceSettings.DeviceTime.Month;//month
                databuffer[11] = (byte)deviceSettings.DeviceTime.Day;//day
                databuffer[12] = (byte)deviceSettings.DeviceTime.Hour;//hour
                databuffer[13] = (byte)deviceSettings.DeviceTime.Minute;//minute
                databuffer[14] = (byte)deviceSettings.DeviceTime.Second;//second
                Array.Copy(ecgConfigurationData.DeviceID, 0, databuffer, 15, 4);
                databuffer[19] = Convert.ToByte(0x90);
                databuffer[20] = Convert.ToByte(8);
                databuffer[21] = Convert.ToByte(deviceSettings.BtnBeep);
                databuffer[22] = Convert.ToByte(deviceSettings.HeartbeatBeep);

                // The packet is only written. No reply is read, so a device-side rejection is not
                // seen here.
                SendData(databuffer, writeLength);

                HIDUARTNativeMethods.HidUart_Close(devicePointer);
                devicePointer = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Used to Delete all the measurements from the device
        /// </summary>
        /// <returns></returns>
        public void DeleteMeasurementsFromDevice()
        {
            InitializeConnection();

            if (connectionStatus == ConnectionStatus.Success)
            {
                usbRequest = new RequestData();
                usbRequest.PacketSize = 3;
                usbRequest.CommandCode = 17;
                usbRequest.CommandZero = 0;
                usbRequest.ReadWriteCmd = 87;
                // CommandData is written through a pinned pointer, which suggests a fixed-size
                // buffer inside the struct. Only its first byte is set.
                unsafe
                {
                    fixed (byte* ptr = usbRequest.CommandData)
                    {
                        *ptr = 57;
                    }
                }
                byte[] sendBuffer = new byte[64];
                sendBuffer = HelperMethods.ConvertRequestToBytes(usbRequest);

                // As with the settings change, the delete command is sent without reading a reply.
                SendData(sendBuffer, writeLength);

                HIDUARTNativeMethods.HidUart_Close(devicePointer);
                devicePointer = IntPtr.Zero;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Used to Establish Connection Between Device and Software
        /// </summary>
        private void InitializeConnection()
        {
            try
            {
                Int32 iscurrentdeviceOpen = 0;//This to Check Whether Device is already Opened or not
                uint noOfDevices = 0;
                // If a handle is still held, enumeration is skipped and the earlier
                // connectionStatus decides whether configuration runs again.
                if (devicePointer == IntPtr.Zero)
                {
                    // Devices are only enumerated when no handle is held yet. Every close clears
                    // the handle, so a later call on the same instance opens the device again.
                    if (HIDUARTNativeMethods.HidUart_GetNumDevices(ref noOfDevices, vId, pId) == (int)NativeResult.SUCCESS && devicePointer == IntPtr.Zero)
                    {
                        for (uint index = 0; index < noOfDevices; index++)
                        {
                            // An open is tried only when the IsOpened query on the current handle
                            // does not return success. The first index that opens successfully
                            // ends the loop.
                            if (HIDUARTNativeMethods.HidUart_IsOpened(devicePointer, ref iscurrentdeviceOpen) != (int)NativeResult.SUCCESS)
                            {
                                resultStatus = HIDUARTNativeMethods.HidUart_Open(ref devicePointer, index, vId, pId);

                                if (resultStatus == (int)NativeResult.SUCCESS)
                                {
                                    connectionStatus = ConnectionStatus.Success;
                                    break;
                                }
                                else
                                {
                                    HelperMethods.WriteIntoMemoryLog("Device not found");
                                    connectionStatus = ConnectionStatus.Failure;
                                    connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                                }
                            }
                        }
                    }
                }

                // This covers zero devices, and every index being skipped or failing, with the
                // same NoDeviceDetected result.
                if (devicePointer == IntPtr.Zero)
                {
                    HelperMethods.WriteIntoMemoryLog("Device not found");
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
                }

                if (connectionStatus == ConnectionStatus.Success)
                {
                    // SetUARTConfiguration relies on resultStatus still holding the successful
                    // open result. If configuration fails it clears the handle and sets Failure,
                    // but InitializeRead still runs because the status was checked beforehand.
                    SetUARTConfiguration();
                    InitializeRead();
                }
            }
            catch (Exception ex)
            {
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = ex.Message;
                stackTrace = ex.StackTrace;
                // The failure details are recorded before rethrowing, so a caller that catches the
                // exception can still read them from this instance.
                throw;
            }
        }
        /// <summary>
        /// Used to prepare the device for reading
        /// </summary>
        private void InitializeRead()
        {
            // Sends a 64-byte buffer holding the values 0 to 63 in order. The reply is not read.
            byte[] readbuffer = new byte[64];
            for (int z = 0; z < 64; z++) readbuffer[z] = (byte)z;
            SendData(readbuffer, writeLength);
        }
        /// <summary>
        /// Used to Set Connection Configuration of Device with Software
        /// </summary>
        private void SetUARTConfiguration()
        {
            // Each step runs only if the previous one succeeded. The configuration is read back
            // and compared field by field, and any mismatch becomes INVALID_UART_CONFIG. Any
            // failure closes the handle and fails the connection.
            if (resultStatus == (int)NativeResult.SUCCESS)
                resultStatus = HIDUARTNativeMethods.HidUart_SetUartConfig(devicePointer, baudrate, data_Bits, parity, stop_Bits, flow_Control);

            // When the read-back call itself fails, resultStatus keeps that failure code and no
            // comparison is made.
            if (resultStatus == (int)NativeResult.SUCCESS)
            {
                resultStatus = HIDUARTNativeMethods.HidUart_GetUartConfig(devicePointer, ref outbaudrate, ref out_data_Bits, ref out_parity, ref out_stop_Bits, ref out_flow_Control);
                if (resultStatus == (int)NativeResult.SUCCESS)

                    if (outbaudrate != baudrate || out_data_Bits != data_Bits || out_parity != parity || out_stop_Bits != stop_Bits || out_flow_Control != flow_Control)
                    {
                        resultStatus = (int)NativeResult.INVALID_UART_CONFIG;
                    }
            }
            // The configured read and write timeouts last only until the next ReadUSBData or
            // SendData, which set their own.
            if (resultStatus == (int)NativeResult.SUCCESS)
                resultStatus = HIDUARTNativeMethods.HidUart_SetTimeouts(devicePointer, deviceReadTimeOut, deviceWriteTimeOut);
            if (resultStatus != (int)NativeResult.SUCCESS)
            {
                HIDUARTNativeMethods.HidUart_Close(devicePointer);
                devicePointer = IntPtr.Zero;
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
            }
        }
        /// <summary>
        /// Used to Read Data from Device
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="TimeOut"></param>
        private void ReadUSBData(byte[] buffer, uint TimeOut)
        {
            uint bytesreceived = 0;

            // This check reads resultStatus from the last native open or configuration step, not
            // from the last read.
            if (resultStatus == (int)NativeResult.INVALID_HANDLE)
                return;

            // Pending I/O is cancelled before the timeouts for this read are set. The 500 is the
            // write timeout used while reading.
            HIDUARTNativeMethods.HidUart_CancelIo(devicePointer);

            HIDUARTNativeMethods.HidUart_SetTimeouts(devicePointer, TimeOut, 500);

            uint bytestoread = (uint)buffer.Length;

            // Loops until the whole buffer is filled. For a 256-byte buffer, a first read of 100
            // bytes lands at offset 0, leaving 156, and the next read is copied to 256 − 156 =
            // 100.
            while (bytestoread != 0)
            {
                byte[] chunk = new byte[bytestoread];
                int readstatus = HIDUARTNativeMethods.HidUart_Read(devicePointer, chunk, bytestoread, ref bytesreceived);
                // A partial read lands after the bytes already read.
                Array.Copy(chunk, 0, buffer, buffer.Length - bytestoread, bytesreceived);
                // A failed or empty read closes the device and marks the connection as failed, and
                // later reads in the same download also fail.
                if (readstatus != (int)NativeResult.SUCCESS || bytesreceived == 0)
                {
                    HIDUARTNativeMethods.HidUart_Close(devicePointer);
                    devicePointer = IntPtr.Zero;
                    connectionStatus = ConnectionStatus.Failure;
                    return;
                }
                bytestoread -= bytesreceived;
            }
        }
        /// <summary>
        /// Used to Send Data to Device
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private uint SendData(byte[] buffer, uint length)
        {
            try
            {
                uint byteswritten = 0;

                if (resultStatus == (int)NativeResult.INVALID_HANDLE)
                    return 0;

                // Buffers are flushed before each write, so unread input from an earlier exchange
                // is dropped before the next command.
                HIDUARTNativeMethods.HidUart_FlushBuffers(devicePointer, 1, 1);
                // Read timeout zero, write timeout deviceWriteTimeOut.
                HIDUARTNativeMethods.HidUart_SetTimeouts(devicePointer, 0, deviceWriteTimeOut);

                // Returns 0 on a failed write without changing connectionStatus. Only an exception
                // marks the connection as failed.
                if (HIDUARTNativeMethods.HidUart_Write(devicePointer, buffer, length, ref byteswritten) != (int)HID_UART_STATUS.HID_UART_SUCCESS)
                    return 0;

                return byteswritten;
            }
            catch (Exception e)
            {
                HelperMethods.WriteIntoMemoryLog("Error occured while Sending data");
                HelperMethods.ErrorLog(e);
                connectionStatus = ConnectionStatus.Failure;
                connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                errorMessage = e.Message;
                stackTrace = e.StackTrace;
                return 0;
            }
        }

        /// <summary>
        /// Used to Download Configuration Data from the device
        /// </summary>
        /// <returns></returns>
        private ECGConfigData DownLoadConfigurationDataFromDevice()
        {
            if (connectionStatus == ConnectionStatus.Success)
            {
                // Waits half a second before the configuration request, which comes right after
                // the open and initial write.
                Thread.Sleep(500);
                // A fresh request, so no command byte of an earlier call on this instance is sent.
                usbRequest = new RequestData();
                usbRequest.PacketSize = 3;
                usbRequest.CommandCode = 32;
                usbRequest.CommandZero = 0;
                usbRequest.ReadWriteCmd = 82;
                byte[] sendBuffer = new byte[64];
                sendBuffer = HelperMethods.ConvertRequestToBytes(usbRequest);
                SendData(sendBuffer, writeLength);
                byte[] readBuffer = new byte[256];
                // The configuration reply is read into 256 bytes with twice the normal timeout.
                ReadUSBData(readBuffer, this.deviceTimeOut * 2);
                var settings = new ECGConfigData(readBuffer);
                return settings;
            }
            // Null is returned only when the connection is not Success on entry. A read that fails
            // later still yields an ECGConfigData built from the partly filled buffer.
            return null;
        }
        /// <summary>
        /// Used to download measurement Data from the device
        /// </summary>
        private void DownLoadDataFromDevice()
        {
            uint noOfMemoryBlocks = 0;

            // A TotalSize that is not a multiple of 17408, or a SamplingRate of zero, leaves zero
            // blocks, so nothing is downloaded. For example, TotalSize 34816 with SamplingRate 256
            // gives 34816 / (256 × 68) = 2 blocks.
            if (ecgConfigurationData.TotalSize % 17408 == 0)
            {
                if (ecgConfigurationData.SamplingRate > 0)
                    noOfMemoryBlocks = (uint)(ecgConfigurationData.TotalSize / (ecgConfigurationData.SamplingRate * 68));
            }

            for (uint index = 0; index < noOfMemoryBlocks; index++)
            {
                // The checksum adds bytes into a ushort, so the sum wraps modulo 65536. It must
                // match the device's value after every header, sample and info byte of the block
                // is added.
                ushort chksum = new ushort();
                usbRequest.PacketSize = 4;
                usbRequest.CommandCode = 25;
                usbRequest.CommandZero = 0;
                usbRequest.ReadWriteCmd = 82;

                // The first block request carries a different command byte from the ones that
                // follow.
                if (index == 0)
                {
                    unsafe
                    {
                        fixed (byte* ptr = usbRequest.CommandData)
                        {
                            *ptr = 56;
                        }
                    }
                }
                else
                {
                    unsafe
                    {
                        fixed (byte* ptr = usbRequest.CommandData)
                        {
                            *ptr = 57;
                        }
                    }
                }

                byte[] sendBuffer = new byte[64];
                sendBuffer = HelperMethods.ConvertRequestToBytes(usbRequest);
                SendData(sendBuffer, writeLength);

                byte[] readBuffer = new byte[256];

                ReadUSBData(readBuffer, this.deviceTimeOut);
                ECGMeasurement measurement = new ECGMeasurement(readBuffer);

                // The size from the block header is checked before anything is kept. It must fit
                // within the configured total and the measurement's RawData array, and it must be
                // even because samples are read two bytes at a time. A bad header stops the whole
                // download.
                if (measurement.TotalSize > ecgConfigurationData.TotalSize
                    || measurement.TotalSize > (uint)measurement.RawData.Length
                    || measurement.TotalSize % 2 != 0)
                {
                    connectionStatus = ConnectionStatus.Failure;
                    connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
                    break;
                }

                // The measurement is added before its samples are read. RawData is filled in place
                // below, so the list entry gets the samples.
                ecgMeasurements.Add(measurement);

                for (int i = 0; i < 256; i++) chksum += readBuffer[i];

                uint measurement_size = measurement.TotalSize;
                int measurement_loop = 0;
                byte[] readBigBuffer = new byte[(int)measurement_size];

                for (int i = 0; i < (int)measurement_size; i++) readBigBuffer[i] = (Byte)0;
                byte[] readBuffer_1 = new byte[2];

                while (measurement_loop < (int)measurement_size)
                {
                    // Each sample is read as two bytes and reversed before storing, which swaps
                    // its byte order. Reversing does not change the sum added to the checksum.
                    this.ReadUSBData(readBuffer_1, deviceTimeOut);
                    Array.Reverse(readBuffer_1);
                    Array.Copy(readBuffer_1, 0, readBigBuffer, measurement_loop, 2);
                    measurement_loop += 2;
                    chksum += (ushort)(readBuffer_1[1] + readBuffer_1[0]);
                }

                // Only measurement_size bytes are copied, so any RawData past that point keeps its
                // earlier contents.
                Array.Copy(readBigBuffer, measurement.RawData, readBigBuffer.Length);

                int loop = 0;
                // After the samples, 11 blocks of 256 bytes are read and counted only in the
                // checksum.
                int info_size = 11 * 256;
                byte[] readBuffer2 = new byte[256];
                byte[] readBig2Buffer = new byte[info_size];

                while (loop < info_size)
                {
                    this.ReadUSBData(readBuffer2, deviceTimeOut);
                    Array.Copy(readBuffer2, 0, readBig2Buffer, loop, 256);
                    loop += 256;
                }

                for (int i = 0; i < info_size; i++) chksum += readBig2Buffer[i];

                byte[] buffer3 = new byte[64];
                // A 64-byte trailer follows, and its first two bytes hold the device checksum.
                this.ReadUSBData(buffer3, deviceTimeOut);
                ushort checksum = HelperMethods.ConvertBytesToUint16(buffer3.Take(2).ToArray());

                // A mismatch marks Failure but keeps the measurement and goes on to the next
                // block.
                if (checksum != chksum)
                    connectionStatus = ConnectionStatus.Failure;
            }
        }

        /// <summary>
        /// Used to Stop measurement operation
        /// </summary>
        private void StopDownload()
        {
            // A fresh request with its own command byte ends the download session.
            usbRequest = new RequestData();
            usbRequest.PacketSize = 4;
            usbRequest.CommandCode = 25;
            usbRequest.CommandZero = 0;
            usbRequest.ReadWriteCmd = 82;
            unsafe
            {
                fixed (byte* ptr = usbRequest.CommandData)
                {
                    *ptr = 22;
                }
            }
            byte[] sendBuffer = new byte[64];
            sendBuffer = HelperMethods.ConvertRequestToBytes(usbRequest);
            // The stop command is sent without reading a reply. The handle is then closed whether
            // or not the download succeeded.
            SendData(sendBuffer, writeLength);
            HIDUARTNativeMethods.HidUart_Close(devicePointer);
            devicePointer = IntPtr.Zero;
        }
        #endregion
    }
}
