// Stand-in for the browser engine and the Virtual Earth map control behind the map maker's
// map.htm, which this machine lacks (Mono's WebBrowser has no engine). It starts the map maker
// through its own Program.Main and makes the calls that map.htm makes through window.external,
// on the UI thread, from lines typed on standard input:
//   center LAT LON ZOOM                 -> frmMap.SetCenterCoords, as the page's ReportView
//   route DISTANCE TIME, then rows lat|lon|distance|text ended by an empty line
//                                       -> frmMap.RouteLoaded, as the page's RouteLoaded
// Usage: mono MapPage.exe (with map.htm and template/*.sql beside it, as beside MapMaker.exe)
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using MapMaker;

namespace MapPage
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Thread pageThread = new Thread(readPage);
            pageThread.IsBackground = true;
            pageThread.Start();
            typeof(MapMaker.Program).Assembly.EntryPoint.Invoke(null, null);
        }

        private static void readPage()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 4 && words[0] == "center")
                {
                    call(delegate(frmMap map) { map.SetCenterCoords(words[1], words[2], words[3]); });
                }
                else if (words.Length == 3 && words[0] == "route")
                {
                    List<string> rows = new List<string>();
                    while (!string.IsNullOrEmpty(line = Console.ReadLine()))
                        rows.Add(line);
                    string directions = string.Join("\r\n", rows.ToArray());
                    call(delegate(frmMap map) { map.RouteLoaded(words[1], words[2], directions); });
                }
                else if (words.Length > 0)
                {
                    Console.Error.WriteLine("Lines: center LAT LON ZOOM | route DISTANCE TIME, rows lat|lon|distance|text, an empty line");
                }
            }
        }

        private delegate void PageCall(frmMap map);

        /// <summary>
        /// Runs the call on the map window's thread once the map maker's main window, the first
        /// form it opens, has shown the map window.
        /// </summary>
        private static void call(PageCall pageCall)
        {
            frmMain main = null;
            while (main == null || main.MapForm == null || !main.IsHandleCreated)
            {
                Thread.Sleep(100);
                if (Application.OpenForms.Count > 0)
                    main = Application.OpenForms[0] as frmMain;
            }
            try
            {
                main.Invoke((MethodInvoker)delegate { pageCall(main.MapForm); });
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error.Message);
            }
        }
    }
}
