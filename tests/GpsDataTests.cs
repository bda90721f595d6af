/*
 * Feeds NMEA sentences into a GpsData by calling, through reflection, the private handler its
 * serial port would call. It then checks the Position and Velocity objects built from them and the
 * events that hand those objects on. GGA sentences fill position, fix and altitude, and VTG
 * sentences fill speed and heading. One run switches the thread to a culture whose decimal mark is
 * a comma. The theory cases pin where the compass names change on both sides of north.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Xunit;
using ZendeTra.GPS;

namespace ZendeTra.Tests
{
    /// <summary>
    /// Sentences go in where GpsData takes them from its serial port.
    /// </summary>
    public class GpsDataTests
    {
        /// <summary>
        /// GetMethod looks the handler up by its exact name and Invoke passes one string, so
        /// renaming the handler or changing its parameters makes every test fail here rather than
        /// at an assertion.
        /// </summary>
        private static void receive(GpsData gps, string sentence)
        {
            typeof(GpsData).GetMethod("mSerialPort_DataReceived", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(gps, new object[] { sentence });
        }

        [Fact]
        public void GgaSentenceGivesPosition()
        {
            GpsData gps = new GpsData();
            Position changed = null;
            gps.PositionChanged += delegate(Position p) { changed = p; };

            receive(gps, "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47");

            Assert.Same(gps.Position, changed);
            // 4807.038 splits into 48 degrees and 7.038 minutes, and 48 + 7.038 / 60 = 48.1173;
            // the longitude's 11 + 31 / 60 repeats without end, hence the 10-place comparison
            // below.
            Assert.Equal(48, changed.Latitude.Degrees);
            Assert.Equal(7.038M, changed.Latitude.Minutes);
            Assert.Equal(LatitudeDirection.N, changed.Latitude.Direction);
            Assert.Equal(48.1173M, changed.Latitude.Coordinate);
            Assert.Equal(11, changed.Longitude.Degrees);
            Assert.Equal(11.5166666666666666666666667M, changed.Longitude.Coordinate, 10);
            Assert.Equal(FixQuality.GPS, changed.FixQuality);
            Assert.Equal("GPS Fix", changed.FixQualityString);
            Assert.Equal(8, changed.Satellites);
            // 545.4 m is asserted as 545 whole metres and 1789 feet, since 545.4 × 3.2808 ≈
            // 1789.3.
            Assert.Equal(545, changed.Altitude.Meters);
            Assert.Equal(1789, changed.Altitude.Feet);
            Assert.Equal(new TimeSpan(12, 35, 19), changed.FixDateTime.TimeOfDay);

            // South and West make the coordinates negative.
            receive(gps, "$GPGGA,000001,3351.000,S,15112.000,W,2,05,1.1,10.0,M,,M,,*47");
            Assert.Equal(-33.85M, gps.Position.Latitude.Coordinate);
            Assert.Equal(LongitudeDirection.W, gps.Position.Longitude.Direction);
            Assert.Equal(-151.2M, gps.Position.Longitude.Coordinate);
            Assert.Equal("Differential GPS Fix", gps.Position.FixQualityString);

            // Fix quality 0 with empty dilution and altitude fields must still be read.
            receive(gps, "$GPGGA,000002,3351.000,S,15112.000,W,0,00,,,M,,M,,*47");
            Assert.Equal("No Fix", gps.Position.FixQualityString);

            // NMEA's decimal point is read as such where the host's decimal mark is a comma.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // In de-DE a '.' groups thousands, so reading "4807.038" by the thread's culture would
            // give another number; restoring the culture in finally keeps later tests on this
            // thread out of de-DE.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                receive(gps, "$GPGGA,123519,4807.038,N,01131.500,E,1,08,0.9,545.4,M,46.9,M,,*47");
                Assert.Equal(7.038M, gps.Position.Latitude.Minutes);
                Assert.Equal(31.5M, gps.Position.Longitude.Minutes);
                Assert.Equal(545, gps.Position.Altitude.Meters);
                receive(gps, "$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48");
                Assert.Equal(10.186M, gps.Velocity.KPH);
                Assert.Equal(55, gps.Velocity.Angle);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void VtgSentenceGivesVelocity()
        {
            GpsData gps = new GpsData();
            Velocity changed = null;
            gps.VelocityChanged += delegate(Velocity v) { changed = v; };

            receive(gps, "$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48");

            Assert.Same(gps.Velocity, changed);
            // 10.186 is 5.5 knots × 1.852, not the 010.2 given in the K field, and 054.7 shows up
            // as an Angle of 55.
            Assert.Equal(10.186M, changed.KPH);
            Assert.Equal(6.329286975M, changed.MPH);
            Assert.Equal(55, changed.Angle);
            Assert.Equal(VelocityDirection.NE, changed.Direction);
        }

        [Theory]
        [InlineData("348.4", VelocityDirection.NNW)]
        [InlineData("348.6", VelocityDirection.N)]
        [InlineData("011.0", VelocityDirection.N)]
        [InlineData("012.0", VelocityDirection.NNE)]
        public void CompassSectorsWrapThroughNorth(string angle, VelocityDirection direction)
        {
            GpsData gps = new GpsData();

            // Only the true-track angle changes between cases; both speed fields stay the same.
            receive(gps, "$GPVTG," + angle + ",T,,M,001.0,N,001.9,K*48");

            Assert.Equal(direction, gps.Velocity.Direction);
        }
    }
}
