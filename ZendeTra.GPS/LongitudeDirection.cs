namespace ZendeTra.GPS
{
   /// <summary>
   /// Direction of Longitude for GPS coordinate.
   /// </summary>
   public enum LongitudeDirection
   {
      /// <summary>
      /// East.
      /// </summary>
      E, 
      /// <summary>
      /// West.
      /// </summary>
      W, 
   }
}
