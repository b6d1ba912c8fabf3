using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed
{
    /// <summary>
    /// Represents camera properties, contains information about the current state of a camera property.
    /// </summary>
   public class CameraPropertyInfo
   {
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="type">Property type.</param>
      public CameraPropertyInfo( PropertyType type )
      {
         // The type is set by this constructor; the parameterless constructor leaves it at the
         // enum's zero value.
         this.type_ = type;
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      public CameraPropertyInfo()
      {
      }

      /// <summary>
      /// Getter and setter for camera property type.
      /// </summary>
      public PropertyType type
      {
         get
         {
            return this.type_;
         }

         set
         {
            this.type_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for camera property present flag.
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
      /// Getter and setter for camera property auto supported flag.
      /// </summary>
      public bool autoSupported
      {
         // Every supported flag starts false, so a new instance reports no capabilities.
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.autoSupported_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.autoSupported_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for camera property manual supported flag.
      /// </summary>
      public bool manualSupported
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.manualSupported_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.manualSupported_ = value;
         }
      }
      /// <summary>
      /// Getter and setter for camera property on/off supported flag.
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
      /// Getter and setter for camera property one push supported flag.
      /// </summary>
      public bool onePushSupported
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.onePushSupported_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.onePushSupported_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for camera property absolute value supported flag.
      /// </summary>
      public bool absValSupported
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.absValSupported_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.absValSupported_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for camera property readout supported flag.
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
      /// Getter and setter for camera property minimum value.
      /// </summary>
      public UInt32 min
      {
         // min and max are the raw integer range; absMin and absMax are the separate float range
         // used when absValSupported is set.
         get
         {
            return this.min_;
         }

         set
         {
            this.min_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for camera property maximum value.
      /// </summary>
      public UInt32 max
      {
         get
         {
            return this.max_;
         }

         set
         {
            this.max_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for camera property absolute range minimum value.
      /// </summary>
      public Single absMin
      {
         // The float range is independent of the integer range; nothing here converts between the
         // two.
         get
         {
            return this.absMin_;
         }

         set
         {
            this.absMin_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for camera property max absolute range maximum value.
      /// </summary>
      public Single absMax
      {
         // No check enforces absMin <= absMax.
         get
         {
            return this.absMax_;
         }

         set
         {
            this.absMax_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for camera property units.
      /// </summary>
      public String units
      {
         // The unit strings stay null until set, so callers must handle null.
         get
         {
            return this.units_;
         }

         set
         {
            this.units_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for camera property units abbr (i.e. FPS).
      /// </summary>
      public String unitAbbr
      {
         // This holds the short form of the unit, such as FPS.
         get
         {
            return this.unitAbbr_;
         }
         set
         {
            this.unitAbbr_ = value;
         }
      }

      // private members
      private PropertyType type_;
      /// <summary>
      /// All flags default to false and both ranges to zero.
      /// </summary>
      private bool present_;
      private bool autoSupported_;
      private bool manualSupported_;
      private bool onOffSupported_;
      private bool onePushSupported_;
      private bool absValSupported_;
      private bool readOutSupported_;
      private UInt32 min_;
      private UInt32 max_;
      private System.Single absMin_;
      private System.Single absMax_;
      private String units_;
      private String unitAbbr_;
   }
}
