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
}
