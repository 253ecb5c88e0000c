/*
 * Process-wide static state for device communication. It holds timeout settings read from the
 * application configuration, the current signal objects and record collections, and logging
 * settings. It also holds the serial port manager, the port in use, and the current device class
 * and name. Every field is public and mutable, so any code can read or replace these values. The
 * configuration reads run once, when the type is first initialised.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;
using Evmeria.DeviceCommunicator.SerialSupportLib.Entity;
using System.IO;
using System.Windows.Forms;
using Evmeria.DeviceCommunicator.SerialSupportLib.Enums;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Utility
{
    public class GeneralDeclaration
    {
        #region public/static Variables

        /// <summary>
        /// A missing key makes the indexer return null, and Convert.ToInt32 turns null into 0.
        /// </summary>
        public static int ResponseTimeoutInMilliSeconds = Convert.ToInt32(ConfigurationManager.AppSettings["ResponseTimeoutInMilliSeconds"]);
        public static int ShakeResponseTimeoutInMilliSeconds = Convert.ToInt32(ConfigurationManager.AppSettings["ShakeResponseTimeoutInMilliSeconds"]);
        public static int ResponseTimeOutForASInSeconds = Convert.ToInt32(ConfigurationManager.AppSettings["ResponseTimeOutForASInSeconds"]);

        public static ShakeSignal ShakeSignal = new ShakeSignal();
        public static IDConfirmSignal IdConfirmSignal = new IDConfirmSignal();
        public static recordCountSignal RecordCountSignal = new recordCountSignal();
        public static recordContentSignal RecordContentSignal = new recordContentSignal();

        /// <summary>
        /// A relative path, so it is not tied to applicationBasePath.
        /// </summary>
        public static string DataTransferLogFileName = "Logs\\DataTransferLog.txt";
        /// <summary>
        /// Record content signals build up here, together with LogContent below, until code clears
        /// them.
        /// </summary>
        public static List<recordContentSignal> AllRecordContentSignal = new List<recordContentSignal>();
        public static StringBuilder LogContent = new StringBuilder();
        public static bool WriteLog = true;
        public static GL32Signal Gl32Signal = new GL32Signal();
        public static GL32ActualData Gl32data = new GL32ActualData();
        /// <summary>
        /// Stays empty until a port is assigned.
        /// </summary>
        public static string finalPort = string.Empty;
        // if database file exists then this will be base folder else look into appdata.
        public static string applicationBasePath = (!File.Exists(Application.StartupPath + @"\Database\Evmeria.mdb")) ? new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).FullName + @"\Evmeria\Evmeria HealthManager\" : Application.StartupPath + @"\";

        public static string deviceIdentifierName;

        public static Enums.Enums.SignalType CurrentBPSignal;
        public static Enums.Enums.GL32SignalType CurrentGlucoseSignal;
        public static SerialPortManager SpManager;
        public static int totalRecords;

        public static Enums.Enums.DeviceClass currentDeviceClass;
        public static Enums.Enums.DeviceName currentDevice;

        #region For BC 80 Device

        /// <summary>
        /// These two keys must be present: calling ToString on a missing setting throws while the
        /// type initialises, which makes the whole class unusable.
        /// </summary>
        public static bool IsInterimVersion = Convert.ToBoolean(ConfigurationManager.AppSettings["IsInterimVersion"].ToString());
        public static string InterimVersion = ConfigurationManager.AppSettings["InterimVersion"].ToString();
        /// <summary>
        /// Record content signals are keyed by an int rather than kept in insertion order like
        /// AllRecordContentSignal.
        /// </summary>
        public static Dictionary<int, recordContentSignal> AllRecordContentSignalForBC80 = new Dictionary<int, recordContentSignal>();
        public static userCountSignal UserCountSignal = new userCountSignal();

        #endregion
        #endregion
    }


}
