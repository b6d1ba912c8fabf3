using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ASCOM.Interface;
using RenreVia.Base.Utilities;
using RenreVia.Base;
#pragma warning disable 1591

namespace RenreVia.MountProxy.ASCOM
{
    /// <summary>
    /// Base class for all ASCOM objects that use IDispatch to communicate with the underlying driver.
    /// </summary>
    /// <remarks>
    /// The main reason for using IDispatch code is that one or more drivers exposed in Platfrom 6 Beta31 will not work with .NET due to a CLR bug that
    /// is described here: https://connect.microsoft.com/VisualStudio/feedback/details/967998/reflection-bug-with-ienumerator-rethrow-exceptions 
    /// One example that triggers this is the Gemini driver.
    /// </remarks>
    internal class ProxyBase : IDisposable
    {
        // Member variables.
        protected object _impl = null;  // Wrapped IDispatch object

        // Constructors
        protected ProxyBase(object impl)
        {
            // Guarantees every late-bound call has a target until Dispose clears it.
            if (impl == null)
                throw new ArgumentNullException("impl");
            _impl = impl;
        }

        /// <summary>
        /// The name arriving here is the accessor name with its first four characters removed, so
        /// "get_Altitude" becomes "Altitude". A proxy property therefore has to be spelled exactly
        /// as the driver exposes it.
        /// </summary>
        private T GetProperty<T>(string name)
        {
            try
            {
                // The (T) cast unboxes the returned object, so the driver's value must already be
                // exactly of type T. For example, a boxed int read through Get<short> throws
                // InvalidCastException, which is logged and rethrown below.
                return (T)_impl.GetType().InvokeMember(name, System.Reflection.BindingFlags.GetProperty, null, _impl, null);
            }
            catch(Exception ex)
            {
                // InvokeMember wraps errors raised inside the driver in a
                // TargetInvocationException. Throwing the inner exception gives callers the
                // driver's own exception type, though its stack trace then starts at this line.
                // Errors with no inner exception, such as an unknown member name, are rethrown
                // unchanged. The other three helpers follow the same pattern.
                Logger.Error(ex, "Getting IDispatch property : " + name, null, true);
                if (ex.InnerException != null)
                    throw ex.InnerException;
                throw;
            }
        }

        private void SetProperty<T>(string name, T value)
        {
            if (name == null) 
                throw new ArgumentNullException("name");
            try
            {
                _impl.GetType().InvokeMember(name, System.Reflection.BindingFlags.SetProperty, null, _impl, new object[] { value });
            }
            catch(Exception ex)
            {
                Logger.Error(ex, string.Format("Setting IDispatch property : {0}", name), null, true);
                if (ex.InnerException != null)
                    throw ex.InnerException;
                throw;
            }
        }

        private void CallMethod(string name, params object[] oParams)
        {
            try
            {
                _impl.GetType().InvokeMember(name, System.Reflection.BindingFlags.InvokeMethod, null, _impl, oParams);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Calling IDispatch method : " + name, null, true);
                if (ex.InnerException != null)
                    throw ex.InnerException;
                throw;
            }
        }

        protected T CallMethodT<T>(string name, params object[] oParams)
        {
            try
            {
                object t = _impl.GetType().InvokeMember(name, System.Reflection.BindingFlags.InvokeMethod, null, _impl, oParams);

                // A null result never passes this test, so a null returned through CallT falls
                // through to the checks below.
                if (t is T)
                    return (T)t;

                // A driver may hand back a bare dispatch object for AxisRates. It is wrapped so
                // the caller still receives an IAxisRates whose members are reached by late
                // binding.
                if (typeof(T) == typeof(IAxisRates))
                {
                    t = new AxisRatesProxy(t);
                    return (T)t;
                }

                // Any other type mismatch lands here, still inside the try, so it is logged and
                // then rethrown to the caller like a driver error.
                throw new NotImplementedException();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Calling IDispatch method : " + name, null, true);
                if (ex.InnerException != null)
                    throw ex.InnerException;
                throw;
            }
        }

        // IDispatch implementation that works out the name of its caller and generate the appropriate call.
        [MethodImpl( MethodImplOptions.NoInlining )]
        protected T Get<T>()
        {
            // Get caller method name
            string membername = new StackFrame(1, true).GetMethod().Name;

            // Remove the "get_" part of the name to turn into a simple IDispatch call
            return GetProperty<T>(membername.Remove(0, 4));
        }

        /// <summary>
        /// Set, Get, Call and CallT must stay NoInlining. Each reads stack frame 1 to find the
        /// member that called it. If one were inlined into its caller, frame 1 would be the
        /// caller's caller and the wrong driver member would be invoked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Set<T>(T value)
        {
            // Get caller method name
            string membername = new StackFrame(1, true).GetMethod().Name;

            // Remove the "set_" part of the name to turn into a simple IDispatch call
            SetProperty<T>(membername.Remove(0, 4), value);
        }

        /// <summary>
        /// Unlike Get and Set, the caller's method name is used whole, so a proxy method such as
        /// AbortSlew invokes the driver member "AbortSlew". Arguments are passed positionally in
        /// the order given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Call(params object[] oParams)
        {
            // Get caller method name
            string membername = new StackFrame(1, true).GetMethod().Name;
            
            CallMethod(membername, oParams);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected T CallT<T>(params object[] oParams)
        {
            // Get caller method name
            string membername = new StackFrame(1, true).GetMethod().Name;

            return CallMethodT<T>(membername, oParams);
        }



        // IDispose (thanks to ReSharper for the generated code)
        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            // ReleaseComObject accepts only COM objects, so a plain managed object is simply
            // dropped. Clearing the field makes a second Dispose do nothing. A member used after
            // Dispose that goes through the helpers fails on the null reference, and that failure
            // is logged before it is rethrown.
            if (_impl != null)
            {
                if (Marshal.IsComObject(_impl))
                    Marshal.ReleaseComObject(_impl);
            }
            _impl = null;
        }
    }

    /// <summary>
    /// Class that proxies all calls to a dispatch interface.
    /// 
    /// This proxy class is not exhaustively tested because it cannot be. It's just a shallow exposure of all relevant methods. It does *not*
    /// attempt to proxy return types. E.g. if a member returns an ITrackingRates object then a complete proxy to that *would* be needed.
    /// That class *is* proxied (see AxisRatesProxy), and to fully proxy this shallow proxy it would need to be completed too.
    /// </summary>
    /// <remarks>
    /// This whole class could be code generated, but that's a bit of a pain and isn't really necessary. It is structured nicely on a member-per-file base
    /// anyway for ease of lookup and debugging.
    /// </remarks>
    internal class MountDispatchProxy : ProxyBase, ITelescope
    {
        /// <summary>
        /// Every member below forwards by its own name through the ProxyBase helpers, so renaming a
        /// member here changes which driver member it calls.
        /// </summary>
        public MountDispatchProxy(object oDispObj) : base(oDispObj) { }

        #region ITelescope Interface

        public void AbortSlew()
        {
            Call();
        }

        public AlignmentModes AlignmentMode
        {
            get { return Get<AlignmentModes>(); }
        }

        public double Altitude
        {
            get { return Get<double>(); }
        }

        public double ApertureArea
        {
            get { return Get<double>(); }
        }

        public double ApertureDiameter
        {
            get { return Get<double>(); }
        }

        public bool AtHome
        {
            get { return Get<bool>(); }
        }

        public bool AtPark
        {
            get { return Get<bool>(); }
        }

        public IAxisRates AxisRates(TelescopeAxes Axis)
        {
            // Returns either the driver's own IAxisRates or an AxisRatesProxy around it, as
            // decided in CallMethodT.
            return CallT<IAxisRates>(Axis);
        }

        public double Azimuth
        {
            get { return Get<double>(); }
        }

        public bool CanFindHome
        {
            get { return Get<bool>(); }
        }

        public bool CanMoveAxis(TelescopeAxes Axis)
        {
            return CallT<bool>(Axis);
        }

        public bool CanPark
        {
            get { return Get<bool>(); }
        }

        public bool CanPulseGuide
        {
            get { return Get<bool>(); }
        }

        public bool CanSetDeclinationRate
        {
            get { return Get<bool>(); }
        }

        public bool CanSetGuideRates
        {
            get { return Get<bool>(); }
        }

        public bool CanSetPark
        {
            get { return Get<bool>(); }
        }

        public bool CanSetRightAscensionRate
        {
            get { return Get<bool>(); }
        }

        public bool CanSetPierSide
        {
            get { return Get<bool>(); }
        }

        public bool CanSetTracking
        {
            get { return Get<bool>(); }
        }

        public bool CanSlew
        {
            get { return Get<bool>(); }
        }

        public bool CanSlewAltAz
        {
            get { return Get<bool>(); }
        }

        public bool CanSlewAltAzAsync
        {
            get { return Get<bool>(); }
        }

        public bool CanSlewAsync
        {
            get { return Get<bool>(); }
        }

        public bool CanSync
        {
            get { return Get<bool>(); }
        }

        public bool CanSyncAltAz
        {
            get { return Get<bool>(); }
        }

        public bool CanUnpark
        {
            get { return Get<bool>(); }
        }

        public bool Connected
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public double Declination
        {
            get { return Get<double>(); }
        }

        public double DeclinationRate
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public bool DoesRefraction
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public string Description
        {
            get { return Get<string>(); }
        }

        public string DriverInfo
        {
            get { return Get<string>(); }
        }

        public string DriverVersion
        {
            get { return Get<string>(); }
        }

        public EquatorialCoordinateType EquatorialSystem
        {
            get { return Get<EquatorialCoordinateType>(); }
        }

        public void FindHome()
        {
            Call();
        }

        public double FocalLength
        {
            get { return Get<double>(); }
        }

        public double GuideRateDeclination
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public double GuideRateRightAscension
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public short InterfaceVersion
        {
            get { return Get<short>(); }
        }

        public bool IsPulseGuiding
        {
            get { return Get<bool>(); }
        }

        public void MoveAxis(TelescopeAxes Axis, double Rate)
        {
            Call(Axis, Rate);
        }

        public string Name
        {
            get { return Get<string>(); }
        }

        public void Park()
        {
            Call();
        }

        public void PulseGuide(GuideDirections Direction, int Duration)
        {
            Call(Direction, Duration);
        }

        public double RightAscension
        {
            get { return Get<double>(); }
        }

        public double RightAscensionRate
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public PierSide SideOfPier
        {
            get { return Get<PierSide>(); }
            set { Set(value); }
        }

        public double SiderealTime
        {
            get { return Get<double>(); }
        }

        public double SiteElevation
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public double SiteLatitude
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public double SiteLongitude
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public short SlewSettleTime
        {
            get { return Get<short>(); }
            set { Set(value); }
        }

        public void SetPark()
        {
            Call();
        }

        public void SetupDialog()
        {
            Call();
        }

        public PierSide DestinationSideOfPier(double RightAscension, double Declination)
        {
            return CallT<PierSide>(RightAscension, Declination);
        }

        public bool Slewing
        {
            get { return Get<bool>(); }
        }

        public void SlewToAltAz(double azimuth, double altitude)
        {
            Call(azimuth, altitude);
        }

        public void SlewToAltAzAsync(double azimuth, double altitude)
        {
            Call(azimuth, altitude);
        }

        public void SlewToCoordinates(double rightAscension, double declination)
        {
            Call(rightAscension, declination);
        }

        public void SlewToCoordinatesAsync(double rightAscension, double declination)
        {
            Call(rightAscension, declination);
        }

        public void SlewToTarget()
        {
            Call();
        }

        public void SlewToTargetAsync()
        {
            Call();
        }

        public double TargetDeclination
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public double TargetRightAscension
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public bool Tracking
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public DriveRates TrackingRate
        {
            get { return Get<DriveRates>(); }
            set { Set(value); }
        }

        public ITrackingRates TrackingRates
        {
            get { return Get<ITrackingRates>(); }
        }

        public DateTime UTCDate
        {
            get { return Get<DateTime>(); }
            set { Set(value); }
        }

        public void SyncToAltAz(double azimuth, double altitude)
        {
            Call(azimuth, altitude);
        }

        public void SyncToCoordinates(double rightAscension, double declination)
        {
            Call(rightAscension, declination);
        }

        public void SyncToTarget()
        {
            Call();
        }

        public void Unpark()
        {
            Call();
        }

        #endregion

        #region ITelescopeV2 Interface

        /// <summary>
        /// Raw is always sent, so the driver receives false when the caller leaves it out.
        /// </summary>
        public void CommandBlind(string Command, bool Raw = false)
        {
            Call(Command, Raw);
        }

        public bool CommandBool(string Command, bool Raw = false)
        {
            return CallT<bool>(Command, Raw);
        }

        public string CommandString(string Command, bool Raw = false)
        {
            return CallT<string>(Command, Raw);
        }

        #endregion
    }

    /// <summary>
    /// This proxy class is not exhaustively tested because it cannot be. It's just a shallow exposure of all relevant methods. It does *not*
    /// attempt to proxy return types. E.g. if a member returns an ITrackingRates object then a complete proxy to that *would* be needed.
    /// That class *is* proxied (see AxisRatesProxy), and to fully proxy this shallow proxy it would need to be completed too.
    /// </summary>
    /// <remarks>
    /// This whole class could be code generated, but that's a bit of a pain and isn't really necessary. It is structured nicely on a member-per-file base
    /// anyway for ease of lookup and debugging.
    /// </remarks>
    internal class AxisRatesProxy : ProxyBase, IAxisRates
    {
        public AxisRatesProxy(object oDispObj) : base(oDispObj) { }
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The name is given explicitly because an explicit interface implementation carries a
            // qualified method name. The stack-based Call helpers would send that name to the
            // driver instead of "GetEnumerator".
            return CallMethodT<IEnumerator>("GetEnumerator");
        }

        #region IAxisRates Members

        public int Count
        {
            get { return Get<int>(); }
        }

        public IRate this[int Index]
        {
            get
            {
                // The dynamic index goes to the driver object's default member, which the
                // IAxisRates declaration below marks with DispId 0.
                object g = ((dynamic)_impl)[Index];
                // Rates that already cast to IRate are returned as they are. Anything else is
                // wrapped so that Maximum and Minimum are read by name through late binding.
                if (g is IRate)
                {
                    return (IRate)g;
                }

                // We better wrap this g object up in a proxy so that we can dispatch its calls
                return new RateProxy(g);
            }
        }

        /// <summary>
        /// Both enumerator entry points reach the same driver GetEnumerator member.
        /// </summary>
        IEnumerator IAxisRates.GetEnumerator()
        {
            return CallMethodT<IEnumerator>("GetEnumerator");
        }

        #endregion
    }

    /// <summary>
    /// This proxy class is not exhaustively tested because it cannot be. It's just a shallow exposure of all relevant methods. It does *not*
    /// attempt to proxy return types. E.g. if a member returns an ITrackingRates object then a complete proxy to that *would* be needed.
    /// That class *is* proxied (see AxisRatesProxy), and to fully proxy this shallow proxy it would need to be completed too.
    /// </summary>
    /// <remarks>
    /// This whole class could be code generated, but that's a bit of a pain and isn't really necessary. It is structured nicely on a member-per-file base
    /// anyway for ease of lookup and debugging.
    /// </remarks>
    internal class RateProxy : ProxyBase, IRate
    {
        public RateProxy(object impl) : base(impl) { }

        #region IRate Members

        public double Maximum
        {
            get
            {
                // Using base functions Get<>() and Set<>() which dynamically generate the read and writing of their associated property.
                // In detail, This call to current.Get<double/>() is made by GetProperty() which examines the caller method name and extracts the property name and returns its value
                return Get<double>();
            }
            set
            {
                // Using base functions Get<>() and Set<>() which dynamically generate the read and writing of their associated property.
                // In detail, This call to current.Set<double/>() is made by SetProperty() which examines the caller method name and extracts the property name and sets its value
                Set(value);
            }
        }

        public double Minimum
        {
            get
            {
                return Get<double>();
            }
            set
            {
                Set(value);
            }
        }

        #endregion
    }

    /// <summary>
    /// Proxy for IAxisRates V3 to adapt it to V1/V2
    /// </summary>
    internal class AxisRatesV3Proxy : IAxisRates
    {
        /// <summary>
        /// The V3 proxies keep the interface they are given without a null check, so a null one
        /// fails only on first member access.
        /// </summary>
        private readonly global::ASCOM.DeviceInterface.IAxisRates _axisRatesImplementation;

        /// <summary>
        /// Construct a V3 IAxisRates proxy
        /// </summary>
        /// <param name="axisRates">V3 interface to proxy</param>
        public AxisRatesV3Proxy(global::ASCOM.DeviceInterface.IAxisRates axisRates)
        {
            // Save the value that will be surfaced as the Telescope.AxisRates property
            _axisRatesImplementation = axisRates;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Surface the new V3 Telescope.AxisRates.GetEnumerator method
            return _axisRatesImplementation.GetEnumerator();
        }

        #region IAxisRates Members

        /// <summary>
        /// Surface the new V3 Telescope.AxisRates.Count member
        /// </summary>
        public int Count
        {
            get { return _axisRatesImplementation.Count; }
        }

        /// <summary>
        /// Surface the new V3 Telescope.AxisRates member as a V1 and V2 compatible IRate
        /// </summary>
        /// <param name="Index">The current telescope axes element</param>
        /// <returns>A representation of the V3.AxisRate IRate entry using a V1 and V2 compatible proxy</returns>
        public IRate this[int Index]
        {
            get
            {
                // A new wrapper is created on every index read. Each wrapper holds the V3 rate
                // itself, so values set through any of them reach the same driver object.
                return new RateV3Proxy(_axisRatesImplementation[Index]);
            }
        }

        IEnumerator IAxisRates.GetEnumerator()
        {
            // Surface the V3 Telescope.AxisRates.GetEnumerator method
            return _axisRatesImplementation.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Proxy for IRate to V3 to adapt it to V1/V2
    /// </summary>
    internal class RateV3Proxy : IRate
    {
        private readonly global::ASCOM.DeviceInterface.IRate _rateImplementation;

        /// <summary>
        /// Construct a new proxy from an IRate
        /// </summary>
        /// <param name="rate">V3 IRate interface to proxy</param>
        public RateV3Proxy(global::ASCOM.DeviceInterface.IRate rate)
        {
            _rateImplementation = rate;
        }

        #region IRate members

        /// <summary>
        /// Surface the new Telescope.AxisRates.IRate.Maximum member
        /// </summary>
        public double Maximum
        {
            get
            {
                return _rateImplementation.Maximum;
            }
            set
            {
                _rateImplementation.Maximum = value;
            }
        }

        /// <summary>
        /// Surface the new Telescope.AxisRates.IRate.Minimum member
        /// </summary>
        public double Minimum
        {
            get
            {
                return _rateImplementation.Minimum;
            }
            set
            {
                _rateImplementation.Minimum = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Proxy to fix the Telescope.TrackingRates object to expose the V3 interface but still work as V1/V2 in the calling software
    /// </summary>
    internal class TrackingRateV3Proxy : ITrackingRates
    {
        private readonly global::ASCOM.DeviceInterface.ITrackingRates _trackingRatesImplementation;

        /// <summary>
        /// Constructor - Construct the proxy from the TrackingRates object
        /// </summary>
        /// <param name="trackingRates">V3 TrackingRates object</param>
        public TrackingRateV3Proxy(global::ASCOM.DeviceInterface.ITrackingRates trackingRates)
        {
            // Save the TrackingRates reference
            _trackingRatesImplementation = trackingRates;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Surface the new V3 Telescope.TrackingRates.GetEnumerator method
            return ((System.Collections.IEnumerable)_trackingRatesImplementation).GetEnumerator();
        }

        #region ITrackingRates Members

        /// <summary>
        /// Surface the new V3 Telescope.TrackingRates.Count member
        /// </summary>
        public int Count
        {
            get { return _trackingRatesImplementation.Count; }
        }

        /// <summary>
        /// Surface the new V3 Telescope.TrackingRates.this member
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public DriveRates this[int Index]
        {
            // The cast maps by underlying number. Each DriveRates value below must therefore carry
            // the same number as the V3 value with the same meaning.
            get { return (DriveRates)_trackingRatesImplementation[Index]; }
        }

        IEnumerator ITrackingRates.GetEnumerator()
        {
            // Surface the V3 Telescope.TrackingRates.GetEnumerator method
            return _trackingRatesImplementation.GetEnumerator();
        }
        #endregion
    }
}

// This namespace contains exact duplicates of ASCOM "devices.v1" namespace classes to ensure compatibility (for ENUM types etc)
#pragma warning disable 1591
namespace ASCOM.Interface
{
    /// <summary>
    /// Alignment modes.
    /// </summary>
    [Guid("30D18B61-AECC-4C03-8759-E3EDD246F062")]
    [TypeIdentifier("76618f90-032f-4424-a680-802467a55742", "ASCOM.Interface.AlignmentModes")]
    public enum AlignmentModes
    {
        /// <summary>
        /// Numbered by position from 0, so algAltAz is 0 and algGermanPolar is 2. The order must
        /// stay fixed because these values cross to drivers as numbers.
        /// </summary>
        algAltAz,
        algPolar,
        algGermanPolar,
    }

    /// <summary>
    /// Drive rates.
    /// </summary>
    [Guid("D9998808-2DF0-4CA1-ADD6-CE592026C663")]
    [TypeIdentifier("76618f90-032f-4424-a680-802467a55742", "ASCOM.Interface.DriveRates")]
    public enum DriveRates
    {
        /// <summary>
        /// No explicit values are given, so the order sets the numbers exchanged with drivers:
        /// driveSidereal is 0, driveLunar 1, driveSolar 2, driveKing 3. Reordering changes what
        /// each number means.
        /// </summary>
        driveSidereal,
        driveLunar,
        driveSolar,
        driveKing,
    }

    /// <summary>
    /// Equatorial coordinate system types.
    /// </summary>
    [Guid("135265BA-25AC-4F43-95E5-80D0171E48FA")]
    [TypeIdentifier("76618f90-032f-4424-a680-802467a55742", "ASCOM.Interface.EquatorialCoordinateType")]
    public enum EquatorialCoordinateType
    {
        /// <summary>
        /// Position sets the value here too, from equOther at 0 to equB1950 at 4.
        /// </summary>
        equOther,
        equLocalTopocentric,
        equJ2000,
        equJ2050,
        equB1950,
    }

    /// <summary>
    /// Directions used by the PulseGuide function of the ITelescope interface.
    /// </summary>
    [Guid("3613EEEB-5563-47D8-B512-1D36D64CEEBB")]
    [TypeIdentifier("76618f90-032f-4424-a680-802467a55742", "ASCOM.Interface.GuideDirections")]
    public enum GuideDirections
    {
        /// <summary>
        /// Position sets the value here too, from guideNorth at 0 to guideWest at 3. PulseGuide
        /// sends the number to the driver.
        /// </summary>
        guideNorth,
        guideSouth,
        guideEast,
        guideWest,
    }

    /// <summary>
    /// ComImport makes a cast to this interface a COM interface query for this GUID, so driver
    /// objects that support it can be used without a late-bound wrapper.
    /// </summary>
    [Guid("2B8FD76E-AF7E-4FAA-9FAC-4029E96129F4")]
    [TypeIdentifier]
    [ComImport]
    public interface IAxisRates : IEnumerable
    {
        [DispId(101)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(101)] get; }
        /// <summary>
        /// DispId 0 makes the indexer the default member of the interface.
        /// </summary>
        [DispId(0)]
        IRate this[[In] int Index] { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0)] get; }
        /// <summary>
        /// DispId -4 is the standard COM enumerator member. The custom marshaler turns the returned
        /// COM enumerator into a .NET IEnumerator.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }
}

#pragma warning restore 1591
