using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Tests
{
	/// <summary>
	/// Writes a map file in the Navigator's format: the header's zoom bytes packed by the Mapper's
	/// Project.ConvertZoomLevels, then the tiles level by level, each named by the code that
	/// DecodeFileCode reads back and drawn as a flat colour with the map area's border.
	/// </summary>
	public static class MapFile
	{
		public const int AreaSize = 256, ImageSize = 272;

		/// <summary>
		/// The map area of tile 0 spans spanDegrees of longitude around (latitude, longitude),
		/// with square pixels; levels holds one '+' or '-' a zoom level from 0 to 19.
		/// </summary>
		public static void Write(string path, int type, double latitude, double longitude, double spanDegrees, string levels, Color color)
		{
			Mapper.Project.MapZoom = levels.IndexOf('+');
			Mapper.Project.SaveZoomLevels = levels;
			byte[] zoomBytes = new byte[3];
			Mapper.Project.ConvertZoomLevels(ref zoomBytes);
			int firstZoom = levels.IndexOf('+'), lastZoom = levels.LastIndexOf('+');

			double ySpan = spanDegrees * Math.PI / 180;    // Mercator units a map area's side
			double west = longitude - spanDegrees / 2, top = Mercator(latitude) + ySpan / 2;
			double margin = (ImageSize - AreaSize) / 2.0 / AreaSize;

			int tiles = 0;
			for (int z = firstZoom; z <= lastZoom; z++) tiles += 1 << (2 * (z - firstZoom));
			using (FileStream fs = File.Create(path))
			using (BinaryWriter writer = new BinaryWriter(fs))
			{
				foreach (int value in new int[] { type, AreaSize, AreaSize, ImageSize, ImageSize, tiles }) writer.Write(value);
				writer.Write(zoomBytes);
				writer.Write(new byte[5]);
				long offsets = fs.Position;
				writer.Write(new byte[8 * tiles]);
				int tile = 0;
				for (int z = firstZoom; z <= lastZoom; z++)
				{
					int n = 1 << (z - firstZoom);
					for (int j = 0; j < n; j++)
						for (int i = 0; i < n; i++, tile++)
						{
							long offset = fs.Position;
							fs.Position = offsets + 8 * tile;
							writer.Write(offset);
							fs.Position = offset;
							double lonW = west + spanDegrees * (i - margin) / n, lonE = west + spanDegrees * (i + 1 + margin) / n;
							double yN = top - ySpan * (j - margin) / n, yS = top - ySpan * (j + 1 + margin) / n;
							writer.Write(new byte[11]);
							writer.Write(Encoding.ASCII.GetBytes(Code(Latitude(yS), lonW, Latitude(yN), lonE)));
							writer.Write(0);
							byte[] image = levels[z] == '+' ? Image(color, "z" + z + " " + i + "," + j) : new byte[0];
							writer.Write(image.Length);
							writer.Write(image);
						}
				}
			}
		}

		static double Mercator(double latitude)
		{
			return Math.Log(Math.Tan(Math.PI / 4 + latitude * Math.PI / 360));
		}

		static double Latitude(double y)
		{
			return (2 * Math.Atan(Math.Exp(y)) - Math.PI / 2) * 180 / Math.PI;
		}

		/// <summary>
		/// The inverse of DecodeFileCode's chain, with 17 and 42 as its two short fields.
		/// </summary>
		static string Code(double swLat, double swLon, double neLat, double neLon)
		{
			double a = swLat + 100, b = swLon + 200, c = neLat + 100, d = neLon + 200;
			return "17" + Field(a + b + 17) + Field(b + d + 42) + "42" + Field(d + c + 17) + Field(c + 42);
		}

		static string Field(double value)
		{
			return Math.Round(value * 1000000).ToString("000000000", CultureInfo.InvariantCulture);
		}

		static byte[] Image(Color color, string label)
		{
			using (Bitmap bitmap = new Bitmap(ImageSize, ImageSize))
			using (Graphics g = Graphics.FromImage(bitmap))
			using (MemoryStream stream = new MemoryStream())
			{
				int m = (ImageSize - AreaSize) / 2;
				g.Clear(color);
				g.DrawRectangle(Pens.DimGray, m, m, AreaSize - 1, AreaSize - 1);
				g.DrawString(label, new Font("Arial", 10), Brushes.DimGray, m + 4, m + 4);
				bitmap.Save(stream, ImageFormat.Jpeg);
				return stream.ToArray();
			}
		}
	}
}
