using Newtonsoft.Json;

namespace ObmeDor.QLicense.Activation
{
    /// <summary>
    /// The activation request that NetworkLicenseActivate posts to the activation server.
    /// </summary>
    public class QLicenseRequest
    {
        /// <summary>
        /// Gets or sets the name of the application requiring the license.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// Gets or sets the version of the application requiring the license.
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Gets or sets the UID of the application on this machine.
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// Gets or sets the email address of the client.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// The request as the JSON body that is posted.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
