// Stand-in, not the product: the members the device classes call of the maker's USB HID library,
// the MA101 bridge and the HID-to-UART bridge, answered by the scripted device (ScriptedDevice.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Evmeria.DeviceCommunicator.Scripted;

namespace Evmeria.DeviceCommunicator.UsbSupportLib
{
    public class HidReport
    {
        public HidReport(byte[] data)
        {
            Data = data ?? new byte[0];
        }

        /// <summary>
        /// The report's bytes after the report ID; empty when the device sent nothing.
        /// </summary>
        public byte[] Data { get; private set; }
    }

    public class HidDevice : IDisposable
    {
        public delegate void InsertedEventHandler();
        public delegate void RemovedEventHandler();

        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;

        private readonly ScriptedDevice device;

        internal HidDevice(ScriptedDevice device)
        {
            this.device = device;
        }

        public bool MonitorDeviceEvents { get; set; }

        public bool OpenDevice()
        {
            return true;
        }

        public void CloseDevice()
        {
        }

        public void Dispose()
        {
        }

        public HidReport ReadReport()
        {
            return new HidReport(device.Read());
        }

        public HidReport ReadReport(int timeout)
        {
            return ReadReport();
        }

        public bool SetOutputReport(ref byte[] data)
        {
            return device.Write(data, data.Length);
        }

        public bool SetFeature(ref byte[] data)
        {
            return device.Write(data, data.Length);
        }

        /// <summary>
        /// Asks for the input report whose ID is data[0]; the answer, ID first, is copied into data.
        /// </summary>
        public bool GetInputReport(ref byte[] data)
        {
            device.Write(data, 1);
            byte[] answer = device.Read();
            if (answer == null)
            {
                return false;
            }

            Array.Copy(answer, data, Math.Min(answer.Length, data.Length));
            return true;
        }
    }

    public static class HidDevices
    {
        public static IEnumerable<HidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            return productIds.Select(productId => ScriptedDevice.Find(vendorId, productId))
                .Where(device => device != null).Select(device => new HidDevice(device)).ToList();
        }
    }

    public class MwBridge
    {
        public ushort VID { get; set; }
        public ushort PID { get; set; }
        internal ScriptedDevice Device;
    }

    /// <summary>
    /// The MA101 USB bridge: 0 is success.
    /// </summary>
    public static class BridgeMini
    {
        public static uint MA101_ConnectBridge(MwBridge bridge, int port)
        {
            bridge.Device = ScriptedDevice.Find(bridge.VID, bridge.PID);
            return bridge.Device != null ? 0u : 1u;
        }

        public static uint MA101_GetPortStatus(MwBridge bridge, byte[] status)
        {
            return bridge.Device != null ? 0u : 1u;
        }

        public static uint MA101_GetMode(MwBridge bridge, byte[] mode)
        {
            return MA101_GetPortStatus(bridge, mode);
        }

        public static uint MA101_SetMode(MwBridge bridge, byte[] mode, int length)
        {
            return MA101_GetPortStatus(bridge, mode);
        }

        public static uint MA101_WriteData(MwBridge bridge, byte[] data, int length, ref uint written)
        {
            if (bridge.Device == null)
            {
                return 1;
            }

            bridge.Device.Write(data, length);
            written = (uint)length;
            return 0;
        }

        public static uint MA101_ReadData(MwBridge bridge, byte[] data, int length, ref uint read)
        {
            byte[] answer = bridge.Device?.Read();
            read = answer == null ? 0 : (uint)Math.Min(answer.Length, length);
            if (answer == null)
            {
                return 1;
            }

            Array.Copy(answer, data, read);
            return 0;
        }

        public static uint MA101_DisconnectBridge(MwBridge bridge)
        {
            bridge.Device = null;
            return 0;
        }
    }

    public enum HID_UART_STATUS
    {
        HID_UART_SUCCESS = 0x00,
        HID_UART_DEVICE_NOT_FOUND = 0x01,
        HID_UART_INVALID_HANDLE = 0x02,
        HID_UART_READ_TIMED_OUT = 0x12
    }

    /// <summary>
    /// The HID-to-UART bridge: a device handle stands for a scripted device whose answers are read as one byte stream.
    /// </summary>
    public static class HIDUARTNativeMethods
    {
        private class Uart
        {
            public ScriptedDevice Device;
            public readonly List<byte> Received = new List<byte>();
            public uint BaudRate;
            public byte DataBits, Parity, StopBits, FlowControl;
        }

        /// <summary>
        /// The open devices by handle; a closed handle is no longer here, so it is an invalid handle.
        /// </summary>
        private static readonly Dictionary<IntPtr, Uart> Opened = new Dictionary<IntPtr, Uart>();
        private static int lastHandle;

        private static Uart Get(IntPtr device)
        {
            Uart uart;
            Opened.TryGetValue(device, out uart);
            return uart;
        }

        public static int HidUart_GetNumDevices(ref uint numDevices, ushort vid, ushort pid)
        {
            numDevices = ScriptedDevice.Find(vid, pid) != null ? 1u : 0u;
            return (int)HID_UART_STATUS.HID_UART_SUCCESS;
        }

        public static int HidUart_IsOpened(IntPtr device, ref int opened)
        {
            opened = Get(device) != null ? 1 : 0;
            return (int)(opened == 1 ? HID_UART_STATUS.HID_UART_SUCCESS : HID_UART_STATUS.HID_UART_INVALID_HANDLE);
        }

        public static int HidUart_Open(ref IntPtr device, uint deviceNum, ushort vid, ushort pid)
        {
            ScriptedDevice found = ScriptedDevice.Find(vid, pid);
            if (found == null || deviceNum != 0)
            {
                return (int)HID_UART_STATUS.HID_UART_DEVICE_NOT_FOUND;
            }

            device = new IntPtr(++lastHandle);
            Opened[device] = new Uart { Device = found };
            return (int)HID_UART_STATUS.HID_UART_SUCCESS;
        }

        public static int HidUart_Close(IntPtr device)
        {
            return (int)(Opened.Remove(device) ? HID_UART_STATUS.HID_UART_SUCCESS : HID_UART_STATUS.HID_UART_INVALID_HANDLE);
        }

        public static int HidUart_SetUartConfig(IntPtr device, uint baudRate, byte dataBits, byte parity, byte stopBits, byte flowControl)
        {
            Uart uart = Get(device);
            if (uart == null)
            {
                return (int)HID_UART_STATUS.HID_UART_INVALID_HANDLE;
            }

            uart.BaudRate = baudRate;
            uart.DataBits = dataBits;
            uart.Parity = parity;
            uart.StopBits = stopBits;
            uart.FlowControl = flowControl;
            return (int)HID_UART_STATUS.HID_UART_SUCCESS;
        }

        public static int HidUart_GetUartConfig(IntPtr device, ref uint baudRate, ref byte dataBits, ref byte parity, ref byte stopBits, ref byte flowControl)
        {
            Uart uart = Get(device);
            if (uart == null)
            {
                return (int)HID_UART_STATUS.HID_UART_INVALID_HANDLE;
            }

            baudRate = uart.BaudRate;
            dataBits = uart.DataBits;
            parity = uart.Parity;
            stopBits = uart.StopBits;
            flowControl = uart.FlowControl;
            return (int)HID_UART_STATUS.HID_UART_SUCCESS;
        }

        /// <summary>
        /// Both timeouts are ignored, and only the handle is checked; the real HID-to-UART library
        /// stores them and makes HidUart_Read and HidUart_Write wait up to that long.
        /// </summary>
        public static int HidUart_SetTimeouts(IntPtr device, uint readTimeout, uint writeTimeout)
        {
            return (int)(Get(device) != null ? HID_UART_STATUS.HID_UART_SUCCESS : HID_UART_STATUS.HID_UART_INVALID_HANDLE);
        }

        /// <summary>
        /// Only the handle is checked here, whereas the real call cancels reads and writes still
        /// pending on the device.
        /// </summary>
        public static int HidUart_CancelIo(IntPtr device)
        {
            return HidUart_SetTimeouts(device, 0, 0);
        }

        /// <summary>
        /// Drops what the device sent and nobody read.
        /// </summary>
        public static int HidUart_FlushBuffers(IntPtr device, int flushTransmit, int flushReceive)
        {
            Uart uart = Get(device);
            if (uart == null)
            {
                return (int)HID_UART_STATUS.HID_UART_INVALID_HANDLE;
            }

            // flushTransmit is ignored, because writes reach the scripted device at once; in the
            // real library it empties the transmit buffer.
            if (flushReceive != 0)
            {
                uart.Received.Clear();
                while (uart.Device.Read() != null)
                {
                }
            }

            return (int)HID_UART_STATUS.HID_UART_SUCCESS;
        }

        public static int HidUart_Write(IntPtr device, byte[] buffer, uint numBytesToWrite, ref uint numBytesWritten)
        {
            Uart uart = Get(device);
            if (uart == null)
            {
                return (int)HID_UART_STATUS.HID_UART_INVALID_HANDLE;
            }

            uart.Device.Write(buffer, (int)numBytesToWrite);
            numBytesWritten = numBytesToWrite;
            return (int)HID_UART_STATUS.HID_UART_SUCCESS;
        }

        /// <summary>
        /// Reads up to numBytesToRead bytes; fewer, with READ_TIMED_OUT, when the device sends no more.
        /// </summary>
        public static int HidUart_Read(IntPtr device, byte[] buffer, uint numBytesToRead, ref uint numBytesRead)
        {
            Uart uart = Get(device);
            if (uart == null)
            {
                return (int)HID_UART_STATUS.HID_UART_INVALID_HANDLE;
            }

            // Unlike the real library, which waits up to the read timeout for more bytes, this
            // stops as soon as the script has no more answers and returns READ_TIMED_OUT at once.
            for (byte[] answer; uart.Received.Count < numBytesToRead && (answer = uart.Device.Read()) != null;)
            {
                uart.Received.AddRange(answer);
            }

            numBytesRead = (uint)Math.Min(numBytesToRead, uart.Received.Count);
            uart.Received.CopyTo(0, buffer, 0, (int)numBytesRead);
            uart.Received.RemoveRange(0, (int)numBytesRead);
            return (int)(numBytesRead == numBytesToRead ? HID_UART_STATUS.HID_UART_SUCCESS : HID_UART_STATUS.HID_UART_READ_TIMED_OUT);
        }
    }
}
