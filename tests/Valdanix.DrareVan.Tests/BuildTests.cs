using Xunit;

namespace Valdanix.DrareVan.Tests
{
    public class BuildTests
    {
        [Fact]
        public void Builds() => Assert.True(true);
    }
}
