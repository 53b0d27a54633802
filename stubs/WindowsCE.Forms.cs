// Stand-in for the device's Microsoft.WindowsCE.Forms assembly (the Windows CE forms add-ons):
// only the members the Navigator calls. The desktop has no soft input panel and does not rotate
// its screen, so InputPanel keeps its Enabled flag only and the orientation is always Angle0.
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		public bool Enabled { get; set; }
	}

	public static class SystemSettings
	{
		public static ScreenOrientation ScreenOrientation
		{
			get { return ScreenOrientation.Angle0; }
		}
	}
}
