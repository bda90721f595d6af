/*
 * Exercises the viewer program end to end through the Ui helper: each test queues steps with
 * Ui.When for the forms it expects, then runViewer resets the program's static classes and runs
 * its Main on the UI thread until the viewer closes. The static constructor builds two map
 * packages with the map maker from drawn tiles, which tests open by menu or name as the last map
 * in the saved state. Some tests work on a Map object directly and use Ui.Run only to handle
 * messages while tiles are fetched. GPS tests feed NMEA sentences through a pseudo-terminal
 * started by a shell script, and most UI tests end by checking that no unexpected message box
 * appeared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.SqlServerCe;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MapMaker;
using Microsoft.WindowsCE.Forms;
using Xunit;
using ZendeTra.GPS;
using ZendeTra.Map.VirtualEarth;
using ZendeTra.UI;

namespace ZendeTra.Tests
{
    public class ViewerTests
    {
        /// <summary>
        /// The position sentence the fake receiver sends; the GPS test expects it shown as 7
        /// satellites, a fix, 47° 36.000' N, 122° 18.0000' W and 52 m.
        /// </summary>
        private const string GGA = "$GPGGA,120000,4736.000,N,12218.0000,W,1,07,1.0,52.0,M,-17.0,M,,*77";
        /// <summary>
        /// The course and speed sentence; the GPS test expects it shown as a heading of 90° (E) and
        /// 36 kph.
        /// </summary>
        private const string VTG = "$GPVTG,090.0,T,,M,019.4,N,036.0,K*60";
        /// <summary>
        /// Screen colours compared with single pixels: a drawn tile below its text, the view where
        /// a tile is missing, and the position arrow.
        /// </summary>
        private static readonly Color TILE = Color.FromArgb(245, 245, 220);
        private static readonly Color PLACEHOLDER = Color.FromArgb(200, 200, 200);
        private static readonly Color ARROW = Color.FromArgb(0, 0, 192);

        // Levels 12 and 13 around Seattle, with the tile east of the centre tile missing at 12.
        private static string seattleMap;
        /// <summary>
        /// Tile coordinates of Seattle's centre at level 12, from which the pan and placeholder
        /// tests compute positions and the map's edges.
        /// </summary>
        private static int centreTileX, centreTileY;
        private static string denverMap;

        /// <summary>
        /// Runs once before any test in the class, so both packages are made a single time and
        /// shared by all tests.
        /// </summary>
        static ViewerTests()
        {
            // Has to come before makeMap, because the map maker looks for its files beside the exe
            // named here.
            Ui.RunAs("MapMaker.exe");
            seattleMap = makeMap("Seattle", 47.6, -122.3, 12, out centreTileX, out centreTileY);
            int x, y;
            // Denver's centre tile is not needed, so its coordinates are thrown away.
            denverMap = makeMap("Denver", 39.7, -105.0, 10, out x, out y);
        }

        /// <summary>
        /// Packages tiles drawn by the tile stand-in with the map maker: 5 x 5 at the level, 10 x 10
        /// at the next.
        /// </summary>
        private static string makeMap(string name, double latitude, double longitude, int level, out int tileX, out int tileY)
        {
            // A fresh folder each run, so tiles from earlier runs never end up in a package.
            string folder = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N"));
            int pixelX, pixelY;
            // Geographic position to global pixel, then pixel to tile by dividing by 256; e.g. a
            // pixel of 1330 falls in tile 5.
            VirtualEarthTileSystem.LatLongToPixelXY(latitude, longitude, level, out pixelX, out pixelY);
            VirtualEarthTileSystem.PixelXYToTileXY(pixelX, pixelY, out tileX, out tileY);
            // deeper 0 is the given level and deeper 1 the next; shifting by one doubles tile
            // numbers, so the same area is covered by twice as many tiles each way.
            for (int deeper = 0; deeper < 2; deeper++)
            {
                // Worked: for tileY 5 the level's rows are 3 to 7 (five) and the next level's rows
                // are 6 to 15 (ten), since 3 << 1 = 6 and 8 << 1 = 16.
                for (int y = (tileY - 2) << deeper; y < (tileY + 3) << deeper; y++)
                {
                    string row = Path.Combine(Path.Combine(folder, (level + deeper).ToString()), y.ToString());
                    Directory.CreateDirectory(row);
                    for (int x = (tileX - 2) << deeper; x < (tileX + 3) << deeper; x++)
                    {
                        // Only at the first level is the tile just east of the centre left out,
                        // giving the placeholder test a hole.
                        if (deeper == 0 && x == tileX + 1 && y == tileY)
                            continue;
                        string type;
                        File.WriteAllBytes(Path.Combine(row, x + ".png"), TileServer.Program.DrawTile("/tiles/r" + VirtualEarthTileSystem.TileXYToQuadKey(x, y, level + deeper) + ".png", out type));
                    }
                }
            }
            // Package creation reports its end through PackageComplete, so the thread waits on an
            // event for up to a minute and fails the constructor if it never comes.
            MapPackage package = new MapPackage(name, folder, longitude, latitude);
            ManualResetEvent done = new ManualResetEvent(false);
            package.PackageComplete += delegate { done.Set(); };
            package.CreatePackage();
            Assert.True(done.WaitOne(60000));
            // The package is written into the tile folder under the map's name with a .map
            // extension.
            return Path.Combine(folder, name + ".map");
        }

        /// <summary>
        /// Starts the viewer as a new process would, with its static state read again from its
        /// files, and returns when it exits. Steps given before act on its forms.
        /// </summary>
        private static void runViewer()
        {
            // Calling the type initializers again reloads these classes' static fields from their
            // files, as a new process would; without it one test's settings and open map would
            // carry into the next.
            foreach (Type type in new Type[] { typeof(ZendeTra.UI.Program), typeof(AppSettings), typeof(AppState) })
                type.TypeInitializer.Invoke(null, null);
            // Main is private, so it is found by reflection; Ui.Run blocks until it returns and
            // then fails if any queued step was not used.
            Ui.Run(delegate { typeof(ZendeTra.UI.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); });
        }

        /// <summary>
        /// Writes the state file so that the next runViewer opens this map at start; an empty name
        /// starts with no map.
        /// </summary>
        private static void startWithMap(string file)
        {
            AppState.LastMapOpened = file;
            AppState.Save();
        }

        /// <summary>
        /// Waits until the map's tiles are fetched and the view is told; a viewer closed before
        /// then would report the late news as an error.
        /// </summary>
        private static void waitForMap()
        {
            // Map is null when no map is open, in which case there is nothing to wait for.
            Ui.WaitFor("the map's tiles", delegate { return ZendeTra.UI.Program.Map == null || !ZendeTra.UI.Program.Map.UpdatePending; });
            // The extra 200 ms keeps handling messages so the view receives the fetched tiles
            // before a test reads pixels or closes it.
            DateTime told = DateTime.Now.AddMilliseconds(200);
            Ui.WaitFor("the view", delegate { return DateTime.Now > told; });
        }

        /// <summary>
        /// Used at the end of tests so the viewer never closes while a fetch is still pending.
        /// </summary>
        private static void close(frmViewer viewer)
        {
            waitForMap();
            viewer.Close();
        }

        /// <summary>
        /// Refresh draws the view first, so ScreenBuffer holds the current picture; down shifts the
        /// sampled pixel below the centre.
        /// </summary>
        private static Color screenCentre(frmViewer viewer, int down)
        {
            viewer.Refresh();
            Bitmap screen = ZendeTra.UI.Program.Map.ScreenBuffer;
            // Rebuilt from the ARGB value so it compares equal to the FromArgb constants above.
            return Color.FromArgb(screen.GetPixel(screen.Width / 2, screen.Height / 2 + down).ToArgb());
        }

        /// <summary>
        /// The settings file the viewer saved beside its exe.
        /// </summary>
        private static string savedSettings()
        {
            // The viewer writes AppSettings.xml beside its own assembly on exit.
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(frmViewer).Assembly.Location), "AppSettings.xml"));
        }

        /// <summary>
        /// Menu items read with Ui.Field come back as object, hence the cast here.
        /// </summary>
        private static void click(object menuItem)
        {
            ((MenuItem)menuItem).PerformClick();
        }

        private static void openMapByMenu(frmViewer viewer, string file)
        {
            // The dialog is read from the viewer's private field, and its own private controls are
            // filled in by the step below.
            OpenFileDialog dialog = (OpenFileDialog)Ui.Field(viewer, "dlgOpenMap");
            // Queued before the click because the click shows the dialog; the step matches it by
            // its title, types the file name and presses the open button.
            Ui.When(delegate(Form form) { return form.Text == "Open"; }, delegate(Form form)
            {
                ((ComboBox)Ui.Field(dialog, "fileNameComboBox")).Text = file;
                ((Button)Ui.Field(dialog, "openSaveButton")).PerformClick();
            });
            // The dialog this click opens is answered by the step above, and the map's tiles are
            // loaded only after the wait below.
            click(Ui.Field(viewer, "mnuMain_Menu_OpenMap"));
            waitForMap();
        }

        [Fact]
        public void StartShowsGrayViewAndMenusAndExitSavesSettingsAndState()
        {
            // Both files are deleted so this start runs with defaults and the test can see them
            // written again.
            string folder = Path.GetDirectoryName(typeof(frmViewer).Assembly.Location);
            File.Delete(Path.Combine(folder, "AppSettings.xml"));
            File.Delete(Path.Combine(folder, "AppState.xml"));
            string[] menus = null;
            Color background = Color.Empty;
            string aboutTitle = null;

            // The first queued step, so it takes the viewer window as soon as it is shown.
            Ui.When<frmViewer>(delegate(frmViewer viewer)
            {
                menus = new string[] { viewer.Menu.MenuItems[0].Text, viewer.Menu.MenuItems[1].Text };
                Menu.MenuItemCollection items = viewer.Menu.MenuItems[0].MenuItems;
                Assert.Equal(new string[] { "Zoom In", "Zoom Out", "Open Map...", "Options...", "About", "Exit" },
                    new string[] { items[0].Text, items[1].Text, items[2].Text, items[3].Text, items[4].Text, items[5].Text });
                // The whole client area is drawn to a bitmap and its centre sampled; with no map
                // open it must be light gray.
                Bitmap view = new Bitmap(viewer.ClientSize.Width, viewer.ClientSize.Height);
                viewer.DrawToBitmap(view, new Rectangle(Point.Empty, view.Size));
                background = view.GetPixel(view.Width / 2, view.Height / 2);
                // The state file exists while the viewer runs although it was deleted before the
                // start.
                Assert.True(File.Exists(Path.Combine(folder, "AppState.xml")));

                // The About form opened here is handled by the second step, queued after this one.
                click(Ui.Field(viewer, "mnuMain_Menu_About"));
                waitForMap();
                // Exit ends Main, which lets runViewer return; the settings file checked below is
                // written then.
                click(Ui.Field(viewer, "mnuMain_Exit"));
            });
            Ui.When<frmAbout>(delegate(frmAbout about)
            {
                aboutTitle = ((Label)Ui.Field(about, "lblAboutTitle")).Text;
                about.Close();
            });

            runViewer();

            // Values are collected inside the steps and asserted after runViewer, off the UI
            // thread.
            Assert.Equal(new string[] { "Menu", "GPS" }, menus);
            Assert.Equal(Color.LightGray.ToArgb(), background.ToArgb());
            Assert.Equal("About Griffin Navigator", aboutTitle);
            Assert.True(File.Exists(Path.Combine(folder, "AppSettings.xml")));
            // Any message box no step answered would have been closed by Ui and its text recorded
            // here.
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void OpenMapShowsTilesAroundTheCentreAndThePlaceholderWhereOneIsMissing()
        {
            int pixelX, pixelY;
            // The expected centre pixel, which opening the map should place in the middle of the
            // view.
            VirtualEarthTileSystem.LatLongToPixelXY(47.6, -122.3, 12, out pixelX, out pixelY);

            Ui.When<frmViewer>(delegate(frmViewer viewer)
            {
                openMapByMenu(viewer, seattleMap);
                ZendeTra.Map.Map map = ZendeTra.UI.Program.Map;
                Assert.Equal("Seattle", map.MapInfo.Name);
                Assert.Equal(seattleMap, map.MapInfo.FilePath);
                // Levels 12 and 13, as makeMap built them for Seattle.
                Assert.Equal(new int[] { 12, 13 }, map.MapInfo.DetailLevels);
                Assert.Equal(pixelX, map.PixelX);
                Assert.Equal(pixelY, map.PixelY);

                // the centre tile, below its text
                Assert.True(map.GoToPosition(centreTileX * 256 + 128, centreTileY * 256 + 200));
                // GoToPosition takes global pixels: the centre tile times 256, plus 128 across and
                // 200 down, puts the screen centre inside that tile below its text.
                Assert.Equal(TILE, screenCentre(viewer, 0));
                // the missing tile east of it
                Assert.True(map.GoToPosition((centreTileX + 1) * 256 + 128, centreTileY * 256 + 200));
                // Moving onto another tile starts a fetch, so the pixel is sampled only after it
                // ends.
                waitForMap();
                Assert.Equal(PLACEHOLDER, screenCentre(viewer, 0));
                close(viewer);
            });

            runViewer();

            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void LastMapIsOpenedAgainAtTheNextStart()
        {
            // Clears any map left from earlier tests so the first run starts without one.
            startWithMap("");
            Ui.When<frmViewer>(delegate(frmViewer viewer)
            {
                openMapByMenu(viewer, denverMap);
                waitForMap();
                // Exiting saves the state with the Denver map as the last one opened.
                click(Ui.Field(viewer, "mnuMain_Exit"));
            });
            // First run opens Denver by menu; the second run below starts from the saved state
            // alone.
            runViewer();

            string reopened = null;
            Ui.When<frmViewer>(delegate(frmViewer viewer)
            {
                // The program opens the map itself at start, so the step waits for its tiles
                // before reading the path.
                waitForMap();
                reopened = ZendeTra.UI.Program.Map.MapInfo.FilePath;
                close(viewer);
            });
            runViewer();

            Assert.Equal(denverMap, reopened);
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void ZoomByMenuAndOnMapButtonsWithWaitCursorUntilRedrawn()
        {
            startWithMap(seattleMap);
            Ui.When<frmViewer>(delegate(frmViewer viewer)
            {
                waitForMap();
                ZendeTra.Map.Map map = ZendeTra.UI.Program.Map;
                int pixelX = map.PixelX;
                // The cursor is checked right after the click, before messages are handled, and
                // must be the wait cursor until the redraw ends.
                click(Ui.Field(viewer, "mnuMain_Menu_ZoomIn"));
                Assert.Equal(Cursors.WaitCursor, Cursor.Current);
                waitForMap();
                Ui.WaitFor("the default cursor", delegate { return Cursor.Current == Cursors.Default; });
                // One level deeper doubles global pixel coordinates, e.g. a PixelX of 656000
                // becomes 1312000.
                Assert.Equal(2 * pixelX, map.PixelX);

                MapControl zoomOut = ((MapControls)Ui.Field(viewer, "mMapControls")).ZoomOut;
                Bitmap up = zoomOut.Image;
                // Five pixels inside the button's top-left corner, in view coordinates.
                Point button = new Point(zoomOut.ScreenPosition.X + 5, zoomOut.ScreenPosition.Y + 5);
                // Mouse down must show another image on the button; mouse up restores the first
                // image and zooms out.
                Ui.Raise(viewer, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, button.X, button.Y, 0));
                Assert.NotSame(up, zoomOut.Image);
                Ui.Raise(viewer, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, button.X, button.Y, 0));
                Assert.Same(up, zoomOut.Image);
                waitForMap();
                // Zooming out halves the pixels back to the start value.
                Assert.Equal(pixelX, map.PixelX);
                close(viewer);
            });
            runViewer();
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void ArrowKeysPanAndMovesStopAtTheMapsEdges()
        {
            startWithMap(seattleMap);
            Ui.When<frmViewer>(delegate(frmViewer viewer)
            {
                waitForMap();
                ZendeTra.Map.Map map = ZendeTra.UI.Program.Map;
                int pixelX = map.PixelX;
                int pixelY = map.PixelY;
                // Each arrow key pans by 16 pixels, so Right then Down give +16 on both axes.
                Ui.Raise(viewer, "OnKeyDown", new KeyEventArgs(Keys.Right));
                Ui.Raise(viewer, "OnKeyDown", new KeyEventArgs(Keys.Down));
                Assert.Equal(new Point(pixelX + 16, pixelY + 16), new Point(map.PixelX, map.PixelY));
                Ui.Raise(viewer, "OnKeyDown", new KeyEventArgs(Keys.Left));
                Ui.Raise(viewer, "OnKeyDown", new KeyEventArgs(Keys.Up));
                Assert.Equal(new Point(pixelX, pixelY), new Point(map.PixelX, map.PixelY));

                // MoveDown and MoveUp return true when the map moved.
                Assert.True(map.MoveDown(40));
                Assert.Equal(pixelY + 40, map.PixelY);
                Assert.True(map.MoveUp(40));
                Assert.Equal(pixelY, map.PixelY);
                // The map runs from tile centre - 2 to centre + 2 each way.
                Assert.True(map.MoveUp(100000));
                // MoveUp stops at the package's top edge, the first pixel row of tile centre - 2,
                // after which a further move returns false.
                Assert.Equal((centreTileY - 2) * 256, map.PixelY);
                Assert.False(map.MoveUp(1));
                Assert.True(map.MoveDown(100000));
                // The bottom edge is the last pixel row of tile centre + 2: for a centre of 5, (5
                // + 3) * 256 - 1 = 2047.
                Assert.Equal((centreTileY + 3) * 256 - 1, map.PixelY);
                // Called without an amount; at the edge it still reports no move.
                Assert.False(map.MoveDown());
                // Moves left until a move fails, which must leave the map at its left edge.
                while (map.MoveLeft())
                {
                }
                Assert.Equal((centreTileX - 2) * 256, map.PixelX);
                close(viewer);
            });
            runViewer();
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void MapReportsItsCentreAndSwitchesAndClosesFiles()
        {
            // Built directly without the viewer, with a 240 by 268 screen; it starts fetching
            // tiles at once.
            ZendeTra.Map.Map map = new ZendeTra.Map.Map(seattleMap, new Rectangle(0, 0, 240, 268));
            string error = null;
            map.OnMapError += delegate(Exception ex, string message) { error = message; };
            // Ui.Run is used only to handle messages on the UI thread until the fetch ends.
            Ui.Run(delegate { Ui.WaitFor("the tiles", delegate { return !map.UpdatePending; }); });

            // within a pixel of the centre at level 12
            Assert.Equal(47.6, map.Latitude, 3);
            // Three decimal places, since the centre is converted back from a whole pixel at level
            // 12.
            Assert.Equal(-122.3, map.Longitude, 3);

            // Open replaces the file in the same object; Denver's package starts at level 10, so
            // only two decimal places are asserted.
            map.Open(denverMap);
            Ui.Run(delegate { Ui.WaitFor("the tiles", delegate { return !map.UpdatePending; }); });
            Assert.Equal("Denver", map.MapInfo.Name);
            Assert.Equal(39.7, map.Latitude, 2);
            Assert.Equal(-105.0, map.Longitude, 2);

            // After Close, ZoomIn still reports success, and the fetch that follows raises
            // OnMapError, which the wait below catches.
            map.Close();
            Assert.True(map.ZoomIn());
            Ui.Run(delegate { Ui.WaitFor("an error", delegate { return error != null; }); });
        }

        [Fact]
        public void ZoomIsRefusedWhileTilesAreFetchedAndAtTheFirstAndLastLevel()
        {
            ZendeTra.Map.Map map = new ZendeTra.Map.Map(seattleMap, new Rectangle(0, 0, 240, 268));
            Ui.Run(delegate { Ui.WaitFor("the tiles", delegate { return !map.UpdatePending; }); });
            // The map starts at its first level, 12, so zooming out is refused.
            Assert.False(map.ZoomOut());

            // A write lock on the file holds the fetch back until it is released.
            SqlCeConnection holder = new SqlCeConnection("Data Source = " + seattleMap + ";");
            // A second connection to the package file itself, whose lock the map's fetch must wait
            // on.
            holder.Open();
            SqlCeCommand command = new SqlCeCommand();
            command.Connection = holder;
            command.CommandText = "BEGIN EXCLUSIVE";
            command.ExecuteNonQuery();
            // Zoom is accepted, but the fetch for level 13 waits on the lock, so an update stays
            // pending and a zoom out is refused meanwhile.
            Assert.True(map.ZoomIn());
            Assert.True(map.UpdatePending);
            Assert.False(map.ZoomOut());
            // Committing ends the lock so the pending fetch can finish.
            command.CommandText = "COMMIT";
            command.ExecuteNonQuery();
            holder.Close();

            Ui.Run(delegate { Ui.WaitFor("the tiles", delegate { return !map.UpdatePending; }); });
            // Level 13 is the last in the package, so zooming in is refused and zooming out
            // accepted.
            Assert.False(map.ZoomIn());
            Assert.True(map.ZoomOut());
            // the file is closed only after that fetch has read it
            Ui.Run(delegate { Ui.WaitFor("the tiles", delegate { return !map.UpdatePending; }); });
            map.Close();
        }

        [Fact]
        public void RotationLaysOutTheMapButtonsAndArrowAgain()
        {
            // The rotation must happen with no map open, so the last map is cleared.
            startWithMap("");
            Ui.When<frmViewer>(delegate(frmViewer viewer)
            {
                MapControl zoomOut = ((MapControls)Ui.Field(viewer, "mMapControls")).ZoomOut;
                // a rotation with no map open lays out the buttons of the map opened after it
                SystemSettings.ScreenOrientation = ScreenOrientation.Angle90;
                // Swapping width and height resizes the view as a turned screen would.
                viewer.ClientSize = new Size(viewer.ClientSize.Height, viewer.ClientSize.Width);
                openMapByMenu(viewer, seattleMap);
                // The button's top lies 32 + 8 pixels above the bottom of the rotated view.
                Assert.Equal(viewer.ClientSize.Height - 32 - 8, zoomOut.ScreenPosition.Y);

                // An arrow for the current client area is put in directly so the rotation back has
                // one to place.
                Ui.SetField(viewer, "mArrow", new Arrow(viewer.ClientRectangle));
                // Paints anything still due now, so the list below gets only clips caused by the
                // rotation.
                viewer.Update();
                List<Rectangle> painted = new List<Rectangle>();
                // Each paint's clip rectangle is recorded, to check later that the button's new
                // place is redrawn.
                viewer.Paint += delegate(object sender, PaintEventArgs e) { painted.Add(e.ClipRectangle); };
                SystemSettings.ScreenOrientation = ScreenOrientation.Angle0;
                viewer.ClientSize = new Size(viewer.ClientSize.Height, viewer.ClientSize.Width);

                Size screen = viewer.ClientSize;
                // The screen buffer must be resized along with the view.
                Assert.Equal(screen, ZendeTra.UI.Program.Map.ScreenBuffer.Size);
                Assert.Equal(screen.Height - 32 - 8, zoomOut.ScreenPosition.Y);
                // the new layout is drawn at once, not only the newly exposed strip
                Ui.WaitFor("the zoom-out button drawn at its new place", delegate { return painted.Exists(delegate(Rectangle clip) { return clip.Contains(zoomOut.ScreenPosition); }); });
                Arrow arrow = (Arrow)Ui.Field(viewer, "mArrow");
                // The arrow's top-left is the view's centre less 16 pixels each way; e.g. 240 by
                // 268 gives (104, 118).
                Assert.Equal(new Point(screen.Width / 2 - 16, screen.Height / 2 - 16), arrow.ScreenPosition.Location);
                close(viewer);
            });
            runViewer();
            Assert.Empty(Ui.Messages);
        }
    
        /// <summary>
        /// The GPS receiver's stand-in (stubs/gps-device), as its start script makes it: a pty pair
        /// whose port end is a /dev/ttyUSB name, fed a sentence at a time.
        /// </summary>
        private sealed class GpsDevice : IDisposable
        {
            /// <summary>
            /// The port name the tests set for the GPS and expect the options to list.
            /// </summary>
            public const string PORT = "/dev/ttyUSB97";
            private Process socat;
            private FileStream feed;

            public GpsDevice()
            {
                // a link left by an earlier run would stand for the new port until it is replaced
                File.Delete(PORT);
                // A unique feed path for each device.
                string feedPath = Path.Combine(Path.GetTempPath(), "gps-feed-" + Guid.NewGuid().ToString("N"));
                string start = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/gps-device/start.sh"));
                // The script gets the port link and the feed path as arguments; its own path is
                // quoted in case it holds spaces.
                ProcessStartInfo info = new ProcessStartInfo("bash", "\"" + start + "\" " + PORT + " " + feedPath);
                info.UseShellExecute = false;
                socat = Process.Start(info);
                // Polls up to 100 times at 50 ms, about five seconds, for the script to create
                // both paths; if they never appear, opening the feed below fails.
                for (int i = 0; i < 100 && !(File.Exists(PORT) && File.Exists(feedPath)); i++)
                    Thread.Sleep(50);
                // Bytes written here come out at the port end.
                feed = new FileStream(feedPath, FileMode.Open, FileAccess.Write);
            }

            public void Send(string sentence)
            {
                // Each sentence is ended with CR LF, as NMEA lines are.
                byte[] line = Encoding.ASCII.GetBytes(sentence + "\r\n");
                feed.Write(line, 0, line.Length);
                // Flushed at once so the receiver sees each sentence as soon as it is sent.
                feed.Flush();
            }

            public void Dispose()
            {
                feed.Close();
                // Killing the process ends the pty pair; the link is deleted so the next device
                // starts clean.
                socat.Kill();
                socat.WaitForExit();
                File.Delete(PORT);
            }
        }

        private static string[] gpsLabels(frmGpsData gps)
        {
            // Order matters: index 1 is satellites, 2 fix, 5 altitude, 6 heading and 7 speed, and
            // the tests index into this array.
            string[] names = { "lblPort", "lblSatellites", "lblFix", "lblLatitude", "lblLongitude", "lblAltitude", "lblHeading", "lblSpeed" };
            return Array.ConvertAll(names, delegate(string name) { return ((Label)Ui.Field(gps, name)).Text; });
        }

        private static void startStop(frmGpsData gps, string after)
        {
            MenuItem item = (MenuItem)Ui.Field(gps, "mnuMain_StartStop");
            // The menu text flips between Start and Stop; the wait ends only once it shows the
            // expected text and is enabled again, so the start or stop has finished.
            item.PerformClick();
            Ui.WaitFor("the GPS menu to offer " + after, delegate { return item.Text == after && item.Enabled; });
        }

        [Fact]
        public void GpsScreenStartsReadsAndStopsTheReceiver()
        {
            string[] metric = null, english = null, stopped = null;
            bool stoppedByNewRate = false;

            // The device is disposed only after runViewer returns, so the port exists for the
            // whole run.
            using (GpsDevice device = new GpsDevice())
            {
                Ui.When<frmViewer>(delegate(frmViewer viewer)
                {
                    // Settings are set in memory before the GPS screen opens, so it starts with
                    // this port and rate.
                    AppSettings.GpsPort = GpsDevice.PORT;
                    AppSettings.GpsBaudRate = 4800;
                    AppSettings.UnitSystem = UnitSystem.Metric;
                    click(Ui.Field(viewer, "mnuMain_Gps"));
                    // Exit stops the running GPS, then saves the settings.
                    click(Ui.Field(viewer, "mnuMain_Exit"));
                });
                Ui.When<frmGpsData>(delegate(frmGpsData gps)
                {
                    startStop(gps, "Stop");
                    device.Send(GGA);
                    device.Send(VTG);
                    // Waits for both speed and fix to leave "-", so both sentences have been read.
                    Ui.WaitFor("readings", delegate { return gpsLabels(gps)[7] != "-" && gpsLabels(gps)[2] != "-"; });
                    metric = gpsLabels(gps);

                    // Changed while running; the next readings must be shown in English units.
                    AppSettings.UnitSystem = UnitSystem.English;
                    device.Send(GGA);
                    device.Send(VTG);
                    // 52 m is 170.6 ft, shown as 171 ft; 36 kph is 22.4 mph, shown as 22 mph.
                    Ui.WaitFor("English units", delegate { return gpsLabels(gps)[5].EndsWith("ft") && gpsLabels(gps)[7].EndsWith("mph"); });
                    english = gpsLabels(gps);

                    // a start right after a stop reads again
                    bool restarted = false;
                    // Subscribed before the restart so the start event is not missed.
                    ZendeTra.UI.Program.Gps.GpsStarted += delegate { restarted = true; };
                    ZendeTra.UI.Program.Gps.StopGps();
                    ZendeTra.UI.Program.Gps.StartGps(GpsDevice.PORT, 4800);
                    Ui.WaitFor("the GPS to start again", delegate { return restarted; });
                    // The same position with 9 satellites, so the label changing to 9 proves a
                    // sentence was read after the restart.
                    device.Send(GGA.Replace(",07,", ",09,"));
                    Ui.WaitFor("a reading after the restart", delegate { return gpsLabels(gps)[1] == "9"; });

                    startStop(gps, "Start");
                    // Stopped readings go back to "-", which is checked after the run.
                    stopped = gpsLabels(gps);

                    // a new baud rate stops a running GPS
                    startStop(gps, "Stop");
                    ((MenuItem)Ui.Field(gps, "mnuMainSettings")).PerformClick();
                    // Options opened from the GPS screen with a new baud rate, chosen by the
                    // frmOptions step, must leave the GPS stopped.
                    Ui.WaitFor("the GPS to stop", delegate { return ((MenuItem)Ui.Field(gps, "mnuMain_StartStop")).Text == "Start"; });
                    stoppedByNewRate = ZendeTra.UI.Program.Gps.GpsState == DeviceState.Stopped;
                    // Started again, so Exit from the viewer has a running GPS to stop.
                    startStop(gps, "Stop");
                    gps.Close();
                });
                // Choosing 9600, unlike the running 4800, is what stops the GPS; the new rate is
                // saved on exit.
                Ui.When<frmOptions>(delegate(frmOptions options)
                {
                    ((ComboBox)Ui.Field(options, "cboBaudRate")).SelectedItem = "9600";
                    options.Close();
                });

                runViewer();
            }

            Assert.Equal(new string[] { GpsDevice.PORT, "7", "GPS Fix", "47\u00b0 36.000' N", "122\u00b0 18.0000' W", "52 m", "90\u00b0 (E)", "36 kph" }, metric);
            Assert.Equal("171 ft", english[5]);
            Assert.Equal("22 mph", english[7]);
            Assert.Equal(new string[] { "-", "-", "-", "-" }, new string[] { stopped[1], stopped[2], stopped[6], stopped[7] });
            Assert.True(stoppedByNewRate);
            // After Exit the program's GPS object is left stopped.
            Assert.Equal(DeviceState.Stopped, ZendeTra.UI.Program.Gps.GpsState);
            Assert.Contains("<add key=\"GpsBaudRate\" value=\"9600\" />", savedSettings());
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void GpsStartIsRefusedWithoutPortOrBaudRateAndSettingsOpenTheGpsTab()
        {
            int tab = -1;
            Ui.When<frmViewer>(delegate(frmViewer viewer)
            {
                // An empty port first, then a zero baud rate, each refused with a message box.
                AppSettings.GpsPort = "";
                AppSettings.GpsBaudRate = 4800;
                click(Ui.Field(viewer, "mnuMain_Gps"));
                close(viewer);
            });
            Ui.When<frmGpsData>(delegate(frmGpsData gps)
            {
                ((MenuItem)Ui.Field(gps, "mnuMain_StartStop")).PerformClick();
                AppSettings.GpsPort = GpsDevice.PORT;
                AppSettings.GpsBaudRate = 0;
                ((MenuItem)Ui.Field(gps, "mnuMain_StartStop")).PerformClick();
                ((MenuItem)Ui.Field(gps, "mnuMainSettings")).PerformClick();
                gps.Close();
            });
            Ui.When<frmOptions>(delegate(frmOptions options)
            {
                // Read from the options form opened by the GPS screen's Settings item.
                tab = ((TabControl)Ui.Field(options, "tabOptions")).SelectedIndex;
                options.Close();
            });

            runViewer();

            // No step answers these boxes, so Ui closes them and keeps their texts in the order
            // they appeared.
            Assert.Equal(new string[] { "You must select a COM port before starting the GPS.", "You must select a baud rate before starting the GPS." }, Ui.Messages.ToArray());
            Assert.Equal((int)OptionsTab.GPS, tab);
            // Both starts were refused before any GPS object was made.
            Assert.Null(ZendeTra.UI.Program.Gps);
        }

        [Fact]
        public void OptionsAreSavedOnExitAndShownAgainAtTheNextStart()
        {
            object[] shown = null;
            bool portListed = false;

            using (GpsDevice device = new GpsDevice())
            {
                Ui.When<frmViewer>(delegate(frmViewer viewer)
                {
                    // The options form shown by this click is filled in by the next step; Exit
                    // then saves the settings.
                    click(Ui.Field(viewer, "mnuMain_Menu_Options"));
                    waitForMap();
                    click(Ui.Field(viewer, "mnuMain_Exit"));
                });
                Ui.When<frmOptions>(delegate(frmOptions options)
                {
                    ((ComboBox)Ui.Field(options, "cboPort")).SelectedItem = GpsDevice.PORT;
                    ((ComboBox)Ui.Field(options, "cboBaudRate")).SelectedItem = "4800";
                    ((ComboBox)Ui.Field(options, "cboUnit")).SelectedItem = "English";
                    options.Close();
                });
                // The first run saves the options; the second run below reads them back.
                runViewer();

                Ui.When<frmViewer>(delegate(frmViewer viewer)
                {
                    click(Ui.Field(viewer, "mnuMain_Menu_Options"));
                    close(viewer);
                });
                Ui.When<frmOptions>(delegate(frmOptions options)
                {
                    ComboBox port = (ComboBox)Ui.Field(options, "cboPort");
                    // The port appears in the list only while the device's link exists, which is
                    // why both runs sit inside the using block.
                    portListed = port.Items.Contains(GpsDevice.PORT);
                    shown = new object[] { port.SelectedItem, ((ComboBox)Ui.Field(options, "cboBaudRate")).SelectedItem, ((ComboBox)Ui.Field(options, "cboUnit")).SelectedItem };
                    options.Close();
                });
                runViewer();
            }

            Assert.True(portListed);
            Assert.Equal(new object[] { GpsDevice.PORT, "4800", "English" }, shown);
            string saved = savedSettings();
            Assert.Contains("<add key=\"GpsPort\" value=\"" + GpsDevice.PORT + "\" />", saved);
            // The unit is saved in lower case.
            Assert.Contains("<add key=\"UnitSystem\" value=\"english\" />", saved);
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void MapFollowsTheGpsWithAHeadingArrowUntilItStops()
        {
            int pixelX, pixelY;
            // The expected pixel of the GGA position at level 12, the map's start level.
            VirtualEarthTileSystem.LatLongToPixelXY(47.6, -122.3, 12, out pixelX, out pixelY);
            startWithMap(seattleMap);

            using (GpsDevice device = new GpsDevice())
            {
                Ui.When<frmViewer>(delegate(frmViewer viewer)
                {
                    waitForMap();
                    ZendeTra.Map.Map map = ZendeTra.UI.Program.Map;
                    // Panned away first, so following the GPS shows up as a move back.
                    Assert.True(map.MoveRight(300));
                    AppSettings.GpsPort = GpsDevice.PORT;
                    AppSettings.GpsBaudRate = 4800;
                    click(Ui.Field(viewer, "mnuMain_Gps"));

                    device.Send(GGA);
                    // The map jumps to the received position and the arrow flag is set.
                    Ui.WaitFor("the map at the position", delegate { return (bool)Ui.Field(viewer, "mShowPositionArrow") && map.PixelX == pixelX; });
                    Assert.Equal(pixelY, map.PixelY);
                    device.Send(VTG);
                    // The VTG heading of 90° turns the arrow east, and its colour is then seen at
                    // the screen centre.
                    Ui.WaitFor("the heading", delegate { return (VelocityDirection)Ui.Field(Ui.Field(viewer, "mArrow"), "mDirection") == VelocityDirection.E; });
                    Assert.Equal(ARROW, screenCentre(viewer, 0));
                    // no panning while the GPS runs
                    Ui.Raise(viewer, "OnKeyDown", new KeyEventArgs(Keys.Right));
                    // Keys are ignored while the GPS drives the map.
                    Assert.Equal(pixelX, map.PixelX);

                    // A fix at 0° N 0° E, outside the Seattle package: the arrow is hidden and the
                    // map stays where it was.
                    device.Send("$GPGGA,120100,0000.000,N,00000.0000,E,1,07,1.0,0.0,M,,M,,*00");
                    Ui.WaitFor("the arrow to hide off the map", delegate { return !(bool)Ui.Field(viewer, "mShowPositionArrow"); });
                    Ui.WaitFor("the arrow to go from the screen", delegate { return map.ScreenBuffer.GetPixel(map.ScreenBuffer.Width / 2, map.ScreenBuffer.Height / 2).ToArgb() != ARROW.ToArgb(); });
                    Assert.Equal(pixelX, map.PixelX);

                    // Second visit to the GPS screen; its step stops the GPS, and the viewer drops
                    // its arrow.
                    click(Ui.Field(viewer, "mnuMain_Gps"));
                    Ui.WaitFor("the arrow to go", delegate { return Ui.Field(viewer, "mArrow") == null; });

                    // a third visit starts it again, and Exit stops it with the viewer told once
                    click(Ui.Field(viewer, "mnuMain_Gps"));
                    device.Send(GGA);
                    Ui.WaitFor("the arrow again", delegate { return (bool)Ui.Field(viewer, "mShowPositionArrow"); });
                    // After three visits the viewer must be subscribed to GpsStopped just once, so
                    // it is told once when Exit stops the GPS.
                    Assert.Single(((Delegate)Ui.Field(ZendeTra.UI.Program.Gps, "GpsStopped")).GetInvocationList(), delegate(Delegate handler) { return handler.Target == viewer; });
                    waitForMap();
                    click(Ui.Field(viewer, "mnuMain_Exit"));
                });
                // The three GPS-screen steps answer the three visits in order: start, stop, start.
                Ui.When<frmGpsData>(delegate(frmGpsData gps)
                {
                    startStop(gps, "Stop");
                    gps.Close();
                });
                Ui.When<frmGpsData>(delegate(frmGpsData gps)
                {
                    startStop(gps, "Start");
                    gps.Close();
                });
                Ui.When<frmGpsData>(delegate(frmGpsData gps)
                {
                    startStop(gps, "Stop");
                    gps.Close();
                });

                runViewer();
            }
            // Exit stopped the GPS that the third visit started.
            Assert.Equal(DeviceState.Stopped, ZendeTra.UI.Program.Gps.GpsState);
            Assert.Contains("<add key=\"GpsPort\" value=\"" + GpsDevice.PORT + "\" />", savedSettings());
            Assert.Empty(Ui.Messages);
        }
    }
}
