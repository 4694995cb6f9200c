using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ObmeDor.QLicense
{
    /// <summary>
    /// Makes the UID a license is bound to, and reads and checks signed licenses.
    /// </summary>
    public static class LicenseHandler
    {
        /// <summary>
        /// Generates the UID of an application on this machine. The same application on the same
        /// machine always gets the same UID.
        /// </summary>
        /// <param name="appName">The name of the application.</param>
        public static string GenerateUID(string appName)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes($"{appName}|{Environment.MachineName}"));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Reads a license: base64 of the XML written by XmlSerializer for licenseObjectType, with
        /// an enveloped XML signature that the certificate's public key must verify.
        /// </summary>
        /// <param name="licenseObjectType">The license class, GenericLicense or derived from it.</param>
        /// <param name="appName">The application the license must be for.</param>
        /// <param name="licenseString">The license, base64 encoded.</param>
        /// <param name="certificatePublicKeyData">The certificate that verifies the signature.</param>
        /// <param name="licenseStatus">VALID, EXPIRED, INVALID or CRACKED.</param>
        /// <param name="validationMessage">What the status means.</param>
        /// <returns>The license whenever it could be read, expired or for another UID included,
        /// otherwise null.</returns>
        public static GenericLicense.GenericLicense ParseLicenseFromBASE64String(Type licenseObjectType, string appName,
            string licenseString, byte[] certificatePublicKeyData, out LicenseStatus licenseStatus, out string validationMessage)
        {
            GenericLicense.GenericLicense license;
            try
            {
                XmlDocument xmlDoc = new XmlDocument { PreserveWhitespace = true };
                xmlDoc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(licenseString)));

                SignedXml signedXml = new SignedXml(xmlDoc);
                XmlNodeList signatures = xmlDoc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1)
                {
                    licenseStatus = LicenseStatus.CRACKED;
                    validationMessage = "The license is not signed.";
                    return null;
                }
                signedXml.LoadXml((XmlElement)signatures[0]);
                using (X509Certificate2 certificate = new X509Certificate2(certificatePublicKeyData))
                {
                    if (!signedXml.CheckSignature(certificate.PublicKey.Key))
                    {
                        licenseStatus = LicenseStatus.CRACKED;
                        validationMessage = "The license signature does not match its content.";
                        return null;
                    }
                }

                license = (GenericLicense.GenericLicense)new XmlSerializer(licenseObjectType).Deserialize(new XmlNodeReader(xmlDoc));
            }
            catch (Exception ex)
            {
                licenseStatus = LicenseStatus.INVALID;
                validationMessage = $"The license could not be read: {ex.Message}";
                return null;
            }

            if (license.UID != GenerateUID(appName))
            {
                licenseStatus = LicenseStatus.INVALID;
                validationMessage = "The license is for another application or machine.";
            }
            else if (license.ExpiryDate < DateTime.Now)
            {
                licenseStatus = LicenseStatus.EXPIRED;
                validationMessage = $"The license expired on {license.ExpiryDate}.";
            }
            else
            {
                licenseStatus = LicenseStatus.VALID;
                validationMessage = "The license is valid.";
            }
            return license;
        }
    }
}
