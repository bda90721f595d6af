using System;

namespace ZendeTra.GPS
{
   ///<summary>
   ///Type of GPS fix.
   ///</summary>
   public enum FixQuality
   {
      /// <summary>
      /// Invalid fix.
      /// </summary>
      Invalid , 
      /// <summary>
      /// GPS fix.
      /// </summary>
      GPS , 
      /// <summary>
      /// Differental GPS fix.
      /// </summary>
      DGPS , 
      /// <summary>
      /// PPS fix.
      /// </summary>
      PPS , 
      /// <summary>
      /// Real Time Kinematic.
      /// </summary>
      RTK , 
      /// <summary>
      /// Float RTK.
      /// </summary>
      FloatRTK , 
      /// <summary>
      /// Estimated.
      /// </summary>
      Estimated , 
      /// <summary>
      /// Manual Input.
      /// </summary>
      ManualInput , 
      /// <summary>
      /// Simulation-mode.
      /// </summary>
      Simulation , 
   }
}
