/*
 * Lets the user pick the compression (colour space) of the capture stream from the modes that the
 * StreamConfigPropertyControl base has listed. The value list holds each distinct Compression
 * once. Setting a value looks for a mode with that compression, preferring the current resolution,
 * and switches media type only when the chosen mode differs from the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.NewDirectShow
{
    public class ColourSpaceControl : StreamConfigPropertyControl
    {
        public ColourSpaceControl(IAMStreamConfig streamConfig, IPreviewControl captureControl,
                                  IPreviewHost windowHandle)
            : base(streamConfig, captureControl, windowHandle)
        {

        }

        public override PropertyName Name
        {
            get { return ControlNames.ColourSpace; }
        }

        public override string Value
        {
            get
            {
                ModeInfo mode = GetCurrentMode();
                return mode.Compression;
            }

            set
            {
                ModeInfo mode = GetCurrentMode();
                // Prefers a mode with the current resolution description and the requested
                // compression; a null result or one with Index -1 counts as no match.
                ModeInfo bestMode = FindBestMode(mode.Description, value, true);
                if (bestMode == null || bestMode.Index == -1)
                {
                    // Falls back to the first listed mode with that compression at any resolution;
                    // if there is none, the request is ignored.
                    bestMode = FindAnyMode(value);
                    if (bestMode == null)
                    {
                        return;
                    }
                }

                // The new frame rate is the lower of the two rates, e.g. 30 fps now and a mode
                // whose rate is 15 gives 15.
                if (mode.Index != bestMode.Index)
                    UpdateMediaType(bestMode, Math.Min(mode.FrameRate, bestMode.FrameRate));
            }
        }

        public override CommonPropertyIDs Id
        {
            get { return CommonPropertyIDs.ColourSpace; }
        }

        protected override void PopulateValueList()
        {
            // Entries keep the order in which each compression first appears in _modes.
            _values = new List<string>();
            foreach (var m in _modes)
                if (!_values.Contains(m.Compression))
                    _values.Add(m.Compression);
        }

        private ModeInfo FindAnyMode(string value)
        {
            return (from mi in _modes
                    where mi.Compression == value
                    select mi).FirstOrDefault();
        }


    }
}
