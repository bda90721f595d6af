/*
 * Parses GGA sentences into one Position object that it keeps and updates in place. Each Update
 * strips the prefix, splits the rest on commas, and writes time, latitude, longitude, fix quality,
 * satellite count and altitude into that object. An empty field leaves the earlier value
 * untouched, so the Position keeps its last known readings. Decimals are parsed with the invariant
 * culture, so a dot is read as the decimal mark whatever the system culture.
 */
namespace ZendeTra.GPS.NMEA
{
   using System;
   using System.Globalization;

   /// <summary>
   /// Represents the GPGGA message string as a NMEA structure.
   /// </summary>
   internal struct GPGGA // GPS Sentence: Position and elevation.
   {
      // Define start of string constant.
      internal const String PREFIX = "$GPGGA,";
      /// <summary>
      /// A reference field, so every copy of this struct points at the same Position, and an Update
      /// through one copy is seen through all of them.
      /// </summary>
      private Position mPosition;
      private String[] mGgaParams;
      /// <summary>
      /// The last parsed parts, kept between calls; each one is overwritten only when its field is
      /// present.
      /// </summary>
      private Int32 mLongitudeDegrees, mLatitudeDegrees;
      private Decimal mLongitudeMinutes, mLatitudeMinutes;
      private LongitudeDirection mLongitudeDirection;
      private LatitudeDirection mLatitudeDirection;
      // Create a blank structure.
      internal static GPGGA Empty = new GPGGA( string.Empty );

      // Parameterized constructor. Default.
      internal GPGGA( string ggaString )
      {
         mPosition = new Position();
         mLongitudeDegrees = mLatitudeDegrees = 0;
         mLongitudeMinutes = mLatitudeMinutes = 0.0M;
         mLongitudeDirection = LongitudeDirection.E;
         mLatitudeDirection = LatitudeDirection.N;
         mGgaParams = null;

         if ( !string.IsNullOrEmpty( ggaString ) )
            this.Update( ggaString );
         else
            mPosition = new Position(); // Reset position for new satellite search.
      }

      internal Position Position
      {
         get { return mPosition;}
      }

      internal void Update( string ggaString )
      {
         // Once the prefix is removed, index 0 is the time, 1 and 2 are latitude and hemisphere, 3
         // and 4 are longitude and direction, 5 is fix quality, 6 is satellite count and 8 is
         // altitude in meters; index 7 is not read. The time hhmmss is rewritten as hh:mm:ss
         // before parsing, so DateTime.Parse supplies the current date.
         if ( !string.IsNullOrEmpty( ggaString ) )
         {
            // Split string into NMEA parameters by ',' char.
            mGgaParams = ggaString.Remove( 0 , PREFIX.Length ).Split( ',' );

            // Get precise GPS/satellite time.
            if ( !String.IsNullOrEmpty( mGgaParams[ 0 ] ) )
               mPosition.FixTime = DateTime.Parse( mGgaParams[ 0 ].Substring( 0 , 2 ) + ":" +
                                                   mGgaParams[ 0 ].Substring( 2 , 2 ) + ":" +
                                                   mGgaParams[ 0 ].Substring( 4 , 2 ) );

            // Get Latitude/parse.
            if ( !String.IsNullOrEmpty( mGgaParams[ 1 ] ) )
            {
               // Latitude is ddmm.mmmm, so "4807.038" gives 48 degrees and 7.038 minutes.
               mLatitudeDegrees = Int32.Parse( mGgaParams[ 1 ].Substring( 0 , 2 ) );
               mLatitudeMinutes = Decimal.Parse( mGgaParams[ 1 ].Substring( 2 , mGgaParams[ 1 ].Length - 2 ) , CultureInfo.InvariantCulture );
               // Any value other than "S", including an empty field, counts as north.
               if ( mGgaParams[ 2 ].Equals( "S" ) )
                  mLatitudeDirection = LatitudeDirection.S;
               else
                  mLatitudeDirection = LatitudeDirection.N;

               mPosition.Latitude.Update( mLatitudeDegrees , mLatitudeMinutes , mLatitudeDirection );
            }
            // Get Longitude/parse.
            if ( !String.IsNullOrEmpty( mGgaParams[ 3 ] ) )
            {
               // Longitude has three degree digits, so "01131.000" gives 11 degrees and 31.000
               // minutes.
               mLongitudeDegrees = Int32.Parse( mGgaParams[ 3 ].Substring( 0 , 3 ) );
               mLongitudeMinutes = Decimal.Parse( mGgaParams[ 3 ].Substring( 3 , mGgaParams[ 3 ].Length - 3 ) , CultureInfo.InvariantCulture );
               // Any value other than "W", including an empty field, counts as east.
               if ( mGgaParams[ 4 ].Equals( "W" ) )
                  mLongitudeDirection = LongitudeDirection.W;
               else
                  mLongitudeDirection = LongitudeDirection.E;
               
               mPosition.Longitude.Update( mLongitudeDegrees , mLongitudeMinutes , mLongitudeDirection );
            }

            // Get Lock/Fix status.
            if ( !String.IsNullOrEmpty( mGgaParams[ 5 ] ) )
               mPosition.Fix = ( FixQuality ) Int32.Parse( mGgaParams[ 5 ] );

            // Get Satellite count.
            if ( !String.IsNullOrEmpty( mGgaParams[ 6 ] ) )
               mPosition.SatelliteCount = Int32.Parse( mGgaParams[ 6 ] );

            // Get Altitude in meters.
            if ( !String.IsNullOrEmpty( mGgaParams[ 8 ] ) )
               mPosition.Altitude.Update( Decimal.Parse( mGgaParams[ 8 ] , CultureInfo.InvariantCulture ) );
         }
      }
   }
}
