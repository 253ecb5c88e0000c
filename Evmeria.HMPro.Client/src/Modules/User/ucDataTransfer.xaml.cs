/*
 * Reads stored measurements from a chosen health device, turns them into upload entities and
 * passes them to HelpersClass.UploadData. A category button fills a catalog of models, each with
 * its user memories or glucose units, and binds it to Cmbdevices; picking a model then fills
 * CmbUnit. BtnUpload_Click checks both picks, may probe for a HID connection and ask for
 * confirmation, and runs the driver check. StartDataTransfer then reads the device and sends the
 * result to the matching Process method. These steps share the fields deviceName, selectedmemory,
 * isHIDDevice, selectedDevice, deviceId and dataTransferDetails, each set by an earlier step for a
 * later one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
using Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure;
using Evmeria.DeviceCommunicator.SupportLib.Devices.DiagnosticScale;
using Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using Evmeria.HMPro.Core.Entity;
using Evmeria.HMPro.Core.Enums;
using Evmeria.HMPro.Core.Utility;
using Evmeria.DeviceCommunicator.SupportLib.Measure;
using Microsoft.Win32;

namespace Evmeria.HMPro.Client.Modules.User
{
    /// <summary>
    /// Interaction logic for ucDataTransfer.xaml
    /// </summary>
    #region System Data Transfer

    public partial class ucDataTransfer : UserControl
    {
        /// <summary>
        /// Display text of the chosen Cmbdevices entry, copied in BtnUpload_Click. It is the
        /// caption in messages and is compared with enum member names to pick the driver checks and
        /// the BF105 name test. A combined caption such as "BC80 / BC85" therefore matches none of
        /// those names.
        /// </summary>
        public string deviceName = string.Empty;
        /// <summary>
        /// Model parsed from the combo's numeric Id in StartDataTransfer. ProcessBloodPressureData
        /// reads it to decide whether to keep the reported port, and the catch in StartDataTransfer
        /// shows its name.
        /// </summary>
        private Enumeration.Devices selectedDevice;
        /// <summary>
        /// Result of the latest Process call. ConnectionErrorMessage reads its deviceClassName, so
        /// a Process method has to assign this field before it asks for an error text.
        /// </summary>
        private Core.Entity.DataTransferDetails dataTransferDetails;
        /// <summary>
        /// Integer value of selectedDevice, set by StartDataTransfer and passed to the Prepare
        /// methods. There it picks the flag and timestamp rules and is written into each
        /// measurement's device name.
        /// </summary>
        public int deviceId;
        /// <summary>
        /// Reset to 0 by BtnUpload_Click. The Process methods take their own parameter of the same
        /// name, and StartDataTransfer passes them the literal 0.
        /// </summary>
        public int userOnDevice;
        /// <summary>
        /// Device record assigned to every prepared measurement. Each Prepare loop writes deviceId,
        /// "PC" and an empty id into it before assigning it.
        /// </summary>
        DeviceDetails devices = new DeviceDetails();
        /// <summary>
        /// Catalog of models for the current category, rebuilt by the category buttons.
        /// Cmbdevices_SelectionChanged looks up the chosen Id here to fill CmbUnit, and does
        /// nothing while this list is empty.
        /// </summary>
        List<UserDeviceDetails> _userdevicedetail = new List<UserDeviceDetails>();
        /// <summary>
        /// String form of CmbUnit.SelectedValue, that is the memory number or glucose unit Id. When
        /// a blood pressure or scale read returns several memories, the one whose key prints the
        /// same as this string is taken.
        /// </summary>
        public string selectedmemory = string.Empty;

        string deviceNameImagePath = string.Empty;

        /// <summary>
        /// True when BtnUpload_Click finds a BC58 or BM58 connected as HID. It skips the memory
        /// confirmation prompt and the Prolific check, and makes the blood pressure flags be read
        /// as for a BM70.
        /// </summary>
        bool isHIDDevice = false;

        public ucDataTransfer()
        {
            InitializeComponent();

            // Registers the handler that points the shared busy indicator at this control once it
            // is loaded.
            this.Loaded += new RoutedEventHandler(ucDataTransfer_Loaded);
        }

        private void ucDataTransfer_Loaded(object sender, RoutedEventArgs e)
        {
            // Points the application-wide busy indicator at this control's own indicator.
            // App.ShowHideBusyIndicator and the IsBusy checks in BtnUpload_Click and
            // FixDriverVersionAndStartDataTransfer then act on it.
            App.busyIndicator = dataTransferBusyIndicator;
        }

        #region StartDataTransfer
        /// <summary>
        /// Reads the device named by a numeric Id string and returns its processed
        /// DataTransferDetails. The deviceName parameter here is the Id text from
        /// Cmbdevices.SelectedValue, not the field of the same name, and unit is the CmbUnit Id
        /// text, passed on only for glucose meters. An exception while reading or processing is
        /// logged and shown as a transfer failure, and the method then returns the empty object
        /// created at the start.
        /// </summary>
        private DataTransferDetails StartDataTransfer(string deviceName, int userOnDevice , string unit = "")
        {
            // Returned unchanged when the model has no case, or when a read throws before the
            // assignment in its case.
            Core.Entity.DataTransferDetails dataTransferData = new Core.Entity.DataTransferDetails();
            // Enum.Parse accepts a numeric string, so "5" yields the member with value 5. A number
            // with no named member still parses and ends in the default case. The parse runs
            // outside the try, so a parse error reaches the catch in BtnUpload_Click instead of
            // the one below.
            selectedDevice = (Enumeration.Devices)Enum.Parse(typeof(Enumeration.Devices), deviceName);
            deviceId = (int)selectedDevice;
            // Placeholders only; each case overwrites the one for its device family.
            BloodPressureObservation observationBp = new BloodPressureObservation();
            DiagnosticScaleObservation observationDs = new DiagnosticScaleObservation();
            BloodGlucoseObservation observationBg = new BloodGlucoseObservation();
            try
            {
                switch (selectedDevice)
                {
                    case Enumeration.Devices.BC58:
                        BC58 sge_bc58 = new BC58();
                        // BC58 and BC80 are handed the port remembered from an earlier read. BM58
                        // and BM65 get an empty string, and the other readers take no argument.
                        observationBp = sge_bc58.ReadData(GeneralDeclaration.dataTransferPort);
                        dataTransferData = ProcessBloodPressureData(observationBp, userOnDevice);
                        break;

                    case Enumeration.Devices.BC80:
                        BC80 sge_bc80 = new BC80();
                        observationBp = sge_bc80.ReadData(GeneralDeclaration.dataTransferPort);
                        dataTransferData = ProcessBloodPressureData(observationBp, userOnDevice);
                        break;

                    case Enumeration.Devices.BM55:
                        BM55 sge_bm55 = new BM55();
                        observationBp = sge_bm55.ReadData();
                        dataTransferData = ProcessBloodPressureData(observationBp, userOnDevice);
                        break;

                    case Enumeration.Devices.BM58:
                        BM58 sge_bm58 = new BM58();
                        observationBp = sge_bm58.ReadData("");
                        dataTransferData = ProcessBloodPressureData(observationBp, userOnDevice);
                        break;

                    case Enumeration.Devices.BM65:
                        BM65 sge_bm65 = new BM65();
                        observationBp = sge_bm65.ReadData("");
                        dataTransferData = ProcessBloodPressureData(observationBp, userOnDevice);
                        break;

                    case Enumeration.Devices.BM70:
                        BM70 sge_bm70 = new BM70();
                        observationBp = sge_bm70.ReadData();
                        dataTransferData = ProcessBloodPressureData(observationBp, userOnDevice);
                        break;

                    case Enumeration.Devices.BM75:
                        BM75 sge_bm75 = new BM75();
                        observationBp = sge_bm75.ReadData();
                        dataTransferData = ProcessBloodPressureData(observationBp, userOnDevice);
                        break;

                    case Enumeration.Devices.BM85:
                        BM85 sge_bm85 = new BM85();
                        observationBp = sge_bm85.ReadData();
                        dataTransferData = ProcessBloodPressureData(observationBp, userOnDevice);
                        break;

                    case Enumeration.Devices.BF100:
                        BF100 sge_BF100 = new BF100();
                        observationDs = sge_BF100.ReadData();
                        dataTransferData = ProcessDiagnosticScaleData(observationDs, userOnDevice);
                        break;

                    case Enumeration.Devices.BF105:
                        BF105 sge_BF105 = new BF105();
                        observationDs = sge_BF105.ReadData();
                        dataTransferData = ProcessDiagnosticScaleData(observationDs, userOnDevice);
                        break;

                    case Enumeration.Devices.BF480:
                        BF480 sge_BF480 = new BF480();
                        observationDs = sge_BF480.ReadData();
                        dataTransferData = ProcessDiagnosticScaleData(observationDs, userOnDevice);
                        break;

                    case Enumeration.Devices.BG64:
                        BG64 sge_BG64 = new BG64();
                        // BG64 is read as a diagnostic scale and goes through the scale path,
                        // matching its place in the scale catalog.
                        observationDs = sge_BG64.ReadData();
                        dataTransferData = ProcessDiagnosticScaleData(observationDs, userOnDevice);
                        break;

                    case Enumeration.Devices.GL32:
                        // Glucose cases set dataTransferDetails to the glucose class before the
                        // read, so the field names that class even if the reader throws.
                        // ProcessBloodGlucoseData replaces the object again once the read returns.
                        dataTransferDetails = new DataTransferDetails();
                        dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodGlucoseMonitor;
                        GL32 sge_gl32 = new GL32();
                        observationBg = sge_gl32.ReadData();
                        dataTransferData = ProcessBloodGlucoseData(observationBg, userOnDevice , unit);
                        break;

                    case Enumeration.Devices.GL40:
                        dataTransferDetails = new DataTransferDetails();
                        dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodGlucoseMonitor;
                        GL40 sge_gl40 = new GL40();
                        observationBg = sge_gl40.ReadData();
                        dataTransferData = ProcessBloodGlucoseData(observationBg, userOnDevice , unit);
                        break;

                    case Enumeration.Devices.GL43:
                        dataTransferDetails = new DataTransferDetails();
                        dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodGlucoseMonitor;
                        GL43 sge_gl43 = new GL43();
                        observationBg = sge_gl43.ReadData();
                        dataTransferData = ProcessBloodGlucoseData(observationBg, userOnDevice , unit);
                        break;

                    case Enumeration.Devices.GL44:
                        dataTransferDetails = new DataTransferDetails();
                        dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodGlucoseMonitor;
                        GL44 sge_gl44 = new GL44();
                        observationBg = sge_gl44.ReadData();
                        dataTransferData = ProcessBloodGlucoseData(observationBg, userOnDevice , unit);
                        break;

                    case Enumeration.Devices.GL48:
                        dataTransferDetails = new DataTransferDetails();
                        dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodGlucoseMonitor;
                        GL48 sge_gl48 = new GL48();
                        observationBg = sge_gl48.ReadData();
                        dataTransferData = ProcessBloodGlucoseData(observationBg, userOnDevice , unit);
                        break;

                    case Enumeration.Devices.GL49:
                        dataTransferDetails = new DataTransferDetails();
                        dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodGlucoseMonitor;
                        GL49 sge_gl49 = new GL49();
                        observationBg = sge_gl49.ReadData();
                        dataTransferData = ProcessBloodGlucoseData(observationBg, userOnDevice , unit);
                        break;

                    case Enumeration.Devices.GL50:
                        dataTransferDetails = new DataTransferDetails();
                        dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodGlucoseMonitor;
                        GL50 sge_gl50 = new GL50();
                        observationBg = sge_gl50.ReadData();
                        dataTransferData = ProcessBloodGlucoseData(observationBg, userOnDevice , unit);
                        break;

                    case Enumeration.Devices.GL50_EVO:
                        dataTransferDetails = new DataTransferDetails();
                        dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodGlucoseMonitor;
                        GL50Evo sge_gl50Evo = new GL50Evo();
                        observationBg = sge_gl50Evo.ReadData();
                        dataTransferData = ProcessBloodGlucoseData(observationBg, userOnDevice, unit);
                        break;

                    // A model without a case leaves dataTransferData as the new, empty object, and
                    // no message is shown here.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                App.ShowHideBusyIndicator(false);
                // The full exception goes to the error log, while the user sees only the generic
                // failure text with the model name. selectedDevice is already set at this point,
                // because the parse ran before the try.
                HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
                string strErrorMsg = string.Empty;
                strErrorMsg = App.Current.Resources["TransferError_TransferFailure"].ToString();
                App.messageBoxHelpIcon = CustomMessageBox.MessageBoxIcon.Info;
                App.ShowErrorMsg(strErrorMsg, selectedDevice.ToString());
            }
            return dataTransferData;
        }
        #endregion

        #region BPDataTransfer
        /// <summary>
        /// Wraps a blood pressure read into DataTransferDetails, with at most one user entry in
        /// BPTransferedDataForAllUsers. On success it picks the memory list, prepares the
        /// measurements, copies them into BPMeasurements for upload and logs the success text. On
        /// an empty read or a failed connection it shows a message instead. The memory is chosen by
        /// the selectedmemory field.
        /// </summary>
        private DataTransferDetails ProcessBloodPressureData(BloodPressureObservation response,int userOnDevice)
        {
            dataTransferDetails = new DataTransferDetails();
            dataTransferDetails.BPTransferedDataForAllUsers = new List<AllUsersBloodPresureTransferedData>();
            // The casts map the library enum values to the HMPro enums by their underlying number.
            // BtnUpload_Click's test for ConnectionStatus.OK therefore matches the library's
            // Success only when both have the same number.
            dataTransferDetails.connStatus = (Enumeration.ConnectionStatus)response.ConnectionStatus;
            dataTransferDetails.connErrorCode = (Enumeration.ConnectionErrorCode)response.ConnectionErrorCode;
            dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodPressureMonitor;
            string measurementCount = "0";
            // Writes a fixed heading line to the device library log before the result is examined.
            DeviceCommunicator.SupportLib.HelperMethods.CommonMethods.WriteLog("Evmeria Healthmanager Pro");
            if (response.ConnectionStatus == ConnectionStatus.Success)
            {
                List<BloodPressure> observationBp = new List<BloodPressure>();
                // The port reported by this read is kept for the next BC58 or BC80 read. BC80 and
                // BM75 reads leave the stored port unchanged.
                if (selectedDevice != Enumeration.Devices.BC80 && selectedDevice != Enumeration.Devices.BM75)
                    GeneralDeclaration.dataTransferPort = response.dataTransferPort;

                if (response.AllObservations != null && response.AllObservations.Any())
                {
                    //User Selection
                    if (response.AllObservations.Count == 1)
                    {
                        // With a single memory in the result, that memory is taken whatever the
                        // user picked.
                        observationBp = response.AllObservations.FirstOrDefault().Value;
                    }
                    else if (response.AllObservations.Count > 1)
                    {
                        // With several memories, the entry whose key prints as selectedmemory is
                        // taken. Example: keys 1 and 2 with selectedmemory "2" give memory 2. If
                        // no key matches, no measurements are prepared.
                        observationBp = response.AllObservations
                       .FirstOrDefault(d => d.Key.ToString() == selectedmemory)
                       .Value;
                    }

                    if (observationBp != null && observationBp.Any())
                    {
                        var userMeasurement = new AllUsersBloodPresureTransferedData();
                        // Patient id 0 is passed, and the isHIDDevice field decides whether BC58
                        // or BM58 flags are read as for HID devices.
                        userMeasurement.BPMeasurements = PrepareMeasurementsFromRecivedBloodPressureData(observationBp, 0, deviceId, isHIDDevice);
                        var bldPress = new List<BPMeasurements>();
                        if (userMeasurement.BPMeasurements.Count > 0)
                        {
                            foreach (Measurements measure in userMeasurement.BPMeasurements)
                            {
                                // Each prepared reading is copied into the upload shape. MAD
                                // becomes meanArterialPressure, the rhythm flag becomes ihb and
                                // the rest flag becomes hsd, each staying null when the model has
                                // no such flag.
                                BPMeasurements temp = new BPMeasurements();
                                temp.systole = measure.Systolic;
                                temp.diastole = measure.Diastolic;
                                temp.meanArterialPressure = measure.MAD;
                                temp.pulse = measure.Pulse;

                                if (measure.HeartRhythmDisturbance != null)
                                    temp.ihb = measure.HeartRhythmDisturbance;
                                else
                                    temp.ihb = null;
                                if (measure.RestIndicator != null)
                                    temp.hsd = measure.RestIndicator;
                                else
                                    temp.hsd = null;

                                temp.id = measure.id;
                                temp.itemUpdate = measure.itemUpdate;
                                temp.Device = measure.Device;
                                bldPress.Add(temp);
                            }
                        }
                        // TotalMeasurements counts the copied list, which has the same length as
                        // BPMeasurements.
                        userMeasurement.BPMeasurementstoupload = bldPress;

                        userMeasurement.TotalMeasurements = userMeasurement.BPMeasurementstoupload.Count;
                        dataTransferDetails.BPTransferedDataForAllUsers.Add(userMeasurement);
                        measurementCount = userMeasurement.TotalMeasurements.ToString();
                    }

                    string strMsg = string.Empty;
                    // The success text only goes to the log here. [VAL1] is replaced by the count,
                    // so 12 readings turn "[VAL1]" into "12". The upload result is shown later by
                    // BtnUpload_Click.
                    strMsg = App.Current.Resources["TransferSuccess1"].ToString() + "\n\n" + App.Current.Resources["TransferSuccess2"].ToString();
                    strMsg = strMsg.Replace("[VAL1]", measurementCount);

                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, strMsg);
                    App.ShowHideBusyIndicator(false);
                }
                else
                {
                    // Connected but no memories were returned, so the no-data message is shown.
                    // connStatus keeps the library status, so the caller's OK test depends on that
                    // status and not on whether any readings arrived.
                    App.ShowHideBusyIndicator(false);
                    string strErrorMsg = string.Empty;
                    strErrorMsg = App.Current.Resources["TransferError_NoDataFoundBP"].ToString();
                    App.messageBoxHelpIcon = CustomMessageBox.MessageBoxIcon.Info;
                    App.ShowErrorMsg(strErrorMsg, deviceName);
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, strErrorMsg);
                }
            }
            else
            {
                App.ShowHideBusyIndicator(false);
                string strErrorMsg = string.Empty;
                // The failure text joins the generic transfer error with the text
                // ConnectionErrorMessage picks for the error code. Nothing is logged on this path.
                strErrorMsg = App.Current.Resources["TransferError"].ToString() + "\n\n" + ConnectionErrorMessage(dataTransferDetails.connErrorCode);
                App.messageBoxHelpIcon = CustomMessageBox.MessageBoxIcon.Info;
                App.ShowErrorMsg(strErrorMsg, deviceName);
            }
            return dataTransferDetails;
        }
        #endregion

        #region ConnectionError
        /// <summary>
        /// Chooses a localized resource text for a connection error code. For NODEVICE and NODATA
        /// the text depends on dataTransferDetails.deviceClassName, so the calling Process method
        /// must set that field first. NODATA with a class other than the three known ones returns
        /// an empty string. Codes without a case fall back to the no-device text.
        /// </summary>
        private string ConnectionErrorMessage(Core.Enums.Enumeration.ConnectionErrorCode connErrorCode)
        {
            Core.Entity.DataTransferDetails dataTransferData = new Core.Entity.DataTransferDetails();
            string strErrorMsg = string.Empty;
            switch (connErrorCode)
            {
                case Core.Enums.Enumeration.ConnectionErrorCode.NONE:
                    strErrorMsg = App.Current.Resources["TransferError_NoDeviceDriverInstalled"].ToString();
                    break;

                case Core.Enums.Enumeration.ConnectionErrorCode.NODEVICE:
                    // Only blood pressure monitors have their own no-device text; scales and
                    // glucose meters share the general one.
                    if (dataTransferDetails.deviceClassName == Enumeration.DeviceClassName.BloodPressureMonitor)
                        strErrorMsg = App.Current.Resources["TransferError_NoDeviceBloodPressure"].ToString();
                    else
                        strErrorMsg = App.Current.Resources["TransferError_NoDevice"].ToString();
                    break;

                case Core.Enums.Enumeration.ConnectionErrorCode.NODATA:
                    if (dataTransferDetails.deviceClassName == Enumeration.DeviceClassName.BloodPressureMonitor)
                        strErrorMsg = App.Current.Resources["TransferError_NoDataFoundBP"].ToString();
                    else if (dataTransferDetails.deviceClassName == Enumeration.DeviceClassName.DiagnosticScaleMonitor)
                        strErrorMsg = App.Current.Resources["TransferError_NoDataFoundScale"].ToString();
                    else if (dataTransferDetails.deviceClassName == Enumeration.DeviceClassName.BloodGlucoseMonitor)
                        strErrorMsg = App.Current.Resources["TransferError_NoDataFoundGlucose"].ToString();
                    break;

                case Core.Enums.Enumeration.ConnectionErrorCode.REDETECT:
                    strErrorMsg = App.Current.Resources["TransferError_DetectAgain"].ToString();
                    break;

                case Core.Enums.Enumeration.ConnectionErrorCode.TransferFAILURE:
                    strErrorMsg = App.Current.Resources["TransferError_TransferFailure"].ToString();
                    break;

                case Core.Enums.Enumeration.ConnectionErrorCode.ResetRequired:
                    strErrorMsg = App.Current.Resources["TransferError_PressReset"].ToString();
                    break;

                default:
                    strErrorMsg = App.Current.Resources["TransferError_NoDevice"].ToString();
                    break;
            }
            return strErrorMsg;
        }
        #endregion

        #region ScaleDataTransfer
        /// <summary>
        /// Wraps a scale read into DataTransferDetails, keeping at most one user entry. BF105 reads
        /// are first checked for a plausible reported device name, and a failed check turns the
        /// result into a NODEVICE error. Successful reads are filtered by weight in
        /// PrepareMeasurementsFromRecivedDiagnosticScaleData. The user entry is added only when at
        /// least one reading passes that filter.
        /// </summary>
        private DataTransferDetails ProcessDiagnosticScaleData(DiagnosticScaleObservation diagnosticScaleObservation, int userOnDevice)
        {
            //Prepare data transfer list
            string measurementCount = "0";
            dataTransferDetails = new DataTransferDetails();
            dataTransferDetails.ScaleTransferedDataForAllUsers = new List<AllUsersScaleTransferedData>();
            dataTransferDetails.connStatus = (Enumeration.ConnectionStatus)diagnosticScaleObservation.ConnectionStatus;
            dataTransferDetails.connErrorCode = (Enumeration.ConnectionErrorCode)diagnosticScaleObservation.ConnectionErrorCode;
            dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.DiagnosticScaleMonitor;
            // The name reported by the scale is kept in the result.
            dataTransferDetails.ScaleDeviceName = diagnosticScaleObservation.DeviceName;
            DeviceCommunicator.SupportLib.HelperMethods.CommonMethods.WriteLog("Evmeria Healthmanager Pro");
            if (diagnosticScaleObservation.ConnectionStatus == ConnectionStatus.Success)
            {
                List<DiagnosticScale> observationDs = new List<DiagnosticScale>();
                // The cast is to the same enum, so this compares deviceName, the combo caption,
                // with "BF105".
                if (deviceName == ((Enumeration.Devices)Enumeration.Devices.BF105).ToString())
                {
                    // An empty reported name passes. A non-empty name that is not alphanumeric, or
                    // that differs from "BF105", marks the read as NODEVICE/ERROR and returns at
                    // once with no message, and BtnUpload_Click then only logs the no-device text.
                    // A null DeviceName would throw on Length and end in the catch of
                    // StartDataTransfer.
                    if ((diagnosticScaleObservation.DeviceName.Length != 0) && (!(GeneralMethods.IsAlphaNumericString(diagnosticScaleObservation.DeviceName)) || diagnosticScaleObservation.DeviceName != deviceName))
                    {
                        dataTransferDetails.connErrorCode = Enumeration.ConnectionErrorCode.NODEVICE;
                        dataTransferDetails.connStatus = Enumeration.ConnectionStatus.ERROR;
                        return dataTransferDetails;
                    }
                }

                if (diagnosticScaleObservation.AllObservations != null && diagnosticScaleObservation.AllObservations.Any())
                {
                    //User Selection
                    if (diagnosticScaleObservation.AllObservations.Count == 1)
                    {
                        // As in the blood pressure path, a single memory is taken without looking
                        // at the user's pick.
                        observationDs = diagnosticScaleObservation.AllObservations.FirstOrDefault().Value;
                    }
                    else if (diagnosticScaleObservation.AllObservations.Count > 1)
                    {
                        // With several memories, only the key that prints as selectedmemory is
                        // taken. If none matches, no measurements are prepared.
                        observationDs = diagnosticScaleObservation.AllObservations
                       .FirstOrDefault(d => d.Key.ToString() == selectedmemory)
                       .Value;
                    }

                    if (observationDs != null && observationDs.Any())
                    {
                        var userMeasurement = new AllUsersScaleTransferedData();
                        // Passes the unit reported by the scale, the default PatientId of the new
                        // entry, and deviceId. Readings outside the weight range are dropped
                        // inside that call.
                        userMeasurement.ScaleMeasurements = PrepareMeasurementsFromRecivedDiagnosticScaleData(observationDs, diagnosticScaleObservation.Unit, userMeasurement.PatientId, deviceId);
                        userMeasurement.TotalMeasurements = userMeasurement.ScaleMeasurements.Count;
                        // If every reading was filtered out, no user entry is added, but the count
                        // 0 is still logged as a success text.
                        if (userMeasurement.TotalMeasurements > 0)
                            dataTransferDetails.ScaleTransferedDataForAllUsers.Add(userMeasurement);
                        measurementCount = userMeasurement.TotalMeasurements.ToString();
                        string strMsg = string.Empty;
                        strMsg = App.Current.Resources["TransferSuccess1"].ToString() + "\n\n" + App.Current.Resources["TransferSuccess2"].ToString();
                        strMsg = strMsg.Replace("[VAL1]", measurementCount);
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, strMsg);
                    }
                    else
                    {
                        // The chosen memory held no readings, so the no-data message is shown and
                        // logged.
                        App.ShowHideBusyIndicator(false);
                        string strErrorMsg = string.Empty;
                        strErrorMsg = App.Current.Resources["TransferError_NoDataFoundScale"].ToString();
                        App.messageBoxHelpIcon = CustomMessageBox.MessageBoxIcon.Info;
                        App.ShowErrorMsg(strErrorMsg, deviceName);
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, strErrorMsg);
                    }
                }
                else
                {
                    // Connected, but AllObservations is null or empty. Unlike the blood pressure
                    // path, this shows the generic transfer error plus the text for the returned
                    // error code.
                    string strErrorMsg = string.Empty;
                    strErrorMsg = App.Current.Resources["TransferError"].ToString() + "\n\n" + ConnectionErrorMessage(dataTransferDetails.connErrorCode);
                    App.messageBoxHelpIcon = CustomMessageBox.MessageBoxIcon.Info;
                    App.ShowErrorMsg(strErrorMsg, deviceName);
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, strErrorMsg);
                }
            }
            else
            {
                // On a failed connection the same BF105 name test runs, so a device reporting
                // another name gets the no-device text instead of the text for the library's code.
                // There is no early return on this path.
                if (deviceName == ((Enumeration.Devices)Enumeration.Devices.BF105).ToString())
                {
                    if ((diagnosticScaleObservation.DeviceName.Length != 0) && (!(GeneralMethods.IsAlphaNumericString(diagnosticScaleObservation.DeviceName)) || diagnosticScaleObservation.DeviceName != deviceName))
                    {
                        dataTransferDetails.connErrorCode = Enumeration.ConnectionErrorCode.NODEVICE;
                        dataTransferDetails.connStatus = Enumeration.ConnectionStatus.ERROR;
                    }
                }
                string strErrorMsg = string.Empty;
                strErrorMsg = App.Current.Resources["TransferError"].ToString() + "\n\n" + ConnectionErrorMessage(dataTransferDetails.connErrorCode);
                App.messageBoxHelpIcon = CustomMessageBox.MessageBoxIcon.Info;
                App.ShowErrorMsg(strErrorMsg, deviceName);
            }
            return dataTransferDetails;
        }
        #endregion

        #region GlucoseDataTransfer
        /// <summary>
        /// Wraps a glucose read into DataTransferDetails.glucoseMeasurementList. A single memory is
        /// taken directly. Otherwise the memory whose key equals userOnDevice is searched, and
        /// StartDataTransfer passes 0 for it. Unlike the other Process methods, it does not read
        /// selectedmemory.
        /// </summary>
        private DataTransferDetails ProcessBloodGlucoseData(BloodGlucoseObservation bloodGlucoseReponse, int userOnDevice , string unit)
        {
            //Prepare data transfer list
            string measurementCount = "0";
            dataTransferDetails = new DataTransferDetails();
            dataTransferDetails.connStatus = (Enumeration.ConnectionStatus)bloodGlucoseReponse.ConnectionStatus;
            dataTransferDetails.connErrorCode = (Enumeration.ConnectionErrorCode)bloodGlucoseReponse.ConnectionErrorCode;
            dataTransferDetails.deviceClassName = Enumeration.DeviceClassName.BloodGlucoseMonitor;
            DeviceCommunicator.SupportLib.HelperMethods.CommonMethods.WriteLog("Evmeria Healthmanager Pro");
            if (bloodGlucoseReponse.ConnectionStatus == ConnectionStatus.Success)
            {
                // Starts as an empty list, so when nothing matches, the no-data branch below is
                // taken.
                List<BloodGlucose> observationDs = new List<BloodGlucose>();
                if (bloodGlucoseReponse.AllObservations != null && bloodGlucoseReponse.AllObservations.Count == 1)
                    observationDs = bloodGlucoseReponse.AllObservations.FirstOrDefault().Value;
                else
                {
                    // A null AllObservations reaches this loop and throws. The catch in
                    // StartDataTransfer turns that into the transfer-failure message.
                    foreach (KeyValuePair<int, List<BloodGlucose>> observation in bloodGlucoseReponse.AllObservations)
                    {

                        // Example: keys 1 and 2 from the meter with userOnDevice 0 match nothing.
                        // observationDs stays the empty list and the no-data message follows.
                        if (observation.Key == userOnDevice)
                        {
                            observationDs = observation.Value;
                            break;
                        }

                    }
                }


                // An empty list leads to the no-data message, while connStatus still carries the
                // library status.
                if (observationDs != null && observationDs.Any())
                {
                    // The number of prepared readings fills [VAL1] in the logged success text.
                    dataTransferDetails.glucoseMeasurementList = PrepareMeasurementsFromRecivedGlucoseData(observationDs, deviceId, unit);
                    measurementCount = dataTransferDetails.glucoseMeasurementList.Count.ToString();
                    string strMsg = string.Empty;
                    strMsg = App.Current.Resources["TransferSuccess1"].ToString() + "\n\n" + App.Current.Resources["TransferSuccess2"].ToString();
                    strMsg = strMsg.Replace("[VAL1]", measurementCount);
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, strMsg);
                }
                else
                {
                    string strErrorMsg = string.Empty;
                    strErrorMsg = App.Current.Resources["TransferError_NoDataFoundGlucose"].ToString();
                    App.messageBoxHelpIcon = CustomMessageBox.MessageBoxIcon.Info;
                    App.ShowErrorMsg(strErrorMsg, deviceName);
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = string.Empty;
                // ConnectionErrorMessage sees the glucose class set above when it picks the
                // NODEVICE or NODATA text.
                strErrorMsg = App.Current.Resources["TransferError"].ToString() + "\n\n" + ConnectionErrorMessage(dataTransferDetails.connErrorCode);
                App.messageBoxHelpIcon = CustomMessageBox.MessageBoxIcon.Info;
                App.ShowErrorMsg(strErrorMsg, deviceName);
            }
            return dataTransferDetails;
        }
        #endregion

        #region PrepareMeasurement
        /// <summary>
        /// Builds one Measurements object per reading. Systolic and diastolic are copied, and MAD
        /// comes from GeneralMethods.CalculateMADValue. The rhythm and rest flags depend on the
        /// model: HID readers and BM70 invert IsRegularHeartbitDetacted and
        /// IsValidSittingPossition. BM55, BM75 and BM85 invert HSDValue for the rest flag, BC80
        /// keeps only the rhythm flag, and every other model gets null for both. Example: a BM70
        /// reading with IsRegularHeartbitDetacted true gets HeartRhythmDisturbance false.
        /// </summary>
        public List<Core.Entity.Measurements> PrepareMeasurementsFromRecivedBloodPressureData(List<BloodPressure> bpResponse, int patientId, int deviceId,bool isHIDDevice=false)
        {
            List<Core.Entity.Measurements> bloodPressureMeasurements = new List<Core.Entity.Measurements>();
            int totalMeasureents = 1;
            foreach (BloodPressure bp in bpResponse)
            {
                Core.Entity.Measurements bloodPressureMeasurement = new Core.Entity.Measurements();
                bloodPressureMeasurement.Systolic = bp.Systolic;
                bloodPressureMeasurement.Diastolic = bp.Diastolic;
                // .Value throws InvalidOperationException if the library leaves Systolic or
                // Diastolic null. That aborts the whole batch through the catch in
                // StartDataTransfer.
                bloodPressureMeasurement.MAD = GeneralMethods.CalculateMADValue(bloodPressureMeasurement.Systolic.Value, bloodPressureMeasurement.Diastolic.Value);
                bloodPressureMeasurement.Pulse = bp.Pulse;

                bloodPressureMeasurement.Device = devices;

                // The HID test comes first, so a BC58 or BM58 on HID is treated like a BM70 even
                // though its deviceId is its own.
                if (isHIDDevice == true || deviceId == Convert.ToInt32(Enumeration.Devices.BM70))
                {
                    bloodPressureMeasurement.HeartRhythmDisturbance = !bp.IsRegularHeartbitDetacted;
                    bloodPressureMeasurement.RestIndicator = !bp.IsValidSittingPossition;
                }
                else if (deviceId == Convert.ToInt32(Enumeration.Devices.BM55) || deviceId == Convert.ToInt32(Enumeration.Devices.BM75) || deviceId == Convert.ToInt32(Enumeration.Devices.BM85))
                {
                    bloodPressureMeasurement.HeartRhythmDisturbance = !bp.IsRegularHeartbitDetacted;
                    bloodPressureMeasurement.RestIndicator = !bp.HSDValue;
                }
                else if (deviceId == Convert.ToInt32(Enumeration.Devices.BC80))
                {
                    bloodPressureMeasurement.HeartRhythmDisturbance = !bp.IsRegularHeartbitDetacted;
                    bloodPressureMeasurement.RestIndicator = null;
                }
                else
                {
                    // Remaining models, such as serial BC58, BM58 and BM65, report neither flag.
                    bloodPressureMeasurement.HeartRhythmDisturbance = null;
                    bloodPressureMeasurement.RestIndicator = null;
                }

                // id is the reading's own timestamp in Unix time, and itemUpdate is the time of
                // preparation. Two readings with the same device time therefore get the same id.
                bloodPressureMeasurement.id = GeneralMethods.DateTimeToUnix(bp.Time);
                bloodPressureMeasurement.itemUpdate = GeneralMethods.DateTimeToUnix(DateTime.Now);
                // The shared devices field is stamped with this model, the source "PC" and an
                // empty id before it is assigned to the measurement.
                devices.name = deviceId;
                devices.sourceOS = "PC";
                devices.id = "";
                bloodPressureMeasurement.Device = devices;
                bloodPressureMeasurements.Add(bloodPressureMeasurement);
                totalMeasureents++;
            }

            return bloodPressureMeasurements;
        }

        /// <summary>
        /// Builds one ScaleMeasurements per reading whose WeightInKG lies strictly between 5 and
        /// 150. It copies the body composition values as doubles and builds a Type1BodyAnalysis
        /// from the upper and lower body values. BF105 readings take their id from Date; all other
        /// scales take it from Time.
        /// </summary>
        public List<ScaleMeasurements> PrepareMeasurementsFromRecivedDiagnosticScaleData(List<DiagnosticScale> dsResponse, Unit unit, int patientId, int deviceId)
        {
            Type1BodyAnalysis type1BodyAnalysis = new Type1BodyAnalysis();
            List<ScaleMeasurements> diagnosticScaleMeasurements = new List<ScaleMeasurements>();
            int totalMeasureents = 1;
            foreach (DiagnosticScale ds in dsResponse)
            {
                // Both bounds are exclusive: 5.0 and 150.0 are dropped and 149.9 is kept. A
                // dropped reading leaves no trace in the result or in the count.
                if (ds.WeightInKG > 5 && ds.WeightInKG < 150)
                {
                    // A new Type1BodyAnalysis is made for every kept reading, so no two
                    // measurements share one analysis object.
                    type1BodyAnalysis = new Type1BodyAnalysis();
                    ScaleMeasurements diagnosticScaleMeasurement = new ScaleMeasurements();
                    diagnosticScaleMeasurement.weight = Convert.ToDouble(ds.WeightInKG);
                    diagnosticScaleMeasurement.amr = ds.AMR;
                    diagnosticScaleMeasurement.bmr = ds.BMR;
                    diagnosticScaleMeasurement.boneWeight = Convert.ToDouble(ds.BonesInKG);
                    diagnosticScaleMeasurement.bodyFat = Convert.ToDouble(ds.BodyFat);
                    diagnosticScaleMeasurement.bodyWater = Convert.ToDouble(ds.Water);
                    diagnosticScaleMeasurement.musclePercentage = Convert.ToDouble(ds.Muscles);
                    diagnosticScaleMeasurement.bmi = Convert.ToDouble(GeneralMethods.CalculateBMIOnMetricMeasurement(ds.WeightInKG, 0));
                    diagnosticScaleMeasurement.upperBodyFat = Convert.ToDouble(ds.UpperBodyFat);
                    diagnosticScaleMeasurement.lowerBodyFat = Convert.ToDouble(ds.LowerBodyFat);
                    diagnosticScaleMeasurement.upperBodyMuscle = Convert.ToDouble(ds.UpperBodyMuscles);
                    diagnosticScaleMeasurement.lowerBodyMuscle = Convert.ToDouble(ds.LowerBodyMuscles);
                    // The user number reported by the scale is stored as userMode.
                    diagnosticScaleMeasurement.userMode = ds.UserId;
                    type1BodyAnalysis.lowerBodyFat = Convert.ToDouble(ds.LowerBodyFat);
                    type1BodyAnalysis.lowerBodyMuscle = Convert.ToDouble(ds.LowerBodyMuscles);
                    type1BodyAnalysis.upperBodyFat = Convert.ToDouble(ds.UpperBodyFat);
                    type1BodyAnalysis.upperBodyMuscle = Convert.ToDouble(ds.UpperBodyMuscles);
                    diagnosticScaleMeasurement.type1BodyAnalysis = type1BodyAnalysis;
                    // The BF105 id comes from its Date value and other scales use Time; either way
                    // it becomes Unix time.
                    if (deviceId == Convert.ToInt32(Enumeration.Devices.BF105))
                    {
                        diagnosticScaleMeasurement.id = GeneralMethods.DateTimeToUnix(ds.Date);
                    }
                    else
                    {
                        diagnosticScaleMeasurement.id = GeneralMethods.DateTimeToUnix(ds.Time);
                    }
                    // itemUpdate is the moment of preparation, the same for the whole batch up to
                    // clock ticks.
                    diagnosticScaleMeasurement.itemUpdate = GeneralMethods.DateTimeToUnix(DateTime.Now);
                    devices.name = deviceId;
                    devices.id = "";
                    devices.sourceOS = "PC";
                    diagnosticScaleMeasurement.Device = devices;
                    diagnosticScaleMeasurements.Add(diagnosticScaleMeasurement);
                    totalMeasureents++;
                }
            }
            return diagnosticScaleMeasurements;
        }

        /// <summary>
        /// Builds one GlucoseMeasurements per reading. The glucose value is always taken from
        /// SugarInmmolL, and the hbA1c, bolus, carbohydrate and basal fields are null. The meal
        /// marker maps Pre to FASTING, Post to POST_PRANDIAL and None to RANDOM, and any other type
        /// gets null.
        /// </summary>
        public List<GlucoseMeasurements> PrepareMeasurementsFromRecivedGlucoseData(List<BloodGlucose> bgResponse, int deviceId, string unit)
        {
            List<GlucoseMeasurements> bloodGlucoseMeasurements = new List<GlucoseMeasurements>();
            GlucoseMeasurements bloodGlucoseMeasurement;
            int totalMeasureents = 1;
            foreach (BloodGlucose bg in bgResponse)
            {
                bloodGlucoseMeasurement = new GlucoseMeasurements();
                bloodGlucoseMeasurement.glucose = Convert.ToDouble(bg.SugarInmmolL);
                bloodGlucoseMeasurement.hbA1c = null;
                bloodGlucoseMeasurement.bolus = null;
                bloodGlucoseMeasurement.carbohydrateUnit = null;
                bloodGlucoseMeasurement.basal = null;
                if (bg.MeasurementType == MeasurementType.Pre)
                    bloodGlucoseMeasurement.mealMarker = Convert.ToInt32(Enumeration.GlucoseMealTiming.FASTING);
                else if (bg.MeasurementType == MeasurementType.Post)
                    bloodGlucoseMeasurement.mealMarker = Convert.ToInt32(Enumeration.GlucoseMealTiming.POST_PRANDIAL);
                else if (bg.MeasurementType == MeasurementType.None)
                    bloodGlucoseMeasurement.mealMarker = Convert.ToInt32(Enumeration.GlucoseMealTiming.RANDOM);
                else
                    bloodGlucoseMeasurement.mealMarker = null;
                // Same id scheme as the other Prepare methods: the reading time and the
                // preparation time as Unix values.
                bloodGlucoseMeasurement.id = GeneralMethods.DateTimeToUnix(bg.Time);
                bloodGlucoseMeasurement.itemUpdate = GeneralMethods.DateTimeToUnix(DateTime.Now);
                devices.name = deviceId;
                devices.id = "";
                devices.sourceOS = "PC";
                bloodGlucoseMeasurement.device = devices;
                bloodGlucoseMeasurements.Add(bloodGlucoseMeasurement);
                totalMeasureents++;
            }
            return bloodGlucoseMeasurements;
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Runs the whole transfer for the current picks. It requires a category, a model and a
        /// memory or unit, probes BC58 and BM58 for HID, and asks users of serial BM58, BC58 and
        /// BM65 to confirm the memory. It then runs the driver check, reads and processes the
        /// device, and uploads when the status is OK. An Unauthorized upload triggers a token
        /// refresh and one retry. An upload result other than Success, Unauthorized or Bad Request
        /// shows no message.
        /// </summary>
        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            DataTransferDetails dataTransferDetailsObj = new DataTransferDetails();
            try
            {
                bool dataTransferValidation = true;
                userOnDevice = 0;
                //User Selection
                if (GeneralDeclaration.UserDevicesForCurrentUser != null)
                {
                    // Index 0 is the "select device" placeholder and -1 means nothing is selected;
                    // both are refused.
                    if (Cmbdevices.SelectedIndex <= 0)
                    {
                        App.ShowHideBusyIndicator(false);
                        App.ShowErrorMsg(App.Current.Resources["TransferValidation"].ToString(), "");
                        return;
                    }
                    // The same rule holds for CmbUnit, whose index 0 is its placeholder. Because
                    // the index is checked and not the value, BM65's memory with Id 0, at index 1,
                    // is accepted.
                    if (CmbUnit.SelectedIndex <= 0)
                    {
                        App.ShowHideBusyIndicator(false);
                        App.ShowErrorMsg(App.Current.Resources["NoDeviceClassSelectedValidation"].ToString(), "");
                        return;
                    }

                    // Example: choosing the memory entry with Id 2 sets selectedmemory to "2",
                    // which later selects key 2 from a multi-memory read.
                    selectedmemory = CmbUnit.SelectedValue.ToString();
                    // Text is the display string, for example "BC80 / BC85" for a combined entry.
                    // The enum Id is read separately from SelectedValue when StartDataTransfer is
                    // called.
                    deviceName = Cmbdevices.Text;

                    //Check if isHIDDevice
                    isHIDDevice = false;
                    // Only BC58 and BM58 are probed for a HID connection; every other model keeps
                    // isHIDDevice false.
                    if (deviceName == Enumeration.Devices.BC58.ToString())
                    {
                        DeviceCommunicator.SupportLib.Devices.BloodPressure.BC58 bc58 = new DeviceCommunicator.SupportLib.Devices.BloodPressure.BC58();
                        isHIDDevice = bc58.checkIfDeviceIsHID();
                    }
                    else if (deviceName == Enumeration.Devices.BM58.ToString())
                    {
                        DeviceCommunicator.SupportLib.Devices.BloodPressure.BM58 bm58 = new DeviceCommunicator.SupportLib.Devices.BloodPressure.BM58();
                        isHIDDevice = bm58.checkIfDeviceIsHID();
                    }

                    //User Selection confirmation
                    string strMsg;
                    // Serial BM58, BC58 and BM65 get a yes/no prompt naming the model and the
                    // memory. Answering no leaves dataTransferValidation false, and nothing is
                    // read.
                    if (isHIDDevice==false && (deviceName == Enumeration.Devices.BM58.ToString() || deviceName == Enumeration.Devices.BC58.ToString() || deviceName == Enumeration.Devices.BM65.ToString()))
                    {
                        strMsg = App.Current.Resources["UserDataTransferWarning_SelectUser"].ToString();
                        strMsg += System.Environment.NewLine;
                        strMsg += App.Current.Resources["ConfirmationMsg"].ToString();
                        // [VAL2] is replaced by the resource whose key is the caption. If that key
                        // were missing, ToString on the null lookup would throw and end in the
                        // catch below. [VAL] becomes the memory Id.
                        strMsg = strMsg.Replace("[VAL2]", App.Current.Resources[deviceName].ToString());
                        strMsg = strMsg.Replace("[VAL]", selectedmemory);
                        App.ShowHideBusyIndicator(false); //for maintaining log message order
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, strMsg);
                        // ShowYesNoMsg's answer decides whether the transfer goes ahead.
                        dataTransferValidation = App.ShowYesNoMsg(strMsg, deviceName);
                    }
                    else
                        strMsg = App.Current.Resources["UserDataTransferWarning_VarifyUser"].ToString();

                    if (dataTransferValidation)
                    {
                        // The indicator is shown only if it is not already busy.
                        if (!App.busyIndicator.IsBusy)
                            App.ShowHideBusyIndicator(true);

                        // The driver check runs before the read and has its own prompts. Whatever
                        // it finds, the read follows, even after it has asked the user to
                        // reconnect the device.
                        FixDriverVersionAndStartDataTransfer();

                        // SelectedValue is the numeric model Id, which StartDataTransfer parses.
                        // The memory or unit Id goes in as the unit argument.
                        dataTransferDetailsObj = StartDataTransfer(Cmbdevices.SelectedValue.ToString(), 0, CmbUnit.SelectedValue.ToString());
                        if (dataTransferDetailsObj.connStatus == Enumeration.ConnectionStatus.OK)
                        {
                            Client.HelperClass.HelpersClass helperClass = new Client.HelperClass.HelpersClass();
                            // UploadData returns a status string, and the branches below compare
                            // it with the exact texts "Success", "Unauthorized" and "Bad Request".
                            string uploadRes = helperClass.UploadData(dataTransferDetailsObj, GeneralDeclaration.UserDevicesForCurrentUser);
                            if (uploadRes == "Success")
                            {
                                App.ShowHideBusyIndicator(false);
                                string uploadStatus = string.Empty;
                                uploadStatus = App.Current.Resources["DT_TB_UploadSuccess"].ToString();
                                App.ShowOkMsg(uploadStatus);
                                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, uploadStatus);
                            }
                            else if (uploadRes == "Unauthorized")
                            {
                                App.ShowHideBusyIndicator(false);
                                // After the token refresh the same data is sent once more, and
                                // only a Success on that retry is reported.
                                helperClass.RefreshToken();
                                var uploadStatusLogin = helperClass.UploadData(dataTransferDetailsObj, GeneralDeclaration.UserDevicesForCurrentUser);
                                if (uploadStatusLogin == "Success")
                                {
                                    string uploadStatus = string.Empty;
                                    uploadStatus = App.Current.Resources["DT_TB_UploadSuccess"].ToString();
                                    App.ShowOkMsg(uploadStatus);
                                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, uploadStatus);
                                }
                            }
                            else if (uploadRes == "Bad Request")
                            {
                                // A rejected upload shows and logs the upload error text.
                                App.ShowHideBusyIndicator(false);
                                string uploadStatus = string.Empty;
                                uploadStatus = App.Current.Resources["DT_TB_UploadError"].ToString();
                                App.ShowErrorMsg(uploadStatus, "");
                                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, uploadStatus);
                            }
                        }
                        else
                        {
                            // The user is told about failures by StartDataTransfer and the Process
                            // methods; here the no-device text is only written to the log.
                            App.ShowHideBusyIndicator(false);
                            string uploadStatus = string.Empty;
                            uploadStatus = App.Current.Resources["TransferError_NoDevice"].ToString();
                            HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, uploadStatus);
                        }
                    }
                }
                else
                {
                    // No category has been chosen yet.
                    App.ShowHideBusyIndicator(false);
                    string strErrorMsg = string.Empty;
                    strErrorMsg = App.Current.Resources["NoDeviceClassSelectedValidation"].ToString();
                    App.ShowErrorMsg(strErrorMsg, "");
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, strErrorMsg);
                }
            }
            catch (Exception ex)
            {
                App.ShowHideBusyIndicator(false);
                string strErrorMsg = string.Empty;
                strErrorMsg = App.Current.Resources["TransferError_TransferFailure"].ToString();
                App.messageBoxHelpIcon = CustomMessageBox.MessageBoxIcon.Info;
                App.ShowErrorMsg(strErrorMsg, "");
                // Only the message text with the time of day is logged here, while
                // StartDataTransfer logs the full exception.
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, DateTime.Now.TimeOfDay.ToString() + " :: Exception DataTransfer:" + ex.Message);
            }
        }


        /// <summary>
        /// This method will fix/update the driver according to windows OS and driver currently installed for data transfer.
        /// </summary>
        private void FixDriverVersionAndStartDataTransfer()
        {
            // Each run is bracketed in the error log by this start banner and an end banner at the
            // bottom, whatever path is taken.
            HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\n================================= Data Transfer Start For " + deviceName + " ================================= ");

            //This variable will determine if any update is requires on driver and update it accordingly.
            Enumeration.ProlificDriverVersionCheck _prolificDriverVersion = Enumeration.ProlificDriverVersionCheck.SUPPORT3_3_11_152;
            // The Prolific result starts as the supported version and the power-management flag
            // starts as false. Models that take neither check below therefore never trigger an
            // update.
            bool _enhancedPowerMgmtEnabledinRegistry = false;

            //Convert difference of Decimal point (, or .) for the current windows OS
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // The Windows version text is changed to use a dot before parsing with a dot
            // separator, so "6,2" and "6.2" both become 6.2 under any regional setting.
            double OSVersion = Convert.ToDouble(HelperMethods.GetCurrentWindowsVersion().Replace(",", "."), nfi);
            HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nOperating System Version: " + OSVersion.ToString());

            // Serial blood pressure models check the Prolific driver version. Scales BG64, BF100
            // and BF480 and the HID-capable blood pressure models look for registry keys under
            // their USB VID/PID string. Every other caption, including combined ones such as "BM75
            // / BM77", runs no check.
            if (isHIDDevice == false && (deviceName == Enumeration.Devices.BM58.ToString() || deviceName == Enumeration.Devices.BC58.ToString() || deviceName == Enumeration.Devices.BM65.ToString()))
            {
                // The Prolific check uses >= 6.2, while the registry checks below use > 6.2, so on
                // version 6.2 only the Prolific check runs.
                if (OSVersion >= 6.2) //Win 8,10
                    _prolificDriverVersion = HelperMethods.CheckValidProlificDeviceDrivers("Prolific USB-to-Serial Comm Port", "3.3.11.152");
            }
            else
            {
                if (deviceName == Enumeration.Devices.BG64.ToString() || deviceName == Enumeration.Devices.BF100.ToString() || deviceName == Enumeration.Devices.BF480.ToString())
                {
                    string usbVidAndPid = "VID_04D9&PID_8010";
                    // OpenSubKey returns null when the key does not exist, and that result is
                    // passed as is to SearchForHIDDeviceRegistryKeys.
                    if (OSVersion > 6.2) //Win 8,10
                        _enhancedPowerMgmtEnabledinRegistry = HelperMethods.SearchForHIDDeviceRegistryKeys(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\" + usbVidAndPid + @"", false));
                }
                else
                {
                    // HID-connected BC58 and BM58 use the same USB identifier as BM85 and BM55.
                    if (isHIDDevice == true || deviceName == Enumeration.Devices.BM85.ToString() || deviceName == Enumeration.Devices.BM55.ToString())
                    {
                        string usbVidAndPid = "VID_0C45&PID_7406";
                        if (OSVersion > 6.2) //Win 8,10
                            _enhancedPowerMgmtEnabledinRegistry = HelperMethods.SearchForHIDDeviceRegistryKeys(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\" + usbVidAndPid + @"", false));
                    }
                }
            }

            //This variable is used to check if update was successful or unsuccessful.
            int updateExitCode = -1;


            //This if will check if update in driver is required or not.
            if (_prolificDriverVersion == Enumeration.ProlificDriverVersionCheck.NOTSUPPORTED || _enhancedPowerMgmtEnabledinRegistry == true)
            {

                // An update is offered when the Prolific check reports NOTSUPPORTED or the
                // power-management keys were found. Both findings are logged first.
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nProlific Driver version: " + _prolificDriverVersion.ToString());
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nEnhanced Power Management Enabled: " + (_enhancedPowerMgmtEnabledinRegistry ? "True" : "False"));

                //Get full path of driver updater program
                string driversUpdateFilePath = GeneralDeclaration.CommonApplicationDataPath + @"drivers\HealthManagerDriverFix.exe";
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate Utility Path: " + driversUpdateFilePath);

                // If the updater is missing, only the log notes it and the transfer still goes
                // ahead.
                if (File.Exists(driversUpdateFilePath))
                {
                    //Ask for confirmation from user if driver updater program is present.
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate Utility Found.");
                    // If the user declines, updateExitCode stays -1 and the transfer still
                    // continues in BtnUpload_Click.
                    if (App.ShowYesNoMsg(Convert.ToString(App.Current.Resources["Rollback_PL2303Driver_Confirmation"]), ""))
                    {
                        // Confirmed: the updater is started with one argument chosen from what was
                        // found.
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate confirmation recieved.");
                        // Confirmed.

                        //To show busy indicator during the update process.
                        if (!App.busyIndicator.IsBusy)
                            App.ShowHideBusyIndicator(true);

                        //Setup the process parameters
                        var driversUpdate = new ProcessStartInfo();
                        driversUpdate.FileName = driversUpdateFilePath;

                        //This will sent paramenter to driver updater program according the required action.

                        if (_prolificDriverVersion == Enumeration.ProlificDriverVersionCheck.NOTSUPPORTED)
                        {
                            //Parameter for rollback program
                            HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nParameter For Update Utility: ProlificDriver");
                            // When both problems are present, the Prolific argument wins, and the
                            // power-management fix is not requested in this run.
                            driversUpdate.Arguments = "ProlificDriver";
                        }
                        else
                        {
                            HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nParameter For Update Utility: HID-USBDevice");
                            //Parameter for update HIDdevice program
                            driversUpdate.Arguments = "HID-USBDevice";
                        }


                        driversUpdate.WindowStyle = ProcessWindowStyle.Hidden;
                        driversUpdate.CreateNoWindow = true;
                        // The runas verb asks Windows for elevation, and the window settings keep
                        // the updater hidden.
                        driversUpdate.Verb = "runas";

                        //To run the updater and get the exit code as well if the Updater exited properly.
                        try
                        {
                            // WaitForExit blocks the UI thread until the updater ends. The exit
                            // code is kept for the log and for the reconnect message.
                            using (Process driversUpdater = Process.Start(driversUpdate))
                            {
                                driversUpdater.WaitForExit();
                                updateExitCode = driversUpdater.ExitCode;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed or refused start leaves updateExitCode at -1, so neither
                            // the completion line nor the reconnect message follows.
                            HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
                            App.ShowHideBusyIndicator(false);
                        }
                        App.ShowHideBusyIndicator(false);
                    }
                    else
                    {
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate confirmation Denied.");
                    }
                }
                else
                {

                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate Utility Not Found.");
                }
            }
            else
            {
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nNo issues found in drivers for data transfer.");
            }


            // -1 means the updater never ran or never returned a code.
            if (!(updateExitCode == -1))
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nUpdate process completed with exit code: " + updateExitCode.ToString());


            //Show apporiate messaage if the driver was updated with a successful exit code. This message is for user to retry data transfer again.
            if (_enhancedPowerMgmtEnabledinRegistry == true && updateExitCode == 0)
            {
                App.ShowOkMsg(Convert.ToString(App.Current.Resources["DriversFixed_ReconnectDevice"]));
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\nReconnect Device.");
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\n================================= Data Transfer End ================================= ");
            }
            else
            {
                HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, "\n================================= Data Transfer End ================================= ");
            }
        }

        /// <summary>
        /// Switches the screen to scales. It highlights the scale tile, rebuilds the catalog with
        /// BF100, BF105, BF480 and BG64, each offering memories 1 to 10, and binds Cmbdevices with
        /// a placeholder entry of Id 0 first.
        /// </summary>
        private void BtnScale_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                brdScale.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 150, 210, 239));
                brdBloodPressure.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 240, 240));
                brdGlucose.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 240, 240));
                //
                brdScale.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 19, 120, 217));
                brdBloodPressure.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                brdGlucose.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                lblUnit.Text = App.Current.Resources["DT_TB_UserMemory"].ToString();
                // The catalog is cleared before the combo sources are detached. A SelectionChanged
                // raised while Cmbdevices empties then finds an empty catalog and returns before
                // reading its SelectedValue.
                _userdevicedetail.Clear();
                Cmbdevices.ItemsSource = null;
                CmbUnit.ItemsSource = null;
                // Category name that BtnUpload_Click and Cmbdevices_SelectionChanged compare with
                // the enum member names.
                GeneralDeclaration.UserDevicesForCurrentUser = Enumeration.DeviceClassName.DiagnosticScaleMonitor.ToString();
                UserDeviceDetails dtdata = new UserDeviceDetails();
                Units units = new Units();
                dtdata.DeviceClass = Enumeration.DeviceClassName.DiagnosticScaleMonitor.ToString();
                dtdata.id = (int)Enumeration.Devices.BF100;
                dtdata.Name = Enumeration.Devices.BF100.ToString();
                List<Units> memory = new List<Units>();
                // Ten memories starting at 1, with Ids 1 to 10.
                memory = GetMemoryUnits("DiagnosticScaleMonitor", "10", 1);
                dtdata.units = memory;
                _userdevicedetail.Add(dtdata);
                UserDeviceDetails dtdata25 = new UserDeviceDetails();
                dtdata25.DeviceClass = Enumeration.DeviceClassName.DiagnosticScaleMonitor.ToString();
                dtdata25.id = (int)Enumeration.Devices.BF105;
                dtdata25.Name = Enumeration.Devices.BF105.ToString();
                List<Units> memory25 = new List<Units>();
                memory25 = GetMemoryUnits("DiagnosticScaleMonitor", "10", 1);
                dtdata25.units = memory25;
                _userdevicedetail.Add(dtdata25);
                //Add BF480
                UserDeviceDetails dtdata47 = new UserDeviceDetails();
                dtdata47.DeviceClass = Enumeration.DeviceClassName.DiagnosticScaleMonitor.ToString();
                dtdata47.id = (int)Enumeration.Devices.BF480;
                dtdata47.Name = Enumeration.Devices.BF480.ToString();
                List<Units> memory47 = new List<Units>();
                memory47 = GetMemoryUnits("DiagnosticScaleMonitor", "10", 1);
                dtdata47.units = memory47;
                _userdevicedetail.Add(dtdata47);
                UserDeviceDetails dtdata62 = new UserDeviceDetails();
                dtdata62.DeviceClass = Enumeration.DeviceClassName.DiagnosticScaleMonitor.ToString();
                dtdata62.id = (int)Enumeration.Devices.BG64;
                dtdata62.Name = Enumeration.Devices.BG64.ToString();
                List<Units> memory62 = new List<Units>();
                memory62 = GetMemoryUnits("DiagnosticScaleMonitor", "10", 1);
                dtdata62.units = memory62;
                _userdevicedetail.Add(dtdata62);
                List<ComboData> devicelist = new List<ComboData>();
                // The placeholder gets Id 0, which the selection handler treats as no model and
                // the upload checks refuse by index.
                devicelist.Insert(0, new ComboData { Id = 0, Value = App.Current.Resources["DT_TB_Selectdevice"].ToString() });
                foreach (UserDeviceDetails list in _userdevicedetail.Where(a => a.DeviceClass == Enumeration.DeviceClassName.DiagnosticScaleMonitor.ToString()))
                {
                    devicelist.Add(new ComboData { Id = list.id, Value = list.Name });
                }
                Cmbdevices.ItemsSource = devicelist;
                Cmbdevices.DisplayMemberPath = "Value";
                // Id becomes SelectedValue, which BtnUpload_Click passes to StartDataTransfer as
                // the numeric model Id.
                Cmbdevices.SelectedValuePath = "Id";
                Cmbdevices.Text = App.Current.Resources["DT_TB_Selectdevice"].ToString();
            }
            catch (Exception ex)
            {
                // Failures while rebuilding the lists are only logged, without a message.
                App.ShowHideBusyIndicator(false);
                HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
            }
        }

        /// <summary>
        /// Switches to blood pressure monitors and rebuilds the catalog with eight entries, two of
        /// them covering two models each. All models except BM65 offer memories 1 and 2, and BM65
        /// offers 0 to 9. The "DiagnosticScaleMonitor" argument to GetMemoryUnits does not change
        /// the result, because that method builds the same memory list for both classes.
        /// </summary>
        private void BtnBloodPressure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                brdBloodPressure.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 150, 210, 239));
                brdGlucose.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 240, 240));
                brdScale.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 240, 240));
                //
                brdBloodPressure.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 19, 120, 217));
                brdGlucose.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                brdScale.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                lblUnit.Text = App.Current.Resources["DT_TB_UserMemory"].ToString();
                _userdevicedetail.Clear();
                Cmbdevices.ItemsSource = null;
                CmbUnit.ItemsSource = null;
                GeneralDeclaration.UserDevicesForCurrentUser = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                UserDeviceDetails dtdata = new UserDeviceDetails();
                Units units = new Units();
                dtdata.DeviceClass = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                dtdata.id = (int)Enumeration.Devices.BC58;
                dtdata.Name = Enumeration.Devices.BC58.ToString();
                List<Units> memory = new List<Units>();
                // Two memories, with Ids 1 and 2.
                memory = GetMemoryUnits("DiagnosticScaleMonitor", "2", 1);
                dtdata.units = memory;
                _userdevicedetail.Add(dtdata);
                UserDeviceDetails dtdata1 = new UserDeviceDetails();
                dtdata1.DeviceClass = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                dtdata1.id = (int)Enumeration.Devices.BC80;
                // One entry covers both models. Its Id stays BC80, so either one is read through
                // the BC80 branch of StartDataTransfer.
                dtdata1.Name = (Enumeration.Devices.BC80.ToString() + " / " + Enumeration.Devices.BC85.ToString());
                List<Units> memory1 = new List<Units>();
                memory1 = GetMemoryUnits("DiagnosticScaleMonitor", "2", 1);
                dtdata1.units = memory1;
                _userdevicedetail.Add(dtdata1);
                UserDeviceDetails dtdata41 = new UserDeviceDetails();
                dtdata41.DeviceClass = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                dtdata41.id = (int)Enumeration.Devices.BM55;
                dtdata41.Name = Enumeration.Devices.BM55.ToString();
                List<Units> memory41 = new List<Units>();
                memory41 = GetMemoryUnits("DiagnosticScaleMonitor", "2", 1);
                dtdata41.units = memory41;
                _userdevicedetail.Add(dtdata41);

                UserDeviceDetails dtdata42 = new UserDeviceDetails();
                dtdata42.DeviceClass = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                dtdata42.id = (int)Enumeration.Devices.BM58;
                dtdata42.Name = Enumeration.Devices.BM58.ToString();
                List<Units> memory42 = new List<Units>();
                memory42 = GetMemoryUnits("DiagnosticScaleMonitor", "2", 1);
                dtdata42.units = memory42;
                _userdevicedetail.Add(dtdata42);
                UserDeviceDetails dtdata43 = new UserDeviceDetails();
                dtdata43.DeviceClass = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                dtdata43.id = (int)Enumeration.Devices.BM65;
                dtdata43.Name = Enumeration.Devices.BM65.ToString();
                List<Units> memory43 = new List<Units>();
                // Start point 0 and upper bound 9 give ten memories with Ids 0 to 9.
                memory43 = GetMemoryUnits("DiagnosticScaleMonitor", "9", 0);
                dtdata43.units = memory43;
                _userdevicedetail.Add(dtdata43);
                UserDeviceDetails dtdata44 = new UserDeviceDetails();
                dtdata44.DeviceClass = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                dtdata44.id = (int)Enumeration.Devices.BM70;
                dtdata44.Name = Enumeration.Devices.BM70.ToString();
                List<Units> memory44 = new List<Units>();
                memory44 = GetMemoryUnits("DiagnosticScaleMonitor", "2", 1);
                dtdata44.units = memory44;
                _userdevicedetail.Add(dtdata44);
                UserDeviceDetails dtdata4 = new UserDeviceDetails();
                dtdata4.DeviceClass = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                dtdata4.id = (int)Enumeration.Devices.BM75;
                // Like the BC80 entry, BM75 and BM77 share one entry that carries the BM75 Id and
                // so uses the BM75 reader.
                dtdata4.Name = (Enumeration.Devices.BM75.ToString() + " / " + Enumeration.Devices.BM77.ToString());
                List<Units> memory4 = new List<Units>();
                memory4 = GetMemoryUnits("DiagnosticScaleMonitor", "2", 1);
                dtdata4.units = memory4;
                _userdevicedetail.Add(dtdata4);
                UserDeviceDetails dtdata5 = new UserDeviceDetails();
                dtdata5.DeviceClass = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                dtdata5.id = (int)Enumeration.Devices.BM85;
                dtdata5.Name = Enumeration.Devices.BM85.ToString();
                List<Units> memory5 = new List<Units>();
                memory5 = GetMemoryUnits("DiagnosticScaleMonitor", "2", 1);
                dtdata5.units = memory5;
                _userdevicedetail.Add(dtdata5);
                List<ComboData> devicelist = new List<ComboData>();
                devicelist.Insert(0, new ComboData { Id = 0, Value = App.Current.Resources["DT_TB_Selectdevice"].ToString() });
                foreach (UserDeviceDetails list in _userdevicedetail.Where(a => a.DeviceClass == Enumeration.DeviceClassName.BloodPressureMonitor.ToString()))
                {
                    devicelist.Add(new ComboData { Id = list.id, Value = list.Name });
                }
                Cmbdevices.ItemsSource = devicelist;
                Cmbdevices.DisplayMemberPath = "Value";
                Cmbdevices.SelectedValuePath = "Id";
                Cmbdevices.Text = App.Current.Resources["DT_TB_Selectdevice"].ToString();
            }
            catch (Exception ex)
            {
                App.ShowHideBusyIndicator(false);
                HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
            }
        }

        /// <summary>
        /// Switches to glucose meters and relabels the second combo as a unit choice. It rebuilds
        /// the catalog with eight meters, each offering the two fixed glucose units from
        /// GetMemoryUnits.
        /// </summary>
        private void BtnGlucose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                brdGlucose.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 150, 210, 239));
                brdBloodPressure.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 240, 240));
                brdScale.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 240, 240));
                //
                brdGlucose.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 19, 120, 217));
                brdBloodPressure.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                brdScale.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                lblUnit.Text = App.Current.Resources["DT_TB_Unit"].ToString();
                _userdevicedetail.Clear();
                Cmbdevices.ItemsSource = null;
                CmbUnit.ItemsSource = null;
                GeneralDeclaration.UserDevicesForCurrentUser = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                Units d = new Units();
                UserDeviceDetails dtdata = new UserDeviceDetails();
                dtdata.DeviceClass = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                dtdata.id = (int)Enumeration.Devices.GL32;
                dtdata.Name = Enumeration.Devices.GL32.ToString();
                // This assignment replaces the one above, so GL32 is listed as "GL32 / GL39" and
                // keeps the GL32 Id.
                dtdata.Name = Enumeration.Devices.GL32.ToString() + " / " + Enumeration.Devices.GL39.ToString();
                List<Units> memory = new List<Units>();
                // An empty user count with the glucose class returns the two unit entries, with
                // Ids 1 and 2.
                memory = GetMemoryUnits("BloodGlucoseMonitor", "", 1);
                dtdata.units = memory;
                _userdevicedetail.Add(dtdata);
                UserDeviceDetails dtdata1 = new UserDeviceDetails();
                dtdata1.DeviceClass = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                dtdata1.id = (int)Enumeration.Devices.GL40;
                dtdata1.Name = Enumeration.Devices.GL40.ToString();
                List<Units> memory1 = new List<Units>();
                memory1 = GetMemoryUnits("BloodGlucoseMonitor", "", 1);
                dtdata1.units = memory1;
                _userdevicedetail.Add(dtdata1);
                UserDeviceDetails dtdata2 = new UserDeviceDetails();
                dtdata2.DeviceClass = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                dtdata2.id = (int)Enumeration.Devices.GL43;
                dtdata2.Name = Enumeration.Devices.GL43.ToString();
                List<Units> memory2 = new List<Units>();
                memory2 = GetMemoryUnits("BloodGlucoseMonitor", "", 1);
                dtdata2.units = memory2;
                _userdevicedetail.Add(dtdata2);
                UserDeviceDetails dtdata3 = new UserDeviceDetails();
                dtdata3.DeviceClass = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                dtdata3.id = (int)Enumeration.Devices.GL44;
                dtdata3.Name = Enumeration.Devices.GL44.ToString();
                List<Units> memory3 = new List<Units>();
                memory3 = GetMemoryUnits("BloodGlucoseMonitor", "", 1);
                dtdata3.units = memory3;
                _userdevicedetail.Add(dtdata3);
                UserDeviceDetails dtdata4 = new UserDeviceDetails();
                dtdata4.DeviceClass = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                dtdata4.id = (int)Enumeration.Devices.GL48;
                dtdata4.Name = Enumeration.Devices.GL48.ToString();
                List<Units> memory4 = new List<Units>();
                memory4 = GetMemoryUnits("BloodGlucoseMonitor", "", 1);
                dtdata4.units = memory4;
                _userdevicedetail.Add(dtdata4);
                UserDeviceDetails dtdata5 = new UserDeviceDetails();
                dtdata5.DeviceClass = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                dtdata5.id = (int)Enumeration.Devices.GL49;
                dtdata5.Name = Enumeration.Devices.GL49.ToString();
                List<Units> memory5 = new List<Units>();
                memory5 = GetMemoryUnits("BloodGlucoseMonitor", "", 1);
                dtdata5.units = memory5;
                _userdevicedetail.Add(dtdata5);
                UserDeviceDetails dtdata6 = new UserDeviceDetails();
                dtdata6.DeviceClass = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                dtdata6.id = (int)Enumeration.Devices.GL50;
                dtdata6.Name = Enumeration.Devices.GL50.ToString();
                List<Units> memory6 = new List<Units>();
                memory6 = GetMemoryUnits("BloodGlucoseMonitor", "", 1);
                dtdata6.units = memory6;
                _userdevicedetail.Add(dtdata6);
                UserDeviceDetails dtdata7 = new UserDeviceDetails();
                dtdata7.DeviceClass = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                dtdata7.id = (int)Enumeration.Devices.GL50_EVO;
                dtdata7.Name = Enumeration.Devices.GL50_EVO.ToString();
                List<Units> memory7 = new List<Units>();
                memory7 = GetMemoryUnits("BloodGlucoseMonitor", "", 1);
                dtdata7.units = memory7;
                _userdevicedetail.Add(dtdata7);
                List<ComboData> devicelist = new List<ComboData>();
                devicelist.Insert(0, new ComboData { Id = 0, Value = App.Current.Resources["DT_TB_Selectdevice"].ToString() });
                foreach (UserDeviceDetails list in _userdevicedetail.Where(a => a.DeviceClass == Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString()))
                {
                    devicelist.Add(new ComboData { Id = list.id, Value = list.Name });
                }
                Cmbdevices.ItemsSource = devicelist;
                Cmbdevices.DisplayMemberPath = "Value";
                Cmbdevices.SelectedValuePath = "Id";
                Cmbdevices.Text = App.Current.Resources["DT_TB_Selectdevice"].ToString();
            }
            catch (Exception ex)
            {
                App.ShowHideBusyIndicator(false);
                HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
            }
        }

        /// <summary>
        /// Fills CmbUnit with the memories or units of the chosen model and, for some models, shows
        /// a missing-driver hint. It does nothing while the catalog is empty. A null SelectedValue
        /// with a non-empty catalog throws on ToString and is only logged.
        /// </summary>
        private void Cmbdevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (_userdevicedetail != null && _userdevicedetail.Count > 0)
                {
                    // Id 0 is the placeholder, which skips the driver hints.
                    if (Cmbdevices.SelectedValue.ToString() != "0")
                    {
                        int deviceId = Convert.ToInt32(Cmbdevices.SelectedValue);

                        //BloodGlucose-check for glucose prolific drivers
                        if (GeneralDeclaration.UserDevicesForCurrentUser == "BloodGlucoseMonitor")
                        {
                            // Among glucose meters, only GL32 gets the driver hint, with 0 as the
                            // device argument.
                            if (deviceId == (int)Enumeration.Devices.GL32)
                                new Client.HelperClass.HelpersClass().ShowMissingDriverInfoOnCheckChange(Enumeration.DeviceClassName.BloodGlucoseMonitor, 0);
                        }

                        //BloodPressure-check for missing drivers
                        if (GeneralDeclaration.UserDevicesForCurrentUser == "BloodPressureMonitor")
                        {
                            // Blood pressure models other than BM70, BM55, BM75 and BM85 get the
                            // hint with their own Id.
                            if (deviceId != (int)Enumeration.Devices.BM70 && deviceId != (int)Enumeration.Devices.BM55 && deviceId != (int)Enumeration.Devices.BM75 && deviceId != (int)Enumeration.Devices.BM85)
                                new Client.HelperClass.HelpersClass().ShowMissingDriverInfoOnCheckChange(Enumeration.DeviceClassName.BloodPressureMonitor, deviceId);
                        }
                    }

                    List<ComboData> memorylist = new List<ComboData>();
                    // The placeholder caption reads as a unit prompt for glucose and as a memory
                    // prompt for the other classes.
                    memorylist.Insert(0, new ComboData { Id = 0, Value = GeneralDeclaration.UserDevicesForCurrentUser == Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString() ? App.Current.Resources["DT_TB_Selectunit"].ToString() : App.Current.Resources["DT_TB_Selectmemory"].ToString() });
                    List<UserDeviceDetails> devlist = _userdevicedetail.Where(a => a.id == Convert.ToInt32(Cmbdevices.SelectedValue)).ToList();
                    // For the placeholder, no catalog entry has Id 0, so devlist is empty and
                    // CmbUnit keeps its previous list.
                    if (devlist != null && devlist.Count > 0)
                    {
                        foreach (UserDeviceDetails list in devlist)
                        {
                            if (list.units != null && list.units.Count > 0)
                            {
                                foreach (Units unit in list.units)
                                {
                                    memorylist.Add(new ComboData { Id = unit.id, Value = unit.unit });
                                }
                            }
                        }
                        // Id becomes CmbUnit's SelectedValue, which BtnUpload_Click turns into
                        // selectedmemory and the unit argument.
                        CmbUnit.ItemsSource = memorylist;
                        CmbUnit.DisplayMemberPath = "Value";
                        CmbUnit.SelectedValuePath = "Id";
                        if (GeneralDeclaration.UserDevicesForCurrentUser == "BloodGlucoseMonitor")
                        {

                            // The caption and label are set again for the category, matching the
                            // placeholder caption.
                            CmbUnit.Text = App.Current.Resources["DT_TB_Selectunit"].ToString();
                            lblUnit.Text = App.Current.Resources["DT_TB_Unit"].ToString();
                        }
                        else
                        {
                            if (GeneralDeclaration.UserDevicesForCurrentUser == "DiagnosticScaleMonitor" || GeneralDeclaration.UserDevicesForCurrentUser == "BloodPressureMonitor")
                            {
                                CmbUnit.Text = App.Current.Resources["DT_TB_Selectmemory"].ToString();
                                lblUnit.Text = App.Current.Resources["DT_TB_UserMemory"].ToString();
                            }
                        }
                    }
                }  
            }
            catch (Exception ex)
            {
                
                App.ShowHideBusyIndicator(false);
                HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
            }
        }

        /// <summary>
        /// Builds the choices for CmbUnit. For blood pressure and scale classes it returns one
        /// entry per memory from startPoint to NoofUsers inclusive, captioned with the
        /// DT_TB_UserMemory resource and the number. For the glucose class it returns two fixed
        /// unit entries, and any other class gets an empty list.
        /// </summary>
        private List<Units> GetMemoryUnits(string deviceclass, string NoofUsers, int startPoint)
        {
            int numberofmemory = 0;
            // An empty count stands for zero memories. A non-numeric count makes Convert.ToInt32
            // throw FormatException, which reaches the caller's catch.
            if (NoofUsers != "")
            {
                numberofmemory = Convert.ToInt32(NoofUsers);
            }
            List<Units> memory = new List<Units>();
            if (deviceclass == "BloodPressureMonitor" || deviceclass == "DiagnosticScaleMonitor")
            {
                // Example: startPoint 1 and NoofUsers "2" give Ids 1 and 2. A startPoint above the
                // count gives an empty list.
                for (int id = startPoint; id <= numberofmemory; id++)
                {
                    // Replace swaps every underscore, including any inside the resource text, so a
                    // caption "Memory" followed by "_3" reads "Memory 3".
                    memory.Add(new Units { id = id, unit = (App.Current.Resources["DT_TB_UserMemory"].ToString() + "_" + id.ToString()).ToString().Replace('_', ' ') });
                }
            }
            else
            {
                if (deviceclass == "BloodGlucoseMonitor")
                {
                    // Ids 1 and 2 become CmbUnit values and reach StartDataTransfer as the unit
                    // text. Underscores in the enum member names are shown as slashes.
                    memory = new List<Units>()
                {
                    new Units { id = 1, unit =Enumeration.GlucoseUnit.mg.ToString().Replace('_','/') },
                    new Units { id = 2, unit =Enumeration.GlucoseUnit.mmol.ToString().Replace('_','/') },
                };
                }
            }
            return memory;
        }
        #endregion

        /// <summary>
        /// Item type for both combo boxes: Id is bound as SelectedValuePath and Value as
        /// DisplayMemberPath.
        /// </summary>
        public class ComboData
        {
            public int Id { get; set; }
            public string Value { get; set; }
        }
    }

    #endregion
}
