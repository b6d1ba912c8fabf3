using RenreVia.Base.FileWriters;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class FileNameTemplateTests
    {
        [Fact]
        public void VerifyDerivesLiveStackTemplatesFromTheSequenceFolder()
        {
            var set = new TemplateSet { SequenceTemplate = "{Date:S}\\{TargetName}\\{Time}", LiveStackRawTemplate = "keep" };
            set.Verify();
            Assert.Equal("{Date:S}\\{TargetName}\\{AutoSave}\\Stack_{BitDepth}bits_{StackedFrames}frames_{TotalExposure}", set.LiveStackTemplate);
            Assert.Equal("keep", set.LiveStackRawTemplate);
            Assert.Equal("{Date:S}\\{TargetName}\\processed\\Stack_{StackedFrames}frames_{TotalExposure}", set.LiveStackProcessedTemplate);
        }
    }
}
