/*
 * Runs the HealthManagerDriverFix executable as a child mono process from a temporary install
 * folder. Environment variables point its device list and local application data at further
 * temporary folders. Each test then checks standard output, the log files, the device files and
 * the mono registry store. Run requires every process to exit with code 0. The assembly attribute
 * below turns off parallel runs for the whole test assembly, so these processes never overlap the
 * other classes' registry and device work.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evmeria.Tests
{
    /// <summary>
    /// Runs HealthManagerDriverFix.exe under Mono as the client does, from a folder of its own.
    /// </summary>
    public class DriverFixTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets three fresh random folders;
        /// they are not removed afterwards.
        /// </summary>
        private readonly string installFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly string devicesFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly string dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public DriverFixTests()
        {
            // Climbs four levels from the test output folder to the sibling project's Debug net48
            // output, so that project must be built first or File.Copy throws.
            string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"../../../../HealthManagerDriverFix/bin/Debug/net48");
            foreach (string file in new[] { "HealthManagerDriverFix.exe", "libNewdev.so" })
            {
                File.Copy(Path.Combine(built, file), Path.Combine(installFolder, file));
            }
        }

        private string Run(params string[] args)
        {
            // Arguments are joined with spaces and not quoted, so each must be a single word.
            var start = new ProcessStartInfo("mono", "HealthManagerDriverFix.exe " + string.Join(" ", args))
            {
                WorkingDirectory = installFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all lets the Windows-style paths the program builds, with backslashes and
            // any letter case, resolve on the Unix file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["EVMERIA_DEVICES"] = devicesFolder;
            // Mono takes LocalApplicationData from XDG_DATA_HOME, which is why the
            // unknown-argument test finds its log under dataFolder.
            start.EnvironmentVariables["XDG_DATA_HOME"] = dataFolder;
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit, because waiting first
                // could block for good once the pipe buffer fills.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        private void Deploy()
        {
            Directory.CreateDirectory(Path.Combine(installFolder, "drivers"));
            File.WriteAllText(Path.Combine(installFolder, "drivers", "PL2303_Prolific_DriverInstaller_v1210.exe"), "");
        }

        [Fact]
        public void NoArgument_PrintsArgsIsNull()
        {
            Assert.Equal("args is null", Run().Trim());
        }

        [Fact]
        public void HidUsbDevice_DisablesEnhancedPowerManagement()
        {
            string parametersPath = @"SYSTEM\CurrentControlSet\Enum\USB\VID_1130&PID_0202&MI_01\6&2c3d&0&0001\Device Parameters";
            using (RegistryKey parameters = Registry.LocalMachine.CreateSubKey(parametersPath))
            {
                parameters.SetValue("EnhancedPowerManagementEnabled", 1);
                parameters.SetValue("SelectiveSuspendEnabled", 1);
            }

            string[] printed = Run("HID-USBDevice").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.NotEmpty(printed);
            // Each printed line names a value the program changed, and
            // EnhancedPowerManagementEnabled is the only name allowed.
            Assert.All(printed, line => Assert.Equal("EnhancedPowerManagementEnabled", line));

            // The test process's registry keeps its own copy of the key, so the store's file is read.
            XElement values = XDocument.Load(Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", parametersPath.Replace('\\', '/').ToLowerInvariant(), "values.xml")).Root;
            // MONO_REGISTRY_PATH must be set in the test's own environment, otherwise Path.Combine
            // gets null and throws.
            Assert.Equal("0", values.Elements("value").Single(value => (string)value.Attribute("name") == "EnhancedPowerManagementEnabled").Value);
            Assert.Equal("1", values.Elements("value").Single(value => (string)value.Attribute("name") == "SelectiveSuspendEnabled").Value);
        }

        [Fact]
        public void ProlificDriver_InstallsTheInfForThePluggedInDevice()
        {
            Directory.CreateDirectory(Path.Combine(installFolder, "PL2303 Package"));
            File.WriteAllText(Path.Combine(installFolder, "PL2303 Package", "ser2pl.inf"), "");
            // A file named by a hardware id in the devices folder stands for a plugged-in device.
            // The program answers by writing a .driver file beside it that holds the Windows-form
            // INF path.
            File.WriteAllText(Path.Combine(devicesFolder, "067B_2303.txt"), "");

            Assert.Equal("Driver updated successfully.", Run("ProlificDriver").Trim());
            Assert.Equal(installFolder + @"\PL2303 Package\ser2pl.inf", File.ReadAllText(Path.Combine(devicesFolder, "067B_2303.driver")).Trim());
        }

        [Fact]
        public void ProlificDriver_LogsMissingInfAndMissingDevice()
        {
            Deploy();
            string log = Path.Combine(installFolder, "Logs", "ApplicationErrorLog.txt");

            // A missing INF and a missing device both print nothing and still exit 0; the reason
            // goes to the log under the install folder.
            Assert.Equal("", Run("ProlificDriver"));
            Assert.Contains("The path that was specified for FullInfPath does not exist.", File.ReadAllText(log));

            Directory.CreateDirectory(Path.Combine(installFolder, "PL2303 Package"));
            File.WriteAllText(Path.Combine(installFolder, "PL2303 Package", "ser2pl.inf"), "");
            Assert.Equal("", Run("ProlificDriver"));
            Assert.Contains("The value specified for HardwareId does not match any device on the system.", File.ReadAllText(log));
            Assert.False(File.Exists(Path.Combine(devicesFolder, "067B_2303.driver")));
        }

        [Fact]
        public void UnknownArgument_IsLoggedUnderLocalApplicationData()
        {
            // An unrecognised argument prints nothing, and its log entry holds the rollback label
            // followed by the argument itself.
            Assert.Equal("", Run("Reinstall"));
            string log = File.ReadAllText(Path.Combine(dataFolder, "Evmeria", "Evmeria HealthManagerPro", "Logs", "ApplicationErrorLog.txt"));
            Assert.Contains("Rollback PL-2303 Driver : ", log);
            Assert.Contains(" : Reinstall", log);
        }
    }
}
