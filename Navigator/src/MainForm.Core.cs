/*
 * Starts the navigator, follows the GPS position and shuts everything down on close. The
 * constructor shows a splash screen and arms InitializeTimer. That one-shot tick checks the device
 * platform, opens every map file and reads its header, opens the GPS, loads settings from the
 * registry, sets up the screen and fills the POI tree from KML files. Only after that does it
 * start GpsTimer, which polls the GPS, repacks the position on flagged devices and redraws the
 * map. The handlers share state through the Gps, Maps, Interface and DX fields. MainForm_Closing
 * saves the settings, disposes the drawing objects and closes the map streams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile.DirectX;
using Microsoft.WindowsMobile.DirectX.Direct3D;
using System.Xml;

namespace Navigator
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// These helper objects are created with the form and shared by every handler. Interface
		/// carries the running flags, the current position and the user settings.
		/// </summary>
		GPS Gps = new GPS();
		MAPS Maps = new MAPS();
		INTERFACE Interface = new INTERFACE();
		DIRECTX DX = new DIRECTX();
		/// <summary>
		/// Holds one loaded XmlDocument per KML file, appended as LoadPOI adds each group node.
		/// </summary>
		ArrayList POIGroups = new ArrayList();
		Color MarkColor = Color.Black;
		Color UnmarkColor = Color.Silver;

		//-------------------------------- INITIALIZING -----------------------------------------

		public MainForm()
		{
			// The splash image follows the orientation: portrait shows the tall image, otherwise
			// the wide one.
			InitializeComponent();

			// Initializing...
			if(this.Height > this.Width) SplashScreenHigh.Visible = true;
			else SplashScreenWide.Visible = true;

			Version Version = Assembly.GetExecutingAssembly().GetName().Version;
			VersionLabel.Text = Version.ToString();
			Interface.MainForm = this;
			// The constructor does no loading itself. The real start-up runs on the first
			// InitializeTimer tick, once the form's message loop is running.
			InitializeTimer.Enabled = true;
		}

		private void InitializeTimer_Tick(object sender, System.EventArgs e)
		{
			// Disabling the timer first makes this start-up run only once.
			InitializeTimer.Enabled = false;

			try
			{
				// Initial setup
				String HardwareName = GetDeviceHardwareName();
				// Devices with this platform name set PackedPositionBug, which turns on the position repacking
				// in GpsTimer_Tick.
				if(HardwareName=="Mio Technology Limited") Interface.PackedPositionBug = true;

				// EnumerateMaps has already called Application.Exit when it returns false, so
				// Running stays false and MainForm_Closing skips saving.
				if(!EnumerateMaps()) return;
				Gps.Open();

				LoadRegistry();

				if(!InitializeScreen())
				{
					Application.Exit();
					return;
				}
			}
			catch(Exception Ex)
			{
				// An exception with an empty message closes the program without showing a box.
				if(Ex.Message!="") MessageBox.Show("We have a problem here:\n"+Ex.Message,"Terracrosser");
				Application.Exit();
				return;
			}

			// Runs after LoadRegistry, so the zoom and map type restored from the registry exist
			// before these two calls replace them.
			Interface.Zoom = GetClosestZoom();
			Interface.MapType = GetExistingMapType();
			// A heading of -1 is set before the first DrawMap.
			Gps.Data.heading = -1;

			if(Interface.CoordinatesStyle==COORDINATES_STYLE.LONG) LongCoordinatesMI.Checked = true;
			if(Interface.CoordinatesStyle==COORDINATES_STYLE.SHORT) ShortCoordinatesMI.Checked = true;

			LoadPOI();

			// Running must be set before DrawMap and before any resize, because MainForm_Resize
			// redraws only while it is true.
			Interface.Running = true;

			DrawMap();

			VersionLabel.Visible = false;
			SplashScreenHigh.Visible = false;
			SplashScreenWide.Visible = false;
			GpsTimer.Enabled = true;
		}

		/// <summary>
		/// Builds one top-level tree node per KML file and one child node per named Placemark. The
		/// check state comes from the registry for groups and from a checked_TR element for POIs.
		/// </summary>
		void LoadPOI()
		{
			// Do not exists directory? Then create it
			if(!Directory.Exists(Interface.POIDir)) Directory.CreateDirectory(Interface.POIDir);
			// Load POI from KML files
			POITree.Nodes.Clear();
			String[] KMLPOIFiles = Directory.GetFiles(Interface.POIDir,"*.kml");
			// If the folder holds no KML file, an empty one called "POI group.kml" is written and
			// the folder is listed again, so there is always at least one group.
			if(KMLPOIFiles.Length==0)
			{
				// Not exists any KML file? Then create one
				String FileName = Interface.POIDir+"POI group.kml";
				CreateEmptyKML(FileName);
				KMLPOIFiles = Directory.GetFiles(Interface.POIDir,"*.kml");
			}
			// This flag stays true while Checked is set from code below and is cleared after the
			// last file.
			Interface._POITreeDisableCheck = true;
			foreach(String FileName in KMLPOIFiles)
			{
				// Load XML with KML data
				XmlDocument XML = new XmlDocument();
				// With no resolver, external entities and DTDs referenced by the KML are not
				// fetched.
				XML.XmlResolver = null;
				XML.Load(FileName);
				POIGroups.Add(XML);
				// Create master node as group
				TreeNode MasterNode = POITree.Nodes.Add(Path.GetFileNameWithoutExtension(FileName));
				MasterNode.Tag = FileName;
				// A group starts hidden when a registry subkey named after the group exists under
				// NoPOIGroupsRegistryKey. When that subkey is absent, the group is checked.
				String RegistryName = Interface.NoPOIGroupsRegistryKey+"\\"+MasterNode.Text;
				Boolean Checked = false;
				RegistryKey HiddenKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryName);
				if(HiddenKey==null) Checked = true;
				else HiddenKey.Close();
				MasterNode.Checked = Checked;
				Color TheColor = MarkColor;
				if(Checked==false) TheColor = UnmarkColor;
				MasterNode.ForeColor = TheColor;
				// Create items in each group
				Stack mystack = new Stack();
				// Searches depth first from the kml root, using a stack. Every child that is not a
				// Placemark is pushed, so Placemarks nested in Document or Folder elements at any
				// depth are found. Nodes come off the stack in reverse, so tree order can differ
				// from file order.
				foreach(XmlNode N in XML.ChildNodes)
				{
					if(N.Name!="kml") continue;
					mystack.Push(N);
				}
				while(mystack.Count>0)
				{
					XmlNode TheNode = (XmlNode)mystack.Pop();
					foreach(XmlNode N in TheNode)
					{
						if(N.Name=="Placemark")
						{
							TreeNode POINode = null;
							Checked = true;
							foreach(XmlNode N2 in N)
							{
								// A node is only created when the Placemark has a name.
								// Coordinates can attach to it only if the name comes before the
								// Point, because POINode is still null until then.
								if(N2.Name=="name") POINode = MasterNode.Nodes.Add(N2.InnerText.Trim());
								if(N2.Name=="Point")
								{
									foreach(XmlNode N3 in N2)
									{
										if(N3.Name=="coordinates")
										{
											// The KML text is "longitude,latitude[,altitude]", for
											// example "2.35,48.85,0". This gives Longitude 2.35
											// and Latitude 48.85. With fewer than two parts, the
											// default COORD is stored.
											String[] Coords = N3.InnerText.Split(',');
											COORD Coord = new COORD();
											if(Coords.Length>=2)
											{
												Coord.Longitude = Convert.ToDouble(Coords[0],Interface.provider);
												Coord.Latitude = Convert.ToDouble(Coords[1],Interface.provider);
											}
											if(POINode!=null) POINode.Tag = Coord;
										}
									}
								}
								// Only the exact text "false" unchecks a POI. Any other value, or
								// no element at all, leaves it checked.
								if(N2.Name=="checked_TR" && N2.InnerText=="false") Checked = false;
							}
							if(POINode!=null)
							{
								POINode.Checked = Checked;
								TheColor = MarkColor;
								if(Checked==false) TheColor = UnmarkColor;
								POINode.ForeColor = TheColor;
							}
						}
						else mystack.Push(N);
					}
				}
			}
			Interface._POITreeDisableCheck = false;
		}
		/// <summary>
		/// Writes an XML declaration and an empty kml root element in the KML 2.2 namespace.
		/// LoadPOI can then load the file as a group with no POIs.
		/// </summary>
		private void CreateEmptyKML(String FileName)
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode xmlDeclaration = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration,null,null);
			xmlDeclaration.Value = "version=\"1.0\" encoding=\"UTF-8\"";
			xmlDoc.AppendChild(xmlDeclaration);
			XmlElement root = xmlDoc.CreateElement("kml");
			root.SetAttribute("xmlns","http://www.opengis.net/kml/2.2");
			xmlDoc.AppendChild(root);
			// A null encoding makes XmlTextWriter write UTF-8. The using block closes the file
			// before LoadPOI lists the folder again.
			using(XmlTextWriter xtw = new XmlTextWriter(FileName,null))
			{
				xtw.Formatting = Formatting.Indented;
				xmlDoc.WriteTo(xtw);
				xtw.Flush();
			}
		}

		/// <summary>
		/// Opens every map file of the Maps folder beside the program and reads its header and the
		/// code of tile 0, which covers the whole map. With no map file it says so and ends.
		/// </summary>
		bool EnumerateMaps()
		{
			// appDir is joined with a leading backslash. Only files ending in .map are taken.
			String MapsDir = Interface.appDir+"\\Maps\\";
			String[] MapFiles = new String[0];
			if(Directory.Exists(MapsDir)) MapFiles = Directory.GetFiles(MapsDir,"*.map");
			if(MapFiles.Length==0)
			{
				MessageBox.Show("No map files found in "+MapsDir);
				Application.Exit();
				return false;
			}
			// Every array below is sized to the file count and indexed by the same map index i.
			// The streams stay open for the life of the form and are closed in MainForm_Closing.
			int Total = MapFiles.Length;
			Maps.TotalMaps = Total;
			Maps.Files = MapFiles;
			Maps.MapType = new int[Total];
			Maps.MapTotalFiles = new int[Total];
			Maps.SW = new COORD[Total];
			Maps.NE = new COORD[Total];
			Maps.Zoom = new int[Total];
			Maps.MaxZoom = new int[Total];
			Maps.MapWidth = new int[Total];
			Maps.MapHeight = new int[Total];
			Maps.ImageWidth = new int[Total];
			Maps.ImageHeight = new int[Total];
			Maps.FileStreams = new FileStream[Total];
			Maps.SavedZoomLevels = new string[Total];
			Maps.Calibration = new COORD[Total];
			// CreateSubKey opens the calibration key, or creates it if absent. Each map's
			// calibration value is stored under the map's full file path.
			RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Interface.CalibrationRegistryKey);
			for(int i=0;i<Total;i++)
			{
				FileStream fs = File.OpenRead(MapFiles[i]);
				Maps.FileStreams[i] = fs;
				// Little-endian header: map type, map area width and height, image width and
				// height, tile count, then three bytes of saved zoom levels.
				byte[] Header = new byte[32];
				// The 8-byte offset of tile 0 follows directly after these 32 bytes, so the read
				// order must stay as written.
				fs.Read(Header,0,32);
				Maps.MapType[i] = BitConverter.ToInt32(Header,0);
				Maps.MapWidth[i] = BitConverter.ToInt32(Header,4);
				Maps.MapHeight[i] = BitConverter.ToInt32(Header,8);
				Maps.ImageWidth[i] = BitConverter.ToInt32(Header,12);
				Maps.ImageHeight[i] = BitConverter.ToInt32(Header,16);
				Maps.MapTotalFiles[i] = BitConverter.ToInt32(Header,20);
				byte[] ZoomLevels = new byte[3];
				Array.Copy(Header,24,ZoomLevels,0,3);
				Maps.SavedZoomLevels[i] = DecodeSavedZoomLevels(ZoomLevels);
				// IndexOf and LastIndexOf give the lowest and highest saved zoom levels. For
				// example, "-++-" gives Zoom 1 and MaxZoom 2. With no level saved, both are -1.
				Maps.Zoom[i] = Maps.SavedZoomLevels[i].IndexOf('+');
				Maps.MaxZoom[i] = Maps.SavedZoomLevels[i].LastIndexOf('+');
				// The tile record starts 11 bytes after the offset of tile 0, with its code.
				byte[] Offset = new byte[8];
				fs.Read(Offset,0,8);
				fs.Position = BitConverter.ToInt64(Offset,0)+11;
				byte[] Code = new byte[40];
				fs.Read(Code,0,40);
				Maps.SW[i] = new COORD();
				Maps.NE[i] = new COORD();
				// The code is read as 40 ASCII characters. If decoding fails, the result is
				// ignored and SW and NE keep their default values.
				DecodeFileCode(Encoding.ASCII.GetString(Code,0,40),ref Maps.SW[i],ref Maps.NE[i]);
				Maps.Calibration[i] = new COORD(Convert.ToString(rk.GetValue(MapFiles[i],"")),Interface.provider);
			}
			rk.Close();
			return true;
		}

		//-------------------------------- IN MOTION -----------------------------------------

		private void GpsTimer_Tick(object sender, System.EventArgs e)
		{
			// The tick does nothing while the screen is being rebuilt or the GPS device is closed.
			if(Interface.RefreshingScreen) return;
			if(!Gps.Device.Opened) return;
			Gps.Read(); // Read GPS stream
			// Moving is cleared every tick and is set again only when a new position arrives at a
			// speed of at least 3.
			Interface.Moving = false;
			// Read position
			if(Gps.Data.valid)
			{
				Interface.NaviCoord = new COORD(Gps.Data.latitude,Gps.Data.longitude);
				if(Interface.PackedPositionBug) // Fix for MiO A701 yield incorrect NMEA position
				{
					// Latitude
					double TotalLatitude = Interface.NaviCoord.Latitude;
					// Treats each value as DDDMM.mmm and rebuilds decimal degrees, keeping the
					// sign. For example, 4530.5 becomes 45 degrees plus 30.5/60, which is
					// 45.508333.
					int Sgn = Math.Sign(TotalLatitude);
					TotalLatitude = Math.Abs(TotalLatitude);
					int TotalDegree = (int)(TotalLatitude/100);
					double OnlyMinutes = TotalLatitude-TotalDegree*100;
					TotalLatitude = TotalDegree+OnlyMinutes/60;
					Interface.NaviCoord.Latitude = TotalLatitude*Sgn;
					// Longitude
					TotalLatitude = Interface.NaviCoord.Longitude;
					Sgn = Math.Sign(TotalLatitude);
					TotalLatitude = Math.Abs(TotalLatitude);
					TotalDegree = (int)(TotalLatitude/100);
					OnlyMinutes = TotalLatitude-TotalDegree*100;
					TotalLatitude = TotalDegree+OnlyMinutes/60;
					Interface.NaviCoord.Longitude = TotalLatitude*Sgn;
				}
				Interface.ObsoleteNaviCoord = false;
				// A redraw only happens when the position differs from the last one.
				// CannotConnectTicks is reset to 0 here, which restarts the lost-signal timer.
				if(Interface.NaviCoord!=Interface.OldNaviCoord)
				{
					Interface.OldNaviCoord = new COORD(Interface.NaviCoord);
					if(Gps.Data.speed>=3) Interface.Moving = true;
					Interface.CannotConnectTicks = 0;
					// A pending calibration request starts CalibrationTimer once, on the first new
					// fix after the request.
					if(Interface.NeedCalibration==CALIBRATION.SET)
					{
						Interface.NeedCalibration = CALIBRATION.NONE;
						CalibrationTimer.Enabled = true;
					}
					DrawMap();
				}
			}
			else
			{
				// No valid position, might be lost signal?
				Interface.ObsoleteNaviCoord = true;
				// Zero means the lost-signal start has not been recorded yet. The first invalid
				// tick stores the current tick count.
				if(Interface.CannotConnectTicks==0) Interface.CannotConnectTicks = Environment.TickCount;
				// After 900000 ms, which is 15 minutes, without a new position, the GPS is closed
				// and GpsTimer stops. Polling then ends until something restarts it.
				if(Environment.TickCount-Interface.CannotConnectTicks>15*60*1000)
				{
					// 15 minutes of lose signal, the shutdown GPS
					Interface.FreeNaviCoord = true;
					Interface.OldNaviCoord = new COORD(Interface.NaviCoord);
					if(Gps.Device.Opened)
					{
						GpsTimer.Enabled = false;
						Gps.Close();
					}
				}
				DrawMap();
			}
		}

		/// <summary>
		/// Removes the sign first and turns it into N/S or E/W, so the parts below always work on a
		/// non-negative value. Returns "" if the style matches none of the three branches. For
		/// example, 45.508333 as a latitude gives "45.508333° N" in SHORT, "45° 30.5000' N" in
		/// MEDIUM and "45° 30' 30.00\" N" in LONG.
		/// </summary>
		string ConvertCoordinateToText(double value, COORDINATE_TYPE type)
		{
			string Result = "";
			string Notation;
			if(value>=0)
			{
				if(type==COORDINATE_TYPE.LATITUDE) Notation = "N";
				else Notation = "E";
			}
			else
			{
				value = -value;
				if(type==COORDINATE_TYPE.LATITUDE) Notation = "S";
				else Notation = "W";
			}
			if(Interface.CoordinatesStyle==COORDINATES_STYLE.SHORT) // IMP!: AA.BBBBBB (6 beta digits)
			{
				Result = value.ToString("0.000000",CultureInfo.InvariantCulture)+"° "+Notation;
			}
			if(Interface.CoordinatesStyle==COORDINATES_STYLE.MEDIUM) // IMP!: AA° BB.BBBB (4 beta digits)
			{
				double degrees_medium = 0;
				double minutes_medium = 0;
				double seconds_medium = 0;
				ConvertCoordinateToDegMinSec(value,ref degrees_medium,ref minutes_medium,ref seconds_medium);
				// The seconds are folded back into decimal minutes: 30 + 29.9988/60 = 30.49998,
				// which prints as 30.5000.
				minutes_medium = minutes_medium + seconds_medium/60;
				Result = ((int)degrees_medium) + "° " + minutes_medium.ToString("00.0000",CultureInfo.InvariantCulture) + "' " + Notation;
			}
			if(Interface.CoordinatesStyle==COORDINATES_STYLE.LONG) // IMP!: AA° BB' CC.CC"
			{
				double degrees_long = 0;
				double minutes_long = 0;
				double seconds_long = 0;
				ConvertCoordinateToDegMinSec(value,ref degrees_long,ref minutes_long,ref seconds_long);
				Result = ((int)degrees_long) + "° "+((int)minutes_long).ToString("00",CultureInfo.InvariantCulture) + "' " + seconds_long.ToString("0.00",CultureInfo.InvariantCulture)+ "\" " + Notation;
			}
			return Result;
		}

		/// <summary>
		/// Expects a non-negative value, which ConvertCoordinateToText ensures. For example,
		/// 45.508333 gives 45 degrees, 30 minutes and about 29.9988 seconds.
		/// </summary>
		void ConvertCoordinateToDegMinSec(double value, ref double degrees, ref double minutes, ref double seconds)
		{
			degrees = Math.Floor(value);
			value = (value-degrees)*60; // Minutes
			minutes = Math.Floor(value);
			seconds = (value-minutes)*60; // Seconds
		}

		//-------------------------------- ON FLOOR -----------------------------------------

		bool ConnectedToPower()
		{
			BatteryPowerStatus status = new BatteryPowerStatus();
			// Passing true asks for fresh status from the driver instead of cached values. An
			// ACLineStatus of 1 means external power is on.
			GetSystemPowerStatusEx(status,true);
			return status.ACLineStatus==1;
		}
		bool SwitchedOn()
		{
			// built a buffer
			byte[] buffer = new byte[100];
			uint flags;
			// The buffer receives the power state name, which is not used. Only the flag bits are
			// tested.
			GetSystemPowerState(buffer, buffer.Length, out flags);
			return (flags&POWER_STATE_ON)!=0;
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Just in case of last canceled entry
			if(Interface._inputName==" " || Interface._inputCoord.Latitude==-200)
			{
				e.Cancel = true;
				return;
			}
			// A start that never finished (no map, or an error) has nothing to save or close.
			if(!Interface.Running) return;
			Interface.Running = false;
			SaveRegistry();
			GpsTimer.Enabled = false;
			if(Gps.Device.Opened) Gps.Close();
			// These run after SaveRegistry and after the GPS is closed. The DirectX objects are
			// disposed only when DX reported itself available.
			Interface.Canvas.Dispose();
			Interface.Screen.Dispose();
			if(DX.Available)
			{
				DX.Canvas.Dispose();
				DX.Screen.Dispose();
				DX.Sprite.Dispose();
				DX.VertexBuf.Dispose();
			}
			for(int i=0;i<Maps.TotalCachedMaps;i++) Maps.CachedMaps[i].Dispose();
			Maps.TotalCachedMaps = 0;
			// Setting Position on each stream finds a stream that throws. Handle then indexes that
			// stream, which is reopened, and the pass starts over. The final loop runs only once
			// every stream has taken a position reset.
			while(true)
			{
				int Handle = 0;
				// This hack fixes the bug in some GPS after lost signal when the software go out or not...
				try
				{
					foreach(System.IO.FileStream fs in Maps.FileStreams)
					{
						fs.Position = 0; // Reset Handle
						Handle++;
					}
				}
				catch(Exception)
				{
					Maps.FileStreams[Handle] = File.OpenRead(Maps.Files[Handle]);
					continue; // Do again
				}
				break;
			}
			foreach(System.IO.FileStream fs in Maps.FileStreams) fs.Close();
		}

		//-------------------------------- REGISTRY -----------------------------------------

		private void LoadRegistry()
		{
			// Numbers are saved as invariant-culture strings and parsed back with
			// Interface.provider. Each default applies when a value is missing.
			RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Interface.RegistryKey);
			Interface.MapType = Convert.ToInt32(key.GetValue("MapType","0"));
			double POILat = Convert.ToDouble(key.GetValue("POILatitude","36"),Interface.provider);
			double POILon = Convert.ToDouble(key.GetValue("POILongitude","0"),Interface.provider);
			Interface.NaviCoord = new COORD(POILat,POILon);
			Interface.Zoom = Convert.ToInt32(key.GetValue("Zoom","19"));
			RotatingMapMI.Checked = Convert.ToBoolean(key.GetValue("RotatingMapCB","true"));
			Interface.CoordinatesStyle = (COORDINATES_STYLE)Enum.ToObject(typeof(COORDINATES_STYLE),Convert.ToInt32(key.GetValue("CoordinatesStyle","0")));
			DisplayMapBordersMI.Checked = Convert.ToBoolean(key.GetValue("DisplayMapBordersMI","true"));
			ZoomX2MI.Checked = Convert.ToBoolean(key.GetValue("ZoomX2MI","false"));
			DisplayPOINamesMI.Checked = Convert.ToBoolean(key.GetValue("DisplayPOINamesMI","true"));
			string LatText = Convert.ToString(key.GetValue("LatText","N"));
			string LonText = Convert.ToString(key.GetValue("LonText","E"));
			Interface.MeasureUnits = (UNITS)Enum.ToObject(typeof(UNITS),Convert.ToInt32(key.GetValue("MeasureUnits","0")));
			key.Close();
			// Changing text in labels for latitude/longitude
			ShortLatLabel.Text = ShortLatLabel.Text.Substring(0,1)+LatText;
			ShortLonLabel.Text = ShortLonLabel.Text.Substring(0,1)+LonText;
			MediumLatLabel.Text = MediumLatLabel.Text.Substring(0,1)+LatText;
			MediumLonLabel.Text = MediumLonLabel.Text.Substring(0,1)+LonText;
			LongLatLabel.Text = LongLatLabel.Text.Substring(0,1)+LatText;
			LongLonLabel.Text = LongLonLabel.Text.Substring(0,1)+LonText;
		}
		private void SaveRegistry()
		{
			RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Interface.RegistryKey);
			key.SetValue("MapType",Interface.MapType.ToString("D",CultureInfo.InvariantCulture));
			key.SetValue("POILatitude",Interface.NaviCoord.Latitude.ToString("G",CultureInfo.InvariantCulture));
			key.SetValue("POILongitude",Interface.NaviCoord.Longitude.ToString("G",CultureInfo.InvariantCulture));
			key.SetValue("Zoom",Interface.Zoom.ToString("D",CultureInfo.InvariantCulture));
			key.SetValue("RotatingMapCB",RotatingMapMI.Checked);
			key.SetValue("CoordinatesStyle",(int)Interface.CoordinatesStyle);
			key.SetValue("DisplayMapBordersMI",DisplayMapBordersMI.Checked);
			key.SetValue("ZoomX2MI",ZoomX2MI.Checked);
			key.SetValue("DisplayPOINamesMI",DisplayPOINamesMI.Checked);
			// Substring(1,1) needs labels of at least two characters. LoadRegistry makes sure of
			// this for any one-letter value it restores.
			key.SetValue("LatText",ShortLatLabel.Text.Substring(1,1));
			key.SetValue("LonText",ShortLonLabel.Text.Substring(1,1));
			key.SetValue("MeasureUnits",(int)Interface.MeasureUnits);
			key.Close();
		}

		//-------------------------------- REFRESH AND SCREEN -----------------------------------------

		private void MainForm_Resize(object sender, System.EventArgs e)
		{
			// Redraws only when the screen setup succeeds after a resize. Before start-up has
			// finished, resizes are ignored.
			if(Interface.Running)
				if(InitializeScreen()) DrawMap();
		}

		private void WakeupTimer_Tick(object sender, System.EventArgs e)
		{
			// When the system reports that it is off, nothing happens. Otherwise the on state is
			// forced again on every tick.
			if(!SwitchedOn()) return;
			SetSystemPowerState(null,POWER_STATE_ON,POWER_FORCE);
		}

		private string GetDeviceHardwareName()
		{
			try
			{
				byte[] buf = new byte[256];
				string OemInfo = "";
				string Platform = "";
				// The buffer holds up to 128 UTF-16 characters. The text is cut at the first NUL
				// character.
				if (SystemParametersInfo(257,256,buf,0)!=0) // SPI_GETOEMINFO
				{
					Encoding Unicode = new UnicodeEncoding();
					OemInfo = Unicode.GetString(buf,0,256);
					OemInfo = OemInfo.Substring(0,OemInfo.IndexOf("\0"));
				}
				if (SystemParametersInfo(258,256,buf,0)!=0) // SPI_GETPLATFORMTYPE
				{
					Encoding Unicode = new UnicodeEncoding();
					Platform = Unicode.GetString(buf,0,256);
					Platform = Platform.Substring(0,Platform.IndexOf("\0"));
				}
				// Only the platform string is returned. Any exception gives "<Unknown platform>"
				// instead.
				return Platform;
			}
			catch{}
			return "<Unknown platform>";
		}

		/// <summary>
		/// Rotates p about the origin by -a radians and truncates toward zero. For example, (10,0)
		/// with a = π/2 gives (0,-10).
		/// </summary>
		Point RotatePoint(Point p, double a)
		{
			Point z = new Point();
			double sine   = Math.Sin(-a);
			double cosine = Math.Cos(-a);
			z.X = (int)((p.X * cosine) - (p.Y * sine));
			z.Y = (int)((p.Y * cosine) + (p.X * sine));
			return z;
		}

		double DegreeToRadian(double angle)
		{
			// 57.2957795 is 180/π, the number of degrees in one radian.
			return angle/57.2957795;
		}

		double RadianToDegree(double angle)
		{
			return angle*57.2957795;
		}

		/// <summary>
		/// Reads the three bytes least significant bit first, adding '+' for each set bit and '-'
		/// for each clear bit. The first 20 of the 24 flags are kept. For example, a first byte of
		/// 0x06 gives "-++-" followed by dashes.
		/// </summary>
		string DecodeSavedZoomLevels(byte[] buf)
		{
			string Result = "";
			for(int h=0;h<3;h++)
				for(int v=0;v<8;v++)
					if((buf[h]&1<<v)!=0) Result = Result+"+"; else Result = Result+"-";
			return Result.Substring(0,20);
		}
		bool DecodeFileCode(string code, ref COORD SW, ref COORD NE)
		{
			try
			{
				// The 40 characters split into fields of 2, 9, 9, 2, 9 and 9 digits, parsed with
				// the current culture. Each coordinate subtracts ones computed before it, so the
				// order NE latitude, NE longitude, SW longitude, SW latitude must stay.
				string Str1 = code.Substring(0,2);
				string Str2 = code.Substring(2,9);
				string Str3 = code.Substring(11,9);
				string Str4 = code.Substring(20,2);
				string Str5 = code.Substring(22,9);
				string Str6 = code.Substring(31,9);
				double N1 = Convert.ToDouble(Str1);
				double N4 = Convert.ToDouble(Str4);
				double N2 = Convert.ToDouble(Str2);
				double N3 = Convert.ToDouble(Str3);
				double N5 = Convert.ToDouble(Str5);
				double N6 = Convert.ToDouble(Str6);
				double NELat = N6/1000000-N4;
				double NELon = N5/1000000-NELat-N1;
				double SWLon = N3/1000000-NELon-N4;
				double SWLat = N2/1000000-SWLon-N1;
				// SW and NE are only written after every field has parsed. A failure therefore
				// leaves both unchanged and returns false.
				SW.Latitude = SWLat-100;
				SW.Longitude = SWLon-200;
				NE.Latitude = NELat-100;
				NE.Longitude = NELon-200;
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Places map mi relative to the screen centre, which is the current position. A value of
		/// -1 passed in relativeY turns off the visibility checks. A value of -1 passed in
		/// relativeX turns off the in-map offset and check, and relativeX then comes back as -1.
		/// Returns false when checks are on and the image or the position falls outside.
		/// </summary>
		bool GetMapScreenCoords(int mi, COORD MapsNE, COORD MapsSW, ref double relativeX, ref double relativeY, ref Point coordNE, ref Point coordSW)
		{
			// if getting coords relativeX and relativeY are -1 (not needed)
			bool Arx = true;
			bool Ary = true;
			if(relativeX==-1) Arx = false;
			if(relativeY==-1) Ary = false;
			int SideX = Interface.ScreenSize.Width/2;
			int SideY = Interface.ScreenSize.Height/2;
			double a = Interface.NaviCoord.Longitude;
			// Mercator projection: y = ln(tan(45° + latitude/2))
			double f = Math.PI/4+DegreeToRadian(Interface.NaviCoord.Latitude)/2;
			double CalibrationLat = Maps.Calibration[mi].Latitude;
			double CalibrationLon = Maps.Calibration[mi].Longitude;
			// Bring the map longitudes into the range around the current position (crossing 180 degrees)
			double u = MapsNE.Longitude-CalibrationLon;
			double v = MapsSW.Longitude-CalibrationLon;
			// When NE comes before SW, the map spans ±180 degrees, so NE is moved up by 360.
			if(u<v) u += 360;
			double d = u-a+v-a;
			// d is twice the distance from the map's middle to the current longitude. If a
			// 360-degree shift brings the map closer, both edges move. For example, with a = -179
			// and edges at 178 and 182, d = 718, so the edges become -182 and -178.
			if(Math.Abs(d)>Math.Abs(d-720)) {u -= 360; v -= 360;}
			if(Math.Abs(d)>Math.Abs(d+720)) {u += 360; v += 360;}
			// Pixels per degree of longitude
			double b = Maps.ImageWidth[mi]/(u-v);
			double c = b*a;
			double w = b*v;
			// relativeX is the pixel distance from the west edge of the image to the current
			// position. Negating it gives the west edge's screen offset from the centre.
			relativeX = c-w;
			coordSW.X = (int)(-relativeX);
			if(Ary && coordSW.X>SideX) return false;
			coordNE.X = coordSW.X+Maps.ImageWidth[mi];
			if(Ary && coordNE.X<-SideX) return false;
			if(Arx)
			{
				// Removes half of the margin between image and map width, using integer division.
				// The position must then fall inside 0 to MapWidth-1.
				relativeX = relativeX-(Maps.ImageWidth[mi]-Maps.MapWidth[mi])/2;
				if(Ary && (relativeX<0 || relativeX>=Maps.MapWidth[mi])) return false;
			}
			else relativeX = -1;
			// Get final (x,y) from latitude
			double MercatorAngleAtNE = Math.PI/4+DegreeToRadian(MapsNE.Latitude-CalibrationLat)/2;
			double MercatorAngleAtSW = Math.PI/4+DegreeToRadian(MapsSW.Latitude-CalibrationLat)/2;
			// s is pixels per Mercator unit across the image height. relativeY is the current
			// latitude's Mercator value above the SW edge. The map latitudes are shifted by the
			// calibration, but the current latitude in f is not.
			double s = Maps.ImageHeight[mi]/Math.Log(Math.Tan(MercatorAngleAtNE)/Math.Tan(MercatorAngleAtSW));
			double b2 = s*Math.Log(Math.Tan(f));
			double c2 = s*Math.Log(Math.Tan(MercatorAngleAtSW));
			relativeY = b2-c2;
			coordSW.Y = (int)(-relativeY);
			if(Ary && coordSW.Y>SideY) return false;
			// NE.Y is the SW edge plus the image height, so Y grows toward the north in this
			// frame.
			coordNE.Y = coordSW.Y+Maps.ImageHeight[mi];
			if(Ary && coordNE.Y<-SideY) return false;
			if(Arx)
			{
				relativeY = relativeY-(Maps.ImageHeight[mi]-Maps.MapHeight[mi])/2;
				if(Ary && (relativeY<0 || relativeY>=Maps.MapHeight[mi])) return false;
			}
			else relativeY = -1;
			// Exit ok
			return true;
		}

	}
}
