/*
 * Signature for notifications without arguments, such as the GPS starting and stopping.
 */
namespace ZendeTra.GPS
{
   public delegate void GenericHandler();
}
