/*
 * Checks core helpers against expected numbers and registry contents. Those helpers are the
 * blood-pressure and Unix-time values used for uploads, a power-management search below a USB
 * device key, and the Prolific driver checks that read DriverDesc and DriverVersion from a
 * device-class key. The registry tests create keys under HKEY_LOCAL_MACHINE and leave them in
 * place.
 */
using System;
using System.IO;
using Evmeria.HMPro.Core.Enums;
using Evmeria.HMPro.Core.Utility;
using Microsoft.Win32;
using Xunit;

namespace Evmeria.Tests
{
    public class CoreTests
    {
        [Fact]
        public void UploadValues_MeanArterialPressureAndUnixTime()
        {
            // 120/80 must give 93, which is (120 + 2 × 80) / 3 = 93.33 with the fraction dropped.
            Assert.Equal(93, GeneralMethods.CalculateMADValue(120, 80));
            Assert.Equal(1700000000L, GeneralMethods.DateTimeToUnix(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc)));
            DateTime local = new DateTime(2024, 3, 5, 14, 7, 9, DateTimeKind.Local);
            // A Local-kind time must give the same seconds as DateTimeOffset, so the machine's
            // offset is applied before counting from the epoch.
            Assert.Equal(new DateTimeOffset(local).ToUnixTimeSeconds(), GeneralMethods.DateTimeToUnix(local));
        }

        [Fact]
        public void SearchForHIDDeviceRegistryKeys_FindsEnabledPowerManagementOnly()
        {
            string device = @"SYSTEM\CurrentControlSet\Enum\USB\VID_04D9&PID_8010";
            // OpenSubKey returns null for a missing key, so the search must answer false when
            // handed null.
            Assert.False(HelperMethods.SearchForHIDDeviceRegistryKeys(Registry.LocalMachine.OpenSubKey(device + "_absent", false)));
            // The values sit two levels below the device key, under an instance key and then
            // Device Parameters, so the search has to descend through the instance subkeys.
            using (RegistryKey parameters = Registry.LocalMachine.CreateSubKey(device + @"\5&1a2b&0&1\Device Parameters"))
            {
                parameters.SetValue("SelectiveSuspendEnabled", 1);
                // SelectiveSuspendEnabled alone does not count. EnhancedPowerManagementEnabled set
                // to 1 makes the search true, and setting it back to 0 makes it false again.
                Assert.False(HelperMethods.SearchForHIDDeviceRegistryKeys(Registry.LocalMachine.OpenSubKey(device, false)));
                parameters.SetValue("EnhancedPowerManagementEnabled", 1);
                Assert.True(HelperMethods.SearchForHIDDeviceRegistryKeys(Registry.LocalMachine.OpenSubKey(device, false)));
                parameters.SetValue("EnhancedPowerManagementEnabled", 0);
                Assert.False(HelperMethods.SearchForHIDDeviceRegistryKeys(Registry.LocalMachine.OpenSubKey(device, false)));
            }
        }

        [Fact]
        public void ProlificDriverChecks_ReadTheInstalledDriverVersion()
        {
            string name = "Prolific USB-to-Serial Comm Port";
            Assert.False(HelperMethods.CheckIfDeviceDriversInstalled(name));
            Assert.False(HelperMethods.CheckIfDeviceDriversInstalled(GeneralDeclaration.GLDriverName));
            Assert.EndsWith(@"drivers\PL2303_Prolific_DriverInstaller_v1210.exe", GeneralDeclaration.CommonApplicationDataPath + @"drivers\" + GeneralDeclaration.gldriverFileName);
            Assert.Equal(Enumeration.ProlificDriverVersionCheck.SUPPORT3_3_11_152, HelperMethods.CheckValidProlificDeviceDrivers(name, "3.3.11.152"));
            using (RegistryKey driver = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e978-e325-11ce-bfc1-08002be10318}\0003"))
            {
                driver.SetValue("DriverDesc", name);
                driver.SetValue("DriverVersion", "3.8.39.0");
                Assert.True(HelperMethods.CheckIfDeviceDriversInstalled(name));
                // GLDriverName is found through the same Prolific entry, while an unrelated
                // description is not.
                Assert.True(HelperMethods.CheckIfDeviceDriversInstalled(GeneralDeclaration.GLDriverName));
                Assert.False(HelperMethods.CheckIfDeviceDriversInstalled("Silicon Labs CP210x USB to UART Bridge"));
                Assert.Equal(Enumeration.ProlificDriverVersionCheck.NOTSUPPORTED, HelperMethods.CheckValidProlificDeviceDrivers(name, "3.3.11.152"));
                driver.SetValue("DriverVersion", "3.3.11.152");
                Assert.Equal(Enumeration.ProlificDriverVersionCheck.SUPPORT3_3_11_152, HelperMethods.CheckValidProlificDeviceDrivers(name, "3.3.11.152"));
            }
        }
    }
}
