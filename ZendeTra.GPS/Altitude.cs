/*
 * Holds an altitude in meters, which the GGA parser sets through Update, and reports it as whole
 * meters or whole feet.
 */
using System;

namespace ZendeTra.GPS
{
   /// <summary>
   /// Provides access for obtaining altitude.
   /// </summary>
   public class Altitude
   {
      decimal mDistance;

      internal Altitude( Decimal distanceInMeters )
      {
         mDistance = distanceInMeters;
      }

      public Int32 Feet
      {
         // Converts before rounding, so 100 m becomes 328.08399 ft and reads as 328.
         get { return Convert.ToInt32( Conversion.MetersToFeet( mDistance ) ); }
      }

      public Int32 Meters
      {
         // Convert.ToInt32 rounds halves to even, so 12.5 m reads as 12 and 13.5 m as 14.
         get { return Convert.ToInt32( mDistance ); }
      }

      internal void Update( Decimal distanceInMeters )
      {
         mDistance = distanceInMeters;
      }
   }
}
