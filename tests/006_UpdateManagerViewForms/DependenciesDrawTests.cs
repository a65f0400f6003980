/*
 * Checks that a second Dispose on a DependenciesDraw is harmless and that the control still
 * reports itself disposed.
 */
using FormsLibraryAddons;
using Xunit;

namespace UpdateManagerView_Forms.Tests
{
    public class DependenciesDrawTests
    {
        [Fact]
        public void DisposingTwiceDoesNotThrow()
        {
            var dependenciesDraw = new DependenciesDraw();
            dependenciesDraw.Dispose();

            dependenciesDraw.Dispose();

            Assert.True(dependenciesDraw.IsDisposed);
        }
    }
}
