/*
 * Draws outlined status text onto the shared Interface.Canvas, either at a pixel position or at a
 * numbered line counted from the top or bottom edge.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace Navigator {

    public partial class MainForm : Form {

        void WriteText(string text, int line, SIDE top_bottom, SIDE left_right) {

            Font fnt = new Font("Arial", 9, FontStyle.Regular);

            int x, y;

            SizeF sz = Interface.Canvas.MeasureString("Hj", fnt);
            int h = (int)sz.Height;
            int wt = (int)Interface.Canvas.MeasureString(text, fnt).Width;

            if (top_bottom == SIDE.TOP)
                y = (line - 1) * h;
            else
                y = Interface.ScreenSize.Height - line * h - 8;

            if (left_right == SIDE.LEFT)
                x = 10;
            else
                x = Interface.ScreenSize.Width - wt - 10;

            WriteText(text, x, y, fnt);
            fnt.Dispose();
        }

        void WriteText(string text, int x, int y, Font fnt) {

            SolidBrush brush1 = new SolidBrush(Color.White);
            SolidBrush brush2 = new SolidBrush(Color.Black);

            // Map type 0 swaps the colours to black text with a white outline.
            if (Interface.MapType == 0) {
                brush1.Dispose();
                brush2.Dispose();
                brush1 = new SolidBrush(Color.Black);
                brush2 = new SolidBrush(Color.White);
            }

            int d = 1;

            // Write outline text
            Graphics g = Interface.Canvas;

            // The text is drawn four times in the outline colour, each shifted one pixel
            // diagonally, then once on top in the fill colour.
            g.DrawString(text, fnt, brush2, x + d, y + d);
            g.DrawString(text, fnt, brush2, x - d, y + d);
            g.DrawString(text, fnt, brush2, x + d, y - d);
            g.DrawString(text, fnt, brush2, x - d, y - d);
            g.DrawString(text, fnt, brush1, x, y);
            brush1.Dispose();
            brush2.Dispose();
        }

    }

}
