/*
 * Holds fixed facts about one open map file: its name, file path, centre coordinates and stored
 * detail levels. Only code in this assembly can construct it, and nothing changes the values
 * afterwards.
 */
namespace ZendeTra.Map
{
    public class MapInfo
    {
        #region Public properties

        public string Name
        {
            get { return mMapName; }
        }

        public string FilePath
        {
            get { return mFilePath; }
        }

        public decimal CenterLatitude
        {
            get { return mCenterLatitude; }
        }

        public decimal CenterLongitude
        {
            get { return mCenterLongitude; }
        }

        /// <summary>
        /// Returns the stored array itself rather than a copy, so edits by a caller show here; the
        /// data layer fills it in ascending order.
        /// </summary>
        public int[] DetailLevels
        {
            get { return mDetailLevels; }
        }

        #endregion

        #region Private variables

        private int[] mDetailLevels;
        private string mMapName;
        private string mFilePath;
        private decimal mCenterLatitude;
        private decimal mCenterLongitude;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores each argument as given, without checking for null or empty values.
        /// </summary>
        internal MapInfo(string mapName, string mapFilePath, decimal centerLatitude, decimal centerLongitude, 
            int[] detailLevels)
        {
            mMapName = mapName;
            mFilePath = mapFilePath;
            mCenterLatitude = centerLatitude;
            mCenterLongitude = centerLongitude;
            mDetailLevels = detailLevels;
        }

        #endregion
    }
}
