using System;

namespace FlyCapture2Managed
{
    /// <summary>
    /// Represents a version struct.
    /// </summary>
   public class FC2Version
   {
      /// <summary>
      /// Getter and setter for major version number.
      /// </summary>
      public UInt32 major
      {
         // The property is a plain pass-through with no range check; any UInt32 is accepted.
         get
         {
            return this.major_;
         }

         set
         {
            this.major_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for minor version number.
      /// </summary>
      public UInt32 minor
      {
         get
         {
            return this.minor_;
         }

         set
         {
            this.minor_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for type version number.
      /// </summary>
      public UInt32 type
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
      /// Getter and setter for build version number.
      /// </summary>
      public UInt32 build
      {
         get
         {
            return this.build_;
         }

         set
         {
            this.build_ = value;
         }
      }

      // private members
      private UInt32 major_;
      /// <summary>
      /// All four parts start at zero, so a new instance reads as version 0.0.0.0.
      /// </summary>
      private UInt32 minor_;
      private UInt32 type_;
      private UInt32 build_;
   }
}
