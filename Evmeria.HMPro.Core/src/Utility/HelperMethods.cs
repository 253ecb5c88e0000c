namespace Evmeria.HMPro.Core.Utility
{
    using System;
    using System.IO;
    using Evmeria.HMPro.Core.Enums;
    using Microsoft.Win32;

    /// <summary>
    /// Logging, and the lookups of the system's version, devices and drivers.
    /// </summary>
    public static class HelperMethods
    {
        /// <summary>
        /// The folder of the application's logs, which the footer's "save log" zips.
        /// </summary>
        private static readonly string LogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Evmeria HealthManager Pro";

        /// <summary>
        /// Appends a text to the log file.
        /// </summary>
        public static void ErrorLogforstring(string logFileName, string text)
        {
            Directory.CreateDirectory(LogFolderPath);
            File.AppendAllText(LogFolderPath + @"\" + logFileName, text + Environment.NewLine);
        }

        /// <summary>
        /// Appends an exception, with the time it was logged, to the log file.
        /// </summary>
        public static void ApplicationErrorLog(string logFileName, Exception ex)
        {
            ErrorLogforstring(logFileName, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss:fff") + " : " + ex);
        }

        /// <summary>
        /// The version of the operating system as "major.minor".
        /// </summary>
        public static string GetCurrentWindowsVersion()
        {
            return Environment.OSVersion.Version.ToString(2);
        }

        /// <summary>
        /// True when a "Device Parameters" key below the device's key has enhanced power management enabled.
        /// </summary>
        public static bool SearchForHIDDeviceRegistryKeys(RegistryKey registryKey)
        {
            if (registryKey == null)
            {
                return false;
            }

            foreach (string subKeyName in registryKey.GetSubKeyNames())
            {
                using (RegistryKey subKey = registryKey.OpenSubKey(subKeyName, false))
                {
                    if (subKeyName.Equals("Device Parameters", StringComparison.InvariantCultureIgnoreCase)
                        ? Convert.ToInt32(subKey.GetValue("EnhancedPowerManagementEnabled", 0)) != 0
                        : SearchForHIDDeviceRegistryKeys(subKey))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when a device driver with this description is installed.
        /// </summary>
        public static bool CheckIfDeviceDriversInstalled(string driverName)
        {
            return FindDriverVersion(driverName) != null;
        }

        /// <summary>
        /// NOTSUPPORTED when the installed driver of this device has another version than the supported one.
        /// </summary>
        public static Enumeration.ProlificDriverVersionCheck CheckValidProlificDeviceDrivers(string deviceName, string version)
        {
            string installedVersion = FindDriverVersion(deviceName);
            return installedVersion == null || installedVersion == version
                ? Enumeration.ProlificDriverVersionCheck.SUPPORT3_3_11_152
                : Enumeration.ProlificDriverVersionCheck.NOTSUPPORTED;
        }

        /// <summary>
        /// The DriverVersion of the first installed driver whose DriverDesc is this name, or null.
        /// </summary>
        private static string FindDriverVersion(string driverName)
        {
            using (RegistryKey classKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class", false))
            {
                if (classKey == null || string.IsNullOrEmpty(driverName))
                {
                    return null;
                }

                foreach (string deviceClass in classKey.GetSubKeyNames())
                {
                    using (RegistryKey deviceClassKey = classKey.OpenSubKey(deviceClass, false))
                    {
                        foreach (string driver in deviceClassKey.GetSubKeyNames())
                        {
                            using (RegistryKey driverKey = deviceClassKey.OpenSubKey(driver, false))
                            {
                                if (driverName.Equals(driverKey?.GetValue("DriverDesc") as string, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    return Convert.ToString(driverKey.GetValue("DriverVersion"));
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }
    }
}
