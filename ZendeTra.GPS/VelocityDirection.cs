namespace ZendeTra.GPS
{
   /// <summary>
   /// Compass directions as used in GPS.
   /// </summary>
   public enum VelocityDirection
   {
      /// <summary>
      /// North.
      /// </summary>
      N , 
      /// <summary>
      /// North By North East.
      /// </summary>
      NNE , 
      /// <summary>
      /// North East.
      /// </summary>
      NE , 
      /// <summary>
      /// East By North East.
      /// </summary>
      ENE , 
      /// <summary>
      /// East.
      /// </summary>
      E , 
      /// <summary>
      /// East By South East.
      /// </summary>
      ESE , 
      /// <summary>
      /// South East.
      /// </summary>
      SE , 
      /// <summary>
      /// South By South East.
      /// </summary>
      SSE , 
      /// <summary>
      /// South.
      /// </summary>
      S , 
      /// <summary>
      /// South By South West.
      /// </summary>
      SSW , 
      /// <summary>
      /// South West.
      /// </summary>
      SW , 
      /// <summary>
      /// West By South West.
      /// </summary>
      WSW , 
      /// <summary>
      /// West.
      /// </summary>
      W , 
      /// <summary>
      /// West By North West.
      /// </summary>
      WNW , 
      /// <summary>
      /// North West.
      /// </summary>
      NW , 
      /// <summary>
      /// North By North West.
      /// </summary>
      NNW , 
   }
}
