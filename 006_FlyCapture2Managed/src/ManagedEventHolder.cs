namespace FlyCapture2Managed
{
   /// <summary>
   /// Holds camera event options for the managed layer
   /// </summary>
   public class ManagedEventOptions
   {
      /// <summary>
      /// Callback invoked when the event occurs
      /// </summary>
      public ManagedCameraEventCallback EventCallbackFcn;

      /// <summary>
      /// Custom String to filter which events
      /// trigger the callback function
      /// </summary>
      public string EventName;

      public ManagedEventOptions()
      {
      }
   }

   /// <summary>
   /// Holds the camera event options
   /// created from the managed layer
   /// to be used in the native layer
   /// </summary>
   public unsafe struct NativeEventStruct
   {
      /// <summary>
      /// Pointer to the EventOptions object
      /// </summary>
      public FlyCapture2.EventOptions* ptr;
   }
}
