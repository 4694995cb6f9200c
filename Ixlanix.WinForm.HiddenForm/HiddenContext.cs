/*
 * Makes the supplied hidden form the context's main form, so closing it ends the message loop.
 */
using System.Windows.Forms;

namespace Ixlanix.WinForm.HiddenForm
{
    public class HiddenContext : ApplicationContext
    {
        public HiddenContext(IHiddenMainForm hiddenForm)
        {
            MainForm = hiddenForm.Form;
        }
    }
}
