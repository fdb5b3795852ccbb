using Xunit;

namespace FenroRa.Tests
{
    public class BuildTests
    {
        [Fact]
        public void Placeholder() => Assert.True(true);
    }
}
