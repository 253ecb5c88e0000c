using System.Collections.Generic;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Entity
{
    /// <summary>
    /// The commands of a GL32 transfer, in the framing of the serial blood pressure monitors: shake
    /// AA (answered with 55), record count A2 (the count in byte 0) and record n A3 n (the 8-byte
    /// record).
    /// </summary>
    public class GL32Signal : SerialSignal
    {
        public byte[] Shake = Command(0xAA);
        public byte[] RecordCount = Command(0xA2);

        public byte[] RecordContent(int recordNumber)
        {
            return Command(0xA3, (byte)recordNumber);
        }
    }

    /// <summary>
    /// The records a GL32 transfer read, as they came.
    /// </summary>
    public class GL32ActualData
    {
        public int TotalRecords;
        public List<byte[]> Records = new List<byte[]>();
    }
}
