using System;

namespace FlyCapture2Managed 
{
   /// <summary>
   /// Represents Format7 information of a camera.
   /// </summary>
   public class Format7Info
   {
      /// <summary>
      /// Getter and setter for Format7 mode.
      /// </summary>
      public Mode mode
      {
         // mode names the Format7 mode this information describes.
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
      /// Getter and setter for maximum image width.
      /// </summary>
      public UInt32 maxWidth
      {
         get
         {
            return this.maxWidth_;
         }
         set
         {
            this.maxWidth_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for maximum image height.
      /// </summary>
      public UInt32 maxHeight
      {
         get
         {
            return this.maxHeight_;
         }
         set
         {
            this.maxHeight_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for minimum horizontal offset step size.
      /// </summary>
      public UInt32 offsetHStepSize
      {
         // Offsets must be multiples of these steps; a step of zero must not be used as a divisor.
         get
         {
            return this.offsetHStepSize_;
         }
         set
         {
            this.offsetHStepSize_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for minimum vertical offset step size.
      /// </summary>
      public UInt32 offsetVStepSize
      {
         get
         {
            return this.offsetVStepSize_;
         }
         set
         {
            this.offsetVStepSize_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for image width step size.
      /// </summary>
      public UInt32 imageHStepSize
      {
         get
         {
            return this.imageHStepSize_;
         }
         set
         {
            this.imageHStepSize_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for image height step size.
      /// </summary>
      public UInt32 imageVStepSize
      {
         get
         {
            return this.imageVStepSize_;
         }
         set
         {
            this.imageVStepSize_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for packed pixel formats supported.
      /// </summary>
      public UInt32 pixelFormatBitField
      {
         // Each supported packed format sets one bit in this field.
         get
         {
            return this.pixelFormatBitField_;
         }
         set
         {
            this.pixelFormatBitField_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for vendor-specific pixel formats supported; ordered as a bit field.
      /// </summary>
      public UInt32 vendorPixelFormatBitField
      {
         get
         {
            return this.vendorPixelFormatBitField_;
         }
         set
         {
            this.vendorPixelFormatBitField_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for the maximum data packet size of the current mode.
      /// </summary>
      public UInt32 packetSize
      {
         // packetSize is a separate field from minPacketSize and maxPacketSize; nothing here keeps
         // it inside that range.
         get
         {
            return this.packetSize_;
         }
         set
         {
            this.packetSize_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for minimum data packet size of the current mode.
      /// </summary>
      public UInt32 minPacketSize
      {
         get
         {
            return this.minPacketSize_;
         }
         set
         {
            this.minPacketSize_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for maximum data packet size of the current mode.
      /// </summary>
      public UInt32 maxPacketSize
      {
         get
         {
            return this.maxPacketSize_;
         }
         set
         {
            this.maxPacketSize_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for percentage of total bandwidth allocated to this mode.
      /// </summary>
      public Single percentage
      {
         // percentage is a float with no bounds enforced here.
         get
         {
            return this.percentage_;
         }
         set
         {
            this.percentage_ = value;
         }
      }

      // private members
      Mode mode_;
      /// <summary>
      /// Every limit starts at zero until filled in.
      /// </summary>
      UInt32 maxWidth_;
      UInt32 maxHeight_;
      UInt32 offsetHStepSize_;
      UInt32 offsetVStepSize_;
      UInt32 imageHStepSize_;
      UInt32 imageVStepSize_;
      UInt32 pixelFormatBitField_;
      UInt32 vendorPixelFormatBitField_;
      UInt32 packetSize_;
      UInt32 minPacketSize_;
      UInt32 maxPacketSize_;
      Single percentage_;
   }
}
