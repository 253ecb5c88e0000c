using System;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Entity
{
    /// <summary>
    /// One GL32 glucose record, decoded from its 8 bytes as the glucose meters store them, in BCD:
    /// mg/dL hundreds, mg/dL tens and units, year - 2000, month, day, hour, minute; the top two bits
    /// of the last byte are the meal marker (0 none, 1 before, 2 after a meal, 3 sports).
    /// </summary>
    public class GlucoseRecordStreamFormat
    {
        public int SugarInmgdL;
        public DateTime Time;
        public int MealMarker;

        /// <summary>
        /// Throws when the record holds no valid date.
        /// </summary>
        public GlucoseRecordStreamFormat(byte[] record)
        {
            SugarInmgdL = Bcd(record[0]) * 100 + Bcd(record[1]);
            Time = new DateTime(2000 + Bcd(record[2]), Bcd(record[3]), Bcd(record[4]), Bcd(record[5]), Bcd(record[6]), 0);
            MealMarker = record[7] >> 6;
        }

        private static int Bcd(byte value)
        {
            return (value >> 4) * 10 + (value & 0x0F);
        }
    }
}
