using Xunit;
namespace Backend.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() { Assert.True(APIConnectorInterfaces.Helpers.Env.IsRunningOnMono()); }
    }
}
