using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The start as Program runs it, the map files it reads, a tile in its place,
	/// the end with no map and the wake-up request.
	/// </summary>
	public class StartTests
	{
		/// <summary>
		/// Runs Program.Main; once the map shows, the check runs from the message loop and the
		/// window is closed as a user closes it.
		/// </summary>
		static void RunProgram(Action<App> whileRunning)
		{
			MethodInfo main = typeof(Navigator.MainForm).Assembly.GetType("Navigator.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
			Exception failure = null;
			App.AnswerMessageBoxes();
			Timer poll = new Timer();
			poll.Interval = 20;
			poll.Tick += delegate
			{
				Form form = Application.OpenForms["MainForm"];
				if (form == null || !(bool)new App(form).Get("Interface.Running")) return;
				poll.Dispose();
				try { whileRunning(new App(form)); }
				catch (Exception e) { failure = e; }
				form.Close();
			};
			if (whileRunning != null) poll.Start();
			main.Invoke(null, null);
			poll.Dispose();
			if (failure != null) throw failure;
		}

		[Fact]
		public void StartShowsTheSampleMapAtTheDefaultPositionAndExitSavesIt()
		{
			App.Prepare(App.SampleMap);
			RunProgram(app =>
			{
				Assert.Equal(36.0, (double)app.Get("Interface.NaviCoord.Latitude"));
				Assert.Equal(14, (int)app.Get("Interface.Zoom"));    // the nearest saved level to 19
				Assert.False(app.Control<PictureBox>("SplashScreenHigh").Visible || app.Control<PictureBox>("SplashScreenWide").Visible);
				Assert.True(File.Exists(Path.Combine(App.PoiDir, "POI group.kml")));
			});
			Assert.Empty(App.Messages);
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(App.RegistryKey))
				Assert.Equal("14", key.GetValue("Zoom"));
		}

		[Fact]
		public void WithNoMapFileItSaysSoAndEndsCleanly()
		{
			App.Prepare();
			RunProgram(null);
			Assert.Single(App.Messages);
			Assert.StartsWith("No map files found", App.Messages[0]);
			Assert.Null(Registry.CurrentUser.OpenSubKey(App.RegistryKey));
		}
	
		public static string WriteMap(string name, int type, double latitude, double longitude, double span, string levels)
		{
			string path = Path.Combine(Path.GetTempPath(), name);
			MapFile.Write(path, type, latitude, longitude, span, levels, Color.LightGreen);
			return path;
		}

		/// <summary>
		/// A field of a COORD that one of the form's arrays holds, such as Maps.NE[0].Longitude.
		/// </summary>
		public static double Coord(App app, string array, int index, string field)
		{
			object coord = ((Array)app.Get(array)).GetValue(index);
			return (double)coord.GetType().GetField(field).GetValue(coord);
		}

		[Fact]
		public void EnumerateMapsReadsTheHeaderAndTheCodeOfTileZero()
		{
			App.Prepare(WriteMap("alps.map", 2, 45.5, 7.25, 0.35, "----------+-+-------"));
			using (Navigator.MainForm form = new Navigator.MainForm())
			{
				App app = new App(form);
				Assert.True((bool)app.Call("EnumerateMaps"));
				Assert.Equal(1, (int)app.Get("Maps.TotalMaps"));
				Assert.Equal(2, ((int[])app.Get("Maps.MapType"))[0]);
				Assert.Equal("----------+-+-------", ((string[])app.Get("Maps.SavedZoomLevels"))[0]);
				Assert.Equal(10, ((int[])app.Get("Maps.Zoom"))[0]);
				Assert.Equal(12, ((int[])app.Get("Maps.MaxZoom"))[0]);
				Assert.Equal(21, ((int[])app.Get("Maps.MapTotalFiles"))[0]);
				Assert.Equal(MapFile.AreaSize, ((int[])app.Get("Maps.MapHeight"))[0]);
				Assert.Equal(MapFile.ImageSize, ((int[])app.Get("Maps.ImageWidth"))[0]);
				// Tile 0's image spans the map area and its margins: 0.35 * 272 / 256 degrees.
				Assert.Equal(7.25 + 0.1859375, Coord(app, "Maps.NE", 0, "Longitude"), 5);
				Assert.Equal(7.25 - 0.1859375, Coord(app, "Maps.SW", 0, "Longitude"), 5);
				Assert.True(Coord(app, "Maps.SW", 0, "Latitude") < 45.5 && Coord(app, "Maps.NE", 0, "Latitude") > 45.5);
				Assert.Equal(0.0, Coord(app, "Maps.Calibration", 0, "Latitude"));
				foreach (FileStream stream in (FileStream[])app.Get("Maps.FileStreams")) stream.Close();
			}
		}

		[Fact]
		public void ATileIsDrawnWithItsImageCentredOnThePosition()
		{
			// One tile whose map area is centred on the default position, 36 N 0 E.
			using (App app = App.Start(WriteMap("one.map", 0, 36, 0, 0.35, "----------+---------")))
			{
				app.Form.ClientSize = new Size(600, 600);
				Bitmap screen = (Bitmap)app.Get("Interface.Screen");
				Assert.Equal(600, screen.Width);
				int half = MapFile.ImageSize / 2;
				foreach (Point inside in new Point[] { new Point(300 - half + 4, 300), new Point(300 + half - 4, 300), new Point(300, 300 - half + 4), new Point(300, 300 + half - 4) })
					Assert.True(screen.GetPixel(inside.X, inside.Y).G > 150, "tile at " + inside);
				foreach (Point outside in new Point[] { new Point(300 - half - 4, 300), new Point(300 + half + 4, 300), new Point(300, 300 - half - 4), new Point(300, 300 + half + 4) })
					Assert.Equal(Color.Black.ToArgb(), screen.GetPixel(outside.X, outside.Y).ToArgb());
			}
		}

		[Fact]
		public void TilesFoundInAFullCacheAreDrawnAgain()
		{
			// 16 by 16 tiles at zoom 14: the window shows 6 by 6, and three rows north bring 18 new
			// tiles before the 18 kept ones, past the cache's 49.
			using (App app = App.Start(WriteMap("large.map", 0, 36, 0, 0.7, "----------+---+-----")))
			{
				app.Form.ClientSize = new Size(1280, 1024);
				app.MoveTo(36.106, 0);
				app.MoveTo(36.106, 0);
				Assert.True(((Bitmap)app.Get("Interface.Screen")).GetPixel(768, 896).G > 150);
			}
		}

		[Fact]
		public void WhereNoMapCoversThePositionItSaysNoMap()
		{
			using (App app = App.Start())
			{
				app.Set("Interface.NaviCoord", Activator.CreateInstance(app.Get("Interface.NaviCoord").GetType(), 10.0, 100.0));
				app.Call("DrawMap");
				Bitmap screen = (Bitmap)app.Get("Interface.Screen");
				int red = 0;
				for (int y = screen.Height / 2 + 40; y < screen.Height / 2 + 80; y++)
					for (int x = 0; x < screen.Width; x++)
						if (screen.GetPixel(x, y).R > 200 && screen.GetPixel(x, y).G < 100) red++;
				Assert.True(red > 20);
			}
		}

		[Fact]
		public void TheWakeUpTimerAsksTheDeviceToStayOnEveryTenSeconds()
		{
			using (App app = App.Start())
			{
				Timer wakeup = (Timer)app.Get("WakeupTimer");
				Assert.True(wakeup.Enabled);
				Assert.Equal(10000, wakeup.Interval);
				Assert.True((bool)app.Call("SwitchedOn"));
				app.Call("WakeupTimer_Tick", wakeup, EventArgs.Empty);
			}
		}
	}
}
