/*
 * Units a speed can be given in: miles or kilometres per hour.
 */
namespace ZendeTra.GPS
{
   public enum SpeedUnit
   {
      MPH ,
      KPH ,
   }
}
