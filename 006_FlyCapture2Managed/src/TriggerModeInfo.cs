using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed 
{
   /// <summary>
   /// Represents standard trigger mode information that is common across all cameras. 
   /// Contains information about the available configurations of the 
   /// trigger mode.
   /// </summary>
   public class TriggerModeInfo
   {
      /// <summary>
      /// Getter and setter for present flag.
      /// </summary>
      public bool present
      {
         // U1 marshals this and the other flags as a single byte each.
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.present_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.present_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for readOutSupported flag.
      /// </summary>
      public bool readOutSupported
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.readOutSupported_;
         }
         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.readOutSupported_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for onOffSupported flag.
      /// </summary>
      public bool onOffSupported
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.onOffSupported_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.onOffSupported_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for polaritySupported flag.
      /// </summary>
      public bool polaritySupported
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.polaritySupported_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.polaritySupported_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for valueReadable.
      /// </summary>
      public bool valueReadable
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.valueReadable_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.valueReadable_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for sourceMask.
      /// </summary>
      public UInt32 sourceMask
      {
         // sourceMask is a bit field of the available trigger sources, so several can be set at
         // once.
         get
         {
            return this.sourceMask_;
         }

         set
         {
            this.sourceMask_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for softwareTriggerSupported.
      /// </summary>
      public bool softwareTriggerSupported
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.softwareTriggerSupported_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.softwareTriggerSupported_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for modeMask.
      /// </summary>
      public UInt32 modeMask
      {
         // modeMask is a bit field of the supported trigger modes.
         get
         {
            return this.modeMask_;
         }

         set
         {
            this.modeMask_ = value;
         }
      }

      // private members
      bool present_;
      /// <summary>
      /// Every flag and mask starts false or zero, so a new instance reports no trigger support.
      /// </summary>
      bool readOutSupported_;
      bool onOffSupported_;
      bool polaritySupported_;
      bool valueReadable_;
      UInt32 sourceMask_;
      bool softwareTriggerSupported_;
      UInt32 modeMask_;
   }
}
