using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using ObmeDor.QLicense;
using ObmeDor.QLicense.Activation;
using ObmeDor.QLicense.GenericLicense;
using Xunit;

namespace ZalnodorCATControl.Tests
{
    public class CATControlTests
    {
        [Fact]
        public void LicenceCheckWithAStoredEmailAndNoActivationServerIsFalse()
        {
            // The program's own registry key is cleared, as on a first run; App.config points the
            // activation at a port where nothing listens.
            string programKey = $@"Software\JNI Solutions\{Program.AssemblyTitle}";
            Registry.CurrentUser.DeleteSubKeyTree(programKey, false);
            try
            {
                RegistrySettings.WriteRegistry(Program.AssemblyTitle, "Email", "ham@example.org");

                Assert.False(LicenceUtils.CheckLicenseStatusAsync().GetAwaiter().GetResult());
                Assert.Null(Program.License);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(programKey, false);
            }
        }

        [Fact]
        public void LicenceInformationShowsEachMarkedFieldInItsFormat()
        {
            DateTime expiry = new DateTime(2031, 2, 3, 13, 14, 15);
            Program.License = new GenericLicense { UID = "abc123", Type = LicenseType.Demo, ExpiryDate = expiry };
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetOut(output);
                LicenceUtils.ShowLicenseInfo();
            }
            finally
            {
                Console.SetOut(console);
                Program.License = null;
            }

            Assert.Equal($"UID: ABC123\r\nType: Demonstration\r\nExpiry Date: {expiry.ToShortDateString()}\r\n"
                + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void MainWindowServesRigctlAndHandsCommandsToTheRadio()
        {
            ProcessStartInfo radioStart = new ProcessStartInfo("python3",
                $"radio.py {ConfigurationManager.AppSettings["SerialPortName"]}")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (Process radio = Process.Start(radioStart))
            {
                try
                {
                    Assert.StartsWith("radio on", radio.StandardOutput.ReadLine());
                    string answers = null;
                    string windowLog = null;
                    HiddenFormTests.RunOnStaThread(() =>
                    {
                        MainForm mainForm = new MainForm();
                        mainForm.Shown += (sender, e) => Task.Run(() =>
                        {
                            answers = Exchange("F 14250000\nbogus\n", 2);
                            mainForm.BeginInvoke(new Action(() =>
                            {
                                windowLog = mainForm.Controls[0].Text;
                                mainForm.Close();
                            }));
                        });
                        Application.Run(mainForm);
                    });

                    Assert.Equal("RPRT 0\nRPRT -1\n", answers);
                    Assert.Contains("Command Parse failed for bogus", windowLog);
                    Assert.Equal("FA00014250000;", radio.StandardOutput.ReadLine());
                }
                finally
                {
                    radio.Kill();
                }
            }
        }

        /// <summary>
        /// Sends commands to the rigctl server on its port and reads so many lines back.
        /// </summary>
        private static string Exchange(string commands, int lines)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 4532))
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                byte[] bytes = Encoding.ASCII.GetBytes(commands);
                client.GetStream().Write(bytes, 0, bytes.Length);
                StringBuilder answers = new StringBuilder();
                for (int i = 0; i < lines; i++)
                {
                    answers.Append(reader.ReadLine()).Append('\n');
                }
                return answers.ToString();
            }
        }
    }
}
