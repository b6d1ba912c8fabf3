/*
 * Checks how OutputFormatChooser picks a file writer. The static GetWriter goes by the frame's bit
 * depth, the user's preferred still format and a requested format. An instance, once initialised,
 * switches between the preferred video and still formats when Automatic is on, or keeps the format
 * it was given in manual mode. The preferences live in Settings.Default, so each test sets them
 * through WithPreferences, which puts the old values back even when the test throws.
 */
using System;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Properties;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class OutputFormatChooserTests
    {
        /// <summary>
        /// A 4x4 single-plane mono frame whose effective depth equals bits; the sixth argument is 1
        /// up to 8 bits and 2 above.
        /// </summary>
        private static FrameInfo Mono(int bits) =>
            new FrameInfo(4, 4, ColourSpaceId.Mono, 1, bits, bits <= 8 ? 1 : 2, bits, false, "Test", null);

        private static void WithPreferences(string still, string video, Action test)
        {
            var s = Settings.Default.PreferredStillFileFormat;
            var v = Settings.Default.PreferredVideoFileFormat;
            Settings.Default.PreferredStillFileFormat = still;
            Settings.Default.PreferredVideoFileFormat = video;
            try { test(); }
            finally
            {
                Settings.Default.PreferredStillFileFormat = s;
                Settings.Default.PreferredVideoFileFormat = v;
            }
        }

        /// <summary>
        /// Only the writer's type is needed, so the writer is disposed straight away.
        /// </summary>
        private static Type WriterFor(FrameInfo info, string requested = null)
        {
            using (var writer = OutputFormatChooser.GetWriter(info, requested))
                return writer.GetType();
        }

        [Fact]
        public void WithNoMatchingPreferenceStillsFollowTheBitDepth()
        {
            WithPreferences("bmp", "ser", () =>
            {
                // With the bmp preference not taken, depth decides: 8 bits gives a PNG writer and
                // 12 bits a FITS writer.
                Assert.Equal(typeof(PngFileWriter), WriterFor(Mono(8)));
                Assert.Equal(typeof(FitsFileWriter), WriterFor(Mono(12)));
            });
        }

        [Fact]
        public void TheUsersStillFormatIsPreferred()
        {
            WithPreferences("tif", "ser", () => Assert.Equal(typeof(TiffFileWriter), WriterFor(Mono(12))));
        }

        [Fact]
        public void ARequestedVideoFormatGivesAStillWriter()
        {
            // Asking for SER, a video format, through the static path still gives the preferred
            // still format, png.
            WithPreferences("png", "ser", () => Assert.Equal(typeof(PngFileWriter), WriterFor(Mono(8), "SER")));
        }

        [Fact]
        public void AutomaticModePicksTheUsersVideoOrStillFormatByExposure()
        {
            WithPreferences("png", "avi", () =>
            {
                var chooser = new OutputFormatChooser("ser") { Automatic = true };
                chooser.Initialize(ColourSpaceId.Mono, 1, 8, 1);
                // In automatic mode, false gives the preferred video format (avi) and true the
                // preferred still format (png).
                chooser.SetAppropriateFormat(false);
                using (var writer = chooser.GetWriter())
                    Assert.Equal("avi", writer.Extension.Trim('.'));
                chooser.SetAppropriateFormat(true);
                using (var writer = chooser.GetWriter())
                    Assert.Equal("png", writer.Extension.Trim('.'));
            });
        }

        [Fact]
        public void ManualModeStartsWithThePreferredFormatAndTurningAutomaticOnChoosesAgain()
        {
            WithPreferences("png", "avi", () =>
            {
                // Not the first lossless writer (SER): the user's video format, then the camera's.
                var chooser = new OutputFormatChooser("ser");
                chooser.Initialize(ColourSpaceId.Mono, 1, 8, 1);
                using (var writer = chooser.GetWriter())
                    Assert.Equal("avi", writer.Extension.Trim('.'));
                chooser = new OutputFormatChooser("fits");
                // UpdateForLiveView(false) comes before Initialize; in manual mode the given fits
                // format is then kept.
                chooser.UpdateForLiveView(false);
                chooser.Initialize(ColourSpaceId.Mono, 1, 8, 1);
                using (var writer = chooser.GetWriter())
                    Assert.Equal("fits", writer.Extension.Trim('.'));

                // Turning Automatic on after SetAppropriateFormat(true) makes the chooser pick
                // again, giving the still format png.
                chooser.SetAppropriateFormat(true);
                chooser.Automatic = true;
                using (var writer = chooser.GetWriter())
                    Assert.Equal("png", writer.Extension.Trim('.'));
            });
        }
    }
}
