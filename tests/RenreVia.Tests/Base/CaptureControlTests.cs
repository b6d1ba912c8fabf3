/*
 * Builds a CaptureControl from a ControlMap holding three controls in three categories and sets
 * their values. It then checks what WriteState writes and that a saved capture profile restores
 * those values. xUnit makes a new instance for each test, so each test starts from fresh controls.
 * The profile test writes a uniquely named profile through CaptureProfilesModel and deletes it in
 * finally.
 */
using System;
using System.IO;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Base
{
    /// <summary>
    /// A camera's controls gathered from its ControlMap into a CaptureControl, the way
    /// CaptureProviderBase builds them.
    /// </summary>
    public class CaptureControlTests
    {
        private readonly IntPropertyControl _gain = new IntPropertyControl(new DummyIntFeature(ControlNames.Gain, 0, 100), null);
        private readonly DiscreteValuePropertyControl _colour = new DiscreteValuePropertyControl(new EnumFeature(ControlNames.ColourSpace, new[] { "Mono", "RAW" }), null);
        private readonly CommentsPropertyControl _notes = new CommentsPropertyControl(null);
        private readonly CaptureControl _control = new CaptureControl("Cam", "Test");

        public CaptureControlTests()
        {
            var map = new ControlMap();
            map.GetCategory(CategoryNames.CameraControls).Add(_gain);
            map.GetCategory(CategoryNames.CaptureFormatAndArea).Add(_colour);
            map.GetCategory(CategoryNames.MiscControls).Add(_notes);
            foreach (var category in map)
                foreach (var control in category.Controls)
                    _control.AddControl(category.Name, control);
            // The values are set after the controls are added, so every test starts from the state
            // 40, RAW and clear.
            _gain.Value = 40;
            _colour.Value = "RAW";
            _notes.Value = "clear";
        }

        private string[] State(bool includeDeviceIndependent)
        {
            var sw = new StringWriter();
            _control.WriteState(sw, includeDeviceIndependent);
            // Gives one entry per written line, with empty lines dropped.
            return sw.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void WriteStateWritesTheCameraSettingsAndTheNotesOnlyWhenAsked()
        {
            // The notes control from MiscControls is expected only when includeDeviceIndependent
            // is true. The lines are expected in the order the controls were added.
            Assert.Equal(new[] { "Gain=40", "Colour Space=RAW" }, State(false));
            Assert.Equal(new[] { "Gain=40", "Colour Space=RAW", "Notes=clear" }, State(true));
        }

        [Fact]
        public void ASavedProfileIsListedAndAppliedWhenLoaded()
        {
            // The GUID makes the name unique, so the test neither meets nor overwrites another
            // profile.
            var name = "Test" + Guid.NewGuid().ToString("N") + " (Cam)";
            _control.SaveCaptureProfile(name);
            try
            {
                // Both values are changed first, so a load that did nothing would fail the asserts
                // below.
                _gain.Value = 10;
                _colour.Value = "Mono";
                Assert.True(_control.LoadCaptureProfile(name));
                Assert.Equal(40, _gain.Value);
                Assert.Equal("RAW", _colour.Value);
                // (GetCameraProfileList's CaptureProfileInfo carries a WPF FontWeight, which Mono cannot load.)
                Assert.Contains(name, CaptureProfilesModel.GetCaptureProfileList());
            }
            finally
            {
                // Runs even when an assert fails, so no test profile is left behind.
                CaptureProfilesModel.Delete(name);
            }
        }
    }
}
