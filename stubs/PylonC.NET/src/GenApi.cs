// Stands in for PylonC.NET's GenApi class (GenICam node map access): node queries and enumeration
// entries over the SimulatedCamera's node map.
namespace PylonC.NET
{
    public static class GenApi
    {
        private static SimNode Node(NODE_HANDLE h) => h.IsValid ? Pylon.Device(h.DeviceId).Find(h.Name) : null;

        public static uint NodeMapGetNumNodes(NODEMAP_HANDLE m) => (uint)Pylon.Device(m.DeviceId).NodeCount;

        public static NODE_HANDLE NodeMapGetNodeByIndex(NODEMAP_HANDLE m, uint index)
            => new NODE_HANDLE { DeviceId = m.DeviceId, Name = Pylon.Device(m.DeviceId).NodeNameAt(index) };

        public static NODE_HANDLE NodeMapGetNode(NODEMAP_HANDLE m, string name)
            => Pylon.Device(m.DeviceId).Find(name) == null ? new NODE_HANDLE() : new NODE_HANDLE { DeviceId = m.DeviceId, Name = name };

        public static string NodeGetName(NODE_HANDLE h) => Node(h)?.Name;
        /// <summary>
        /// Display name and description both give the node's name here, whereas GenApi gives each
        /// its own text.
        /// </summary>
        public static string NodeGetDisplayName(NODE_HANDLE h) => Node(h)?.Name;
        public static string NodeGetDescription(NODE_HANDLE h) => Node(h)?.Name;
        public static EGenApiNodeType NodeGetType(NODE_HANDLE h) => Node(h)?.Type ?? EGenApiNodeType.UnknownNodeType;
        public static bool NodeIsImplemented(NODE_HANDLE h) => Node(h) != null;
        public static bool NodeIsAvailable(NODE_HANDLE h) => Node(h)?.Available() ?? false;
        /// <summary>
        /// Every available node counts as readable here, whereas GenApi also checks the node's
        /// access mode.
        /// </summary>
        public static bool NodeIsReadable(NODE_HANDLE h) => NodeIsAvailable(h);
        public static bool NodeIsWritable(NODE_HANDLE h) => NodeIsAvailable(h) && Node(h).Writable;

        public static uint EnumerationGetNumEntries(NODE_HANDLE h) => (uint)(Node(h)?.Entries.Count ?? 0);

        public static NODE_HANDLE EnumerationGetEntryByIndex(NODE_HANDLE h, uint index)
            => new NODE_HANDLE { DeviceId = h.DeviceId, Name = "EnumEntry_" + h.Name + "_" + Node(h).Entries[(int)index] };
    }
}
