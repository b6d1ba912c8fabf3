using System;

namespace FlyCapture2Managed 
{
   /// <summary>
   /// Represents GigE image setting limits and step sizes.
   /// </summary>
   public class GigEImageSettingsInfo 
   {
      /// <summary>
      /// Getter and setter for maximum image width when binning is 1x1.
      /// </summary>
      public UInt32 maxWidth
      {
         // The limits apply at 1x1 binning, so other binning modes can allow smaller images.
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
      /// Getter and setter for maximum image height when binning is 1x1.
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
         // Offsets must be multiples of these steps; for example, with a step of 4, an offset of
         // 10 falls between the valid 8 and 12.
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
         // Width and height are limited the same way by the image step sizes.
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
      /// Getter and setter for pixel formats supported.
      /// </summary>
      public UInt32 pixelFormatBitField
      {
         // Each supported pixel format sets one bit, so several formats can be set at once.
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
      /// Getter and setter for vendor pixel formats supported.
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

      // private members
      private UInt32 maxWidth_;
      /// <summary>
      /// All limits start at zero; a step of zero must not be used as a divisor.
      /// </summary>
      private UInt32 maxHeight_;
      private UInt32 offsetHStepSize_;
      private UInt32 offsetVStepSize_;
      private UInt32 imageHStepSize_;
      private UInt32 imageVStepSize_;
      private UInt32 pixelFormatBitField_;
      private UInt32 vendorPixelFormatBitField_;
   }
}
