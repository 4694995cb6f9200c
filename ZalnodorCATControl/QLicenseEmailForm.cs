using System.Drawing;
using System.Windows.Forms;

namespace ZalnodorCATControl
{
    /// <summary>
    /// The dialog that asks for the e-mail address before an online activation.
    /// </summary>
    public class QLicenseEmailForm : Form
    {
        public QLicenseEmailControl qLicenseEmailControl;

        public QLicenseEmailForm()
        {
            Text = "Licence Activation";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(336, 130);
            qLicenseEmailControl = new QLicenseEmailControl { Location = new Point(8, 8) };
            Button okButton = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(168, 96)
            };
            Button cancelButton = new Button
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                Location = new Point(250, 96)
            };
            Controls.AddRange(new Control[] { qLicenseEmailControl, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}
