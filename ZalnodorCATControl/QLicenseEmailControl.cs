using System.Drawing;
using System.Windows.Forms;

namespace ZalnodorCATControl
{
    /// <summary>
    /// Asks for the e-mail address that a licence is activated for.
    /// </summary>
    public class QLicenseEmailControl : UserControl
    {
        public Label customMessage;
        public TextBox emailAddressBox;

        public QLicenseEmailControl()
        {
            Label prompt = new Label
            {
                Text = "Please enter your email address to receive",
                Location = new Point(8, 8),
                AutoSize = true
            };
            customMessage = new Label
            {
                Location = new Point(8, 30),
                AutoSize = true
            };
            emailAddressBox = new TextBox
            {
                Location = new Point(8, 56),
                Width = 300
            };
            Controls.AddRange(new Control[] { prompt, customMessage, emailAddressBox });
            Size = new Size(320, 84);
        }
    }
}
