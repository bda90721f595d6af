/*
 * Stores a longitude as degrees, decimal minutes and an east or west direction, along with a
 * signed decimal-degree Coordinate in which west is negative. The constructor passes its arguments
 * to Update, which sets every field.
 */
using System;

namespace ZendeTra.GPS
{
   /// <summary>
   /// Provides access for obtaining the Longitude coordinate and its direction.
   /// </summary>
   public class Longitude
   {
      private decimal mCoordinate;
      private LongitudeDirection mDirection;
      private Int32 mDegrees;
      private Decimal mMinutes;

      internal Longitude( Int32 degrees , Decimal minutes , LongitudeDirection direction )
      {
         mDegrees = degrees;
         mMinutes = minutes;
         Update( degrees , minutes , direction );
      }

      public Decimal Coordinate
      {
         get { return mCoordinate; }
      }

      public LongitudeDirection Direction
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

      internal void Update( Int32 degrees , Decimal minutes , LongitudeDirection direction )
      {
         mDegrees = degrees;
         mMinutes = minutes;

         // Example: 122 degrees 15 minutes W gives -(122 + 15/60) = -122.25, and any direction
         // other than W gives a positive value.
         if ( direction == LongitudeDirection.W )
            mCoordinate = 0.0M - ( degrees + minutes / 60 );
         else
            mCoordinate = degrees + minutes / 60;

         mDirection = direction;
      }
   }
}
