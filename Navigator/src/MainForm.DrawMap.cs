/*
 * Renders one frame of the navigation screen. It picks the map tiles around the current position,
 * loads each from the tile cache or from its map file, and draws them. It then overlays map
 * borders, points of interest, the position marker and status text. Tile selection runs first for
 * the current zoom and falls back to another zoom when nothing is found. The first tile drawn
 * fixes the projection used for POIs and the kilometre scale. The Maps tile cache is shared state:
 * slots used this frame are marked in cacheChecked and unmarked ones are evicted after drawing. In
 * rotate view the screen bitmap is cropped into DX.Screen and drawn as a rotated Direct3D texture.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Navigator
{
    public partial class MainForm : Form
    {
        private void DrawMap()
        {
            // Nothing is drawn or invalidated while the interface isn't running; otherwise
            // RefreshingScreen is raised before any work starts.
            if (!Interface.Running)
            {
                return;
            }

            Interface.RefreshingScreen = true;

            int totalMaps = 0;
            // maps and files are parallel lists of the tiles to draw. Entry k holds the index into
            // the Maps arrays and the tile number inside that map's file. There are at most
            // MaxMaps entries.
            int[] maps = new int[Maps.MaxMaps];
            int[] files = new int[Maps.MaxMaps];
            Font font;
            string text;
            SolidBrush brush;
            SizeF textSize;
            int textOffsetX, textOffsetY;
            int mapWidth = 0, mapHeight = 0;

            // Coordinates of the first drawn map, used to place the POI.
            COORD firstNE = null;
            COORD firstSW = null;
            COORD firstCalibration = null;

            Graphics canvas = Interface.Canvas;

            // Rotating view is used only when DX is available, the menu option is checked, and the
            // position is neither free nor obsolete; any other combination falls back to fixed.
            if (!DX.Available || !RotatingMapMI.Checked || Interface.FreeNaviCoord || Interface.ObsoleteNaviCoord)
            {
                Interface.ViewMode = VIEW_MODE.FIXED;
            }
            else
            {
                Interface.ViewMode = VIEW_MODE.ROTATE;
            }

            Color naviColor = Color.Red;
            Color bufferColor = Color.Yellow;

            // Map type 1 gets a red marker with a yellow outline; every other type gets blue with
            // cyan.
            if (Interface.MapType != 1)
            {
                naviColor = Color.Blue;
                bufferColor = Color.Cyan;
            }

            // Устанавливаем размеры/соотношения для отрисовки указателя
            float xFactor = Interface.ScreenSize.Width / 480.0f;
            // In rotate view the factor comes from the square DX surface size instead of the
            // screen width.
            if (Interface.ViewMode == VIEW_MODE.ROTATE)
            {
                xFactor = DX.ScreenSize / 480.0f;
            }

            // Example: a 240 px wide screen gives xFactor 0.5, pointerSize 4, a 1.5 px marker pen
            // and a 3.5 px buffer pen.
            int pointerSize = (int)(8 * xFactor);

            Pen penGPS = new Pen(naviColor, 3 * xFactor);
            // The buffer pen is 2 px wider than the marker pen, so drawing it first leaves an
            // outline of the buffer color around each marker stroke.
            Pen penBuffer = new Pen(bufferColor, penGPS.Width + 2);

            double pixelsPerKm = 0;

            // Screen sizes are integers, so the halving truncates before the conversion to double:
            // a width of 481 gives 240.
            double canvasMidWidth = Interface.ScreenSize.Width / 2;
            double canvasMidHeight = Interface.ScreenSize.Height / 2;

            // Запускаем цикл, который будет перебирать зум-уровни.
            // Если за итерацию не будет найдено ни одной карты, мы уменьшаем зум на единицу и делаем новую итерацию.
            // Так следует продолжать до тех пор, пока не будет найдена хоть одна карта.
            do
            {
                // Every registered map is scanned. A map qualifies only if it has the current
                // MapType and its SavedZoomLevels character at the current zoom isn't '-'.
                for (int mapIndex = 0; mapIndex < Maps.TotalMaps; mapIndex++)
                {
                    // Если карта для текущего зум-уровня существует и разрешена для данного вида карт
                    if (Maps.MapType[mapIndex] == Interface.MapType && Maps.SavedZoomLevels[mapIndex][Interface.Zoom] != '-')
                    {
                        Point mapNorthEast = new Point();                              // для экранных координат
                        Point mapSouthWest = new Point();
                        double worldPointX = 0.0;
                        double worldPointY = 0.0;

                        // Only maps for which GetMapScreenCoords returns true are tiled. The
                        // worldPointX/worldPointY it fills are measured against MapWidth/MapHeight
                        // below.
                        if (GetMapScreenCoords(mapIndex, Maps.NE[mapIndex], Maps.SW[mapIndex], ref worldPointX, ref worldPointY, ref mapNorthEast, ref mapSouthWest))
                        {
                            // Расчет смещения для первой карты файла заданного масштаба
                            int zoomOffset = Interface.Zoom - Maps.Zoom[mapIndex];
                            int firstmap = 0;
                            // Tiles are numbered in the file zoom by zoom, so all coarser levels
                            // come first with 1, 4, 16 ... tiles. With zoomOffset 2, firstmap is
                            // 1+4=5 and mapsInRow is 4, so this zoom uses tile numbers 5 to 20.
                            for (int i = 0; i < zoomOffset; ++i) firstmap += (int)Math.Pow(4, i);

                            // Расчет количества карт в ряду/столбце для заданного масштаба карты
                            int mapsInRow = (int)Math.Pow(2, zoomOffset);

                            // Расчет размеров всех отображаемых данным масштабом карт
                            double tileWidth = Maps.MapWidth[mapIndex] / (double)mapsInRow;
                            // The map extent is split evenly into mapsInRow columns and rows: a
                            // 1024 wide map with 4 per row gives 256 per tile.
                            double tileHeight = Maps.MapHeight[mapIndex] / (double)mapsInRow;

                            // Расчет coord в масштабе данного размера карты
                            double mapWorldPointX = worldPointX / tileWidth;
                            // Y is flipped against MapHeight so tile rows are counted from the top
                            // while worldPointY grows upward.
                            double mapWorldPointY = (Maps.MapHeight[mapIndex] - worldPointY) / tileHeight;

                            // Расчет размеров половины экрана в масштабе карты
                            double mapScreenHalfWidth = canvasMidWidth / Maps.MapWidth[mapIndex];
                            double mapScreenHalfHeight = canvasMidHeight / Maps.MapHeight[mapIndex];

                            // Расчет угловых coord в масштабе карты
                            double mapScreenRight = mapWorldPointX + mapScreenHalfWidth;
                            double mapScreenLeft = mapWorldPointX - mapScreenHalfWidth;
                            double mapScreenTop = mapWorldPointY - mapScreenHalfHeight;
                            double mapScreenBottom = mapWorldPointY + mapScreenHalfHeight;

                            // Расчет экранной координаты карт
                            int finalMapIndexX1 = (int)Math.Floor(mapScreenRight);
                            // Flooring yields the tile column or row holding each screen edge: X1
                            // is the right edge, X2 the left, Y1 the top and Y2 the bottom.
                            int finalMapIndexX2 = (int)Math.Floor(mapScreenLeft);
                            int finalMapIndexY1 = (int)Math.Floor(mapScreenTop);
                            int finalMapIndexY2 = (int)Math.Floor(mapScreenBottom);

                            // An edge near a tile boundary widens the range by one tile. A right
                            // edge at 2.8 has fraction 0.8 > 0.7, so column 3 is added. A left
                            // edge at 1.2 has fraction 0.2 < 0.3, so column 0 is added.
                            if (mapScreenRight - finalMapIndexX1 > 0.7) ++finalMapIndexX1;
                            if (mapScreenLeft - finalMapIndexX2 < 0.3) --finalMapIndexX2;
                            if (mapScreenTop - finalMapIndexY1 < 0.3) --finalMapIndexY1;
                            if (mapScreenBottom - finalMapIndexY2 > 0.7) ++finalMapIndexY2;

                            // The ranges may run past the grid; the bounds test below drops those
                            // cells.
                            for (int j = finalMapIndexY1; j <= finalMapIndexY2; j++)
                            {
                                for (int i = finalMapIndexX2; i <= finalMapIndexX1; i++)
                                {
                                    if (i < mapsInRow && i >= 0 && j < mapsInRow && j >= 0)
                                    {
                                        // Row-major numbering inside the zoom block: j=1, i=2 with
                                        // mapsInRow 4 gives idx 6, and with firstmap 5 the file
                                        // tile is 11.
                                        int idx = j * mapsInRow + i;
                                        int idxFinal = firstmap + idx;

                                        // Once MaxMaps tiles are collected, further ones are
                                        // dropped without notice.
                                        if (totalMaps < Maps.MaxMaps)
                                        {
                                            maps[totalMaps] = mapIndex;
                                            files[totalMaps] = idxFinal;
                                            totalMaps++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // When nothing was found, GetClosestZoom supplies another zoom and the scan
                // repeats. If it returns the same zoom, the loop ends with totalMaps 0 and "No
                // Map" is drawn. Any found tile ends the loop at once, so Interface.Zoom may
                // differ from its value on entry.
                if (totalMaps == 0)
                {
                    int oldZoom = Interface.Zoom;
                    Interface.Zoom = GetClosestZoom();
                    if (Interface.Zoom == oldZoom)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            } while (true);

            // oldCachedMaps is the cache capacity for this frame. It starts at MaxMaps and drops
            // whenever a failed load evicts a slot, so new tiles stop being cached beyond the
            // reduced count.
            int oldCachedMaps = Maps.MaxMaps;
            bool[] cacheChecked = new bool[oldCachedMaps];
            for (int i = 0; i < cacheChecked.Length; i++) cacheChecked[i] = false;

            brush = new SolidBrush(Color.Black);
            // The whole screen is cleared to black first, so any area no tile covers stays black.
            canvas.FillRectangle(brush, 0, 0, Interface.ScreenSize.Width, Interface.ScreenSize.Height);
            if (totalMaps == 0)
            {
                font = new Font("Arial", 20, FontStyle.Regular);
                text = "No Map";
                textSize = canvas.MeasureString(text, font);
                textOffsetX = -3;
                textOffsetY = -13;
                brush = new SolidBrush(Color.Red);
                // The message is centred on the navigation point, shifted by the fixed offsets and
                // 70 px lower.
                canvas.DrawString(text, font, brush, Interface.ScreenNaviPoint.X - textSize.Width / 2.0f + textOffsetX, Interface.ScreenNaviPoint.Y - textSize.Height / 2.0f + textOffsetY + 70);
            }

            for (int i = 0; i < totalMaps; i++)
            {
                int mid = maps[i];
                string filename = Maps.Files[mid];
                // The cache key joins the file name and the tile number with "=", for example the
                // file name followed by "=11". Different tiles of one file are therefore cached
                // apart.
                string cachedName = filename + "=" + files[i];
                Bitmap screen = null;
                COORD ne = null;
                COORD sw = null;
                bool overflowCache = false;

                // search for loaded map into cache
                int cid;
                // This is a linear search; on a miss cid ends equal to TotalCachedMaps.
                for (cid = 0; cid < Maps.TotalCachedMaps; cid++)
                {
                    if (cachedName == Maps.CachedMapNames[cid])
                    {
                        break;
                    }
                }

                // Holds temporary map coordinates.
                Point screenSW = new Point();
                Point screenNE = new Point();

                // These are the X,Y of the current piece of mapping in the world
                double worldPointX = -1d;
                double worldPointY = 0d;

                // On a hit the corners are copied from the cache and the screen position is
                // recomputed, since the navigation point may have moved since the tile was cached.
                if (cid < Maps.TotalCachedMaps)
                {
                    // Если карта кеширована, просто загружаем ее из кеша
                    screen = Maps.CachedMaps[cid];
                    ne = new COORD(Maps.CachedNE[cid]);
                    sw = new COORD(Maps.CachedSW[cid]);

                    if (!GetMapScreenCoords(mid, ne, sw, ref worldPointX, ref worldPointY, ref screenNE, ref screenSW))
                    {
                        cacheChecked[cid] = false; // remove outdated map from cache
                        continue;
                    }

                    cacheChecked[cid] = true; // touch map in cache
                }
                else
                {
                    // Если карта не кеширована, организовываем попытку цикла.
                    // В случае неудачи этот цикл даст возможность "переиндексировать" файл и попробовать еще раз.
                    // Попытка прекращается либо после успешной загрузки файла в кеш, либо после невозможности открыть файл.
                    cid = -1;
                    // The loop leaves through break after one read, successful or not, or through
                    // return on an error it cannot recover from. Each continue retries after
                    // reopening the stream or evicting a cache slot.
                    while (true)
                    {
                        FileStream fileStream = null;

                        // Устанавливаем поток на позицию записи внутри файла и считываем оффсет для первой карты блока данного масштаба.
                        try
                        {
                            fileStream = Maps.FileStreams[mid];
                            // The index table starts at byte 32 with 8 bytes per tile number, so
                            // tile 11 is looked up at byte 120.
                            fileStream.Position = 32 + files[i] * 8;
                        }
                        catch (Exception)
                        {
                            // When the stored stream can't be positioned (for example it is null),
                            // the file is reopened, stored for later frames, and the step retried.
                            // An exception from File.OpenRead itself isn't caught here and leaves
                            // DrawMap.
                            Maps.FileStreams[mid] = File.OpenRead(Maps.Files[mid]);
                            continue;
                        }

                        try
                        {
                            byte[] data = new byte[8];
                            fileStream.Read(data, 0, 8);
                            // BitConverter reads the 64-bit offset in machine byte order.
                            long offset = BitConverter.ToInt64(data, 0);
                            offset += 11;
                            fileStream.Position = offset;

                            // Считываем код карты (координаты сторон и их размер в пикселях, всего 40 байт)
                            data = new byte[40];
                            fileStream.Read(data, 0, 40);

                            // Skip integrity test
                            fileStream.Position = fileStream.Position + 4;

                            // The 40 bytes are taken as ASCII text, and DecodeFileCode turns them
                            // into the tile's SW and NE corners.
                            string infoPart = System.Text.Encoding.ASCII.GetString(data, 0, 40);

                            ne = new COORD();
                            sw = new COORD();

                            DecodeFileCode(infoPart, ref sw, ref ne);

                            // The image body is read only for a tile GetMapScreenCoords accepts.
                            // Otherwise screen stays null and the loop breaks, so nothing is drawn
                            // or cached for this tile.
                            if (GetMapScreenCoords(mid, ne, sw, ref worldPointX, ref worldPointY, ref screenNE, ref screenSW))
                            {
                                // Считываем размер блока данных карты
                                data = new byte[4];
                                fileStream.Read(data, 0, 4);
                                // The block is a 32-bit byte count followed by that many bytes of
                                // image data, which Bitmap decodes from a stream.
                                int mapSize = BitConverter.ToInt32(data, 0);

                                // Если карта "пустая" (нет даже маленькой псевдо-карты) - пропускаем.
                                if (mapSize == 0) break;

                                // Считываем тело карты и создаем объект Bitmap для ее последующей отрисовки на поверхности окна программы.
                                data = new byte[mapSize];
                                fileStream.Read(data, 0, mapSize);

                                using (MemoryStream bitmapStream = new MemoryStream(data))
                                {
                                    screen = new Bitmap(bitmapStream);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Освобождаем место в кеше и пробуем еще раз.
                            if (Maps.TotalCachedMaps > 0)
                            {
                                // Any failure in reading or decoding frees the most recently added
                                // cache slot and repeats the whole read, which also lowers this
                                // frame's capacity. With an empty cache the screen is painted red
                                // with the exception text, and the method returns before drawing
                                // the rest of the frame.
                                Maps.TotalCachedMaps--;
                                oldCachedMaps = Maps.TotalCachedMaps;
                                Maps.CachedMaps[Maps.TotalCachedMaps].Dispose();

                                continue;
                            }

                            // This is for failback if general memory error
                            canvas.FillRectangle(new SolidBrush(Color.Red), 0, 0, Interface.ScreenSize.Width, Interface.ScreenSize.Height);

                            text = "ERROR: " + ex.Message;
                            WriteText(text, 1, SIDE.TOP, SIDE.LEFT);

                            Invalidate();
                            return;
                        }

                        break;
                    }
                }

                if (screen != null)
                {
                    // Если свободное место в кеше есть, закешируем карту, если нет - запишем в нее признак "перезаписать".
                    // Тут же и копируем картинку на поверхность окна.
                    if (Maps.TotalCachedMaps < oldCachedMaps)
                    {
                        if (cid == -1)
                        {
                            // Кеширование карты
                            Maps.CachedMaps[Maps.TotalCachedMaps] = screen;
                            Maps.CachedMapNames[Maps.TotalCachedMaps] = cachedName;
                            // The new slot counts as used, so the end-of-frame eviction keeps it.
                            cacheChecked[Maps.TotalCachedMaps] = true;
                            Maps.CachedNE[Maps.TotalCachedMaps] = new COORD(ne);
                            Maps.CachedSW[Maps.TotalCachedMaps] = new COORD(sw);
                            Maps.TotalCachedMaps++;
                        }
                    }
                    else if (cid == -1)
                    {
                        overflowCache = true;
                    }

                    // Запоминаем параметры первой отображаемой карты
                    if (firstNE == null)
                    {
                        mapHeight = screen.Height;
                        mapWidth = screen.Width;
                        firstNE = new COORD(ne);
                        firstSW = new COORD(sw);
                        firstCalibration = new COORD(Maps.Calibration[mid]);
                    }

                    // screenSW and screenNE are offsets from the navigation point. Y grows
                    // upward in map space, which is why it is subtracted.
                    canvas.DrawImage(screen, screenSW.X + Interface.ScreenNaviPoint.X, Interface.ScreenNaviPoint.Y - screenNE.Y);

                    if (overflowCache) screen.Dispose();

                    // Scale is computed only once per frame, from the first tile drawn.
                    if (pixelsPerKm == 0)
                    {
                        // Определение натуральных размеров изображения карты (при заданном масштабе).
                        double earthRadiusKm = 6378.1366; // WGS84
                        // This is the radius of the parallel at the current latitude, not at the
                        // tile's. At 60° it is half of 6378.1 km. A tile spanning 1° (0.01745 rad)
                        // is then about 55.7 km wide, and with ImageWidth 512 that gives about 9.2
                        // px per km.
                        double earthRadius = earthRadiusKm * Math.Cos(DegreeToRadian(Interface.NaviCoord.Latitude));
                        double westY = DegreeToRadian(sw.Longitude);
                        double eastY = DegreeToRadian(ne.Longitude);

                        // For a tile that crosses the antimeridian, west 179° and east -179°,
                        // adding 2π to the east edge gives a 2° span instead of a negative one.
                        if (eastY < westY)
                        {
                            eastY += 2 * Math.PI;
                        }

                        double angleY = eastY - westY;
                        double worldLength = angleY * earthRadius;
                        // Pixels per kilometre of ground along the parallel. The scale bar
                        // multiplies its lengths in kilometres by it.
                        pixelsPerKm = Maps.ImageWidth[mid] / worldLength;
                    }
                }
            }

            if (ZoomX2MI.Checked && Interface.ViewMode == VIEW_MODE.FIXED)
            {
                // In magnified view the scale is doubled so the scale bar matches the enlarged
                // image.
                pixelsPerKm *= 2;
                int ZOOM_IN = 2;
                int canvasZoomWidth = Interface.Screen.Width / ZOOM_IN;
                int canvasZoomHeight = Interface.Screen.Height / ZOOM_IN;

                int centerX = Interface.Screen.Width / 2;
                int centerY = Interface.Screen.Height / 2;

                // The central half-size region of Interface.Screen is stretched over the whole
                // canvas: for 480×640 the source rectangle is (120, 160, 240, 320).
                canvas.DrawImage(Interface.Screen, new Rectangle(0, 0, Interface.Screen.Width, Interface.Screen.Height), new Rectangle(centerX - canvasZoomWidth / 2, centerY - canvasZoomHeight / 2, canvasZoomWidth, canvasZoomHeight), GraphicsUnit.Pixel);
            }

            // Draw the borders of maps that have more detailed zoom levels.
            if (DisplayMapBordersMI.Checked)
            {
                for (int i = 0; i < Maps.TotalMaps; i++)
                {
                    // Если карта разрешена для данного вида карт
                    if (Maps.MapType[i] == Interface.MapType)
                    {
                        // SavedZoomLevels is indexed by zoom. A '+' at a position above the
                        // current zoom marks a more detailed level, and only such maps get a
                        // border.
                        if (Maps.SavedZoomLevels[i].LastIndexOf('+') > Interface.Zoom)
                        {
                            // Screen coords.
                            Point mapNorthEast = new Point(); // For screen coords.
                            Point mapSouthWest = new Point(); // For screen coords.

                            // These are the X,Y of the current piece of mapping in the world
                            double worldPointX = 0.0;
                            double worldPointY = -1.0;

                            // The return value isn't used; only the world point it fills matters
                            // here.
                            GetMapScreenCoords(i, Maps.NE[i], Maps.SW[i], ref worldPointX, ref worldPointY, ref mapNorthEast, ref mapSouthWest);

                            // Map coordinates are scaled to the current zoom: Zoom 12 on a map
                            // with base zoom 10 gives a factor of 4.
                            double scale = Math.Pow(2, Interface.Zoom - Maps.Zoom[i]);

                            // Calculate screen coords now.
                            mapNorthEast.X = (int)((Maps.MapWidth[i] - worldPointX) * scale);
                            mapNorthEast.Y = (int)((Maps.MapHeight[i] - worldPointY) * scale);
                            mapSouthWest.X = (int)(-worldPointX * scale);
                            mapSouthWest.Y = (int)(-worldPointY * scale);

                            if (ZoomX2MI.Checked && Interface.ViewMode == VIEW_MODE.FIXED)
                            {
                                // In magnified view the offsets are doubled to match the enlarged
                                // image.
                                mapNorthEast.X *= 2;
                                mapNorthEast.Y *= 2;
                                mapSouthWest.X *= 2;
                                mapSouthWest.Y *= 2;
                            }

                            int finalLeft = mapSouthWest.X + Interface.ScreenNaviPoint.X;
                            int finalTop = Interface.ScreenNaviPoint.Y - mapNorthEast.Y;
                            // The +1 makes the size include both edge pixels.
                            int finalWidth = mapNorthEast.X - mapSouthWest.X + 1;
                            int finalHeight = mapNorthEast.Y - mapSouthWest.Y + 1;

                            Pen borderPen = new Pen(Color.Red);
                            canvas.DrawRectangle(borderPen, finalLeft, finalTop, finalWidth, finalHeight);

                            if (finalWidth >= 4 && finalHeight >= 4) // Won't look nice when map is too tiny
                            {
                                borderPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                                // The dashed rectangle inset by one pixel sits inside the solid
                                // one, forming a double border.
                                canvas.DrawRectangle(borderPen, finalLeft + 1, finalTop + 1, finalWidth - 2, finalHeight - 2);
                            }
                        }
                    }
                }
            }

            // Отображение POI.
            if (firstNE != null)
            {
                double halfWidth = canvasMidWidth;
                double halfHeight = canvasMidHeight;
                // Only the central half of the image is visible when magnified, so the visible
                // longitude and latitude ranges are halved.
                if (ZoomX2MI.Checked && Interface.ViewMode == VIEW_MODE.FIXED)
                {
                    halfWidth /= 2;
                    halfHeight /= 2;
                }

                double calibrationLatitude = firstCalibration.Latitude;
                double calibrationLongitude = firstCalibration.Longitude;
                // The map edges are taken relative to the calibration of the first tile's map.
                double eastLongitude = firstNE.Longitude - calibrationLongitude;
                double westLongitude = firstSW.Longitude - calibrationLongitude;
                double naviLongitude = Interface.NaviCoord.Longitude;

                // Edges that cross the antimeridian are unwrapped, as in the km scale above but in
                // degrees.
                if (eastLongitude < westLongitude)
                {
                    eastLongitude += 360;
                }

                // longitudeShift is twice the distance from the navigation longitude to the map
                // centre. If shifting both edges by 360 brings the map nearer, they are shifted.
                // Example: west -179, east -178, navigation 179 gives -715; adding 720 gives 5, so
                // both edges get +360.
                double longitudeShift = eastLongitude - naviLongitude + westLongitude - naviLongitude;
                if (Math.Abs(longitudeShift) > Math.Abs(longitudeShift - 720))
                {
                    eastLongitude -= 360;
                    westLongitude -= 360;
                }
                if (Math.Abs(longitudeShift) > Math.Abs(longitudeShift + 720))
                {
                    eastLongitude += 360;
                    westLongitude += 360;
                }

                // Горизонтальный масштаб (пикселы на градус) и видимые границы по долготе
                double pixelsPerDegree = mapWidth / (eastLongitude - westLongitude);
                double naviX = pixelsPerDegree * naviLongitude;
                double rightLongitude = (naviX + halfWidth) / pixelsPerDegree;
                double leftLongitude = (naviX - halfWidth) / pixelsPerDegree;

                // Вертикальный масштаб в проекции Меркатора и видимые границы по широте
                double northAngle = Math.PI / 4 + DegreeToRadian(firstNE.Latitude - calibrationLatitude) / 2;
                double southAngle = Math.PI / 4 + DegreeToRadian(firstSW.Latitude - calibrationLatitude) / 2;
                double naviAngle = Math.PI / 4 + DegreeToRadian(Interface.NaviCoord.Latitude) / 2;
                double pixelsPerMercator = mapHeight / Math.Log(Math.Tan(northAngle) / Math.Tan(southAngle));
                double naviY = pixelsPerMercator * Math.Log(Math.Tan(naviAngle));
                double topLatitude = RadianToDegree(2 * Math.Atan(Math.Exp((naviY + halfHeight) / pixelsPerMercator)) - Math.PI / 2);
                double bottomLatitude = RadianToDegree(2 * Math.Atan(Math.Exp((naviY - halfHeight) / pixelsPerMercator)) - Math.PI / 2);

                // The circle grows with zoom: Zoom 10 gives an 8 px circle with poiRadius 5.
                int poiSize = (int)(Interface.Zoom * 0.8);
                int poiRadius = poiSize / 2 + 1;
                Pen poiPen = new Pen(naviColor, 2);
                Pen poiBufferPen = new Pen(bufferColor, 4);
                SolidBrush poiBrush = null;
                // Label text is yellow on map type 1 and black otherwise.
                if (Interface.MapType == 1)
                {
                    poiBrush = new SolidBrush(Color.Yellow);
                }
                else
                {
                    poiBrush = new SolidBrush(Color.Black);
                }

                font = new Font("Arial", 8, FontStyle.Regular);

                // Only checked groups and checked points inside them are drawn, and each point's
                // Tag is cast to COORD.
                foreach (TreeNode group in POITree.Nodes)
                {
                    if (!group.Checked)
                    {
                        continue;
                    }

                    foreach (TreeNode poi in group.Nodes)
                    {
                        if (!poi.Checked)
                        {
                            continue;
                        }

                        double poiLatitude = ((COORD)poi.Tag).Latitude;
                        double poiLongitude = ((COORD)poi.Tag).Longitude;

                        // Points outside the visible longitude and latitude box are skipped before
                        // any projection.
                        if (poiLongitude < leftLongitude || poiLongitude > rightLongitude || poiLatitude < bottomLatitude || poiLatitude > topLatitude)
                        {
                            continue;
                        }

                        double poiAngle = Math.PI / 4 + DegreeToRadian(poiLatitude) / 2;
                        double poiX = pixelsPerDegree * poiLongitude;
                        double poiY = pixelsPerMercator * Math.Log(Math.Tan(poiAngle));
                        // Offsets from the navigation point are truncated to whole pixels and
                        // doubled below in magnified view; Y is subtracted on screen because it
                        // grows upward.
                        int offsetX = (int)(poiX - naviX);
                        int offsetY = (int)(poiY - naviY);

                        if (ZoomX2MI.Checked && Interface.ViewMode == VIEW_MODE.FIXED)
                        {
                            offsetX *= 2;
                            offsetY *= 2;
                        }

                        int poiScreenX = Interface.ScreenNaviPoint.X + offsetX;
                        int poiScreenY = Interface.ScreenNaviPoint.Y - offsetY;

                        // The wider buffer ring is drawn first so the thinner ring keeps an
                        // outline.
                        canvas.DrawEllipse(poiBufferPen, poiScreenX - poiRadius, poiScreenY - poiRadius, poiSize, poiSize);
                        canvas.DrawEllipse(poiPen, poiScreenX - poiRadius, poiScreenY - poiRadius, poiSize, poiSize);

                        string poiName = poi.Text;
                        // A label is centred under its circle only when the name isn't empty and
                        // name display is on.
                        if (poiName != "" && DisplayPOINamesMI.Checked)
                        {
                            textSize = canvas.MeasureString(poiName, font);
                            canvas.DrawString(poiName, font, poiBrush, poiScreenX - textSize.Width / 2.0f, poiScreenY + poiRadius);
                        }
                    }
                }
            }

            // Удаляем из кеша карты, которые не использовались при этой отрисовке.
            if (totalMaps > 0)
            {
                // Cache slots not marked this frame are disposed, and later slots shift down so
                // names, corners, bitmaps and marks stay parallel. This is skipped when no tile
                // was selected, which keeps the cache intact while "No Map" is shown.
                for (int i = 0; i < Maps.TotalCachedMaps; i++)
                {
                    if (!cacheChecked[i])
                    {
                        Maps.CachedMaps[i].Dispose();
                        Maps.TotalCachedMaps--;
                        for (int n = i; n < Maps.TotalCachedMaps; n++)
                        {
                            int next = n + 1;
                            Maps.CachedMaps[n] = Maps.CachedMaps[next];
                            Maps.CachedMapNames[n] = Maps.CachedMapNames[next];
                            cacheChecked[n] = cacheChecked[next];
                            Maps.CachedNE[n] = Maps.CachedNE[next];
                            Maps.CachedSW[n] = Maps.CachedSW[next];
                        }
                    }
                }
            }

            // Overlays are drawn here only in fixed view; rotate view draws its own pointer in the
            // Direct3D block below.
            if (Interface.ViewMode == VIEW_MODE.FIXED)
            {
                bool positionValid = false;

                // Указатель текущей позиции
                if (!Interface.FreeNaviCoord)
                {
                    // A fresh fix draws an X cross, an obsolete fix a question mark, and free
                    // coordinates a small dot.
                    if (!Interface.ObsoleteNaviCoord)
                    {
                        // positionValid gates the heading arrow and the height display below.
                        positionValid = true;
                        canvas.DrawLine(penBuffer, Interface.ScreenNaviPoint.X - pointerSize, Interface.ScreenNaviPoint.Y - pointerSize, Interface.ScreenNaviPoint.X + pointerSize, Interface.ScreenNaviPoint.Y + pointerSize);
                        canvas.DrawLine(penBuffer, Interface.ScreenNaviPoint.X + pointerSize, Interface.ScreenNaviPoint.Y - pointerSize, Interface.ScreenNaviPoint.X - pointerSize, Interface.ScreenNaviPoint.Y + pointerSize);
                        canvas.DrawLine(penGPS, Interface.ScreenNaviPoint.X - pointerSize, Interface.ScreenNaviPoint.Y - pointerSize, Interface.ScreenNaviPoint.X + pointerSize, Interface.ScreenNaviPoint.Y + pointerSize);
                        canvas.DrawLine(penGPS, Interface.ScreenNaviPoint.X + pointerSize, Interface.ScreenNaviPoint.Y - pointerSize, Interface.ScreenNaviPoint.X - pointerSize, Interface.ScreenNaviPoint.Y + pointerSize);
                    }
                    else
                    {
                        // The question mark gets an outline from four copies in the buffer color
                        // shifted one pixel diagonally, and is then drawn in the marker color.
                        font = new Font("Arial", 20, FontStyle.Bold);
                        text = "?";
                        textSize = canvas.MeasureString(text, font);
                        textOffsetX = -3;
                        textOffsetY = -13;
                        int questionX = (int)(Interface.ScreenNaviPoint.X - textSize.Width / 2.0f + textOffsetX);
                        int questionY = (int)(Interface.ScreenNaviPoint.Y - textSize.Height / 2.0f + textOffsetY);
                        brush = new SolidBrush(bufferColor);
                        canvas.DrawString(text, font, brush, questionX + 1, questionY + 1);
                        canvas.DrawString(text, font, brush, questionX - 1, questionY + 1);
                        canvas.DrawString(text, font, brush, questionX + 1, questionY - 1);
                        canvas.DrawString(text, font, brush, questionX - 1, questionY - 1);
                        brush = new SolidBrush(naviColor);
                        canvas.DrawString(text, font, brush, questionX, questionY);
                    }
                }
                else
                {
                    // The line is only as long as the pen is wide, so it appears as a small square
                    // dot.
                    canvas.DrawLine(penBuffer, (int)(Interface.ScreenNaviPoint.X - penBuffer.Width / 2.0f), Interface.ScreenNaviPoint.Y, (int)(Interface.ScreenNaviPoint.X + penBuffer.Width / 2.0f), Interface.ScreenNaviPoint.Y);
                    canvas.DrawLine(penGPS, (int)(Interface.ScreenNaviPoint.X - penGPS.Width / 2.0f), Interface.ScreenNaviPoint.Y, (int)(Interface.ScreenNaviPoint.X + penGPS.Width / 2.0f), Interface.ScreenNaviPoint.Y);
                }

                // Стрелка направления движения
                if (positionValid && Gps.Data.heading != -1)
                {
                    // The arrow is built with Y upward: its tip lies 8 pointer sizes out, and the
                    // three head points are rotated by the heading and moved to the tip. A heading
                    // of -1 means there is no heading and no arrow.
                    Point[] arrow = new Point[4];
                    arrow[0] = new Point(0, 8 * pointerSize);
                    arrow[1] = new Point(-pointerSize, -pointerSize);
                    arrow[2] = new Point(0, pointerSize);
                    arrow[3] = new Point(pointerSize, -pointerSize);

                    double heading = DegreeToRadian(Gps.Data.heading);
                    Point arrowTip = RotatePoint(arrow[0], heading);
                    Point[] arrowHead = new Point[3];
                    for (int n = 0; n < 3; n++)
                    {
                        arrowHead[n] = RotatePoint(arrow[n + 1], heading);
                        arrowHead[n].X += arrowTip.X + Interface.ScreenNaviPoint.X;
                        // Y is flipped when the point is placed on screen, because the arrow was
                        // built with Y growing upward.
                        arrowHead[n].Y = Interface.ScreenNaviPoint.Y - arrowTip.Y - arrowHead[n].Y;
                    }

                    canvas.DrawLines(penBuffer, arrowHead);
                    canvas.DrawLines(penGPS, arrowHead);
                }

                text = Maps.MapTypeText[Interface.MapType] + " Zoom: " + Interface.Zoom;
                if (ZoomX2MI.Checked)
                {
                    text += " (x2)";
                }
                WriteText(text, 1, SIDE.TOP, SIDE.LEFT);

                if (!Interface.FreeNaviCoord)
                {
                    if (Gps.Data.valid)
                    {
                        // English units divide by 1.609 and truncate: 100 km/h shows as "62 mi/h".
                        double speed = Gps.Data.speed;
                        string speedUnit = " km/h";
                        if (Interface.MeasureUnits == MainForm.UNITS.ENGLISH)
                        {
                            speed /= 1.609;
                            speedUnit = " mi/h";
                        }
                        text = "Speed: " + ((int)speed) + speedUnit;
                    }
                    else
                    {
                        text = "Speed: --";
                    }
                    WriteText(text, 2, SIDE.TOP, SIDE.LEFT);
                }

                // "Rotating" is shown whenever the option is checked, even though this branch runs
                // only in fixed view, for example when DX is unavailable or the position is free
                // or obsolete.
                if (RotatingMapMI.Checked)
                {
                    WriteText("Rotating", 1, SIDE.TOP, SIDE.RIGHT);
                }

                // Масштабная линейка
                if (pixelsPerKm > 0)
                {
                    double[] scaleLengths = null;
                    string[] scaleNames = null;

                    if (Interface.MeasureUnits == MainForm.UNITS.ENGLISH)
                    {
                        // These lengths are in kilometres to match pixelsPerKm. 0.0003048
                        // km is 1 ft and 1.61 km is 1 mi.
                        scaleLengths = new double[] { 0.0003048, 0.0006096, 0.001524, 0.003048, 0.006096, 0.01524, 0.03048, 0.09144, 0.18288, 0.4572, 0.9144, 1.61, 3.22, 8.05, 16.1, 32.2, 80.5, 161, 322, 805, 1610, 3220 };
                        scaleNames = new string[] { "1 ft", "2 ft", "5 ft", "10 ft", "20 ft", "50 ft", "100 ft", "100 yd", "200 yd", "500 yd", "1000 yd", "1 mi", "2 mi", "5 mi", "10 mi", "20 mi", "50 mi", "100 mi", "200 mi", "500 mi", "1000 mi", "2000 mi" };
                    }
                    else
                    {
                        scaleLengths = new double[] { 0.001, 0.002, 0.005, 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000 };
                        scaleNames = new string[] { "1 m", "2 m", "5 m", "10 m", "20 m", "50 m", "100 m", "200 m", "500 m", "1 km", "2 km", "5 km", "10 km", "20 km", "50 km", "100 km", "200 km", "500 km", "1000 km", "2000 km", "5000 km", "10000 km" };
                    }

                    // The table entry whose bar length is nearest a fifth of the screen width
                    // wins. Width 480 gives a target of 96 px; at 9.2 px per km, 10 km gives 92 px
                    // (off by 4), 5 km 46 px and 20 km 184 px, so "10 km" is chosen.
                    int targetLength = Interface.ScreenSize.Width / 5;
                    int bestDifference = 1000000;
                    int bestIndex = -1;
                    for (int n = 0; n < scaleLengths.Length; n++)
                    {
                        int length = (int)(scaleLengths[n] * pixelsPerKm);
                        int difference = Math.Abs(targetLength - length);
                        if (difference < bestDifference)
                        {
                            bestDifference = difference;
                            bestIndex = n;
                        }
                    }

                    if (bestIndex != -1)
                    {
                        int scaleLength = (int)(scaleLengths[bestIndex] * pixelsPerKm);
                        // The bar is right-aligned 20 px from the right edge and 15 px above the
                        // bottom.
                        int scaleRight = Interface.ScreenSize.Width - 20;
                        int scaleLeft = scaleRight - scaleLength;
                        int scaleY = Interface.ScreenSize.Height - 15;

                        Pen scalePen = new Pen(Color.White, 2);
                        Pen scaleBufferPen = new Pen(Color.Black, 4);
                        // Map type 0 gets a black bar with a white outline; other types get the
                        // reverse.
                        if (Interface.MapType == 0)
                        {
                            scalePen = new Pen(Color.Black, 2);
                            scaleBufferPen = new Pen(Color.White, 4);
                        }

                        // The buffer strokes are one pixel longer and taller, so the outline shows
                        // around the bar and its end ticks.
                        canvas.DrawLine(scaleBufferPen, scaleLeft - 1, scaleY, scaleRight + 1, scaleY);
                        canvas.DrawLine(scaleBufferPen, scaleLeft, scaleY + 1, scaleLeft, scaleY - 7);
                        canvas.DrawLine(scaleBufferPen, scaleRight, scaleY + 1, scaleRight, scaleY - 7);
                        canvas.DrawLine(scalePen, scaleLeft, scaleY, scaleRight, scaleY);
                        canvas.DrawLine(scalePen, scaleLeft, scaleY, scaleLeft, scaleY - 6);
                        canvas.DrawLine(scalePen, scaleRight, scaleY, scaleRight, scaleY - 6);

                        text = scaleNames[bestIndex];
                        font = new Font("Arial", 9, FontStyle.Regular);
                        textSize = canvas.MeasureString(text, font);
                        // The label is centred over the bar, one and a half text heights above it.
                        int textX = (scaleLeft + scaleRight) / 2 - (int)textSize.Width / 2;
                        WriteText(text, textX, scaleY - (int)(textSize.Height * 1.5), font);
                    }
                }

                double latitude = Interface.NaviCoord.Latitude;
                double longitude = Interface.NaviCoord.Longitude;
                // Latitude goes on the second bottom-left line and longitude on the first.
                WriteText(ConvertCoordinateToText(latitude, COORDINATE_TYPE.LATITUDE), 2, SIDE.BOTTOM, SIDE.LEFT);
                WriteText(ConvertCoordinateToText(longitude, COORDINATE_TYPE.LONGITUDE), 1, SIDE.BOTTOM, SIDE.LEFT);

                if (!Interface.FreeNaviCoord)
                {
                    // Height is shown only with at least 4 satellites in use and a valid position.
                    if (Gps.Data.satellitesUsed >= 4 && positionValid)
                    {
                        text = "Height: " + Gps.Data.height.ToString("0.0") + " m";
                    }
                    else
                    {
                        text = "Height: --";
                    }
                    WriteText(text, 3, SIDE.BOTTOM, SIDE.LEFT);
                }

                if (!Interface.FreeNaviCoord)
                {
                    text = "Satellites: " + Gps.Data.satellitesUsed;
                    WriteText(text, 4, SIDE.BOTTOM, SIDE.LEFT);
                }
            }

            // Поворот карты средствами Direct3D.
            if (Interface.ViewMode == VIEW_MODE.ROTATE)
            {
                try
                {
                    double heading = DegreeToRadian(Gps.Data.heading);
                    int halfScreen = DX.ScreenSize / 2;

                    // The vertical distance from the DX surface centre to DX.ScreenNaviPoint,
                    // rotated by -heading, shifts the crop centre away from the canvas middle. The
                    // pointer below is drawn at the surface centre minus the same offset.
                    Point naviOffset = new Point(0, halfScreen - DX.ScreenNaviPoint.Y);
                    naviOffset = RotatePoint(naviOffset, -heading);

                    Point center = new Point((int)canvasMidWidth, (int)canvasMidHeight);
                    center.X += naviOffset.X;
                    center.Y += naviOffset.Y;

                    Rectangle destRect = new Rectangle(0, 0, DX.ScreenSize, DX.ScreenSize);
                    // A square of DX.ScreenSize pixels is copied around that centre: with size 320
                    // the crop spans 160 px on each side of it.
                    Rectangle srcRect = new Rectangle(center.X - halfScreen, center.Y - halfScreen, DX.ScreenSize, DX.ScreenSize);
                    DX.Canvas.DrawImage(Interface.Screen, destRect, srcRect, GraphicsUnit.Pixel);

                    Point[] pointer = new Point[3];
                    pointer[0] = new Point(-pointerSize, pointerSize);
                    pointer[1] = new Point(0, -pointerSize);
                    pointer[2] = new Point(pointerSize, pointerSize);

                    int pointerX = halfScreen - naviOffset.X;
                    int pointerY = halfScreen - naviOffset.Y;
                    for (int n = 0; n < 3; n++)
                    {
                        pointer[n] = RotatePoint(pointer[n], -heading);
                        pointer[n].X += pointerX;
                        pointer[n].Y += pointerY;
                    }

                    DX.Canvas.DrawLine(penBuffer, pointer[0].X, pointer[0].Y, pointer[1].X, pointer[1].Y);
                    DX.Canvas.DrawLine(penBuffer, pointer[1].X, pointer[1].Y, pointer[2].X, pointer[2].Y);
                    DX.Canvas.DrawLine(penGPS, pointer[0].X, pointer[0].Y, pointer[1].X, pointer[1].Y);
                    DX.Canvas.DrawLine(penGPS, pointer[1].X, pointer[1].Y, pointer[2].X, pointer[2].Y);

                    Microsoft.WindowsMobile.DirectX.Direct3D.Texture texture = null;
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // DX.Screen is encoded as BMP into memory and loaded as a texture. The
                        // texture is disposed after the scene is drawn.
                        DX.Screen.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                        stream.Position = 0;
                        texture = Microsoft.WindowsMobile.DirectX.Direct3D.TextureLoader.FromStream(DX.Device, stream, (int)stream.Length, 0, 0, 1,
                            DX.TexReq.Usage, DX.TexReq.Format, DX.TexReq.Pool,
                            Microsoft.WindowsMobile.DirectX.Direct3D.Filter.Point, Microsoft.WindowsMobile.DirectX.Direct3D.Filter.Point, 0);
                        DX.Device.SetTexture(0, texture);
                    }

                    // The world transform rotates by the heading around Z. The quad in
                    // DX.VertexBuf is drawn as a two-triangle strip.
                    DX.Device.Transform.World = Microsoft.WindowsMobile.DirectX.Matrix.RotationZ((float)heading);
                    DX.Device.BeginScene();
                    DX.Device.Clear(Microsoft.WindowsMobile.DirectX.Direct3D.ClearFlags.Target, Color.Black, 1.0f, 0);
                    DX.Device.SetStreamSource(0, DX.VertexBuf, 0);
                    DX.Device.DrawPrimitives(Microsoft.WindowsMobile.DirectX.Direct3D.PrimitiveType.TriangleStrip, 0, 2);
                    DX.Device.EndScene();
                    texture.Dispose();
                }
                catch (Exception)
                {
                }
            }

            // Invalidate asks the form to repaint with the finished frame. If the Direct3D step
            // throws, its exception is discarded and this call still runs.
            Invalidate();
        }
    }
}
