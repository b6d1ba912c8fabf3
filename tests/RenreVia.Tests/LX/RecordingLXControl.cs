using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

[assembly: LXControlClass("RenreVia.Tests.LX.RecordingLXControl")]

namespace RenreVia.Tests.LX
{
    /// <summary>
    /// An LX control for tests: records each line change with the time it happened.
    /// </summary>
    public class RecordingLXControl : ILXControl
    {
        public const string Id = "RecordingLXControl";
        public static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static readonly ConcurrentQueue<(string Call, double Seconds)> Calls = new ConcurrentQueue<(string, double)>();

        private static void Record(string call) => Calls.Enqueue((call, Clock.Elapsed.TotalSeconds));

        public string Description => "Recording LX control";
        public string TypeID => Id;
        public bool IsAvailable() => true;
        public bool Open() => true;
        public void Close() => Record("Close");
        public bool CanControlShutter() => false;
        public void ControlShutter(bool holdOpen) => Record("Shutter " + holdOpen);
        public bool CanTurnAmpOff() => true;
        public void TurnAmpOff(bool enable) => Record("AmpOff " + enable);
        public bool CanTakeLongExposures() => true;
        public void StartExposure() => Record("Start");
        public void StopExposure() => Record("Stop");
        public bool DoConfigControl(IWin32Window parentWindow) => true;
        public string GetConfig() => "";
        public void LoadConfig(string config) { }
        public void Dispose() { }
    }
}
