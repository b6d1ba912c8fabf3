/*
 * Each test pins the relative path a file name provider builds under a per-run temp folder for one
 * fixed UTC instant. First sets that instant as local time and initialises the provider with a
 * mode and an extension. It then calls GetFilename as often as asked and keeps the last name, so
 * the second name of a sequence can be checked. Relative cuts off the folder and normalises
 * separators and colons, so one expected string serves both platforms. Dark folders and the
 * exact-name provider are checked through their static method and constructor instead.
 */
using System;
using System.IO;
using RenreVia.Base.FileWriters;
using RenreVia.Properties;
using Xunit;

namespace RenreVia.Tests.Base
{
    /// <summary>
    /// Capture file names: the settings-driven FileNameProvider, the older OldFileNameProvider
    /// (WinJUPOS names, target sub-folders), darks' folders and the exact (user-picked) name.
    /// Folder separators are the code's backslashes; colons stay on Linux, so both are normalised.
    /// </summary>
    [Collection("Registry")]
    public class FileNameProviderTests
    {
        /// <summary>
        /// Kind Utc matters, because First converts this value with ToLocalTime before handing it
        /// over. The expected names below show this instant's UTC fields.
        /// </summary>
        private static readonly DateTime Utc = new DateTime(2026, 12, 14, 21, 30, 5, DateTimeKind.Utc);
        /// <summary>
        /// A fresh folder name per run, never created here. Relative relies on every name starting
        /// with this folder plus one separator.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "rv-names-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Length + 1 also drops the separator after the folder. For example, Folder +
        /// "\M51\x:y.fits" becomes "M51/x_y.fits".
        /// </summary>
        private static string Relative(string path) => path.Substring(Folder.Length + 1).Replace('\\', '/').Replace(':', '_');

        /// <summary>
        /// With calls = 2 the first name is discarded and the second is returned, which is how the
        /// sequence test reaches index 00002.
        /// </summary>
        private static string First(FileNameProviderBase provider, FileNameProviderModes mode, string extension, int calls = 1)
        {
            provider.SetDateTime(Utc.ToLocalTime());
            provider.Initialize(mode, extension);
            string name = null;
            for (var i = 0; i < calls; i++) name = provider.GetFilename(null, false);
            return Relative(name);
        }

        [Fact]
        public void SettingsWithDateFoldersAndUtcGiveADateFolderAndUtcTime()
        {
            // Sub-folders are organised by date and the time is in UTC, with WinJUPOS naming and
            // filter names off. The name is the target, a space and the time with a Z suffix, and
            // Relative turns the time's colons into underscores.
            var settings = new Settings { UseSubFolders = true, TopLevelOrganization = FolderOrganization.Date, UseUTCInCaptureFileNames = true, UseSortableDates = true, WinJUPOSNaming = false, AppendFilterNameToFileName = false };
            Assert.Equal("2026-12-14/Jupiter 21_30_05Z.ser", First(new FileNameProvider(Folder, "Jupiter", new FileNameSettings(settings)), FileNameProviderModes.SingleFile, ".ser"));
        }

        [Fact]
        public void WinJuposNamesAreUtcEvenWhenLocalTimeIsChosen()
        {
            // UTC is switched off here, yet the expected name still carries the UTC hour and
            // minute, 2130.
            var settings = new FileNameSettings(useUtc: false, useWinJuposFilenames: true, topLevelOrganization: FolderOrganization.Date);
            // Tenths of a minute (05 s -> _0); a hyphen in the target would split WinJUPOS fields.
            Assert.Equal("2026-12-14/2026-12-14-2130_0-Io_II.ser", First(new OldFileNameProvider(Folder, "Io-II", settings), FileNameProviderModes.SingleFile, "ser"));
        }

        [Fact]
        public void OldSequencesGoToATargetFolderAndAreNumbered()
        {
            // Target-name organisation plus a sequence sub-folder gives the target folder, then a
            // folder named after the start time, then the target name with a five-digit index.
            var settings = new FileNameSettings(topLevelOrganization: FolderOrganization.TargetName) { SubFolderForSequences = true };
            // The extension is passed without a dot here and with a dot in the first test; both
            // come out with one dot before it.
            Assert.Equal("M51/2026-12-14T21_30_05Z/M51_00002.fits", First(new OldFileNameProvider(Folder, "M51", settings), FileNameProviderModes.Sequence, "fits", 2));
        }

        [Fact]
        public void DarkFoldersNameBinningExposureAndGain()
        {
            // 2500 ms is written as "2.5s" and gain "100" as gain_100. The result is compared raw,
            // not through Relative, so its backslashes stay.
            Assert.Equal("r\\darks\\Cam\\MONO8@640x480\\2x2\\2.5s\\gain_100\\", DarkFileNameProvider.GetFolderFor("r", "Cam", "MONO8", "640x480", "2x2", 2500, "100"));
            // With 1x1 binning and a null gain, neither the binning nor the gain folder appears,
            // and 500 ms stays in milliseconds.
            Assert.Equal("r\\darks\\Cam\\MONO8@640x480\\500ms\\", DarkFileNameProvider.GetFolderFor("r", "Cam", "MONO8", "640x480", "1x1", 500, null));
        }

        [Fact]
        public void AnExactNameMustBeAbsoluteAndMatchTheFormat()
        {
            // A relative path is refused by the constructor.
            Assert.Throws<ArgumentException>(() => new ExactFileNameProvider("capture.ser"));
            // A .ser name is accepted at construction and only refused when Initialize asks for
            // the .fits format.
            Assert.Throws<ArgumentException>(() => new ExactFileNameProvider(Path.Combine(Folder, "capture.ser")).Initialize(FileNameProviderModes.SingleFile, ".fits"));
        }
    }
}
