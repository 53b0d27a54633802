using System.Windows.Forms;
using Microsoft.WindowsMobile.DirectX;
using Microsoft.WindowsMobile.DirectX.Direct3D;
using System.Drawing;
using System.Drawing.Imaging;

namespace Navigator {

    public partial class MainForm : Form {

        /// <summary>
        /// Left empty so the form never clears itself before MainForm_Paint draws the whole screen,
        /// which avoids flicker.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent) {

            // Don't paint background
        }

        private void MainForm_Paint(object sender, PaintEventArgs e) {

            // The desktop paints the form under its splash screen too, before there is a screen
            // to copy, and again while closing.
            if (!Interface.Running)
                return;

            // In regular mode the prepared bitmap is copied to the form; in rotate mode Direct3D
            // presents its own back buffer.
            if (Interface.ViewMode == VIEW_MODE.FIXED)
                e.Graphics.DrawImage(Interface.Screen, 0, 0);

            if (Interface.ViewMode == VIEW_MODE.ROTATE)
                DX.Device.Present();

            // Cleared after every paint; ScrollMap skips free scrolling while this flag is set.
            Interface.RefreshingScreen = false;
        }
    }
}
