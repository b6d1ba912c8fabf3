/*
 * Read-only view of one node in a device topology tree: its GUID, device ID, node type, interface
 * type, child nodes and port types. Children and ports are held in lists read by position. Static
 * helpers translate node and port enums to and from their native counterparts by numeric cast.
 * Dispose has no resources to release.
 */
using System;
using System.Collections.Generic;

namespace FlyCapture2Managed
{
   public class ManagedTopologyNode : IDisposable
   {
      //
      // Types of nodes.
      //
      public enum NodeType
      {
         Computer = 0,
         Bus = 1,
         Camera = 2,
         Node = 3,
      }

      //
      // Types of ports on each node.
      //
      public enum PortType
      {
         /// <summary>
         /// Numbering starts at 1, so a zero cast into this enum names no member.
         /// </summary>
         NotConnected = 1,
         ConnectedToParent = 2,
         ConnectedToChild = 3,
      }

      private ManagedMELREMEXGuid m_guid;
      private int m_deviceId;
      private InterfaceType m_interfaceType;
      private NodeType m_nodeType;
      private List<ManagedTopologyNode> m_children;
      private List<PortType> m_ports;

      private ManagedTopologyNode()
      {
      }

      public ManagedTopologyNode( ManagedTopologyNode other )
      {
         m_guid = other.m_guid;
         m_deviceId = other.m_deviceId;
         m_nodeType = other.m_nodeType;
         m_interfaceType = other.m_interfaceType;
         // The lists are shared, not copied, so the new node and the source see the same children
         // and ports.
         m_children = other.m_children;
         m_ports = other.m_ports;
      }

      public ManagedMELREMEXGuid GetGuid()
      {
         return m_guid;
      }

      public int GetDeviceId()
      {
         return m_deviceId;
      }

      public NodeType GetNodeType()
      {
         return m_nodeType;
      }

      public InterfaceType GetInterfaceType()
      {
         return m_interfaceType;
      }

      public uint GetNumChildren()
      {
         // Throws NullReferenceException if the lists were never assigned, as with the private
         // constructor.
         return (uint)m_children.Count;
      }

      public ManagedTopologyNode GetChild( uint position )
      {
         // A position past the end throws ArgumentOutOfRangeException. Values above int.MaxValue
         // wrap to negative numbers and throw the same.
         return m_children[ (int)position ];
      }

      public uint GetNumPorts()
      {
         return (uint)m_ports.Count;
      }

      public PortType GetPortType( uint position )
      {
         return m_ports[ (int)position ];
      }

      internal static FlyCapture2.TopologyNode.PortType TranslatePortType( PortType portType )
      {
         // Example: ConnectedToChild (3) becomes native value 3, and no range check is made.
         return (FlyCapture2.TopologyNode.PortType)portType;
      }

      internal static PortType TranslatePortType( FlyCapture2.TopologyNode.PortType portType )
      {
         return (PortType)portType;
      }

      internal static FlyCapture2.TopologyNode.NodeType TranslateNodeType( NodeType portType )
      {
         return (FlyCapture2.TopologyNode.NodeType)portType;
      }

      internal static NodeType TranslateNodeType( FlyCapture2.TopologyNode.NodeType portType )
      {
         return (NodeType)portType;
      }

      private List<ManagedTopologyNode> GetChildren()
      {
         return m_children;
      }

      private List<PortType> GetPorts()
      {
         return m_ports;
      }

      protected virtual void Dispose( bool disposing )
      {
      }

      public void Dispose()
      {
         Dispose( true );
         GC.SuppressFinalize( this );
      }
   }
}
