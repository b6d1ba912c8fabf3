using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed 
{
   /// <summary>
   /// Strobe Control Packet
   /// </summary>
   public class StrobeControl
   {
      #region public properties
      /// <summary>
      /// Getter and setter for strobe source.
      /// </summary>
      public UInt32 source
      {
         // source picks the strobe output; no range check applies.
         get
         {
            return this.source_;
         }

         set
         {
            this.source_ = value;
         }
      }
      
      /// <summary>
      /// Getter and setter for on/off flag.
      /// </summary>
      public bool onOff
      {
         // U1 marshals the flag as a single byte.
         [return: MarshalAs(UnmanagedType.U1)]
         get
         {
            return this.onOff_;
         }

         [param: MarshalAs(UnmanagedType.U1)]
         set
         {
            this.onOff_ = value;
         }
      }
      
      /// <summary>
      /// Getter and setter for polarity.
      /// </summary>
      public UInt32 polarity
      {
         get
         {
            return this.polarity_;
         }

         set
         {
            this.polarity_ = value;
         }
      }
      
      /// <summary>
      /// Getter and setter for delay.
      /// </summary>
      public Single delay
      {
         // delay and duration are floats with no sign or range check.
         get
         {
            return this.delay_;
         }

         set
         {
            this.delay_ = value;
         }
      }
      
      /// <summary>
      /// Getter and setter for duration.
      /// </summary>
      public Single duration
      {
         get
         {
            return this.duration_;
         }

         set
         {
            this.duration_ = value;
         }
      }
      #endregion
      #region private fields
      /// <summary>
      /// A new instance is off, with zero delay and zero duration.
      /// </summary>
      UInt32 source_;
      bool onOff_;
      UInt32 polarity_;
      Single delay_;
      Single duration_;
      #endregion
   }
}
