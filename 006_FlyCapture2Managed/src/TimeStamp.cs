using System;

namespace FlyCapture2Managed 
{   
   /// <summary>
   /// This timestamp includes both seconds and microseconds.
   /// </summary>
   public class TimeStamp
   {
      /// <summary>
      /// Getter and setter for seconds.
      /// </summary>
      public Int64 seconds
      {
         // Seconds is signed 64-bit and microSeconds is unsigned 32-bit; no normalisation keeps
         // microSeconds below one million.
         get
         {
            return this.seconds_;
         }
         set
         {
            this.seconds_ = value;
         }
      }


      /// <summary>
      /// Getter and setter for microSeconds.
      /// </summary>
      public UInt32 microSeconds
      {
         get
         {
            return this.microSeconds_;
         }
         set
         {
            this.microSeconds_ = value;
         }
      }


      /// <summary>
      /// Getter and setter for cycleSeconds.
      /// </summary>
      public UInt32 cycleSeconds
      {
         // The cycle fields are a separate bus time held alongside seconds and microSeconds;
         // nothing converts between the two.
         get
         {
            return this.cycleSeconds_;
         }
         set
         {
            this.cycleSeconds_ = value;
         }
      }


      /// <summary>
      /// Getter and setter for cycleCount.
      /// </summary>
      public UInt32 cycleCount
      {
         get
         {
            return this.cycleCount_;
         }
         set
         {
            this.cycleCount_ = value;
         }
      }


      /// <summary>
      /// Getter and setter for cycleOffset.
      /// </summary>
      public UInt32 cycleOffset
      {
         get
         {
            return this.cycleOffset_;
         }
         set
         {
            this.cycleOffset_ = value;
         }
      }

      // private members
      Int64 seconds_;
      /// <summary>
      /// All parts default to zero.
      /// </summary>
      UInt32 microSeconds_;
      UInt32 cycleSeconds_;
      UInt32 cycleCount_;
      UInt32 cycleOffset_;
   }
}
