/*
 * Wraps the client's calls to two remote HTTP APIs and its checks for missing device drivers.
 * LogINToAPI sends the user's credentials to the SSO token endpoint and stores the returned access
 * and refresh tokens in GeneralDeclaration. UploadData and RefreshToken read those tokens back
 * from GeneralDeclaration, so a successful login has to come first. UploadData sends measurements
 * to the sync API with a Bearer header built from the stored token, and RefreshToken renews that
 * token. The driver methods pick a driver name and path for each device class, record the class in
 * GeneralDeclaration.UserDevicesForCurrentUser, and open the chInstallMissingDrivers dialog when a
 * check fails.
 */
using System;
using System.Net.Http;
using Evmeria.HMPro.Core.Entity.UserDetails;
using Evmeria.HMPro.Core.Utility;
using System.Net.Http.Headers;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;
using Evmeria.HMPro.Core.Enums;
using Evmeria.HMPro.Core.Entity;

namespace Evmeria.HMPro.Client.HelperClass
{
    /// <summary>
    /// Holds no instance state, so every method builds its own HttpClient and reads or writes the
    /// shared static GeneralDeclaration values instead.
    /// </summary>
    class HelpersClass
    {
        /// <summary>
        /// API Access Request Details
        /// </summary>
        public HttpClient GetHttpClientObject(bool IsTokenRequired = false, string AccessTokenDetails = "", bool isSync= false)
        {
            // ServicePointManager is process-wide, so forcing TLS 1.2 here also affects every
            // other connection the process opens afterwards.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            HttpClient _HttpClient = new HttpClient();
            // Only clients built through this method send the JSON Accept header; LogINToAPI and
            // RefreshToken create their own clients without it.
            _HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (IsTokenRequired)
            {
                // The header value is sent exactly as given, so the caller must include the
                // scheme; UploadData passes "Bearer " followed by the token.
                _HttpClient.DefaultRequestHeaders.Add("Authorization", AccessTokenDetails);
            }
            // Picks the base address. UploadData passes true and gets GeneralDeclaration.SyncAPI;
            // ForgetPassword uses the default false and gets GeneralDeclaration.SSOAPI.
            if (isSync)
            {
                _HttpClient.BaseAddress = new Uri(GeneralDeclaration.SyncAPI);
            }
            else
            {
                _HttpClient.BaseAddress = new Uri(GeneralDeclaration.SSOAPI);
            }

            // Each call returns a new client that the caller owns.
            return _HttpClient;
        }

        /// <summary>
        /// Requests a password reminder mail for the e-mail address of the given user.
        /// </summary>
        public Boolean ForgetPassword(Userdetails objuserdetails)
        {
            // Starts as false, so every path that does not reach the success branch reports that
            // no mail was sent.
            var IsPasswordMailDelivered = false;
            try
            {
                var objconnect = new HelpersClass();
                var _HttpClient = objconnect.GetHttpClientObject();
                {
                    // The converted e-mail is written back only when the conversion yields a
                    // non-empty string.
                    if (ConversionMethods.ConvertToString(objuserdetails.email) != string.Empty)
                        objuserdetails.email = ConversionMethods.ConvertToString(objuserdetails.email);
                }

                if (objuserdetails != null)
                {
                    HttpResponseMessage response = null;
                        // The address is URI-escaped, and a null e-mail is sent as an empty query
                        // value. Reading .Result blocks the calling thread until the response
                        // arrives.
                        response = _HttpClient.GetAsync("api/v2/accounts/rememberpassword?email=" + Uri.EscapeDataString(objuserdetails.email ?? string.Empty)).Result;
                    // Success depends only on a 2xx status code; the response body is not checked.
                    if (response.IsSuccessStatusCode)
                    {
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, DateTime.Now.TimeOfDay.ToString() + " :: ForgotPassword:Success");
                        string jsonResponseString = response.Content.ReadAsStringAsync().Result;
                        var stringReader = new StringReader(jsonResponseString);
                        var reader = new JsonTextReader(stringReader);

                        IsPasswordMailDelivered = true;
                    }
                    else
                    {
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, DateTime.Now.TimeOfDay.ToString() + " :: ForgotPassword:Invalid");
                        // The caller can read the failure from userStatus on the object it passed
                        // in, as well as from the false return value.
                        objuserdetails.userStatus = Enumeration.UserStatus.InvalidUser.ToString();
                        IsPasswordMailDelivered = false;
                    }
                }

                return IsPasswordMailDelivered;
            }
            catch (Exception ex)
            {
                // Any exception from the request or from logging is written to the error log, and
                // the method returns false instead of throwing.
                IsPasswordMailDelivered = false;
                HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
                return IsPasswordMailDelivered;
            }
        }
        /// <summary>
        /// Sends the username and password as an OAuth password grant to the SSO token endpoint and
        /// fills the passed object with the result. After an HTTP exchange it returns that same
        /// object, with userStatus set to Active or InvalidUser. After an exception it returns
        /// null, so callers must check for null as well as for InvalidUser.
        /// </summary>
        public Userdetails LogINToAPI(Userdetails objuserdetails)
        {
            bool IsTokenRequired = false;
            try
            {
                {
                    // The username and password are written back only when their converted form is
                    // not an empty string.
                    if (ConversionMethods.ConvertToString(objuserdetails.username) != string.Empty)
                        objuserdetails.username = ConversionMethods.ConvertToString(objuserdetails.username);
                    if (ConversionMethods.ConvertToString(objuserdetails.password) != string.Empty)
                        objuserdetails.password = ConversionMethods.ConvertToString(objuserdetails.password);

                }
                // These fields are sent as an application/x-www-form-urlencoded body. The
                // offline_access scope asks the server for a refresh token, which RefreshToken
                // needs later.
                var body = new Dictionary<string, string>();
                {
                    body.Add("username", objuserdetails.username);
                    body.Add("password", objuserdetails.password);
                    body.Add("version", "2");
                    body.Add("scope", "hmanager offline_access");
                    body.Add("client_id", "YOUR_CLIENT_ID");
                    body.Add("client_secret", "YOUR_CLIENT_SECRET");
                    body.Add("grant_type", "password");
                }
                // This client is built directly rather than through GetHttpClientObject, so it
                // always targets SSOAPI and sends no Accept header.
                HttpClient _HttpClient = new HttpClient();
                _HttpClient.BaseAddress = new Uri(GeneralDeclaration.SSOAPI);

                // TLS 1.2 is set before SendAsync, which is when the connection is actually
                // opened.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                if (IsTokenRequired)
                    _HttpClient.DefaultRequestHeaders.Add("Authorization", "");

                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, "connect/token")
                {
                    Content = new FormUrlEncodedContent(body)
                };
                HttpResponseMessage response = null;
                response = _HttpClient.SendAsync(requestMessage).Result;

                if (response.IsSuccessStatusCode)
                {
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, DateTime.Now.TimeOfDay.ToString() + " :: Login:Success");
                    string jsonResponseString = response.Content.ReadAsStringAsync().Result;
                    var stringReader = new StringReader(jsonResponseString);
                    var reader = new JsonTextReader(stringReader);
                    var serializer = new JsonSerializer();
                    // Json.NET returns null when the body is empty or the literal null, which
                    // leads to the InvalidUser branch below.
                    LoginAccessToken objLoginAccessToken = serializer.Deserialize<LoginAccessToken>(reader);

                    if (objLoginAccessToken != null)
                    {
                        // The access token is stored both on the object and in
                        // GeneralDeclaration.UserAccessToken; UploadData reads the static copy.
                        objuserdetails.AccessToken = objLoginAccessToken.access_token;
                        GeneralDeclaration.UserAccessToken = objLoginAccessToken.access_token;
                        objuserdetails.refresh_token = objLoginAccessToken.refresh_token;
                        objuserdetails.expires_in = objLoginAccessToken.expires_in;
                        objuserdetails.userStatus = Enumeration.UserStatus.Active.ToString();
                        // Email and RefreshToken are saved here because RefreshToken later sends
                        // them back as its username and refresh_token fields.
                        GeneralDeclaration.Email = objuserdetails.username;
                        GeneralDeclaration.RefreshToken = objLoginAccessToken.refresh_token;
                    }
                    else
                    {
                        HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, DateTime.Now.TimeOfDay.ToString() + " :: Login:" + Enumeration.UserStatus.InvalidUser.ToString());
                        objuserdetails.userStatus = Enumeration.UserStatus.InvalidUser.ToString();
                        // Both failure branches clear AccessToken, so a caller can test for an
                        // empty token as well as for the status.
                        objuserdetails.AccessToken = "";
                    }
                }
                else
                {
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, DateTime.Now.TimeOfDay.ToString() + " :: Login:" + Enumeration.UserStatus.InvalidUser.ToString());
                    objuserdetails.userStatus = Enumeration.UserStatus.InvalidUser.ToString();
                    objuserdetails.AccessToken = "";
                }

                return objuserdetails;
            }
            catch (Exception ex)
            {
                HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
                // An exception returns null rather than an InvalidUser object.
                return null;
            }
        }

        /// <summary>
        /// Compares selecteddeviceclass with the exact strings "BloodGlucoseMonitor",
        /// "BloodPressureMonitor" and "DiagnosticScaleMonitor". All three payload objects are
        /// created, but only the one matching the class is filled and sent.
        /// </summary>
        public string UploadData(DataTransferDetails transferreddata,String selecteddeviceclass)
        {
            string uploadStatus = "";
            try
            {

                Bloodpressureupload objbpDataupload = new Bloodpressureupload();
                BloodGlucoseUpload objbgDataupload = new BloodGlucoseUpload();
                ScaleUpload objscaleDataupload = new ScaleUpload();
                if (selecteddeviceclass == "BloodGlucoseMonitor")
                {
                    // The glucose list is assigned by reference, so the payload uses the caller's
                    // list itself. When the list is empty, data is left unassigned.
                    if (transferreddata.glucoseMeasurementList.Count > 0)
                    {
                        objbgDataupload.data = transferreddata.glucoseMeasurementList;
                    }
                }
                else if (selecteddeviceclass == "BloodPressureMonitor")
                {
                    if (transferreddata.BPTransferedDataForAllUsers.Count > 0)
                    {
                        // Merges the measurements of every user into one list, in user order. For
                        // example, two users with 3 and 2 readings produce a single list of 5.
                        objbpDataupload.data = new List<BPMeasurements>();
                        foreach (var userdev in transferreddata.BPTransferedDataForAllUsers)
                        {
                            objbpDataupload.data.AddRange(userdev.BPMeasurementstoupload);
                        }
                    }
                }
                else if (selecteddeviceclass == "DiagnosticScaleMonitor")
                {
                    if (transferreddata.ScaleTransferedDataForAllUsers.Count > 0)
                    {
                        objscaleDataupload.data = new List<ScaleMeasurements>();
                        foreach (var userdev in transferreddata.ScaleTransferedDataForAllUsers)
                        {
                            // Works the same way as the blood pressure case: each user's scale
                            // readings are appended in order.
                            objscaleDataupload.data.AddRange(userdev.ScaleMeasurements);
                        }
                    }
                }



                // Uses whatever token LogINToAPI or RefreshToken last stored in
                // GeneralDeclaration.
                var UserAccessToken = "Bearer " + GeneralDeclaration.UserAccessToken;
                HelpersClass objconnect = new HelpersClass();
                // Passing true, token, true adds the Authorization header and selects the sync API
                // base address.
                HttpClient _HttpClient = objconnect.GetHttpClientObject(true, UserAccessToken, true);
                HttpResponseMessage response = null;

                if (selecteddeviceclass == "BloodGlucoseMonitor")
                {
                    // PostAsJsonAsync serializes the payload as JSON. Because the path starts with
                    // "/", it is resolved from the host root, and any path inside SyncAPI is
                    // ignored.
                    response = _HttpClient.PostAsJsonAsync("/api/v1.1/bloodGlucose", objbgDataupload).Result;

                }
                else if (selecteddeviceclass == "BloodPressureMonitor")
                {
                    response = _HttpClient.PostAsJsonAsync("/api/v1.1/bloodPressure", objbpDataupload).Result;

                }
                else if (selecteddeviceclass == "DiagnosticScaleMonitor")
                {
                    response = _HttpClient.PostAsJsonAsync("/api/v1.1/weight", objscaleDataupload).Result;
                }

                string jsonResponseString = response.Content.ReadAsStringAsync().Result;

                // Maps the status to a string: 2xx gives "Success", 401 gives "Unauthorized", 400
                // gives "Bad Request". Any other status, such as 500, falls through and returns an
                // empty string.
                if (response.IsSuccessStatusCode)
                {
                    uploadStatus = "Success";
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, DateTime.Now.TimeOfDay.ToString() + " :: DataUpload:Success");
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, DateTime.Now.TimeOfDay.ToString() + " :: DataUpload:" + System.Net.HttpStatusCode.Unauthorized.ToString());
                    uploadStatus = "Unauthorized";
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    HelperMethods.ErrorLogforstring(GeneralDeclaration.applicationErrorLogFileName, DateTime.Now.TimeOfDay.ToString() + " :: DataUpload:" + System.Net.HttpStatusCode.BadRequest.ToString());
                    uploadStatus = "Bad Request";
                }

                return uploadStatus;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported as the string "error".
                uploadStatus = "error";
                HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
                return uploadStatus;
            }

        }

        /// <summary>
        /// Posts a refresh_token grant to the same SSO endpoint that LogINToAPI uses and updates
        /// the stored tokens. This method has no try/catch, so network or parsing exceptions reach
        /// the caller. On a non-success status it returns the previously stored access token
        /// unchanged.
        /// </summary>
        public string RefreshToken()
        {
            // Every value here comes from GeneralDeclaration, so LogINToAPI must have stored Email
            // and RefreshToken first.
            var body = new Dictionary<string, string>();
            {
                body.Add("username", GeneralDeclaration.Email);
                body.Add("password", GeneralDeclaration.password);
                body.Add("version", "2");
                body.Add("scope", "hmanager offline_access");
                body.Add("client_id", "YOUR_CLIENT_ID");
                body.Add("client_secret", "YOUR_CLIENT_SECRET");
                body.Add("grant_type", "refresh_token");
                body.Add("refresh_token", GeneralDeclaration.RefreshToken);
            }
            HttpClient _HttpClient = new HttpClient();
            _HttpClient.BaseAddress = new Uri(GeneralDeclaration.SSOAPI);

            // The protocol is set before SendAsync, as in LogINToAPI.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, "connect/token")
            {
                Content = new FormUrlEncodedContent(body)
            };
            HttpResponseMessage response = null;
            response = _HttpClient.SendAsync(requestMessage).Result;

            if (response.IsSuccessStatusCode)
            {
                string jsonResponseString = response.Content.ReadAsStringAsync().Result;
                var stringReader = new StringReader(jsonResponseString);
                var reader = new JsonTextReader(stringReader);
                var serializer = new JsonSerializer();
                LoginAccessToken objLoginAccessToken = serializer.Deserialize<LoginAccessToken>(reader);

                // Both stored tokens are replaced only when the body deserializes to an object.
                if (objLoginAccessToken != null)
                {
                    GeneralDeclaration.UserAccessToken = objLoginAccessToken.access_token;
                    GeneralDeclaration.RefreshToken = objLoginAccessToken.refresh_token;
                }
            }
            // The value is read back from static state rather than taken from the response, so the
            // previous token is returned when the refresh fails.
            return GeneralDeclaration.UserAccessToken;
        }



        /// <summary>
        /// This method validates the device connected to the PC and displays missing driver data if any to the View.
        /// </summary>
        public void ShowMissingDriverInfo(Enumeration.DeviceClassName selectedDeviceClass)
        {
            // The three device-class branches below fill these values. The shared block afterwards
            // reads them to build the dialog entry.
            string driverName = string.Empty;
            string driverPath = string.Empty;
            // This flag is set only in the scale branch, and it alone decides whether the scale
            // dialog is shown.
            bool enhancedPowerManagementEnabled = false;
            List<string> missingDevices = new List<string>();
            List<Enumeration.Devices> mobileDevices = new List<Enumeration.Devices>();
            if (selectedDeviceClass == Enumeration.DeviceClassName.BloodGlucoseMonitor)
            {
                // The glucose check runs only when UserDevicesForCurrentUser is not null.
                // Otherwise the method returns at once, without a dialog and without recording the
                // class.
                var deviceList = GeneralDeclaration.UserDevicesForCurrentUser;
                if (deviceList != null)
                {
                    // GL32 is the only device name listed for glucose. The other classes add none
                    // here, so their dialog entry has an empty DeviceName list.
                    missingDevices.Add(Enumeration.Devices.GL32.ToString());
                    driverName = GeneralDeclaration.GLDriverName;
                    driverPath = GeneralDeclaration.CommonApplicationDataPath + @"drivers\" + GeneralDeclaration.gldriverFileName;
                }
                else
                    return;
            }
            else if (selectedDeviceClass == Enumeration.DeviceClassName.BloodPressureMonitor)
            {
                // The blood pressure class sets only the driver name and path.
                driverName = GeneralDeclaration.BMDriverName;
                driverPath = GeneralDeclaration.CommonApplicationDataPath + @"drivers\" + GeneralDeclaration.bpdriverFileName;
            }
            else if (selectedDeviceClass == Enumeration.DeviceClassName.DiagnosticScaleMonitor)
            {
                // The separator is fixed to "." and commas are replaced first, so the version
                // parses the same under any culture: "6,3" becomes "6.3", which is 6.3.
                System.Globalization.NumberFormatInfo NumberInfo = new System.Globalization.NumberFormatInfo();
                NumberInfo.NumberDecimalSeparator = ".";
                double Currentversion = Convert.ToDouble(HelperMethods.GetCurrentWindowsVersion().Replace(",", "."), NumberInfo);
                // The scale class reuses the blood pressure driver name and path.
                driverName = GeneralDeclaration.BMDriverName;
                driverPath = GeneralDeclaration.CommonApplicationDataPath + @"drivers\" + GeneralDeclaration.bpdriverFileName;
                // This device id string is appended to the USB enum registry path below.
                string usbVidAndPid = @"VID_04D9&PID_8010";

                // The scale device is looked up in the registry only above version 6.2. On 6.2 or
                // lower, enhancedPowerManagementEnabled stays false and no prompt is shown.
                if (Currentversion > 6.2)
                {
                    // The registry key is opened read-only. OpenSubKey returns null when the key
                    // does not exist, and that null value is passed straight to the search.
                    enhancedPowerManagementEnabled = HelperMethods.SearchForHIDDeviceRegistryKeys(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\" + usbVidAndPid, false));
                }
            }

            if (selectedDeviceClass == Enumeration.DeviceClassName.BloodPressureMonitor || selectedDeviceClass == Enumeration.DeviceClassName.BloodGlucoseMonitor)
            {
                // Recording the class here also affects the glucose null guard above. After any
                // blood pressure or scale call, UserDevicesForCurrentUser is no longer null, so
                // later glucose calls go on to the driver check.
                GeneralDeclaration.UserDevicesForCurrentUser = selectedDeviceClass == Enumeration.DeviceClassName.BloodPressureMonitor ? Enumeration.DeviceClassName.BloodPressureMonitor.ToString() : Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                // The driver is looked up by name only; a false result opens the dialog.
                var isAllDriversInstalled = HelperMethods.CheckIfDeviceDriversInstalled(driverName);
                if (!isAllDriversInstalled)
                {
                    // The dialog receives a list holding a single DriverInformation entry with the
                    // device names, path and name gathered above.
                    DriverInformation driverinfo = new DriverInformation();
                    driverinfo.DeviceName = new List<string>();
                    foreach (string deviceName in missingDevices)
                        driverinfo.DeviceName.Add(deviceName);
                    driverinfo.DriverPath = driverPath;
                    driverinfo.DriverName = driverName;
                    var _chInstallMissingDrivers = new Evmeria.HMPro.Client.Modules.Common.chInstallMissingDrivers();
                    _chInstallMissingDrivers.missingDrivers = new List<DriverInformation>();
                    _chInstallMissingDrivers.missingDrivers.Add(driverinfo);
                    // missingDrivers is set before FillData and ShowDialog run.
                    _chInstallMissingDrivers.FillData();
                    _chInstallMissingDrivers.ShowDialog();
                }
            }

            if (selectedDeviceClass == Enumeration.DeviceClassName.DiagnosticScaleMonitor)
            {
                GeneralDeclaration.UserDevicesForCurrentUser = Enumeration.DeviceClassName.DiagnosticScaleMonitor.ToString();
                // For the scale class the dialog depends on the registry search result, not on
                // CheckIfDeviceDriversInstalled.
                if (enhancedPowerManagementEnabled)
                {
                    DriverInformation driverinfo = new DriverInformation();
                    driverinfo.DeviceName = new List<string>();
                    foreach (string deviceName in missingDevices)
                        driverinfo.DeviceName.Add(deviceName);
                    driverinfo.DriverPath = driverPath;
                    driverinfo.DriverName = driverName;
                    var _chInstallMissingDrivers = new Evmeria.HMPro.Client.Modules.Common.chInstallMissingDrivers();
                    _chInstallMissingDrivers.missingDrivers = new List<DriverInformation>();
                    _chInstallMissingDrivers.missingDrivers.Add(driverinfo);
                    _chInstallMissingDrivers.FillData();
                    _chInstallMissingDrivers.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Works like ShowMissingDriverInfo but is driven by a specific device choice. It always
        /// records the device class, and for blood pressure and scale it names the device from
        /// deviceID.
        /// </summary>
        public void ShowMissingDriverInfoOnCheckChange(Enumeration.DeviceClassName selectedDeviceClass, int deviceID = 0)
        {
            string driverName = string.Empty;
            string driverPath = string.Empty;
            List<string> missingDevices = new List<string>();
            List<Enumeration.Devices> mobileDevices = new List<Enumeration.Devices>();
            if (selectedDeviceClass == Enumeration.DeviceClassName.BloodGlucoseMonitor)
            {
                // There is no null guard here, so the class is recorded on every glucose call.
                GeneralDeclaration.UserDevicesForCurrentUser = Enumeration.DeviceClassName.BloodGlucoseMonitor.ToString();
                missingDevices.Add(Enumeration.Devices.GL32.ToString());
                driverName = GeneralDeclaration.GLDriverName;
                driverPath = GeneralDeclaration.CommonApplicationDataPath + @"drivers\" + GeneralDeclaration.gldriverFileName;
            }
            else if (selectedDeviceClass == Enumeration.DeviceClassName.BloodPressureMonitor)
            {
                GeneralDeclaration.UserDevicesForCurrentUser = Enumeration.DeviceClassName.BloodPressureMonitor.ToString();
                // Enum.ToObject accepts any integer. When deviceID matches no Devices member, such
                // as the default 0 if no member has that value, ToString returns the number
                // itself, for example "0".
                Enumeration.Devices enumClassName = (Enumeration.Devices)Enum.ToObject(typeof(Enumeration.Devices), deviceID);
                missingDevices.Add(enumClassName.ToString());
                driverName = GeneralDeclaration.BMDriverName;
                driverPath = GeneralDeclaration.CommonApplicationDataPath + @"drivers\" + GeneralDeclaration.bpdriverFileName;
            }
            if (selectedDeviceClass == Enumeration.DeviceClassName.DiagnosticScaleMonitor)
            {
                // The scale branch records the class and device name. No scale driver check
                // follows in this method.
                GeneralDeclaration.UserDevicesForCurrentUser = Enumeration.DeviceClassName.DiagnosticScaleMonitor.ToString();
                Enumeration.Devices enumClassName = (Enumeration.Devices)Enum.ToObject(typeof(Enumeration.Devices), deviceID);
                missingDevices.Add(enumClassName.ToString());
                driverName = GeneralDeclaration.BMDriverName;
                driverPath = GeneralDeclaration.CommonApplicationDataPath + @"drivers\" + GeneralDeclaration.bpdriverFileName;
            }
            // Only the blood pressure and glucose classes are checked for an installed driver
            // here; the scale class only updates UserDevicesForCurrentUser.
            if (selectedDeviceClass == Enumeration.DeviceClassName.BloodPressureMonitor || selectedDeviceClass == Enumeration.DeviceClassName.BloodGlucoseMonitor)
            {
                var isAllDriversInstalled = HelperMethods.CheckIfDeviceDriversInstalled(driverName);
                if (!isAllDriversInstalled)
                {
                    // The dialog entry is built the same way as in ShowMissingDriverInfo, except
                    // that the device name comes from deviceID.
                    DriverInformation driverinfo = new DriverInformation();
                    driverinfo.DeviceName = new List<string>();
                    foreach (string deviceName in missingDevices)
                        driverinfo.DeviceName.Add(deviceName);
                    driverinfo.DriverPath = driverPath;
                    driverinfo.DriverName = driverName;
                    var _chInstallMissingDrivers = new Evmeria.HMPro.Client.Modules.Common.chInstallMissingDrivers();
                    _chInstallMissingDrivers.missingDrivers = new List<DriverInformation>();
                    _chInstallMissingDrivers.missingDrivers.Add(driverinfo);
                    _chInstallMissingDrivers.FillData();
                    _chInstallMissingDrivers.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Only the InstallDriver error code triggers the driver check; every other code does
        /// nothing.
        /// </summary>
        public void CheckForMissingDrivers(Enumeration.ConnectionErrorCode errorCode, Enumeration.DeviceClassName selectedDeviceClass)
        {
            if (errorCode == Enumeration.ConnectionErrorCode.InstallDriver)
                ShowMissingDriverInfo(selectedDeviceClass);
        }
    }
}
