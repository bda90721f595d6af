/*
 * Signature for handlers told of a new position parsed from a GGA sentence.
 */
namespace ZendeTra.GPS
{
   public delegate void PositionChangedHandler( Position position );
}
