/*
 * Groups the parts of a fix: latitude, longitude and altitude objects, plus fix quality, satellite
 * count and fix time. The GGA parser writes the three internal fields directly and updates the
 * coordinate objects in place, while callers read everything through the public properties.
 */
namespace ZendeTra.GPS
{
   using System;

   /// <summary>
   /// Provides access for obtaining position data.
   /// </summary>
   public class Position
   {
      private Longitude mLongitude;
      private Latitude mLatitude;
      private Altitude mAltitude;
      internal Int32 SatelliteCount;
      internal FixQuality Fix;
      internal DateTime FixTime;

      /// <summary>
      /// Starts at 0 degrees N, 0 degrees E and 0 m. Fix is Invalid as the enum's first member, the
      /// satellite count is zero and FixTime is the default DateTime.
      /// </summary>
      internal Position()
      {
         mLongitude = new Longitude( 0 , 0.0M , LongitudeDirection.E );
         mLatitude = new Latitude( 0 , 0.0M , LatitudeDirection.N );
         mAltitude = new Altitude( 0.0M );
      }

      internal Position( Longitude longitude , Latitude latitude )
      {
         mLongitude = longitude;
         mLatitude = latitude;
         mAltitude = new Altitude( 0.0M );
      }

      internal Position( Longitude longitude , Latitude latitude , Altitude altitude )
      {
         mLongitude = longitude;
         mLatitude = latitude;
         mAltitude = altitude;
       }

      public Longitude Longitude
      {
         get { return mLongitude; }
      }

      public Latitude Latitude
      {
         get { return mLatitude; }
      }

      public Altitude Altitude
      {
         get { return mAltitude; }
      }

      public Int32 Satellites
      {
         get { return SatelliteCount; }
      }

      public FixQuality FixQuality
      {
         get { return Fix; }
      }

      public DateTime FixDateTime
      {
         get { return FixTime; }
      }

      public String FixQualityString
      {
         get
         {
            // Only GPS, DGPS and PPS have their own text. Invalid and every other quality, such as
            // RTK or Simulation, read as "No Fix".
            switch ( Fix )
            {
               case FixQuality.GPS:
                  return "GPS Fix";
               case FixQuality.DGPS:
                  return "Differential GPS Fix";
               case FixQuality.Invalid:
                  return "No Fix";
               case FixQuality.PPS:
                  return "PPS Fix";
               default:
                  return "No Fix";
            }
         }
      }
   }
}
