/*
 * Lists the distinct resolutions among the stream's modes and switches the stream to the one the
 * user picks, keeping the current compression. When FindBinnedModes is set, mode descriptions gain
 * a binning suffix, both in AdjustModeList and when the current value is read. The value list is
 * sorted by pixel count, and GetSensorSize and GetMaxBinnedSize both report the largest size in
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.NewDirectShow
{
    public class ResolutionPropertyControl : StreamConfigPropertyControl, IResolution
    {
        public ResolutionPropertyControl(IAMStreamConfig streamConfig, IPreviewControl captureControl,
                                         IPreviewHost windowHandle)
            : base(streamConfig, captureControl, windowHandle)
        {
            
        }

        public override string Value
        {
            get
            {
                ModeInfo mode = GetCurrentMode();
                // Appending the binning suffix here as well keeps the current mode's text in line
                // with the list entries.
                if (mode != null && FindBinnedModes)
                    mode.UpdateDescriptionForBinning();
                if (mode == null)
                    return null;
                return mode.Description;
            }

            set
            {
                ModeInfo mode = GetCurrentMode();
                // Looks up a mode by the requested description at the current compression.
                ModeInfo bestMode = FindBestMode(value, mode.Compression, false);
                // Index -1 means no match; when there are no modes at all, the request is dropped
                // silently.
                if (bestMode.Index == -1 && _modes.Count == 0)
                    return;
                if (bestMode.Index == -1)
                {
                    // When modes exist but none matches, a message box tells the user and the
                    // stream is left as it is.
                    MessageBox.Show(_windowHandle.Window, Resources.ResolutionPropertyControl_Value_Cannot_change_to_selected_resolution___try_changing_the_color_space_first_);
                    return;
                }
                // The frame rate is capped at the new mode's rate, e.g. 30 fps now into a mode
                // limited to 15 gives 15.
                UpdateMediaType(bestMode, Math.Min(mode.FrameRate, bestMode.FrameRate));
            }
        }

        protected override void AdjustModeList()
        {
            if (FindBinnedModes)
                SearchForBinnedModes();
        }

        private void SearchForBinnedModes()
        {
            foreach( var m in _modes)
                m.UpdateDescriptionForBinning();
        }

        public override PropertyName Name
        {
            get { return ControlNames.Resolution; }
        }

        public override CommonPropertyIDs Id
        {
            get { return CommonPropertyIDs.Resolution; }
        }

        protected override void PopulateValueList()
        {
            var uniqueResolutionModes = new List<ModeInfo>();
            // Keeps the first mode for each description, so modes that differ only in compression
            // or rate give one entry.
            foreach (var mi in _modes)
            {
                if (!AlreadyGot(mi, uniqueResolutionModes))
                    uniqueResolutionModes.Add(mi);
            }

            // Sort
            uniqueResolutionModes.Sort(new ModeInfoComparer());

            // List.Sort is not stable, so resolutions with equal pixel counts, e.g. 640x480 and
            // 480x640, may come in either order.
            _values = new List<string>();
            foreach (var mi in uniqueResolutionModes)
                _values.Add(mi.Description);
        }

        private static bool AlreadyGot(ModeInfo mi, IEnumerable<ModeInfo> uniqueResolutionModes)
        {
            return uniqueResolutionModes.Any(existing => existing.Description == mi.Description);
        }

        public bool FindBinnedModes { get; set; }


        public Size GetSize()
        {
            var result = FeatureBase.ParseResolution(Value);
            return result.Value;
        }

        public Size GetSensorSize()
        {
            // Parses every listed resolution; an empty list makes Max throw.
            var items = AvailableValues.Select(x => FeatureBase.ParseResolution(x).Value).ToList();
            int maxPixels = items.Max(x => x.Width*x.Height);

            // Returns the first size whose pixel count equals the largest area.
            return items.First(x => x.GetPixelCount() == maxPixels);
        }

        /// <summary>
        /// Reports the same size as GetSensorSize.
        /// </summary>
        public Size GetMaxBinnedSize()
        {
            return GetSensorSize();
        }

        private class ModeInfoComparer : IComparer<ModeInfo>
        {
            public int Compare(ModeInfo x, ModeInfo y)
            {
                return (x.Width*x.Height).CompareTo(y.Width*y.Height);
            }
        }
    }
}
