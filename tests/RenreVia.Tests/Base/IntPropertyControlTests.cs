/*
 * IntPropertyControl is run over a writable feature with range 10 to 100, step 5, that counts
 * writes to its value. One test checks that a requested value is snapped to a step and written
 * through. The other checks that a request snapping to the current value makes no write.
 */
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class IntPropertyControlTests
    {
        /// <summary>
        /// A writable integer setting from 10 to 100 in steps of 5 that counts its writes.
        /// </summary>
        private class Feature : IIntFeature
        {
            public int Writes;
            private long _value = 10;
            public PropertyName Name { get; } = PropertyName.CreateFallback("Gain", false);
            public string Id => "Gain";
            public bool IsImplemented => true;
            public bool IsAvailable => true;
            public bool IsReadable => true;
            public bool IsWritable => true;
            public void ApplyValue() { }
            /// <summary>
            /// Every setter call counts, so Writes shows how many times the control wrote the
            /// value.
            /// </summary>
            public long Value { get => _value; set { _value = value; Writes++; } }
            public long Minimum => 10;
            public long Maximum => 100;
            public long Step => 5;
            public void Refresh() { }
        }

        [Fact]
        public void ValueIsSnappedToTheFeatureStepAndApplied()
        {
            var feature = new Feature();
            var control = new IntPropertyControl(feature, null);
            // 23 lies nearer 25, yet it lands on 20, so the snapping goes to the step at or below
            // the request.
            control.Value = 23;
            Assert.Equal(20, feature.Value);
            Assert.Equal(20, control.Value);
        }

        [Fact]
        public void SettingTheCurrentValueWritesNothing()
        {
            var feature = new Feature();
            var control = new IntPropertyControl(feature, null);
            // 12 snaps to 10, the feature's current value, so nothing is written; creating the
            // control wrote nothing either.
            control.Value = 12;
            Assert.Equal(0, feature.Writes);
        }
    }
}
