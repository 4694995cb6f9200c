/*
 * Every form deriving from PartialHiddenForm is created as a zero-size popup tool window, which
 * keeps it off the taskbar.
 */
using System.Windows.Forms;

namespace Ixlanix.WinForm.HiddenForm
{
    public class PartialHiddenForm : Form
    {
        protected override CreateParams CreateParams => base.CreateParams.Hidden();
    }

    public static class CreateParamsExtension
    {
        public static CreateParams Hidden(this CreateParams baseParams)
        {
            // Plain assignment replaces every base style bit rather than adding to it, which drops
            // the caption and border.
            baseParams.ExStyle = 0x00000080; // WS_EX_TOOLWINDOW
            baseParams.Style = unchecked((int)0x80000000); // WS_POPUP
            baseParams.Height = 0;
            baseParams.Width = 0;

            return baseParams;
        }
    }
}
