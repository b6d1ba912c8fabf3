namespace FlyCapture2Managed
{
   /// <summary>
   /// Format7 modes: Mode0 to Mode31 number the camera's custom image modes.
   /// </summary>
   public enum Mode
   {
      Mode0 = 0, Mode1, Mode2, Mode3, Mode4, Mode5, Mode6, Mode7,
      Mode8, Mode9, Mode10, Mode11, Mode12, Mode13, Mode14, Mode15,
      Mode16, Mode17, Mode18, Mode19, Mode20, Mode21, Mode22, Mode23,
      Mode24, Mode25, Mode26, Mode27, Mode28, Mode29, Mode30, Mode31,
      NumberOfModes = 32,
   }
}
