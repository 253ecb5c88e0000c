// Stand-in, not the product: the members BM75 and its neighbours call of the maker's BM70 USB
// library, answered by the scripted device (ScriptedDevice.cs).
using System;
using Evmeria.DeviceCommunicator.Scripted;

namespace Evmeria.DeviceCommunicator.BM70UsbLibrary
{
    public class GeneralDeclaration
    {
        public static UsbHidPort usb = new UsbHidPort();
    }

    public class DataRecievedEventArgs : EventArgs
    {
        public byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    public class HIDDevice : IDisposable
    {
        public event EventHandler OnDeviceRemoved;

        public virtual void Dispose()
        {
        }
    }

    public class SpecifiedDevice : HIDDevice
    {
        private readonly ScriptedDevice device;

        internal SpecifiedDevice(ScriptedDevice device)
        {
            this.device = device;
        }

        public event DataRecievedEventHandler DataRecieved;

        /// <summary>
        /// Writes an output report; each report the device answers with is raised as DataRecieved.
        /// </summary>
        public void SendData(byte[] data)
        {
            device.Write(data, data.Length);
            for (byte[] answer; (answer = device.Read()) != null;)
            {
                DataRecieved?.Invoke(this, new DataRecievedEventArgs(answer));
            }
        }
    }

    public class UsbHidPort
    {
        public int ProductId { get; set; }
        public int VendorId { get; set; }
        public SpecifiedDevice SpecifiedDevice { get; private set; }

        public bool ConnectWithDevice()
        {
            ScriptedDevice device = ScriptedDevice.Find(VendorId, ProductId);
            SpecifiedDevice = device == null ? null : new SpecifiedDevice(device);
            return SpecifiedDevice != null;
        }

        public bool CheckDevicePresent()
        {
            return SpecifiedDevice != null && ScriptedDevice.Find(VendorId, ProductId) != null;
        }
    }
}
