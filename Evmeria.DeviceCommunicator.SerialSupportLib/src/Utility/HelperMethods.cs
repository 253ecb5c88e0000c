using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Evmeria.DeviceCommunicator.SerialSupportLib.Enums;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Utility
{
    /// <summary>
    /// The memory log of a transfer, and conversions of the bytes a device sends.
    /// </summary>
    public class HelperMethods
    {
        /// <summary>
        /// Appends a line to the memory log, which CommonMethods.WriteLog writes to the log file.
        /// </summary>
        public static void WriteIntoMemoryLog(string message)
        {
            if (GeneralDeclaration.WriteLog)
            {
                GeneralDeclaration.LogContent.AppendLine(message);
            }
        }

        public static void ErrorLog(Exception ex)
        {
            WriteIntoMemoryLog(ex.ToString());
        }

        /// <summary>
        /// The bytes as ASCII text.
        /// </summary>
        public static string ConvertBytesToString(byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// The bytes as decimal numbers, separated by spaces.
        /// </summary>
        public static string GetStringFromByte(byte[] data)
        {
            return string.Join(" ", data.Select(b => b.ToString()));
        }

        public static ushort ConvertBytesToUint16(byte[] data)
        {
            return BitConverter.ToUInt16(data, 0);
        }

        public static short ConvertBytesToInt16(byte[] data)
        {
            return BitConverter.ToInt16(data, 0);
        }

        public static uint ConvertBytesToUint32(byte[] data)
        {
            return BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// The 64 bytes of a request packet, in the order of its fields.
        /// </summary>
        public static byte[] ConvertRequestToBytes(Structures.RequestData request)
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(Structures.RequestData))];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(request, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }

            return bytes;
        }
    }
}
