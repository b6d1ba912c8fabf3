using System;
using System.Net;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed
{   
   /// <summary>
   /// Represents the settings for a stream channel.
   /// </summary>
   public class GigEStreamChannel
   {
      /// <summary>
      /// Getter and setter for network interface index.
      /// </summary>
      public UInt32 networkInterfaceIndex
      {
         get
         {
            return this.networkInterfaceIndex_;
         }
         set
         {
            this.networkInterfaceIndex_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for host port.
      /// </summary>
      public UInt32 hostPort
      {
         get
         {
            return this.hostPort_;
         }
         set
         {
            this.hostPort_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for dont'fragment bit.
      /// </summary>
      public bool doNotFragment
      {
         // U1 marshals the flag as one byte instead of a four-byte BOOL.
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.doNotFragment_;
         }
         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.doNotFragment_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for packet size.
      /// </summary>
      public UInt32 packetSize
      {
         get
         {
            return this.packetSize_;
         }
         set
         {
            this.packetSize_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for inter packet delay.
      /// </summary>
      public UInt32 interPacketDelay
      {
         get
         {
            return this.interPacketDelay_;
         }
         set
         {
            this.interPacketDelay_ = value;
         }
      }    

      /// <summary>
      /// Getter and setter for IP Address.
      /// </summary>
      public IPAddress destinationIpAddress
      {
         // The address is held by reference, and a new instance leaves it null until set.
         get
         {
            return this.destinationIpAddress_;
         }
         set
         {
            this.destinationIpAddress_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for source port.
      /// </summary>
      public UInt32 sourcePort
      {
         get
         {
            return this.sourcePort_;
         }
         set
         {
            this.sourcePort_ = value;
         }
      }

      // private members
      private UInt32 networkInterfaceIndex_;
      /// <summary>
      /// Ports are stored as UInt32, so values above 65535 are not rejected here.
      /// </summary>
      private UInt32 hostPort_;
      private bool doNotFragment_;
      private UInt32 packetSize_;
      /// <summary>
      /// A new channel starts with every numeric field at zero and doNotFragment false.
      /// </summary>
      private UInt32 interPacketDelay_;
      private IPAddress destinationIpAddress_;
      private UInt32 sourcePort_; 
   }
}
