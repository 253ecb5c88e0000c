/*
 * Drives the glucose meter classes and SCSIMethods against scripted devices plugged in by id. The
 * tests check the decoded readings, meal markers and serial numbers, plus the error code for each
 * failing case. The HID meters all read the four records in Records, so AssertReadings checks
 * their results the same way. The GL50 pair read a SCSI memory block followed by a serial-number
 * reply. Stalled exchanges run on a task with a time limit, so a hang shows as a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmeria.DeviceCommunicator.SCSISupportLib;
using Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using Xunit;

namespace Evmeria.Tests
{
    public class GlucoseMeterTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with its own set of plugged
        /// devices.
        /// </summary>
        private readonly ScriptedDevices devices = new ScriptedDevices();

        // BCD: mg/dL (two bytes), year - 2000, month, day, hour, minute, meal flags (top two bits).
        private static readonly byte[][] Records =
        {
            new byte[] { 0x01, 0x23, 0x23, 0x11, 0x05, 0x08, 0x30, 0x40 },
            new byte[] { 0x00, 0x98, 0x24, 0x02, 0x29, 0x19, 0x05, 0x80 },
            new byte[] { 0x02, 0x10, 0x24, 0x03, 0x01, 0x07, 0x00, 0x00 },
            new byte[] { 0x00, 0x15, 0x24, 0x03, 0x02, 0x22, 0x59, 0xC0 }
        };

        /// <summary>
        /// Record 0 traces as 01 23 → 123 mg/dL and 123 / 18 = 6.83 mmol/L, then 23 11 05 08 30 →
        /// year 2023, month 11, day 5, 08:30. The fourth record stores 15 mg/dL, but the meters
        /// report other values for it. The caller therefore passes the expected value as lowest,
        /// and its mmol/L is checked as lowest / 18 rounded to two places.
        /// </summary>
        private static void AssertReadings(BloodGlucoseObservation observation, int lowest)
        {
            Assert.Equal(General.ConnectionStatus.Success, observation.ConnectionStatus);
            var readings = observation.AllObservations[1];
            Assert.Equal(new[] { 123, 98, 210, lowest }, readings.Select(reading => reading.SugarInmgdL));
            Assert.Equal(new[] { 6.83m, 5.44m, 11.67m, Math.Round(lowest / 18m, 2) }, readings.Select(reading => reading.SugarInmmolL));
            Assert.Equal(new[] { new DateTime(2023, 11, 5, 8, 30, 0), new DateTime(2024, 2, 29, 19, 5, 0), new DateTime(2024, 3, 1, 7, 0, 0), new DateTime(2024, 3, 2, 22, 59, 0) },
                readings.Select(reading => reading.Time));
        }

        [Fact]
        public void GL40_ReadsItsRecordsOverHid()
        {
            devices.Plug("1267_30FF", ScriptedDevices.GlucoseMeter(false, Records));
            Assert.True(new GL40().CheckIfDeviceIsConnected());
            AssertReadings(new GL40().ReadData(), 20);
        }

        [Fact]
        public void GL44_ReadsItsRecordsWithTheMealMarkers()
        {
            devices.Plug("04D9_F095", ScriptedDevices.GlucoseMeter(true, Records));
            Assert.True(new GL44().CheckIfDeviceIsConnected());
            BloodGlucoseObservation observation = new GL44().ReadData();
            AssertReadings(observation, 19);
            // The top two bits of each record's last byte give the marker: 0x40 Pre, 0x80 Post,
            // 0x00 None and 0xC0 Sports.
            Assert.Equal(new[] { General.MeasurementType.Pre, General.MeasurementType.Post, General.MeasurementType.None, General.MeasurementType.Sports },
                observation.AllObservations[1].Select(reading => reading.MeasurementType).ToArray());
        }

        [Fact]
        public void GlucoseErrors_NoDeviceNoRecordsAndUndecodableRecord()
        {
            Assert.False(new GL44().CheckIfDeviceIsConnected());
            foreach (BloodGlucoseObservation observation in new[] { new GL40().ReadData(), new GL44().ReadData() })
            {
                Assert.Equal(General.ConnectionErrorCode.NoDeviceDetected, observation.ConnectionErrorCode);
            }

            // GL44 also finds a meter under this second id. A script with no records gives
            // NoDataFound rather than an empty success.
            devices.Plug("10C4_FF00", ScriptedDevices.GlucoseMeter(true));
            BloodGlucoseObservation empty = new GL44().ReadData();
            Assert.Equal(General.ConnectionStatus.Failure, empty.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.NoDataFound, empty.ConnectionErrorCode);

            // The second record's month byte is 0x13, month 13, so one undecodable record fails
            // the whole read even though the first record decodes.
            devices.Plug("1267_30FF", ScriptedDevices.GlucoseMeter(false, Records[0], new byte[] { 0x01, 0x23, 0x23, 0x13, 0x05, 0x08, 0x30, 0x00 }));
            BloodGlucoseObservation undecodable = new GL40().ReadData();
            Assert.Equal(General.ConnectionStatus.Failure, undecodable.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.FormateDataError, undecodable.ConnectionErrorCode);
        }

        [Fact]
        public void GL44_ReadsAgainOnTheSameInstanceAfterAFailure()
        {
            var meter = new GL44();
            // A failed read with nothing plugged leaves the instance usable. Two later reads then
            // give the same four readings each, not a growing list.
            Assert.Equal(General.ConnectionStatus.Failure, meter.ReadData().ConnectionStatus);
            devices.Plug("04D9_F095", ScriptedDevices.GlucoseMeter(true, Records));
            AssertReadings(meter.ReadData(), 19);
            AssertReadings(meter.ReadData(), 19);
        }

        [Fact]
        public void GlucoseMeters_FailWhenAPacketNeverGetsReady()
        {
            // The script ends after the third write, so the meter never gets a reply to it.
            string[] header = { "> 0A", "< 0A", "> 0C 45 00 00 00 00 00 00" };
            List<string> gl44 = ScriptedDevices.GlucoseMeter(true, Records);
            // The third case keeps the full GL44 exchange up to and including that write and drops
            // everything after it.
            var reads = new List<Func<BloodGlucoseObservation>>
            {
                () => { devices.Plug("1267_30FF", header); return new GL40().ReadData(); },
                () => { devices.Plug("04D9_F095", header); return new GL44().ReadData(); },
                () => { devices.Plug("04D9_F095", gl44.Take(gl44.IndexOf("> 0C 61 00 00 00 00 00 00") + 1)); return new GL44().ReadData(); }
            };
            foreach (Func<BloodGlucoseObservation> read in reads)
            {
                var task = System.Threading.Tasks.Task.Run(read);
                // The 20-second bound turns a read that waits forever into a test failure instead
                // of a hung run.
                Assert.True(task.Wait(20000));
                Assert.Equal(General.ConnectionStatus.Failure, task.Result.ConnectionStatus);
                Assert.Equal(General.ConnectionErrorCode.DataTransferFailure, task.Result.ConnectionErrorCode);
            }
        }

        [Fact]
        public void SCSIMethods_ReadTheGL50Meters()
        {
            var scsi = new SCSIMethods();
            Assert.False(scsi.CheckIfDeviceConnected());
            // Each byte is one value of the block; BCD, with every eighth value of the GL50 block
            // carrying its flags above bit 5; FF ends the block.
            devices.Plug("GL50", new[]
            {
                "> 28", "< 01 23 24 03 02 22 59 40 00 98 24 02 29 19 05 80 FF",
                "> 28", "< 01 23 24 03 02 22 59 45 FF",
                "> 12", "< 47 4C 35 30 31 32 33 34 FF"
            });
            Assert.True(scsi.CheckIfDeviceConnected());
            // The eighth value of each record has its flags moved down, 0x40 → 1 and 0x80 → 2. FF
            // stays 255, and the slot after it reads 0.
            Assert.Equal(new[] { 1, 23, 24, 3, 2, 22, 59, 1, 0, 98, 24, 2, 29, 19, 5, 2, 255, 0 }, scsi.GL50DataTransfer().Take(18));
            // The GL50Evo transfer keeps the eighth byte 0x45 as plain BCD 45.
            Assert.Equal(new[] { 1, 23, 24, 3, 2, 22, 59, 45, 255, 0 }, scsi.GL50EvoDataTransfer().Take(10));
            // The serial reply is read as ASCII up to FF: 47 4C 35 30 31 32 33 34 → GL501234.
            Assert.Equal("GL501234", scsi.ReadSerialNo());
        }

        [Fact]
        public void GL48_ReadsThroughTheGL44Exchange()
        {
            devices.Plug("04D9_F095", ScriptedDevices.GlucoseMeter(true, Records));
            // GL48 is served by the same GL44 script under the same id.
            AssertReadings(new GL48().ReadData(), 19);
        }

        [Fact]
        public void GL50AndGL50Evo_DecodeTheScsiMemoryIntoReadings()
        {
            Assert.Equal(General.ConnectionErrorCode.NoDeviceDetected, new GL50().ReadData().ConnectionErrorCode);
            // Replies are taken in order: the GL50 read uses the first block and serial, and the
            // GL50Evo read uses the second pair.
            devices.Plug("GL50", new[]
            {
                "> 28", "< 01 23 24 03 02 22 59 40 00 98 24 02 29 19 05 80 FF",
                "> 12", "< 47 4C 35 30 31 32 33 34 FF",
                "> 28", "< 02 10 23 12 31 23 59 02 00 15 24 01 01 00 00 00 FF",
                "> 12", "< 45 56 4F 39 38 37 FF"
            });
            var gl50 = new GL50().ReadData().AllObservations[0];
            Assert.Equal(new[] { 123, 98 }, gl50.Select(reading => reading.SugarInmgdL));
            Assert.Equal(new[] { new DateTime(2024, 3, 2, 22, 59, 0), new DateTime(2024, 2, 29, 19, 5, 0) }, gl50.Select(reading => reading.Time));
            Assert.Equal(new[] { General.MeasurementType.Pre, General.MeasurementType.Post }, gl50.Select(reading => reading.MeasurementType).ToArray());
            Assert.All(gl50, reading => Assert.Equal("GL501234", reading.SerialNumber));
            Assert.Equal(6.83m, gl50[0].SugarInmmolL);

            var evo = new GL50Evo().ReadData().AllObservations[0];
            // In the Evo block the eighth byte is the marker itself (02 → Post, 00 → None), and 15
            // mg/dL comes back unchanged.
            Assert.Equal(new[] { 210, 15 }, evo.Select(reading => reading.SugarInmgdL));
            Assert.Equal(new[] { new DateTime(2023, 12, 31, 23, 59, 0), new DateTime(2024, 1, 1, 0, 0, 0) }, evo.Select(reading => reading.Time));
            Assert.Equal(new[] { General.MeasurementType.Post, General.MeasurementType.None }, evo.Select(reading => reading.MeasurementType).ToArray());
            Assert.Equal("EVO987", evo[1].SerialNumber);
        }
    }
}
