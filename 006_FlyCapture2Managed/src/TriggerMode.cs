using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed 
{  
   /// <summary>
   /// Camera trigger settings
   /// </summary>
   public class TriggerMode 
   {
      /// <summary>
      /// Getter and setter for onOff.
      /// </summary>
      public bool onOff
      {
         // U1 marshals the flag as a single byte.
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.onOff_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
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
         // polarity, source and mode are raw numbers with no range check.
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
      /// Getter and setter for source.
      /// </summary>
      public UInt32 source
      {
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
      /// Getter and setter for mode.
      /// </summary>
      public UInt32 mode
      {
         // The mode number is one value, unlike modeMask in TriggerModeInfo, which holds a set of
         // bits.
         get
         {
            return this.mode_;
         }

         set
         {
            this.mode_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for parameter.
      /// </summary>
      public UInt32 parameter
      {
         get
         {
            return this.parameter_;
         }

         set
         {
            this.parameter_ = value;
         }
      }

      // private members
      bool onOff_;
      /// <summary>
      /// All settings default to zero, and onOff defaults to false.
      /// </summary>
      UInt32 polarity_;
      UInt32 source_;
      UInt32 mode_;
      UInt32 parameter_;
   }
}
