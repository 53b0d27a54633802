/*
 * Turns screen taps and swipes into map actions and picks zoom levels and map types that have
 * saved levels around the current view. The screen is split into four quarter zones; a tap
 * released before MouseDownTimer fires acts on its zone, a swipe between the two bottom or the two
 * right zones starts ScrollTimer, and a press that outlasts the timer opens menus or navigation
 * mode. The zoom and map type choosers scan every entry in Maps, keep those for which
 * GetMapScreenCoords returns true, and read each map's SavedZoomLevels string, where '+' at index
 * z marks level z as saved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Navigator {

    public partial class MainForm : Form {

        /// <summary>
        /// A tap while ScrollTimer runs only stops the automatic scroll and resets acceleration;
        /// IgnoreMouseUp makes the matching release do nothing.
        /// </summary>
        private void MainForm_MouseDown(object sender, MouseEventArgs e) {

            if (Interface.KeysActive == false)
                return;

            if (ScrollTimer.Enabled) {

                // We were scrolling by keys - stop
                Interface.ContinuousScrolls = 0;
                ScrollTimer.Enabled = false;
                Interface.IgnoreMouseUp = true;

                return;
            }

            // Store down coordinates
            Interface.MouseDown.X = e.X;
            Interface.MouseDown.Y = e.Y;
            // MouseUp starts equal to the press point, so a long press that fires MouseDownTimer
            // before release sees the same zone for both ends.
            Interface.MouseUp.X = e.X;
            Interface.MouseUp.Y = e.Y;

            // The timer separates tap from long press: MouseUp cancels it for a tap, and
            // MouseDownTimer_Tick handles a press that lasts until it fires.
            MouseDownTimer.Enabled = true;
        }

        private void MainForm_MouseUp(object sender, MouseEventArgs e) {

            if (Interface.KeysActive == false)
                return;

            if (Interface.IgnoreMouseUp) {
                // We were scrolling by keys - ignore
                Interface.IgnoreMouseUp = false;
                return;
            }

            // Only releases that come before MouseDownTimer fires count; after a long press the
            // timer is already off and the release does nothing.
            if (MouseDownTimer.Enabled) {

                // Handle single click

                MouseDownTimer.Enabled = false;

                // Store up coordinates
                Interface.MouseUp.X = e.X;
                Interface.MouseUp.Y = e.Y;

                int upZone = 0;
                int downZone = 0;

                // Press and release zones decide the action: equal zones are a tap on that
                // quarter, different zones a swipe. Pairs not listed below, such as 1 to 4, do
                // nothing.
                DetectPressZone(ref upZone, ref downZone);

                // Clicked top left - rotate map ON/OFF
                if (downZone == 1 && upZone == 1) {
                    // Toggles the rotating map option and redraws with it.
                    if (RotatingMapMI.Checked)
                        RotatingMapMI.Checked = false;
                    else
                        RotatingMapMI.Checked = true;

                    DrawMap();
                }

                // Clicked bottom left - zoom map out
                if (downZone == 3 && upZone == 3)
                    ZoomOut();

                // Clicked bottom right - zoom map in
                if (downZone == 4 && upZone == 4)
                    ZoomIn();

                // Clicked top right - change map type
                if (downZone == 2 && upZone == 2)
                    ChangeMapType();

                // From bottom left to bottom right - scroll right
                if (downZone == 3 && upZone == 4) {
                    // ScrollTimer keeps calling ScrollMap in this direction until a tap stops it;
                    // ContinuousScrolls rises on each tick up to six, so the scroll speeds up.
                    Interface.ScrollDirection = DIRECTION.RIGHT;
                    ScrollTimer.Enabled = true;
                }

                // From bottom right to bottom left - scroll left
                if (downZone == 4 && upZone == 3) {
                    Interface.ScrollDirection = DIRECTION.LEFT;
                    ScrollTimer.Enabled = true;
                }

                // From bottom right to top right - scroll up
                if (downZone == 4 && upZone == 2) {
                    Interface.ScrollDirection = DIRECTION.UP;
                    ScrollTimer.Enabled = true;
                }

                // From top right to bottom right - scroll down
                if (downZone == 2 && upZone == 4) {
                    Interface.ScrollDirection = DIRECTION.DOWN;
                    ScrollTimer.Enabled = true;
                }
            }
        }

        // Zones: 1 - top left, 2 - top right, 3 - bottom left, 4 - bottom right
        void DetectPressZone(ref int upZone, ref int downZone) {

            // Only writes the two ref values; the points come from Interface.MouseDown and
            // Interface.MouseUp. A coordinate exactly at half the screen counts as right or
            // bottom: on a 240 by 320 screen iw is 120 and ih is 160, so a point at (120, 100) is
            // zone 2.
            int iw = Interface.ScreenSize.Width / 2;
            int ih = Interface.ScreenSize.Height / 2;

            if (Interface.MouseDown.X < iw) {
                if (Interface.MouseDown.Y < ih)
                    downZone = 1;
                else
                    downZone = 3;
            } else {
                if (Interface.MouseDown.Y < ih)
                    downZone = 2;
                else
                    downZone = 4;
            }

            if (Interface.MouseUp.X < iw) {
                if (Interface.MouseUp.Y < ih)
                    upZone = 1;
                else upZone = 3;
            } else {
                if (Interface.MouseUp.Y < ih)
                    upZone = 2;
                else
                    upZone = 4;
            }
        }

        // Mouse long click
        private void MouseDownTimer_Tick(object sender, EventArgs e) {

            // Stopping the timer makes the later MouseUp skip the tap actions. MouseUp has not
            // been updated since the press, so both zones come from the press point.
            MouseDownTimer.Enabled = false;

            int upZone = 0;
            int downZone = 0;

            DetectPressZone(ref upZone, ref downZone);

            // Long clicked top right - activate navigation mode
            if (downZone == 2 && upZone == 2)
                ActivateNavigationMode();

            // Long clicked bottom left - commands
            if (downZone == 3 && upZone == 3)
                ShowCommandsMenu();

            // Long clicked bottom right - settings
            if (downZone == 4 && upZone == 4)
                ShowSettingsMenu();
        }

        /// <summary>
        /// Returns the next zoom in, trying zoom + 1 and upward; zoom 19 is the top and is returned
        /// as is. The first on-screen map of the current type that covers the target decides: its
        /// first saved level from the target up to its maxZoom is returned, or the unchanged zoom
        /// if there is none. Maps whose minZoom lies above the target only offer that minZoom, the
        /// lowest one winning; 100 means no offer. Example: zoom 5 with on-screen maps starting at
        /// 9 and 12 gives 9.
        /// </summary>
        private int GetNextZoom() {

            int minZoom;
            int maxZoom;
            int default_zoom = 100;

            int zoom = Interface.Zoom;
            if (zoom == 19)
                return zoom;
            zoom++;

            int default_zoom_type = default_zoom;

            for (int mp = 0; mp < Maps.TotalMaps; mp++) {
                if (Maps.MapType[mp] == Interface.MapType) {

                    minZoom = Maps.Zoom[mp];
                    maxZoom = Maps.MaxZoom[mp];

                    Point ptNorthEast = new Point();
                    Point ptSouthWest = new Point();
                    double fLon = 0, fLat = 0;
                    if (GetMapScreenCoords(mp, Maps.NE[mp], Maps.SW[mp],
                        ref fLon, ref fLat, ref ptNorthEast, ref ptSouthWest)) {
                        if (minZoom <= zoom && maxZoom >= zoom) {
                            for (int i = zoom; i <= maxZoom; i++)
                                if (Maps.SavedZoomLevels[mp][i] == '+')
                                    return i;
                            return Interface.Zoom;
                        }
                        else if (minZoom > zoom) {
                            // Against the sentinel 100 the first candidate always wins; later ones
                            // replace it only when nearer the target.
                            if (Math.Abs(default_zoom_type - zoom) > Math.Abs(minZoom - zoom))
                                default_zoom_type = minZoom;
                        }
                    }
                }
            }

            if (default_zoom_type == default_zoom)
                return Interface.Zoom;

            return default_zoom_type;
        }

        /// <summary>
        /// Mirror of GetNextZoom for zooming out: zoom 0 is returned as is, the target is zoom - 1,
        /// a covering map is searched downward to its minZoom, and maps whose maxZoom lies below
        /// the target offer that maxZoom, the highest one winning. Example: zoom 12 with on-screen
        /// maps ending at 8 and 10 gives 10.
        /// </summary>
        private int GetPreviousZoom() {

            int minZoom;
            int maxZoom;
            int default_zoom = 100;

            int zoom = Interface.Zoom;
            if (zoom == 0)
                return zoom;
            zoom--;

            int default_zoom_type = default_zoom;

            for (int mp = 0; mp < Maps.TotalMaps; mp++) {
                if (Maps.MapType[mp] == Interface.MapType) {

                    minZoom = Maps.Zoom[mp];
                    maxZoom = Maps.MaxZoom[mp];

                    Point ptNorthEast = new Point();
                    Point ptSouthWest = new Point();
                    double fLon = 0, fLat = 0;
                    if (GetMapScreenCoords(mp, Maps.NE[mp], Maps.SW[mp],
                        ref fLon, ref fLat, ref ptNorthEast, ref ptSouthWest)) {
                        if (minZoom <= zoom && maxZoom >= zoom) {
                            for (int i = zoom; i >= minZoom; i--)
                                if (Maps.SavedZoomLevels[mp][i] == '+')
                                    return i;
                            return Interface.Zoom;
                        }
                        else if (maxZoom < zoom) {
                            if (Math.Abs(default_zoom_type - zoom) > Math.Abs(maxZoom - zoom))
                                default_zoom_type = maxZoom;
                        }
                    }
                }
            }

            if (default_zoom_type == default_zoom)
                return Interface.Zoom;

            return default_zoom_type;
        }

        /// <summary>
        /// Finds the saved level nearest the current zoom without stepping it first. For a covering
        /// map both directions are searched and the nearer hit is taken, for example zoom 10 with
        /// saved levels 8 and 13 gives distances 3 up and 2 down, so 8. A covering map replaces any
        /// earlier result outright, while maps out of range offer their nearest end as in the other
        /// two zoom methods.
        /// </summary>
        private int GetClosestZoom() {

            int minZoom;
            int maxZoom;
            int default_zoom = 100;

            int zoom = Interface.Zoom;
            int default_zoom_type = default_zoom;

            for (int mp = 0; mp < Maps.TotalMaps; mp++) {
                if (Maps.MapType[mp] == Interface.MapType) {

                    minZoom = Maps.Zoom[mp];
                    maxZoom = Maps.MaxZoom[mp];

                    Point ptNorthEast = new Point();
                    Point ptSouthWest = new Point();
                    double fLon = 0, fLat = 0;
                    if (GetMapScreenCoords(mp, Maps.NE[mp], Maps.SW[mp],
                        ref fLon, ref fLat, ref ptNorthEast, ref ptSouthWest)) {
                        if (minZoom <= zoom && maxZoom >= zoom) {

                            int closest_up = 100;
                            for (closest_up = zoom; closest_up <= maxZoom; closest_up++)
                                if (Maps.SavedZoomLevels[mp][closest_up] == '+')
                                    break;

                            int closest_down = -100;
                            for (closest_down = zoom; closest_down >= minZoom; closest_down--)
                                if (Maps.SavedZoomLevels[mp][closest_down] == '+')
                                    break;

                            int d_up = closest_up - zoom;
                            int d_down = zoom - closest_down;

                            // Equal distances choose the higher level.
                            if (d_up <= d_down)
                                default_zoom_type = closest_up;
                            else
                                default_zoom_type = closest_down;

                        }
                        else if (minZoom > zoom) {
                            if (Math.Abs(default_zoom_type - zoom) > Math.Abs(minZoom - zoom))
                                default_zoom_type = minZoom;
                        }
                        else if (maxZoom < zoom) {
                            if (Math.Abs(default_zoom_type - zoom) > Math.Abs(maxZoom - zoom))
                                default_zoom_type = maxZoom;
                        }
                    }
                }
            }

            if (default_zoom_type == default_zoom)
                return Interface.Zoom;

            return default_zoom_type;
        }

        /// <summary>
        /// Cycles to the next map type that has an on-screen map and returns it, also setting
        /// Interface.Zoom to the saved level nearest the current zoom for that type. The first pass
        /// takes the smallest type above the current one; if there is none the second pass wraps to
        /// the lowest on-screen type. 100 stands for none in both type and zoom. Example: with
        /// types 0, 1 and 2 on screen, type 1 goes to 2 and type 2 wraps to 0.
        /// </summary>
        private int GetNextMapType() {

            int type = Interface.MapType;
            int defaultType = 100;
            int zoom = Interface.Zoom;
            int defaultZoom = 100;

            for (int mp = 0; mp < Maps.TotalMaps; mp++) {

                Point ptNorthEast = new Point();
                Point ptSouthWest = new Point();
                double fLon = 0, fLat = 0;

                // Get the closest higher map type
                if (GetMapScreenCoords(mp, Maps.NE[mp], Maps.SW[mp],
                    ref fLon, ref fLat, ref ptNorthEast, ref ptSouthWest)) {

                    if (Maps.MapType[mp] > type) {
                        // The >= test lets further maps of the same nearest type join in, so the
                        // zoom chosen below is the closest over all of them.
                        if (Math.Abs(defaultType - type) >= Math.Abs(Maps.MapType[mp] - type)) {

                            // When the closest layout is up or down to the current
                            // we need to find another map with the closest zoom level
                            // so we can see the same area with the new layout

                            // A nearer type does not keep the zoom found for another type.
                            if (Maps.MapType[mp] != defaultType)
                                defaultZoom = 100;
                            defaultType = Maps.MapType[mp];

                            // Look for closest zoom
                            int closest_zoom = zoom;
                            // Each SavedZoomLevels string must have an entry at the current zoom,
                            // since it is read before any bound check. The nearest saved level is
                            // searched outward one step at a time, upward before downward, so at
                            // equal distance the higher level wins: zoom 7 with saved levels 5 and
                            // 9 gives 9.
                            if (Maps.SavedZoomLevels[mp][zoom] != '+') {
                                for (int i = 1; i < 20; i++) {
                                    closest_zoom = zoom + i;
                                    if (closest_zoom < 20 && Maps.SavedZoomLevels[mp][closest_zoom] == '+')
                                        break;
                                    closest_zoom = zoom - i;
                                    if (closest_zoom >= 0 && Maps.SavedZoomLevels[mp][closest_zoom] == '+')
                                        break;
                                }
                            }

                            // Keeps the smallest distance among maps of the chosen type; against
                            // the sentinel 100 the first value always passes.
                            if (Math.Abs(closest_zoom - zoom) < Math.Abs(defaultZoom - zoom))
                                defaultZoom = closest_zoom;
                        }
                    }
                }
            }

            // No higher type is on screen, so the choice wraps around to the lowest one.
            if (defaultType == 100) {

                // Get the lowest map type (beginning)
                for (int mp = 0; mp < Maps.TotalMaps; mp++) {

                    Point ptNorthEast = new Point();
                    Point ptSouthWest = new Point();
                    double fLon = 0, fLat = 0;

                    if (GetMapScreenCoords(mp, Maps.NE[mp], Maps.SW[mp],
                        ref fLon, ref fLat, ref ptNorthEast, ref ptSouthWest)) {

                        // With defaultType starting at 100 the first on-screen map is accepted,
                        // then only types equal to or below the lowest seen so far, which can
                        // include the current type itself.
                        if (Maps.MapType[mp] <= defaultType) {

                            // When the closest layout is up or down to the current
                            // we need to find another map with the closest zoom level
                            // so we can see the same area with the new layout

                            // A nearer type does not keep the zoom found for another type.
                            if (Maps.MapType[mp] != defaultType)
                                defaultZoom = 100;
                            defaultType = Maps.MapType[mp];

                            // Look for closest zoom
                            int closest_zoom = zoom;
                            if (Maps.SavedZoomLevels[mp][zoom] != '+') {
                                for (int i = 1; i < 20; i++) {
                                    closest_zoom = zoom + i;
                                    if (closest_zoom < 20 && Maps.SavedZoomLevels[mp][closest_zoom] == '+')
                                        break;
                                    closest_zoom = zoom - i;
                                    if (closest_zoom >= 0 && Maps.SavedZoomLevels[mp][closest_zoom] == '+')
                                        break;
                                }
                            }

                            if (Math.Abs(closest_zoom - zoom) < Math.Abs(defaultZoom - zoom))
                                defaultZoom = closest_zoom;
                        }
                    }
                }
            }


            // If no on-screen map was found, type and zoom stay as they are.
            if (defaultType == 100 || defaultZoom == 100)
                return Interface.MapType;

            // Setting Interface.Zoom here is what lets ChangeMapType redraw the new type at a
            // saved level.
            Interface.Zoom = defaultZoom;

            return defaultType;
        }

        /// <summary>
        /// Keeps the current map type when some on-screen map of that type has a saved level at the
        /// current zoom; otherwise falls back to GetNextMapType, which may change both type and
        /// zoom.
        /// </summary>
        private int GetExistingMapType() {

            int type = Interface.MapType;
            int minZoom;
            int maxZoom;

            for (int mp = 0; mp < Maps.TotalMaps; mp++) {

                int zoom = Interface.Zoom;

                minZoom = Maps.Zoom[mp];
                maxZoom = Maps.MaxZoom[mp];

                // Maps without a saved level at this zoom are skipped before the on-screen test.
                if (Maps.SavedZoomLevels[mp][zoom] != '+')
                    continue;

                Point ptNorthEast = new Point();
                Point ptSouthWest = new Point();
                double fLon = 0, fLat = 0;

                if (GetMapScreenCoords(mp, Maps.NE[mp], Maps.SW[mp],
                    ref fLon, ref fLat, ref ptNorthEast, ref ptSouthWest))
                    if (Maps.MapType[mp] == type)
                        return type;
            }

            // We did'n find map layout with saved map data - get closest one
            return GetNextMapType();
        }

        private void ScrollTimer_Tick(object sender, EventArgs e) {

            // Each tick moves the map one step in the direction chosen by the swipe, and once the
            // map is free, GPS polling stops and the device is closed.
            ScrollMap(Interface.ScrollDirection);

            // Stop navigation - user wants to move the map
            if (Interface.FreeNaviCoord && Gps.Device.Opened) {
                GpsTimer.Enabled = false;
                Gps.Close();
            }
        }
    }
}
