/*
 * Wraps camera property controls so that most member calls are sent through a WPF Dispatcher
 * captured when the wrapper is built. This lets code on other threads use controls that belong to
 * that dispatcher's thread. The abstract base forwards the members common to all controls. Each
 * subclass adds the members of one control kind (discrete list, resolution, integer, double, and
 * two exposure variants) and keeps its own typed reference to the same wrapped object. Event
 * subscriptions and a few properties pass straight through without the dispatcher.
 * IntPropertyProxy puts a cached integer value on top of an integer thread proxy, so repeated
 * reads of Value need no dispatcher round trip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Threading;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.DS3
{
    /// <summary>
    /// Base of the dispatcher-forwarding wrappers; subclasses must supply ValueAsString, which each
    /// derived class builds from its own typed Value.
    /// </summary>
    internal abstract class PropertyControlThreadProxy : IBasePropertyControl
    {
        /// <summary>
        /// Wrapped control typed as the common interface; subclasses hold a second, more specific
        /// reference to the same instance.
        /// </summary>
        private readonly IBasePropertyControl _impl;
        /// <summary>
        /// Protected so that subclasses route their added members through the same dispatcher.
        /// </summary>
        protected Dispatcher _dispatcher;

        public abstract string ValueAsString { get; }

        /// <summary>
        /// Must be called on the thread whose dispatcher should run the wrapped calls, because the
        /// dispatcher is taken from the constructing thread rather than passed in.
        /// </summary>
        public PropertyControlThreadProxy(IBasePropertyControl impl)
        {
            // Dispatcher.CurrentDispatcher returns the dispatcher of the calling thread, creating
            // one if that thread has none.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _impl = impl;
        }

        /// <summary>
        /// Each read is a separate trip through RunSyncInUIThread, so reading several properties in
        /// a row costs one dispatch per property.
        /// </summary>
        public PropertyName Name { get { return _dispatcher.RunSyncInUIThread(() => _impl.Name); } }
        public CommonPropertyIDs Id { get { return _dispatcher.RunSyncInUIThread(() => _impl.Id); } }
        public bool Available { get { return _dispatcher.RunSyncInUIThread(() => _impl.Available); } }
        /// <summary>
        /// Subscription does not go through the dispatcher: handlers are attached on the caller's
        /// thread and run on whichever thread the wrapped control raises the event.
        /// </summary>
        public event EventHandler<CameraPropertyChangedEventArgs> Changed
        {
            add { _impl.Changed += value; }

            remove { _impl.Changed -= value; }
        }

        public void Initialize()
        {
            _dispatcher.RunSyncInUIThread(() => { _impl.Initialize(); });
        }

        /// <summary>
        /// The TextWriter is handed to the wrapped control inside the dispatched call, so it is
        /// written to from the dispatcher's thread.
        /// </summary>
        public void WriteValue(TextWriter tw)
        {
            _dispatcher.RunSyncInUIThread(() => { _impl.WriteValue(tw); });
        }

        public void ReadValue(string value)
        {
            _dispatcher.RunSyncInUIThread(() => { _impl.ReadValue(value); });
        }

        public void Refresh()
        {
            _dispatcher.RunSyncInUIThread(() => { _impl.Refresh(); });
        }

        public bool StopPreviewWhenChanging { get { return _dispatcher.RunSyncInUIThread(() => _impl.StopPreviewWhenChanging); } }
        public string ToolTip { get { return _dispatcher.RunSyncInUIThread(() => _impl.ToolTip); } }
        public bool Enabled { get { return _dispatcher.RunSyncInUIThread(() => _impl.Enabled); } }
        public void SetEnabled(bool value) { _dispatcher.RunSyncInUIThread(() => { _impl.SetEnabled(value); }); }
        public void ApplyValue() { _dispatcher.RunSyncInUIThread(() => { _impl.ApplyValue(); }); }

        /// <summary>
        /// Fixed at false for every wrapper, whatever the wrapped control would report.
        /// </summary>
        public bool DeviceIndependent { get { return false; } }

        /// <summary>
        /// LoadOrder and IsFromCamera go straight to the wrapped control without the dispatcher,
        /// unlike most other members.
        /// </summary>
        public int LoadOrder { get { return _impl.LoadOrder; } }

        public bool IsFromCamera { get { return _impl.IsFromCamera; } set { _impl.IsFromCamera = value; } }

        /// <summary>
        /// Returns the wrapped control's answer unchanged; the meaning of the string is set by the
        /// implementation.
        /// </summary>
        public string BlocksProfileSaving() { return _dispatcher.RunSyncInUIThread(() => _impl.BlocksProfileSaving()); }
    }

    /// <summary>
    /// Adds the members of a control that offers a list of string choices, forwarding each through
    /// the dispatcher.
    /// </summary>
    internal class DiscretePropertyControlThreadProxy : PropertyControlThreadProxy, IDiscreteValuePropertyControl
    {
        /// <summary>
        /// Same object as the base's wrapped control, kept with its discrete type so the added
        /// members can reach it.
        /// </summary>
        private readonly IDiscreteValuePropertyControl _impl;

        public DiscretePropertyControlThreadProxy(IDiscreteValuePropertyControl impl)
            : base(impl)
        {
            _impl = impl;
        }

        public bool ManualAvailable { get { return _dispatcher.RunSyncInUIThread(() => _impl.ManualAvailable); } }
        public bool AutoAvailable { get { return _dispatcher.RunSyncInUIThread(() => _impl.AutoAvailable); } }
        /// <summary>
        /// Both getter and setter are dispatched, so assigning Automatic from a worker thread
        /// changes the control on the dispatcher's thread.
        /// </summary>
        public bool Automatic { get { return _dispatcher.RunSyncInUIThread(() => _impl.Automatic); } set { _dispatcher.RunSyncInUIThread(() => { _impl.Automatic = value; }); } }
        /// <summary>
        /// Like Changed in the base, AutoChanged and AvailableValuesChanged are attached directly,
        /// with no dispatching.
        /// </summary>
        public event EventHandler<EventArgs> AutoChanged
        {
            add
            {
                _impl.AutoChanged += value;
            }
            remove
            {
                _impl.AutoChanged -= value;
            }
        }
        /// <summary>
        /// The sequence is returned as the wrapped control gives it; if it is lazily evaluated,
        /// enumerating it later happens on the caller's thread, not the dispatcher's.
        /// </summary>
        public IEnumerable<string> AvailableValues { get { return _dispatcher.RunSyncInUIThread(() => _impl.AvailableValues); } }
        public event EventHandler<EventArgs> AvailableValuesChanged
        {
            add
            {
                _impl.AvailableValuesChanged += value;
            }
            remove
            {
                _impl.AvailableValuesChanged -= value;
            }
        }
        public string Value { get { return _dispatcher.RunSyncInUIThread(() => _impl.Value); } set { _dispatcher.RunSyncInUIThread(() => { _impl.Value = value; }); } }
        public bool HasProperties { get { return _dispatcher.RunSyncInUIThread(() => _impl.HasProperties); } }
        public string PropertiesButtonText { get { return _dispatcher.RunSyncInUIThread(() => _impl.PropertiesButtonText); } }
        /// <summary>
        /// The parent window is passed as given into the dispatched call.
        /// </summary>
        public void ShowProperties(System.Windows.Forms.IWin32Window parentWindow)
        {
            _dispatcher.RunSyncInUIThread(() => { _impl.ShowProperties(parentWindow); });
        }

        public bool CanAddNewValues { get { return _dispatcher.RunSyncInUIThread(() => _impl.CanAddNewValues); } }

        /// <summary>
        /// Reads Value, so ValueAsString also costs one dispatch.
        /// </summary>
        public override string ValueAsString { get { return Value; } }
    }

    /// <summary>
    /// Adds the size queries of a resolution control; the discrete members come from the base.
    /// </summary>
    internal class ResolutionThreadProxy : DiscretePropertyControlThreadProxy, IResolution
    {
        private readonly IResolution _impl;

        public ResolutionThreadProxy(IResolution impl)
            : base(impl)
        {
            _impl = impl;
        }

        /// <summary>
        /// Size is a struct, so the result is copied back out of the dispatched call.
        /// </summary>
        public System.Drawing.Size GetSize()
        {
            return _dispatcher.RunSyncInUIThread(() => _impl.GetSize());
        }

        public System.Drawing.Size GetSensorSize()
        {
            return _dispatcher.RunSyncInUIThread(() => _impl.GetSensorSize());
        }

        public System.Drawing.Size GetMaxBinnedSize()
        {
            return _dispatcher.RunSyncInUIThread(() => _impl.GetMaxBinnedSize());
        }
    }

    /// <summary>
    /// Integer counterpart of the discrete wrapper, exposing range, step, default and parsing
    /// through the dispatcher.
    /// </summary>
    internal class IntPropertyControlThreadProxy : PropertyControlThreadProxy, IIntPropertyControl
    {
        private readonly IIntPropertyControl _impl;

        public IntPropertyControlThreadProxy(IIntPropertyControl impl)
            : base(impl)
        {
            _impl = impl;
        }

        public string ValueText { get { return _dispatcher.RunSyncInUIThread(() => _impl.ValueText); } }

        public bool ManualAvailable { get { return _dispatcher.RunSyncInUIThread(() => _impl.ManualAvailable); } }
        public bool AutoAvailable { get { return _dispatcher.RunSyncInUIThread(() => _impl.AutoAvailable); } }
        public bool Automatic { get { return _dispatcher.RunSyncInUIThread(() => _impl.Automatic); } set { _dispatcher.RunSyncInUIThread(() => { _impl.Automatic = value; }); } }
        public event EventHandler<EventArgs> AutoChanged
        {
            add
            {
                _impl.AutoChanged += value;
            }
            remove
            {
                _impl.AutoChanged -= value;
            }
        }
        public int Minimum { get { return _dispatcher.RunSyncInUIThread(() => _impl.Minimum); } }
        public int Maximum { get { return _dispatcher.RunSyncInUIThread(() => _impl.Maximum); } }
        public int Default { get { return _dispatcher.RunSyncInUIThread(() => _impl.Default); } }
        public int Value { get { return _dispatcher.RunSyncInUIThread(() => _impl.Value); } set { _dispatcher.RunSyncInUIThread(() => { _impl.Value = value; }); } }
        /// <summary>
        /// Parsing also runs in the dispatched call, so the result follows the wrapped control's
        /// own rules; a null result comes back unchanged.
        /// </summary>
        public int? TryParse(string text) { return _dispatcher.RunSyncInUIThread(() => _impl.TryParse(text)); }
        public int Step { get { return _dispatcher.RunSyncInUIThread(() => _impl.Step); } }

        /// <summary>
        /// Built from one dispatched read of Value; for example, a value of 250 yields "250".
        /// </summary>
        public override string ValueAsString { get { return Value.ToString(); } }
    }

    /// <summary>
    /// Integer control that also reports exposure in milliseconds; the integer members come from
    /// the base wrapper.
    /// </summary>
    internal class ExposureIntThreadProxy : IntPropertyControlThreadProxy, IIntExposureProperty
    {
        /// <summary>
        /// Holds the same wrapped object seen through its exposure interface, to which the
        /// constructor's IIntExposureProperty argument is assignable.
        /// </summary>
        private readonly IExposurePropertyControl _impl;

        public double ExposureMs
        {
            get { return _dispatcher.RunSyncInUIThread(() => _impl.ExposureMs); }
            set { _dispatcher.RunSyncInUIThread(() => { _impl.ExposureMs = value; }); }
        }

        public RawExposureValueType ExposureValueType { get { return _dispatcher.RunSyncInUIThread(() => _impl.ExposureValueType); } }
        /// <summary>
        /// ResolutionMs is read directly, not through the dispatcher.
        /// </summary>
        public double ResolutionMs { get { return _impl.ResolutionMs; } }

        public ExposureIntThreadProxy(IIntExposureProperty impl) : base(impl)
        {
            _impl = impl;
        }
    }

    /// <summary>
    /// Double counterpart of the integer wrapper, adding logarithmic and display-scaling queries.
    /// </summary>
    internal class DoublePropertyControlThreadProxy : PropertyControlThreadProxy, IDoublePropertyControl
    {
        private readonly IDoublePropertyControl _impl;

        public DoublePropertyControlThreadProxy(IDoublePropertyControl impl)
            : base(impl)
        {
            _impl = impl;
        }

        public string ValueText { get { return _dispatcher.RunSyncInUIThread(() => _impl.ValueText); } }

        public bool ManualAvailable { get { return _dispatcher.RunSyncInUIThread(() => _impl.ManualAvailable); } }
        public bool AutoAvailable { get { return _dispatcher.RunSyncInUIThread(() => _impl.AutoAvailable); } }
        public bool Automatic { get { return _dispatcher.RunSyncInUIThread(() => _impl.Automatic); } set { _dispatcher.RunSyncInUIThread(() => { _impl.Automatic = value; }); } }
        public event EventHandler<EventArgs> AutoChanged
        {
            add
            {
                _impl.AutoChanged += value;
            }
            remove
            {
                _impl.AutoChanged -= value;
            }
        }
        public double Minimum { get { return _dispatcher.RunSyncInUIThread(() => _impl.Minimum); } }
        public double Maximum { get { return _dispatcher.RunSyncInUIThread(() => _impl.Maximum); } }
        public double Default { get { return _dispatcher.RunSyncInUIThread(() => _impl.Default); } }
        public double Value { get { return _dispatcher.RunSyncInUIThread(() => _impl.Value); } set { _dispatcher.RunSyncInUIThread(() => { _impl.Value = value; }); } }
        public double? TryParse(string text) { return _dispatcher.RunSyncInUIThread(() => _impl.TryParse(text)); }
        public bool Logarithmic { get { return _dispatcher.RunSyncInUIThread(() => _impl.Logarithmic); } }
        public double DisplayScaling { get { return _dispatcher.RunSyncInUIThread(() => _impl.DisplayScaling); } }

        /// <summary>
        /// double.ToString with no arguments uses the calling thread's culture, so 2.5 becomes
        /// "2.5" or "2,5" depending on that culture.
        /// </summary>
        public override string ValueAsString { get { return Value.ToString(); } }
    }

    /// <summary>
    /// Double-valued exposure wrapper, matching ExposureIntThreadProxy member for member.
    /// </summary>
    internal class ExposureDoubleThreadProxy : DoublePropertyControlThreadProxy, IDoubleExposureProperty
    {
        private readonly IExposurePropertyControl _impl;

        public double ExposureMs
        {
            get { return _dispatcher.RunSyncInUIThread(() => _impl.ExposureMs); }
            set { _dispatcher.RunSyncInUIThread(() => { _impl.ExposureMs = value; }); }
        }

        public RawExposureValueType ExposureValueType { get { return _dispatcher.RunSyncInUIThread(() => _impl.ExposureValueType); } }
        /// <summary>
        /// As in the integer exposure wrapper, read without the dispatcher.
        /// </summary>
        public double ResolutionMs { get { return _impl.ResolutionMs; } }

        public ExposureDoubleThreadProxy(IDoubleExposureProperty impl) : base(impl)
        {
            _impl = impl;
        }
    }

    /// <summary>
    /// Integer control that keeps the last known Value locally and forwards everything else to an
    /// internal thread proxy.
    /// </summary>
    internal class IntPropertyProxy : IIntPropertyControl
    {
        /// <summary>
        /// Always an IntPropertyControlThreadProxy created in the constructor, so this class must
        /// also be constructed on the thread that owns the dispatcher.
        /// </summary>
        private readonly IIntPropertyControl _impl;
        /// <summary>
        /// Cached value, updated only by the constructor, ReadValue, Refresh and the Value setter.
        /// </summary>
        private int _value;

        public IntPropertyProxy(IIntPropertyControl impl)
        {
            _impl = new IntPropertyControlThreadProxy(impl);
            // Seeds the cache with one marshalled read at construction. Changes made by the device
            // afterwards do not update the cache until Refresh or ReadValue is called.
            _value = _impl.Value;
        }

        public PropertyName Name { get { return _impl.Name; } }
        public CommonPropertyIDs Id { get { return _impl.Id; } }
        public bool Available { get { return _impl.Available; } }
        public event EventHandler<CameraPropertyChangedEventArgs> Changed
        {
            add { _impl.Changed += value; }

            remove { _impl.Changed -= value; }
        }

        public void Initialize() { _impl.Initialize(); }

        public void WriteValue(TextWriter tw) { _impl.WriteValue(tw); }

        /// <summary>
        /// After the wrapped control parses the text, the cache is reloaded from it, so Value shows
        /// what the control accepted rather than the raw string.
        /// </summary>
        public void ReadValue(string value) { _impl.ReadValue(value); _value = _impl.Value; }

        /// <summary>
        /// Refresh is how changes made on the device side are picked up. For example, with a cache
        /// of 10 and a device now at 12, Value returns 10 until Refresh, then 12.
        /// </summary>
        public void Refresh() { _impl.Refresh(); _value = _impl.Value; }

        public void ApplyValue() { _impl.ApplyValue(); }

        public bool StopPreviewWhenChanging { get { return _impl.StopPreviewWhenChanging; } }
        public string ToolTip { get { return _impl.ToolTip; } }
        public bool Enabled { get { return _impl.Enabled; } }
        public void SetEnabled(bool value) { _impl.SetEnabled(value); }

        public string ValueText { get { return _impl.ValueText; } }

        public bool ManualAvailable { get { return _impl.ManualAvailable; } }
        public bool AutoAvailable { get { return _impl.AutoAvailable; } }
        public bool Automatic { get { return _impl.Automatic; } set { _impl.Automatic = value; } }
        public event EventHandler<EventArgs> AutoChanged
        {
            add
            {
                _impl.AutoChanged += value;
            }
            remove
            {
                _impl.AutoChanged -= value;
            }
        }
        public int Minimum { get { return _impl.Minimum; } }
        public int Maximum { get { return _impl.Maximum; } }
        public int Default { get { return _impl.Default; } }
        /// <summary>
        /// The getter returns the cache with no dispatch; the setter stores the value locally and
        /// then writes it through the thread proxy.
        /// </summary>
        public int Value { get { return _value; } set { _value = value; _impl.Value = value; } }
        public int? TryParse(string text) { return _impl.TryParse(text); }
        public int Step { get { return _impl.Step; } }

        public bool DeviceIndependent { get { return false; } }

        public int LoadOrder { get { return _impl.LoadOrder; } }
        /// <summary>
        /// Uses the cached Value, so it never dispatches.
        /// </summary>
        public string ValueAsString { get { return Value.ToString(); } }

        /// <summary>
        /// Goes to the thread proxy, which in turn passes IsFromCamera straight through to the
        /// wrapped control.
        /// </summary>
        public bool IsFromCamera { get { return _impl.IsFromCamera; } set { _impl.IsFromCamera = value; } }

        public string BlocksProfileSaving() { return _impl.BlocksProfileSaving(); }
    }
}
