namespace FlyCapture2Managed
{
   /// <summary>
   /// Data passed to a camera event callback
   /// </summary>
   public class ManagedEventCallbackData
   {
      public string EventName;
      public ulong EventID;
      public ulong EventTimestamp;

      public ManagedEventCallbackData()
      {
      }
   }
}
