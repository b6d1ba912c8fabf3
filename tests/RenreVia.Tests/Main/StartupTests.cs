/*
 * Runs two startup steps against the shared Tracer log and the user Settings: logging the
 * machine's details, and the settings upgrade that gives the installation an ID.
 */
using System;
using System.Threading;
using RenreVia.Base.Utilities;
using Xunit;
using Settings = RenreVia.Properties.Settings;

namespace RenreVia.Tests.Main
{
    /// <summary>
    /// The steps of Program.Main before the main window opens.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void LogSystemInfoWritesTheMachineToTheLog()
        {
            LogSystemInfo.Run();
            var deadline = DateTime.UtcNow.AddSeconds(20);
            // The check polls every 100 ms, for at most 20 seconds, until the Operating System
            // line appears, since the other lines are checked in the snapshot taken after it.
            while (!Tracer.GetAllTraceText().Contains("Operating System") && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            var log = Tracer.GetAllTraceText();
            Assert.Contains("RenreVia Version", log);
            Assert.Contains("Total Physical Memory", log);
            Assert.Contains("Operating System", log);
        }

        [Fact]
        public void SettingsAreUpgradedOnceAndTheInstallationGetsAnId()
        {
            // These values set up a first start after an update: the upgrade flag is set and there
            // is no ID yet.
            Settings.Default.UpgradeSettings = true;
            Settings.Default.InstallationID = "";

            Assert.True(Program.UpgradeSettings()); // first start after an update: splash
            Assert.False(Settings.Default.UpgradeSettings);
            var id = Settings.Default.InstallationID;
            Assert.True(Guid.TryParse(id, out _));

            // A second call finds the flag cleared, returns false and leaves the ID unchanged.
            Assert.False(Program.UpgradeSettings()); // next start: nothing to do, same ID
            Assert.Equal(id, Settings.Default.InstallationID);
        }
    }
}
