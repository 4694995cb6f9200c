using System;

namespace ObmeDor.QLicense
{
    /// <summary>
    /// Marks a license property to be listed in the license information, and says how.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ShowInLicenseInfoAttribute : Attribute
    {
        /// <summary>
        /// How the value of a property is written.
        /// </summary>
        public enum FormatType
        {
            Uppercase,
            DateTime,
            Date,
            Enum
        }

        /// <summary>
        /// Marks a property as listed or not, under a label and in a format.
        /// </summary>
        public ShowInLicenseInfoAttribute(bool showInLicenseInfo, string displayAs, FormatType dataFormatType)
        {
            ShowInLicenseInfo = showInLicenseInfo;
            DisplayAs = displayAs;
            DataFormatType = dataFormatType;
        }

        /// <summary>
        /// Gets whether the property is listed.
        /// </summary>
        public bool ShowInLicenseInfo { get; }

        /// <summary>
        /// Gets the label the value is listed under.
        /// </summary>
        public string DisplayAs { get; }

        /// <summary>
        /// Gets how the value is written.
        /// </summary>
        public FormatType DataFormatType { get; }
    }
}
