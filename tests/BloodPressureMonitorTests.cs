/*
 * Plays scripted USB exchanges to the blood pressure monitor classes and checks the
 * BloodPressureObservation that each read returns: its connection status, its error code and the
 * readings grouped by memory number in AllObservations. ScriptedDevices builds a script as text
 * lines of requests and answers and plugs it under an id string; cutting a script short makes the
 * device fall silent at a chosen step. BM70 and BM75 go through the static port of the BM70 USB
 * library, so each of their tests first stores a new UsbHidPort there, leaving no state from an
 * earlier test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using Xunit;
using BloodPressure = Evmeria.DeviceCommunicator.SupportLib.Measure.BloodPressure;

namespace Evmeria.Tests
{
    public class BloodPressureMonitorTests
    {
        private readonly ScriptedDevices devices = new ScriptedDevices();

        // 120/80 pulse 70, 2023-05-12 14:07, memory 1; 135/85 pulse 66, 2024-06-03 08:30, memory 2,
        // bad sitting position (month bit 7) and irregular heartbeat (year bit 7); 110/70 pulse 60,
        // 2024-01-20 21:45, memory 1.
        private static readonly byte[][] AndonRecords =
        {
            new byte[] { 95, 55, 70, 0x05, 0x0C, 14, 7, 23 },
            new byte[] { 110, 60, 66, 0x86, 0x83, 8, 30, 0x98 },
            new byte[] { 85, 45, 60, 0x01, 0x14, 21, 45, 24 }
        };

        /// <summary>
        /// regularHeartbeat is true for a reading without the irregular-heartbeat flag: the second
        /// Andon record, which carries that flag, is checked with false.
        /// </summary>
        private static void AssertReading(BloodPressure reading, int systolic, int diastolic, int pulse, DateTime time, bool regularHeartbeat)
        {
            Assert.Equal(systolic, reading.Systolic);
            Assert.Equal(diastolic, reading.Diastolic);
            Assert.Equal(pulse, reading.Pulse);
            Assert.Equal(time, reading.Time);
            Assert.Equal(time.Date, reading.Date);
            Assert.Equal(regularHeartbeat, reading.IsRegularHeartbitDetacted);
        }

        /// <summary>
        /// Records keep the order they are sent in within a memory: the first and third records
        /// land in memory 1, in that order, and only the second lands in memory 2.
        /// </summary>
        private static void AssertAndonReadings(BloodPressureObservation observation)
        {
            Assert.Equal(General.ConnectionStatus.Success, observation.ConnectionStatus);
            Assert.Equal(new[] { 1, 2 }, observation.AllObservations.Keys.OrderBy(key => key));
            List<BloodPressure> memory1 = observation.AllObservations[1], memory2 = observation.AllObservations[2];
            Assert.Equal(2, memory1.Count);
            AssertReading(memory1[0], 120, 80, 70, new DateTime(2023, 5, 12, 14, 7, 0), true);
            AssertReading(memory1[1], 110, 70, 60, new DateTime(2024, 1, 20, 21, 45, 0), true);
            AssertReading(memory2.Single(), 135, 85, 66, new DateTime(2024, 6, 3, 8, 30, 0), false);
        }

        [Fact]
        public void BC58_ReadsItsMemoriesOverHid()
        {
            devices.Plug("0C45_7406", ScriptedDevices.AndonMonitor(AndonRecords));
            var monitor = new BC58();
            Assert.True(monitor.checkIfDeviceIsHID());
            BloodPressureObservation observation = monitor.ReadData("");
            AssertAndonReadings(observation);
            Assert.True(observation.AllObservations[1][0].IsValidSittingPossition);
            Assert.False(observation.AllObservations[2][0].IsValidSittingPossition);
        }

        [Fact]
        public void BM58_ReadsItsMemoriesOverHid()
        {
            devices.Plug("0C45_7406", ScriptedDevices.AndonMonitor(AndonRecords));
            var monitor = new BM58();
            Assert.True(monitor.checkIfDeviceIsHID());
            BloodPressureObservation observation = monitor.ReadData("");
            AssertAndonReadings(observation);
            Assert.False(observation.AllObservations[2][0].IsValidSittingPossition);
        }

        [Fact]
        public void BM55_ReadsItsMemoriesWithTheRestFlag()
        {
            devices.Plug("0C45_7406", ScriptedDevices.AndonMonitor(AndonRecords));
            BloodPressureObservation observation = new BM55().ReadData();
            AssertAndonReadings(observation);
            // BM55 and BM85 report through HSDValue the same bad-sitting flag that BC58 and BM58
            // report through IsValidSittingPossition: the flagged record in memory 2 gives false
            // in both.
            Assert.Equal(true, observation.AllObservations[1][0].HSDValue);
            Assert.Equal(false, observation.AllObservations[2][0].HSDValue);
        }

        [Fact]
        public void BM85_ReadsItsMemoriesWithTheRestFlag()
        {
            devices.Plug("0C45_7406", ScriptedDevices.AndonMonitor(AndonRecords));
            BloodPressureObservation observation = new BM85().ReadData();
            AssertAndonReadings(observation);
            Assert.Equal(true, observation.AllObservations[1][0].HSDValue);
            Assert.Equal(false, observation.AllObservations[2][0].HSDValue);
        }

        [Fact]
        public void BM75_ReadsItsMemoriesThroughTheBM70UsbLibrary()
        {
            // BM75 talks through this static port, so a fresh one keeps an earlier test's device
            // or handlers out of this read.
            Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration.usb = new Evmeria.DeviceCommunicator.BM70UsbLibrary.UsbHidPort();
            // Month | low year bits << 4, high year bits << 5 | day, hour, minute, flags (bit 7
            // irregular heartbeat, bits 5-4 "01" bad rest, bit 0 systolic bit 8), systolic, diastolic,
            // pulse: 2021-03-15 09:05 128/82 p72; 2023-11-30 18:40 260/95 p88 irregular heartbeat;
            // 2022-07-04 07:00 141/90 p64 in memory 2 with a bad rest.
            devices.Plug("0B0C_2329", ScriptedDevices.BM75Monitor(2, 1,
                new byte[] { 0x53, 0x2F, 9, 5, 0x00, 128, 82, 72 },
                new byte[] { 0x7B, 0x3E, 18, 40, 0x81, 4, 95, 88 },
                new byte[] { 0x67, 0x24, 7, 0, 0x10, 141, 90, 64 }));
            BloodPressureObservation observation = new BM75().ReadData();
            Assert.Equal(General.ConnectionStatus.Success, observation.ConnectionStatus);
            List<BloodPressure> memory1 = observation.AllObservations[1], memory2 = observation.AllObservations[2];
            Assert.Equal(2, memory1.Count);
            // Memory 1 comes back newest first: the second record sent, from 2023, is expected
            // ahead of the first, from 2021.
            AssertReading(memory1[0], 260, 95, 88, new DateTime(2023, 11, 30, 18, 40, 0), false);
            AssertReading(memory1[1], 128, 82, 72, new DateTime(2021, 3, 15, 9, 5, 0), true);
            AssertReading(memory2.Single(), 141, 90, 64, new DateTime(2022, 7, 4, 7, 0, 0), true);
            // The first record's flags of 0x00 give HSDValue true, while the memory 2 record's
            // 0x10 sets bits 5-4 to "01", a bad rest, and gives false.
            Assert.Equal(true, memory1[1].HSDValue);
            Assert.Equal(false, memory2[0].HSDValue);
        }

        [Fact]
        public void NoDevice_GivesNoDeviceDetected()
        {
            Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration.usb = new Evmeria.DeviceCommunicator.BM70UsbLibrary.UsbHidPort();
            Assert.False(new BC58().checkIfDeviceIsHID());
            // With nothing plugged in, every read gives Failure with NoDeviceDetected and an
            // empty, not null, AllObservations. BM58 is read through ReadDataForHID directly.
            foreach (BloodPressureObservation observation in new[] { new BM55().ReadData(), new BM85().ReadData(), new BM58().ReadDataForHID(), new BM75().ReadData() })
            {
                Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
                Assert.Equal(General.ConnectionErrorCode.NoDeviceDetected, observation.ConnectionErrorCode);
                Assert.Empty(observation.AllObservations);
            }
        }

        [Fact]
        public void StepWithoutAnswer_GivesDataTransferFailure()
        {
            List<string> script = ScriptedDevices.AndonMonitor(AndonRecords);
            // The script stops just before the request starting "00 A2", so the device is found
            // but falls silent mid-transfer, which must give DataTransferFailure rather than
            // NoDeviceDetected.
            devices.Plug("0C45_7406", script.Take(script.FindIndex(line => line.StartsWith("> 00 A2"))));
            BloodPressureObservation observation = new BC58().ReadData("");
            Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.DataTransferFailure, observation.ConnectionErrorCode);

            // Only the first two script lines remain, so BM55 likewise fails once the device stops
            // answering early.
            devices.Plug("0C45_7406", script.Take(2));
            observation = new BM55().ReadData();
            Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.DataTransferFailure, observation.ConnectionErrorCode);
        }

        [Fact]
        public void UndecodableRecord_GivesFormatError()
        {
            // The second record differs from the first only in its month byte, which is 0 instead
            // of 5, so it gives no valid date and decoding must fail with FormateDataError.
            devices.Plug("0C45_7406", ScriptedDevices.AndonMonitor(AndonRecords[0], new byte[] { 95, 55, 70, 0x00, 0x0C, 14, 7, 23 }));
            foreach (BloodPressureObservation observation in new[] { new BC58().ReadData(""), new BM55().ReadData(), new BM85().ReadData() })
            {
                Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
                Assert.Equal(General.ConnectionErrorCode.FormateDataError, observation.ConnectionErrorCode);
            }
        }

        /// <summary>
        /// A failed read must not leave the instance unusable. Reading twice on the same instance
        /// also shows that nothing from the first read carries over, since the record counts would
        /// not match if it did.
        /// </summary>
        [Fact]
        public void BM55AndBM85_ReadAgainOnTheSameInstanceAfterAFailure()
        {
            var bm55 = new BM55();
            var bm85 = new BM85();
            Assert.Equal(General.ConnectionStatus.Failure, bm55.ReadData().ConnectionStatus);
            Assert.Equal(General.ConnectionStatus.Failure, bm85.ReadData().ConnectionStatus);
            devices.Plug("0C45_7406", ScriptedDevices.AndonMonitor(AndonRecords));
            AssertAndonReadings(bm55.ReadData());
            AssertAndonReadings(bm55.ReadData());
            AssertAndonReadings(bm85.ReadData());
            AssertAndonReadings(bm85.ReadData());
        }

        [Fact]
        public void BM75_StopsPollingAnUnpluggedDevice()
        {
            Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration.usb = new Evmeria.DeviceCommunicator.BM70UsbLibrary.UsbHidPort();
            // The device sends its records, then nothing more: no run of empty reports ends the polling.
            List<string> script = ScriptedDevices.BM75Monitor(1, 0, new byte[] { 0x53, 0x2F, 9, 5, 0x00, 128, 82, 72 });
            // The -1 also drops the line just before the first empty report, so the device stops
            // answering once it has sent its records.
            devices.Plug("0B0C_2329", script.Take(script.IndexOf("< 00 00 00 00 00 00 00 00 00") - 1));
            // ReadData runs on a task because it keeps polling, and the test needs to unplug the
            // device while the read is running.
            var read = System.Threading.Tasks.Task.Run(() => new BM75().ReadData());
            // The pause lets the read reach its polling before the first unplug.
            System.Threading.Thread.Sleep(300);
            // Unplugged: the removal handler leaves an unbound port, so the next poll cannot be sent.
            for (int i = 0; i < 50 && !read.Wait(200); i++)
            {
                // Up to 50 tries of 200 ms each bound the wait at about ten seconds, and each try
                // swaps in a fresh port again.
                Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration.usb = new Evmeria.DeviceCommunicator.BM70UsbLibrary.UsbHidPort();
            }

            // Checking IsCompleted first means a read that never ends fails this assert instead of
            // blocking the test on Result.
            Assert.True(read.IsCompleted);
            Assert.Equal(General.ConnectionStatus.Failure, read.Result.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.DataTransferFailure, read.Result.ConnectionErrorCode);
        }

        [Fact]
        public void BM70_ReadsThroughTheBM75Exchange()
        {
            Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration.usb = new Evmeria.DeviceCommunicator.BM70UsbLibrary.UsbHidPort();
            devices.Plug("0B0C_2329", ScriptedDevices.BM75Monitor(1, 1,
                new byte[] { 0x53, 0x2F, 9, 5, 0x00, 128, 82, 72 },
                new byte[] { 0x67, 0x24, 7, 0, 0x80, 141, 90, 64 }));
            // BM70 uses the same scripted exchange as BM75, and the 0x80 flag marks the memory 2
            // reading as irregular.
            BloodPressureObservation observation = new BM70().ReadData();
            Assert.Equal(General.ConnectionStatus.Success, observation.ConnectionStatus);
            AssertReading(observation.AllObservations[1].Single(), 128, 82, 72, new DateTime(2021, 3, 15, 9, 5, 0), true);
            AssertReading(observation.AllObservations[2].Single(), 141, 90, 64, new DateTime(2022, 7, 4, 7, 0, 0), false);
        }
    }
}
