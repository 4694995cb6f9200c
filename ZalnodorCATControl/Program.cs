using System;
using System.Configuration;
using System.Reflection;
using System.Windows.Forms;
using ObmeDor.QLicense.GenericLicense;

namespace ZalnodorCATControl
{
    static class Program
    {
        /// <summary>
        /// The licence read by the licence check, or null.
        /// </summary>
        public static GenericLicense License { get; set; }

        /// <summary>
        /// The program's title, which names its licence and its registry keys.
        /// </summary>
        public static string AssemblyTitle =>
            Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title;

        /// <summary>
        /// The program's version, sent with an activation request.
        /// </summary>
        public static string AssemblyVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// The URL of the activation server, from App.config.
        /// </summary>
        public static string ActivationURL => ConfigurationManager.AppSettings["ActivationURL"];

        /// <summary>
        /// Checks the licence, then runs the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // A dialog shown by the check would install a WindowsFormsSynchronizationContext on
            // this thread, and its awaits would then post back to the thread that waits for them.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            bool licensed = LicenceUtils.CheckLicenseStatusAsync().GetAwaiter().GetResult();
            WindowsFormsSynchronizationContext.AutoInstall = true;
            if (!licensed)
            {
                return;
            }

            LicenceUtils.ShowLicenseInfo();
            Application.Run(new MainForm());
        }
    }
}
