/*
 * A hidden form that can serve as the main form, returning itself through Form.
 */
using System.Windows.Forms;

namespace Ixlanix.WinForm.HiddenForm
{
    public class MainHiddenForm : PartialHiddenForm, IHiddenMainForm
    {
        public Form Form => this;
    }
}
