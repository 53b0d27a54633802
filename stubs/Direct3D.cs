// Stand-in for Direct3D Mobile (the device's Microsoft.WindowsMobile.DirectX assembly), a renderer
// that is not rebuilt here: only the types and members the Navigator uses, drawn with
// System.Drawing. Clear fills a back buffer the size of the control; DrawPrimitives draws the
// texture's image over the quad of the vertex buffer, each vertex turned by the Z rotation of
// Transform.World, one world unit a pixel around the control's centre with y up; Present copies
// the back buffer onto the control. The camera (View, Projection) is kept but not applied.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.DirectX
{
	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z)
		{
			X = x; Y = y; Z = z;
		}
	}

	/// <summary>
	/// Only the 2D part that a rotation about Z needs.
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M21, M22;

		public static Matrix Identity
		{
			get { return RotationZ(0); }
		}

		public static Matrix RotationZ(float angle)
		{
			Matrix m = new Matrix();
			m.M11 = (float)Math.Cos(angle); m.M12 = (float)Math.Sin(angle);
			m.M21 = -m.M12; m.M22 = m.M11;
			return m;
		}

		public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up) { return Identity; }

		public static Matrix PerspectiveFovLH(float fov, float aspect, float near, float far) { return Identity; }
	}
}

namespace Microsoft.WindowsMobile.DirectX.Direct3D
{
	public enum DeviceType { Default = 0 }
	public enum CreateFlags { None = 0 }
	public enum SwapEffect { Discard = 1 }
	public enum Pool { VideoMemory = 0, Managed = 1, SystemMemory = 2 }
	public enum Usage { None = 0 }
	public enum Format { Unknown = 0 }
	public enum VertexFormats { Position = 2, Texture1 = 0x100 }
	public enum LockFlags { None = 0 }
	public enum Filter { None = 0, Point = 1 }
	public enum ClearFlags { Target = 1 }
	public enum PrimitiveType { TriangleStrip = 5 }

	public class PresentParameters
	{
		public bool Windowed;
		public SwapEffect SwapEffect;
	}

	public struct Caps
	{
		public int MaxTextureWidth, MaxTextureHeight;
	}

	public struct TextureRequirements
	{
		public Usage Usage;
		public Format Format;
		public Pool Pool;
	}

	public class Transforms
	{
		public Matrix View = Matrix.Identity, Projection = Matrix.Identity, World = Matrix.Identity;
	}

	public class RenderStates
	{
		public bool Lighting;
	}

	public class CustomVertex
	{
		public struct PositionTextured
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
			public float X, Y, Z, Tu, Tv;

			public PositionTextured(float x, float y, float z, float u, float v)
			{
				X = x; Y = y; Z = z; Tu = u; Tv = v;
			}
		}
	}

	public class VertexBuffer : IDisposable
	{
		internal CustomVertex.PositionTextured[] Vertices;

		public VertexBuffer(Type type, int count, Device device, Usage usage, VertexFormats format, Pool pool)
		{
			Vertices = new CustomVertex.PositionTextured[count];
		}

		public Array Lock(int offset, LockFlags flags) { return Vertices; }

		public void Unlock() { }

		public void Dispose() { }
	}

	public class Texture : IDisposable
	{
		internal Bitmap Image;

		public void Dispose()
		{
			Image.Dispose();
		}
	}

	public static class TextureLoader
	{
		public static void CheckTextureRequirements(Device device, ref TextureRequirements requirements)
		{
			requirements.Pool = Pool.Managed;
		}

		public static Texture FromStream(Device device, Stream stream, int readBytes, int width, int height, int mipLevels,
			Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
		{
			Texture texture = new Texture();
			using (Bitmap image = new Bitmap(stream)) texture.Image = new Bitmap(image);
			return texture;
		}
	}

	public class Sprite : IDisposable
	{
		public Sprite(Device device) { }

		public void Dispose() { }
	}

	public class Device : IDisposable
	{
		Control target;
		Bitmap backBuffer;
		VertexBuffer stream;
		Texture texture;

		public Transforms Transform = new Transforms();
		public RenderStates RenderState = new RenderStates();

		public Device(int adapter, DeviceType type, Control renderWindow, CreateFlags flags, PresentParameters parameters)
		{
			target = renderWindow;
		}

		public Caps DeviceCaps
		{
			get
			{
				Caps caps = new Caps();
				caps.MaxTextureWidth = caps.MaxTextureHeight = 1024;
				return caps;
			}
		}

		public void SetStreamSource(int streamNumber, VertexBuffer source, int offset) { stream = source; }

		public void SetTexture(int stage, Texture source) { texture = source; }

		public void BeginScene() { }

		public void EndScene() { }

		public void Clear(ClearFlags flags, Color color, float z, int stencil)
		{
			Size size = target.ClientSize;
			if (backBuffer == null || backBuffer.Size != size)
			{
				if (backBuffer != null) backBuffer.Dispose();
				backBuffer = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
			}
			using (Graphics g = Graphics.FromImage(backBuffer)) g.Clear(color);
		}

		/// <summary>
		/// The strip's first three vertices are the texture's top left, top right and bottom left
		/// corners, which is all DrawImage needs to map the image onto the turned quad.
		/// </summary>
		public void DrawPrimitives(PrimitiveType type, int startVertex, int primitiveCount)
		{
			Matrix w = Transform.World;
			Point[] corners = new Point[3];
			for (int n = 0; n < 3; n++)
			{
				CustomVertex.PositionTextured v = stream.Vertices[startVertex + n];
				float x = v.X * w.M11 + v.Y * w.M21;
				float y = v.X * w.M12 + v.Y * w.M22;
				corners[n] = new Point((int)(backBuffer.Width / 2 + x), (int)(backBuffer.Height / 2 - y));
			}
			using (Graphics g = Graphics.FromImage(backBuffer)) g.DrawImage(texture.Image, corners);
		}

		public void Present()
		{
			if (backBuffer == null) return;
			using (Graphics g = target.CreateGraphics()) g.DrawImage(backBuffer, 0, 0);
		}

		public void Dispose()
		{
			if (backBuffer != null) backBuffer.Dispose();
		}
	}
}
