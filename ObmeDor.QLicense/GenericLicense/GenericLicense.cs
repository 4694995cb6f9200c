using System;

namespace ObmeDor.QLicense.GenericLicense
{
    /// <summary>
    /// The license itself, as the activation server writes and signs it.
    /// </summary>
    public class GenericLicense
    {
        /// <summary>
        /// Gets or sets the UID of the application and machine the license is for.
        /// </summary>
        [ShowInLicenseInfo(true, "UID", ShowInLicenseInfoAttribute.FormatType.Uppercase)]
        public string UID { get; set; }

        /// <summary>
        /// Gets or sets the kind of license.
        /// </summary>
        [ShowInLicenseInfo(true, "Type", ShowInLicenseInfoAttribute.FormatType.Enum)]
        public LicenseType Type { get; set; }

        /// <summary>
        /// Gets or sets the date the license ends.
        /// </summary>
        [ShowInLicenseInfo(true, "Expiry Date", ShowInLicenseInfoAttribute.FormatType.Date)]
        public DateTime ExpiryDate { get; set; }
    }
}
