using System;
using RestSharp;
using Newtonsoft.Json;

namespace ObmeDor.QLicense.Activation
{    
    public class NetworkLicenseActivate : IDisposable
    {
        private readonly string strActivationURL;
        private string licenseText;
        private string validationMessage;
        private LicenseStatus licenseStatus;

        /// <summary>
        /// Gets or sets the certificate public key used to validate the license (for RSA).
        /// </summary>
        public byte[] CertificatePublicKeyData { private get; set; }

        /// <summary>
        /// Gets or sets the license type.
        /// </summary>
        public Type LicenseObjectType { get; set; }

        /// <summary>
        /// Gets or sets the Name of the App or other entity that this license is 
        /// linked to (i.e. Computer name, user etc.).
        /// </summary>
        public String AppName { get; set; }

        /// <summary>
        /// Gets or sets the Version of the App or other entity that this license is
        /// linked to.
        /// </summary>
        public String AppVersion { get; set; }

        /// <summary>
        /// The message returned when validating the license.
        /// </summary>
        public String ValidationMessage
        {
            get { return validationMessage; }
        }


        /// <summary>
        /// The license base64 encoded string to validated.
        /// </summary>
        public String LicenseBASE64String
        {
            get
            {
                // Returns the trimmed text, or an empty string but never null.
                if (!string.IsNullOrWhiteSpace(licenseText))
                {
                    return licenseText.Trim();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a generated UID for the License linked to this app.
        /// </summary>
        public String UID { get; }

        /// <summary>
        /// Gets the result of a validation of a license string.
        /// </summary>
        public LicenseStatus LicenseStatus
        {
            get { return licenseStatus; }
        }


        /// <summary>
        /// Creates a new instance of the NetworkLicenseActivate class.
        /// </summary>
        /// <param name="_appName">The name of the application requiring the license.</param>
        /// <param name="_appVersion">The version of the application requiring the license.</param>
        /// <param name="_activationURL">The URL of the Activation API.</param>
        public NetworkLicenseActivate(string _appName, string _appVersion, string _activationURL)
        {
            // Whitespace-only values are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(_appName))
            {
                throw new ArgumentNullException("_appName", 
                    "The Application Name cannot be null or empty.");
            }
            if (string.IsNullOrWhiteSpace(_appVersion))
            {
                throw new ArgumentNullException("_appVersion", 
                    "The Application Version cannot be null or empty.");
            }

            AppName = _appName;
            AppVersion = _appVersion;
            // UID has no setter, so later changes to AppName do not change it.
            UID = LicenseHandler.GenerateUID(AppName);
            // The URL is not checked here. One that cannot form an absolute URI makes
            // ActivateLicense return false.
            strActivationURL = _activationURL;
        }
  

        public bool ActivateLicense(Guid clientID, string clientEmail)
        {
            // The client ID becomes the last path segment of the activation URL, so an empty Guid
            // is rejected.
            if (clientID == Guid.Empty) 
            {
                throw new ArgumentNullException("clientID", 
                    "The ClientID cannot be blank.");
            }
            if (string.IsNullOrWhiteSpace(clientEmail))
            {
                throw new ArgumentNullException("clientEmail", 
                    "The Client Email address cannot be null or empty.");
            }

            bool isSuccess = false;

            // The request is sent only when a UID exists and the base URL plus client ID forms an
            // absolute URI; otherwise this returns false without setting ValidationMessage.
            if (!string.IsNullOrWhiteSpace(UID) && 
                Uri.TryCreate($"{strActivationURL}/{clientID}", UriKind.Absolute, out Uri uri))
            {

                var request = new RestRequest(uri, Method.Post);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("XApiKey", "YOUR_API_KEY");

                QLicenseRequest ql = new QLicenseRequest
                {
                    AppName = this.AppName,
                    AppVersion = this.AppVersion,
                    UID = this.UID,
                    Email = clientEmail
                };

                request.AddJsonBody(ql.ToString());

                RestClient client = new RestClient(uri);

                // Synchronous invocation.
                var response = client.Execute(request);

                // A successful status with an empty body, or a body that deserializes to null,
                // still returns true while licenseText keeps its previous value.
                isSuccess = response.IsSuccessful;

                if (isSuccess)
                {
                    if (!string.IsNullOrWhiteSpace(response.Content))
                    {
                        try
                        {
                            QLicenseResponse qr = JsonConvert.DeserializeObject<QLicenseResponse>(response.Content);

                            if (qr != null)
                            {
                                this.licenseText = qr.License;
                            }
                        }
                        catch
                        {
                            // Unparseable content counts as failure, but licenseText keeps its
                            // previous value and ValidationMessage is left unchanged.
                            isSuccess = false;
                        }

                    }
                }
                else
                {
                    // Only a failed HTTP response sets this message.
                    this.validationMessage = "An exception error has occurred and validation was not completed.";
                }
            }

            return isSuccess;
        }


        /// <summary>
        /// Validates the current license (stored in the LicenseText element).
        /// </summary>
        /// <returns>True if the license is valid, otherwise False</returns>
        public bool ValidateLicense(string appName)
        {
            // With no stored license, the handler is never called, so licenseStatus keeps its
            // previous value.
            if (string.IsNullOrWhiteSpace(licenseText))
            {
                validationMessage = "No valid license has been found.";
                return false;
            }

            // Uses the appName argument rather than the AppName property. LicenseObjectType and
            // CertificatePublicKeyData are passed as currently set and are null until assigned.
            // This call overwrites both licenseStatus and validationMessage.
            LicenseHandler.ParseLicenseFromBASE64String(LicenseObjectType, appName, 
                licenseText.Trim(), CertificatePublicKeyData,
                out licenseStatus, out validationMessage);

            // Only an exact VALID status returns true; any combination with other flags, including
            // VALID | EXPIRED, returns false.
            switch (licenseStatus)
            {
                case LicenseStatus.VALID:
                    return true;
                case LicenseStatus.UNDEFINED:                
                case LicenseStatus.INVALID:                
                case LicenseStatus.EXPIRED:                
                case LicenseStatus.VALID | LicenseStatus.EXPIRED:             
                case LicenseStatus.INVALID | LicenseStatus.EXPIRED:                
                case LicenseStatus.VALID | LicenseStatus.INVALID | LicenseStatus.EXPIRED:                
                case LicenseStatus.CRACKED:                
                default:                    
                    return false;
            }
        }


        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }


        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
