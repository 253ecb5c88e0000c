/*
 * Defines the fixed binary layout of a request packet sent to a device.
 */
using System.Runtime.InteropServices;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Enums
{
    public class Structures
    {
        /// <summary>
        /// Sequential layout with Pack = 1 leaves no padding, so the struct is exactly 64 bytes:
        /// four header bytes followed by 60 data bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct RequestData
        {
            public byte PacketSize;
            public byte CommandCode;
            public byte CommandZero;
            public byte ReadWriteCmd;
            public fixed byte CommandData[60];
        }
    }
}
