/*
 * Drives PanTiltViewModel's commands over two integer property controls backed by in-memory
 * offsets from 0 to 100. The test checks single steps, clamping at the maximum, and centring.
 */
using RenreVia.Base.PropertyControls;
using RenreVia.ViewModels;
using Xunit;

namespace RenreVia.Tests.Main
{
    [Collection("Registry")] // the step is a persisted setting
    public class PanTiltViewModelTests
    {
        /// <summary>
        /// A writable ROI offset from 0 to 100 in steps of 1.
        /// </summary>
        private class Offset : IIntFeature
        {
            private long _value;
            public Offset(string id) { Id = id; Name = PropertyName.CreateFallback(id, false); }
            public PropertyName Name { get; }
            public string Id { get; }
            public bool IsImplemented => true;
            public bool IsAvailable => true;
            public bool IsReadable => true;
            public bool IsWritable => true;
            public void ApplyValue() { }
            public long Value { get => _value; set => _value = value; }
            public long Minimum => 0;
            public long Maximum => 100;
            public long Step => 1;
            public void Refresh() { }
        }

        [Fact]
        public void PanningMovesTheRegionByTheStepWithinTheSensorAndCentreReturnsToMid()
        {
            var x = new IntPropertyControl(new Offset("ROI X"), null);
            var y = new IntPropertyControl(new Offset("ROI Y"), null);
            // The camera name given here is what the step setting is stored under.
            var panTilt = new PanTiltViewModel("PanTiltTestCamera", x, y, null) { Step = 30 };

            panTilt.RightCommand.Execute(null);
            panTilt.DownCommand.Execute(null);
            // Right adds one step to x and Down adds one step to y, each from 0 to 30.
            Assert.Equal(30, x.Value);
            Assert.Equal(30, y.Value);

            for (int i = 0; i < 5; i++)
                panTilt.RightCommand.Execute(null);
            // Five more steps would reach 30 + 150 = 180, so x is clamped at the maximum of 100.
            Assert.Equal(100, x.Value);

            panTilt.CentreCommand.Execute(null);
            // Centre puts each offset halfway through its range: (0 + 100) / 2 = 50.
            Assert.Equal(50, x.Value);
            Assert.Equal(50, y.Value);
        }
    }
}
