/*
 * Holds the application's settings and the open project as static state on one class, kept in two
 * places: per-user registry values and a plain-text ".mapper" file of Name=value lines under
 * MapsPath. LoadRegistry and SaveRegistry move the general settings to and from the registry,
 * while SaveProject and LoadProject write and read the project file, including the region points
 * held in the nested Region class. SaveZoomLevels holds one character per zoom level, with '+'
 * marking a level to store. GetTotalFiles, GetRealTotalFiles, GetMaxZoom and ConvertZoomLevels all
 * derive tile counts or a bit mask from that string and MapZoom. LoadProject calls GetTotalFiles
 * after reading, so TotalFiles matches the loaded values.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Drawing;

namespace Mapper
{
    public class Project
    {
        static public int Version = 3;
        /// <summary>
        /// The subkey path ends with Version, so changing Version makes reads and writes use a
        /// different subkey and drop the settings stored under the old one.
        /// </summary>
        static public string RegistryKey = "Software\\Fendevio\\" + Version.ToString("G", System.Globalization.CultureInfo.InvariantCulture);

        static public string MapsPath;
        static public string ProjectName;

        static public double Latitude;
        static public double Longitude;
        static public int MapZoom;
        static public int MapMode;
        static public int MapWidth;
        static public int MapHeight;

        static public string MapService;
        static public bool UseHybrid;

        static public long TotalFiles;
        static public bool NewProject;
        static public string SaveZoomLevels;
        static public bool EmergencyExit;
        static public int ProjectIndex;
        static public string SavedProjectName;
        
        static public int TotalMapModes = 3;
        static public int HeightOverlay = 60;
        static public int WidthOverlay = 20;
        /// <summary>
        /// Sized once from TotalMapModes at static initialisation. LoadProject matches only
        /// JPGQuality0 to JPGQuality2 by name, so a new mode also needs a new case there.
        /// </summary>
        static public int[] JPGQuality = new int[TotalMapModes];

        /// <summary>
        /// Holds at most MaxPoints points. Only the first TotalPoints entries count; SaveProject
        /// writes just those.
        /// </summary>
        public static class Region
        {
            public const int MaxPoints = 1000;
            public static int TotalPoints = 0;
            public static Point[] Points = new Point[MaxPoints];
        }

        public static void LoadRegistry()
        {
            // A "." decimal separator matches the invariant-culture text SaveRegistry writes, so
            // 51.5 stored as "51.5" reads back the same under any user locale.
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";

            // CreateSubKey opens the key or creates it, so on first run every value below falls
            // back to its default.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey);
            MapsPath = Convert.ToString(key.GetValue("MapsPath", ""));
            Latitude = Convert.ToDouble(key.GetValue("Latitude", "0.0"), nfi);
            Longitude = Convert.ToDouble(key.GetValue("Longitude", "0.0"), nfi);
            MapZoom = Convert.ToInt32(key.GetValue("MapZoom", "1"));
            // SaveZoomLevels is indexed by zoom level, and its default string has 20 characters
            // (levels 0 to 19), so zoom is capped at 19.
            if (MapZoom > 19){ MapZoom = 19;}
            MapMode = Convert.ToInt32(key.GetValue("MapMode", "1"));
            MapWidth = Convert.ToInt32(key.GetValue("MapWidth", "500"));
            MapHeight = Convert.ToInt32(key.GetValue("MapHeight", "400"));
            
            for (int n=0; n<TotalMapModes;n++)
            {
                JPGQuality[n] = Convert.ToInt32(key.GetValue("JPGQuality" + n.ToString(),"50"));
            }

            // The defaults are strings passed through Convert, so missing and stored values take
            // the same parsing path.
            UseHybrid = Convert.ToBoolean(key.GetValue("UseHybrid","false"));
            MapService = Convert.ToString(key.GetValue("MapService", "Yahoo"));
            SaveZoomLevels = Convert.ToString(key.GetValue("SaveZoomLevels", "-++++---------------"));
            // SaveRegistry writes none of these three values, so they keep whatever the registry
            // already holds.
            EmergencyExit = Convert.ToBoolean(key.GetValue("EmergencyExit", "false"));
            ProjectIndex = Convert.ToInt32(key.GetValue("ProjectIndex", "-1"));
            SavedProjectName = Convert.ToString(key.GetValue("SavedProjectName", ""));
            key.Close();
        }

        public static void SaveRegistry()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey);
            key.SetValue("MapsPath", MapsPath);
            key.SetValue("Latitude", Latitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
            key.SetValue("Longitude", Longitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
            key.SetValue("MapZoom", MapZoom.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
            key.SetValue("MapMode", MapMode.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
            key.SetValue("MapWidth", MapWidth.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
            key.SetValue("MapHeight", MapHeight.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
            for (int n = 0; n < TotalMapModes; n++)
            {
                key.SetValue("JPGQuality" + n.ToString(),JPGQuality[n].ToString("D", System.Globalization.CultureInfo.InvariantCulture));
            }
            key.SetValue("MapService", MapService);
            key.SetValue("UseHybrid", UseHybrid);
            key.SetValue("SaveZoomLevels", SaveZoomLevels);
            key.Close();
        }

        public static void SaveProject()
        {
            // The path is plain concatenation, so MapsPath must already end with a directory
            // separator.
            string filepath = MapsPath + ProjectName + ".mapper";

            using (StreamWriter writer = new StreamWriter(filepath))
            {
                writer.WriteLine("[Mapper Project]");
                writer.WriteLine("Version=" + Version.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteLine("Latitude=" + Latitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteLine("Longitude=" + Longitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteLine("MapZoom=" + MapZoom.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteLine("MapMode=" + MapMode.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteLine("MapWidth=" + MapWidth.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteLine("MapHeight=" + MapHeight.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
           
                for (int n = 0; n < TotalMapModes; n++)
                {
                    writer.WriteLine("JPGQuality" + n.ToString() + "=" + JPGQuality[n].ToString("D", System.Globalization.CultureInfo.InvariantCulture));
                }

                writer.WriteLine("MapService=" + MapService);
                writer.WriteLine("UseHybrid=" + UseHybrid.ToString());
                writer.WriteLine("SaveZoomLevels=" + SaveZoomLevels);
                // The count is written before the points it describes. LoadProject resets the
                // count to zero and then takes it from this line.
                writer.WriteLine("TotalRegionPoints=" + Project.Region.TotalPoints.ToString());
                for (int n = 0; n < Project.Region.TotalPoints; n++)
                {
                    // Each point is written as an indexed key with space-separated coordinates,
                    // e.g. "RegionPoint3=120 45".
                    writer.WriteLine("RegionPoint" + n.ToString() + "=" + Project.Region.Points[n].X.ToString() + " " + Project.Region.Points[n].Y.ToString());
                }
            }
        }

        public static bool LoadProject()
        {
            bool valid = true;
            string filepath = MapsPath + ProjectName + ".mapper";
            // Reset first so that a file with no region lines leaves no points from an earlier
            // project.
            Project.Region.TotalPoints = 0;
            
            try
            {
                using (StreamReader reader = new StreamReader(filepath))
                {
                    System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
                    nfi.NumberDecimalSeparator = ".";
                    double version = 0;

                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        // Section headers such as "[Mapper Project]" are skipped. An empty line
                        // makes line[0] throw, and the catch turns that into a false result.
                        if (line[0] == '[')
                        {
                            continue;
                        }
                        else
                        {
                            // A line without '=' makes lineArr[1] throw, which gives a false
                            // result. Any text after a second '=' is dropped.
                            string[] lineArr = line.Split('=');
                            string itemName = lineArr[0];
                            string itemValueStr = lineArr[1];
                            int regionPointID=0, X=0, Y=0;

                            if (itemName.StartsWith("RegionPoint"))
                            {
                                // "RegionPoint12=120 45" gives regionPointID 12, X 120 and Y 45.
                                // An index of MaxPoints or more throws when the point is stored.
                                regionPointID = Convert.ToInt32(itemName.Substring("RegionPoint".Length));
                                itemName = "RegionPoint";
                                string[] itemArr = itemValueStr.Split(' ');
                                X = Convert.ToInt32(itemArr[0]);
                                Y = Convert.ToInt32(itemArr[1]);
                            }

                            // Names that match no case are ignored, so unknown keys do not fail
                            // the load.
                            switch (itemName)
                            {
                                case "Version": version = Convert.ToDouble(itemValueStr, nfi);break;
                                case "Latitude": Latitude = Convert.ToDouble(itemValueStr, nfi); break;
                                case "Longitude": Longitude = Convert.ToDouble(itemValueStr, nfi); break;
                                case "MapZoom": MapZoom = Convert.ToInt32(itemValueStr); break;
                                case "MapMode": MapMode = Convert.ToInt32(itemValueStr); break;
                                case "MapWidth": MapWidth = Convert.ToInt32(itemValueStr); break;
                                case "MapHeight": MapHeight = Convert.ToInt32(itemValueStr); break;
                                
                                case "JPGQuality0":
                                    JPGQuality[0] = Convert.ToInt32(itemValueStr); 
                                    break;
                                case "JPGQuality1":
                                    JPGQuality[1] = Convert.ToInt32(itemValueStr); 
                                    break;
                                case "JPGQuality2":
                                    JPGQuality[2] = Convert.ToInt32(itemValueStr); 
                                    break;

                                case "MapService": MapService = itemValueStr; break;
                                case "UseHybrid": UseHybrid = Convert.ToBoolean(itemValueStr); break;
                                case "SaveZoomLevels": SaveZoomLevels = itemValueStr; break;
                                case "TotalRegionPoints": Project.Region.TotalPoints = Convert.ToInt32(itemValueStr); break;
                                case "RegionPoint":Project.Region.Points[regionPointID] = new Point(X, Y); break;
                            }
                            // The check runs after every non-header line while version starts at
                            // 0, so "Version" must be the first key line. SaveProject writes it
                            // first. A file reporting version 1 stops here with a false result.
                            if (version < 2.0)
                            {
                                valid = false;
                                break;
                            }
                        }
                    }
                }
                // Still runs after the version check stops the loop; the result is false in that
                // case.
                GetTotalFiles();
                
            }
            catch (Exception)
            {
                // Any read or parse failure gives false, but fields assigned before the failure
                // keep their new values.
                valid = false;
            }
            return (valid);
        }

        /// <summary>
        /// Counts tiles from MapZoom up to the highest '+' level, including '-' levels in between.
        /// Each level has four times the tiles of the one below, starting from one tile. Example:
        /// MapZoom 1 with the default string (last '+' at 4) gives 1+4+16+64 = 85.
        /// </summary>
        public static void GetTotalFiles()
        {
            int minZoom = MapZoom;
            int maxZoom = SaveZoomLevels.LastIndexOf('+');
            // LastIndexOf returns -1 when there is no '+', so the range shrinks to MapZoom alone
            // and the total is 1.
            if (maxZoom < MapZoom) { maxZoom = MapZoom; }

            TotalFiles = 0;
            for (int n = minZoom; n <= maxZoom; n++)
            {
                TotalFiles += (long)Math.Pow(4, (n - minZoom));
            }
        }

        /// <summary>
        /// Like GetTotalFiles, but it counts only levels marked '+' plus MapZoom itself. Example:
        /// "--+-+" then '-' characters, with MapZoom 2, gives 1 (level 2) + 16 (level 4) = 17,
        /// where GetTotalFiles gives 21.
        /// </summary>
        public static long GetRealTotalFiles()
        {
            int minZoom = MapZoom;
            int maxZoom = SaveZoomLevels.LastIndexOf('+');
            if (maxZoom < MapZoom) { maxZoom = MapZoom; }

            long realTotal = 0;
            for (int n = minZoom; n <= maxZoom; n++)
            {
                if (SaveZoomLevels[n] == '+' || n == minZoom)
                {
                    realTotal += (long)Math.Pow(4, (n - minZoom));
                }
            }
            return realTotal;
        }


        /// <summary>
        /// Packs 20 zoom levels into 3 bytes: bits 0-7 of buf[0] are levels 0-7, buf[1] holds
        /// levels 8-15, and the low 4 bits of buf[2] hold levels 16-19. A bit is set when the level
        /// is MapZoom, or is above it and marked '+'. Needs buf of length 3 or more and
        /// SaveZoomLevels of at least 20 characters. Example: default string with MapZoom 1 gives
        /// buf[0] = 2+4+8+16 = 30.
        /// </summary>
        public static void ConvertZoomLevels(ref byte[] buf)
        {
            // Cleared first because bits are added with +=, so leftover bytes would corrupt the
            // mask.
            buf[0] = buf[1] = buf[2] = 0;

            //First Byte
            for (int n = 0; n < 8; n++)
            {
                if (n >= MapZoom)
                {
                    if (SaveZoomLevels[n] == '+' || n == MapZoom)
                    {
                        buf[0] += (byte)Math.Pow(2, n);
                    }
                }
            }

            //Second Byte
            for (int n = 0; n < 8; n++)
            {
                if (n+8 >= MapZoom)
                {
                    if (SaveZoomLevels[n+8] == '+' || n+8 == MapZoom)
                    {
                        buf[1] += (byte)Math.Pow(2, n);
                    }
                }
            }

            //Third Byte
            for (int n = 0; n < 4; n++)
            {
                if (n + 16 >= MapZoom)
                {
                    if (SaveZoomLevels[n + 16] == '+' || n + 16 == MapZoom)
                    {
                        buf[2] += (byte)Math.Pow(2, n);
                    }
                }
            }

        }

        /// <summary>
        /// Same upper bound as the tile counters: the last '+' level, but never below MapZoom.
        /// </summary>
        internal static int GetMaxZoom()
        {
            int maxZoom = SaveZoomLevels.LastIndexOf('+');
            if (maxZoom < MapZoom) { maxZoom = MapZoom; }
            return maxZoom;
        }
    }
}
