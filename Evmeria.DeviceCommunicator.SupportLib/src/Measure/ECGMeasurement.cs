/*
 * Decodes an ECG measurement header whose first byte is a sequence number, followed by fields laid
 * out much like the configuration block but with results such as heart rate and detection flags.
 * The constructor advances one running offset i through the buffer in fixed order. The six clock
 * bytes are also decoded into MeasurementDate and MeasurementTime. A clock that does not decode
 * leaves both at their default values instead of failing the whole parse.
 */
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using System;
using System.Linq;
using System.Text;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    using HelperMethods = Evmeria.DeviceCommunicator.SerialSupportLib.Utility.HelperMethods;

    public class ECGMeasurement
    {
        #region Properties

        public byte Seq { get; set; }
        
        public string Signature { get; set; }
        public UInt16 FirmwareVersion { get; set; }
        public string strFirmwareVersion { get; set; }

        public UInt16 HardwareVersion { get; set; }
        public string strHardwareVersion { get; set; }

        public UInt16 HeaderSize { get; set; }
        public byte[] VersionTag = new byte[6];
        public string strVersionTag { get; set; }
        public byte[] DeviceID = new byte[4];
        public string strDeviceID { get; set; }
        public ClockData RecordClock;
        public DateTime MeasurementDate { get; set; }
        public DateTime MeasurementTime { get; set; }
        public UInt16 SamplingRate { get; set; }
        public byte GainSetting { get; set; }
        public byte Reserve1 { get; set; }
        public byte Noise { get; set; }
        public Int16 PhysicalMinimum { get; set; }
        public Int16 PhysicalMaximum { get; set; }
        public Int16 DigitalMinimum { get; set; }
        public Int16 DigitalMaximum { get; set; }
        public byte Prefiltering { get; set; }
        public UInt32 TotalSize { get; set; }
        public byte Reserve2 { get; set; }
        public byte Reserve3 { get; set; }
        public byte Reserve4 { get; set; }
        public byte HeartRate { get; set; }
        public byte Tachycardia { get; set; }
        public byte Bradycardia { get; set; }
        public byte PauseDetected { get; set; }
        public byte PauseValue { get; set; }
        public byte RhythmDetected { get; set; }
        public byte WaveformDetected { get; set; }
        public byte WaveformStabled { get; set; }
        public byte Reserve5 { get; set; }
        public byte TachycardiaDetected { get; set; }
        public byte BradycardiaDetected { get; set; }
        public byte[] MID = new byte[4];
        public string strMID { get; set; }

        public byte[] RawData = new byte[17408];

        

        public byte CheckSum { get; set; }

        #endregion

        /// <summary>
        /// bytesData must hold at least 256 bytes, because the checksum is read from index 255 and
        /// direct indexing throws IndexOutOfRangeException on a shorter buffer.
        /// </summary>
        public ECGMeasurement(byte[] bytesData)
        {
            Int32 i = 0;
            Seq = bytesData[i];
            i++;

            Signature = Encoding.UTF8.GetString(bytesData.Skip(i).Take(3)
                                                    .ToArray());
            i = i + 3;

            FirmwareVersion = HelperMethods.ConvertBytesToUint16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            // Same packing as the configuration block: 10203 splits into 1, 02 and 03, giving
            // "1.02.03".
            strFirmwareVersion = FirmwareVersion / 10000 + "." + (FirmwareVersion % 10000 / 100).ToString().PadLeft(2, '0') + "." + (FirmwareVersion % 100).ToString().PadLeft(2, '0');
            i = i + 2;

            HardwareVersion = HelperMethods.ConvertBytesToUint16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            strHardwareVersion = HardwareVersion / 10000 + "." + (HardwareVersion % 10000 / 100).ToString().PadLeft(2, '0') + "." + (HardwareVersion % 100).ToString().PadLeft(2, '0');
            i = i + 2;

            HeaderSize = HelperMethods.ConvertBytesToUint16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;

            
            Array.Copy(bytesData, i, VersionTag, 0, 6);
            strVersionTag = Encoding.UTF8.GetString(VersionTag);
            i = i + 6;

            Array.Copy(bytesData, i, DeviceID, 0, 4);
            strDeviceID = string.Empty;
            for (int d = 0; d < 4; d++)
            {
                strDeviceID = strDeviceID + DeviceID[d].ToString("X").PadLeft(2, '0');
            }
            
            i = i + 4;

            byte[] recordClockData = bytesData.Skip(i).Take(6)
                                                    .ToArray();
            RecordClock = new ClockData(recordClockData);

            try
            {
                // Each clock byte is printed in hex and its digits parsed as decimal, reading it
                // as packed BCD. Byte 0x12 gives "12" and so 12, while 0x1A gives "1A" and
                // Convert.ToInt32 throws FormatException. The year byte is an offset added to
                // 2000.
                var year = Convert.ToInt32(RecordClock.Year.ToString("X")) + 2000;
                var month = Convert.ToInt32(RecordClock.Month.ToString("X"));
                var day = Convert.ToInt32(RecordClock.Day.ToString("X"));
                var hour = Convert.ToInt32(RecordClock.Hour.ToString("X"));
                var minute = Convert.ToInt32(RecordClock.Minute.ToString("X"));
                var second = Convert.ToInt32(RecordClock.Second.ToString("X"));
                // Out-of-range parts, such as month 0 or day 31 in a 30-day month, make this
                // constructor throw ArgumentOutOfRangeException, which the catch below also
                // absorbs.
                DateTime date = new DateTime(year, month, day, hour, minute, second);
                MeasurementDate = date.Date;
                // MeasurementTime carries only the time of day on top of default(DateTime), so its
                // date part holds no data, while MeasurementDate keeps only the date.
                DateTime time = new DateTime();
                MeasurementTime = time.Add(date.TimeOfDay);
            }
            catch (Exception ex)
            {
                //Invalid time, getting default
            }

            // The offset moves past the clock only here, after the try, so a failed clock decode
            // does not shift the fields that follow.
            i = i + 6;

            SamplingRate = HelperMethods.ConvertBytesToUint16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;

            GainSetting = bytesData[i];
            i++;

            Reserve1 = bytesData[i];
            i++;

            Noise = bytesData[i];
            i++;

            
            PhysicalMinimum = HelperMethods.ConvertBytesToInt16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;

            PhysicalMaximum = HelperMethods.ConvertBytesToInt16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;

            DigitalMinimum = HelperMethods.ConvertBytesToInt16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;

            DigitalMaximum = HelperMethods.ConvertBytesToInt16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;

            Prefiltering = bytesData[i];
            i++;

            // TotalSize sits at offset 40 here, after the range values, whereas the configuration
            // block stores it at offset 9.
            TotalSize = HelperMethods.ConvertBytesToUint32(bytesData.Skip(i).Take(4)
                                                    .ToArray());
            i = i + 4;

            Reserve2 = bytesData[i];
            i++;

            Reserve3 = bytesData[i];
            i++;

            Reserve4 = bytesData[i];
            i++;

            HeartRate = bytesData[i];
            i++;

            Tachycardia = bytesData[i];
            i++;

            Bradycardia = bytesData[i];
            i++;

            PauseDetected = bytesData[i];
            i++;

            PauseValue = bytesData[i];
            i++;

            RhythmDetected = bytesData[i];
            i++;

            WaveformDetected = bytesData[i];
            i++;

            WaveformStabled = bytesData[i];
            i++;

            Reserve5 = bytesData[i];
            i++;

            TachycardiaDetected = bytesData[i];
            i++;

            BradycardiaDetected = bytesData[i];
            i++;

            // MID occupies offsets 58–61 and is rendered as two uppercase hex digits per byte.
            Array.Copy(bytesData, i, MID, 0, 4);
            strMID = string.Empty;
            for (int d = 0; d < 4; d++)
            {
                strMID = strMID + MID[d].ToString("X").PadLeft(2,'0');
            }

            i = i + 4;

            // Skips 193 bytes from offset 62 so i lands on 255, the last byte of a 256-byte
            // header.
            i = i + 193;

            CheckSum = bytesData[i];
            i++;
        }
    }
}
