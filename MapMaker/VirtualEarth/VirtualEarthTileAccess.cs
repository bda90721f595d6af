/*
 * Downloads map tiles from the Virtual Earth tile servers for a square view around a center pixel,
 * and saves them as files in folders named by level of detail and tile row. GetTilePreviewList
 * builds a grid of preview tiles one level deeper, optionally fetching their images into
 * PictureBoxes, and records them in TilesToDownload. GetTileCount works out the view's tile bounds
 * and the total to fetch. DownloadTiles prepares the output folder, starts a producer thread that
 * fills a bounded queue and two worker threads that drain it. Progress and completion are reported
 * through the GotFile, GotMap and GotPreviewImage events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.IO;
using System.Net;
using System.Windows.Forms;
using ZendeTra.Map.VirtualEarth;

namespace MapMaker.VirtualEarth
{
    public class VirtualEarthTileAccess
    {

        /// <summary>
        /// Receives a running count: tiles saved so far for GotFile, or preview tiles processed so
        /// far for GotPreviewImage.
        /// </summary>
        public delegate void GotFileHandler(int filesDownloaded);
        public delegate void GotMapHandler();

        /// <summary>
        /// Cap on queued tiles: the producer sleeps while the queue holds this many, and
        /// DownloadTiles waits for the queue to reach this size (or the whole tile count, if
        /// smaller) before starting the workers.
        /// </summary>
        private const int MAX_QUEUE_SIZE = 1000;
        /// <summary>
        /// Width and height of the view in pixels; GetTileCount takes half of it on each side of
        /// the center pixel.
        /// </summary>
        public const int MAP_VIEW_SIZE = 512;
        public const int PREVIEW_STEP = 1;

        public string MapName;
        public string SaveDirectory;

        /// <summary>
        /// Preview tiles recorded by GetTilePreviewList; each one is expanded into its sub-tiles at
        /// deeper levels when counting and queuing.
        /// </summary>
        private ArrayList tilesToDownload;
        /// <summary>
        /// Levels of detail skipped when expanding preview tiles. ArrayList.Contains compares with
        /// Equals, so entries must be boxed int values to match.
        /// </summary>
        private ArrayList zoomExceptions;
        /// <summary>
        /// Replaced by a synchronized wrapper when enqueueTiles starts, because the producer and
        /// both workers use it.
        /// </summary>
        private Queue tileQueue = new Queue();

        /// <summary>
        /// Set by the producer after its last Enqueue; the workers loop until this is true and the
        /// queue is empty.
        /// </summary>
        private bool endOfQueue = false;
        /// <summary>
        /// Inclusive tile bounds of the view, written by GetTileCount and read by enqueueTiles.
        /// </summary>
        private int topLeftTileX;
        private int topLeftTileY;
        private int bottomRightTileX;
        private int bottomRightTileY;
        private string typeKey;
        private string fileExtension;
        private int levelOfDetail;
        private MapType mapType;
        /// <summary>
        /// Both workers add to this, so it is changed only through Interlocked.Increment.
        /// </summary>
        private int numDownloaded = 0;

        public enum MapType
        {
            Road,
            Hybrid,
            Aerial
        }

        public int DownloadTiles(int centerPixelX, int centerPixelY, int levelOfDetail, MapType mapType)
        {
            DirectoryInfo mapDir = null;

            // The threads are kept on Program; only the producer is started before the queue wait
            // below, and the two download workers are started after it.
            Program.WorkerThread = new Thread(new ThreadStart(this.enqueueTiles));
            Program.PrimaryDownloadWorker = new Thread(new ThreadStart(this.startDownload));
            Program.SecondaryDownloadWorker = new Thread(new ThreadStart(this.startDownload));

            // Must run before the producer starts, because it writes the tile bounds and
            // levelOfDetail fields that enqueueTiles reads.
            int tileCount = GetTileCount(centerPixelX, centerPixelY, levelOfDetail, mapType);

            // Set up output dir
            SaveDirectory = Path.Combine(SaveDirectory, MapName);

            // Each call appends MapName to SaveDirectory, so from here on the field holds the
            // map's own folder, which the workers use as their root; calling again on the same
            // instance nests a second MapName.
            mapDir = new DirectoryInfo(SaveDirectory);
            if (!mapDir.Exists)
            {
                mapDir.Create();
            }
            else
            {
                // Only files directly in the folder are deleted; subfolders from an earlier run,
                // with their tiles, stay in place.
                if ((mapDir.GetDirectories() != null) || (mapDir.GetFiles() != null))
                {
                    foreach (FileInfo deleteFile in mapDir.GetFiles())
                    {
                        deleteFile.Delete();
                    }
                    foreach (FileInfo deleteFile in mapDir.GetFiles())
                    {
                        deleteFile.Delete();
                    }
                }
            }

            // Spin up 3 threads: 1 for enqWorker, 2 for downWorkers.

            this.mapType = mapType;
            this.levelOfDetail = levelOfDetail;

            // Create proper URL
            switch (mapType)
            {
                // typeKey picks the map style in the tile URL and fileExtension names the saved
                // file; both must be set before the workers start, which read them.
                case MapType.Aerial:
                    fileExtension = ".jpg";
                    typeKey = "a";
                    break;
                case MapType.Hybrid:
                    fileExtension = ".jpg";
                    typeKey = "h";
                    break;
                case MapType.Road:
                    fileExtension = ".png";
                    typeKey = "r";
                    break;
            }

            Program.WorkerThread.Start();

            // Blocks the caller, polling every 200 ms, until the queue is filled. For example,
            // with 300 tiles it waits until all 300 are queued; with 5000 tiles it waits until
            // 1000 are queued.
            if (tileCount < MAX_QUEUE_SIZE)
            {
                while (tileQueue.Count < tileCount)
                {
                    Thread.Sleep(200);
                }
            }
            else
            {
                while (tileQueue.Count < MAX_QUEUE_SIZE)
                {
                    Thread.Sleep(200);
                }
            }

            Program.PrimaryDownloadWorker.Start();
            Program.SecondaryDownloadWorker.Start();

            // Returned so the caller can scale its progress display against the GotFile counts.
            return tileCount;
        }

        /// <summary>
        /// Counts the tiles for the view rectangle, then adds every sub-tile of each preview tile
        /// from its own level down to level 17, skipping levels listed in ZoomExceptions. Side
        /// effects: sets typeKey, levelOfDetail and the four bound fields used by enqueueTiles.
        /// </summary>
        public int GetTileCount(int centerPixelX, int centerPixelY, int levelOfDetail, MapType mapType)
        {
            // Set up vars
            int overZoom = 1;
            int spread = 0;
            int xMin, xMax, yMin, yMax;
            int topLeftTileX, topLeftTileY, bottomRightTileX, bottomRightTileY;
            int tilesToTest = 0;

            this.levelOfDetail = levelOfDetail;
            // If no preview list exists yet, one is built without images on Program.TileAccess
            // before the loop over this.tilesToDownload below.
            if (this.tilesToDownload == null)
            {
                Program.TileAccess.GetTilePreviewList(centerPixelX, centerPixelY, levelOfDetail, mapType, false);
            }

            // overZoom starts at 1 and becomes 0 only at level 18, so at that level the view
            // rectangle adds no tiles to the count.
            if (levelOfDetail == 18)
            {
                overZoom = 0;
            }
            else if (levelOfDetail == 17)
            {
                overZoom = 1;
            }

            switch (mapType)
            {
                case MapType.Road:
                    this.typeKey = "r";
                    break;
                case MapType.Hybrid:
                    this.typeKey = "h";
                    break;
                case MapType.Aerial:
                    this.typeKey = "a";
                    break;
            }

            // Corners are half the view on each side of the center, less one pixel: a center of
            // 1000 gives pixels 743 and 1255.
            VirtualEarthTileSystem.PixelXYToTileXY(centerPixelX - VirtualEarthTileAccess.MAP_VIEW_SIZE / 2 - 1, centerPixelY - VirtualEarthTileAccess.MAP_VIEW_SIZE / 2 - 1, out topLeftTileX, out topLeftTileY);
            VirtualEarthTileSystem.PixelXYToTileXY(centerPixelX + VirtualEarthTileAccess.MAP_VIEW_SIZE / 2 - 1, centerPixelY + VirtualEarthTileAccess.MAP_VIEW_SIZE / 2 - 1, out bottomRightTileX, out bottomRightTileY);


            this.topLeftTileX = topLeftTileX;
            this.topLeftTileY = topLeftTileY;
            this.bottomRightTileX = bottomRightTileX;
            this.bottomRightTileY = bottomRightTileY;

            // With overZoom 1 only i = 0 runs, so spread is 1 and each tile in the rectangle is
            // counted once.
            for (int y = topLeftTileY; y <= bottomRightTileY; y++)
            {
                for (int x = topLeftTileX; x <= bottomRightTileX; x++)
                {
                    for (int i = 0; i < overZoom; i++)
                    {
                        spread = (int)Math.Pow(2, i);
                        xMin = (int)Math.Floor(x * Math.Pow(2, i));
                        xMax = xMin + spread;
                        yMin = (int)Math.Floor(y * Math.Pow(2, i));
                        yMax = yMin + spread;

                        for (int yVar = yMin; yVar < yMax; yVar++)
                        {
                            for (int xVar = xMin; xVar < xMax; xVar++)
                            {
                                tilesToTest++;
                            }
                        }
                    }
                }
            }

            // Example: a preview tile at level 15 gives i = 0, 1, 2: 1 tile at 15, a 2x2 block at
            // 16 starting at (2x, 2y), and a 4x4 block at 17, which is 21 in all if no level is
            // excepted.
            foreach (Tile tile in this.tilesToDownload)
            {
                // i stays below 18 minus the tile's level, so the deepest level reached is 17.
                for (int i = 0; i < (18 - tile.LevelOfDetail); i++)
                {
                    if (!this.ZoomExceptions.Contains(i + tile.LevelOfDetail))
                    {
                        spread = (int)Math.Pow(2, i);
                        xMin = (int)Math.Floor(tile.X * Math.Pow(2, i));
                        xMax = xMin + spread;
                        yMin = (int)Math.Floor(tile.Y * Math.Pow(2, i));
                        yMax = yMin + spread;

                        for (int yVar = yMin; yVar < yMax; yVar++)
                        {
                            for (int xVar = xMin; xVar < xMax; xVar++)
                            {
                                tilesToTest++;
                            }
                        }
                    }
                }
            }

            return tilesToTest;
        }

        /// <summary>
        /// Created on first use so callers and GetTilePreviewList can add or clear without a null
        /// check.
        /// </summary>
        public ArrayList TilesToDownload
        {
            get
            {
                if (this.tilesToDownload == null)
                {
                    this.tilesToDownload = new ArrayList();
                }
                return this.tilesToDownload;
            }
        }
        public ArrayList ZoomExceptions
        {
            get
            {
                if (this.zoomExceptions == null)
                {
                    this.zoomExceptions = new ArrayList();
                }
                return this.zoomExceptions;
            }
        }

        private GotFileHandler evGotFile;

        /// <summary>
        /// Synchronized accessors lock on the instance, so subscribers on other threads cannot
        /// interleave adds and removes.
        /// </summary>
        public event GotFileHandler GotFile
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.evGotFile += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.evGotFile -= value;
            }
        }

        private GotMapHandler evGotMap;

        public event GotMapHandler GotMap
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.evGotMap += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.evGotMap -= value;
            }
        }

        /// <summary>
        /// Worker loop run by both download threads. Each takes a tile from the shared queue, saves
        /// it under SaveDirectory/level/y/x plus extension, counts it, and puts it back on the
        /// queue when the saved file is missing or empty or the server could not be reached.
        /// </summary>
        private void startDownload()
        {
            Tile tileToDown = null;
            string quadKey = null;
            string directoryString = null;
            string encodedImageUrl = null;
            FileInfo testFile = null;
            Random randomNumGen = new Random();
            WebClient webClient = new WebClient();

            try
            {
                while ((this.tileQueue.Count > 0) || (!endOfQueue))
                {
                    // While the producer is still running, a worker takes tiles only when more
                    // than 50 are queued; once the producer is done, the queue is drained to zero.
                    if ((this.tileQueue.Count <= 50) && (!endOfQueue))
                    {
                        Thread.Sleep(100);
                    }
                    else
                    {
                        // Both workers take from the queue, so one may find it emptied by the
                        // other.
                        lock (this.tileQueue.SyncRoot)
                        {
                            tileToDown = this.tileQueue.Count > 0 ? (Tile)this.tileQueue.Dequeue() : null;
                        }
                        if (tileToDown == null)
                            continue;
                        // The quadkey encodes x, y and level into one string for the tile URL.
                        quadKey = VirtualEarthTileSystem.TileXYToQuadKey(tileToDown.X, tileToDown.Y, tileToDown.LevelOfDetail);
                        directoryString = Path.Combine(Path.Combine(SaveDirectory, tileToDown.LevelOfDetail.ToString()), tileToDown.Y.ToString());

                        // Ensure that main map dir exists
                        if (!Directory.Exists(Path.Combine(SaveDirectory, tileToDown.LevelOfDetail.ToString())))
                        {
                            Directory.CreateDirectory(Path.Combine(SaveDirectory, tileToDown.LevelOfDetail.ToString()));
                        }

                        // Set up segment directory
                        if (!Directory.Exists(directoryString))
                        {
                            Directory.CreateDirectory(directoryString);
                        }

                        // Next(0, 3) yields 0, 1 or 2, so requests are spread over three server
                        // host names.
                        encodedImageUrl = "http://r" + randomNumGen.Next(0, 3).ToString() + ".ortho.tiles.virtualearth.net/tiles/" + typeKey + quadKey + fileExtension + "?g=60";

                        try
                        {
                            webClient.DownloadFile(encodedImageUrl, Path.Combine(directoryString, tileToDown.X.ToString() + fileExtension));

                            testFile = new FileInfo(Path.Combine(directoryString, tileToDown.X.ToString() + fileExtension));

                            // A missing or empty file puts the tile back on the queue with no
                            // limit on attempts, so a tile that keeps failing this way is retried
                            // for as long as the loop runs.
                            if (testFile.Exists)
                            {
                                if (testFile.Length > 0)
                                {
                                    Interlocked.Increment(ref numDownloaded);
                                    // Notify the progress bar
                                    if (this.evGotFile != null)
                                    {
                                        evGotFile(numDownloaded);
                                    }
                                }
                                else
                                {
                                    testFile.Delete();
                                    tileQueue.Enqueue(tileToDown);
                                }
                            }
                            else
                            {
                                tileQueue.Enqueue(tileToDown);
                            }
                        }
                        catch (WebException webError)
                        {
                            // A tile the server answers with an error, such as not found, is left
                            // out uncounted, and the viewer shows its placeholder there. A tile the
                            // server could not be reached for, as on a timeout, is tried again.
                            if (webError.Status != WebExceptionStatus.ProtocolError)
                            {
                                tileQueue.Enqueue(tileToDown);
                            }
                        }
                    }

                    Application.DoEvents();
                }

                // Fire completion event
                if ((endOfQueue) && (tileQueue.Count == 0))
                {
                    this.evGotMap();
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Producer thread: queues the view rectangle's tiles, then the expanded sub-tiles of each
        /// preview tile, in the same order and by the same rules GetTileCount uses to count them.
        /// </summary>
        private void enqueueTiles()
        {
            int overZoom = 1;
            int spread;
            int xMin, xMax, yMin, yMax;

            // The producer and both workers share the queue.
            this.tileQueue = Queue.Synchronized(new Queue());
            this.endOfQueue = false;

            // Same overZoom rule as GetTileCount, so the number of tiles queued here matches the
            // count DownloadTiles waits for.
            if (levelOfDetail == 18)
            {
                overZoom = 0;
            }
            else if (levelOfDetail == 17)
            {
                overZoom = 1;
            }

            try
            {
                for (int y = this.topLeftTileY; y <= this.bottomRightTileY; y++)
                {
                    for (int x = this.topLeftTileX; x <= this.bottomRightTileX; x++)
                    {
                        for (int i = 0; i < overZoom; i++)
                        {
                            spread = (int)Math.Pow(2, i);
                            xMin = (int)Math.Floor(x * Math.Pow(2, i));
                            xMax = xMin + spread;
                            yMin = (int)Math.Floor(y * Math.Pow(2, i));
                            yMax = yMin + spread;

                            for (int yVar = yMin; yVar < yMax; yVar++)
                            {
                                for (int xVar = xMin; xVar < xMax; xVar++)
                                {
                                    // Back-pressure: sleeps in 10 ms steps until the workers bring
                                    // the queue below the cap.
                                    while (this.tileQueue.Count >= VirtualEarthTileAccess.MAX_QUEUE_SIZE)
                                    {
                                        Thread.Sleep(10);
                                    }

                                    this.tileQueue.Enqueue(new Tile(xVar, yVar, this.levelOfDetail + i));
                                }
                            }
                        }
                    }
                }

                foreach (Tile tile in this.tilesToDownload)
                {
                    for (int i = 0; i < (18 - tile.LevelOfDetail); i++)
                    {
                        if (!this.ZoomExceptions.Contains(i + tile.LevelOfDetail))
                        {
                            spread = (int)Math.Pow(2, i);
                            // Integer multiplication here gives the same start tile as the
                            // Math.Floor form in GetTileCount for these integer coordinates.
                            xMin = tile.X * (int)Math.Pow(2, i);
                            xMax = xMin + spread;
                            yMin = tile.Y * (int)Math.Pow(2, i);
                            yMax = yMin + spread;

                            for (int yVar = yMin; yVar < yMax; yVar++)
                            {
                                for (int xVar = xMin; xVar < xMax; xVar++)
                                {
                                    while (this.tileQueue.Count >= VirtualEarthTileAccess.MAX_QUEUE_SIZE)
                                    {
                                        Thread.Sleep(10);
                                    }

                                    this.tileQueue.Enqueue(new Tile(xVar, yVar, tile.LevelOfDetail + i));
                                }
                            }
                        }
                    }
                }

                // Reached only when every tile was queued; after an exception the flag stays
                // false.
                endOfQueue = true;
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Builds a square grid of tiles one level deeper than levelOfDetail (the same level at 18)
        /// and records them in TilesToDownload. With getImages set, it also fetches each tile's
        /// image into a 96-pixel PictureBox, placed by row and column, and returns the boxes in row
        /// order.
        /// </summary>
        public Queue GetTilePreviewList(int centerPixelX, int centerPixelY, int levelOfDetail, MapType mapType, bool getImages)
        {
            // Declare vars and structures to return
            Queue pictureBoxQueue = new Queue();

            int overZoom = 1;
            int newZoom;
            string quadKey = null;
            PictureBox pictureBox = null;
            Bitmap overViewMap = null;
            Random rndNumGen = new Random();
            string imageType = null;
            string typeKey = null;
            string encodedImageUrl = null;
            int placeLeft = 0;
            int placeTop = 0;
            int size = 96;
            int imgCount = 0;
            WebClient webClient = new WebClient();
            Tile previewTile = null;
            int originPixelX;
            int originPixelY;
            int originTileX;
            int originTileY;

            // Cleared so each call replaces the previous preview set instead of adding to it.
            this.TilesToDownload.Clear();

            switch (mapType)
            {
                case MapType.Aerial:
                    imageType = ".jpg";
                    typeKey = "a";
                    break;
                case MapType.Hybrid:
                    imageType = ".jpg";
                    typeKey = "h";
                    break;
                case MapType.Road:
                    imageType = ".png";
                    typeKey = "r";
                    break;
            }

            if (levelOfDetail == 18)
            {
                overZoom = 0;
            }
            else if (levelOfDetail == 17)
            {
                overZoom = 1;
            }
            // Example: level 12 gives newZoom 13, while level 18 stays at 18.
            newZoom = levelOfDetail + overZoom;

            // Starts 511 pixels up and left of the center, so the grid covers about a 1024-pixel
            // square around it.
            originPixelX = centerPixelX - 511;
            originPixelY = centerPixelY - 511;

            // How many tiles do we need to chart?
            int tileCount = 3 * (int)Math.Pow(2, overZoom);

            // Get x and y tile numbers
            VirtualEarthTileSystem.PixelXYToTileXY(originPixelX * (int)Math.Pow(2, overZoom), originPixelY * (int)Math.Pow(2, overZoom), out originTileX, out originTileY);

            // Starts one tile past the origin tile and runs tileCount tiles in each direction: 6x6
            // = 36 tiles, or 3x3 = 9 at level 18, which matches GetTilePreviewCount.
            for (int j = originTileY + 1; j <= originTileY + tileCount; j++)
            {
                for (int i = originTileX + 1; i <= originTileX + tileCount; i++)
                {
                    previewTile = new Tile(i, j, newZoom);
                    if (getImages)
                    {
                        quadKey = VirtualEarthTileSystem.TileXYToQuadKey(i, j, newZoom);
                        // Here the host name is typeKey followed by 0, 1 or 2.
                        encodedImageUrl = "http://" + typeKey + rndNumGen.Next(0, 3) + ".ortho.tiles.virtualearth.net/tiles/" + typeKey + quadKey + imageType + "?g=60";

                        pictureBox = new PictureBox();
                        // Tiles go left to right in 96-pixel steps; placeLeft is reset and
                        // placeTop advanced after each row, so six columns fill 576 pixels.
                        pictureBox.Location = new Point(placeLeft, placeTop);
                        pictureBox.Size = new Size(size, size);
                        pictureBox.BorderStyle = BorderStyle.FixedSingle;
                        pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
                        pictureBox.Tag = previewTile;
                        // A tile the server answers with an error, such as not found, is shown
                        // without an image. Other network errors are rethrown with only their
                        // message.
                        while (overViewMap == null)
                        {
                            try
                            {
                                overViewMap = new Bitmap(webClient.OpenRead(encodedImageUrl));
                            }
                            catch (WebException webError)
                            {
                                if (webError.Status != WebExceptionStatus.ProtocolError)
                                {
                                    throw new System.Exception(webError.Message);
                                }
                                break;
                            }
                        }
                        pictureBox.BackgroundImageLayout = ImageLayout.Stretch;
                        pictureBox.BackgroundImage = overViewMap;

                        pictureBoxQueue.Enqueue(pictureBox);
                        overViewMap = null;
                    }
                    // Added whether or not images are fetched, so download planning works without
                    // preview images.
                    TilesToDownload.Add(previewTile);
                    placeLeft += size;
                    imgCount++;

                    // Notify the progress bar
                    if (evGotPreviewImage != null)
                    {
                        evGotPreviewImage(imgCount);
                    }
                }
                placeLeft = 0;
                placeTop += size;

                Application.DoEvents();
            }

            GC.Collect();

            return pictureBoxQueue;
        }

        /// <summary>
        /// Returns the square of the grid side used by GetTilePreviewList: (3 * 2)^2 = 36, or 3^2 =
        /// 9 at level 18.
        /// </summary>
        public static int GetTilePreviewCount(int centerPixelX, int centerPixelY, int levelOfDetail)
        {
            // Set up vars
            int overZoom = 1;
            int tilesToTest;

            if (levelOfDetail == 18)
            {
                overZoom = 0;
            }
            else if (levelOfDetail == 17)
            {
                overZoom = 1;
            }

            tilesToTest = (int)(Math.Pow((int)(3 * Math.Pow(2, overZoom)), 2));

            return tilesToTest;
        }

        private static GotFileHandler evGotPreviewImage;
        /// <summary>
        /// On a static event, the synchronized accessors lock on the type rather than on an
        /// instance.
        /// </summary>
        public static event GotFileHandler GotPreviewImage
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                evGotPreviewImage += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                evGotPreviewImage -= value;
            }
        }
    }
}
