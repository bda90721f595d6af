// Stand-in for the handheld's Microsoft.WindowsCE.Forms.SystemSettings: the desktop has no device
// screen to rotate, so the orientation is a plain value that starts at Angle0 and changes only when
// it is set. It is typed System.Windows.Forms.ScreenOrientation, which net48 already has.
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// The device's screen settings.
    /// </summary>
    public static class SystemSettings
    {
        private static ScreenOrientation mScreenOrientation = ScreenOrientation.Angle0;

        /// <summary>
        /// Current rotation of the screen.
        /// </summary>
        public static ScreenOrientation ScreenOrientation
        {
            get { return mScreenOrientation; }
            set { mScreenOrientation = value; }
        }
    }
}
