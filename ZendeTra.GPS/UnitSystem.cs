/*
 * Choice between English and metric units.
 */
namespace ZendeTra.GPS
{
   public enum UnitSystem
   {
      English ,
      Metric ,
   }
}
