/*
 * Provides the shared base for camera property controls with a value type T. It caches the value
 * and the automatic flag in _value and _auto. Reads refresh that cache through RetrieveValue at
 * most once every ten seconds, and writes push the cache back through SetValue. Subclasses supply
 * the device access (RetrieveValue, SetValue, Refresh), the parsing (TryParse) and the change test
 * (AreSignificantlyDifferent). The base class decides when each of these runs and raises
 * AutoChanged or Changed around the writes.
 */
using System;
using System.IO;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.NewDirectShow
{
    public abstract class BasePropertyControl<T> : ComBase, IValuePropertyControlT<T> where T : struct, IComparable<T>
    {
        /// <summary>
        /// Starting at MinValue makes the first read retrieve from the device, because the time
        /// since MinValue is far beyond the ten-second window.
        /// </summary>
        private DateTime _timeLastRetrieved = DateTime.MinValue;
        protected bool _auto;
        protected T _value;
        public abstract PropertyName Name { get; }
        public bool ManualAvailable { get; protected set; }

        public bool Available { get { return ManualAvailable; } }

        public bool AutoAvailable { get; protected set; }

        public virtual bool Automatic
        {
            get
            {
                RetrieveValueIfNotUpToDate();
                return _auto;
            }
            set
            {
                // Does nothing at all, with no event and no write, when the control has no
                // automatic mode.
                if (!AutoAvailable)
                    return;

                // Refreshes the cached value first, so that SetValue sends the current value
                // together with the new flag. AutoChanged fires with null arguments even when the
                // flag is unchanged, and it fires before the device write.
                RetrieveValueIfNotUpToDate();
                _auto = value;
                if (AutoChanged != null)
                {
                    AutoChanged(this, null);
                }
                SetValue();
            }
        }

        public event EventHandler<EventArgs> AutoChanged;

        public T Minimum { get; protected set; }
        public T Maximum { get; protected set; }

        public T Value
        {
            get
            {
                RetrieveValueIfNotUpToDate();
                return _value;
            }
            set
            {
                // Retrieves unconditionally, bypassing the ten-second cache, but does not reset
                // the cache timestamp. While the control is automatic, manual writes are discarded
                // silently.
                RetrieveValue();
                if (_auto)
                {
                    return;
                }
                if (AreSignificantlyDifferent(value, _value))
                {
                    var oldValue = _value;
                    // The arguments are built before _value is overwritten so that they capture
                    // the old value.
                    var evArgs = new CameraPropertyChangedEventArgs(oldValue, value);
                    _value = value;
                    // The device is written before Changed is raised, so handlers see the value
                    // already applied.
                    SetValue();
                    if (Changed != null)
                    {
                        Changed(this, evArgs);
                    }
                }
            }
        }

        public T Default { get; protected set; }

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;


        public void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public void ReadValue(string value)
        {
            PropertyUtils.ReadValue(this, value);
        }

        public void ApplyValue()
        {
            SetValue();
        }

        public virtual CommonPropertyIDs Id
        {
            get { return CommonPropertyIDs.Other; }
        }

        public virtual void Initialize()
        {
        }

        protected abstract bool AreSignificantlyDifferent(T left, T right);

        protected void RetrieveValueIfNotUpToDate()
        {
            // Acts as a ten-second cache. For example, a read at 0 s retrieves, a read at 4 s
            // returns the cached value, and a read at 12 s retrieves again.
            if (DateTime.UtcNow - _timeLastRetrieved < new TimeSpan(0,0,10))
                return;

            RetrieveValue();
            // The timestamp is taken after the retrieve, so the window counts from when the fetch
            // finished.
            _timeLastRetrieved = DateTime.UtcNow;
        }

        public bool StopPreviewWhenChanging { get; private set; }


        public virtual string ToolTip
        {
            get { return null; }
        }

        public virtual string ValueText
        {
            // Goes through Value, so it can trigger a device read when the cache is stale.
            get { return Value.ToString(); }
        }

        public void SetEnabled(bool value)
        {
            // Every call throws NotSupportedException, while Enabled below always reports true.
            throw new NotSupportedException();
        }

        public bool DeviceIndependent
        {
            get { return false; }
        }

        public virtual int LoadOrder
        {
            get { return 0; }
        }

        public virtual string ValueAsString
        {
            get { return Value.ToString(); }
        }

        public bool Enabled
        {
            get
            {
                return true;
            }
        }

        public bool IsFromCamera { get; set; }

        public virtual string BlocksProfileSaving() => null;

        public abstract void Refresh();
        /// <summary>
        /// Subclasses load the cached fields from the device here and write them back in SetValue.
        /// The base class decides when each of these runs.
        /// </summary>
        protected abstract void RetrieveValue();
        protected abstract void SetValue();
        public abstract T? TryParse(string text);
    }
}
