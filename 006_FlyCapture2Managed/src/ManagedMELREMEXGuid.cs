using System;

namespace FlyCapture2Managed
{   
   /// <summary>
   /// A 128 bit guid.
   /// </summary>
   public class ManagedMELREMEXGuid 
   {
      /// <summary>
      /// Value 0.
      /// </summary>
      public UInt32 value0;
      /// <summary>
      /// Value 1.
      /// </summary>
      public UInt32 value1;
      /// <summary>
      /// Value 2.
      /// </summary>
      public UInt32 value2;
      /// <summary>
      /// Value 3.
      /// </summary>
      public UInt32 value3;

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="managedGuid">ManagedMELREMEXGuid to initialize to.</param>
      public ManagedMELREMEXGuid(
          ManagedMELREMEXGuid managedGuid )
      {
         // The copy constructor reads the source's fields directly, so a null argument throws
         // NullReferenceException; the copy is independent of the source afterwards.
         value0 = managedGuid.value0;
         value1 = managedGuid.value1;
         value2 = managedGuid.value2;
         value3 = managedGuid.value3;
      }

      /// <summary>
      /// Default constructor.
      /// </summary>
      public ManagedMELREMEXGuid()
      {
      }

      //
      // Assignment operator
      //
      /// <summary>
      /// Overload of assignment operator (=) for ManagedMELREMEXGuid.
      /// </summary>
      /// <param name="managedGuid">ManagedMELREMEXGuid to assign from.</param>
      /// <returns>ManagedMELREMEXGuid, containing all the values.</returns>
      public ManagedMELREMEXGuid op_Assign( 
          ManagedMELREMEXGuid managedGuid )
      {
         // Check for self-assignment.
         if ( Object.ReferenceEquals( managedGuid, this ) ) 
         {
            // Self-assignment returns early; copying from this would leave the values unchanged
            // anyway, so this only skips the work.
            return this;
         }

         // A null argument throws here, since only the reference check above runs first.
         value0 = managedGuid.value0;
         value1 = managedGuid.value1;
         value2 = managedGuid.value2;
         value3 = managedGuid.value3;

         // Returning this allows chaining, as in a.op_Assign(b).op_Assign(c).
         return this;
      }

      //
      // Equality operator. Returns true for equality.
      // 
      /// <summary>
      /// Overload of equality operator (==) for ManagedMELREMEXGuid.
      /// </summary>
      /// <param name="left">Left-hand operand.</param>
      /// <param name="right">Right-hand operand.</param>
      /// <returns>Boolean. True if the two guids are the same, else false.</returns>
      static public bool operator == (
          ManagedMELREMEXGuid left,
          ManagedMELREMEXGuid right )
      {
         // Casting to object compares references, so == is not called recursively for the null
         // checks; two nulls are equal, and one null is never equal to a guid.
         if ( ( (object)left == null ) || ( (object)right == null ) )
         {
            return (object)left == (object)right;
         }

         // Equality is by value: two separate instances with the same four words compare equal.
         if ( ( left.value0 == right.value0 ) &&
             ( left.value1 == right.value1 ) &&
             ( left.value2 == right.value2 ) &&
             ( left.value3 == right.value3 ) )
         {
            return true;
         }

         return false;
      }

      //
      // Inequality operator. Returns true for inequality.
      // 
      /// <summary>
      /// Overload of inequality operator (!=) for ManagedMELREMEXGuid.
      /// </summary>
      /// <param name="left">Left-hand operand.</param>
      /// <param name="right">Right-hand operand.</param>
      /// <returns>Boolean. True if the two guids are not the same, else false.</returns>
      static public bool operator != (
          ManagedMELREMEXGuid left, 
          ManagedMELREMEXGuid right )
      {
         // Defined through == so the two operators cannot disagree, including on null.
         return !( left == right );
      }

      // 
      // Equality compare. Returns true for equality.
      // 
      /// <summary>
      /// Overload of equals method for ManagedMELREMEXGuid.
      /// </summary>
      /// <param name="obj">Object against which to compare this guid.</param>
      /// <returns>Boolean. True if the two guids are the same, else false.</returns>
      public override bool Equals( System.Object obj )
      {
         // See if the types are valid.
         if ( ( obj == null ) || ( this.GetType() != obj.GetType() ) )
         {
            // The exact type must match, so an instance of a derived class never equals a base
            // instance even with equal values.
            return false; 
         }

         return this == ( (ManagedMELREMEXGuid) obj );  
      }

      //
      // Get the hash code.
      // 
      /// <summary>
      /// Overload of hashcode method for ManagedMELREMEXGuid. Returns the XOR of all the values
      /// in the guid.
      /// </summary>
      /// <returns>Int32, containing the hashcode for the ManagedMELREMEXGuid.</returns>
      public override int GetHashCode()
      {
         // Equal guids give equal hashes, as Equals requires. XOR is order-blind, so swapping two
         // words keeps the hash; for example 1,2,0,0 and 2,1,0,0 both hash to 3. The unchecked
         // cast maps values above Int32.MaxValue to negatives.
         return (Int32)( value3 ^ value2 ^ value1 ^ value0 );
      }
   }
}
