using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using RenreVia.LXControl.Parallel;
using RenreVia.Properties;

namespace RenreVia.Tests.LX
{
    /// <summary>
    /// The program's parallel-port LX control as the LX tests choose it (exposure on data bit 0,
    /// amplifier on data bit 2), and the calls it made, read back with their times from the port
    /// writes that the inpout32 stand-in records.
    /// </summary>
    public static class RecordingLXControl
    {
        [DllImport("libinpout32.so")] private static extern int InpOutStubWriteCount();
        [DllImport("libinpout32.so")] private static extern int InpOutStubWrite(int i);
        [DllImport("libinpout32.so")] private static extern double InpOutStubWriteSeconds(int i);
        [DllImport("libinpout32.so")] private static extern void Out32(short port, short data);
        [DllImport("libinpout32.so")] private static extern short Inp32(short port);

        private static int _first, _before;

        /// <summary>Selects the control in the settings, as its LX menu item does.</summary>
        public static void Select()
        {
            var xml = new StringWriter();
            new XmlSerializer(typeof(ParallelLXConfig)).Serialize(xml, new ParallelLXConfig { ExposureControlBit = DataBits.Data0, AmpControlBit = DataBits.Data2 });
            Settings.Default.LXControlType = "ParallelLXControl";
            Settings.Default.LXControlConfig = xml.ToString();
        }

        /// <summary>
        /// Forgets the calls so far; idle first sets the lines to exposure stopped, amplifier off,
        /// so that every call of an LX run that starts from there changes a line.
        /// </summary>
        public static void Clear(bool idle = false)
        {
            if (idle)
                Out32(0x378, 1);
            _before = Inp32(0x378);
            _first = InpOutStubWriteCount();
        }

        /// <summary>The calls since Clear that changed a line: "Start", "Stop", "AmpOff True|False".</summary>
        public static List<(string Call, double Seconds)> Calls()
        {
            var calls = new List<(string, double)>();
            for (int i = _first, last = InpOutStubWriteCount(), value = _before; i < last; value = InpOutStubWrite(i++))
            {
                var changed = InpOutStubWrite(i) ^ value;
                if ((changed & 1) != 0)
                    calls.Add(((InpOutStubWrite(i) & 1) == 0 ? "Start" : "Stop", InpOutStubWriteSeconds(i)));
                if ((changed & 4) != 0)
                    calls.Add(("AmpOff " + ((InpOutStubWrite(i) & 4) != 0), InpOutStubWriteSeconds(i)));
            }
            return calls;
        }
    }
}
