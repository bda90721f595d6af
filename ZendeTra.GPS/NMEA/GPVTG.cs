using System;
using System.Globalization;

namespace ZendeTra.GPS.NMEA
{
   /// <summary>
   /// Provides access for obtaining the speed and angle of travel.
   /// </summary>
   internal struct GPVTG // GPS Sentence: Track and ground speed.
   {
      // Define start of string constant.
      internal const string PREFIX = "$GPVTG,";
      private Velocity mVelocity;
      private String[] mVtgParams;
      // Create a blank structure.
      internal static GPVTG Empty = new GPVTG( string.Empty );

      // Parameterized constructor. Default.
      internal GPVTG( string vtgString )
      {
         // Velocity is a class, so copies of this struct share one Velocity object and see each
         // other's updates.
         mVelocity = new Velocity();
         mVtgParams = null;
         this.Update( vtgString );
      }

      internal Velocity Velocity
      {
         get { return mVelocity; }
      }

      internal void Update( string vtgString )
      {
         if ( !string.IsNullOrEmpty( vtgString ) )
         {
            // A sentence with fewer than five fields throws IndexOutOfRangeException here.
            mVtgParams = vtgString.Remove( 0 , PREFIX.Length ).Split( ',' );

            // VTG fields after the prefix: index 0 is the track angle and index 4 the speed in
            // knots, so Update takes speed first, then angle.
            if ( !string.IsNullOrEmpty( mVtgParams[4] ) && !string.IsNullOrEmpty( mVtgParams[0] ) )
               mVelocity.Update( decimal.Parse( mVtgParams[4] , CultureInfo.InvariantCulture ) , decimal.Parse( mVtgParams[0] , CultureInfo.InvariantCulture ) );
         }
      }
   }
}
