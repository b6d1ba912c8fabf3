/*
 * Template naming is checked in two ways. TemplateSet.Verify must derive the live-stack templates
 * from the folder part of the sequence template. TemplatedFilenameProvider must expand the tags of
 * a sequence template into a file name. Provider builds a strict provider with TargetName set, a
 * fixed instant, sequence mode and a ".png" extension, ready for GetFilename.
 */
using System;
using System.IO;
using RenreVia.Base.FileWriters;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class FileNameTemplateTests
    {
        [Fact]
        public void VerifyDerivesLiveStackTemplatesFromTheSequenceFolder()
        {
            // Only the folder part of SequenceTemplate, with {Time} dropped, reaches the derived
            // templates. The raw template that is already set is kept as it is.
            var set = new TemplateSet { SequenceTemplate = "{Date:S}\\{TargetName}\\{Time}", LiveStackRawTemplate = "keep" };
            set.Verify();
            Assert.Equal("{Date:S}\\{TargetName}\\{AutoSave}\\Stack_{BitDepth}bits_{StackedFrames}frames_{TotalExposure}", set.LiveStackTemplate);
            Assert.Equal("keep", set.LiveStackRawTemplate);
            Assert.Equal("{Date:S}\\{TargetName}\\processed\\Stack_{StackedFrames}frames_{TotalExposure}", set.LiveStackProcessedTemplate);
        }
    

        private static TemplatedFilenameProvider Provider(string template, string folder)
        {
            var parameters = new FilenameParameters();
            parameters[TemplateParameter.TargetName] = "Jupiter";
            // Strict is on, so an unknown tag is expected to throw rather than pass through.
            var provider = new TemplatedFilenameProvider(folder, new TemplateSet { SequenceTemplate = template }, parameters) { Strict = true };
            provider.SetDateTime(new DateTime(2026, 12, 14, 21, 30, 5, DateTimeKind.Utc).ToLocalTime());
            provider.Initialize(FileNameProviderModes.Sequence, ".png");
            return provider;
        }

        [Fact]
        public void SequenceNamesCarryTargetUtcDateAndIndex()
        {
            var folder = Path.Combine(Path.GetTempPath(), "rv-names");
            var provider = Provider("{TargetName}_{Date:SZ}_{Index:3}", folder);
            // The first call uses index 1. The second gives 002, since {Index:3} pads to three
            // digits, and {Date:SZ} writes the date in UTC.
            provider.GetFilename(null, false);
            Assert.Equal(Path.Combine(folder, "Jupiter_2026-12-14_002.png"), provider.GetFilename(null, false));
        }

        [Fact]
        public void AnUnknownTagIsABadTemplate()
        {
            var provider = Provider("{Planet}_{Index}", Path.GetTempPath());
            // Construction and Initialize succeeded in Provider; the bad tag only throws once a
            // name is built.
            Assert.Throws<BadTemplateException>(() => provider.GetFilename(null, false));
        }
    }
}
