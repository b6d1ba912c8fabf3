namespace FlyCapture2
{
   /// <summary>
   /// Native colour processing algorithm; its values are those of
   /// FlyCapture2Managed.ColorProcessingAlgorithm.
   /// </summary>
   public enum ColorProcessingAlgorithm
   {
   }
}
