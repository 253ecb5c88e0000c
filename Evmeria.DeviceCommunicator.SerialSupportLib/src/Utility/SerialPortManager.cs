using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Utility
{
    /// <summary>
    /// One serial port at 9600 baud, 8 data bits, no parity, one stop bit, no handshake. It reads
    /// the answers itself, since Mono's SerialPort raises no DataReceived.
    /// </summary>
    public class SerialPortManager : IDisposable
    {
        private readonly SerialPort port;

        public SerialPortManager(string portName)
        {
            port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One) { Handshake = Handshake.None };
        }

        public string PortName
        {
            get { return port.PortName; }
        }

        public void Open()
        {
            port.Open();
            port.DiscardInBuffer();
        }

        public void Send(byte[] data)
        {
            port.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads count bytes; null when they have not all come within the timeout.
        /// </summary>
        public byte[] Read(int count, int timeoutInMilliSeconds)
        {
            var received = new List<byte>();
            DateTime end = DateTime.Now.AddMilliseconds(timeoutInMilliSeconds);
            port.ReadTimeout = Math.Max(1, timeoutInMilliSeconds);
            while (received.Count < count && DateTime.Now < end)
            {
                try
                {
                    received.Add((byte)port.ReadByte());
                }
                catch (TimeoutException)
                {
                }
            }

            return received.Count == count ? received.ToArray() : null;
        }

        public void Dispose()
        {
            port.Dispose();
        }
    }
}
