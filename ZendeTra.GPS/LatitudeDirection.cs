namespace ZendeTra.GPS
{
   /// <summary>
   /// Direction of Latitude for GPS coordinate.
   /// </summary>
   public enum LatitudeDirection
   {
      /// <summary>
      /// North.
      /// </summary>
      N, 
      /// <summary>
      /// South.
      /// </summary>
      S, 
   }
}
