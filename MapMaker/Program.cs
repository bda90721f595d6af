using System;
using System.Threading;
using System.Windows.Forms;
using MapMaker.VirtualEarth;

namespace MapMaker
{
    /// <summary>
    /// Entry point, and the threads and tile access that the download, the packaging and the
    /// progress dialog's Cancel share.
    /// </summary>
    public static class Program
    {
        public static Thread WorkerThread;
        public static Thread PrimaryDownloadWorker;
        public static Thread SecondaryDownloadWorker;
        public static VirtualEarthTileAccess TileAccess;

        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
