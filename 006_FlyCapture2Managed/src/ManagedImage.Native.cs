namespace FlyCapture2Managed
{
   // ManagedImage's lost native release: the wrapper holds no native image here.
   public unsafe partial class ManagedImage
   {
      private void DisposeNative()
      {
         m_bitmap?.Dispose();
         m_bitmap = null;
         m_pImage = null;
      }

      private void FinalizeNative()
      {
         m_pImage = null;
      }
   }
}
