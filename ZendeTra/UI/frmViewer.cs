/*
 * Draws the open map on a Windows CE form. The map, the zoom buttons and, while the GPS gives a
 * usable position, a direction arrow go into the map's screen buffer, which is then copied to the
 * form in one call. Map, GPS and settings are reached through Program's static fields. Opening the
 * first map creates Program.Map and subscribes to its events. The GPS dialog subscribes this form
 * to a new reader's events. GPS and map events are marshalled onto the UI thread, update mArrow
 * and mShowPositionArrow, and call Invalidate so OnPaint redraws. MapControls places the two zoom
 * buttons near the screen's top-left and bottom-left corners.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using ZendeTra.GPS;
using ZendeTra.Map;
using Microsoft.WindowsCE.Forms;

namespace ZendeTra.UI
{
    public class frmViewer : System.Windows.Forms.Form
    {
        //-------------------------------------------------------
        // PRIVATE CONSTANTS AND VARIABLES
        //-------------------------------------------------------
        private System.Windows.Forms.MainMenu mnuMain;
        private System.Windows.Forms.MenuItem mnuMain_Menu;
        private System.Windows.Forms.MenuItem mnuMain_Menu_OpenMap;
        private System.Windows.Forms.MenuItem mnuMain_Menu_Options;
        private System.Windows.Forms.MenuItem mnuMain_Menu_About;
        private System.Windows.Forms.MenuItem mnuMain_Menu_ZoomIn;
        private System.Windows.Forms.MenuItem mnuMain_Menu_ZoomOut;
        private System.Windows.Forms.OpenFileDialog dlgOpenMap;
        private System.Windows.Forms.MenuItem mnuMain_Exit;
        private System.Windows.Forms.MenuItem mnuMain_Gps;

        /// <summary>
        /// A colour key from white to white makes only pure white pixels of the button images
        /// transparent.
        /// </summary>
        private System.Drawing.Imaging.ImageAttributes mImgAttr;
        /// <summary>
        /// Fills the client area while no map is open.
        /// </summary>
        private System.Drawing.SolidBrush mBackgroundBrush = new SolidBrush(Color.LightGray);
        /// <summary>
        /// The last known orientation; frmViewer_Resize compares it with the current one to detect
        /// a rotation.
        /// </summary>
        private ScreenOrientation mScreenOrientation = SystemSettings.ScreenOrientation;
        private MapControls mMapControls;
        /// <summary>
        /// True only after GoToPosition accepted the latest valid fix; OnPaint draws the arrow only
        /// while this is set, mArrow exists and the GPS is running.
        /// </summary>
        private bool mShowPositionArrow = false;

        private System.Drawing.Bitmap mPositionArrow;
        /// <summary>
        /// Created on the first accepted position and reused afterwards; set to null when the GPS
        /// stops.
        /// </summary>
        private Arrow mArrow;

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuMain_Menu = new System.Windows.Forms.MenuItem();
            this.mnuMain_Menu_ZoomIn = new System.Windows.Forms.MenuItem();
            this.mnuMain_Menu_ZoomOut = new System.Windows.Forms.MenuItem();
            this.mnuMain_Menu_OpenMap = new System.Windows.Forms.MenuItem();
            this.mnuMain_Menu_Options = new System.Windows.Forms.MenuItem();
            this.mnuMain_Menu_About = new System.Windows.Forms.MenuItem();
            this.mnuMain_Exit = new System.Windows.Forms.MenuItem();
            this.mnuMain_Gps = new System.Windows.Forms.MenuItem();
            this.dlgOpenMap = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();

            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuMain_Menu);
            this.mnuMain.MenuItems.Add(this.mnuMain_Gps);

            // 
            // mnuMain_Menu
            // 
            this.mnuMain_Menu.MenuItems.Add(this.mnuMain_Menu_ZoomIn);
            this.mnuMain_Menu.MenuItems.Add(this.mnuMain_Menu_ZoomOut);
            this.mnuMain_Menu.MenuItems.Add(this.mnuMain_Menu_OpenMap);
            this.mnuMain_Menu.MenuItems.Add(this.mnuMain_Menu_Options);
            this.mnuMain_Menu.MenuItems.Add(this.mnuMain_Menu_About);
            this.mnuMain_Menu.MenuItems.Add(this.mnuMain_Exit);
            this.mnuMain_Menu.Text = "Menu";

            // 
            // mnuMain_Menu_ZoomIn
            // 
            this.mnuMain_Menu_ZoomIn.Text = "Zoom In";
            this.mnuMain_Menu_ZoomIn.Click += new System.EventHandler(this.mnuMain_Menu_ZoomIn_Click);

            // 
            // mnuMain_Menu_ZoomOut
            // 
            this.mnuMain_Menu_ZoomOut.Text = "Zoom Out";
            this.mnuMain_Menu_ZoomOut.Click += new System.EventHandler(this.mnuMain_Menu_ZoomOut_Click);

            // 
            // mnuMain_Menu_OpenMap
            // 
            this.mnuMain_Menu_OpenMap.Text = "Open Map...";
            this.mnuMain_Menu_OpenMap.Click += new System.EventHandler(this.mnuMain_Menu_OpenMap_Click);

            // 
            // mnuMain_Menu_Options
            // 
            this.mnuMain_Menu_Options.Text = "Options...";
            this.mnuMain_Menu_Options.Click += new System.EventHandler(this.mnuMain_Menu_Options_Click);

            // 
            // mnuMain_Menu_About
            // 
            this.mnuMain_Menu_About.Text = "About";
            this.mnuMain_Menu_About.Click += new System.EventHandler(this.mnuMain_Menu_About_Click);

            // 
            // mnuMain_Exit
            // 
            this.mnuMain_Exit.Text = "Exit";
            this.mnuMain_Exit.Click += new System.EventHandler(this.mnuMain_Exit_Click);

            // 
            // mnuMain_Gps
            // 
            this.mnuMain_Gps.Text = "GPS";
            this.mnuMain_Gps.Click += new System.EventHandler(this.mnuMain_Gps_Click);

            // 
            // dlgOpenMap
            // 
            this.dlgOpenMap.Filter = "Map files|*.map";

            // 
            // frmViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = this.mnuMain;
            this.Name = "frmViewer";
            this.Load += new System.EventHandler(this.frmViewer_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmViewer_KeyDown);
            this.Resize += new System.EventHandler(this.frmViewer_Resize);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmViewer_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmViewer_MouseUp);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmViewer_Closing);
            this.ResumeLayout(false);
        }

        public frmViewer()
        {
            InitializeComponent();
            this.Text = Program.Name;
            try
            {
                mMapControls = new MapControls(this.ClientRectangle);
                mImgAttr = new System.Drawing.Imaging.ImageAttributes();
                // Low and high keys are equal, so the transparent range holds a single colour.
                mImgAttr.SetColorKey(Color.White, Color.White);
            }
            catch (Exception ex)
            {
                // A failure while building the buttons or attributes is reported, and construction
                // of the form goes on.
                Program.ShowError("Error", ex.Message);
            }
        }

        private void frmViewer_Load(object sender, EventArgs e)
        {
            try
            {
                // Reopens the last map only when its file still exists. An empty or missing path
                // leaves the gray background.
                if (!string.IsNullOrEmpty(AppState.LastMapOpened) &&
                    System.IO.File.Exists(AppState.LastMapOpened))
                {
                    Cursor.Current = Cursors.WaitCursor;
                    openMap(AppState.LastMapOpened);
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the wait cursor never stays after loading.
                Cursor.Current = Cursors.Default;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            try
            {
                // Both branches cover the whole client area, which matters because
                // OnPaintBackground erases nothing.
                if (Program.Map != null)
                {
                    // Show the position arrow if GPS data is receiving a fix
                    if (Program.Gps != null && Program.Gps.GpsState == DeviceState.Running &&
                        mArrow != null && mShowPositionArrow)
                    {
                        // The arrow bitmap and its screen position come from mArrow, which
                        // Gps_VelocityChanged keeps pointed in the current direction.
                        mPositionArrow = mArrow.DirectionArrow;
                        Program.Map.DrawScreen(mArrow.DirectionArrow, mArrow.ScreenPosition);
                    }
                    else
                    {
                        Program.Map.DrawScreen();
                    }

                    // Draw the map controls
                    Program.Map.ScreenGraphics.DrawImage(mMapControls.ZoomIn.Image,
                                        mMapControls.ZoomIn.ScreenPosition, 0, 0,
                                        mMapControls.ZoomIn.ScreenPosition.Width,
                                        mMapControls.ZoomIn.ScreenPosition.Height,
                                        GraphicsUnit.Pixel, mImgAttr);
                    // The buttons are drawn after the map so they sit on top. The source rectangle
                    // starts at 0,0 with the button's own size, so each image is copied unscaled
                    // through mImgAttr for transparency.
                    Program.Map.ScreenGraphics.DrawImage(mMapControls.ZoomOut.Image,
                                        mMapControls.ZoomOut.ScreenPosition, 0, 0,
                                        mMapControls.ZoomOut.ScreenPosition.Width,
                                        mMapControls.ZoomOut.ScreenPosition.Height,
                                        GraphicsUnit.Pixel, mImgAttr);

                    // Draw the map
                    e.Graphics.DrawImage(Program.Map.ScreenBuffer, 0,0);
                }
                else
                {
                    // No map is open: the gray fill stands in for the skipped background erase.
                    e.Graphics.FillRectangle(mBackgroundBrush, this.ClientRectangle);
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Don't draw the background with system presets because
            // this causes the screen to flicker
        }

        #region GPS Event Handlers

        /// <summary>
        /// GPS events may arrive on the GPS thread; Invoke marshals them onto the UI thread.
        /// InvalidOperationException (ObjectDisposedException is one of its kind) is ignored because
        /// the form can be closing, its handle gone, while an event is in flight.
        /// </summary>
        public void Gps_GpsStopped()
        {
            if (this.InvokeRequired)
            {
                try
                {
                    GenericEventHandler d =
                        new GenericEventHandler(Gps_GpsStopped);
                    // Invoke runs this same method on the UI thread, where InvokeRequired is
                    // false. The GPS thread waits until that call has finished.
                    this.Invoke(d);
                }
                catch (InvalidOperationException)
                {
                    // The form is being disposed
                }
            }
            else
            {
                // Remove the position arrow
                mArrow = null;
                // Clearing both values makes the next paint take the plain DrawScreen branch.
                mShowPositionArrow = false;
                this.Invalidate();
            }
        }

        public void Gps_PositionChanged(Position position)
        {
            if (this.InvokeRequired)
            {
                try
                {
                    PositionChangedHandler d =
                        new PositionChangedHandler(Gps_PositionChanged);
                    this.Invoke(d, new Object[] { position });
                }
                catch (InvalidOperationException)
                {
                    // The form is being disposed
                }
            }
            else
            {
                try
                {                    
                    // Fixes of invalid quality are ignored, leaving the arrow state as it was.
                    if (Program.Map != null &&
                        position.FixQuality != FixQuality.Invalid)
                    {
                        // Longitude is passed before latitude. A false result hides the arrow but
                        // keeps mArrow for later positions.
                        if (Program.Map.GoToPosition((double)position.Longitude.Coordinate,
                                                     (double)position.Latitude.Coordinate))
                        {
                            if (mArrow == null)
                            {
                                // Sized to the current client area; frmViewer_Resize updates it
                                // when the orientation changes.
                                mArrow = new Arrow(this.ClientRectangle);
                            }
                            mShowPositionArrow = true;
                            this.Invalidate();
                        }
                        else
                        {
                            mShowPositionArrow = false;
                            this.Invalidate();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Program.ShowError("Error", ex.Message);
                }
            }
        }

        public void Gps_VelocityChanged(Velocity velocity)
        {
            if (this.InvokeRequired)
            {
                try
                {
                    VelocityChangedHandler d =
                        new VelocityChangedHandler(Gps_VelocityChanged);
                    this.Invoke(d, new Object[] { velocity });
                }
                catch (InvalidOperationException)
                {
                    // The form is being disposed
                }
            }
            else
            {
                try
                {
                    // A direction that arrives while no position has been accepted is dropped.
                    if (mShowPositionArrow && mArrow != null)
                    {
                        if (mArrow == null)
                        {
                            mArrow = new Arrow(this.ClientRectangle);
                        }
                        mArrow.Direction = velocity.Direction;
                        this.Invalidate();
                    }
                }
                catch (Exception ex)
                {
                    Program.ShowError("Error", ex.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Restores the wait cursor that zooming or opening a map set, then repaints with the
        /// updated view.
        /// </summary>
        private void Map_MapViewUpdated()
        {
            if (this.InvokeRequired)
            {
                try
                {
                    GenericEventHandler d =
                        new GenericEventHandler(Map_MapViewUpdated);
                    this.Invoke(d);
                }
                catch (InvalidOperationException)
                {
                    // The form is being disposed
                }
            }
            else
            {
                Cursor.Current = Cursors.Default;
                this.Invalidate();
            }
        }

        private void frmViewer_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (Program.Map != null)
                {
                    // Panning is off while the GPS runs, since each position recenters the map
                    // through GoToPosition.
                    if (Program.Gps == null || Program.Gps.GpsState != DeviceState.Running)
                    {
                        // KeyData includes modifiers, so a combination such as Shift plus Right
                        // does not pan.
                        if (e.KeyData == Keys.Right)
                        {
                            Program.Map.MoveRight();
                        }
                        else if (e.KeyData == Keys.Left)
                        {
                            Program.Map.MoveLeft();
                        }
                        else if (e.KeyData == Keys.Down)
                        {
                            Program.Map.MoveDown();
                        }
                        else if (e.KeyData == Keys.Up)
                        {
                            Program.Map.MoveUp();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }


        /// <summary>
        /// A zoom happens on release over a button. A true result from ZoomIn or ZoomOut sets the
        /// wait cursor until Map_MapViewUpdated restores it.
        /// </summary>
        private void frmViewer_MouseUp(object sender, MouseEventArgs e)
        {
            if (Program.Map != null)
            {
                Rectangle zoomIn = mMapControls.ZoomIn.ScreenPosition;
                if (zoomIn.Contains(e.X, e.Y))
                {
                    if (Program.Map.ZoomIn() == true)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                    }
                }

                if (mMapControls.ZoomOut.ScreenPosition.
                    Contains(e.X, e.Y))
                {
                    if (Program.Map.ZoomOut() == true)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                    }
                }

                // Both buttons are reset on every release, so pressing a button and releasing
                // elsewhere restores it without zooming.
                mMapControls.ZoomIn.ButtonPosition = ButtonPosition.Up;
                mMapControls.ZoomOut.ButtonPosition = ButtonPosition.Up;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Only shows the pressed image; the zoom itself waits for frmViewer_MouseUp.
        /// </summary>
        private void frmViewer_MouseDown(object sender, MouseEventArgs e)
        {
            if (Program.Map != null)
            {
                Rectangle zoomIn = mMapControls.ZoomIn.ScreenPosition;
                if (zoomIn.Contains(e.X, e.Y))
                {
                    mMapControls.ZoomIn.ButtonPosition = ButtonPosition.Down;
                    this.Invalidate();
                }

                if (mMapControls.ZoomOut.ScreenPosition.
                    Contains(e.X, e.Y))
                {
                    mMapControls.ZoomOut.ButtonPosition = ButtonPosition.Down;
                    this.Invalidate();
                }
            }
        }

        private void frmViewer_Resize(object sender, EventArgs e)
        {
            try
            {
                // Plain size changes with the same orientation are ignored.
                if (SystemSettings.ScreenOrientation != mScreenOrientation)
                {
                    // If the screen orientation changes, resize and draw the
                    // map image according to the new orientation
                    mScreenOrientation = SystemSettings.ScreenOrientation;
                    // The map, the buttons and the arrow each keep their own copy of the screen
                    // rectangle, so all three must be updated together. The buttons are laid out
                    // even with no map open, as a map opened later shows them as they are.
                    mMapControls.ScreenRectangle = this.ClientRectangle;
                    if (Program.Map != null)
                    {
                        Program.Map.ScreenRectangle = this.ClientRectangle;
                        if (mArrow != null)
                            mArrow.ScreenRectangle = this.ClientRectangle;
                        this.Invalidate();
                    }
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Same zoom as the on-screen button, through the menu.
        /// </summary>
        private void mnuMain_Menu_ZoomIn_Click(object sender, EventArgs e)
        {
            try
            {
                if (Program.Map != null)
                {
                    if (Program.Map.ZoomIn() == true)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                    }
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }

        private void mnuMain_Menu_ZoomOut_Click(object sender, EventArgs e)
        {
            try
            {
                if (Program.Map != null)
                {
                    if (Program.Map.ZoomOut() == true)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                    }
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }

        private void mnuMain_Menu_OpenMap_Click(object sender, EventArgs e)
        {
            try
            {
                // Starts in the folder of the last map when that folder still exists, otherwise in
                // the program's folder.
                if (!string.IsNullOrEmpty(AppState.LastMapOpened) &&
                    Directory.Exists(Path.GetDirectoryName(AppState.LastMapOpened)))
                {
                    dlgOpenMap.InitialDirectory =
                        Path.GetDirectoryName(AppState.LastMapOpened);
                }
                else
                {
                    dlgOpenMap.InitialDirectory = Program.AppPath;
                }


                if (dlgOpenMap.ShowDialog() == DialogResult.OK)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    openMap(dlgOpenMap.FileName);
                    // Recorded only after openMap returned without an exception, so a file that
                    // failed to open is not remembered.
                    AppState.LastMapOpened = dlgOpenMap.FileName;
                }
                this.Invalidate();

            }
            catch (Exception ex)
            {
                // Restores the wait cursor set before openMap when opening fails.
                Cursor.Current = Cursors.Default;
                Program.ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// The first map creates Program.Map and subscribes its events once. Later maps reuse the
        /// same object through Open, so no handler is attached twice.
        /// </summary>
        private void openMap(string path)
        {
            if (Program.Map != null)
            {
                Program.Map.Open(path, this.ClientSize);
            }
            else
            {
                Program.Map = new Map.Map(path, this.ClientRectangle);
                Program.Map.MapViewUpdated += Map_MapViewUpdated;
                Program.Map.OnMapError += Map_OnMapError;
            }
        }

        public void Map_OnMapError(Exception ex, string message)
        {
            Program.ShowError("Error", message);
        }

        private void mnuMain_Exit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void mnuMain_Menu_Options_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the options dialog on its General tab.
                Program.Options.ShowDialog(OptionsTab.General);
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }

        private void mnuMain_Gps_Click(object sender, EventArgs e)
        {
            bool isNewGps = false;
            // isNewGps comes back true when the dialog has put a new reader in Program.Gps. Only
            // then are the handlers attached, so an existing reader does not receive them twice.
            Program.GpsInfo.ShowDialog(out isNewGps);
            if (isNewGps == true)
            {
                Program.Gps.GpsStopped += Gps_GpsStopped;
                Program.Gps.PositionChanged += Gps_PositionChanged;
                Program.Gps.VelocityChanged += Gps_VelocityChanged;
                Program.Gps.OnGpsError += Program.Gps_OnGpsError;
            }
        }

        private void mnuMain_Menu_About_Click(object sender, EventArgs e)
        {
            Program.About.ShowDialog();
        }

        private void frmViewer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stop the GPS thread before closing the program
            if (Program.Gps != null && Program.Gps.GpsState == DeviceState.Running)
            {
                Program.Gps.StopGps();
                // A short pause so the GPS thread can stop before the form goes away.
                System.Threading.Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Holds the two zoom buttons and their screen rectangles, 8 pixels in from the left edge.
    /// </summary>
    public class MapControls
    {
        private MapControl mZoomIn;
        private MapControl mZoomOut;

        public MapControls(Rectangle screenRectangle)
        {
            // Up and down images come from resources embedded in the assembly.
            Bitmap ziImgUp = new Bitmap(Assembly.GetExecutingAssembly().
                          GetManifestResourceStream("ZendeTra.Images.ZoomIn.gif"));
            Bitmap ziImgDown = new Bitmap(Assembly.GetExecutingAssembly().
                          GetManifestResourceStream("ZendeTra.Images.ZoomInDown.gif"));
            mZoomIn = new MapControl(ziImgUp, ziImgDown,
                new Rectangle(screenRectangle.X + 8, screenRectangle.Y + 8,
                    ziImgUp.Width, ziImgUp.Height));

            Bitmap zoImgUp = new Bitmap(Assembly.GetExecutingAssembly().
                          GetManifestResourceStream("ZendeTra.Images.ZoomOut.gif"));
            Bitmap zoImgDown = new Bitmap(Assembly.GetExecutingAssembly().
                          GetManifestResourceStream("ZendeTra.Images.ZoomOutDown.gif"));
            // Aligned to the bottom edge. For a 240 by 268 client area and an image 32 pixels
            // high, Y is 268 - 32 - 8 = 228.
            mZoomOut = new MapControl(zoImgUp, zoImgDown,
                new Rectangle(screenRectangle.X + 8,
                    screenRectangle.Bottom - zoImgUp.Height - 8,
                    zoImgUp.Width, zoImgUp.Height));
        }

        /// <summary>
        /// Write-only; repeats the constructor's layout for a new screen rectangle, keeping each
        /// image's size.
        /// </summary>
        public Rectangle ScreenRectangle
        {
            set
            {
                mZoomIn.ScreenPosition = new Rectangle(
                    value.X + 8, value.Y + 8,
                    mZoomIn.Image.Width, mZoomIn.Image.Height);
                mZoomOut.ScreenPosition = new Rectangle(
                    value.X + 8, value.Bottom - mZoomOut.Image.Height - 8,
                    mZoomOut.Image.Width, mZoomOut.Image.Height);
            }
        }

        public MapControl ZoomIn { get { return mZoomIn; } }
        public MapControl ZoomOut { get { return mZoomOut; } }
    }

}
