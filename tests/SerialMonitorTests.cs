/*
 * Tests that the blood pressure and glucose monitor classes read over a virtual serial cable: each
 * test starts scripted cable processes linked at device paths, calls ReadData or
 * CheckIfDeviceIsConnected and checks the resulting observation. xUnit builds a new instance for
 * each test, so the constructor and Dispose run around every test. Cables stay alive for the whole
 * test, so later reads in one test can still see earlier ports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose;
using Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using Xunit;
using SerialGeneralDeclaration = Evmeria.DeviceCommunicator.SerialSupportLib.Utility.GeneralDeclaration;

namespace Evmeria.Tests
{
    /// <summary>
    /// BC58 and BM58 off USB HID read through the serial library and the virtual serial cable.
    /// </summary>
    public class SerialMonitorTests : IDisposable
    {
        private readonly ScriptedDevices devices = new ScriptedDevices();
        /// <summary>
        /// Pairs each cable process with the path it was linked at, so Dispose can stop the process
        /// and remove that path.
        /// </summary>
        private readonly List<KeyValuePair<Process, string>> cables = new List<KeyValuePair<Process, string>>();

        /// <summary>
        /// Shared 8-byte records; the tests expect the first two bytes plus 25 (95 gives systolic
        /// 120) and the second record, with its high bits set, filed in memory 2 with the date
        /// 2024-06-03 08:30.
        /// </summary>
        private static readonly byte[][] Records =
        {
            new byte[] { 95, 55, 70, 0x05, 0x0C, 14, 7, 23 },
            new byte[] { 110, 60, 66, 0x86, 0x83, 8, 30, 0x98 },
            new byte[] { 85, 45, 60, 0x01, 0x14, 21, 45, 24 }
        };

        public SerialMonitorTests()
        {
            // The serial library remembers the last port that answered in this static field;
            // clearing it keeps one test's port from steering the next test's empty-port reads.
            SerialGeneralDeclaration.finalPort = string.Empty;
        }

        private void Cable(IEnumerable<string> lines, string port)
        {
            // StartCable returns only after the cable prints "ready", so the port exists before
            // the monitor looks for it.
            cables.Add(new KeyValuePair<Process, string>(devices.StartCable(lines, port), port));
        }

        public void Dispose()
        {
            foreach (KeyValuePair<Process, string> cable in cables)
            {
                cable.Key.Kill();
                // Waiting for exit before deleting keeps the exited cable from still holding the
                // linked path when it is removed.
                cable.Key.WaitForExit();
                System.IO.File.Delete(cable.Value);
            }
        }

        [Fact]
        public void BC58_ReadsOverTheSerialCableFoundAmongThePorts()
        {
            // No HID device is scripted, so checkIfDeviceIsHID is false and ReadData("") must find
            // the cable by searching the serial ports.
            Cable(ScriptedDevices.SerialAndonMonitor(Records), "/dev/ttyUSB5");
            var monitor = new BC58();
            Assert.False(monitor.checkIfDeviceIsHID());
            BloodPressureObservation observation = monitor.ReadData("");

            Assert.Equal(General.ConnectionStatus.Success, observation.ConnectionStatus);
            Assert.Equal("/dev/ttyUSB5", observation.dataTransferPort);
            var memory1 = observation.AllObservations[1];
            Assert.Equal(new[] { 120, 110 }, memory1.Select(reading => reading.Systolic));
            Assert.Equal(new[] { 80, 70 }, memory1.Select(reading => reading.Diastolic));
            Assert.Equal(new[] { 70, 60 }, memory1.Select(reading => reading.Pulse));
            Assert.Equal(new[] { new DateTime(2023, 5, 12, 14, 7, 0), new DateTime(2024, 1, 20, 21, 45, 0) }, memory1.Select(reading => reading.Time));
            var memory2 = observation.AllObservations[2].Single();
            Assert.Equal(new DateTime(2024, 6, 3, 8, 30, 0), memory2.Time);
            Assert.Equal(135, memory2.Systolic);
            Assert.False(memory2.IsRegularHeartbitDetacted);
            Assert.False(memory2.IsValidSittingPossition);
        }

        [Fact]
        public void BM58_UsesTheGivenPortAndThenTheLastPortThatAnswered()
        {
            // This cable holds two exchanges in order: all three records for the first read, then
            // only Records[1] for the second.
            Cable(ScriptedDevices.SerialAndonMonitor(Records).Concat(ScriptedDevices.SerialAndonMonitor(Records[1])), devices.Folder + "/cable");
            // A monitor with no records on another port, present while the second read looks for a
            // port.
            Cable(ScriptedDevices.SerialAndonMonitor(), "/dev/ttyUSB6");

            BloodPressureObservation observation = new BM58().ReadData(devices.Folder + "/cable");
            Assert.Equal(devices.Folder + "/cable", observation.dataTransferPort);
            Assert.Equal(3, observation.AllObservations.Values.Sum(readings => readings.Count));

            // With an empty port the read goes back to the folder cable that answered before, and
            // gets its second, one-record exchange.
            observation = new BM58().ReadData("");
            Assert.Equal(devices.Folder + "/cable", observation.dataTransferPort);
            Assert.Equal(135, observation.AllObservations[2].Single().Systolic);
            Assert.True(new BM58().CheckIfDeviceIsConnected(""));
        }

        [Fact]
        public void SerialErrors_NoDeviceNoAnswerAndUndecodableRecord()
        {
            List<string> other = ScriptedDevices.SerialAndonMonitor(Records);
            // Index 5 is the answer to the second name request (A5), so the monitor name no longer
            // matches and no device is detected.
            other[5] = "< 4F 74 68 65 72 20 42 6C";
            Cable(other, "/dev/ttyUSB5");
            BloodPressureObservation observation = new BC58().ReadData("");
            Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.NoDeviceDetected, observation.ConnectionErrorCode);
            Assert.False(new BC58().CheckIfDeviceIsConnected(""));

            List<string> silent = ScriptedDevices.SerialAndonMonitor(Records);
            // The script stops just before the second record request, so the transfer breaks
            // partway and no observations are kept.
            Cable(silent.Take(silent.FindIndex(line => line.StartsWith("> A3 02"))), "/dev/ttyUSB6");
            observation = new BC58().ReadData("");
            Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.DataTransferFailure, observation.ConnectionErrorCode);
            Assert.Empty(observation.AllObservations);

            // The second record has 0x00 where the first has its 0x05 date byte, and the read is
            // expected to fail with a format error.
            Cable(ScriptedDevices.SerialAndonMonitor(Records[0], new byte[] { 95, 55, 70, 0x00, 0x0C, 14, 7, 23 }), "/dev/ttyUSB7");
            observation = new BC58().ReadData("");
            Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.FormateDataError, observation.ConnectionErrorCode);
        }

        [Fact]
        public void BC80AndBM65_ReadThroughTheSerialExchange()
        {
            // Two full exchanges on one cable, one for the BC80 read and one for the BM65 read.
            Cable(ScriptedDevices.SerialAndonMonitor(Records).Concat(ScriptedDevices.SerialAndonMonitor(Records)), "/dev/ttyUSB5");
            BloodPressureObservation bc80 = new BC80().ReadData("");
            Assert.Equal(new[] { 1, 2 }, bc80.AllObservations.Keys.OrderBy(key => key));
            Assert.Equal(new[] { 120, 110 }, bc80.AllObservations[1].Select(reading => reading.Systolic));
            Assert.Equal("/dev/ttyUSB5", bc80.dataTransferPort);

            BloodPressureObservation bm65 = new BM65().ReadData("");
            Assert.Equal(General.ConnectionStatus.Success, bm65.ConnectionStatus);
            // BM65 is expected to return all three readings under key 0 instead of splitting them
            // into memories 1 and 2.
            Assert.Equal(new[] { 120, 110, 135 }, bm65.AllObservations[0].Select(reading => reading.Systolic));
            Assert.Single(bm65.AllObservations);
        }

        [Fact]
        public void GL32_ReadsItsRecordsOverTheSerialCable()
        {
            // Record bytes read as decimal digits: "01 23" is 123 mg/dL and "23 11 05 08 30" is
            // 2023-11-05 08:30; the last bytes 40 and 80 are expected as Pre and Post.
            var lines = new List<string> { "> AA F4 F4 F4 F4 F4 F4 F4", "< 55 F4 F4 F4 F4 F4 F4 F4", "> A2 F4 F4 F4 F4 F4 F4 F4", "< 02 F4 F4 F4 F4 F4 F4 F4",
                "> A3 01 F4 F4 F4 F4 F4 F4", "< 01 23 23 11 05 08 30 40", "> A3 02 F4 F4 F4 F4 F4 F4", "< 00 98 24 02 29 19 05 80" };
            // The second exchange repeats the greeting and count request, but the count answer is
            // 00.
            lines.AddRange(lines.Take(3).Concat(new[] { "< 00 F4 F4 F4 F4 F4 F4 F4" }));
            Cable(lines, "/dev/ttyUSB6");
            BloodGlucoseObservation observation = new GL32().ReadData();
            Assert.Equal(General.ConnectionStatus.Success, observation.ConnectionStatus);
            var readings = observation.AllObservations[0];
            Assert.Equal(new[] { 123, 98 }, readings.Select(reading => reading.SugarInmgdL));
            // The expected values equal mg/dL divided by 18, rounded to two places: 123 / 18 =
            // 6.83 and 98 / 18 = 5.44.
            Assert.Equal(new[] { 6.83m, 5.44m }, readings.Select(reading => reading.SugarInmmolL));
            Assert.Equal(new[] { new DateTime(2023, 11, 5, 8, 30, 0), new DateTime(2024, 2, 29, 19, 5, 0) }, readings.Select(reading => reading.Time));
            Assert.Equal(new[] { General.MeasurementType.Pre, General.MeasurementType.Post }, readings.Select(reading => reading.MeasurementType).ToArray());

            BloodGlucoseObservation empty = new GL32().ReadData();
            // Object arrays let one assertion check both the failure status and the NoDataFound
            // code.
            Assert.Equal(new object[] { General.ConnectionStatus.Failure, General.ConnectionErrorCode.NoDataFound }, new object[] { empty.ConnectionStatus, empty.ConnectionErrorCode });
        }
    }
}
