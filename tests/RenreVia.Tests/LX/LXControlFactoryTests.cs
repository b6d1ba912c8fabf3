/*
 * Checks that LXControlFactory.GetAvailableControls reports exactly ParallelLXControl and
 * SerialLXControl, compared after sorting so discovery order does not matter.
 */
using System.Linq;
using RenreVia.LXMod.LX;
using Xunit;

namespace RenreVia.Tests.LX
{
    public class LXControlFactoryTests
    {
        [Fact]
        public void ParallelAndSerialControlsAreFoundByTheirAssemblyAttributes()
        {
            var types = LXControlFactory.GetAvailableControls().Select(c => c.TypeID).ToList();

            Assert.Equal(new[] { "ParallelLXControl", "SerialLXControl" }, types.OrderBy(t => t)); // the program's controls only
        }
    }
}
