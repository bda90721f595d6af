using System;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using ZendeTra.Map.Data;

namespace ZendeTra.Map.VirtualEarth
{
    /// <summary>
    /// The first two rectangles are the tile and pixel extents drawn into the update buffer. The
    /// last two are the tile and pixel extents of the whole detail level.
    /// </summary>
    public delegate void TileBufferUpdatedHandler(Rectangle bufferTileBounds, Rectangle bufferPixelBounds, Rectangle detailLevelTileBounds, Rectangle detailLevelPixelBounds);

    /// <summary>
    /// Holds a 768x768 tile buffer (3x3 tiles of 256 px) and shows a screen-sized window of it,
    /// centred on the current world pixel. Panning only moves the window. A new buffer is fetched
    /// in the background once the window plus a margin leaves the buffer.
    /// </summary>
    public class VirtualEarthMap : IMap
    {
        public const int TILE_PIXEL_SIZE = 256;
        /// <summary>
        /// Margin in pixels added on every side of the screen to form the zone that triggers a
        /// fetch. For example, a 240x320 screen gives a 368x448 zone.
        /// </summary>
        public const int SCREEN_BUFFER_ZONE_SIZE = 64;
        public const int BUFFER_WIDTH = 3;
        /// <summary>
        /// Pixels moved by each parameterless Move call.
        /// </summary>
        private const int M_MAP_SHIFT_STEP = 16;

        #region Public Event Delegates

        public event GenericEventHandler MapViewUpdated;
        public event MapErrorHandler OnMapError;
        /// <summary>
        /// Raised on the thread-pool thread that ran getTileBuffer.
        /// </summary>
        private event TileBufferUpdatedHandler tileBufferUpdated;

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Set when a fetch is queued and cleared once its image is installed or the fetch fails.
        /// While it is set, further fetch requests are ignored and zooming is refused.
        /// </summary>
        private bool mTileUpdatePending = false;
        private SolidBrush mBackgroundBrush = new SolidBrush(Color.LightGray);
        private ImageAttributes mImgAttr = new ImageAttributes();
        private DataAccess mData = null;
        private MapInfo mMapInfo;
        private Rectangle mScreenRectangle = Rectangle.Empty;
        /// <summary>
        /// Source rectangle, in tile-buffer coordinates, that DrawScreen copies onto the screen.
        /// </summary>
        private Rectangle mScreenDisplayArea = Rectangle.Empty;
        /// <summary>
        /// Display area grown by SCREEN_BUFFER_ZONE_SIZE on every side, also in tile-buffer
        /// coordinates.
        /// </summary>
        private Rectangle mScreenBufferZone = Rectangle.Empty;
        private Rectangle mTileBufferRectangle = Rectangle.Empty;
        private Rectangle mTileBufferTileBounds = Rectangle.Empty;
        /// <summary>
        /// World-pixel origin of the tile buffer. Subtracting it turns a world pixel into a buffer
        /// offset. Empty until the first fetch completes.
        /// </summary>
        private Rectangle mTileBufferPixelBounds = Rectangle.Empty;
        private Rectangle mDetailLevelTileBounds = Rectangle.Empty;
        /// <summary>
        /// Pixel extent of the current detail level, used by every position check. It is empty
        /// until the first fetch completes. After a zoom it keeps the previous level's extent until
        /// the new fetch completes.
        /// </summary>
        private Rectangle mDetailLevelPixelBounds = Rectangle.Empty;
        /// <summary>
        /// Written only by the background fetch, through mUpdateGraphics.
        /// </summary>
        private Bitmap mUpdateBuffer;
        private Bitmap mTileBuffer;
        private Bitmap mScreenBuffer;
        private Graphics mUpdateGraphics;
        private Graphics mScreenGraphics;
        /// <summary>
        /// Current centre, in world pixels of the level at mDetailLevelIndex.
        /// </summary>
        private int mCurrentPixelX;
        private int mCurrentPixelY;
        private int mDetailLevelIndex;

        #endregion

        public VirtualEarthMap(string filePath, Rectangle screenRectangle)
        {
            try
            {
                this.mScreenRectangle = screenRectangle;

                this.tileBufferUpdated += new TileBufferUpdatedHandler(VirtualEarthMap_TileBufferUpdated);
                // Tile and update buffers have the same size, so a clone of one can replace the
                // other, and mTileBufferRectangle matches both.
                this.mTileBuffer = new Bitmap(TILE_PIXEL_SIZE * BUFFER_WIDTH, TILE_PIXEL_SIZE * BUFFER_WIDTH);
                this.mUpdateBuffer = new Bitmap(TILE_PIXEL_SIZE * BUFFER_WIDTH, TILE_PIXEL_SIZE * BUFFER_WIDTH);
                this.mUpdateGraphics = Graphics.FromImage(this.mUpdateBuffer);
                this.mTileBufferRectangle = new Rectangle(0, 0, (TILE_PIXEL_SIZE * BUFFER_WIDTH), (TILE_PIXEL_SIZE * BUFFER_WIDTH));
                this.mScreenBuffer = new Bitmap(screenRectangle.Width, screenRectangle.Height);
                this.mScreenGraphics = Graphics.FromImage(this.mScreenBuffer);

                mData = new DataAccess(filePath);
                mData.OnError += new MapErrorHandler(mData_OnError);

                this.mMapInfo = mData.GetMapInfo();

                // LatLongToPixelXY takes latitude before longitude. The view starts at the first
                // detail level, matching mDetailLevelIndex of 0.
                VirtualEarthTileSystem.LatLongToPixelXY(this.mMapInfo.CenterLatitude, this.mMapInfo.CenterLongitude, this.mMapInfo.DetailLevels[0], out this.mCurrentPixelX, out this.mCurrentPixelY);

                // mTileBufferPixelBounds is still empty here, so this area is measured from world
                // pixel 0,0. It is recomputed when the first fetch completes.
                setScreenDisplayArea();

                this.startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[0]);
            }
            catch
            {
                throw new Exception("Error opening map file.");
            }
        }

        void mData_OnError(Exception ex, string message)
        {
            if (OnMapError != null)
                OnMapError(ex, message);
        }

        #region IMap Members

        /// <summary>
        /// Returns map's meta-data.
        /// </summary>
        public MapInfo MapInfo
        {
            get
            {
                return this.mMapInfo;
            }
        }

        /// <summary>
        /// Returns the currently viewable portion of the map.
        /// </summary>
        public Rectangle DisplayArea
        {
            get
            {
                return this.mScreenDisplayArea;
            }
        }

        /// <summary>
        /// Returns the rectangle of the image buffer.
        /// </summary>
        public Rectangle BufferRectangle
        {
            get
            {
                return this.mTileBufferRectangle;
            }
        }

        /// <summary>
        /// Sets the size of the screen rectangle.
        /// </summary>
        public Rectangle ScreenRectangle
        {
            set
            {
                this.mScreenRectangle = value;

                // Callers must read ScreenBuffer and ScreenGraphics again after setting this, as
                // the old ones are released.
                this.mScreenGraphics.Dispose();
                this.mScreenBuffer.Dispose();
                this.mScreenBuffer = new Bitmap(this.mScreenRectangle.Width, this.mScreenRectangle.Height);
                this.mScreenGraphics = Graphics.FromImage(mScreenBuffer);

                setScreenDisplayArea();
            }
        }

        /// <summary>
        /// Returns the image buffer of the currently viewable movable screen.
        /// </summary>
        public Bitmap ScreenBuffer
        {
            get
            {
                return this.mScreenBuffer;
            }
        }

        /// <summary>
        /// Returns the graphics environment of the currently viewable movable screen.
        /// </summary>
        public Graphics ScreenGraphics
        {
            get
            {
                return this.mScreenGraphics;
            }
        }

        public int PixelX
        {
            get
            {
                return this.mCurrentPixelX;
            }
        }

        public int PixelY
        {
            get
            {
                return this.mCurrentPixelY;
            }
        }

        public double Longitude
        {
            get
            {
                double latitude, longitude;

                // The view's centre is the current pixel at the current detail level.
                VirtualEarthTileSystem.PixelXYToLatLong(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex], out latitude, out longitude);

                return longitude;
            }
        }

        public double Latitude
        {
            get
            {
                double latitude, longitude;

                // The view's centre is the current pixel at the current detail level.
                VirtualEarthTileSystem.PixelXYToLatLong(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex], out latitude, out longitude);

                return latitude;
            }
        }

        /// <summary>
        /// Indicates whether a map update is pending or not.
        /// </summary>
        public bool UpdatePending
        {
            get
            {
                return mTileUpdatePending;
            }
        }

        public void Open(string filePath)
        {
            // Room for the largest screen the interface allows.
            this.Open(filePath, new Size(640, 480));
        }

        /// <summary>
        /// Resets to the first detail level and recentres on the map centre, as the constructor
        /// does.
        /// </summary>
        public void Open(string filePath, Size screenSize)
        {
            try
            {
                this.mData.Open(filePath);
                this.mMapInfo = this.mData.GetMapInfo();
                this.mDetailLevelIndex = 0;

                VirtualEarthTileSystem.LatLongToPixelXY(this.mMapInfo.CenterLatitude, this.mMapInfo.CenterLongitude, this.mMapInfo.DetailLevels[0], out this.mCurrentPixelX, out this.mCurrentPixelY);

                this.mScreenRectangle = new Rectangle(0, 0, screenSize.Width, screenSize.Height);

                setScreenDisplayArea();

                // Queues nothing if an earlier fetch is still pending.
                startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[0]);
            }
            catch
            {
                throw new Exception("Error opening map file.");
            }
        }

        public void Close()
        {
            this.mData.Close();
        }

        /// <summary>
        /// Allows only one outstanding fetch. The flag is tested and set before queuing, so a
        /// request made while a fetch runs is dropped rather than deferred.
        /// </summary>
        private void startGetTileBuffer(int pixelX, int pixelY, int levelOfDetail)
        {
            try
            {
                if (!this.mTileUpdatePending)
                {
                    this.mTileUpdatePending = true;

                    // Position and level travel together as one PixelPoint because WaitCallback
                    // accepts a single object.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.getTileBuffer), new PixelPoint(pixelX, pixelY, levelOfDetail));
                }
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions are reported through OnMapError because nothing
        /// else on this thread handles them. A failure clears mTileUpdatePending, so a later move
        /// or zoom fetches again.
        /// </summary>
        private void getTileBuffer(object point)
        {
            try
            {
                Rectangle bufferTileBounds = Rectangle.Empty;
                Rectangle bufferPixelBounds = Rectangle.Empty;
                Rectangle detailLevelTileBounds = Rectangle.Empty;
                Rectangle detailLevelPixelBounds = Rectangle.Empty;
                int tileX = -1;
                int tileY = -1;

                // Tile containing the requested pixel. GetTileBuffer fills the buffer from it and
                // reports the extents it drew.
                VirtualEarthTileSystem.PixelXYToTileXY(((PixelPoint)point).X, ((PixelPoint)point).Y, out tileX, out tileY);

                this.mData.GetDetailLevelBounds(((PixelPoint)point).LevelOfDetail, out detailLevelTileBounds, out detailLevelPixelBounds);

                // Draws into mUpdateBuffer, never into mTileBuffer, so the displayed image does
                // not change until the swap.
                this.mData.GetTileBuffer(tileX, tileY, ((PixelPoint)point).LevelOfDetail, ref this.mUpdateGraphics, BUFFER_WIDTH, VirtualEarthMap.TILE_PIXEL_SIZE, out bufferTileBounds, out bufferPixelBounds);

                //Fire off event that the buffer has been updated
                if (tileBufferUpdated != null)
                    tileBufferUpdated(bufferTileBounds, bufferPixelBounds, detailLevelTileBounds, detailLevelPixelBounds);
            }
            catch (Exception ex)
            {
                this.mTileUpdatePending = false;
                if (OnMapError != null)
                    OnMapError(ex, "Error updating map view.");
            }
        }

        /// <summary>
        /// Draws to the screen buffer. Blocks until the draw operation is complete.
        /// </summary>
        public void DrawScreen()
        {
            try
            {
                //Check that the viewable rectangle is within the tile buffer
                if (Rectangle.Intersect(this.mScreenDisplayArea, this.mTileBufferRectangle) == this.mScreenDisplayArea)
                {
                    //Draw within buffer
                    this.mScreenGraphics.DrawImage(this.mTileBuffer, this.mScreenRectangle, this.mScreenDisplayArea, GraphicsUnit.Pixel);
                }
                else if (Rectangle.Intersect(this.mScreenDisplayArea, this.mTileBufferRectangle) != this.mScreenDisplayArea)
                {
                    // Part of the display area lies outside the tile buffer. Painting the
                    // background first makes that part gray instead of keeping the previous
                    // frame's pixels.
                    this.mScreenGraphics.FillRectangle(this.mBackgroundBrush, this.mScreenRectangle);

                    //Draw within buffer
                    this.mScreenGraphics.DrawImage(this.mTileBuffer, this.mScreenRectangle, this.mScreenDisplayArea, GraphicsUnit.Pixel);
                }

            }
            catch
            {
                throw new Exception("Error rendering map view.");
            }
        }

        /// <summary>
        /// Draws the user position to the screen buffer. Blocks until the draw operation is complete.
        /// </summary>
        /// <param name="arrowImage">Image of the position arrow</param>
        /// <param name="arrowRectangle">Screen rectangle to draw the arrow into</param>
        public void DrawScreen(Bitmap arrowImage, Rectangle arrowRectangle)
        {
            try
            {
                //Check that the viewable rectangle is within the tile buffer
                if (Rectangle.Intersect(this.mScreenDisplayArea, this.mTileBufferRectangle) == this.mScreenDisplayArea)
                {
                    //Draw within buffer
                    this.mScreenGraphics.DrawImage(this.mTileBuffer, this.mScreenRectangle, this.mScreenDisplayArea, GraphicsUnit.Pixel);
                }
                else if (Rectangle.Intersect(this.mScreenDisplayArea, this.mTileBufferRectangle) != this.mScreenDisplayArea)
                {
                    // Same gray fill as in DrawScreen() for parts outside the buffer.
                    this.mScreenGraphics.FillRectangle(this.mBackgroundBrush, this.mScreenRectangle);

                    //Draw within buffer
                    this.mScreenGraphics.DrawImage(this.mTileBuffer, this.mScreenRectangle, this.mScreenDisplayArea, GraphicsUnit.Pixel);
                }

                // Pure white pixels of the arrow image become transparent, so the map shows around
                // the arrow.
                mImgAttr.SetColorKey(Color.White, Color.White);
                // Drawn after the map so the arrow stays on top.
                this.mScreenGraphics.DrawImage(arrowImage, arrowRectangle, 0, 0, arrowImage.Width, arrowImage.Height, GraphicsUnit.Pixel, mImgAttr);
            }
            catch
            {
                throw new Exception("Error rendering map view.");
            }
        }

        /// <summary>
        /// Runs on the fetch's thread-pool thread, and the order of steps matters. The bounds are
        /// stored first so setScreenDisplayArea converts the current position using the new buffer
        /// origin. Then the new image is installed, and only then is the next fetch let in and are
        /// listeners told.
        /// </summary>
        void VirtualEarthMap_TileBufferUpdated(Rectangle bufferTileBounds, Rectangle bufferPixelBounds, Rectangle detailLevelTileBounds, Rectangle detailLevelPixelBounds)
        {
            try
            {
                this.mTileBufferTileBounds = bufferTileBounds;
                this.mTileBufferPixelBounds = bufferPixelBounds;
                this.mDetailLevelTileBounds = detailLevelTileBounds;
                this.mDetailLevelPixelBounds = detailLevelPixelBounds;

                setScreenDisplayArea();

                // A copy, so the next fetch can overwrite mUpdateBuffer while this image is on
                // screen.
                this.mTileBuffer = (Bitmap)this.mUpdateBuffer.Clone();
                this.mTileUpdatePending = false;

                //Fire off event that the view has been updated
                if (MapViewUpdated != null)
                    MapViewUpdated();

                // Forces a collection right after the previous tile-buffer bitmap stopped being
                // referenced here.
                GC.Collect();
            }
            catch(Exception ex)
            {
                this.mTileUpdatePending = false;
                if (OnMapError != null)
                    OnMapError(ex, "Error updating map view.");
            }
        }

        /// <summary>
        /// Zooms into the next detailed image level.
        /// </summary>
        public bool ZoomIn()
        {
            // Pixel coordinates double because the map width doubles per level: 300 at one level
            // becomes 600 at the next. This holds only if DetailLevels lists consecutive levels.
            // The display area and bounds are updated when the fetch completes, not here.
            if (!this.mTileUpdatePending && this.mDetailLevelIndex < this.mMapInfo.DetailLevels.Length - 1)
            {
                this.mDetailLevelIndex++;
                this.mCurrentPixelX *= 2;
                this.mCurrentPixelY *= 2;

                startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Zooms out to the previous detailed image level.
        /// </summary>
        public bool ZoomOut()
        {
            if (!this.mTileUpdatePending && this.mDetailLevelIndex > 0)
            {
                this.mDetailLevelIndex--;
                // Integer division truncates, so 601 becomes 300.
                this.mCurrentPixelX /= 2;
                this.mCurrentPixelY /= 2;

                startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the movable screen to the specified pixel position if within the detail level screen bounds.
        /// Uses current zoom level.
        /// </summary>
        /// <param name="pixelX">Specified pixel X position</param>
        /// <param name="pixelY">Specified pixel Y position</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool GoToPosition(int pixelX, int pixelY)
        {
            try
            {
                // Uses the bounds of the current level. Before the first fetch completes they are
                // empty and every position is rejected.
                if (!this.positionOutOfBounds(pixelX, pixelY))
                {
                    this.mCurrentPixelX = pixelX;
                    this.mCurrentPixelY = pixelY;

                    setScreenDisplayArea();

                    // A fetch is queued only when the margin zone around the new position leaves
                    // the tile buffer.
                    if (checkScreenBufferZone() == false)
                        startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                    //Fire off event that the screen location has been updated
                    if (MapViewUpdated != null)
                        MapViewUpdated();

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Moves the movable screen to the specified longitude, latitude position if within the detail level screen bounds.
        /// Uses current zoom level.
        /// </summary>
        /// <param name="longitude">Specified longitude position</param>
        /// <param name="latitude">Specified latitude position</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool GoToPosition(double longitude, double latitude)
        {
            int pixelX = -1;
            int pixelY = -1;

            // LatLongToPixelXY takes latitude first, the reverse of this method's parameter order.
            VirtualEarthTileSystem.LatLongToPixelXY(latitude, longitude, this.mMapInfo.DetailLevels[this.mDetailLevelIndex], out pixelX, out pixelY);

            return this.GoToPosition(pixelX, pixelY);
        }

        /// <summary>
        /// Moves the movable screen left by the specified number of pixels.
        /// </summary>
        /// <param name="pixels">Number of pixels to move map screen</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveLeft(int pixels)
        {
            try
            {
                // If the full move would leave the level but a one-pixel move would not, the
                // position is clamped to the left edge. Clamping queues no fetch.
                if (!this.positionOutOfBounds(this.mCurrentPixelX - pixels, this.mCurrentPixelY))
                {
                    this.mCurrentPixelX = this.mCurrentPixelX - pixels;

                    setScreenDisplayArea();

                    if (this.checkScreenBufferZone() == false)
                        startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                    return true;
                }
                else if (!positionOutOfBounds(this.mCurrentPixelX - 1, this.mCurrentPixelY))
                {
                    this.mCurrentPixelX = this.mDetailLevelPixelBounds.X;

                    this.setScreenDisplayArea();

                    return true;
                }
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }

            return false;
        }

        /// <summary>
        /// Moves the movable screen left.
        /// </summary>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveLeft()
        {
            try
            {
                // Example with left edge 0, X 10 and step 16: 10-16=-6 is outside and 9 is inside,
                // so X becomes 0. From X 0 the method returns false.
                if (!this.positionOutOfBounds(this.mCurrentPixelX - M_MAP_SHIFT_STEP, this.mCurrentPixelY))
                {
                    this.mCurrentPixelX = this.mCurrentPixelX - M_MAP_SHIFT_STEP;

                    setScreenDisplayArea();

                    if (this.checkScreenBufferZone() == false)
                        startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                    return true;
                }
                else if (!positionOutOfBounds(this.mCurrentPixelX - 1, this.mCurrentPixelY))
                {
                    this.mCurrentPixelX = this.mDetailLevelPixelBounds.X;

                    this.setScreenDisplayArea();

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Moves the movable screen right by the specified number of pixels.
        /// </summary>
        /// <param name="pixels">Number of pixels to move map screen</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveRight(int pixels)
        {
            try
            {
                // The right edge is Right - 1 because Rectangle.Right is exclusive.
                if (!this.positionOutOfBounds(this.mCurrentPixelX + pixels, this.mCurrentPixelY))
                {
                    this.mCurrentPixelX = this.mCurrentPixelX + pixels;

                    setScreenDisplayArea();

                    if (this.checkScreenBufferZone() == false)
                        startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                    return true;
                }
                else if (!positionOutOfBounds(this.mCurrentPixelX + 1, this.mCurrentPixelY))
                {
                    this.mCurrentPixelX = this.mDetailLevelPixelBounds.Right - 1;

                    this.setScreenDisplayArea();

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Moves the movable screen right.
        /// </summary>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveRight()
        {
            try
            {
                // Clamps to Right - 1 when a full step would leave the level but one pixel would
                // not.
                if (!this.positionOutOfBounds(this.mCurrentPixelX + M_MAP_SHIFT_STEP, this.mCurrentPixelY))
                {
                    this.mCurrentPixelX = this.mCurrentPixelX + M_MAP_SHIFT_STEP;

                    setScreenDisplayArea();

                    if (this.checkScreenBufferZone() == false)
                        startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                    return true;
                }
                else if (!positionOutOfBounds(this.mCurrentPixelX + 1, this.mCurrentPixelY))
                {
                    this.mCurrentPixelX = this.mDetailLevelPixelBounds.Right - 1;

                    this.setScreenDisplayArea();

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Moves the movable screen up by the specified number of pixels.
        /// </summary>
        /// <param name="pixels">Number of pixels to move map screen</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveUp(int pixels)
        {
            try
            {
                // Clamps to the top edge when the full move would leave the level but one pixel
                // would not. The clamp queues no fetch.
                if (!this.positionOutOfBounds(this.mCurrentPixelX, this.mCurrentPixelY - pixels))
                {
                    this.mCurrentPixelY = this.mCurrentPixelY - pixels;

                    setScreenDisplayArea();

                    if (this.checkScreenBufferZone() == false)
                        startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                    return true;
                }
                else if (!positionOutOfBounds(this.mCurrentPixelX, this.mCurrentPixelY - 1))
                {
                    this.mCurrentPixelY = this.mDetailLevelPixelBounds.Y;

                    this.setScreenDisplayArea();

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Moves the movable screen up.
        /// </summary>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveUp()
        {
            try
            {
                // Clamps to the top edge when a full step would leave the level but one pixel
                // would not. The clamp queues no fetch.
                if (!this.positionOutOfBounds(this.mCurrentPixelX, this.mCurrentPixelY - M_MAP_SHIFT_STEP))
                {
                    this.mCurrentPixelY = this.mCurrentPixelY - M_MAP_SHIFT_STEP;

                    setScreenDisplayArea();

                    if (this.checkScreenBufferZone() == false)
                        startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                    return true;
                }
                else if (!positionOutOfBounds(this.mCurrentPixelX, this.mCurrentPixelY - 1))
                {
                    this.mCurrentPixelY = this.mDetailLevelPixelBounds.Y;

                    this.setScreenDisplayArea();

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Moves the movable screen down by the specified number of pixels.
        /// </summary>
        /// <param name="pixels">Number of pixels to move map screen</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveDown(int pixels)
        {
            try
            {
                // Clamps to Bottom - 1, since Bottom is exclusive.
                if (!this.positionOutOfBounds(this.mCurrentPixelX, this.mCurrentPixelY + pixels))
                {
                    this.mCurrentPixelY = this.mCurrentPixelY + pixels;

                    setScreenDisplayArea();

                    if (this.checkScreenBufferZone() == false)
                        startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                    return true;
                }
                else if (!positionOutOfBounds(this.mCurrentPixelX, this.mCurrentPixelY + 1))
                {
                    this.mCurrentPixelY = this.mDetailLevelPixelBounds.Bottom - 1;

                    this.setScreenDisplayArea();

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Moves the movable screen down.
        /// </summary>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveDown()
        {
            try
            {
                // Clamps to Bottom - 1, since Bottom is exclusive.
                if (!this.positionOutOfBounds(this.mCurrentPixelX, this.mCurrentPixelY + M_MAP_SHIFT_STEP))
                {
                    this.mCurrentPixelY = this.mCurrentPixelY + M_MAP_SHIFT_STEP;

                    setScreenDisplayArea();

                    if (this.checkScreenBufferZone() == false)
                        startGetTileBuffer(this.mCurrentPixelX, this.mCurrentPixelY, this.mMapInfo.DetailLevels[this.mDetailLevelIndex]);

                    return true;
                }
                else if (!positionOutOfBounds(this.mCurrentPixelX, this.mCurrentPixelY + 1))
                {
                    this.mCurrentPixelY = this.mDetailLevelPixelBounds.Bottom - 1;

                    this.setScreenDisplayArea();

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Indicates whether the position is within the bounds of the map or not.
        /// </summary>
        /// <param name="longitude">Longitude</param>
        /// <param name="latitude">Latitude</param>
        /// <returns>True if the position is out of bounds, False otherwise.</returns>
        public bool PositionOutOfBounds(double longitude, double latitude)
        {
            int pixelX = -1;
            int pixelY = -1;

            VirtualEarthTileSystem.LatLongToPixelXY(latitude, longitude, this.mMapInfo.DetailLevels[this.mDetailLevelIndex], out pixelX, out pixelY);

            return this.positionOutOfBounds(pixelX, pixelY);
        }

        /// <summary>
        /// Right and Bottom are exclusive, and an empty rectangle contains no point.
        /// </summary>
        private bool positionOutOfBounds(int pixelX, int pixelY)
        {
            if (this.mDetailLevelPixelBounds.Contains(pixelX, pixelY))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns true when the current tile buffer is enough and false when a fetch is needed.
        /// When the position is within half a zone of a map edge, overflow toward that edge is
        /// ignored. In that case a fetch is requested only for overflow on the other axis, where
        /// the level extends at least half a zone beyond the position. Edges are tested in the
        /// order left, right, top, bottom, and only the first edge within reach decides. If the
        /// zone leaves the buffer and no edge is near, a fetch is needed.
        /// </summary>
        private bool checkScreenBufferZone()
        {
            try
            {
                //See if the screen buffer zone is well within the tile buffer zone
                if (Rectangle.Intersect(this.mScreenBufferZone, this.mTileBufferRectangle) == this.mScreenBufferZone)
                    return true;
                else if ((this.mCurrentPixelX - this.mDetailLevelPixelBounds.X) >= 0 && (this.mCurrentPixelX - this.mDetailLevelPixelBounds.X) <= (this.mScreenBufferZone.Width / 2))
                {
                    // Example for a 240x320 screen: the zone is 368x448, so "near" means within
                    // 184 pixels horizontally, and the vertical reach checked is 224 pixels.
                    if (this.mScreenBufferZone.Top <= this.mTileBufferRectangle.Top && this.mDetailLevelPixelBounds.Top <= (this.mCurrentPixelY - (this.mScreenBufferZone.Height / 2)))
                        return false;
                    else if (this.mScreenBufferZone.Bottom >= this.mTileBufferRectangle.Bottom && this.mDetailLevelPixelBounds.Bottom >= (this.mCurrentPixelY + (this.mScreenBufferZone.Height / 2)))
                        return false;
                    else
                        return true;
                }
                else if ((this.mDetailLevelPixelBounds.Right - 1 - this.mCurrentPixelX) >= 0 && (this.mDetailLevelPixelBounds.Right - 1 - this.mCurrentPixelX) <= (this.mScreenBufferZone.Width / 2))
                {
                    if (this.mScreenBufferZone.Top <= this.mTileBufferRectangle.Top && this.mDetailLevelPixelBounds.Top <= (this.mCurrentPixelY - (this.mScreenBufferZone.Height / 2)))
                        return false;
                    else if (this.mScreenBufferZone.Bottom >= this.mTileBufferRectangle.Bottom && this.mDetailLevelPixelBounds.Bottom >= (this.mCurrentPixelY + (this.mScreenBufferZone.Height / 2)))
                        return false;
                    else
                        return true;
                }
                else if ((this.mCurrentPixelY - this.mDetailLevelPixelBounds.Y) >= 0 && (this.mCurrentPixelY - this.mDetailLevelPixelBounds.Y) <= (this.mScreenBufferZone.Height / 2))
                {
                    if (this.mScreenBufferZone.Left <= this.mTileBufferRectangle.Left && this.mDetailLevelPixelBounds.Left <= (this.mCurrentPixelX - (this.mScreenBufferZone.Width / 2)))
                        return false;
                    else if (this.mScreenBufferZone.Right >= this.mTileBufferRectangle.Right && this.mDetailLevelPixelBounds.Right >= (this.mCurrentPixelX + (this.mScreenBufferZone.Width / 2)))
                        return false;
                    else
                        return true;
                }
                else if ((this.mDetailLevelPixelBounds.Bottom - 1 - this.mCurrentPixelY) >= 0 && (this.mDetailLevelPixelBounds.Bottom - 1 - this.mCurrentPixelY) <= (this.mScreenBufferZone.Height / 2))
                {
                    if (this.mScreenBufferZone.Left <= this.mTileBufferRectangle.Left && this.mDetailLevelPixelBounds.Left <= (this.mCurrentPixelX - (this.mScreenBufferZone.Width / 2)))
                        return false;
                    else if (this.mScreenBufferZone.Right >= this.mTileBufferRectangle.Right && this.mDetailLevelPixelBounds.Right >= (this.mCurrentPixelX + (this.mScreenBufferZone.Width / 2)))
                        return false;
                    else
                        return true;
                }
                else
                    return false;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        /// <summary>
        /// Converts the world-pixel position to tile-buffer coordinates and centres the display
        /// area and margin zone on it. Example: screen 240x320, position 1000,900, buffer origin
        /// 768,512. The offset is 232,388, the display area is at 112,228 with size 240x320, and
        /// the zone is at 48,164 with size 368x448.
        /// </summary>
        private void setScreenDisplayArea()
        {
            try
            {
                int xOffset = this.mCurrentPixelX - this.mTileBufferPixelBounds.X;
                int yOffset = this.mCurrentPixelY - this.mTileBufferPixelBounds.Y;

                //Set screen buffer zone area
                this.mScreenBufferZone.X = xOffset - ((this.mScreenRectangle.Width / 2) + VirtualEarthMap.SCREEN_BUFFER_ZONE_SIZE);
                this.mScreenBufferZone.Y = yOffset - ((this.mScreenRectangle.Height / 2) + VirtualEarthMap.SCREEN_BUFFER_ZONE_SIZE);
                this.mScreenBufferZone.Width = this.mScreenRectangle.Width + (VirtualEarthMap.SCREEN_BUFFER_ZONE_SIZE * 2);
                this.mScreenBufferZone.Height = this.mScreenRectangle.Height + (VirtualEarthMap.SCREEN_BUFFER_ZONE_SIZE * 2);

                //Set viewable area
                this.mScreenDisplayArea.X = xOffset - (this.mScreenRectangle.Width / 2);
                this.mScreenDisplayArea.Y = yOffset - (this.mScreenRectangle.Height / 2);
                this.mScreenDisplayArea.Width = this.mScreenRectangle.Width;
                this.mScreenDisplayArea.Height = this.mScreenRectangle.Height;
            }
            catch
            {
                throw new Exception("Error updating map view.");
            }
        }

        #endregion
    }
}
