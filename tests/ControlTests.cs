/*
 * Drives the Navigator's main form through its key, touch-zone and menu handlers. After each step
 * it checks the form's private state, which App reads and writes by dotted name. Each test starts
 * its own App and disposes it, and App.Pump runs until its condition holds, so the asserts that
 * follow see what the timers produced. GPS fixes come from a text file named by the GPS_TRACK
 * variable, which is set only around the run that needs it and cleared in a finally block. Long
 * presses go through App.LongKey with the name of the timer that times the hold.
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
	/// The Navigator driven from the keys, the touch zones and the menus,
	/// through the handlers as the form wires them.
	/// </summary>
	public class ControlTests
	{
		/// <summary>
		/// Looks a control up by name through App and reports whether it is shown; menu and input
		/// panels are checked this way.
		/// </summary>
		static bool Visible(App app, string control)
		{
			return app.Control<Control>(control).Visible;
		}

		/// <summary>
		/// The cast is to the Windows Forms timer, the only Timer the usings bring in, so Enabled
		/// tells whether its Tick handler still fires.
		/// </summary>
		static Timer TimerOf(App app, string name)
		{
			return (Timer)app.Get(name);
		}

		[Fact]
		public void ArrowsAndSwipesScrollFasterWithRepeatsAndStopFollowingTheGps()
		{
			using (App app = App.Start())
			{
				// Following the GPS is the starting state: the device is already open before any
				// key is pressed.
				Assert.True((bool)app.Get("Gps.Device.Opened"));
				app.KeyDown(Keys.Left);
				app.Settle();
				// The test takes the start as longitude 0, so the negated longitude is the length
				// of the first step west.
				double firstStep = -app.Longitude;
				app.KeyDown(Keys.Left);
				app.Settle();
				Assert.True(-app.Longitude - firstStep > firstStep);    // the second step is longer
				// Scrolling by key leaves GPS following: the position becomes free and the GPS
				// device is closed.
				Assert.True((bool)app.Get("Interface.FreeNaviCoord"));
				Assert.False((bool)app.Get("Gps.Device.Opened"));
				// Up moves the position north of the starting latitude 36.
				app.Key(Keys.Up);
				Assert.True(app.Latitude > 36);

				// A swipe from zone 3 to zone 4 scrolls right until the next tap.
				double longitude = app.Longitude;
				app.Press(app.Zone(3), app.Zone(4));
				// The swipe keeps scrolling on a timer, so the test pumps until the longitude has
				// moved more than 0.001 degrees rather than reading it once.
				App.Pump(() => app.Longitude > longitude + 0.001);
				// A tap in zone 1 stops the scrolling, and the disabled scroll timer is the
				// evidence.
				app.Tap(1);
				Assert.False(TimerOf(app, "ScrollTimer").Enabled);
			}
		}

		[Fact]
		public void ZoomStepsThroughTheSavedLevelsByKeysAndTaps()
		{
			using (App app = App.Start())
			{
				// The sample map opens at zoom 14. F2 stops there and zone 3 stops at 12, so the
				// levels stepped through run from 12 to 14.
				Assert.Equal(14, (int)app.Get("Interface.Zoom"));
				app.Key(Keys.F2);
				Assert.Equal(14, (int)app.Get("Interface.Zoom"));    // no deeper level saved
				app.Key(Keys.F1);
				Assert.Equal(13, (int)app.Get("Interface.Zoom"));
				// Zone 3 taps zoom out and zone 4 taps zoom in, taking the same steps as F1 and
				// F2.
				app.Tap(3);
				Assert.Equal(12, (int)app.Get("Interface.Zoom"));
				app.Tap(3);
				// A second zone 3 tap at 12 changes nothing, because there is no shallower saved
				// level.
				Assert.Equal(12, (int)app.Get("Interface.Zoom"));
				app.Tap(4);
				Assert.Equal(13, (int)app.Get("Interface.Zoom"));
			}
		}

		[Fact]
		public void MapTypeChangesToTheNextTypeOnScreenAtItsNearestSavedZoom()
		{
			// The photo map is type 1 at 36, 0, where the map is shown, and the relief map is type
			// 2 at 50, 10. Both save only levels 10 and 11, the '+' positions of their masks.
			string photo = StartTests.WriteMap("photo.map", 1, 36, 0, 0.7, "----------++--------");
			string relief = StartTests.WriteMap("relief.map", 2, 50, 10, 0.7, "----------++--------");
			using (App app = App.Start(App.SampleMap, photo, relief))
			{
				// Enter moves to the next map type, and from zoom 14 the nearest saved level of
				// type 1 is 11.
				app.Key(Keys.Enter);
				Assert.Equal(1, (int)app.Get("Interface.MapType"));
				Assert.Equal(11, (int)app.Get("Interface.Zoom"));
				app.Tap(2);    // the relief map is elsewhere: back to the first type
				Assert.Equal(0, (int)app.Get("Interface.MapType"));
				// Back on type 0, the zoom goes from 11 to 12, the nearest of the sample map's
				// levels.
				Assert.Equal(12, (int)app.Get("Interface.Zoom"));
			}

			// Type 1 has no level 14 but type 2 has: type 1 comes at its own nearest level, 11,
			// whichever of the two files is read first.
			string[] levels = { null, "----------++--------", "--------------+-----" };
			// Two passes swap which file holds which type. 3 - type is the other type, so a.map is
			// type 1 and then type 2, and levels[type] gives each type its mask; levels[0] is
			// never used.
			for (int type = 1; type <= 2; type++)
			{
				string a = StartTests.WriteMap("a.map", type, 36, 0, 0.7, levels[type]);
				string b = StartTests.WriteMap("b.map", 3 - type, 36, 0, 0.7, levels[3 - type]);
				using (App app = App.Start(App.SampleMap, a, b))
				{
					// Calling GetNextMapType alone must both pick type 1 and set the zoom to 11.
					Assert.Equal(1, (int)app.Call("GetNextMapType"));
					Assert.Equal(11, (int)app.Get("Interface.Zoom"));
				}
			}
		}

		[Fact]
		public void FollowingTheGpsMovesTheMapWithEachFixAndClosesItAfterFifteenMinutesWithout()
		{
			string track = Path.Combine(Path.GetTempPath(), "track.txt");
			// Each line is latitude, longitude, speed in knots, heading, satellites and height, as
			// the asserts on speed, heading and fix loss here and on height in the POI tests show.
			File.WriteAllLines(track, new[] { "36.0010 0.0020 10 90 5 250", "36.0010 0.0020 10 90 5 250", "36.0012 0.0020 10 90 5 251", "36.0012 0.0020 10 90 3 251", "36.0014 0.0020 10 90 0 0" });
			using (App app = App.Start())
			{
				// Leaving the GPS first means the long Enter below has to resume following, this
				// time with GPS_TRACK set.
				app.Key(Keys.Left);
				Environment.SetEnvironmentVariable("GPS_TRACK", track);
				try
				{
					app.LongKey(Keys.Enter, "EnterKeyTimer");
					Assert.False((bool)app.Get("Interface.FreeNaviCoord"));
					App.Pump(() => app.Latitude == 36.0012);
					Assert.Equal(0.002, app.Longitude);
					Assert.False((bool)app.Get("Interface.ObsoleteNaviCoord"));
					Assert.Equal(18.5, (double)app.Get("Gps.Data.speed"), 3);    // knots to km/h
					Assert.Equal(90.0, (double)app.Get("Gps.Data.heading"));
					// The last line has no satellites: the fix is lost and the map says so.
					App.Pump(() => (bool)app.Get("Interface.ObsoleteNaviCoord"));
					// A lost fix keeps the last position instead of moving the map.
					Assert.Equal(36.0012, app.Latitude);
					// Environment.TickCount counts milliseconds, so this backdates the failure
					// mark by 15 minutes and one second, just past the limit. The next check then
					// closes the device and frees the position.
					app.Set("Interface.CannotConnectTicks", Environment.TickCount - 15 * 60 * 1000 - 1000);
					App.Pump(() => !(bool)app.Get("Gps.Device.Opened"));
					Assert.True((bool)app.Get("Interface.FreeNaviCoord"));
				}
				finally
				{
					// Cleared so that later tests in the same process start without a track.
					Environment.SetEnvironmentVariable("GPS_TRACK", null);
				}
			}
		}

		[Fact]
		public void TheMapTurnsWithTheHeadingOnlyWithAFixAndTheRotationOn()
		{
			string track = Path.Combine(Path.GetTempPath(), "heading.txt");
			// A heading of 45 with six satellites gives a fix the map can turn to.
			File.WriteAllLines(track, new[] { "36.0010 0.0010 10 45 6 100", "36.0011 0.0011 10 45 6 100" });
			Environment.SetEnvironmentVariable("GPS_TRACK", track);
			try
			{
				using (App app = App.Start())
				{
					// Rotation is on from the start, so the first fix alone is enough to turn the
					// map.
					Assert.True(app.Control<CheckBox>("RotatingMapMI").Checked);
					App.Pump(() => app.Latitude == 36.0011);
					app.Settle();
					Assert.Equal("ROTATE", app.Get("Interface.ViewMode").ToString());
					Assert.True((bool)app.Get("DX.Available"));
					// A zone 1 tap switches rotation off, unchecking the menu item and showing the
					// map fixed.
					app.Tap(1);
					Assert.False(app.Control<CheckBox>("RotatingMapMI").Checked);
					Assert.Equal("FIXED", app.Get("Interface.ViewMode").ToString());
					// The long F2 opens the settings menu, where the rotation item is clicked back
					// on; with the fix still current, the view turns again.
					app.LongKey(Keys.F2, "F2KeyTimer");
					app.Click("RotatingMapMI");
					Assert.Equal("ROTATE", app.Get("Interface.ViewMode").ToString());
					app.Key(Keys.Down);    // a free position is shown north up
					Assert.Equal("FIXED", app.Get("Interface.ViewMode").ToString());
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("GPS_TRACK", null);
			}
		}

		[Fact]
		public void TheCommandsMenuOpensOnALongF1OrZoneThreeAndClosesWithBack()
		{
			using (App app = App.Start())
			{
				// Held past the F1 key timer, the press opens the commands menu instead of
				// zooming, and the keys are off while the menu is up.
				app.LongKey(Keys.F1, "F1KeyTimer");
				Assert.True(Visible(app, "CommandsMenuPanel"));
				Assert.False((bool)app.Get("Interface.KeysActive"));
				Assert.Equal(14, (int)app.Get("Interface.Zoom"));    // the long press did not zoom
				app.Click("BackCommandsMI");
				Assert.False(Visible(app, "CommandsMenuPanel"));
				Assert.True((bool)app.Get("Interface.KeysActive"));
				Assert.True(app.Form.Focused);    // the keys come to the form again
				// A long press in zone 3 opens the same menu.
				app.LongPress(3);
				Assert.True(Visible(app, "CommandsMenuPanel"));
			}
		}

		[Fact]
		public void TheSettingsMenuOpensOnALongF2OrZoneFourAndEachToggleRedraws()
		{
			using (App app = App.Start())
			{
				// A long press in zone 4 opens the settings menu, as a long F2 does.
				app.LongPress(4);
				Assert.True(Visible(app, "SettingsMenuPanel"));
				app.Click("ZoomX2MI");
				Assert.True(app.Control<CheckBox>("ZoomX2MI").Checked);
				Assert.False(Visible(app, "SettingsMenuPanel"));
				Assert.True((bool)app.Get("Interface.RefreshingScreen"));    // DrawMap ran
				app.Settle();
				app.LongKey(Keys.F2, "F2KeyTimer");
				app.Click("DisplayMapBordersMI");
				// Map borders start shown, so one click turns them off, and closing the menu gives
				// the keys back to the form.
				Assert.False(app.Control<CheckBox>("DisplayMapBordersMI").Checked);
				Assert.True((bool)app.Get("Interface.KeysActive"));
			}
		}

		/// <summary>
		/// Opens the commands menu, queues the typing and clicks Go to. The arguments come in pairs
		/// of box name and text, so their count must be even or the loop reads past the end.
		/// </summary>
		static void GoTo(App app, params string[] boxesAndTexts)
		{
			app.LongKey(Keys.F1, "F1KeyTimer");
			// Queued before the click, the typing reaches the coordinate boxes that GotoMI puts
			// up.
			App.Later(delegate
			{
				for (int n = 0; n < boxesAndTexts.Length; n += 2) app.Type(boxesAndTexts[n], boxesAndTexts[n + 1]);
			});
			app.Click("GotoMI");
		}

		[Fact]
		public void GoToMovesToTypedCoordinatesCancelsOnAnEmptyFieldAndRejectsOutOfRange()
		{
			using (App app = App.Start())
			{
				// 36° 0' 36" is 36 + 36/3600 = 36.01 and 0° 1' 30" is 90/3600 = 0.025. The start
				// is north and east, so both values stay positive.
				GoTo(app, "LatDegTextBox", "36", "LatMinTextBox", "0", "LatSecTextBox", "36", "LonDegTextBox", "0", "LonMinTextBox", "1", "LonSecTextBox", "30");
				Assert.Equal(36.01, app.Latitude, 6);
				Assert.Equal(0.025, app.Longitude, 6);
				Assert.True((bool)app.Get("Interface.FreeNaviCoord"));
				Assert.False(Visible(app, "InputCoordinatesPanel"));

				// With the minutes left empty the entry is dropped: the position stays and no
				// message appears.
				GoTo(app, "LatDegTextBox", "36", "LatMinTextBox", "");
				Assert.Equal(36.01, app.Latitude, 6);
				Assert.Empty(App.Messages);

				// A latitude of 95 degrees is out of range. The message is pumped for, and the
				// position is unchanged.
				GoTo(app, "LatDegTextBox", "95", "LatMinTextBox", "0", "LatSecTextBox", "0", "LonDegTextBox", "0", "LonMinTextBox", "0", "LonSecTextBox", "0");
				App.Pump(() => App.Messages.Count > 0);
				Assert.Equal("Incorrect Coordinates", App.Messages[0]);
				Assert.Equal(36.01, app.Latitude, 6);
			}
		}

		[Fact]
		public void GoToKeepsTheHemisphereThePanelShows()
		{
			using (App app = App.Start())
			{
				// Starting south and west, the typed magnitudes 33 + 30/60 = 33.5 and 72/3600 =
				// 0.02 take the signs the panel shows, giving -33.5 and -0.02.
				app.MoveTo(-33.5, -0.02);
				GoTo(app, "LatDegTextBox", "33", "LatMinTextBox", "30", "LatSecTextBox", "0", "LonDegTextBox", "0", "LonMinTextBox", "1", "LonSecTextBox", "12");
				Assert.Equal(-33.5, app.Latitude, 6);
				Assert.Equal(-0.02, app.Longitude, 6);
			}
		}

		[Fact]
		public void TheCoordinateStyleChangesTheDisplayAndTheInputPanel()
		{
			using (App app = App.Start())
			{
				// The move sets the hemispheres, north and west, that the input panel keeps.
				app.MoveTo(36.5125, -0.25);
				app.LongKey(Keys.F2, "F2KeyTimer");
				app.Click("CoordinatesSelectionMI");
				Assert.True(Visible(app, "CoordsTypeMenuPanel"));
				// Long style is the default.
				Assert.True(app.Control<CheckBox>("LongCoordinatesMI").Checked);
				app.Click("MediumCoordinatesMI");
				Assert.Equal("MEDIUM", app.Get("Interface.CoordinatesStyle").ToString());
				Assert.False(Visible(app, "CoordsTypeMenuPanel"));

				// Medium style takes degrees and decimal minutes: 30.75/60 = 0.5125 and 15/60 =
				// 0.25, the latter still west.
				GoTo(app, "LatDegMTextBox", "36", "LatMinMTextBox", "30.75", "LonDegMTextBox", "0", "LonMinMTextBox", "15");
				Assert.Equal(36.5125, app.Latitude, 6);
				Assert.Equal(-0.25, app.Longitude, 6);

				object latitude = app.Get("Interface.NaviCoord.Latitude");
				// COORDINATE_TYPE is a private nested enum, so it is found by reflection and its
				// values are parsed from their names to call the private ConvertCoordinateToText.
				Type coordinateType = typeof(Navigator.MainForm).GetNestedType("COORDINATE_TYPE", System.Reflection.BindingFlags.NonPublic);
				object lat = Enum.Parse(coordinateType, "LATITUDE"), lon = Enum.Parse(coordinateType, "LONGITUDE");
				Assert.Equal("36° 30.7500' N", app.Call("ConvertCoordinateToText", latitude, lat));
				app.LongKey(Keys.F2, "F2KeyTimer");
				app.Click("CoordinatesSelectionMI");
				app.Click("ShortCoordinatesMI");
				// Short style prints decimal degrees to six places, with the hemisphere letter in
				// place of a sign.
				Assert.Equal("0.250000° W", app.Call("ConvertCoordinateToText", -0.25, lon));
				app.LongKey(Keys.F2, "F2KeyTimer");
				app.Click("CoordinatesSelectionMI");
				app.Click("LongCoordinatesMI");
				// Long style splits 30.75' into 30' and 0.75 × 60 = 45.00".
				Assert.Equal("36° 30' 45.00\" N", app.Call("ConvertCoordinateToText", latitude, lat));
			}
		}

		[Fact]
		public void MeasureUnitsSwitchBetweenMetricAndImperial()
		{
			using (App app = App.Start())
			{
				app.LongKey(Keys.F2, "F2KeyTimer");
				app.Click("MeasureUnitsMI");
				Assert.True(Visible(app, "UnitsPanel"));
				Assert.True(app.Control<CheckBox>("InternationalMI").Checked);
				// English units uncheck the international item, close the panel and give the keys
				// back.
				app.Click("EnglishMI");
				Assert.Equal("ENGLISH", app.Get("Interface.MeasureUnits").ToString());
				Assert.False(app.Control<CheckBox>("InternationalMI").Checked);
				Assert.False(Visible(app, "UnitsPanel"));
				Assert.True((bool)app.Get("Interface.KeysActive"));
			}
		}

		[Fact]
		public void SettingsComeBackAfterAnExitAndAStart()
		{
			string photo = StartTests.WriteMap("photo.map", 1, 36, 0, 0.7, "----------++--------");
			using (App app = App.Start(App.SampleMap, photo))
			{
				// Longitude -0.001 puts the panel in the west, so the typed 10.8" becomes -0.003,
				// and 14.4" adds 0.004 to latitude 36.
				app.MoveTo(36, -0.001);
				GoTo(app, "LatDegTextBox", "36", "LatMinTextBox", "0", "LatSecTextBox", "14.4", "LonDegTextBox", "0", "LonMinTextBox", "0", "LonSecTextBox", "10.8");
				Assert.Equal(-0.003, app.Longitude, 9);
				app.Key(Keys.F1);
				// Each click flips one setting from its start value: rotation, borders and POI
				// names go off, and Zoom X 2 goes on.
				foreach (string item in new[] { "RotatingMapMI", "DisplayMapBordersMI", "ZoomX2MI", "DisplayPOINamesMI" })
				{
					app.LongKey(Keys.F2, "F2KeyTimer");
					app.Click(item);
				}
				app.LongKey(Keys.F2, "F2KeyTimer");
				app.Click("CoordinatesSelectionMI");
				app.Click("ShortCoordinatesMI");
				app.LongKey(Keys.F2, "F2KeyTimer");
				app.Click("MeasureUnitsMI");
				app.Click("EnglishMI");
				// Enter switches to the photo map, type 1, so its type and its saved zoom 11 are
				// what the next run must bring back.
				app.Key(Keys.Enter);
				Assert.Equal(1, (int)app.Get("Interface.MapType"));
			}
			// The second run is opened with App.Open, and every assert compares against what the
			// first run set.
			using (App app = App.Open())
			{
				Assert.Equal(36.004, app.Latitude, 9);
				Assert.Equal(-0.003, app.Longitude, 9);
				Assert.Equal(1, (int)app.Get("Interface.MapType"));
				Assert.Equal(11, (int)app.Get("Interface.Zoom"));
				foreach (string item in new[] { "RotatingMapMI", "DisplayMapBordersMI", "DisplayPOINamesMI" })
					Assert.False(app.Control<CheckBox>(item).Checked, item);
				Assert.True(app.Control<CheckBox>("ZoomX2MI").Checked);
				Assert.Equal("SHORT", app.Get("Interface.CoordinatesStyle").ToString());
				Assert.Equal("ENGLISH", app.Get("Interface.MeasureUnits").ToString());
				// The short style's longitude label carries the west sign, so the hemisphere comes
				// back too.
				Assert.Equal("°W", app.Control<Label>("ShortLonLabel").Text);
			}
		}

		[Fact]
		public void ExitFromTheMenuSavesTheSettingsAndClosesTheGpsAndTheMapFiles()
		{
			using (App app = App.Start())
			{
				// The stream is taken before exit so its state can be checked once the form is
				// gone; CanRead turns false when a FileStream is closed.
				FileStream map = ((FileStream[])app.Get("Maps.FileStreams"))[0];
				app.LongKey(Keys.F1, "F1KeyTimer");
				app.Click("ExitMI");
				// The exit closes the form through the message loop, so the test pumps until the
				// form is disposed.
				App.Pump(() => app.Form.IsDisposed);
				Assert.False(map.CanRead);
				Assert.False((bool)app.Get("Gps.Device.Opened"));
				Assert.Empty(App.Messages);
			}
			// The key is read after the App is disposed; the POI latitude is stored as text, "36"
			// for the start position.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(App.RegistryKey))
				Assert.Equal("36", key.GetValue("POILatitude"));
		}

		[Fact]
		public void AResizedWindowIsRedrawnAtItsNewSize()
		{
			using (App app = App.Start())
			{
				// Setting ClientSize runs the resize handling, which rebuilds the screen bitmap
				// and recentres the navigation point at half the size, 160, 200.
				app.Form.ClientSize = new Size(320, 400);
				Assert.Equal(new Size(320, 400), (Size)app.Get("Interface.ScreenSize"));
				Assert.Equal(new Point(160, 200), (Point)app.Get("Interface.ScreenNaviPoint"));
				Assert.Equal(400, ((Bitmap)app.Get("Interface.Screen")).Height);
				Assert.True((bool)app.Get("Interface.RefreshingScreen"));
			}
		}
	}
}
