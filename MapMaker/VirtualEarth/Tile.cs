namespace MapMaker.VirtualEarth
{
    /// <summary>
    /// One map tile: its tile coordinates and the detail level they belong to.
    /// </summary>
    public class Tile
    {
        public int X;
        public int Y;
        public int LevelOfDetail;

        public Tile(int x, int y, int levelOfDetail)
        {
            X = x;
            Y = y;
            LevelOfDetail = levelOfDetail;
        }
    }
}
