/*
 * Drives the map maker's forms inside the test process and checks what they leave behind: map
 * files, point-of-interest files, static Program state and form fields. Every web request in the
 * process goes through WebRequest.DefaultWebProxy, which the static constructor points at the
 * TileServer program on a free loopback port. tileServerDown swaps in a proxy that no one answers,
 * and each test that calls it sets tileServer back, mostly in finally, so later tests still reach
 * tiles. Controls are named by strings, so renaming one breaks these tests.
 */
using System;
using System.Collections;
using System.Data.SqlServerCe;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using MapMaker;
using MapMaker.VirtualEarth;
using Xunit;
using ZendeTra.Map.VirtualEarth;

namespace ZendeTra.Tests
{
    public class MapMakerTests
    {
        private static IWebProxy tileServer;

        static MapMakerTests()
        {
            Ui.RunAs("MapMaker.exe");
            // The tile stand-in, reached as the map maker reaches it: as the web proxy.
            TcpListener server = TileServer.Program.Start(0);
            tileServer = new WebProxy("http://" + server.LocalEndpoint + "/");
            // DefaultWebProxy is process-wide, so the map maker's tile requests come here too,
            // with the full tile URL in the request line, which is what TileServer's pattern
            // searches.
            WebRequest.DefaultWebProxy = tileServer;
        }

        /// <summary>
        /// Makes the tile servers unreachable until the proxy is set back to tileServer.
        /// </summary>
        private static void tileServerDown()
        {
            // Port 0 lets the system pick a free port; stopping the listener straight after leaves
            // a proxy address where connections are refused as long as nothing else takes that
            // port.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://" + closed.LocalEndpoint + "/");
            closed.Stop();
        }

        private static string newFolder()
        {
            // Each call makes a folder under the temp path named by a fresh GUID in its 32-digit
            // "N" form, so tests never see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "mapmaker-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static int scalar(string file, string sql)
        {
            // SqlCeConnection adds FailIfMissing to the connection string, so a wrong path throws
            // here instead of creating an empty database.
            SqlCeConnection connection = new SqlCeConnection("Data Source = " + file + ";");
            connection.Open();
            SqlCeCommand command = new SqlCeCommand();
            command.Connection = connection;
            command.CommandText = sql;
            // Convert.ToInt32 accepts whichever numeric type SQLite returns; a query with no row
            // gives null, which converts to 0, so a missing MapDetailLevel row would read as 0.
            int value = Convert.ToInt32(command.ExecuteScalar());
            connection.Close();
            return value;
        }

        [Fact]
        public void DownloadPackagesTheChosenTilesIntoAMapFile()
        {
            string folder = newFolder();
            // How many tiles the click on the first preview tile took out of
            // Program.TileAccess.TilesToDownload; the test expects exactly one.
            int droppedTiles = 0;

            // Zoom and the preview run while the servers answer, since the preview needs tiles;
            // the servers go down only just before Download, so the download's first requests
            // fail.
            Ui.When<frmDownloadOptions>(delegate(frmDownloadOptions options)
            {
                ((TextBox)Ui.Field(options, "txtName")).Text = "Seattle";
                Ui.SetField(options, "saveDirectory", folder);
                ((Button)Ui.Field(options, "btnZoom")).PerformClick();
                ((Button)Ui.Field(options, "btnTiles")).PerformClick();
                // tiles that can't be reached at first are fetched once the servers answer
                tileServerDown();
                ((Button)Ui.Field(options, "btnDownload")).PerformClick();
            });
            // With level 16 unchecked, the map file must hold no level-16 tiles, while level 17 is
            // still fetched.
            Ui.When<frmSelectZoom>(delegate(frmSelectZoom zoom)
            {
                ((CheckBox)Ui.Field(zoom, "chkZoom16")).Checked = false;
                ((Button)Ui.Field(zoom, "btnOK")).PerformClick();
            });
            Ui.When<frmSelectTiles>(delegate(frmSelectTiles select)
            {
                Control tiles = (Control)Ui.Field(select, "panTiles");
                // At view level 15 the preview shows 36 tiles of level 16.
                Assert.Equal(36, tiles.Controls.Count);
                Ui.Click(tiles.Controls[0]);
                droppedTiles = 36 - Program.TileAccess.TilesToDownload.Count;
                ((Button)Ui.Field(select, "btnOK")).PerformClick();
            });
            // Keeps the servers down for about a second after the progress window appears, then
            // points the proxy back; the map can only come out complete if tiles that failed in
            // that second are fetched again.
            Ui.When<frmProgress>(delegate(frmProgress progress)
            {
                DateTime up = DateTime.Now.AddSeconds(1);
                Ui.WaitFor("a while without the tile servers", delegate { return DateTime.Now > up; });
                WebRequest.DefaultWebProxy = tileServer;
            });
            Ui.Answer("Map download and packaging complete.", 0);

            try
            {
                Ui.Run(delegate
                {
                    // SetCenterCoords takes latitude, longitude and level as strings, as the page
                    // sends them; level 15 here is what the level-15 counts below are built on.
                    frmMain main = new frmMain();
                    main.Show();
                    // as the page reports the view
                    main.MapForm.SetCenterCoords("47.6", "-122.3", "15");
                    ((ToolStripButton)Ui.Field(main.MapForm, "tsbSaveMap")).PerformClick();
                    main.Close();
                });
            }
            finally
            {
                // the servers answer again for the next tests, whatever happened here
                WebRequest.DefaultWebProxy = tileServer;
            }

            Assert.Equal(1, droppedTiles);
            // The map goes into a subfolder named after the map, which must hold the .map file and
            // nothing else.
            Assert.Equal(new string[] { "Seattle.map" }, Array.ConvertAll(Directory.GetFileSystemEntries(Path.Combine(folder, "Seattle")), Path.GetFileName));
            string file = Path.Combine(Path.Combine(folder, "Seattle"), "Seattle.map");

            // The view's tiles at level 15, and below the 35 kept preview tiles at 16 only level
            // 17 (16 is excepted): four tiles each.
            int centerX, centerY, minX, minY, maxX, maxY;
            // Rebuilds the expected level-15 block from the view's centre pixel: from 257 pixels
            // left of and above it to 255 right of and below it, each corner turned into tile
            // coordinates, with the column count times the row count as the tile count.
            VirtualEarthTileSystem.LatLongToPixelXY(47.6, -122.3, 15, out centerX, out centerY);
            VirtualEarthTileSystem.PixelXYToTileXY(centerX - 257, centerY - 257, out minX, out minY);
            VirtualEarthTileSystem.PixelXYToTileXY(centerX + 255, centerY + 255, out maxX, out maxY);
            int viewTiles = (maxX - minX + 1) * (maxY - minY + 1);
            Assert.Equal(viewTiles, scalar(file, "SELECT COUNT(*) FROM MapTile WHERE MapTileDetailLevel = 15"));
            // 36 previews less the one clicked leaves 35, and 35 × 4 = 140 tiles at level 17.
            Assert.Equal(140, scalar(file, "SELECT COUNT(*) FROM MapTile WHERE MapTileDetailLevel = 17"));
            Assert.Equal(0, scalar(file, "SELECT COUNT(*) FROM MapTile WHERE MapTileDetailLevel = 16"));

            // Reading the file back through the map library checks that the name, centre and
            // levels the maker wrote can be read where the map is used.
            ZendeTra.Map.Map map = new ZendeTra.Map.Map(file, new Rectangle(0, 0, 240, 268));
            Assert.Equal("Seattle", map.MapInfo.Name);
            Assert.Equal(47.6M, map.MapInfo.CenterLatitude);
            Assert.Equal(-122.3M, map.MapInfo.CenterLongitude);
            // Level 16 is absent because its box was unchecked.
            Assert.Equal(new int[] { 15, 17 }, map.MapInfo.DetailLevels);
            // MapDetailLevel keeps each level's tile bounds, which must match the corners computed
            // above.
            Assert.Equal(minX, scalar(file, "SELECT MinTileX FROM MapDetailLevel WHERE DetailLevel = 15"));
            Assert.Equal(maxY, scalar(file, "SELECT MaxTileY FROM MapDetailLevel WHERE DetailLevel = 15"));
            map.Close();
        }
    
        [Fact]
        public void ASecondOptionsWindowBuildsItsOwnPreview()
        {
            // Preview tile counts of the first two option windows, one slot per window.
            int[] previewTiles = new int[2];
            for (int i = 0; i < 2; i++)
            {
                // A copy for each pass, because the anonymous delegates capture variables and
                // every pass shares the one i, which is 2 once the loop ends; previewTiles[i]
                // would then be out of range when they run.
                int window = i;
                // Each options window only opens its preview and closes, so nothing is downloaded.
                Ui.When<frmDownloadOptions>(delegate(frmDownloadOptions options)
                {
                    ((Button)Ui.Field(options, "btnTiles")).PerformClick();
                    options.Close();
                });
                Ui.When<frmSelectTiles>(delegate(frmSelectTiles select)
                {
                    previewTiles[window] = ((Control)Ui.Field(select, "panTiles")).Controls.Count;
                    ((Button)Ui.Field(select, "btnOK")).PerformClick();
                });
            }
            // a preview that can't reach the tile servers says why and offers no tiles
            Ui.When<frmDownloadOptions>(delegate(frmDownloadOptions options)
            {
                // The proxy goes back in finally, so the servers answer again even if the click
                // throws.
                tileServerDown();
                try { ((Button)Ui.Field(options, "btnTiles")).PerformClick(); }
                finally { WebRequest.DefaultWebProxy = tileServer; }
                options.Close();
            });

            Ui.Run(delegate
            {
                frmMain main = new frmMain();
                main.Show();
                main.MapForm.SetCenterCoords("47.6", "-122.3", "14");
                ((ToolStripButton)Ui.Field(main.MapForm, "tsbSaveMap")).PerformClick();
                main.MapForm.SetCenterCoords("47.7", "-122.2", "14");
                ((ToolStripButton)Ui.Field(main.MapForm, "tsbSaveMap")).PerformClick();
                ((ToolStripButton)Ui.Field(main.MapForm, "tsbSaveMap")).PerformClick();
                main.Close();
            });

            // The second window, at a new centre, still builds a full 36-tile preview of its own.
            Assert.Equal(new int[] { 36, 36 }, previewTiles);
            // Only the preview made without servers is expected to add a message.
            Assert.Equal(1, Ui.Messages.Count);
        }

        [Fact]
        public void DownloadStartsFromThePagesCentreAndViewType()
        {
            int pixelX = 0, pixelY = 0, level = 0;
            VirtualEarthTileAccess.MapType type = VirtualEarthTileAccess.MapType.Road;
            bool mapWindowIsChild = false;

            Ui.When<frmDownloadOptions>(delegate(frmDownloadOptions options)
            {
                pixelX = (int)Ui.Field(options, "centerPixelX");
                pixelY = (int)Ui.Field(options, "centerPixelY");
                level = (int)Ui.Field(options, "levelOfDetail");
                type = (VirtualEarthTileAccess.MapType)Ui.Field(options, "mapType");
                options.Close();
            });

            Ui.Run(delegate
            {
                frmMain main = new frmMain();
                main.Show();
                // The map window must be an MDI child of the main window.
                mapWindowIsChild = Array.IndexOf(main.MdiChildren, main.MapForm) >= 0;
                ((ToolStripComboBox)Ui.Field(main.MapForm, "cboViewType")).SelectedItem = "Aerial";
                main.MapForm.SetCenterCoords("47.6", "-122.3", "12");
                ((ToolStripButton)Ui.Field(main.MapForm, "tsbSaveMap")).PerformClick();
                main.Close();
            });

            Assert.True(mapWindowIsChild);
            // The x value works out as (−122.3 + 180) / 360 × 256 × 2^12 ≈ 168063.3, kept as
            // 168063.
            Assert.Equal(168063, pixelX);
            Assert.Equal(366235, pixelY);
            Assert.Equal(12, level);
            // Aerial comes from the view-type box set before the save click.
            Assert.Equal(VirtualEarthTileAccess.MapType.Aerial, type);
            Assert.Empty(Ui.Messages);
        }

        /// <summary>
        /// Each CRLF-ended line is latitude|longitude|distance|instruction; the first step's
        /// distance is the text "null", and the second instruction holds a comma.
        /// </summary>
        private const string ROUTE = "47.6|-122.3|null|Depart\r\n47.61|-122.31|0.5|Turn left, then right\r\n";

        [Fact]
        public void RouteFromThePageFillsTheDirectionsWindow()
        {
            frmDirections directions = null;
            ArrayList route = null;

            Ui.Run(delegate
            {
                frmMain main = new frmMain();
                main.Show();
                ((ToolStripMenuItem)Ui.Field(main, "mnuDirections")).PerformClick();
                directions = main.DirectionsForm;
                // The page can't be asked here; the button must still not fail.
                ((Button)Ui.Field(directions, "btnGetDirections")).PerformClick();

                // RouteLoaded takes total distance, total time and the route text, all as strings.
                main.MapForm.RouteLoaded("1.2", "300", ROUTE);
                route = main.MapForm.Route;
                // an empty answer keeps the route
                main.MapForm.RouteLoaded("9", "9", "");
                // Loading the route reuses the directions window opened from the menu and keeps it
                // shown.
                Assert.Same(directions, main.DirectionsForm);
                Assert.True(directions.Visible);
                main.Close();
            });

            // The directions window holds the same ArrayList as the map window, not a copy.
            Assert.Same(route, directions.Route);
            Assert.Equal(new string[] { "47.61", "-122.31", "0.5", "Turn left, then right" }, (string[])route[1]);
            Assert.Equal("1.2", directions.TotalDistance);
            Assert.Equal("300", directions.TotalTime);
            ListBox steps = (ListBox)Ui.Field(directions, "lstRoute");
            // A step with a distance gets it appended in miles; the "null" distance adds nothing.
            Assert.Equal(new object[] { "Depart", "Turn left, then right (0.5 mi)" }, new ArrayList(steps.Items).ToArray());
            Assert.Empty(Ui.Messages);
        }

        /// <summary>
        /// Opens the export window from the menu, takes the first frmExportToPOI among the MDI
        /// children, and fills its name and savePath.
        /// </summary>
        private static frmExportToPOI openExport(frmMain main, string name, string folder)
        {
            ((ToolStripMenuItem)Ui.Field(main, "mnuExportToPOI")).PerformClick();
            frmExportToPOI export = (frmExportToPOI)Array.Find(main.MdiChildren, delegate(Form f) { return f is frmExportToPOI; });
            ((TextBox)Ui.Field(export, "txtPOIName")).Text = name;
            Ui.SetField(export, "savePath", folder);
            return export;
        }

        [Fact]
        public void RouteIsExportedAsPointsOfInterest()
        {
            string folder = newFolder();
            Ui.Answer("Saved POI File Successfully", 0);

            Ui.Run(delegate
            {
                frmMain main = new frmMain();
                main.Show();
                // Kilometers, chosen on the next line, changes how distances are written into the
                // export.
                main.MapForm.RouteLoaded("1.2", "300", ROUTE);
                ((ComboBox)Ui.Field(main.DirectionsForm, "cboUnit")).SelectedItem = "Kilometers";

                ((Button)Ui.Field(openExport(main, "Trip", folder), "btnSave")).PerformClick();

                // Without a name or a folder nothing is written, and the missing one turns red in
                // the window, which stays open.
                frmExportToPOI export = openExport(main, " ", folder);
                ((Button)Ui.Field(export, "btnSave")).PerformClick();
                // A name of only a space counts as missing.
                Assert.Equal(Color.Red, ((Label)Ui.Field(export, "lblPOIName")).ForeColor);
                Assert.True(export.Visible);
                ((TextBox)Ui.Field(export, "txtPOIName")).Text = "Other";
                Ui.SetField(export, "savePath", null);
                ((Button)Ui.Field(export, "btnSave")).PerformClick();
                Assert.Equal(Color.Red, ((Label)Ui.Field(export, "lblFolder")).ForeColor);
                Assert.True(export.Visible);
                main.Close();
            });

            // Only the first save wrote a file, named after the POI name with a leading
            // underscore.
            Assert.Equal(new string[] { "_Trip" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName));
            // Four header lines, then one line per step: the "null" distance leaves an empty
            // field, 0.5 in kilometres becomes "GO 0.5km", and the comma in the instruction
            // becomes a semicolon, so the comma-separated fields stay apart.
            Assert.Equal(new string[] {
                "#", "!WAYPOINT", "#", "!IMAGE:circle.png,",
                "47.6,-122.3,,Depart,",
                "47.61,-122.31,GO 0.5km,Turn left; then right," }, File.ReadAllLines(Path.Combine(folder, "_Trip")));
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void SelectZoomLocksTheViewsLevelsAndKeepsTheExceptions()
        {
            // TileAccess is static and shared between tests, so it is replaced before 14 is made
            // an exception.
            Program.TileAccess = new VirtualEarthTileAccess();
            Program.TileAccess.ZoomExceptions.Add(14);

            Ui.Run(delegate
            {
                // The window opens at view level 12.
                frmSelectZoom zoom = new frmSelectZoom(12);
                zoom.Show();
                CheckBox level12 = (CheckBox)Ui.Field(zoom, "chkZoom12");
                CheckBox level13 = (CheckBox)Ui.Field(zoom, "chkZoom13");
                CheckBox level14 = (CheckBox)Ui.Field(zoom, "chkZoom14");
                // Levels up to the view's own are locked: level 12 is checked and disabled, and
                // level 1 is disabled too.
                Assert.False(((CheckBox)Ui.Field(zoom, "chkZoom1")).Enabled);
                Assert.False(level12.Enabled);
                Assert.True(level12.Checked);
                Assert.True(level13.Enabled);
                Assert.True(level13.Checked);
                // Level 14 starts unchecked because it is in ZoomExceptions.
                Assert.False(level14.Checked);

                level13.Checked = false;
                level14.Checked = true;
                zoom.Close();
            });

            // After closing, the exceptions are the deeper levels left unchecked: 13 is one now,
            // and 14 no longer is.
            Assert.Equal(new object[] { 13 }, Program.TileAccess.ZoomExceptions.ToArray());
        }

        [Fact]
        public void PreviewHas36TilesOneLevelDeeperOr9AtTheLastLevel()
        {
            Program.TileAccess = new VirtualEarthTileAccess();

            Ui.Run(delegate
            {
                // 36 = 6 × 6 and 9 = 3 × 3: at view level 12 the preview is one level deeper, at
                // 13, while at 18, the last level, it stays at 18 with a quarter as many tiles.
                Assert.Equal(36, VirtualEarthTileAccess.GetTilePreviewCount(5000, 5000, 12));
                Program.TileAccess.GetTilePreviewList(5000, 5000, 12, VirtualEarthTileAccess.MapType.Road, false);
                Assert.Equal(36, Program.TileAccess.TilesToDownload.Count);
                Assert.Equal(13, ((Tile)Program.TileAccess.TilesToDownload[0]).LevelOfDetail);

                Assert.Equal(9, VirtualEarthTileAccess.GetTilePreviewCount(5000, 5000, 18));
                Program.TileAccess.GetTilePreviewList(5000, 5000, 18, VirtualEarthTileAccess.MapType.Road, false);
                Assert.Equal(9, Program.TileAccess.TilesToDownload.Count);
                Assert.Equal(18, ((Tile)Program.TileAccess.TilesToDownload[0]).LevelOfDetail);
            });
        }

        [Fact]
        public void DownloadOptionsNeedANameAndAFolder()
        {
            VirtualEarthTileAccess tileAccess = new VirtualEarthTileAccess();

            Ui.Run(delegate
            {
                // 5000, 5000 is the centre pixel and 12 the view level; neither name nor folder is
                // set yet.
                frmDownloadOptions options = new frmDownloadOptions(tileAccess, 5000, 5000, 12, VirtualEarthTileAccess.MapType.Road);
                options.Show();
                ((Button)Ui.Field(options, "btnDownload")).PerformClick();
                Assert.Equal(Color.Red, ((Label)Ui.Field(options, "lblName")).ForeColor);
                Assert.Equal(Color.Red, ((Label)Ui.Field(options, "lblFolder")).ForeColor);
                Assert.True(options.Visible);
                // Nothing reached tileAccess while the options were incomplete.
                Assert.Null(tileAccess.MapName);

                ((TextBox)Ui.Field(options, "txtName")).Text = "Seattle";
                Ui.SetField(options, "saveDirectory", "/tmp");
                ((Button)Ui.Field(options, "btnDownload")).PerformClick();
                // Once both are set, Download closes with OK and copies name and folder into
                // tileAccess.
                Assert.Equal(DialogResult.OK, options.DialogResult);
            });

            Assert.Equal("Seattle", tileAccess.MapName);
            Assert.Equal("/tmp", tileAccess.SaveDirectory);
        }

        [Fact]
        public void CancelAsksThenStopsTheWorkers()
        {
            // Three threads that sleep forever; as background threads they can't keep the process
            // alive if they outlive the test.
            System.Threading.Thread[] workers = new System.Threading.Thread[3];
            for (int i = 0; i < 3; i++)
            {
                workers[i] = new System.Threading.Thread(delegate() { System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite); });
                workers[i].IsBackground = true;
                workers[i].Start();
            }
            // The threads fill Program's three static worker slots, which cancelling must end.
            Program.WorkerThread = workers[0];
            Program.PrimaryDownloadWorker = workers[1];
            Program.SecondaryDownloadWorker = workers[2];
            bool aliveAfterNo = false;

            Ui.When<frmProgress>(delegate(frmProgress progress)
            {
                // After the first Cancel all three threads must still run and the window stay
                // open; the second Cancel must end them.
                progress.btnCancel.PerformClick();
                aliveAfterNo = Array.TrueForAll(workers, delegate(System.Threading.Thread t) { return t.IsAlive; }) && progress.Visible;
                progress.btnCancel.PerformClick();
            });
            // The answer 1 goes with the Cancel that must leave the workers running, and 0 with
            // the one that must stop them.
            Ui.Answer("Are you sure you want to cancel this task?", 1);
            Ui.Answer("Are you sure you want to cancel this task?", 0);

            Ui.Run(delegate { new frmProgress().ShowDialog(); });

            Assert.True(aliveAfterNo);
            // Threads sleeping on Timeout.Infinite end only if the cancel path stops them, so this
            // checks that path and nothing else.
            Assert.True(Array.TrueForAll(workers, delegate(System.Threading.Thread t) { return !t.IsAlive; }));
        }
    }
}
