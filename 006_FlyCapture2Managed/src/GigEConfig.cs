using System.Runtime.InteropServices;

namespace FlyCapture2Managed
{   
   /// <summary>
   /// Represents GigE configuration.
   /// </summary>
   public class GigEConfig
   {
      /// <summary>
      /// Getter and setter for packet resend feature.
      /// </summary>
      public bool enablePacketResend
      {
         // U1 marshals the flag as a single byte.
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.enablePacketResend_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            // Packet resend stays off until set, since the field defaults to false.
            this.enablePacketResend_ = value;
         }
      }

      // private members
      private bool enablePacketResend_;
   }
}
