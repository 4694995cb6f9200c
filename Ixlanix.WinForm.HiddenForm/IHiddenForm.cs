/*
 * Both interfaces expose the implementing Form; only the main variant feeds HiddenContext.
 */
using System.Windows.Forms;

namespace Ixlanix.WinForm.HiddenForm
{
    public interface IHiddenForm
    {
        Form Form { get; }
    }

    public interface IHiddenMainForm
    {
        Form Form { get; }
    }
}
