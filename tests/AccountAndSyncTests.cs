/*
 * Each test starts its own copy of the Python account and sync server, because xUnit builds a new
 * instance of the class for every test, then points the client's service addresses at it and stops
 * it again in Dispose. Signing in through HelpersClass writes the access token, refresh token and
 * email into static GeneralDeclaration fields, and UploadData and the Stored helper read those
 * fields. A test must therefore sign in before it uploads or reads anything back. Uploads are
 * checked twice: by the string UploadData returns and by what the server reports it has stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using Evmeria.HMPro.Client.HelperClass;
using Evmeria.HMPro.Core.Entity;
using Evmeria.HMPro.Core.Entity.UserDetails;
using Evmeria.HMPro.Core.Enums;
using Evmeria.HMPro.Core.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evmeria.Tests
{
    /// <summary>
    /// Sign-in, password reminder, token refresh and upload through the client's HelpersClass,
    /// against the account and sync stand-in (stubs/AccountSync/server.py).
    /// </summary>
    public class AccountAndSyncTests : IDisposable
    {
        /// <summary>
        /// The server process belongs to this test instance and is killed in Dispose, so the next
        /// test starts with an empty server.
        /// </summary>
        private readonly Process server;
        private readonly string address;

        public AccountAndSyncTests()
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/AccountSync/server.py");
            // The server gets port 0, so the test learns the real address from the server's
            // output. It knows one user, whose password SignIn("secret") matches, and its tokens
            // expire after 3 seconds, which the expires_in check and the 3.5-second sleep rely on.
            server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" --port 0 --user alice@example.com:secret --token-lifetime 3")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // ReadLine blocks until the server prints its first line, and stripping the "listening
            // on " prefix leaves the base address. Stored appends "api/v1.1/" to it directly, so
            // the printed address must end with a slash.
            address = server.StandardOutput.ReadLine().Substring("listening on ".Length);
            // Both static addresses point at the same server, and every test overwrites them,
            // since each test starts a new server.
            GeneralDeclaration.SSOAPI = GeneralDeclaration.SyncAPI = address;
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }

        private static Userdetails SignIn(string password)
        {
            // Besides returning the details, a successful LogINToAPI fills the GeneralDeclaration
            // token and email fields, as the first test checks.
            return new HelpersClass().LogINToAPI(new Userdetails { username = "alice@example.com", password = password });
        }

        /// <summary>
        /// Reads back what the server holds for one kind of reading, using whatever access token
        /// the last sign-in or refresh left in GeneralDeclaration, and returns the "data" array.
        /// The call blocks on .Result.
        /// </summary>
        private JArray Stored(string kind)
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + GeneralDeclaration.UserAccessToken);
            return (JArray)JObject.Parse(client.GetStringAsync(address + "api/v1.1/" + kind).Result)["data"];
        }

        [Fact]
        public void SignIn_StoresTheTokensOrRefusesAWrongPassword()
        {
            Userdetails user = SignIn("secret");
            Assert.Equal(Enumeration.UserStatus.Active.ToString(), user.userStatus);
            // 3 is the lifetime passed to the server on its command line.
            Assert.Equal(3, user.expires_in);
            Assert.Equal("alice@example.com", GeneralDeclaration.Email);
            Assert.NotEmpty(GeneralDeclaration.UserAccessToken);
            Assert.Equal(user.refresh_token, GeneralDeclaration.RefreshToken);

            Userdetails refused = SignIn("wrong");
            Assert.Equal(Enumeration.UserStatus.InvalidUser.ToString(), refused.userStatus);
            // A refused sign-in still returns details: its status is InvalidUser and its access
            // token is the empty string.
            Assert.Equal("", refused.AccessToken);
        }

        [Fact]
        public void ForgetPassword_IsSentForAKnownAddressOnly()
        {
            Assert.True(new HelpersClass().ForgetPassword(new Userdetails { email = "alice@example.com" }));
            var unknown = new Userdetails { email = "bob@example.com" };
            Assert.False(new HelpersClass().ForgetPassword(unknown));
            // A failed reminder returns false and also marks the passed Userdetails as an invalid
            // user.
            Assert.Equal(Enumeration.UserStatus.InvalidUser.ToString(), unknown.userStatus);
        }

        [Fact]
        public void UploadData_SendsEachKindOfReadings()
        {
            SignIn("secret");
            var device = new DeviceDetails { name = (int)Enumeration.Devices.BM58, id = "", sourceOS = "PC" };
            // The meanArterialPressure set here is expected back from the server as 93.
            var pressure = new BPMeasurements { systole = 120, diastole = 80, meanArterialPressure = GeneralMethods.CalculateMADValue(120, 80), pulse = 70, ihb = false, hsd = null, Device = device, id = 1700000000, itemUpdate = 1700000100 };
            var glucose = new GlucoseMeasurements { glucose = 6.83, mealMarker = 1, id = 1700000200, itemUpdate = 1700000300, device = new DeviceDetails { name = (int)Enumeration.Devices.GL44, id = "", sourceOS = "PC" } };
            var weight = new ScaleMeasurements { weight = 72.5, bodyFat = 23.5, bodyWater = 55.0, musclePercentage = 40.1, boneWeight = 3.1, bmr = 1650, amr = 2475, userMode = 1, Device = new DeviceDetails { name = (int)Enumeration.Devices.BF105, id = "", sourceOS = "PC" }, id = 1709623800, itemUpdate = 1709623900 };
            var details = new DataTransferDetails
            {
                // Two users of the same monitor and scale: each user's readings are uploaded.
                BPTransferedDataForAllUsers = new List<AllUsersBloodPresureTransferedData>
                {
                    new AllUsersBloodPresureTransferedData { BPMeasurementstoupload = new List<BPMeasurements> { pressure } },
                    new AllUsersBloodPresureTransferedData { BPMeasurementstoupload = new List<BPMeasurements> { new BPMeasurements { systole = 131, diastole = 84, id = 1700000500 } } }
                },
                glucoseMeasurementList = new List<GlucoseMeasurements> { glucose },
                ScaleTransferedDataForAllUsers = new List<AllUsersScaleTransferedData>
                {
                    new AllUsersScaleTransferedData { ScaleMeasurements = new List<ScaleMeasurements> { weight } },
                    new AllUsersScaleTransferedData { ScaleMeasurements = new List<ScaleMeasurements> { new ScaleMeasurements { weight = 58.3, userMode = 2, id = 1709700000 } } }
                }
            };

            var helpers = new HelpersClass();
            // Each call uploads only the kind of readings named by its second argument, so three
            // calls are needed for one DataTransferDetails holding all three kinds.
            Assert.Equal("Success", helpers.UploadData(details, "BloodPressureMonitor"));
            Assert.Equal("Success", helpers.UploadData(details, "BloodGlucoseMonitor"));
            Assert.Equal("Success", helpers.UploadData(details, "DiagnosticScaleMonitor"));

            // Both users' readings are stored, in the order of their entries in the transfer
            // details: user one's 120 comes before user two's 131.
            Assert.Equal(new[] { 120, 131 }, Stored("bloodPressure").Select(reading => (int)reading["systole"]));
            JObject storedPressure = (JObject)Stored("bloodPressure").First();
            // The stored Device name must be the int value of the device enum, so this pins BM58
            // at 42, just as the checks below pin GL44 at 56 and BF105 at 25.
            Assert.Equal(new object[] { 120, 80, 93, 70, 42, 1700000000L, 1700000100L },
                new object[] { (int)storedPressure["systole"], (int)storedPressure["diastole"], (int)storedPressure["meanArterialPressure"], (int)storedPressure["pulse"], (int)storedPressure["Device"]["name"], (long)storedPressure["id"], (long)storedPressure["itemUpdate"] });
            JObject storedGlucose = (JObject)Stored("bloodGlucose").Single();
            Assert.Equal(new object[] { 6.83, 1, 56, 1700000200L }, new object[] { (double)storedGlucose["glucose"], (int)storedGlucose["mealMarker"], (int)storedGlucose["device"]["name"], (long)storedGlucose["id"] });
            Assert.Equal(new[] { 72.5, 58.3 }, Stored("weight").Select(reading => (double)reading["weight"]));
            JObject storedWeight = (JObject)Stored("weight").First();
            Assert.Equal(new object[] { 72.5, 23.5, 25, 1709623800L }, new object[] { (double)storedWeight["weight"], (double)storedWeight["bodyFat"], (int)storedWeight["Device"]["name"], (long)storedWeight["id"] });
        }

        [Fact]
        public void UploadData_RefreshesAStaleTokenAndRefusesAnEmptyUpload()
        {
            SignIn("secret");
            var details = new DataTransferDetails
            {
                BPTransferedDataForAllUsers = new List<AllUsersBloodPresureTransferedData> { new AllUsersBloodPresureTransferedData { BPMeasurementstoupload = new List<BPMeasurements> { new BPMeasurements { systole = 130, diastole = 85, id = 1700000000 } } } }
            };
            // The wait outlasts the 3-second token lifetime, so the token from the sign-in above
            // is stale.
            System.Threading.Thread.Sleep(3500);
            var helpers = new HelpersClass();
            // UploadData does not renew a stale token on its own: it reports "Unauthorized", and
            // the caller has to call RefreshToken.
            Assert.Equal("Unauthorized", helpers.UploadData(details, "BloodPressureMonitor"));
            string stale = GeneralDeclaration.UserAccessToken;
            // RefreshToken returns the new access token, which must differ from the stale one.
            Assert.NotEqual(stale, helpers.RefreshToken());
            Assert.Equal("Success", helpers.UploadData(details, "BloodPressureMonitor"));
            // Single holds only if the refused upload stored nothing, so the reading is present
            // exactly once.
            Assert.Equal(130, (int)Stored("bloodPressure").Single()["systole"]);

            var empty = new DataTransferDetails { BPTransferedDataForAllUsers = new List<AllUsersBloodPresureTransferedData>() };
            // An upload with no readings at all is refused by the server as "Bad Request".
            Assert.Equal("Bad Request", helpers.UploadData(empty, "BloodPressureMonitor"));
        }
    }
}
