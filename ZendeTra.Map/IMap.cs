using System;
using System.Drawing;

namespace ZendeTra.Map
{
    /// <summary>
    /// Parameterless callback used for view-update notifications.
    /// </summary>
    public delegate void GenericEventHandler();
    /// <summary>
    /// Carries the caught exception and a fixed message naming the operation that failed.
    /// </summary>
    public delegate void MapErrorHandler(Exception ex, string message);
    /// <summary>
    /// The first pair of rectangles covers the refilled tile buffer, and the second covers the
    /// whole current detail level. Each pair is given in tile units and in pixel units, in the way
    /// the bounds methods in DataAccess produce them.
    /// </summary>
    public delegate void TileBufferUpdatedHandler(Rectangle bufferTileBounds, Rectangle bufferPixelBounds, Rectangle detailLevelTileBounds, Rectangle detailLevelPixelBounds);

    /// <summary>
    /// Map interface.
    /// </summary>
    public interface IMap
    {
        /// <summary>
        /// Occurs if unable to read from/write to the map file.
        /// </summary>
        event MapErrorHandler OnMapError;
        /// <summary>
        /// Occurs when the map view is updated.
        /// </summary>
        event GenericEventHandler MapViewUpdated;
        /// <summary>
        /// General information about the map (name, position, detail levels).
        /// </summary>
        MapInfo MapInfo {get;}
        /// <summary>
        /// Area that the map object is responsible for.  Could be larger than the visible screen area.
        /// </summary>
        Rectangle DisplayArea { get;}
        /// <summary>
        /// Joint rectangle of both map tile buffers.
        /// </summary>
        Rectangle BufferRectangle { get;}
        /// <summary>
        /// Screen rectangle. This may larger than the screen itself. 
        /// Should be read from the map's ScreenBuffer not the bitmap rectangle.
        /// </summary>
        Rectangle ScreenRectangle { set;}
        /// <summary>
        /// Bitmap container.
        /// </summary>
        Bitmap ScreenBuffer { get;}
        /// <summary>
        /// Ready to use graphics container for the screen bitmap.
        /// </summary>
        Graphics ScreenGraphics { get;}
        /// <summary>
        /// Map's X pixel position.
        /// </summary>
        int PixelX { get;}
        /// <summary>
        /// Map's Y pixel position.
        /// </summary>
        int PixelY { get;}
        /// <summary>
        /// Map's longitude. 
        /// </summary>
        double Longitude { get;}
        /// <summary>
        /// Map's latitude. 
        /// </summary>
        double Latitude { get;}
        /// <summary>
        /// Indicate if there is a pending operation with the map.
        /// </summary>
        bool UpdatePending { get;}
        /// <summary>
        /// Opens a map file. The draw region is expanded to accomodate any screen size up to 
        /// 640 X 480 with a 128 pixel overlap.
        /// </summary>
        /// <param name="filePath">Full file path of the map file(.dbm).</param>
        void Open(string filePath);
        /// <summary>
        /// Opens a map file, expands the map's display area to the provided size with 128 pixel
        /// overlap.
        /// </summary>
        /// <param name="filePath">Full file path of the map file(.dbm).</param>
        /// <param name="screenSize">Size of the display rectangle to draw into.</param>
        void Open(string filePath, Size screenSize);
        /// <summary>
        /// Close current map file.
        /// </summary>
        void Close();
        /// <summary>
        /// Draw the screen, does not include an arrow.
        /// </summary>
        void DrawScreen();
        /// <summary>
        /// Draw the screen, with an arrow.
        /// </summary>
        /// <param name="arrowImage">Arrow image object.</param>
        /// <param name="arrowRectangle">Arrow image rectangle on the new screen.</param>
        void DrawScreen(Bitmap arrowImage, Rectangle arrowRectangle);
        /// <summary>
        /// Check for double value out of bounds in longitude or latitude.
        /// </summary>
        /// <param name="longitude">Longitude value.</param>
        /// <param name="latitude">Latitude value.</param>
        bool PositionOutOfBounds(double longitude, double latitude);
        /// <summary>
        /// Sets map's position at provided coordinates.
        /// </summary>
        /// <param name="longitude">Longitude value.</param>
        /// <param name="latitude">Latitude value.</param>
        /// <returns>Map position was changed and the draw area was updated.</returns>
        bool GoToPosition(double longitude, double latitude);
        /// <summary>
        /// Sets map's position at provided pixel(double).
        /// </summary>
        /// <param name="pixelX">Pixel X value.</param>
        /// <param name="pixelY">Pixel Y value.</param>
        /// <returns>Map position was changed and the draw area was updated.</returns>
        bool GoToPosition(int pixelX, int pixelY);
        /// <summary>
        /// Move the map display area up one pixel.
        /// </summary>
        bool MoveUp();
        /// <summary>
        /// Move the map display area up the desired number of pixels.
        /// </summary>
        /// <param name="pixels">How many pixels to move by.</param>
        /// <returns>Map was moved and the display area was updated.</returns>
        bool MoveUp(int pixels);
        /// <summary>
        /// Move the map display area down one pixel.
        /// </summary>
        bool MoveDown();
        /// <summary>
        /// Move the map display area down the desired number of pixels.
        /// </summary>
        /// <param name="pixels">How many pixels to move by.</param>
        /// <returns>Map was moved and the display area was updated.</returns>
        bool MoveDown(int pixels);
        /// <summary>
        /// Move the map display area left one pixel.
        /// </summary>
        bool MoveLeft();
        /// <summary>
        /// Move the map display area left the desired number of pixels.
        /// </summary>
        /// <param name="pixels">How many pixels to move by.</param>
        /// <returns>Map was moved and the display area was updated.</returns>
        bool MoveLeft(int pixels);
        /// <summary>
        /// Move the map display area right one pixel.
        /// </summary>
        bool MoveRight();
        /// <summary>
        /// Move the map display area right the desired number of pixels.
        /// </summary>
        /// <param name="pixels">How many pixels to move by.</param>
        /// <returns>Map was moved and the display area was updated.</returns>
        bool MoveRight(int pixels);
        /// <summary>
        /// Zooms into the map one detail level closer.
        /// </summary>
        /// <returns>Map zoomed and the display area was updated.</returns>
        bool ZoomIn();
        /// <summary>
        /// Zooms out of the map one deteal level farther away.
        /// </summary>
        /// <returns>Map zoomed and the display area was updated.</returns>
        bool ZoomOut();
    }

    /// <summary>
    /// Facade over a VirtualEarthMap. It forwards every member and re-raises the inner map's events
    /// to its own subscribers.
    /// </summary>
    public class Map : IMap
    {
        /// <summary>
        /// Can be raised on a thread-pool thread when a background tile fetch completes. Handlers
        /// that touch controls must marshal to the UI thread.
        /// </summary>
        public event GenericEventHandler MapViewUpdated;
        /// <summary>
        /// Raised for data-access errors and for failed background tile fetches. The fetch failures
        /// arrive on a thread-pool thread.
        /// </summary>
        public event MapErrorHandler OnMapError;

        private IMap mMap = null;

        /// <summary>
        /// If anything in the inner constructor fails, the caller gets a plain Exception with the
        /// message "Error opening map file."
        /// </summary>
        public Map(string filePath, Rectangle screenRectangle)
        {
            mMap = new VirtualEarth.VirtualEarthMap(filePath, screenRectangle);
            // By this point the inner constructor has already queued the first tile fetch.
            mMap.MapViewUpdated += new GenericEventHandler(mMap_MapViewUpdated);
            mMap.OnMapError += new MapErrorHandler(mMap_OnMapError);
        }

        void mMap_OnMapError(Exception ex, string message)
        {
            // With no subscriber the error is dropped.
            if (OnMapError != null)
                OnMapError(ex, message);
        }

        void mMap_MapViewUpdated()
        {
            if (MapViewUpdated != null)
                MapViewUpdated();
        }

        #region IMap Members

        public MapInfo MapInfo
        {
            get
            {
                return mMap.MapInfo;
            }
        }

        /// <summary>
        /// Returns the currently viewable portion of the map.
        /// </summary>
        public Rectangle DisplayArea
        {
            get
            {
                return mMap.DisplayArea;
            }
        }

        /// <summary>
        /// Returns the rectangle of the image buffer.
        /// </summary>
        public Rectangle BufferRectangle
        {
            get
            {
                return mMap.BufferRectangle;
            }
        }

        /// <summary>
        /// Sets the size of the screen rectangle.
        /// </summary>
        public Rectangle ScreenRectangle
        {
            set
            {
                // Replaces the screen bitmap and its Graphics. References obtained earlier from
                // ScreenBuffer or ScreenGraphics still point at the old objects, so read both
                // again after setting this.
                mMap.ScreenRectangle = value;
            }
        }

        /// <summary>
        /// Returns the image buffer of the currently viewable movable screen.
        /// </summary>
        public Bitmap ScreenBuffer
        {
            get
            {
                return mMap.ScreenBuffer;
            }
        }

        /// <summary>
        /// Returns the graphics environment of the currently viewable movable screen.
        /// </summary>
        public Graphics ScreenGraphics
        {
            get
            {
                return mMap.ScreenGraphics;
            }
        }

        public int PixelX
        {
            get
            {
                // In whole-map pixels of the current detail level, not screen pixels.
                return mMap.PixelX;
            }
        }

        public int PixelY
        {
            get
            {
                return mMap.PixelY;
            }
        }

        public double Longitude
        {
            get
            {
                return mMap.Longitude;
            }
        }

        public double Latitude
        {
            get
            {
                return mMap.Latitude;
            }
        }

        /// <summary>
        /// Indicates whether a map update is pending or not.
        /// </summary>
        public bool UpdatePending
        {
            get
            {
                // True from the moment a fetch is queued until its image is installed. Zoom
                // requests are refused during that time.
                return mMap.UpdatePending;
            }
        }

        public void Open(string filePath)
        {
            mMap.Open(filePath);
        }

        public void Open(string filePath, Size screenSize)
        {
            mMap.Open(filePath, screenSize);
        }

        public void Close()
        {
            mMap.Close();
        }

        /// <summary>
        /// Draws to the screen buffer. Blocks until the draw operation is complete.
        /// </summary>
        public void DrawScreen()
        {
            mMap.DrawScreen();
        }

        /// <summary>
        /// Draws the user position to the screen buffer. Blocks until the draw operation is complete.
        /// </summary>
        /// <param name="arrowImage">Image of the position arrow</param>
        /// <param name="arrowRectangle">Screen rectangle to draw the arrow into</param>
        public void DrawScreen(Bitmap arrowImage, Rectangle arrowRectangle)
        {
            mMap.DrawScreen(arrowImage, arrowRectangle);
        }

        /// <summary>
        /// Indicates whether the position is within the bounds of the map or not.
        /// </summary>
        /// <param name="longitude">Longitude</param>
        /// <param name="latitude">Latitude</param>
        /// <returns>True if the position is out of bounds, False otherwise.</returns>
        public bool PositionOutOfBounds(double longitude, double latitude)
        {
            // Checked against the current level's pixel bounds. These are empty until the first
            // fetch completes, so until then every position counts as out of bounds.
            return mMap.PositionOutOfBounds(longitude, latitude);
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
            // On success the inner GoToPosition already raises MapViewUpdated, and that event is
            // forwarded here. Subscribers therefore see the event twice per successful jump.
            if (mMap.GoToPosition(pixelX, pixelY))
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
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
            // Ends in the same pixel overload, so the event is raised twice here as well.
            if (mMap.GoToPosition(longitude, latitude))
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the movable screen up.
        /// </summary>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveUp()
        {
            // The inner Move methods raise no event, so this is the only immediate notice of a
            // pan. It is also raised when the move was clamped to the map edge. If the pan queued
            // a fetch, a second notice follows when that fetch completes.
            if (mMap.MoveUp())
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the movable screen up by the specified number of pixels.
        /// </summary>
        /// <param name="pixels">Number of pixels to move map screen</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveUp(int pixels)
        {
            if (mMap.MoveUp(pixels))
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the movable screen down.
        /// </summary>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveDown()
        {
            if (mMap.MoveDown())
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the movable screen down by the specified number of pixels.
        /// </summary>
        /// <param name="pixels">Number of pixels to move map screen</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveDown(int pixels)
        {
            if (mMap.MoveDown(pixels))
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the movable screen left.
        /// </summary>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveLeft()
        {
            if (mMap.MoveLeft())
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the movable screen left by the specified number of pixels.
        /// </summary>
        /// <param name="pixels">Number of pixels to move map screen</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveLeft(int pixels)
        {
            if (mMap.MoveLeft(pixels))
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the movable screen right.
        /// </summary>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveRight()
        {
            if (mMap.MoveRight())
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the movable screen right by the specified number of pixels.
        /// </summary>
        /// <param name="pixels">Number of pixels to move map screen</param>
        /// <returns>True on success, False if outside detail level screen bounds.</returns>
        public bool MoveRight(int pixels)
        {
            if (mMap.MoveRight(pixels))
            {
                if (MapViewUpdated != null)
                    MapViewUpdated();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Zooms into the next detailed image level.
        /// </summary>
        public bool ZoomIn()
        {
            // Raises no event here. MapViewUpdated follows once the fetch for the new level
            // completes. Returns false while a fetch is pending or at the last detail level.
            return mMap.ZoomIn();
        }

        /// <summary>
        /// Zooms out to the previous detailed image level.
        /// </summary>
        public bool ZoomOut()
        {
            // Returns false while a fetch is pending or at the first detail level.
            return mMap.ZoomOut();
        }

        #endregion
    }
}
