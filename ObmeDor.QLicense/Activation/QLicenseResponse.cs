namespace ObmeDor.QLicense.Activation
{
    /// <summary>
    /// The answer of the activation server.
    /// </summary>
    public class QLicenseResponse
    {
        /// <summary>
        /// Gets or sets the signed license, base64 encoded.
        /// </summary>
        public string License { get; set; }
    }
}
