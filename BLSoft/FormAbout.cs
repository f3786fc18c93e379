/*
 * Builds a fixed-size about dialog from the assembly details in Utilities. The two setters then
 * size the window and the OK button to the images given.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BLSoft
{
    /// <summary>
    /// The about box: product name and version on an optional background, with an OK button.
    /// </summary>
    public class FormAbout : Form
    {
        /// <summary>
        /// Docked at the bottom and set as AcceptButton, so Enter or a click closes a modal dialog
        /// with OK.
        /// </summary>
        private readonly Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };

        public FormAbout()
        {
            Text = "About " + Utilities.ProductTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = $"{Utilities.ProductName} {Utilities.ProductVersion}\n{Utilities.CompanyName}", Dock = DockStyle.Fill, BackColor = Color.Transparent });
            Controls.Add(btnOK);
            AcceptButton = btnOK;
        }

        public void SetBackgroundImage(Bitmap image)
        {
            BackgroundImage = image;
            // Fits the client area to the image so it is not tiled.
            ClientSize = image.Size;
        }

        public void SetBtnOKImage(Bitmap image)
        {
            btnOK.Image = image;
            btnOK.Height = image.Height;
        }
    }
}
