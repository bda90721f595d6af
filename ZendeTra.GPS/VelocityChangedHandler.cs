/*
 * Signature for handlers told of a new velocity parsed from a VTG sentence.
 */
namespace ZendeTra.GPS
{
   public delegate void VelocityChangedHandler( Velocity velocity );
}
