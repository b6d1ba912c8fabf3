using System;

namespace FlyCapture2Managed 
{
   /// <summary>
   /// Represents the GigE image settings for a camera.
   /// </summary>
   public class GigEImageSettings 
   {
      /// <summary>
      /// Getter and setter for starting horizontal offset of image output.
      /// </summary>
      public UInt32 offsetX
      {
         // No check keeps offsetX + width within the maximum width; for example, an offset of 100
         // with a width of 1900 needs a maximum width of at least 2000.
         get
         {
            return this.offsetX_;
         }
         set
         {
            this.offsetX_ = value;
         }
      }


      /// <summary>
      /// Getter and setter for starting vertical offset of image output.
      /// </summary>
      public UInt32 offsetY
      {
         // offsetY + height must likewise fit within the maximum height.
         get
         {
            return this.offsetY_;
         }
         set
         {
            this.offsetY_ = value;
         }
      }


      /// <summary>
      /// Getter and setter for region of interest width.
      /// </summary>
      public UInt32 width
      {
         get
         {
            return this.width_;
         }
         set
         {
            this.width_ = value;
         }
      }


      /// <summary>
      /// Getter and setter for ROI height.
      /// </summary>
      public UInt32 height
      {
         get
         {
            return this.height_;
         }
         set
         {
            this.height_ = value;
         }
      }


      /// <summary>
      /// Getter and setter for pixel format.
      /// </summary>
      public PixelFormat pixelFormat
      {
         // A single format is chosen here, unlike the bit field in GigEImageSettingsInfo.
         get
         {
            return this.pixelFormat_;
         }
         set
         {
            this.pixelFormat_ = value;
         }
      }

      // private members
      private UInt32 offsetX_;
      /// <summary>
      /// All values default to zero, including the width and height.
      /// </summary>
      private UInt32 offsetY_;
      private UInt32 width_;
      private UInt32 height_;
      private PixelFormat pixelFormat_;
   }
}
