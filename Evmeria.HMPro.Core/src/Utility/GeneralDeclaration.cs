namespace Evmeria.HMPro.Core.Utility
{
    using System;
    using System.Configuration;
    using System.Globalization;

    /// <summary>
    /// General declaration
    /// </summary>
    public class GeneralDeclaration
    {
        /// <summary>
        /// The machine culture with a 24-hour long time, set at start-up.
        /// </summary>
        public static CultureInfo UserMachineCultureInfo;

        /// <summary>
        /// The culture name inside the Source of the merged string dictionaries.
        /// </summary>
        public static string CurrentAppCulture = "en-US";

        /// <summary>
        /// The current application culture.
        /// </summary>
        public static CultureInfo CurrentAppCultureInfo;

        /// <summary>
        /// The culture given to the UI thread.
        /// </summary>
        public static CultureInfo startupCultureInfo;

        /// <summary>
        /// The cultures that have a string dictionary.
        /// </summary>
        public static string[] supportedCulture = { "en-US", "de-DE", "es-ES", "fr-FR", "it-IT", "nl-NL", "sv-SE", "pl-PL", "pt-PT", "el-GR", "da-DK", "sl-SI", "hu-HU", "ro-RO", "sk-SK", "fi-FI", "cs-CZ", "bg-BG" };

        /// <summary>
        /// The signed-in user's name, its password, and the tokens of the account server.
        /// </summary>
        public static string Email;
        public static string password;
        public static string UserAccessToken;
        public static string RefreshToken;

        /// <summary>
        /// The base addresses of the account and sync services.
        /// </summary>
        public static string SSOAPI = ConfigurationManager.AppSettings["SSOAPI"];
        public static string SyncAPI = ConfigurationManager.AppSettings["SyncAPI"];

        /// <summary>
        /// The log file under the application's local data folder, and the default name of the saved log archive.
        /// </summary>
        public static string applicationErrorLogFileName = "ApplicationErrorLog.txt";
        public static string ZipFileName = "HealthManagerProLogs.zip";

        /// <summary>
        /// The device class the user chose; null until one is chosen.
        /// </summary>
        public static string UserDevicesForCurrentUser = null;

        /// <summary>
        /// The folder whose drivers\ subfolder holds the driver installers and the driver-fix program.
        /// </summary>
        public static string CommonApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evmeria HealthManager Pro\";

        /// <summary>
        /// The drivers of the glucose and blood pressure cables (both the Prolific serial cable), and their installers under drivers\.
        /// </summary>
        public static string GLDriverName = "Prolific USB-to-Serial Comm Port";
        public static string BMDriverName = "Prolific USB-to-Serial Comm Port";
        public static string gldriverFileName = "PL2303_Prolific_DriverInstaller_v1210.exe";
        public static string bpdriverFileName = "PL2303_Prolific_DriverInstaller_v1210.exe";

        /// <summary>
        /// The serial port that answered the last blood pressure transfer.
        /// </summary>
        public static string dataTransferPort;
    }
}
