using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HealthManagerDriverFix
{
    internal class Program
    {

        #region Rollback Driver

        const uint ERROR_FILE_NOT_FOUND = 2; // The path that was specified for FullInfPath does not exist
        const uint ERROR_ACCESS_DENIED = 5;  // The caller does not have Administrator privileges
        /// <summary>
        /// SetupAPI codes have the high bit set. unchecked keeps them as negative ints, so they
        /// compare equal to GetLastWin32Error's int result.
        /// </summary>
        const int ERROR_NO_SUCH_DEVINST = unchecked((int)0xE000020B); // The value specified for HardwareId does not match any device on the system.
        const int ERROR_IN_WOW64 = unchecked((int)0xE0000235); // The calling application is a 32-bit application that is attempting to execute in a 64-bit environment.
        const uint ERROR_INVALID_FLAGS = 1004;
        const uint ERROR_INVALID_DATA = 13;
        const uint ERROR_NO_MORE_ITEMS = 259; // Backup driver is not set for the specified device.
        const uint ERROR_ELEMENT_NOT_FOUND = 1168; // Device not found in the device information set

        [DllImport("Newdev.dll", SetLastError = true)]
        private static extern bool UpdateDriverForPlugAndPlayDevices(
           [In] IntPtr hwndParent,
           [In, MarshalAs(UnmanagedType.LPStr)] string HardwareId,
           [In, MarshalAs(UnmanagedType.LPStr)] string FullInfPath,
           [In] uint InstallFlags,
           [Optional] out bool NeedReboot
       );

        static void Main(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                if (args[0].Equals("ProlificDriver", StringComparison.InvariantCultureIgnoreCase))
                {
                    bool reboot;
                    string InfPath = Application.StartupPath + "\\PL2303 Package\\ser2pl.inf";
                    // Flag 0x1 is INSTALLFLAG_FORCE, which installs this INF even if the current
                    // driver ranks higher. HardwareId and FullInfPath are marshalled as LPStr, so
                    // a startup path outside the ANSI code page may not round-trip.
                    bool ret = UpdateDriverForPlugAndPlayDevices(IntPtr.Zero, @"USB\VID_067B&PID_2303", InfPath, 0x1, out reboot);

                    // NeedReboot is reported whether or not the call succeeded.
                    if (reboot)
                    {
                        Console.WriteLine("Your computer needs to be restarted.");
                    }

                    if (ret)
                    {
                        Console.WriteLine("Driver updated successfully.");
                    }
                    else
                    {
                        // Read straight after the P/Invoke, before any other call can reset the
                        // last error. Every code is logged, and those listed below with their meaning.
                        int err = Marshal.GetLastWin32Error();
                        ApplicationErrorLog("Driver update failed with error code " + err + ".");
                        if (err == ERROR_FILE_NOT_FOUND)
                        {
                            ApplicationErrorLog("The path that was specified for FullInfPath does not exist.");
                            //The path that was specified for FullInfPath does not exist
                        }

                        if (err == ERROR_ACCESS_DENIED)
                        {
                            ApplicationErrorLog("The caller does not have Administrator privileges.");
                            //The caller does not have Administrator privileges
                        }
                        if (err == ERROR_IN_WOW64)
                        {
                            ApplicationErrorLog("The calling application is a 32-bit application that is attempting to execute in a 64-bit environment.");
                            //The calling application is a 32-bit application that is attempting to execute in a 64-bit environment
                        }

                        if (err == ERROR_NO_SUCH_DEVINST)
                        {
                            ApplicationErrorLog("The value specified for HardwareId does not match any device on the system.");
                            //The value specified for HardwareId does not match any device on the system
                        }

                        // Message text is kept as it stands; the flags passed above are 0x1.
                        if (err == ERROR_INVALID_FLAGS)
                        {
                            ApplicationErrorLog("The value specified for Flags is not equal to zero or ROLLBACK_FLAG_NO_UI.");
                            //The value specified for Flags is not equal to zero or ROLLBACK_FLAG_NO_UI
                        }

                        if (err == ERROR_NO_MORE_ITEMS)
                        {
                            ApplicationErrorLog("A backup driver is not set for the device.");
                            //A backup driver is not set for the device
                        }
                    }
                }
                else if (args[0].Equals("HID-USBDevice", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Each OpenSubKey returns null when that device has never been enumerated, and
                    // Search_For_Registry_Keys skips null. These keys are opened read-only, which
                    // is enough to list subkeys. Reading HKLM\...\Enum and writing below it
                    // generally needs elevation.
                    Search_For_Registry_Keys(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_04D9&PID_8010", false));
                    Search_For_Registry_Keys(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_1130&PID_0202&MI_00", false));
                    Search_For_Registry_Keys(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_1130&PID_0202&MI_01", false));
                    Search_For_Registry_Keys(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_0C45&PID_7406", false));
                }
                else
                {
                    // Unreachable in practice, since the outer check already ensured args is
                    // non-empty. Here args[0] is an unrecognised command, and it gets logged.
                    if (args == null || args.Length == 0)
                    {
                        ApplicationErrorLog("args is null");
                    }
                    else
                    {
                        ApplicationErrorLog(args[0]);
                    }
                }
            }
            else
            {
                Console.WriteLine("args is null");
            }
        }

        public static void Search_For_Registry_Keys(RegistryKey registryKey)
        {
            if (registryKey != null)
            {
                if (registryKey.SubKeyCount > 0)
                {
                    string[] subFolderNames = registryKey.GetSubKeyNames();

                    foreach (string subFolderName in subFolderNames)
                    {
                        if (subFolderName.Equals("Device Parameters", StringComparison.InvariantCultureIgnoreCase))
                        {
                            try
                            {
                                // Only "Device Parameters" is opened writable, so the write in
                                // Search_For_Registry_Value needs write access to HKLM at this
                                // level. If that is refused, the key stays unchanged and the
                                // error is logged.
                                Search_For_Registry_Value(registryKey.OpenSubKey(subFolderName, true));
                            }
                            catch (Exception ex) { ApplicationErrorLog(ex.Message); }
                        }
                        else
                        {
                            try
                            {
                                Search_For_Registry_Keys(registryKey.OpenSubKey(subFolderName, false));
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
        }

        public static void Search_For_Registry_Value(RegistryKey subKey)
        {
            // subKey is not null-checked here. A null passed from OpenSubKey throws, and the
            // caller's catch logs it.
            if (subKey.ValueCount > 0)
            {
                for (int i = 0; i < subKey.ValueCount; i++)
                {
                    // GetValueNames() is read again on every turn, so each name costs a full
                    // registry enumeration. The loop bound also rereads ValueCount.
                    if (subKey.GetValueNames()[i].
                        Equals("EnhancedPowerManagementEnabled", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Console.WriteLine(subKey.GetValueNames()[i]);
                        // Writes the int 0, so the value is stored as REG_DWORD 0 whatever its
                        // type was before. Only a value that already exists is changed; none is
                        // created.
                        subKey.SetValue(subKey.GetValueNames()[i], 0);
                    }
                }
            }
        }

        #endregion

        #region Error Log

        public static void ApplicationErrorLog(string errorLog)
        {
            string filePath;
            // The presence of this bundled installer marks a deployed layout, and then logs go
            // under the startup folder. Otherwise they go under LocalApplicationData.
            // CheckForLogDirectory repeats the same test and must stay in step with it, or
            // AppendAllText targets a directory nobody created.
            string installerPath = Application.StartupPath + "\\drivers\\PL2303_Prolific_DriverInstaller_v1210.exe";
            bool isDeploy = File.Exists(installerPath);

            if (isDeploy)
            {
                filePath = Application.StartupPath + "\\Logs\\" + "ApplicationErrorLog.txt";
            }
            else
            {
                DirectoryInfo directoryInfo =
                                new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                filePath = directoryInfo.FullName + "\\Evmeria\\Evmeria HealthManagerPro\\Logs\\" + "ApplicationErrorLog.txt";
            }

            // Must run before the appends, because File.AppendAllText creates the file but not
            // missing directories.
            CheckForLogDirectory();

            // Six separate appends, each opening and closing the file. Concurrent writers could
            // interleave between them.
            File.AppendAllText(filePath, "=======================================================================================" + Environment.NewLine);
            File.AppendAllText(filePath, "Rollback PL-2303 Driver : ");
            File.AppendAllText(filePath, Environment.NewLine);
            // An explicit en-US culture keeps the '/' and ':' separators fixed regardless of user
            // locale. Example: 05/03/2024 14:07:09:123.
            File.AppendAllText(filePath, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss:fff",
                                       new CultureInfo("en-US")) + " : " + errorLog);
            File.AppendAllText(filePath, Environment.NewLine);
            File.AppendAllText(filePath, "=======================================================================================" + Environment.NewLine);
        }

        public static void CheckForLogDirectory()
        {
            string stPath;
            string installerPath = Application.StartupPath + "\\drivers\\PL2303_Prolific_DriverInstaller_v1210.exe";
            bool isDeploy = File.Exists(installerPath);

            if (isDeploy)
            {
                stPath = Application.StartupPath + "\\Logs\\";
            }
            else
            {
                DirectoryInfo directoryInfo =
                                new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                stPath = directoryInfo.FullName + "\\Evmeria\\Evmeria HealthManagerPro\\Logs\\";
            }

            if (!Directory.Exists(stPath))
            {
                Directory.CreateDirectory(stPath);
            }
        }
        #endregion
    }
}
