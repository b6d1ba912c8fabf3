using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed 
{  
   /// <summary>
   /// Represents information about the strobe capabilities of a camera.
   /// 
   /// This information is common to all strobe output channels of the camera 
   /// (e.g. capabilities, min/max values).
   /// </summary>
   public class StrobeInfo
   {
      /// <summary>
      /// Getter and setter for source.
      /// </summary>
      public UInt32 source
      {
         // source identifies the strobe output this information describes.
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
      /// Getter and setter for present flag.
      /// </summary>
      public bool present
      {
         // U1 marshals the flag as a single byte.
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
      /// Getter and setter for minimum strobe pulse delay.
      /// </summary>
      public Single minValue
      {
         // minValue and maxValue are floats with no check between them.
         get
         {
            return this.minValue_;
         }

         set
         {
            this.minValue_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for maximum strobe pulse duration.
      /// </summary>
      public Single maxValue
      {
         get
         {
            return this.maxValue_;
         }

         set
         {
            this.maxValue_ = value;
         }
      }

      // private members
      UInt32 source_;
      /// <summary>
      /// A new instance reports no strobe capability: every flag is false and both values are zero.
      /// </summary>
      bool present_;
      bool readOutSupported_;
      bool onOffSupported_;
      bool polaritySupported_;
      Single minValue_;
      Single maxValue_;
   }
}
