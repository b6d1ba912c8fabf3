/*
 * Describes the WMV video output. Constructing it starts Media Foundation, and any failure, thrown
 * or returned as a non-S_OK result, marks the format unavailable so CanSupportFormat rejects every
 * frame format. WMV files are never read back: no extension is accepted and the readable list is
 * empty.
 */
using System;
using System.Windows;
using MediaFoundation;
using MediaFoundation.EVR;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using MediaFoundation.ReadWrite;

namespace RenreVia.Base.FileWriters
{
    class WmvFileWriterInfo : IFileWriterInfo
    {
        /// <summary>
        /// Cleared by a failed startup; once false, no format is supported.
        /// </summary>
        private bool _available = true;

        public WmvFileWriterInfo()
        {
            try
            {
                StartupMF();
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to startup Media Framework. WMV output will fail.");
                _available = false;
            }
        }

        private void StartupMF()
        {
            var mfStartResult = MFExtern.MFStartup(MFConstants.MF_VERSION, MFStartup.Full);
            if (mfStartResult != HResult.S_OK)
            {
                Logger.Warn($"Failed to startup Media Framework. WMV output will fail. error={mfStartResult}");
                _available = false;
            }
        }

        #region IFileWriterInfo Members

        public bool IsVideo => true;

        /// <summary>
        /// When available, accepts 1-byte samples of at most 8 bits in 1, 3 or 4 planes of RGB or
        /// Mono; for example, 8-bit RGB in 3 planes is Optimal.
        /// </summary>
        public ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            if (!_available) return ColourSpaceSupportLevel.NotSupported;
            if (bytesPerPixelElement > 1) return ColourSpaceSupportLevel.NotSupported;
            if (significantBitDepth > 8) return ColourSpaceSupportLevel.NotSupported;
            if (colourPlanes != 3 && colourPlanes != 1 && colourPlanes != 4)
                return ColourSpaceSupportLevel.NotSupported;
            var result = colourSpaceId == KnownColourSpaceId.RGB || colourSpaceId == KnownColourSpaceId.Mono;
            // the codec claims lossfree support
            return result ? ColourSpaceSupportLevel.Optimal : ColourSpaceSupportLevel.NotSupported;
        }

        public string Description => "WMV file (Lossy Compression, *.wmv)";
        public string Extension => "wmv";

        public Type GetWriterType() => typeof (WmvFileWriter);

        public bool CanReadExtension(string extension) => false;

        public System.Collections.Generic.IEnumerable<string> GetReadableExtensions()
        {
            yield break;
        }

        #endregion
    }
}
