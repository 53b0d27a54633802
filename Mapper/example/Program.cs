/*
 * Exercises the Mapper's Project settings end to end. It fills in a project in the folder named by
 * the first argument, or in a temporary one, and saves it. It then blanks the fields and loads the
 * file back, so the printed values can only have come from the file. Last it prints the tile
 * counts and the packed zoom mask, and round-trips the settings through the registry.
 */
using System;
using System.Drawing;
using System.IO;
using Mapper;

namespace MapperExample
{
    /// <summary>
    /// Sets a project up in the folder it is given, saves it, reads it back and prints what it
    /// read; then a round trip of the settings through the registry.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "mapper-example");
            Directory.CreateDirectory(folder);
            // The trailing separator matters, because the file path is built by plain
            // concatenation of MapsPath, ProjectName and ".mapper", as the first WriteLine shows.
            Project.MapsPath = folder + Path.DirectorySeparatorChar;
            Project.ProjectName = "Example";
            Project.Latitude = 36.0;
            Project.Longitude = 0.5;
            Project.MapZoom = 12;
            Project.MapService = "Yahoo";
            Project.SaveZoomLevels = "------------+++-----";
            Project.Region.TotalPoints = 2;
            Project.Region.Points[0] = new Point(10, 20);
            Project.Region.Points[1] = new Point(30, 40);
            Project.SaveProject();

            // Blanking the fields first means a load that read nothing would print zeros and empty
            // strings rather than the saved values.
            Project.Latitude = Project.Longitude = 0;
            Project.MapZoom = 0;
            Project.MapService = Project.SaveZoomLevels = "";
            bool loaded = Project.LoadProject();
            Console.WriteLine("Read " + Project.MapsPath + Project.ProjectName + ".mapper: " + (loaded ? "valid" : "rejected"));
            Console.WriteLine("  Latitude " + Project.Latitude + ", Longitude " + Project.Longitude + ", MapZoom " + Project.MapZoom + ", MapService " + Project.MapService);
            Console.WriteLine("  SaveZoomLevels " + Project.SaveZoomLevels + ", region points " + Project.Region.TotalPoints + ": " + Project.Region.Points[0] + " " + Project.Region.Points[1]);
            Console.WriteLine("  GetTotalFiles " + Project.TotalFiles + ", GetRealTotalFiles " + Project.GetRealTotalFiles());

            // Three bytes give 24 bits, room for the twenty levels of the SaveZoomLevels string at
            // one bit per level.
            byte[] zoomLevels = new byte[3];
            Project.ConvertZoomLevels(ref zoomLevels);
            Console.WriteLine("  ConvertZoomLevels " + BitConverter.ToString(zoomLevels));

            Project.SaveRegistry();
            // Cleared so the service printed afterwards is the one LoadRegistry read back.
            Project.MapService = "";
            Project.LoadRegistry();
            Console.WriteLine("Registry " + Project.RegistryKey + ": MapService " + Project.MapService + ", SaveZoomLevels " + Project.SaveZoomLevels);
        }
    }
}
