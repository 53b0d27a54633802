/*
 * Holds a DirectX text-writing method for the form whose body is empty, so calls to it draw
 * nothing.
 */
using System.Windows.Forms;
using Microsoft.WindowsMobile.DirectX;
using Microsoft.WindowsMobile.DirectX.Direct3D;
using System.Drawing.Imaging;

namespace Navigator {
    public partial class MainForm : Form {

        void WriteDXText(string text, int p, SIDE side) {
        }

    }

}
