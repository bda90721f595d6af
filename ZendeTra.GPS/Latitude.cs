/*
 * Stores a latitude as the degrees, decimal minutes and hemisphere read from a GGA sentence. It
 * precomputes a signed decimal-degree Coordinate in which south is negative. The constructor and
 * Update use the same formula, so a value built either way reads the same.
 */
using System;

namespace ZendeTra.GPS
{
   /// <summary>
   /// Provides access for obtaining the Latitude coordinate and its direction.
   /// </summary>
   public class Latitude
   {
      private decimal mCoordinate;
      private LatitudeDirection mDirection;
      private Int32 mDegrees;
      private Decimal mMinutes;
      
      internal Latitude( Int32 degrees , Decimal minutes , LatitudeDirection direction )
      {
         mDegrees = degrees;
         mMinutes = minutes;

         // Example: 33 degrees 30 minutes S gives -(33 + 30/60) = -33.5, and the same reading
         // marked N gives 33.5.
         if ( direction == LatitudeDirection.S )
            mCoordinate = 0.0M - ( degrees + minutes / 60 );
         else
            mCoordinate = degrees + minutes / 60;

         mDirection = direction;
      }

      public Decimal Coordinate
      {
         get { return mCoordinate; }
      }

      public LatitudeDirection Direction
      {
         get { return mDirection; }
      }

      public Int32 Degrees
      {
         get { return mDegrees; }
      }

      public Decimal Minutes
      {
         get { return mMinutes; }
      }

      internal void Update( Int32 degrees, Decimal minutes , LatitudeDirection direction )
      {
         mDegrees = degrees;
         mMinutes = minutes;

         if ( direction == LatitudeDirection.S )
            mCoordinate = 0.0M - ( degrees + minutes / 60 );
         else
            mCoordinate = degrees + minutes / 60;

         mDirection = direction;
      }
   }
}
