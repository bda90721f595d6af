using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Data;
using System.Data.SqlServerCe;
using ZendeTra.Map.VirtualEarth;

namespace ZendeTra.Map.Data
{
    /// <summary>
    /// This class handles all the transactions with the base map database
    /// and returns images and data for the Map to use.
    /// </summary>
    internal class DataAccess
    {
        /// <summary>
        /// SQLCE map database connection string.
        /// </summary>
        private string mConnString = string.Empty;
        /// <summary>
        /// SQLCE map database connection object.
        /// </summary>
        private SqlCeConnection mConn;
        /// <summary>
        /// SQLCE map database command object.
        /// </summary>
        private SqlCeCommand mCommand;
        /// <summary>
        /// Image drawn when no map is available.
        /// </summary>
        private Bitmap mImageNotAvailable;
        /// <summary>
        /// Event for notifying of errors.
        /// </summary>
        internal event MapErrorHandler OnError;

        /// <summary>
        /// Constructor, attempts to open map file at the specified 
        /// file path.
        /// </summary>
        /// <param name="filePath">Map file to open.</param>
        internal DataAccess(string filePath)
        {
            try
            {
                // Max Database Size is given in megabytes, so this allows a map file of up to 2048
                // MB. The same string is rebuilt in Open, so keep the two in step.
                mConnString = "Data Source = " + filePath + "; Max Database Size = 2048;";
                mConn = new SqlCeConnection(mConnString);
                mCommand = new SqlCeCommand();
                mCommand.Connection = mConn;
                mConn.Open();
                // The placeholder tile is loaded from an embedded resource once per instance and
                // reused for every missing tile. If the resource name changes, the constructor
                // fails.
                mImageNotAvailable = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ZendeTra.Map.Images.NotAvailable.png"));
            }
            catch (Exception)
            {
                // Any failure here, whether database or resource, reaches the caller with this
                // single message, and the original exception is not passed on.
                throw new Exception("Error opening map file.");
            }
        }

        /// <summary>
        /// Closes map file.
        /// </summary>
        internal void Close()
        {
            try
            {
                // Close can be called more than once, because an already closed connection is left
                // alone.
                if (mConn.State == ConnectionState.Open)
                    mConn.Close();
            }
            catch
            {
                throw new Exception("Error closing map file.");
            }

        }

        /// <summary>
        /// Opens specified map file.
        /// </summary>
        /// <param name="filePath">File path and name of map to open.</param>
        internal void Open(string filePath)
        {
            try
            {
                // An open connection switches files in place, while a closed one gets a new
                // connection string first.
                if (mConn.State == ConnectionState.Open)
                {
                    mConn.ChangeDatabase(filePath);
                }
                else
                {
                    mConnString = "Data Source = " + filePath + "; Max Database Size = 2048;";
                    mConn.ConnectionString = mConnString;
                    mConn.Open();
                }
            }
            catch
            {
                throw new Exception("Error opening map file.");
            }
        }

        /// <summary>
        /// Gets specified map's name, center coordinates, detail levels.
        /// </summary>
        /// <returns>MapInfo object populated with name, center coordinates, 
        /// detail levels and file path to map file.</returns>
        internal MapInfo GetMapInfo()
        {
            SqlCeDataReader myReader = null;
            string mapName = null;
            decimal centerLatitude = 0, centerLongitude = 0;
            int[] mapLevelsOfDetail = null;
            int count = 0;

            try
            {
                // The command object is shared by every query in this class. Parameters left over
                // from an earlier call must be cleared before the text is replaced.
                mCommand.Parameters.Clear();
                mCommand.CommandText = "SELECT * FROM Map";
                // Only the first Map row is read. Columns are taken by position as name, latitude,
                // longitude. With no row, the name stays null and the centre stays 0, 0.
                myReader = mCommand.ExecuteReader(CommandBehavior.SingleRow);

                if (myReader.Read())
                {
                    mapName = myReader.GetString(0);
                    centerLatitude = myReader.GetDecimal(1);
                    centerLongitude = myReader.GetDecimal(2);
                }

                // The reader is closed before the shared command runs its next query.
                myReader.Close();

                // Ascending order puts the lowest detail level at index 0 of the returned array.
                // An empty table gives an empty array, not null.
                mCommand.CommandText = "SELECT DetailLevel FROM MapDetailLevel ORDER BY DetailLevel ASC";
                myReader = mCommand.ExecuteReader();

                ArrayList myList = new ArrayList();

                while (myReader.Read())
                {
                    // DetailLevel is read as a 16-bit value. CopyTo below widens each boxed Int16
                    // into the int array.
                    myList.Add(myReader.GetInt16(0));
                    count++;
                }

                myReader.Close();

                mapLevelsOfDetail = new int[count];
                myList.CopyTo(mapLevelsOfDetail);
                myList.Clear();

                return new MapInfo(mapName, mConn.DataSource, centerLongitude, centerLatitude, mapLevelsOfDetail);
            }
            catch
            {
                if (myReader != null)
                    myReader.Close();
                throw new Exception("Error retriving map information.");
            }
        }

        /// <summary>
        /// Gets detail levels bounds in terms of tiles and pixels.  Tile bounds
        /// contain the tile boundries for a detail level, pixel bounds contain the
        /// pixel boundries for the detail level.
        /// </summary>
        /// <param name="levelOfDetail">Detail level to get bounds.</param>
        /// <param name="tileBounds">Output param, rectangle containing tile boundries for specified detail level.</param>
        /// <param name="pixelBounds">Output param, rectangle containging pixel boundries for specified detail level.</param>
        internal void GetDetailLevelBounds(int levelOfDetail, out Rectangle tileBounds, out Rectangle pixelBounds)
        {
            SqlCeDataReader myReader = null;
            tileBounds = Rectangle.Empty;
            pixelBounds = Rectangle.Empty;

            try
            {
                mCommand.Parameters.Clear();
                // One row per detail level is expected, and only the first match is read.
                mCommand.CommandText = "SELECT MinTileX, MaxTileX, MinTileY, MaxTileY FROM MapDetailLevel WHERE DetailLevel = @detailLevel;";
                mCommand.Parameters.AddWithValue("@detailLevel", levelOfDetail);
                myReader = mCommand.ExecuteReader(CommandBehavior.SingleRow);

                if (myReader.Read())
                {
                    // X and Y are the minimum tile indices. Width and height count both ends, so
                    // MinTileX 10 and MaxTileX 13 give a width of 4.
                    tileBounds.X = Convert.ToInt32(myReader.GetValue(0));
                    tileBounds.Y = Convert.ToInt32(myReader.GetValue(2));
                    tileBounds.Width = Convert.ToInt32(myReader.GetValue(1)) - Convert.ToInt32(myReader.GetValue(0)) + 1;
                    tileBounds.Height = Convert.ToInt32(myReader.GetValue(3)) - Convert.ToInt32(myReader.GetValue(2)) + 1;
                }

                myReader.Close();

                // Each stored tile is 256 pixels square, so tile X 10 starts at pixel 2560. When
                // no row matches, both rectangles stay empty.
                pixelBounds.X = tileBounds.X * VirtualEarthMap.TILE_PIXEL_SIZE;
                pixelBounds.Y = tileBounds.Y * VirtualEarthMap.TILE_PIXEL_SIZE;
                pixelBounds.Width = tileBounds.Width * VirtualEarthMap.TILE_PIXEL_SIZE;
                pixelBounds.Height = tileBounds.Height * VirtualEarthMap.TILE_PIXEL_SIZE;
            }
            catch (Exception ex)
            {
                if (myReader != null)
                    myReader.Close();
                // Unlike the other reads, failures here are reported through OnError and not
                // thrown. The out rectangles are then left empty or partly filled.
                if (OnError != null)
                    OnError(ex, "Error retriving map information.");
            }
        }

        /// <summary>
        /// Gets image in specified location and detail level and
        /// returns it.
        /// </summary>
        /// <param name="tileX">X index of tile requested.</param>
        /// <param name="tileY">Y index of tile requested.</param>
        /// <param name="levelOfDetail">Detail level of tile requested.</param>
        /// <returns>Image requested.</returns>
        internal Bitmap GetTileImage(int tileX, int tileY, int levelOfDetail)
        {
            Bitmap image = null;
            byte[] myByteArray;

            try
            {
                mCommand.Parameters.Clear();
                mCommand.CommandText = "SELECT MapTileImage FROM MapTile " +
                    "WHERE MapTileX=@tileX AND MapTileY=@tileY AND MapTileDetailLevel=@detailLevel";
                mCommand.Parameters.AddWithValue("@tileX", tileX);
                mCommand.Parameters.AddWithValue("@tileY", tileY);
                mCommand.Parameters.AddWithValue("@detailLevel", levelOfDetail);

                // ExecuteScalar returns null when no tile matches. That gives a null result, which
                // the buffer code treats as a missing tile.
                myByteArray = (Byte[])mCommand.ExecuteScalar();

                if (myByteArray != null && myByteArray.Length > 0)
                    image = new Bitmap(new MemoryStream(myByteArray, 0, myByteArray.Length));

                return image;
            }
            catch
            {
                throw new Exception("Error reading map data.");
            }
        }

        /// <summary>
        /// This paints a square grid of bufferTileSize by bufferTileSize tiles centred on the given
        /// tile into bufferGraphics. Missing tiles get the placeholder image. The bounds are
        /// returned only when at least one real tile was drawn.
        /// </summary>
        internal void GetTileBuffer(int centerTileX, int centerTileY, int levelOfDetail, ref Graphics bufferGraphics, int bufferTileSize, int tilePixelSize, out Rectangle tileBounds, out Rectangle pixelBounds)
        {
            // The light gray fill stays visible wherever a drawn tile does not cover the buffer.
            SolidBrush myBrush = new SolidBrush(Color.LightGray);
            Bitmap image = null;
            int count = 0;

            try
            {
                //clear screen with a light gray background so it's obvious when we ran out of data.
                bufferGraphics.FillRectangle(myBrush, 0, 0, bufferTileSize * tilePixelSize, bufferTileSize * tilePixelSize);
                myBrush.Dispose();

                // Integer division truncates toward zero. For size 3, (1-3)/2 is -1, giving
                // centre-1 to centre+1. An even size such as 4 gives centre-1 to centre+2.
                int minTileX = centerTileX + (1 - bufferTileSize) / 2;
                int maxTileX = minTileX + bufferTileSize - 1;
                int minTileY = centerTileY + (1 - bufferTileSize) / 2;
                int maxTileY = minTileY + bufferTileSize - 1;

                for (int x = minTileX; x <= maxTileX; x++)
                {
                    for (int y = minTileY; y <= maxTileY; y++)
                    {
                        // Each tile needs its own query, so a size of 3 costs 9 queries per
                        // refill. The previous pass's image, already drawn, is released first.
                        if (image != null) image.Dispose();
                        image = GetTileImage(x, y, levelOfDetail);

                        if (image != null)
                        {
                            // The destination is measured from the first fetched tile. With centre
                            // 5 and size 3, tile 4 lands at column 0 and tile 6 at column 2.
                            bufferGraphics.DrawImage(image, (x - minTileX) * tilePixelSize, (y - minTileY) * tilePixelSize);
                            // Only real tiles are counted, so a grid of placeholders alone yields
                            // empty bounds.
                            count++;
                        }
                        else
                        {
                            bufferGraphics.DrawImage(mImageNotAvailable, (x - minTileX) * tilePixelSize, (y - minTileY) * tilePixelSize);
                        }
                    }
                }

                //if we found at least one picture then the buffer was updated
                //with something other than the "not available" picture, so return the rectangles.
                //otherwise we're out of data, return nothing.
                if (count > 0)
                {
                    // Earlier images are released in the loop; the last one is released here.
                    if (image != null) image.Dispose(); //get rid of the left over image

                    // The tile origin is the first fetched tile. With centre 5, size 3 and
                    // 256-pixel tiles, this gives tile X 4, pixel X 1024, and a pixel width of
                    // 768.
                    tileBounds = new Rectangle((centerTileX + (1 - bufferTileSize) / 2),
                        (centerTileY + (1 - bufferTileSize) / 2),
                        bufferTileSize,
                        bufferTileSize);

                    pixelBounds = new Rectangle((centerTileX + (1 - bufferTileSize) / 2) * tilePixelSize,
                        (centerTileY + (1 - bufferTileSize) / 2) * tilePixelSize,
                        tilePixelSize * bufferTileSize,
                        tilePixelSize * bufferTileSize);
                }
                else
                {
                    // Empty rectangles tell the caller that this area has no map data.
                    tileBounds = Rectangle.Empty;
                    pixelBounds = Rectangle.Empty;
                }
            }
            catch (Exception ex)
            {
                // On failure, the error goes to OnError and the outputs are set empty, so the
                // caller never sees stale bounds.
                tileBounds = Rectangle.Empty;
                pixelBounds = Rectangle.Empty;
                if (OnError != null)
                    OnError(ex, "Error reading map data.");
            }
        }
    }
}
