using System;

namespace FlyCapture2Managed 
{
   /// <summary>
   /// Represents miscellaneous information about Format7 settings.
   /// </summary>
   public class Format7PacketInfo 
   {
      /// <summary>
      /// Getter and setter for recommended bytes per packet.
      /// </summary>
      public UInt32 recommendedBytesPerPacket
      {
         // Nothing here keeps the recommended size within the maximum.
         get
         {
            return this.recommendedBytesPerPacket_;
         }
         set
         {
            this.recommendedBytesPerPacket_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for maximum bytes per packet.
      /// </summary>
      public UInt32 maxBytesPerPacket
      {
         get
         {
            return this.maxBytesPerPacket_;
         }
         set
         {
            this.maxBytesPerPacket_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for smallest number of bytes per packet.
      /// </summary>
      public UInt32 unitBytesPerPacket
      {
         // Packet sizes are expected to be multiples of this unit; for example, with a unit of 4,
         // 1000 bytes is valid and 1002 is not.
         get
         {
            return this.unitBytesPerPacket_;
         }
         set
         {
            this.unitBytesPerPacket_ = value;
         }
      }

      // private members
      private UInt32 recommendedBytesPerPacket_;
      /// <summary>
      /// All three sizes default to zero.
      /// </summary>
      private UInt32 maxBytesPerPacket_;
      private UInt32 unitBytesPerPacket_;
   }
}
