/*
 * Tests check the tile-system conversions against hand-worked values: round trips, clipping at the
 * map edge, and tiles to quadkeys.
 */
using Xunit;
using ZendeTra.Map.VirtualEarth;

namespace ZendeTra.Tests
{
    public class VirtualEarthTileSystemTests
    {
        [Fact]
        public void PlaceToPixelAndBack()
        {
            int pixelX, pixelY;
            double latitude, longitude;

            // At level 12 the map is 256 << 12 = 1048576 pixels wide, so x = (-122.3 + 180) / 360
            // * 1048576 ≈ 168063.
            VirtualEarthTileSystem.LatLongToPixelXY(47.6, -122.3, 12, out pixelX, out pixelY);
            Assert.Equal(168063, pixelX);
            Assert.Equal(366235, pixelY);

            // One pixel at level 12 spans about 0.00034 degrees of longitude.
            VirtualEarthTileSystem.PixelXYToLatLong(pixelX, pixelY, 12, out latitude, out longitude);
            Assert.InRange(latitude, 47.5997, 47.6003);
            Assert.InRange(longitude, -122.3003, -122.2997);

            // The decimal overload must give the same pixel as the double one.
            VirtualEarthTileSystem.LatLongToPixelXY(47.6M, -122.3M, 12, out pixelX, out pixelY);
            Assert.Equal(168063, pixelX);
        }

        [Fact]
        public void LatitudeIsClippedAndPixelsStayOnTheMap()
        {
            int pixelX, pixelY;
            double latitude, longitude;

            // Level 1 is 512 pixels across, so the far corner clips to column 511, row 0.
            VirtualEarthTileSystem.LatLongToPixelXY(90.0, 180.0, 1, out pixelX, out pixelY);
            Assert.Equal(511, pixelX);
            Assert.Equal(0, pixelY);

            VirtualEarthTileSystem.LatLongToPixelXY(0.0, 0.0, 1, out pixelX, out pixelY);
            Assert.Equal(256, pixelX);
            Assert.Equal(256, pixelY);

            VirtualEarthTileSystem.PixelXYToLatLong(0, 0, 1, out latitude, out longitude);
            // Row 0 maps back to the clipped latitude limit, not 90.
            Assert.Equal(85.05112878, latitude, 6);
            Assert.Equal(-180, longitude);
        }

        [Fact]
        public void TileQuadKeyHasOneDigitALevel()
        {
            int tileX, tileY;

            VirtualEarthTileSystem.PixelXYToTileXY(1023, 1280, out tileX, out tileY);
            Assert.Equal(3, tileX);
            Assert.Equal(5, tileY);
            // Each digit takes one bit of x and y from the top: x=011, y=101 give 2, 1, 3.
            Assert.Equal("213", VirtualEarthTileSystem.TileXYToQuadKey(tileX, tileY, 3));
            // A fourth level adds a leading zero bit pair.
            Assert.Equal("0213", VirtualEarthTileSystem.TileXYToQuadKey(tileX, tileY, 4));
        }
    }
}
