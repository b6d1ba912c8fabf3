using System.Runtime.InteropServices;

namespace FlyCapture2Managed
{
   /// <summary>
   /// Represents embedded image information properties.
   /// </summary>
   public class EmbeddedImageInfoProperty
   {
      /// <summary>
      /// Getter and setter for if corresponding feature is available.
      /// </summary>
      public bool available
      {
         // U1 marshals this flag and onOff as single bytes.
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.available_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.available_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for on/off state of the embedded image information feature.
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
      /// Both flags default to false, so a new instance reports the feature as unavailable and off.
      /// </summary>
      bool available_;
      bool onOff_;
   }
}
