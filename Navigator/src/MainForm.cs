/*
 * Declares the main navigator form's power-management constants, its native coredll entry points,
 * and the designer-created controls and timers, and releases the form's component container on
 * disposal. The controls include several timers, two splash-screen pictures, and panels for
 * entering coordinates in three layouts. Menu-like panels hold link labels and check boxes, and
 * there are a point-of-interest tree, a name-entry panel and a units panel.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsMobile.DirectX.Direct3D;
using System.Runtime.InteropServices;

namespace Navigator
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// These bit flags go in the StateFlags argument of SetSystemPowerState, and
		/// GetSystemPowerState reports state in the same bits; POWER_FORCE goes in the Options
		/// argument instead.
		/// </summary>
		const int POWER_STATE_ON = 0x10000;		// Device is on with full power. Use this value with either the POWER_STATE_SUSPEND or POWER_STATE_OFF values. 
		const int POWER_STATE_OFF = 0x20000;	// Device is suspended; System services do not execute, and the CPU is not clocked. 
		const int POWER_STATE_SUSPEND = 0x200000;	// Same as POWER_STATE_OFF for backward compatibility.
		const int POWER_FORCE = 0x1000;			// Yield to applications denying suspension
		const int POWER_STATE_RESET = 0x800000;	// Device is resetting. 
		/// <summary>
		/// When flag is true, the call asks the battery driver for current values rather than
		/// cached ones and fills pStatus in place.
		/// </summary>
		[DllImport("coredll")]
		extern static bool GetSystemPowerStatusEx(BatteryPowerStatus pStatus, bool flag);
		/// <summary>
		/// Writes the current power state name into buf as Unicode characters and its POWER_STATE_*
		/// bits into flags; dwLength is counted in characters, and a return of zero means success.
		/// </summary>
		[DllImport("coredll", EntryPoint = "GetSystemPowerState")]
		private static extern int GetSystemPowerState(Byte[] buf, int dwLength, out uint flags);
		/// <summary>
		/// A byte array stands in for the untyped pvParam pointer, so the caller must size and lay
		/// it out for the chosen uiAction.
		/// </summary>
		[DllImport("coredll", EntryPoint = "SystemParametersInfo")]
		private static extern int SystemParametersInfo(
			int uiAction, // system parameter to query or set
			int uiParam, // depends on action to be taken
			byte[] pvParam, // depends on action to be taken
			int fWinIni); // user profile update option
		/// <summary>
		/// Pass either a state name in psState or null with StateFlags set from the constants
		/// above.
		/// </summary>
		[DllImport("coredll", EntryPoint = "SetSystemPowerState")]
		private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

		#region Windows Form Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Timer GpsTimer;
		private System.Windows.Forms.Timer EnterKeyTimer;
		private System.Windows.Forms.Timer WakeupTimer;
		private System.Windows.Forms.Timer MouseDownTimer;
		private PictureBox SplashScreenHigh;
		private System.Windows.Forms.Timer InitializeTimer;
		private PictureBox SplashScreenWide;
		private System.Windows.Forms.Timer ScrollTimer;
		private System.Windows.Forms.Timer F2KeyTimer;
		private System.Windows.Forms.Timer F1KeyTimer;
		private Panel InputCoordinatesPanel;
		private Panel ShortCoordinatesPanel;
		private TextBox LatTextBox;
		private Label label3;
		private Label label2;
		private TextBox LonTextBox;
		private Label ShortLatLabel;
		private Label ShortLonLabel;
		private Panel LongCoordinatesPanel;
		private TextBox LatMinTextBox;
		private Label label5;
		private TextBox LonDegTextBox;
		private TextBox LatDegTextBox;
		private Label LongLonLabel;
		private TextBox LonSecTextBox;
		private Label label7;
		private TextBox LonMinTextBox;
		private Label label8;
		private Label LongLatLabel;
		private TextBox LatSecTextBox;
		private Label label1;
		/// <summary>
		/// Holds separate degree and minute text boxes for each axis, between the single-box short
		/// layout and the degree-minute-second long layout.
		/// </summary>
		private Panel MediumCoordinatesPanel;
		private Label MediumLonLabel;
		private TextBox LonMinMTextBox;
		private Label label11;
		private Label MediumLatLabel;
		private TextBox LatMinMTextBox;
		private Label label14;
		private TextBox LonDegMTextBox;
		private TextBox LatDegMTextBox;
		private Panel CommandsMenuPanel;
		private LinkLabel ExitMI;
		private LinkLabel GotoMI;
		private LinkLabel POIMI;
		private LinkLabel BackCommandsMI;
		private Panel SettingsMenuPanel;
		private CheckBox RotatingMapMI;
		private LinkLabel CoordinatesSelectionMI;
		private CheckBox DisplayMapBordersMI;
		private CheckBox ZoomX2MI;
		private LinkLabel BackSettingsMI;
		private Label VersionLabel;
		private Panel CoordsTypeMenuPanel;
		private CheckBox ShortCoordinatesMI;
		private CheckBox LongCoordinatesMI;
		private CheckBox MediumCoordinatesMI;
		private LinkLabel BackCoordTypeMI;
		private Panel POIMenuPanel;
		private LinkLabel BackPOIMI;
		private LinkLabel GotoPOIMI;
		private LinkLabel RenamePOIMI;
		private LinkLabel DeletePOIMI;
		private LinkLabel AddPOIMI;
		private TreeView POITree;
		private LinkLabel CheckPOIMI;
		private LinkLabel AddPOIGroupMI;
		private Panel InputNamePanel;
		private TextBox NameTextBox;
		private Label label4;
		private CheckBox DisplayPOINamesMI;
		private LinkLabel CalibrateMapMI;
		private System.Windows.Forms.Timer CalibrationTimer;
		private LinkLabel MeasureUnitsMI;
		private Panel UnitsPanel;
		private LinkLabel BackUnitsMI;
		private CheckBox InternationalMI;
		private CheckBox EnglishMI;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing){
			// The components container is null when the designer added no disposable components;
			// it is released only on an explicit Dispose, not from a finalizer.
			if(disposing && components != null){
				components.Dispose();
			}
			// The base Form disposal releases the window handle and child controls.
			base.Dispose(disposing);
		}

#endregion
	}
}
