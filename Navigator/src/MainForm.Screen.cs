/*
 * Rebuilds the form's drawing surfaces for the current client size: a GDI bitmap and Graphics the
 * size of the window and, while DX.Available is set, a Direct3D device that shows a square
 * off-screen bitmap as a texture on a quad. Surfaces from an earlier call are disposed before
 * being replaced, so the method can run again after a resize. Before each Direct3D stage,
 * DX.InitError is set to a message naming it, so a caught exception leaves the failing stage
 * recorded. It returns false only when a rotation forces the application to exit.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Drawing.Text;
using Microsoft.WindowsMobile;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile.DirectX;
using Microsoft.WindowsMobile.DirectX.Direct3D;

namespace Navigator
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		private bool InitializeScreen()
		{
			Interface.ScreenSize = new Size(ClientSize.Width, ClientSize.Height);
			// The navigation point is the screen centre, e.g. a 240x320 client area gives
			// (120,160).
			Interface.ScreenNaviPoint = new Point(Interface.ScreenSize.Width / 2, Interface.ScreenSize.Height / 2);
			// The back buffer of the previous size is released before a new one replaces it.
			if (Interface.Screen != null)
			{
				Interface.Canvas.Dispose();
				Interface.Screen.Dispose();
			}
			Interface.Screen = new Bitmap(Interface.ScreenSize.Width, Interface.ScreenSize.Height);
			Interface.Canvas = Graphics.FromImage(Interface.Screen);
			Interface.IgnoreMouseUp = false;

			if (DX.Available)
			{
				try
				{
					DX.InitError = "Resetting Device Failed";

					if (DX.Device != null)
					{
						// A device made under another orientation is not rebuilt: the GPS timer
						// stops, the closing handler runs and the application exits.
						if (DX.ScreenOrientation != SystemSettings.ScreenOrientation)
						{
							GpsTimer.Enabled = false;
							MessageBox.Show("Screen was rotated.\nPlease restart application.", "Terracrosser");
							MainForm_Closing(null, null);
							Application.Exit();
							return false;
						}

						DX.Canvas.Dispose();
						DX.Screen.Dispose();
						DX.Sprite.Dispose();
						DX.VertexBuf.Dispose();
						DX.Device.Dispose();
					}

					DX.InitError = "Creating Device Failed";

					PresentParameters parms = new PresentParameters();
					parms.Windowed = true;
					parms.SwapEffect = SwapEffect.Discard;
					DX.Device = new Device(0, DeviceType.Default, this, CreateFlags.None, parms);
					DX.ScreenOrientation = SystemSettings.ScreenOrientation;

					DX.TexReq = new TextureRequirements();
					TextureLoader.CheckTextureRequirements(DX.Device, ref DX.TexReq);

					Caps caps = DX.Device.DeviceCaps;

					// The texture is square, with a side equal to the smaller of the device's
					// maximum texture width and height.
					if (caps.MaxTextureWidth > caps.MaxTextureHeight) { DX.ScreenSize = caps.MaxTextureHeight; }
					else { DX.ScreenSize = caps.MaxTextureWidth; }

					// The side is halved until it is at most twice each screen dimension, e.g.
					// maximum 1024 on 240x320: 1024 becomes 512, 512 > 480 becomes 256, and 256 <=
					// 640 stops.
					while (DX.ScreenSize > Interface.ScreenSize.Width * 2)
					{
						DX.ScreenSize /= 2;
					}

					while (DX.ScreenSize > Interface.ScreenSize.Height * 2)
					{
						DX.ScreenSize /= 2;
					}

					DX.InitError = "Creating Vertex Buffer Failed";

					DX.VertexBuf = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, DX.Device, 0, CustomVertex.PositionTextured.Format, Pool.SystemMemory);

					// Half the screen diagonal, so the quad still covers the corners when rotated;
					// 240x320 gives 200.
					int MapRadius = (int)(Math.Sqrt(Interface.ScreenSize.Height * Interface.ScreenSize.Height + Interface.ScreenSize.Width * Interface.ScreenSize.Width) / 2);

					// The radius grows by the larger texture-to-screen ratio: 256/240 = 1.067
					// beats 256/320 = 0.8, so 200 becomes 213.
					if (DX.ScreenSize > Interface.ScreenSize.Width || DX.ScreenSize > Interface.ScreenSize.Height)
					{
						double widthScale  = (double)DX.ScreenSize / Interface.ScreenSize.Width;
						double heightScale = (double)DX.ScreenSize / Interface.ScreenSize.Height;
						double scale = widthScale;
						if (heightScale > scale) { scale = heightScale; }
						MapRadius = (int)(MapRadius * scale);
					}

					// The quad's bottom edge is at -MapRadius, and the navigation point sits 0.3
					// of the screen height below the centre; for R=213 and H=320, (213-160+64)/426
					// = 0.275, giving bitmap y = 256*0.725 = 185.
					double NaviPointYRatio = (MapRadius - Interface.ScreenSize.Height * 0.5 + Interface.ScreenSize.Height * 0.2) / (MapRadius * 2);

					DX.ScreenNaviPoint = new Point(DX.ScreenSize / 2, (int)(DX.ScreenSize * (1 - NaviPointYRatio)));

					DX.InitError = "Populating Vertex Buffer Failed";

					CustomVertex.PositionTextured[] Vertex = (CustomVertex.PositionTextured[])DX.VertexBuf.Lock(0, LockFlags.None);

					// Texture v runs from 0 at the top edge (+MapRadius) to 1 at the bottom, so
					// the bitmap appears upright.
					Vertex[0] = new CustomVertex.PositionTextured(-MapRadius, MapRadius, 0, 0, 0);
					Vertex[1] = new CustomVertex.PositionTextured(MapRadius, MapRadius, 0, 1, 0);
					Vertex[2] = new CustomVertex.PositionTextured(-MapRadius, -MapRadius, 0, 0, 1);
					Vertex[3] = new CustomVertex.PositionTextured(MapRadius, -MapRadius, 0, 1, 1);

					DX.VertexBuf.Unlock();

					DX.InitError = "Setting Viewport Failed";

					// With a 90-degree field of view and the camera at H/2, the z=0 plane shows
					// exactly H units vertically, so one world unit is one pixel.
					float CameraDistance = Interface.ScreenSize.Height / 2.0f;
					DX.Device.Transform.View = Matrix.LookAtLH(new Vector3(0, 0, -CameraDistance), new Vector3(0, 0, 0), new Vector3(0, 1, 0));
					DX.Device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 2, (float)Interface.ScreenSize.Width / Interface.ScreenSize.Height, CameraDistance / 2, CameraDistance * 2);

					DX.InitError = "Resetting Screen Bitmap Failed";

					if (DX.Screen != null)
					{
						DX.Canvas.Dispose();
						DX.Screen.Dispose();
					}

					DX.InitError = "Creating Screen Bitmap Failed";

					DX.Screen = new Bitmap(DX.ScreenSize, DX.ScreenSize);
					DX.Canvas = Graphics.FromImage(DX.Screen);
					DX.Device.SetStreamSource(0, DX.VertexBuf, 0);

					DX.InitError = "Creating Sprite Failed";

					DX.Sprite = new Sprite(DX.Device);
					DX.Device.RenderState.Lighting = false;
					DX.Available = true;
					DX.InitError = "";
				}
				catch (Exception)
				{
					// The method still returns true, leaving only the GDI surfaces for drawing.
					DX.Available = false;
					if (DX.Canvas != null) { DX.Canvas.Dispose(); }
					if (DX.Screen != null) { DX.Screen.Dispose(); }
					if (DX.Sprite != null) { DX.Sprite.Dispose(); }
					if (DX.VertexBuf != null) { DX.VertexBuf.Dispose(); }
					if (DX.Device != null) { DX.Device.Dispose(); }
				}
			}

			return true;
		}
	}
}
