// Stand-in, not the product: the SCSI access to the GL50 meters, answered by the scripted device
// GL50.txt. ReadData writes 28 (a SCSI READ) and ReadSerialNo 12 (INQUIRY); each byte the device
// answers becomes one int of the returned block, which ends with 255.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evmeria.DeviceCommunicator.Scripted;

namespace ScsiDataTransferCPP
{
    public class GL50
    {
        private const int BlockSize = 8192;
        private readonly ScriptedDevice device = ScriptedDevice.Find("GL50");

        public unsafe int* ReadData()
        {
            return Request(0x28);
        }

        public unsafe int* ReadSerialNo()
        {
            return Request(0x12);
        }

        public bool CheckIfDeviceIsConnected()
        {
            return device != null;
        }

        private unsafe int* Request(byte command)
        {
            var values = new List<byte>();
            if (device != null && device.Write(new[] { command }, 1))
            {
                for (byte[] answer; (answer = device.Read()) != null;)
                {
                    values.AddRange(answer);
                }
            }

            int* block = (int*)Marshal.AllocHGlobal(BlockSize * sizeof(int));
            for (int i = 0; i < BlockSize; i++)
            {
                block[i] = i < values.Count ? values[i] : 255;
            }

            return block;
        }
    }
}
