using System;
using System.Windows.Forms;

namespace Ixlanix.WinForm.HiddenForm.Example
{
    /// <summary>
    /// Runs a MainHiddenForm through HiddenContext, shows a HiddenForm from it, prints what each
    /// form did and closes the main form, which ends the message loop.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            MainHiddenForm mainForm = new MainHiddenForm();
            mainForm.Load += (sender, e) =>
            {
                Console.WriteLine($"MainHiddenForm loaded, size {mainForm.Size}");
                HiddenForm hiddenForm = new HiddenForm();
                hiddenForm.Load += (s, a) => Console.WriteLine($"HiddenForm loaded, size {hiddenForm.Size}");
                hiddenForm.Show();
                mainForm.BeginInvoke(new Action(mainForm.Close));
            };
            Application.Run(new HiddenContext(mainForm));
            Console.WriteLine("Main form closed, message loop ended");
        }
    }
}
