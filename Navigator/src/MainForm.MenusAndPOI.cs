/*
 * Handles coordinate and name entry, the commands, settings and coordinate-style menu panels, and
 * points of interest kept as KML files. InputName waits for an answer while still pumping
 * messages. Coordinates come back through Interface._inputCoord, where a latitude of -101 means
 * the box was left empty and -100 means the text was rejected. Each menu panel clears
 * Interface.KeysActive while shown and sets it again when hidden. In POITree each root node is a
 * group whose Tag is a .kml path and whose index matches its XmlDocument in POIGroups, and each
 * child is a point holding a COORD.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile.DirectX;
using Microsoft.WindowsMobile.DirectX.Direct3D;
using System.IO;
using System.Xml;

namespace Navigator
{
    public partial class MainForm : Form
    {
        #region Input
        /// <summary>
        /// Selector for ConvertCoordinateToText; only LATITUDE and LONGITUDE are used by the code
        /// below.
        /// </summary>
        enum COORDINATE_TYPE { LATITUDE = 0, LONGITUDE = 1, HEIGHT = 2, DISTANCE = 3, HEIGHTMTR = 4, HEIGHTFT = 5, TIME = 6, FORMAT = 7, DECIMALS = 8, TILESIZE = 9, DRIVINGTIME = 10, SPEED = 11 };

        /// <summary>
        /// Handles Enter in whichever of LonTextBox, LonMinMTextBox or LonSecTextBox raised it and
        /// stores the result in Interface._inputCoord. The panel is closed first, so every exit
        /// path leaves it closed.
        /// </summary>
        private void InputCoordinatesFinalTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // 13 is carriage return, the Enter key; other keys fall through to the final return
            // unchanged.
            if (e.KeyChar == 13)
            {
                CloseInputCoordinatesPanel();

                // Only the box that raised the event is checked. An empty one yields -101, which
                // GotoMI_Click takes as a silent cancel and AddPOIMI_Click as an abort, since it
                // rejects anything at or below -100.
                if (((TextBox)sender).Text == "")
                {
                    Interface._inputCoord.Latitude = -101;
                    return;
                }

                try
                {
                    if (sender == LonTextBox)
                    {
                        // Parsed with the shared Interface.provider; unparsable text throws, and
                        // the catch below turns it into -100.
                        Interface._inputCoord.Latitude = Convert.ToDouble(LatTextBox.Text, Interface.provider);
                        Interface._inputCoord.Longitude = Convert.ToDouble(LonTextBox.Text, Interface.provider);
                    }

                    double lat, secs;
                    // Degrees plus decimal minutes. Minutes outside 0..60 reject the entry, and 60
                    // itself passes. Example: 45 and 30 give 45 + 30/60 = 45.5.
                    if (sender == LonMinMTextBox)
                    {
                        lat = Convert.ToDouble(LatDegMTextBox.Text, Interface.provider);
                        secs = Convert.ToDouble(LatMinMTextBox.Text, Interface.provider);
                        if ((secs < 0) || (secs > 60))
                        {
                            Interface._inputCoord.Latitude = -100;
                            return;
                        }
                        Interface._inputCoord.Latitude = lat + secs / 60d;
                        lat = Convert.ToDouble(LonDegMTextBox.Text, Interface.provider);
                        secs = Convert.ToDouble(LonMinMTextBox.Text, Interface.provider);
                        if ((secs < 0) || (secs > 60))
                        {
                            // A bad longitude is still flagged in Latitude, the one field the
                            // callers test.
                            Interface._inputCoord.Latitude = -100;
                            return;
                        }
                        Interface._inputCoord.Longitude = lat + secs / 60d;
                    }
                    // Degrees, minutes and seconds, with both minutes and seconds checked against
                    // 0..60. Example: 40, 26, 46 gives 40 + 0.43333 + 0.01278 = 40.44611.
                    if (sender == LonSecTextBox)
                    {
                        lat = Convert.ToDouble(LatDegTextBox.Text, Interface.provider);
                        secs = Convert.ToDouble(LatMinTextBox.Text, Interface.provider);
                        double secs2 = Convert.ToDouble(LatSecTextBox.Text, Interface.provider);
                        if ((secs < 0) || (secs > 60) || (secs2 < 0) || (secs2 > 60))
                        {
                            Interface._inputCoord.Latitude = -100;
                            return;
                        }
                        Interface._inputCoord.Latitude = lat + secs / 60d + secs2 / 3600d;
                        lat = Convert.ToDouble(LonDegTextBox.Text, Interface.provider);
                        secs = Convert.ToDouble(LonMinTextBox.Text, Interface.provider);
                        secs2 = Convert.ToDouble(LonSecTextBox.Text, Interface.provider);
                        if ((secs < 0) || (secs > 60) || (secs2 < 0) || (secs2 > 60))
                        {
                            Interface._inputCoord.Latitude = -100;
                            return;
                        }
                        Interface._inputCoord.Longitude = lat + secs / 60d + secs2 / 3600d;
                    }
                    // A latitude of -200 left in the shared coordinate is reported as the -100
                    // rejection value.
                    if (Interface._inputCoord.Latitude == -200)
                    {
                        Interface._inputCoord.Latitude= - 100;
                    }
                    // The second character of each short label holds the hemisphere letter; S and
                    // W negate the parsed values. A label shorter than two characters throws and
                    // lands in the catch.
                    string latHemisphere = ShortLatLabel.Text.Substring(1, 1);
                    string lonHemisphere = ShortLonLabel.Text.Substring(1, 1);
                    if (latHemisphere == "S")
                    {
                        Interface._inputCoord.Latitude = -Interface._inputCoord.Latitude;
                    }
                    if (lonHemisphere == "W")
                    {
                        Interface._inputCoord.Longitude= - Interface._inputCoord.Longitude;
                    }
                    // For an accepted entry the letters are recomputed from the sign, so a
                    // negative number typed under N shows S afterwards. The labels of all three
                    // layouts are updated alike, each keeping its first character.
                    if (Interface._inputCoord.Latitude != -100)
                    {
                        latHemisphere = "N";
                        lonHemisphere = "E";
                        if (Interface._inputCoord.Latitude < 0)
                        {
                            latHemisphere = "S";
                        }
                        if (Interface._inputCoord.Longitude < 0)
                        {
                            lonHemisphere = "W";
                        }
                        ShortLatLabel.Text = ShortLatLabel.Text.Substring(0, 1) + latHemisphere;
                        ShortLonLabel.Text = ShortLonLabel.Text.Substring(0, 1) + lonHemisphere;
                        MediumLatLabel.Text = MediumLatLabel.Text.Substring(0, 1) + latHemisphere;
                        MediumLonLabel.Text = MediumLonLabel.Text.Substring(0, 1) + lonHemisphere;
                        LongLatLabel.Text = LongLatLabel.Text.Substring(0, 1) + latHemisphere;
                        LongLonLabel.Text = LongLonLabel.Text.Substring(0, 1) + lonHemisphere;
                    }
                    return;
                }
                catch (Exception)
                {
                    Interface._inputCoord.Latitude = -100;
                    return;
                }
            }
            return;

        }
        /// <summary>
        /// Shows the name panel and waits while still pumping messages. Returns the trimmed text,
        /// or an empty string when nothing was entered or Interface.Running went false.
        /// </summary>
        private string InputName(string oldName)
        {
            // A single space marks that no answer has arrived yet. It can never be a real answer,
            // because the Enter handler trims the text.
            Interface._inputName = " ";
            InputNamePanel.Dock = DockStyle.Fill;
            InputNamePanel.BringToFront();
            if (oldName != "")
            {
                NameTextBox.Text = oldName;
            }
            else
            {
                // A new name starts from an empty box, not from the last name typed.
                NameTextBox.Text = "";
            }
            InputNamePanel.Show();
            NameTextBox.Focus();
            NameTextBox.SelectAll();
            // The previous key state is saved, so the restore below puts back whatever it was
            // instead of forcing it on.
            Interface._keysActive = Interface.KeysActive;
            Interface.KeysActive = false;
            // The on-screen input panel is enabled only for the wait, and only when
            // Interface.inputPanel exists.
            if (Interface.inputPanel != null)
            {
                Interface.inputPanel.Enabled = true;
            }
            // Busy wait in which DoEvents lets InputNameTextBox_KeyPress run. The loop also ends
            // if Interface.Running is cleared.
            while ((Interface._inputName == " ") && Interface.Running)
            {
                Application.DoEvents();
            }
            if (Interface.inputPanel != null)
            {
                Interface.inputPanel.Enabled = false;
            }
            InputNamePanel.Hide();
            Interface.KeysActive = Interface._keysActive;
            // If the sentinel is still there, the loop ended on Running rather than on Enter, so
            // callers get an empty name.
            if (Interface._inputName == " ")
            {
                Interface._inputName = "";
            }
            return Interface._inputName;
        }

        private void InputNameTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 13)
            {
                // Enter on a blank or all-space box stores an empty string. That ends the wait
                // above just like a real name does and is returned as empty.
                Interface._inputName = NameTextBox.Text.Trim();
            }
        }
        #endregion Input

        #region Various
        #region MENUS
        #region SETTINGS
        /// <summary>
        /// Opens the commands panel in the top-left corner. Keys are switched off so escape and
        /// shortcuts do not act while the menu is open.
        /// </summary>
        private void ShowCommandsMenu()
        {
            Interface.KeysActive = false;

            // Focus is set on POIMI before the panel appears, so key navigation starts inside the
            // menu.
            POIMI.Focus();
            CommandsMenuPanel.Left = 0;
            CommandsMenuPanel.Top = 0;
            CommandsMenuPanel.Show();
        }

        /// <summary>
        /// Expects a LinkLabel sender; the cast throws for anything else. The panel is hidden
        /// between two DoEvents calls so the focus change and repaint are processed in order, and
        /// DefocusControls then clears the highlight.
        /// </summary>
        private void HideCommandsMenu(Object sender)
        {
            Interface.KeysActive = true;

            ((LinkLabel)sender).Focus();
            Application.DoEvents();
            CommandsMenuPanel.Hide();
            Application.DoEvents();
            DefocusControls();
        }

        private void ShowSettingsMenu()
        {
            Interface.KeysActive = false;

            ZoomX2MI.Focus();
            // Right-aligned against the screen edge.
            SettingsMenuPanel.Left = Interface.ScreenSize.Width - SettingsMenuPanel.Width;
            SettingsMenuPanel.Top = 0;
            SettingsMenuPanel.Show();
        }

        /// <summary>
        /// Same sequence as HideCommandsMenu, but it accepts a LinkLabel or a CheckBox sender;
        /// other types skip the focus step.
        /// </summary>
        private void HideSettingsMenu(Object sender)
        {
            Interface.KeysActive = true;

            if (sender.GetType() == typeof(LinkLabel))
            {
                ((LinkLabel)sender).Focus();
            }
            if (sender.GetType() == typeof(CheckBox))
            {
                ((CheckBox)sender).Focus();
            }
            Application.DoEvents();
            SettingsMenuPanel.Hide();
            Application.DoEvents();
            DefocusControls();

        }
        /// <summary>
        /// Moves focus to a throwaway LinkLabel on the form so that the menu item holding focus
        /// gets LostFocus and is drawn unhighlighted, then disposes the label.
        /// </summary>
        private void DefocusControls()
        {
            LinkLabel currentMI = new LinkLabel();
            currentMI.Parent = this;
            currentMI.Focus();
            currentMI.Dispose();
            // The desktop leaves the keys with the disposed item; the form takes them back.
            Focus();
        }
        /// <summary>
        /// Shared handler for settings items that only need the menu closed and the map redrawn.
        /// </summary>
        private void SimpleSettingsItem_Click(object sender, EventArgs e)
        {
            HideSettingsMenu(sender);
            DrawMap();
        }
        private void ExitMI_Click(object sender, EventArgs e)
        {
            HideCommandsMenu(sender);
            // Closed once the click is over: the desktop's link label still draws itself after it.
            BeginInvoke(new MethodInvoker(Close));
        }

        /// <summary>
        /// Makes the three style boxes act as a single choice: all are cleared, the clicked one is
        /// checked, and the style is then taken from whichever box is now checked.
        /// </summary>
        private void CoordinatesTypeMI_Click(object sender, EventArgs e)
        {
            ShortCoordinatesMI.Checked = false;
            LongCoordinatesMI.Checked = false;
            MediumCoordinatesMI.Checked = false;
            CheckBox CurrentMI = (CheckBox)sender;
            CurrentMI.Checked = true;
            if (ShortCoordinatesMI.Checked)
            {
                Interface.CoordinatesStyle = COORDINATES_STYLE.SHORT;
            }
            if (MediumCoordinatesMI.Checked)
            {
                Interface.CoordinatesStyle = COORDINATES_STYLE.MEDIUM;
            }
            if (LongCoordinatesMI.Checked)
            {
                Interface.CoordinatesStyle = COORDINATES_STYLE.LONG;
            }
            HideCoordinatesTypeMenu(sender);
            DrawMap();

        }
        /// <summary>
        /// Asks for coordinates, starting from the current navigation position, and moves the map
        /// there.
        /// </summary>
        private void GotoMI_Click(object sender, EventArgs e)
        {
            HideCommandsMenu(sender);
            COORD newCoord = InputCoordinates(Interface.NaviCoord);

            if (newCoord.Latitude == -101)
            {
                return;
            }
            if (newCoord.Latitude == -100)
            {
                MessageBox.Show("Incorrect Coordinates");
                return;
            }

            Interface.NaviCoord = new COORD(newCoord);
            Interface.FreeNaviCoord = true;
            Interface.OldNaviCoord = new COORD(Interface.NaviCoord);
            // A typed position shuts the GPS down. Its timer stops, the device closes, and the
            // moving state and connection tick count are reset.
            if (Gps.Device.Opened)
            {
                GpsTimer.Enabled = false;
                Gps.Close();
                Interface.Moving = false;
                Interface.CannotConnectTicks = 0;
            }

            DrawMap();
        }
        /// <summary>
        /// Highlights the focused menu item as white on red; MenuMI_LostFocus restores red on
        /// white. The exact type comparison means subclasses of LinkLabel or CheckBox are not
        /// recoloured.
        /// </summary>
        private void MenuMI_GotFocus(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(LinkLabel))
            {
                LinkLabel MI = (LinkLabel)sender;
                MI.BackColor = Color.Red;
                MI.ForeColor = Color.White;
            }
            if (sender.GetType() == typeof(CheckBox))
            {
                CheckBox MI = (CheckBox)sender;
                MI.BackColor = Color.Red;
                MI.ForeColor = Color.White;
            }
        }

        private void MenuMI_LostFocus(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(LinkLabel))
            {
                LinkLabel CurrentMI = (LinkLabel)sender;
                CurrentMI.BackColor = Color.White;
                CurrentMI.ForeColor = Color.Red;
            }
            if (sender.GetType() == typeof(CheckBox))
            {
                CheckBox CurrentMI = (CheckBox)sender;
                CurrentMI.BackColor = Color.White;
                CurrentMI.ForeColor = Color.Red;
            }
        }
        private void BackCommandsMI_Click(object sender, EventArgs e)
        {
            HideCommandsMenu(sender);
        }
        private void BackSettingsMI_Click(object sender, EventArgs e)
        {
            HideSettingsMenu(sender);
        }
        #endregion
        #region Coordinates Type
        /// <summary>
        /// Opens the coordinate-style submenu with the box for the current style already checked.
        /// </summary>
        private void CoordinatesSelectionMI_Click(object sender, EventArgs e)
        {
            ShortCoordinatesMI.Checked = false;
            LongCoordinatesMI.Checked = false;
            MediumCoordinatesMI.Checked = false;
            switch (Interface.CoordinatesStyle)
            {
                case COORDINATES_STYLE.SHORT:
                     ShortCoordinatesMI.Checked = true;
                    break;
                case COORDINATES_STYLE.MEDIUM:
                    MediumCoordinatesMI.Checked = true;
                    break;
                case COORDINATES_STYLE.LONG:
                    LongCoordinatesMI.Checked = true;
                    break;
            }
            // HideSettingsMenu switches keys back on, so they are switched off again here for the
            // submenu.
            HideSettingsMenu(sender);
            Interface.KeysActive = false;

            CoordsTypeMenuPanel.Left = Interface.ScreenSize.Width - CoordsTypeMenuPanel.Width;
            CoordsTypeMenuPanel.Top = 0;
            ShortCoordinatesMI.Focus();
            CoordsTypeMenuPanel.Show();

        }
        /// <summary>
        /// Returns to the settings menu with focus on the item that opened this submenu.
        /// </summary>
        private void BackCoordTypeMI_Click(object sender, EventArgs e)
        {
            HideCoordinatesTypeMenu(sender);
            ShowSettingsMenu();
            CoordinatesSelectionMI.Focus();
        }
        /// <summary>
        /// Same hide sequence as the other menus, applied to the style submenu.
        /// </summary>
        private void HideCoordinatesTypeMenu(Object sender)
        {
            Interface.KeysActive = true;

            if (sender.GetType() == typeof(LinkLabel))
            {
                ((LinkLabel)sender).Focus();
            }
            if (sender.GetType() == typeof(CheckBox))
            {
                ((CheckBox)sender).Focus();
            }
            Application.DoEvents();
            CoordsTypeMenuPanel.Hide();
            Application.DoEvents();
            DefocusControls();

        }
        #endregion
        #endregion

        #region POIS MANAGEMENT
        #region POIS FILES
        /// <summary>
        /// Shows the POI menu at the right edge at full height. POITree fills the remaining width
        /// on the left and takes focus.
        /// </summary>
        private void POIMI_Click(object sender, EventArgs e)
        {
            HideCommandsMenu(sender);
            Interface.KeysActive = false;//Disable escape and shortcuts
            POIMenuPanel.Left = Interface.ScreenSize.Width - POIMenuPanel.Width;
            POIMenuPanel.Top = 0;
            POIMenuPanel.Height = Interface.ScreenSize.Height;
            POIMenuPanel.Show();
            POITree.Top = 0;
            POITree.Left = 0;
            POITree.Height = Interface.ScreenSize.Height;
            POITree.Width = Interface.ScreenSize.Width - POIMenuPanel.Width;
            POITree.Show();
            POITree.Focus();
        }

        /// <summary>
        /// Closes the POI screen and redraws the map. AddPOIMI_Click and GotoPOIMI_Click also call
        /// it with a null sender, which is why sender is tested for null before the type test.
        /// </summary>
        private void BackPOIMI_Click(object sender, EventArgs e)
        {
            Interface.KeysActive = true;

            if ((sender != null) && (sender.GetType() == typeof(LinkLabel)))
            {
                ((LinkLabel)sender).Focus();
            }
            Application.DoEvents();
            POIMenuPanel.Hide();
            POITree.Hide();
            Application.DoEvents();
            DefocusControls();
            DrawMap();
        }

        /// <summary>
        /// Enter in the tree moves focus to AddPOIMI in the menu panel.
        /// </summary>
        private void POITree_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                AddPOIMI.Focus();
            }

        }

        /// <summary>
        /// Creates a group: an empty KML file in Interface.POIDir named after the entered name,
        /// loaded into an XmlDocument. The document and the tree node are both appended at the end,
        /// which keeps root node i paired with POIGroups[i].
        /// </summary>
        private void AddPOIGroupMI_Click(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(LinkLabel))
            {
                ((LinkLabel)sender).Focus();
            }
            Application.DoEvents();
            string name = InputName("");
            // An empty name, whether from a blank entry or an ended wait, creates nothing.
            if (name != "")
            {
                string fullName = Interface.POIDir + name + ".kml";
                CreateEmptyKML(fullName);
                XmlDocument newDoc = new XmlDocument();
                newDoc.Load(fullName);

                POIGroups.Add(newDoc);
                TreeNode newNode = POITree.Nodes.Add(name);
                newNode.Tag = fullName;
                newNode.Checked = true;
                newNode.ForeColor = MarkColor;

            }

            POITree.Focus();
        }

        /// <summary>
        /// Adds a point to the selected group, or to the group of the selected point.
        /// </summary>
        private void AddPOIMI_Click(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(LinkLabel))
            {
                ((LinkLabel)sender).Focus();
            }
            Application.DoEvents();
            TreeNode selectedNode = POITree.SelectedNode;

            if (selectedNode == null)
            {
                MessageBox.Show("Create POI Group first");
                return;
            }

            TreeNode Parent = selectedNode.Parent;
            TreeNode ParentNode = selectedNode;
            if (Parent != null)
            {
                ParentNode = Parent;
            }
            COORD newCoord = InputCoordinates(Interface.NaviCoord);

            // Both -100 (rejected) and -101 (empty) end here without a message.
            if (newCoord.Latitude <= -100)
            {
                POITree.Focus();
                return;
            }
            COORD coord = new COORD(newCoord.Latitude, newCoord.Longitude);
            // The name may come back empty; the point is added anyway.
            string name = InputName("");

            TreeNode newNode = new TreeNode(name);
            newNode.Tag = coord;
            newNode.Checked = true;

            // Index 0 matches AddPOI2KML, which places the new Placemark first in the order its
            // walk counts them.
            ParentNode.Nodes.Insert(0, newNode);

            // The GPS height is stored only when the point equals the current position and that
            // position is not marked obsolete; otherwise the height is 0. The comparison uses the
            // formatted text, so coordinates that display the same count as equal.
            double height = 0;
            string coordText = ConvertCoordinateToText(coord.Latitude, COORDINATE_TYPE.LATITUDE) + ConvertCoordinateToText(coord.Longitude, COORDINATE_TYPE.LONGITUDE);
            string naviCoordText = ConvertCoordinateToText(Interface.NaviCoord.Latitude, COORDINATE_TYPE.LATITUDE) + ConvertCoordinateToText(Interface.NaviCoord.Longitude, COORDINATE_TYPE.LONGITUDE);
            if ((coordText == naviCoordText) && !Interface.ObsoleteNaviCoord)
            {
                height = Gps.Data.height;
            }
            if (!AddPOI2KML(newNode, height))
            {
                MessageBox.Show("Error adding POI");
                POITree.Focus();
                return;
            }
            else
            {
                newNode.ForeColor = MarkColor;
            }
            // A point added at the current position closes the POI screen and returns to the map.
            if (coordText == naviCoordText)
            {
                BackPOIMI_Click(null, null);
                return;
            }

            POITree.Focus();
        }

        /// <summary>
        /// Inserts a Placemark for newNode into its group's document and writes the whole document
        /// back to the group's file. It returns false only when the write fails.
        /// </summary>
        private bool AddPOI2KML(TreeNode newNode, double height)
        {
            TreeNode selectedNode = newNode.Parent;
            int Index = selectedNode.Index;

            XmlDocument doc = (XmlDocument)POIGroups[Index];
            Stack stk = new Stack();
            XmlNode nextPlacemark = null, parentNode = null;
            bool found = false;
            // Stack walk shared with the delete and rename helpers. Each popped element's children
            // are scanned in document order; children that are not Placemarks are pushed and
            // visited last-pushed first. If there is no Placemark at all, parentNode stays the kml
            // element.
            foreach (XmlNode sub in doc.ChildNodes)
            {
                if (sub.Name == "kml")
                {
                    stk.Push(sub);
                    nextPlacemark = null;
                    parentNode = sub;
                }
                while ((stk.Count > 0) && !found)
                {
                    XmlNode aux = (XmlNode)stk.Pop();
                    foreach (XmlNode node in aux)
                    {
                        if (node.Name == "Placemark")
                        {
                            nextPlacemark = node;
                            parentNode = aux;
                            found = true;
                            break;
                        }
                        else
                        {
                            stk.Push(node);
                        }
                    }
                }
                if (found)
                {
                    break;
                }

            }
            XmlElement newElement = doc.CreateElement("Placemark");
            {
                XmlElement nameElement = doc.CreateElement("name");
                nameElement.InnerText = newNode.Text;

                XmlElement descriptionElement = doc.CreateElement("description");
                descriptionElement.InnerText = newNode.Text;

                XmlElement pointElement = doc.CreateElement("Point");

                XmlElement coordinatesElement = doc.CreateElement("coordinates");
                COORD point = (COORD)newNode.Tag;
                // KML order is longitude, latitude, height. Example: latitude 40.5, longitude -3.7
                // and height 0 give "-3.7,40.5,0.0".
                string coordinates = point.Longitude.ToString(Interface.provider) + "," +
                                              point.Latitude.ToString(Interface.provider) + ","
                                             + height.ToString("0.0", Interface.provider);
                coordinatesElement.InnerText = coordinates;
                pointElement.AppendChild(coordinatesElement);

                newElement.AppendChild(nameElement);
                newElement.AppendChild(descriptionElement);
                newElement.AppendChild(pointElement);
                // Inserting before the found Placemark in the same parent makes the new one the
                // first the walk meets, which matches tree index 0. With no Placemark found, it is
                // appended to kml.
                if (nextPlacemark != null)
                {
                    parentNode.InsertBefore(newElement, nextPlacemark);
                }
                else
                {
                    parentNode.AppendChild(newElement);
                }
            }
            // A failed write leaves the change in the in-memory document; only the return value
            // reports it.
            try
            {
                string path = (string)selectedNode.Tag;
                // A null encoding makes XmlTextWriter write UTF-8.
                using (XmlTextWriter writer = new XmlTextWriter(path, null))
                {
                    writer.Formatting = Formatting.Indented;
                    doc.WriteTo(writer);
                    writer.Flush();
                } // the using statement automatically calls Dispose() which closes the stream
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes either the selected group (its document, tree node and file) or the selected
        /// point (its Placemark, then its tree node).
        /// </summary>
        private void DeletePOIMI_Click(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(LinkLabel))
            {
                ((LinkLabel)sender).Focus();
            }
            Application.DoEvents();
            TreeNode selectedNode = POITree.SelectedNode;

            if (selectedNode == null)
            {
                MessageBox.Show("Select POI to delete");
                return;
            }

            TreeNode Parent = selectedNode.Parent;

            if (Parent == null)
            {
                // The path is read before the node is removed. The document and the node are
                // removed at the same index so they stay paired.
                string path = (string)selectedNode.Tag;
                POIGroups.RemoveAt(selectedNode.Index);
                POITree.Nodes.RemoveAt(selectedNode.Index);
                File.Delete(path);
            }
            else
            {
                // The point's tree node is removed only after its file was rewritten.
                if (DeletePOIInKML(selectedNode))
                {
                    POITree.Nodes[Parent.Index].Nodes.RemoveAt(selectedNode.Index);
                }
            }
            // Focus returns to the tree only while groups remain.
            if (POIGroups.Count > 0)
            {
                POITree.Focus();
            }
        }
        /// <summary>
        /// Removes the Placemark whose count in the walk equals the node's index among its
        /// siblings, then rewrites the group file. Example: for index 2, the first two Placemarks
        /// met are skipped and the third is removed.
        /// </summary>
        private bool DeletePOIInKML(TreeNode selectedNode)
        {
            TreeNode Parent = selectedNode.Parent;
            int groupIndex = Parent.Index;
            int nodeIndex = selectedNode.Index;
            XmlDocument doc = (XmlDocument)POIGroups[groupIndex];
            Stack stk = new Stack();
            int index = 0;
            bool found = false;

            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.Name == "kml")
                {
                    stk.Push(node);
                }
                // This is the same walk as in AddPOI2KML, so the numbering agrees with where new
                // points were inserted.
                while ((stk.Count > 0) && !found)
                {

                    XmlNode aux = (XmlNode)stk.Pop();

                    foreach (XmlNode sub in aux)
                    {


                        if (sub.Name == "Placemark")
                        {
                            if (index == nodeIndex)
                            {
                                aux.RemoveChild(sub);
                                found = true;
                                // Leaving the loop at once matters, because the child list was
                                // just changed while it was being enumerated.
                                break;
                            }
                            index++;
                        }
                        else
                        {
                            stk.Push(sub);
                        }
                    }
                }
                if (found)
                {
                    break;
                }

            }
            // The file is rewritten, and true returned, whenever the write succeeds, whether or
            // not a Placemark was found.
            string file = (string)Parent.Tag;
            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(file, null))
                {
                    writer.Formatting = Formatting.Indented;
                    doc.WriteTo(writer);
                    writer.Flush();
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Renames the selected group's file or the selected point's Placemark, offering the
        /// current text as the starting name.
        /// </summary>
        private void RenamePOIMI_Click(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(LinkLabel))
            {
                ((LinkLabel)sender).Focus();
            }
            Application.DoEvents();
            if (POITree.SelectedNode == null)
            {
                MessageBox.Show("Select POI to rename");
                return;
            }

            string name = InputName(POITree.SelectedNode.Text).Trim();
            TreeNode selectedNode = POITree.SelectedNode;
            TreeNode Parent = selectedNode.Parent;
            // A group's name becomes a file name and must not be blank; a point's name may be.
            if (Parent == null)
            {
                if (name == "")
                {
                    MessageBox.Show("File name cannot be blank");
                }
                else
                {
                    string path = (string)selectedNode.Tag;
                    // The group's Tag and Text change only when File.Move succeeds. The loaded
                    // document in POIGroups keeps its index.
                    string newPath = Interface.POIDir + name + ".kml";
                    try
                    {
                        File.Move(path, newPath);
                        selectedNode.Tag = newPath;
                        selectedNode.Text = name;
                    }
                    catch (System.Exception)
                    {
                        MessageBox.Show("File cannot be renamed: please check file or name");
                    }
                }
            }
            else
            {
                // As for a group, the node is renamed only when the file was written.
                if (RenamePOIInKML(selectedNode, name))
                {
                    selectedNode.Text = name;
                }
            }
            POITree.Focus();
        }

        /// <summary>
        /// Sets the name element of the Placemark at the node's index and rewrites the file;
        /// returns false when the file could not be written.
        /// </summary>
        private bool RenamePOIInKML(TreeNode selectedNode, string name)
        {
            TreeNode Parent = selectedNode.Parent;
            int groupIndex = Parent.Index;
            int nodeIndex = selectedNode.Index;
            XmlDocument doc = (XmlDocument)POIGroups[groupIndex];
            Stack stk = new Stack();
            int index = 0;
            bool found = false;

            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.Name == "kml")
                {
                    stk.Push(node);
                }
                while ((stk.Count > 0) && !found)
                {

                    XmlNode aux = (XmlNode)stk.Pop();

                    foreach (XmlNode sub in aux)
                    {


                        if (sub.Name == "Placemark")
                        {
                            if (index == nodeIndex)
                            {
                                // Every child named name is set. A Placemark without one keeps its
                                // old name in the file while the tree shows the new one.
                                foreach (XmlNode subsub in sub)
                                {
                                    if (subsub.Name == "name")
                                    {
                                        subsub.InnerText = name;
                                    }
                                }
                                found = true;
                                break;
                            }
                            index++;
                        }
                        else
                        {
                            stk.Push(sub);
                        }
                    }
                }
                if (found)
                {
                    break;
                }

            }
            // The whole document is written back, as in DeletePOIInKML.
            string file = (string)selectedNode.Parent.Tag;
            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(file, null))
                {
                    writer.Formatting = Formatting.Indented;
                    doc.WriteTo(writer);
                    writer.Flush();
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves the map to the selected point. Groups are rejected, since only point nodes carry a
        /// COORD Tag.
        /// </summary>
        private void GotoPOIMI_Click(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(LinkLabel))
            {
                ((LinkLabel)sender).Focus();
            }
            Application.DoEvents();
            TreeNode selectedNode = POITree.SelectedNode;

            if (selectedNode == null)
            {
                MessageBox.Show("Select POI to go to");
                return;
            }

            TreeNode Parent = selectedNode.Parent;
            if (Parent == null)
            {
                MessageBox.Show("Select POI to go to");
                POITree.Focus();
                return;
            }
            // The POI screen is closed before the navigation position changes. Its own DrawMap
            // therefore runs first, and the one below shows the new position.
            BackPOIMI_Click(null, null);
            Interface.NaviCoord = new COORD((COORD)selectedNode.Tag);
            Interface.FreeNaviCoord = true;
            Interface.OldNaviCoord = new COORD(Interface.NaviCoord);
            // As in GotoMI_Click, the GPS timer stops, the device closes, and the moving state and
            // tick count are reset.
            if (Gps.Device.Opened)
            {

                GpsTimer.Enabled = false;
                Gps.Close();
                Interface.Moving = false;
                Interface.CannotConnectTicks = 0;
            }

            DrawMap();
        }
        #endregion
        #endregion
        #endregion
    }
}
