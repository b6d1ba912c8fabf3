/*
 * Implements IAMCameraControl and IAMVideoProcAmp over a camera filter's IKsControl. Exposure and
 * gain go through the SPC900 driver-control property set, and other proc-amp properties go to the
 * wrapped IAMVideoProcAmp or to the standard proc-amp property set. Every driver request passes
 * through SendDriverMessage, which marshals a 40-byte KS property request and returns the 18-int
 * reply; callers then read int slot 7 for values and slots 16 and 17 for ranges. The driver keeps
 * exposure as a raw count, and callers see it as -4 minus that count. The constructor sends three
 * driver settings before any other call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using DirectShowLib;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.NewDirectShow
{
    public class SPC900Proxy : IAMCameraControl, IAMVideoProcAmp
    {
        /// <summary>
        /// HRESULT the public methods return when they catch an ArgumentException.
        /// </summary>
        public const int E_INVALIDARG = unchecked((int)0x80000003);
        /// <summary>
        /// Cast from the filter in the constructor; every driver request is sent through it.
        /// </summary>
        private readonly IKsControl _control;
        /// <summary>
        /// Fallback for proc-amp properties that ConvertProperty maps to NotSupported.
        /// </summary>
        private readonly IAMVideoProcAmp _procAmp;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private IAMCameraControl _cameraControl;
        /// <summary>
        /// Property set for the IDs in SPC900_PropertyIds; SendDriverMessage also checks for it to
        /// decide which reply slot it seeds with the value.
        /// </summary>
        readonly Guid PROPSETID_SPC900_DRIVERCONTROL = new Guid("1b3c6c20-cce8-11d3-a59b-00104b13eaf2");
        /// <summary>
        /// The standard camera-control and proc-amp sets. The proc-amp set serves range queries for
        /// unmapped proc-amp properties, and GetGuidDescr names both.
        /// </summary>
        public Guid PROPSETID_VIDCAP_CAMERACONTROL = new Guid("C6E13370-30AC-11d0-A18C-00A0C9118956");
        public Guid PROPSETID_VIDCAP_VIDEOPROCAMP = new Guid("C6E13360-30AC-11d0-A18C-00A0C9118956");

        public SPC900Proxy(IBaseFilter baseFilter, IAMCameraControl cameraControl, IAMVideoProcAmp procAmp)
        {
            _cameraControl = cameraControl;
            _procAmp = procAmp;
            _control = baseFilter as IKsControl;

            // Sets AutoAll to 0, then AutoExposure to 1, then FlickerFree to 0. A failure is only
            // logged, so construction still completes.
            SafeSendDriverMessage(PROPSETID_SPC900_DRIVERCONTROL, KSPropertyActions.KSPROPERTY_TYPE_SET, (uint) SPC900_PropertyIds.AutoAll, 0);
            SafeSendDriverMessage(PROPSETID_SPC900_DRIVERCONTROL, KSPropertyActions.KSPROPERTY_TYPE_SET, (uint) SPC900_PropertyIds.AutoExposure, 1);
            SafeSendDriverMessage(PROPSETID_SPC900_DRIVERCONTROL, KSPropertyActions.KSPROPERTY_TYPE_SET, (uint)SPC900_PropertyIds.FlickerFree, 0);


        }

        /// <summary>
        /// Only Exposure is read from the driver; any other property returns 1 (S_FALSE) with
        /// lValue 0 and Flags None.
        /// </summary>
        public int Get(CameraControlProperty Property, out int lValue, out CameraControlFlags Flags)
        {
            lValue = 0;
            Flags = CameraControlFlags.None;
            try
            {
                var id = ConvertProperty(Property);
                if (id == SPC900_PropertyIds.NotSupported)
                {
                    return 1;
                }

                var res = SendDriverMessage(PROPSETID_SPC900_DRIVERCONTROL, KSPropertyActions.KSPROPERTY_TYPE_GET, (uint)id, 0);
                Flags = CameraControlFlags.Manual;
                // The driver value in reply slot 7 is mapped as -4 - raw, so raw 10 gives -14; Set
                // applies the same formula to map back.
                lValue = (-4) - res[7];
                return DsResults.S_Ok;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                LogGetException("IAmCameraControl.Get", Property.ToString(), e);
                return e.ErrorCode;
            }
            catch (ArgumentException e)
            {
                LogGetException("IAmCameraControl.Get", Property.ToString(), e);
                return E_INVALIDARG;
            }
        }

        /// <summary>
        /// Only Exposure has a range. The driver range 0..max is flipped through -4 - x, so a
        /// driver maximum of 20 gives pMin -24 and pMax -4.
        /// </summary>
        public int GetRange(CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags)
        {
            pMin = pMax = pSteppingDelta = pDefault = 0;
            pCapsFlags = CameraControlFlags.None;
            if (Property != CameraControlProperty.Exposure)
            {
                return 1;
            }

            var id = ConvertProperty(Property);
            if (id == SPC900_PropertyIds.NotSupported)
            {
                return 1;
            }

            int rmin = 0, rmax = 0;
            // Step, default and flags come back as GetPropertyRange sets them (1, 0, Manual). If
            // the query fails, rmin and rmax stay 0, so both limits come back as -4 along with the
            // error code.
            int res = GetPropertyRange(ref rmin, ref rmax, ref pSteppingDelta, ref pDefault, ref pCapsFlags, id);
            pMax = (-4) - rmin;
            pMin = (-4) - rmax;
            return res;

        }

        /// <summary>
        /// Flags are only logged. The driver receives -4 - lValue, so -14 is stored as raw 10.
        /// </summary>
        public int Set(CameraControlProperty Property, int lValue, CameraControlFlags Flags)
        {
            try
            {
                var id = ConvertProperty(Property);
                if (id == SPC900_PropertyIds.NotSupported)
                {
                    return 1;
                }

                SendDriverMessage(PROPSETID_SPC900_DRIVERCONTROL, KSPropertyActions.KSPROPERTY_TYPE_SET, (uint)id, (-4) - lValue);
                return DsResults.S_Ok;

            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                LogSetException("IAmCameraControl.Set", Property.ToString(), lValue.ToString(), Flags.ToString(), e);
                return e.ErrorCode;
            }
            catch (ArgumentException e)
            {
                LogSetException("IAmCameraControl.Set", Property.ToString(), lValue.ToString(), Flags.ToString(), e);
                return E_INVALIDARG;
            }
        }

        /// <summary>
        /// Gain is read from reply slot 7 unchanged. Unmapped properties are answered by the
        /// wrapped IAMVideoProcAmp, and its return code is passed back as well.
        /// </summary>
        public int Get(VideoProcAmpProperty Property, out int lValue, out VideoProcAmpFlags Flags)
        {
            lValue = 0;
            Flags = VideoProcAmpFlags.None;
            try
            {
                var id = ConvertProperty(Property);
                if (id == SPC900_PropertyIds.NotSupported)
                {
                    return _procAmp.Get(Property, out lValue, out Flags);
                }

                var res = SendDriverMessage(PROPSETID_SPC900_DRIVERCONTROL, KSPropertyActions.KSPROPERTY_TYPE_GET, (uint)id, 0);
                lValue = res[7];
                Flags = VideoProcAmpFlags.Manual;
                return DsResults.S_Ok;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                LogGetException("IAmVideoProcAmp.Get", Property.ToString(), e);
                return e.ErrorCode;
            }
            catch (ArgumentException e)
            {
                LogGetException("IAmVideoProcAmp.Get", Property.ToString(), e);
                return E_INVALIDARG;
            }
        }

        /// <summary>
        /// Gain uses the driver-control range. Every other property queries the standard proc-amp
        /// set through IKsControl, not the wrapped interface.
        /// </summary>
        public int GetRange(VideoProcAmpProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out VideoProcAmpFlags pCapsFlags)
        {
            pMin = pMax = pSteppingDelta = pDefault = 0;
            pCapsFlags = VideoProcAmpFlags.None;

            var id = ConvertProperty(Property);
            if (id == SPC900_PropertyIds.NotSupported)
            {
                return GetRange(ref pMin, ref pMax, ref pSteppingDelta, ref pDefault, ref pCapsFlags, Property, PROPSETID_VIDCAP_VIDEOPROCAMP);
            }

            return GetPropertyRange(ref pMin, ref pMax, ref pSteppingDelta, ref pDefault, ref pCapsFlags, id);

        }

        /// <summary>
        /// Gain is written to the driver as given, and its flags are not sent; other properties go
        /// with their flags to the wrapped IAMVideoProcAmp.
        /// </summary>
        public int Set(VideoProcAmpProperty Property, int lValue, VideoProcAmpFlags Flags)
        {
            try
            {
                var id = ConvertProperty(Property);
                if (id == SPC900_PropertyIds.NotSupported)
                {
                    return _procAmp.Set(Property, lValue, Flags);
                }
                SendDriverMessage(PROPSETID_SPC900_DRIVERCONTROL, KSPropertyActions.KSPROPERTY_TYPE_SET, (uint)id, lValue);
                return DsResults.S_Ok;

            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                LogSetException("IAmVideoProcAmp.Set", Property.ToString(), lValue.ToString(), Flags.ToString(), e);
                return e.ErrorCode;
            }
            catch (ArgumentException e)
            {
                LogSetException("IAmVideoProcAmp.Set", Property.ToString(), lValue.ToString(), Flags.ToString(), e);
                return E_INVALIDARG;
            }
        }

        /// <summary>
        /// Catches every exception type and only logs it, for driver writes whose failure must not
        /// stop the caller.
        /// </summary>
        private void SafeSendDriverMessage(Guid guid, KSPropertyActions action, uint property, int value)
        {
            try
            {
                SendDriverMessage(guid, action, property, value);
            }
            catch (Exception e)
            {
                Logger.Info("SafeSendDriverMessage swallowed an exception :" + e);

            }
        }

        /// <summary>
        /// Asks the given set for basic support, using the DirectShow enum value as the property
        /// ID. Min and max come from reply slots 16 and 17, the default is set to min and the step
        /// to 1. Manual is reported only when max is greater than min, so a fixed 0..0 range keeps
        /// flags None.
        /// </summary>
        private int GetRange(ref int pMin, ref int pMax, ref int pSteppingDelta, ref int pDefault, ref VideoProcAmpFlags pCapsFlags, VideoProcAmpProperty Property, Guid propSet)
        {
            try
            {
                var res = SendDriverMessage(propSet, KSPropertyActions.KSPROPERTY_TYPE_BASICSUPPORT, (uint)Property, 0);
                pMin = res[16];
                pMax = res[17];
                pDefault = pMin;
                pSteppingDelta = 1;
                if (pMax > pMin)
                {
                    pCapsFlags = VideoProcAmpFlags.Manual;
                }
                return DsResults.S_Ok;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                LogGetRangeException(Property.ToString(), e);
                return e.ErrorCode;
            }
            catch (ArgumentException e)
            {
                LogGetRangeException(Property.ToString(), e);
                return E_INVALIDARG;
            }
        }

        private static void LogGetRangeException(string property, Exception e)
        {
            Logger.Warn(e, "SCP900Proxy : Exception getting property range : " + property + ", " + e.Message);
        }

        private static void LogGetException(string method, string property, Exception e)
        {
            Logger.Warn(e, "SCP900Proxy : " + method + " : Exception getting property value : " + property + ", " + e.Message);
        }

        /// <summary>
        /// Unlike the other log helpers, puts the full exception text into the message instead of
        /// only its Message.
        /// </summary>
        private static void LogSetException(string method, string property, string value, string flags, Exception e)
        {
            Logger.Warn(e, string.Format("SCP900Proxy : {0} : Exception setting property value : {1}={2}({3}), {4}", method, property, value, flags, e));
        }

        /// <summary>
        /// Generic over the flags enum so both interfaces can share it; Enum.Parse looks up the
        /// member named Manual in T. Only the maximum is read, from reply slot 17, while min,
        /// default and step are fixed at 0, 0 and 1.
        /// </summary>
        private int GetPropertyRange<T>(ref int pMin, ref int pMax, ref int pSteppingDelta, ref int pDefault, ref T pCapsFlags, SPC900_PropertyIds propId)
        {
            try
            {
                var res = SendDriverMessage(PROPSETID_SPC900_DRIVERCONTROL, KSPropertyActions.KSPROPERTY_TYPE_BASICSUPPORT, (uint) propId, 0);
                pMax = res[17];// maximum
                pMin = 0;
                pSteppingDelta = 1;
                pDefault = 0;
                pCapsFlags = (T)Enum.Parse(typeof(T), "Manual");
                return DsResults.S_Ok;

            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                LogGetRangeException(propId.ToString(), e);
                return e.ErrorCode;

            }
            catch (ArgumentException e)
            {
                LogGetRangeException(propId.ToString(), e);
                return E_INVALIDARG;

            }
        }


        /// <summary>
        /// Builds a KS property request from a property set, ID, request type and value. It sends
        /// the request with a seeded reply buffer and returns the 18 ints the driver left in that
        /// buffer.
        /// </summary>
        private int[] SendDriverMessage(Guid guid, KSPropertyActions kSPropertyActions, uint propId, int value)
        {
            // When the process command line contains " -d", each request is shown in a message
            // box, and sending waits until the box is dismissed.
            if (Environment.CommandLine.Contains(" -d"))
            {
                MessageBox.Show(GetGuidDescr(guid) + " " + kSPropertyActions + " : " + propId + " , " + value);
            }

            var pkscc = new KsProperty_CameraControl();
            pkscc.Property.Set = guid;
            pkscc.Property.Id = propId;
            // The request type from KSPropertyActions goes in the Flags field of the property
            // header.
            pkscc.Property.Flags = (uint)((int)kSPropertyActions);
            pkscc.Flags = 0;
            pkscc.Capabilities = 0;
            pkscc.Value = value;

            // 40 bytes holds the whole request struct: a 24-byte header followed by four 4-byte
            // fields.
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(40);
            var outinf = new int[18];

            // Ten zero ints (40 bytes) clear the request buffer before the struct is written over
            // it.
            System.Runtime.InteropServices.Marshal.Copy(outinf, 0, ptr, 10);

            System.Runtime.InteropServices.Marshal.StructureToPtr(pkscc, ptr, false);

            // The 72-byte reply buffer holds 18 ints, the same count as outinf and outini.
            IntPtr outPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(72);
            // The value is placed in int slot 7 (byte 28) for the driver-control set, and
            // otherwise in slot 6 (byte 24), where Value sits in the request layout.
            if (guid == PROPSETID_SPC900_DRIVERCONTROL)
            {
                outinf[7] = value;
            }
            else
            {
                outinf[6] = value;
            }
            System.Runtime.InteropServices.Marshal.Copy(outinf, 0, outPtr, outinf.Length);
            try
            {
                uint outsize;

                this._control.KsProperty(ptr, 40, outPtr, 72, out outsize);

                KsProperty_CameraControl prop =
                    (KsProperty_CameraControl)System.Runtime.InteropServices.Marshal.PtrToStructure(
                        ptr, typeof(KsProperty_CameraControl));
                // Each buffer is freed and zeroed right after it is read. The finally block, which
                // also runs when KsProperty throws, then frees only what is still held, and
                // freeing IntPtr.Zero does nothing.
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
                ptr = IntPtr.Zero;
                int[] outini = new int[18];
                System.Runtime.InteropServices.Marshal.Copy(outPtr, outini, 0, outini.Length);

                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(outPtr);
                outPtr = IntPtr.Zero;
                return outini;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(outPtr);
            }

        }

        /// <summary>
        /// Gives the debug message box a readable name for the three known sets; any other set
        /// shows as its GUID text.
        /// </summary>
        private string GetGuidDescr(Guid guid)
        {
            if (guid == PROPSETID_SPC900_DRIVERCONTROL)
            {
                return "SPC900 Control";
            }
            if (guid == PROPSETID_VIDCAP_CAMERACONTROL)
            {
                return "CameraControl";
            }
            if (guid == PROPSETID_VIDCAP_VIDEOPROCAMP)
            {
                return "ProcAmp";
            }
            return guid.ToString();
        }

        /// <summary>
        /// Only Gain maps to a driver ID. BacklightCompensation and every other property return
        /// NotSupported, which sends callers to the fallback paths.
        /// </summary>
        private static SPC900_PropertyIds ConvertProperty(VideoProcAmpProperty Property)
        {
            switch (Property)
            {
                case VideoProcAmpProperty.Gain:
                    return SPC900_PropertyIds.Gain;
                case VideoProcAmpProperty.BacklightCompensation:
                    return SPC900_PropertyIds.NotSupported;

                default:
                    return SPC900_PropertyIds.NotSupported;
            }
        }

        /// <summary>
        /// Only Exposure maps to a driver ID; every other property returns NotSupported.
        /// </summary>
        private static SPC900_PropertyIds ConvertProperty(CameraControlProperty Property)
        {
            switch (Property)
            {
                case CameraControlProperty.Exposure:
                    return SPC900_PropertyIds.Exposure;

                default:
                    return SPC900_PropertyIds.NotSupported;
            }
        }

        /// <summary>
        /// IDs within the SPC900 driver-control set. NotSupported is only a local marker: every
        /// caller checks for it before sending.
        /// </summary>
        private enum SPC900_PropertyIds
        {
            NotSupported = -1,
            WhiteBalanceMode = 0,
            WhiteBalanceRed = 3,
            WhiteBalanceBlue = 4,
            FlickerFree = 6,
            AutoExposure = 7,
            Exposure = 8,
            Gain = 9,
            FPS = 11,
            FlipHorizontal = 15,
            AutoAll = 23,
            FlickerFree5060 = 30
        }

    }

    /// <summary>
    /// Request types for a KS property call; SendDriverMessage writes one into the header Flags.
    /// The calls here use GET, SET and BASICSUPPORT.
    /// </summary>
    [Flags]
    internal enum KSPropertyActions
    {
        KSPROPERTY_TYPE_GET = 0x00000001,
        KSPROPERTY_TYPE_SET = 0x00000002,
        KSPROPERTY_TYPE_SETSUPPORT = 0x00000100,
        KSPROPERTY_TYPE_BASICSUPPORT = 0x00000200,
        KSPROPERTY_TYPE_RELATIONS = 0x00000400,
        KSPROPERTY_TYPE_SERIALIZESET = 0x00000800,
        KSPROPERTY_TYPE_UNSERIALIZESET = 0x00001000,
        KSPROPERTY_TYPE_SERIALIZERAW = 0x00002000,
        KSPROPERTY_TYPE_UNSERIALIZERAW = 0x00004000,
        KSPROPERTY_TYPE_SERIALIZESIZE = 0x00008000,
        KSPROPERTY_TYPE_DEFAULTVALUES = 0x00010000,
        KSPROPERTY_TYPE_TOPOLOGY = 0x10000000,
    }
    /// <summary>
    /// Request layout passed to IKsControl.KsProperty. With sequential layout it spans 40 bytes,
    /// the size SendDriverMessage allocates, and padding supplies the last 4 of them.
    /// </summary>
    public struct KsProperty_CameraControl
    {
        public KsPropertyOrMethod Property;
        public int Value;
        public uint Flags;
        public uint Capabilities;
        public uint padding;
    }
    /// <summary>
    /// The 24-byte KS property header: property set GUID, property ID and request-type flags.
    /// </summary>
    public struct KsPropertyOrMethod
    {
        public Guid Set;
        public uint Id;
        public uint Flags;
    }
}
