/*
 * Turns hardware keys into map actions and runs a modal coordinate entry. F1, F2 and Enter start
 * timers on key down: releasing the key while its timer still runs counts as a short press (zoom
 * out, zoom in, next map type), while a timer that fires first counts as a long press (commands
 * menu, settings menu, navigation mode). Arrow keys call ScrollMap, which moves the free map
 * centre with a step that grows over a run of presses until a key is released. InputCoordinates
 * shows an entry panel and spins the message loop until a result appears in Interface._inputCoord.
 */
using System;
using System.Windows.Forms;

namespace Navigator {

    public partial class MainForm : Form {

        private void MainForm_KeyDown(object sender, KeyEventArgs e) {

            // The key is recorded before the KeysActive check, so it is stored even while
            // InputCoordinates has switched map keys off.
            Interface.KeyPressed = e.KeyCode;

            if (Interface.KeysActive == false)
                return;

            // The timer measures how long the key is held: KeyUp cancels it for a short press, and
            // if it is not cancelled its Tick handler runs the long-press action.
            if (e.KeyCode == Keys.F1)
                F1KeyTimer.Enabled = true;

            if (e.KeyCode == Keys.F2)
                F2KeyTimer.Enabled = true;

            // ScrollMap raises ContinuousScrolls on every key-down it handles, so a run of presses
            // without a KeyUp speeds up the step.
            if (e.KeyCode == Keys.Up)
                ScrollMap(DIRECTION.UP);

            if (e.KeyCode == Keys.Down)
                ScrollMap(DIRECTION.DOWN);

            if (e.KeyCode == Keys.Left)
                ScrollMap(DIRECTION.LEFT);

            if (e.KeyCode == Keys.Right)
                ScrollMap(DIRECTION.RIGHT);

            if (e.KeyCode == Keys.Enter)
                EnterKeyTimer.Enabled = true;

            // Stop navigation - user wants to move the map
            if (Interface.FreeNaviCoord && Gps.Device.Opened) {
                // ScrollMap sets FreeNaviCoord on any arrow press, so the first arrow press while
                // the GPS is open stops GPS polling, closes the device and clears the moving and
                // connection-failure state.
                GpsTimer.Enabled = false;
                Gps.Close();
                Interface.Moving = false;
                Interface.CannotConnectTicks = 0;
            }
        }

        private void MainForm_KeyUp(object sender, KeyEventArgs e) {

            // Only for changing map type
            if (Interface.KeysActive == false)
                return;

            // Any key release while keys are active restarts scroll acceleration, so the next
            // arrow press moves with the slowest step again.
            Interface.ContinuousScrolls = 0;

            // A still-running timer means its Tick has not fired, so this was a short press;
            // disabling it here also keeps the long-press action from running.
            if (e.KeyCode == Keys.F1 && F1KeyTimer.Enabled) {
                F1KeyTimer.Enabled = false;
                ZoomOut();
            }

            if (e.KeyCode == Keys.F2 && F2KeyTimer.Enabled) {
                F2KeyTimer.Enabled = false;
                ZoomIn();
            }

            if (e.KeyCode == Keys.Enter && EnterKeyTimer.Enabled) {
                EnterKeyTimer.Enabled = false;
                ChangeMapType();
            }
        }

        // Enter key long
        private void EnterKeyTimer_Tick(object sender, EventArgs e) {

            // The timer is stopped first so it fires once per press; KeyUp then finds it disabled
            // and skips the short-press map type change.
            EnterKeyTimer.Enabled = false;
            ActivateNavigationMode();
        }

        // Commands menu
        private void F1KeyTimer_Tick(object sender, EventArgs e) {

            // As with Enter, stopping the timer makes the later KeyUp skip the short-press zoom
            // out.
            F1KeyTimer.Enabled = false;
            ShowCommandsMenu();
        }

        // Settings menu
        private void F2KeyTimer_Tick(object sender, EventArgs e) {

            // Stopping the timer makes the later KeyUp skip the short-press zoom in.
            F2KeyTimer.Enabled = false;
            ShowSettingsMenu();
        }

        /// <summary>
        /// Moves Interface.NaviCoord one step in the given direction and redraws. The step in
        /// degrees is a base step divided by 2 to the power of the zoom level, so each zoom level
        /// halves it, and vertical steps are half the horizontal ones. Each moved position is
        /// copied into OldNaviCoord, and FreeNaviCoord marks the centre as no longer following the
        /// GPS.
        /// </summary>
        private void ScrollMap(DIRECTION dir) {

            // Counts presses in the current run; KeyUp, or a tap that stops ScrollTimer, sets it
            // back to zero.
            Interface.ContinuousScrolls++;

            // What is the maximum of continuous scrolls
            // before we consider the scroll as infinite
            // and change the scrolling speed
            int maxScrolls = 6;

            // Check and fix
            if (Interface.ContinuousScrolls > maxScrolls)
                Interface.ContinuousScrolls = maxScrolls;

            // Calculate horizontal scrolling step
            double finalStep = 65.536 / (maxScrolls - Interface.ContinuousScrolls + 1);
            // The base step is 65.536 divided by (7 - ContinuousScrolls): the first press gives
            // about 10.92 and the sixth and later ones give 65.536, six times larger. With the
            // double-zoom option checked the step is halved again.
            if (ZoomX2MI.Checked)
                finalStep /= 2;

            // Worked example: at zoom 10 after six presses, 65.536 / 1024 gives 0.064 degrees of
            // longitude and 0.032 degrees of latitude per step.
            double horDegrees = finalStep / Math.Pow(2, Interface.Zoom);
            double verDegrees = horDegrees / 2;

            // Scrolling is skipped while a repaint is still pending in free mode; MainForm_Paint
            // clears RefreshingScreen, so steps cannot pile up faster than the screen is shown.
            // While the map still follows the GPS the step always passes this test.
            if (!Interface.RefreshingScreen || !Interface.FreeNaviCoord) {

                // Scroll right
                if (dir == DIRECTION.RIGHT) {
                    Interface.FreeNaviCoord = true;
                    Interface.NaviCoord.Longitude += horDegrees;
                    // Longitude stays in -180..180: 179.9 plus 0.2 gives 180.1, which the second
                    // test turns into -179.9.
                    if (Interface.NaviCoord.Longitude > 360)
                        Interface.NaviCoord.Longitude -= 360;
                    if (Interface.NaviCoord.Longitude > 180.0)
                        Interface.NaviCoord.Longitude -= 360.0;
                    Interface.OldNaviCoord = new COORD(Interface.NaviCoord);
                    DrawMap();
                }

                // Scroll left
                if (dir == DIRECTION.LEFT) {
                    Interface.FreeNaviCoord = true;
                    Interface.NaviCoord.Longitude -= horDegrees;
                    // Mirror of the right scroll: -179.9 minus 0.2 gives -180.1, which becomes
                    // 179.9.
                    if (Interface.NaviCoord.Longitude < -360)
                        Interface.NaviCoord.Longitude += 360;
                    if (Interface.NaviCoord.Longitude < -180)
                        Interface.NaviCoord.Longitude += 360;
                    Interface.OldNaviCoord = new COORD(Interface.NaviCoord);
                    DrawMap();
                }

                // Scroll up
                if (dir == DIRECTION.UP) {
                    // FreeNaviCoord is set even when the limit below refuses the move, so GPS
                    // following stops anyway.
                    Interface.FreeNaviCoord = true;
                    // Latitude stays strictly inside ±85 degrees; a step that would reach the
                    // limit is dropped rather than clamped, so the map can stop slightly short of
                    // 85.
                    if (Interface.NaviCoord.Latitude + verDegrees < 85.0) {
                        Interface.NaviCoord.Latitude += verDegrees;
                        Interface.OldNaviCoord = new COORD(Interface.NaviCoord);
                        DrawMap();
                    }
                }

                // Scroll down
                if (dir == DIRECTION.DOWN) {
                    Interface.FreeNaviCoord = true;
                    // Same rule at the southern limit of -85 degrees.
                    if (Interface.NaviCoord.Latitude - verDegrees > -85.0) {
                        Interface.NaviCoord.Latitude -= verDegrees;
                        Interface.OldNaviCoord = new COORD(Interface.NaviCoord);
                        DrawMap();
                    }
                }
            }
        }

        /// <summary>
        /// GetNextMapType may also change Interface.Zoom, so the redraw uses both new values.
        /// </summary>
        private void ChangeMapType() {

            Interface.MapType = GetNextMapType();
            DrawMap();
        }

        private void ZoomIn() {

            // GetNextZoom returns the current zoom when it finds no higher saved level, so the
            // redraw may show the same view.
            Interface.Zoom = GetNextZoom();
            DrawMap();
        }

        private void ZoomOut() {

            Interface.Zoom = GetPreviousZoom();
            DrawMap();
        }

        /// <summary>
        /// Hands the map centre back to the GPS: ObsoleteNaviCoord marks the current centre as
        /// stale, the connection-failure count restarts, and GpsTimer starts polling the opened
        /// device.
        /// </summary>
        private void ActivateNavigationMode() {

            Interface.FreeNaviCoord = false;
            Interface.ObsoleteNaviCoord = true;
            Interface.CannotConnectTicks = 0;
            Gps.Open();
            GpsTimer.Enabled = true;
            DrawMap();
        }

        /// <summary>
        /// Shows the entry panel for the configured style, prefilled from defaultCoord, and blocks
        /// until input ends. Interface._inputCoord.Latitude doubles as a status: -200 while
        /// waiting, -101 when the user pressed Enter on an empty box, -100 when the entered values
        /// fall outside ±90 latitude or ±180 longitude; otherwise it holds the entered coordinate.
        /// </summary>
        COORD InputCoordinates(COORD defaultCoord) {

            // Mark as Inactive
            Interface._inputCoord.Latitude = -200;

            // Show input panel
            InputCoordinatesPanel.Dock = DockStyle.Fill;
            InputCoordinatesPanel.BringToFront();
            
            // Map key handling is switched off so typing digits does not zoom, scroll or change
            // the map; the previous state is saved in _keysActive and put back after the wait.
            Interface._keysActive = Interface.KeysActive;
            Interface.KeysActive = false;

            // Short style: the text is cut at the degree sign; the part before it goes into the
            // editable box, and the rest, after skipping the sign and one more character, is shown
            // read-only in the label.
            if (Interface.CoordinatesStyle == COORDINATES_STYLE.SHORT) {
                String sLat = ConvertCoordinateToText(defaultCoord.Latitude, COORDINATE_TYPE.LATITUDE);
                int iMarker = sLat.IndexOf("°");
                String sDeg = sLat.Substring(0, iMarker);
                String sMin = sLat.Substring(iMarker + 2);
                LatTextBox.Text = sDeg;
                ShortLatLabel.Text = "°" + sMin;

                String sLon = ConvertCoordinateToText(defaultCoord.Longitude, COORDINATE_TYPE.LONGITUDE);
                iMarker = sLon.IndexOf("°");
                sDeg = sLon.Substring(0, iMarker);
                sMin = sLon.Substring(iMarker + 2);
                LonTextBox.Text = sDeg;
                ShortLonLabel.Text = "°" + sMin;

                ShortCoordinatesPanel.Show();
                MediumCoordinatesPanel.Hide();
                LongCoordinatesPanel.Hide();
                InputCoordinatesPanel.Show();
                LatTextBox.Focus();
                LatTextBox.SelectAll();
            }

            // Medium style expects at least three space-separated parts: the first two lose their
            // last character before filling the degree and minute boxes, and the third is shown in
            // the label.
            if (Interface.CoordinatesStyle == COORDINATES_STYLE.MEDIUM) {
                String sLat = ConvertCoordinateToText(defaultCoord.Latitude, COORDINATE_TYPE.LATITUDE);
                String[] sValues = sLat.Split(' ');
                sValues[0] = sValues[0].Remove(sValues[0].Length - 1, 1);
                sValues[1] = sValues[1].Remove(sValues[1].Length - 1, 1);
                LatDegMTextBox.Text = sValues[0];
                LatMinMTextBox.Text = sValues[1];
                MediumLatLabel.Text = "'" + sValues[2];
                ShortLatLabel.Text = "°" + sValues[2];

                String sLon = ConvertCoordinateToText(defaultCoord.Longitude, COORDINATE_TYPE.LONGITUDE);
                sValues = sLon.Split(' ');
                sValues[0] = sValues[0].Remove(sValues[0].Length - 1, 1);
                sValues[1] = sValues[1].Remove(sValues[1].Length - 1, 1);
                LonDegMTextBox.Text = sValues[0];
                LonMinMTextBox.Text = sValues[1];
                MediumLonLabel.Text = "'" + sValues[2];
                ShortLonLabel.Text = "°" + sValues[2];

                ShortCoordinatesPanel.Hide();
                MediumCoordinatesPanel.Show();
                LongCoordinatesPanel.Hide();
                InputCoordinatesPanel.Show();
                LatDegMTextBox.Focus();
                LatDegMTextBox.SelectAll();
            }

            // Long style expects at least four parts: degrees, minutes and seconds each lose their
            // last character, and the fourth part goes to the label.
            if (Interface.CoordinatesStyle == COORDINATES_STYLE.LONG) {
                String sLat = ConvertCoordinateToText(defaultCoord.Latitude, COORDINATE_TYPE.LATITUDE);
                String[] sValues = sLat.Split(' ');
                sValues[0] = sValues[0].Remove(sValues[0].Length - 1, 1);
                sValues[1] = sValues[1].Remove(sValues[1].Length - 1, 1);
                sValues[2] = sValues[2].Remove(sValues[2].Length - 1, 1);
                LatDegTextBox.Text = sValues[0];
                LatMinTextBox.Text = sValues[1];
                LatSecTextBox.Text = sValues[2];
                LongLatLabel.Text = "\"" + sValues[3];
                ShortLatLabel.Text = "°" + sValues[3];

                String sLon = ConvertCoordinateToText(defaultCoord.Longitude, COORDINATE_TYPE.LONGITUDE);
                sValues = sLon.Split(' ');
                sValues[0] = sValues[0].Remove(sValues[0].Length - 1, 1);
                sValues[1] = sValues[1].Remove(sValues[1].Length - 1, 1);
                sValues[2] = sValues[2].Remove(sValues[2].Length - 1, 1);
                LonDegTextBox.Text = sValues[0];
                LonMinTextBox.Text = sValues[1];
                LonSecTextBox.Text = sValues[2];
                LongLonLabel.Text = "\"" + sValues[3];
                ShortLonLabel.Text = "°" + sValues[3];

                ShortCoordinatesPanel.Hide();
                MediumCoordinatesPanel.Hide();
                LongCoordinatesPanel.Show();
                InputCoordinatesPanel.Show();
                LatDegTextBox.Focus();
                LatDegTextBox.SelectAll();
            }


            // The input panel, when one exists, is enabled for typing; CloseInputCoordinatesPanel
            // disables it again.
            if (Interface.inputPanel != null)
                Interface.inputPanel.Enabled = true;

            // Wait for input
            while (Interface._inputCoord.Latitude == -200 && Interface.Running)
                Application.DoEvents();

            // Keys are restored however the wait ended, including when Running turned false while
            // the value was still -200.
            Interface.KeysActive = Interface._keysActive;

            // A cancelled entry is returned as is, with -101 still in Latitude.
            if (Interface._inputCoord.Latitude == -101) {
                return Interface._inputCoord;
            }

            // A wait ended by Running turning false leaves Latitude at -200, which this range test
            // also reports as -100.
            if (Interface._inputCoord.Latitude > 90 || Interface._inputCoord.Latitude < -90 ||
                Interface._inputCoord.Longitude > 180 || Interface._inputCoord.Longitude < -180)
                Interface._inputCoord.Latitude = -100;

            return Interface._inputCoord;
        }

        // Close input coordinates panel
        void CloseInputCoordinatesPanel() {

            // Undoes the panel and input panel setup done by InputCoordinates.
            if (Interface.inputPanel != null)
                Interface.inputPanel.Enabled = false;
            InputCoordinatesPanel.Hide();

            DefocusControls();
        }

        /// <summary>
        /// Enter in a coordinate box either cancels the whole entry or moves to the next box. An
        /// empty box cancels: the panel closes and Latitude becomes -101, which releases the wait
        /// loop in InputCoordinates. Otherwise focus goes from latitude to longitude and from
        /// degrees to minutes to seconds within the boxes of the active style.
        /// </summary>
        private void InputCoordinatesTextBox_KeyPress(object sender, KeyPressEventArgs e) {

            TextBox tbFrom = (TextBox)sender;
            TextBox tbTo = null;

            if (e.KeyChar == '\r') {

                if (tbFrom.Text == "") {
                    CloseInputCoordinatesPanel();
                    Interface._inputCoord.Latitude = -101;
                    return;
                }

                if (tbFrom == LatTextBox)
                    tbTo = LonTextBox;

                if (tbFrom == LatDegMTextBox)
                    tbTo = LatMinMTextBox;

                if (tbFrom == LatMinMTextBox)
                    tbTo = LonDegMTextBox;

                if (tbFrom == LonDegMTextBox)
                    tbTo = LonMinMTextBox;

                if (tbFrom == LatDegTextBox)
                    tbTo = LatMinTextBox;

                if (tbFrom == LatMinTextBox)
                    tbTo = LatSecTextBox;

                if (tbFrom == LatSecTextBox)
                    tbTo = LonDegTextBox;

                if (tbFrom == LonDegTextBox)
                    tbTo = LonMinTextBox;

                if (tbFrom == LonMinTextBox)
                    tbTo = LonSecTextBox;

                tbTo.Focus();
                tbTo.SelectAll();
            }
        }

    }
}
