/*
 * Shows which driver is missing and installs it on request. A caller fills driverInfo and calls
 * SetControlsAndTheirValues to show the device names and the driver path. The Install button sets
 * the status text and runs InstallDriver on the UI thread. On Windows versions above 6.2,
 * InstallDriver first inspects a USB device's registry key. If that check is flagged and the
 * user's device class is the diagnostic scale, it asks for confirmation and runs a fix utility
 * with elevation. For blood pressure and blood glucose monitors, it runs the executable at
 * DriverPath and then updates the status text from CheckIfDeviceDriversInstalled.
 */
using Evmeria.HMPro.Client.HelperClass;
using Evmeria.HMPro.Client.Properties;
using Evmeria.HMPro.Core.Entity;
using Evmeria.HMPro.Core.Enums;
using Evmeria.HMPro.Core.Utility;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Evmeria.HMPro.Client
{
    /// <summary>
    /// Interaction logic for ucMissingDriverInfo.xaml
    /// </summary>
    public partial class ucMissingDriverInfo : UserControl
    {
        #region DATA MEMBER
        /// <summary>
        /// Callers set DeviceName (resource keys), DriverPath and DriverName. The install path
        /// reads DriverPath and DriverName.
        /// </summary>
        public Core.Entity.DriverInformation driverInfo = new Core.Entity.DriverInformation();
        #endregion

        #region Constructor
        public ucMissingDriverInfo()
        {
            InitializeComponent();
            this.Loaded += ucMissingDriverInfo_Loaded;
        }
        #endregion


        #region EVENTS
        /// <summary>
        /// UC missing driver info loaded
        /// </summary>
        private void ucMissingDriverInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // The status is reset to NotInstalled every time the control loads.
            txtblkInstallationStatus.Text = Application.Current.Resources["MissingDriverInfo_DriverStatus_NotInstalled"].ToString();
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            txtblkInstallationStatus.Text = Application.Current.Resources["MissingDriverInfo_DriverStatus_Installing"].ToString();
            InstallDriver();
        }
        #endregion

        #region HELPERS
        public void SetControlsAndTheirValues()
        {
            string strName = string.Empty;
            // Each DeviceName entry is a resource key, not display text. The resolved texts are
            // joined, so keys whose texts are "A" and "B" give "A, B".
            foreach(var item in driverInfo.DeviceName)
            {
                // A separator is added only once strName already holds text, so the first name has
                // no leading comma.
                if(!string.IsNullOrEmpty(strName))
                strName += ", ";
                strName += Application.Current.Resources[item].ToString();
            }
            txtblkDeviceName.Text = strName;

            txtblkDriverPath.Text = driverInfo.DriverPath;
        }
        
        private void InstallDriver()
        {
            bool enhancedPowerManagementEnabled = false;
            #region CHECK FOR HID DEVICE POWER MANAGEMENT
            // The version string is parsed with "." as the decimal separator, and commas are first
            // turned into dots. Either "6,3" or "6.3" becomes 6.3 whatever the current culture is.
            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            double windowsVersion = Convert.ToDouble(HelperMethods.GetCurrentWindowsVersion().Replace(",", "."), provider);

            string deviceId = "VID_04D9&PID_8010";
            // The comparison is strict: 6.2 itself and anything lower skip the registry check, and
            // enhancedPowerManagementEnabled stays false.
            if (windowsVersion > 6.2)
            {
                string subKey = "SYSTEM\\CurrentControlSet\\Enum\\USB\\" + deviceId;
                // The subkey is opened read-only under HKEY_LOCAL_MACHINE.
                enhancedPowerManagementEnabled = HelperMethods.SearchForHIDDeviceRegistryKeys(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, false));
            }
            #endregion

            int exitCode = -1;

            // The fix tool is offered only to scale users whose registry check was flagged. For
            // the scale, the driver executable further down never runs.
            if (enhancedPowerManagementEnabled && GeneralDeclaration.UserDevicesForCurrentUser == Enumeration.DeviceClassName.DiagnosticScaleMonitor.ToString())
            {
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nEnhanced Power Management Enabled: " + ((enhancedPowerManagementEnabled) ? "True" : "False"));
                
                // The path is built by plain concatenation, so CommonApplicationDataPath must end
                // with a path separator.
                string strUtilityPath = GeneralDeclaration.CommonApplicationDataPath + @"drivers\HealthManagerDriverFix.exe";

                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate Utility Path: " + strUtilityPath);

                if (File.Exists(strUtilityPath))
                {
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate Utility Found.");
                    // The utility runs only if the user answers yes. Otherwise the denial is
                    // logged and exitCode stays -1.
                    if (App.ShowYesNoMsg(Convert.ToString(Application.Current.Resources["Rollback_PL2303Driver_Confirmation"]), ""))
                    {
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate confirmation recieved.");
                        if (!App.busyIndicator.IsBusy)
                            App.ShowHideBusyIndicator(true);

                        ProcessStartInfo ProcessInfo;

                        ProcessInfo = new ProcessStartInfo();
                        ProcessInfo.FileName = strUtilityPath;

                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nParameter For Update Utility: HID-USBDevice");

                        ProcessInfo.Arguments = "HID-USBDevice";
                        ProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        ProcessInfo.CreateNoWindow = true;
                        // The "runas" verb asks Windows for elevation. If the user declines the
                        // prompt, Process.Start throws, and the catch below logs the exception.
                        ProcessInfo.Verb = "runas"; // Provides Run as Administartor
                        try
                        {
                            using (Process process = Process.Start(ProcessInfo))
                            {
                                // The UI thread blocks here until the utility exits.
                                process.WaitForExit();
                                exitCode = process.ExitCode;
                            }
                        }
                        catch (Exception exception)
                        {
                            HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, exception);
                            App.ShowHideBusyIndicator(false);
                        }

                        // This call hides the indicator on the success path and after a logged
                        // exception.
                        App.ShowHideBusyIndicator(false);
                    }
                    else
                    {
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate confirmation Denied.");
                    }
                }
                else
                {
                    // This branch runs when the registry check was flagged but the utility file is
                    // absent.
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nNo issues found in drivers for data transfer.");
                }

                // The exit code is logged only when the utility actually ran to completion.
                if(exitCode != -1)
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate process completed with exit code: " + exitCode);
            }

            // Only these two device classes run the driver executable. For any other class the
            // status text stays at Installing.
            if (GeneralDeclaration.UserDevicesForCurrentUser == Enumeration.DeviceClassName.BloodPressureMonitor.ToString() ||
                GeneralDeclaration.UserDevicesForCurrentUser == Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString())
            {
                #region EXECUTE DRIVER EXE

                if (File.Exists(driverInfo.DriverPath))
                {
                    // Unlike the scale branch, the indicator is shown here without checking IsBusy
                    // first.
                    App.ShowHideBusyIndicator(true);
                    ProcessStartInfo ProcessInfo;

                    ProcessInfo = new ProcessStartInfo();
                    ProcessInfo.FileName = driverInfo.DriverPath;
                    ProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    ProcessInfo.CreateNoWindow = true;
                    ProcessInfo.Verb = "runas"; // Provides Run as Administartor
                    try
                    {
                        // Start or elevation failures are ignored here. The result shown to the
                        // user comes from the driver check below, not from exitCode.
                        using (Process process = Process.Start(ProcessInfo))
                        {
                            process.WaitForExit();
                            exitCode = process.ExitCode;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    App.ShowHideBusyIndicator(false);
                    #region CHECK IF DRIVER GOT INSTALLED OR NOT

                    // The check uses DriverName, so that field must be set even though the install
                    // itself only uses DriverPath.
                    bool isDriverInstalled = HelperMethods.CheckIfDeviceDriversInstalled(driverInfo.DriverName);

                    if (isDriverInstalled)
                    {
                        txtblkInstallationStatus.Text = Application.Current.Resources["MissingDriverInfo_DriverStatus_Installed"].ToString();
                        App.ShowOkMsg(Application.Current.Resources["MissingDriverInfo_DriverStatus_InstallationSuccessMessage"].ToString());
                    }
                    else
                    {
                        txtblkInstallationStatus.Text = Application.Current.Resources["MissingDriverInfo_DriverStatus_InstallationFailed"].ToString();
                        // The "[val1]" placeholder in the resource text is replaced with a line
                        // break.
                        App.ShowErrorMsg(Application.Current.Resources["MissingDriverInfo_DriverStatus_InstallationFailedMessage"].ToString().Replace("[val1]", Environment.NewLine), "");
                    }
                    #endregion
                }
                else
                {
                    // If the executable is missing, the status goes back to NotInstalled and a
                    // warning is shown instead of running anything.
                    txtblkInstallationStatus.Text = Application.Current.Resources["MissingDriverInfo_DriverStatus_NotInstalled"].ToString();
                    App.ShowWarningMsg(Application.Current.Resources["MissingDriverInfo_NoDriverFound"].ToString());
                }

                #endregion
            }
        }
        #endregion

    }
}
