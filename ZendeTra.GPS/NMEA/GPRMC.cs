/*
 * Parses RMC sentences into a Velocity that it keeps and updates in place, taking speed in knots
 * and track angle from the sentence.
 */
using System;
using System.Globalization;
using ZendeTra.GPS;

namespace ZendeTra.GPS.NMEA
{
   internal struct GPRMC // GPS Sentence: Recommended minimum navigation information
   {
      // Define start of string constant.
      internal const String PREFIX = "$GPRMC,";
      private Velocity mVelocity;
      private String[] mRmcParams;
      // Create a blank structure.
      internal static GPRMC Empty = new GPRMC( string.Empty );

      // Parameterized constructor. Default.
      internal GPRMC( string rmcString )
      {
         mVelocity = new Velocity();
         mRmcParams = null;
         // Update ignores a null or empty string, which is how Empty ends up with a zero Velocity.
         this.Update( rmcString );
      }

      internal Velocity Velocity
      {
         get { return mVelocity; }
      }

      internal void Update( string rmcString )
      {
         if ( !string.IsNullOrEmpty( rmcString ) )
         {
            // Once the prefix is removed, index 6 is speed in knots and index 7 is the track
            // angle. Both must be present, or the Velocity keeps its previous values.
            mRmcParams = rmcString.Remove( 0 , PREFIX.Length ).Split( ',' );

            if ( !string.IsNullOrEmpty( mRmcParams[6] ) && !string.IsNullOrEmpty( mRmcParams[7] ) )
               mVelocity.Update( decimal.Parse( mRmcParams[6] , CultureInfo.InvariantCulture ) , decimal.Parse( mRmcParams[7] , CultureInfo.InvariantCulture ) );
         }
      }
   }
}
