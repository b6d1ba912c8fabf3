using System;

namespace FlyCapture2Managed 
{
   /// <summary>
   /// Represents Format7 image settings.
   /// </summary>
   public class Format7ImageSettings
   {
      /// <summary>
      /// Getter and setter for Format7 mode.
      /// </summary>
      public Mode mode
      {
         // mode is the Format7 mode these settings apply to.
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
      /// Getter and setter for starting horizontal offset of image output.
      /// </summary>
      public UInt32 offsetX
      {
         // offsetX + width must fit within the maximum width of the mode; the class does not check
         // this.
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
      private Mode mode_;
      /// <summary>
      /// All settings default to zero, and the mode and format default to their enums' zero value.
      /// </summary>
      private UInt32 offsetX_;
      private UInt32 offsetY_;
      private UInt32 width_;
      private UInt32 height_;
      private PixelFormat pixelFormat_;
   }
}
