/*
 * Wraps a focuser and a telescope mount behind proxy objects that are created when Connected is
 * set to true and disposed when it is set to false. Focuser gets its proxy by ID from a finder,
 * and each of its device members throws unless it is connected. Mount opens its proxy by name. For
 * the on-camera ST4 name it instead builds a proxy around the selected camera's ST4 guide control,
 * and most of its members call the proxy directly, so they need Connected to be true first. Mount
 * also listens to the application's capture events and drops an ST4 proxy when a capture starts or
 * is aborted. Disposing either object sets Connected to false and traces any failure instead of
 * throwing it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using RenreVia.Base;
using RenreVia.UI;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.UI.Hardware;
using Grid = System.Windows.Controls.Grid;
using UserControl = System.Windows.Controls.UserControl;
using IWin32Window = System.Windows.Forms.IWin32Window;
using MessageBox = System.Windows.Forms.MessageBox;
using System.Windows.Forms;
using RenreVia.Properties;

namespace RenreVia.Models
{
    public class Focuser : INamed, IDisposable
    {
        /// <summary>
        /// Null while disconnected; the Connected setter alone creates, connects, disconnects and
        /// disposes it.
        /// </summary>
        private IFocuserProxy _proxy;

        public override string ToString()
        {
            return Name;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Going through the Connected setter disconnects and disposes the proxy; any
                // exception is traced so Dispose itself does not throw.
                Connected = false;
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Disposing of focuser", ex);
            }
        }

        public Focuser(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string Name { get; }
        public string ID { get; }
        public int Position
        {
            get
            {
                CheckConnected();
                return _proxy.Position;
            }
            set
            {
                CheckConnected();
                _proxy.Position = value;
            }
        }

        public int Maximum
        {
            get
            {
                CheckConnected();
                return _proxy.Maximum;
            }
        }

        public int MaxMove
        {
            get
            {
                CheckConnected();
                return _proxy.MaxMove;
            }
        }

        public void Stop()
        {
            CheckConnected();
            _proxy.Stop();
        }

        public bool IsMoving
        {
            get
            {
                CheckConnected();
                return _proxy.IsMoving;
            }
        }

        internal IWPFUIProvidingPropertyControl GetControl()
        {
            CheckConnected();
            // The returned control is given the live proxy, so it stops working once Connected is
            // set to false and the proxy is disposed.
            return new FocuserUIControl(_proxy);
        }

        private void CheckConnected()
        {
            // Connected is false both when there is no proxy and when an existing proxy reports
            // itself disconnected.
            if (!Connected)
            {
                throw new InvalidOperationException("Operation only possible when focuser has Connected = true");
            }
        }

        public void ShowProperties(IWin32Window parent)
        {
            // When connected, only the proxy's connection is dropped for the dialog, keeping the
            // same proxy object so it can be reconnected afterwards.
            bool wasConnected = false;
            if (Connected)
            {
                _proxy.Connected = false;
                wasConnected = true;
            }
            if (_proxy == null)
            {
                // With no proxy, a temporary one is created just for the dialog and disposed right
                // after, leaving the focuser disconnected.
                using (var proxy = CreateProxy())
                {
                    proxy.ShowProperties(parent);
                }
            }
            else
            {
                _proxy.ShowProperties(parent);
            }
            if (wasConnected)
            {
                _proxy.Connected = true;
            }
        }

        public bool Connected
        {
            // Reads the proxy's own state, so a proxy that exists but has lost its connection
            // reports false.
            get => _proxy?.Connected ?? false;
            set
            {
                if (value)
                {
                    if (_proxy == null)
                    {
                        _proxy = CreateProxy();
                        try
                        {
                            // If connecting fails, the new proxy is disposed and cleared before
                            // rethrowing, so the next attempt starts from a fresh proxy.
                            _proxy.Connected = true;
                        }
                        catch (Exception)
                        {
                            _proxy.Dispose();
                            _proxy = null;
                            throw;
                        }
                    }
                    else if (!_proxy.Connected)
                    {
                        // An existing but disconnected proxy is reconnected rather than replaced.
                        _proxy.Connected = true;
                    }
                }
                else
                {
                    if (_proxy != null)
                    {
                        // The proxy is disconnected before disposal and then discarded, so the
                        // next connect asks the finder for a new one.
                        _proxy.Connected = false;
                        _proxy.Dispose();
                        _proxy = null;
                    }
                }
            }
        }

        private IFocuserProxy CreateProxy()
        {
            try
            {
                return Focusers.FocuserFinder.GetFocuser(ID);
            }
            catch (Exception ex)
            {
                // Traces with the ID and rethrows, so callers still receive the original
                // exception.
                Tracer.TraceException("Creating focuser " + ID, ex);
                throw;
            }
        }

    }

    public class Mount : INamed, IDisposable
    {
        /// <summary>
        /// Unlike Focuser, the mount counts as connected whenever this is non-null; the proxy is
        /// never queried.
        /// </summary>
        private IMountProxy _proxy;

        public override string ToString()
        {
            return Name;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                Connected = false;
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Disposing of mount", ex);
            }
        }

        public Mount(Application applicationModel, string name)
        {
            Application = applicationModel;
            Application.OnCaptureEvent += ApplicationOnOnCaptureEvent;
            Name = name;
        }

        private void ApplicationOnOnCaptureEvent(object sender, CaptureEventArgs captureEventArgs)
        {
            switch (captureEventArgs.CaptureEvent)
            {
                case CaptureEvents.CaptureStarted:
                case CaptureEvents.FocusCaptureStarted:
                case CaptureEvents.CaptureAborted:
                    // Only the ST4 proxy is discarded here, so the next connect rebuilds it from
                    // whichever camera is selected then.
                    if (IsST4())
                    {
                        _proxy?.Dispose();
                        _proxy = null;
                    }
                    break;
            }
        }
        
        public string Name { get; }

        public void ShowProperties(IWin32Window parent)
        {
            if (IsST4())
            {
                // The ST4 mount is handled before any connection attempt, so no proxy is created
                // for it here.
                MessageBox.Show(parent, "There are no properties available for this mount.");
                return;
            }
            bool wasConnected = true;
            // Connects temporarily if needed; an exception from opening the device propagates and
            // skips the dialog.
            if (!Connected)
            {
                Connected = true;
                wasConnected = false;
            }
            _proxy?.Configure(parent);

            // Disconnects only what this method connected, leaving an already connected mount as
            // it was.
            if (!wasConnected && Connected)
            {
                Connected = false;
            }
        }

        public bool Connected
        {
            get => _proxy != null;
            set
            {
                if (value)
                {
                    if (_proxy == null)
                    {
                        // For ST4 this can leave the proxy null when the camera has no ST4
                        // control, so Connected stays false without any error.
                        CreateProxy();
                    }
                }
                else
                {
                    if (_proxy != null)
                    {
                        _proxy.Dispose();
                        _proxy = null;
                    }
                }
            }
        }

        public bool CanMoveAxis => _proxy?.CanMoveAxis ?? false;
        private void CreateProxy()
        {
            if (_proxy != null) return;

            if (IsST4())
            {
                // The lookup gives null when there is no selected camera, no capture control, or a
                // found control that is not an IST4GuideControl.
                var guideControl =
                    Application.SelectedCamera?.CaptureControl?.Find(CommonPropertyIDs.ST4) as IST4GuideControl;

                if (guideControl != null)
                {
                    _proxy = new ST4MountProxy(guideControl);
                }
                return;
            }
            try
            {
                _proxy = Mounts.MountFinder.OpenDevice(Name);
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Creating telescope mount " + Name, ex);
                throw;
            }
        }

        private bool IsST4()
        {
            return Name == "On Camera ST4";
        }

        public void Stop()
        {
            // This and the members below dereference the proxy directly, so they need Connected to
            // be true or they throw NullReferenceException.
            _proxy.Stop();
        }

        public double Altitude => _proxy.Altitude;

        public double Azimuth => _proxy.Azimuth;

        public double Dec => _proxy.Dec;

        public double RA => _proxy.RA;

        public bool Parked
        {
            get => _proxy.Parked;
            set => _proxy.Parked = value;
        }

        public bool Slewing => _proxy.Slewing;
        public bool IsEQ => _proxy.IsEQ;

        public bool IsAltAz => _proxy.IsAltAz;

        public double[] GetSlewRates()
        {
            return _proxy.GetSlewRates().ToArray();
        }

        public void MoveAxis(int iAxis, double rate)
        {
            try
            {
                // Failures are traced and shown to the user instead of being rethrown, so callers
                // cannot tell that the move failed.
                _proxy.MoveAxis(iAxis, rate);
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Trying to MoveAxis", ex);
                Application.ShowMessageBox("Cannot move mount because:\r\n" + ex.Message);
            }
        }

        public bool Tracking
        {
            // Any rate other than Off reads as tracking, and setting true always selects Sidereal,
            // so a mount on another rate reads true and switches to Sidereal if true is assigned
            // again.
            get => _proxy.Tracking != TrackingRate.Off;
            set => _proxy.Tracking = value ? TrackingRate.Sidereal : TrackingRate.Off;
        }

        public Application Application { get; }

        public bool CanConfigure => _proxy?.CanConfigure ?? false;

        public bool CanReportPointing => _proxy?.CanReportPointing ?? false;

        public void Configure(IWin32Window parent)
        {
            _proxy.Configure(parent);
        }

        internal IBasePropertyControl GetControl()
        {
            // Unlike Focuser.GetControl, no connection check is made; the MountControl is only
            // built when the factory runs and holds this Mount, not the proxy.
            return new WPFPropertyControl(new PropertyName("Mount"), _ => new MountControl(this), this);
        }


    }
}
