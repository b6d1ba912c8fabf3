/*
 * Offers the frame rates available for the current capture mode and applies a chosen one through
 * the base class's UpdateMediaType. The list is built once and cached in _values until Refresh
 * clears it. When the filter has an IAMVideoControl, the list comes from GetFrameRateList, or from
 * GetMaxAvailableFrameRate if that yields nothing; otherwise it is a fixed set of rates. Rates are
 * shown as two-decimal text, an infinite rate as "Maximum", and ParseRate turns that text back
 * into numbers for LockOutFastRates, which trims the list to a cutoff.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using Logger = RenreVia.Base.Utilities.Logger;

namespace RenreVia.Cameras.NewDirectShow
{
    public class FrameRatePropertyControl : StreamConfigPropertyControl
    {
        private readonly IBaseFilter _baseFilter;
        private readonly bool _dontFreeRates;
        private readonly ISampleCaptureGraphBuilder _builder;
        private readonly IAMVideoControl _videoControl;

        public FrameRatePropertyControl(ISampleCaptureGraphBuilder builder, IAMStreamConfig streamConfig,
                                        IPreviewControl captureControl, IBaseFilter baseFilter,
                                        IPreviewHost windowHandle,
                                        bool dontFreeRates)
            : base(streamConfig, captureControl, windowHandle)
        {
            _builder = builder;
            // IAMVideoControl is optional; when it is absent, the fixed rate list is used and
            // LockOutFastRates does nothing.
            _videoControl = builder.FindInterface<IAMVideoControl>(baseFilter);
            if (_videoControl == null)
            {
                Logger.Info("No IAMVideoControl interfaces - interesting...");
            }
            _baseFilter = baseFilter;
            _dontFreeRates = dontFreeRates;
        }

        public override int LoadOrder
        {
            get { return 1; }
        }

        public bool HasVideoControl { get { return _videoControl != null; } }

        public override PropertyName Name
        {
            get { return ControlNames.Fps; }
        }

        public override string Value
        {
            get
            {
                ModeInfo mode = GetCurrentMode();
                // An infinite rate formats as "Infinity" and is shown as "Maximum"; the setter and
                // ParseRate map it back.
                return mode.FrameRate.ToString("F2").Replace("Infinity", "Maximum");
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                // float.Parse uses the current culture, as the values are formatted and as
                // LockOutFastRates parses them.
                var newFrameRate = float.Parse(value.Replace("Maximum", "Infinity"));

                var mode = GetCurrentMode();
                const double THRESH = 0.01;
                // Requests within 0.01 fps of the current rate are ignored, so re-selecting the
                // displayed two-decimal text, e.g. "29.97" for 29.970029, does not rebuild the
                // media type.
                if (Math.Abs(newFrameRate - mode.FrameRate) < THRESH) return;

                // Keeps the current resolution and compression, so only the frame rate changes.
                ModeInfo bestMode = FindBestMode(mode.Description, mode.Compression, false);

                UpdateMediaType(bestMode, newFrameRate);
            }
        }

        public override CommonPropertyIDs Id
        {
            get { return CommonPropertyIDs.FrameRate; }
        }

        protected override void PopulateValueList()
        {
            // Once built, the list is reused until Refresh sets _values to null.
            if (_values != null)
                return;
            Logger.LogStart(LogLevel.Debug);
            _values = new List<string>();

            if (_videoControl == null)
            {
                AddSelectionOfFrameRates();
                return;
            }


            var currentMode = GetCurrentMode();
            currentMode = FindBestMode(currentMode.Description, currentMode.Compression, false);
            var tmpFrameRates = new List<float>();
            // If there is no pin, the list stays empty and no fallback rates are added.
            IPin pin = _builder.FindVideoPin(_baseFilter);
            if (pin == null)
            {
                Logger.Error("Video pin retrieval failed :");
                Logger.LogEnd("Failed to get video pin from baseFilter", LogLevel.Error);
                return;
            }

            IntPtr dimsPtr;
            int rateCount;
            try
            {
                // The rates are queried for the best mode matching the current one, using its
                // Index and frame size.
                int hr = _videoControl.GetFrameRateList(pin, currentMode.Index, currentMode.Size, out rateCount,
                                                        out dimsPtr);
                if (ComBase.SUCCEEDED(hr))
                {
                    var times10_7MicroSecsBetweenFrames = new long[rateCount];
                    for (int i = 0; i < rateCount; i++)
                    {
                        // Each entry is a 64-bit frame duration, read at an 8-byte stride from the
                        // array the driver allocated.
                        times10_7MicroSecsBetweenFrames[i] = (long) Marshal.PtrToStructure(
                            new IntPtr(dimsPtr.ToInt64() + i * 8), typeof (Int64));
                    }
                    // The caller must free the returned pointer by calling CoTaskMemFree.
                    if (_dontFreeRates == false)
                    {
                        // Freeing is skipped when the control was built with dontFreeRates set.
                        Marshal.FreeCoTaskMem(dimsPtr);
                    }
                    // Durations are in 100-nanosecond units, so 10,000,000 divided by a duration
                    // gives frames per second, e.g. 333333 gives about 30.00.
                    tmpFrameRates.AddRange(from value in times10_7MicroSecsBetweenFrames
                                           select (float) (10000000.0/value));
                }
                else
                {
                    Logger.Warn("Failed to get frame rate list");
                    Logger.LogIfFailed(hr);
                }

            }
            catch (AccessViolationException avex)
            {
                // An access violation abandons the list and returns with it empty; other
                // exceptions are only logged, and the fallback below still runs.
                Logger.Warn("Caught AccessViolation in GetFrameRateList, trying to continue");
                Logger.Warn(avex.ToString());
                return;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Getting list of frame rates");
            }



            long maxAvailableFrameRate;
            // The single maximum rate is used only when no rates were collected, converted the
            // same way; a duration of zero gives an infinite rate, shown as "Maximum".
            if (tmpFrameRates.Count == 0 &&
                ComBase.SUCCEEDED(_videoControl.GetMaxAvailableFrameRate(pin, currentMode.Index, currentMode.Size,
                                                       out maxAvailableFrameRate)))
            {
                var maxSpeed = (float) (10000000.0/maxAvailableFrameRate);
                tmpFrameRates.Add(maxSpeed);
            }

            foreach (var fr in tmpFrameRates)
                _values.Add((fr.ToString("F2")).Replace("Infinity", "Maximum"));

            Logger.LogEnd(LogLevel.Debug);
        }

        public override void Refresh()
        {
            // Dropping the cache makes the next PopulateValueList call rebuild it for the current
            // mode.
            _values = null;
            base.Refresh();
        }

        private void AddSelectionOfFrameRates()
        {
            // A fixed menu from 0.39 to 200 fps, used only when there is no IAMVideoControl.
            _values.Clear();
            _values.Add("0.39");
            _values.Add("1");
            _values.Add("2");
            _values.Add("5");
            _values.Add("10");
            _values.Add("15");
            _values.Add("20");
            _values.Add("25");
            _values.Add("30");
            _values.Add("40");
            _values.Add("50");
            _values.Add("60");
            _values.Add("100");
            _values.Add("150");
            _values.Add("200");
        }

        public void LockOutFastRates(double cutOff)
        {
            if (_values.Count == 0 || _videoControl == null)
                return;

            // Raising the cutoff to at least the first entry keeps that entry. At least one rate
            // therefore survives, so _values[_values.Count - 1] below is valid.
            cutOff = Math.Max(cutOff, ParseRate(_values[0]));

            for (var i = 0; i < _values.Count; i++)
            {
                if (ParseRate(_values[i]) > cutOff)
                {
                    // Stepping i back after RemoveAt keeps the loop from skipping the entry that
                    // moved into slot i.
                    _values.RemoveAt(i);
                    i--;
                }
            }

            // If the current rate is above the last remaining entry, it drops to that entry; e.g.
            // the list 5, 15, 30 with cutoff 20 leaves 5, 15, and a current 30 fps becomes 15.
            if (ParseRate(Value) >
                ParseRate(_values[_values.Count - 1]))
                Value = _values[_values.Count - 1];
        }

        private static double ParseRate(string rate)
        {
            // Parses with the current culture, matching how ToString("F2") formatted the entries.
            return rate == "Maximum"
                       ? double.PositiveInfinity
                       : double.Parse(rate, NumberStyles.Any, CultureInfo.CurrentCulture);
        }
    }
}
