/*
 * Units an altitude can be given in: meters or feet.
 */
namespace ZendeTra.GPS
{
   public enum AltitudeUnit
   {
      Meter ,
      Foot ,
   }
}
