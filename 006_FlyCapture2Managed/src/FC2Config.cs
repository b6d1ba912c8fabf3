using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed
{   
   /// <summary>
   /// Represents the camera configuration.
   /// </summary>
   public class FC2Config
   {
      /// <summary>
      /// Constructor with default property values.
      /// </summary>
      public FC2Config()
      {
         // The constructor sets every default except minNumImageNotifications_, which keeps the
         // CLR default of zero.
         numBuffers_ = 0;
         numImageNotifications_ = 0;
         // The default grab timeout is -2, a signed sentinel, which is why grabTimeout is Int32
         // while the other counts are UInt32.
         grabTimeout_ = -2;
         // Enum defaults use the Unspecified and Any members, not whatever member is numbered
         // zero.
         grabMode_ = GrabMode.Unspecified;
         highPerformanceRetrieveBuffer_ = false;
         isochBusSpeed_ = BusSpeed.Any;
         asyncBusSpeed_ = BusSpeed.Any;
         bandwidthAllocation_ = BandwidthAllocation.Unspecified;
         registerTimeoutRetries_ = 0;
         // The retry count and the retry timeout both start at zero.
         registerTimeout_ = 0;
      }

      /// <summary>
      /// Getter and setter for number of buffers.
      /// </summary>
      public UInt32 numBuffers
      {
         get
         {
            return this.numBuffers_;
         }

         set
         {
            this.numBuffers_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for number of image notifications.
      /// </summary>
      public UInt32 numImageNotifications
      {
         get
         {
            return this.numImageNotifications_;
         }

         set
         {
            this.numImageNotifications_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for minimum number of image notifications.
      /// </summary>
      public UInt32 minNumImageNotifications
      {
         get
         {
            return this.minNumImageNotifications_;
         }

         set
         {
            this.minNumImageNotifications_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for grab timeout.
      /// </summary>
      public Int32 grabTimeout 
      {
         // The value is signed, so negative sentinels pass through unchanged.
         get
         {
            return this.grabTimeout_;
         }

         set
         {
            this.grabTimeout_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for grab mode.
      /// </summary>
      public GrabMode grabMode
      {
         get
         {
            return this.grabMode_;
         }

         set
         {
            this.grabMode_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for high performance retrieve buffer.
      /// </summary>
      public bool highPerformanceRetrieveBuffer
      {
         // U1 marshals the flag as a single byte.
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.highPerformanceRetrieveBuffer_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.highPerformanceRetrieveBuffer_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for maximum isoch bus speed.
      /// </summary>
      public BusSpeed isochBusSpeed
      {
         // Isochronous and asynchronous speeds are stored separately and can differ.
         get
         {
            return this.isochBusSpeed_;
         }

         set
         {
            this.isochBusSpeed_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for maximum asynchronous bus speed.
      /// </summary>
      public BusSpeed asyncBusSpeed
      {
         get
         {
            return this.asyncBusSpeed_;
         }

         set
         {
            this.asyncBusSpeed_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for isoch bandwidth allocation.
      /// </summary>
      public BandwidthAllocation bandwidthAllocation
      {
         get
         {
            return this.bandwidthAllocation_;
         }

         set
         {
            this.bandwidthAllocation_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for number of register operation retries.
      /// </summary>
      public UInt32 registerTimeoutRetries
      {
         get
         {
            return this.registerTimeoutRetries_;
         }

         set
         {
            this.registerTimeoutRetries_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for register operation retry timeout.
      /// </summary>
      public UInt32 registerTimeout
      {
         get
         {
            return this.registerTimeout_;
         }

         set
         {
            this.registerTimeout_ = value;
         }
      }

      //
      // private members
      //
      UInt32 numBuffers_;
      UInt32 numImageNotifications_;
      UInt32 minNumImageNotifications_;
      /// <summary>
      /// The private fields have no access modifier, so C# makes them private.
      /// </summary>
      Int32 grabTimeout_;
      GrabMode grabMode_;
      Boolean highPerformanceRetrieveBuffer_;
      BusSpeed isochBusSpeed_;
      BusSpeed asyncBusSpeed_;
      BandwidthAllocation bandwidthAllocation_;
      UInt32 registerTimeoutRetries_;
      UInt32 registerTimeout_;
   }
}
