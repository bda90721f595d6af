/*
 * Bundles a pixel position and detail level into one object, passed as the state of a queued tile
 * fetch.
 */
namespace ZendeTra.Map.VirtualEarth
{
    internal class PixelPoint
    {
        /// <summary>
        /// Each field stays -1 unless the three-argument constructor sets it.
        /// </summary>
        internal int LevelOfDetail = -1;
        internal int X = -1;
        internal int Y = -1;

        internal PixelPoint()
        { }

        internal PixelPoint(int x, int y, int levelOfDetail)
        {
            this.LevelOfDetail = levelOfDetail;
            this.X = x;
            this.Y = y;
        }
    }
}
