/*
 * Holds the application's shared state in static fields: the sorted serial-port names, the GPS
 * reader, the open map and one lazily created instance of each dialog. Main lists the ports and
 * runs the viewer as the main window until it closes. It then saves the settings and the state,
 * reporting any failure in a message box. InitGps builds the GPS reader from the configured port
 * and baud rate, or with no arguments when either setting is missing.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using ZendeTra.Map;
using ZendeTra.GPS;

namespace ZendeTra.UI
{
    public static class Program
    {
        //-------------------------------------------------------
        // PRIVATE CONSTANTS AND VARIABLES
        //-------------------------------------------------------
        private static frmOptions mOptions = null;
        private static frmViewer mMapViewer = null;
        private static frmGpsData mGpsInfo = null;
        private static frmAbout mAbout = null;

        private static string mAppName = "Griffin Navigator";
        /// <summary>
        /// Computed once when the class is first used, from the folder of the running assembly.
        /// </summary>
        private static string mAppPath =
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static string[] SerialPorts = null;
        /// <summary>
        /// Stays null until InitGps builds a reader.
        /// </summary>
        public static GpsData Gps = null;
        /// <summary>
        /// Stays null until the viewer opens its first map.
        /// </summary>
        public static ZendeTra.Map.Map Map = null;

        //-------------------------------------------------------
        // ENTRY POINT
        //-------------------------------------------------------

        [MTAThread]
        static void Main()
        {
            SerialPorts = SerialPort.GetPortNames();
            // Default string ordering compares character by character, so "COM10" sorts before
            // "COM2".
            Array.Sort(SerialPorts);
            // Blocks until the viewer form closes; the saves below run only after that.
            System.Windows.Forms.Application.Run(new frmViewer());

            // Save the application settings when the program ends
            try
            {
                // The settings are saved before the state, so an exception here skips
                // AppState.Save as well.
                AppSettings.Save();
                AppState.Save();
            }
            catch (Exception ex)
            {
                ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Shows only the message text; the exception object is not displayed.
        /// </summary>
        public static void Gps_OnGpsError(Exception ex, string message)
        {
            Program.ShowError("Error", message);
        }

        #region Properties

        public static string Name { get { return mAppName; } }
        public static string AppPath { get { return mAppPath; } }

        /// <summary>
        /// Gets an instance of the Program Options Editor.
        /// </summary>
        public static frmOptions Options
        {
            // Each dialog getter here creates its form on first access and returns that same
            // instance afterwards.
            get
            {
                if (mOptions == null)
                {
                    mOptions = new frmOptions();
                }
                return mOptions;
            }
        }

        public static frmViewer MapViewer
        {
            get 
            {
                if (mMapViewer == null)
                {
                    mMapViewer = new frmViewer();
                }
                return mMapViewer;
            }
        }

        public static frmGpsData GpsInfo
        {
            get
            {
                if (mGpsInfo == null)
                {
                    mGpsInfo = new frmGpsData();
                }
                return mGpsInfo;
            }
        }

        public static frmAbout About
        {
            get
            {
                if (mAbout == null)
                {
                    mAbout = new frmAbout();
                }
                return mAbout;
            }
        }

        #endregion

        public static void ShowError(string title, string message)
        {
            // A single OK button with the exclamation icon.
            System.Windows.Forms.MessageBox.Show(message, title,
                                 System.Windows.Forms.MessageBoxButtons.OK,
                                 System.Windows.Forms.MessageBoxIcon.Exclamation,
                                 System.Windows.Forms.MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Without forceInit, an existing reader is kept and true is returned. With a port and a
        /// baud rate above zero, for example "COM3" at 4800, a reader is built on that port. If the
        /// port is empty or the rate is 0 or less, the parameterless reader is built. Any exception
        /// while building returns false.
        /// </summary>
        public static bool InitGps(bool forceInit)
        {
            try
            {
                if (!forceInit && Gps != null)
                    return true;
                if (!string.IsNullOrEmpty(AppSettings.GpsPort) &&
                    AppSettings.GpsBaudRate > 0)
                {
                    if (forceInit || Gps == null)
                    {
                        Gps = new GpsData(AppSettings.GpsPort, AppSettings.GpsBaudRate);
                        return true;
                    }
                }
                else if (string.IsNullOrEmpty(AppSettings.GpsPort) ||
                         AppSettings.GpsBaudRate <= 0)
                {
                    Gps = new GpsData();
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
