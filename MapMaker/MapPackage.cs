using System;
using System.IO;
using System.Data.SqlServerCe;
using System.Threading;
using System.Windows.Forms;

namespace MapMaker
{
    /// <summary>
    /// Builds a SQL Server Compact file named after the map in the tile directory, fills it from
    /// the tile folders, then deletes those folders. Progress and completion events are raised on
    /// the worker thread.
    /// </summary>
    public class MapPackage
    {
        // define a delegate for when a tile is inserted into the database
        public delegate void TileInsertedHandler(int numberInserted);
        // define a delegate for when the map is completed being packaged
        public delegate void PackageCompleteHandler();

        // create event objects for when a tile is inserted into the database
        // and when the map is completed being packaged
        public event TileInsertedHandler TileInserted;
        public event PackageCompleteHandler PackageComplete;

        SqlCeEngine engine;             // SQL Server CE engine
        SqlCeConnection conn;           // connection to the SQL Server CE database
        SqlCeCommand command;           // command object
        string connectionString;        // connection string for the sql server ce database
        string mapName;                 // the name for the packaged map
        string directoryPath;           // the directory where the images are located
        double centerLongitude;         // the longitude for the center of the map
        double centerLatitude;          // the latitude for the center of the map

        /// <summary>
        /// Initializes a new instance of the <see cref="MapPackage"/> class.
        /// </summary>
        /// <param name="MapName">Name of the map.</param>
        /// <param name="DirectoryPath">The directory path.</param>
        /// <param name="CenterLongitude">The center longitude.</param>
        /// <param name="CenterLatitude">The center latitude.</param>
        public MapPackage(string MapName, string DirectoryPath, double CenterLongitude, double CenterLatitude)
        {
            mapName = MapName;
            directoryPath = DirectoryPath;
            centerLongitude = CenterLongitude;
            centerLatitude = CenterLatitude;
            
            // specify the connection string
            connectionString = @"Data Source = " + Path.Combine(directoryPath, mapName) + ".map; Max Database Size = 2048;";
        }

        /// <summary>
        /// Creates the package.
        /// </summary>
        public void CreatePackage()
        {
            // create and initialize the database
            engine = new SqlCeEngine(connectionString);
            // Throws if the .map file already exists.
            engine.CreateDatabase();
            command = new SqlCeCommand();
            conn = new SqlCeConnection(connectionString);
            command.Connection = conn;
            conn.Open();

            // run sql command to create Map table
            command.Parameters.Clear();
            // The template scripts run in this order before any insert. The Map, MapTile and
            // MapDetailLevel inserts below depend on the tables they create.
            command.CommandText = File.ReadAllText(Path.Combine(Path.Combine(Application.StartupPath, "template"), "CreateMapTable.sql"));
            command.ExecuteNonQuery();

            // run sql command to create MapDetailLevel table
            command.CommandText = File.ReadAllText(Path.Combine(Path.Combine(Application.StartupPath, "template"), "CreateMapDetailLevelTable.sql"));
            command.ExecuteNonQuery();

            // run sql command to create MapTile table
            command.CommandText = File.ReadAllText(Path.Combine(Path.Combine(Application.StartupPath, "template"), "CreateMapTileTable.sql"));
            command.ExecuteNonQuery();

            // run sql command to create MapTileIndex table
            command.CommandText = File.ReadAllText(Path.Combine(Path.Combine(Application.StartupPath, "template"), "CreateMapTileIndex.sql"));
            command.ExecuteNonQuery();

            // insert record about the map into the Map table
            command.CommandText = "INSERT INTO Map VALUES(@MapName, @MapCenterLongitude, @MapCenterLatitude);";
            command.Parameters.Add("@MapName", mapName);
            command.Parameters.Add("@MapCenterLongitude", System.Data.SqlDbType.Decimal).Value = centerLongitude;
            command.Parameters.Add("@MapCenterLatitude", System.Data.SqlDbType.Decimal).Value = centerLatitude;
            command.ExecuteNonQuery();

            // start insert process in a worker thread
            Program.WorkerThread = new Thread(new ThreadStart(startPackaging));
            // The worker thread keeps using the command and open connection set up above, so all
            // of those steps must finish before it starts.
            Program.WorkerThread.Start();
        }

        /// <summary>
        /// Expects the layout detailLevel\y\x.ext under the directory. Every folder name, and every
        /// file name without its extension, must parse as an integer, or int.Parse throws on the
        /// worker thread. Any other subfolder there is read the same way.
        /// </summary>
        private void startPackaging()
        {
            string[] directories = null;        // variable used to store directories in the output folder
            string[] subDirectory = null;       // variable used to store directories in the subfolders of the output folder
            string[] files = null;              // variable used to store the files in a directory
            int x = 0;                          // tile's x coordinate
            int y = 0;                          // tile's y coordinate
            int detailLevel = 0;                // the map's detail level
            string fileName = null;             // variable used to store the name of a file to be inserted into the database
            FileStream fs = null;               // file stream used to read in the file's bytes into the byte array
            FileInfo file = null;               // file object used to get file information
            int fileLength = 0;                 // the length of the file in bytes
            byte[] tileImage = null;            // buffer used to store the tile's binary data
            int numInserted = 0;                // the number of items inserted

            // specify the command to insert tile
            command.CommandText = "INSERT INTO MapTile VALUES(@MapTileX, @MapTileY, @MapTileDetailLevel, @MapTileImage);";
            command.Parameters.Add("@MapTileX", System.Data.SqlDbType.Int);
            command.Parameters.Add("@MapTileY", System.Data.SqlDbType.Int);
            // SmallInt here matches the GetInt16 read of the detail level below.
            command.Parameters.Add("@MapTileDetailLevel", System.Data.SqlDbType.SmallInt);
            command.Parameters.Add("@MapTileImage", System.Data.SqlDbType.Image);

            // insert all of tiles into MapTile table
            directories = Directory.GetDirectories(directoryPath);          // gets all the detail level directories

            // loop through detail levels
            foreach (string detailDir in directories)
            {
                detailLevel = int.Parse(Path.GetFileName(detailDir));           // get the detail level

                // get all the y directories
                subDirectory = Directory.GetDirectories(Path.Combine(directoryPath, Path.GetFileName(detailDir)));

                // loop through the subdirectories (first level contains y coordinate and second level contains x coordinate)
                foreach (string dir in subDirectory)
                {
                    // gets all the x coordinate from y that contains the tiles
                    files = Directory.GetFiles(Path.Combine(Path.Combine(directoryPath, detailDir), Path.GetFileName(dir)));

                    y = int.Parse(Path.GetFileName(dir));   // store the y coordinate

                    // inserts the images one by one for a specific detail level
                    foreach (string tileFile in files)
                    {
                        x = int.Parse(Path.GetFileNameWithoutExtension(tileFile));     // store the x coordinate
                        fileName = Path.Combine(Path.Combine(Path.Combine(directoryPath, detailDir), Path.GetFileName(dir)), Path.GetFileName(tileFile)); // store the file to be read in
                        file = new FileInfo(fileName);
                        // Convert.ToInt32 throws OverflowException for a file of 2 GB or more.
                        fileLength = Convert.ToInt32(file.Length);                  // get the length of the file
                        tileImage = new byte[fileLength];                           // create a byte array with the length of the file
                        fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);      // open the file for reading
                        fs.Read(tileImage, 0, fileLength);                          // read the bytes from the file
                        fs.Close();                                                 // close the file

                        // set up the sql command's parameters
                        command.Parameters["@MapTileX"].Value = x;
                        command.Parameters["@MapTileY"].Value = y;
                        command.Parameters["@MapTileDetailLevel"].Value = detailLevel;
                        command.Parameters["@MapTileImage"].Value = tileImage;
                        
                        // execute the sql command
                        command.ExecuteNonQuery();

                        // increment the number of items inserted
                        numInserted++;

                        // raise an event if there is a listener
                        if (TileInserted != null)
                        {
                            // numInserted counts across all detail levels and never resets per
                            // folder.
                            TileInserted(numInserted);
                        }

                        Application.DoEvents();
                    }
                }
            }

            // insert the tile ranges of each detail level into the MapDetailLevel table; the ranges
            // are read through a command of their own, as the inserts below run on the other
            SqlCeCommand rangeCommand = new SqlCeCommand();
            rangeCommand.Connection = conn;
            rangeCommand.CommandText = "SELECT DISTINCT MapTileDetailLevel, MIN(MapTileX) AS MinX, MAX(MapTileX) AS MaxX, MIN(MapTileY) AS MinY, MAX(MapTileY) AS MaxY FROM MapTile GROUP BY MapTileDetailLevel ORDER BY MapTileDetailLevel;";
            // Returns one row per detail level with the bounding box of its tiles. Level 12 tiles
            // with x 650..653 and y 1400..1402 give (12, 650, 653, 1400, 1402). It must run after
            // every tile is inserted, since MapDetailLevel stores only these bounds.
            SqlCeDataReader reader = rangeCommand.ExecuteReader();

            command.CommandText = "INSERT INTO MapDetailLevel VALUES(@DetailLevel, @MinX, @MaxX, @MinY, @MaxY)";
            command.Parameters.Add("@DetailLevel", System.Data.SqlDbType.SmallInt);
            command.Parameters.Add("@MinX", System.Data.SqlDbType.Int);
            command.Parameters.Add("@MaxX", System.Data.SqlDbType.Int);
            command.Parameters.Add("@MinY", System.Data.SqlDbType.Int);
            command.Parameters.Add("@MaxY", System.Data.SqlDbType.Int);

            // Each row becomes one MapDetailLevel insert, in ascending detail level order.
            while (reader.Read())
            {
                command.Parameters["@DetailLevel"].Value = reader.GetInt16(0);
                command.Parameters["@MinX"].Value = reader.GetInt32(1);
                command.Parameters["@MaxX"].Value = reader.GetInt32(2);
                command.Parameters["@MinY"].Value = reader.GetInt32(3);
                command.Parameters["@MaxY"].Value = reader.GetInt32(4);
                command.ExecuteNonQuery();
            }
            reader.Close();

            // Closed before the folders are deleted. The .map file sits directly in the directory,
            // so the folder loop does not remove it.
            conn.Close();       // close the connection

            // delete the detail level folders
            directories = Directory.GetDirectories(directoryPath);
            // Removes every subfolder of the directory recursively, not only the tile folders read
            // above.
            foreach (string dir in directories)
            {
                Directory.Delete(dir, true);
            }

            if (PackageComplete != null)
            {
                // Raised on the worker thread, so a handler that touches controls has to marshal
                // to the UI thread, as frmMap does.
                PackageComplete();
            }

            Application.DoEvents();
        }
    }
}
