/*
 * Adds MainForm handlers for POI check marks, map calibration and the units panel, plus the nested
 * types holding the form's shared state. Toggling a POI group creates or deletes a registry
 * subkey. Toggling a single POI sets a checked_TR element in that group's KML document and saves
 * the file named in the group node's Tag. Calibration takes two steps: the menu click copies the
 * current navigation coordinate and starts CalibrationTimer, and the first tick stores the
 * difference between that copy and the later coordinate for each qualifying map, both in
 * Maps.Calibration and in the registry. COORD, MAPS and INTERFACE carry the coordinates, map
 * tables and settings read through Maps and Interface.
 */
namespace Navigator
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Globalization;
	using Microsoft.Win32;
	using Microsoft.WindowsCE.Forms;
	using Microsoft.WindowsMobile.DirectX;
	using Microsoft.WindowsMobile.DirectX.Direct3D;
	using System.IO;
    using System.Xml;

   /// <summary>
   /// A main form
   /// </summary>
	public partial class MainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Gives a LinkLabel sender focus and pumps messages before acting. With a node selected,
        /// it calls POITree_AfterCheck with null arguments, which that handler reads as a request
        /// to invert the selected node's state.
        /// </summary>
        private void CheckPOIMI_Click(object sender, System.EventArgs e)
        {
            if (sender.GetType() == typeof(LinkLabel)) ((LinkLabel)sender).Focus();

            Application.DoEvents();
            
            if (POITree.SelectedNode == null)
            {
                MessageBox.Show("Select POI to check");
                return;
            }

            POITree_AfterCheck(null, null);
            Application.DoEvents();
            POITree.Focus();
        }

        /// <summary>
        /// Serves two callers. A real AfterCheck event arrives after the node already holds its new
        /// state. The menu path passes a null sender, and the new state is then the inverse of
        /// node.Checked. While _POITreeDisableCheck is set the handler returns at once, which keeps
        /// the Checked assignment at the end from running it again.
        /// </summary>
        private void POITree_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (Interface._POITreeDisableCheck) return;

            TreeNode node = null;
            bool check = false;
            if (sender == null)
            {
                node = POITree.SelectedNode;
                check = node.Checked;
                if (!check) check = true;
                else check = false;
            }
            else
            {
                node = e.Node;
                check = node.Checked;
            }

            TreeNode parent = node.Parent;

            // Root nodes are POI groups. An unchecked group is recorded by creating a subkey named
            // after its text, and a checked one by deleting that subkey; any deletion error, such
            // as a missing key, is ignored.
            if (parent == null)
            {
                string path = Interface.NoPOIGroupsRegistryKey + "\\" + node.Text;

                if (!check)
                {
                    RegistryKey rk = Registry.CurrentUser.CreateSubKey(path);
                    rk.Close();
                }
                else
                {
                    try
                    {
                        Registry.CurrentUser.DeleteSubKey(path);
                    }
                    catch (Exception)
                    {
                    }
                }
                Color color1 = MarkColor;
                if (!check) color1 = UnmarkColor;
                node.ForeColor = color1;
            }
            else
            {
                // A child node takes the new colour only after its KML file was saved; if the save
                // fails, the colour stays as it was.
                if (CheckPOIInKML(node, check))
                {
                    Color color1 = MarkColor;
                    if (!check) color1 = UnmarkColor;
                    node.ForeColor = color1;
                }
            }
            // The guard is raised around the assignment because setting Checked raises AfterCheck
            // again. Only the menu path assigns, since an event-driven check has already changed
            // the box.
            Interface._POITreeDisableCheck = true;
            if (sender == null) node.Checked = check;
            Interface._POITreeDisableCheck = false;
        }

        /// <summary>
        /// Mark POI, and save file
        /// </summary>
        private bool CheckPOIInKML(TreeNode selectedNode, bool check)
        {
            // The group's position among root nodes indexes POIGroups, and the POI's position
            // within its group is matched against a running count of Placemark elements.
            TreeNode folder = selectedNode.Parent;
            int group_number = folder.Index;
            int poi_number = selectedNode.Index;

            XmlDocument xml = (XmlDocument)POIGroups[group_number];

            // Depth-first walk over each kml root. Placemarks directly under a popped node are
            // counted in document order, and every other child is pushed, so sibling containers
            // come off the stack last-first. With a Document holding Folder A then Folder B, B's
            // placemarks are counted before A's.
            Stack deeperKMLs = new Stack();

            int poi_count = 0;
            bool done = false;
            foreach (XmlNode childNode in xml.ChildNodes)
            {
                if (childNode.Name != "kml") continue;
                deeperKMLs.Push(childNode);
                
                while (!done && deeperKMLs.Count > 0)
                {
                    XmlNode node = (XmlNode)deeperKMLs.Pop();
                    foreach (XmlNode DocumentNode in node)
                    {
                        if (DocumentNode.Name == "Placemark")
                        {//Success! This is a placemark
                            // Every checked_TR child of the matched placemark gets "true" or
                            // "false"; if none exists, one is appended.
                            if (poi_count == poi_number)
                            {
                                bool found_POI_node = false;
                                string true_false = "true";
                                if (!check) true_false = "false";

                                foreach (XmlNode element in DocumentNode)
                                {
                                    if (element.Name == "checked_TR")
                                    {
                                        found_POI_node = true;
                                        element.InnerText = true_false;
                                    }
                                }
                                if (!found_POI_node)
                                {
                                    XmlNode checkNode = xml.CreateNode(XmlNodeType.Element, "checked_TR", null);
                                    checkNode.InnerText = true_false;
                                    DocumentNode.AppendChild(checkNode);
                                }
                                // done ends the inner walk and, through the check after it, the
                                // loop over root children.
                                done = true;
                                break;
                            }
                            poi_count++;
                        }
                        else
                        {//Keep digging!
                            deeperKMLs.Push(DocumentNode);
                        }
                    }
                }
                if (done) break;
            }
            // The whole document is written to the group's file even when no placemark matched.
            // Any write exception returns false, which the caller uses to skip the colour change.
            string mfile = (string)folder.Tag;
            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(mfile,null))
                {
                    writer.Formatting = System.Xml.Formatting.Indented;
                    xml.WriteTo(writer);
                    writer.Flush();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Branches on FreeNaviCoord. When it is false, the stored offsets of the maps on screen
        /// are cleared and the map redrawn. Otherwise the current NaviCoord becomes the reference
        /// point for the next timer tick.
        /// </summary>
        private void CalibrateMapMI_Click(object sender, System.EventArgs e)
        {
            HideCommandsMenu(sender);

            if (!Interface.FreeNaviCoord)
            {
                RemoveMapsCalibration();
                MessageBox.Show("Map correction removed");
                DrawMap();
                return;
            }

            Interface.NeedCalibration = CALIBRATION.SET;
            // Copied into a new COORD so the reference stays fixed even if NaviCoord's fields
            // change afterwards.
            Interface.CalibrationPoint = new COORD(Interface.NaviCoord);
            MessageBox.Show("Press 'Ok' to start\nPlease do not move until GPS lock");
            // Enabled only after the modal message box is dismissed, so the tick comes at least
            // one timer interval after the user confirms.
            CalibrationTimer.Enabled = true;
            ActivateNavigationMode();
        }

        /// <summary>
        /// Clears the offset of each map that passes the same type, zoom and on-screen tests as
        /// calibration, and deletes its registry value if present. Returns true when at least one
        /// map had a non-zero offset.
        /// </summary>
        bool RemoveMapsCalibration()
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(Interface.CalibrationRegistryKey);
            bool save = false;

            for (int i = 0; i < Maps.TotalMaps; i++)
            {
                // A '-' at the current zoom index of the map's SavedZoomLevels string excludes it,
                // as does a map type other than the one shown.
                if (Maps.MapType[i] == Interface.MapType
                && Maps.SavedZoomLevels[i][Interface.Zoom] != '-')
                {
                    Point swpoint = new Point(), nepoint = new Point();
                    double longstep = 0, latstep = 0;

                    // Check that map borders are on the screen
                    if (!GetMapScreenCoords(i, Maps.NE[i], Maps.SW[i], ref longstep, ref latstep, ref nepoint, ref swpoint))
                        continue;

                    // Uses COORD's value equality, so only an offset of exactly (0, 0) is skipped.
                    if (Maps.Calibration[i] == new COORD(0, 0))
                        continue;

                    Maps.Calibration[i] = new COORD(0, 0);
                    if (rk.GetValue(Maps.Files[i]) != null) rk.DeleteValue(Maps.Files[i]);
                    save = true;
                }
            }
            rk.Close();
            return save;
        }

        /// <summary>
        /// The timer is disabled first, so the calibration runs once per menu request.
        /// </summary>
        private void CalibrationTimer_Tick(object sender, System.EventArgs e)
        {
            // Kill it!
            CalibrationTimer.Enabled = false;

            RegistryKey rk = Registry.CurrentUser.CreateSubKey(Interface.CalibrationRegistryKey);

            for (int i = 0; i < Maps.TotalMaps; i++)
            {
                if (Maps.MapType[i] == Interface.MapType
                && Maps.SavedZoomLevels[i][Interface.Zoom] != '-')
                {
                    Point swpoint = new Point(), nepoint = new Point();
                    double longstep = 0, latstep = 0;

                    // Check that map borders are on the screen
                    if (!GetMapScreenCoords(i, Maps.NE[i], Maps.SW[i], ref longstep, ref latstep, ref nepoint, ref swpoint))
                        continue;

                    // Offset is reference minus current fix: a reference of (40.0010, -3.0020) and
                    // a fix of (40.0000, -3.0000) give (0.0010, -0.0020), stored under the map's
                    // file name as "0.001 -0.002" with the '.' separator from Interface.provider.
                    Maps.Calibration[i] = new COORD(Interface.CalibrationPoint.Latitude - Interface.NaviCoord.Latitude,
                                                    Interface.CalibrationPoint.Longitude - Interface.NaviCoord.Longitude);
                    rk.SetValue(Maps.Files[i],
                    Maps.Calibration[i].AsString(Interface.provider));
                }
            }
            rk.Close();
        }

        /// <summary>
        /// Sets the two check boxes from the current units, disables key handling, and opens the
        /// units panel against the top-right corner of the screen.
        /// </summary>
        private void MeasureUnitsMI_Click(object sender, System.EventArgs e)
        {
            InternationalMI.Checked = false;
            EnglishMI.Checked = false;

            switch (Interface.MeasureUnits)
            {
                case UNITS.INTERNATIONAL:
                    InternationalMI.Checked = true;
                    break;
                case UNITS.ENGLISH:
                    EnglishMI.Checked = true;
                    break;
            }

            // Hide the settings menu
            HideSettingsMenu(sender);

            // Turn off the buttons
            Interface.KeysActive = false;

            UnitsPanel.Left = Interface.ScreenSize.Width - UnitsPanel.Width;
            UnitsPanel.Top = 0;

            InternationalMI.Focus();
            UnitsPanel.Show();
        }

        /// <summary>
        /// Returns from the units panel to the settings menu and puts focus back on the item that
        /// opened it.
        /// </summary>
        private void BackUnitsMI_Click(object sender, System.EventArgs e)
        {
            HideUnitsMenu(sender);
            ShowSettingsMenu();
            MeasureUnitsMI.Focus();
        }

        /// <summary>
        /// Focuses a LinkLabel or CheckBox sender before hiding the panel, pumping messages around
        /// the hide, then re-enables keys.
        /// </summary>
        void HideUnitsMenu(object sender)
        {
            // Turn on the buttons
            Interface.KeysActive = true;

            if (sender.GetType() == typeof(LinkLabel)) ((LinkLabel)sender).Focus();
            if (sender.GetType() == typeof(CheckBox)) ((CheckBox)sender).Focus();
            Application.DoEvents();
            UnitsPanel.Hide();
            Application.DoEvents();
            DefocusControls();
        }

        /// <summary>
        /// Gives the check boxes radio-button behaviour: both are cleared, the clicked one is
        /// checked, and the units follow whichever ends up checked before the map is redrawn.
        /// </summary>
        private void UnitsMI_Click(object sender, System.EventArgs e)
        {
            InternationalMI.Checked = false;
            EnglishMI.Checked = false;
            CheckBox MI = (CheckBox)sender;
            MI.Checked = true;

            if (InternationalMI.Checked)
                Interface.MeasureUnits = UNITS.INTERNATIONAL;
            if (EnglishMI.Checked)
                Interface.MeasureUnits = UNITS.ENGLISH;

            HideUnitsMenu(sender);
            DrawMap();
        }

        /// <summary>
        /// Byte and int fields for main and backup battery readings; the constructor sets all
        /// twelve to zero.
        /// </summary>
        internal class BatteryPowerStatus
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
            public byte Reserved2;
            public byte BackupBatteryFlag;
            public byte BackupBatteryLifePercent;
            public byte Reserved3;
            public int BackupBatteryLifeTime;
            public int BackupBatteryFullLifeTime;

            internal BatteryPowerStatus()
            {
                this.ACLineStatus = 0;
                this.BatteryFlag = 0;
                this.BatteryLifePercent = 0;
                this.Reserved1 = 0;
                this.BatteryLifeTime = 0;
                this.BatteryFullLifeTime = 0;
                this.Reserved2 = 0;
                this.BackupBatteryFlag = 0;
                this.BackupBatteryLifePercent = 0;
                this.Reserved3 = 0;
                this.BackupBatteryLifeTime = 0;
                this.BackupBatteryFullLifeTime = 0;
            }
        }

		/// <summary>
		/// NeedCalibration becomes SET when a calibration starts and starts as NONE.
		/// </summary>
		enum CALIBRATION
		{
			NONE = 0,
			SET
		}

		enum SIDE
		{
			TOP = 0,
			BOTTOM,
			LEFT,
			RIGHT
		}
        
		enum DIRECTION
		{
			RIGHT = 0,
			LEFT,
			UP,
			DOWN
		}

		private enum COORDINATES_STYLE
		{
			LONG = 0,
			SHORT,
			MEDIUM
		}

		enum KML_MODE
		{
			NONE = 0,
			PLACEMARK,
			POINT
		}

		enum VIEW_MODE
		{
			FIXED = 0,
			ROTATE
		}

		enum UNITS
		{
			INTERNATIONAL = 0, // Metric system
			ENGLISH            // Imperial system
		}

		/// <summary>
		/// Latitude and longitude pair compared by value. AsString and the string constructor use
		/// the format "latitude longitude", separated by one space.
		/// </summary>
		class COORD
		{
			public double Latitude;
			public double Longitude;

			public COORD()
			{
				Latitude = Longitude = 0;
			}

			public COORD(COORD c)
			{
				Latitude = c.Latitude;
				Longitude = c.Longitude;
			}

			public COORD(double latitude, double longitude)
			{
				Latitude = latitude;
				Longitude = longitude;
			}

			/// <summary>
			/// Parses the format AsString writes: "40.5 -3.7" gives 40.5 and -3.7. A missing second
			/// part, a bad number or a null text leaves both values at 0, even if the first part
			/// was parsed.
			/// </summary>
			public COORD(string text, IFormatProvider provider)
			{
				try
				{
					string[] values = text.Split(' ');
					Latitude = Convert.ToDouble(values[0],provider);
					Longitude = Convert.ToDouble(values[1],provider);
				}
				catch (Exception)
				{
					Latitude = Longitude = 0;
				}
			}

			/// <summary>
			/// Nulls are detected through object casts so the check does not call this operator
			/// again; two nulls are equal, and non-null values must match exactly in both
			/// coordinates.
			/// </summary>
			public static bool operator ==(COORD c1, COORD c2)
			{
				bool isNull1 = (c1 as object == null);
				bool isNull2 = (c2 as object == null);

				if (!isNull1 && isNull2 || isNull1 && !isNull2) return false;
				if (isNull1 && isNull2) return true;

				if (c1.Latitude == c2.Latitude && c1.Longitude == c2.Longitude) return true;
				return false;
			}

			public static bool operator !=(COORD c1, COORD c2)
			{
				return !(c1 == c2);
			}

			public override bool Equals(object obj)
			{
				if (!(obj is COORD)) return false;
				return this == (COORD)obj;
			}

			/// <summary>
			/// Every instance returns 0, so equal coordinates always hash alike.
			/// </summary>
			public override int GetHashCode()
			{
				return 0;
			}

			public string AsString(IFormatProvider provider)
			{
				return Latitude.ToString(provider) + " " + Longitude.ToString(provider);
			}
		}

		/// <summary>
		/// Parallel per-map arrays indexed by map number, plus a bitmap cache. MapTypeText is
		/// indexed by the MapType value: 0 is Map, 1 is Photo, 2 is Relief.
		/// </summary>
		class MAPS
		{
			public string[] MapTypeText = new string[3] { "Map", "Photo", "Relief" };
			public string[] Files;
			public int TotalMaps;
			public int[] MapType;
			public int[] MapTotalFiles;
			public COORD[] SW, NE;
			public int[] Zoom, MaxZoom;
			public int[] MapWidth, MapHeight;
			public int[] ImageWidth, ImageHeight;
			public FileStream[] FileStreams;
			public int MaxMaps;
			public string[] SavedZoomLevels;
			public COORD[] Calibration;
			// Useful for cache-storing a whole map set
            public int TotalCachedMaps;
			public Bitmap[] CachedMaps;
			public string[] CachedMapNames;
			public COORD[] CachedNE;
			public COORD[] CachedSW;

			/// <summary>
			/// Sizes only the cache arrays, each to MaxMaps (49) entries; the per-map arrays are
			/// not allocated here.
			/// </summary>
			public MAPS()
			{
				TotalCachedMaps = 0;   // By default
				MaxMaps = 49;  // By default
				CachedMaps = new Bitmap[MaxMaps];
				CachedMapNames = new string[MaxMaps];
				CachedNE = new COORD[MaxMaps];
				CachedSW = new COORD[MaxMaps];
			}
		}

		/// <summary>
		/// Interface state shared by the handlers. The registry key paths derive from RegistryKey,
		/// so NoPOIGroups and Calibration are subkeys of it under the current user.
		/// </summary>
		class INTERFACE
		{
			public COORD NaviCoord;
			public COORD OldNaviCoord;
			public bool FreeNaviCoord; // TRUE when the user can set the navicoord
			public bool ObsoleteNaviCoord; // TRUE when the navicoord is obsolete
			public int MapType;
			public Point ScreenNaviPoint;
			public Size ScreenSize;
			public int Zoom;
			public bool RefreshingScreen;
			public bool Running;
			public bool Moving;
			public int CannotConnectTicks;
			public COORDINATES_STYLE CoordinatesStyle;
			public string DefaultPOIName = "waypoint";
			public string RegistryKey = @"Software\Terracrosser";
			public Form MainForm;
			public string appDir;
			public string POIDir;
			public string NoPOIGroupsRegistryKey;
			public string CalibrationRegistryKey;
			public UNITS MeasureUnits;
			public int ContinuousScrolls;
			public bool PackedPositionBug;
			public CALIBRATION NeedCalibration;
			public COORD CalibrationPoint;
			public NumberFormatInfo provider;
			public COORD _inputCoord;
			public InputPanel inputPanel;
			public string _inputName;
			public bool _keysActive;
			public bool _POITreeDisableCheck;
			public Point MouseDown;
			public Point MouseUp;
			public DIRECTION ScrollDirection;
			public bool IgnoreMouseUp;
			public Keys KeyPressed;
			public bool KeysActive;
			public Bitmap Screen;
			public Graphics Canvas;
			public VIEW_MODE ViewMode;

			public INTERFACE()
			{
				FreeNaviCoord = false;
				NaviCoord = new COORD(0, 0);
				OldNaviCoord = new COORD(0, 0);
				MapType = 0;
				RefreshingScreen = false;
				ObsoleteNaviCoord = true; // ObsoleteNaviCoord begins at True and won't change until we have a GPS lock for the first time
				Running = false;
				Moving = false;
				CannotConnectTicks = 0;
				CoordinatesStyle = COORDINATES_STYLE.LONG; // By default
				KeysActive = true;
				_inputCoord = new COORD();
				// A fixed '.' decimal separator means stored calibration strings write and parse
				// the same way under any device culture.
				provider = new NumberFormatInfo();
				provider.NumberDecimalSeparator = ".";
				// If creating the InputPanel throws, inputPanel stays null, so code using it has
				// to test for null.
				try
				{
					inputPanel = new InputPanel();
				}
				catch (Exception)
				{
					inputPanel = null;
				}
				// The application directory is taken from the first module's full path; POIDir is
				// the POI folder beneath it, with a trailing backslash.
				appDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
				POIDir = appDir + "\\POI\\";
				_POITreeDisableCheck = false;
				NoPOIGroupsRegistryKey = RegistryKey + @"\NoPOIGroups";
				NeedCalibration = CALIBRATION.NONE;
				CalibrationRegistryKey = RegistryKey + @"\Calibration";
				MeasureUnits = UNITS.INTERNATIONAL; // By default
				ContinuousScrolls = 0;
			}
		}

		/// <summary>
		/// Direct3D rendering state; Available starts true and InitError holds a message text.
		/// </summary>
		class DIRECTX
		{
			public string InitError;
			public bool Available = true;
			public Point ScreenNaviPoint;
			public int ScreenSize;
			public ScreenOrientation ScreenOrientation;
			public Device Device;
			public VertexBuffer VertexBuf;
			public TextureRequirements TexReq;
			public Bitmap Screen;
			public Graphics Canvas;
			public Sprite Sprite;
		}
	}
}
