/*
 * Tests the PM90 heart-rate watch, read over a bridge device, and the ME80 ECG recorder against
 * scripted exchanges. PM90Watch gives the start exchange and two records of six packets each.
 * Block, At and Command build zero-filled buffers and 64-byte writes. Measurement yields one ECG
 * block request with its header, samples, info chunks and checksum. The tests check the decoded
 * user data and configuration, the exact bytes written for settings and deletion, the downloaded
 * measurements, and the error code for each failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evmeria.DeviceCommunicator.SupportLib.Devices.ECG;
using Evmeria.DeviceCommunicator.SupportLib.Devices.HeartRateMonitor;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using Evmeria.DeviceCommunicator.SupportLib.Measure;
using Xunit;

namespace Evmeria.Tests
{
    public class HeartRateAndEcgTests
    {
        private readonly ScriptedDevices devices = new ScriptedDevices();

        /// <summary>
        /// The PM90 exchange over the MA101 bridge: start, then each packet followed by its acknowledgement.
        /// </summary>
        private static List<string> PM90Watch(byte[] personal)
        {
            var lines = new List<string> { "> 91 01 00 01 93", "< " + ScriptedDevices.Hex(personal), "> A3 01 00 01 A5", "< " + ScriptedDevices.Hex(new byte[15]) };
            // Acknowledgements are chosen by packet. Packet 0 of record 0 uses index 0, packet 0
            // of a later record uses index 6, and packets 1 to 5 use their own index, so record 1
            // starts with A1 01 00 07 A9.
            string[] acknowledgements = { "A1 01 00 03 A5", "A1 01 00 02 A4", "A1 01 00 04 A6", "A1 01 00 05 A7", "A1 01 00 08 AA", "A1 01 00 06 A8", "A1 01 00 07 A9" };
            // Every byte of a packet is the record number plus one.
            int[] lengths = { 29, 16, 16, 16, 16, 70 };
            for (int record = 0; record < 2; record++)
            {
                for (int packet = 0; packet < lengths.Length; packet++)
                {
                    lines.Add("> " + acknowledgements[record == 0 && packet == 0 ? 0 : packet == 0 ? 6 : packet]);
                    lines.Add("< " + ScriptedDevices.Hex(Enumerable.Repeat((byte)(record + 1), lengths[packet])));
                }
            }

            // Two closing writes follow the records, with no reply scripted for either.
            lines.Add("> A1 01 00 07 A9");
            lines.Add("> A1 01 00 00 A2");
            return lines;
        }

        /// <summary>
        /// Bytes 4 to 8 become weight 78, height 180, HiLimit 160, LoLimit 60 and HRMax 190. The
        /// log prints the packet in decimal, so 0x83 appears as 131.
        /// </summary>
        private static readonly byte[] Personal = { 0x83, 0, 0, 0, 78, 180, 160, 60, 190, 0, 0 };

        [Fact]
        public void PM90_ReadsTheUserOverTheBridge()
        {
            devices.Plug("0E6A_0103", PM90Watch(Personal));
            Assert.True(new PM90().CheckIfDeviceIsConnected());
            // The log folder is made when missing.
            if (Directory.Exists("C:/Log"))
            {
                Directory.Delete("C:/Log", true);
            }

            HeartRateMonitorObservation observation = new PM90().ReadData();
            Assert.Equal(General.ConnectionStatus.Success, observation.ConnectionStatus);
            UserDetailsForHeartRateMonitor user = observation.userDetails;
            Assert.Equal(new[] { 78, 180, 160, 60, 190 }, new[] { user.weight, user.height, user.HiLimit, user.LoLimit, user.HRMax });
            Assert.Equal(General.Gender.Female, user.Gender);
            Assert.Contains("Personal Data Packet  131 0 0 0 78 180 160 60 190 0 0", File.ReadAllText(@"C:\Log\Log.txt"));
        }

        [Fact]
        public void PM90_ReadDecimalDataAndErrors()
        {
            // Take(4) leaves only the start exchange, which is enough for ReadDecimalData to
            // succeed.
            devices.Plug("0E6A_0103", PM90Watch(Personal).Take(4));
            Assert.Equal(General.ConnectionStatus.Success, new PM90().ReadDecimalData().ConnectionStatus);

            // Take(1) keeps the first write but no reply, and that reads as NoDeviceDetected
            // rather than a transfer failure.
            devices.Plug("0E6A_0103", PM90Watch(Personal).Take(1));
            HeartRateMonitorObservation silent = new PM90().ReadData();
            Assert.Equal(General.ConnectionStatus.Failure, silent.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.NoDeviceDetected, silent.ConnectionErrorCode);

            // Deleting the plug file unplugs the watch.
            File.Delete(devices.Folder + "/0E6A_0103.txt");
            Assert.False(new PM90().CheckIfDeviceIsConnected());
            foreach (HeartRateMonitorObservation observation in new[] { new PM90().ReadData(), new PM90().ReadDecimalData() })
            {
                Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
                Assert.Equal(General.ConnectionErrorCode.NoDeviceDetected, observation.ConnectionErrorCode);
            }
        }

        /// <summary>
        /// Fields are copied in order onto a zero-filled buffer, so a later field overwrites an
        /// earlier one where they overlap. A field running past length throws.
        /// </summary>
        private static byte[] Block(int length, params KeyValuePair<int, byte[]>[] fields)
        {
            byte[] block = new byte[length];
            foreach (KeyValuePair<int, byte[]> field in fields)
            {
                Array.Copy(field.Value, 0, block, field.Key, field.Value.Length);
            }

            return block;
        }

        private static KeyValuePair<int, byte[]> At(int offset, params byte[] bytes)
        {
            return new KeyValuePair<int, byte[]>(offset, bytes);
        }

        private static string Command(params byte[] bytes)
        {
            // Pads each command with zeros to 64 bytes; more than 64 bytes gives a negative array
            // size and throws.
            return "> " + ScriptedDevices.Hex(bytes.Concat(new byte[64 - bytes.Length]));
        }

        /// <summary>
        /// The 64-byte write 00 01 … 3F that every scripted session here opens with.
        /// </summary>
        private static readonly string Prime = "> " + ScriptedDevices.Hex(Enumerable.Range(0, 64).Select(b => (byte)b));
        private static readonly string ConfigRequest = Command(3, 32, 0, 82);

        // "ECG", firmware 10203, total size 34816 (two blocks of 256 samples/s x 68), device id
        // 0A1B2C3D, 256 samples/s, button beep on, heart beep off, reserved bytes 199 and 200 before the DC offset.
        private static readonly byte[] Config = Block(256, At(0, 0x45, 0x43, 0x47), At(3, 0xDB, 0x27), At(9, 0x00, 0x88, 0x00, 0x00),
            At(19, 0x0A, 0x1B, 0x2C, 0x3D), At(23, 0x00, 0x01), At(28, 1, 0), At(52, 199, 200, 212));

        /// <summary>
        /// One measurement block: header (BCD clock, 8 sample bytes, heart rate), samples, info, checksum.
        /// </summary>
        private static IEnumerable<string> Measurement(byte first, byte clockMinute, byte heartRate, bool goodChecksum)
        {
            byte[] header = Block(256, At(20, 0x24, 0x03, 0x05, 0x14, clockMinute, 0x15), At(26, 0x00, 0x01), At(40, 8, 0, 0, 0), At(47, heartRate));
            byte[] samples = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            byte[] info = Enumerable.Repeat((byte)0x11, 2816).ToArray();
            // The checksum is the plain sum of the header, sample and info bytes, plus one when
            // goodChecksum is false. Only its low 16 bits are sent, low byte first.
            int sum = header.Concat(samples).Concat(info).Sum(b => b) + (goodChecksum ? 0 : 1);
            // The request's fifth byte is first; these tests use 0x38 and 0x39 for the two blocks.
            yield return Command(4, 25, 0, 82, first);
            yield return "< " + ScriptedDevices.Hex(header);
            yield return "< " + ScriptedDevices.Hex(samples);
            // The 2816 info bytes arrive as eleven 256-byte chunks.
            for (int i = 0; i < 11; i++)
            {
                yield return "< " + ScriptedDevices.Hex(info.Skip(256 * i).Take(256));
            }

            yield return "< " + ScriptedDevices.Hex(Block(64, At(0, (byte)sum, (byte)(sum >> 8))));
        }

        [Fact]
        public void ME80_DownloadsConfigurationAndMeasurements()
        {
            string[] session = { Prime, ConfigRequest, "< " + ScriptedDevices.Hex(Config) };
            string[] stop = { Command(4, 25, 0, 82, 22) };
            // Two full sessions are scripted because Download is called twice on one recorder, and
            // the second session yields heart rates 60 and 61.
            devices.Plug("10C4_EA80", session.Concat(Measurement(0x38, 0x30, 72, true)).Concat(Measurement(0x39, 0x45, 95, true)).Concat(stop)
                .Concat(session).Concat(Measurement(0x38, 0x30, 60, true)).Concat(Measurement(0x39, 0x45, 61, true)).Concat(stop));
            Assert.True(new ME80().CheckIfDeviceIsConnected());
            var recorder = new ME80();
            ECGObservations observations = recorder.Download();
            // A second download on the same recorder opens it again and leaves the first result as it was.
            ECGObservations again = recorder.Download();
            Assert.Equal(General.ConnectionStatus.Success, again.ConnectionStatus);
            Assert.Equal(new byte[] { 60, 61 }, again.ECGMeasurements.Select(measurement => measurement.HeartRate));

            Assert.Equal(General.ConnectionStatus.Success, observations.ConnectionStatus);
            Assert.Equal(2, observations.ECGMeasurements.Count);
            ECGMeasurement first = observations.ECGMeasurements[0], second = observations.ECGMeasurements[1];
            Assert.Equal(new DateTime(2024, 3, 5), first.MeasurementDate);
            // The header clock is BCD, so 0x14 0x30 0x15 → 14:30:15 and 24 03 05 → 2024-03-05.
            Assert.Equal(new TimeSpan(14, 30, 15), first.MeasurementTime.TimeOfDay);
            Assert.Equal(new TimeSpan(14, 45, 15), second.MeasurementTime.TimeOfDay);
            Assert.Equal(new byte[] { 72, 95 }, new[] { first.HeartRate, second.HeartRate });
            // TotalSize comes from header bytes 40 to 43 read low byte first: 08 00 00 00 → 8.
            Assert.Equal(8u, first.TotalSize);
            // Raw samples come back with each byte pair swapped, so 01 02 → 02 01.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x04, 0x03, 0x06, 0x05, 0x08, 0x07 }, first.RawData.Take(8));
        }

        [Fact]
        public void ME80_ChangesSettingsDeletesAndReadsTheConfiguration()
        {
            var time = new DateTime(2024, 7, 8, 9, 10, 11);
            // Each call's writes must match for the next call's configuration request to be answered.
            devices.Plug("10C4_EA80", new[]
            {
                Prime, ConfigRequest, "< " + ScriptedDevices.Hex(Config),
                Command(22, 33, 0, 87, 0x64, 0x3C, 0x02, 0x01, 0x00, 24, 7, 8, 9, 10, 11, 0x0A, 0x1B, 0x2C, 0x3D, 0x90, 8, 0, 1),
                Prime, Command(3, 17, 0, 87, 57),
                Prime, ConfigRequest, "< " + ScriptedDevices.Hex(Config)
            });
            // The script has ChangeDeviceSettings read the configuration first and then write one
            // command. That command carries DeviceTime as 24, 7, 8, 9, 10, 11 and the device id 0A
            // 1B 2C 3D taken from that configuration.
            new ME80().ChangeDeviceSettings(new ECGDeviceSettings { DeviceTime = time, BtnBeep = false, HeartbeatBeep = true });
            // Deletion sends the opening write and a single command, with no configuration read.
            new ME80().DeleteMeasurementsFromDevice();
            ECGConfigData config = new ME80().DownLoadConfigurationSettings();

            Assert.Equal("ECG", config.strSignature);
            // Firmware bytes DB 27 read low byte first give 0x27DB = 10203, shown as 1.02.03. The
            // size bytes 00 88 00 00 give 0x8800 = 34816.
            Assert.Equal("1.02.03", config.strFirmwareVersion);
            Assert.Equal(34816u, config.TotalSize);
            Assert.Equal("0A1B2C3D", config.strDeviceID);
            Assert.Equal(256, config.SamplingRate);
            Assert.Equal(1, config.BtnBeep);
            // Reserve7 and Reserve8 come from offsets 52 and 53, just before the DC offset byte at
            // 54.
            Assert.Equal(new byte[] { 199, 200 }, new[] { config.Reserve7, config.Reserve8 });
        }

        [Fact]
        public void ME80_Errors_NoDeviceBadChecksumBadBlockAndSilence()
        {
            Assert.False(new ME80().CheckIfDeviceIsConnected());
            ECGObservations none = new ME80().Download();
            Assert.Equal(General.ConnectionStatus.Failure, none.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.NoDeviceDetected, none.ConnectionErrorCode);

            // The first block's checksum is one off, yet the second block is still read: the
            // download reports Failure but keeps both measurements.
            devices.Plug("10C4_EA80", new[] { Prime, ConfigRequest, "< " + ScriptedDevices.Hex(Config) }
                .Concat(Measurement(0x38, 0x30, 72, false)).Concat(Measurement(0x39, 0x45, 95, true)));
            ECGObservations badChecksum = new ME80().Download();
            Assert.Equal(General.ConnectionStatus.Failure, badChecksum.ConnectionStatus);
            Assert.Equal(2, badChecksum.ECGMeasurements.Count);

            List<string> oversized = Measurement(0x38, 0x30, 72, true).ToList();
            // The replaced header claims 01 44 00 00 = 17409 sample bytes. That size ends the
            // download with DataTransferFailure and keeps no measurement.
            oversized[1] = "< " + ScriptedDevices.Hex(Block(256, At(40, 0x01, 0x44, 0x00, 0x00)));
            devices.Plug("10C4_EA80", new[] { Prime, ConfigRequest, "< " + ScriptedDevices.Hex(Config) }.Concat(oversized));
            ECGObservations badBlock = new ME80().Download();
            Assert.Equal(General.ConnectionStatus.Failure, badBlock.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.DataTransferFailure, badBlock.ConnectionErrorCode);
            Assert.Empty(badBlock.ECGMeasurements);

            // Take(5) stops after the request, header, samples and two info chunks, so the rest of
            // the block never arrives.
            devices.Plug("10C4_EA80", new[] { Prime, ConfigRequest, "< " + ScriptedDevices.Hex(Config) }.Concat(Measurement(0x38, 0x30, 72, true).Take(5)));
            Assert.Equal(General.ConnectionStatus.Failure, new ME80().Download().ConnectionStatus);
        }
    }
}
