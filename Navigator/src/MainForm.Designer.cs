namespace Navigator
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Windows.Forms;
	using System.Threading;
	using Microsoft.WindowsMobile.DirectX;
	using Microsoft.WindowsMobile.DirectX.Direct3D;
	using Microsoft.WindowsCE.Forms;

	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Menus and input panels start hidden; KeyPreview gives the form keys first.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.GpsTimer = new System.Windows.Forms.Timer();
			this.EnterKeyTimer = new System.Windows.Forms.Timer();
			this.WakeupTimer = new System.Windows.Forms.Timer();
			this.MouseDownTimer = new System.Windows.Forms.Timer();
			this.SplashScreenHigh = new System.Windows.Forms.PictureBox();
			this.InitializeTimer = new System.Windows.Forms.Timer();
			this.SplashScreenWide = new System.Windows.Forms.PictureBox();
			this.ScrollTimer = new System.Windows.Forms.Timer();
			this.F2KeyTimer = new System.Windows.Forms.Timer();
			this.F1KeyTimer = new System.Windows.Forms.Timer();
			this.InputCoordinatesPanel = new System.Windows.Forms.Panel();
			this.LongCoordinatesPanel = new System.Windows.Forms.Panel();
			this.LongLonLabel = new System.Windows.Forms.Label();
			this.LonSecTextBox = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.LonMinTextBox = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.LongLatLabel = new System.Windows.Forms.Label();
			this.LatSecTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.LatMinTextBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.LonDegTextBox = new System.Windows.Forms.TextBox();
			this.LatDegTextBox = new System.Windows.Forms.TextBox();
			this.MediumCoordinatesPanel = new System.Windows.Forms.Panel();
			this.MediumLonLabel = new System.Windows.Forms.Label();
			this.LonMinMTextBox = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.MediumLatLabel = new System.Windows.Forms.Label();
			this.LatMinMTextBox = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.LonDegMTextBox = new System.Windows.Forms.TextBox();
			this.LatDegMTextBox = new System.Windows.Forms.TextBox();
			this.ShortCoordinatesPanel = new System.Windows.Forms.Panel();
			this.ShortLonLabel = new System.Windows.Forms.Label();
			this.ShortLatLabel = new System.Windows.Forms.Label();
			this.LonTextBox = new System.Windows.Forms.TextBox();
			this.LatTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.CommandsMenuPanel = new System.Windows.Forms.Panel();
			this.CalibrateMapMI = new System.Windows.Forms.LinkLabel();
			this.BackCommandsMI = new System.Windows.Forms.LinkLabel();
			this.ExitMI = new System.Windows.Forms.LinkLabel();
			this.GotoMI = new System.Windows.Forms.LinkLabel();
			this.POIMI = new System.Windows.Forms.LinkLabel();
			this.SettingsMenuPanel = new System.Windows.Forms.Panel();
			this.MeasureUnitsMI = new System.Windows.Forms.LinkLabel();
			this.DisplayPOINamesMI = new System.Windows.Forms.CheckBox();
			this.ZoomX2MI = new System.Windows.Forms.CheckBox();
			this.BackSettingsMI = new System.Windows.Forms.LinkLabel();
			this.DisplayMapBordersMI = new System.Windows.Forms.CheckBox();
			this.RotatingMapMI = new System.Windows.Forms.CheckBox();
			this.CoordinatesSelectionMI = new System.Windows.Forms.LinkLabel();
			this.VersionLabel = new System.Windows.Forms.Label();
			this.CoordsTypeMenuPanel = new System.Windows.Forms.Panel();
			this.BackCoordTypeMI = new System.Windows.Forms.LinkLabel();
			this.ShortCoordinatesMI = new System.Windows.Forms.CheckBox();
			this.LongCoordinatesMI = new System.Windows.Forms.CheckBox();
			this.MediumCoordinatesMI = new System.Windows.Forms.CheckBox();
			this.POIMenuPanel = new System.Windows.Forms.Panel();
			this.AddPOIGroupMI = new System.Windows.Forms.LinkLabel();
			this.CheckPOIMI = new System.Windows.Forms.LinkLabel();
			this.BackPOIMI = new System.Windows.Forms.LinkLabel();
			this.GotoPOIMI = new System.Windows.Forms.LinkLabel();
			this.RenamePOIMI = new System.Windows.Forms.LinkLabel();
			this.DeletePOIMI = new System.Windows.Forms.LinkLabel();
			this.AddPOIMI = new System.Windows.Forms.LinkLabel();
			this.POITree = new System.Windows.Forms.TreeView();
			this.InputNamePanel = new System.Windows.Forms.Panel();
			this.NameTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.CalibrationTimer = new System.Windows.Forms.Timer();
			this.UnitsPanel = new System.Windows.Forms.Panel();
			this.BackUnitsMI = new System.Windows.Forms.LinkLabel();
			this.InternationalMI = new System.Windows.Forms.CheckBox();
			this.EnglishMI = new System.Windows.Forms.CheckBox();
			this.InputCoordinatesPanel.SuspendLayout();
			this.LongCoordinatesPanel.SuspendLayout();
			this.MediumCoordinatesPanel.SuspendLayout();
			this.ShortCoordinatesPanel.SuspendLayout();
			this.CommandsMenuPanel.SuspendLayout();
			this.SettingsMenuPanel.SuspendLayout();
			this.CoordsTypeMenuPanel.SuspendLayout();
			this.POIMenuPanel.SuspendLayout();
			this.InputNamePanel.SuspendLayout();
			this.UnitsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// GpsTimer
			// 
			this.GpsTimer.Tick += new System.EventHandler(this.GpsTimer_Tick);
			// 
			// EnterKeyTimer
			// 
			this.EnterKeyTimer.Interval = 800;
			this.EnterKeyTimer.Tick += new System.EventHandler(this.EnterKeyTimer_Tick);
			// 
			// WakeupTimer
			// 
			this.WakeupTimer.Enabled = true;
			this.WakeupTimer.Interval = 10000;
			this.WakeupTimer.Tick += new System.EventHandler(this.WakeupTimer_Tick);
			// 
			// MouseDownTimer
			// 
			this.MouseDownTimer.Interval = 1200;
			this.MouseDownTimer.Tick += new System.EventHandler(this.MouseDownTimer_Tick);
			// 
			// SplashScreenHigh
			// 
			this.SplashScreenHigh.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SplashScreenHigh.Image = ((System.Drawing.Image)(resources.GetObject("SplashScreenHigh.Image")));
			this.SplashScreenHigh.Location = new System.Drawing.Point(0, 0);
			this.SplashScreenHigh.Name = "SplashScreenHigh";
			this.SplashScreenHigh.Size = new System.Drawing.Size(240, 294);
			this.SplashScreenHigh.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.SplashScreenHigh.Visible = false;
			// 
			// InitializeTimer
			// 
			this.InitializeTimer.Interval = 1;
			this.InitializeTimer.Tick += new System.EventHandler(this.InitializeTimer_Tick);
			// 
			// SplashScreenWide
			// 
			this.SplashScreenWide.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SplashScreenWide.Image = ((System.Drawing.Image)(resources.GetObject("SplashScreenWide.Image")));
			this.SplashScreenWide.Location = new System.Drawing.Point(0, 0);
			this.SplashScreenWide.Name = "SplashScreenWide";
			this.SplashScreenWide.Size = new System.Drawing.Size(240, 294);
			this.SplashScreenWide.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.SplashScreenWide.Visible = false;
			// 
			// ScrollTimer
			// 
			this.ScrollTimer.Tick += new System.EventHandler(this.ScrollTimer_Tick);
			// 
			// F2KeyTimer
			// 
			this.F2KeyTimer.Interval = 800;
			this.F2KeyTimer.Tick += new System.EventHandler(this.F2KeyTimer_Tick);
			// 
			// F1KeyTimer
			// 
			this.F1KeyTimer.Interval = 800;
			this.F1KeyTimer.Tick += new System.EventHandler(this.F1KeyTimer_Tick);
			// 
			// InputCoordinatesPanel
			// 
			this.InputCoordinatesPanel.Controls.Add(this.LongCoordinatesPanel);
			this.InputCoordinatesPanel.Controls.Add(this.MediumCoordinatesPanel);
			this.InputCoordinatesPanel.Controls.Add(this.ShortCoordinatesPanel);
			this.InputCoordinatesPanel.Controls.Add(this.label3);
			this.InputCoordinatesPanel.Controls.Add(this.label2);
			this.InputCoordinatesPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.InputCoordinatesPanel.Location = new System.Drawing.Point(0, 0);
			this.InputCoordinatesPanel.Name = "InputCoordinatesPanel";
			this.InputCoordinatesPanel.Size = new System.Drawing.Size(240, 63);
			this.InputCoordinatesPanel.Visible = false;
			// 
			// LongCoordinatesPanel
			// 
			this.LongCoordinatesPanel.Controls.Add(this.LongLonLabel);
			this.LongCoordinatesPanel.Controls.Add(this.LonSecTextBox);
			this.LongCoordinatesPanel.Controls.Add(this.label7);
			this.LongCoordinatesPanel.Controls.Add(this.LonMinTextBox);
			this.LongCoordinatesPanel.Controls.Add(this.label8);
			this.LongCoordinatesPanel.Controls.Add(this.LongLatLabel);
			this.LongCoordinatesPanel.Controls.Add(this.LatSecTextBox);
			this.LongCoordinatesPanel.Controls.Add(this.label1);
			this.LongCoordinatesPanel.Controls.Add(this.LatMinTextBox);
			this.LongCoordinatesPanel.Controls.Add(this.label5);
			this.LongCoordinatesPanel.Controls.Add(this.LonDegTextBox);
			this.LongCoordinatesPanel.Controls.Add(this.LatDegTextBox);
			this.LongCoordinatesPanel.Location = new System.Drawing.Point(76, 8);
			this.LongCoordinatesPanel.Name = "LongCoordinatesPanel";
			this.LongCoordinatesPanel.Size = new System.Drawing.Size(158, 55);
			// 
			// LongLonLabel
			// 
			this.LongLonLabel.Location = new System.Drawing.Point(125, 28);
			this.LongLonLabel.Name = "LongLonLabel";
			this.LongLonLabel.Size = new System.Drawing.Size(24, 20);
			this.LongLonLabel.Text = "\"E";
			// 
			// LonSecTextBox
			// 
			this.LonSecTextBox.Location = new System.Drawing.Point(85, 27);
			this.LonSecTextBox.Name = "LonSecTextBox";
			this.LonSecTextBox.Size = new System.Drawing.Size(38, 21);
			this.LonSecTextBox.TabIndex = 17;
			this.LonSecTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesFinalTextBox_KeyPress);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(72, 28);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(11, 20);
			this.label7.Text = "\'";
			// 
			// LonMinTextBox
			// 
			this.LonMinTextBox.Location = new System.Drawing.Point(47, 27);
			this.LonMinTextBox.Name = "LonMinTextBox";
			this.LonMinTextBox.Size = new System.Drawing.Size(23, 21);
			this.LonMinTextBox.TabIndex = 16;
			this.LonMinTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesTextBox_KeyPress);
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(34, 27);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(11, 20);
			this.label8.Text = "°";
			// 
			// LongLatLabel
			// 
			this.LongLatLabel.Location = new System.Drawing.Point(125, 1);
			this.LongLatLabel.Name = "LongLatLabel";
			this.LongLatLabel.Size = new System.Drawing.Size(24, 20);
			this.LongLatLabel.Text = "\"N";
			// 
			// LatSecTextBox
			// 
			this.LatSecTextBox.Location = new System.Drawing.Point(85, 0);
			this.LatSecTextBox.Name = "LatSecTextBox";
			this.LatSecTextBox.Size = new System.Drawing.Size(38, 21);
			this.LatSecTextBox.TabIndex = 11;
			this.LatSecTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesTextBox_KeyPress);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(72, 1);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(11, 20);
			this.label1.Text = "\'";
			// 
			// LatMinTextBox
			// 
			this.LatMinTextBox.Location = new System.Drawing.Point(47, 0);
			this.LatMinTextBox.Name = "LatMinTextBox";
			this.LatMinTextBox.Size = new System.Drawing.Size(23, 21);
			this.LatMinTextBox.TabIndex = 7;
			this.LatMinTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesTextBox_KeyPress);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(34, 0);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(11, 20);
			this.label5.Text = "°";
			// 
			// LonDegTextBox
			// 
			this.LonDegTextBox.Location = new System.Drawing.Point(0, 27);
			this.LonDegTextBox.Name = "LonDegTextBox";
			this.LonDegTextBox.Size = new System.Drawing.Size(32, 21);
			this.LonDegTextBox.TabIndex = 4;
			this.LonDegTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesTextBox_KeyPress);
			// 
			// LatDegTextBox
			// 
			this.LatDegTextBox.Location = new System.Drawing.Point(0, 0);
			this.LatDegTextBox.Name = "LatDegTextBox";
			this.LatDegTextBox.Size = new System.Drawing.Size(32, 21);
			this.LatDegTextBox.TabIndex = 3;
			this.LatDegTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesTextBox_KeyPress);
			// 
			// MediumCoordinatesPanel
			// 
			this.MediumCoordinatesPanel.Controls.Add(this.MediumLonLabel);
			this.MediumCoordinatesPanel.Controls.Add(this.LonMinMTextBox);
			this.MediumCoordinatesPanel.Controls.Add(this.label11);
			this.MediumCoordinatesPanel.Controls.Add(this.MediumLatLabel);
			this.MediumCoordinatesPanel.Controls.Add(this.LatMinMTextBox);
			this.MediumCoordinatesPanel.Controls.Add(this.label14);
			this.MediumCoordinatesPanel.Controls.Add(this.LonDegMTextBox);
			this.MediumCoordinatesPanel.Controls.Add(this.LatDegMTextBox);
			this.MediumCoordinatesPanel.Location = new System.Drawing.Point(76, 8);
			this.MediumCoordinatesPanel.Name = "MediumCoordinatesPanel";
			this.MediumCoordinatesPanel.Size = new System.Drawing.Size(134, 55);
			// 
			// MediumLonLabel
			// 
			this.MediumLonLabel.Location = new System.Drawing.Point(105, 28);
			this.MediumLonLabel.Name = "MediumLonLabel";
			this.MediumLonLabel.Size = new System.Drawing.Size(23, 20);
			this.MediumLonLabel.Text = "\'E";
			// 
			// LonMinMTextBox
			// 
			this.LonMinMTextBox.Location = new System.Drawing.Point(47, 27);
			this.LonMinMTextBox.Name = "LonMinMTextBox";
			this.LonMinMTextBox.Size = new System.Drawing.Size(52, 21);
			this.LonMinMTextBox.TabIndex = 16;
			this.LonMinMTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesFinalTextBox_KeyPress);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(34, 27);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(11, 20);
			this.label11.Text = "°";
			// 
			// MediumLatLabel
			// 
			this.MediumLatLabel.Location = new System.Drawing.Point(105, 1);
			this.MediumLatLabel.Name = "MediumLatLabel";
			this.MediumLatLabel.Size = new System.Drawing.Size(23, 20);
			this.MediumLatLabel.Text = "\'N";
			// 
			// LatMinMTextBox
			// 
			this.LatMinMTextBox.Location = new System.Drawing.Point(47, 0);
			this.LatMinMTextBox.Name = "LatMinMTextBox";
			this.LatMinMTextBox.Size = new System.Drawing.Size(52, 21);
			this.LatMinMTextBox.TabIndex = 7;
			this.LatMinMTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesTextBox_KeyPress);
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(34, 0);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(11, 20);
			this.label14.Text = "°";
			// 
			// LonDegMTextBox
			// 
			this.LonDegMTextBox.Location = new System.Drawing.Point(0, 27);
			this.LonDegMTextBox.Name = "LonDegMTextBox";
			this.LonDegMTextBox.Size = new System.Drawing.Size(32, 21);
			this.LonDegMTextBox.TabIndex = 4;
			this.LonDegMTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesTextBox_KeyPress);
			// 
			// LatDegMTextBox
			// 
			this.LatDegMTextBox.Location = new System.Drawing.Point(0, 0);
			this.LatDegMTextBox.Name = "LatDegMTextBox";
			this.LatDegMTextBox.Size = new System.Drawing.Size(32, 21);
			this.LatDegMTextBox.TabIndex = 3;
			this.LatDegMTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesTextBox_KeyPress);
			// 
			// ShortCoordinatesPanel
			// 
			this.ShortCoordinatesPanel.Controls.Add(this.ShortLonLabel);
			this.ShortCoordinatesPanel.Controls.Add(this.ShortLatLabel);
			this.ShortCoordinatesPanel.Controls.Add(this.LonTextBox);
			this.ShortCoordinatesPanel.Controls.Add(this.LatTextBox);
			this.ShortCoordinatesPanel.Location = new System.Drawing.Point(76, 8);
			this.ShortCoordinatesPanel.Name = "ShortCoordinatesPanel";
			this.ShortCoordinatesPanel.Size = new System.Drawing.Size(110, 55);
			// 
			// ShortLonLabel
			// 
			this.ShortLonLabel.Location = new System.Drawing.Point(79, 28);
			this.ShortLonLabel.Name = "ShortLonLabel";
			this.ShortLonLabel.Size = new System.Drawing.Size(25, 20);
			this.ShortLonLabel.Text = "°E";
			// 
			// ShortLatLabel
			// 
			this.ShortLatLabel.Location = new System.Drawing.Point(79, 1);
			this.ShortLatLabel.Name = "ShortLatLabel";
			this.ShortLatLabel.Size = new System.Drawing.Size(25, 20);
			this.ShortLatLabel.Text = "°N";
			// 
			// LonTextBox
			// 
			this.LonTextBox.Location = new System.Drawing.Point(0, 27);
			this.LonTextBox.Name = "LonTextBox";
			this.LonTextBox.Size = new System.Drawing.Size(73, 21);
			this.LonTextBox.TabIndex = 4;
			this.LonTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesFinalTextBox_KeyPress);
			// 
			// LatTextBox
			// 
			this.LatTextBox.Location = new System.Drawing.Point(0, 0);
			this.LatTextBox.Name = "LatTextBox";
			this.LatTextBox.Size = new System.Drawing.Size(73, 21);
			this.LatTextBox.TabIndex = 3;
			this.LatTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputCoordinatesTextBox_KeyPress);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(4, 36);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(67, 20);
			this.label3.Text = "Longitude:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 9);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(67, 20);
			this.label2.Text = "Latitude:";
			// 
			// CommandsMenuPanel
			// 
			this.CommandsMenuPanel.Controls.Add(this.CalibrateMapMI);
			this.CommandsMenuPanel.Controls.Add(this.BackCommandsMI);
			this.CommandsMenuPanel.Controls.Add(this.ExitMI);
			this.CommandsMenuPanel.Controls.Add(this.GotoMI);
			this.CommandsMenuPanel.Controls.Add(this.POIMI);
			this.CommandsMenuPanel.Location = new System.Drawing.Point(3, 204);
			this.CommandsMenuPanel.Name = "CommandsMenuPanel";
			this.CommandsMenuPanel.Size = new System.Drawing.Size(112, 88);
			this.CommandsMenuPanel.Visible = false;
			// 
			// CalibrateMapMI
			// 
			this.CalibrateMapMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.CalibrateMapMI.ForeColor = System.Drawing.Color.Red;
			this.CalibrateMapMI.Location = new System.Drawing.Point(4, 36);
			this.CalibrateMapMI.Name = "CalibrateMapMI";
			this.CalibrateMapMI.Size = new System.Drawing.Size(104, 15);
			this.CalibrateMapMI.TabIndex = 3;
			this.CalibrateMapMI.Text = @"Map Correction";
			this.CalibrateMapMI.Click += new System.EventHandler(this.CalibrateMapMI_Click);
			this.CalibrateMapMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.CalibrateMapMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// BackCommandsMI
			// 
			this.BackCommandsMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.BackCommandsMI.ForeColor = System.Drawing.Color.Red;
			this.BackCommandsMI.Location = new System.Drawing.Point(4, 68);
			this.BackCommandsMI.Name = "BackCommandsMI";
			this.BackCommandsMI.Size = new System.Drawing.Size(104, 15);
			this.BackCommandsMI.TabIndex = 5;
			this.BackCommandsMI.Text = @"<<";
			this.BackCommandsMI.Click += new System.EventHandler(this.BackCommandsMI_Click);
			this.BackCommandsMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.BackCommandsMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// ExitMI
			// 
			this.ExitMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.ExitMI.ForeColor = System.Drawing.Color.Red;
			this.ExitMI.Location = new System.Drawing.Point(4, 52);
			this.ExitMI.Name = "ExitMI";
			this.ExitMI.Size = new System.Drawing.Size(104, 15);
			this.ExitMI.TabIndex = 4;
			this.ExitMI.Text = @"Exit";
			this.ExitMI.Click += new System.EventHandler(this.ExitMI_Click);
			this.ExitMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.ExitMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// GotoMI
			// 
			this.GotoMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.GotoMI.ForeColor = System.Drawing.Color.Red;
			this.GotoMI.Location = new System.Drawing.Point(4, 20);
			this.GotoMI.Name = "GotoMI";
			this.GotoMI.Size = new System.Drawing.Size(104, 15);
			this.GotoMI.TabIndex = 2;
			this.GotoMI.Text = @"Go to...";
			this.GotoMI.Click += new System.EventHandler(this.GotoMI_Click);
			this.GotoMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.GotoMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// POIMI
			// 
			this.POIMI.BackColor = System.Drawing.Color.White;
			this.POIMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.POIMI.ForeColor = System.Drawing.Color.Red;
			this.POIMI.Location = new System.Drawing.Point(4, 4);
			this.POIMI.Name = "POIMI";
			this.POIMI.Size = new System.Drawing.Size(104, 15);
			this.POIMI.TabIndex = 1;
			this.POIMI.Text = @"POI >>";
			this.POIMI.Click += new System.EventHandler(this.POIMI_Click);
			this.POIMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.POIMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// SettingsMenuPanel
			// 
			this.SettingsMenuPanel.Controls.Add(this.MeasureUnitsMI);
			this.SettingsMenuPanel.Controls.Add(this.DisplayPOINamesMI);
			this.SettingsMenuPanel.Controls.Add(this.ZoomX2MI);
			this.SettingsMenuPanel.Controls.Add(this.BackSettingsMI);
			this.SettingsMenuPanel.Controls.Add(this.DisplayMapBordersMI);
			this.SettingsMenuPanel.Controls.Add(this.RotatingMapMI);
			this.SettingsMenuPanel.Controls.Add(this.CoordinatesSelectionMI);
			this.SettingsMenuPanel.Location = new System.Drawing.Point(75, 172);
			this.SettingsMenuPanel.Name = "SettingsMenuPanel";
			this.SettingsMenuPanel.Size = new System.Drawing.Size(164, 120);
			this.SettingsMenuPanel.Visible = false;
			// 
			// MeasureUnitsMI
			// 
			this.MeasureUnitsMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.MeasureUnitsMI.ForeColor = System.Drawing.Color.Red;
			this.MeasureUnitsMI.Location = new System.Drawing.Point(4, 84);
			this.MeasureUnitsMI.Name = "MeasureUnitsMI";
			this.MeasureUnitsMI.Size = new System.Drawing.Size(156, 15);
			this.MeasureUnitsMI.TabIndex = 5;
			this.MeasureUnitsMI.Text = @"Measure Units >>";
			this.MeasureUnitsMI.Click += new System.EventHandler(this.MeasureUnitsMI_Click);
			this.MeasureUnitsMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.MeasureUnitsMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// DisplayPOINamesMI
			// 
			this.DisplayPOINamesMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.DisplayPOINamesMI.ForeColor = System.Drawing.Color.Red;
			this.DisplayPOINamesMI.Location = new System.Drawing.Point(4, 36);
			this.DisplayPOINamesMI.Name = "DisplayPOINamesMI";
			this.DisplayPOINamesMI.Size = new System.Drawing.Size(156, 15);
			this.DisplayPOINamesMI.TabIndex = 2;
			this.DisplayPOINamesMI.Text = @"Display POI Names";
			this.DisplayPOINamesMI.Click += new System.EventHandler(this.SimpleSettingsItem_Click);
			this.DisplayPOINamesMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.DisplayPOINamesMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// ZoomX2MI
			// 
			this.ZoomX2MI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.ZoomX2MI.ForeColor = System.Drawing.Color.Red;
			this.ZoomX2MI.Location = new System.Drawing.Point(4, 4);
			this.ZoomX2MI.Name = "ZoomX2MI";
			this.ZoomX2MI.Size = new System.Drawing.Size(156, 15);
			this.ZoomX2MI.TabIndex = 0;
			this.ZoomX2MI.Text = @"Zoom X 2";
			this.ZoomX2MI.Click += new System.EventHandler(this.SimpleSettingsItem_Click);
			this.ZoomX2MI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.ZoomX2MI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// BackSettingsMI
			// 
			this.BackSettingsMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.BackSettingsMI.ForeColor = System.Drawing.Color.Red;
			this.BackSettingsMI.Location = new System.Drawing.Point(4, 100);
			this.BackSettingsMI.Name = "BackSettingsMI";
			this.BackSettingsMI.Size = new System.Drawing.Size(156, 15);
			this.BackSettingsMI.TabIndex = 6;
			this.BackSettingsMI.Text = @"<<";
			this.BackSettingsMI.Click += new System.EventHandler(this.BackSettingsMI_Click);
			this.BackSettingsMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.BackSettingsMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// DisplayMapBordersMI
			// 
			this.DisplayMapBordersMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.DisplayMapBordersMI.ForeColor = System.Drawing.Color.Red;
			this.DisplayMapBordersMI.Location = new System.Drawing.Point(4, 52);
			this.DisplayMapBordersMI.Name = "DisplayMapBordersMI";
			this.DisplayMapBordersMI.Size = new System.Drawing.Size(156, 15);
			this.DisplayMapBordersMI.TabIndex = 3;
			this.DisplayMapBordersMI.Text = @"Display Map Borders";
			this.DisplayMapBordersMI.Click += new System.EventHandler(this.SimpleSettingsItem_Click);
			this.DisplayMapBordersMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.DisplayMapBordersMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// RotatingMapMI
			// 
			this.RotatingMapMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.RotatingMapMI.ForeColor = System.Drawing.Color.Red;
			this.RotatingMapMI.Location = new System.Drawing.Point(4, 20);
			this.RotatingMapMI.Name = "RotatingMapMI";
			this.RotatingMapMI.Size = new System.Drawing.Size(156, 15);
			this.RotatingMapMI.TabIndex = 1;
			this.RotatingMapMI.Text = @"Rotating Map";
			this.RotatingMapMI.Click += new System.EventHandler(this.SimpleSettingsItem_Click);
			this.RotatingMapMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.RotatingMapMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// CoordinatesSelectionMI
			// 
			this.CoordinatesSelectionMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.CoordinatesSelectionMI.ForeColor = System.Drawing.Color.Red;
			this.CoordinatesSelectionMI.Location = new System.Drawing.Point(4, 68);
			this.CoordinatesSelectionMI.Name = "CoordinatesSelectionMI";
			this.CoordinatesSelectionMI.Size = new System.Drawing.Size(156, 15);
			this.CoordinatesSelectionMI.TabIndex = 4;
			this.CoordinatesSelectionMI.Text = @"Coordinates Style >>";
			this.CoordinatesSelectionMI.Click += new System.EventHandler(this.CoordinatesSelectionMI_Click);
			this.CoordinatesSelectionMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.CoordinatesSelectionMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// VersionLabel
			// 
			this.VersionLabel.ForeColor = System.Drawing.Color.Red;
			this.VersionLabel.Location = new System.Drawing.Point(140, 0);
			this.VersionLabel.Name = "VersionLabel";
			this.VersionLabel.Size = new System.Drawing.Size(100, 16);
			this.VersionLabel.Text = "label4";
			this.VersionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// CoordsTypeMenuPanel
			// 
			this.CoordsTypeMenuPanel.Controls.Add(this.BackCoordTypeMI);
			this.CoordsTypeMenuPanel.Controls.Add(this.ShortCoordinatesMI);
			this.CoordsTypeMenuPanel.Controls.Add(this.LongCoordinatesMI);
			this.CoordsTypeMenuPanel.Controls.Add(this.MediumCoordinatesMI);
			this.CoordsTypeMenuPanel.Location = new System.Drawing.Point(107, 103);
			this.CoordsTypeMenuPanel.Name = "CoordsTypeMenuPanel";
			this.CoordsTypeMenuPanel.Size = new System.Drawing.Size(130, 72);
			this.CoordsTypeMenuPanel.Visible = false;
			// 
			// BackCoordTypeMI
			// 
			this.BackCoordTypeMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.BackCoordTypeMI.ForeColor = System.Drawing.Color.Red;
			this.BackCoordTypeMI.Location = new System.Drawing.Point(4, 52);
			this.BackCoordTypeMI.Name = "BackCoordTypeMI";
			this.BackCoordTypeMI.Size = new System.Drawing.Size(122, 15);
			this.BackCoordTypeMI.TabIndex = 3;
			this.BackCoordTypeMI.Text = @"<<";
			this.BackCoordTypeMI.Click += new System.EventHandler(this.BackCoordTypeMI_Click);
			this.BackCoordTypeMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.BackCoordTypeMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// ShortCoordinatesMI
			// 
			this.ShortCoordinatesMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.ShortCoordinatesMI.ForeColor = System.Drawing.Color.Red;
			this.ShortCoordinatesMI.Location = new System.Drawing.Point(4, 4);
			this.ShortCoordinatesMI.Name = "ShortCoordinatesMI";
			this.ShortCoordinatesMI.Size = new System.Drawing.Size(122, 15);
			this.ShortCoordinatesMI.TabIndex = 0;
			this.ShortCoordinatesMI.Text = @"xxx.xxxxxx°";
			this.ShortCoordinatesMI.Click += new System.EventHandler(this.CoordinatesTypeMI_Click);
			this.ShortCoordinatesMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.ShortCoordinatesMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// LongCoordinatesMI
			// 
			this.LongCoordinatesMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.LongCoordinatesMI.ForeColor = System.Drawing.Color.Red;
			this.LongCoordinatesMI.Location = new System.Drawing.Point(4, 36);
			this.LongCoordinatesMI.Name = "LongCoordinatesMI";
			this.LongCoordinatesMI.Size = new System.Drawing.Size(122, 15);
			this.LongCoordinatesMI.TabIndex = 2;
			this.LongCoordinatesMI.Text = "xxx° xx' xx.xx\"";
			this.LongCoordinatesMI.Click += new System.EventHandler(this.CoordinatesTypeMI_Click);
			this.LongCoordinatesMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.LongCoordinatesMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// MediumCoordinatesMI
			// 
			this.MediumCoordinatesMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.MediumCoordinatesMI.ForeColor = System.Drawing.Color.Red;
			this.MediumCoordinatesMI.Location = new System.Drawing.Point(4, 20);
			this.MediumCoordinatesMI.Name = "MediumCoordinatesMI";
			this.MediumCoordinatesMI.Size = new System.Drawing.Size(122, 15);
			this.MediumCoordinatesMI.TabIndex = 1;
			this.MediumCoordinatesMI.Text = "xxx° xx.xxxx'";
			this.MediumCoordinatesMI.Click += new System.EventHandler(this.CoordinatesTypeMI_Click);
			this.MediumCoordinatesMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.MediumCoordinatesMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// POIMenuPanel
			// 
			this.POIMenuPanel.Controls.Add(this.AddPOIGroupMI);
			this.POIMenuPanel.Controls.Add(this.CheckPOIMI);
			this.POIMenuPanel.Controls.Add(this.BackPOIMI);
			this.POIMenuPanel.Controls.Add(this.GotoPOIMI);
			this.POIMenuPanel.Controls.Add(this.RenamePOIMI);
			this.POIMenuPanel.Controls.Add(this.DeletePOIMI);
			this.POIMenuPanel.Controls.Add(this.AddPOIMI);
			this.POIMenuPanel.Location = new System.Drawing.Point(3, 101);
			this.POIMenuPanel.Name = "POIMenuPanel";
			this.POIMenuPanel.Size = new System.Drawing.Size(84, 120);
			this.POIMenuPanel.Visible = false;
			// 
			// AddPOIGroupMI
			// 
			this.AddPOIGroupMI.BackColor = System.Drawing.Color.White;
			this.AddPOIGroupMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.AddPOIGroupMI.ForeColor = System.Drawing.Color.Red;
			this.AddPOIGroupMI.Location = new System.Drawing.Point(4, 52);
			this.AddPOIGroupMI.Name = "AddPOIGroupMI";
			this.AddPOIGroupMI.Size = new System.Drawing.Size(76, 15);
			this.AddPOIGroupMI.TabIndex = 3;
			this.AddPOIGroupMI.Text = @"Add Group";
			this.AddPOIGroupMI.Click += new System.EventHandler(this.AddPOIGroupMI_Click);
			this.AddPOIGroupMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.AddPOIGroupMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// CheckPOIMI
			// 
			this.CheckPOIMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.CheckPOIMI.ForeColor = System.Drawing.Color.Red;
			this.CheckPOIMI.Location = new System.Drawing.Point(4, 84);
			this.CheckPOIMI.Name = "CheckPOIMI";
			this.CheckPOIMI.Size = new System.Drawing.Size(76, 15);
			this.CheckPOIMI.TabIndex = 5;
			this.CheckPOIMI.Text = @"(Un)Mark";
			this.CheckPOIMI.Click += new System.EventHandler(this.CheckPOIMI_Click);
			this.CheckPOIMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.CheckPOIMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// BackPOIMI
			// 
			this.BackPOIMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.BackPOIMI.ForeColor = System.Drawing.Color.Red;
			this.BackPOIMI.Location = new System.Drawing.Point(4, 100);
			this.BackPOIMI.Name = "BackPOIMI";
			this.BackPOIMI.Size = new System.Drawing.Size(76, 15);
			this.BackPOIMI.TabIndex = 6;
			this.BackPOIMI.Text = @"<<";
			this.BackPOIMI.Click += new System.EventHandler(this.BackPOIMI_Click);
			this.BackPOIMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.BackPOIMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// GotoPOIMI
			// 
			this.GotoPOIMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.GotoPOIMI.ForeColor = System.Drawing.Color.Red;
			this.GotoPOIMI.Location = new System.Drawing.Point(4, 68);
			this.GotoPOIMI.Name = "GotoPOIMI";
			this.GotoPOIMI.Size = new System.Drawing.Size(76, 15);
			this.GotoPOIMI.TabIndex = 4;
			this.GotoPOIMI.Text = @"Go to";
			this.GotoPOIMI.Click += new System.EventHandler(this.GotoPOIMI_Click);
			this.GotoPOIMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.GotoPOIMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// RenamePOIMI
			// 
			this.RenamePOIMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.RenamePOIMI.ForeColor = System.Drawing.Color.Red;
			this.RenamePOIMI.Location = new System.Drawing.Point(4, 36);
			this.RenamePOIMI.Name = "RenamePOIMI";
			this.RenamePOIMI.Size = new System.Drawing.Size(76, 15);
			this.RenamePOIMI.TabIndex = 2;
			this.RenamePOIMI.Text = @"Rename";
			this.RenamePOIMI.Click += new System.EventHandler(this.RenamePOIMI_Click);
			this.RenamePOIMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.RenamePOIMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// DeletePOIMI
			// 
			this.DeletePOIMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.DeletePOIMI.ForeColor = System.Drawing.Color.Red;
			this.DeletePOIMI.Location = new System.Drawing.Point(4, 20);
			this.DeletePOIMI.Name = "DeletePOIMI";
			this.DeletePOIMI.Size = new System.Drawing.Size(76, 15);
			this.DeletePOIMI.TabIndex = 1;
			this.DeletePOIMI.Text = @"Delete";
			this.DeletePOIMI.Click += new System.EventHandler(this.DeletePOIMI_Click);
			this.DeletePOIMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.DeletePOIMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// AddPOIMI
			// 
			this.AddPOIMI.BackColor = System.Drawing.Color.White;
			this.AddPOIMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.AddPOIMI.ForeColor = System.Drawing.Color.Red;
			this.AddPOIMI.Location = new System.Drawing.Point(4, 4);
			this.AddPOIMI.Name = "AddPOIMI";
			this.AddPOIMI.Size = new System.Drawing.Size(76, 15);
			this.AddPOIMI.TabIndex = 0;
			this.AddPOIMI.Text = @"Add POI";
			this.AddPOIMI.Click += new System.EventHandler(this.AddPOIMI_Click);
			this.AddPOIMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.AddPOIMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// POITree
			// 
			this.POITree.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.POITree.ForeColor = System.Drawing.Color.Black;
			this.POITree.Location = new System.Drawing.Point(46, 102);
			this.POITree.Name = "POITree";
			this.POITree.Nodes.Add(new System.Windows.Forms.TreeNode("Node3"));
			this.POITree.Nodes.Add(new System.Windows.Forms.TreeNode("Node4", new System.Windows.Forms.TreeNode[] {
			new System.Windows.Forms.TreeNode("Node0"),
			new System.Windows.Forms.TreeNode("Node1"),
			new System.Windows.Forms.TreeNode("Node2"),
			new System.Windows.Forms.TreeNode("Node3"),
			new System.Windows.Forms.TreeNode("Node4")}));
			this.POITree.Nodes.Add(new System.Windows.Forms.TreeNode("Node5"));
			this.POITree.Size = new System.Drawing.Size(121, 71);
			this.POITree.TabIndex = 10;
			this.POITree.Visible = false;
			this.POITree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.POITree_AfterCheck);
			this.POITree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.POITree_KeyDown);
			// 
			// InputNamePanel
			// 
			this.InputNamePanel.Controls.Add(this.NameTextBox);
			this.InputNamePanel.Controls.Add(this.label4);
			this.InputNamePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.InputNamePanel.Location = new System.Drawing.Point(0, 63);
			this.InputNamePanel.Name = "InputNamePanel";
			this.InputNamePanel.Size = new System.Drawing.Size(240, 38);
			this.InputNamePanel.Visible = false;
			// 
			// NameTextBox
			// 
			this.NameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.NameTextBox.Location = new System.Drawing.Point(53, 8);
			this.NameTextBox.Name = "NameTextBox";
			this.NameTextBox.Size = new System.Drawing.Size(174, 21);
			this.NameTextBox.TabIndex = 5;
			this.NameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputNameTextBox_KeyPress);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(4, 9);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(52, 20);
			this.label4.Text = "Name:";
			// 
			// CalibrationTimer
			// 
			this.CalibrationTimer.Interval = 1;
			this.CalibrationTimer.Tick += new System.EventHandler(this.CalibrationTimer_Tick);
			// 
			// UnitsPanel
			// 
			this.UnitsPanel.Controls.Add(this.BackUnitsMI);
			this.UnitsPanel.Controls.Add(this.InternationalMI);
			this.UnitsPanel.Controls.Add(this.EnglishMI);
			this.UnitsPanel.Location = new System.Drawing.Point(114, 141);
			this.UnitsPanel.Name = "UnitsPanel";
			this.UnitsPanel.Size = new System.Drawing.Size(122, 56);
			this.UnitsPanel.Visible = false;
			// 
			// BackUnitsMI
			// 
			this.BackUnitsMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.BackUnitsMI.ForeColor = System.Drawing.Color.Red;
			this.BackUnitsMI.Location = new System.Drawing.Point(4, 36);
			this.BackUnitsMI.Name = "BackUnitsMI";
			this.BackUnitsMI.Size = new System.Drawing.Size(114, 15);
			this.BackUnitsMI.TabIndex = 2;
			this.BackUnitsMI.Text = @"<<";
			this.BackUnitsMI.Click += new System.EventHandler(this.BackUnitsMI_Click);
			this.BackUnitsMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.BackUnitsMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// InternationalMI
			// 
			this.InternationalMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.InternationalMI.ForeColor = System.Drawing.Color.Red;
			this.InternationalMI.Location = new System.Drawing.Point(4, 4);
			this.InternationalMI.Name = "InternationalMI";
			this.InternationalMI.Size = new System.Drawing.Size(114, 15);
			this.InternationalMI.TabIndex = 0;
			this.InternationalMI.Text = @"International";
			this.InternationalMI.Click += new System.EventHandler(this.UnitsMI_Click);
			this.InternationalMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.InternationalMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// EnglishMI
			// 
			this.EnglishMI.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.EnglishMI.ForeColor = System.Drawing.Color.Red;
			this.EnglishMI.Location = new System.Drawing.Point(4, 20);
			this.EnglishMI.Name = "EnglishMI";
			this.EnglishMI.Size = new System.Drawing.Size(114, 15);
			this.EnglishMI.TabIndex = 1;
			this.EnglishMI.Text = @"English";
			this.EnglishMI.Click += new System.EventHandler(this.UnitsMI_Click);
			this.EnglishMI.GotFocus += new System.EventHandler(this.MenuMI_GotFocus);
			this.EnglishMI.LostFocus += new System.EventHandler(this.MenuMI_LostFocus);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Controls.Add(this.POITree);
			this.Controls.Add(this.UnitsPanel);
			this.Controls.Add(this.InputNamePanel);
			this.Controls.Add(this.POIMenuPanel);
			this.Controls.Add(this.CommandsMenuPanel);
			this.Controls.Add(this.SettingsMenuPanel);
			this.Controls.Add(this.CoordsTypeMenuPanel);
			this.Controls.Add(this.InputCoordinatesPanel);
			this.Controls.Add(this.VersionLabel);
			this.Controls.Add(this.SplashScreenHigh);
			this.Controls.Add(this.SplashScreenWide);
			this.KeyPreview = true;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.Text = " Fendevio.example";
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.InputCoordinatesPanel.ResumeLayout(false);
			this.LongCoordinatesPanel.ResumeLayout(false);
			this.MediumCoordinatesPanel.ResumeLayout(false);
			this.ShortCoordinatesPanel.ResumeLayout(false);
			this.CommandsMenuPanel.ResumeLayout(false);
			this.SettingsMenuPanel.ResumeLayout(false);
			this.CoordsTypeMenuPanel.ResumeLayout(false);
			this.POIMenuPanel.ResumeLayout(false);
			this.InputNamePanel.ResumeLayout(false);
			this.UnitsPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
