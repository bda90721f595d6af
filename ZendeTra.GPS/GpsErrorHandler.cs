/*
 * Signature for error notifications that carry the exception and a readable message.
 */
using System;

namespace ZendeTra.GPS
{
   public delegate void GpsErrorHandler( Exception ex , String message );
}
