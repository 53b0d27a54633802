/*
 * Checks Mapper.Project against its stores. It covers settings round-tripped through the registry,
 * with defaults when the key is missing, and the project file written and read back with its
 * region points. It also covers the rules that reject a project file, the tile counts, and the
 * three-byte zoom mask the Navigator decodes. Project is used only through its type name, so each
 * test sets every field it depends on before acting.
 */
using System;
using System.Drawing;
using System.IO;
using Mapper;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Mapper's project settings, project file, tile counts and zoom mask.
	/// </summary>
	public class MapperTests
	{
		/// <summary>
		/// Points Project at a fresh folder named with a GUID, so no test reads another's file, and
		/// returns the full path that LoadProject reads.
		/// </summary>
		static string NewProjectFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "mapper-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Project.MapsPath = folder + Path.DirectorySeparatorChar;
			Project.ProjectName = "Test";
			return Project.MapsPath + "Test.mapper";
		}

		[Fact]
		public void SettingsSurviveARoundTripUnderTheVersionedKeyAndDefaultOnFirstLoad()
		{
			// The false flag makes a missing key no error; with no key, LoadRegistry fills in its
			// defaults.
			Registry.CurrentUser.DeleteSubKeyTree(Project.RegistryKey, false);
			Project.LoadRegistry();
			Assert.Equal("Yahoo", Project.MapService);
			Assert.Equal("-++++---------------", Project.SaveZoomLevels);
			Assert.Equal(500, Project.MapWidth);
			Assert.Equal(50, Project.JPGQuality[2]);

			Project.Latitude = -12.25;
			Project.MapZoom = 7;
			Project.MapService = "Other";
			Project.JPGQuality[1] = 80;
			Project.UseHybrid = true;
			Project.SaveRegistry();
			Project.Latitude = 0; Project.MapZoom = 0; Project.MapService = ""; Project.JPGQuality[1] = 0; Project.UseHybrid = false;
			Project.LoadRegistry();
			Assert.Equal(-12.25, Project.Latitude);
			Assert.Equal(7, Project.MapZoom);
			Assert.Equal("Other", Project.MapService);
			Assert.Equal(80, Project.JPGQuality[1]);
			Assert.True(Project.UseHybrid);

			// A zoom stored as the text "25", beyond the deepest level, is read back as 19, the
			// last of the twenty levels.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Project.RegistryKey)) key.SetValue("MapZoom", "25");
			Project.LoadRegistry();
			Assert.Equal(19, Project.MapZoom);
		}

		[Fact]
		public void AProjectFileIsWrittenAndReadBackWithItsRegionPoints()
		{
			string file = NewProjectFolder();
			Project.Latitude = 36.5; Project.Longitude = -4.125; Project.MapZoom = 12; Project.MapWidth = 640;
			Project.MapService = "Other"; Project.SaveZoomLevels = "------------+++-----";
			Project.Region.TotalPoints = 3;
			for (int n = 0; n < 3; n++) Project.Region.Points[n] = new Point(n * 10, n * 20 + 1);
			Project.SaveProject();
			Assert.True(File.Exists(file));

			// Everything is blanked and the third point is cleared, so the asserts prove the load
			// read them from the file.
			Project.Latitude = Project.Longitude = 0; Project.MapZoom = 0; Project.MapWidth = 0;
			Project.MapService = Project.SaveZoomLevels = "";
			Project.Region.Points[2] = Point.Empty;
			Assert.True(Project.LoadProject());
			Assert.Equal(36.5, Project.Latitude);
			Assert.Equal(-4.125, Project.Longitude);
			Assert.Equal(640, Project.MapWidth);
			Assert.Equal("Other", Project.MapService);
			Assert.Equal("------------+++-----", Project.SaveZoomLevels);
			Assert.Equal(3, Project.Region.TotalPoints);
			Assert.Equal(new Point(20, 41), Project.Region.Points[2]);
			// GetTotalFiles is not called here, so LoadProject leaves TotalFiles set: 1 + 4 + 16 =
			// 21 for levels 12, 13 and 14.
			Assert.Equal(21, Project.TotalFiles);
		}

		[Fact]
		public void OlderMalformedAndMissingProjectFilesAreRejected()
		{
			string file = NewProjectFolder();
			// The rejected cases, in order, are an older version, a version not on the line after
			// the header, a line with no '=', a blank line and a missing file.
			File.WriteAllLines(file, new[] { "[Mapper Project]", "Version=1", "Latitude=10" });
			Assert.False(Project.LoadProject());
			File.WriteAllLines(file, new[] { "[Mapper Project]", "Latitude=10", "Version=3" });
			Assert.False(Project.LoadProject());
			File.WriteAllLines(file, new[] { "[Mapper Project]", "Version=3", "Latitude" });
			Assert.False(Project.LoadProject());
			File.WriteAllLines(file, new[] { "[Mapper Project]", "Version=3", "", "Latitude=1" });
			Assert.False(Project.LoadProject());
			File.Delete(file);
			Assert.False(Project.LoadProject());
		}

		[Fact]
		public void TileCountsFollowTheirComments()
		{
			Project.MapZoom = 2;
			Project.SaveZoomLevels = "--+-+---------------";
			Project.GetTotalFiles();
			// From zoom 2 down to the deepest '+' at 4 there are 1 + 4 + 16 = 21 tiles; counting
			// only the saved levels 2 and 4 gives 1 + 16 = 17.
			Assert.Equal(21, Project.TotalFiles);
			Assert.Equal(17, Project.GetRealTotalFiles());
			Assert.Equal(4, Project.GetMaxZoom());

			// With no '+' at or below the start, only the starting level counts.
			Project.SaveZoomLevels = "+-------------------";
			Project.GetTotalFiles();
			Assert.Equal(1, Project.TotalFiles);
			Assert.Equal(1, Project.GetRealTotalFiles());
			Assert.Equal(2, Project.GetMaxZoom());
		}

		[Fact]
		public void TheZoomMaskIsTheThreeBytesTheNavigatorDecodes()
		{
			Project.MapZoom = 5;
			Project.SaveZoomLevels = "+++----+-++-----+--+";
			// The buffer starts non-zero, so the result shows that ConvertZoomLevels sets every
			// byte instead of adding bits to what was there.
			byte[] buf = { 9, 9, 9 };
			// Level n is bit n mod 8 of byte n / 8. Levels 5 and 7 give 0x20 | 0x80, 9 and 10 give
			// 0x02 | 0x04, and 16 and 19 give 0x01 | 0x08.
			Project.ConvertZoomLevels(ref buf);
			// Levels below MapZoom are dropped and MapZoom itself is always kept.
			Assert.Equal(new byte[] { 0x20 | 0x80, 0x02 | 0x04, 0x01 | 0x08 }, buf);
			// Decoding through the Navigator's private method, on a form that is built but never
			// run, gives the mask back with the '+' at 0, 1 and 2 gone and 5 added.
			using (Navigator.MainForm form = new Navigator.MainForm())
				Assert.Equal("-----+-+-++-----+--+", new App(form).Call("DecodeSavedZoomLevels", buf));
		}
	}
}
