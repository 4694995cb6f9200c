using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ixlanix.WinForm.HiddenForm
{
    public class HiddenForm : PartialHiddenForm, IHiddenForm
    {
        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hwndNewParent);

        public HiddenForm()
        {
            Load += HiddenForm_Load;
        }

        public Form Form => this;

        private void HiddenForm_Load(object source, EventArgs e)
        {
            // Runs at Load, once Handle exists, so the window is detached after creation rather
            // than in the constructor; -3 is the message-only parent.
            SetParent(Handle, new IntPtr(-3));
        }
    }
}
