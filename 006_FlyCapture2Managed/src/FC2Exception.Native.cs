namespace FlyCapture2Managed
{
   // FC2Exception's lost native release: errors from the flat native functions are plain codes,
   // so there is no native error object to free.
   public partial class FC2Exception
   {
      private unsafe void ReleaseNativeError()
      {
         m_pError = null;
      }
   }
}
