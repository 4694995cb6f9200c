using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ObmeDor.QLicense;
using ObmeDor.QLicense.Activation;
using ObmeDor.QLicense.GenericLicense;
using Xunit;

namespace ZalnodorCATControl.Tests
{
    public class LicenseTests
    {
        private const string AppName = "LicenseTestsApp";

        private static readonly X509Certificate2 signingCertificate = new X509Certificate2(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "LicenseSigning.pfx"), "test",
            X509KeyStorageFlags.Exportable);

        /// <summary>
        /// A licence as the activation server writes it: the XML of a GenericLicense with an
        /// enveloped signature made with the test's own key, base64 encoded.
        /// </summary>
        private static string SignedLicense(GenericLicense license)
        {
            XmlDocument xmlDoc = new XmlDocument { PreserveWhitespace = true };
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(GenericLicense)).Serialize(writer, license);
                xmlDoc.LoadXml(writer.ToString());
            }
            SignedXml signedXml = new SignedXml(xmlDoc) { SigningKey = signingCertificate.PrivateKey };
            Reference reference = new Reference { Uri = string.Empty };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(signedXml.GetXml(), true));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlDoc.OuterXml));
        }

        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ValidateLicenseWithNoLicenseIsFalse()
        {
            using (NetworkLicenseActivate activate = new NetworkLicenseActivate(AppName, "1.0", "http://127.0.0.1:1"))
            {
                Assert.False(activate.ValidateLicense(AppName));
                Assert.Equal("No valid license has been found.", activate.ValidationMessage);
            }
        }

        [Theory]
        [InlineData(AppName, 30, false, LicenseStatus.VALID)]
        [InlineData(AppName, 30, true, LicenseStatus.CRACKED)]
        [InlineData(AppName, -1, false, LicenseStatus.EXPIRED)]
        [InlineData("AnotherApp", 30, false, LicenseStatus.INVALID)]
        public void ParseSignedLicense(string parsedForApp, int daysLeft, bool tampered, LicenseStatus expected)
        {
            string uid = LicenseHandler.GenerateUID(AppName);
            string licenseString = SignedLicense(new GenericLicense
            {
                UID = uid,
                Type = LicenseType.Single,
                ExpiryDate = DateTime.Now.AddDays(daysLeft)
            });
            if (tampered)
            {
                string xml = Encoding.UTF8.GetString(Convert.FromBase64String(licenseString));
                int at = xml.IndexOf(uid, StringComparison.Ordinal);
                xml = xml.Substring(0, at) + (uid[0] == 'A' ? 'B' : 'A') + xml.Substring(at + 1);
                licenseString = Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
            }

            GenericLicense license = LicenseHandler.ParseLicenseFromBASE64String(typeof(GenericLicense), parsedForApp,
                licenseString, signingCertificate.RawData, out LicenseStatus status, out string message);

            Assert.Equal(expected, status);
            Assert.False(string.IsNullOrEmpty(message));
            Assert.Equal(expected == LicenseStatus.CRACKED, license == null);
        }

        [Fact]
        public void TextThatIsNoLicenseIsInvalid()
        {
            GenericLicense license = LicenseHandler.ParseLicenseFromBASE64String(typeof(GenericLicense), AppName,
                "this is no licence", signingCertificate.RawData, out LicenseStatus status, out _);

            Assert.Equal(LicenseStatus.INVALID, status);
            Assert.Null(license);
        }

        [Fact]
        public void ActivateLicenseWithNoServerIsFalse()
        {
            using (NetworkLicenseActivate activate = new NetworkLicenseActivate(AppName, "1.0", $"http://127.0.0.1:{FreePort()}/api"))
            {
                Assert.Throws<ArgumentNullException>(() => activate.ActivateLicense(Guid.Empty, "ham@example.org"));
                Assert.Throws<ArgumentNullException>(() => activate.ActivateLicense(Guid.NewGuid(), " "));

                Assert.False(activate.ActivateLicense(Guid.NewGuid(), "ham@example.org"));
                Assert.Equal("An exception error has occurred and validation was not completed.", activate.ValidationMessage);
                Assert.Equal(string.Empty, activate.LicenseBASE64String);
            }
        }

        [Fact]
        public void UIDIsTheSameForTheSameAppOnly()
        {
            Assert.Equal(LicenseHandler.GenerateUID(AppName), LicenseHandler.GenerateUID(AppName));
            Assert.NotEqual(LicenseHandler.GenerateUID(AppName), LicenseHandler.GenerateUID("AnotherApp"));
        }

        [Fact]
        public void RegistrySettingsReadBackWhatTheyWrite()
        {
            RegistrySettings.WriteRegistry(AppName, "Setting", "value 1");

            Assert.Equal("value 1", RegistrySettings.ReadRegistry(AppName, "Setting"));
            Assert.Equal(string.Empty, RegistrySettings.ReadRegistry(AppName, string.Empty));
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree($@"Software\JNI Solutions\{AppName}", false);
        }
    }
}
