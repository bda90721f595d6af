using System;
using System.Drawing;

namespace ZendeTra.Map
{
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
