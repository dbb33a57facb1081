/*
 * Checks that SWCompVersion.GetSWRevChange returns a file-format revision that depends on both the
 * file kind and the manufacturer, and returns 0 for an unknown kind.
 */
using CommonDefLibrary;
using Xunit;

namespace veltaVik.Tests
{
    public class CommonDefTests
    {
        [Fact]
        public void FileFormatRevisionDependsOnKindAndManufacturer()
        {
            Assert.Equal(1549, SWCompVersion.GetSWRevChange(CompVersion.FILEDEVICE, MANID.SOLNEREX));
            Assert.Equal(1607, SWCompVersion.GetSWRevChange(CompVersion.FILEDEVICE, MANID.NORBERIA));
            Assert.Equal(1442, SWCompVersion.GetSWRevChange(CompVersion.FILESPEAKER, MANID.NORBERIA));
            Assert.Equal(0, SWCompVersion.GetSWRevChange((CompVersion)99, MANID.SOLNEREX));
        }
    }
}
