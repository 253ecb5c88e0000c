/*
 * Decodes a fixed 256-byte ECG configuration block into typed fields. The ECGConfigData
 * constructor walks the buffer with one running offset i, reading each field in layout order and
 * advancing i by its width, so resizing or reordering any field shifts every later one. Multi-byte
 * integers go through HelperMethods, and fixed byte runs are copied into arrays and also rendered
 * as text. The six clock bytes are handed to ClockData, which keeps them unconverted.
 */
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using System;
using System.Linq;
using System.Text;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    using HelperMethods = Evmeria.DeviceCommunicator.SerialSupportLib.Utility.HelperMethods;

    public class ECGConfigData
    {
        #region Properties

        public byte[] Signature = new byte[3];
        public string strSignature { get; set; }
        public UInt16 FirmwareVersion { get; set; }
        public string strFirmwareVersion { get; set; }
        public UInt16 HardwareVersion { get; set; }
        public string strHardwareVersion { get; set; }
        public UInt16 HeaderSize { get; set; }
        public UInt32 TotalSize { get; set; }
        public byte[] VersionTag = new byte[6];
        public string strVersionTag { get; set; }
        public byte[] DeviceID = new byte[4];
        public string strDeviceID { get; set; }
        public UInt16 SamplingRate { get; set; }
        public byte GainSetting { get; set; }
        public byte Reserve1 { get; set; }
        public byte Reserve2 { get; set; }
        public byte BtnBeep { get; set; }
        public byte HeartBeep { get; set; }
        public UInt16 Reserve3 { get; set; }
        public ClockData RecordClock;
        public byte Tachycardia { get; set; }
        public byte Bradycardia { get; set; }
        public byte Pause { get; set; }
        public byte Reserve4 { get; set; }
        public byte Reserve5 { get; set; }
        public byte Reserve6 { get; set; }
        public Int16 PhysicalMinimum { get; set; }
        public Int16 PhysicalMaximum { get; set; }
        public Int16 DigitalMinimum { get; set; }
        public Int16 DigitalMaximum { get; set; }
        public byte Reserve7 { get; set; }
        public byte Reserve8 { get; set; }
        public Int16 DCOffset { get; set; }
        public byte[] MID = new byte[4];
        public string strMID { get; set; }
        /// <summary>
        /// Verbatim copy of the first 256 input bytes, taken before any field is parsed, so it
        /// includes the checksum byte at offset 255.
        /// </summary>
        public byte[] RawData = new byte[256];

        /// <summary>
        /// Read from offset 255 and stored as read; nothing in this class compares it with the
        /// other bytes.
        /// </summary>
        public byte CheckSum { get; set; }

        #endregion

        /// <summary>
        /// bytesData must hold at least 256 bytes: the first Array.Copy throws ArgumentException on
        /// a shorter buffer before any field is set, and bytes past 256 are ignored.
        /// </summary>
        public ECGConfigData(byte[] bytesData)
        {
            Int32 i = 0;

            // i is not advanced after this copy because it spans the whole block, so the signature
            // below is read again from offset 0.
            Array.Copy(bytesData, i, RawData, 0, 256);

            Array.Copy(bytesData, i, Signature, 0, 3);
            strSignature = Encoding.UTF8.GetString(Signature);
            i = i + 3;

            FirmwareVersion = HelperMethods.ConvertBytesToUint16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            // Splits one decimal number into three version parts: 10203 gives 10203 / 10000 = 1,
            // then 203 / 100 = 2 padded to "02", then 3 padded to "03", so "1.02.03".
            strFirmwareVersion = FirmwareVersion / 10000 + "." + (FirmwareVersion % 10000 / 100).ToString().PadLeft(2, '0') + "." + (FirmwareVersion % 100).ToString().PadLeft(2, '0');
            i = i + 2;

            HardwareVersion = HelperMethods.ConvertBytesToUint16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            strHardwareVersion = HardwareVersion / 10000 + "." + (HardwareVersion % 10000 / 100).ToString().PadLeft(2, '0') + "." + (HardwareVersion % 100).ToString().PadLeft(2, '0');
            i = i + 2;

            HeaderSize = HelperMethods.ConvertBytesToUint16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;

            TotalSize = HelperMethods.ConvertBytesToUint32(bytesData.Skip(i).Take(4)
                                                    .ToArray());
            i = i + 4;

            Array.Copy(bytesData, i, VersionTag, 0, 6);
            strVersionTag = Encoding.UTF8.GetString(VersionTag);
            i = i + 6;

            Array.Copy(bytesData, i, DeviceID, 0, 4);
            // Builds an eight-character uppercase hex string with each byte padded to two digits,
            // so bytes 0A 1B 00 FF become "0A1B00FF".
            strDeviceID = string.Empty;
            for (int d = 0; d < 4; d++)
            {
                strDeviceID = strDeviceID + DeviceID[d].ToString("X").PadLeft(2, '0');
            }

            i = i + 4;

            SamplingRate = HelperMethods.ConvertBytesToUint16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;

            GainSetting = bytesData[i];
            i++;

            Reserve1 = bytesData[i];
            i++;

            Reserve2 = bytesData[i];
            i++;

            BtnBeep = bytesData[i];
            i++;

            HeartBeep = bytesData[i];
            i++;

            Reserve3 = HelperMethods.ConvertBytesToUint16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;

            // The clock bytes sit at offsets 32–37; ClockData stores them raw, so no date
            // validation happens during this parse.
            byte[] recordClockData = bytesData.Skip(i).Take(6)
                                                    .ToArray();
            RecordClock = new ClockData(recordClockData);
            i = i + 6;

            Tachycardia = bytesData[i];
            i++;

            Bradycardia = bytesData[i];
            i++;

            Pause = bytesData[i];
            i++;

            Reserve4 = bytesData[i];
            i++;

            Reserve5 = bytesData[i];
            i++;

            Reserve6 = bytesData[i];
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

            Reserve7 = bytesData[i];
            i++;

            Reserve8 = bytesData[i];
            i++;

            DCOffset = HelperMethods.ConvertBytesToInt16(bytesData.Skip(i).Take(2)
                                                    .ToArray());
            i = i + 2;


            // MID occupies offsets 56–59 and is rendered as hex the same way as DeviceID.
            Array.Copy(bytesData, i, MID, 0, 4);
            strMID = string.Empty;
            for (int d = 0; d < 4; d++)
            {
                strMID = strMID + MID[d].ToString("X").PadLeft(2, '0');
            }

            i = i + 4;

            // Skips the 195 bytes from offset 60 to the checksum, so i lands on 255, the last byte
            // of the block.
            i = i + 195;

            CheckSum = bytesData[i];
            i++;
        }
    }

    /// <summary>
    /// Stores six clock bytes exactly as read, in year, month, day, hour, minute, second order,
    /// with no decoding or range checks. The constructor reads only the first six bytes and throws
    /// IndexOutOfRangeException if fewer are supplied.
    /// </summary>
    public class ClockData
    {
        public byte Year;
        public byte Month;
        public byte Day;
        public byte Hour;
        public byte Minute;
        public byte Second;

        public ClockData(byte[] bytesData)
        {
            int i = 0;
            Year = bytesData[i];
            i++;

            Month = bytesData[i];
            i++;

            Day = bytesData[i];
            i++;

            Hour = bytesData[i];
            i++;

            Minute = bytesData[i];
            i++;

            Second = bytesData[i];
        }
    }
}
