/*
 * Whether the serial reader is reading (Running) or not (Stopped).
 */
namespace ZendeTra.GPS
{
   public enum DeviceState
   {
      Running ,
      Stopped ,
   }
}
