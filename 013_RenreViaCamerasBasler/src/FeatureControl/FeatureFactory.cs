/*
 * Creates feature wrappers for one device handle and turns construction failures into logged
 * warnings and null results, so callers must check for null. The constructor first walks the whole
 * node map and logs each available node with its display name and type. The int and float builders
 * accept a secondary id, tried once the primary fails. BuildIntOrFloatFeature instead chooses
 * between a float node and an integer node by checking the node type, preferring float.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PylonC.NET;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Basler.FeatureControl
{
    internal class FeatureFactory
    {
        private readonly PYLON_DEVICE_HANDLE _hDev;


        public FeatureFactory(PYLON_DEVICE_HANDLE hDev)
        {
            // This loop only writes log lines; nothing it reads is kept.
            var hNodeMap = Pylon.DeviceGetNodeMap(hDev);
            var cnt = GenApi.NodeMapGetNumNodes(hNodeMap);
            for (uint i = 0; i < cnt; ++i)
            {
                var hNode = GenApi.NodeMapGetNodeByIndex(hNodeMap, i);
                var fname = GenApi.NodeGetName(hNode);
                var displayName = GenApi.NodeGetDisplayName(hNode);
                var avail = GenApi.NodeIsAvailable(hNode);
                if (!avail) continue;
                var type = GenApi.NodeGetType(hNode);
                Logger.Info(String.Format("Found Node : {0} - '{1}' - {2}", fname, displayName, type));
            }

            _hDev = hDev;
        }


        public IntFeature BuildIntFeature(PropertyName name, IntFeatureIds featureId,
            IntFeatureIds secondaryId = IntFeatureIds.None)
        {
            try
            {
                return new IntFeature(name, _hDev, featureId);
            }
            catch (Exception ex)
            {
                // Recurses with the secondary id and no further fallback, so at most two names are
                // tried; if the secondary also fails, the warning names the secondary id rather
                // than the first one.
                if (secondaryId != IntFeatureIds.None)
                    return BuildIntFeature(name, secondaryId);
                Logger.Warn(ex, "Building Int Feature : " + featureId);
                return null;
            }
        }

        public FeatureBase BuildIntOrFloatFeature(PropertyName name, IntFeatureIds intId, FloatFeatureIds floatId)
        {
            // Float is checked first, so a camera that exposes both names yields a FloatFeature; a
            // name that exists with the wrong node type only logs a warning and falls through to
            // the integer check.
            if (Pylon.DeviceFeatureIsAvailable(_hDev, floatId.ToString()))
            {
                var hNode = GenApi.NodeMapGetNode(Pylon.DeviceGetNodeMap(_hDev), floatId.ToString());
                var nodeType = GenApi.NodeGetType(hNode);
                if (nodeType == EGenApiNodeType.FloatNode)
                    return new FloatFeature(name, _hDev, floatId);
                Logger.Warn(string.Format("A node called {0} exists, but was not a float node.", floatId));
            }

            if (Pylon.DeviceFeatureIsAvailable(_hDev, intId.ToString()))
            {
                var hNode = GenApi.NodeMapGetNode(Pylon.DeviceGetNodeMap(_hDev), intId.ToString());
                var nodeType = GenApi.NodeGetType(hNode);
                if (nodeType == EGenApiNodeType.IntegerNode)
                    return new IntFeature(name, _hDev, intId);
                Logger.Warn(string.Format("A node called {0} exists, but was not an integer node.", intId));
            }

            // Reached when neither name is available with the expected node type; callers get
            // null.
            Logger.Warn(string.Format("Unable to find a node for {0} or {1}", intId, floatId));
            return null;
        }


        public BoolFeature BuildBoolFeature(PropertyName name, BoolFeatureIds featureId)
        {
            try
            {
                return new BoolFeature(name, _hDev, featureId);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Building Bool Feature : " + featureId);
                return null;
            }
        }

        public FloatFeature BuildFloatFeature(PropertyName name, FloatFeatureIds featureId,
            FloatFeatureIds secondaryId = FloatFeatureIds.None)
        {
            try
            {
                return new FloatFeature(name, _hDev, featureId);
            }
            catch (Exception ex)
            {
                // Same single-step fallback as BuildIntFeature. FloatFeature's constructor also
                // reads the value, minimum and maximum, so a failed read there triggers the
                // fallback too.
                if (secondaryId != FloatFeatureIds.None)
                    return BuildFloatFeature(name, secondaryId);
                Logger.Warn(ex, "Building Float Feature : " + featureId);
                return null;
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public StringFeature BuildStringFeature(PropertyName name, StringFeatureIds featureId)
        {
            try
            {
                return new StringFeature(name, _hDev, featureId);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Building String Feature : " + featureId);
                return null;
            }
        }

        public EnumFeature BuildEnumFeature(PropertyName name, EnumFeatureIds featureId)
        {
            try
            {
                // EnumFeature's constructor also throws on a missing or non-enumeration node,
                // which ends here as well.
                return new EnumFeature(name, _hDev, featureId);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Building Enum Feature : " + featureId);
                return null;
            }
        }


        internal PYLON_DEVICE_HANDLE GetDeviceHandle()
        {
            return _hDev;
        }
    }
}
