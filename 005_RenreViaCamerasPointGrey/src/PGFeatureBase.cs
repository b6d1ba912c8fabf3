/*
 * Common base for camera-property features: it holds the camera, the property type and an
 * availability predicate, and requires subclasses to switch the property on or off.
 */
using System;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using FlyCapture2Managed;

namespace RenreVia.Cameras.PointGrey
{
    internal abstract class PGFeatureBase : FeatureBase
    {
        protected readonly PropertyType _propType;
        protected readonly ManagedCameraBase _camera;
        protected readonly Func<bool> _enableFunc;

        protected PGFeatureBase(PropertyName name, ManagedCameraBase cam,
            PropertyType propType, Func<bool> enableFunc = null) : base(name)
        {
            // A null predicate becomes one that always returns true.
            _enableFunc = enableFunc ?? (() => true);
            _camera = cam;
            _propType = propType;
        }

        public abstract void TryEnable(bool b);
    }
}
