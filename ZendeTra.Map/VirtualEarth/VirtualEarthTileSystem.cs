using System;
using System.Text;

namespace ZendeTra.Map.VirtualEarth
{
    /// <summary>
    /// The Virtual Earth tile system: a Mercator projection of the world onto a square map of
    /// 256 &lt;&lt; levelOfDetail pixels a side, cut into 256-pixel tiles. A tile is named by a
    /// quadkey of one digit a level.
    /// </summary>
    public static class VirtualEarthTileSystem
    {
        /// <summary>
        /// The projection runs to infinity at the poles, so latitudes are clipped where the map
        /// becomes square.
        /// </summary>
        private const double M_MAX_LATITUDE = 85.05112878;
        private const int M_TILE_SIZE = 256;

        /// <summary>
        /// Width and height of the whole map in pixels at the given level.
        /// </summary>
        private static double mapSize(int levelOfDetail)
        {
            return (long)M_TILE_SIZE << levelOfDetail;
        }

        /// <summary>
        /// Converts a point in degrees to the pixel that holds it at the given level.
        /// </summary>
        public static void LatLongToPixelXY(double latitude, double longitude, int levelOfDetail, out int pixelX, out int pixelY)
        {
            double size = mapSize(levelOfDetail);
            double phi = Math.Max(-M_MAX_LATITUDE, Math.Min(M_MAX_LATITUDE, latitude)) * Math.PI / 180;
            double lambda = Math.Max(-180, Math.Min(180, longitude));

            // Fractions of the map's width and height, from its top left corner.
            double x = (lambda + 180) / 360;
            double y = (1 - Math.Log(Math.Tan(phi) + 1 / Math.Cos(phi)) / Math.PI) / 2;

            pixelX = (int)Math.Max(0, Math.Min(size - 1, Math.Floor(x * size + 0.5)));
            pixelY = (int)Math.Max(0, Math.Min(size - 1, Math.Floor(y * size + 0.5)));
        }

        public static void LatLongToPixelXY(decimal latitude, decimal longitude, int levelOfDetail, out int pixelX, out int pixelY)
        {
            LatLongToPixelXY((double)latitude, (double)longitude, levelOfDetail, out pixelX, out pixelY);
        }

        /// <summary>
        /// Converts a pixel at the given level back to degrees.
        /// </summary>
        public static void PixelXYToLatLong(int pixelX, int pixelY, int levelOfDetail, out double latitude, out double longitude)
        {
            double size = mapSize(levelOfDetail);
            double x = Math.Max(0, Math.Min(size - 1, pixelX)) / size;
            double y = Math.Max(0, Math.Min(size - 1, pixelY)) / size;

            longitude = x * 360 - 180;
            latitude = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y))) * 180 / Math.PI;
        }

        public static void PixelXYToTileXY(int pixelX, int pixelY, out int tileX, out int tileY)
        {
            tileX = pixelX / M_TILE_SIZE;
            tileY = pixelY / M_TILE_SIZE;
        }

        /// <summary>
        /// Each digit names the quarter a tile takes in its parent, from the first level down: bit
        /// 1 for the right half, bit 2 for the lower half.
        /// </summary>
        public static string TileXYToQuadKey(int tileX, int tileY, int levelOfDetail)
        {
            StringBuilder quadKey = new StringBuilder();

            for (int level = levelOfDetail; level > 0; level--)
            {
                int bit = 1 << (level - 1);
                int digit = ((tileX & bit) != 0 ? 1 : 0) + ((tileY & bit) != 0 ? 2 : 0);
                quadKey.Append(digit);
            }

            return quadKey.ToString();
        }
    }
}
