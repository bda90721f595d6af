/*
 * Holds ground speed in knots and a track angle in degrees. It converts the speed to mph or km/h
 * on each read, and maps the angle, rounded to a whole degree, onto one of sixteen compass points.
 */
using System;

namespace ZendeTra.GPS
{
   /// <summary>
   /// Provides access for obtaining velocity data.
   /// </summary>
   public class Velocity
   {
      /// <summary>
      /// Kept in knots as parsed; zero until Update is first called.
      /// </summary>
      Decimal mSpeed = 0.0M;
      Decimal mAngle = 0.0M;
      
      /// <summary>
      /// Default constructor.
      /// </summary>
      internal Velocity()
      {
         
      }

      internal Velocity( Decimal speedInKnots , Decimal angle )
      {
         mSpeed = speedInKnots;
         mAngle = angle;
      }

      public Decimal MPH
      {
         get { return Conversion.KnotsToMph( mSpeed ); }
      }

      public Decimal KPH
      {
         get { return Conversion.KnotsToKph( mSpeed ); }
      }

      public Int32 Angle
      {
         // Convert.ToInt32 rounds halves to even, so a track of 12.5 reads as 12 and 13.5 as 14.
         get { return Convert.ToInt32( mAngle ); }
      }

      public VelocityDirection Direction
      {
         get
         {
            // Sixteen sectors of 22.5 degrees, each centred on its compass point; north wraps
            // across 0, covering 348.75 up to 360 and 0 up to 11.25. The tests use the rounded
            // Angle, so a track of 11.4 becomes 11 and reads as N.
            if ( ( Angle >= 0.0M && Angle < 11.25M ) || ( Angle >= 348.75M && Angle < 360 ) )
               return VelocityDirection.N;
            if ( Angle >= 11.25M && Angle < 33.75M )
               return VelocityDirection.NNE;
            if ( Angle >= 33.75M && Angle < 56.25M )
               return VelocityDirection.NE;
            if ( Angle >= 56.25M && Angle < 78.75M )
               return VelocityDirection.ENE;
            if ( Angle >= 78.75M && Angle < 101.25M )
               return VelocityDirection.E;
            if ( Angle >= 101.25M && Angle < 123.75M )
               return VelocityDirection.ESE;            
            if ( Angle >= 123.75M && Angle < 146.25M )
               return VelocityDirection.SE;            
            if ( Angle >= 146.25M && Angle < 168.75M )
               return VelocityDirection.SSE;
            if ( Angle >= 168.75M && Angle < 191.25M )
               return VelocityDirection.S;            
            // Example: a track of 200.4 rounds to 200, which lies between 191.25 and 213.75, so
            // the direction is SSW.
            if ( Angle >= 191.25M && Angle < 213.75M )
               return VelocityDirection.SSW;
            if ( Angle >= 213.75M && Angle < 236.25M )
               return VelocityDirection.SW;            
            if ( Angle >= 236.25M && Angle < 258.75M )
               return VelocityDirection.WSW;            
            if ( Angle >= 258.75M && Angle < 281.25M )
               return VelocityDirection.W;            
            if ( Angle >= 281.25M && Angle < 303.75M )
               return VelocityDirection.WNW;
            if ( Angle >= 303.75M && Angle < 326.25M )
               return VelocityDirection.NW;            
            if ( Angle >= 326.25M && Angle < 348.75M )
               return VelocityDirection.NNW;
            
            // Angles outside 0 up to 360, including 360 itself and negative values, fall through
            // to N.
            return VelocityDirection.N;
         }
      }

      internal void Update( Decimal speedInKnots , Decimal angle )
      {
         mSpeed = speedInKnots;
         mAngle = angle;
      }
   }
}
