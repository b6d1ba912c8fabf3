using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    /// <summary>
    /// AVI through DirectShow and WMV through Media Foundation: Windows' own, present here only as
    /// plain stand-ins that write nothing, so the writers must say so instead of crashing.
    /// </summary>
    public class WindowsVideoWriterTests
    {
        [Fact]
        public void DirectShowAviReportsThatItCannotWriteAndFinishesCleanly()
        {
            var path = Path.Combine(Path.GetTempPath(), "rv-dsavi-" + Guid.NewGuid().ToString("N"), "video.avi");
            var chooser = new OutputFormatChooser("avi");
            chooser.Initialize(ColourSpaceId.Mono, 1, 8, 1);
            Assert.DoesNotContain(chooser.AvailableValues, v => v.ToUpperInvariant().Contains("WMV")); // Media Foundation does not start
            chooser.Value = chooser.AvailableValues.First(v => v.ToUpperInvariant().Contains("AVI"));
            using (var writer = chooser.GetWriter())
            {
                Assert.IsType<AviDirectShowFileWriter>(writer);
                writer.Initialize(new ExactFileNameProvider(path), ColourSpaceId.Mono, 4, 2, 1, 8, 1, "Test");
                var e = Record.Exception(() => writer.WriteFrame(FrameReference.Attach(TestFrames.Make(4, 2, ColourSpaceId.Mono, 1, 8, new byte[8]))));
                // The graph's own failure reaches the capture: FrameFlt's push source is a COM class,
                // which Mono creates only through Windows' ole32 (a Windows PC without FrameFlt
                // registered says COMException). The writer still finishes.
                Assert.True(e is DllNotFoundException || e is COMException, e?.ToString());
                writer.Finish();
            }
        }
    }
}
