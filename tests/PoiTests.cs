/*
 * Drives the Navigator's POI list, the KML file kept for each group under App.PoiDir, the drawing
 * of POIs on the screen bitmap and the map correction taken from a GPS fix. The helpers open the
 * list and queue names and coordinates with App.Later before clicking the menu item that asks for
 * them, so the typing meets the panel the click opens. Drawing is checked by counting pixels of a
 * colour in boxes around the navigation point after a redraw.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The POI list and its KML files, the POIs on the map, the map correction.
	/// </summary>
	public class PoiTests
	{
		// The middle of the sample map's tile 1,1 at zoom 14, away from the tiles' borders and labels.
		const double TileLatitude = 36.0089, TileLongitude = -0.011;

		/// <summary>
		/// Opens the POI list from the commands menu and returns its tree; the first node is the
		/// default POI group.
		/// </summary>
		static TreeView OpenPoiList(App app)
		{
			app.LongKey(Keys.F1, "F1KeyTimer");
			app.Click("POIMI");
			Assert.True(app.Control<TreeView>("POITree").Visible);
			return app.Control<TreeView>("POITree");
		}

		/// <summary>
		/// Queues the group name and then clicks add, so the name is typed into the box the click
		/// shows.
		/// </summary>
		static void AddGroup(App app, string name)
		{
			App.Later(() => app.Type("NameTextBox", name));
			app.Click("AddPOIGroupMI");
		}

		/// <summary>
		/// Add POI on the selected node: the coordinates the panel shows, as typed, then a name.
		/// </summary>
		static void AddPoi(App app, string name, string latitudeSeconds = null)
		{
			// The outer queued step retypes each coordinate box with its own text, except for any
			// latitude seconds given. The name typing is queued from within that step, for the
			// name box that follows the coordinates.
			App.Later(delegate
			{
				string[] boxes = { "LatDegTextBox", "LatMinTextBox", "LatSecTextBox", "LonDegTextBox", "LonMinTextBox", "LonSecTextBox" };
				App.Later(() => app.Type("NameTextBox", name));
				foreach (string box in boxes)
					app.Type(box, box == "LatSecTextBox" && latitudeSeconds != null ? latitudeSeconds : app.Control<TextBox>(box).Text);
			});
			app.Click("AddPOIMI");
		}

		static void Rename(App app, string name)
		{
			App.Later(() => app.Type("NameTextBox", name));
			app.Click("RenamePOIMI");
		}

		/// <summary>
		/// Reads a group's file, which is named after the group with a .kml extension.
		/// </summary>
		static string Kml(string group)
		{
			return File.ReadAllText(Path.Combine(App.PoiDir, group + ".kml"));
		}

		[Fact]
		public void PoisAreAddedRenamedMarkedAndGoneToInTheListAndTheirFile()
		{
			using (App app = App.Start())
			{
				app.MoveTo(TileLatitude, TileLongitude);
				TreeView tree = OpenPoiList(app);
				Assert.Equal("POI group", tree.Nodes[0].Text);
				AddGroup(app, "Trips");
				Assert.Equal("Trips", tree.Nodes[1].Text);
				Assert.Contains("<kml", Kml("Trips"));

				tree.SelectedNode = tree.Nodes[1];
				AddPoi(app, "Well", "0");    // 36° 0' 0" N: not the position shown
				Assert.True(tree.Visible);
				Assert.Equal("Well", tree.Nodes[1].Nodes[0].Text);
				Assert.Contains("<name>Well</name>", Kml("Trips"));
				// KML lists longitude, then latitude, then height; the height is 0 here.
				Assert.Contains("<coordinates>-0.011,36,0.0</coordinates>", Kml("Trips"));

				tree.SelectedNode = tree.Nodes[1].Nodes[0];
				Rename(app, "Spring");
				Assert.Equal("Spring", tree.Nodes[1].Nodes[0].Text);
				Assert.Contains("<name>Spring</name>", Kml("Trips"));

				// With the POI still selected, the check item unmarks it both in the tree and in
				// its file.
				app.Click("CheckPOIMI");
				Assert.False(tree.Nodes[1].Nodes[0].Checked);
				Assert.Contains("<checked_TR>false</checked_TR>", Kml("Trips"));

				// Going to the POI closes the list and moves the map to it.
				app.Click("GotoPOIMI");
				Assert.False(tree.Visible);
				Assert.Equal(36.0, app.Latitude);
				Assert.Equal(-0.011, app.Longitude, 9);
			}
			// The list is read back from the files at the next start.
			using (App app = App.Open())
			{
				TreeView tree = app.Control<TreeView>("POITree");
				Assert.Equal("Spring", tree.Nodes[1].Nodes[0].Text);
				Assert.False(tree.Nodes[1].Nodes[0].Checked);
			}
		}

		[Fact]
		public void GroupsAreRenamedAndDeletedWithTheirFilesAndPoisWithTheirPlacemarks()
		{
			using (App app = App.Start())
			{
				TreeView tree = OpenPoiList(app);
				AddGroup(app, "Old");
				tree.SelectedNode = tree.Nodes[1];
				// Renaming a group renames its file: Old.kml is gone, and the POI added next lands
				// in New.kml.
				Rename(app, "New");
				Assert.Equal("New", tree.Nodes[1].Text);
				Assert.False(File.Exists(Path.Combine(App.PoiDir, "Old.kml")));

				// The renamed group is still selected, so the POI goes into it.
				AddPoi(app, "Camp", "1");
				Assert.Contains("Camp", Kml("New"));
				tree.SelectedNode = tree.Nodes[1].Nodes[0];
				app.Click("DeletePOIMI");
				Assert.Empty(tree.Nodes[1].Nodes);
				Assert.DoesNotContain("Placemark", Kml("New"));

				tree.SelectedNode = tree.Nodes[1];
				// Deleting the now empty group removes its node and its file without a message.
				app.Click("DeletePOIMI");
				Assert.Single(tree.Nodes);
				Assert.False(File.Exists(Path.Combine(App.PoiDir, "New.kml")));
				Assert.Empty(App.Messages);
			}
		}

		[Fact]
		public void APoiAtTheCurrentFixTakesItsHeightAndReturnsToTheMap()
		{
			string track = Path.Combine(Path.GetTempPath(), "poi-track.txt");
			// Six satellites and a height of 250 give a current fix at the middle of the sample
			// tile.
			File.WriteAllText(track, "36.0089 -0.011 0 0 6 250\n");
			Environment.SetEnvironmentVariable("GPS_TRACK", track);
			try
			{
				using (App app = App.Start())
				{
					App.Pump(() => !(bool)app.Get("Interface.ObsoleteNaviCoord"));
					TreeView tree = OpenPoiList(app);
					tree.SelectedNode = tree.Nodes[0];
					// With no override the panel's coordinates, those of the fix, are retyped
					// unchanged and stored with the fix's height of 250.
					AddPoi(app, "Here");
					Assert.Contains("<coordinates>-0.011,36.0089,250.0</coordinates>", Kml("POI group"));
					// After a POI is added at a fix, the list closes and the map shows again.
					Assert.False(tree.Visible);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("GPS_TRACK", null);
			}
		}

		/// <summary>
		/// Redraws the map, lets it settle and counts the pixels in the box that pass the colour
		/// test; the box must lie inside the screen bitmap.
		/// </summary>
		static int PixelsOf(App app, Rectangle box, Func<Color, bool> test)
		{
			app.Call("DrawMap");
			app.Settle();
			Bitmap screen = (Bitmap)app.Get("Interface.Screen");
			int count = 0;
			for (int y = box.Top; y < box.Bottom; y++)
				for (int x = box.Left; x < box.Right; x++)
					if (test(screen.GetPixel(x, y))) count++;
			return count;
		}

		[Fact]
		public void MarkedPoisOfMarkedGroupsAreDrawnAsCirclesWithTheirNames()
		{
			using (App app = App.Start())
			{
				app.MoveTo(TileLatitude, TileLongitude);
				TreeView tree = OpenPoiList(app);
				tree.SelectedNode = tree.Nodes[0];
				AddPoi(app, "Tower");
				Point centre = (Point)app.Get("Interface.ScreenNaviPoint");
				// The circle is looked for in a 20-pixel square around the navigation point, and
				// the name in a 40 by 14 strip just below it.
				Rectangle circle = new Rectangle(centre.X - 10, centre.Y - 10, 20, 20);
				Rectangle name = new Rectangle(centre.X - 20, centre.Y + 7, 40, 14);
				// Blue pixels mark the circle; dark pixels mark the name text.
				Func<Color, bool> blue = c => c.B > 200 && c.R < 100, dark = c => c.GetBrightness() < 0.3;

				int circlePixels = PixelsOf(app, circle, blue), namePixels = PixelsOf(app, name, dark);
				Assert.True(circlePixels > 20);
				Assert.True(namePixels > 10);

				app.LongKey(Keys.F2, "F2KeyTimer");
				app.Click("DisplayPOINamesMI");
				// With names off, under half the dark pixels remain, while the circle stays.
				Assert.True(PixelsOf(app, name, dark) < namePixels / 2);
				Assert.True(PixelsOf(app, circle, blue) > 20);

				tree.SelectedNode = tree.Nodes[0];
				app.Click("CheckPOIMI");    // the group unmarked
				// Unmarking the group hides its POIs even though the POI itself is still marked.
				Assert.True(PixelsOf(app, circle, blue) < circlePixels / 2);

				// A fix 0.003 degrees east, 35 pixels at zoom 14, turns the map; Zoom X 2 leaves the
				// turning map as it is, and the POI with it.
				app.Click("CheckPOIMI");
				string track = Path.Combine(Path.GetTempPath(), "poi-turn.txt");
				// A heading of 0 keeps north up while the map turns with the fix.
				File.WriteAllText(track, "36.0089 -0.008 0 0 6 100\n");
				Environment.SetEnvironmentVariable("GPS_TRACK", track);
				try
				{
					app.LongKey(Keys.Enter, "EnterKeyTimer");
					App.Pump(() => !(bool)app.Get("Interface.ObsoleteNaviCoord"));
					app.LongKey(Keys.F2, "F2KeyTimer");
					app.Click("ZoomX2MI");
					Assert.Equal("ROTATE", app.Get("Interface.ViewMode").ToString());
					// The fix now sits at the centre, so the POI, 0.003 degrees west of it, is
					// looked for 35 pixels to the left.
					circle.Offset(-35, 0);
					Assert.True(PixelsOf(app, circle, blue) > 20);
				}
				finally
				{
					Environment.SetEnvironmentVariable("GPS_TRACK", null);
				}
			}
		}

		[Fact]
		public void AMapCorrectionIsStoredFromTheNextFixReadAtTheNextStartAndRemovedWhileFollowing()
		{
			string track = Path.Combine(Path.GetTempPath(), "correction.txt");
			// The fix lies 0.0002 degrees north and 0.0005 east of the position shown, so the
			// correction is 36.0089 − 36.0091 = −0.0002 and −0.011 − (−0.0105) = −0.0005.
			File.WriteAllText(track, "36.0091 -0.0105 0 0 6 100\n");
			using (App app = App.Start())
			{
				app.MoveTo(TileLatitude, TileLongitude);
				// The track is set only after the start and stays set through the second run,
				// which reads a fix from it as well.
				Environment.SetEnvironmentVariable("GPS_TRACK", track);
				app.LongKey(Keys.F1, "F1KeyTimer");
				app.Click("CalibrateMapMI");
				Assert.StartsWith("Press 'Ok' to start", App.Messages[0]);
				// The correction appears once a fix has been read, so the test pumps until its
				// longitude is non-zero.
				App.Pump(() => StartTests.Coord(app, "Maps.Calibration", 0, "Longitude") != 0);
				Assert.Equal(-0.0002, StartTests.Coord(app, "Maps.Calibration", 0, "Latitude"), 9);
				Assert.Equal(-0.0005, StartTests.Coord(app, "Maps.Calibration", 0, "Longitude"), 9);
			}
			try
			{
				using (App app = App.Open())
				{
					Assert.Equal(-0.0005, StartTests.Coord(app, "Maps.Calibration", 0, "Longitude"), 9);
					// The correction is stored under the calibration key as a value named by the
					// first map file.
					string file = ((string[])app.Get("Maps.Files"))[0];
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey((string)app.Get("Interface.CalibrationRegistryKey")))
						Assert.NotNull(key.GetValue(file));
					// With a current fix on the second run, calibrating again removes the
					// correction from the map and from the registry.
					App.Pump(() => !(bool)app.Get("Interface.ObsoleteNaviCoord"));
					app.LongKey(Keys.F1, "F1KeyTimer");
					app.Click("CalibrateMapMI");
					Assert.Contains("Map correction removed", App.Messages);
					Assert.Equal(0.0, StartTests.Coord(app, "Maps.Calibration", 0, "Longitude"));
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey((string)app.Get("Interface.CalibrationRegistryKey")))
						Assert.Null(key.GetValue(file));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("GPS_TRACK", null);
			}
		}
	}
}
