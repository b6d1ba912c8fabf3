using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed
{
   /// <summary>
   /// Represents a camera property, contains the current state of a camera property.
   /// </summary>
   public class CameraProperty
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="type">Camera property type.</param>
      public CameraProperty( PropertyType type )
      {
         // The parameterless constructor leaves the type at the enum's zero value.
         this.type_ = type;
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      public CameraProperty()
      {
      }

      /// <summary>
      /// Getter and setter for property type.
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
      /// Getter and setter for absolute control flag.
      /// </summary>
      public bool absControl
      {
         // absControl picks between absValue and the integer valueA and valueB; this class does
         // not keep them in step.
         [return: MarshalAs( UnmanagedType.U1 )]
         get 
         {
            return this.absControl_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.absControl_ = value;
         }
      }
      
      /// <summary>
      /// Getter and setter for onePush flag.
      /// </summary>
      public bool onePush
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get 
         {
            return this.onePush_;
         }
         
         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.onePush_ = value;
         }
      }
      
      /// <summary>
      /// Getter and setter for onOff flag.
      /// </summary>
      public bool onOff
      {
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
      /// Getter and setter for auto/manual flag.
      /// </summary>
      public bool autoManualMode
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get 
         {
            return this.autoManualMode_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.autoManualMode_ = value;
         }
      }
      
      /// <summary>
      /// Getter and setter for valueA.
      /// </summary>
      public UInt32 valueA
      {
         // valueA and valueB are two independent raw values; no range check applies.
         get 
         {
            return this.valueA_;
         }

         set
         {
            this.valueA_ = value;
         }
      }
      
      /// <summary>
      /// Getter and setter for valueB.
      /// </summary>
      public UInt32 valueB
      {
         get 
         {
            return this.valueB_;
         }

         set
         {
            this.valueB_ = value;
         }
      }
      
      /// <summary>
      /// Getter and setter for absValue.
      /// </summary>
      public Single absValue
      {
         // absValue is a float and stays separate from the integer values.
         get 
         {
            return this.absValue_;
         }

         set
         {
            this.absValue_ = value;
         }
      }

      // private members
      private PropertyType type_;
      /// <summary>
      /// A new instance starts with all flags false and all values zero.
      /// </summary>
      private bool present_;
      private bool absControl_;
      private bool onePush_;
      private bool onOff_;
      private bool autoManualMode_;
      private UInt32 valueA_;
      private UInt32 valueB_;
      private Single absValue_;
   }
}
