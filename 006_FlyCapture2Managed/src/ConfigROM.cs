using System;

namespace FlyCapture2Managed
{
   /// <summary>
   /// Represents the configuration ROM of a 1394 camera.
   /// </summary>
   public class ConfigROM
   {
      /// <summary>
      /// Getter and setter for node vendor ID.
      /// </summary>
      public UInt32 nodeVendorId
      {
         get
         {
            return this.nodeVendorId_;
         }
         set
         {
            this.nodeVendorId_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for Hi-order of Chip ID.
      /// </summary>
      public UInt32 chipIdHi
      {
         // chipIdHi and chipIdLo are the two halves of one chip ID.
         get
         {
            return this.chipIdHi_;
         }
         set
         {
            this.chipIdHi_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for Lo-order of Chip ID.
      /// </summary>
      public UInt32 chipIdLo
      {
         get
         {
            return this.chipIdLo_;
         }
         set
         {
            this.chipIdLo_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for unit specification ID.
      /// </summary>
      public UInt32 unitSpecId
      {
         get
         {
            return this.unitSpecId_;
         }
         set
         {
            this.unitSpecId_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for unit software version.
      /// </summary>
      public UInt32 unitSWVer
      {
         get
         {
            return this.unitSWVer_;
         }
         set
         {
            this.unitSWVer_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for unit sub-software version.
      /// </summary>
      public UInt32 unitSubSWVer
      {
         get
         {
            return this.unitSubSWVer_;
         }
         set
         {
            this.unitSubSWVer_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for vendor unique information.
      /// </summary>
      public UInt32 vendorUniqueInfo0
      {
         // The four vendor words are held as separate raw values.
         get
         {
            return this.vendorUniqueInfo0_;
         }
         set
         {
            this.vendorUniqueInfo0_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for vendor unique information.
      /// </summary>
      public UInt32 vendorUniqueInfo1
      {
         get
         {
            return this.vendorUniqueInfo1_;
         }
         set
         {
            this.vendorUniqueInfo1_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for vendor unique information.
      /// </summary>
      public UInt32 vendorUniqueInfo2
      {
         get
         {
            return this.vendorUniqueInfo2_;
         }
         set
         {
            this.vendorUniqueInfo2_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for vendor unique information.
      /// </summary>
      public UInt32 vendorUniqueInfo3
      {
         get
         {
            return this.vendorUniqueInfo3_;
         }
         set
         {
            this.vendorUniqueInfo3_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for keyword.
      /// </summary>
      public string keyword
      {
         // keyword stays null until set.
         get
         {
            return this.keyword_;
         }
         set
         {
            this.keyword_ = value;
         }
      }

      // private members
      UInt32 nodeVendorId_;
      /// <summary>
      /// All numeric fields default to zero.
      /// </summary>
      UInt32 chipIdHi_;
      UInt32 chipIdLo_;
      UInt32 unitSpecId_;
      UInt32 unitSWVer_;
      UInt32 unitSubSWVer_;
      UInt32 vendorUniqueInfo0_;
      UInt32 vendorUniqueInfo1_;
      UInt32 vendorUniqueInfo2_;
      UInt32 vendorUniqueInfo3_;
      String keyword_;
   }
}
