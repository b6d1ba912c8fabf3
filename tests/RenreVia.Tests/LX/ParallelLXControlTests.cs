/*
 * Serialises a ParallelLXConfig that puts exposure, shutter and amplifier on data bits 0, 1 and 2,
 * with the amplifier inverted, and loads it into a ParallelLXControl. It then drives each line and
 * checks the exact bytes written to port 0x378, read back from the write log of the native
 * inpout32 library.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using RenreVia.LXControl.Parallel;
using Xunit;

namespace RenreVia.Tests.LX
{
    [Collection("Registry")] // the LX tests read the port's writes back too
    public class ParallelLXControlTests
    {
        // The inpout32 stand-in (stubs/native/inpout32) records every port write.
        [DllImport("libinpout32.so")] private static extern int InpOutStubWriteCount();
        [DllImport("libinpout32.so")] private static extern int InpOutStubWrite(int i);
        [DllImport("libinpout32.so")] private static extern int InpOutStubWritePort(int i);
        [DllImport("libinpout32.so")] private static extern short Inp32(short port);

        [Fact]
        public void ExposureAmpAndShutterDriveTheirPortBits()
        {
            var config = new ParallelLXConfig
            {
                ExposureControlBit = DataBits.Data0,
                ShutterControlBit = DataBits.Data1,
                AmpControlBit = DataBits.Data2,
                InvertAmpControl = true
            };
            var xml = new StringWriter();
            new XmlSerializer(typeof(ParallelLXConfig)).Serialize(xml, config);

            var control = new ParallelLXControl();
            control.LoadConfig(xml.ToString());
            Assert.True(control.IsAvailable());
            Assert.True(control.CanTakeLongExposures() && control.CanControlShutter() && control.CanTurnAmpOff());

            // Bits other than the three control bits are taken from the port's current value, and
            // every expected write is ORed with them.
            var before = Inp32(0x378) & ~0x07;
            var first = InpOutStubWriteCount();
            control.StopExposure();     // idle: exposure line high
            control.ControlShutter(true);
            control.TurnAmpOff(true);   // inverted: amp line low
            control.StartExposure();    // exposure line low
            control.StopExposure();
            control.TurnAmpOff(false);
            control.ControlShutter(false);

            var writes = Enumerable.Range(first, InpOutStubWriteCount() - first).ToList();
            Assert.All(writes, i => Assert.Equal(0x378, InpOutStubWritePort(i)));
            // Traced from before = 0: stop sets bit 0 (0x01), shutter on adds bit 1 (0x03), the
            // inverted amp-off keeps bit 2 low (0x03), start clears bit 0 (0x02), stop sets it
            // again (0x03), amp on sets bit 2 (0x07), and shutter off clears bit 1 (0x05).
            Assert.Equal(new[] { 0x01, 0x03, 0x03, 0x02, 0x03, 0x07, 0x05 }.Select(v => v | before),
                writes.Select(InpOutStubWrite));
        }
    }
}
