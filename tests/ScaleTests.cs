using System;
using System.Collections.Generic;
using System.Linq;
using Evmeria.DeviceCommunicator.SupportLib.Devices.DiagnosticScale;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using Xunit;
using DiagnosticScale = Evmeria.DeviceCommunicator.SupportLib.Measure.DiagnosticScale;

namespace Evmeria.Tests
{
    public class ScaleTests
    {
        private readonly ScriptedDevices devices = new ScriptedDevices();
        /// <summary>
        /// A fresh zero-filled image per test, since xUnit builds a new instance each time;
        /// anything not put stays 0.
        /// </summary>
        private readonly byte[,] memory = new byte[1024, 8];

        /// <summary>
        /// Writes a big-endian value of the given byte length at a line of the scale's memory.
        /// </summary>
        private void Put(int line, int offset, long value, int length)
        {
            // Writes from the last byte back, shifting 8 bits each step, so 7250 with length 2 is
            // 0x1C52 → bytes 1C 52.
            for (int i = length - 1; i >= 0; i--, value >>= 8)
            {
                memory[line, offset + i] = (byte)value;
            }
        }

        /// <summary>
        /// Observation n of a user block: the 16-bit fields (weight, fat, water, muscles, bones,
        /// upper fat, lower fat, upper muscles, lower muscles, BMR) and the time.
        /// </summary>
        private void PutObservation(int user, int n, int[] fields, DateTime time)
        {
            int[] bases = { 0, 8, 16, 24, 32, 40, 64, 72, 80, 88 };
            for (int f = 0; f < bases.Length; f++)
            {
                Put(96 * user + bases[f] + n / 4, 2 * (n % 4), fields[f], 2);
            }

            Put(96 * user + 48 + n / 2, 4 * (n % 2), (long)(time - new DateTime(2000, 1, 1)).TotalSeconds, 4);
        }

        private void PutProfile(int user, string initials, int birthYear, int month, int day, int height, int genderAndActivity, int observations)
        {
            byte[] profile = { (byte)(user + 1), 0, 0, 0, (byte)(birthYear >> 8), (byte)birthYear, (byte)month, (byte)day, (byte)height, (byte)genderAndActivity, (byte)observations, (byte)(30 - observations), 70, 0, 0, 0 };
            for (int i = 0; i < initials.Length; i++)
            {
                profile[1 + i] = (byte)initials[i];
            }

            for (int i = 0; i < 16; i++)
            {
                memory[992 + 2 * user + i / 8, i % 8] = profile[i];
            }
        }

        private List<string> Script()
        {
            // A single opening write, then all 1024 lines in order.
            var lines = new List<string> { "> 00 10 00 00 00 00 00 00 00" };
            for (int line = 0; line < 1024; line++)
            {
                lines.Add("< " + ScriptedDevices.Hex(Enumerable.Range(0, 8).Select(i => memory[line, i])));
            }

            return lines;
        }

        [Fact]
        public void BF105_ReadsEachUsersReadingsProfileAndSettings()
        {
            PutProfile(0, "ABC", 1980, 5, 17, 175, 0x02, 2);
            PutObservation(0, 0, new[] { 7250, 235, 550, 401, 31, 200, 250, 300, 350, 1650 }, new DateTime(2024, 3, 5, 7, 30, 0));
            PutObservation(0, 1, new[] { 7180, 230, 552, 405, 30, 198, 247, 302, 351, 1642 }, new DateTime(2024, 3, 6, 7, 45, 10));
            PutProfile(1, "XYZ", 1992, 11, 2, 162, 0x14, 1);
            PutObservation(1, 0, new[] { 5830, 281, 512, 352, 24, 260, 290, 270, 330, 1300 }, new DateTime(2024, 2, 1, 20, 5, 0));
            // Users 3 to 10 get profiles with no readings, and they still appear as empty lists
            // under their ids.
            for (int user = 2; user < 10; user++)
            {
                PutProfile(user, "", 1970, 1, 1, 170, 0x00, 0);
            }

            // On the settings line, 24 3 6 9 15 give the system date 2024-03-06 09:15.
            byte[] settings = { 24, 3, 6, 9, 15, 1, 1, 1 };
            for (int i = 0; i < 8; i++)
            {
                memory[1020, i] = settings[i];
            }

            memory[1021, 0] = 1;
            "BF105".Select((c, i) => memory[1022, i] = (byte)c).ToList();
            devices.Plug("04D9_8010", Script());

            var scale = new BF105();
            Assert.True(scale.CheckIfDeviceIsConnected());
            DiagnosticScaleObservation observation = scale.ReadData();

            Assert.Equal(General.ConnectionStatus.Success, observation.ConnectionStatus);
            Assert.Equal(Enumerable.Range(1, 10), observation.AllObservations.Keys.OrderBy(key => key));
            Assert.Equal("BF105", observation.DeviceName);
            Assert.Equal(General.Unit.Lb, observation.Unit);
            Assert.Equal(General.Language.English, observation.Language);
            Assert.True(observation.GuestMode);
            Assert.Equal(new DateTime(2024, 3, 6, 9, 15, 0), observation.SystemDate);

            UserDetail first = observation.UserDetails[1], second = observation.UserDetails[2];
            // Gender and activity byte 0x02 decodes as Male with activity 3, and 0x14 as Female
            // with activity 5.
            Assert.Equal(new object[] { 1, "ABC", new DateTime(1980, 5, 17), 175, General.Gender.Male, 3, 2, 70 },
                new object[] { first.UserId, first.UserInitials, first.Birthday, first.Height, first.Gender, first.ActivityLevel, first.NoOfObservations, first.TargetWeight });
            Assert.Equal(new object[] { "XYZ", General.Gender.Female, 5, 1 }, new object[] { second.UserInitials, second.Gender, second.ActivityLevel, second.NoOfObservations });

            List<DiagnosticScale> user1 = observation.AllObservations[1];
            // Weight is stored in hundredths of a kilogram, 7250 → 72.5 kg. The pound values match
            // about 2.2046 lb per kg to one decimal, 159.83 → 159.8.
            Assert.Equal(new[] { 72.5m, 71.8m }, user1.Select(reading => reading.WeightInKG));
            Assert.Equal(new[] { 159.8m, 158.3m }, user1.Select(reading => reading.WeightInLb));
            Assert.Equal(new[] { new DateTime(2024, 3, 5, 7, 30, 0), new DateTime(2024, 3, 6, 7, 45, 10) }, user1.Select(reading => reading.Date));
            DiagnosticScale reading0 = user1[0];
            // The other fields are tenths, so 235 → 23.5 and 31 → 3.1.
            Assert.Equal(new[] { 23.5m, 55.0m, 40.1m, 3.1m, 20.0m, 25.0m, 30.0m, 35.0m },
                new[] { reading0.BodyFat, reading0.Water, reading0.Muscles, reading0.BonesInKG, reading0.UpperBodyFat, reading0.LowerBodyFat, reading0.UpperBodyMuscles, reading0.LowerBodyMuscles });
            Assert.Equal(1650, reading0.BMR);
            // AMR comes out as BMR times a factor: 1650 × 1.5 = 2475 here and 1300 × 2.0 = 2600
            // for the second user.
            Assert.Equal(2475, reading0.AMR);
            DiagnosticScale reading2 = observation.AllObservations[2].Single();
            Assert.Equal(58.3m, reading2.WeightInKG);
            Assert.Equal(2600, reading2.AMR);
            Assert.Equal(new[] { 1, 1, 2 }, user1.Append(reading2).Select(reading => reading.UserId));
            Assert.Empty(observation.AllObservations[3]);
        }

        [Fact]
        public void ScaleErrors_NoDeviceNoReadingsAndShortDump()
        {
            DiagnosticScaleObservation observation = new BF105().ReadData();
            Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.NoDeviceDetected, observation.ConnectionErrorCode);

            devices.Plug("04D9_8010", Script());
            // The fresh image is all zeros, so no profile has readings and the read gives
            // NoDataFound.
            observation = new BF105().ReadData();
            Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.NoDataFound, observation.ConnectionErrorCode);

            // Take(1000) keeps the write and only 999 of the 1024 lines, which ends as
            // DeviceNeedsToBeDetectedAgain.
            devices.Plug("04D9_8010", Script().Take(1000));
            observation = new BF105().ReadData();
            Assert.Equal(General.ConnectionStatus.Failure, observation.ConnectionStatus);
            Assert.Equal(General.ConnectionErrorCode.DeviceNeedsToBeDetectedAgain, observation.ConnectionErrorCode);
        }

        [Fact]
        public void BF480_ReadsThroughTheBF105Exchange()
        {
            PutProfile(0, "MKL", 1975, 2, 28, 181, 0x01, 2);
            PutObservation(0, 0, new[] { 8120, 190, 580, 450, 38, 180, 200, 420, 430, 1850 }, new DateTime(2024, 5, 1, 6, 0, 0));
            PutObservation(0, 1, new[] { 8094, 188, 582, 452, 38, 179, 199, 421, 431, 1848 }, new DateTime(2024, 5, 2, 6, 5, 0));
            new byte[] { 24, 5, 2, 6, 10, 0, 0, 1 }.Select((b, i) => memory[1020, i] = b).ToList();
            "BF480".Select((c, i) => memory[1022, i] = (byte)c).ToList();
            devices.Plug("04D9_8010", Script());
            DiagnosticScaleObservation observation = new BF480().ReadData();
            Assert.Equal(General.ConnectionStatus.Success, observation.ConnectionStatus);
            Assert.Equal("BF480", observation.DeviceName);
            Assert.Equal(new[] { 81.2m, 80.9m }, observation.AllObservations[1].Select(reading => reading.WeightInKG));
            Assert.Equal(new[] { 19.0m, 18.8m }, observation.AllObservations[1].Select(reading => reading.BodyFat));
            // 1850 × 1.4 = 2590.
            Assert.Equal(2590, observation.AllObservations[1][0].AMR);
        }
    }
}
