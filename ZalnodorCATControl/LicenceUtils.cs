using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObmeDor.QLicense;
using ObmeDor.QLicense.Activation;
using ObmeDor.QLicense.GenericLicense;

namespace ZalnodorCATControl
{
    class LicenceUtils
    {
        #region License and Trial Related Functions
        /// <summary>
        /// Filled by CheckLicenseStatusAsync before any parse. ValidateLicence is only called after
        /// that point, so it relies on this already being loaded.
        /// </summary>
        private static byte[] _certPubicKeyData = null;
        public static async Task<bool> CheckLicenseStatusAsync()
        {
            // Cleared first so a licence from an earlier check is never left in place when parsing
            // fails or activation is refused.
            Program.License = null;
            Assembly executing = Assembly.GetExecutingAssembly();
            // extract embedded cert (much easier than having a separate file to keep track of)
            using (var stream = new MemoryStream())
            {
                // The resource name must match the project's default namespace, folder and file
                // name exactly. If it does not, GetManifestResourceStream returns null and this
                // line throws.
                executing.GetManifestResourceStream("ZalnodorCATControl.QLicenseActivation.LicenseVerify.cer").CopyTo(stream);
                _certPubicKeyData = stream.ToArray();
            }

            // check to see if there is a license string stored in the registry
            string licenseString = RegistrySettings.ReadRegistry(Program.AssemblyTitle, "License");

            // check to see if this is the first time running (otherwise it is trial)
            DateTime lastRunDate;
            try
            {
                // A missing or non-numeric LastRunDate throws here, and that is treated as a first
                // run. The value is stored as a Windows file time, and nothing shown rewrites it
                // afterwards, so the 7-day window is counted from the first run.
                lastRunDate = DateTime.FromFileTime(Int64.Parse(RegistrySettings.ReadRegistry(Program.AssemblyTitle, "LastRunDate")));
            }
            catch // first time running
            {
                lastRunDate = DateTime.Now;
                // write new Last Run Date
                RegistrySettings.WriteRegistry(Program.AssemblyTitle, "LastRunDate", lastRunDate.ToFileTime().ToString());
            }

            // get email if there is one from registry
            string email = RegistrySettings.ReadRegistry(Program.AssemblyTitle, "Email");

            LicenseStatus status;
            bool proceedWithProgram;
            
            // no stored license, or the trial period has passed
            if (string.IsNullOrWhiteSpace(licenseString) || DateTime.Now - lastRunDate >= TimeSpan.FromDays(7))
            {
                // UNDEFINED matches no other case in the switch below, so it drops to the
                // default branch and activation goes online. After 7 days this happens even when a
                // licence string is stored.
                status = LicenseStatus.UNDEFINED;
                // need to get an email address
                if (string.IsNullOrWhiteSpace(email))
                {
                    QLicenseEmailForm emailEntry = new QLicenseEmailForm();
                    emailEntry.qLicenseEmailControl.customMessage.Text = "your free perpetual license.";
                    if (emailEntry.ShowDialog() == DialogResult.OK)
                    {
                        // Only a non-empty address that fails the pattern is rejected. An empty
                        // address passes through and is stored as the Email value.
                        if (!string.IsNullOrWhiteSpace(emailEntry.qLicenseEmailControl.emailAddressBox.Text) &&
                            !IsValidEmail(emailEntry.qLicenseEmailControl.emailAddressBox.Text))
                        {
                            MessageBox.Show("The email address that you have entered appears to be invalid. Please restart this program and try again.",
                                "Invalid Email", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Question);
                            return false;
                        }
                        // Storing the address here lets ValidateLicence read it back from the
                        // registry without asking again.
                        RegistrySettings.WriteRegistry(Program.AssemblyTitle, "Email", emailEntry.qLicenseEmailControl.emailAddressBox.Text);
                    }
                    else
                        return false;
                    emailEntry.Dispose();
                }
            }
            else // parse the stored license
            {
                string statusmsg;
                // Parsing sets status, which then decides the branch taken in the switch below.
                Program.License = (GenericLicense)LicenseHandler.ParseLicenseFromBASE64String(typeof(GenericLicense), Program.AssemblyTitle, licenseString, _certPubicKeyData, out status, out statusmsg);
            }

            // Only VALID lets the program run without a network call. Every other status, apart from
            // a declined renewal, goes through ValidateLicence.
            switch (status)
            {
                case LicenseStatus.VALID:
                    proceedWithProgram = true;
                    break;
                case LicenseStatus.EXPIRED:
                    // popup question dialog about forcing activation manually
                    if (MessageBox.Show(string.Format("Your license has expired on {0}" + Environment.NewLine +
                        "Would you like to renew it? (Y/N)", Program.License.ExpiryDate), "License Expired",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // Task.Run keeps the blocking activation request off the calling thread
                        // while it is awaited.
                        proceedWithProgram = await Task.Run(() => ValidateLicence());
                    }
                    else
                    {
                        MessageBox.Show("The license to use this software has expired.", "License Expired",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        proceedWithProgram = false;
                    }
                    break;
                case LicenseStatus.INVALID:
                    // attempt to contact web server
                    proceedWithProgram = await Task.Run(() => ValidateLicence());
                    break;
                default:
                    // attempt to contact web server
                    proceedWithProgram = await Task.Run(() => ValidateLicence());
                    break;
            }
            
            return proceedWithProgram;
        }

        private static bool ValidateLicence()
        {
            string email = RegistrySettings.ReadRegistry(Program.AssemblyTitle, "Email");
            if(string.IsNullOrEmpty(email))
            {
                QLicenseEmailForm emailEntry = new QLicenseEmailForm();
                if (emailEntry.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrWhiteSpace(emailEntry.qLicenseEmailControl.emailAddressBox.Text) &&
                        !IsValidEmail(emailEntry.qLicenseEmailControl.emailAddressBox.Text))
                    {
                        MessageBox.Show("The email address that you have entered appears to be invalid. Please restart this program and try again.",
                            "Invalid Email", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Question);
                        return false;
                    }
                    email = emailEntry.qLicenseEmailControl.emailAddressBox.Text;
                    RegistrySettings.WriteRegistry(Program.AssemblyTitle, "Email", emailEntry.qLicenseEmailControl.emailAddressBox.Text);
                }
            }
            // The using block disposes the activation client even when ActivateLicense or the
            // parse throws.
            using (NetworkLicenseActivate NLA = new NetworkLicenseActivate(Program.AssemblyTitle, Program.AssemblyVersion, Program.ActivationURL))
            {
                NLA.AppName = Program.AssemblyTitle;
                Guid id;
                // ClientID uses the one-argument registry overload rather than the
                // AssemblyTitle-scoped keys. The id is created once and then reused, so the
                // activation service sees the same client id on every run.
                if (!Guid.TryParse(RegistrySettings.ReadRegistry("ClientID"), out id))
                {
                    id = Guid.NewGuid();
                    RegistrySettings.WriteRegistry("ClientID", id.ToString());
                }
                // The new licence is written only when activation reports success.
                if (NLA.ActivateLicense(id, email))
                {   // write new license to registry
                    RegistrySettings.WriteRegistry(Program.AssemblyTitle, "License", NLA.LicenseBASE64String);
                }
                // This tests the string rather than the ActivateLicense result. Any string NLA
                // still holds is parsed and checked against the certificate, and the method
                // returns true only if that check gives VALID.
                if (!string.IsNullOrWhiteSpace(NLA.LicenseBASE64String)) // a new license was written
                {
                    // validate the license string and parse it into a GenericLicense class
                    LicenseStatus licStatus;
                    string licstatus;
                    Program.License = (GenericLicense)LicenseHandler.ParseLicenseFromBASE64String(typeof(GenericLicense), Program.AssemblyTitle,
                        NLA.LicenseBASE64String, _certPubicKeyData, out licStatus, out licstatus);
                    // Program.License is set even when the status is not VALID, but only VALID counts as
                    // success.
                    return licStatus == LicenseStatus.VALID;
                }
            }
            return false;
        }

        // write a formatted list of all license elements marked to be shown to the console
        public static void ShowLicenseInfo()
        {
            // Without a parsed licence nothing is printed.
            if (Program.License == null)
                return;
            try
            {
                StringBuilder print = new StringBuilder(1024);
                // GetType returns the runtime type, so properties added by a class derived from
                // GenericLicense are listed too.
                PropertyInfo[] licenseProperties = Program.License.GetType().GetProperties();
                object licenseValue = null;
                string licenseDataDisplayValue = string.Empty;

                // go through attrbutes of GenericLicense (or any derived class GenericLicense) and show the ones attributed to be shown.
                foreach (var prop in licenseProperties)
                {
                    // A failure on one property skips only that property. Text already appended
                    // for it stays in the output, and the loop carries on with the rest.
                    try
                    {
                        // get property attributes of custom
                        ShowInLicenseInfoAttribute attribute = (ShowInLicenseInfoAttribute)Attribute.GetCustomAttribute(prop, typeof(ShowInLicenseInfoAttribute));
                        // if attribute found and can be shown, get value from object
                        if (attribute != null && attribute.ShowInLicenseInfo)
                        {
                            licenseValue = prop.GetValue(Program.License, null);
                            print.Append(attribute.DisplayAs);
                            print.Append(": ");
                            // A null value still prints its label with nothing after the colon.
                            if (licenseValue != null)
                            {
                                // reformat how license data will show based on ShowInLicenseInfoAttribute.DataFormat
                                switch (attribute.DataFormatType)
                                {
                                    case ShowInLicenseInfoAttribute.FormatType.Uppercase: // Uppercase
                                        licenseDataDisplayValue = licenseValue.ToString().ToUpper();
                                        break;
                                    case ShowInLicenseInfoAttribute.FormatType.DateTime:
                                        // DateTime shows the date and the time, Date the date
                                        // alone.
                                        if (prop.PropertyType == typeof(DateTime))
                                        {
                                            licenseDataDisplayValue = ((DateTime)licenseValue).ToString();
                                        }
                                        else licenseDataDisplayValue = licenseValue.ToString();
                                        break;
                                    case ShowInLicenseInfoAttribute.FormatType.Date:
                                        if (prop.PropertyType == typeof(DateTime))
                                        {
                                            licenseDataDisplayValue = ((DateTime)licenseValue).ToShortDateString();
                                        }
                                        else licenseDataDisplayValue = licenseValue.ToString();
                                        break;
                                    case ShowInLicenseInfoAttribute.FormatType.Enum: //enum
                                        // GetName returns null for a value with no named member,
                                        // for example a combined flags value. Such values fall
                                        // back to ToString.
                                        string enumName = Enum.GetName(prop.PropertyType, licenseValue);
                                        // check to see if it has a description
                                        if (enumName != null)
                                        {
                                            DescriptionAttribute descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(prop.PropertyType.GetField(enumName), typeof(DescriptionAttribute));
                                            if (descriptionAttribute != null)
                                            {
                                                licenseDataDisplayValue = descriptionAttribute.Description;
                                            }
                                            else licenseDataDisplayValue = licenseValue.ToString();

                                        }
                                        else licenseDataDisplayValue = licenseValue.ToString();
                                        break;
                                }
                                print.Append(licenseDataDisplayValue);
                            }
                            // The line break is added whether or not a value was written.
                            print.Append("\r\n");
                        }
                    }
                    catch
                    {
                        // ignore and move on
                    }
                }
                // Output goes to the console, so a Windows Forms process without an attached
                // console shows nothing.
                Console.WriteLine(print);
            }
            catch
            {
                // ignore 
            }
        }

        private static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;
            Regex emailRegularExpression = new Regex(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$");
            return emailRegularExpression.IsMatch(email);
        }
        #endregion
    }
}
