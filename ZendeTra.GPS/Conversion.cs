/*
 * Converts knots to miles or kilometres per hour, and meters to feet, by multiplying with fixed
 * decimal factors.
 */
namespace ZendeTra.GPS
{
   internal static class Conversion
   {
      /// <summary>
      /// Example: 10 knots gives 11.5077945 mph and 18.52 km/h.
      /// </summary>
      private const decimal M_KNOT_TO_MPH_FACTOR = 1.15077945M;
      private const decimal M_KNOT_TO_KPH_FACTOR = 1.852M;
      private const decimal M_METER_TO_FOOT_FACTOR = 3.2808399M;
      
      internal static decimal KnotsToMph( decimal knots )
      { 
         return knots * M_KNOT_TO_MPH_FACTOR;
      }

      internal static decimal KnotsToKph( decimal knots )
      {
         return knots * M_KNOT_TO_KPH_FACTOR;
      }

      internal static decimal MetersToFeet( decimal meters )
      {
         return meters * M_METER_TO_FOOT_FACTOR;
      }      
   }
}
