/*
 * A Windows Forms dialog shows live GPS readings: port, satellites, fix, latitude, longitude,
 * altitude, heading and speed. Its Start/Stop menu creates the shared Program.Gps through
 * Program.InitGps when none exists and subscribes this form's handlers. It then toggles the device
 * between running and stopped. Device events may arrive off the UI thread, so each handler
 * re-posts itself through Invoke before touching labels. After a click the Start/Stop item stays
 * disabled until a GpsStarted or GpsStopped event, or a failure, re-enables it. The caller learns
 * through ShowDialog(out bool) whether a receiver was created during the visit.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using ZendeTra.GPS;

namespace ZendeTra.UI
{
    public class frmGpsData : Form
    {
         /// <summary>
         /// Set when this form creates the receiver itself during a visit; handed back to the caller
         /// through ShowDialog(out bool).
         /// </summary>
         private bool mGpsReInit = false;


        private System.ComponentModel.IContainer components;

        private MainMenu mnuMain;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblPortLabel;
        private System.Windows.Forms.Label lblSatelliteLabel;
        private System.Windows.Forms.Label lblFixLabel;
        private System.Windows.Forms.Label lblLatLabel;
        private System.Windows.Forms.Label lblLongLabel;
        private System.Windows.Forms.Label lblHeadingLabel;
        private System.Windows.Forms.Label lblAltitudeLabel;
        private System.Windows.Forms.Label lblSpeedLabel;
        private MenuItem mnuMain_StartStop;
        private MenuItem mnuMainSettings;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label lblSatellites;
        private System.Windows.Forms.Label lblFix;
        private System.Windows.Forms.Label lblLatitude;
        private System.Windows.Forms.Label lblLongitude;
        private System.Windows.Forms.Label lblAltitude;
        private System.Windows.Forms.Label lblHeading;
        private System.Windows.Forms.Label lblSpeed;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuMain_StartStop = new System.Windows.Forms.MenuItem();
            this.mnuMainSettings = new System.Windows.Forms.MenuItem();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblPortLabel = new System.Windows.Forms.Label();
            this.lblSatelliteLabel = new System.Windows.Forms.Label();
            this.lblFixLabel = new System.Windows.Forms.Label();
            this.lblLatLabel = new System.Windows.Forms.Label();
            this.lblLongLabel = new System.Windows.Forms.Label();
            this.lblHeadingLabel = new System.Windows.Forms.Label();
            this.lblAltitudeLabel = new System.Windows.Forms.Label();
            this.lblSpeedLabel = new System.Windows.Forms.Label();
            this.lblPort = new System.Windows.Forms.Label();
            this.lblSatellites = new System.Windows.Forms.Label();
            this.lblFix = new System.Windows.Forms.Label();
            this.lblLatitude = new System.Windows.Forms.Label();
            this.lblLongitude = new System.Windows.Forms.Label();
            this.lblAltitude = new System.Windows.Forms.Label();
            this.lblHeading = new System.Windows.Forms.Label();
            this.lblSpeed = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuMain_StartStop);
            this.mnuMain.MenuItems.Add(this.mnuMainSettings);
            // 
            // mnuMain_StartStop
            // 
            this.mnuMain_StartStop.Text = "Start";
            this.mnuMain_StartStop.Click += new System.EventHandler(this.mnuMain_StartStop_Click);
            // 
            // mnuMainSettings
            // 
            this.mnuMainSettings.Text = "Settings";
            this.mnuMainSettings.Click += new System.EventHandler(this.mnuMainSettings_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(3, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(234, 20);
            this.lblTitle.Text = "GPS Information"; 
            // 
            // lblPortLabel
            // 
            this.lblPortLabel.Location = new System.Drawing.Point(3, 32);
            this.lblPortLabel.Name = "lblPortLabel";
            this.lblPortLabel.Size = new System.Drawing.Size(100, 20);
            this.lblPortLabel.Text = "COM Port:"; 
            // 
            // lblSatelliteLabel
            // 
            this.lblSatelliteLabel.Location = new System.Drawing.Point(3, 52);
            this.lblSatelliteLabel.Name = "lblSatelliteLabel";
            this.lblSatelliteLabel.Size = new System.Drawing.Size(100, 20);
            this.lblSatelliteLabel.Text = "Num. Satellites:"; 
            // 
            // lblFixLabel
            // 
            this.lblFixLabel.Location = new System.Drawing.Point(3, 72);
            this.lblFixLabel.Name = "lblFixLabel";
            this.lblFixLabel.Size = new System.Drawing.Size(100, 20);
            this.lblFixLabel.Text = "Fix Quality:"; 
            // 
            // lblLatLabel
            // 
            this.lblLatLabel.Location = new System.Drawing.Point(3, 92);
            this.lblLatLabel.Name = "lblLatLabel";
            this.lblLatLabel.Size = new System.Drawing.Size(100, 20);
            this.lblLatLabel.Text = "Latitude:";
            // 
            // lblLongLabel
            // 
            this.lblLongLabel.Location = new System.Drawing.Point(3, 112);
            this.lblLongLabel.Name = "lblLongLabel";
            this.lblLongLabel.Size = new System.Drawing.Size(100, 20);
            this.lblLongLabel.Text = "Longitude:"; 
            // 
            // lblHeadingLabel
            // 
            this.lblHeadingLabel.Location = new System.Drawing.Point(3, 152);
            this.lblHeadingLabel.Name = "lblHeadingLabel";
            this.lblHeadingLabel.Size = new System.Drawing.Size(100, 20);
            this.lblHeadingLabel.Text = "Heading:";
            // 
            // lblAltitudeLabel
            // 
            this.lblAltitudeLabel.Location = new System.Drawing.Point(3, 132);
            this.lblAltitudeLabel.Name = "lblAltitudeLabel";
            this.lblAltitudeLabel.Size = new System.Drawing.Size(100, 20);
            this.lblAltitudeLabel.Text = "Altitude:"; 
            // 
            // lblSpeedLabel
            // 
            this.lblSpeedLabel.Location = new System.Drawing.Point(3, 172);
            this.lblSpeedLabel.Name = "lblSpeedLabel";
            this.lblSpeedLabel.Size = new System.Drawing.Size(100, 20);
            this.lblSpeedLabel.Text = "Speed:"; 
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(109, 32);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(128, 20);
            this.lblPort.Text = "-";
            // 
            // lblSatellites
            // 
            this.lblSatellites.Location = new System.Drawing.Point(109, 52);
            this.lblSatellites.Name = "lblSatellites";
            this.lblSatellites.Size = new System.Drawing.Size(128, 20);
            this.lblSatellites.Text = "-"; 
            // 
            // lblFix
            // 
            this.lblFix.Location = new System.Drawing.Point(109, 72);
            this.lblFix.Name = "lblFix";
            this.lblFix.Size = new System.Drawing.Size(128, 20);
            this.lblFix.Text = "-"; 
            // 
            // lblLatitude
            // 
            this.lblLatitude.Location = new System.Drawing.Point(109, 92);
            this.lblLatitude.Name = "lblLatitude";
            this.lblLatitude.Size = new System.Drawing.Size(128, 20);
            this.lblLatitude.Text = "-"; 
            // 
            // lblLongitude
            // 
            this.lblLongitude.Location = new System.Drawing.Point(109, 112);
            this.lblLongitude.Name = "lblLongitude";
            this.lblLongitude.Size = new System.Drawing.Size(128, 20);
            this.lblLongitude.Text = "-";
            // 
            // lblAltitude
            // 
            this.lblAltitude.Location = new System.Drawing.Point(109, 132);
            this.lblAltitude.Name = "lblAltitude";
            this.lblAltitude.Size = new System.Drawing.Size(128, 20);
            this.lblAltitude.Text = "-"; 
            // 
            // lblHeading
            // 
            this.lblHeading.Location = new System.Drawing.Point(109, 152);
            this.lblHeading.Name = "lblHeading";
            this.lblHeading.Size = new System.Drawing.Size(128, 20);
            this.lblHeading.Text = "-";
            // 
            // lblSpeed
            // 
            this.lblSpeed.Location = new System.Drawing.Point(109, 172);
            this.lblSpeed.Name = "lblSpeed";
            this.lblSpeed.Size = new System.Drawing.Size(128, 20);
            this.lblSpeed.Text = "-";
            // 
            // frmGpsData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.lblSpeed);
            this.Controls.Add(this.lblHeading);
            this.Controls.Add(this.lblAltitude);
            this.Controls.Add(this.lblLongitude);
            this.Controls.Add(this.lblLatitude);
            this.Controls.Add(this.lblFix);
            this.Controls.Add(this.lblSatellites);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.lblSpeedLabel);
            this.Controls.Add(this.lblAltitudeLabel);
            this.Controls.Add(this.lblHeadingLabel);
            this.Controls.Add(this.lblLongLabel);
            this.Controls.Add(this.lblLatLabel);
            this.Controls.Add(this.lblFixLabel);
            this.Controls.Add(this.lblSatelliteLabel);
            this.Controls.Add(this.lblPortLabel);
            this.Controls.Add(this.lblTitle);
            this.Menu = this.mnuMain;
            this.Name = "frmGpsData";
            this.ResumeLayout(false);

        }
        #endregion

        public frmGpsData()
        {
            // InitializeComponent must run first so that lblPort exists before the saved port is
            // written into it.
            InitializeComponent();

            // Fill in the port if it is available in the app settings
            try
            {
                // With no saved port, the label keeps its "-" placeholder.
                if (!String.IsNullOrEmpty(AppSettings.GpsPort))
                {
                    this.lblPort.Text = AppSettings.GpsPort;
                }

                // Fill in the title
                this.Text = Program.Name;
            }
            catch (Exception ex)
            {
                // A failure reading the settings or the program name is only reported, and the
                // form is still constructed.
                Program.ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Displays the gps data form and returns back the dialog
        /// result and whether or not the GPS was re-initialized
        /// </summary>
        public DialogResult ShowDialog(out bool gpsReInit)
        {
            // Blocks until the form closes, so the flag read next includes anything done from the
            // menu; it is cleared first, so it tells only of a receiver created on this visit.
            this.mGpsReInit = false;
            this.ShowDialog();
            gpsReInit = this.mGpsReInit;
            return DialogResult.None;
        }

        /// <summary>
        /// Displays velocity updates
        /// </summary>
        /// <param name="velocity">Current velocity of GPS device</param>
        private void Gps_VelocityChanged(Velocity velocity)
        {
            // When called off the UI thread, the same method is passed to Invoke with the original
            // argument. Invoke blocks until the UI thread runs it, and that second call takes the
            // else branch.
            if (this.InvokeRequired)
            {
                try
                {
                    VelocityChangedHandler velocityHandler = new VelocityChangedHandler(Gps_VelocityChanged);
                    // Invoke on a closed or disposed form throws InvalidOperationException (or
                    // ObjectDisposedException, one of its kind); that update is dropped.
                    this.Invoke(velocityHandler, new object[] { velocity });
                }
                catch (InvalidOperationException)
                {
                    // do nothing, the form is closed or the program exited prematurely
                }
            }
            else
            {
                // Velocity
                if (AppSettings.UnitSystem == UnitSystem.English)
                {
                    // Decimal.Round with 0 places uses banker's rounding: 37.6 shows as "38 mph",
                    // but 2.5 shows as "2 mph".
                    lblSpeed.Text = Decimal.Round(velocity.MPH, 0).ToString() + " mph";
                }
                else
                {
                    lblSpeed.Text = Decimal.Round(velocity.KPH, 0).ToString() + " kph";
                }
                // Shows the numeric angle with a degree sign, followed by the Direction value's
                // text in parentheses.
                lblHeading.Text = velocity.Angle.ToString() + "° (" + velocity.Direction.ToString() + ")";


            }
        }

        /// <summary>
        /// Displays position updates
        /// </summary>
        /// <param name="position">Current position of GPS device</param>
        private void Gps_PositionChanged(Position position)
        {
            // Same marshalling pattern as the velocity handler. The update is dropped if the form
            // can no longer be invoked.
            if (this.InvokeRequired)
            {
                try
                {
                    PositionChangedHandler positionHandler = new PositionChangedHandler(Gps_PositionChanged);
                    this.Invoke(positionHandler, new object[] { position });
                }
                catch (InvalidOperationException)
                {
                    // do nothing, the form is closed or the program exited prematurely
                }
            }
            else
            {
                lblSatellites.Text = position.Satellites.ToString();
                // Built from the coordinate's parts: Degrees 47 and Minutes 36.5 give "47° 36.5' "
                // followed by the Direction text.
                lblLatitude.Text = position.Latitude.Degrees.ToString() + "° " + 
                                  position.Latitude.Minutes.ToString() + "' " + 
                                  position.Latitude.Direction.ToString();
                lblLongitude.Text = position.Longitude.Degrees.ToString() + "° " + 
                                    position.Longitude.Minutes.ToString() + "' " +
                                    position.Longitude.Direction.ToString();
                lblFix.Text = position.FixQualityString;

                // The unit is read from AppSettings on every update, so a unit change made in
                // Settings appears with the next position.
                if (AppSettings.UnitSystem == UnitSystem.English)
                {
                    lblAltitude.Text = position.Altitude.Feet.ToString() + " ft";
                }
                else
                {
                    lblAltitude.Text = position.Altitude.Meters.ToString() + " m";
                }
            }
        }

        /// <summary>
        /// Starts or stops listening to GPS data
        /// </summary>
        private void mnuMain_StartStop_Click(object sender, EventArgs e)
        {
            // Tracks whether Program.Gps is usable. Only then does the start/stop step run.
            bool success = true;

            try
            {
                // Check that port and baud rate were chosen in settings
                if (String.IsNullOrEmpty(AppSettings.GpsPort))
                {
                    // Returns before any GPS call, so the menu item stays enabled and unchanged.
                    Program.ShowError("", "You must select a COM port before starting the GPS.");
                    return;
                }
                // Zero or a negative baud rate is treated as not chosen.
                if (AppSettings.GpsBaudRate <= 0)
                {
                    Program.ShowError("", "You must select a baud rate before starting the GPS.");
                    return;
                }

                // Create a GPSDevice object if one doesn't exist
                // This can occur if there was no port/baud rate at program init
                if (Program.Gps == null)
                {
                    // InitGps's result gates the toggle below. This form subscribes its handlers
                    // only here, so it receives events only from a receiver it created itself.
                    success = Program.InitGps(false);
                    this.subscribeToEvents();
                    this.mGpsReInit = true;
                }
                else
                {
                    success = true;
                }

                if (success)
                {
                    try
                    {
                        // Disable until GpsStarted/Stopped event
                        // signifies it's ready
                        mnuMain_StartStop.Enabled = false;

                        // Running switches to stop. Every other state starts the device with the
                        // saved port and baud rate.
                        if (Program.Gps.GpsState == DeviceState.Running)
                        {
                            // If started, stop it
                            Program.Gps.StopGps();
                        }
                        else
                        {
                            // If stopped, start it
                            Program.Gps.StartGps(AppSettings.GpsPort, AppSettings.GpsBaudRate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Destroy if GPS startup failed
                        Program.Gps = null;
                        // Program.Gps is cleared, so the next click goes through InitGps and
                        // subscribes again. The menu is reset here because no started or stopped
                        // event will follow.
                        mnuMain_StartStop.Text = "Start";
                        mnuMain_StartStop.Enabled = true;
                        Program.ShowError("Error", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
               // The outer catch covers the settings reads and failures in InitGps or
               // subscribeToEvents.
               Program.ShowError("Error", ex.Message);
            }
        }

        private void mnuMainSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // The options dialog is modal, so the port label is refreshed only after it
                // closes. Clearing the port in Settings leaves the old text showing.
                Program.Options.ShowDialog(OptionsTab.GPS);
                if (!String.IsNullOrEmpty(AppSettings.GpsPort))
                {
                    this.lblPort.Text = AppSettings.GpsPort;
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Subscribes all of the GPS events for the GPS module
        /// </summary>
        private void subscribeToEvents()
        {
            // Each call adds another handler, so subscribing the same receiver twice would deliver
            // every event twice. Errors go to Program's handler rather than to this form.
            Program.Gps.GpsStarted += new GenericHandler(Gps_GpsStarted);
            Program.Gps.GpsStopped += new GenericHandler(Gps_GpsStopped);
            Program.Gps.PositionChanged += new PositionChangedHandler(Gps_PositionChanged);
            Program.Gps.VelocityChanged += new VelocityChangedHandler(Gps_VelocityChanged);
            Program.Gps.OnGpsError += new GpsErrorHandler(Program.Gps_OnGpsError);
        }

        private void Gps_GpsStarted()
        {
            // GenericHandler takes no arguments, so Invoke is called without an argument array.
            if (this.InvokeRequired)
            {
                try
                {
                    GenericHandler d = new GenericHandler(Gps_GpsStarted);
                    this.Invoke(d);
                }
                catch (InvalidOperationException)
                {
                    // do nothing, the form is closed or the program exited prematurely
                }
            }
            else
            {
                // Re-enables the item disabled by the click handler. The text "Stop" matches the
                // Running branch the next click will take.
                mnuMain_StartStop.Enabled = true;
                mnuMain_StartStop.Text = "Stop";
            }
        }

        private void Gps_GpsStopped()
        {
            if (this.InvokeRequired)
            {
                try
                {
                    GenericHandler d = new GenericHandler(Gps_GpsStopped);
                    this.Invoke(d);
                }
                catch (InvalidOperationException)
                {
                    // do nothing, the form is closed or the program exited prematurely
                }
            }
            else
            {
                // Clear text boxes and re-evaluate the menu
                lblSatellites.Text = "-";
                lblFix.Text = "-";
                lblHeading.Text = "-";
                lblSpeed.Text = "-";

                mnuMain_StartStop.Enabled = true;
                // Back to "Start", so the next click takes the start branch.
                mnuMain_StartStop.Text = "Start";
            }
        }
    }
}
