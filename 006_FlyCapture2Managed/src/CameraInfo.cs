using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed 
{  
   /// <summary>
   /// Represents camera information.
   /// </summary>
   public class CameraInfo
   {
      /// <summary>
      /// Getter and setter for serial number.
      /// </summary>
      public UInt32 serialNumber
      {
         // The serial number is stored without validation.
         get
         {
            return this.serialNumber_;
         }

         set
         {
            this.serialNumber_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for interface type.
      /// </summary>
      public InterfaceType interfaceType
      {
         get
         {
            return this.interfaceType_;
         }

         set
         {
            this.interfaceType_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for driver type.
      /// </summary>
      public DriverType driverType
      {
         get
         {
            return this.driverType_;     
         }

         set
         {
            this.driverType_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for color camera flag.
      /// </summary>
      public bool isColorCamera
      {
         // U1 marshals the flag as a single byte.
         [return: MarshalAs( UnmanagedType.U1 )]
         get
         {
            return this.isColorCamera_;
         }

         [param: MarshalAs( UnmanagedType.U1 )]
         set
         {
            this.isColorCamera_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for model name.
      /// </summary>
      public string modelName
      {
         // All string fields stay null until set, so callers must handle null.
         get
         {
            return this.modelName_;
         }

         set
         {
            this.modelName_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for vendor name.
      /// </summary>
      public string vendorName
      {
         get
         {
            return this.vendorName_;
         }

         set
         {
            this.vendorName_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for sensor info.
      /// </summary>
      public string sensorInfo
      {
         get
         {
            return this.sensorInfo_;
         }

         set
         {
            this.sensorInfo_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for sensor resolution.
      /// </summary>
      public string sensorResolution
      {
         get
         {
            return this.sensorResolution_;
         }

         set
         {
            this.sensorResolution_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for driver name.
      /// </summary>
      public string driverName
      {
         get
         {
            return this.driverName_;
         }

         set
         {
            this.driverName_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for firmware version.
      /// </summary>
      public string firmwareVersion
      {
         get
         {
            return this.firmwareVersion_;
         }

         set
         {
            this.firmwareVersion_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for firmware build time.
      /// </summary>
      public string firmwareBuildTime
      {
         get
         {
            return this.firmwareBuildTime_;
         }

         set
         {
            this.firmwareBuildTime_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for maximum bus speed.
      /// </summary>
      public BusSpeed maximumBusSpeed
      {
         get
         {
            return this.maximumBusSpeed_;
         }

         set
         {
            this.maximumBusSpeed_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for PCIe bus speed.
      /// </summary>
      public PCIeBusSpeed pcieBusSpeed
      {
         get
         {
            return this.pcieBusSpeed_;
         }

         set
         {
            this.pcieBusSpeed_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for Bayer tile format.
      /// </summary>
      public BayerTileFormat bayerTileFormat
      {
         get
         {
            return this.bayerTileFormat_;
         }

         set
         {
            this.bayerTileFormat_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for bus number.
      /// </summary>
      public UInt16 busNumber
      {
         // Bus and node numbers are 16-bit, unlike most other fields here.
         get
         {
            return this.busNumber_;
         }

         set
         {
            this.busNumber_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for node number.
      /// </summary>
      public UInt16 nodeNumber
      {
         get
         {
            return this.nodeNumber_;
         }

         set
         {
            this.nodeNumber_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for IIDC version.
      /// </summary>
      public UInt32 iidcVersion
      {
         get
         {
            return this.iidcVersion_;
         }

         set
         {
            this.iidcVersion_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for GigE major version.
      /// </summary>
      public UInt32 gigEMajorVersion
      {
         get
         {
            return this.gigEMajorVersion_;
         }

         set
         {
            this.gigEMajorVersion_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for GigE minor version.
      /// </summary>
      public UInt32 gigEMinorVersion
      {
         get
         {
            return this.gigEMinorVersion_;
         }

         set
         {
            this.gigEMinorVersion_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for user defined name.
      /// </summary>
      public string userDefinedName
      {
         get
         {
            return this.userDefinedName_;
         }

         set
         {
            this.userDefinedName_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for XML URL1.
      /// </summary>
      public string xmlURL1
      {
         get
         {
            return this.xmlURL1_;
         }

         set
         {
            this.xmlURL1_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for XML URL2.
      /// </summary>
      public string xmlURL2
      {
         get
         {
            return this.xmlURL2_;
         }

         set
         {
            this.xmlURL2_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for MAC address.
      /// </summary>
      public PhysicalAddress macAddress
      {
         // The MAC and IP address objects are held by reference and stay null until set.
         get
         {
            return this.macAddress_;
         }

         set
         {
            this.macAddress_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for IP address.
      /// </summary>
      public IPAddress ipAddress
      {
         get
         {
            return this.ipAddress_;
         }

         set
         {
            this.ipAddress_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for subnet mask.
      /// </summary>
      public IPAddress subnetMask
      {
         get
         {
            return this.subnetMask_;
         }

         set
         {
            this.subnetMask_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for default gateway.
      /// </summary>
      public IPAddress defaultGateway
      {
         get
         {
            return this.defaultGateway_;
         }

         set
         {
            this.defaultGateway_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for CCP status.
      /// </summary>
      public UInt32 ccpStatus
      {
         get
         {
            return this.ccpStatus_;
         }

         set
         {
            this.ccpStatus_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for application IP.
      /// </summary>
      public UInt32 applicationIPAddress
      {
         // applicationIPAddress is a raw UInt32, unlike the IPAddress fields; nothing here
         // converts it or checks its byte order.
         get
         {
            return this.applicationIPAddress_;
         }
         set
         {
            this.applicationIPAddress_ = value;
         }
      }

      /// <summary>
      /// Getter and setter for application port.
      /// </summary>
      public UInt32 applicationPort
      {
         get
         {
            return this.applicationPort_;
         }
         set
         {
            this.applicationPort_ = value;
         }
      }

      /// <summary>
      /// Configuration ROM of the camera.
      /// </summary>
      public readonly ConfigROM configROM = new ConfigROM();

      // private members
      UInt32 serialNumber_;
      /// <summary>
      /// configROM is readonly, so the reference is fixed but its fields can still change.
      /// </summary>
      InterfaceType interfaceType_;
      DriverType driverType_;
      bool isColorCamera_;
      string modelName_;
      string vendorName_;
      string sensorInfo_;
      string sensorResolution_;
      string driverName_;
      string firmwareVersion_;
      string firmwareBuildTime_;
      BusSpeed maximumBusSpeed_;
      PCIeBusSpeed pcieBusSpeed_;
      BayerTileFormat bayerTileFormat_;
      UInt16 busNumber_;
      UInt16 nodeNumber_;
      UInt32 iidcVersion_;
      UInt32 gigEMajorVersion_;
      UInt32 gigEMinorVersion_;
      string userDefinedName_;
      string xmlURL1_;
      string xmlURL2_;
      PhysicalAddress macAddress_;
      IPAddress ipAddress_;
      IPAddress subnetMask_;
      IPAddress defaultGateway_;
      UInt32 ccpStatus_;   
      UInt32 applicationIPAddress_;
      UInt32 applicationPort_;
   }
}
