using System;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Entity
{
    /// <summary>
    /// One blood pressure record, decoded from its 8 bytes: systolic - 25, diastolic - 25, pulse,
    /// month (bit 7: bad sitting position), day (bit 7: memory zone 2), hour, minute, and year - 2000
    /// (bit 7: irregular heartbeat). Seconds are not stored.
    /// </summary>
    public class recordStreamFormat
    {
        public int MemoryZone;
        public int Systolic;
        public int Diastolic;
        public int Pulse;
        public DateTime Time;
        public bool IsRegularHeartbeat;
        public bool IsValidSittingPosition;

        /// <summary>
        /// Throws when the record holds no valid date.
        /// </summary>
        public recordStreamFormat(byte[] record)
        {
            Systolic = record[0] + 25;
            Diastolic = record[1] + 25;
            Pulse = record[2];
            IsValidSittingPosition = record[3] < 0x80;
            MemoryZone = record[4] < 0x80 ? 1 : 2;
            IsRegularHeartbeat = record[7] < 0x80;
            Time = new DateTime(2000 + (record[7] & 0x7F), record[3] & 0x7F, record[4] & 0x7F, record[5], record[6], 0);
        }
    }
}
