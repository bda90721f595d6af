/*
 * Units a distance can be given in: miles or kilometres.
 */
namespace ZendeTra.GPS
{
   public enum DistanceUnit
   {
      Mile ,
      Kilometer ,
   }
}
