namespace FlyCapture2
{
   /// <summary>
   /// Native pixel format; its values are those of FlyCapture2Managed.PixelFormat.
   /// </summary>
   public enum PixelFormat : uint
   {
   }
}
