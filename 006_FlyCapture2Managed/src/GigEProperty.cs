using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed 
{  
   /// <summary>
   /// Represents GigE properties, contains information about the current state of a GigE property.
   /// </summary>
   public class GigEProperty
   {
      /// <summary>
      /// Getter and setter for GigE property type.
      /// </summary>
      public GigEPropertyType propType 
      {
         get
         {
            return this.propType_;
         }

         set
         {
            this.propType_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for GigE property isReadable value.
      /// </summary>
      public bool isReadable
      {
         // U1 marshals the bool as a single byte rather than the four-byte default Win32 BOOL.
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.isReadable_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.isReadable_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for GigE property isWritable value.
      /// </summary>
      public bool isWritable
      {
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            // The public name is isWritable while the field is spelled isWriteable_.
            return this.isWriteable_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.isWriteable_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for GigE property min value.
      /// </summary>
      public UInt32 min
      {
         // No check ties min, max and value together; callers must keep min <= value <= max
         // themselves.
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
      /// Getter and setter for GigE property max value.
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
      /// Getter and setter for GigE property current value.
      /// </summary>
      public UInt32 value
      {
         get
         {
            return this.value_;
         }

         set
         {
            this.value_ = value;
         }
      }


      // private members
      private GigEPropertyType propType_;
      /// <summary>
      /// Flags default to false, so a new instance reports the property as neither readable nor
      /// writable.
      /// </summary>
      private bool isReadable_;
      private bool isWriteable_;
      private UInt32 min_;
      private UInt32 max_;
      private UInt32 value_;
   }
}
