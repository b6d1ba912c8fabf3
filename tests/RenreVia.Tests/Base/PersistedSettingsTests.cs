/*
 * Each persisted setting type must read back through a second instance with the same key. A key
 * with nothing stored, or with a value the type can't parse, must give the default. Key appends a
 * new Guid to each name, so no run sees values left by an earlier one. The tests run in the
 * Registry collection, which the definition here keeps from running in parallel.
 */
using System;
using RenreVia.Base.Utilities;
using Xunit;

namespace RenreVia.Tests.Base
{
    /// <summary>Mono's registry emulation is not safe against other threads' keys: run alone.</summary>
    [CollectionDefinition("Registry", DisableParallelization = true)]
    public class RegistryCollection { }

    [Collection("Registry")]
    public class PersistedSettingsTests
    {
        private static string Key(string name) => "Test" + name + Guid.NewGuid().ToString("N");

        [Fact]
        public void EachTypeReadsBackThroughAnotherInstance()
        {
            string i = Key("Int"), f = Key("Float"), b = Key("Bool"), s = Key("String"), e = Key("Enum");
            // Each value is written by one instance. The reads below use new instances with the
            // same defaults, so a matching value can only have come from storage.
            new PersistedInt(i, 5).Value = 42;
            new PersistedFloat(f, 0f).Value = 1.5f;
            new PersistedBool(b, false).Value = true;
            new PersistedString(s, "").Value = "M42";
            new PersistedEnum<DayOfWeek>(e).Value = DayOfWeek.Friday;

            Assert.Equal(42, new PersistedInt(i, 5).Value);
            Assert.Equal(1.5f, new PersistedFloat(f, 0f).Value);
            Assert.True(new PersistedBool(b, false).Value);
            Assert.Equal("M42", new PersistedString(s, "").Value);
            Assert.Equal(DayOfWeek.Friday, new PersistedEnum<DayOfWeek>(e).Value);
        }

        [Fact]
        public void NothingStoredOrUnreadableGivesTheDefault()
        {
            var key = Key("Enum");
            // This key was never written, so the default 7 comes back.
            Assert.Equal(7, new PersistedInt(Key("Int"), 7).Value);
            // A string is stored under the enum's key. It is not a DayOfWeek name, so the enum
            // read falls back to Monday.
            new PersistedString(key, "").Value = "Caturday";
            Assert.Equal(DayOfWeek.Monday, new PersistedEnum<DayOfWeek>(key, DayOfWeek.Monday).Value);
        }
    }
}
