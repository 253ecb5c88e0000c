/*
 * Gathers every string key the client reads, from Resources["..."] in C# and {DynamicResource ...}
 * in XAML plus five device names it looks up by model, and every culture id from the language
 * list. It then loads each culture's Strings.xaml and checks that the file is a ResourceDictionary
 * with a non-blank value for each key and that four translated strings keep their placeholders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Evmeria.Tests
{
    /// <summary>
    /// The client's strings: every key its code and XAML read, in the dictionary of every culture
    /// of the language list.
    /// </summary>
    public class ClientResourceTests
    {
        /// <summary>
        /// The path climbs four levels from the test output folder to the client's source folder.
        /// </summary>
        private static readonly string Source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Evmeria.HMPro.Client/src");
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static IEnumerable<string> Matches(string pattern, params string[] extensions)
        {
            // Any path containing "Resources" is skipped, so keys that appear only in the
            // dictionaries themselves do not count as keys the client reads.
            return Directory.GetFiles(Source, "*", SearchOption.AllDirectories)
                .Where(file => extensions.Contains(Path.GetExtension(file)) && !file.Contains("Resources"))
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), pattern).Cast<Match>().Select(match => match.Groups[1].Value))
                .Distinct();
        }

        [Fact]
        public void EveryCultureDictionaryIsWellFormedAndHoldsEveryKeyTheClientReads()
        {
            // The device names the code looks up by the selected model (BC58, BM58, BM65) and by the
            // missing-driver models (BC80, GL32).
            var keys = Matches(@"Resources\[""([^""]+)""\]", ".cs").Concat(Matches(@"\{DynamicResource (\w+)\}", ".xaml"))
                .Concat(new[] { "BC58", "BC80", "BM58", "BM65", "GL32" }).Distinct().ToList();
            string[] cultures = Matches(@"new Language \{ id = ""([a-z]{2}-[A-Z]{2})""", ".cs").ToArray();
            // The id pattern matches codes such as en-US, and exactly 18 languages are expected.
            Assert.Equal(18, cultures.Length);
            Assert.Contains("TransferError_NoDeviceBloodPressure", keys);
            Assert.Contains("Login_SignIn", keys);

            foreach (string culture in cultures)
            {
                XElement dictionary = XDocument.Load(Path.Combine(Source, "Resources", culture, "Strings.xaml")).Root;
                Assert.Equal(XName.Get("ResourceDictionary", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"), dictionary.Name);
                // ToDictionary throws on a duplicate x:Key or on an element without one, so either
                // fails the test.
                var strings = dictionary.Elements().ToDictionary(element => (string)element.Attribute(Xaml + "Key"), element => element.Value);
                Assert.All(keys, key => Assert.True(strings.ContainsKey(key) && strings[key].Trim().Length > 0, culture + " lacks " + key));
                Assert.Contains("[VAL1]", strings["TransferSuccess1"]);
                Assert.Contains("[VAL2]", strings["UserDataTransferWarning_SelectUser"]);
                Assert.Contains("[VAL]", strings["UserDataTransferWarning_SelectUser"]);
                // Placeholder case differs between strings, so [val1] must stay in lower case in
                // every translation.
                Assert.Contains("[val1]", strings["MissingDriverInfo_DriverStatus_InstallationFailedMessage"]);
            }
        }
    }
}
