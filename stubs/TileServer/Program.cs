// Stand-in for Virtual Earth's tile servers, which can't be reached here. A small HTTP server on
// 127.0.0.1 that the map maker reaches through the standard http_proxy setting, so its tile URLs
// ("http://r1.ortho.tiles.virtualearth.net/tiles/r0231.png?g=60") arrive here unchanged. The type
// letter (r, a or h) and the quadkey give the tile's level, x and y, and the answer is a 256 x 256
// tile that shows them: PNG for .png, JPEG for .jpg. Anything else gets 404.
// Usage: mono TileServer.exe <port>
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TileServer
{
    public static class Program
    {
        private static object drawLock = new object();

        static void Main(string[] args)
        {
            TcpListener listener = Start(int.Parse(args[0]));
            Console.WriteLine("Serving tiles on " + listener.LocalEndpoint);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port (0 for any free one) and answers on pool threads.
        /// </summary>
        public static TcpListener Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread acceptThread = new Thread(delegate()
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(delegate { serve(client); });
                }
            });
            acceptThread.IsBackground = true;
            acceptThread.Start();
            return listener;
        }

        private static void serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                    // headers are not needed
                }

                string contentType = null;
                byte[] body = requestLine.Length > 1 && requestLine[0] == "GET" ? DrawTile(requestLine[1], out contentType) : null;
                string head = body == null
                    ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                    : "HTTP/1.1 200 OK\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                if (body != null)
                    stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// Draws the tile that a URL such as ".../tiles/r0231.png?g=60" names, or returns null when
        /// the URL names no tile.
        /// </summary>
        public static byte[] DrawTile(string url, out string contentType)
        {
            contentType = null;
            Match match = Regex.Match(url, @"/tiles/([rah])([0-3]+)\.(png|jpg)(\?|$)");
            if (!match.Success)
                return null;

            string type = match.Groups[1].Value;
            string quadKey = match.Groups[2].Value;
            int x = 0;
            int y = 0;
            // Each digit halves the tile: bit 1 picks the right half, bit 2 the lower half.
            foreach (char digit in quadKey)
            {
                x = x * 2 + ((digit - '0') & 1);
                y = y * 2 + ((digit - '0') >> 1);
            }

            Color background = type == "r" ? Color.Beige : type == "a" ? Color.DarkOliveGreen : Color.CadetBlue;
            ImageFormat format = match.Groups[3].Value == "png" ? ImageFormat.Png : ImageFormat.Jpeg;
            contentType = format == ImageFormat.Png ? "image/png" : "image/jpeg";

            lock (drawLock)
            {
                using (Bitmap tile = new Bitmap(256, 256))
                using (Graphics g = Graphics.FromImage(tile))
                using (Font font = new Font(FontFamily.GenericSansSerif, 16))
                {
                    g.Clear(background);
                    g.DrawRectangle(Pens.Gray, 0, 0, 255, 255);
                    g.DrawString(type + " level " + quadKey.Length + "\nx " + x + "\ny " + y, font, Brushes.Black, 10, 10);
                    MemoryStream image = new MemoryStream();
                    tile.Save(image, format);
                    return image.ToArray();
                }
            }
        }
    }
}
