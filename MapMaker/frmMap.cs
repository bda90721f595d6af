using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using MapMaker.VirtualEarth;
using ZendeTra.Map.VirtualEarth;

namespace MapMaker
{
    [ComVisible(true)]
    public partial class frmMap : Form
    {
        frmMain parentForm;

        // contains array of directions
        ArrayList route;

        string routeDistance;
        string routeTime;
        string zoomLevel;
        /// <summary>
        /// Pixel coordinates of the map centre at zoomLevel. They are recomputed on every
        /// SetCenterCoords call, and both the tile count and the download start from them.
        /// </summary>
        int pixelCenterX;
        int pixelCenterY;

        double latitude;
        double longitude;

        // delegate used to execute MapPackage_OnPackageComplete method in the
        // form's thread
        private delegate void PackageCompleteDelegate();

        // delegate used to execute downloadComplete method in the form's thread
        private delegate void DownloadCompleteDelegate();

        // used to track whether the packaging process started
        bool startPackaging = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="frmMap"/> class.
        /// </summary>
        public frmMap()
        {
            InitializeComponent();

            webMapBrowser.Width = 640;          // sets browser width to 640x640 to download tiles
            webMapBrowser.Height = 640;
            // ObjectForScripting exposes this form's public methods to the page's script. The
            // class is ComVisible for this.
            webMapBrowser.ObjectForScripting = this;
            webMapBrowser.Navigate(Path.Combine(Application.StartupPath, "map.htm"));
            // Index 0 is "Road" in the designer's item order. Setting it raises
            // SelectedIndexChanged.
            cboViewType.SelectedIndex = 0;
        }

        /// <summary>
        /// Gets the browser.
        /// </summary>
        public WebBrowser Browser
        {
            get { return webMapBrowser; }
        }

        /// <summary>
        /// Gets the route.
        /// </summary>
        public ArrayList Route
        {
            get { return route; }
        }

        /// <summary>
        /// Gets the route distance.
        /// </summary>
        public string RouteDistance
        {
            get { return routeDistance; }
        }

        /// <summary>
        /// Gets the route time.
        /// </summary>
        public string RouteTime
        {
            get { return routeTime; }
        }

        /// <summary>
        /// Maps the loaded.
        /// </summary>
        public void MapLoaded()
        {
        }

        /// <summary>
        /// Routes the loaded.
        /// </summary>
        /// <param name="distance">The distance.</param>
        /// <param name="time">The time.</param>
        /// <param name="directions">The directions.</param>
        public void RouteLoaded(string distance, string time, string directions)
        {
            // An empty directions string leaves the previous route and totals unchanged, and the
            // directions window is not shown.
            if (!string.IsNullOrEmpty(directions))
            {
                routeDistance = distance;
                routeTime = time;

                route = new ArrayList();

                // parse all the directions into a new custom "route" array variable
                // once complete, display it in another window
                foreach (string row in directions.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each line becomes one string array split on '|'. The POI export reads fields
                    // 0 to 3 of each.
                    route.Add(row.Split('|'));
                }

                // pass route information to the directions window
                ((frmMain)MdiParent).DirectionsForm.Route = route;
                ((frmMain)MdiParent).DirectionsForm.TotalDistance = distance;
                ((frmMain)MdiParent).DirectionsForm.TotalTime = time;
                ((frmMain)MdiParent).DirectionsForm.Show();
            }
        }

        /// <summary>
        /// Sets the center coords.
        /// </summary>
        /// <param name="latitude">The lat.</param>
        /// <param name="longitude">The long.</param>
        /// <param name="zoom">The zoom.</param>
        public void SetCenterCoords(string latitude, string longitude, string zoom)
        {
            zoomLevel = zoom;

            // double.Parse uses the current culture, so the page's values must be formatted to
            // match it.
            this.latitude = double.Parse(latitude);
            this.longitude = double.Parse(longitude);

            VirtualEarthTileSystem.LatLongToPixelXY(double.Parse(latitude), double.Parse(longitude), int.Parse(zoomLevel), out pixelCenterX, out pixelCenterY);
        }

        /// <summary>
        /// Handles the Load event of the frmMap control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void frmMap_Load(object sender, EventArgs e)
        {
            parentForm = (frmMain)MdiParent;
        }

        /// <summary>
        /// Gets the directions.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="type">The type.</param>
        public void GetDirections(string start, string end, string unit, string type)
        {
            // show directions; without a browser engine there is no page to ask
            if (this.webMapBrowser.Document != null)
                this.webMapBrowser.Document.InvokeScript("GetRoute", new object[] { start, end, unit, type });
        }

        /// <summary>
        /// zoomLevel stays null until SetCenterCoords runs, and int.Parse below needs it, so that
        /// call must come first.
        /// </summary>
        private void tsbSaveMap_Click(object sender, EventArgs e)
        {
            frmDownloadOptions downloadForm;
            DialogResult result;
            
            VirtualEarthTileAccess.MapType type;

            // Each click creates a new tile access object and attaches the handlers only to it,
            // replacing the one in Program.TileAccess.
            Program.TileAccess = new VirtualEarthTileAccess();
            Program.TileAccess.GotFile += new VirtualEarthTileAccess.GotFileHandler(TileAccess_OnGotFile);
            Program.TileAccess.GotMap += new VirtualEarthTileAccess.GotMapHandler(TileAccess_OnGotMap);

            // Unknown text falls back to Road, the same as index 0.
            switch (cboViewType.SelectedItem.ToString().ToLower())
            {
                case "road": type = VirtualEarthTileAccess.MapType.Road; break;
                case "hybrid": type = VirtualEarthTileAccess.MapType.Hybrid; break;
                case "aerial": type = VirtualEarthTileAccess.MapType.Aerial; break;
                default: type = VirtualEarthTileAccess.MapType.Road; break;
            }

            // open download options dialog
            downloadForm = new frmDownloadOptions(Program.TileAccess, pixelCenterX, pixelCenterY, int.Parse(zoomLevel), type);
            result = downloadForm.ShowDialog(MdiParent);

            // if user doesn't cancel, continue to download
            if (result == DialogResult.OK)
            {
                // While this is false, the next downloadComplete call skips packaging and only
                // sets it back to true.
                startPackaging = false;

                // get max size for progress bar
                parentForm.ProgressForm = new frmProgress();
                parentForm.ProgressForm.LowerBound = 0;
                // The upper bound is set before DownloadTiles so the progress text can show "n of
                // total".
                parentForm.ProgressForm.UpperBound = Program.TileAccess.GetTileCount(pixelCenterX, pixelCenterY, int.Parse(zoomLevel), type);

                Program.TileAccess.DownloadTiles(pixelCenterX, pixelCenterY, int.Parse(zoomLevel), type);

                // show a modal progress bar during this process as to prevent any input from the user
                parentForm.ProgressForm.Status = "Downloading Tiles...";
                // Modal, so input stays blocked until MapPackage_OnPackageComplete closes this
                // dialog.
                parentForm.ProgressForm.ShowDialog(this);
            }
        }

        private void TileAccess_OnGotFile(int numCompleted)
        {
            parentForm.ProgressForm.Status = "Downloading Tiles: " + numCompleted + " of " + parentForm.ProgressForm.UpperBound + " received.";
            parentForm.ProgressForm.SetProgress(numCompleted);
        }

        private void MapPackage_OnTileInserted(int numInserted)
        {
            parentForm.ProgressForm.Status = "Packaging Tiles: " + numInserted + " of " + parentForm.ProgressForm.UpperBound + " completed.";
            parentForm.ProgressForm.SetProgress(numInserted);
        }

        private void MapPackage_OnPackageComplete()
        {
            // First entered on the packaging worker thread. Invoke re-enters this method on the UI
            // thread, where the else branch closes the progress dialog.
            if (parentForm.ProgressForm.InvokeRequired)
            {
                PackageCompleteDelegate d = new PackageCompleteDelegate(MapPackage_OnPackageComplete);
                this.Invoke(d);
            }
            else
            {
                parentForm.ProgressForm.Close();

                MessageBox.Show("Map download and packaging complete.");
                startPackaging = true;
            }
        }

        private void cboViewType_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            string mode = null;

            switch (cboViewType.SelectedItem.ToString().ToLower())
            {
                case "road": mode = "r"; break;
                case "hybrid": mode = "h"; break;
                case "aerial": mode = "a"; break;
            }

            if (!string.IsNullOrEmpty(mode) && this.webMapBrowser.Document != null)
            {
                this.webMapBrowser.Document.InvokeScript("SetMapStyle", new object[] { mode });
            }
        }

        private void TileAccess_OnGotMap()
        {
            downloadComplete();
        }

        private void downloadComplete()
        {
            // Same marshalling as MapPackage_OnPackageComplete. The else branch always runs on the
            // UI thread.
            if (parentForm.ProgressForm.InvokeRequired)
            {
                DownloadCompleteDelegate d = new DownloadCompleteDelegate(downloadComplete);
                this.Invoke(d);
            }
            else
            {
                // Packaging starts only when the flag is already true. Otherwise this call just
                // sets it true.
                if (startPackaging)
                {
                    parentForm.ProgressForm.SetProgress(0);
                    parentForm.ProgressForm.Status = "";

                    // Longitude comes before latitude, matching the MapPackage constructor.
                    MapPackage package = new MapPackage(Program.TileAccess.MapName, Program.TileAccess.SaveDirectory, longitude, latitude);
                    package.TileInserted += new MapPackage.TileInsertedHandler(MapPackage_OnTileInserted);
                    package.PackageComplete += new MapPackage.PackageCompleteHandler(MapPackage_OnPackageComplete);
                    package.CreatePackage();
                }
                else
                {
                    startPackaging = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            webMapBrowser.Dispose();
            base.Dispose(disposing);
        }
    }
}
