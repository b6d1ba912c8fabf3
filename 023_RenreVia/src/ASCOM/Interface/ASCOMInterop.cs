/*
 * Declares managed views of a telescope driver's COM interfaces and enums so the program can call
 * a driver object through COM interop. Every member is marked InternalCall and has no body: the
 * runtime-callable wrapper forwards each call to the COM object, and the DispId values name
 * members for late-bound IDispatch calls. Guid together with TypeIdentifier lets the runtime treat
 * these types as the same as same-GUID types embedded in other assemblies. ITelescope hands out
 * ITrackingRates collections of DriveRates values through its TrackingRates property. PierSide and
 * TelescopeAxes are integer-backed enums that cross the boundary by value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ASCOM.Interface
{
    //
    // Summary:
    //     Interface to a telescope driver
    [ComImport]
    [Guid("EF0C67AD-A9D3-4F7B-A635-CD2095517633")]
    [TypeIdentifier]
    public interface ITelescope
    {
        //
        // Summary:
        //     COM DISPID 101
        [DispId(101)]
        AlignmentModes AlignmentMode
        {
            // With no InterfaceType attribute this imported interface is treated as dual, so
            // early-bound calls go through vtable slots in declaration order. Moving, adding or
            // removing any member shifts every later slot, and calls would then land on the wrong
            // driver method; the DispId governs only late-bound calls. The enum result crosses as
            // its integer, so a number the driver returns outside the declared AlignmentModes
            // members still arrives unchanged.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(101)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 102
        [DispId(102)]
        double Altitude
        {
            // Read-only on this side because no setter is declared. Each read is a fresh call to
            // the driver, not a cached value.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(102)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 103
        [DispId(103)]
        double ApertureArea
        {
            // Each double getter is a separate cross-boundary call. Reading ApertureArea and
            // ApertureDiameter takes two calls, and a failing HRESULT on either one surfaces as an
            // exception, since the managed signature hides the HRESULT.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(103)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 104
        [DispId(104)]
        double ApertureDiameter
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(104)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 105
        [DispId(105)]
        bool AtHome
        {
            // A bool in a COM interface member marshals by default as VARIANT_BOOL, where true is
            // -1 and false is 0; the wrapper converts it, so callers see an ordinary managed bool.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(105)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 106
        [DispId(106)]
        bool AtPark
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(106)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 107
        [DispId(107)]
        double Azimuth
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(107)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 108
        [DispId(108)]
        bool CanFindHome
        {
            // The Can flags from here through CanUnpark are getter-only, and each costs one driver
            // call. Nothing in this interface ties a flag to its action, so whether FindHome
            // succeeds while CanFindHome reads false is left to the driver.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(108)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 109
        [DispId(109)]
        bool CanPark
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(109)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 110
        [DispId(110)]
        bool CanPulseGuide
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(110)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 111
        [DispId(111)]
        bool CanSetDeclinationRate
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(111)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 112
        [DispId(112)]
        bool CanSetGuideRates
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(112)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 113
        [DispId(113)]
        bool CanSetPark
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(113)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 114
        [DispId(114)]
        bool CanSetRightAscensionRate
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(114)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 115
        [DispId(115)]
        bool CanSetPierSide
        {
            // CanSetPierSide is separate from the SideOfPier setter; the interface does not check
            // one against the other before a write.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(115)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 116
        [DispId(116)]
        bool CanSetTracking
        {
            // Likewise, CanSetTracking is only read here. The Tracking setter further down is
            // callable regardless, and the driver decides the outcome.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(116)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 117
        [DispId(117)]
        bool CanSlew
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(117)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 118
        [DispId(118)]
        bool CanSlewAltAz
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(118)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 119
        [DispId(119)]
        bool CanSlewAltAzAsync
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(119)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 120
        [DispId(120)]
        bool CanSlewAsync
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(120)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 121
        [DispId(121)]
        bool CanSync
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(121)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 122
        [DispId(122)]
        bool CanSyncAltAz
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(122)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 123
        [DispId(123)]
        bool CanUnpark
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(123)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 124
        [DispId(124)]
        bool Connected
        {
            // The getter and setter share DispId 124. Under IDispatch they are told apart by the
            // property-get versus property-put flag, and in the dual vtable they take two
            // consecutive slots, getter first as declared.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(124)]
            get;
            // [param: In] marks the value as input only, so the marshaler sends the bool out as
            // VARIANT_BOOL and copies nothing back.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(124)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 125
        [DispId(125)]
        double Declination
        {
            // Declination and RightAscension are separate getters, so reading a position takes two
            // driver calls. While the mount moves, the two values may come from different
            // instants.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(125)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 126
        [DispId(126)]
        double DeclinationRate
        {
            // Read-write pair; each direction is its own call, and the getter returns whatever the
            // driver now holds, not necessarily the last value written.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(126)]
            get;
            // The double is passed by value. If the driver rejects it, the failure comes back as
            // an exception from the wrapper, not as a return code.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(126)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 127
        [DispId(127)]
        string Description
        {
            // [return: MarshalAs BStr] makes the wrapper build a managed string from the returned
            // BSTR. A null BSTR comes back as a null string, so callers should allow for null.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(127)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 128
        [DispId(128)]
        bool DoesRefraction
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(128)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(128)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 129
        [DispId(129)]
        string DriverInfo
        {
            // Same BSTR conversion as Description. The text is copied into a new managed string,
            // so keeping it holds no reference to driver memory.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(129)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 130
        [DispId(130)]
        string DriverVersion
        {
            // DriverVersion arrives as a string, not a number, so any comparison needs parsing on
            // the caller's side.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(130)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 131
        [DispId(131)]
        EquatorialCoordinateType EquatorialSystem
        {
            // Getter only; the EquatorialCoordinateType value crosses as its integer, like every
            // enum in this interface.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(131)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 132
        [DispId(132)]
        double FocalLength
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(132)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 133
        [DispId(133)]
        double GuideRateDeclination
        {
            // GuideRateDeclination and GuideRateRightAscension are set independently. Writing both
            // takes two calls, and the driver may see one updated before the other.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(133)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(133)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 134
        [DispId(134)]
        double GuideRateRightAscension
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(134)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(134)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 135
        [DispId(135)]
        short InterfaceVersion
        {
            // short maps to a 16-bit COM integer, so the value lies between -32768 and 32767.
            // Comparing it with an int widens it without loss.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(135)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 136
        [DispId(136)]
        bool IsPulseGuiding
        {
            // PulseGuide returns void and this interface declares no events. Polling this getter
            // is how code here reads the state after a PulseGuide call.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(136)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 137
        [DispId(137)]
        string Name
        {
            // Name uses the same BSTR rules as Description, including a possible null result.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(137)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 138
        [DispId(138)]
        double RightAscension
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(138)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 139
        [DispId(139)]
        double RightAscensionRate
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(139)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(139)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 140
        [DispId(140)]
        PierSide SideOfPier
        {
            // The getter returns a PierSide as its integer. From the enum's explicit -1 and
            // implicit numbering after it, pierUnknown is -1, pierEast is 0 and pierWest is 1. Any
            // other integer from the driver still converts without error.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(140)]
            get;
            // Input-only setter; the PierSide value is sent as that same integer.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(140)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 141
        [DispId(141)]
        double SiderealTime
        {
            // Read-only and fetched on every access, so two reads a moment apart can differ.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(141)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 142
        [DispId(142)]
        double SiteElevation
        {
            // SiteElevation, SiteLatitude and SiteLongitude have independent setters. Writing a
            // full site location takes three calls, and between them the driver holds a partly
            // updated site.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(142)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(142)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 143
        [DispId(143)]
        double SiteLatitude
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(143)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(143)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 144
        [DispId(144)]
        double SiteLongitude
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(144)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(144)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 145
        [DispId(145)]
        bool Slewing
        {
            // The Async slew methods return void and this interface declares no completion event.
            // Reading Slewing is how code here learns whether such a slew is still under way.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(145)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 146
        [DispId(146)]
        short SlewSettleTime
        {
            // SlewSettleTime is a 16-bit short, unlike the int Duration of PulseGuide.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(146)]
            get;
            // Assigning from an int needs an explicit cast in C#. In an unchecked context a value
            // above 32767 wraps before it reaches the driver: 40000 becomes 40000 - 65536 =
            // -25536.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(146)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 147
        [DispId(147)]
        double TargetDeclination
        {
            // SlewToTarget, SlewToTargetAsync and SyncToTarget take no coordinate parameters.
            // TargetRightAscension and TargetDeclination, written through these setters, are the
            // only coordinate input the interface gives them, so set both first.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(147)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(147)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 148
        [DispId(148)]
        double TargetRightAscension
        {
            // Same pattern as TargetDeclination: the getter re-reads the driver's value, and the
            // setter sends the double in only.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(148)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(148)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 149
        [DispId(149)]
        bool Tracking
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(149)]
            get;
            // Setter for Tracking, sent as VARIANT_BOOL. Success is reported only by the absence
            // of an exception.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(149)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 150
        [DispId(150)]
        DriveRates TrackingRate
        {
            // The getter returns a DriveRates value as its integer. The TrackingRates property
            // below returns a collection of values of this same type.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(150)]
            get;
            // Input-only setter; the chosen DriveRates member crosses as its underlying integer.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(150)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 151
        [DispId(151)]
        ITrackingRates TrackingRates
        {
            // [return: MarshalAs(Interface)] wraps the returned COM pointer in a runtime-callable
            // wrapper typed as ITrackingRates. Each read is a new call that may return a new
            // collection object, so keep the reference if it is enumerated more than once.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(151)]
            get;
        }

        //
        // Summary:
        //     COM DISPID 152
        [DispId(152)]
        DateTime UTCDate
        {
            // A DateTime in a COM interface marshals as an OLE Automation DATE, a double count of
            // days from a fixed epoch. Sub-millisecond parts are lost, and the value comes back
            // with an unspecified Kind.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(152)]
            get;
            // Kind is not sent across, so converting to UTC before assigning falls to the caller.
            // A Local value would go out as its local clock reading.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(152)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 401
        [DispId(401)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AbortSlew();

        //
        // Summary:
        //     COM DISPID 402
        [DispId(402)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IAxisRates AxisRates([In] TelescopeAxes Axis);

        //
        // Summary:
        //     COM DISPID 403
        [DispId(403)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool CanMoveAxis([In] TelescopeAxes Axis);

        //
        // Summary:
        //     COM DISPID 404
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(404)]
        PierSide DestinationSideOfPier([In] double RightAscension, [In] double Declination);

        //
        // Summary:
        //     COM DISPID 405
        [DispId(405)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void FindHome();

        //
        // Summary:
        //     COM DISPID 406
        [DispId(406)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MoveAxis([In] TelescopeAxes Axis, [In] double Rate);

        //
        // Summary:
        //     COM DISPID 407
        [DispId(407)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Park();

        //
        // Summary:
        //     COM DISPID 408
        [DispId(408)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PulseGuide([In] GuideDirections Direction, [In] int Duration);

        //
        // Summary:
        //     COM DISPID 409
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(409)]
        void SetPark();

        //
        // Summary:
        //     COM DISPID 410
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(410)]
        void SetupDialog();

        //
        // Summary:
        //     COM DISPID 411
        [DispId(411)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SlewToAltAz([In] double Azimuth, [In] double Altitude);

        //
        // Summary:
        //     COM DISPID 412
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(412)]
        void SlewToAltAzAsync([In] double Azimuth, [In] double Altitude);

        //
        // Summary:
        //     COM DISPID 413
        [DispId(413)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SlewToCoordinates([In] double RightAscension, [In] double Declination);

        //
        // Summary:
        //     COM DISPID 414
        [DispId(414)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SlewToCoordinatesAsync([In] double RightAscension, [In] double Declination);

        //
        // Summary:
        //     COM DISPID 415
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(415)]
        void SlewToTarget();

        //
        // Summary:
        //     COM DISPID 416
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(416)]
        void SlewToTargetAsync();

        //
        // Summary:
        //     COM DISPID 417
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(417)]
        void SyncToAltAz([In] double Azimuth, [In] double Altitude);

        //
        // Summary:
        //     COM DISPID 418
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(418)]
        void SyncToCoordinates([In] double RightAscension, [In] double Declination);

        //
        // Summary:
        //     COM DISPID 419
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(419)]
        void SyncToTarget();

        //
        // Summary:
        //     COM DISPID 420
        [DispId(420)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Unpark();

        //
        // Summary:
        //     COM DISPID 421
        [DispId(421)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CommandBlind([In][MarshalAs(UnmanagedType.BStr)] string Command, [In] bool Raw = false);

        //
        // Summary:
        //     COM DISPID 422
        [DispId(422)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool CommandBool([In][MarshalAs(UnmanagedType.BStr)] string Command, [In] bool Raw = false);

        //
        // Summary:
        //     COM DISPID 423
        [DispId(423)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string CommandString([In][MarshalAs(UnmanagedType.BStr)] string Command, [In] bool Raw = false);
    }
    //
    // Summary:
    //     This interface describes AxisRates
    [ComImport]
    [Guid("221C0BC0-110B-4129-85A0-18BB28579290")]
    [TypeIdentifier]
    public interface IRate
    {
        //
        // Summary:
        //     COM DISPID 101
        [DispId(101)]
        double Maximum
        {
            // DispIds are scoped to their own interface, so 101 and 102 here do not clash with
            // ITelescope's. Each getter is a separate driver call.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(101)]
            get;
            // Maximum and Minimum have independent setters, so this interface does not keep
            // Minimum at or below Maximum; a pair written in the wrong order can be out of range
            // between the two calls.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(101)]
            [param: In]
            set;
        }

        //
        // Summary:
        //     COM DISPID 102
        [DispId(102)]
        double Minimum
        {
            // Reading both bounds takes two calls; if another writer changes them in between, the
            // pair read back may be inconsistent.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(102)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(102)]
            [param: In]
            set;
        }
    }
    //
    // Summary:
    //     A collection of tracking rates
    [ComImport]
    [Guid("DC98F1DF-315A-43EF-81F6-23F3DD461F58")]
    [TypeIdentifier]
    public interface ITrackingRates : IEnumerable
    {
        //
        // Summary:
        //     [get(COM DISPID 101)] Returns the number of TrackingRates in the collection.
        [DispId(101)]
        int Count
        {
            // Count returns an int. Valid indexes for the indexer below are set by the driver and
            // not checked on this side, so an out-of-range index reaches the driver, and its
            // failure returns as an exception.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(101)]
            get;
        }

        //
        // Summary:
        //     [get(COM DISPID 0)] Returns a DriveRate by its collection index
        [DispId(0)]
        DriveRates this[[In] int Index]
        {
            // DispId 0 is the COM default member, so late-bound clients can index the collection
            // without naming a member. The result is a DriveRates value carried as its integer.
            // GetEnumerator, declared after this, uses DispId -4, the COM new-enum member. Its
            // custom marshaler turns the driver's IEnumVARIANT into an IEnumerator, which lets
            // foreach walk the collection. The new modifier hides IEnumerable's version so this
            // marshaled one is called.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            get;
        }

        //
        // Summary:
        //     COM DISPID -4
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
    //
    // Summary:
    //     Side of the pier the mount is on
    [Guid("ECD99531-A2CF-4B9F-91A0-35FE5D12B043")]
    [TypeIdentifier("76618f90-032f-4424-a680-802467a55742", "ASCOM.Interface.PierSide")]
    public enum PierSide
    {
        //
        // Summary:
        //     Pier state is unknown or indeterminable
        pierUnknown = -1,
        //
        // Summary:
        //     East side of the pier
        pierEast,
        //
        // Summary:
        //     West side of the pier
        pierWest
    }
    //
    // Summary:
    //     Telescope axes
    [Guid("BCB5C21D-B0EA-40D1-B36C-272456F44D01")]
    [TypeIdentifier("76618f90-032f-4424-a680-802467a55742", "ASCOM.Interface.TelescopeAxes")]
    public enum TelescopeAxes
    {
        //
        // Summary:
        //     Primary axis
        axisPrimary,
        //
        // Summary:
        //     Secondary axis
        axisSecondary,
        //
        // Summary:
        //     Tertiary axis
        axisTertiary
    }
}
